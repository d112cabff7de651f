using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The country table CountryDetection looks codes up in. Declared with the members it uses; the table comes later.
/// </summary>
public class CountryData : MonoBehaviour
{
	public List<CountryInfo> countryInfo = new List<CountryInfo>();

	// < 0: unknown code
	public int GetCountryID(string countryCode)
	{
		return -1;
	}

	public string GetCountryName(string countryCode)
	{
		return "";
	}

	public string GetContinentName(string countryCode)
	{
		return "";
	}
}
