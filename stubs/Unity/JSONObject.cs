// Stand-in for the JSONObject library of the Unity scripts, which no registry serves: only the
// members that the scripts call, parsing with System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject {
	public List<JSONObject> list = new List<JSONObject>();
	public string str;
	private readonly Dictionary<string, JSONObject> fields = new Dictionary<string, JSONObject>();

	public JSONObject(string json) : this(JsonDocument.Parse(json).RootElement) {
	}

	private JSONObject(JsonElement e) {
		if (e.ValueKind == JsonValueKind.Object) {
			foreach (JsonProperty p in e.EnumerateObject()) {
				fields[p.Name] = new JSONObject(p.Value);
				list.Add(fields[p.Name]);
			}
		} else if (e.ValueKind == JsonValueKind.Array) {
			foreach (JsonElement v in e.EnumerateArray()) list.Add(new JSONObject(v));
		} else if (e.ValueKind == JsonValueKind.String) {
			str = e.GetString();
		}
	}

	public JSONObject GetField(string name) {
		return fields.TryGetValue(name, out JSONObject field) ? field : null;
	}
}
