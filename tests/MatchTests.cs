/*
 * Plays whole matches through the scene that Example.BuildScene makes, against a GameServer on a
 * free local port, stepping frames by hand. Begin reaches the challenge notice, Play steps one
 * more second onto the first question, and RightButton finds the button showing the sum, so a test
 * can press a right or wrong one. The checks then read button colours and sprites, character and
 * voice clips, the results board, the server's saved rows and the analytics events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

// Matches through the scene the example builds and the game server stand-in, on simulated frames.
public class MatchTests {

	private static readonly GameServer server;
	private static readonly string url;
	private PlayManager pm;
	private MainController mc;
	private string cpu;

	/// <summary>
	/// Binds port 0 to get a free port, then frees it for the one server that every test here
	/// shares; that server's results pile up across tests.
	/// </summary>
	static MatchTests() {
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		url = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		server = new GameServer(url + "/");
	}

	/// <summary>
	/// Sixteen steps of 0.0625 s per simulated second, rounded up: Frames(1.3f) runs 21 steps,
	/// 1.3125 s.
	/// </summary>
	private static void Frames(float seconds) {
		for (int i = 0; i < seconds * 16; i++) Host.Step(0.0625f);
	}

	// Steps frames with no time passing until the server's answers are in.
	private static void Until(Func<bool> done) {
		Stopwatch w = Stopwatch.StartNew();
		while (!done()) {
			Assert.True(w.Elapsed.TotalSeconds < 10, "no answer from the server");
			Thread.Sleep(5);
			// Zero-length frames let NWManager hand over answers without moving the game clock;
			// the wait fails after ten real seconds.
			Host.Step(0);
		}
	}

	private void Scene() {
		GameObject game = Example.BuildScene(url);
		Host.Step(0);
		mc = game.GetComponent<MainController>();
		pm = game.GetComponent<PlayManager>();
	}

	// Up to the challenge notice.
	private void Begin() {
		Scene();
		mc.StartSingleMatch(1);
		Until(() => pm.avvisoInizio.activeSelf);
		// The notice opens with the CPU character's name, e.g. "Hayato ha accettato la tua sfida!"
		// gives "Hayato".
		cpu = pm.messaggioInizio.text.Split(' ')[0];
	}

	private void Play() {
		Begin();
		Frames(1);
	}

	private Text Label(int button) {
		return pm.answers[button - 1].GetComponentInChildren<Text>();
	}

	// The server's questions are sums; the right button is the one showing the sum.
	private int RightButton() {
		// "Quanto fa 7 + 5?" splits into Quanto, fa, 7, +, 5, so words 2 and 4 sum to 12; the
		// server's four answers are consecutive, so only one button matches.
		string[] words = pm.questionText.text.TrimEnd('?').Split(' ');
		string sum = (int.Parse(words[2]) + int.Parse(words[4])).ToString();
		return Enumerable.Range(1, 4).First(b => Label(b).text == sum);
	}

	[Fact]
	public void StartShowsNoticeThenCharacterAndFirstQuestion() {
		Begin();
		Assert.Matches("^(Hayato|Momoko) ha accettato la tua sfida!$", pm.messaggioInizio.text);
		Assert.True(mc.pannelloGioco.activeSelf);
		Frames(1);
		Assert.False(pm.avvisoInizio.activeSelf);
		Assert.True(pm.areaPersonaggio.activeSelf);
		Assert.Equal(cpu + "_00", pm.immaginePersonaggio.sprite.name);
		Assert.Equal(cpu + "_0", pm.voices.clip.name);
		Assert.True(pm.voices.isPlaying);
		Assert.Matches(@"^Quanto fa \d+ \+ \d+\?$", pm.questionText.text);
		Assert.InRange(RightButton(), 1, 4);
	}

	[Fact]
	public void AnsweringMarksTheButtonMovesTheMoodAndIgnoresASecondPress() {
		Play();
		// Takes the next button round, e.g. 4 gives 1, so it is never the right one.
		int right = RightButton(), wrong = right % 4 + 1;
		pm.ButtonPressed(right);
		pm.ButtonPressed(wrong);
		Frames(0.6f);
		Assert.Equal(Color.green, Label(right).color);
		Assert.Same(pm.statiPulsanti[2], pm.answers[right - 1].image.sprite);
		Assert.Same(pm.statiPulsanti[0], pm.answers[wrong - 1].image.sprite);
		Assert.True(pm.okAnswer.isPlaying);
		Assert.Equal(cpu + "_03", pm.immaginePersonaggio.sprite.name);

		Frames(0.75f);
		wrong = RightButton() % 4 + 1;
		pm.ButtonPressed(wrong);
		Frames(0.6f);
		Assert.Equal(Color.red, Label(wrong).color);
		Assert.Same(pm.statiPulsanti[3], pm.answers[wrong - 1].image.sprite);
		Assert.True(pm.koAnswer.isPlaying);
		Assert.Equal(cpu + "_00", pm.immaginePersonaggio.sprite.name);
	}

	[Fact]
	public void ClockRunningOutEndsTheMatchLost() {
		Play();
		Frames(121);
		Assert.Equal(0, pm.timeLeft.fillAmount);
		Assert.False(mc.pannelloGioco.activeSelf);
		Assert.True(mc.pannelloRisultati.activeSelf);
		Assert.Equal(new[] { "0", "0", "0", cpu }, pm.quadroRisultati.Take(4).Select(t => t.text));
		Assert.Equal(cpu + "_1", pm.voices.clip.name);
		Assert.Equal(0, mc.matchesWon);
	}

	[Fact]
	public void TenRightAnswersWinWithTheBonusAndAreSaved() {
		Play();
		for (int q = 0; q < 10; q++) {
			pm.ButtonPressed(RightButton());
			Frames(1.3f);
		}
		Until(() => mc.userData != null);
		float timeLeft = 120 * pm.timeLeft.fillAmount;
		// Expected score is 1000 for each right answer, plus the time left in tenths times 10,
		// plus 5000 for all ten; e.g. 106.9 s left gives 10000 + 10690 + 5000 = 25690.
		int score = 10000 + Mathf.FloorToInt(timeLeft * 10) * 10 + 5000;
		int cpuAnswers = int.Parse(pm.quadroRisultati[4].text), cpuTime = cpu == "Hayato" ? 50 : 70;
		Assert.Equal(new[] { "10", Mathf.FloorToInt(timeLeft).ToString(), score.ToString(), cpu },
			pm.quadroRisultati.Take(4).Select(t => t.text));
		Assert.Equal(cpuTime.ToString(), pm.quadroRisultati[5].text);
		// The CPU's score follows the same rule, with whole seconds times 100: 6 answers in 50 s
		// give 6000 + 5000 = 11000, the Theory's Hayato board.
		Assert.Equal((cpuAnswers * 1000 + cpuTime * 100 + (cpuAnswers == 10 ? 5000 : 0)).ToString(), pm.quadroRisultati[6].text);
		Assert.Equal(cpu + "_2", pm.voices.clip.name);
		Assert.Equal(new[] { 1, 1, score }, new[] { mc.matchesPlayed, mc.matchesWon, mc.bestScore });
		Assert.Equal("giocatore", mc.userData.GetField("userid").str);

		string[][] saved;
		// The server's last two rows are this match's, the player's and the CPU's "-", under one
		// match id; each Where drops the seconds column.
		lock (server.results) saved = server.results.TakeLast(2).ToArray();
		Assert.Equal(saved[0][0], saved[1][0]);
		Assert.Equal(new[] { "giocatore", "10", score.ToString() }, saved.Single(r => r[1] != "-").Skip(1).Where((v, i) => i != 2));
		Assert.Equal(new[] { cpuAnswers.ToString(), pm.quadroRisultati[6].text }, saved.Single(r => r[1] == "-").Skip(2).Where((v, i) => i != 1));

		var sent = Analytics.events.TakeLast(2).ToArray();
		Assert.Equal(new[] { "AMQSingleMatchStarted", "AMQSingleMatchEnded" }, sent.Select(e => e.name));
		Assert.Equal(10, sent[1].data["userAnswers"]);
	}

	// With seed 1 the CPU is Hayato and one of his guesses is a 4; with seed 84 Momoko guesses right each
	// question past her first six and takes the bonus.
	[Theory]
	[InlineData(1, "Hayato 6 50 11000")]
	[InlineData(84, "Momoko 10 70 22000")]
	public void CpuGuessesEachQuestionPastItsSureOnes(int seed, string board) {
		Scene();
		// Every question's answer is 4 and the test always presses 1, so only the CPU's seeded
		// guesses move the board.
		string question = "{\"Q_IT\":\"?\",\"A1_IT\":\"1\",\"A2_IT\":\"2\",\"A3_IT\":\"3\",\"A4_IT\":\"4\",\"ANSWER\":\"4\"}";
		UnityEngine.Random.InitState(seed);
		pm.StartGame(new JSONObject("{\"matchdata\":{\"matchid\":\"h\",\"userid01\":\"giocatore\"},\"questions\":["
			+ string.Join(",", Enumerable.Repeat(question, 10)) + "]}"), 1);
		Frames(1);
		for (int q = 0; q < 10; q++) {
			pm.ButtonPressed(1);
			Frames(1.3f);
		}
		Assert.Equal(board, string.Join(" ", pm.quadroRisultati.Skip(3).Select(t => t.text)));
	}
}
