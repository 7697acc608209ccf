/*
 * Gives one object its own translations, kept in a private string table under the single key
 * "$key$". The English entry is the name from the first Get call, and later calls only switch the
 * language. When the table returns nothing usable, Get falls back to the name it was passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizedStatic : MonoBehaviour
{
	[System.Serializable]
	public class Translation
	{
		public string code;
		[TextArea(3, 40)]
		public string text;
	}
	public Translation[] translations;
	public bool notLocalized = false;
	private VSeeFace.StringTable table = null;
	private Dictionary<string, string> map;
	string originalName;
	public string Get(string name, string language)
	{
		if(notLocalized) return name;
		if(table == null)
		{
			table = new VSeeFace.StringTable();
			map = new Dictionary<string, string>();
			map["en"] = name;
			originalName = name;
			foreach(Translation translation in translations)
			{
				map[translation.code] = translation.text;
			}
			table.Replace("$key$", map);
		}
		table.SetLanguage(language);
		string localized = table.Get("$key$");
		if(localized == null || localized == "" || localized == "$key$")
		{
			return name;
		}
		return localized;
	}
}
