// Stand-in for the engine's layout components, canvas scaler, raycaster, masks and effects: settings only, no layout pass (UI).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        RectOffset paddingValue = new RectOffset();
        TextAnchor childAlignmentValue = TextAnchor.UpperLeft;

        public RectOffset padding { get { return paddingValue; } set { paddingValue = value; SetDirty(); } }
        public TextAnchor childAlignment { get { return childAlignmentValue; } set { childAlignmentValue = value; SetDirty(); } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return 0; } }
        public virtual float flexibleWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { return 0; } }
        public virtual float flexibleHeight { get { return 0; } }
        public virtual int layoutPriority { get { return 0; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetDirty() { }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        int constraintCountValue = 2;

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get { return constraintCountValue; } set { constraintCountValue = Math.Max(1, value); } }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        float scaleFactorValue = 1f;

        public ScaleMode uiScaleMode { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get { return scaleFactorValue; } set { scaleFactorValue = Math.Max(0.01f, value); Apply(); } }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96;
        public float defaultSpriteDPI { get; set; } = 96;
        public float dynamicPixelsPerUnit { get; set; } = 1;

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
        public enum BlockingObjects { None, TwoD, ThreeD, All }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }

        public override void Raycast(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> resultAppendList) { }
    }
}
