/*
 * Switches on the listed scripts and renderers at start, so they can wait disabled until then.
 */
using UnityEngine;

public class EnableOnStart : MonoBehaviour {

	public MonoBehaviour[] components;
	public Renderer[] renderers;
	
	void Start () {
		foreach (MonoBehaviour component in components)
		{
			component.enabled = true;
		}

		foreach (Renderer rend in renderers)
		{
			rend.enabled = true;
		}
	}
}
