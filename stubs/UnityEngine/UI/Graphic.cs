// Stand-in for the engine's Graphic, MaskableGraphic, Image and RawImage: properties only, nothing is drawn (UI).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaskable { void RecalculateMasking(); }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour, ICanvasElement
    {
        static Material defaultGraphicMaterialValue;

        protected Material m_Material;
        protected Color m_Color = Color.white;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultGraphicMaterialValue == null) defaultGraphicMaterialValue = new Material((Shader)null) { name = "Default UI Material" };
                return defaultGraphicMaterialValue;
            }
        }

        public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material != value) { m_Material = value; SetMaterialDirty(); } } }
        /// <summary>
        /// Always null in this stub; Unity's Graphic returns a plain white texture here when no
        /// subclass overrides it.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
        /// <summary>
        /// A fixed -1 in this stub; in Unity this is the CanvasRenderer's absolute depth, which is
        /// -1 only when the graphic is not drawn.
        /// </summary>
        public int depth { get { return -1; } }

        /// <summary>The nearest enabled Canvas on this object or a parent.</summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These dirty marks and Rebuild are empty here, so nothing is queued or rebuilt; Unity
        /// registers the graphic with the canvas update registry so its layout, mesh or material is
        /// rebuilt before rendering.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }

        /// <summary>The fades act at once: the CanvasRenderer's color is set to the target (the Graphic's color stays).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cr = canvasRenderer;
            if (cr == null || (!useRGB && !useAlpha)) return;
            var c = cr.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            cr.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false); }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
    }

    public abstract partial class MaskableGraphic : Graphic, IMaskable
    {
        /// <summary>
        /// Empty in this stub; Unity's MaskableGraphic recomputes its stencil and clipping state
        /// from the masks above it.
        /// </summary>
        public virtual void RecalculateMasking() { }

        public partial class CullStateChangedEvent : Events.UnityEvent<bool> { }
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        Sprite spriteValue;
        Sprite overrideSpriteValue;

        public Sprite sprite { get { return spriteValue; } set { if (spriteValue != value) { spriteValue = value; SetAllDirty(); } } }
        public Sprite overrideSprite { get { return activeSprite; } set { if (overrideSpriteValue != value) { overrideSpriteValue = value; SetAllDirty(); } } }
        Sprite activeSprite { get { return overrideSpriteValue != null ? overrideSpriteValue : spriteValue; } }
        public Type type { get; set; }
        public override Texture mainTexture { get { return activeSprite != null ? activeSprite.texture : null; } }
        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                float referencePpu = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePpu / referencePpu;
            }
        }

        public Image() { }

        /// <summary>Sizes the rect to the sprite's pixel size (divided by pixelsPerUnit) and collapses the anchors.</summary>
        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
            SetAllDirty();
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        Texture textureValue;

        public Texture texture { get { return textureValue; } set { if (textureValue != value) { textureValue = value; SetVerticesDirty(); SetMaterialDirty(); } } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return textureValue; } }

        public override void SetNativeSize()
        {
            if (textureValue == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.Round(textureValue.width * uvRect.width), Mathf.Round(textureValue.height * uvRect.height));
        }
    }
}
