// Engine stand-in: Cursor, and Input.location (LocationService). There is no pointer to draw and no
// location hardware: the cursor holds what the scripts set; location is never enabled by the user.
namespace UnityEngine
{
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public enum CursorMode { Auto = 0, ForceSoftware = 1 }
	public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

	public static class Cursor
	{
		/// Stand-in: the cursor image set last (null for the system cursor).
		public static Texture2D texture { get; private set; }
		internal static Vector2 hotspot;

		static Cursor() { Engine.resetHooks += () => { lockState = CursorLockMode.None; visible = true; texture = null; hotspot = Vector2.zero; }; }

		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}

	public struct LocationInfo
	{
		public float latitude { get; internal set; }
		public float longitude { get; internal set; }
		public float altitude { get; internal set; }
		public double timestamp { get; internal set; }
	}

	public sealed class LocationService
	{
		internal LocationService() { }
		static LocationService() { Engine.resetHooks += () => Input.location.status = LocationServiceStatus.Stopped; }

		public bool isEnabledByUser => false;
		public LocationServiceStatus status { get; private set; }
		public LocationInfo lastData => default(LocationInfo);

		/// Location is not enabled by the user, so starting fails.
		public void Start() => Start(10f, 10f);
		public void Start(float desiredAccuracyInMeters) => Start(desiredAccuracyInMeters, 10f);
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) => status = LocationServiceStatus.Failed;
		public void Stop() => status = LocationServiceStatus.Stopped;
	}

	public static partial class Input
	{
		public static LocationService location { get; } = new LocationService();
	}
}
