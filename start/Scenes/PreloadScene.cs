using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Preload": the fly-by past Mars toward the logo, then Splash once it can be loaded.
	public static class PreloadScene
	{
		/// Far enough out that the camera is fast enough to fly past the planet.
		public static readonly Vector3 cameraStart = new Vector3(0, 0, -60000);

		public static void Build()
		{
			Kit.GameData();
			GameObject mars = Kit.Obj("Mars", Vector3.zero);
			Kit.Obj("Sunlight", new Vector3(0, 100, -100), null, typeof(Light));
			Camera cam = Kit.MainCamera(cameraStart);
			Kit.Obj("prelogo", cam.transform);
			cam.gameObject.AddComponent<ForceNativeScreenRes>();
			var orbit = cam.gameObject.AddComponent<mgMarsCamOrbit>();
			orbit.mars = mars;
			GameObject canvas = Kit.Obj("Canvas", null, typeof(Canvas));
			Kit.Text("Text_LoadProg", canvas.transform);
			var preload = cam.gameObject.AddComponent<Preload>();
			preload.bgImg = Kit.Obj("bgImg", canvas.transform, typeof(Image));
			preload.logoIntro = Kit.Obj("logoIntro", canvas.transform, typeof(Image));
			preload.preloadLevelName = "Splash";
			preload.runAutomatically = true;
		}
	}
}
