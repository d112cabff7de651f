using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Zalritor
{
	/// The race HUD: the countdown and info line, lap, place and time while racing, and the results
	/// (place, time, XP) at the finish.
	public class CanvasRace : CanvasGame
	{
		[HeaderAttribute("Race")]
		[SpaceAttribute(20)]
		public Text infoTxt;
		private float infoTxtVel = 0;
		public Text lapTxt;
		public Text rankTxt;
		public Text timeTxt;
		public Text resultTxt;
		public Text resultTimeTxt;
		public Text resultXPTxt;
		public GameObject panelStats, panelResults;

		private GameManagerRace gmanRace;
		private bool showingResults = false;

		public void init(GameManagerRace gameManagerRace)
		{
			base.init(null);
			gmanRace = gameManagerRace;
			showingResults = false;
			panelResults.SetActive(false);
			panelStats.SetActive(true);
			updateStats();
		}

		public void showInfo(string txt, float duration, Color clr) {
			infoTxt.text = txt;
			infoTxt.color = clr;
			infoTxtVel = duration * 6;
		}

		private void hideInfo() {
			infoTxt.text = "";
			infoTxtVel = 0;
		}

		public override void updateStats()
		{
			if (gmanRace == null || showingResults) {
				return;
			}
			Player client = Game.s.client;
			if (client == null || !client.drivingCar) return;

			int laps = gmanRace.totalLaps;
			lapTxt.text = "Lap " + Mathf.Min(client.drivingCar.curLap, laps) + "/" + laps;
			rankTxt.text = "Pos " + gmanRace.getRacePosition(client) + "/" + Game.s.getAllPlayers().Count;
			timeTxt.text = Game.getClockTxt((float)Game.s.elapsedTime, true);
		}

		public void showResults(int rank, double elapsedTime, int xp)
		{
			showingResults = true;
			panelResults.SetActive(true);
			panelStats.SetActive(false);
			string place;
			switch (rank) {
			case 1: place = "1st"; break;
			case 2: place = "2nd"; break;
			case 3: place = "3rd"; break;
			default: place = rank + "th"; break;
			}
			resultTxt.text = rank == 1 ? "You Won!" : "You finished " + place + "!";
			resultTimeTxt.text = Game.getClockTxt((float)elapsedTime, true);
			resultXPTxt.text = "+" + xp.commas() + " XP";
		}

		private void Update()
		{
			if (infoTxtVel > 0)
			{
				if (infoTxtVel <= 1) {
					infoTxt.transform.localScale = Vector3.one * infoTxtVel;
				} else {
					infoTxt.transform.localScale = Vector3.one;
				}

				infoTxtVel *= (1 - Time.deltaTime * 1.5f);

				if (infoTxtVel < 0.1f)
					hideInfo();
			}
		}

		public void doResultsContinueBtn()
		{
			panelResults.SetActive(false);
			showingResults = false;
			SceneManager.LoadScene("Splash");
		}
	}
}
