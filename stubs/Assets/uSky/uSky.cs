// Stands in for the uSky sky package: uSkyManager (global namespace) holds the time of day as
// Timeline01 (0 and 1 midnight, 0.5 noon); uSky.uSkyTimeManager reads and sets that time in hours
// (0..24) through the uSkyManager on its object, or the scene's one (its own Timeline when there is none).
using UnityEngine;

public class uSkyManager : MonoBehaviour
{
	/// Time of day as a fraction of the day.
	public float Timeline01 = 0.5f;
}

namespace uSky
{
	public class uSkyTimeManager : MonoBehaviour
	{
		public static uSkyTimeManager s;

		/// Time of day in hours, 0..24.
		public float Timeline = 12f;

		void Awake() => s = this;

		void OnDestroy()
		{
			if (ReferenceEquals(s, this)) s = null;
		}

		uSkyManager Sky()
		{
			uSkyManager sky = GetComponent<uSkyManager>();
			return sky != null ? sky : FindObjectOfType<uSkyManager>();
		}

		public float getTime()
		{
			uSkyManager sky = Sky();
			return sky != null ? sky.Timeline01 * 24f : Timeline;
		}

		public void setTime(float hours)
		{
			Timeline = Mathf.Repeat(hours, 24f);
			uSkyManager sky = Sky();
			if (sky != null) sky.Timeline01 = Timeline / 24f;
		}
	}
}
