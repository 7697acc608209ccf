// Stand-in for the MG.GIF decoder: frames and their delays through StbImageSharp's animated GIF reader.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace MG.GIF
{
    /// <summary>One composed frame of the animation and how long it shows, in milliseconds.</summary>
    public partial class Image
    {
        readonly int width, height, index;
        readonly byte[] data;
        public int Delay { get; }

        /// <summary>Copies the frame, since the reader reuses its buffer for the next one.</summary>
        internal Image(AnimatedFrameResult frame, int index)
        {
            this.index = index;
            width = frame.Width;
            height = frame.Height;
            data = (byte[])frame.Data.Clone();
            Delay = frame.DelayInMs;
        }

        /// <summary>The frame as a texture named after its place in the animation, row 0 at the bottom as the engine keeps it.</summary>
        public Texture2D CreateTexture()
        {
            var texture = new Texture2D(width, height) { name = "frame " + index };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    texture.SetPixel(x, y, new Color32(data[i], data[i + 1], data[i + 2], data[i + 3]));
                }
            return texture;
        }
    }

    public partial class Decoder : IDisposable
    {
        readonly MemoryStream stream;
        readonly IEnumerator<AnimatedFrameResult> frames;
        int count;
        public int Width { get; }
        public int Height { get; }

        /// <summary>Reads the header's screen size; frames are decoded one at a time by NextImage.</summary>
        public Decoder(byte[] data)
        {
            if (data.Length < 10 || data[0] != 'G' || data[1] != 'I' || data[2] != 'F')
                throw new FormatException("not a GIF");
            Width = data[6] | data[7] << 8;
            Height = data[8] | data[9] << 8;
            stream = new MemoryStream(data);
            frames = ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha).GetEnumerator();
        }

        /// <summary>The next frame, or null after the last.</summary>
        public Image NextImage()
        {
            return frames.MoveNext() ? new Image(frames.Current, count++) : null;
        }

        public void Dispose()
        {
            frames.Dispose();
            stream.Dispose();
        }
    }
}
