/*
 * Reads JSON text into a tree of nodes and writes it back as text or bytes. Parse walks the text
 * once with a shared position, recursing into objects and arrays, and keeps every scalar as text,
 * so numbers and strings differ only in how they are read back through the As properties. The base
 * class gives empty defaults that each node kind overrides. Reading a missing key or index of an
 * array returns a placeholder that compares equal to null and, when written to, builds the
 * containers it needs and attaches them to its parent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace quicksdk.SimpleJSON
{
/* * * * *
 * class JSONNode
 * Base of every node: the defaults a value, an object or an array does not override.
 * * * * */
    public class JSONNode
    {
        /// <summary>
        /// On the base node, reads of either indexer give null and writes are ignored; the array
        /// and placeholder kinds override these.
        /// </summary>
        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        /// <summary>
        /// A keyless Add passes the empty key, so a kind that overrides only the keyed Add, as the
        /// array does, receives both forms.
        /// </summary>
        public virtual void Add(JSONNode aItem)
        {
            Add(string.Empty, aItem);
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        /// <summary>
        /// The base returns the node passed in even though nothing was removed.
        /// </summary>
        public virtual JSONNode Remove(JSONNode aNode)
        {
            return aNode;
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        /// <summary>
        /// Empty by default, so the As readers on a node that does not override Value give 0 or
        /// false.
        /// </summary>
        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        // The As forms read the text; a text that does not parse gives 0 or false.
        public virtual int AsInt
        {
            get
            {
                int nValue = 0;
                // NumberStyles.Integer allows no decimal point, so "12" gives 12 but "12.5" gives
                // 0; the invariant culture makes the result the same under every device locale.
                int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue);
                return nValue;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual float AsFloat
        {
            get
            {
                float fValue = 0;
                // Float allows a sign, a point and an exponent, so "1e3" gives 1000 and "-0.5"
                // gives -0.5.
                float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue);
                return fValue;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual double AsDouble
        {
            get
            {
                double fValue = 0;
                double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue);
                return fValue;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool bValue = false;
                if (bool.TryParse(Value, out bValue))
                    return bValue;
                // Text other than "true" or "false" (in any letter case) counts as true whenever
                // it is non-empty: "0" and "yes" give true, "" gives false.
                return !string.IsNullOrEmpty(Value);
            }
            set { Value = value ? "true" : "false"; }
        }

        public override string ToString()
        {
            return "JSONNode";
        }

        public virtual string ToString(string aPrefix)
        {
            return "JSONNode";
        }

        public virtual void Serialize(BinaryWriter aWriter)
        {
        }

        // A lazy node stands for a missing key, so it compares equal to null.
        public static bool operator ==(JSONNode a, object b)
        {
            // Only a placeholder equals null: node["missing"] == null is true on an array, while a
            // real node compares by reference.
            if (b == null && a is JSONLazyCreator)
                return true;
            // Two nodes holding the same text are therefore unequal unless they are the same
            // object.
            return ReferenceEquals(a, b);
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

        public static string Escape(string aText)
        {
            StringBuilder strBuild = new StringBuilder();
            // Only backslash, quote and five control characters are escaped; every other
            // character, other control characters included, passes through, e.g. a"b becomes a\"b.
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': strBuild.Append("\\\\"); break;
                    case '\"': strBuild.Append("\\\""); break;
                    case '\n': strBuild.Append("\\n"); break;
                    case '\r': strBuild.Append("\\r"); break;
                    case '\t': strBuild.Append("\\t"); break;
                    case '\b': strBuild.Append("\\b"); break;
                    case '\f': strBuild.Append("\\f"); break;
                    default: strBuild.Append(c); break;
                }
            }
            return strBuild.ToString();
        }

        /// <summary>
        /// Objects become JSONClass, arrays JSONArray, and every other value a JSONData holding its
        /// text. A malformed document throws.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // The position starts at 0 and is shared by reference through every helper; after one
            // value only whitespace may remain, so "[1] x" throws at position 4, and an empty
            // string throws as an unexpected end.
            int nPos = 0;
            JSONNode node = ParseValue(aJSON, ref nPos);
            SkipSpace(aJSON, ref nPos);
            if (nPos != aJSON.Length)
                throw new Exception("JSON Parse: unexpected '" + aJSON[nPos] + "' at " + nPos);
            return node;
        }

        static void SkipSpace(string aJSON, ref int nPos)
        {
            // char.IsWhiteSpace accepts more characters than the four whitespace characters JSON
            // defines.
            while (nPos < aJSON.Length && char.IsWhiteSpace(aJSON[nPos]))
                nPos++;
        }

        static void Expect(string aJSON, ref int nPos, char c)
        {
            // Whitespace before the expected character is skipped, and the position ends just past
            // that character.
            SkipSpace(aJSON, ref nPos);
            if (nPos >= aJSON.Length || aJSON[nPos] != c)
                throw new Exception("JSON Parse: '" + c + "' expected at " + nPos);
            nPos++;
        }

        static JSONNode ParseValue(string aJSON, ref int nPos)
        {
            SkipSpace(aJSON, ref nPos);
            if (nPos >= aJSON.Length)
                throw new Exception("JSON Parse: unexpected end at " + nPos);
            // The first non-space character picks the kind: brace, bracket, quote, or else a bare
            // token.
            char c = aJSON[nPos];
            if (c == '{')
            {
                JSONClass obj = new JSONClass();
                nPos++;
                SkipSpace(aJSON, ref nPos);
                // "{}" is caught here because the loop below demands a key first.
                if (nPos < aJSON.Length && aJSON[nPos] == '}')
                {
                    nPos++;
                    return obj;
                }
                while (true)
                {
                    SkipSpace(aJSON, ref nPos);
                    // Keys must be quoted, so a trailing comma as in {"a":1,} throws here when the
                    // closing brace stands where a key should be.
                    if (nPos >= aJSON.Length || aJSON[nPos] != '"')
                        throw new Exception("JSON Parse: key expected at " + nPos);
                    string strKey = ParseString(aJSON, ref nPos);
                    Expect(aJSON, ref nPos, ':');
                    // Each value is parsed by a recursive call, one call per nesting level.
                    obj.Add(strKey, ParseValue(aJSON, ref nPos));
                    SkipSpace(aJSON, ref nPos);
                    if (nPos < aJSON.Length && aJSON[nPos] == ',')
                    {
                        nPos++;
                        continue;
                    }
                    Expect(aJSON, ref nPos, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                JSONArray arr = new JSONArray();
                nPos++;
                SkipSpace(aJSON, ref nPos);
                // "[]" is handled here; in "[1,]" the loop meets ']' as a value, reads an empty
                // token and throws a bad value.
                if (nPos < aJSON.Length && aJSON[nPos] == ']')
                {
                    nPos++;
                    return arr;
                }
                while (true)
                {
                    arr.Add(ParseValue(aJSON, ref nPos));
                    SkipSpace(aJSON, ref nPos);
                    if (nPos < aJSON.Length && aJSON[nPos] == ',')
                    {
                        nPos++;
                        continue;
                    }
                    Expect(aJSON, ref nPos, ']');
                    return arr;
                }
            }
            if (c == '"')
                return new JSONData(ParseString(aJSON, ref nPos));
            int nStart = nPos;
            // A bare token runs to the next brace, bracket, comma, colon, space, tab, CR or LF, so
            // in "true}" it stops before the brace.
            while (nPos < aJSON.Length && "{}[],: \t\r\n".IndexOf(aJSON[nPos]) < 0)
                nPos++;
            string strToken = aJSON.Substring(nStart, nPos - nStart);
            double fNum;
            // null stays as the text "null" in a data node, not a C# null; the number test uses
            // NumberStyles.Float, so forms outside JSON such as "+1" or ".5" also pass.
            if (strToken == "true" || strToken == "false" || strToken == "null"
                || double.TryParse(strToken, NumberStyles.Float, CultureInfo.InvariantCulture, out fNum))
                return new JSONData(strToken);
            throw new Exception("JSON Parse: bad value '" + strToken + "' at " + nStart);
        }

        static string ParseString(string aJSON, ref int nPos)
        {
            StringBuilder strBuild = new StringBuilder();
            // The position enters on the opening quote and leaves just past the closing one.
            nPos++;
            while (nPos < aJSON.Length)
            {
                char c = aJSON[nPos++];
                if (c == '"')
                    return strBuild.ToString();
                if (c != '\\')
                {
                    strBuild.Append(c);
                    continue;
                }
                // A backslash as the last character ends the loop and falls through to the
                // unterminated error.
                if (nPos >= aJSON.Length)
                    break;
                char e = aJSON[nPos++];
                switch (e)
                {
                    case 'n': strBuild.Append('\n'); break;
                    case 'r': strBuild.Append('\r'); break;
                    case 't': strBuild.Append('\t'); break;
                    case 'b': strBuild.Append('\b'); break;
                    case 'f': strBuild.Append('\f'); break;
                    case 'u':
                        if (nPos + 4 > aJSON.Length)
                            throw new Exception("JSON Parse: bad escape at " + nPos);
                        strBuild.Append((char)int.Parse(aJSON.Substring(nPos, 4), NumberStyles.AllowHexSpecifier));
                        nPos += 4;
                        break;
                    // Any other escaped character is kept as it is, so \" \\ and \/ give a quote,
                    // a backslash and a slash, and an unknown \q gives q.
                    default: strBuild.Append(e); break;
                }
            }
            throw new Exception("JSON Parse: unterminated string");
        }
    }

/* * * * *
 * class JSONArray
 * * * * */
    public class JSONArray : JSONNode
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                // A missing index gives a placeholder tied to this array with no key; writing
                // through it appends, so on a two-item array arr[5].Value = "x" puts "x" at index
                // 2.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
            set
            {
                // Every out-of-range write, negative ones included, appends instead of growing the
                // list to that index.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(value);
                else
                    m_List[aIndex] = value;
            }
        }

        public override JSONNode this[string aKey]
        {
            // An array has no keys: reading by key gives a keyless placeholder, and writing by key
            // appends the value and drops the key.
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }

        public override int Count
        {
            get { return m_List.Count; }
        }

        // An array has no keys: the item goes at the end.
        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            // An out-of-range index returns null instead of throwing.
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;
            JSONNode node = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return node;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            // List.Remove compares through Equals, which follows the reference rule above, so only
            // this very node is removed, at its first position; the node is returned even when it
            // was absent.
            m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (JSONNode node in m_List)
                    yield return node;
            }
        }

        public override string ToString()
        {
            string str = "[";
            foreach (JSONNode node in m_List)
            {
                // A length above 1 means something already followed "[", so the separator goes
                // between items and never before the first.
                if (str.Length > 1)
                    str += ", ";
                str += node.ToString();
            }
            return str + "]";
        }

        public override string ToString(string aPrefix)
        {
            string str = "[ ";
            foreach (JSONNode node in m_List)
            {
                if (str.Length > 3)
                    str += ", ";
                // Each item sits on its own line, indented three spaces past aPrefix, and passes
                // the longer prefix down so deeper levels indent further.
                str += "\n" + aPrefix + "   " + node.ToString(aPrefix + "   ");
            }
            return str + "\n" + aPrefix + "]";
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Layout: one byte 1, then the item count as BinaryWriter's four-byte int, then each
            // item's own bytes in list order; a reader must take them back in the same order.
            aWriter.Write((byte)1);
            aWriter.Write(m_List.Count);
            foreach (JSONNode node in m_List)
                node.Serialize(aWriter);
        }
    }

/* * * * *
 * class JSONLazyCreator
 * What a missing key or index gives: setting a value on it puts it into its parent.
 * * * * */
    public class JSONLazyCreator : JSONNode
    {
        /// <summary>
        /// m_Node is the node that receives the value when one is first written; m_Key is the key
        /// to use, or null to append.
        /// </summary>
        private JSONNode m_Node;
        private string m_Key;

        public JSONLazyCreator(JSONNode aNode)
        {
            m_Node = aNode;
            m_Key = null;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        private void Set(JSONNode aVal)
        {
            // With no key the value goes in through Add, which an array appends and a placeholder
            // wraps in a one-item array.
            if (m_Key == null)
                m_Node.Add(aVal);
            else
                m_Node.Add(m_Key, aVal);
            m_Node = null;
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set
            {
                // Writing at any index of a missing node makes a one-item array; the index number
                // itself is not used.
                JSONArray arr = new JSONArray();
                arr.Add(value);
                Set(arr);
            }
        }

        public override JSONNode this[string aKey]
        {
            // Chained reads stack placeholders: with arr an array, arr["x"]["y"].Value = "v" makes
            // the inner placeholder call the outer one's Add("y", data), which builds an object
            // holding y and appends it to arr.
            get { return new JSONLazyCreator(this, aKey); }
            set
            {
                // Writing by key makes a one-member object that holds the value.
                JSONClass obj = new JSONClass();
                obj.Add(aKey, value);
                Set(obj);
            }
        }

        public override void Add(JSONNode aItem)
        {
            JSONArray arr = new JSONArray();
            arr.Add(aItem);
            Set(arr);
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            JSONClass obj = new JSONClass();
            obj.Add(aKey, aItem);
            Set(obj);
        }

        public override string Value
        {
            // A placeholder reads as empty text, so its As readers give 0 or false.
            get { return string.Empty; }
            set { Set(new JSONData(value)); }
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public override string ToString(string aPrefix)
        {
            return string.Empty;
        }
    }
}
