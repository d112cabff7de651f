/*
 * A splash screen: its start button picks the SoccerCow map, asks MainMenu to load it and hides
 * the splash. Escape quits the application.
 */
using UnityEngine;

namespace Zalritor {
	public class SplashCanvasSoccerCow : MonoBehaviour {
		public UnityEngine.UI.Button startBtn;
		private MainMenu mainMenu;
		void Start () {
			mainMenu = GameObject.FindObjectOfType (typeof(MainMenu)) as MainMenu;

			startBtn.onClick.AddListener (() => {
				Game.chosenMapName="SoccerCow";
				print ("Game.chosenMapName="+Game.chosenMapName);
				mainMenu.loadChosenMap();
				gameObject.SetActive(false);
			});
		}

		void Update () {
			if (Input.GetKeyDown (KeyCode.Escape)) {
				print ("QUIT");
				Application.Quit ();
			}
		}
	}
}
