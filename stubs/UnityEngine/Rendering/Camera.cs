// Engine stand-in: Camera. Nothing is drawn; Camera.main is the first enabled camera tagged
// "MainCamera".
using System.Linq;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
	}
}
