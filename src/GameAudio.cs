/*
 * Exposes an inspector-assigned array of door hinge audio clips to other components.
 */
using UnityEngine;



public class GameAudio : MonoBehaviour{

	public AudioClip[] doorHingeClips;

}
