/*
 * When the soccer ball enters this trigger, shows fireworks and a score message. Five seconds
 * later it resets the ball and players, stops the fireworks and announces the next round.
 * triggerLocked ignores further entries until resetSoccerBallAndPlayers clears it.
 */
using UnityEngine;

namespace Zalritor {
	public class SoccerGoalTrigger : MonoBehaviour {
		public GameObject soccerBallObj;
		public GameObject fireworksObj;
		public Transform resetSoccerBallPos;
		public UnityEngine.UI.Text infoTxt;
		private bool triggerLocked = false;
		private Game g;

		void Awake(){
			g = GameObject.FindObjectOfType(typeof(Game)) as Game;

			triggerLocked = false;
		}

		void OnTriggerEnter (Collider col) {
			if (triggerLocked) { return; }
			if (col.name == soccerBallObj.name) {
				fireworksObj.SetActive (true);
				Invoke ("resetSoccerBallAndPlayers", 5);
				Invoke ("stopFireworks", 5);
				g.showInfoTxt ("You Scored!\n+1", 3);
				triggerLocked = true;
			}
		}
		void stopFireworks(){
			fireworksObj.SetActive (false);
			g.showInfoTxt ("Next Round!", 3);
		}

		void Update(){
			// Only in the editor, pressing T runs the reset at once.
			if (Application.isEditor) {
				if (Input.GetKeyDown (KeyCode.T)) {
					resetSoccerBallAndPlayers ();
				}
			}
		}

		private void resetSoccerBallAndPlayers() {
			triggerLocked = false;
			soccerBallObj.transform.position = resetSoccerBallPos.position;
			foreach (var p in GameObject.FindObjectsOfType<Player> ()) {
				if (p.drivingCar) {
					// Both x and z are non-negative, so the local client's car is placed 90 units
					// from the reset spot, somewhere in the +x/+z quarter.
					float x = Random.Range (0f, 600f);
					float z = Random.Range (0f, 600f);
					if (p.isClient) {
						p.drivingCar.tf.position = resetSoccerBallPos.position + new Vector3 (x, 0, z).normalized * 90;
						p.drivingCar.tf.LookAt (resetSoccerBallPos);
					}
					// Every player driving a car gets 100 health back, but only the local client's
					// car is moved.
					p.curEntity.addHealth (100,PlayerEntity.InjuryCause.None);
				}
			}
		}
	}
}
