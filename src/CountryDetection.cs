/*
 * Works out the player's country and loads its name, continent and flag for other components to
 * read. Locate drives the work: it takes a code from a caller, from PlayerPrefs or, failing both,
 * from an IP lookup over HTTP, then resolves the names through the CountryData component and the
 * flag through Resources. Readers poll the public done flag, then read success, the code, the
 * names, the flag and lng/lat. Each Locate call clears and overwrites these shared fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;


/// <summary>
/// RequireComponent makes Unity add a CountryData alongside this component, so the GetComponent
/// fallback in Start finds one.
/// </summary>
[RequireComponent(typeof(CountryData))]
public class CountryDetection : MonoBehaviour
{
	public CountryData countryData;
	public float lng;
	public float lat;
	
	public Texture2D flagTexture;
	
	/// <summary>
	/// done turns true when a Locate run ends, whatever the result; success only means something
	/// after that.
	/// </summary>
	public bool done;
	public bool success;

	public string geonamesUsername = "";
	public bool autoStart = true;
	/// <summary>
	/// Private and never changed here, so a stored code is always read and each successful lookup
	/// is written back.
	/// </summary>
	private bool saveCountryCode = true;
	public string countryCode = "";
	public string countryName = "";
	public string continentName = "";
	/// <summary>
	/// Flags load from ResourcePath + flagPath + code, e.g. "200percent/flags/GB" when ScreenCtrl
	/// is at level 1.
	/// </summary>
	public string flagPath = "flags/";
	public Vector2 flagDimensions = new Vector2(56f, 42f);
	public string statusMessage = "";


	private void Start()
	{
		if (countryData == null)
		{
			countryData = gameObject.GetComponent<CountryData>();
		}

		if (autoStart)
		{
			StartCoroutine(Locate());
		}

		// This check is independent of autoStart, so with autoStart on and a saved code present,
		// both coroutines are started.
		if (saveCountryCode && LoadSavedCountryCode())
		{
			StartCoroutine(Locate(countryCode));
		}
	}
	
	
	public void LocateNow()
	{
		StartCoroutine(Locate("",true));
	}
	
	public IEnumerator Locate()
	{
		yield return StartCoroutine(Locate("",true));
	}

	public IEnumerator Locate(string useCountryCode)
	{
		yield return StartCoroutine(Locate(useCountryCode,false));
	}

	/// <summary>
	/// Resets every result first, so done reads false and no stale flag or name is visible while
	/// the lookup runs.
	/// </summary>
	public IEnumerator Locate(string useCountryCode, bool loadSavedData)
	{
		statusMessage = "Locating...";
		countryCode = useCountryCode;
		countryName = "";
		continentName = "";
		flagTexture = null;
		statusMessage = "";
		done = false;
		success = false;
		
		if (!String.IsNullOrEmpty(countryCode))
		{
			//Unity uses UK as a country code but the real code is GB... 
			if (countryCode == "UK")  
			{
				countryCode = "GB";
			}

			// A known code seeds lng/lat from the table; an unknown one (ID below zero) leaves the
			// previous coordinates in place.
			int chosenCountryID = countryData.GetCountryID(countryCode);
			if (chosenCountryID >= 0)
			{
				lng = countryData.countryInfo[chosenCountryID].lng;
				lat = countryData.countryInfo[chosenCountryID].lat;
			}
		}
						
		// LoadSavedCountryCode runs whenever loadSavedData is true and replaces countryCode with
		// the stored value. With LocateNow (empty code) and a saved "FR", this test fails on the
		// empty code, but countryCode is now "FR", so the IP lookup below is skipped.
		if (loadSavedData && LoadSavedCountryCode() && (!String.IsNullOrEmpty(useCountryCode)))
		{
			//We don't need to track down the country, just display the saved one
		}
		else
		{
			// An empty code or the "XX" placeholder means no country is known yet, so the network
			// lookup is tried.
			if (countryCode == "" || countryCode == "XX")
			{
				yield return StartCoroutine(GetCountryCodeViaIP());					
			}
			
			// Still unknown after the lookup, so settle on "XX"; LoadData then shows the fallback
			// flag and reports failure.
			if (countryCode == "" || countryCode == "XX")
			{
				statusMessage = "";
				countryCode = "XX";
			}	
		}		
		
		
		success = LoadData(countryCode);
		done = true;
		
		if (success)
		{
			// Only a successful result is stored, so "XX" is never saved.
			PlayerPrefs.SetString("CountryCode",countryCode);
		}
	}
	
	/// <summary>
	/// Returns whether a stored code exists and, as a side effect, copies it into countryCode.
	/// </summary>
	public bool LoadSavedCountryCode()
	{
		if (!saveCountryCode)
		{
			return false;
		}
		
		if (PlayerPrefs.HasKey("CountryCode"))
		{
			countryCode = PlayerPrefs.GetString("CountryCode");
			return true;
		}
		else
		{
			return false;
		}
	}

	public bool LoadData(string useCountryCode)
	{		
		countryCode = useCountryCode;
		
		continentName = countryData.GetContinentName(useCountryCode);
		countryName = countryData.GetCountryName(useCountryCode);
	
		flagTexture = LoadFlag(useCountryCode);
		// A code with no flag asset falls back to the "XX" image, so a flag can still be drawn
		// when detection fails.
		if (flagTexture == null)
		{
			flagTexture = LoadFlag("XX");
		}
		
		// Success needs both names from CountryData and a real code; "XX" counts as failure even
		// if names exist for it.
		if (continentName != "" && countryName != "" && countryCode != "" && countryCode != "XX")
		{
			return true;
		}
		else
		{		
			return false;
		}					
	}
	
	public Texture2D LoadFlag(string cc)
	{
		return Resources.Load(ScreenCtrl.instance.ResourcePath + flagPath+cc,typeof(Texture2D)) as Texture2D;		
	}
	
	public Sprite LoadFlagSprite(string cc)
	{
		return Resources.Load(ScreenCtrl.instance.ResourcePath + flagPath+cc,typeof(Sprite)) as Sprite;		
	}
	
	
	/// <summary>
	/// Waits up to 20 one-second steps for the location service, then asks the GeoNames countryCode
	/// service for the code at the clamped position. A disabled service, a timeout or a failed
	/// start leaves countryCode unchanged; a bad reply sets "XX".
	/// </summary>
	IEnumerator GetCountryCodeViaGPS()
	{		
		if (!Input.location.isEnabledByUser)
		{
			yield break;
		}
		
		Input.location.Start(); 
		
		int maxWait = 20;
		while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
		{
			yield return new WaitForSeconds (1.0f);
			maxWait--;
		}   
		
		if (maxWait < 1)
		{
			Debug.Log ("LocationService timed out");
			yield break;
		}
		
		if (Input.location.status == LocationServiceStatus.Failed)
		{
			Debug.Log ("Unable to determine device location");
			yield break;
		}

		lng = Input.location.lastData.longitude;
		lat = Input.location.lastData.latitude;
		
		Input.location.Stop();
		
		// A reading of exactly (0,0) is taken as no fix, so no request is made.
		if (lng != 0 || lat != 0)
		{
			Debug.Log("lng: " + lng + ", lat: " + lat);
			
			var geonames = "http://ws.geonames.org/countryCode?lat=" + Mathf.Clamp(lat,-90,90) + "&lng=" + Mathf.Clamp(lng,-180,180); 
			if (geonamesUsername.Length > 0)
			{
				geonames = geonames + "&username=" + geonamesUsername;				
			}
	
			Debug.Log(geonames);
			
			WWW gpswww = new WWW(geonames);
			float gpswwwStartTime = Time.time;
			
			while (!gpswww.isDone)
			{
				if ((!String.IsNullOrEmpty(gpswww.error)) || (Time.time - gpswwwStartTime > 8.0f))
				{
					break;
				}
				yield return new WaitForSeconds(0.2f);
			}
			
			
			if (!String.IsNullOrEmpty(gpswww.error))
			{
				Debug.Log(gpswww.error);
			}
			
			if (gpswww.isDone && (String.IsNullOrEmpty(gpswww.error)) && gpswww.text() != null)
			{
				if (gpswww.text().Length >= 2)
				{
					countryCode = gpswww.text().Substring(0,2);
					
					// A reply starting "<!" is an HTML page rather than a code, so the whole text
					// is logged for inspection.
					if (countryCode == "<!")
					{
						Debug.Log(gpswww.text());
					}
				}
				else
				{
					countryCode = "XX";
				}
			}
			else
			{
				countryCode = "XX";
			}	
		}	
	}
	
	
	/// <summary>
	/// Requests JSON for the caller's IP, waiting in 0.2 s steps for about 8 s at most, then cuts
	/// the fields out at fixed offsets. An error or timeout sets "XX".
	/// </summary>
	public IEnumerator GetCountryCodeViaIP()
	{
		var www = "http://www.geoplugin.net/json.gp"; 
		
		WWW wwwObj = new WWW(www);
		float startTime = Time.time;
		
		while (!wwwObj.isDone)
		{
			if ((!String.IsNullOrEmpty(wwwObj.error)) || (Time.time - startTime > 8.0f))
			{
				break;
			}
			
			yield return new WaitForSeconds(0.2f);
		}
	
		
		if (!String.IsNullOrEmpty(wwwObj.error))
		{
			Debug.Log("LOCATE: ERROR: " + wwwObj.error);
		}
	
	
		if (wwwObj.isDone && (String.IsNullOrEmpty(wwwObj.error)) && wwwObj.text() != null)
		{			
			// IndexOf finds the key's first letter; +11 passes "countryCode" and +3 passes the
			// quote, colon and quote, so from "countryCode":"GB" the two characters taken are GB.
			countryCode = wwwObj.text().Substring(wwwObj.text().IndexOf("countryCode")+11+3,2);
					
			int index = wwwObj.text().IndexOf("longitude")+9+3;
			// length actually holds an end index, one before the comma, which drops the closing
			// quote. For "longitude":"-0.12", index points at '-', the comma is 6 further on, so
			// Substring takes 5 characters, "-0.12".
			int length = wwwObj.text().IndexOf(',', index) -1;		
			// InvariantCulture keeps '.' as the decimal point whatever the device locale; a value
			// that doesn't parse becomes 0.
			if (!(float.TryParse(wwwObj.text().Substring(index,length-index), NumberStyles.Any, CultureInfo.InvariantCulture, out lng)))
			{
				lng = 0;
			}		
			
			index = wwwObj.text().IndexOf("latitude")+8+3;
			length = wwwObj.text().IndexOf(',', index) -1;		
			if (!(float.TryParse(wwwObj.text().Substring(index,length-index), NumberStyles.Any, CultureInfo.InvariantCulture, out lat)))
			{
				lat = 0;
			}		
			
		}
		else
		{
			countryCode = "XX";
		}
	}
}
