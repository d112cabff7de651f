/*
 * Holds one country's code, names, centre coordinates and languages, as an entry of the table that
 * country detection reads. The shorter constructors set lng and lat to 0. The longest constructor
 * copies the given language array element by element into its own list, so later edits to that
 * array don't reach it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable()]
public class CountryInfo
{
	public string countryCode = "";
	public string countryName = "";
	public string continentName = "";
	public float lng;
	public float lat;
	public List<string> languages = new List<string>();
	
	public CountryInfo(string newCountryCode, string newCountryName, string newContinentName)
	{
		countryCode = newCountryCode;
		countryName = newCountryName;
		continentName = newContinentName;
		lng = 0;
		lat = 0;
	}
	
	public CountryInfo(string newCountryCode, string newCountryName, string newContinentName, float newLng, float newLat)
	{
		countryCode = newCountryCode;
		countryName = newCountryName;
		continentName = newContinentName;
		lng = newLng;
		lat = newLat;
	}	

	public CountryInfo(string newCountryCode, string newCountryName, string newContinentName, float newLng, float newLat, string[] newLanguages)
	{
		countryCode = newCountryCode;
		countryName = newCountryName;
		continentName = newContinentName;
		lng = newLng;
		lat = newLat;
		
		for (int i=0; i < newLanguages.Length; i++)
		{						
			languages.Add(newLanguages[i]);		
		}
	}	
}
