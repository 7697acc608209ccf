// Stand-in for Oculus Lipsync (native viseme detection): each audio frame's visemes come from its level and
// spectral balance (zero crossings); a quiet frame is the silence viseme.
using System;
using System.Collections.Generic;

public partial class OVRLipSync
{
    public enum Result { Success = 0, Unknown = -2200, InvalidParam = -2203 }

    public enum ContextProviders
    {
        [Obsolete("Use Enhanced")] Original,
        Enhanced,
    }

    public enum Viseme { sil, PP, FF, TH, DD, kk, CH, SS, nn, RR, aa, E, ih, oh, ou }
    public const int VisemeCount = 15;

    public class Frame
    {
        public int frameNumber;
        public float[] Visemes = new float[VisemeCount];
        public float laughterScore;
    }

    class Context { public ContextProviders provider; public int sampleRate; public int frames; }
    static readonly Dictionary<uint, Context> contexts = new Dictionary<uint, Context>();
    static uint nextContext = 1;

    /// <summary>Bands of the dominant frequency (Hz) and their viseme, dark to bright.</summary>
    static readonly float[] BandTop = { 350f, 700f, 1300f, 2200f, 3500f, float.MaxValue };
    static readonly Viseme[] BandViseme = { Viseme.ou, Viseme.oh, Viseme.aa, Viseme.E, Viseme.ih, Viseme.SS };

    public static Result CreateContext(ref uint context, ContextProviders provider, int sampleRate = 0, bool enableAcceleration = false)
    {
        if (sampleRate <= 0) return Result.InvalidParam;
        context = nextContext++;
        contexts[context] = new Context { provider = provider, sampleRate = sampleRate };
        return Result.Success;
    }

    public static Result DestroyContext(uint context)
    {
        return contexts.Remove(context) ? Result.Success : Result.InvalidParam;
    }

    /// <summary>The level (RMS) sets how far the mouth opens; the dominant frequency, estimated from zero crossings, picks the viseme. The Original provider only opens (aa).</summary>
    public static Result ProcessFrame(uint context, float[] audioBuffer, Frame frame, bool stereo = true)
    {
        if (!contexts.TryGetValue(context, out var c) || audioBuffer == null || frame == null) return Result.InvalidParam;
        int step = stereo ? 2 : 1, n = audioBuffer.Length / step, crossings = 0;
        double sum = 0;
        for (int i = 0; i < n; i++)
        {
            float v = audioBuffer[i * step];
            sum += v * v;
            if (i > 0 && (v >= 0) != (audioBuffer[(i - 1) * step] >= 0)) crossings++;
        }
        float rms = n > 0 ? (float)Math.Sqrt(sum / n) : 0f;
        float open = Math.Clamp((rms - 0.01f) * 5f, 0f, 1f);
        float hz = n > 1 ? crossings / 2f * c.sampleRate / (n - 1) : 0f;
        Array.Clear(frame.Visemes, 0, VisemeCount);
        int band = 0;
        while (hz > BandTop[band]) band++;
#pragma warning disable 0618
        var viseme = c.provider == ContextProviders.Original ? Viseme.aa : BandViseme[band];
#pragma warning restore 0618
        frame.Visemes[(int)viseme] = open;
        frame.Visemes[(int)Viseme.sil] = 1f - open;
        frame.laughterScore = 0f;
        frame.frameNumber = ++c.frames;
        return Result.Success;
    }
}
