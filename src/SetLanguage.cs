/*
 * Fills a language dropdown from the string table's language list, applies the saved language and
 * keeps every picker in the scene in sync. Choosing an entry saves the code, switches the
 * localizer and pushes the index to the other pickers. skipHandler stops that push from
 * re-entering OnClick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SetLanguage : MonoBehaviour, ISettingInit
{
	public Localizer localizer;
	public Dropdown dropdown;
	string[] languageCodes = new string[] { "en" };

	void Start ()
	{
		SettingInit();
	}

	bool settingInitDone;
	public void SettingInit()
	{
		if(settingInitDone) return;
		settingInitDone = true;

		dropdown = GetComponent<Dropdown>();
		var languages = VSeeFace.StringTable.LoadLanguages();
		languageCodes = new string[languages.Length];
		dropdown.options.Clear();
		for(int i = 0; i<languages.Length; i++)
		{
			languageCodes[i] = languages[i].code;
			var option = new Dropdown.OptionData();
			option.text = languages[i].name + " (" + languages[i].code + ")";
			dropdown.options.Add(option);
		}
		dropdown.RefreshShownValue();
		string lang = VSFConfig.GetConfig("Language", "");
		// A saved code that is not in the list is ignored. The listener is added only afterwards,
		// so setting the value here does not trigger OnClick.
		if(lang != "")
		{
			for(int i = 0; i<languageCodes.Length; i++)
			{
				if(languageCodes[i] == lang)
				{
					localizer.SetLanguage(lang);
					dropdown.value = i;
				}
			}
		}

		pickers = Glitchers.FindInterfaces.Find<SetLanguage>();
		dropdown.onValueChanged.AddListener((int x) => OnClick());
	}

	public void NotifySetting(int i)
	{
		// Makes sure this picker's option list and codes exist before its value is set.
		SettingInit();
		skipHandler = true;
		dropdown.value = i;
		skipHandler = false;
	}

	bool skipHandler;
	List<SetLanguage> pickers;
	public void OnClick()
	{
		if(skipHandler) return;
		VSFConfig.SetConfig("Language", languageCodes[dropdown.value]);
		localizer.SetLanguage(languageCodes[dropdown.value]);
		foreach(SetLanguage picker in pickers)
		{
			if(picker == this) continue;
			picker.NotifySetting(dropdown.value);
		}
	}
}
