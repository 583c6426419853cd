/*
 * Converts between lists and delimited strings: plain string and long lists, resources as
 * type=count with an optional /maxCount, and StringIntIntPair values as uid=first/second. It also
 * trims chat text. Each writer joins items with a separator and drops the trailing one. Each
 * reader splits again, skips entries whose shape it checks and finds wrong, and lets Convert or
 * Enum.Parse throw on bad numbers or unknown type names. The reader and the writer must agree on
 * the maxCount flag.
 */
using TypeDefs.Resources;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using TypeDefs.Utils;
using System.Text;

namespace TypeDefs.Utils
{
	public class StringUtils
	{
		public static List<string> GetStringList(string str, char separator)
		{
			// Returns null, not an empty list, for null or empty input; empty pieces are dropped,
			// so "a,,b," gives [a, b].
			if(string.IsNullOrEmpty(str))
				return null;

			string[] parts = str.Split(separator);
			List<string> strList = new List<string>();
			for(int i=0; i<parts.Length; i++)
			{
				string s = parts[i];
				if(!string.IsNullOrEmpty(s))
				{
					strList.Add(s);
				}
			}
			return strList;
		}

		public static List<long> GetLongList(string str, char separator)
		{
			List<long> values = new List<long>();
			if(!string.IsNullOrEmpty(str))
			{
				string[] parts = str.Split(separator);
				for(int i=0; i<parts.Length; i++)
				{
					// An empty piece, such as the middle of "1,,2", makes Convert.ToInt64 throw a
					// FormatException.
					long val = Convert.ToInt64(parts[i]);
					// Zero and negative values are dropped: "3,0,-1,7" gives [3, 7].
					if(val > 0)
					{
						values.Add(val);
					}
				}
			}
			return values;
		}
		
		public static string GenerateStringFromList(List<string> strList, char separator)
		{
			string str = string.Empty;
			if(strList != null)
			{
				foreach(string s in strList) str += s + separator;
				
				// Removes the separator added after the last item; [a, b] with ',' gives "a,b",
				// and an empty list gives "".
				if(str.Length > 0)
					str = str.Remove(str.Length-1);
			}
			
			return str;
		}

		/// <summary>
		/// Joins the numbers the same way as the string overload: [3, 7] with ',' gives "3,7".
		/// </summary>
		public static string GenerateStringFromList(List<long> longList, char separator, int maxLength = -1, bool normalize = false)
		{
			string finalStr = string.Empty;

			if(longList != null)
			{
				foreach(long s in longList)
				{
					finalStr += s.ToString() + separator;
				}
				
				if(finalStr.Length > 0)
					finalStr = finalStr.Remove(finalStr.Length-1);
			}

			return finalStr;

		}

		public static string GenerateResourceString(List<Resource> ress, bool serializeMaxCount=false)
		{
			string str = string.Empty;
			if(ress != null)
			{
				foreach(Resource r in ress)
				{
					// The enum value is written by name; GEMS with count 5 and maxCount -1 gives
					// "GEMS=5", or "GEMS=5/-1" when serializeMaxCount is set.
					str += r.type+"="+r.count;
					if(serializeMaxCount)
					{
						str += "/" + r.maxCount;
					}
					str += ",";
				}

				if(str.Length > 0)
					str = str.Remove(str.Length-1);
			}

			return str;
		}

		public static List<Resource> GetResListFromString(string ress, bool deserializeMaxCount=false)
		{
			List<Resource> resList = new List<Resource>();
			
			if(!string.IsNullOrEmpty(ress))
			{
				string[] resStrs = ress.Split(',');
				foreach(string resStr in resStrs)
				{
					string[] nvp = resStr.Split('=');
					// Pieces without exactly one '=' are skipped without error.
					if(nvp.Length == 2)
					{
						// Enum.Parse here is case-sensitive and throws for a name not in ResType.
						ResType rt = (ResType)Enum.Parse(typeof(ResType), nvp[0]);
						if(!deserializeMaxCount)
						{
							// If the string was written with maxCount, "5/-1" reaches
							// Convert.ToInt32 and throws a FormatException.
							int val = Convert.ToInt32(nvp[1]);
							Resource res = new Resource(rt, val, -1);
							resList.Add(res);
						}
						else
						{
							string[] valMax = nvp[1].Split('/');
							// In this mode, pieces without exactly one '/' are skipped.
							if(valMax.Length == 2)
							{
								int val = Convert.ToInt32(valMax[0]);
								int max = Convert.ToInt32(valMax[1]);
								Resource res = new Resource(rt, val, max);
								resList.Add(res);
							}
						}
					}
				}
			}

			return resList;
		}

		public static string SerializeStringIntIntPairList(List<StringIntIntPair> list)
		{
			string str = string.Empty;
			if(list != null)
			{
				foreach(StringIntIntPair p in list)
				{
					// Example: uid x with first 1 and second 2 gives "x=1/2"; a uid that contains
					// ',' or '=' will not read back through DeserializeStringIntIntPairList.
					str += p.uid + "=" + p.first + "/" + p.second + ",";
				}
				
				if(str.Length > 0)
					str = str.Remove(str.Length-1);
			}
			
			return str;
		}

		public static List<StringIntIntPair> DeserializeStringIntIntPairList(string str)
		{
			List<StringIntIntPair> pairs = new List<StringIntIntPair>();
			
			if(!string.IsNullOrEmpty(str))
			{
				string[] pairArr = str.Split(',');
				foreach(string pair in pairArr)
				{
					string[] nvp = pair.Split('=');
					if(nvp.Length == 2)
					{
						// Both numbers must be present, so "x=1" is skipped, while a non-numeric
						// part throws a FormatException.
						string[] valMax = nvp[1].Split('/');
						if(valMax.Length == 2)
						{
							StringIntIntPair p = new StringIntIntPair(nvp[0], Convert.ToInt32(valMax[0]), Convert.ToInt32(valMax[1]));
							pairs.Add(p);
						}
					}
				}
			}
			
			return pairs;
		}

        public static string NormalizeMessage(string msg, int maxLength = 255)
		{
            if (msg == null) msg = string.Empty;
            if (msg.Length > maxLength)
            {
                // Truncation counts UTF-16 code units, so it can split a surrogate pair; the next
                // step removes any half that is left.
                msg = msg.Substring(0, maxLength);
            }
            // \p{Cs} matches every surrogate code unit, so all characters outside the Basic
            // Multilingual Plane are removed, and the result can be shorter than maxLength.
            msg = Regex.Replace(msg, @"\p{Cs}", string.Empty); // Emoji remove
            return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(msg));
		}
	}
}
