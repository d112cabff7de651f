using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// A wheel's skid effects: tyre smoke while skidding and the skid sound, whose playing state is
	/// shared by all wheels in Skidmarks.PlayingAudio.
	/// </summary>
	public class WheelEffects : MonoBehaviour {
		public GameObject skidSmoke;
		public AudioSource skidAudio;
		[HideInInspector] public bool skidding;

		public void EmitTyreSmoke() {
			skidding = true;
			if (skidSmoke && !skidSmoke.activeSelf) skidSmoke.SetActive(true);
		}

		public void PlayAudio() {
			if (skidAudio) skidAudio.Play();
			Skidmarks.PlayingAudio = true;
		}

		public void StopAudio() {
			if (skidAudio) skidAudio.Stop();
			Skidmarks.PlayingAudio = false;
		}

		public void EndSkidTrail() {
			skidding = false;
			if (skidSmoke && skidSmoke.activeSelf) skidSmoke.SetActive(false);
		}
	}
}
