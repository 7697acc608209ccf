// Stand-in for the engine's AudioClip: decoded samples in memory (WAV read here, Ogg Vorbis through NVorbis).
using System;
using System.IO;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        internal float[] data;

        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }
        /// <summary>
        /// Unity ties this to the clip's loading. Here a clip is fully decoded when it is built, so
        /// it counts as ready whenever it has samples, and a clip from a failed decode never does.
        /// </summary>
        public bool isReadyToPlay { get { return samples > 0; } }

        internal AudioClip(string name, int samples, int channels, int frequency, float[] data = null)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
            this.data = data ?? new float[samples * channels];
        }

        /// <summary>Copies interleaved samples from offsetSamples on, wrapping round the end as the engine does.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            // Unity gives sample data only for clips that are decompressed on load and fails for
            // compressed ones. This stub keeps every clip decoded, so only an empty clip returns
            // false.
            if (data.Length == 0) return false;
            int start = (offsetSamples % samples) * channels;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(start + i) % data.Length];
            return true;
        }

        /// <summary>A WAV (PCM 8/16/24/32 bit or float) or Ogg Vorbis file; anything else gives an empty clip that is not ready to play.</summary>
        internal static AudioClip Decode(byte[] bytes, string name)
        {
            try
            {
                if (bytes.Length > 12 && bytes[0] == 'R' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == 'F') return DecodeWav(bytes, name);
                if (bytes.Length > 4 && bytes[0] == 'O' && bytes[1] == 'g' && bytes[2] == 'g' && bytes[3] == 'S')
                {
                    using (var reader = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                    {
                        var data = new float[reader.TotalSamples * reader.Channels];
                        int n = reader.ReadSamples(data, 0, data.Length);
                        return new AudioClip(name, n / reader.Channels, reader.Channels, reader.SampleRate, data);
                    }
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is ArgumentException || e is IndexOutOfRangeException || e is EndOfStreamException)
            {
                Debug.LogWarning("Cannot decode audio " + name + ": " + e.Message);
            }
            return new AudioClip(name, 0, 1, 44100);
        }

        static AudioClip DecodeWav(byte[] b, string name)
        {
            int channels = 0, rate = 0, bits = 0, format = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                p += 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, p);
                    channels = BitConverter.ToUInt16(b, p + 2);
                    rate = BitConverter.ToInt32(b, p + 4);
                    bits = BitConverter.ToUInt16(b, p + 14);
                }
                else if (id == "data" && channels > 0)
                {
                    int width = bits / 8;
                    int count = Math.Min(size, b.Length - p) / width;
                    var data = new float[count - count % channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        int o = p + i * width;
                        data[i] = format == 3 ? BitConverter.ToSingle(b, o)
                            : width == 1 ? (b[o] - 128) / 128f
                            : width == 2 ? BitConverter.ToInt16(b, o) / 32768f
                            : width == 3 ? ((b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16)) / 8388608f
                            : BitConverter.ToInt32(b, o) / 2147483648f;
                    }
                    return new AudioClip(name, data.Length / channels, channels, rate, data);
                }
                p += size + (size & 1);
            }
            throw new InvalidDataException("no PCM data");
        }
    }
}
