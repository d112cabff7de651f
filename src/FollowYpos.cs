/*
 * Every frame, sets this object's local height to the followed object's local height plus its
 * parent's starting local height and yOffset. Local x and z are left as they are.
 */
using UnityEngine;

internal class FollowYpos : MonoBehaviour 
{
	public Transform followObj;

	public float yOffset = 0;
	
	private Transform tf;
	
	private Vector3 localPos;
	
	private float difY;
	
	// Use this for initialization
	void Start () 
	{
		tf = transform;
		localPos = tf.position;
		difY = followObj.parent.localPosition.y;
	}
	
	void LateUpdate () 
	{
		tf.localPosition = new Vector3(tf.localPosition.x , followObj.localPosition.y + difY + yOffset , tf.localPosition.z);
	}
}
