using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour {
	public LocalizationManager lm;
	public string key = string.Empty;
	public string defaultValue = string.Empty;
	// Use this for initialization
	void Start () {
		Text comp = GetComponent<Text>();
        

        // Before the manager's Start runs, every lookup returns defaultValue.
        comp.text = lm.getValueForKey( key, defaultValue);

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
