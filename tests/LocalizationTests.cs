using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's scene is one for the whole program, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LocalizationTests {

	private static LocalizationManager lm;

	// A LocalizationManager and a LocalizedText joined as the scene joins them, one frame stepped.
	private static string Label(string culture, string baseFileName, string key) {
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		Host.NewScene();
		lm = new GameObject("Localization").AddComponent<LocalizationManager>();
		lm.baseFileName = baseFileName;
		Text text = new GameObject("Label").AddComponent<Text>();
		LocalizedText lt = text.gameObject.AddComponent<LocalizedText>();
		lt.lm = lm;
		lt.key = key;
		lt.defaultValue = "predefinito";
		Host.Step(0);
		return text.text;
	}

	[Theory]
	[InlineData("it-IT", "score", "Punteggio")]
	[InlineData("en-US", "score", "Score")]
	[InlineData("it-IT", "assente", "predefinito")]
	public void LabelShowsTheSystemLanguagesText(string culture, string key, string expected) {
		Assert.Equal(expected, Label(culture, "strings", key));
	}

	[Fact]
	public void MissingFilesGiveTheDefaultAndAnAskedLocaleWins() {
		Assert.Equal("predefinito", Label("it-IT", "nessuno", "score"));
		Label("it-IT", "strings", "score");
		Assert.Equal("Time left", lm.getValueForKeyAndLocale("timeLeft", "en", "x"));
	}
}
