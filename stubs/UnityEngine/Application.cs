// Engine stand-in: Application, Debug (writes to standard output), PlayerPrefs (in memory) and
// Resources (the assets Engine.AddResource registers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, WebGLPlayer = 17 }

	public static partial class Application
	{
		/// <summary>
		/// Fixed at false, where Unity gives true when the game runs in the editor.
		/// </summary>
		public static bool isEditor => false;
		/// <summary>
		/// Fixed at true, where Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static string absoluteURL { get; set; } = "";
		public static string streamingAssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static int loadedLevel => Engine.activeScene.buildIndex;
		public static string loadedLevelName => Engine.activeScene.name;

		/// <summary>
		/// Only sets Engine.quitRequested; Unity's player closes the application.
		/// </summary>
		public static void Quit() => Engine.quitRequested = true;

		/// <summary>
		/// Logs the address instead of opening it, as Unity would.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		public static float GetStreamProgressForLevel(string levelName) => Engine.HasScene(levelName) ? 1f : 0f;
		public static float GetStreamProgressForLevel(int levelIndex) => Engine.SceneName(levelIndex) != null ? 1f : 0f;
		public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.HasScene(levelName);
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => Engine.SceneName(levelIndex) != null;
	}

	public static partial class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		/// <summary>
		/// The context object is ignored; Unity uses it to point at that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static void SetInt(string key, int value) => prefs[key] = value;
		public static void SetFloat(string key, float value) => prefs[key] = value;
		public static void SetString(string key, string value) => prefs[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void DeleteAll() => prefs.Clear();
		/// <summary>
		/// Empty: the prefs live only in the dictionary for this run, where Unity writes them to
		/// persistent storage.
		/// </summary>
		public static void Save() { }
	}

	public static class Resources
	{
		public static Object Load(string path) => Engine.LoadResource(path);
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		/// An image imported as a sprite answers a request for its texture too, and a prefab one for a
		/// component of its root, as in Unity.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Engine.LoadResource(path);
			if (o is Sprite s && !systemTypeInstance.IsInstanceOfType(o)) o = s.texture;
			if (o is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance)) o = prefab.GetComponent(systemTypeInstance);
			return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
		public static T[] LoadAll<T>(string path) where T : Object => Engine.ResourcesUnder(path).OfType<T>().ToArray();
	}
}
