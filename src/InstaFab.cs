/*
 * On Awake, spawns the prefab as a child placed at this object's origin, with no rotation and unit
 * scale.
 */
using UnityEngine;

public class InstaFab : MonoBehaviour {

	public GameObject _prefab;

	// Use this for initialization
	void Awake () 
	{
		GameObject go = Instantiate(_prefab);
		go.transform.parent        = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale    = new Vector3(1,1,1);
	}
}
