// Stand-in for TextMesh Pro's UI text: keeps its settings and measures text with the fixed metric of UI.TextMetric.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : Object { }
    public class TMP_TextInfo { public int lineCount; public int characterCount; }

    public class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public FontStyles fontStyle { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        /// <summary>
        /// Here this is only an alias of fontSharedMaterial, while TMP's fontMaterial gives the
        /// text its own instance of the material.
        /// </summary>
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        bool Wraps => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;

        /// <summary>
        /// Sizes come from the fixed TextMetric, not from the font asset's glyphs as in TMP, so
        /// font and fontStyle change nothing.
        /// </summary>
        public Vector2 GetPreferredValues(string s, float width, float height) => TextMetric.Size(s, fontSize, width, Wraps, richText, out _);
        public Vector2 GetPreferredValues(string s) => TextMetric.Size(s, fontSize, 0, false, richText, out _);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(text, width, height);
        public Vector2 GetPreferredValues() => GetPreferredValues(text);
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues(text, rectTransform.rect.width, 0).y;
        /// <summary>
        /// This is empty here, while in TMP it regenerates the text mesh and textInfo; this stub
        /// recomputes textInfo on each read instead.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        // Laid out at the rect's width, as the mesh would be.
        public TMP_TextInfo textInfo
        {
            get
            {
                TextMetric.Size(text, fontSize, rectTransform.rect.width, Wraps, richText, out int n);
                return new TMP_TextInfo { lineCount = n, characterCount = TextMetric.Visible(text, richText).Length };
            }
        }
        public void SetText(string s) => text = s;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
