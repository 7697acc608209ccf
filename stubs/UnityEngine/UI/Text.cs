// Stand-in for the engine's Text graphic, with rough preferred sizes (UI).
using System;

namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        protected string m_Text = "";
        Font fontValue;
        int fontSizeValue = 14;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                }
                else if (m_Text != value) m_Text = value;
                else return;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }
        public Font font { get { return fontValue; } set { if (fontValue != value) { fontValue = value; SetAllDirty(); } } }
        public int fontSize { get { return fontSizeValue; } set { if (fontSizeValue != value) { fontSizeValue = value; SetAllDirty(); } } }
        /// <summary>
        /// Setting these three marks nothing dirty, unlike Unity's Text.
        /// </summary>
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// Fixed at 1 here; Unity derives it from the canvas scale factor and font.
        /// </summary>
        public float pixelsPerUnit { get { return 1f; } }
        /// <summary>
        /// Null here, where Unity returns the font's texture.
        /// </summary>
        public override Texture mainTexture { get { return null; } }

        string[] Lines { get { return m_Text.Split('\n'); } }

        /// <summary>Rough width: the longest line's characters times half the font size.</summary>
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines) longest = Math.Max(longest, line.Length);
                return longest * fontSizeValue * 0.5f;
            }
        }
        /// <summary>Rough height: the lines times 1.2 font sizes (an empty text is one line).</summary>
        public virtual float preferredHeight { get { return Lines.Length * fontSizeValue * 1.2f * lineSpacing; } }
        public virtual float minWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float flexibleHeight { get { return -1; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
}
