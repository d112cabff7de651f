/*
 * A soldier PlayerEntity. For the local client, it parents the main camera at the CamPos child and
 * locks the cursor on a left click or when freeze mode ends. For bots, it turns and walks toward
 * the client each physics step. On death, it spawns an animated body for non-projectile causes, or
 * a ragdoll pushed at the joint of the last impact.
 */
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine;

namespace Zalritor
{
	public class mgSoldier : PlayerEntity
	{
		public GameObject animDeathBodyObj;
		public GameObject ragdollObj;

		[HideInInspector] public bool isOnWater = false;
		[HideInInspector] public bool isClimbing = false;
		[HideInInspector] public mgThirdPersonCharacterSimple character;

		Transform camTF;

		public override void insertPlayer(Player _player)
		{
			base.insertPlayer(_player);

			character = GetComponent<mgThirdPersonCharacterSimple>();

			if (_player.isClient)
			{
				camTF = Camera.main.transform;
				camTF.parent = tf;
				// Requires a child named "CamPos"; only its local position is copied, and the
				// rotation is reset to face forward.
				camTF.localPosition = tf.Find("CamPos").localPosition;
				camTF.localRotation = Quaternion.identity;
			}
		}	

		public override void startFreezeMode() {
			base.startFreezeMode();
		}

		public override void stopFreezeMode () {
			base.stopFreezeMode();
			Cursor.lockState = CursorLockMode.Locked;
		}

		protected override void Update()
		{
			// Without a player or while inactive, base.Update is skipped too.
			if (player == null || !isActive)
			{
				return;
			}
			
			base.Update();

			if (player.isClient == false)
				return;

			if (Input.anyKey)
			{
				if (player.isInCar == false && Input.GetMouseButtonDown(0))
				{
					if (Game.optionsMenuVisible == false)
					{
						Cursor.lockState = CursorLockMode.Locked;
						Game.setCursor(false);
					}
				}
			}
		}

		protected override void FixedUpdate()
		{
			// An inactive soldier is held still and skips base physics and the bot logic.
			if (isActive == false) {
				rb.velocity = Vector3.zero;
				return;
			}

			base.FixedUpdate();
			
			//
			//UPDATE LOCAL VARS
			//
			isOnWater = tf.position.y <= Game.s.waterY;
			
			//
			//BOTS
			//
			if (player.isBot) {
				Quaternion oldrot = tf.localRotation;
				// Keeps the target at the soldier's own height so it only turns horizontally, then
				// slerps from the old rotation by 3 × deltaTime to smooth the turn.
				tf.LookAt (new Vector3 (g.client.tf.position.x, tf.position.y, g.client.tf.position.z));
				tf.localRotation = Quaternion.Slerp (oldrot, tf.localRotation, 3f * Time.deltaTime);

				//chase client
				if (Vector3.SqrMagnitude (tf.position - g.client.tf.position) > 30) {
					character.inputVertical = 0.2f;
				} else {
					character.inputVertical = 0;
				}
			}
		}
		
		protected override void explode(InjuryCause deathCause)
		{
			base.explode(deathCause);

			print ("explode deathCause: "+deathCause);

			if (deathCause != InjuryCause.Projectile) {
				Instantiate(animDeathBodyObj, tf.position, tf.localRotation);
				return;
			}
			
			//show rag doll
			GameObject ragDoll = Instantiate(ragdollObj, tf.position, tf.localRotation) as GameObject;

			// A negative index means no joint was recorded. Otherwise the impulse goes to that
			// joint's rigidbody, applied at its position offset by the hit point.
			if (lastImpact.rigAssemblyIndex >= 0) {
				Rigidbody rbRag = ragDoll.GetComponent<RigAssembly> ().joints [lastImpact.rigAssemblyIndex].GetComponent<Rigidbody> ();
				rbRag.AddForceAtPosition (lastImpact.impactDir, rbRag.position + lastImpact.hitPoint, ForceMode.Impulse);
			}
		}
	}			
}
