// Does Unity's part for the scripts in src/ and no more: builds the scene the editor would hold,
// steps frames on the real clock, turns a typed 1-4 into a button press and prints what the
// screen shows. Arguments: the game server's address, then decadi (1 if left out).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BuildScene must run before Schermo, since it fills etichette, the one static set of labels that
/// Schermo reads; each call replaces them.
/// </summary>
public static class Example {

	// The results board's labels: correct answers, time left, score.
	public static Text[] etichette = new Text[3];

	private static T Nuovo<T>(string name) where T : Component, new() {
		return new GameObject(name).AddComponent<T>();
	}

	public static GameObject BuildScene(string serverUrl) {
		// Clears any earlier scene's behaviours first, so a second BuildScene, as the tests make,
		// doesn't keep stepping the old ones.
		Host.NewScene();
		GameObject game = new GameObject("Game");
		// Each request path is appended to this address, e.g. "/newSingleMatch/giocatore/1" for
		// userId "giocatore" and decadi 1.
		game.AddComponent<NWManager>().serverUrl = serverUrl;
		MainController mc = game.AddComponent<MainController>();
		mc.userId = "giocatore";
		mc.pannelloGioco = new GameObject("PannelloGioco");
		mc.pannelloRisultati = new GameObject("PannelloRisultati");
		// Both panels start hidden, so Schermo gives null and no key counts until the server's
		// first answer opens the game panel.
		mc.pannelloGioco.SetActive(false);
		mc.pannelloRisultati.SetActive(false);
		LocalizationManager lm = game.AddComponent<LocalizationManager>();
		lm.baseFileName = "strings";

		PlayManager pm = game.AddComponent<PlayManager>();
		pm.timeLeft = Nuovo<Image>("TimeLeft");
		pm.questionText = Nuovo<Text>("Domanda");
		pm.okAnswer = Nuovo<AudioSource>("OkAnswer");
		pm.koAnswer = Nuovo<AudioSource>("KoAnswer");
		pm.voices = Nuovo<AudioSource>("Voci");
		for (int i = 0; i < 4; i++) {
			pm.answers[i] = Nuovo<Button>("Risposta" + (i + 1));
			pm.answers[i].gameObject.AddComponent<Image>();
			// The label is a child object, not a component of the button, so Schermo reaches it
			// through GetComponentInChildren.
			Nuovo<Text>("Testo").gameObject.transform.SetParent(pm.answers[i].gameObject.transform);
			pm.statiPulsanti[i] = new Sprite { name = "StatoPulsante" + i };
		}
		for (int i = 0; i < 19; i++) {
			pm.vociMomoko[i] = new AudioClip { name = "Momoko_" + i };
			pm.vociHayato[i] = new AudioClip { name = "Hayato_" + i };
		}
		// Seven result fields: 0-2 hold the player's correct answers, time and score, 3 the CPU's
		// name, and 4-6 the CPU's same three values.
		for (int i = 0; i < 7; i++) {
			pm.quadroRisultati[i] = Nuovo<Text>("Risultato" + i);
		}
		pm.areaPersonaggio = new GameObject("AreaPersonaggio");
		pm.areaPersonaggio.SetActive(false);
		pm.personaggioSelezionato = pm.areaPersonaggio.AddComponent<Animator>();
		pm.immaginePersonaggio = pm.areaPersonaggio.AddComponent<Image>();
		pm.messaggioInizio = Nuovo<Text>("MessaggioInizio");
		pm.avvisoInizio = pm.messaggioInizio.gameObject;
		pm.avvisoInizio.SetActive(false);

		string[] keys = { "correctAnswers", "timeLeft", "score" };
		for (int i = 0; i < 3; i++) {
			etichette[i] = Nuovo<Text>(keys[i]);
			LocalizedText lt = etichette[i].gameObject.AddComponent<LocalizedText>();
			lt.lm = lm;
			lt.key = keys[i];
			lt.defaultValue = keys[i];
		}
		return game;
	}

	// What the screen shows, null while it shows nothing of the match.
	private static string Schermo(PlayManager pm, MainController mc) {
		if (mc.pannelloRisultati.activeSelf) {
			Text[] r = pm.quadroRisultati;
			string board = "";
			for (int i = 0; i < 3; i++) {
				// One line per row, with the CPU's figure beside the player's, e.g. "Score: 25690
				// (Hayato: 11000)".
				board += etichette[i].text + ": " + r[i].text + " (" + r[3].text + ": " + r[4 + i].text + ")\n";
			}
			return board;
		}
		if (pm.avvisoInizio.activeSelf) {
			return pm.messaggioInizio.text;
		}
		if (!mc.pannelloGioco.activeSelf) {
			return null;
		}
		string s = pm.questionText.text;
		for (int i = 0; i < 4; i++) {
			Text t = pm.answers[i].GetComponentInChildren<Text>();
			s += "\n  " + (i + 1) + ") " + t.text + (t.color.Equals(Color.green) ? "  ✓" : t.color.Equals(Color.red) ? "  ✗" : "");
		}
		return s;
	}

	public static void Main(string[] args) {
		GameObject game = BuildScene(args[0]);
		MainController mc = game.GetComponent<MainController>();
		PlayManager pm = game.GetComponent<PlayManager>();
		ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		// Console.ReadLine blocks, so input is read on a background thread and handed over through
		// the concurrent queue; the frame loop never waits for typing.
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) typed.Enqueue(line.Trim());
		}) { IsBackground = true }.Start();

		// A first zero-length frame runs each behaviour's Start before the match is asked for.
		Host.Step(0);
		mc.StartSingleMatch(args.Length > 1 ? int.Parse(args[1]) : 1);
		string shown = null;
		Stopwatch clock = Stopwatch.StartNew();
		// The match is over once the user data saved with its results has come back.
		while (mc.userData == null) {
			Thread.Sleep(20);
			Host.Step((float)clock.Elapsed.TotalSeconds);
			clock.Restart();
			bool question = mc.pannelloGioco.activeSelf && !pm.avvisoInizio.activeSelf;
			// At most one line is taken per frame, and a line typed outside a question, or other
			// than 1-4, is dropped; '3' - '0' gives button 3.
			if (typed.TryDequeue(out string key) && question && key.Length == 1 && key[0] >= '1' && key[0] <= '4') {
				pm.ButtonPressed(key[0] - '0');
			}
			string screen = Schermo(pm, mc);
			if (screen != null && screen != shown) {
				// The seconds come from the fill bar on a 120 s scale, e.g. fill 0.5 gives 60 s,
				// and they print only when the screen text changes.
				Console.WriteLine("\n" + screen + (question ? "\n  " + Mathf.FloorToInt(pm.timeLeft.fillAmount * 120) + " s" : ""));
				shown = screen;
			}
		}
	}
}
