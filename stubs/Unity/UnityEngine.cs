// Stand-in for the Unity engine, which can't run here: only the members that the scripts in src/
// call, plus Host, the frame step and scene reset that a host program needs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SystemLanguage { English, Italian }

	public class Object {
		public string name;
	}

	public class GameObject : Object {
		public readonly Transform transform = new Transform();
		private readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			transform.gameObject = this;
		}

		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			if (c is MonoBehaviour b) Host.behaviours.Add(b);
			return c;
		}

		public T GetComponent<T>() where T : class {
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>() where T : class {
			return GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>() where T : class {
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() where T : class {
			return gameObject.GetComponentInChildren<T>();
		}
	}

	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();

		public void SetParent(Transform parent) {
			// Only adds the child to the new parent's list and leaves it in any old parent's,
			// unlike Unity, which moves the child.
			parent.children.Add(this);
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void Invoke(string methodName, float time) {
			Host.invokes.Add((Host.time + time, this, methodName));
		}

		internal void Call(string method) {
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	// Not Unity's: what the host program calls in the editor's and the player loop's place.
	public static class Host {
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<(float due, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
		internal static float time;

		// One frame: Start on each behaviour not yet started, in the order added, then Update
		// on each, then the Invokes that are due.
		public static void Step(float deltaTime) {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!b.started) {
					b.started = true;
					b.Call("Start");
				}
			}
			Time.deltaTime = deltaTime;
			time += deltaTime;
			// Update goes to every behaviour added since the last NewScene, even on an inactive
			// GameObject, unlike Unity, which skips inactive objects.
			foreach (MonoBehaviour b in behaviours.ToArray()) b.Call("Update");
			foreach (var i in invokes.Where(i => i.due <= time).OrderBy(i => i.due).ToList()) {
				invokes.Remove(i);
				i.target.Call(i.method);
			}
		}

		// Drops the scene's behaviours and their pending Invokes, as loading a new scene does.
		public static void NewScene() {
			behaviours.Clear();
			invokes.Clear();
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Random {
		private static System.Random random = new System.Random();

		public static void InitState(int seed) {
			random = new System.Random(seed);
		}

		public static int Range(int min, int max) {
			return random.Next(min, max);
		}
	}

	public static class Mathf {
		public static int FloorToInt(float f) {
			return (int)System.Math.Floor(f);
		}
	}

	public static class Application {
		public static SystemLanguage systemLanguage {
			get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "it" ? SystemLanguage.Italian : SystemLanguage.English; }
		}
	}

	// Resources are read from the Resources folder beside the program.
	public static class Resources {
		private static string Folder(string path) {
			return Path.Combine(System.AppContext.BaseDirectory, "Resources", path);
		}

		public static T Load<T>(string path) where T : Object {
			string file = Folder(path) + ".txt";
			// Only .txt files load, as a TextAsset, and any other T gives null, unlike Unity,
			// which loads assets of each type.
			return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } as T : null;
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			string folder = Folder(path);
			if (!Directory.Exists(folder)) return new T[0];
			return Directory.GetFiles(folder).OrderBy(f => f, System.StringComparer.Ordinal)
				.Select(f => new Sprite { name = Path.GetFileNameWithoutExtension(f) } as T).ToArray();
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}

		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color red { get { return new Color(1f, 0f, 0f); } }
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public bool isPlaying { get; private set; }

		public void Play() {
			// Only sets a flag, which never goes back to false, and plays nothing, unlike Unity,
			// where isPlaying clears when the clip ends.
			isPlaying = true;
		}
	}

	public class Animator : Component {
		private readonly Dictionary<string, int> integers = new Dictionary<string, int>();

		public void SetInteger(string name, int value) {
			integers[name] = value;
		}

		public int GetInteger(string name) {
			return integers.TryGetValue(name, out int value) ? value : 0;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
		public Color color;
	}

	public class Image : Component {
		public float fillAmount = 1f;
		public Sprite sprite;
	}

	public class Button : Component {
		public Image image {
			get { return GetComponent<Image>(); }
		}
	}
}

namespace UnityEngine.Analytics {
	// Stand-in for the analytics service: keeps each event sent, so that it can be read back.
	public static class Analytics {
		public static readonly List<(string name, IDictionary<string, object> data)> events = new List<(string, IDictionary<string, object>)>();

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			events.Add((customEventName, eventData));
		}
	}
}
