/*
 * Stores game-wide configuration as an asset created from the editor menu; GameData hands it out
 * through its settings field.
 */
using System.Collections.Generic;

using UnityEngine;



[CreateAssetMenu(fileName = "GameSettings", menuName = "GameSettings", order = 1)]

public class GameSettings :ScriptableObject{

	public string title;

	[Header("Photon")]
	public string gameVersion;
	public string displayVersion;

	[Header("Maps")]
	public List<string> mapNames;

	[Header("PlayerEntities")]
	public GameObject[] carPrefabs;


	public string host = "https://games.example";

	public string[] allowedDomains = {"games.example"};

	public string phpFolder = "php";

	/// <summary>
	/// new int[1] starts as one zero entry, as does reqRankCars below; the asset's saved values
	/// replace these defaults.
	/// </summary>
	public int[] reqLevelCars = new int[1];


	public int[] reqRankCars = new int[1];


	public int[] carLevelOrder = {1};



	[Header("CTF")]

	public float eventCamDist = 200;
	public float dmgInfoTxtScale = 0.4f;
	public float earnXPcoef = 1;




}
