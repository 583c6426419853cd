/*
 * Holds a JSON object as a string-keyed dictionary of child nodes and overrides the JSONNode
 * members for key and positional access, removal, enumeration, three text forms and binary output.
 * Reading a missing key returns a new JSONLazyCreator tied to this object and that key instead of
 * null. Writing a key either replaces the existing node or adds a new one. Positional access,
 * positional removal and the text forms all walk the dictionary, so indexes follow its enumeration
 * order. The static JSON class passes parsing straight to JSONNode.Parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using System.Linq;

namespace SimpleJSON
{
    public class JSONClass : JSONNode, IEnumerable
    {
        /// <summary>
        /// Backing store for every member. Keys are unique, so setting an existing key replaces its
        /// node rather than adding a second entry.
        /// </summary>
        Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        /// <summary>
        /// Return value for key
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                // A missing key yields a fresh JSONLazyCreator on each read, and the read itself
                // stores nothing in m_Dict.
                if (m_Dict.ContainsKey(aKey))
                    return m_Dict[aKey];
                else
                    return new JSONLazyCreator(this, aKey);
            }
            set
            {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = value;
                else
                    m_Dict.Add(aKey, value);
            }
        }

        /// <summary>
        /// Return value for index
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                // Out-of-range indexes, including any index on an empty object, return null rather
                // than throwing.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return null;
                // ElementAt walks the entries from the start, so each indexed access costs time
                // proportional to the index.
                return m_Dict.ElementAt(aIndex).Value;
            }
            set
            {
                // Out-of-range writes are ignored, so an indexed write can only replace an
                // existing value and never adds one.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return;
                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        }

        /// <summary>
        /// Return number of children node
        /// </summary>
        public override int Count
        {
            get { return m_Dict.Count; }
        }

        /// <summary>
        /// Add value with given key, replacing an existing one. An empty key gets a generated key
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            // Null or empty keys take the else branch, where a new GUID string becomes the key, so
            // such items do not overwrite each other.
            if (!string.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = aItem;
                else
                    m_Dict.Add(aKey, aItem);
            }
            else
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);
        }

        /// <summary>
        /// Remove element at given key
        /// </summary>
        /// <returns>The removed node</returns>
        public override JSONNode Remove(string aKey)
        {
            if (!m_Dict.ContainsKey(aKey))
                return null;
            JSONNode tmp = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return tmp;
        }

        /// <summary>
        /// Remove element at given index
        /// </summary>
        public override JSONNode Remove(int aIndex)
        {
            // Uses the same bounds rule as the indexer: an invalid index returns null and changes
            // nothing.
            if (aIndex < 0 || aIndex >= m_Dict.Count)
                return null;
            var item = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(item.Key);
            return item.Value;

        }

        /// <summary>
        /// Remove given node
        /// </summary>
        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                // Finds the first entry whose value matches under JSONNode's == operator. First
                // throws when nothing matches, and the catch turns that into a null result.
                var item = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(item.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Return values of class
        /// </summary>
        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                    yield return N.Value;
            }
        }

        /// <summary>
        /// Iterate over nodes in class
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Unlike Children, this yields whole KeyValuePair entries, so a foreach over the
            // object sees keys as well as values.
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                yield return N;
        }

        #region "For direct string output"
        /// <summary>
        /// Stringify
        /// </summary>

        public override string ToString()
        {
            string result = "{";
            foreach (KeyValuePair<string, JSONNode> K in m_Dict)
            {
                // Before the first entry result is just "{" (length 1) and afterwards it is longer
                // than 2, so the separator goes only before the second and later entries.
                if (result.Length > 2)
                    result = result + ", ";
                result += "\"" + Escape(K.Key) + "\":" + K.Value.ToString();
            }
            result += "}";
            return result;
        }
        /// <summary>
        /// Beatify
        /// </summary>

        public override string ToString(string aPrefix)
        {
            string result = "{ ";
            foreach (KeyValuePair<string, JSONNode> K in m_Dict)
            {
                // Starts from "{ " (length 2), so the comma appears only once an entry has been
                // appended.
                if (result.Length > 3) result += ", ";
                result += "\n" + aPrefix + "   ";
                result += "\"" + Escape(K.Key) + "\" : " + K.Value.ToString(aPrefix + "   ");
            }
            result += "\n" + aPrefix + "}";
            return result;
        }
        /// <summary>
        /// convert dictionary to json string
        /// </summary>
        public override string ToJSON(int prefix)
        {
            // The indent is two spaces per level plus one: prefix 0 gives 2 spaces and prefix 1
            // gives 4. Children are written with prefix + 1, so they nest one level deeper.
            string s = new string(' ', (prefix + 1) * 2);
            string result = "{ ";
            foreach (KeyValuePair<string, JSONNode> K in m_Dict)
            {
                if (result.Length > 3) result += ", ";
                result += "\n" + s;
                result += string.Format("\"{0}\": {1}", K.Key, K.Value.ToJSON(prefix + 1));
            }
            result += "\n" + s + "}";
            return result;
        }
        #endregion
        #region Serialization
        /// <summary>
        /// Serialize class into binary writer
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter aWriter)
        {
            // Layout is a tag byte, an Int32 entry count, then for each entry its length-prefixed
            // key string followed by the child's own serialization. A reader must consume the
            // fields in this same order.
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(m_Dict.Count);
            foreach (string K in m_Dict.Keys)
            {
                aWriter.Write(K);
                m_Dict[K].Serialize(aWriter);
            }
        }
        #endregion

    }

    /// <summary>
    /// The main JSON parser 
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
