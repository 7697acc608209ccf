/*
 * Streams the image in a render texture to a native capture device after each camera render.
 * OnPostRender takes alphaDilateCommandBuffer.exportRT and either requests an asynchronous GPU
 * readback, whose callback sends the bytes later, or, with lowLatency set, copies the texture at
 * once into a 1280x720 ARGB32 Texture2D and sends that. The nested Interface owns the native
 * capture instance handle. Start creates that handle for the chosen device, and OnDestroy or the
 * finalizer releases it through Close. Both paths send through SendBuffer with the component's
 * timeout, buffering, resize and mirror settings.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class UnityCapture : MonoBehaviour
{
    public AlphaDilateCommandBuffer alphaDilateCommandBuffer;

    /// <summary>
    /// Selects the synchronous ReadPixels path in OnPostRender instead of the asynchronous
    /// readback.
    /// </summary>
    public bool lowLatency;
    /// <summary>
    /// Passed to the native send call as its Timeout argument on both paths.
    /// </summary>
    public int timeout;

    [Tooltip("Set the desired render target frame rate")]
    public int TargetFrameRate = 60;

    /// <summary>
    /// Cast to int for CaptureCreateInstance, so CaptureDevice1 selects device 0 and
    /// CaptureDevice10 selects device 9.
    /// </summary>
    public enum ECaptureDevice { CaptureDevice1, CaptureDevice2, CaptureDevice3, CaptureDevice4, CaptureDevice5, CaptureDevice6, CaptureDevice7, CaptureDevice8, CaptureDevice9, CaptureDevice10 };
    [Tooltip("Capture device index")]
    public ECaptureDevice CaptureDevice = ECaptureDevice.CaptureDevice1;

    public enum EResizeMode { Disabled, LinearResize };
    [Tooltip("Scale image if Unity and capture resolution don't match (can introduce frame dropping, not recommended)")]
    public EResizeMode ResizeMode = EResizeMode.Disabled;

    public enum EMirrorMode { Disabled, MirrorHorizontally };
    [Tooltip("Mirror captured output image")]
    public EMirrorMode MirrorMode = EMirrorMode.Disabled;

    [Tooltip("Introduce a frame of latency in favor of frame rate")]
    public bool DoubleBuffering = false;

    [Tooltip("Check to enable VSync during capturing")]
    public bool EnableVSync = false;

    [Tooltip("Check to disable output of warnings")]
    public bool HideWarnings = true;


    /// <summary>
    /// The native send functions return this type directly, so the numbers must match the plugin's.
    /// Warnings follow SUCCESS as 1 and 2, and errors start at 100. The managed wrappers return 200
    /// when they have no instance handle or no source texture.
    /// </summary>
    public enum ECaptureSendResult
    {
        // SUCCESS
        SUCCESS = 0,                            // No error, frame was sent to receiving application

        // ECaptureSendResult WARNINGS
        WARNING_FRAMESKIP,                      // Frame not send to receiver because either Unity frame rate or frame send blocking parameter is too high (can be suppressed)
        WARNING_CAPTUREINACTIVE,                // No receiving application connected or capture device not initialized (application not started) (can be suppressed)

        // ECaptureSendResult ERRORS
        ERROR_UNSUPPORTEDGRAPHICSDEVICE = 100,  // Graphics device not supported like for instance OpenGL
        ERROR_PARAMETER,                        // Send function called with invalid parameter
        ERROR_TOOLARGERESOLUTION,               // Resolution is too large and RTVs can't be created
        ERROR_TEXTUREFORMAT,                    // Source texture format not supported
        ERROR_READTEXTURE,                      // Cannot read texture data from GPU
        ERROR_INVALIDCAPTUREINSTANCEPTR = 200,
    };

    /// <summary>
    /// Wraps one native capture instance. The handle is zero before creation and after Close, and
    /// each send checks it before calling the plugin.
    /// </summary>
    public class Interface
    {
        [DllImport("UnityCapturePlugin")]
        static extern System.IntPtr CaptureCreateInstance(int CapNum);

        [DllImport("UnityCapturePlugin")]
        static extern void CaptureDeleteInstance(System.IntPtr instance);

        [DllImport("UnityCapturePlugin")]  // BUFFER
        static unsafe extern ECaptureSendResult CaptureSendArray(System.IntPtr instance, void* buffer, int Timeout, bool UseDoubleBuffering, EResizeMode ResizeMode, EMirrorMode MirrorMode);

        [DllImport("UnityCapturePlugin")]  // RENDER TEXTURE
        static extern ECaptureSendResult CaptureSendTexture(System.IntPtr instance, System.IntPtr nativetexture, int Timeout, bool UseDoubleBuffering, EResizeMode ResizeMode, EMirrorMode MirrorMode, bool IsLinearColorSpace);

        /// <summary>
        /// Native texture handle and the screen size at the time it was fetched, reused by
        /// SendTexture across calls.
        /// </summary>
        System.IntPtr ptr = System.IntPtr.Zero;
        int lastHeight = -1, lastWidth = -1;

        System.IntPtr CaptureInstance = System.IntPtr.Zero;

        public Interface(ECaptureDevice CaptureDevice)
        {
            CaptureInstance = CaptureCreateInstance((int)CaptureDevice);
        }

        /// <summary>
        /// Releases the native instance if Close was never called before the wrapper is collected.
        /// </summary>
        ~Interface()
        {
            Close();
        }

        public void Close()
        {
            if (CaptureInstance != System.IntPtr.Zero)
                CaptureDeleteInstance(CaptureInstance);
            // Zeroing the handle makes a second Close, such as the finalizer running after
            // OnDestroy, a no-op instead of a second delete.
            CaptureInstance = System.IntPtr.Zero;
        }

        public unsafe ECaptureSendResult SendBuffer
        (
            NativeArray<byte> buffer,
            int Timeout = 1000,
            bool DoubleBuffering = false,
            EResizeMode ResizeMode = EResizeMode.Disabled,
            EMirrorMode MirrorMode = EMirrorMode.Disabled
        )
        {
            if (CaptureInstance == System.IntPtr.Zero)
                return ECaptureSendResult.ERROR_INVALIDCAPTUREINSTANCEPTR;

            // The native side receives only the start address of the array's memory, taken without
            // copying it.
            return CaptureSendArray(CaptureInstance, NativeArrayUnsafeUtility.GetUnsafePtr(buffer), Timeout, DoubleBuffering, ResizeMode, MirrorMode);
        }

        public ECaptureSendResult SendTexture
        (
            Texture Source,
            int Timeout = 1000,
            bool DoubleBuffering = false,
            EResizeMode ResizeMode = EResizeMode.Disabled,
            EMirrorMode MirrorMode = EMirrorMode.Disabled
        )
        {
            if (CaptureInstance == System.IntPtr.Zero || Source == null)
                return ECaptureSendResult.ERROR_INVALIDCAPTUREINSTANCEPTR;

            // NOTE: GetNativeTexturePtr() noticeably slows down performance and gets slower with resolution (PCIe bandwidth bottleneck?)...
            // ... so we store texture and texture status and reuse them if possible

            if (ptr == System.IntPtr.Zero || Screen.height != lastHeight || Screen.width < lastWidth)
            {
                ptr = Source.GetNativeTexturePtr();
                lastHeight = Screen.height;
                lastWidth = Screen.width;
            }

            if (CaptureInstance == System.IntPtr.Zero)
                return ECaptureSendResult.ERROR_INVALIDCAPTUREINSTANCEPTR;
            return CaptureSendTexture(CaptureInstance, ptr, Timeout, DoubleBuffering, ResizeMode, MirrorMode, (QualitySettings.activeColorSpace == ColorSpace.Linear));
        }
    }

    private Interface CaptureInterface;
    private Texture2D texBuffer;
    private Rect texRect;

    private void Start()
    {
        // Target for the lowLatency path, with no mipmaps. texRect covers the same 1280x720 area,
        // so one ReadPixels call fills it completely.
        texBuffer = new Texture2D(1280, 720, TextureFormat.ARGB32, false);
        texRect = new Rect(0, 0, 1280, 720);

        // OnPostRender skips sending until this assignment has happened.
        CaptureInterface = new Interface(CaptureDevice);
    }

    private void OnDestroy()
    {
        // Releases the native instance when the component goes away instead of waiting for the
        // finalizer.
        if (CaptureInterface != null)
            CaptureInterface.Close();
    }

    /// <summary>
    /// Unity calls this after the attached camera has rendered.
    /// </summary>
    private void OnPostRender()
    {
        if (alphaDilateCommandBuffer.exportRT == null)
            return;
			
        if (CaptureInterface == null)
            return;

        if (!lowLatency)
        {
            // Requests mip level 0 converted to ARGB32. The bytes reach OnCompleteReadback in a
            // later frame, trading latency for not waiting on the GPU here.
            AsyncGPUReadback.Request(alphaDilateCommandBuffer.exportRT, 0, TextureFormat.ARGB32, OnCompleteReadback);
        }
        else
        {
            // ReadPixels copies from whichever render texture is active, so exportRT is made
            // active first. The copy waits for the GPU, which gives this path its lower latency.
            RenderTexture.active = alphaDilateCommandBuffer.exportRT;
            texBuffer.ReadPixels(texRect, 0, 0, false);

            // GetRawTextureData returns a view of the texture's CPU-side memory, so no Apply or
            // extra copy is needed before sending.
            NativeArray<byte> bytes = texBuffer.GetRawTextureData<byte>();
            CaptureInterface.SendBuffer(bytes, timeout, DoubleBuffering, ResizeMode, MirrorMode);
        }
    }

    private void OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        // A failed readback is dropped, so that frame is never sent.
        if (request.hasError)
            return;
			
        // The request's data is read and sent inside the callback itself.
        NativeArray<byte> bytes = request.GetData<byte>();
        CaptureInterface.SendBuffer(bytes, timeout, DoubleBuffering, ResizeMode, MirrorMode);
    }
}
