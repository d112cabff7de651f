/*
 * Moves the object by a velocity that shrinks by friction each physics step. Both values are set
 * through init.
 */
using UnityEngine;

public class InheritVelocity : MonoBehaviour {

	public Vector3 vel;
	public float friction;

	private Transform tf;

	void Awake () {
		tf = transform;
	}

	public void init(Vector3 vel , float friction = 0.95f)
	{
		this.vel = vel;
		this.friction = friction;
	}

	void FixedUpdate () {
		vel *= friction;
		// Translate with no space given moves in local space.
		tf.Translate(vel*Time.deltaTime);
	}
}
