/*
 * Turns this object around its parent so it points at the detected country's latitude and
 * longitude. This happens once detection finishes and, optionally, again whenever the detector's
 * coordinates change. With smoothMovement on, PlaceAt only sets a target and Update eases toward
 * it.
 */
using UnityEngine;
using System.Collections;

public class PlaceLocatorOnGlobe: MonoBehaviour
{
	private Vector3 targetEulerAngles = Vector3.zero;
	private Vector3 currentEulerAngles = Vector3.zero;

	public CountryDetection countryDetection;
	public bool updateAutomatically;
	public bool smoothMovement;
	private float savedLng;
	private float savedLat;
	
	IEnumerator Start()
	{
		
		currentEulerAngles = transform.localEulerAngles;
		
		while(!countryDetection.done)
		{
			yield return null;		
		}
		
		// A zero in either coordinate is treated as no location, so nothing is placed.
		if (countryDetection.lat != 0 && countryDetection.lng != 0)
		{
			PlaceAt(countryDetection.lng,countryDetection.lat);
		}
		else
		{
			print ("ERROR: countryDetection.lat:" + countryDetection.lat);
			print ("ERROR: countryDetection.lng:" + countryDetection.lng);
		}
	}
	
	public void PlaceAt(float lng, float lat)
	{
		// Latitude tilts about x and longitude turns about y, both negated; lat 51 and lng -0.1
		// give (-51, 0.1, 0). LookAt then faces the parent.
		targetEulerAngles = new Vector3(-lat,-lng,0);
		
		
		if (!smoothMovement)
		{
			transform.localEulerAngles = targetEulerAngles;
			transform.LookAt(transform.parent);
		}
		
		savedLat = lat;
		savedLng = lng;
	}
	
	
	void Update()
	{
		if (updateAutomatically)
		{
			if (savedLat != countryDetection.lat || savedLng != countryDetection.lng)
			{
				PlaceAt(countryDetection.lng,countryDetection.lat);
			}
		}
		
		if (smoothMovement)
		{
			// Easing stops once the squared gap is 10 or less, about 3.2 degrees. 0.3 ×
			// smoothDeltaTime closes about 0.5% of the gap per frame at 60 fps.
			if ((currentEulerAngles - targetEulerAngles).sqrMagnitude > 10.0f)
			{
				float factor = 0.3f;
				currentEulerAngles = new Vector3(Mathf.Lerp(currentEulerAngles.x, targetEulerAngles.x, factor * Time.smoothDeltaTime) ,
				                                 Mathf.Lerp(currentEulerAngles.y, targetEulerAngles.y, factor * Time.smoothDeltaTime), 
				                                 0);
				
				transform.localEulerAngles = currentEulerAngles;
				transform.LookAt(transform.parent);
			}
		}
		
	}
	
}
