using UnityEngine;

public class DeadTime : MonoBehaviour {

	/// <summary>
	/// Seconds after Start until the whole GameObject is destroyed.
	/// </summary>
	public float LifeTime = 3;
	// Use this for initialization
	void Start () {  Destroy(this.gameObject , LifeTime); }
	
	// Update is called once per frame
	void Update () {
	
	}
}
