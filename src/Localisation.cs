/*
 * Chooses a display language and serves translated strings by key. The constructor maps the system
 * language to a supported one and lets a saved PlayerPrefs code override it. It then loads the
 * matching Resources text file into a dictionary. OverridePlatformLanguage switches language at
 * runtime. The static preference methods only write PlayerPrefs, so a saved choice is applied the
 * next time the constructor runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using LocalisationExtensions;

public class Localisation : Singleton<Localisation> {

	private static string ResourcesLocalizationDir = "Localization";
	private static string LocalizationFilePrefix = "allcopy_";
	private static string PlayerPrefLangKey = "lang";

    private string _currentLanguageISOCode;
    private string _currentLanguageFriendlyName;
    private SupportedLanguage _currentLanguage = SupportedLanguage.English;
    public SupportedLanguage CurrentLanguage
    {
        get
        {
            return this._currentLanguage;
        }
    }
    public string CurrentLanguageISOCode
    {
        get
        {
            return this._currentLanguageISOCode;
        }
    }
    public string CurrentLanguageFriendlyName
    {
        get
        {
            return this._currentLanguageFriendlyName;
        }
    }
    public void OverridePlatformLanguage(SupportedLanguage lang)
    {
        SetLanguage(lang);
        LoadTranslationMap(CurrentLanguageISOCode);
    }

    public static void SetOverridePlatformLanguagePreference(string twolettersisocode)
    {
        PlayerPrefs.SetString(Localisation.PlayerPrefLangKey, twolettersisocode);
    }
    public static void ClearOverridePlatformLanguagePreference()
    {
        PlayerPrefs.DeleteKey(Localisation.PlayerPrefLangKey);
    }
    public static bool GetOverriddenPlatformLanguagePreference(out string twolettersisocode)
    {
        twolettersisocode = string.Empty;
        if(PlayerPrefs.HasKey(Localisation.PlayerPrefLangKey))
        {
            twolettersisocode = PlayerPrefs.GetString(Localisation.PlayerPrefLangKey);
            return true;
        }
        return false;
    }
    protected Localisation()
	{
        SupportedLanguage lang = LocalisationExt.ValidateOrDefault(Application.systemLanguage);
        string savedIsoCode;
        SupportedLanguage savedLanguage;
        // A saved code that ParseFromIsoCode rejects, such as "it", is ignored, and the system
        // language stays.
        if (Localisation.GetOverriddenPlatformLanguagePreference(out savedIsoCode) && LocalisationExt.ParseFromIsoCode(savedIsoCode, out savedLanguage))
        {
            lang = savedLanguage;
        }

        SetLanguage(lang);

        LoadTranslationMap(CurrentLanguageISOCode);
    }

    private void SetLanguage(SupportedLanguage lang)
    {
        this._currentLanguage = lang;
        this._currentLanguageISOCode = LocalisationExt.IsoCode(this._currentLanguage);
        this._currentLanguageFriendlyName = LocalisationExt.FriendlyName(this._currentLanguage);
    }

	private Dictionary<string, string> mTranslationMap = new Dictionary<string, string>();

	private void LoadTranslationMap(string isoCode)
	{
		// Clearing first keeps keys from the previous language out of the new map.
		mTranslationMap.Clear();

		// For French this names the resource allcopy_fr under the Localization folder;
		// Resources.Load takes the name without a file extension.
		string resourcePath = Path.Combine(ResourcesLocalizationDir, LocalizationFilePrefix + isoCode);
		TextAsset mapContents = Resources.Load(resourcePath) as TextAsset;   

		StreamReader reader = new StreamReader(new MemoryStream(mapContents.bytes));


		string line;
		
		while((line = reader.ReadLine()) != null)
		{
			// A line such as "title=Hello" splits into two parts and is kept; a line with no '='
			// or with more than one '=' gives another part count and is skipped.
			string[] lineParts = line.Split('=');
			if(lineParts.Length != 2) {
				continue;
			}
			// Add throws on a repeated key, so each key may appear only once per file.
			mTranslationMap.Add(lineParts[0], lineParts[1]);
		}
	}

	public string this[string key]
	{
		get
		{
			if (mTranslationMap.ContainsKey(key)) {
				return mTranslationMap[key];
			}
			// A missing key returns the key text itself, so the caller still gets a non-empty
			// string.
			return key;
		}
	}
}
