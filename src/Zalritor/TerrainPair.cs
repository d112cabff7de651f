/*
 * Pairs two TerrainManager tiles and blends their shared edges. Equality and hashing ignore order,
 * so (A,B) and (B,A) count as the same pair. stitch pushes both tiles' heights into their terrain
 * data, runs MapManager's terrain stitcher on them, reads the result back and then calls
 * stitchCallback. stitchSideToSide does the same through a temporary terrain that holds B's
 * heights, turned to line up with the chosen side of A.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalritor {
	public class TerrainPair {
		public TerrainManager A;
		public TerrainManager B;
		public MapManager.OnStitchComplete stitchCallback; //Callback handler in MapManager

		public TerrainPair(TerrainManager A, TerrainManager B) {
			this.A=A; this.B=B;
			// The pair is still built when a member is null; canStitch refuses it later.
			if(A==null || B==null){
				Debug.LogError("CONSTRUCTOR: NULL PAIR cannot stitch: "+A+":"+B);
			}
		}
		public override bool Equals (object obj){
			if (obj == null){
				return false;
			}

			TerrainPair tPair = obj as TerrainPair;
			if ((object)tPair == null){
				return false;
			}

			// Matches when each member of the other pair is one of this pair's members, so the
			// order of A and B does not matter.
			return ((tPair.A == A) || (tPair.A == B)) && ((tPair.B == A) || (tPair.B == B));
		}
		public bool Equals (TerrainPair terrainPair){
			return ((terrainPair.A == A) || (terrainPair.A == B)) && ((terrainPair.B == A) || (terrainPair.B == B));
		}
		public static bool operator == (TerrainPair A, TerrainPair B){
			if(ReferenceEquals(A,B))
				return true;
			// Casting to object and using ReferenceEquals avoid calling this operator again while
			// checking for null.
			if(((object)A == null) || ((object)B == null))
				return false;

			return ((A.A==B.A) || (A.A==B.B)) && ((A.B==B.A)  || (A.B==B.B));
		}
		public static bool operator != (TerrainPair A, TerrainPair B){
			return !(A==B);
		}

		public override int GetHashCode(){
			// XOR is symmetric, so swapped pairs get the same hash, which agrees with Equals.
			return A.GetHashCode() ^ B.GetHashCode();
		}
		public override string ToString() {
			return string.Format(this.A.tilePos+" <=> "+this.B.tilePos);
		}

		public bool contains(TerrainManager tm){
			return tm==A || tm==B;
		}
		/// <summary>
		/// Stitching requires both tiles to be present, both chunks to be complete and unlocked,
		/// and both buildings to be finished.
		/// </summary>
		bool canStitch(){
			if(A==null || B==null){
				return false;
			}
			if(A.chunk.locked || !A.chunk.complete)
				return false;
			if(B.chunk.locked || !B.chunk.complete)
				return false;
			if (!A.buildingCompleted || !B.buildingCompleted){
				Debug.Log("Cannot stitch because buildingCompleted is false:"+A+":"+B);
				return false;
			}
			return true;
		}
		public bool stitch(){
			if (!canStitch ()) {
				// A pair with a null member reports true as though it were done, while a pair that
				// is merely not ready reports false, so callers can tell the two cases apart.
				if (A == null || B == null) {
					Debug.Log ("NULL PAIR cannot stitch: " + A + ":" + B);
					return true;
				} else {
					return false;
				}
			}
			// Heights are written into the TerrainData before the stitcher runs on the Terrain
			// objects, then read back so the tiles' height arrays hold the stitched result.
			A.applyHeightsToTerrainData (); B.applyHeightsToTerrainData ();
			MapManager.s.terrainStitcher.StitchTerrain (new Terrain[] { A.terrain, B.terrain });
			A.applyTerrainDataToHeights (); B.applyTerrainDataToHeights ();

			if (stitchCallback != null) {
				stitchCallback (this);
			}
			return true;
		}
		public void stitchSideToSide(Vector3 sideA, Vector3 sideB){
			if (!canStitch ()) {
				return;
			}
			int heightSize = A.allHeights.GetLength(0);
			int terrainSize = A.terrainSize;

			// A temporary terrain with A's resolution and size receives B's heights, so B's edge
			// can be turned into place next to A without moving B.
			var g = new GameObject("stitch A:"+A+"  to  B:"+B+"  :  sideA= "+sideA+"  :  sideB="+sideB);
			var dt = g.AddComponent<Terrain> ();
			g.AddComponent<TerrainCollider> ();
			dt.terrainData = new TerrainData ();
			dt.terrainData.heightmapResolution = A.terrain.terrainData.heightmapResolution;
			dt.terrainData.size = A.terrain.terrainData.size;

			dt.terrainData.SetHeights(0,0,B.allHeights);

			int rotateDeg = 0;
			Vector3 rotateDir = Vector3.zero;

			Debug.Log ("TODO:(this handled in wrong place!) .. Need to establish dummy position and rotateDir in caller");
			// Each listed pair of sides sets how many steps TerrainManager.rotateTerrain turns the
			// copy and the direction from A where the copy goes. Any other pair keeps zero steps
			// and zero offset, which puts the copy on top of A. Example: sideA right and sideB
			// down give one step, with the copy one terrainSize to A's right.
			if (sideA == Vector3.right && sideB == Vector3.down) {
				rotateDeg = 1; rotateDir = Vector3.right;
			} else if (sideA == Vector3.left && sideB == Vector3.down) {
				rotateDeg = -1; rotateDir = Vector3.left;
			} else if (sideA == Vector3.forward && sideB == Vector3.left) {
				rotateDeg = -1; rotateDir = Vector3.forward;
			} else if (sideA == Vector3.right && sideB == Vector3.forward) {
				rotateDeg = -1; rotateDir = Vector3.right;
			} else if (sideA == Vector3.forward && sideB == Vector3.forward) {
				rotateDeg = 2; rotateDir = Vector3.forward;
			} else if (sideA == Vector3.back && sideB == Vector3.back) {
				rotateDeg = 2; rotateDir = Vector3.back;
			} else if (sideA == Vector3.left && sideB == Vector3.right) {
				rotateDeg = 0; rotateDir = Vector3.left;
			}

			if (rotateDeg != 0) {
				TerrainManager.rotateTerrain (dt, rotateDeg);
			}
			dt.transform.position = A.transform.position + (rotateDir * terrainSize);

			A.applyHeightsToTerrainData ();
			MapManager.s.terrainStitcher.StitchTerrain (new Terrain[] { A.terrain, dt });
			A.applyTerrainDataToHeights ();
			// Turning back by -rotateDeg restores B's orientation before the stitched heights are
			// copied into B.
			TerrainManager.rotateTerrain (dt, -rotateDeg);
			B.copyHeightsFromTerrain (dt);
			B.applyHeightsToTerrainData ();
			GameObject.Destroy(g);
			// The TerrainData is destroyed on its own line because it is a separate object from
			// the GameObject.
			GameObject.Destroy(dt.terrainData);
		}
	}
}
