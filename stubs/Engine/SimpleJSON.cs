/*
 * Stand-in for SimpleJSON, the small JSON library the scripts import (no package registry serves
 * it). Written from how the scripts call it: JSON.Parse / JSONNode.Parse, string and int indexers,
 * AsInt, AsBool, AsArray, AsObject, Count, ToString() as JSON text, conversion to and from string,
 * and == / != against strings and null. A missing key, an out-of-range index and a JSON null are
 * all a plain JSONNode, which compares equal to null and converts to a null string. Numbers keep
 * their text. Parse gives null unless the text is a JSON object or array (so the "-1" that
 * HTTPController hands on for a failed request gives null).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public class JSONNode
    {
        public virtual JSONNode this[string aKey] { get { return new JSONNode(); } set { } }
        public virtual JSONNode this[int aIndex] { get { return new JSONNode(); } set { } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return null; } }

        public int AsInt
        {
            get
            {
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (int)d;
                return 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) && b;
            }
        }

        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONClass AsObject { get { return this as JSONClass; } }

        // A plain JSONNode stands for a missing value or a JSON null.
        protected virtual bool IsNull { get { return true; } }

        public override string ToString()
        {
            return "null";
        }

        public static implicit operator string(JSONNode d)
        {
            return (object)d == null ? null : d.Value;
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? null : new JSONData(s, true);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = (object)a == null || a.IsNull;
            JSONNode bNode = b as JSONNode;
            if (b == null || ((object)bNode != null && bNode.IsNull))
                return aNull;
            if (aNull)
                return false;
            if ((object)bNode != null)
                return ReferenceEquals(a, bNode) || (a is JSONData && bNode is JSONData && a.Value == bNode.Value);
            return b is string && a.Value == (string)b;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null)
                return null;
            try
            {
                Parser p = new Parser(aJSON);
                p.SkipSpace();
                if (p.pos >= aJSON.Length || (aJSON[p.pos] != '{' && aJSON[p.pos] != '['))
                    return null;
                JSONNode node = p.ReadValue();
                p.SkipSpace();
                return p.pos == aJSON.Length ? node : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // Recursive descent over the text; any error throws FormatException.
        private class Parser
        {
            private string s;
            public int pos;

            public Parser(string text)
            {
                s = text;
            }

            public void SkipSpace()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                    pos++;
            }

            private char Next()
            {
                if (pos >= s.Length)
                    throw new FormatException("unexpected end of JSON");
                return s[pos++];
            }

            private void Expect(char c)
            {
                SkipSpace();
                if (Next() != c)
                    throw new FormatException("expected '" + c + "' at " + (pos - 1));
            }

            public JSONNode ReadValue()
            {
                SkipSpace();
                if (pos >= s.Length)
                    throw new FormatException("unexpected end of JSON");
                char c = s[pos];
                if (c == '{')
                {
                    pos++;
                    JSONClass obj = new JSONClass();
                    SkipSpace();
                    if (pos < s.Length && s[pos] == '}')
                    {
                        pos++;
                        return obj;
                    }
                    while (true)
                    {
                        SkipSpace();
                        if (Next() != '"')
                            throw new FormatException("expected a key at " + (pos - 1));
                        string key = ReadString();
                        Expect(':');
                        obj[key] = ReadValue();
                        SkipSpace();
                        char d = Next();
                        if (d == '}')
                            return obj;
                        if (d != ',')
                            throw new FormatException("expected ',' or '}' at " + (pos - 1));
                    }
                }
                if (c == '[')
                {
                    pos++;
                    JSONArray arr = new JSONArray();
                    SkipSpace();
                    if (pos < s.Length && s[pos] == ']')
                    {
                        pos++;
                        return arr;
                    }
                    while (true)
                    {
                        arr.list.Add(ReadValue());
                        SkipSpace();
                        char d = Next();
                        if (d == ']')
                            return arr;
                        if (d != ',')
                            throw new FormatException("expected ',' or ']' at " + (pos - 1));
                    }
                }
                if (c == '"')
                {
                    pos++;
                    return new JSONData(ReadString(), true);
                }
                int start = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '-' || s[pos] == '+' || s[pos] == '.'))
                    pos++;
                string word = s.Substring(start, pos - start);
                double num;
                if (word == "null")
                    return new JSONNode();
                if (word == "true" || word == "false" || (word.Length > 0 && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out num)))
                    return new JSONData(word, false);
                throw new FormatException("unexpected '" + word + "' at " + start);
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = Next();
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (pos + 4 > s.Length)
                                throw new FormatException("bad \\u escape");
                            sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                            pos += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }

    // A string, number or true/false; numbers and booleans keep their text.
    public class JSONData : JSONNode
    {
        private string value;
        private bool quoted;

        public JSONData(string aValue, bool aQuoted)
        {
            value = aValue;
            quoted = aQuoted;
        }

        public override string Value { get { return value; } }
        protected override bool IsNull { get { return false; } }

        public override string ToString()
        {
            return quoted ? "\"" + Escape(value) + "\"" : value;
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONNode(); }
            set
            {
                if (aIndex >= 0 && aIndex < list.Count)
                    list[aIndex] = value;
                else
                    list.Add(value);
            }
        }

        public override int Count { get { return list.Count; } }
        public override string Value { get { return ToString(); } }
        protected override bool IsNull { get { return false; } }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    sb.Append(",");
                sb.Append((object)list[i] == null ? "null" : list[i].ToString());
            }
            return sb.Append("]").ToString();
        }
    }

    // A JSON object; keys keep the order they came in.
    public class JSONClass : JSONNode
    {
        private List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string aKey]
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> item in items)
                {
                    if (item.Key == aKey)
                        return item.Value;
                }
                return new JSONNode();
            }
            set
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Key == aKey)
                    {
                        items[i] = new KeyValuePair<string, JSONNode>(aKey, value);
                        return;
                    }
                }
                items.Add(new KeyValuePair<string, JSONNode>(aKey, value));
            }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex].Value : new JSONNode(); }
        }

        public override int Count { get { return items.Count; } }
        public override string Value { get { return ToString(); } }
        protected override bool IsNull { get { return false; } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    sb.Append(",");
                sb.Append("\"").Append(Escape(items[i].Key)).Append("\":");
                sb.Append((object)items[i].Value == null ? "null" : items[i].Value.ToString());
            }
            return sb.Append("}").ToString();
        }
    }
}
