/*
 * Maps config names to byte arrays held as their MD5 values, with add-or-replace and lookup by
 * name.
 */
using TypeDefs.Utils;
using System.Collections.Generic;
using System;
namespace TypeDefs.Utils.Config
	{
		[Serializable]
		public class ConfigMD5List : Serializable<ConfigMD5List>
		{
			public Dictionary<string, byte[]> configMD5;

			public ConfigMD5List()
			{
				configMD5 = new Dictionary<string, byte[]>();
			}

			/// <summary>
			/// A second call with the same name replaces the stored array instead of throwing.
			/// </summary>
			public void AddMD5(string configName, byte[] md5)
			{
				if(configMD5.ContainsKey(configName))
				{
					configMD5[configName] = md5;
				}
				else
				{
					configMD5.Add(configName, md5);
				}
			}

			/// <summary>
			/// Returns null when the name is not stored.
			/// </summary>
			public byte[] GetMD5(string configName)
			{
				if(configMD5.ContainsKey(configName))
				{
					return configMD5[configName];
				}
				else
					return null;
			}
		}
	}
