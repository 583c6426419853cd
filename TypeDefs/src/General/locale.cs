using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.General
{
	/// <summary>
	/// Locale.
	/// The class, that hold language locale.
	/// </summary>
    [Serializable]
	public class Locale : Serializable<Locale>
	{
		/// <summary>
		/// Numeric values are explicit, so stored languages keep their meaning; append new ones
		/// instead of renumbering.
		/// </summary>
		public enum Lang {
			EN = 0,
			RU = 1,
			DE = 2,
			ES_EU = 3,
			ES_LATAM = 4
			,PT_BR 	= 5
			,PT_EU 	= 6
			,ZH_S 	= 7
			,ZH_T 	= 8
			,FR		= 9
			,JA		= 10
			,KO		= 11
			,IT		= 12
			,PL		= 13
			,TR		= 14
			,VI		= 15
			,TH		= 16
			,ID		= 17
			,MS		= 18
		}

		/// <summary>
		/// Keyed by entry UID and holds only this locale's language.
		/// </summary>
		public Dictionary<string, string> entries;

		/// <summary>
		/// The lang.
		/// </summary>
		public Lang lang;

		/// <summary>
		/// Throws if localeData is null.
		/// </summary>
		public Locale (List<LocaleEntry> localeData, Lang language){
			entries = new Dictionary<string, string>();
			lang = language;

			for(int i =0; i<localeData.Count; i++){
				// For a duplicate UID the first entry wins and later ones are ignored.
				if(!entries.ContainsKey(localeData[i].UID)){
					entries.Add(localeData[i].UID, localeData[i].GetLangText(lang));
				}
			}

		}

	}


	
	/// <summary>
	/// Class needed to serialize localization to xml. 
	/// </summary>
	public class LocaleEntry {
		
		public string UID {get; set;}
		public List<LocaleString> data {get;set;}
		
		/// <summary>
		/// Returns the first match for the language. A null data list throws.
		/// </summary>
		public string GetLangText(Locale.Lang lang){

			for(int i=0; i<data.Count; i++){

				if(data[i].lang == lang){
					return data[i].text;
				}

			}

			// A missing translation becomes the literal "empty", not null, so it shows up in the
			// UI rather than failing.
			return "empty";

		}
	}
	
	public class LocaleString {
		
		/// <summary>
		/// uid of the language
		/// </summary>
		public Locale.Lang lang {get;set;}
		
		/// <summary>
		/// Text options
		/// </summary>
		public string text {get;set;}
		
	}

}
