using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The country table CountryDetection looks codes up in. Codes are upper-case ISO 3166-1 alpha-2
/// (CountryDetection turns "UK" into "GB" first); an unknown code gives -1 and empty names.
/// </summary>
public class CountryData : MonoBehaviour
{
	public List<CountryInfo> countryInfo = new List<CountryInfo>();

	// < 0: unknown code
	public int GetCountryID(string countryCode)
	{
		if (string.IsNullOrEmpty(countryCode))
		{
			return -1;
		}

		for (int i = 0; i < countryInfo.Count; i++)
		{
			if (countryInfo[i] != null && countryInfo[i].countryCode == countryCode)
			{
				return i;
			}
		}
		return -1;
	}

	// "" for an unknown code, which makes CountryDetection.LoadData report no success.
	public string GetCountryName(string countryCode)
	{
		int id = GetCountryID(countryCode);
		if (id < 0)
		{
			return "";
		}
		return countryInfo[id].countryName;
	}

	public string GetContinentName(string countryCode)
	{
		int id = GetCountryID(countryCode);
		if (id < 0)
		{
			return "";
		}
		return countryInfo[id].continentName;
	}
}
