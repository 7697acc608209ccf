// Stand-in for the engine's TextMesh Pro text components and font asset (UI).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 544, CenterGeoAligned = 528,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public partial class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;
    }

    public partial class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";
        float fontSizeValue = 36f;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value ?? "";
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get { return fontSizeValue; } set { if (fontSizeValue != value) { fontSizeValue = value; SetVerticesDirty(); } } }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }

        /// <summary>Rough width: the longest line's characters times half the font size.</summary>
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in m_text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSizeValue * 0.5f;
            }
        }
        /// <summary>
        /// This is estimated like the width: each line counts as 1.2 font sizes, so two lines at
        /// size 36 give 86.4. TMP measures the laid-out glyphs instead.
        /// </summary>
        public virtual float preferredHeight { get { return m_text.Split('\n').Length * fontSizeValue * 1.2f; } }
        public Vector2 GetPreferredValues() { return new Vector2(preferredWidth, preferredHeight); }
        public Vector2 GetPreferredValues(string text)
        {
            var saved = m_text;
            m_text = text ?? "";
            var v = GetPreferredValues();
            m_text = saved;
            return v;
        }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }
        public void SetText(System.Text.StringBuilder sourceText) { text = sourceText.ToString(); }

        // TMP's SetText formats "{0}" and "{0:2}" (the digit after the colon is the decimals).
        static string Format(string format, params float[] args)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                int close = format[i] == '{' ? format.IndexOf('}', i) : -1;
                if (close < 0) { sb.Append(format[i]); continue; }
                var spec = format.Substring(i + 1, close - i - 1).Split(':');
                if (!int.TryParse(spec[0], out int index) || index >= args.Length) { sb.Append(format[i]); continue; }
                int decimals = spec.Length > 1 && int.TryParse(spec[1], out int d) ? d : 0;
                sb.Append(args[index].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                i = close;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unlike TMP, which rebuilds the text geometry here, both overloads do nothing.
        /// </summary>
        public virtual void ForceMeshUpdate() { }
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    /// <summary>The world-space text; it needs no canvas.</summary>
    public partial class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}
