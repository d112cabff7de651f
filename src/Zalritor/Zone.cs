/*
 * Sets up one zone's look and contents. On Awake it applies the skybox, ambient intensity and fog
 * color, spawns a copy of the sun light, and creates one inactive copy of each building prefab,
 * tagged with its index. getBuilding hands out a pooled copy that has no parent, or makes a new
 * one if none is free. returnToPool unparents and deactivates an object so it counts as free
 * again. Victim homes and center buildings are created fresh on every call and are never pooled.
 */
using UnityEngine;
using System.Collections.Generic;

using Zalritor;

namespace Zalritor {
  	public class Zone  : MonoBehaviour {
		public string zoneName = "Zone";
		public TerrainProto tp;
		public Material skyboxMat;
		public Light sunLight;
		public float ambientIntensity = 4;
		public Color fogColor;
		[Space(10)]
		public GameObject[] centerBuildings;
		public GameObject[] bases;
		public GameObject[] victimHomes;

		public GameObject[] buildings; //grammar bldgs, keep list of active bldg objects so completely random placement doesn't cause repeats
		public GameObject[] trees;
		public GameObject[] lamps;
		public GameObject[] centerRoadObjs;
		public GameObject[] sideRoadObjs;

		[Space(10)]
		public float treeScale = 1;
		public float treeDensity = 1;
		public float treeBillboardDistance = 500;

		[Space(10)]
		public float sideRoadObjsDist = 80;

		[Space(10)]
		public float buildingDensity = 0.5f;
		public float buildingScale = 1f;

		List<Building> buildingsPool;

		public Texture2D cliffTex;
		public Texture2D[] elevationTexs;

		private void Awake(){
			// The current skybox is only replaced when this zone has one set.
			if (skyboxMat != null) {
				RenderSettings.skybox = skyboxMat;
			}

			Instantiate (sunLight);
			RenderSettings.ambientIntensity = ambientIntensity;
			RenderSettings.fogColor = fogColor;

			buildingsPool = new List<Building> ();
			// buildingID equals the prefab's index in buildings, which getBuilding later uses to
			// create more copies of the same prefab.
			int buildingID = 0;
			foreach (var bld in buildings) {
				var building = GameObject.Instantiate (bld).GetComponent<Building>();
				building.GetComponent<Building> ().setIDnum (buildingID);
				buildingsPool.Add (building);

				building.gameObject.SetActive(false);

				buildingID++;
			}
		}
		public Building getBuilding(int idNum){
			Building found = null;
			foreach (var b in buildingsPool) {
				// Destroyed buildings compare equal to null in Unity and are skipped.
				if (b == null) { continue; }
				// A pooled building counts as free only while it has no parent. A caller that does
				// not parent the returned building may get the same object back on the next
				// request for that idNum.
				if(b.GetComponent<Building>().idNum == idNum && b.transform.parent == null) {
					found = b; break;
				}
			}
			if (found == null) {
				// idNum must be a valid index into buildings, or this line throws.
				found = GameObject.Instantiate (buildings [idNum]).GetComponent<Building>();
				found.GetComponent<Building> ().setIDnum (idNum);
				buildingsPool.Add (found);
			}
			found.gameObject.SetActive (true);
			return found;
		}
		public Building getVictimHome(int idNum){
			// idNum indexes victimHomes directly. Center buildings below work the same way with
			// centerBuildings.
			return GameObject.Instantiate (victimHomes[idNum]).GetComponent<Building> ();
		}
		public Building getCenterBuilding(int idNum){
			return GameObject.Instantiate (centerBuildings[idNum]).GetComponent<Building> ();
		}
		public void returnToPool(GameObject obj){
			obj.transform.SetParent (null);
			obj.SetActive (false);
		}
	}
}
