// Engine stand-in: RenderSettings and QualitySettings. Nothing is rendered: they hold what the scripts
// set; changing the quality level applies that level's lodBias, shadowDistance and pixelLightCount, as
// Unity's default quality levels do.
namespace UnityEngine
{
	public static class RenderSettings
	{
		static RenderSettings() { Engine.resetHooks += Reset; Reset(); }

		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
		public static Color ambientLight { get; set; }
		public static float ambientIntensity { get; set; }
		public static Material skybox { get; set; }

		static void Reset()
		{
			fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogDensity = 0.01f; fogStartDistance = 0f; fogEndDistance = 300f;
			ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f); ambientIntensity = 1f; skybox = null;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static readonly float[] levelLodBias = { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f };
		static readonly float[] levelShadowDistance = { 15f, 20f, 20f, 40f, 70f, 150f };
		static readonly int[] levelPixelLights = { 0, 0, 1, 2, 3, 4 };
		static int level;

		static QualitySettings() { Engine.resetHooks += Reset; Reset(); }

		public static string[] names => (string[])levelNames.Clone();
		public static float lodBias { get; set; }
		public static float shadowDistance { get; set; }
		public static int pixelLightCount { get; set; }
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }

		public static int GetQualityLevel() => level;

		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

		/// <summary>
		/// This stub ignores applyExpensiveChanges, and a level sets only lodBias, shadowDistance
		/// and pixelLightCount. In Unity, each quality level also carries its own antiAliasing,
		/// vSyncCount and other settings; here those keep whatever value they had before.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, levelNames.Length - 1);
			lodBias = levelLodBias[level];
			shadowDistance = levelShadowDistance[level];
			pixelLightCount = levelPixelLights[level];
		}

		public static void IncreaseLevel() => IncreaseLevel(false);
		public static void IncreaseLevel(bool applyExpensiveChanges) { if (level < levelNames.Length - 1) SetQualityLevel(level + 1, applyExpensiveChanges); }
		public static void DecreaseLevel() => DecreaseLevel(false);
		public static void DecreaseLevel(bool applyExpensiveChanges) { if (level > 0) SetQualityLevel(level - 1, applyExpensiveChanges); }

		static void Reset()
		{
			SetQualityLevel(levelNames.Length - 1);
			vSyncCount = 1; antiAliasing = 2;
		}
	}
}
