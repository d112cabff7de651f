using UnityEngine;

internal class mgMarsCamOrbit : MonoBehaviour {
	public GameObject mars;
	public GameObject flare;

	[HideInInspector]
	public bool readyForLogo;

	private Transform tf;
	private float vel;

    void Start() {
		tf = transform;
    }

	/// <summary>
	/// Each physics step speeds up while z is below 0, then damps speed by 2%. readyForLogo is set
	/// once past z 10 and never cleared.
	/// </summary>
	void FixedUpdate () {
		// Accelerate until we pass by the planet and start
		// decelerating. 

		// Simple acceleration / deceleration
		if (tf.position.z < 0) { vel += 0.0004f; }
		else {
			if (tf.position.z > 10) { 
				readyForLogo = true; 
			}
			vel *= 0.98f;
		}

		tf.LookAt(Vector3.zero);
		tf.Translate(vel, 0, vel * 4);

		// Rotate Mars
		mars.transform.RotateAroundLocal(new Vector3(0f, 1f, 0f), 0.1f * Time.deltaTime);
	}
}
