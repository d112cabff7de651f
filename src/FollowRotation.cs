using UnityEngine;

public class FollowRotation : MonoBehaviour {

	public Transform followTF;
	
	private Transform tf;
	
	// Use this for initialization
	void Start () {
		tf = transform;
	}
	
	// Update is called once per frame
	void Update () {
	
		// Copies local rotation only, so under differently rotated parents the world rotations
		// differ.
		tf.localRotation = followTF.localRotation;
	}
}
