using UnityEngine;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

public class NWManager : MonoBehaviour {

	public delegate void GetCallback(string response);

	public string serverUrl;
	private static readonly HttpClient client = new HttpClient();
	private List<KeyValuePair<Task<string>, GetCallback>> richieste = new List<KeyValuePair<Task<string>, GetCallback>>();

	public void GetRequest(string url, GetCallback callback) {
		richieste.Add(new KeyValuePair<Task<string>, GetCallback>(client.GetStringAsync(serverUrl + url), callback));
	}

	// Answers are handed to their callbacks on the frame that sees them done; a failed request
	// calls nothing.
	void Update () {
		foreach (KeyValuePair<Task<string>, GetCallback> r in richieste.FindAll(r => r.Key.IsCompleted)) {
			richieste.Remove(r);
			if (r.Key.Status == TaskStatus.RanToCompletion) {
				r.Value(r.Key.Result);
			}
		}
	}
}
