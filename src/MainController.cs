/*
 * Runs a match's outer steps. StartSingleMatch asks the server for a match; once the answer
 * arrives on a later frame, it shows the game panel and passes the questions to PlayManager.
 * EndMatch swaps to the results panel, RegisterResults tallies the player's record, and
 * UpdateUserData stores the server's summary in userData.
 */
using UnityEngine;

public class MainController : MonoBehaviour {

	public GameObject pannelloGioco, pannelloRisultati;
	public string userId;
	public int matchesPlayed, matchesWon, bestScore;
	public JSONObject userData;

	public NWManager getNWManager() {
		return GetComponent<NWManager>();
	}

	public void StartSingleMatch(int decadi) {
		getNWManager().GetRequest("/newSingleMatch/" + userId + "/" + decadi, delegate(string response) {
			pannelloGioco.SetActive(true);
			GetComponent<PlayManager>().StartGame(new JSONObject(response), decadi);
		});
	}

	public void EndMatch() {
		pannelloGioco.SetActive(false);
		pannelloRisultati.SetActive(true);
	}

	public void RegisterResults(int score, int secondsLeft, bool userHasWon) {
		matchesPlayed++;
		if (userHasWon) {
			matchesWon++;
		}
		if (score > bestScore) {
			bestScore = score;
		}
	}

	public void UpdateUserData() {
		getNWManager().GetRequest("/getUserData/" + userId, delegate(string response) {
			userData = new JSONObject(response);
		});
	}
}
