// Stand-in for the SimpleJSON plug-in (SimpleJSON): the text reader that turns JSON into a JSONNode tree.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    internal sealed class JSONParser
    {
        readonly string m_text;
        int m_pos;

        JSONParser(string text)
        {
            m_text = text;
        }

        // Null for empty or blank text; FormatException for malformed text.
        public static JSONNode Parse(string text)
        {
            if (text == null)
                return null;
            var parser = new JSONParser(text);
            if (parser.m_pos < text.Length && text[0] == '\uFEFF')
                parser.m_pos++;
            parser.SkipBlanks();
            if (parser.m_pos >= text.Length)
                return null;
            JSONNode root = parser.ReadValue(0);
            parser.SkipBlanks();
            if (parser.m_pos < text.Length)
                throw parser.Error("unexpected text after the end of the document");
            return root;
        }

        FormatException Error(string message)
        {
            return new FormatException("SimpleJSON: " + message + " at position " + m_pos.ToString(CultureInfo.InvariantCulture));
        }

        void SkipBlanks()
        {
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\uFEFF')
                {
                    m_pos++;
                }
                else if (c == '/' && m_pos + 1 < m_text.Length && m_text[m_pos + 1] == '/')
                {
                    while (m_pos < m_text.Length && m_text[m_pos] != '\n')
                        m_pos++;
                }
                else if (c == '/' && m_pos + 1 < m_text.Length && m_text[m_pos + 1] == '*')
                {
                    int end = m_text.IndexOf("*/", m_pos + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw Error("unterminated comment");
                    m_pos = end + 2;
                }
                else
                {
                    break;
                }
            }
        }

        JSONNode ReadValue(int depth)
        {
            if (depth > 512)
                throw Error("nesting too deep");
            SkipBlanks();
            if (m_pos >= m_text.Length)
                throw Error("unexpected end of text");
            char c = m_text[m_pos];
            switch (c)
            {
                case '{':
                    return ReadObject(depth);
                case '[':
                    return ReadArray(depth);
                case '"':
                    return new JSONString(ReadString());
                case 't':
                    ExpectWord("true");
                    return new JSONBool(true);
                case 'f':
                    ExpectWord("false");
                    return new JSONBool(false);
                case 'n':
                    ExpectWord("null");
                    return new JSONNull();
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                        return ReadNumber();
                    throw Error("unexpected character '" + c + "'");
            }
        }

        void ExpectWord(string word)
        {
            if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) != 0)
                throw Error("expected '" + word + "'");
            m_pos += word.Length;
        }

        JSONObject ReadObject(int depth)
        {
            var obj = new JSONObject();
            m_pos++;
            SkipBlanks();
            if (m_pos < m_text.Length && m_text[m_pos] == '}')
            {
                m_pos++;
                return obj;
            }
            while (true)
            {
                SkipBlanks();
                if (m_pos >= m_text.Length)
                    throw Error("unterminated object");
                if (m_text[m_pos] == '}')
                {
                    // trailing comma
                    m_pos++;
                    return obj;
                }
                if (m_text[m_pos] != '"')
                    throw Error("expected a quoted key");
                string key = ReadString();
                SkipBlanks();
                if (m_pos >= m_text.Length || m_text[m_pos] != ':')
                    throw Error("expected ':'");
                m_pos++;
                obj.Add(key, ReadValue(depth + 1));
                SkipBlanks();
                if (m_pos >= m_text.Length)
                    throw Error("unterminated object");
                char c = m_text[m_pos++];
                if (c == '}')
                    return obj;
                if (c != ',')
                    throw Error("expected ',' or '}'");
            }
        }

        JSONArray ReadArray(int depth)
        {
            var array = new JSONArray();
            m_pos++;
            SkipBlanks();
            if (m_pos < m_text.Length && m_text[m_pos] == ']')
            {
                m_pos++;
                return array;
            }
            while (true)
            {
                SkipBlanks();
                if (m_pos >= m_text.Length)
                    throw Error("unterminated array");
                if (m_text[m_pos] == ']')
                {
                    // trailing comma
                    m_pos++;
                    return array;
                }
                array.Add(ReadValue(depth + 1));
                SkipBlanks();
                if (m_pos >= m_text.Length)
                    throw Error("unterminated array");
                char c = m_text[m_pos++];
                if (c == ']')
                    return array;
                if (c != ',')
                    throw Error("expected ',' or ']'");
            }
        }

        string ReadString()
        {
            m_pos++;
            int start = m_pos;
            // fast path: no escapes
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos];
                if (c == '"')
                {
                    m_pos++;
                    return m_text.Substring(start, m_pos - 1 - start);
                }
                if (c == '\\')
                    break;
                m_pos++;
            }
            var sb = new StringBuilder(m_text, start, m_pos - start, m_pos - start + 16);
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (m_pos >= m_text.Length)
                    break;
                char e = m_text[m_pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (m_pos + 4 > m_text.Length
                            || !int.TryParse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            throw Error("bad \\u escape");
                        sb.Append((char)code);
                        m_pos += 4;
                        break;
                    default:
                        sb.Append(e);
                        break;
                }
            }
            throw Error("unterminated string");
        }

        JSONNumber ReadNumber()
        {
            int start = m_pos;
            if (m_text[m_pos] == '-')
                m_pos++;
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos];
                if ((c >= '0' && c <= '9') || c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
                    m_pos++;
                else
                    break;
            }
            string text = m_text.Substring(start, m_pos - start);
            double check;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out check))
                throw Error("bad number '" + text + "'");
            return new JSONNumber(text);
        }
    }
}
