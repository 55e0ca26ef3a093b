// Localisation in the four supported languages.
using LocalisationExtensions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalisationTests : HostTest
{
	/// <summary>
	/// Host.Reset drops the existing objects, so the singleton is rebuilt and reads the language
	/// preference again.
	/// </summary>
	static Localisation Restart()
	{
		Host.Reset();
		return Singleton<Localisation>.Instance;
	}

	[Fact]
	public void ShirtsButtonReadsTheDeviceLanguage()
	{
		Application.systemLanguage = SystemLanguage.French;
		Boot();
		Load("sceneShirts");
		// A French device gives the upper-case label on this button.
		Assert.Equal("CHOISIR", Find<Text>("Label").text);
	}

	[Fact]
	public void SavedPreferenceOutlivesARestartAndFallbacksHold()
	{
		Application.systemLanguage = SystemLanguage.Italian;
		// Italian is not supported, so lookups fall back to English.
		Assert.Equal("Select", Restart()["select"]);
		Localisation.SetOverridePlatformLanguagePreference("de");
		// The saved preference "de" is still in force after a restart.
		Localisation german = Restart();
		Assert.Equal(SupportedLanguage.German, german.CurrentLanguage);
		Assert.Equal("Auswählen", german["select"]);
		Localisation.ClearOverridePlatformLanguagePreference();
		Assert.Equal("en", Restart().CurrentLanguageISOCode);
		// An unknown saved code falls back to the device language, which is Spanish here.
		Localisation.SetOverridePlatformLanguagePreference("xx");
		Application.systemLanguage = SystemLanguage.Spanish;
		Localisation spanish = Restart();
		Assert.Equal("Elegir", spanish["select"]);
		spanish.OverridePlatformLanguage(SupportedLanguage.French);
		Assert.Equal("Choisir", spanish["select"]);
		Assert.Equal("french", spanish.CurrentLanguageFriendlyName);
		// A key with no entry comes back as the key itself.
		Assert.Equal("noSuchKey", spanish["noSuchKey"]);
	}
}
