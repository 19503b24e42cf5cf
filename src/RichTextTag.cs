/*
 * Builds Unity rich-text markup. Tags come only from factory methods such as Color, since the
 * constructor is private, and AddRichTextTags wraps text in them.
 */
using UnityEngine;

public class RichTextTag
{
    private string m_strOpen;
    private string m_strClose;

    private RichTextTag(string strOpen, string strClose)
    {
        m_strOpen = strOpen;
        m_strClose = strClose;
    }

    // The first tag is the outermost.
    public static string AddRichTextTags(string strText, params RichTextTag[] aTags)
    {
        string strRes = strText;
        for (int i = aTags.Length - 1; i >= 0; i--)
        {
            strRes = aTags[i].m_strOpen + strRes + aTags[i].m_strClose;
        }

        return strRes;
    }

    // <color=#RRGGBB>text</color>
    public static RichTextTag Color(UnityEngine.Color kColor)
    {
        string strHex = ToHex(kColor.r) + ToHex(kColor.g) + ToHex(kColor.b);
        return new RichTextTag("<color=#" + strHex + ">", "</color>");
    }

    private static string ToHex(float fChannel)
    {
        // Clamps to 0–1, scales to 0–255 and writes two uppercase hex digits; r 1, g 0.5, b 0
        // gives FF8000. Alpha is not written.
        return Mathf.RoundToInt(Mathf.Clamp01(fChannel) * 255).ToString("X2");
    }
}
