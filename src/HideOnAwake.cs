/*
 * Deactivates each listed GameObject once, during Start.
 */
using UnityEngine;

public class HideOnAwake : MonoBehaviour 
{
	public GameObject[] objs;

	void Start () 
	{
		foreach (GameObject obj in objs)
		{
			obj.SetActive(false);
		}
	}
}
