// Stand-in for the Unity engine: UnityEngine.UI Text. It keeps its values; preferredWidth and preferredHeight are an
// estimate from the characters (CJK a full em, Latin about half), the lines and the font size, wrapping at the
// rectangle's width when horizontalOverflow is Wrap, as Unity's layout asks its text generator.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] float m_LineSpacing = 1;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }

        static readonly Regex s_tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        string plain { get { return m_RichText ? s_tags.Replace(m_Text, "") : m_Text; } }

        float em(char c)
        {
            if (c == ' ') return 0.28f;
            if (c == '\t') return 1.12f;
            if (c >= 0x2E80 || (c >= 0x1100 && c <= 0x11FF)) return 1f;
            if (char.IsUpper(c)) return 0.67f;
            return 0.52f;
        }

        // Line widths in pixels; with maxWidth > 0 lines break at word boundaries (any CJK character is one).
        List<float> layout(float maxWidth)
        {
            List<float> lines = new List<float>();
            float size = m_FontSize;
            foreach (string para in plain.Replace("\r", "").Split('\n'))
            {
                float w = 0;
                int i = 0;
                while (i < para.Length)
                {
                    int j = i + 1;
                    bool word = para[i] != ' ' && em(para[i]) < 1f;
                    if (word) while (j < para.Length && para[j] != ' ' && em(para[j]) < 1f) j++;
                    float tw = 0;
                    for (int k = i; k < j; k++) tw += em(para[k]) * size;
                    if (maxWidth > 0 && w > 0 && w + tw > maxWidth)
                    {
                        lines.Add(w);
                        w = 0;
                        if (para[i] == ' ') { i = j; continue; }
                    }
                    if (maxWidth > 0 && tw > maxWidth && j - i > 1)
                    {
                        for (int k = i; k < j; k++)
                        {
                            float cw = em(para[k]) * size;
                            if (w > 0 && w + cw > maxWidth) { lines.Add(w); w = 0; }
                            w += cw;
                        }
                    }
                    else w += tw;
                    i = j;
                }
                lines.Add(w);
            }
            return lines;
        }

        public virtual float preferredWidth
        {
            get
            {
                // The font, fontStyle and resizeTextForBestFit play no part in this or
                // preferredHeight, whereas Unity measures with the font's glyphs.
                if (m_Text.Length == 0) return 0;
                float max = 0;
                foreach (float w in layout(0)) max = Mathf.Max(max, w);
                return max;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0) return 0;
                RectTransform rt = rectTransform;
                float width = m_HorizontalOverflow == HorizontalWrapMode.Wrap && rt != null ? rt.rect.width : 0;
                int lines = layout(width > 0 ? width : 0).Count;
                float lineHeight = m_FontSize * 1.15f;
                return lineHeight + (lines - 1) * lineHeight * m_LineSpacing;
            }
        }
    }
}
