/*
 * Keeps the sibling Terrain's basemap distance equal to the set value every frame, in edit mode
 * too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasemapDistanceSet : MonoBehaviour {

	public float BasemapDistance = 2000;
	private Terrain terrain;

	void OnEnable()
	{
		terrain = GetComponent<Terrain>();
	}

	void LateUpdate() 
	{
		Set();
	}

	void Set() 
	{
		if (terrain == null) 
		{
			terrain = GetComponent<Terrain>();
			// After re-fetching the Terrain it waits until the next LateUpdate to apply the value.
			return;
		}
		if (terrain.basemapDistance != BasemapDistance) 
		{
			terrain.basemapDistance = BasemapDistance;
		}
	}
}
