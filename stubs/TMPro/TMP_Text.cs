// Stand-in for TextMeshPro (TMPro) text: keeps the text and its settings; the text info (characters, links, vertex colours) comes from the rich text with a plain fixed-advance layout, since no font is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Vector3 bottomLeft;
        public Vector3 topRight;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string m_linkId;
        internal string m_linkText;

        public string GetLinkID()
        {
            return m_linkId ?? string.Empty;
        }

        public string GetLinkText()
        {
            return m_linkText ?? string.Empty;
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        // a copy of the vertex data whose arrays do not share storage with this one's
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++)
                copy[i].colors32 = meshInfo[i].colors32 == null ? null : (Color32[])meshInfo[i].colors32.Clone();
            return copy;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // a tag that TextMeshPro's rich text would take out of the shown text
        static readonly Regex s_tag = new Regex("<(/?)([a-zA-Z][a-zA-Z\\-]*|#[0-9a-fA-F]{3,8})(=[^<>]*)?( [^<>]*)?>", RegexOptions.CultureInvariant);

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] float m_fontSize = 36f;

        TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                    return;
                m_text = newText;
                m_textInfo = null;
                SetVerticesDirty();
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                m_fontSize = value;
                m_textInfo = null;
                SetVerticesDirty();
            }
        }

        public override Color color
        {
            get => base.color;
            set
            {
                base.color = value;
                m_textInfo = null;
            }
        }

        // the text info of the current text, made again when the text or its settings change
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    ForceMeshUpdate();
                return m_textInfo;
            }
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText?.ToString();
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            RectTransform rect = rectTransform;
            Rect r = rect != null ? rect.rect : new Rect(0f, 0f, 0f, 0f);
            m_textInfo = Generate(m_text, r.width, new Vector2(r.xMin, r.yMax));
        }

        // the vertex data lives in textInfo and nothing is uploaded anywhere
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        // the size the given text would take when wrapped at the given width (no wrapping when width is 0)
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            TMP_TextInfo info = Generate(text ?? string.Empty, width, Vector2.zero);
            float right = 0f;
            for (int i = 0; i < info.characterCount; i++)
                right = Mathf.Max(right, info.characterInfo[i].topRight.x);
            return new Vector2(right, info.lineCount * LineHeight);
        }

        float Advance => m_fontSize * 0.5f;
        float LineHeight => m_fontSize * 1.2f;

        // strips the rich-text tags, records the links and lays the characters out in lines going down from
        // the top left corner at origin, with a fixed advance, wrapping at the width when it is positive
        TMP_TextInfo Generate(string source, float width, Vector2 origin)
        {
            var shown = new StringBuilder(source.Length);
            var links = new List<TMP_LinkInfo>();
            int linkStart = -1;
            string linkId = null;
            int position = 0;
            foreach (Match tag in s_tag.Matches(source))
            {
                shown.Append(source, position, tag.Index - position);
                position = tag.Index + tag.Length;
                string name = tag.Groups[2].Value.ToLowerInvariant();
                bool closing = tag.Groups[1].Value == "/";
                if (name == "br")
                {
                    shown.Append('\n');
                }
                else if (name == "link" && !closing)
                {
                    linkStart = shown.Length;
                    linkId = tag.Groups[3].Value.TrimStart('=').Trim().Trim('"', '\'');
                }
                else if (name == "link" && closing && linkStart >= 0)
                {
                    links.Add(new TMP_LinkInfo
                    {
                        linkTextfirstCharacterIndex = linkStart,
                        linkTextLength = shown.Length - linkStart,
                        m_linkId = linkId,
                        m_linkText = shown.ToString(linkStart, shown.Length - linkStart)
                    });
                    linkStart = -1;
                }
            }
            shown.Append(source, position, source.Length - position);

            var info = new TMP_TextInfo
            {
                characterCount = shown.Length,
                // like TextMeshPro's, the array has room to spare: entry 0 exists even for an empty text
                characterInfo = new TMP_CharacterInfo[Math.Max(shown.Length, 8)],
                linkCount = links.Count,
                linkInfo = links.ToArray()
            };
            var colors = new Color32[shown.Length * 4];
            Color32 c = color;
            for (int i = 0; i < colors.Length; i++)
                colors[i] = c;
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };

            float x = 0f;
            int line = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                char ch = shown[i];
                if (ch != '\n' && width > 0f && x > 0f && x + Advance > width)
                {
                    x = 0f;
                    line++;
                }
                float top = origin.y - line * LineHeight;
                float left = origin.x + x;
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = ch,
                    index = i,
                    materialReferenceIndex = 0,
                    vertexIndex = i * 4,
                    bottomLeft = new Vector3(left, top - LineHeight, 0f),
                    topRight = new Vector3(ch == '\n' ? left : left + Advance, top, 0f)
                };
                if (ch == '\n')
                {
                    x = 0f;
                    line++;
                }
                else
                {
                    x += Advance;
                }
            }
            info.lineCount = shown.Length == 0 ? 0 : line + 1;
            return info;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // the index of the link under a screen point, or -1; the characters sit at their laid-out places
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rect = text.rectTransform;
            if (rect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, position, camera, out Vector2 local))
                return -1;
            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.linkCount && i < info.linkInfo.Length; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                for (int c = link.linkTextfirstCharacterIndex; c < link.linkTextfirstCharacterIndex + link.linkTextLength && c < info.characterCount; c++)
                {
                    TMP_CharacterInfo ch = info.characterInfo[c];
                    if (local.x >= ch.bottomLeft.x && local.x <= ch.topRight.x && local.y >= ch.bottomLeft.y && local.y <= ch.topRight.y)
                        return i;
                }
            }
            return -1;
        }
    }
}
