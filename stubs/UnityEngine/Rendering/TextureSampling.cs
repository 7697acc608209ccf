// Stand-in for the engine's texture sampling settings, float texture formats and depth compare values: values are kept; pixels stay 8-bit.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
    }

    public partial class RenderTexture
    {
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            return GetTemporary(width, height, depth, format, readWrite);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
