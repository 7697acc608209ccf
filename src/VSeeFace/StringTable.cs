/*
 * Loads translated UI strings from JSON files under StreamingAssets/Strings into a table keyed by
 * normalized source text, then by language code. GetTable reads the language list, loads each
 * valid code's file and keeps entries that have text; Get returns the text for the current
 * language or falls back to the name it was given. Add, Replace, MergeInto, MergeTranslation and
 * PurgeComments edit the same table, where a "comment" key beside the language codes can hold an
 * entry's comment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VSeeFace
{
	[Serializable]
	public class Language
	{
		public string code;
		public string name;

		public Language() { }

		public Language(string code, string name)
		{
			this.code = code;
			this.name = name;
		}
	}

	[Serializable]
	public class TableEntry
	{
		public string comment;
		public string text;

		public TableEntry() { }

		public TableEntry(string comment, string text) { this.comment = comment; this.text = text; }
	}

	public class StringTable
	{
		[Serializable]
		public class LanguageList
		{
			public List<Language> list;
		}
		/// <summary>
		/// Language codes accepted by SetLanguage; Replace adds every key of the dictionary it is
		/// given.
		/// </summary>
		protected HashSet<string> codes = new HashSet<string>();
		/// <summary>
		/// Normalized key, then language code, to text.
		/// </summary>
		protected Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>();
		private string language = "en";

		public void WriteTranslations()
		{
		}

		public static StringTable GetTable()
		{
			StringTable stringTable = new StringTable();
			Language[] languages = LoadLanguages();
			// Only lowercase ASCII letters pass, so "en" is accepted and "pt-BR" is logged and
			// skipped.
			var regex = new System.Text.RegularExpressions.Regex("^[a-z]+$");
			for (int i = 0; i < languages.Length; i++)
			{
				string code = languages[i].code;
				switch (code)
				{
					// These entries are skipped without a log.
					case "comment":
					case null:
					case "": continue;
					default:
						if (!regex.IsMatch(code))
						{
							Debug.Log("Invalid language code: " + code);
							continue;
						}
						else if (stringTable.codes.Contains(code))
						{
							Debug.Log("Duplicate language code: " + code);
							continue;
						}
						// The code is registered before its file is read, so a language whose file
						// fails to load still counts as known to SetLanguage.
						stringTable.codes.Add(languages[i].code);
						break;
				}
				try
				{
					string json = System.IO.File.ReadAllText(StringsPath(code + ".json"));
					Dictionary<string, TableEntry> table = new Dictionary<string, TableEntry>();
					foreach (var pair in UniJSON.IValueNodeObjectExtensions.ObjectItems(UniJSON.JsonParser.Parse(json)))
					{
						// A duplicate key in the file makes Add throw before anything is copied
						// into stringTable, so the whole language is skipped rather than half
						// loaded.
						table.Add(UniJSON.ListTreeNodeExtensions.GetString(pair.Key), new TableEntry(
						   UniJSON.ListTreeNodeExtensions.GetString(pair.Value["comment"]),
						   UniJSON.ListTreeNodeExtensions.GetString(pair.Value["text"])));
					}
					foreach (string key in table.Keys)
					{
						// Entries with no text, or text exactly "ul", are not stored.
						if (table[key] != null && table[key].text != null && table[key].text != "ul")
						{
							string newKey = GetKey(key);
							if (!stringTable.table.ContainsKey(newKey))
							{
								stringTable.table.Add(newKey, new Dictionary<string, string>());
							}
							// Raw keys that normalize to the same key share one entry, and the
							// later one wins for this language.
							stringTable.table[newKey][code] = table[key].text;
						}
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to load language " + languages[i].code + ": " + ex);
					continue;
				}
			}
			return stringTable;
		}

		public static StringTable GetSingleTable(string path, string code)
		{
			return null;
		}

		public static StringTable GetMergedTable(string path)
		{
			return null;
		}

		private static string GetKey(string name)
		{
			// Removes every "⏺" and then surrounding whitespace, so " ⏺Save " becomes "Save".
			return name.Replace("⏺", "").Trim();
		}

		public string Get(string name)
		{
			string newKey = GetKey(name);
			if (!table.ContainsKey(newKey))
			{
				// Misses return the name as passed, not the normalized key.
				return name;
			}
			else
			{
				if (table[newKey] != null && table[newKey].ContainsKey(language) && table[newKey][language] != null)
				{
					return table[newKey][language];
				}
				else
				{
					return name; // fall back on original
				}
			}
		}

		public bool Check(string name)
		{
			string newKey = GetKey(name);
			if (!table.ContainsKey(newKey))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public void SetLanguage(string code)
		{
			if (codes.Contains(code))
			{
				language = code;
			}
			else
			{
				// Unknown codes switch to English instead of keeping the previous language.
				language = "en"; // hardcode a fallback
			}
		}

		public string GetLanguage()
		{
			return language;
		}

		public int MergeTranslation(StringTable external, string sourceLanguage, string language)
		{
			// Merge strings where 'sourceLanguage' is the same
			// external strings
			int count = 0;
			// Only keys that already exist locally are written, under the given language, and each
			// write is counted in the return value.
			foreach (var entry in external.table)
			{
				string key = entry.Key;
				string target = null;
				if (entry.Value.ContainsKey(sourceLanguage))
				{
					target = entry.Value[sourceLanguage];
				}
				if (target != null)
				{
					string newKey = GetKey(key);
					if (table.ContainsKey(newKey))
					{
						// local strings
						Dictionary<string, string> localEntry = table[newKey];
						// When the external source text equals the local Japanese text and the
						// target is Spanish, the local English text is written instead.
						if (localEntry.ContainsKey("ja") && target == localEntry["ja"] && language == "es" && localEntry.ContainsKey("en"))
						{
							target = localEntry["en"];
						}
						localEntry[language] = target;
						count++;
					}
				}
			}
			return count;
		}

		public void Add(string name, string comment)
		{
			string key = GetKey(name);
			if (!table.ContainsKey(key))
			{
				// The comment is stored under a "comment" key beside the languages, and the name
				// itself becomes the English text.
				table.Add(key, new Dictionary<string, string> { { "comment", comment }, { "en", name } });
			}
		}

		public void Replace(string name, Dictionary<string, string> newValue)
		{
			string key = GetKey(name);
			foreach (string code in newValue.Keys)
			{
				codes.Add(code);
			}
			// Existing entries take only the non-null values; a new key stores the passed
			// dictionary itself, so after MergeInto both tables share that instance.
			if (table.ContainsKey(key))
			{
				foreach (string lang in newValue.Keys)
				{
					if (newValue[lang] != null)
					{
						table[key][lang] = newValue[lang];
					}
				}
			}
			else
			{
				table.Add(key, newValue);
			}
		}

		public void MergeInto(StringTable stringTable)
		{
			foreach (KeyValuePair<string, Dictionary<string, string>> entry in table)
			{
				stringTable.Replace(entry.Key, entry.Value);
			}
		}

		public void PurgeComments()
		{
			foreach (KeyValuePair<string, Dictionary<string, string>> entry in table)
			{
				// Only the inner dictionaries change, so enumerating the outer table is not
				// disturbed.
				table[entry.Key].Remove("comment");
			}
		}

		public static string StringsPath(string filename)
		{
			return System.IO.Path.Combine(System.IO.Path.Combine(Application.streamingAssetsPath, "Strings"), filename);
		}

		public static Language[] LoadLanguages()
		{
			string path = StringsPath("Languages.json");
			string json = "{\"en\": \"English\"}";
			Language[] languages = new Language[] { new Language("en", "English") };
			try
			{
				json = System.IO.File.ReadAllText(path);
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to read language list: " + ex);
			}
			try
			{
				// Languages.json is a bare array, wrapped in an object here because JsonUtility
				// needs an object at the top level; if parsing fails, the English-only array above
				// is kept.
				languages = JsonUtility.FromJson<LanguageList>("{\"list\":" + json + "}").list.ToArray();
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to parse language list: " + ex);
			}
			return languages;
		}
	}
}
