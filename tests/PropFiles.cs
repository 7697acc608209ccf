using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Tests
{
    /// <summary>Small image files for the prop library.</summary>
    public static class PropFiles
    {
        public static string Png(string dir, string name, int width, int height)
        {
            var file = Path.Combine(dir, name);
            File.WriteAllBytes(file, new Texture2D(width, height).EncodeToPNG());
            return file;
        }

        /// <summary>A GIF whose frames each fill the picture with rows[frame][row] (palette index 0..3, top row first), shown delaysMs[frame] each.</summary>
        public static string Gif(string dir, string name, int width, int[][] rows, int[] delaysMs)
        {
            int height = rows[0].Length;
            var b = new List<byte> { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0xF1, 0, 0 };
            b.AddRange(new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 });
            for (int f = 0; f < rows.Length; f++)
            {
                int cs = delaysMs[f] / 10;
                b.AddRange(new byte[] { 0x21, 0xF9, 4, 0, (byte)cs, (byte)(cs >> 8), 0, 0, 0x2C, 0, 0, 0, 0, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0, 2 });
                // 3-bit codes, a clear code (4) before every two pixels so that the table never grows; 5 ends.
                var data = new List<byte>();
                int acc = 0, bits = 0;
                void Code(int c) { acc |= c << bits; bits += 3; while (bits >= 8) { data.Add((byte)acc); acc >>= 8; bits -= 8; } }
                for (int p = 0; p < width * height; p++) { if (p % 2 == 0) Code(4); Code(rows[f][p / width]); }
                Code(5);
                if (bits > 0) data.Add((byte)acc);
                for (int i = 0; i < data.Count; i += 255) { int n = System.Math.Min(255, data.Count - i); b.Add((byte)n); b.AddRange(data.GetRange(i, n)); }
                b.Add(0);
            }
            b.Add(0x3B);
            var file = Path.Combine(dir, name);
            File.WriteAllBytes(file, b.ToArray());
            return file;
        }
    }
}
