/*
 * Turns off collision detection for a rigidbody that starts more than 150 times Game.qualityLevel
 * from the main camera.
 */
using UnityEngine;

namespace Zalritor{
public class CullRB : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if (Vector3.Distance (transform.position, Camera.main.transform.position) > 150 * Game.qualityLevel) {
			GetComponent<Rigidbody> ().detectCollisions = false;
		}
	}
}
}
