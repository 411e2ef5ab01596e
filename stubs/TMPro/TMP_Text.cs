// Stand-in for the Unity engine (TMPro): text components keep their text and raise TextChanged; nothing is drawn.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535,
    }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { public Material material { get; set; } }
    public class TMP_SpriteAsset : TMP_Asset { }

    /// <summary>Base of TextMeshProUGUI and TextMeshPro. A change of text on an object that is active in the hierarchy raises TextChanged.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Raised when a text component's text changes while its GameObject is active in the hierarchy (the console start prints it).</summary>
        public static event Action<TMP_Text> TextChanged;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected float m_characterSpacing, m_wordSpacing, m_lineSpacing, m_paragraphSpacing;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleWords = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected bool m_isRightToLeft;
        [SerializeField] protected bool m_parseCtrlCharacters = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                if (gameObject != null && gameObject.activeInHierarchy) TextChanged?.Invoke(this);
            }
        }
        /// <summary>A text that comes into view with something to show raises TextChanged too (the screen would show it).</summary>
        void OnEnable() { if (!string.IsNullOrEmpty(m_text)) TextChanged?.Invoke(this); }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        /// <summary>
        /// This stub returns the shared material, so a change made through fontMaterial reaches
        /// every text that shares it. TMP instead gives this component its own material instance on
        /// first access.
        /// </summary>
        public virtual Material fontMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public virtual Color32 faceColor { get => m_faceColor; set => m_faceColor = value; }
        public virtual Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }
        public virtual float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public FontWeight fontWeight { get => m_fontWeight; set => m_fontWeight = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public bool enableWordWrapping { get => m_TextWrappingMode != TextWrappingModes.NoWrap; set => m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public bool parseCtrlCharacters { get => m_parseCtrlCharacters; set => m_parseCtrlCharacters = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float wordSpacing { get => m_wordSpacing; set => m_wordSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float paragraphSpacing { get => m_paragraphSpacing; set => m_paragraphSpacing = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public int maxVisibleWords { get => m_maxVisibleWords; set => m_maxVisibleWords = value; }
        public int maxVisibleLines { get => m_maxVisibleLines; set => m_maxVisibleLines = value; }
        public int pageToDisplay { get => m_pageToDisplay; set => m_pageToDisplay = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }
        /// <summary>
        /// Always false in this stub. TMP reports whether the laid-out text exceeds its rectangle.
        /// </summary>
        public bool isTextOverflowing => false;
        /// <summary>
        /// Nothing in this stub sets this flag when a property changes, whereas TMP's setters mark
        /// it true.
        /// </summary>
        public bool havePropertiesChanged { get; set; }
        /// <summary>Rough size: half the font size per visible character, one line per line break.</summary>
        public float preferredWidth { get { float w = 0; foreach (var l in GetParsedText().Split('\n')) w = Mathf.Max(w, l.Length * m_fontSize * 0.5f); return w; } }
        /// <summary>
        /// Estimated as 1.2 times the font size per line rather than measured from font metrics as
        /// TMP does. For example, 36-point text with one line break gives 2 × 36 × 1.2 = 86.4.
        /// </summary>
        public float preferredHeight => (GetParsedText().Split('\n').Length) * m_fontSize * 1.2f;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text) { var was = m_text; m_text = text; var v = GetPreferredValues(); m_text = was; return v; }

        /// <summary>
        /// This pattern removes anything between angle brackets, so an unknown tag such as
        /// "&lt;foo&gt;" is stripped as well. TMP leaves text that is not a recognised tag visible.
        /// </summary>
        static readonly Regex tags = new Regex("<[^<>]*>");
        /// <summary>The text without its rich text tags.</summary>
        public string GetParsedText() => m_text == null ? string.Empty : m_isRichText ? tags.Replace(m_text, string.Empty) : m_text;
        /// <summary>
        /// Empty in this stub, so no layout or text info is produced. TMP rebuilds the mesh and its
        /// text info here.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        public void UpdateMeshPadding() { }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
        public void SetText(char[] sourceText) => text = sourceText == null ? null : new string(sourceText);
        public void SetText(char[] sourceText, int start, int length) => text = new string(sourceText, start, length);
        /// <summary>As TMP: {0}..{7} take the arguments; {0:2} gives 2 decimals, {0:00.0} pads and rounds as that pattern.</summary>
        public void SetText(string sourceText, params float[] args) => text = Format(sourceText, args);

        internal static string Format(string source, float[] args)
        {
            if (source == null) return null;
            var sb = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i + 1) : -1;
                if (close > i + 1)
                {
                    var inner = source.Substring(i + 1, close - i - 1);
                    int colon = inner.IndexOf(':');
                    var indexPart = colon < 0 ? inner : inner.Substring(0, colon);
                    if (int.TryParse(indexPart, NumberStyles.None, CultureInfo.InvariantCulture, out int index) && index >= 0 && index < args.Length)
                    {
                        sb.Append(FormatFloat(args[index], colon < 0 ? null : inner.Substring(colon + 1)));
                        i = close;
                        continue;
                    }
                }
                sb.Append(source[i]);
            }
            return sb.ToString();
        }
        static string FormatFloat(float value, string spec)
        {
            var inv = CultureInfo.InvariantCulture;
            if (float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) > 7.9e27f) return value.ToString(inv);
            if (string.IsNullOrEmpty(spec)) return ((decimal)value).ToString("0.#########", inv);
            if (int.TryParse(spec, NumberStyles.None, inv, out int precision)) return Math.Round((decimal)value, precision, MidpointRounding.AwayFromZero).ToString("F" + precision, inv);
            return ((decimal)value).ToString(spec, inv);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        /// <summary>
        /// Only stored here. TMP's TextMeshPro passes the sorting order on to its renderer.
        /// </summary>
        [SerializeField] int m_sortingOrder;
        public int sortingOrder { get => m_sortingOrder; set => m_sortingOrder = value; }
    }
}
