// Engine stand-in: the rendering components the scripts touch. Nothing is drawn: each holds what the
// scripts set.

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2 }

	public sealed partial class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public LightType type { get; set; } = LightType.Point;
	}

	public sealed partial class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float fadeSpeed { get; set; } = 3f;
	}
}
