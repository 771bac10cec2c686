/*
 * Parses JSON text into plain objects: objects become Dictionary<string, object> with ordinal
 * keys, arrays become List<object>, every number becomes a double, and strings, bools and null
 * stay as they are. Parse drives one Reader that walks the text by index through recursive
 * ReadValue calls. It then demands that only whitespace remains. The static getters read fields
 * from those dictionaries and never throw on missing or mistyped values; they return an empty
 * string, 0 or an empty list, which lets the catalogue treat absent fields as defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EldaDor
{
    /// <summary>
    /// A small JSON reader for the steel catalogue files and the profile records stored in the
    /// add-in document. Unexpected text is reported with its line number rather than silently
    /// skipped.
    ///
    /// Numbers are converted with <see cref="CultureInfo.InvariantCulture"/>, so a locale with a
    /// decimal comma does not change them.
    /// </summary>
    public static class SteelJson
    {
        public static object Parse(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            var reader = new Reader(text);
            object value = reader.ReadValue();
            reader.SkipWhitespace();
            // Text after the first complete value, such as a second object, is an error and is not
            // ignored.
            if (!reader.AtEnd) throw reader.Error("излишен текст след края");
            return value;
        }

        public static string GetString(IDictionary<string, object> obj, string key)
        {
            object value;
            // Any non-null value is converted, so the number 200 reads as "200" and true as
            // "True"; a missing key and a null value both give an empty string.
            return obj != null && obj.TryGetValue(key, out value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }

        public static double GetNumber(IDictionary<string, object> obj, string key)
        {
            object value;
            // Only a parsed number counts: a quoted "5" and a missing key both give 0, so
            // HasNumber is needed to tell absence from zero.
            return obj != null && obj.TryGetValue(key, out value) && value is double ? (double)value : 0;
        }

        public static bool HasNumber(IDictionary<string, object> obj, string key)
        {
            object value;
            return obj != null && obj.TryGetValue(key, out value) && value is double;
        }

        public static List<object> GetArray(IDictionary<string, object> obj, string key)
        {
            object value;
            if (obj == null || !obj.TryGetValue(key, out value)) return new List<object>();
            // A value that is not an array counts as empty; the list returned for a missing key is
            // new on every call.
            return value as List<object> ?? new List<object>();
        }

        public static List<string> GetStrings(IDictionary<string, object> obj, string key)
        {
            var result = new List<string>();
            foreach (object value in GetArray(obj, key))
                if (value != null) result.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            return result;
        }

        private sealed class Reader
        {
            private readonly string _text;
            /// <summary>
            /// Index of the next unread character; every read method moves it past what it
            /// consumed.
            /// </summary>
            private int _position;

            public Reader(string text)
            {
                _text = text;
                // A UTF-8 BOM saved by Notepad must not read as an unexpected token.
                if (_text.Length > 0 && _text[0] == '\uFEFF') _position = 1;
            }

            public bool AtEnd { get { return _position >= _text.Length; } }

            public FormatException Error(string message)
            {
                // The 1-based line of the current position, found by counting '\n' before it; the
                // exception is returned for the caller to throw.
                int line = 1;
                for (int i = 0; i < _position && i < _text.Length; i++)
                    if (_text[i] == '\n') line++;
                return new FormatException(string.Format(CultureInfo.InvariantCulture,
                    "JSON, ред {0}: {1}", line, message));
            }

            public void SkipWhitespace()
            {
                while (_position < _text.Length && char.IsWhiteSpace(_text[_position])) _position++;
            }

            public object ReadValue()
            {
                SkipWhitespace();
                if (AtEnd) throw Error("очаква се стойност");
                char c = _text[_position];
                switch (c)
                {
                    case '{': return ReadObject();
                    case '[': return ReadArray();
                    case '"': return ReadString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default:
                        // A number must start with '-' or a digit, so a leading '+' or '.' is
                        // rejected here.
                        if (c == '-' || char.IsDigit(c)) return ReadNumber();
                        throw Error("неочакван знак '" + c + "'");
                }
            }

            private void Expect(string word)
            {
                // Compares the literal at the current position; near the end of the text the
                // shorter remainder does not match.
                if (string.CompareOrdinal(_text, _position, word, 0, word.Length) != 0)
                    throw Error("очаква се " + word);
                _position += word.Length;
            }

            private Dictionary<string, object> ReadObject()
            {
                var result = new Dictionary<string, object>(StringComparer.Ordinal);
                _position++;
                SkipWhitespace();
                // An empty object is handled before the loop, because the loop requires a key
                // after '{' or ','; this also makes a trailing comma before '}' an error.
                if (!AtEnd && _text[_position] == '}') { _position++; return result; }
                while (true)
                {
                    SkipWhitespace();
                    if (AtEnd || _text[_position] != '"') throw Error("очаква се име на поле");
                    string key = ReadString();
                    SkipWhitespace();
                    if (AtEnd || _text[_position] != ':') throw Error("очаква се ':'");
                    _position++;
                    // A repeated key overwrites the earlier value, so the last one wins.
                    result[key] = ReadValue();
                    SkipWhitespace();
                    if (AtEnd) throw Error("незатворен обект");
                    if (_text[_position] == ',') { _position++; continue; }
                    break;
                }
                if (_text[_position] == '}') { _position++; return result; }
                throw Error("очаква се ',' или '}'");
            }

            private List<object> ReadArray()
            {
                var result = new List<object>();
                _position++;
                SkipWhitespace();
                // The empty array is handled up front; inside the loop a trailing comma leaves ']'
                // for ReadValue, which rejects it.
                if (!AtEnd && _text[_position] == ']') { _position++; return result; }
                while (true)
                {
                    result.Add(ReadValue());
                    SkipWhitespace();
                    if (AtEnd) throw Error("незатворен масив");
                    if (_text[_position] == ',') { _position++; continue; }
                    break;
                }
                if (_text[_position] == ']') { _position++; return result; }
                throw Error("очаква се ',' или ']'");
            }

            private string ReadString()
            {
                var sb = new StringBuilder();
                // Skips the opening quote, which the caller has already checked.
                _position++;
                while (true)
                {
                    if (AtEnd) throw Error("незатворен текст");
                    char c = _text[_position++];
                    if (c == '"') return sb.ToString();
                    // Every character but the backslash, control characters included, is copied as
                    // it is.
                    if (c != '\\') { sb.Append(c); continue; }
                    if (AtEnd) throw Error("незатворен текст");
                    char e = _text[_position++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); continue;
                        case '\\': sb.Append('\\'); continue;
                        case '/': sb.Append('/'); continue;
                        case 'b': sb.Append('\b'); continue;
                        case 'f': sb.Append('\f'); continue;
                        case 'n': sb.Append('\n'); continue;
                        case 'r': sb.Append('\r'); continue;
                        case 't': sb.Append('\t'); continue;
                        case 'u':
                            if (_position + 4 > _text.Length) throw Error("непълен \\u");
                            sb.Append((char)int.Parse(_text.Substring(_position, 4),
                                NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            _position += 4;
                            continue;
                        default: throw Error("непознато \\" + e);
                    }
                }
            }

            private double ReadNumber()
            {
                int start = _position;
                // Greedily takes every character that can appear in a number and leaves the
                // checking to TryParse, so '1.5e3' gives 1500 while '1-2' fails as one token.
                while (_position < _text.Length && "+-0123456789.eE".IndexOf(_text[_position]) >= 0)
                    _position++;
                double value;
                // The invariant culture keeps '.' as the decimal point in any locale;
                // NumberStyles.Float allows a sign and an exponent but no thousands separators.
                if (!double.TryParse(_text.Substring(start, _position - start),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    throw Error("грешно число");
                return value;
            }
        }
    }
}
