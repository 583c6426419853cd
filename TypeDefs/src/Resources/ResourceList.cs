/*
 * Wraps a list of Resource values and renders them as text, one resource per line.
 */
using System.Collections.Generic;
using System.Text;
using TypeDefs.Resources;

namespace TypeDefs.Resources
{
	[System.Serializable]
	public class ResourceList : TypeDefs.Utils.Serializable<ResourceList>
	{
		public List<Resource> ress = new List<Resource>();

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// A null or empty list yields an empty string; otherwise every line, including the
			// last, ends with a newline.
			if (this.ress != null && this.ress.Count > 0)
			{
				foreach (Resource current in this.ress)
				{
					sb.Append(current.ToString());
					sb.Append("\n");
				}
			}
			return sb.ToString();
		}
	}
}
