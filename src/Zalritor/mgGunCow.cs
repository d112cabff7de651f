/*
 * A bot machine gun that each frame picks, at random, to aim at either the local client's car or
 * the soccer ball. It only fires when the chosen target is roughly in front of it.
 */
using UnityEngine;

namespace Zalritor {
	public class mgGunCow : mgGun {
		Transform soccerBallT;
		void Start(){
			soccerBallT = GameObject.Find ("SoccerBall").transform;
		}
		void Update () {
			if(g.client==null) {
				return;
			}
			// Spawn-protected bots hold fire while inactive and until spawnProtectionSecs have
			// passed since they were killed.
			if (pentity.isSpawnProtectable && pentity.player.isBot) {
				if (!pentity.isActive) {
					return;
				}
				if (pentity.player.secsSinceKilled < g.spawnProtectionSecs) {
					return;
				}
			}

			var dist = Vector3.Distance (tf.position, g.client.tf.position);
			isFiring=false;
			// Fire at player or soccerball
			Vector3 tDir;
			// The player is chosen when a random value in [0, dist*health) is under 90. Example:
			// at distance 30 with health 10, that is 90 out of 300, so about 30% of frames;
			// otherwise the ball is targeted.
			if (Random.Range (0f, dist * pentity.health) < 90) {
				tDir = (g.client.tf.position - pentity.tf.position).normalized;
				// Fires only when the target lies within about 45 degrees of forward, where the
				// dot product is above 0.7.
				if (Vector3.Dot (tf.forward, tDir) > 0.7) {
					isFiring = true;

					Vector3 vel = g.client.drivingCar.rb.velocity;
					float aheadCoef = Random.Range (enemyFireAheadCoef, enemyFireAheadCoef * 3);
					// The aim point leads the player by its velocity and facing, scaled by a
					// random factor between enemyFireAheadCoef and three times that. It is then
					// set one unit above the player.
					aimPos = g.client.tf.position + vel * aheadCoef + g.client.tf.forward * dist * aheadCoef;
					aimPos.y = g.client.tf.position.y + 1;

				}
			} else {
				tDir = (soccerBallT.position - pentity.tf.position).normalized;
				if (Vector3.Dot (tf.forward, tDir) > 0.7) {
					isFiring = true;
					aimPos = soccerBallT.position;
				}
			}
			if(isFiring){
				shoot ();
			}
		}
	}
}
