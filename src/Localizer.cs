/*
 * Translates the UI by remembering each text object's original string and rewriting the object
 * from that source for the current language. The first instance to initialize becomes the static
 * localizer, builds its maps from the whole scene and localizes once. AddMap adds later subtrees
 * and enables the component, and Update then calls Localize, which disables it again, so each
 * batch of additions is translated on the next frame. Objects implementing the localized-string
 * interface are told to refresh after each pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Localizer : MonoBehaviour
{
	public static Localizer localizer { get; private set; }
	VSeeFace.StringTable table;
	Dictionary<GameObject, string> map;
	Dictionary<Dropdown.OptionData, string> optionMap;
	List<VSeeFace.ILocalizedString> localizedStrings;
	bool initialized = false;
	public void AddMap(GameObject root)
	{
		Initialize();
		if(root == null)
		{
			// A null root replaces the interface list, which is how RefreshMap rebuilds it; any
			// other root appends to it.
			localizedStrings = Glitchers.FindInterfaces.Find<VSeeFace.ILocalizedString>(root);
		}
		else
		{
			localizedStrings.AddRange(Glitchers.FindInterfaces.Find<VSeeFace.ILocalizedString>(root));
		}
		{
			var textObjs = Glitchers.FindInterfaces.Find<Text>(root);
			foreach(Text textObj in textObjs)
			{
				// Text under a hotkey assigner is skipped. Objects already mapped keep their first
				// recorded text, so translated text is never taken as a new source.
				var hotAssigner = textObj.transform.parent.GetComponent<HotkeyAssigner>();
				if(hotAssigner != null) continue;
				if(map.ContainsKey(textObj.gameObject)) continue;
				map.Add(textObj.gameObject, textObj.text);
			}
		}
		{
			var textObjs = Glitchers.FindInterfaces.Find<TextMeshProUGUI>(root);
			foreach(var textObj in textObjs)
			{
				var hotAssigner = textObj.transform.parent.GetComponent<HotkeyAssigner>();
				if(hotAssigner != null) continue;
				if(map.ContainsKey(textObj.gameObject)) continue;
				map.Add(textObj.gameObject, textObj.text);
			}
		}
		{
			var dropdownObjs = Glitchers.FindInterfaces.Find<Dropdown>(root);
			foreach(var dropdown in dropdownObjs)
			{
				// Caption and item texts show option values, so they are left to the dropdown-tag
				// handling below.
				map.Remove(dropdown.captionText.gameObject);
				map.Remove(dropdown.itemText.gameObject);
			}
		}
		{
			var tagObjs = Glitchers.FindInterfaces.Find<LocalizedDropdownTag>(root);
			foreach(var tagObj in tagObjs)
			{
				if(map.ContainsKey(tagObj.gameObject)) continue;
				// The tagged object is mapped to an empty string only so that Localize visits it.
				// The option texts themselves are keyed by OptionData in optionMap.
				map.Add(tagObj.gameObject, "");
				foreach(Dropdown.OptionData opt in tagObj.gameObject.GetComponent<Dropdown>().options)
				{
					optionMap.Add(opt, opt.text);
				}
			}
		}
		enabled = true;
	}
	public void RefreshMap()
	{
		AddMap(null);
	}
	public string Get(string str)
	{
		return table.Get(str);
	}

	public void Localize()
	{
		Initialize();
		enabled = false;
		foreach(KeyValuePair<GameObject, string> entry in map)
		{
			if(entry.Key == null) continue;
			string localized = table.Get(entry.Value);
			var text = entry.Key.gameObject.GetComponent<Text>();
			var meshPro = entry.Key.gameObject.GetComponent<TextMeshProUGUI>();
			var dropdownTag = entry.Key.gameObject.GetComponent<LocalizedDropdownTag>();
			
			var local = entry.Key.gameObject.GetComponent<LocalizedStatic>();
			if(local != null)
			{
				if(local.notLocalized) continue;
				// An object with its own translations overrides the shared table, using the
				// language code stored by SetLanguage.
				localized = local.Get(entry.Value, language);
			}
			
			if(text != null)
			{
				text.text = localized;
			}
			if(meshPro != null)
			{
				meshPro.text = localized;
			}
			if(dropdownTag) {
				var dropdown = dropdownTag.gameObject.GetComponent<Dropdown>();
				foreach(var option in dropdown.options)
				{
					if(optionMap.ContainsKey(option))
					{
						option.text = table.Get(optionMap[option]);
					}
				}
				dropdown.RefreshShownValue();
			}
		}
		foreach(var localizedString in localizedStrings)
		{
			localizedString.UpdateLocalizedString();
		}
	}

	void Initialize()
	{
		if(initialized || localizer != null) return;
		localizer = this;
		initialized = true;
		table = VSeeFace.StringTable.GetTable();
		map = new Dictionary<GameObject, string>();
		optionMap = new Dictionary<Dropdown.OptionData, string>();
		RefreshMap();
		Localize();
	}

	// Use this for initialization
	void Start ()
	{
		Initialize();
	}

	private string language;
	public void SetLanguage(string code)
	{
		Initialize();
		table.SetLanguage(code);
		language = table.GetLanguage();
		Localize();
	}
    // Update is called once per frame
    void Update ()
	{
		Localize();
    }
}
