/*
 * Places a jet at the carrier's spawnPos child on init and keeps the jet at that spawn rotation
 * each LateUpdate while jetParams.isOnRunway is set. The trigger callbacks act only for the local
 * client's jet. They set the flag while its netSphereCol stays inside the trigger, and clear it
 * when the collider leaves.
 */
using UnityEngine;

namespace Zalritor {
	public class AircraftCarrier : MonoBehaviour {
		public TeamName teamName;
		public AudioClip runwaySnd;
	
		private mgCar playerCar;
		private Rigidbody rb;
		private Rigidbody playerRB;
		private Transform playerTF;
		private Transform spawnPosTF;
		
		private bool inited = false;
		private bool isPlayer;

		// Use this for initialization
		void Awake () {
			if (teamName == TeamName.None) Debug.LogError("Aircraft Carrier requires a TeamName!");

			rb = transform.root.GetComponent<Rigidbody>();
			
			spawnPosTF = transform.root.Find("spawnPos");
		}
		
		public void init (mgCar jet) {
			isPlayer = jet.player.isClient;
			playerCar = jet;
			playerRB = playerCar.rb;
			playerTF = playerCar.tf;
			playerTF.position = spawnPosTF.position;
			playerTF.rotation = spawnPosTF.rotation;
			inited = true;
			jet.carSound.playRunwaySnd(runwaySnd);
		}
		
		// Update is called once per frame
		void LateUpdate () {
			if (!inited) return;
			
			if (playerCar.jetParams.isOnRunway) {
				playerTF.rotation = spawnPosTF.rotation;
			}
		}
		
		void OnTriggerStay (Collider col) {
			if (!inited) return;
			if (!isPlayer) return;
			
			if (col != playerCar.netSphereCol) return;
			
			playerCar.jetParams.isOnRunway = true;
		}
		
		void OnTriggerExit (Collider col) {
			if (!inited) return;
			if (!isPlayer) return;

			if (col != playerCar.netSphereCol) return;
			
			playerCar.jetParams.isOnRunway = false;
			// Once cleared, LateUpdate and both trigger callbacks do nothing until init is called
			// again.
			inited = false;
		}
	}

}
