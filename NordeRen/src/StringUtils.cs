/*
 * An extension that lists each start index of a substring, or returns null for a null or empty
 * source.
 */
using System.Collections.Generic;

public static class StringUtils
{
	public static List<int> GetIndicesOf(this string source, string subString)
	{
		if (string.IsNullOrEmpty(source)) return null;
			
		List<int> indices = new List<int>(4);

		int index = source.IndexOf(subString, 0);
		if (index >= 0)
			indices.Add(index);
			
		while (index >= 0)
		{			
			// Stepping one past each hit counts overlaps, so "aa" in "aaa" gives 0 and 1.
			index = source.IndexOf(subString, index + 1);
			if (index >= 0)
				indices.Add(index);
		}

		return indices;
	}
}
