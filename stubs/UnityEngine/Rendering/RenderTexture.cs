// Stand-in for the engine's render textures, Graphics.Blit and the GPU readback: memory copies.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// This stub never pools and ignores format and readWrite: each call makes a new texture.
        /// Unity reuses released temporaries and creates them in the requested format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depth); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.pixels = null; }
    }

    public static partial class Graphics
    {
        /// <summary>
        /// A null dest does nothing here, while Unity's Blit draws to the screen. The copy is
        /// nearest-neighbour in memory rather than a GPU draw.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { if (source != null && dest != null) dest.CopyScaled(source); }
    }
}

namespace UnityEngine.Rendering
{
    public partial struct AsyncGPUReadbackRequest
    {
        internal byte[] data;
        public bool hasError { get { return data == null; } }
        /// <summary>
        /// This is always true here, while in Unity it stays false until the GPU has answered.
        /// </summary>
        public bool done { get { return true; } }
        /// <summary>
        /// The cast only succeeds for byte (or sbyte) T; any other T throws. Unity reinterprets the
        /// bytes as T.
        /// </summary>
        public NativeArray<T> GetData<T>() where T : struct { return new NativeArray<T>((T[])(object)data); }
    }

    /// <summary>A request is read at once and answered when the next frame renders, as the GPU does a frame later.</summary>
    public static partial class AsyncGPUReadback
    {
        static readonly List<Tuple<AsyncGPUReadbackRequest, Action<AsyncGPUReadbackRequest>>> pending = new List<Tuple<AsyncGPUReadbackRequest, Action<AsyncGPUReadbackRequest>>>();

        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var r = new AsyncGPUReadbackRequest { data = src != null ? src.Bytes(dstFormat) : null };
            pending.Add(Tuple.Create(r, callback));
            return r;
        }

        internal static void Complete()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var p in now) p.Item2?.Invoke(p.Item1);
        }
    }
}

namespace Unity.Collections
{
    /// <summary>An array in pinned memory, so that native code can be given its address.</summary>
    public partial struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] array;
        public NativeArray(T[] source) { array = GC.AllocateUninitializedArray<T>(source.Length, true); source.CopyTo(array, 0); }
        public int Length { get { return array.Length; } }
        public T this[int i] { get { return array[i]; } set { array[i] = value; } }
        public T[] ToArray() { return (T[])array.Clone(); }
        public void Dispose() { array = null; }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(NativeArray<T> array) where T : struct
        {
            return (void*)System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(array.array, 0);
        }
    }
}
