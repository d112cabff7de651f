using UnityEngine;

public class LockOrientation : MonoBehaviour {

	private Transform tf;

	// Use this for initialization
	void Awake () {
	
		tf = transform;
	}
	
	// Update is called once per frame
	void Update () {
	
		// The forward axis always points world-up, overriding rotation from parents or animation.
		tf.LookAt(tf.position + Vector3.up);
	}
}
