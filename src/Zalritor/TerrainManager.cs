/*
 * Holds one terrain tile's heightmap as an in-memory grid of normalized heights (allHeights),
 * edits that grid, and writes it back to Unity's TerrainData. init must run first: it reads the
 * terrain's sizes and heights, allocates the per-cell grids, and finds low points on the top and
 * bottom edges that seed the road endpoints. conformTerrain raycasts down onto road and building
 * colliders to press the grid to their shape, recording solid cells and per-cell road distances.
 * paintRoadAndPlantTrees turns those distances into road texture blending and tree cells.
 * finishedPavingRoads places buildings and roadside objects, writes the heights back and runs the
 * MapMagic road generator, after which placeTrees spawns trees from the tree grid.
 */
using UnityEngine;
using System.Collections.Generic;

using MapMagic;

namespace Zalritor
{
	public class TerrainManager : MonoBehaviour {
		/// <summary>
		/// Used as both the layer and the tag of the road proxy cubes. raycastDistToRoad masks
		/// raycasts to this layer, and conformTerrain finds the cubes by this tag to destroy them.
		/// </summary>
		public string roadProxyName = "TrackWall";
		public TerrainProto tp;
		public MapMagic.Chunk chunk;
		/// <summary>
		/// Road entry points on the far edge (z = terrain depth) and near edge (z = 0), in
		/// terrain-local units; init copies them from lowestTopPoint and lowestBottomPoint.
		/// </summary>
		public Vector3 topRoadPos = Vector3.zero, bottomRoadPos = Vector3.zero;
		public Terrain terrain; 
		UnityEngine.TerrainCollider tc;
		UnityEngine.TerrainData td;
		[HideInInspector] public int paveDir = 0;
		/// <summary>
		/// Heightmap cells per world unit, computed as (resolution − 1) / width. A resolution of
		/// 513 on a 512-unit terrain gives 1, and 257 on 512 gives 0.5. Local world coordinates are
		/// multiplied by it to get grid indices, and grid indices are divided by it to get
		/// coordinates back.
		/// </summary>
		[HideInInspector] public float tratio = 1;
		/// <summary>
		/// One entry per MapNode.ConnectionDirs direction; init fills every entry with
		/// RoadPave.notAssigned.
		/// </summary>
		public float[] edgeBankingAngles;
		public int buildQueue = 0;
		[HideInInspector] public int terrainSize = 0;
		[HideInInspector] public bool hasPavedRoads = false;
		[HideInInspector] public bool isBusyBuilding = false;
		[HideInInspector] public bool containsRoad = false;
		float splatTileSize = 64;
		[HideInInspector] public List<GameObject> waitingForterrains;
		/// <summary>
		/// Filled by queueConstructBuilding; placeBuildings and finishedPavingRoads build each
		/// entry and then replace the list with an empty one.
		/// </summary>
		List<MapBuilding> queueConstructBuildings;
		Transform tf;
		GameObject dbSphere;
		
		[HideInInspector] public float maxHeight;
		float[,] heights, sampleHeights;
		bool terrainMatIsATS;

		/// <summary>
		/// Normalized 0..1 heights in Unity's GetHeights layout, with the row as z and the column
		/// as x, so most lookups here read allHeights[z, x]. Edits stay in memory until
		/// applyHeightsToTerrainData writes them.
		/// </summary>
		[HideInInspector] public float[,] allHeights;
		/// <summary>
		/// Cells recorded by conformTerrain when recordSolidHeights is set, stored as (row,
		/// normalized height, column). applySolidHeights stamps them back into allHeights.
		/// </summary>
		[HideInInspector] public List<Vector3> solidHeights;
		/// <summary>
		/// True for cells shaped by a collider with recordSolidHeights; paintRoadAndPlantTrees
		/// plants no trees there.
		/// </summary>
		[HideInInspector] public bool[,] conformedPoints;
		/// <summary>
		/// Indexed [x, z], the opposite order to allHeights. Each cell holds the distance from its
		/// spline hit point to the nearest proxy cube, capped at half the soft shoulder width, or a
		/// fixed 10 without proxy raycasting. Cells no ray hit stay 0, and paintRoadAndPlantTrees
		/// treats 0 as away from the road.
		/// </summary>
		[HideInInspector] public float[,] distancesToRoad;
		/// <summary>
		/// Indexed [x, z]. A value of 0 means no tree; any other value is 1 + an index into
		/// tp.zone.trees.
		/// </summary>
		[HideInInspector] public int[,] treeGrid;
		/// <summary>
		/// Objects that applySetMeOnGroundObjs snaps onto the grid surface.
		/// </summary>
		List<GameObject> setMeOnGroundObjs;
		int cPushNum;
		

		Texture2D splat;
		public TilePos tilePos;
		Transform markerTF;
		/// <summary>
		/// Heightmap resolution, which is the side length of allHeights and of the other per-cell
		/// grids.
		/// </summary>
		int hres, hresMinus1;
		[HideInInspector] public bool buildingCompleted;
		[HideInInspector] public GameObject roadObj;
		public MapManager mapManager;
		/// <summary>
		/// Margin, in grid cells, kept from the tile edges when searching for low edge points; it
		/// is also the width of the averaging window.
		/// </summary>
		int safeDist = 32;
		public Vector3 lowestTopPoint;
		public Vector3 lowestBottomPoint;
		/// <summary>
		/// Recomputed from ProcRoad on every conformTerrain call; paintRoadAndPlantTrees uses
		/// whatever values the last call left.
		/// </summary>
		int softShoulderWidth, halfSoftShoulderWidth;

		void OnDestroy() {
			cleanUp();
		}

		/// <summary>
		/// Destroys the marker object, stops running coroutines such as push, and removes every
		/// BezierSpline component on the terrain object.
		/// </summary>
		void cleanUp() {
			if (markerTF != null)
				Destroy(markerTF.gameObject);
			StopAllCoroutines();
			BezierSpline[] bezSplines = terrain.gameObject.GetComponents<BezierSpline>();
			foreach (BezierSpline bspline in bezSplines)
				Destroy(bspline);
		}

		/// <summary>
		/// Must run before the height, grid and placement methods, because it sets tratio, hres,
		/// allHeights and the per-cell arrays they rely on.
		/// </summary>
		public void init(Terrain terrain, Chunk chunk) {
			edgeBankingAngles = new float[MapNode.ConnectionDirs.Length];
			for (int i = 0; i < edgeBankingAngles.Length; i++)
				edgeBankingAngles[i] = RoadPave.notAssigned;
			
			this.chunk = chunk;
			this.terrain = terrain;
			tf = transform;
			mapManager = MapManager.s;

			// The tile's grid position is derived from this transform and is used for neighbor
			// lookups and planet-face checks.
			tilePos = mapManager.getTilePosFor(tf);
			// In edit mode the terrain stays on visible layers; otherwise it starts on the
			// Invisible layer.
			setVisible(mapManager.inEditMode);

			// A scratch transform that the placement methods move and turn along the spline to
			// compute offsets.
			markerTF = new GameObject("TerrainManager_markerTF").transform;
			waitingForterrains = new List<GameObject>();
			solidHeights = new List<Vector3>();
			setMeOnGroundObjs = new List<GameObject>();
			queueConstructBuildings = new List<MapBuilding>();

			td = terrain.terrainData;
			terrainSize = (int)td.size.x;
			maxHeight = td.size.y;
			tratio = ((float)td.heightmapResolution - 1) / (float)terrainSize;
			hres = td.heightmapResolution;
			hresMinus1 = hres - 1;
			distancesToRoad = new float[hres, hres];
			conformedPoints = new bool[hres, hres];
			// Heights have to be loaded before the edge searches below, because those searches
			// read allHeights.
			applyTerrainDataToHeights();
			lowestTopPoint = getLowestTopPoint();
			lowestBottomPoint = getLowestBottomPoint();
			topRoadPos = lowestTopPoint;
			bottomRoadPos = lowestBottomPoint;
			
			// The first zone becomes the default zone. With no zones, tp stays unset.
			if (mapManager.zones.Length > 0) {
				tp = new TerrainProto();
				tp.zone = mapManager.zones[0];
			}
		}
		
		void setAllOtherterrains(bool b) {
			foreach (TerrainManager tm in mapManager.terrains.Values) {
				if (tm != this)
					tm.gameObject.SetActive(b);
			}
		}
		
		
		
		public void queueConstructBuilding(MapBuilding building) {
			queueConstructBuildings.Add(building);
		}



		
		/// <summary>
		/// Each stored point's x is the row and its z is the column, so this restores the exact
		/// cells conformTerrain wrote. Both indices are truncated casts.
		/// </summary>
		public void applySolidHeights(bool alsoUpdateTerrain = false) {		
			foreach (Vector3 heightPoint in solidHeights) {
				allHeights[(int)heightPoint.x, (int)heightPoint.z] = heightPoint.y;
			}
			if (alsoUpdateTerrain)
				applyHeightsToTerrainData();
		}
		
		/// <summary>
		/// Fades each cell toward 0 by its radial distance from the grid centre, scaled so the edge
		/// midpoints reach 1 and the corners reach about 1.41, where Lerp clamps to 0. For example,
		/// a cell at the centre is unchanged, a cell halfway to an edge midpoint is halved, and
		/// corner cells become 0.
		/// </summary>
		void relaxEdges(float influence, float forceDown=0) {
			int heighGridz = allHeights.GetLength(0);
			for (int offsetY = 0; offsetY < heighGridz; offsetY++) {
				for (int offsetX = 0; offsetX < heighGridz; offsetX++) {
					float distFromCenter = 2 * new Vector2(Mathf.Abs(offsetY - (heighGridz / 2f)), Mathf.Abs(offsetX - (heighGridz / 2f))).magnitude / heighGridz;
					allHeights[offsetX, offsetY] = Mathf.Lerp(allHeights[offsetX, offsetY], 0f, distFromCenter);
				}
			}
		}
		
		/// <summary>
		/// Replaces every cell, without blending, with the alpha of the nearest brush pixel at
		/// (offsetY·ratio, offsetX·ratio). A 1024-pixel brush on a 513-cell grid steps about 2
		/// pixels per cell.
		/// </summary>
		public void applyHeightBrush(Texture2D hBrush, float influence, bool normalize) {
			int gridSize = allHeights.GetLength(0);
			float hRatio = (float)hBrush.width / gridSize;
			for (int offsetY = 0; offsetY < gridSize; offsetY++) {
				for (int offsetX = 0; offsetX < gridSize; offsetX++) {
					allHeights[offsetX, offsetY] = hBrush.GetPixel((int)(offsetY * hRatio), (int)(offsetX * hRatio)).a;
				}
			}
			if (normalize) {
				print("normalize");
				normalizeHeights();
			}
		}

		/// <summary>
		/// Makes two passes, the first finding the min and max and the second rescaling to 0..1.
		/// For example, with heights from 0.2 to 0.6, th = 2.5, so 0.4 becomes 0.5.
		/// </summary>
		public void normalizeHeights() {
			float maxVal = 0;
			float minVal = 999999;
			for (int z = 0; z < allHeights.GetLength(0); z++) {
				for (int x = 0; x < allHeights.GetLength(1); x++) {
					if (allHeights[x, z] > maxVal)
  	 					maxVal = allHeights[x, z];
  	 				if (allHeights[x, z] < minVal)
  	 					minVal = allHeights[x, z];
				}
			}
			float th = 1f/ (maxVal - minVal);
			for (int z = 0; z < allHeights.GetLength(0); z++) {
				for (int x = 0; x < allHeights.GetLength(1); x++) {
					allHeights[x, z] = (allHeights[x, z] - minVal) * th;
				}
			}
		}
		
		/// <summary>
		/// Writes the whole grid starting at heightmap origin (0, 0). A locked or incomplete chunk
		/// is only logged, and the write still happens.
		/// </summary>
		public void applyHeightsToTerrainData() {
			if (chunk != null) {
				if (chunk.locked || !chunk.complete) {
					Debug.LogError("OOPS: chunk is locked: " + tilePos.v().ToString());
				}
			}
			terrain.terrainData.SetHeights(0, 0, allHeights);
		}

		/// <summary>
		/// Reads the full heightmap into allHeights, replacing any unsaved edits. The chunk check
		/// only logs.
		/// </summary>
		public void applyTerrainDataToHeights() {
			if (chunk != null) {
				if (chunk.locked || !chunk.complete) {
					Debug.LogError("OOPS: chunk is locked: " + tilePos.v().ToString());
				}
			}
			allHeights = terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapResolution, terrain.terrainData.heightmapResolution);
		}

		
		/// <summary>
		/// Converts to terrain-local coordinates, scales by tratio and truncates to a cell. With
		/// tratio 1 and the tile at x = 512, world (600, y, 100) reads allHeights[100, 88] ×
		/// maxHeight. Points outside the grid return 0 rather than throwing.
		/// </summary>
		public float getHeightAt(Vector3 worldPos) {
			worldPos -= tf.position;
			int x = (int)(worldPos.x * tratio);
			int y = (int)(worldPos.z * tratio);
			if (x < 0 || y < 0 || x >= allHeights.GetLength(0) || y >= allHeights.GetLength(1))
				return 0f;
			return allHeights[y, x] * maxHeight;
		}
		
		/// <summary>
		/// Snaps x and z down to the nearest lower grid sample and takes y from the grid, returning
		/// a world position. Outside the grid, the input is returned unchanged.
		/// </summary>
		public Vector3 getClosestGroundPosAt(Vector3 worldPos) {
			worldPos -= tf.position;
			int x = (int)(worldPos.x * tratio);
			int y = (int)(worldPos.z * tratio);
			if (x < 0 || y < 0 || x >= allHeights.GetLength(0) || y >= allHeights.GetLength(1))
				return tf.position + worldPos;
			return tf.position + new Vector3(x / tratio, allHeights[y, x] * maxHeight, y / tratio);
		}
		
		/// <summary>
		/// Skips a 4-cell border and returns a terrain-local position, not offset by the transform.
		/// The strict &gt; comparison keeps the first maximum, and leaves the result at zero if
		/// every height is 0.
		/// </summary>
		public Vector3 getHighestPos() {
			float heighestPoint = 0f;
			Vector3 highestPos = Vector3.zero;
			for (int x = 4; x < hres - 4; x++) {
				for (int y = 4; y < hres - 4; y++) {
					float tHeight = allHeights[y, x];
					if (tHeight > heighestPoint) {
						heighestPoint = tHeight;
						highestPos = new Vector3(x / tratio, tHeight * td.size.y, y / tratio);
					}
				}
			}
			return highestPos;
		}

		/// <summary>
		/// Scans row hres − safeDist, near the far z edge, between the side margins, and keeps the
		/// first lowest column. It then replaces the height with the average of safeDist cells
		/// starting half a window before that column. With hres 513, safeDist 32, tratio 1 and the
		/// lowest cell at column 200, columns 184..215 are averaged, and z is set to the terrain
		/// depth.
		/// </summary>
		Vector3 getLowestTopPoint() {
			float lowestHeight = 999999;
			Vector3 lowPos = Vector3.zero;
			int x = hres - safeDist;
			for (int y = safeDist; y < hres - safeDist; y++) {
				float tHeight = allHeights[x, y];
				if (tHeight < lowestHeight) {
					lowestHeight = tHeight;
					lowPos = new Vector3(y / tratio, tHeight * td.size.y, td.size.z);
				}
			}
			float aveHeight = 0f;
			int aveMid = Mathf.FloorToInt(lowPos.x * tratio - safeDist/2);
			for (int y = aveMid; y < aveMid + safeDist; y++) {
				aveHeight += allHeights[x, y];
			}
			aveHeight /= safeDist;
			lowPos.y = aveHeight * td.size.y;
			return lowPos;
		}

		/// <summary>
		/// Same search as getLowestTopPoint, but along row safeDist near the z = 0 edge, so the
		/// returned z is 0.
		/// </summary>
		Vector3 getLowestBottomPoint() {
			float lowestHeight = 999999;
			int x = safeDist;
			Vector3 lowPos = Vector3.zero;
			for (int y = safeDist; y < hres - safeDist; y++) {
				float tHeight = allHeights[safeDist, y];
				if (tHeight < lowestHeight) {
					lowestHeight = tHeight;
					lowPos = new Vector3(y / tratio, tHeight * td.size.y, 0);
				}
			}
			float aveHeight = 0f;
			int aveMid = Mathf.FloorToInt(lowPos.x * tratio - safeDist/2);
			for (int y = aveMid; y < aveMid + safeDist; y++) {
				aveHeight += allHeights[x, y];
			}
			aveHeight /= safeDist;
			lowPos.y = aveHeight * td.size.y;
			return lowPos;
		}
		
		/// <summary>
		/// Reads hres × hres samples, so t must have at least this terrain's heightmap resolution.
		/// </summary>
		public void copyHeightsFromTerrain(Terrain t) {
			allHeights = t.terrainData.GetHeights(0, 0, hres, hres);
		}
		
		public void rotate90(int direction) {
			allHeights = getRotatedHeights(allHeights, direction);
		}
		
		/// <summary>
		/// Rotates the terrain's stored heights directly; this terrain manager's allHeights is not
		/// involved.
		/// </summary>
		public static void rotateTerrain(Terrain t, int direction) {		// -1 for left 1 for right
			int hres = t.terrainData.heightmapResolution;
			
			t.terrainData.SetHeights(0, 0, getRotatedHeights(t.terrainData.GetHeights(0, 0, hres, hres), direction));
		}
		
		/// <summary>
		/// Expects a square grid. The result starts as a clone, so any other direction value
		/// returns an unchanged copy. For direction 1, [x, z] moves to [n−1−z, x], so on a 3×3 grid
		/// [0,0] lands at [2,0]. For −1, [x, z] moves to [z, n−1−x], so [0,0] lands at [0,2]. For
		/// ±2, each cell takes the value from the point-mirrored cell, which is a 180° turn.
		/// </summary>
		static float[,] getRotatedHeights(float[,] heights, int direction) {	// 1 for right
			int pixelH = heights.GetLength(0);
			
			float [,] newHeights = heights.Clone() as float[,];
			if (direction == 1) {
				for (int z = 0; z < pixelH; z++) {
					for (int x = 0; x < pixelH; x++) {
						newHeights[pixelH - z - 1, x] = heights[x, z];
					}
				}
				
			} else if (direction == -1) {
				for (int z = 0; z < pixelH; z++) {
					for (int x = 0; x < pixelH; x++) {
						newHeights[z, pixelH - x - 1] = heights[x, z];
					}
				}
			} else if (direction == 2 || direction == -2) {		// flip 180
				for (int z = 0; z < pixelH; z++) {
					for (int x = 0; x < pixelH; x++) {
						newHeights[pixelH - z - 1, x] = heights[z, pixelH - x - 1];
					}
				}
			}
			
			
			return newHeights;
		}


		/// <summary>
		/// The primitive cube carries a BoxCollider, so raycasts on the proxy layer hit it even
		/// though its renderer is off.
		/// </summary>
		public GameObject getRoadProxyCube(Vector3 pos) {
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
			go.transform.position = pos;
			go.layer = LayerMask.NameToLayer(roadProxyName);
			go.tag = roadProxyName;
			go.name = "Road Proxy Cube";
			go.GetComponent<Renderer>().enabled = false;

			return go;
		}
		

		/// <summary>
		/// Passes a null spline, so distances come from the collider's bounds rather than proxy
		/// cubes. Calls such as conformTerrain(col, true) bind here, because a bool cannot convert
		/// to BezierSpline.
		/// </summary>
		public void conformTerrain(Collider col, bool recordSolidHeights = false, bool applySoftShoulderBlend = false) {
			conformTerrain(col, null, recordSolidHeights, applySoftShoulderBlend);
		}
		
		
		/// <summary>
		/// Casts one ray per heightmap sample down onto col only. Each hit replaces the cell's
		/// height, optionally blended toward the old height by distance through the
		/// softShoulderBlend curve. The collider must be active in the hierarchy, and it is left
		/// disabled afterwards.
		/// </summary>
		public void conformTerrain(Collider col, BezierSpline _spline = null, bool recordSolidHeights = false, bool applySoftShoulderBlend = false, bool recordTexturePoints = false) {
			bool debugMode = mapManager.logBenchmarks;

			if (debugMode) {
				db.benchStart();
			}

			if (!col.gameObject.activeInHierarchy) {
				Debug.LogError("OOPS! " + col.gameObject.name + " is disabled!  (ABORT confromTerrain)");
				return;
			}
			// The collider is forced enabled, because a disabled collider is not hit by
			// Collider.Raycast. Its layer is reset to Default.
			if (!col.enabled || col.gameObject.layer != 0) {
				col.enabled = true;
				col.gameObject.layer = LayerMask.NameToLayer("Default");
			}
			
			Vector3 tpos = terrain.transform.position;		// minus the terrain pos from our ray origin from here on
			RaycastHit hit;
			Vector3 origin;
			Ray ray;

			ProcRoad pr = MapManager.s.procRoad;
			// For example, a road width of 10 with a coefficient of 3 gives a 30-unit shoulder,
			// and half of that is 15.
			softShoulderWidth = (int)(pr.width * pr.softShoulderWidthCoef);
			halfSoftShoulderWidth = softShoulderWidth / 2;
			Vector3 roadPos = Vector3.zero;
			float distToRoad = 0;

			// Lays one cube per roadProxyCastingPrecision step along the spline, so a step of 0.01
			// makes 100 cubes. Each cube is 5 wide and 1000 tall, faces the next point, is 1 unit
			// longer than the gap so neighbors overlap, and keeps only its yaw.
			if (pr.useExperimentalRoadProxyRaycasting && _spline != null) {
				// lay down proxy collider cubes for raycasting
				float interval = 0;
				while (interval < 1) {
					GameObject go = getRoadProxyCube(_spline.GetPoint(interval));
					Vector3 cubeNextPoint = _spline.GetPoint(interval + pr.roadProxyCastingPrecision);
					go.transform.LookAt(cubeNextPoint);

					Vector3 tempScale = new Vector3(5, 1000, 5);
					tempScale.z = Vector3.Distance(go.transform.position, cubeNextPoint) + 1;

					go.transform.localScale = tempScale;
					go.transform.localEulerAngles = new Vector3(0f, go.transform.localEulerAngles.y, 0f);

					interval += pr.roadProxyCastingPrecision;
				}
			}


			// RAYCASTING
			for(int z = 0; z < hres; z++) {
				for(int x = 0; x < hres; x++) {
						hit = new RaycastHit();
						// Each ray starts at twice the terrain's height above the sample, which is
						// above any point the heightmap can hold.
						origin = tpos + new Vector3(x / tratio, td.size.y * 2, z / tratio);
						ray = new Ray(origin, Vector3.down);

						if (col.Raycast(ray, out hit, Mathf.Infinity)) {
							Vector3 hitPoint = hit.point;
							// The hit point is converted to terrain-local y and divided by the
							// terrain height to match allHeights' 0..1 range.
							float height = transform.InverseTransformPoint(hitPoint).y / td.size.y;
							float lerper = 0f;

							if (_spline != null) {
								if (pr.useExperimentalRoadProxyRaycasting)
									distToRoad = getShortestDistToRoad(hitPoint, halfSoftShoulderWidth);
								else 
									distToRoad = 10;
								// For example, a distance of 7.5 with a half shoulder of 15 gives
								// 0.5.
								lerper = distToRoad / halfSoftShoulderWidth;
								distancesToRoad[x,z] = distToRoad;
							} else {
								// if this is a regular collider, not spline
								roadPos = col.transform.position;
								// Uses Chebyshev distance from the collider centre over its x
								// half-extent. A hit 3 units off in x and 5 in z, with an extent
								// of 10, gives 0.5.
								float colRange = col.bounds.extents.x;
								distToRoad = Mathf.Max(Mathf.Abs(hitPoint.x - roadPos.x), Mathf.Abs(hitPoint.z - roadPos.z));
								lerper = distToRoad / colRange;
							}
							

							// A curve output of 0 keeps the collider height, and 1 keeps the
							// existing terrain height.
							if (applySoftShoulderBlend) {
								lerper = pr.softShoulderBlend.Evaluate(lerper);
								height = Mathf.Lerp(height, allHeights[z,x], lerper);
							}

							allHeights[z,x] = height;

							if (recordSolidHeights) {
								// Stored as (row, height, column) so that applySolidHeights writes
								// back to the same cell.
								solidHeights.Add(new Vector3(z, height, x));
								conformedPoints[z,x] = true;
							}
						}

				}
			}

			if (pr.useExperimentalRoadProxyRaycasting) {
				// destroy proxy col cubes
				GameObject[] cubes = GameObject.FindGameObjectsWithTag(roadProxyName);
				foreach (GameObject go in cubes) {
					Destroy(go);
				}
			}

			// The collider is disabled in both modes. Debug mode additionally gives it a
			// MeshRenderer with the debug material if it has none.
			if (!ProcRoad.s.debugMode) {
				col.enabled = false;
			} else {
				col.enabled = false;
				MeshRenderer mr = col.gameObject.GetComponent<MeshRenderer>();
				if (mr == null) {
					mr = col.gameObject.AddComponent<MeshRenderer>();
					mr.material = MapManager.s.procRoad.debugMat;
				}
			}

			if (debugMode)
				db.benchStop("conformTerrain " + col.name);
		}


		/// <summary>
		/// Casts four axis-aligned rays of up to 256 units each against the proxy layer and returns
		/// the smallest, capped at maxDist. With hits at 4 (right) and 9 (forward) and a cap of 15,
		/// the result is 4. With no hits, the result is 15.
		/// </summary>
		float getShortestDistToRoad(Vector3 pos, float maxDist = 512) {
			float smallestDist = maxDist;
			float tempDist = raycastDistToRoad(pos, Vector3.right, 256);
			if (smallestDist > tempDist)
				smallestDist = tempDist;
			tempDist = raycastDistToRoad(pos, Vector3.left, 256);
			if (smallestDist > tempDist)
				smallestDist = tempDist;
			tempDist = raycastDistToRoad(pos, Vector3.forward, 256);
			if (smallestDist > tempDist)
				smallestDist = tempDist;
			tempDist = raycastDistToRoad(pos, Vector3.back, 256);
			if (smallestDist > tempDist)
				smallestDist = tempDist;

			return smallestDist;
		}


		float raycastDistToRoad (Vector3 rayPos, Vector3 dir, float maxDist = 256) {
			Ray ray = new Ray(rayPos, dir);
			RaycastHit hit;
			hit = new RaycastHit();
			// The mask includes only the proxy layer, so terrain and buildings do not block these
			// rays. A miss returns maxDist.
			int layerMask = 1 << LayerMask.NameToLayer(roadProxyName);
			if (Physics.Raycast(ray, out hit, maxDist, layerMask)) {
				return hit.distance;
			} else {
				return maxDist;
			}
		}


		/// <summary>
		/// The last alphamap layer receives the road blend, driven by distancesToRoad from earlier
		/// conformTerrain calls. Loop indices run over heightmap cells, so the alphamap must be at
		/// least that size.
		/// </summary>
		public void paintRoadAndPlantTrees() {
			print("paintRoadTexture");
			
			BezierSpline bSpline = GetComponent<BezierSpline>();
			Terrain t = terrain;
			
			float[,,] splatmapData = td.GetAlphamaps(0, 0, td.alphamapWidth, td.alphamapHeight);
			int lastSplat = td.alphamapLayers - 1;
			
			treeGrid = new int[td.heightmapResolution, td.heightmapResolution];
			for (int y = 0; y < hresMinus1; y++) {

				for (int x = 0; x < hresMinus1; x++) {

					// For example, a distance of 7 with a 20-unit shoulder gives 7 / 14 = 0.5
					// before the roadTextureBlend curve.
					float lerper = distancesToRoad[x,y] / ((float)softShoulderWidth * 0.7f);
					if (lerper > 0) {
						float lerped = ProcRoad.s.roadTextureBlend.Evaluate(lerper);
						if (lerped > 0) {
							// paint road texture at, with blend
							float remainingBlend = lerped;

							// search current layer textures
							for(int i = 0; i < td.alphamapLayers; i++) {
								// The test does not depend on i, so a cell whose road layer
								// already exceeds 0.1 is skipped on the first pass.
								if (splatmapData[y,x, lastSplat] > 0.1f)
									break;
								
								// Earlier layers are reduced, in order, by a combined total of up
								// to lerped, and the last layer is set to lerped. With lerped 0.6
								// and layers [0.5, 0.5, 0], layer 0 drops to 0, layer 1 drops to
								// 0.4 and the last becomes 0.6, which still sums to 1.
								if (i == lastSplat)			// add on lastSplat
									splatmapData[y,x,i] = lerped;
								else {						// increase last splat,
									// by removing from other splats
									
									// If it has another texture at this point
									if (splatmapData[y,x,i] > 0 && remainingBlend > 0) {
										
										float subtractVal = Mathf.Clamp(remainingBlend, 0, splatmapData[y,x,i]);
										splatmapData[y,x,i] -= subtractVal;	// Subtract blend value
										remainingBlend -= subtractVal;		// Update remainingBlend
									}
								}
							}
						}
					} else if (allHeights[y,x] > Game.s.waterY / maxHeight && conformedPoints[y,x] == false) {
						// plant a tree grove!					
						treeGrid[x,y] = 1 + Random.Range(0, tp.zone.trees.Length);	// so we can have up to tp.zone.trees.Length different tree species...
					}
				} 
			}
			
			//Assign a new Alpha map
			t.terrainData.SetAlphamaps(0, 0, splatmapData);
		}


		/// <summary>
		/// Sets layer splatNum to 1 and every other layer to 0 over an alphamapResolution square,
		/// making one texture cover the whole terrain.
		/// </summary>
		public static void fillPaintSplat(Terrain t, int splatNum) {
			TerrainData td = t.terrainData;
			float[,,] splatmapData = td.GetAlphamaps(0, 0, td.alphamapWidth, td.alphamapHeight);

			for (int z = 0; z < td.alphamapResolution; z++)
				for (int x = 0; x < td.alphamapResolution; x++)
					for (int i = 0; i < td.alphamapLayers; i++)
						if (i == splatNum) {
							splatmapData[x, z, splatNum] = 1;
						} else {
							splatmapData[x, z, i] = 0;
						}

			//Assign a new Alpha map
			td.SetAlphamaps(0, 0, splatmapData);
		}


		/// <summary>
		/// Puts the terrain on the Ground or Invisible layer and its children on Default or
		/// Invisible. roadObj is skipped in the layer loop, and its renderer is toggled instead.
		/// setToLayer reaches only one level of children.
		/// </summary>
		public void setVisible(bool _bool) {
			if (_bool) 
				terrain.gameObject.layer = LayerMask.NameToLayer("Ground");
			else 
				terrain.gameObject.layer = LayerMask.NameToLayer("Invisible");

			for (int i = 0; i < tf.childCount; i++) {
				Transform tfChild = terrain.transform.GetChild(i);
				if (roadObj != null && tfChild == roadObj.transform)
						continue;
				
				if (_bool)
					setToLayer(tfChild.gameObject, "Default");
				else
					setToLayer(tfChild.gameObject, "Invisible");
			}	

			if (roadObj != null)
				roadObj.GetComponent<Renderer>().enabled = _bool;
		}



		/// <summary>
		/// Queues a stitch pair with each existing tile in the surrounding 3×3 block, excluding
		/// this tile. The stitching itself is done by MapManager.
		/// </summary>
		public void stitchTerrainWithNeighbors() {
			// see if any neighbors are not null
			for (int xx = tilePos.x - 1; xx <= tilePos.x + 1; xx++) {
				for (int zz = tilePos.z - 1; zz <= tilePos.z + 1; zz++) {
					// loop through the 8 neighboring mTiles
					TilePos newTilePos = new TilePos(xx, zz);
					
					if (newTilePos.v() != tilePos.v()) {
						TerrainManager neighboringTerrainManager = mapManager.getTerrainManagerAtTilePos(newTilePos);

						if (neighboringTerrainManager != null) {
							mapManager.queueTerrainPairToStitch(new TerrainPair(this, neighboringTerrainManager));
						}
					}
				}
			}
		}


		/// <summary>
		/// Coroutine: after the frame ends it raises an area × area block whose corner is at pos by
		/// force world units. With force 2 and maxHeight 200, each sample gains 0.01. It writes
		/// straight to TerrainData, not allHeights. An out-of-range read throws, which is caught,
		/// and the coroutine ends without changes.
		/// </summary>
		public System.Collections.IEnumerator push(Vector3 pos, float force, int area) {
			yield return new WaitForEndOfFrame();

			pos -= tf.position;
			pos *= tratio;
			area = (int)(area * tratio);
			try {
				heights = td.GetHeights((int)pos.x, (int)pos.z, area, area);
			} catch {
				// if we're in the editor, log the warning
				if (Application.isEditor) 
					print("WARNING: TerrainDeform out-of-bounds: " + pos);
				cPushNum = 0;
				yield break;
			}

			for (int hx = 0; hx < heights.GetLength(0); hx++) {
				for (int hy = 0; hy < heights.GetLength(1); hy++) {
					heights[hx, hy] += force / maxHeight;
				}
			}
			td.SetHeights((int)pos.x, (int)pos.z, heights);
		}


		/// <summary>
		/// Non-city tiles place victim homes (density 0.1, spline offset 0.05), then standard
		/// buildings, then an optional centre building and roadside objects. City tiles build the
		/// queued buildings. Heights are written before the road generator runs so the road follows
		/// the modified ground.
		/// </summary>
		public void finishedPavingRoads() {
			MapMagic.RoadGenerator rGen;
			if (mapManager.buildingsEnabled && mapManager.roadType != RoadType.City) { 
				BezierSpline spline = GetComponent<BezierSpline>();
				
				placeBuildings(spline, tp.zone.victimHomes, 0.1f, BuildingType.VictimHome, 0.05f);		
				placeBuildings(spline, tp.zone.buildings, tp.zone.buildingDensity, BuildingType.Standard);
				if (tp.zone.centerBuildings.Length > 0)
					placeCenterBuilding(0, tf.position + Vector3.one * terrainSize / 2);
			
				placeSideRoadObjs(spline);
			} else if (mapManager.buildingsEnabled) {		// the city's buildings, queued beside its roads
				foreach (MapBuilding mb in queueConstructBuildings)
					addMapBuilding(mb.pos, mb.lookAtPos, mb.idNum, BuildingType.Standard);
				queueConstructBuildings = new List<MapBuilding>();
			}
			
			applyHeightsToTerrainData();
			hasPavedRoads = true;
			isBusyBuilding = false;

			// now generate the road after heights have been modified
			rGen = MapMagic.MapMagic.instance.gens.GetGenerator<RoadGenerator>();
			if (rGen != null) {
				rGen.Generate (chunk, null);
				chunk.start = true;
			}
				
		}



		/// <summary>
		/// Building components are handed back to the zone pool before the transform's children are
		/// removed.
		/// </summary>
		public void removeChildren () {
			Building[] buildings = transform.GetComponentsInChildren<Building>();
			foreach (Building b in buildings)
				tp.zone.returnToPool(b.gameObject);

			transform.RemoveChildren();
		}


		private void placeSideRoadObjs(BezierSpline spline) {
			if (tp.zone.sideRoadObjs.Length == 0) return;
			
			// For example, a 512-unit tile with density 0.5 gives (int)(512 × 0.5 × 0.05) = 12
			// objects, evenly spaced along the spline.
			int buildingNums = (int)(terrainSize * tp.zone.buildingDensity * 0.05f);
			for (int i = 0; i < buildingNums; i++) {
				float alpha = (float)i / (float)buildingNums;
				
				if (Mathf.Abs(spline.GetVelocity(alpha).normalized.y) > 0.04f)	continue;	// too steep
				if (Mathf.Abs(spline.GetAtan(alpha)) > 0.04f)	continue;					// too curvy
				
				markerTF.position = spline.GetPoint(alpha);
				markerTF.LookAt(markerTF.position + spline.GetDirection(alpha));
				
				int idNum = Random.Range(0, tp.zone.sideRoadObjs.Length);
				GameObject sideRoadObj = Instantiate(tp.zone.sideRoadObjs[idNum]) as GameObject;
				Vector3 prevEulers = sideRoadObj.transform.localRotation.eulerAngles;
				sideRoadObj.transform.parent = mapManager.worldTF;
				sideRoadObj.transform.position = markerTF.position;
				sideRoadObj.transform.rotation = markerTF.rotation;
				float sideRoadDist = tp.zone.sideRoadObjsDist;
				// Even indices go to the road's left (negative local x), and odd indices go to the
				// right.
				if (i % 2 == 0) {
					sideRoadDist = -sideRoadDist;	
					alpha = (float)i / (float)buildingNums;
				}
				sideRoadObj.transform.Translate(sideRoadDist, 0, 0);
				float newScale = sideRoadObj.transform.localScale.x * tp.zone.buildingScale;
				sideRoadObj.transform.localScale = new Vector3(newScale, newScale, newScale);
				sideRoadObj.transform.localRotation = Quaternion.Euler(0, markerTF.localRotation.eulerAngles.y, 0);
				// The prefab's own rotation is applied on top of the road's yaw.
				sideRoadObj.transform.Rotate(prevEulers);
				setMeOnGroundObjs.Add(sideRoadObj);
			}
		}



		void placeCenterBuilding(int idNum, Vector3 terrainPos) {
			// 1. get center terrain position	(because road already centers it up)
			// 2. create MapBuilding at center
			terrainPos.y = getHeightAt(terrainPos);
			addMapBuilding(terrainPos, null, 0, BuildingType.CenterTerrain);
		}

		/// <summary>
		/// Walks buildingNums evenly spaced spline points, skipping those outside 0.05..0.95 or on
		/// steep or curving stretches. Each accepted point puts a random prefab at a side offset,
		/// facing the road point. With terrainSize 512 and density 0.1, (int)2.56 gives 2
		/// candidates, at alphas 0.05 and 0.55.
		/// </summary>
		void placeBuildings(BezierSpline spline, GameObject[] buildings, float buildingDensity, BuildingType buildingType, float offset = 0)
		{
			if (buildings.Length == 0) return;

			int buildingNums = (int)(terrainSize * buildingDensity * 0.05f);
			for (int i = 0; i < buildingNums; i++) {
				float alpha = offset + (float)i / (float)buildingNums;
				if (alpha < 0.05f || alpha > 0.95f) continue;
				if (Mathf.Abs(spline.GetVelocity(alpha).normalized.y) > 0.3f) {
					print(Mathf.Abs(spline.GetVelocity(alpha).normalized.y) + ": ROAD TOO STEEP!");
					continue;	// too steep
				}
				if (Mathf.Abs(spline.GetAtan(alpha)) > 0.01f) {
					print(Mathf.Abs(spline.GetAtan(alpha)) + ": ROAD TOO CURVY");
					continue;	// too curvy
				}
				
				markerTF.position = spline.GetPoint(alpha);
				Vector3 goalPos = markerTF.position;
				markerTF.LookAt(markerTF.position + spline.GetDirection(alpha));
				
				int idNum = Random.Range(0, buildings.Length);
				Building b = buildings[idNum].GetComponent<Building>();
				
				// The offset is the prefab's distFromRoad plus a random extra of up to 30% of it.
				float sideRoadDist = b.distFromRoad + Random.Range(0, b.distFromRoad * 0.3f);
				
				if (i % 2 == 0) {
					sideRoadDist = -sideRoadDist;	
					alpha = (float)(i-1) / (float)buildingNums;
				}
				markerTF.Translate(sideRoadDist, 0, 0);
				Vector3 terrainPos = markerTF.localPosition;
				terrainPos.y = getHeightAt(terrainPos);
								
				// sometimes getHeightAt fails (so that markerTF.position is way off) - causing the ENTIRE TERRAIN to beocme disabled!
				if (Mathf.Abs(terrainPos.y - markerTF.position.y) > 30)
					continue;

				// The building faces the road point at its own ground height, which keeps it
				// upright.
				goalPos.y = terrainPos.y;

				// check that we don't come too close to other roads!
				if (MapManager.s.nodeExistsWithinRange(terrainPos, b.size, mapManager.buildingMinElbowRoom)) {
					continue;
				} else {
					addMapBuilding(terrainPos, goalPos, idNum, buildingType);
				}
			}
			if (queueConstructBuildings.Count > 0) {
				foreach (MapBuilding mb in queueConstructBuildings) {
					addMapBuilding(mb.pos, mb.lookAtPos, mb.idNum, BuildingType.Standard);
				}
				queueConstructBuildings = new List<MapBuilding>();
			}

		}

		/// <summary>
		/// Takes a building from the zone by type, hides it on the Invisible layer, and positions,
		/// turns and scales it. It is queued for grounding and parented to this terrain.
		/// </summary>
		public void addMapBuilding (Vector3 pos, Vector3? lookAtPos, int idNum, BuildingType buildingType) {		
			MapBuilding mb = new MapBuilding(pos, lookAtPos, idNum, this);
			Building building;
			if (buildingType == BuildingType.CenterTerrain) {
				building = tp.zone.getCenterBuilding(idNum);
			} else if (buildingType == BuildingType.VictimHome) {
				building = tp.zone.getVictimHome(idNum);
				if (Game.playMode == PlayMode.Defend)
					GameManagerDefend.s.addVictimHome(building);

			} else {
				building = tp.zone.getBuilding(idNum);
			}
			
			setToLayer(building.gameObject, "Invisible");
			building.transform.position = pos;
			if (mb.lookAtPos.HasValue) {
				building.transform.LookAt(mb.lookAtPos.Value);
			}
			building.transform.Rotate(0, building.rotateY, 0);
			float buildingScale = tp.zone.buildingScale;
			building.transform.localScale = new Vector3(buildingScale, buildingScale, buildingScale);
			
			setMeOnGroundObjs.Add(building.gameObject);

			MeshCollider buildingMC = null;
			if (building.transform.childCount > 0) {
				buildingMC = building.transform.GetChild(0).GetComponent<MeshCollider>();
			}

			// The first child's MeshCollider shapes the terrain twice. At 2× scale it sets the
			// footprint and records solid heights. For buildings other than the centre one, it
			// then runs at 3× with the soft shoulder blend, which is not recorded. Each scale is
			// undone afterwards, and the collider ends disabled.
			if (buildingMC) {
				buildingMC.transform.localScale *= 2;
				conformTerrain(buildingMC, true);
				buildingMC.transform.localScale /= 2;

				if (buildingType != BuildingType.CenterTerrain) {
					buildingMC.transform.localScale *= 3;		// more so for outer buildings
					conformTerrain(buildingMC, false, true);		// apply the soft shoulder blend
					buildingMC.transform.localScale /= 3;
				}
				
				buildingMC.enabled = false;
			}

			building.transform.parent = transform;
		}

		/// <summary>
		/// Only the object and its direct children change layer; deeper descendants keep theirs.
		/// </summary>
		public static void setToLayer(GameObject obj, string layerName) {
			obj.layer = LayerMask.NameToLayer(layerName);
			for (int i = 0; i < obj.transform.childCount; i++) {
				obj.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer(layerName);
			}
		}


		/// <summary>
		/// Sets a square of side 2·area, centred on pos, to pos.y. pos is read as terrain-local
		/// units. Cells with index 0 are left out by the &gt; 0 test.
		/// </summary>
		void flattenGround(Vector3 pos, float area) {
			for (int x = (int)((pos.x - area) * tratio); x < (pos.x + area) * tratio; x++) {
				for (int z = (int)((pos.z - area) * tratio); z < (pos.z + area) * tratio; z++) {
					if (x > 0 && z > 0 && x < allHeights.GetLength(0) && z < allHeights.GetLength(1)) {
						allHeights[z, x] = pos.y / maxHeight;
					}
				}
			}
		}
		
		public void setMeOnGround (GameObject obj) {
			setMeOnGroundObjs.Add(obj);
		}


		/// <summary>
		/// Each object is snapped to the grid surface under its rounded position. The list is then
		/// replaced, so each object is moved once.
		/// </summary>
		public void applySetMeOnGroundObjs() {
			foreach (GameObject go in setMeOnGroundObjs) {
				go.transform.position = getClosestGroundPosAt(go.transform.position.RoundToInts());
			}
			setMeOnGroundObjs = new List<GameObject>();
		}



		/// <summary>
		/// Picks the projection axes for the six cube-face tile positions, and any other tile keeps
		/// the back, right and up defaults. The mesh built by Mesher sits at the planet's origin
		/// and shares the terrain's material.
		/// </summary>
		public void convertToPlanetTile(Transform planetTF) {
			Vector3 reverseVec = Vector3.back;
			Vector3 rightVec = Vector3.right;
			Vector3 upVec = Vector3.up;

			if (tilePos == TilePos.CubeRight) {
				reverseVec = Vector3.left;
				rightVec = Vector3.back;
				upVec = Vector3.up;
			}
			if (tilePos == TilePos.CubeForward) {
				reverseVec = Vector3.forward;
				rightVec = Vector3.left;
				upVec = Vector3.up;
			}
			if (tilePos == TilePos.CubeLeft) {
				reverseVec = Vector3.right;
				rightVec = Vector3.forward;
				upVec = Vector3.up;
			}
			if (tilePos == TilePos.CubeBack) {
				reverseVec = Vector3.back;
				rightVec = Vector3.right;
				upVec = Vector3.up;
			}
			if (tilePos == TilePos.CubeUp) {
				reverseVec = Vector3.up;
				rightVec = Vector3.left;
				upVec = Vector3.back;
			}
			if (tilePos == TilePos.CubeDown) {
				reverseVec = Vector3.down;
				rightVec = Vector3.left;
				upVec = Vector3.forward;
			}
			Mesher mesher = new Mesher();
			GameObject terrainMesh = mesher.createPlanetFromTerrain(terrain, reverseVec, rightVec, upVec);
			terrainMesh.transform.parent = planetTF;
			terrainMesh.transform.localPosition = Vector3.zero;
			terrainMesh.GetComponent<MeshRenderer>().sharedMaterial = terrain.materialTemplate;
		}



		/// <summary>
		/// Prototypes follow the zone's tree order, so treeGrid values minus 1 index into them.
		/// Trees are instantiated as separate GameObjects at grid positions.
		/// </summary>
		public void placeTrees() {
			// make the zone's trees line into the terrain prototypes
			List<TreePrototype> tps = new List<TreePrototype>();
			for (int i = 0; i < tp.zone.trees.Length; i++) {
				TreePrototype newTreeProto = new TreePrototype();
				newTreeProto.prefab = tp.zone.trees[i];
				tps.Add(newTreeProto);
			}
			td.treePrototypes = tps.ToArray();
			td.RefreshPrototypes();
			
			if (treeGrid == null)		// a tile without a road has no tree grid yet
				paintRoadAndPlantTrees();
			for (int x = 0; x < treeGrid.GetLength(0); x++) {
				for (int z = 0; z < treeGrid.GetLength(1); z++) {
					// Each tree cell spawns with probability treeDensity / terrainSize; for
					// example, 64 / 512 gives 0.125.
					if (treeGrid[x, z] != 0 && Random.value <= (tp.zone.treeDensity / mapManager.terrainSize)) {	// lower forestDensity means more lonely trees, otherwise you get a thick forest
						Vector3 treePos = new Vector3((float)x / td.heightmapResolution, 0, (float)z / td.heightmapResolution);
						float steep = td.GetSteepness(treePos.x, treePos.z);
						// Steepness is in degrees. Slopes of 4° or less always pass, and a 20°
						// slope passes about one time in five.
						if (Random.Range(0f, steep) <= 4) {
							GameObject go = Instantiate(tp.zone.trees[treeGrid[x,z]-1]);
							go.transform.position = getClosestGroundPosAt((treePos * terrainSize + terrain.GetPosition()).RoundToInts());
							// Scale ranges from 1 to 2 times the zone's treeScale, with a random
							// yaw.
							go.transform.localScale *= (1f + Random.value) * tp.zone.treeScale;
							go.transform.Rotate(0, Random.value * 360f, 0);
						}
					}
				}
			}
			terrain.treeBillboardDistance = tp.zone.treeBillboardDistance;
		}
		
	}
}
