// Engine stand-in: more of Light, and ReflectionProbe, Cloth and TextMesh. Nothing is lit, simulated
// or drawn: each holds what the scripts set.
namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public sealed partial class Light
	{
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public int cullingMask { get; set; } = -1;
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
	}

	public sealed class Cloth : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
	}
}
