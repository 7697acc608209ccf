// Stand-in for the engine's layout components, canvas scaler, raycaster, masks and effects: settings only, no layout pass (UI).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Every layout value is 0 and the calculate methods do nothing, so these groups never
        /// place their children; Unity sizes and positions child rects from their layout elements.
        /// </summary>
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return 0; } }
        public virtual float flexibleWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { return 0; } }
        public virtual float flexibleHeight { get { return 0; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        protected void SetDirty() { }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        float scaleFactorValue = 1f;

        public ScaleMode uiScaleMode { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get { return scaleFactorValue; } set { scaleFactorValue = Math.Max(0.01f, value); Apply(); } }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float defaultSpriteDPI { get; set; } = 96;

        protected override void OnEnable() { base.OnEnable(); Apply(); }
        protected virtual void Update() { Apply(); }

        /// <summary>Sets the canvas scale factor for the screen as the scale mode says.</summary>
        void Apply()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float factor = scaleFactorValue;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0 && referenceResolution.y > 0)
            {
                float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: factor = Math.Min(w, h); break;
                    case ScreenMatchMode.Shrink: factor = Math.Max(w, h); break;
                    default: factor = Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), matchWidthOrHeight)); break;
                }
            }
            else if (uiScaleMode == ScaleMode.ConstantPhysicalSize) factor = Screen.dpi / defaultSpriteDPI;
            canvas.scaleFactor = factor;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Empty, so no graphic is ever hit; Unity appends each raycast-target graphic under the
        /// pointer, sorted by depth.
        /// </summary>
        public override void Raycast(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> resultAppendList) { }
    }
}
