using UnityEngine;

public class lockToOrigRot : MonoBehaviour {

	private Transform tf;
	private Quaternion origRot;

	// Use this for initialization
	void Awake () {
		tf = transform;
		origRot = tf.rotation;
	}
	
	// Update is called once per frame
	void Update () {
	
		// Restores the world rotation captured in Awake every frame, cancelling any parent
		// rotation.
		tf.rotation = origRot;
	}
}
