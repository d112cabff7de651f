using UnityEngine;

namespace Zalritor {
	public class SoccerCow : MonoBehaviour {
		public float speed = 10;
		Transform tf;
		Rigidbody rb;
		int id;
		PlayerEntity curEntity;
		Player playerCow; //A "player" script for cows is required just to handle team coloration

		/// <summary>
		/// Static, so the count carries across cows. The first cow gets id 2.
		/// </summary>
		public static int cowID = 1;  // To track number of Cows.

		void Start () {
			tf=transform;
			rb=GetComponent<Rigidbody>();
			curEntity = GetComponent<PlayerEntity>();
			curEntity.init ();

			playerCow = gameObject.AddComponent<Player> ();
			cowID++;
			id = cowID;
			playerCow.init(false,cowID,cowID,1,true);
			playerCow.assignTeam ("red",true);
			playerCow.nickname = "Cow "+cowID;
			curEntity.insertPlayer (playerCow);

			curEntity.spawnTF = new GameObject ().transform;
			curEntity.spawnTF.position = curEntity.tf.position; 
			curEntity.spawnTF.rotation = curEntity.tf.rotation;

			// Each later cow is slower. Example: default 10, id 4 gives 6.
			speed -= id;

			//Target!
			if(Game.s.isSoccerGame) {
				// Even ids chase the ball, odd ids chase the object tagged Player.
				if (id % 2 == 0) {
					curEntity.assignTarget (GameObject.Find ("SoccerBall"));
				} else {
					curEntity.assignTarget (GameObject.FindGameObjectWithTag ("Player"));
				}
			}
		}
		
		void FixedUpdate () {
			Quaternion targetLook = tf.transform.rotation;
			tf.LookAt (curEntity.targetTF.position);
			tf.rotation = Quaternion.Slerp (targetLook, tf.rotation, 5f);

			float dist = Vector3.Distance (tf.position, curEntity.targetTF.position);
			// Within 20 units no force is applied.
			bool isTargetKickable = (dist > 20); //~Goal area width.. and player shouldn't be able to get to wall without scoring

			if (isTargetKickable) {
				// Accelerate towards target
				rb.AddRelativeForce (0,0, rb.mass * speed);
				// Counters upward motion so pushing does not lift the cow.
				if (rb.velocity.y > 0) {
					rb.AddForce (0,  -rb.mass * speed * 0.7f, 0);
				}
			}
		}
	}
}
