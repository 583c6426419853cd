/*
 * Provides a shared random helper, small pair types, and the Serializable<T> base that gives its
 * derived types byte-array conversion through BinaryFormatter. A derived type calls ToByteArray on
 * an instance and the static FromByteArray on its own class to rebuild one. FromByteArray returns
 * null for empty input or for a payload of another type.
 */
using System;
using System.Collections.Generic;

namespace TypeDefs.Utils
{
    public class Utils
    {
        /// <summary>
        /// One generator, created once with the class and shared by every call.
        /// </summary>
        private static Random _rnd = new Random();

        /// <summary>
        /// Returns a value in the inclusive range between a and b, given in either order: (5, 2) is
        /// swapped to 2 and 5, and Random.Next(2, 6) yields 2 through 5.
        /// </summary>
        public static int GetRandomBetween(int a, int b)
        {
            int left = a;
            int right = b;

            // Equal bounds return that value without drawing a random number.
            if (left == right)
                return right;

            if (left > right)
            {
                int temp = left;
                left = right;
                right = temp;
            }

            // Next treats its upper bound as exclusive, hence right + 1; if right is int.MaxValue,
            // the addition wraps to int.MinValue and Next throws because its minimum is then
            // greater than its maximum.
            int rand = _rnd.Next(left, right + 1);
            return rand;
        }
    }
    /// <summary>
    /// Marked serializable but not derived from Serializable&lt;T&gt;, so it has no ToByteArray;
    /// the same holds for IntIntPair.
    /// </summary>
    [Serializable]
    public class StringPair
    {
        public string first { get; set; }
        public string second { get; set; }

        public StringPair()
        {
        }
        public StringPair(string first, string second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// True only when both strings are non-null and non-empty.
        /// </summary>
        public bool Validate()
        {
            return !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second);
        }
    }
    [Serializable]
    public class IntIntPair
    {
        public int first { get; set; }
        public int second { get; set; }

        public IntIntPair()
        {
        }
        public IntIntPair(int first, int second)
        {
            this.first = first;
            this.second = second;
        }
        /// <summary>
        /// Copies both values from other, which must not be null.
        /// </summary>
        public IntIntPair(IntIntPair other)
        {
            this.first = other.first;
            this.second = other.second;
        }
    }
    /// <summary>
    /// Pairs a uid with an int that is stored under the name weight.
    /// </summary>
    [Serializable]
    public class StringINTPair : Serializable<StringINTPair>
    {
        public string uid { get; set; }
        public int weight { get; set; }

        public StringINTPair()
        {
        }
        public StringINTPair(string uid, int weight)
        {
            this.uid = uid;
            this.weight = weight;
        }
        public StringINTPair(StringINTPair other)
        {
            this.uid = other.uid;
            this.weight = other.weight;
        }

		/// <summary>
		/// Nested inside StringINTPair, so outside code names it
		/// StringINTPair.StringINTPairCollection; its list starts empty.
		/// </summary>
		[System.Serializable]
		public class StringINTPairCollection : Serializable<StringINTPairCollection> {
			public List<StringINTPair> collection;
			
			public StringINTPairCollection() {
				this.collection = new List<StringINTPair>();
			}
		}
    }
    /// <summary>
    /// StringUtils writes lists of these as uid=first/second and reads them back.
    /// </summary>
    [Serializable]
    public class StringIntIntPair : Serializable<StringIntIntPair>
    {
        public string uid { get; set; }
        public int first { get; set; }
        public int second { get; set; }

        public StringIntIntPair()
        { }
        public StringIntIntPair(string uid, int first, int second)
        {
            this.uid = uid;
            this.first = first;
            this.second = second;
        }
        public StringIntIntPair(StringIntIntPair other)
        {
            this.uid = other.uid;
            this.first = other.first;
            this.second = other.second;
        }    
    }
    [Serializable]
    public class StringStringIntPair : Serializable<StringStringIntPair>
    {
        public string first { get; set; }
        public string second { get; set; }
        public int number { get; set; }

        public StringStringIntPair()
        { }
        public StringStringIntPair(string first, string second, int number)
        {
            this.first = first;
            this.second = second;
            this.number = number;
        }
        public StringStringIntPair(StringStringIntPair other)
        {
            this.first = other.first;
            this.second = other.second;
            this.number = other.number;
        }
    }
    [Serializable]
    public class LongStringPair : Serializable<LongStringPair>
    {
        public long number { get; set; }
        public string str { get; set; }

        public LongStringPair()
        { }
        public LongStringPair(long number, string str)
        {
            this.number = number;
            this.str = str;
        }
        public LongStringPair(LongStringPair other)
        {
            this.number = other.number;
            this.str = other.str;
        }
    }



    /// <summary>
    /// Gives FromByteArray a concrete return type; each type in these files that derives from it
    /// passes itself as T.
    /// </summary>
    [Serializable]
    public class Serializable<T>
        where T : class
    {
        public byte[] ToByteArray()
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // Serializes the runtime object, so every field of the derived type is written;
                // every type in its object graph must be serializable, or Serialize throws.
                formatter.Serialize(stream, this);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Copies the bytes into a fresh stream and rewinds it before reading, because Deserialize
        /// reads from the current position.
        /// </summary>
        public static T FromByteArray(byte[] bytes)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // A null or empty array returns null without deserializing.
                if (bytes == null || bytes.Length < 1) return null;
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                stream.Write(bytes, 0, bytes.Length);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                // The as cast yields null instead of throwing when the payload holds a different
                // type.
                T result = formatter.Deserialize(stream) as T;
                return result;
            }
        }
    }
}
