using UnityEngine;
using VRM;

/// <summary>
/// Audio lip sync: each frame's audio from the microphone, or from the sound file playing in cannedSource
/// while useCanned is set, becomes viseme weights for the mouth clips A, I, U, E, O, held back by expressions
/// whose mouth flag is off.
/// </summary>
public partial class OpenSeeVRMDriver
{
    public bool lipSync = false;
    public bool hybridLipSync = true;
    public bool maximizeLipSync = true;
    public OVRLipSync.ContextProviders provider = OVRLipSync.ContextProviders.Enhanced;
    /// <summary>A request to reinitialise lip sync, handled on the next frame.</summary>
    public bool initializeLipSync;
    public bool useCanned;
    public AudioSource cannedSource;
    public float gain = 1f;
    public float visemeSmoothing = 0.75f;
    public float visemeFactor = 1f;
    public const int MicrophoneRate = 16000;

    static readonly BlendShapePreset[] MouthClips = { BlendShapePreset.A, BlendShapePreset.I, BlendShapePreset.U, BlendShapePreset.E, BlendShapePreset.O };
    /// <summary>The mouth clip (index into MouthClips) of each OVRLipSync viseme; silence (-1) opens none.</summary>
    static readonly int[] VisemeClip = { -1, 2, 1, 3, 1, 3, 1, 1, 3, 4, 0, 3, 1, 4, 2 };

    readonly float[] visemes = new float[5];
    readonly OVRLipSync.Frame lipSyncFrame = new OVRLipSync.Frame();
    uint lipSyncContext;
    int contextRate, readPosition;
    bool lipSyncRunning, readingCanned;
    AudioClip micClip;

    /// <summary>Restarts lip sync with the current provider: a new context and a fresh read position.</summary>
    public void InitializeLipSync()
    {
        if (contextRate > 0)
            OVRLipSync.DestroyContext(lipSyncContext);
        contextRate = 0;
        readPosition = 0;
    }

    /// <summary>The five mouth clip weights of one frame of viseme weights, the strongest taking all with maximize.</summary>
    public static float[] MouthWeights(float[] frameVisemes, bool maximize)
    {
        var w = new float[5];
        for (int v = 0; v < frameVisemes.Length; v++)
            if (VisemeClip[v] >= 0)
                w[VisemeClip[v]] += frameVisemes[v];
        if (maximize)
        {
            int top = 0;
            float sum = 0f;
            for (int i = 0; i < 5; i++) { sum += w[i]; if (w[i] > w[top]) top = i; }
            System.Array.Clear(w, 0, 5);
            w[top] = Mathf.Clamp01(sum);
        }
        return w;
    }

    /// <summary>Reads the new audio since the last frame, or null when none came.</summary>
    float[] ReadAudio(out int channels, out int rate)
    {
        bool canned = useCanned && cannedSource != null && cannedSource.clip != null;
        if (canned != readingCanned)
        {
            readingCanned = canned;
            readPosition = 0;
        }
        channels = 1;
        rate = MicrophoneRate;
        int position, length;
        AudioClip clip;
        if (canned)
        {
            clip = cannedSource.clip;
            if (!cannedSource.isPlaying)
                return null;
            position = cannedSource.timeSamples;
            length = position >= readPosition ? position - readPosition : position;
            if (position < readPosition) readPosition = 0;
        }
        else
        {
            if (micClip == null)
                micClip = Microphone.Start(microphone, true, 1, MicrophoneRate);
            clip = micClip;
            position = Microphone.GetPosition(microphone);
            length = (position - readPosition + clip.samples) % clip.samples;
        }
        channels = clip.channels;
        rate = clip.frequency;
        if (length == 0)
            return null;
        var samples = new float[length * channels];
        clip.GetData(samples, readPosition);
        readPosition = position;
        for (int i = 0; i < samples.Length; i++)
            samples[i] *= gain;
        return samples;
    }

    /// <summary>Called first in LateUpdate: sets the mouth clips from the audio; hybrid mode adds them to the tracked mouth, up to 1.</summary>
    void UpdateLipSync()
    {
        if (initializeLipSync)
        {
            initializeLipSync = false;
            InitializeLipSync();
        }
        if (vrmBlendShapeProxy == null)
            return;
        if (!lipSync)
        {
            if (lipSyncRunning)
            {
                lipSyncRunning = false;
                if (micClip != null) Microphone.End(microphone);
                micClip = null;
                InitializeLipSync();
                System.Array.Clear(visemes, 0, 5);
                foreach (var clip in MouthClips)
                    vrmBlendShapeProxy.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(clip), 0f);
            }
            return;
        }
        lipSyncRunning = true;
        var samples = ReadAudio(out int channels, out int rate);
        if (rate != contextRate)
        {
            InitializeLipSync();
            OVRLipSync.CreateContext(ref lipSyncContext, provider, rate);
            contextRate = rate;
        }
        var target = new float[5];
        if (samples != null && OVRLipSync.ProcessFrame(lipSyncContext, samples, lipSyncFrame, channels == 2) == OVRLipSync.Result.Success)
            target = MouthWeights(lipSyncFrame.Visemes, maximizeLipSync);

        bool tracked = lastTime >= 0 && hybridLipSync;
        if (!tracked)
            mouth = wide = mouthTarget = wideTarget = 0f;
        for (int i = 0; i < 5; i++)
        {
            visemes[i] = Mathf.Lerp(visemes[i], target[i], 1f - visemeSmoothing);
            float w = Mathf.Clamp01(visemes[i] * visemeFactor * mouthFactor);
            if (tracked && i < 2)
                w = Mathf.Min(w, 1f - (i == 0 ? mouth : wide));
            vrmBlendShapeProxy.AccumulateValue(BlendShapeKey.CreateFromPreset(MouthClips[i]), w);
        }
        if (lastTime < 0)
            vrmBlendShapeProxy.Apply();
    }
}
