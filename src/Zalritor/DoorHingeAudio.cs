/*
 * Plays a hinge sound when the door collides, choosing a later clip from
 * Game.s.gaudio.doorHingeClips the faster the hinge spins.
 */
using UnityEngine;

namespace Zalritor { 
	[RequireComponent(typeof(HingeJoint))]
	public class DoorHingeAudio : MonoBehaviour
	{
		private float minVel = 10.0f;
		private float maxVel = 800.0f;
		private HingeJoint hinge;
		private int totalClips;
		private AudioSource asrc;
		void Awake(){
			// With no Game instance there are no clips to play, so the component removes itself.
			if (Game.s == null) {
				Destroy (this);
			}
		}
		void Start()
		{
			hinge = GetComponent<HingeJoint>();			// set the HingeJoint component as a reference
			totalClips = Game.s.gaudio.doorHingeClips.Length;
			asrc = gameObject.AddComponent<AudioSource> ();
			asrc.playOnAwake = false;
			asrc.dopplerLevel = 0.0f;
			asrc.spatialBlend = 1.0f; //3d sound
		}
		void OnCollisionEnter(Collision collision){
			if (!asrc) {
				return;
			}
			// A hit is ignored while a clip is still in its first 0.3 seconds, so rapid collisions
			// don't stack sounds.
			if (asrc.isPlaying && asrc.time < 0.3f) {
				return;
			}

			float vel = Mathf.Clamp (Mathf.Abs (hinge.velocity), minVel, maxVel);
			if (vel > minVel) {
				float dBNormalized = vel / maxVel;
				// Example: with 5 clips and a hinge speed of 400, dBNormalized is 400/800 = 0.5,
				// the index is floor(0.5*4) = 2, and the volume is 5.
				int totalIndex = Mathf.FloorToInt(dBNormalized*(totalClips-1));
				asrc.PlayOneShot (Game.s.gaudio.doorHingeClips [totalIndex], 10 * Mathf.Clamp01 (dBNormalized));
			}
		}
	}
}
