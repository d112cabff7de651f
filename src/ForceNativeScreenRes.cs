/*
 * At start, switches to fullscreen at the last resolution in the list and reports it to the splash
 * screen if there is one.
 */
using UnityEngine;

public class ForceNativeScreenRes : MonoBehaviour {

	void Start () {

		Resolution[] resolutions = Screen.resolutions;
		if (resolutions.Length > 0)
		{

			Screen.SetResolution (resolutions[resolutions.Length-1].width , resolutions[resolutions.Length-1].height , true);
			if (Zalritor.SplashUI.s)
				Zalritor.SplashUI.s.showdbTxt("SetResolution: " + resolutions[resolutions.Length-1].width.ToString() + ":" + resolutions[resolutions.Length-1].height.ToString());
		}
	}
}
