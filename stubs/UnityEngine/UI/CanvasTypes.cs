// Stand-in for the engine's Canvas, CanvasGroup, CanvasRenderer and the text settings types (UI).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, Social = 9, Search = 10, DecimalPad = 11 }

    public partial class Font : Object
    {
        public int fontSize { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic { get { return true; } }

        public Font() { }
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font(fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size, fontNames = fontnames }; }
        public static string[] GetOSInstalledFontNames() { return new[] { "Arial" }; }
        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }

    [System.Serializable]
    public partial class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        float scaleFactorValue = 1f;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        public float scaleFactor { get { return scaleFactorValue; } set { scaleFactorValue = value > 0 ? value : scaleFactorValue; } }
        public bool isRootCanvas { get { return ParentCanvas() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var p = ParentCanvas(); p != null; p = p.ParentCanvas()) c = p;
                return c;
            }
        }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        public int renderOrder { get { return sortingOrder; } }

        Canvas ParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed partial class CanvasRenderer : Component
    {
        Color colorValue = Color.white;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasMoved { get { return false; } }
        public int absoluteDepth { get { return -1; } }
        public int materialCount { get; set; }

        public void SetColor(Color color) { colorValue = color; }
        public Color GetColor() { return colorValue; }
        public void SetAlpha(float alpha) { colorValue.a = alpha; }
        public float GetAlpha() { return colorValue.a; }
        public float GetInheritedAlpha()
        {
            float a = colorValue.a;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    a *= g.alpha;
                    if (g.ignoreParentGroups) break;
                }
            }
            return a;
        }
        public void Clear() { }
        public void SetMaterial(Material material, int index) { }
        public void SetTexture(Texture texture) { }
    }
}
