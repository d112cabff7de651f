/*
 * Blends the local pose between its starting pose and goalTF's by amount times lerpCoef, and
 * recomputes only when amount changes.
 */
using UnityEngine;

public class LerpTransform : MonoBehaviour {

	public Transform goalTF;
	public float amount;
	public float lerpCoef = 0.5f;

	private Transform tf,origTF;
	private float prevAmount;

	void Awake () {
		tf = transform;
		// The starting pose is kept on a new scene object named dummy.
		origTF = copyTrans(tf);
	}
	
	void FixedUpdate () {
		if (amount != prevAmount)
		{
			// Lerp clamps the fraction to [0,1]; with lerpCoef 0.5, amount must reach 2 for the
			// full goal pose.
			tf.localPosition = Vector3.Lerp(origTF.localPosition , goalTF.localPosition , amount*lerpCoef);
			tf.localRotation = Quaternion.Lerp(origTF.localRotation , goalTF.localRotation , amount*lerpCoef);
			tf.localScale    = Vector3.Lerp(origTF.localScale , goalTF.localScale , amount*lerpCoef);
			prevAmount = amount;
		}
	}

	Transform copyTrans (Transform t)
	{
		Transform new_tf = new GameObject("dummy").transform;
		new_tf.localPosition = t.localPosition;
		new_tf.localRotation = t.localRotation;
		new_tf.localScale = t.localScale;
		return new_tf;
	}
}
