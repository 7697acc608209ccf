// Stand-in for the engine's Canvas, CanvasGroup, CanvasRenderer and the text settings types (UI).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public partial class Font : Object
    {
        public int fontSize { get; set; }
        public string[] fontNames { get; set; } = new string[0];

        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>
        /// Only the name and size are recorded; no OS font is loaded as in Unity.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font(fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size, fontNames = fontnames }; }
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
        float scaleFactorValue = 1f;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        public float scaleFactor { get { return scaleFactorValue; } set { scaleFactorValue = value > 0 ? value : scaleFactorValue; } }
        public bool isRootCanvas { get { return ParentCanvas() == null; } }

        Canvas ParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed partial class CanvasRenderer : Component
    {
        Color colorValue = Color.white;

        public void SetColor(Color color) { colorValue = color; }
        public Color GetColor() { return colorValue; }
        /// <summary>
        /// Clear and SetTexture do nothing, whereas in Unity they clear the renderer's geometry and
        /// set its texture.
        /// </summary>
        public void Clear() { }
        public void SetTexture(Texture texture) { }
    }
}
