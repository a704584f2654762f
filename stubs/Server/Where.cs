// A stand-in for the IOTPlatform server (which commands the farm's machines): the "where=" filter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The SQL-like conditions the app sends in "?where=", e.g. <c>1=1</c>, <c>parentId=0</c>,
    /// <c>typeId!=0</c>, <c>TypeId &gt; 0</c>, <c>grouppath like'/1/2/%'</c>,
    /// <c>TypeId=23 and grouppath like'/1/%'</c>, <c>(name like '%泵%' or comCode like '%泵%')</c>.
    /// Field names are matched without case against the record's properties.
    /// </summary>
    public sealed class Where
    {
        private readonly List<string> m_tokens;
        private int m_pos;

        private Where(List<string> tokens)
        {
            m_tokens = tokens;
        }

        /// <summary>A test for records; throws FormatException when the condition can't be read.</summary>
        public static Func<JObject, bool> Parse(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return _ => true;
            }
            var parser = new Where(Tokenize(condition));
            var test = parser.Or();
            if (parser.m_pos != parser.m_tokens.Count)
            {
                throw new FormatException("unexpected '" + parser.m_tokens[parser.m_pos] + "'");
            }
            return test;
        }

        private Func<JObject, bool> Or()
        {
            var left = And();
            while (Accept("or"))
            {
                var a = left;
                var b = And();
                left = o => a(o) || b(o);
            }
            return left;
        }

        private Func<JObject, bool> And()
        {
            var left = Factor();
            while (Accept("and"))
            {
                var a = left;
                var b = Factor();
                left = o => a(o) && b(o);
            }
            return left;
        }

        private Func<JObject, bool> Factor()
        {
            if (Accept("not"))
            {
                var inner = Factor();
                return o => !inner(o);
            }
            if (Accept("("))
            {
                var inner = Or();
                Expect(")");
                return inner;
            }
            var left = Operand();
            var op = Next().ToLowerInvariant();
            var right = Operand();
            switch (op)
            {
                case "=":
                case "==":
                    return o => Compare(left(o), right(o)) == 0;
                case "!=":
                case "<>":
                    return o => Compare(left(o), right(o)) is int c && c != 0;
                case ">":
                    return o => Compare(left(o), right(o)) > 0;
                case ">=":
                    return o => Compare(left(o), right(o)) >= 0;
                case "<":
                    return o => Compare(left(o), right(o)) < 0;
                case "<=":
                    return o => Compare(left(o), right(o)) <= 0;
                case "like":
                    return o => Like(left(o), right(o));
                default:
                    throw new FormatException("unknown operator '" + op + "'");
            }
        }

        private Func<JObject, string> Operand()
        {
            var token = Next();
            if (token.StartsWith("'"))
            {
                var text = token.Substring(1);
                return _ => text;
            }
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                return _ => token;
            }
            if (!char.IsLetter(token[0]) && token[0] != '_')
            {
                throw new FormatException("unexpected '" + token + "'");
            }
            return o =>
            {
                var value = o.GetValue(token, StringComparison.OrdinalIgnoreCase);
                if (value == null || value.Type == JTokenType.Null)
                {
                    return null;
                }
                if (value.Type == JTokenType.Boolean)
                {
                    return value.Value<bool>() ? "1" : "0";
                }
                return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
            };
        }

        private static int? Compare(string a, string b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Like(string value, string pattern)
        {
            if (value == null || pattern == null)
            {
                return false;
            }
            var regex = new StringBuilder("^");
            foreach (var c in pattern)
            {
                regex.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private bool Accept(string word)
        {
            if (m_pos < m_tokens.Count && string.Equals(m_tokens[m_pos], word, StringComparison.OrdinalIgnoreCase))
            {
                m_pos++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw new FormatException("'" + word + "' expected");
            }
        }

        private string Next()
        {
            if (m_pos >= m_tokens.Count)
            {
                throw new FormatException("condition ends too soon");
            }
            return m_tokens[m_pos++];
        }

        /// <summary>Words, numbers, operators, parentheses, and 'quoted text' (kept with its leading quote).</summary>
        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'')
                {
                    var sb = new StringBuilder("'");
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw new FormatException("unclosed quote");
                        }
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                sb.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(sb.ToString());
                }
                else if (c == '(' || c == ')')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if ("=!<>".IndexOf(c) >= 0)
                {
                    int start = i;
                    while (i < text.Length && "=!<>".IndexOf(text[i]) >= 0)
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "'()=!<>".IndexOf(text[i]) < 0)
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            return tokens;
        }
    }
}
