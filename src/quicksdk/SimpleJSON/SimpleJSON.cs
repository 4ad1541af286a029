/*
 * Holds part of a small JSON model: JSONClass keeps an object as a string-keyed dictionary of
 * JSONNode children, JSONData keeps a scalar only as its text, and JSON.Parse forwards to
 * JSONNode.Parse. Both types render JSON text through ToString, either compact or indented by a
 * prefix, and a binary form through Serialize, which writes a one-byte type tag followed by the
 * payload and recurses into children. Reading a missing key returns a new JSONLazyCreator for this
 * object and key instead of null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace quicksdk.SimpleJSON
{
/* * * * *
 * class JSONClass
 * * * * */
    public class JSONClass : JSONNode, IEnumerable
    {
        /// <summary>
        /// Position-based members walk this dictionary with ElementAt, so they follow its
        /// enumeration order and take time linear in the count.
        /// </summary>
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public JSONClass()
        {
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                // Reading never yields null: a missing key gives a new JSONLazyCreator built from
                // this object and the key, while the setter adds or replaces.
                return !this.m_Dict.ContainsKey(aKey) ? new JSONLazyCreator(this, aKey) : this.m_Dict[aKey];
            }
            set
            {
                if (this.m_Dict.ContainsKey(aKey))
                    this.m_Dict[aKey] = value;
                else
                    this.m_Dict.Add(aKey, value);
            }
        }

        /// <summary>
        /// Out-of-range reads return null and out-of-range writes are ignored; a write replaces the
        /// value at an existing key and never adds one.
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= this.m_Dict.Count)
                    return null;
                return this.m_Dict.ElementAt<KeyValuePair<string, JSONNode>>(aIndex).Value;
            }
            set
            {
                if (aIndex < 0 || aIndex >= this.m_Dict.Count)
                    return;
                this.m_Dict[this.m_Dict.ElementAt<KeyValuePair<string, JSONNode>>(aIndex).Key] = value;
            }
        }

        public override int Count
        {
            get
            {
                return this.m_Dict.Count;
            }
        }

        /// <summary>
        /// A null or empty key stores the item under a fresh GUID string, so keyless adds pile up
        /// like array items; a repeated non-empty key replaces the old value.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (!string.IsNullOrEmpty(aKey))
            {
                if (this.m_Dict.ContainsKey(aKey))
                    this.m_Dict[aKey] = aItem;
                else
                    this.m_Dict.Add(aKey, aItem);
            }
            else
                this.m_Dict.Add(Guid.NewGuid().ToString(), aItem);
        }

        public override JSONNode Remove(string aKey)
        {
            if (!this.m_Dict.ContainsKey(aKey))
                return null;
            JSONNode jsonNode = this.m_Dict[aKey];
            this.m_Dict.Remove(aKey);
            return jsonNode;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= this.m_Dict.Count)
                return null;
            KeyValuePair<string, JSONNode> keyValuePair = this.m_Dict.ElementAt<KeyValuePair<string, JSONNode>>(aIndex);
            this.m_Dict.Remove(keyValuePair.Key);
            return keyValuePair.Value;
        }

        /// <summary>
        /// Removes only the first entry whose value compares equal to aNode with ==; when none
        /// match, First throws and the catch returns null.
        /// </summary>
        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                KeyValuePair<string, JSONNode> keyValuePair = this.m_Dict.Where<KeyValuePair<string, JSONNode>>(k => k.Value == aNode).First<KeyValuePair<string, JSONNode>>();
                this.m_Dict.Remove(keyValuePair.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Yields child values lazily; changing the dictionary while this is being enumerated makes
        /// the enumerator throw.
        /// </summary>
        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                using (IEnumerator<KeyValuePair<string, JSONNode>> enumerator = this.m_Dict.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<string, JSONNode> current = enumerator.Current;
                        yield return current.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the KeyValuePair entries boxed as objects, not the child nodes, so a foreach over
        /// a JSONClass sees key and value pairs.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, JSONNode> current in this.m_Dict)
            {
                yield return current;
            }
        }

        public override string ToString()
        {
            string str = "{";
            foreach (KeyValuePair<string, JSONNode> keyValuePair in this.m_Dict)
            {
                // str holds only "{" before the first entry and is longer than 2 after it, so ", "
                // goes only between entries, e.g. {"a":"1", "b":"2"}.
                if (str.Length > 2)
                    str += ", ";
                str += "\"" + JSONNode.Escape(keyValuePair.Key) + "\":" + keyValuePair.Value.ToString();
            }
            return str + "}";
        }

        public override string ToString(string aPrefix)
        {
            string str = "{ ";
            foreach (KeyValuePair<string, JSONNode> keyValuePair in this.m_Dict)
            {
                // Starts from "{ " (length 2), so the separator is added only after the first
                // entry; each entry sits on its own line, three spaces deeper than aPrefix.
                if (str.Length > 3)
                    str += ", ";
                str += "\n" + aPrefix + "   \"" + JSONNode.Escape(keyValuePair.Key) + "\" : " + keyValuePair.Value.ToString(aPrefix + "   ");
            }
            return str + "\n" + aPrefix + "}";
        }

        /// <summary>
        /// Layout: tag 2, the entry count as a 32-bit int, then each key as a length-prefixed
        /// string followed by its child's own serialized form.
        /// </summary>
        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)2);
            aWriter.Write(this.m_Dict.Count);
            foreach (string s in this.m_Dict.Keys)
            {
                aWriter.Write(s);
                this.m_Dict[s].Serialize(aWriter);
            }
        }
    }
/* * * * *
 * class JSONData
 * * * * */
    public class JSONData : JSONNode
    {
        /// <summary>
        /// The value is held only as text; the numeric and bool constructors store it through the
        /// As* setters of the base type.
        /// </summary>
        private string m_Data;

        public JSONData(string aData)
        {
            this.m_Data = aData;
        }

        public JSONData(float aData)
        {
            this.AsFloat = aData;
        }

        public JSONData(double aData)
        {
            this.AsDouble = aData;
        }

        public JSONData(bool aData)
        {
            this.AsBool = aData;
        }

        public JSONData(int aData)
        {
            this.AsInt = aData;
        }

        public override string Value
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }

        public override string ToString()
        {
            // Always quoted, so numbers and booleans come out as JSON strings; for example, the
            // text 5 renders as "5".
            return "\"" + JSONNode.Escape(this.m_Data) + "\"";
        }

        public override string ToString(string aPrefix)
        {
            return "\"" + JSONNode.Escape(this.m_Data) + "\"";
        }

        /// <summary>
        /// Chooses the first type whose round trip reproduces the text exactly: int (tag 4), then
        /// float (7), double (5) and bool (6), and otherwise the raw string (tag 3).
        /// </summary>
        public override void Serialize(BinaryWriter aWriter)
        {
            // Scratch node: each As* assignment overwrites its text, which is then compared with
            // this node's text.
            JSONData jsonData = new JSONData(string.Empty);
            jsonData.AsInt = this.AsInt;
            if (jsonData.m_Data == this.m_Data)
            {
                aWriter.Write((byte)4);
                aWriter.Write(this.AsInt);
            }
            else
            {
                jsonData.AsFloat = this.AsFloat;
                if (jsonData.m_Data == this.m_Data)
                {
                    aWriter.Write((byte)7);
                    aWriter.Write(this.AsFloat);
                }
                else
                {
                    jsonData.AsDouble = this.AsDouble;
                    if (jsonData.m_Data == this.m_Data)
                    {
                        aWriter.Write((byte)5);
                        aWriter.Write(this.AsDouble);
                    }
                    else
                    {
                        jsonData.AsBool = this.AsBool;
                        if (jsonData.m_Data == this.m_Data)
                        {
                            aWriter.Write((byte)6);
                            aWriter.Write(this.AsBool);
                        }
                        else
                        {
                            aWriter.Write((byte)3);
                            aWriter.Write(this.m_Data);
                        }
                    }
                }
            }
        }
    }
/* * * * *
 * class JSON
 * * * * */
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
