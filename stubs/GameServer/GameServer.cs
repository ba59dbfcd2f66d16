// Stand-in for the game's server, which is not rebuilt here: a small HttpListener program on the
// address given as its argument. It makes single matches of ten generated sums, keeps the results
// sent to it and sums them up per user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class GameServer {

	// matchid, userid ("-" for the CPU), correct answers, seconds, score
	public readonly List<string[]> results = new List<string[]>();
	private readonly HttpListener listener = new HttpListener();
	private readonly Random random = new Random();
	private int matches;

	public static void Main(string[] args) {
		new GameServer(args[0]);
		Console.WriteLine("Game server stand-in listening on " + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	public GameServer(string prefix) {
		listener.Prefixes.Add(prefix);
		listener.Start();
		new Thread(() => {
			while (true) {
				HttpListenerContext context = listener.GetContext();
				string answer = Answer(context.Request.Url.AbsolutePath.Trim('/').Split('/'));
				context.Response.StatusCode = answer == null ? 404 : 200;
				byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
	}

	private string Answer(string[] path) {
		if (path[0] == "newSingleMatch" && path.Length == 3) {
			return NewSingleMatch(path[1], int.Parse(path[2]));
		}
		if (path[0] == "saveResults" && path.Length == 6) {
			lock (results) results.Add(path.Skip(1).ToArray());
			return "OK";
		}
		if (path[0] == "getUserData" && path.Length == 2) {
			lock (results) {
				string[][] own = results.Where(r => r[1] == path[1]).ToArray();
				return JsonSerializer.Serialize(new { userid = path[1], matches = own.Length, totalScore = own.Sum(r => long.Parse(r[4])) });
			}
		}
		return null;
	}

	// Ten sums of numbers up to ten times decadi; the four answers are consecutive numbers with the
	// right one at a random place 1-4.
	private string NewSingleMatch(string userId, int decadi) {
		var questions = new List<Dictionary<string, string>>();
		for (int q = 0; q < 10; q++) {
			int a = random.Next(2, 10 * decadi + 1), b = random.Next(2, 10 * decadi + 1), answer = random.Next(1, 5);
			var question = new Dictionary<string, string> { { "Q_IT", "Quanto fa " + a + " + " + b + "?" }, { "ANSWER", answer.ToString() } };
			for (int i = 1; i <= 4; i++) {
				question["A" + i + "_IT"] = (a + b - answer + i).ToString();
			}
			questions.Add(question);
		}
		var matchdata = new { matchid = (++matches).ToString(), userid01 = userId };
		return JsonSerializer.Serialize(new { matchdata, questions });
	}
}
