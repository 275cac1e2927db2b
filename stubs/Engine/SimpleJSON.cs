/*
 * Stand-in for SimpleJSON, the small JSON library the scripts import (no package registry serves
 * it), written from how the scripts call it. A missing key, an out-of-range index and a JSON null
 * are all a plain JSONNode: it compares equal to null, converts to a null string, and its
 * indexers give such a node again. Numbers and true/false keep their text. Parse gives null
 * unless the text is one JSON object or array (so HTTPController's "-1" for a failed request
 * gives null).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }

    public class JSONNode {
        /// <summary>
        /// Assigning through the node for a missing key does nothing in this stub; in SimpleJSON
        /// that node adds the value to its parent, so json["a"]["b"] = x builds nested objects.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return new JSONNode(); } set { } }
        public virtual JSONNode this[int aIndex] { get { return new JSONNode(); } set { } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return null; } }
        protected virtual bool IsNull { get { return true; } }

        public int AsInt {
            get {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }
        /// <summary>
        /// Text other than true or false gives false here; SimpleJSON gives true for any other
        /// non-empty text.
        /// </summary>
        public bool AsBool { get { bool b; return bool.TryParse(Value, out b) && b; } }
        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONClass AsObject { get { return this as JSONClass; } }

        public override string ToString() { return "null"; }

        public static implicit operator string(JSONNode d) { return (object)d == null ? null : d.Value; }
        public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s, true); }

        public static bool operator ==(JSONNode a, object b) {
            JSONNode bNode = b as JSONNode;
            bool aNull = (object)a == null || a.IsNull;
            if (b == null || ((object)bNode != null && bNode.IsNull)) return aNull;
            if (aNull) return false;
            if ((object)bNode != null) return ReferenceEquals(a, bNode) || (a is JSONData && bNode is JSONData && a.Value == bNode.Value);
            return b is string && a.Value == (string)b;
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal static string Quote(string s) {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s) {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append("\\n");
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        public static JSONNode Parse(string aJSON) {
            if (aJSON == null) return null;
            string t = aJSON.Trim();
            if (!t.StartsWith("{") && !t.StartsWith("[")) return null;
            try {
                int pos = 0;
                JSONNode node = ReadValue(t, ref pos);
                return pos == t.Length ? node : null;
            } catch (FormatException) {
                return null;
            } catch (ArgumentOutOfRangeException) {
                return null;
            } catch (IndexOutOfRangeException) {
                return null;
            }
        }

        // Recursive descent; an error throws and Parse gives null.
        static void Skip(string s, ref int pos) {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        static char Next(string s, ref int pos) {
            Skip(s, ref pos);
            return s[pos++];
        }

        static JSONNode ReadValue(string s, ref int pos) {
            char c = Next(s, ref pos);
            if (c == '{') {
                JSONClass obj = new JSONClass();
                if (Next(s, ref pos) == '}') return obj;
                pos--;
                do {
                    if (Next(s, ref pos) != '"') throw new FormatException("key expected at " + pos);
                    string key = ReadString(s, ref pos);
                    if (Next(s, ref pos) != ':') throw new FormatException("':' expected at " + pos);
                    obj[key] = ReadValue(s, ref pos);
                    c = Next(s, ref pos);
                } while (c == ',');
                if (c != '}') throw new FormatException("'}' expected at " + pos);
                return obj;
            }
            if (c == '[') {
                JSONArray arr = new JSONArray();
                if (Next(s, ref pos) == ']') return arr;
                pos--;
                do {
                    arr.list.Add(ReadValue(s, ref pos));
                    c = Next(s, ref pos);
                } while (c == ',');
                if (c != ']') throw new FormatException("']' expected at " + pos);
                return arr;
            }
            if (c == '"') return new JSONData(ReadString(s, ref pos), true);
            int start = --pos;
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '-' || s[pos] == '+' || s[pos] == '.')) pos++;
            string word = s.Substring(start, pos - start);
            double num;
            if (word == "null") return new JSONNode();
            if (word == "true" || word == "false" || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                return new JSONData(word, false);
            throw new FormatException("value expected at " + start);
        }

        static string ReadString(string s, ref int pos) {
            StringBuilder sb = new StringBuilder();
            for (char c = s[pos++]; c != '"'; c = s[pos++]) {
                if (c == '\\') {
                    c = s[pos++];
                    if (c == 'n') c = '\n';
                    else if (c == 'r') c = '\r';
                    else if (c == 't') c = '\t';
                    else if (c == 'b') c = '\b';
                    else if (c == 'f') c = '\f';
                    else if (c == 'u') {
                        c = (char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber);
                        pos += 4;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    // A string, a number or true/false, kept as its text.
    public class JSONData : JSONNode {
        private string value;
        private bool quoted;

        public JSONData(string aValue, bool aQuoted) { value = aValue; quoted = aQuoted; }
        public override string Value { get { return value; } }
        protected override bool IsNull { get { return false; } }
        public override string ToString() { return quoted ? Quote(value) : value; }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode> {
        internal List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex] {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONNode(); }
            set { if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value; else list.Add(value); }
        }
        public override int Count { get { return list.Count; } }
        public override string Value { get { return ToString(); } }
        protected override bool IsNull { get { return false; } }
        public IEnumerator<JSONNode> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

        public override string ToString() {
            List<string> parts = new List<string>();
            foreach (JSONNode n in list) parts.Add((object)n == null ? "null" : n.ToString());
            return "[" + string.Join(",", parts) + "]";
        }
    }

    // A JSON object; its keys keep the order they came in.
    public class JSONClass : JSONNode {
        private List<string> keys = new List<string>();
        private List<JSONNode> values = new List<JSONNode>();

        /// <summary>
        /// Lookup and assignment by key are all this object offers; SimpleJSON's JSONClass can also
        /// remove keys and be enumerated as key and value pairs.
        /// </summary>
        public override JSONNode this[string aKey] {
            get { int i = keys.IndexOf(aKey); return i < 0 ? new JSONNode() : values[i]; }
            set {
                int i = keys.IndexOf(aKey);
                if (i < 0) { keys.Add(aKey); values.Add(value); } else values[i] = value;
            }
        }
        public override int Count { get { return keys.Count; } }
        public override string Value { get { return ToString(); } }
        protected override bool IsNull { get { return false; } }

        public override string ToString() {
            List<string> parts = new List<string>();
            for (int i = 0; i < keys.Count; i++)
                parts.Add(Quote(keys[i]) + ":" + ((object)values[i] == null ? "null" : values[i].ToString()));
            return "{" + string.Join(",", parts) + "}";
        }
    }
}
