/*
 * Each new tracking packet, told apart by its time, becomes a seven-value feature vector. It is
 * added as a sample while recording, then labelled either by the fixed rules or by the nearest
 * centroid. A label must come out expressionStabilizer times in a row before it replaces
 * expression. The samples dictionary changes through AddSample, ClearExpression and LoadFromBytes,
 * but labels, centroids, mean and scale are only rebuilt by TrainModel. Until it runs, Classify
 * keeps using the previous model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace OpenSee
{
    /// <summary>
    /// Detects the facial expression from the newest tracking features. Calibration records feature
    /// samples per expression; TrainModel fits a nearest-centroid classifier on standardised features
    /// and rates it by 5-fold cross-validation. Simple mode uses fixed rules instead of the model.
    /// File format (little-endian): "OSEXPR1\0", int count of expressions, then per expression its
    /// name (length-prefixed UTF-8), int sample count and the samples as float[Features]. The model
    /// is trained again from the samples on load.
    /// </summary>
    public class OpenSeeExpression : MonoBehaviour
    {
        public const int Features = 7;
        static readonly byte[] Magic = System.Text.Encoding.ASCII.GetBytes("OSEXPR1\0");

        public OpenSee openSee;
        public int faceId = 0;
        public string expression = "";
        public string calibrationExpression = "";
        /// <summary>While set, each new tracking packet adds a sample for calibrationExpression.</summary>
        public bool recording = false;
        public int expressionStabilizer = 5;
        public bool simpleMode = false;
        public float simpleSmoothing = 0.5f;
        public float simpleSensitivity = 1f;
        public float accuracy = 0f;

        /// <summary>
        /// Only the samples are saved to file. Everything else below is derived from them or is
        /// per-frame state.
        /// </summary>
        readonly Dictionary<string, List<float[]>> samples = new Dictionary<string, List<float[]>>();
        string[] labels = new string[0];
        /// <summary>
        /// Index-aligned with labels and kept in standardised space. An entry is null when its
        /// expression had no usable samples.
        /// </summary>
        float[][] centroids;
        float[] mean, scale;
        float[] smoothed;
        double lastTime = double.NaN;
        string candidate = "";
        int held;

        public static float[] GetFeatures(OpenSee.OpenSeeData d)
        {
            // The order of these values is part of the file format and of SimpleDetect, which
            // reads indices 2 to 5.
            return new float[] { d.leftEyeOpen, d.rightEyeOpen, d.mouthOpen, d.mouthWide, d.eyebrowLeft, d.eyebrowRight, d.gaze.y };
        }

        public IEnumerable<string> GetExpressions()
        {
            // Expressions whose sample list is empty are left out. Both the model's labels and the
            // saved file take their order from this list.
            return samples.Where(e => e.Value.Count > 0).Select(e => e.Key).ToList();
        }

        public void AddSample(string name, float[] features)
        {
            if (!samples.TryGetValue(name, out var list)) samples[name] = list = new List<float[]>();
            list.Add(features);
        }

        public void ClearExpression()
        {
            // The model keeps this expression until TrainModel runs again.
            samples.Remove(calibrationExpression);
        }

        void Update()
        {
            var d = openSee == null ? null : openSee.GetOpenSeeData(faceId);
            // lastTime starts as NaN, which never equals a time, so the first packet is always
            // processed. After that, the same packet seen on later frames is skipped.
            if (d == null || d.time == lastTime) return;
            lastTime = d.time;
            var f = GetFeatures(d);
            if (recording && calibrationExpression != "") AddSample(calibrationExpression, f);
            string found = simpleMode ? SimpleDetect(f) : Classify(f);
            // With no result, which happens before a model with two expressions exists, the
            // candidate count and expression stay as they are.
            if (found == null) return;
            if (found != candidate) { candidate = found; held = 0; }
            // For example, with a stabilizer of 5 the same label must come out five packets in a
            // row. Any other label restarts the count at 1.
            if (++held >= expressionStabilizer && expression != candidate) expression = candidate;
        }

        /// <summary>Rules on smoothed features; the sensitivity scales how far a feature must move.</summary>
        string SimpleDetect(float[] f)
        {
            if (smoothed == null) smoothed = (float[])f.Clone();
            // Each value moves from its smoothed value toward the new one by 1 - simpleSmoothing.
            // For example, with 0.5, a smoothed 0.2 and a new 0.6 give 0.4.
            for (int i = 0; i < f.Length; i++) smoothed[i] = Mathf.Lerp(f[i], smoothed[i], simpleSmoothing);
            float brows = (smoothed[4] + smoothed[5]) * 0.5f * simpleSensitivity;
            float open = smoothed[2] * simpleSensitivity, wide = smoothed[3] * simpleSensitivity;
            // The order decides between overlapping rules. Raised brows with an open mouth give
            // surprise even when the mouth is also wide.
            if (brows > 0.4f && open > 0.4f) return "surprise";
            if (brows < -0.4f) return "angry";
            if (wide > 0.4f) return "fun";
            return "neutral";
        }

        public string Classify(float[] f)
        {
            if (centroids == null || labels.Length < 2) return null;
            return labels[Nearest(centroids, f)];
        }

        int Nearest(float[][] cents, float[] f)
        {
            int best = -1;
            float bestDist = float.MaxValue;
            for (int c = 0; c < cents.Length; c++)
            {
                if (cents[c] == null) continue;
                float dist = 0;
                // The incoming features are raw, so they are standardised with the training mean
                // and scale before being compared with the centroids.
                for (int i = 0; i < Features; i++) { float v = (f[i] - mean[i]) / scale[i] - cents[c][i]; dist += v * v; }
                if (dist < bestDist) { bestDist = dist; best = c; }
            }
            return best;
        }

        float[][] Centroids(Func<int, bool> use)
        {
            var cents = new float[labels.Length][];
            for (int c = 0; c < labels.Length; c++)
            {
                var list = samples[labels[c]];
                var sum = new float[Features];
                int n = 0;
                for (int s = 0; s < list.Count; s++)
                {
                    // The predicate picks sample positions within each expression's own list, so
                    // fold selection works per expression.
                    if (!use(s)) continue;
                    n++;
                    for (int i = 0; i < Features; i++) sum[i] += (list[s][i] - mean[i]) / scale[i];
                }
                if (n > 0) { for (int i = 0; i < Features; i++) sum[i] /= n; cents[c] = sum; }
            }
            return cents;
        }

        /// <summary>Fits the classifier on all samples; accuracy is the share of samples that a model
        /// fitted without their fold (every 5th sample) gets right. Fewer than two expressions: no model.</summary>
        public void TrainModel()
        {
            labels = GetExpressions().ToArray();
            centroids = null;
            accuracy = 0f;
            if (labels.Length < 2) return;
            var all = labels.SelectMany(l => samples[l]).ToList();
            mean = new float[Features];
            scale = new float[Features];
            for (int i = 0; i < Features; i++)
            {
                mean[i] = all.Average(s => s[i]);
                // This is the population standard deviation, floored at 1e-4. A feature that never
                // changed then divides by 1e-4 rather than by zero.
                scale[i] = Mathf.Max(1e-4f, Mathf.Sqrt(all.Average(s => (s[i] - mean[i]) * (s[i] - mean[i]))));
            }
            int right = 0, total = 0;
            for (int fold = 0; fold < 5; fold++)
            {
                // In each fold, the samples at positions fold, fold+5 and so on are held out of
                // every expression. For example, an expression with 3 samples is tested only in
                // folds 0, 1 and 2.
                var cents = Centroids(s => s % 5 != fold);
                for (int c = 0; c < labels.Length; c++)
                    for (int s = fold; s < samples[labels[c]].Count; s += 5)
                    {
                        total++;
                        if (Nearest(cents, samples[labels[c]][s]) == c) right++;
                    }
            }
            accuracy = total > 0 ? (float)right / total : 0f;
            // The final centroids use every sample, after the accuracy has been measured.
            centroids = Centroids(s => true);
        }

        public byte[] SaveToBytes()
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Magic);
                var names = GetExpressions().ToList();
                w.Write(names.Count);
                foreach (var name in names)
                {
                    // BinaryWriter writes the name as a length prefix followed by UTF-8 bytes,
                    // which ReadString reads back.
                    w.Write(name);
                    w.Write(samples[name].Count);
                    foreach (var s in samples[name]) foreach (var v in s) w.Write(v);
                }
            }
            // MemoryStream.ToArray still returns the content after the writer has closed the
            // stream.
            return stream.ToArray();
        }

        /// <summary>Replaces the samples and retrains; a file of another kind throws and changes nothing.</summary>
        public void LoadFromBytes(byte[] data)
        {
            // Reading goes into a separate dictionary, so a throw partway through leaves the
            // current samples and model alone.
            var loaded = new Dictionary<string, List<float[]>>();
            try
            {
                using (var r = new BinaryReader(new MemoryStream(data)))
                {
                    if (!r.ReadBytes(Magic.Length).SequenceEqual(Magic)) throw new InvalidDataException("Not an expression model file.");
                    int count = r.ReadInt32();
                    for (int e = 0; e < count; e++)
                    {
                        string name = r.ReadString();
                        int n = r.ReadInt32();
                        // The count cannot be larger than the number of seven-float samples the
                        // whole buffer could hold. This limits the reading loop when a corrupt
                        // count appears.
                        if (n < 0 || n > data.Length / (4 * Features)) throw new InvalidDataException("Bad sample count.");
                        // If a name appears twice, its later entry replaces the earlier one.
                        var list = loaded[name] = new List<float[]>();
                        for (int s = 0; s < n; s++)
                        {
                            var f = new float[Features];
                            for (int i = 0; i < Features; i++) f[i] = r.ReadSingle();
                            list.Add(f);
                        }
                    }
                }
            }
            catch (EndOfStreamException) { throw new InvalidDataException("Truncated expression model file."); }
            samples.Clear();
            foreach (var e in loaded) samples[e.Key] = e.Value;
            TrainModel();
        }
    }
}
