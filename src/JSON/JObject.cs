using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PrintService.JSON
{
    /// <summary>
    /// One JSON value of any kind, as read by Parse. Numbers are kept as double: IntValue truncates
    /// the same number.
    /// </summary>
    public class JObject
    {
        public JObjectKind Kind { get; private set; }
        public Dictionary<string, JObject> ObjectValue { get; private set; }
        public List<JObject> ArrayValue { get; private set; }
        public string StringValue { get; private set; }
        public double FloatValue { get; private set; }
        public int IntValue { get { return (int)FloatValue; } }
        public bool BooleanValue { get; private set; }

        private JObject(JObjectKind kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// Parses a whole JSON text; malformed text throws ParseError with the character index
        /// where it went wrong.
        /// </summary>
        public static JObject Parse(string text)
        {
            int pos = 0;
            JObject value = ParseValue(text, ref pos);
            SkipWhiteSpace(text, ref pos);
            if (pos < text.Length)
            {
                throw new ParseError("Unexpected character after the value", pos);
            }
            return value;
        }

        private static void SkipWhiteSpace(string text, ref int pos)
        {
            while (pos < text.Length && " \t\r\n".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
        }

        private static void Expect(string text, ref int pos, char c)
        {
            SkipWhiteSpace(text, ref pos);
            if (pos >= text.Length || text[pos] != c)
            {
                throw new ParseError("Expected '" + c + "'", pos);
            }
            pos++;
        }

        private static JObject ParseValue(string text, ref int pos)
        {
            SkipWhiteSpace(text, ref pos);
            if (pos >= text.Length)
            {
                throw new ParseError("Unexpected end of text", pos);
            }
            char c = text[pos];
            if (c == '{') return ParseObject(text, ref pos);
            if (c == '[') return ParseArray(text, ref pos);
            if (c == '"') return new JObject(JObjectKind.String) { StringValue = ParseString(text, ref pos) };
            if (c == '-' || char.IsDigit(c)) return ParseNumber(text, ref pos);
            if (string.CompareOrdinal(text, pos, "true", 0, 4) == 0)
            {
                pos += 4;
                return new JObject(JObjectKind.Boolean) { BooleanValue = true };
            }
            if (string.CompareOrdinal(text, pos, "false", 0, 5) == 0)
            {
                pos += 5;
                return new JObject(JObjectKind.Boolean);
            }
            if (string.CompareOrdinal(text, pos, "null", 0, 4) == 0)
            {
                pos += 4;
                return new JObject(JObjectKind.Null);
            }
            throw new ParseError("Unknown word", pos);
        }

        private static JObject ParseObject(string text, ref int pos)
        {
            var result = new JObject(JObjectKind.Object) { ObjectValue = new Dictionary<string, JObject>() };
            pos++;
            SkipWhiteSpace(text, ref pos);
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                return result;
            }
            while (true)
            {
                SkipWhiteSpace(text, ref pos);
                if (pos >= text.Length || text[pos] != '"')
                {
                    throw new ParseError("Expected a name in quotes", pos);
                }
                string name = ParseString(text, ref pos);
                Expect(text, ref pos, ':');
                result.ObjectValue[name] = ParseValue(text, ref pos);
                SkipWhiteSpace(text, ref pos);
                if (pos < text.Length && text[pos] == '}')
                {
                    pos++;
                    return result;
                }
                Expect(text, ref pos, ',');
            }
        }

        private static JObject ParseArray(string text, ref int pos)
        {
            var result = new JObject(JObjectKind.Array) { ArrayValue = new List<JObject>() };
            pos++;
            SkipWhiteSpace(text, ref pos);
            if (pos < text.Length && text[pos] == ']')
            {
                pos++;
                return result;
            }
            while (true)
            {
                result.ArrayValue.Add(ParseValue(text, ref pos));
                SkipWhiteSpace(text, ref pos);
                if (pos < text.Length && text[pos] == ']')
                {
                    pos++;
                    return result;
                }
                Expect(text, ref pos, ',');
            }
        }

        private static string ParseString(string text, ref int pos)
        {
            var result = new StringBuilder();
            int start = pos++;
            while (pos < text.Length)
            {
                char c = text[pos++];
                if (c == '"')
                {
                    return result.ToString();
                }
                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                {
                    break;
                }
                char e = text[pos++];
                int index = "\"\\/bfnrt".IndexOf(e);
                if (index >= 0)
                {
                    result.Append("\"\\/\b\f\n\r\t"[index]);
                }
                else if (e == 'u' && pos + 4 <= text.Length
                    && int.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out index))
                {
                    result.Append((char)index);
                    pos += 4;
                }
                else
                {
                    throw new ParseError("Bad escape", pos - 1);
                }
            }
            throw new ParseError("Unterminated string", start);
        }

        private static JObject ParseNumber(string text, ref int pos)
        {
            int start = pos;
            if (text[pos] == '-') pos++;
            while (pos < text.Length && "0123456789+-.eE".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            double value;
            if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new ParseError("Bad number", start);
            }
            return new JObject(JObjectKind.Number) { FloatValue = value };
        }
    }
}
