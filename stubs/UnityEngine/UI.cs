// Stand-in for Unity's uGUI (Graphic, Image, Text, InputField, CanvasScaler, RectMask2D) and EventSystems pointer interfaces.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    // Fixed metric shared with TMP: a character is 0.5 * fontSize wide, a line 1.2 * fontSize tall.
    public static class TextMetric
    {
        static readonly Regex tags = new Regex("<[^<>]*>");
        public static string Visible(string s, bool rich) => rich ? tags.Replace(s ?? "", "") : s ?? "";
        public static List<string> Lines(string visible, float fontSize, float width, bool wrap)
        {
            var lines = new List<string>();
            float cw = 0.5f * fontSize;
            int max = wrap && width > 0 && !float.IsInfinity(width) && cw > 0 ? Math.Max(1, (int)Math.Floor(width / cw + 1e-4f)) : int.MaxValue;
            foreach (string para in visible.Replace("\r", "").Split('\n'))
            {
                if (max == int.MaxValue || para.Length <= max) { lines.Add(para); continue; }
                var line = new StringBuilder();
                foreach (string word in para.Split(' '))
                {
                    string w = word;
                    if (line.Length > 0 && line.Length + 1 + w.Length > max) { lines.Add(line.ToString()); line.Clear(); }
                    else if (line.Length > 0) line.Append(' ');
                    while (w.Length > max) { if (line.Length > 0) { lines.Add(line.ToString()); line.Clear(); } lines.Add(w.Substring(0, max)); w = w.Substring(max); }
                    line.Append(w);
                }
                lines.Add(line.ToString());
            }
            return lines;
        }
        public static Vector2 Size(string text, float fontSize, float width, bool wrap, bool rich, out int lineCount)
        {
            string v = Visible(text, rich);
            if (v.Length == 0) { lineCount = 0; return Vector2.zero; }
            var lines = Lines(v, fontSize, width, wrap);
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.TrimEnd(' ').Length);
            lineCount = lines.Count;
            return new Vector2(longest * 0.5f * fontSize, lines.Count * 1.2f * fontSize);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>
        /// This is empty here, while in Unity it flags the graphic's layout, vertices and material
        /// for rebuild.
        /// </summary>
        public void SetAllDirty() { }
    }

    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
        public FillMethod fillMethod { get; set; }
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public float preferredWidth => TextMetric.Size(text, fontSize, 0, false, supportRichText, out _).x;
        /// <summary>
        /// Measured with the fixed TextMetric rather than the font, so lineSpacing and the font
        /// have no effect on it, unlike Unity's Text.
        /// </summary>
        public float preferredHeight => TextMetric.Size(text, fontSize, rectTransform.rect.width, horizontalOverflow == HorizontalWrapMode.Wrap, supportRichText, out _).y;
    }

    public class Selectable : MonoBehaviour { public bool interactable { get; set; } = true; }

    [RequireComponent(typeof(RectTransform))]
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        internal static InputField focused;
        string value = "";
        ContentType type;
        Text shown;
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public Text textComponent { get => shown; set { shown = value; Show(); } }
        public ContentType contentType { get => type; set { type = value; Show(); } }
        /// <summary>
        /// This is always false here, while Unity's inputType is an InputField.InputType enum
        /// value, not a bool.
        /// </summary>
        public bool inputType => false;
        public string text { get => value; set { this.value = value ?? ""; Show(); } }
        public bool isFocused => ReferenceEquals(focused, this) && !destroyed && gameObject.activeInHierarchy;
        public void ActivateInputField() => focused = this;
        public void DeactivateInputField() { if (ReferenceEquals(focused, this)) focused = null; }
        public void Select() => ActivateInputField();

        void Show() { if (shown != null) shown.text = type == ContentType.Password ? new string('*', value.Length) : value; }

        internal static void TypeChar(char c)
        {
            if (c < ' ' || focused == null || !focused.isFocused || !focused.interactable) return;
            if (focused.characterLimit > 0 && focused.value.Length >= focused.characterLimit) return;
            focused.text = focused.value + c;
        }
        internal static void Backspace()
        {
            if (focused != null && focused.isFocused && focused.value.Length > 0) focused.text = focused.value.Substring(0, focused.value.Length - 1);
        }
    }

    /// <summary>
    /// This only stores its settings, while Unity's CanvasScaler also works out the canvas scale
    /// factor from them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
    }

    /// <summary>
    /// This is empty here, while Unity's RectMask2D clips child graphics to its rect.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : MonoBehaviour { }

    /// <summary>
    /// This is empty here, while in Unity it raycasts the canvas's graphics to deliver pointer
    /// events.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public Vector2 position { get; set; } }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { public static EventSystem current { get; set; } }
}
