/*
 * Rotates this object every frame so its forward axis points at lookAtTF.
 */
using UnityEngine;



public class LookAt : MonoBehaviour{

	public Transform lookAtTF;



	void Update () {
		transform.LookAt(lookAtTF);
	}


}
