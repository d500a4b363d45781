// A plain stand-in of the Unity engine, which is not rebuilt here: only the members that src/ calls,
// doing for them what the engine does, plus the little the host needs to run frames
// (the tag setter, GUI's list of what a frame drew with the pending click and typed texts, and MonoBehaviour.RunFrame).
// There is no renderer, no scene loading and no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {

	public class Object {
		static public void DontDestroyOnLoad(Object target)
		{	// there is only one scene: nothing is ever unloaded
		}
	}

	public class GameObject : Object {
		static private readonly List<GameObject> all = new List<GameObject>();
		private readonly List<Component> components = new List<Component>();

		public string name;
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
		}

		static public GameObject FindWithTag(string tag)
		{
			return all.Find(go => go.tag == tag);
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(MonoBehaviour)) {	// as in the engine: the base class is no script, so nothing is added
				Debug.LogError("AddComponent: MonoBehaviour itself can't be added, only a script derived from it");
				return null;
			}
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public Component GetComponent(Type type)
		{
			return components.Find(type.IsInstanceOfType);
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public string tag {
			get {return gameObject.tag;}
		}
	}

	public class Coroutine {
		internal readonly IEnumerator routine;
		internal Coroutine waitFor;
		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			this.routine = routine;
		}

		// one step: held while the coroutine it yielded runs, else on to its next yield
		internal void Step()
		{
			if (waitFor != null && !waitFor.done) return;
			if (routine.MoveNext()) waitFor = routine.Current as Coroutine;
			else done = true;
		}
	}

	public class MonoBehaviour : Component {
		static private readonly List<Coroutine> running = new List<Coroutine>();

		// runs at once up to the first yield, then one step a frame
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(routine);
			coroutine.Step();
			if (!coroutine.done) running.Add(coroutine);
			return coroutine;
		}

		// for the host: one frame; says whether any coroutine still runs
		static public bool RunFrame()
		{
			Time.Tick();
			foreach (Coroutine coroutine in running.ToArray()) coroutine.Step();
			running.RemoveAll(coroutine => coroutine.done);
			return running.Count > 0;
		}
	}

	static public class Debug {
		static public void Log(object message)
		{
			Console.WriteLine(message);
		}

		static public void LogError(object message)
		{
			Console.WriteLine(message);
		}

		static public void Break()
		{
			Console.WriteLine("Debug.Break: the game would pause here");
		}
	}

	static public class Time {
		static private readonly Stopwatch clock = Stopwatch.StartNew();

		static public float time {get; private set;}
		static public float deltaTime {get; private set;}

		static internal void Tick()
		{
			float now = (float)clock.Elapsed.TotalSeconds;
			deltaTime = now - time;
			time = now;
		}
	}

	public class WWW : IDisposable {
		static private readonly HttpClient client = new HttpClient();
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private readonly Task request;

		public string error {get; private set;}
		public string text {get; private set;} = String.Empty;
		public bool isDone {
			get {return request.IsCompleted;}
		}

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			request = Send(url, postData);
		}

		private async Task Send(string url, byte[] postData)
		{
			try {
				HttpResponseMessage reply;
				if (postData == null) {
					reply = await client.GetAsync(url, cancel.Token);
				}
				else {
					ByteArrayContent content = new ByteArrayContent(postData);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					reply = await client.PostAsync(url, content, cancel.Token);
				}
				text = await reply.Content.ReadAsStringAsync(cancel.Token);
				if (!reply.IsSuccessStatusCode) error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
			}
			catch (Exception e) {
				error = e.Message;
			}
		}

		// stops the request: a request still running ends with an error
		public void Dispose()
		{
			cancel.Cancel();
		}

		static public string EscapeURL(string s)
		{
			return System.Net.WebUtility.UrlEncode(s);
		}
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Rect {
		public Rect(float x, float y, float width, float height)
		{	// no renderer: the place is not kept
		}
	}

	// No renderer: each call adds a line to what this frame drew.
	static public class GUI {
		// for the host: it empties drawn before each OnGUI, and sets the click and the typed texts (fields numbered from 1 in draw order)
		static public readonly List<string> drawn = new List<string>();
		static public string click;
		static public readonly Dictionary<int,string> typed = new Dictionary<int,string>();

		static public string TextArea(Rect position, string text)
		{
			drawn.Add("TextArea:\n" + text);
			return text;
		}

		static public bool Button(Rect position, string text)
		{
			drawn.Add("Button: " + text);
			if (click != text) return false;
			click = null;
			return true;
		}

		static public void Label(Rect position, string text)
		{
			drawn.Add("Label: " + text);
		}

		static public string TextField(Rect position, string text)
		{
			int field = drawn.FindAll(line => line.StartsWith("TextField ")).Count + 1;
			if (typed.Remove(field, out string typedText)) text = typedText;
			drawn.Add("TextField " + field + ": " + text);
			return text;
		}
	}
}
