// Stand-in for the engine's textures and sprites: pixels are kept in memory (row 0 at the bottom);
// PNG/JPEG go through StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }

    public partial class Texture : Object
    {
        Color32[] data;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureFormat format { get; protected set; } = TextureFormat.RGBA32;
        internal Color32[] pixels { get { if (data == null || data.Length != width * height) data = new Color32[width * height]; return data; } set { data = value; } }
        /// <summary>
        /// This returns the instance ID, not a graphics API handle as Unity does.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
        internal void Fill(Color32 c) { Array.Fill(pixels, c); }

        /// <summary>The pixels as bytes in the texture's format.</summary>
        internal byte[] Bytes(TextureFormat f)
        {
            var p = pixels;
            // This always gives four bytes a pixel, whatever the format. Unity sizes raw data by
            // format, such as three bytes a pixel for RGB24.
            var b = new byte[p.Length * 4];
            for (int i = 0, j = 0; i < p.Length; i++, j += 4)
            {
                var c = p[i];
                if (f == TextureFormat.ARGB32) { b[j] = c.a; b[j + 1] = c.r; b[j + 2] = c.g; b[j + 3] = c.b; }
                else { b[j] = c.r; b[j + 1] = c.g; b[j + 2] = c.b; b[j + 3] = c.a; }
            }
            return b;
        }

        /// <summary>Nearest-neighbour copy of src scaled onto this texture.</summary>
        internal void CopyScaled(Texture src)
        {
            var s = src.pixels; var d = pixels;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    d[y * width + x] = s[(y * src.height / height) * src.width + x * src.width / width];
        }
    }

    public partial class Texture2D : Texture
    {
        static Texture2D()
        {
            StbImageSharp.StbImage.stbi_set_flip_vertically_on_load(1);
            StbImageWriteSharp.StbImageWrite.stbi_flip_vertically_on_write(1);
        }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            // With no active render texture this returns without reading. Unity reads from the
            // screen instead.
            if (src == null) return;
            var s = src.pixels; var d = pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.width && sy < src.height && dx < width && dy < height) d[dy * width + dx] = s[sy * src.width + sx];
                }
        }
        /// <summary>
        /// The body is empty because pixels already live in memory, where Unity would upload them
        /// to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// Coordinates go straight into the array here. Unity clamps or repeats out-of-range
        /// coordinates by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public NativeArray<T> GetRawTextureData<T>() where T : struct { return new NativeArray<T>((T[])(object)Bytes(format)); }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Bytes(TextureFormat.RGBA32), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        /// <summary>Decodes a PNG or JPEG and resizes the texture to it; false (texture unchanged) if it is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = img.Width;
            height = img.Height;
            var p = pixels;
            for (int i = 0; i < p.Length; i++) p[i] = new Color32(img.Data[i * 4], img.Data[i * 4 + 1], img.Data[i * 4 + 2], img.Data[i * 4 + 3]);
            return true;
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
