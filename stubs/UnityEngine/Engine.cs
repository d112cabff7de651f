// Engine stand-in: the part of the engine that runs the game, as a stand-in API (not Unity's).
// It keeps the scene's objects, sends the lifecycle messages, runs the deterministic loop, loads the
// registered scenes and holds the prefab assets and Resources.
//
// Each frame: pending Starts, FixedUpdate and the physics step (fixed step 0.02 s scaled by
// Time.timeScale, none at 0), due coroutines and Invokes, Update, LateUpdate, OnGUI, end-of-frame
// coroutines, then the destroys that are due and a scene load that was asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal sealed class Invocation
		{
			public readonly string method;
			public float due;
			public readonly float repeat;
			public Invocation(string method, float due, float repeat) { this.method = method; this.due = due; this.repeat = repeat; }
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
		static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static int buildDepth;
		static float fixedAccumulator;
		static int? pendingScene;
		internal static Scene activeScene = new Scene("", -1);
		internal static float levelLoadTime;

		/// Real seconds that one frame of the loop stands for.
		public static float frameSeconds = 0.02f;

		/// How much faster than real time a speed-hack tool makes the game's clock run (1: none).
		public static float speedHack = 1f;

		/// Set by Application.Quit; Run stops at the end of that frame.
		public static bool quitRequested { get; internal set; }

		/// Exceptions thrown by scripts' messages and coroutines, logged and gone past as Unity does.
		public static readonly List<Exception> errors = new List<Exception>();

		/// Per-frame hooks of the other stand-ins (physics, GUI); each gets the step in seconds.
		internal static event Action<float> physicsStep;
		internal static event Action guiPass;
		internal static event Action frameStart;

		// ---- objects and lifecycle ----

		internal static void Register(GameObject go) => objects.Add(go);
		internal static void Unregister(GameObject go) => objects.Remove(go);
		internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed).ToArray();

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			behaviours.Add(mb);
			if (!c.gameObject.Live) return;
			if (buildDepth > 0) pendingWake.Add(mb); else Wake(mb);
		}

		internal static void ComponentRemoved(Component c)
		{
			if (c is MonoBehaviour mb) behaviours.Remove(mb);
		}

		/// Awake (once) and OnEnable (when enabled) of a behaviour whose object is active.
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.Live) return;
			if (!mb.awakened)
			{
				mb.awakened = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed && mb.gameObject.Live) Messages.Call(mb, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			var list = new List<MonoBehaviour>();
			void Walk(Transform t)
			{
				list.AddRange(t.gameObject.components.OfType<MonoBehaviour>());
				foreach (Transform child in t.children) if (child.gameObject.activeSelf) Walk(child);
			}
			Walk(go.transform);
			foreach (MonoBehaviour mb in list)
			{
				if (active)
				{
					if (buildDepth > 0) pendingWake.Add(mb); else Wake(mb);
				}
				else
				{
					mb.StopAllCoroutines();
					if (mb.awakened && mb.enabled) Messages.Call(mb, "OnDisable");
				}
			}
		}

		/// Runs build with Awake and OnEnable held back until it ends, as a scene load or an
		/// Instantiate does: every object of it is made before the first Awake.
		public static void Build(Action build)
		{
			buildDepth++;
			try { build(); }
			finally { buildDepth--; }
			if (buildDepth > 0) return;
			var seen = new HashSet<MonoBehaviour>();
			while (pendingWake.Count > 0)
			{
				MonoBehaviour mb = pendingWake[0];
				pendingWake.RemoveAt(0);
				if (seen.Add(mb)) Wake(mb);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay) => destroys.Add((obj, Time.time + delay));

		internal static void ReportException(Exception e)
		{
			errors.Add(e);
			Debug.LogException(e);
		}

		// ---- assets ----

		/// A prefab asset: in no scene, its scripts never run; Instantiate makes live copies.
		public static GameObject Prefab(string name, params Type[] components) => new GameObject(name, true, components);

		/// A child of a prefab asset (or of a scene object), itself an asset when its parent is one.
		public static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name, parent.isAsset);
			go.transform.SetParentRaw(parent.transform);
			Build(() => { foreach (Type t in components) go.AddComponent(t); });
			return go;
		}

		/// Registers an asset for Resources.Load under its path.
		public static void AddResource(string path, Object asset) => resources[path] = asset;

		internal static Object LoadResource(string path) => resources.TryGetValue(path, out var o) ? o : null;

		internal static IEnumerable<Object> ResourcesUnder(string path) =>
			resources.Where(r => path == "" || r.Key == path || r.Key.StartsWith(path.TrimEnd('/') + "/")).Select(r => r.Value);

		// ---- scenes ----

		/// Adds a scene to the build list; its index is its place in the list.
		public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

		internal static int SceneCount => scenes.Count;

		/// The scene's build index; -1 (logged, as Unity logs it) when it is not in the build list.
		internal static int SceneIndex(string name)
		{
			int i = scenes.FindIndex(s => s.name == name);
			if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return i;
		}

		internal static bool HasScene(string name) => scenes.Exists(s => s.name == name);

		internal static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : null;

		/// Asks for a scene load at the end of this frame, as SceneManager.LoadScene does.
		internal static void QueueScene(int index)
		{
			if (index >= 0 && index < scenes.Count) pendingScene = index;
			else if (index >= scenes.Count) Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
		}

		/// Loads a scene now: every root not kept by DontDestroyOnLoad goes, then the builder runs.
		public static void LoadScene(string name) => LoadScene(SceneIndex(name));

		public static void LoadScene(int index)
		{
			pendingScene = null;
			foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad)) go.DestroyNow();
			destroys.RemoveAll(d => d.obj.destroyed);
			activeScene = new Scene(scenes[index].name, index);
			levelLoadTime = Time.time;
			Build(scenes[index].build);
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.gameObject.Live && !mb.destroyed) Messages.Call(mb, "OnLevelWasLoaded", index, true);
			SceneManager.RaiseLoaded(activeScene);
		}

		// ---- the loop ----

		public static void Frame()
		{
			Time.frameCount++;
			Time.unscaledDelta = frameSeconds;
			Time.realTime += frameSeconds;
			float dt = Mathf.Min(frameSeconds * speedHack, Time.maximumDeltaTime) * Time.timeScale;
			Time.deltaTime = dt;
			Time.smoothDelta = Time.smoothDelta == 0 ? dt : Time.smoothDelta * 0.8f + dt * 0.2f;
			frameStart?.Invoke();
			RunStarts();

			fixedAccumulator += dt;
			while (Time.timeScale > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTimeNow += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try
				{
					Send("FixedUpdate");
					physicsStep?.Invoke(Time.fixedDeltaTime);
					RunCoroutines(Coroutine.Phase.Fixed);
				}
				finally { Time.inFixedStep = false; }
			}

			Time.frameTime += dt;
			RunCoroutines(Coroutine.Phase.Update);
			RunInvokes();
			RunStarts();
			Send("Update");
			Send("LateUpdate");
			if (guiPass != null) guiPass(); else Send("OnGUI", false);
			RunCoroutines(Coroutine.Phase.EndOfFrame);
			RunDestroys();
			if (pendingScene is int scene) LoadScene(scene);
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count && !quitRequested; i++) Frame();
		}

		/// Runs frames for the given seconds of the loop's real time, or until Application.Quit.
		public static void Run(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!quitRequested && Time.realtimeSinceStartup < end - 1e-4f) Frame();
		}

		/// Runs frames until the condition holds; false when maxSeconds passed first.
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
		{
			float end = Time.realtimeSinceStartup + maxSeconds;
			while (!condition())
			{
				if (quitRequested || Time.realtimeSinceStartup >= end) return false;
				Frame();
			}
			return true;
		}

		/// Also starts the behaviours made by a Start, before the frame goes on, as Unity does.
		static void RunStarts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.started || !mb.awakened || !mb.enabled || mb.destroyed || !mb.gameObject.Live) continue;
					mb.started = any = true;
					Messages.Call(mb, "Start");
				}
			}
		}

		internal static void Send(string message, bool needsStart = true)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if ((mb.started || !needsStart) && mb.awakened && mb.enabled && !mb.destroyed && mb.gameObject.Live)
					Messages.Call(mb, message);
		}

		/// The live, enabled behaviours that have run Start, for the other stand-ins' passes.
		internal static IEnumerable<MonoBehaviour> Running() =>
			behaviours.ToArray().Where(mb => mb.awakened && mb.enabled && !mb.destroyed && mb.gameObject.Live);

		static void RunCoroutines(Coroutine.Phase phase)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.Ready(phase)) co.Step();
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				foreach (Invocation inv in mb.invokes.ToArray())
				{
					if (mb.destroyed || inv.due > Time.time || !mb.invokes.Contains(inv)) continue;
					if (inv.repeat < 0) mb.invokes.Remove(inv);
					else inv.due += Mathf.Max(inv.repeat, 0.001f);
					Messages.Call(mb, inv.method);
				}
			}
		}

		static void RunDestroys()
		{
			foreach (var d in destroys.ToArray())
			{
				if (d.due > Time.time) continue;
				destroys.Remove(d);
				d.obj.DestroyNow();
			}
		}

		/// Clears every object, scene, asset, key and timer and reseeds Random, for a fresh start (tests).
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); destroys.Clear(); pendingWake.Clear();
			scenes.Clear(); resources.Clear(); errors.Clear();
			buildDepth = 0; fixedAccumulator = 0; pendingScene = null; quitRequested = false; speedHack = 1f;
			activeScene = new Scene("", -1);
			levelLoadTime = 0;
			Time.Reset();
			Random.InitState(0);
			Input.Reset();
			PlayerPrefs.DeleteAll();
			resetHooks?.Invoke();
		}

		/// Other stand-ins' static state to clear on Reset.
		internal static event Action resetHooks;
	}
}
