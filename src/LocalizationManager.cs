/*
 * Loads Italian and English text resources named from baseFileName in Start, splitting each into
 * lines of key=value pairs, and looks keys up per locale. getValueForKey picks Italian or English
 * from the system language and delegates, so lookups made before Start, or for a missing file,
 * return the default value.
 */
using UnityEngine;

public class LocalizationManager : MonoBehaviour {

	public string baseFileName;
	private string[] itaStrings;
	private string[] engStrings;

	// Use this for initialization
	void Start () {
		TextAsset itaFile = Resources.Load<TextAsset>("Text/"+baseFileName+"_it");
		TextAsset engFile = Resources.Load<TextAsset>("Text/"+baseFileName+"_en");

		if(itaFile != null){
			itaStrings = itaFile.text.Split('\n');
		}
		if(engFile != null){
			engStrings = engFile.text.Split('\n');
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public string getValueForKeyAndLocale(string key, string locale, string defaultValue) {
        string value = string.Empty;

        string[] localeStrings;
        
        // Any locale other than "it" uses the English strings.
        if(locale == "it") {
            localeStrings = itaStrings;
        } else {
            localeStrings = engStrings;
        }

        if (localeStrings != null) {
            for (int i = 0; i < localeStrings.Length; i++) {
                string[] line = localeStrings[i].Split('=');
                // The scan never stops early, so a later line with the same key overrides an
                // earlier one.
                if (line[0] == key) {
                    value = line[1];
                }
            }
        }

        // A key found with an empty value also falls back to the default.
        if(value == string.Empty) {
            value = defaultValue;
        }

        return value;
    }

    //Si appoggia al getValueForKeyAndLocale
    public string getValueForKey (string key, string defaultValue){
        if (Application.systemLanguage == SystemLanguage.Italian) {
            return getValueForKeyAndLocale(key, "it", defaultValue);
        } else {
            return getValueForKeyAndLocale(key, "en", defaultValue);
        }

    }
}
