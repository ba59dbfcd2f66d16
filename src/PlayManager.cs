/*
 * Runs a single-player ten-question quiz match against a computer opponent, either Hayato or
 * Momoko, picked at random. StartGame resets the match state and shows a notice, then schedules
 * nascondiMessaggioEdAvvia, which loads the opponent's sprites, starts the clock and shows the
 * first question. ButtonPressed locks input, scores the answer, advances the opponent's tally and
 * schedules RispostaEsatta or RispostaErrata; both of these then schedule ProssimaDomanda.
 * ProssimaDomanda either shows the next question or, after the tenth question or when the clock
 * runs out, computes both scores, sends two saveResults requests, plays a win or lose voice and
 * reports the results.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class PlayManager : MonoBehaviour {

	private const string SINGLE_MATCH_STARTED = "AMQSingleMatchStarted";
	private const string SINGLE_MATCH_ENDED = "AMQSingleMatchEnded";
	
	private const float MATCH_LENGTH = 120.0f;	//Durata in secondi
	
	public Image timeLeft;
	public Text questionText;
	public AudioSource okAnswer, koAnswer, voices;
	public Button[] answers = new Button[4];
	public Sprite[] statiPulsanti = new Sprite[4];
	public GameObject areaPersonaggio;
	public Animator personaggioSelezionato;
    public GameObject avvisoInizio;
    public Text messaggioInizio;
	public Text[] quadroRisultati = new Text[7];
	public Image immaginePersonaggio;
	
	public AudioClip[] vociMomoko = new AudioClip[19];
	public AudioClip[] vociHayato = new AudioClip[19];
	/// <summary>
	/// Both tables have 13 entries and are read at the same index, currentImage, so currentImage
	/// must stay within 0–12; their values index characterImages and the 19-clip voice arrays.
	/// </summary>
	private int[] sequenzaImmagini = new int[] {5, 4, 10, 11, 1, 3, 0, 2, 7, 8, 9, 6, 12};
	private int[] sequenzaAudio = new int[] {12, 11, 16, 17, 8, 10, 7, 9, 13, 14, 15, 18, 5};
	/// <summary>
	/// 6 is the middle index, where each match starts: correct answers move it down toward 0 and
	/// wrong answers move it up toward 12.
	/// </summary>
	private int currentImage = 6;
	/// <summary>
	/// When this is 1, Update drains the timer bar. It is set to 0 while answer feedback plays and
	/// at match end, so the clock pauses between questions.
	/// </summary>
	private int gameStatus;
    private int currentQuestion;
	private int correctAnswers;
	private int currentAnswer;
	private int cpuCorrectAnswers;
	/// <summary>
	/// 0 selects Hayato and 1 selects Momoko, for names, voices, sprites and the opponent's
	/// guessing rule.
	/// </summary>
	private int cpuPlayer;
	private MainController mc;
	private NWManager nm;
	private JSONObject matchData;
	private Sprite[] characterImages;
	/// <summary>
	/// Blocks further presses until ProssimaDomanda clears it, so each question takes one answer.
	/// </summary>
	private bool buttonsLocked;
	
	void Start () {
		mc = GetComponent<MainController>();
		nm = mc.getNWManager();
	}
	
	void Update () {
        if (gameStatus == 1 && timeLeft.fillAmount > 0) {
            // The bar goes from 1 to 0 over MATCH_LENGTH seconds of running time; for example,
            // after 30 running seconds it stands at 0.75.
            timeLeft.fillAmount -= Time.deltaTime / MATCH_LENGTH;

            if(timeLeft.fillAmount <= 0){
				timeLeft.fillAmount = 0;
				// With 11 here, the increment in ProssimaDomanda gives 12, which passes the limit
				// of 10, so the match ends at once.
				currentQuestion = 11;
				ProssimaDomanda();
			}
        }
    }
	
	public void StartGame(JSONObject md, int decadi) {
		matchData = md;
		timeLeft.fillAmount = 1;
        currentQuestion = 0;
		correctAnswers = 0;
		// The integer overload excludes the upper bound, so this yields 0 or 1.
		cpuPlayer = Random.Range (0, 2);
		string avviso = "Momoko";

		switch (cpuPlayer)
        {
            case 0:
                // The opponent starts credited with this many correct answers and only guesses
                // from this question index onward.
                cpuCorrectAnswers = 5;
                avviso = "Hayato";
                break;
            case 1:
                cpuCorrectAnswers = 6;
                avviso = "Momoko";
                break;
        }

        avvisoInizio.SetActive(true);
        messaggioInizio.text = avviso + " ha accettato la tua sfida!";
        Invoke("nascondiMessaggioEdAvvia", 1);

        Analytics.CustomEvent(SINGLE_MATCH_STARTED, new Dictionary<string, object>
        {
            { "totalTime", 1},
            { "decades", decadi}
        });
    }
	
	private void nascondiMessaggioEdAvvia() {
		string personaggio = "Momoko";
		
		switch (cpuPlayer)
        {
            case 0:
				personaggio = "Hayato";
				voices.clip = vociHayato[0];
				voices.Play();
                break;
            case 1:
				personaggio = "Momoko";
				voices.clip = vociMomoko[0];
				voices.Play();
                break;
        }
		
		currentImage = 6;
		string percorso = "Images/" + personaggio;
		// Loads every sprite under Resources/Images/<name>; there must be enough of them for each
		// index in sequenzaImmagini.
		characterImages = Resources.LoadAll<Sprite> (percorso);
		immaginePersonaggio.sprite = characterImages[sequenzaImmagini[currentImage]];
		
        avvisoInizio.SetActive(false);
		areaPersonaggio.SetActive(true);
		personaggioSelezionato.SetInteger("PersonaggioVisibile", 1);
        gameStatus = 1;
		
		ShowQuestion();
	}

    private void ShowQuestion()
    {
        JSONObject randomQuestions = matchData.GetField("questions");
        // Questions are read by index 0–9, so "questions" needs at least ten entries.
        JSONObject queryResult = randomQuestions.list[currentQuestion];
        questionText.text = queryResult.GetField("Q_IT").str;
        Sprite statoPulsante = statiPulsanti[0];

        for (int i = 0; i < 4; i++)
        {
            Text testoPulsante = answers[i].GetComponentInChildren<Text>();
            // Fields A1_IT to A4_IT fill buttons 0 to 3; ButtonPressed receives the 1-based number
            // of the button.
            testoPulsante.text = queryResult.GetField("A" + (i + 1) + "_IT").str;
            answers[i].image.sprite = statoPulsante;
            testoPulsante.color = new Color(0f, 0.61960787f, 0.84705883f);
        }
    }

    private void ProssimaDomanda()
    {
		buttonsLocked = false;
        currentQuestion++;

        if (currentQuestion >= 10) { //Abbiamo esaurito le domande

            personaggioSelezionato.SetInteger("PersonaggioVisibile", 0);
            areaPersonaggio.SetActive(false);
            gameStatus = 0;
			mc.EndMatch();
			
			int playerBonus = 0, cpuBonus = 0, playerScore, cpuScore;
			float playerTimeLeft, cpuTimeLeft;
			
			playerTimeLeft = MATCH_LENGTH * timeLeft.fillAmount;
			if (correctAnswers == 10) {
                playerBonus = 5000;
            }
			// Time left counts at 100 points per second, cut to tenths: 8 correct with 37.46 s
			// left gives 8000 + 374*10 = 11740, plus 5000 only for all ten correct.
			playerScore = correctAnswers * 1000 + (Mathf.FloorToInt(playerTimeLeft * 10) * 10) + playerBonus;

            quadroRisultati[0].text = correctAnswers.ToString();
            quadroRisultati[1].text = Mathf.FloorToInt(playerTimeLeft).ToString();
            quadroRisultati[2].text = playerScore.ToString();
			
			if(cpuCorrectAnswers == 10){
				cpuBonus = 5000;
			}
			quadroRisultati[3].text = cpuPlayer == 0 ? "Hayato" : "Momoko";
            quadroRisultati[4].text = cpuCorrectAnswers.ToString();

			// The opponent's time is fixed: Hayato keeps 50 s and Momoko keeps 70 s, so Momoko
			// with 7 correct scores 7000 + 7000 = 14000.
			cpuTimeLeft = MATCH_LENGTH - (cpuPlayer == 0 ? 70 : 50);
            cpuScore = cpuCorrectAnswers * 1000 + (Mathf.FloorToInt(cpuTimeLeft * 10) * 10) + cpuBonus;
            quadroRisultati[5].text = cpuTimeLeft.ToString();
			quadroRisultati[6].text = cpuScore.ToString();

            nm = mc.getNWManager();
			JSONObject md = matchData.GetField ("matchdata");
			// The path carries the match id, the user id, the correct answers, the seconds used
			// and the score; the second request sends "-" in place of a user id.
			string url = "/saveResults/" + md.GetField("matchid").str + "/" + md.GetField("userid01").str +
			"/" + correctAnswers + "/" + (Mathf.FloorToInt(MATCH_LENGTH - playerTimeLeft)) + "/" + playerScore;
			// Gioco come player 1 oppure come unico player
			nm.GetRequest(url, cbUpdateStatus);
			// Gioco come eventuale player 2
			url = "/saveResults/" + md.GetField("matchid").str + "/-/" + cpuCorrectAnswers + "/" +
			(MATCH_LENGTH - cpuTimeLeft) + "/" + cpuScore;
			nm.GetRequest(url, cbUpdateStatus);
			
			// The user loses on fewer correct answers; on equal answers, on less time left; and on
			// equal time as well, on a lower score.
			bool userHasWon = true;
			if(cpuCorrectAnswers > correctAnswers){
				userHasWon = false;
			}else if(cpuCorrectAnswers == correctAnswers && cpuTimeLeft > playerTimeLeft){
				userHasWon = false;
			}else if(cpuCorrectAnswers == correctAnswers && cpuTimeLeft == playerTimeLeft && cpuScore > playerScore){
				userHasWon = false;
			}
			
			switch (cpuPlayer)
			{
				case 0:
					if(userHasWon){
						// Clip 2 plays when the user wins, clip 1 when the user loses; clip 0 is
						// the greeting.
						voices.clip = vociHayato[2];
					}else{
						voices.clip = vociHayato[1];
					}
					voices.Play();
					break;
				case 1:
					if(userHasWon){
						voices.clip = vociMomoko[2];
					}else{
						voices.clip = vociMomoko[1];
					}
					voices.Play();
					break;
			}
			
			mc.RegisterResults(playerScore, Mathf.FloorToInt(playerTimeLeft), userHasWon);

			Analytics.CustomEvent(SINGLE_MATCH_ENDED, new Dictionary<string, object>
			{
				{ "userTimeLeft", playerTimeLeft},
				{ "userHasWon", userHasWon},
				{ "userAnswers", correctAnswers},
				{ "userScore", playerScore},
				{ "cpuAnswers", cpuCorrectAnswers},
				{ "cpuScore", cpuScore},
				{ "cpuTimeLeft", cpuTimeLeft}
			});
        }
        else {
            //Ci sono ancora domande
            gameStatus = 1;
            ShowQuestion();
        }
    }

	public void cbUpdateStatus(string response) {
		// The response is ignored, and user data is refreshed once for each of the two saveResults
		// requests.
		mc.UpdateUserData();
    }
	
	//Metodo invocato solo se il giocatore risponde correttamente
	private void RispostaEsatta() {
        // After a run of wrong answers, a correct one jumps straight back to the middle: 9 becomes
        // 7, then 6. From 3 it goes to 2, and it stops at 0.
        if (currentImage > 6) {
            currentImage = 7;
        }
		
        currentImage--;
		if(currentImage < 0){
			currentImage = 0;
		}
		
		immaginePersonaggio.sprite = characterImages[sequenzaImmagini[currentImage]];
		
		// Suona la voce del Folletto
		switch (cpuPlayer)
        {
            case 0:
				voices.clip = vociHayato[sequenzaAudio[currentImage]];
				voices.Play();
                break;
            case 1:
				voices.clip = vociMomoko[sequenzaAudio[currentImage]];
				voices.Play();
                break;
        }
		
		okAnswer.Play ();
        // currentAnswer is 1-based, hence the minus one.
        answers[currentAnswer - 1].image.sprite = statiPulsanti[2];
        Text testoPulsante = answers[currentAnswer - 1].GetComponentInChildren<Text>();
        testoPulsante.color = Color.green;
        Invoke("ProssimaDomanda", 0.75f);
    }

	//Metodo invocato solo se il giocatore sbaglia la risposta
    private void RispostaErrata() {
        // Mirrors RispostaEsatta: from below the middle, a wrong answer goes straight to 6, and
        // from 8 it goes to 9, stopping at 12.
        if (currentImage < 6) {
            currentImage = 5;
        }
		
		currentImage++;
		if(currentImage > 12){
			currentImage = 12;
		}
		
		immaginePersonaggio.sprite = characterImages[sequenzaImmagini[currentImage]];
		
		// Suona la voce del Folletto
		switch (cpuPlayer)
        {
            case 0:
				voices.clip = vociHayato[sequenzaAudio[currentImage]];
				voices.Play();
                break;
            case 1:
				voices.clip = vociMomoko[sequenzaAudio[currentImage]];
				voices.Play();
                break;
        }
		
		koAnswer.Play ();
        answers[currentAnswer - 1].image.sprite = statiPulsanti[3];
        Text testoPulsante = answers[currentAnswer - 1].GetComponentInChildren<Text>();
        testoPulsante.color = Color.red;
        Invoke("ProssimaDomanda", 0.75f);
    }
	
	//Metodo per risposta con gestione variabile in base al personaggio cpu
	public void ButtonPressed(int buttonNumber) {
        if (!buttonsLocked) {
		buttonsLocked = true;
		currentAnswer = buttonNumber;
		// Pauses the clock during feedback; ProssimaDomanda sets it back to 1 when another
		// question follows.
		gameStatus = 0;
		answers[buttonNumber - 1].image.sprite = statiPulsanti[1];
		
		//Calcolo risposta
		JSONObject randomQuestions = matchData.GetField("questions");
		JSONObject queryResult = randomQuestions.list[currentQuestion];
		string correctAnswer = queryResult.GetField("ANSWER").str;
		int numeroCasuale;
		
		// ANSWER must parse as an integer from 1 to 4. The count rises at once, but the feedback
		// waits 0.5 s and the next question a further 0.75 s.
		if (buttonNumber == int.Parse(correctAnswer)) {
			correctAnswers++;
			Invoke("RispostaEsatta", 0.5f);
		} else {
			Invoke("RispostaErrata", 0.5f);
		}
		
		// Rispondo per la cpu
		if(currentQuestion >= cpuCorrectAnswers) {
			switch (cpuPlayer)
			{
				case 0:
					numeroCasuale = Random.Range (1, 5);
					// Random.Range with int bounds excludes the upper bound, so numeroCasuale is
					// 1–4, the scale of ANSWER: a one-in-four guess.
					if(numeroCasuale == int.Parse(queryResult.GetField("ANSWER").str))
						cpuCorrectAnswers++;
					break;
				case 1:
					// Momoko's guess is a coin flip, a one-in-two chance per question.
					numeroCasuale = Random.Range (0, 2);
					if(numeroCasuale == 0)
						cpuCorrectAnswers++;
					break;
			}
		}
		}
    }
}
