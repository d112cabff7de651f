/*
 * Lays out roads on terrain tiles once a tile's terrain is active, choosing one of three layouts
 * from the map manager's road type. The first is a single spline along a tile's z axis that meets
 * the road ends of its neighbours; the second is a closed looping circuit; the third is a grid of
 * intersections joined by short straight roads with buildings queued beside them. Every layout
 * builds a BezierSpline on the tile, fills a RoadPaveProps from this component's settings and
 * hands it to RoadPave for meshing. Intersections are stored by position with y set to zero, and
 * placeIsectAt chains each new one to the one held in prevIsect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Zalritor.MapNode;
using static Zalritor.mgExtensions;

namespace Zalritor
{
    /// <summary>
    /// Start must run before any paving, because paving uses the cached map manager, RoadPave and
    /// mirrored road shape that Start sets up.
    /// </summary>
    [RequireComponent(typeof(MapManager))]
    public class ProcRoad : MonoBehaviour
    {
        public bool debugMode, 
                    useExperimentalRoadProxyRaycasting;

        public Material debugMat;

        /// <summary>
        /// Used only by the circuit: a random radius fraction is drawn from 1 - curviness up to
        /// 0.9, so 0.6 gives 0.4 to 0.9 and 0 fixes it at 0.9.
        /// </summary>
        [Range(0, 0.9f)] public float curviness = 0.6f;

        public float roadShapeYcoef = 10;
        public float width = 100;
        public float minimumHeightAboveWater = 10;

        public float softShoulderWidthCoef = 8, hardShoulderWidthCoef = 1.5f,
                     bankingCoef = 100,
                     uvTile = 0.04f,
                     roadProxyCastingPrecision = 0.02f,
                     lampDist = 128f;

        /// <summary>
        /// The city grid visits isectSteps × isectSteps positions; splineMeshSteps is the mesh
        /// resolution given to RoadPave.
        /// </summary>
        public int isectSteps = 32, splineMeshSteps = 16;
        /// <summary>
        /// Key point count of each intersection-to-intersection spline, and also how many grid
        /// nodes are walked from the first intersection when adding road nodes and buildings.
        /// </summary>
        private int totalSplineKeys = 4;

        [Space(20)]
        [HideInInspector] public bool editMode;

        public Material roadMat, roadMatIntersect;

        public AnimationCurve roadShape, softShoulderBlend, roadTextureBlend;

        public static ProcRoad s;

        /// <summary>
        /// Keys have y set to zero, so two positions differing only in height count as the same
        /// intersection.
        /// </summary>
        [HideInInspector] public Dictionary<Vector3, Intersection> intersections = new Dictionary<Vector3, Intersection>();


        private RoadPave roadPave;
        private MapManager mapManager;

        private int hres, worldSize;
        private float ratio;
        private Vector3 finalGoal;
        private int cSeg;

        private float splineKeyDist;



        [HideInInspector] public bool hasSetCarPos = false;

        /// <summary>
        /// The intersection that the next placeIsectAt call connects to; paveCity rewinds it at the
        /// start of each grid column.
        /// </summary>
        private Intersection prevIsect;

        /// <summary>
        /// Both flags are set before the coroutine starts, so they already hold while it is still
        /// waiting for the terrain.
        /// </summary>
        public void paveRoads(TerrainManager terrainManager)
        {
            terrainManager.containsRoad = true;
            terrainManager.isBusyBuilding = true;
            StartCoroutine(buildRoadsWhenReady(terrainManager));
        }

        IEnumerator buildRoadsWhenReady(TerrainManager terrainManager)
        {
            if(terrainManager == null) { Debug.LogError("OOPS! buildRoadsWhenReady: terrainManager is null"); }
            // Polls every 0.1 s until the terrain object is active; if the manager is null after a
            // wait, the coroutine stops without paving.
            while(terrainManager == null || !terrainManager.terrain.gameObject.GetActive())
            {
                yield return new WaitForSeconds(0.1f);
                if (terrainManager == null) { print("No chance to build roads on terrain!"); yield break; }
            }

            switch (mapManager.roadType)
            {
                // Procedural has no body of its own and falls through to the infinite layout.
                case RoadType.Procedural:
                case RoadType.Infinite:
                    print("RoadType.Infinite: paveInfiniteRoadSeg");
                    paveInfiniteRoadSeg(terrainManager);
                    break;

                case RoadType.Circuit:
                    print("RoadType.Circuit: paveCircuit()");
                    paveCircuit(terrainManager);
                    break;

                case RoadType.City:
                    print("RoadType.City: paveCity");
                    while (!Game.s.client) yield return null; // the car goes on the first intersection: wait for the room's client
                    paveCity(terrainManager);
                    break;
            }

           
        }

      


        // Use this for initialization
        public void Awake()
        {
            // Set in Awake so that other components can read s from their own Start.
            s = this;


        }

        // Use this for initialization

        public void Start()
        {
            mapManager = MapManager.s;

            if (!mapManager) { enabled = false; return; }

            splineKeyDist = mapManager.gridSize;

            roadPave = new RoadPave();
            roadPave.roadMat = roadMat;

            // Rebuilds roadShape so that it is symmetric around 0.5: each key before 0.5 is kept
            // and mirrored, so a key at 0.1 with value v also appears at 0.9 with v. Keys at or
            // after 0.5 are dropped and replaced by one key holding the old value at 0.5.
            List<Keyframe> keys = new List<Keyframe>();
            foreach (Keyframe kf in roadShape.keys)
            {
                if (kf.time < 0.5f)
                {
                    keys.Add(kf);
                    keys.Add(new Keyframe(1 - kf.time,kf.value));
                }
            }
            keys.Add(new Keyframe(0.5f, roadShape.Evaluate(0.5f)));
            roadShape.keys = keys.ToArray();

            if (GetComponent<RoadEditor>() != null && RoadEditor.isActive) { editMode = true; }

            
        }


        public void paveCity(TerrainManager terrainManager)
        {
            Vector3 center = terrainManager.terrain.GetPosition() + terrainManager.terrain.terrainData.size * 0.5f;

            // The grid starts two cells in from the tile corner, and neighbours are two cells
            // apart, which leaves one cell between them for a road node.
            Vector3 startPos = terrainManager.terrain.GetPosition() + (Vector3.one * MapManager.s.gridSize * 2),
                    pos = startPos;


            Intersection isect = null;

            float skips = MapManager.s.gridSize * 2;

            for (int x = 0; x < isectSteps; x++)
            {
                for (int z = 0; z < isectSteps; z++)
                {
                    pos = startPos + new Vector3(x, 0, z) * skips;
                    pos.y = terrainManager.getHeightAt(pos);


                    // At the first row of each new column, prevIsect is rewound to that of the
                    // previous column's first row, so each column hangs off the z = 0 row like the
                    // teeth of a comb.
                    if (x > 0 && z == 0)
                    {
                        prevIsect = isect;
                    }

                    // Positions where the map already has a node are skipped, so prevIsect stays
                    // on the last intersection placed.
                    if (!MapManager.s.nodeExistsAt(pos))
                    {
                        placeIsectAt(pos, terrainManager, false);
                        // For example, at x = 1, z = 0 the new intersection joins the one at x =
                        // 0, z = 0, and is then remembered here for the rewind at x = 2.
                        if (z == 0)
                        {
                            isect = prevIsect;
                        }
                    }


                    pos.y = terrainManager.getHeightAt(pos);

                }

            }

            // Terrain heights and paint are applied once for the whole grid, because each
            // placement passed false.
            updateTerrain(terrainManager);

            print("CITY is ready to be visible!");

            terrainManager.setVisible(true);


            if (!hasSetCarPos)
            {

                // The car goes to the first stored intersection; hasSetCarPos keeps later calls
                // from moving it again.
                if (intersections.Count > 0)
                {
                    print("Placing Player Car on Intersection [0]");
                    Game.s.client.drivingCar.tf.position = intersections.ElementAt(0).Value.pos + Vector3.up * 5;
                    Game.s.client.drivingCar.rb.constraints = RigidbodyConstraints.None;
                }

                hasSetCarPos = true;

            }

            terrainManager.finishedPavingRoads();
        }

        public Intersection placeIsectAt(Vector3 pos, TerrainManager terrainManager, bool doUpdateTerrain)
        {
            if(prevIsect != null)
            {
                // A connection is allowed only when x or z matches the previous intersection. When
                // both differ, null is returned and prevIsect is left unchanged.
                if (!prevIsect.pos.x.Approx(pos.x) && !prevIsect.pos.z.Approx(pos.z))
                {
                    print("TODO: DIAGONAL-MESH-PROC NOT YET SUPPORTED: " + prevIsect.pos + " cannot connect to: " + pos);
                    return null;
                }
            }

            Intersection isect = buildNewIntersection(pos, terrainManager, prevIsect);

            if (isect != null)
            {
                if (doUpdateTerrain) { updateTerrain(isect.terrainManager); }

                // Only a successful placement advances the chain.
                prevIsect = isect;

                return isect;
            }

            return null;
        }

        void updateTerrain(TerrainManager tm)
        {
            tm.applySolidHeights(false);
            tm.applyHeightsToTerrainData();
            tm.paintRoadAndPlantTrees();
        }
        public Intersection buildNewIntersection(Vector3 isectPos, TerrainManager terrainManager, Intersection connectFrom = null)
        {
            Intersection isect;

            // An existing intersection at the same x and z is reused, so clicking a placed one
            // connects to it rather than duplicating it.
            if (isectExistsAt(isectPos))
            {
                isect = intersections[isectPos.ClampY0()];
                if (isect == connectFrom) { print("Cannot connect new intersection to itself!"); return null; }
            }
            else
            {
                isect = new Intersection(isectPos, terrainManager, width, roadShape, roadShapeYcoef, roadMatIntersect);
                addIntersection(isect);
                roadPave.createIntersection(isect);
            }

            if (connectFrom != null)
            {
                connectIntersections(isect, connectFrom);
            }

            return isect;
        }

        public void connectIntersections(Intersection A, Intersection B)
        {

            // Each side records which direction the other lies in; these directions are used later
            // to attach the road mesh to both ends.
            Dir Ato = A.addConnection(B);
            Dir Bto = B.addConnection(A);


            // Both intersection meshes are rebuilt, since each has just gained a connection.
            roadPave.roadMat = roadMat;
            roadPave.createIntersection(A);
            roadPave.createIntersection(B);

            TerrainManager terrainManager = A.terrainManager;

            Vector3 tilePos = terrainManager.terrain.GetPosition();
            BezierSpline spline = terrainManager.terrain.gameObject.AddComponent<BezierSpline>();
            spline.init(totalSplineKeys, totalSplineKeys, BezierControlPointMode.Free);
            List<Vector3> keyPoints = new List<Vector3>();

            // Spline points are relative to the tile's position, while between is the flat,
            // height-free direction from A to B.
            Vector3 splineStart = A.pos - tilePos,
                    splineEnd = B.pos - tilePos,
                    between = (splineEnd.ClampY0() - splineStart.ClampY0()).normalized;



            // Both ends are pulled inward by half the road width, so the road starts at the edge
            // of each intersection. With width 100, each end moves 50 units.
            splineEnd -= between * width * 0.5f;
            splineStart += between * width * 0.5f;


            Vector3 splineDir = (splineEnd - splineStart).normalized,
                    prevPos = splineStart;

            // With four keys, this splits the shortened length into thirds; the two inner keys
            // copy the height of their nearest end, so the road leaves each intersection level.
            float minDist = Vector3.Distance(splineStart, splineEnd) / (totalSplineKeys - 1f);


            prevPos = splineStart; keyPoints.Add(prevPos);
            prevPos = prevPos + (splineDir * minDist); prevPos.y = splineStart.y; keyPoints.Add(prevPos);
            prevPos = splineEnd - (splineDir * minDist); prevPos.y = splineEnd.y; keyPoints.Add(prevPos);
            prevPos = splineEnd; keyPoints.Add(splineEnd);

            spline.keyPoints = keyPoints.ToArray();


            // Walks i = 0 to 3 grid cells from A along between, adding a road-path node at each
            // step.
            for (int i = 0; i < totalSplineKeys; i++)
            {
                Vector3 gridPos = A.pos + (between * (MapManager.s.gridSize * i));

                MapManager.s.addMapNode(new MapRoadPath(gridPos));

                if (i > 0)
                {
                    Vector3 dir = Vector3.zero;
                    // A road running along z puts the building one cell to a random side in x, and
                    // a road along x puts it one cell in z.
                    if (splineDir.z != 0)
                    {
                        dir = Random.value > 0.5f ? Vector3.left : Vector3.right;
                    }
                    else if (splineDir.x != 0)
                    {
                        dir = Random.value > 0.5f ? Vector3.forward : Vector3.back;
                    }

                    Vector3 bPos = gridPos + (dir * MapManager.s.gridSize);
                    // For i = 1, 2 and 3, the height is sampled at spline parameters 0.25, 0.5 and
                    // 0.75.
                    bPos.y = spline.GetPoint(1f / totalSplineKeys * i).y;

                    Vector3 buildingParentPos = gridPos; buildingParentPos.y = bPos.y;


                    // A building is queued only where no map node exists, with a random index into
                    // the tile zone's building list.
                    if (!MapManager.s.nodeExistsAt(bPos))
                    {
                        int rndBuilding = Random.Range(0, terrainManager.tp.zone.buildings.Length);
                        MapBuilding mb = new MapBuilding(bPos, buildingParentPos, rndBuilding, terrainManager);

                        terrainManager.queueConstructBuilding(mb);
                    }
                }
            }



            RoadPaveProps props = getRoadPaveProps(terrainManager, spline);
            GameObject meshObj = roadPave.createIsectRoad(props);

            // The same road mesh is stored on both intersections under the direction each one
            // recorded.
            A.replaceConnectedRoad(Ato, meshObj);
            B.replaceConnectedRoad(Bto, meshObj);


            meshObj.GetComponent<MeshRenderer>().enabled = true;
        }

        /// <summary>
        /// Copies this component's settings into a fresh props object. connectedTerrains is left
        /// null, and callers override fields as needed.
        /// </summary>
        RoadPaveProps getRoadPaveProps(TerrainManager terrainManager, BezierSpline spline)
        {
            return new RoadPaveProps
            {
                terrainManager = terrainManager,
                spline = spline,

                splineSteps = splineMeshSteps,
                width = width,
                wideShoulderCoef = softShoulderWidthCoef,
                hardShoulderCoef = hardShoulderWidthCoef,
                roadShape = roadShape,

                bankingCoef = bankingCoef,
                uvTile = uvTile,
                roadShapeYcoef = roadShapeYcoef,
                lampDist = lampDist,

                connectedTerrains = null
            };
        }

        public bool isectExistsAt(Vector3 pos)
        {
            // The y value is cleared so the lookup matches the dictionary's keys.
            return intersections.ContainsKey(pos.ClampY0());
        }

        public void addIntersection(Intersection isect, Intersection connectFrom = null)
        {
            // A duplicate is only reported: nothing is added, and connectFrom is not connected.
            if (isectExistsAt(isect.pos))
            {
                print("Already added:" + isect.pos);
                if (connectFrom != null) { print("Still need to connect intersections?"); }
                return;
            }

            intersections.Add(isect.pos.ClampY0(), isect);

            MapManager.s.addMapNode(isect);

            if (connectFrom != null)
            {
                connectIntersections(isect, connectFrom);
            }
        }

        public void paveInfiniteRoadSeg(TerrainManager terrainManager)
        {
            if (terrainManager == null) { Debug.LogError("paveInfiniteRoadSeg: terrainManager is NULL!"); return; }

            Vector3 splineStart = Vector3.zero,
                    killZone = terrainManager.lowestTopPoint,
                    killZone2 = terrainManager.lowestBottomPoint;


            float tSize = terrainManager.terrain.terrainData.size.z;


            float maxPointZ = tSize / 3;

            TerrainManager prevTerrain;
            TerrainManager nextTerrain;

            // The neighbours are the tiles one step back and one step forward in z. A road end
            // taken from a neighbour moves onto this tile's matching edge: z = 0 at the bottom, z
            // = tSize at the top.
            prevTerrain = mapManager.getTerrainManagerAtTilePos(new TilePos(terrainManager.tilePos.x, terrainManager.tilePos.z - 1));

            if (prevTerrain != null)
            {
                terrainManager.bottomRoadPos = prevTerrain.topRoadPos;
                terrainManager.bottomRoadPos.z = 0;
            }

            nextTerrain = mapManager.getTerrainManagerAtTilePos(new TilePos(terrainManager.tilePos.x, terrainManager.tilePos.z + 1));

            if (nextTerrain != null)
            {
                terrainManager.topRoadPos = nextTerrain.bottomRoadPos;
                terrainManager.topRoadPos.z = tSize;
            }
            else
            {
                // Without a tile ahead, the road aims at the tile's lowestTopPoint.
                terrainManager.topRoadPos = killZone;
            }

            int paveDir = 1;
            // The road is laid from the top down only when the tile ahead exists and the one
            // behind does not, so it grows out from the already-placed road.
            if (prevTerrain == null && nextTerrain != null)
            {
                paveDir = -1;
            }

            // Slot 0 holds the tile ahead and slot 1 the tile behind; any other slots stay null.
            TerrainManager[] connectedTerrains = new TerrainManager[ConnectionDirs.Length];
            connectedTerrains[0] = nextTerrain;
            connectedTerrains[1] = prevTerrain;

            BezierSpline spline = terrainManager.gameObject.AddComponent<BezierSpline>();
            spline.init(4, splineMeshSteps, BezierControlPointMode.Free);

            if (paveDir == 1)
            {
                // A zero vector means no road end has been set, so the lowest bottom point is used
                // instead.
                if (terrainManager.bottomRoadPos.magnitude > 0) { splineStart = terrainManager.bottomRoadPos; }
                else { splineStart = killZone2; }
            }
            else
            {
                // Negating the offset makes the key points run from top to bottom.
                maxPointZ *= -1;
                if (terrainManager.topRoadPos.magnitude > 0) { splineStart = terrainManager.topRoadPos; }
                else { splineStart = killZone; }
            }

            List<Vector3> keyPoints = new List<Vector3>();

            // The inner keys sit a third of the tile's length in from each end along z, so the
            // road crosses each edge straight. With tSize 1000 and paveDir 1, the z values are
            // bottom, bottom + 333, top − 333 and top.
            keyPoints.Add(splineStart); splineStart.z += maxPointZ; keyPoints.Add(splineStart);

            if (paveDir == 1)
            {
                splineStart = terrainManager.topRoadPos;
            }
            else
            {
                splineStart = terrainManager.bottomRoadPos;
            }

            splineStart.z -= maxPointZ; keyPoints.Add(splineStart);
            splineStart.z += maxPointZ; keyPoints.Add(splineStart);



            // Each key's height is clamped between waterY + minimumHeightAboveWater and the
            // terrain's height range; with waterY 20 and minimum 10, a key at y 5 is raised to 30.
            if (minimumHeightAboveWater > 0)
            {
                float desiredHeight;
                for (int i = 0; i < keyPoints.Count; i++)
                {
                    desiredHeight = Mathf.Clamp(keyPoints[i].y, Game.s.waterY + minimumHeightAboveWater, terrainManager.terrain.terrainData.size.y);
                    keyPoints[i] = new Vector3(keyPoints[i].x, desiredHeight, keyPoints[i].z);
                }
            }

            spline.keyPoints = keyPoints.ToArray();


            RoadPaveProps props = getRoadPaveProps(terrainManager, spline);

            // The intersection roads leave stretchWidthInfluence at its default of 0, while this
            // layout and the circuit use 0.2.
            props.stretchWidthInfluence = 0.2f;

            props.connectedTerrains = connectedTerrains;

            props.paveDir = paveDir;


            StartCoroutine(roadPave.createRoad(props));
        }



        #region circuit
        /// <summary>
        /// Changed in place by paveCircuit.
        /// </summary>
        private int circuit_TotalSplinePoints = 24;


        public void paveCircuit(TerrainManager terrainManager)
        {

            Vector3 tPos = (terrainManager.terrain.GetPosition() + (terrainManager.terrain.terrainData.size * 0.5f));

            float terrainRadius = 0.9f,

                    minHeight = 10,
                    heightBetween = 0.95f,

                    rangeMin = 1 - curviness,
                    rangeMax = terrainRadius,

                    atX, atZ, atY = 0, atDist = 0, prevDist = 0;

            BezierControlPointMode cpMode = BezierControlPointMode.Aligned;

            GameObject terrainObj = terrainManager.terrain.gameObject;

            roadPave.roadMat = roadMat;

            BezierSpline spline = terrainObj.AddComponent<BezierSpline>();

            // Rounds up to a multiple of 3, then adds one closing point: 24 stays 24 and becomes
            // 25, which is 8 cubic segments of three points plus the point that closes the ring.
            while (circuit_TotalSplinePoints % 3 != 0) { circuit_TotalSplinePoints++; }

            circuit_TotalSplinePoints++;//allow for "over fifth and seventh increments"

            Vector3 splinePos = Vector3.zero;
            List<Vector3> keyPoints = new List<Vector3>();

            // The circle's radius is 90% of half the terrain size.
            float bwTerrain = (mapManager.terrainSize / 2f) * terrainRadius;


            // The cast to int comes before the halving, so a bwTerrain of 461.7 gives 230.
            int res = (int)bwTerrain / 2;


            spline.init(circuit_TotalSplinePoints, res, cpMode);


            spline.Loop = true;

            float prevAtY = 0;

            for (int n = 0; n < circuit_TotalSplinePoints - 1; n++)
            {
                float t = n * Mathf.PI * 2 / (circuit_TotalSplinePoints - 1);

                // bwTerrain / terrainRadius equals half the terrain size, so the points lie on a
                // circle of radius bwTerrain centred in the middle of the tile's local square,
                // starting at t = 0 on the low-z side.
                atX = (bwTerrain / terrainRadius) - (Mathf.Sin(t) * bwTerrain);
                atZ = (bwTerrain / terrainRadius) - (Mathf.Cos(t) * bwTerrain);

                splinePos = new Vector3(atX, atY, atZ);

                // Only main keys (every third point) are moved. Each is pushed out from tPos to a
                // random fraction of half the terrain size and set to the terrain's height there.
                if (n % 3 == 0)
                {
                    Vector3 dirFromCenter = (splinePos - tPos).normalized;

                    atDist = Random.Range(rangeMin, rangeMax);

                    if (prevDist == 0) { prevDist = atDist; }
                    // Moves 60% of the way from the previous radius to the new random one, which
                    // evens out the differences between neighbouring keys. A zero prevDist marks
                    // the first key.
                    atDist = Mathf.Lerp(prevDist, atDist, 0.6f);
                    prevDist = atDist;

                    splinePos = tPos + (dirFromCenter * atDist * mapManager.terrainSize / 2f);

                    atY = terrainManager.getHeightAt(splinePos);


                    // A zero prevAtY marks the first key. Later heights move 95% toward the
                    // sampled value and never drop below minHeight.
                    if (prevAtY == 0) { prevAtY = atY; }

                    atY = Mathf.Lerp(prevAtY, atY, heightBetween);

                    if (atY < minHeight) { atY = minHeight; }

                    prevAtY = atY;

                    splinePos.y = atY;

                }


                keyPoints.Add(splinePos);
            }

            // The last point is a copy of the first, which closes the loop.
            keyPoints.Add(keyPoints[0]); //copy point zero to make a "ring"


            for (int i = 1; i < keyPoints.Count - 1; i++)
            {
                // Handle i sits between main keys i − 1 and i + 2. Index i % 3 == 1 takes the
                // radius from tPos and the height of key i − 1, and index i % 3 == 2 takes those
                // of key i + 1, so each handle lies on the same ring as the key it is attached to.
                if (i % 3 == 1)
                { //set control points before each main key
                    keyPoints[i] = ((keyPoints[i] - tPos).normalized * (keyPoints[i-1]-tPos).magnitude);
                    keyPoints[i] = keyPoints[i] + tPos;
                    keyPoints[i] = new Vector3(keyPoints[i].x, keyPoints[i - 1].y, keyPoints[i].z);

                }
                else if (i % 3 == 2)
                { //set control points after each main key
                    keyPoints[i] = ((keyPoints[i] - tPos).normalized * (keyPoints[i + 1] - tPos).magnitude);
                    keyPoints[i] = keyPoints[i] + tPos;
                    keyPoints[i] = new Vector3(keyPoints[i].x, keyPoints[i+1].y, keyPoints[i].z);

                }
            }

            

            if (minimumHeightAboveWater > 0)
            {
                float desiredHeight;
                for (int i = 0; i < keyPoints.Count; i++)
                {
                    desiredHeight = Mathf.Clamp(keyPoints[i].y, Game.s.waterY + minimumHeightAboveWater, terrainManager.terrain.terrainData.size.y);
                    keyPoints[i] = new Vector3(keyPoints[i].x, desiredHeight, keyPoints[i].z);
                }
            }

            spline.keyPoints = keyPoints.ToArray();
           

            // For any mode other than Free, each main key (0, 3, 6, … up to the closing point) is
            // passed to SetControlPoint again after the array is assigned.
            if (cpMode != BezierControlPointMode.Free)
            {
                for (int n = 0; n < circuit_TotalSplinePoints; n++)
                {
                    if(n % 3 == 0) { spline.SetControlPoint(n, keyPoints[n]); }
                }
            }

            RoadPaveProps props = getRoadPaveProps(terrainManager, spline);

            props.stretchWidthInfluence = 0.2f;

            StartCoroutine(roadPave.createRoad(props));

            // The tile is made visible right after the meshing coroutine starts, not when it
            // finishes.
            terrainManager.setVisible(true);

        }



        #endregion
       
    }

    /// <summary>
    /// Settings handed to RoadPave. The defaults here apply only to fields that the ProcRoad code
    /// does not set, such as worldPos and zoneID.
    /// </summary>
    public class RoadPaveProps
    {
        public TerrainManager terrainManager;
        public TerrainManager[] connectedTerrains;

        public Vector3 worldPos = Vector3.zero;

        /// <summary>
        /// stretchWidthInfluence has no initializer, so it stays 0 unless a caller sets it.
        /// </summary>
        public float width = 10,
                     hardShoulderCoef = 1.5f,
                     wideShoulderCoef = 2,
                     stretchWidthInfluence,
                     bankingCoef = 100,
                     uvTile = 0.04f,
                     roadShapeYcoef = 10,
                     lampDist = 128f;

        public int splineSteps = 2,
                   paveDir = 1;

        public AnimationCurve roadShape;

        public BezierSpline spline;

        public int zoneID;

    }
}
