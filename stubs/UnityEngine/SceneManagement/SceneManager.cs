// Engine stand-in: UnityEngine.SceneManagement over the build list that Engine.RegisterScene fills.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }
		public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => Engine.activeScene;

		/// <summary>
		/// The mode is ignored, so an Additive load queues a full switch like Single, while Unity
		/// keeps the loaded scenes open.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueScene(Engine.SceneIndex(sceneName));

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueScene(sceneBuildIndex);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(Engine.SceneIndex(sceneName), mode);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Engine.QueueScene(sceneBuildIndex);
			var op = new AsyncOperation();
			sceneLoaded += Done;
			return op;
			void Done(Scene s, LoadSceneMode m) { sceneLoaded -= Done; op.Finish(); }
		}

		internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
	}
}
