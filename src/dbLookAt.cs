/*
 * Turns this object to face lookAtTF every frame.
 */
using UnityEngine;

public class dbLookAt : MonoBehaviour {

	public Transform lookAtTF;

	void Update () {
		transform.LookAt(lookAtTF);
	}
}
