/*
 * Parses JSON text into a tree of JObject values with a hand-written recursive-descent reader.
 * Parse creates one Parser holding the text and a shared cursor Pos. ParseValue looks at the first
 * non-blank character and hands objects and arrays to ParseList, which calls back into ParseValue
 * for each item, so nesting is plain recursion. Every helper advances the same Pos, and each error
 * reports the Pos where reading stopped. Only the property that matches Kind is filled; the rest
 * keep their defaults.
 */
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
        /// <summary>
        /// Casts the stored double, so the fraction is dropped toward zero: -1.5 gives -1 and 2.9
        /// gives 2.
        /// </summary>
        public int IntValue { get { return (int)FloatValue; } }
        public bool BooleanValue { get; private set; }

        /// <summary>
        /// Private, so values come only from Parse; each kind then sets just its own property,
        /// which leaves, for example, ArrayValue null on a string.
        /// </summary>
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
            var parser = new Parser { Text = text };
            JObject value = parser.ParseValue();
            // Blanks after the value are allowed but nothing else is: in "{} x" the value ends at
            // 2, and the error points at the x at 3.
            if (parser.SkipWhiteSpace() < text.Length)
            {
                throw new ParseError("Unexpected character after the value", parser.Pos);
            }
            return value;
        }

        private class Parser
        {
            public string Text;
            public int Pos;

            /// <summary>Moves past white space and returns the position of the next character.</summary>
            public int SkipWhiteSpace()
            {
                while (Pos < Text.Length && " \t\r\n".IndexOf(Text[Pos]) >= 0)
                {
                    Pos++;
                }
                return Pos;
            }

            /// <summary>
            /// Skips blanks first, so the cursor rests on the next real character whether or not it
            /// matches; c itself is not consumed.
            /// </summary>
            private bool Next(char c)
            {
                return SkipWhiteSpace() < Text.Length && Text[Pos] == c;
            }

            private void Expect(char c)
            {
                if (!Next(c))
                {
                    throw new ParseError("Expected '" + c + "'", Pos);
                }
                Pos++;
            }

            /// <summary>
            /// Matches the letters only and does not check what follows, so "truex" reads true and
            /// then fails on the x. A partial word such as "nul]" does not match and leaves Pos
            /// alone, so "[nul]" ends as Unknown word at 1.
            /// </summary>
            private bool Word(string word)
            {
                if (string.CompareOrdinal(Text, Pos, word, 0, word.Length) != 0)
                {
                    return false;
                }
                Pos += word.Length;
                return true;
            }

            public JObject ParseValue()
            {
                if (SkipWhiteSpace() >= Text.Length)
                {
                    throw new ParseError("Unexpected end of text", Pos);
                }
                char c = Text[Pos];
                if (c == '{')
                {
                    var result = new JObject(JObjectKind.Object) { ObjectValue = new Dictionary<string, JObject>() };
                    ParseList('}', () =>
                    {
                        if (!Next('"'))
                        {
                            throw new ParseError("Expected a name in quotes", Pos);
                        }
                        string name = ParseString();
                        Expect(':');
                        // A repeated name overwrites the earlier value, so {"a":1,"a":2} keeps 2.
                        result.ObjectValue[name] = ParseValue();
                    });
                    return result;
                }
                if (c == '[')
                {
                    var result = new JObject(JObjectKind.Array) { ArrayValue = new List<JObject>() };
                    ParseList(']', () => result.ArrayValue.Add(ParseValue()));
                    return result;
                }
                if (c == '"') return new JObject(JObjectKind.String) { StringValue = ParseString() };
                // A leading '-' or digit starts a number; ParseNumber leaves the rest of the
                // checking to double.TryParse.
                if (c == '-' || char.IsDigit(c)) return ParseNumber();
                if (Word("true")) return new JObject(JObjectKind.Boolean) { BooleanValue = true };
                if (Word("false")) return new JObject(JObjectKind.Boolean);
                if (Word("null")) return new JObject(JObjectKind.Null);
                throw new ParseError("Unknown word", Pos);
            }

            /// <summary>Reads the comma-separated items of an object or array up to its closing character.</summary>
            private void ParseList(char close, Action parseItem)
            {
                // Steps over the opening '{' or '[' that ParseValue left under the cursor.
                Pos++;
                if (Next(close))
                {
                    Pos++;
                    return;
                }
                while (true)
                {
                    parseItem();
                    if (Next(close))
                    {
                        Pos++;
                        return;
                    }
                    // Each item must be followed by a comma or the close. A trailing comma, as in
                    // "[1,]", makes the next ParseValue meet ']' and fail as Unknown word.
                    Expect(',');
                }
            }

            private string ParseString()
            {
                var result = new StringBuilder();
                // start keeps the opening quote's position, which the Unterminated string error
                // reports; a backslash at the very end of the text also ends there.
                int start = Pos++;
                while (Pos < Text.Length)
                {
                    char c = Text[Pos++];
                    if (c == '"')
                    {
                        return result.ToString();
                    }
                    if (c != '\\')
                    {
                        result.Append(c);
                        continue;
                    }
                    if (Pos >= Text.Length)
                    {
                        break;
                    }
                    char e = Text[Pos++];
                    // The escape letter's index picks the character at the same index in the
                    // second table: 'n' is index 5 and gives a newline.
                    int index = "\"\\/bfnrt".IndexOf(e);
                    if (index >= 0)
                    {
                        result.Append("\"\\/\b\f\n\r\t"[index]);
                    }
                    else if (e == 'u' && Pos + 4 <= Text.Length
                        && int.TryParse(Text.Substring(Pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out index))
                    {
                        result.Append((char)index);
                        Pos += 4;
                    }
                    else
                    {
                        // Points at the unknown escape letter, not at the backslash: for the
                        // quoted text "\x" the error is at 2.
                        throw new ParseError("Bad escape", Pos - 1);
                    }
                }
                throw new ParseError("Unterminated string", start);
            }

            private JObject ParseNumber()
            {
                int start = Pos++;
                // Takes the longest run of number characters without checking their order, leaving
                // validity to double.TryParse: "1.2.3" is gathered whole and reported as Bad
                // number at its start.
                while (Pos < Text.Length && "0123456789+-.eE".IndexOf(Text[Pos]) >= 0)
                {
                    Pos++;
                }
                double value;
                if (!double.TryParse(Text.Substring(start, Pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    throw new ParseError("Bad number", start);
                }
                return new JObject(JObjectKind.Number) { FloatValue = value };
            }
        }
    }
}
