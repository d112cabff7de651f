using System;
using System.IO;
using UnityEngine;

namespace Start
{
	/// The engine's part of a launch: the settings asset, the scene build list, scene 0.
	public static class Boot
	{
		/// The settings asset, as loaded from GameSettings.json.
		public static GameSettings settings;

		public static string DataPath(string file) => Path.Combine(AppContext.BaseDirectory, file);

		/// Loads the settings, registers the scenes in build order and loads scene 0.
		public static void Start(string firstScene = null)
		{
			settings = ScriptableObject.CreateInstance<GameSettings>();
			settings.name = "GameSettings";
			JsonUtility.FromJsonOverwrite(File.ReadAllText(DataPath("GameSettings.json")), settings);
			settings.carPrefabs = CarPrefabs.Make();
			PlayerPrefab.Register();
			string host = Environment.GetEnvironmentVariable("GAME_HOST");
			if (!string.IsNullOrEmpty(host)) settings.host = host;
			string title = Environment.GetEnvironmentVariable("GAME_TITLE"); // the product the settings asset is for, e.g. "SoccerCow"
			if (!string.IsNullOrEmpty(title)) settings.title = title;
			Assets.Register();
			Scenes.Register();
			if (firstScene == null) Engine.LoadScene(0); else Engine.LoadScene(firstScene);
		}
	}
}
