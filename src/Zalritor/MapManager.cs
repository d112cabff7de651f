/*
 * MapManager listens to MapMagic's generate and apply events and keeps one TerrainManager per tile
 * position in a dictionary. A new terrain first gets a manager, its ground objects and its roads.
 * A later apply on the same terrain finishes the tile: heights, stitching, road paint, the player
 * car's first placement, and visibility. A half-second slowUpdate does several jobs: it recentres
 * the world on the player, runs queued stitch pairs one per tick, and on a single extended terrain
 * damages a player who drives off it. Awake must run before Start: it sets the static instance and
 * the world root. Start then sizes and seeds MapMagic and lays out the first tiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MapMagic;
using global::TerrainStitch;
using MGCoord = MapMagic.Coord;

namespace Zalritor {
    //keeps track of MapMagic world terrains into a dictionary of terrainManagers
    public class MapManager : MonoBehaviour {
        public bool isEnabled = true;
        [HideInInspector]
        public bool inEditMode;
        //other stuff:
        [Space(25)]
        public bool extendSingleTerrain = true;
        public GameObject groundPlaneDB;
        public bool startInEditMode;
        public int terrainHeight = 300; //MapMagic's global terrainHeight is set to this and can be adjusted with terrainHeightRange
        public int terrainHeightRange = 150; //MapMagic's global terrainHeight is set to this and can be adjusted with terrainHeightRange
        public float baseTerrainSize = 2400f; //world terrain size
        public bool increaseTerrainSizeByMapID = true; //world terrain size
        public int fillPaintSplatNum;
        public bool logBenchmarks;
        public int gridSize = 64; //chuck size
        [HideInInspector]
        public float terrainSize;
        [Space(10)]
        public bool planetMode;
        public float centerOnPlayerDist;
        public float buildingMinElbowRoom = 50;  //min 50 for good rendering!.  space in square metres from edge of building that should be clear of trees and other cars for player to park.
        public RoadType roadType = RoadType.Infinite;
        public bool buildingsEnabled = true;
        private Vector3 camposXZ;
        private TilePos curTilePos;
        public Texture2D heightBrush;
        public int randomSeed;
        [HideInInspector]
        public ProcRoad procRoad;
        [HideInInspector]
        public TerrainStitcher terrainStitcher;
        [HideInInspector]
        public Zone[] zones;

        void Awake() {
            // When isEnabled is false the component disables itself, so Start and FixedUpdate
            // never run and the static instance stays unset.
            enabled = isEnabled;
            if (!enabled) {
                if (groundPlaneDB)
                    groundPlaneDB.SetActive(true);
                print("MapManager disabled, therfore enabing groundPlaneDB");
                return;
            }
            // Set in Awake so other components can reach MapManager.s from their own Start.
            MapManager.s = this;
            worldTF = transform.root;
            inEditMode = startInEditMode;
        }

        void Start() {
            // Read in Start rather than Awake so Game's own Awake has already set Game.s.
            g = Game.s;
            if (ClientData.s != null) {
                terrainSize = baseTerrainSize;
                if(increaseTerrainSizeByMapID) 
                    terrainSize += 100 * (ClientData.chosenMapID*3);
                MapMagic.MapMagic.instance.terrainSize = Mathf.RoundToInt(terrainSize);
                print("terrainSize=" + MapMagic.MapMagic.instance.terrainSize);
            }

            // A seed of 0 means random: a seed in 0..99999 is drawn, applied and printed so the
            // run can be repeated by entering it.
            if (randomSeed == 0) {
                var s = UnityEngine.Random.Range(0, 100000);
                UnityEngine.Random.InitState(s);
                print("Random seed=" + s);
            } else {
                UnityEngine.Random.InitState(randomSeed);
                print("Random seed=" + randomSeed);
            }

            curTilePos = new TilePos();
            prevTilePos = curTilePos.clone();

            // Without MapMagic the dictionaries stay null and slowUpdate is never scheduled.
            if (MapMagic.MapMagic.instance == null)
                return;
            terrainSize = MapMagic.MapMagic.instance.terrainSize;
            terrainResolution = MapMagic.MapMagic.instance.resolution;
            procRoad = GetComponent<ProcRoad>();
            terrainStitcher = new TerrainStitcher();
            mapNodes = new Dictionary<Vector3, MapNode>();
            terrains = new Dictionary<Vector3, TerrainManager>();
            planets = new Dictionary<Vector3, PlanetManager>();
            queueStitchTerrainPairs = new List<TerrainPair>();
            zones = transform.GetComponentsInChildren<Zone>();
            // slowUpdate first runs after 0.5 s and then every 0.5 s.
            InvokeRepeating("slowUpdate", 0.5f, 0.5f);
            if (MapMagic.MapMagic.instance == null)
                return;
            MapMagic.MapMagic mapMagic = MapMagic.MapMagic.instance;
            mapMagic.seed = UnityEngine.Random.seed;
            print("MapMagic.MapMagic.instance.seed: " + MapMagic.MapMagic.instance.seed);

            // The height is the base plus a random share of the range. With 300 and 150 it falls
            // between 300 and 450.
            mapMagic.terrainHeight = terrainHeight + Mathf.RoundToInt(UnityEngine.Random.value * terrainHeightRange);
            print("mapMagic.terrainHeight=" + mapMagic.terrainHeight);

            // Planet mode nails six tiles in a cross: four in a row along x and one on each side
            // of (0,0) in z. These are the six faces PlanetManager later folds into a cube. It
            // returns before the default single tile is nailed.
            if (planetMode) {
                print("LET'S TRY CREATE PLANET:");

                TerrainGrid grid = mapMagic.terrains;
                grid.Nail(new MGCoord(-1, 0));
                grid.Nail(new MGCoord(0, 0));
                grid.Nail(new MGCoord(1, 0));
                grid.Nail(new MGCoord(2, 0));

                grid.Nail(new MGCoord(0, 1));
                grid.Nail(new MGCoord(0, -1));

                mapMagic.generateRange = 100000; //prevents MG trimming
                return;
            }

            // In infinite mode with MapMagic's own infinite generation on, MapMagic places the
            // tiles itself. Otherwise (0,0) is nailed if the grid is still empty.
            if (roadType == RoadType.Infinite) {
                if (mapMagic.generateInfinite)
                    return;
            }

            if (MapMagic.MapMagic.instance.terrains.Count == 0) {
                MapMagic.MapMagic.instance.terrains.Nail(new MGCoord(0, 0));
            }
        }

        /// <summary>
        /// Runs when MapMagic starts generating a terrain. If the terrain's position now maps to a
        /// different tile than its attached manager recorded, that manager's entry and component
        /// are dropped before the new data arrives.
        /// </summary>
        public void mapMagicGenerateStarted(Terrain terrain, Chunk chunk) {
            print(">>>> mapMagicGenerateStarted: " + terrain.name + ":" + chunk.ToString() );
            var tilePos = getTilePosFor(terrain.transform);

            var terrainManager = terrain.gameObject.GetComponent<TerrainManager>();
            if (terrainManager != null && tilePos != terrainManager.tilePos) {
                removeTerrainAt(terrainManager.tilePos);
                Destroy(terrainManager);
            }
        }

        /// <summary>
        /// Handles two cases. A terrain that already has a manager at the matching tile gets its
        /// finishing pass. Otherwise a new manager is created, registered, given its ground objects
        /// and started on roads per roadType.
        /// </summary>
        public void mapMagicApplyCompleted(Terrain terrain, Chunk chunk) {
            print(">>>> mapMagicApplyCompleted: " + terrain.name + ":" + chunk.ToString());

            // The flat extension tiles are built once, around the first terrain to finish
            // applying.
            if (!hasBuiltTerrainExtensions && extendSingleTerrain) {
                buildTerrainExtensions(terrain);
            }

            //already has a terrainManager attatched
            TerrainManager terrainManager = terrain.gameObject.GetComponent<TerrainManager>();
            if (terrainManager != null) {
                // A manager still building is left untouched; replacing it now would discard its
                // work.
                if (terrainManager.isBusyBuilding) {
                    Debug.LogError("OOPS: Attempting to replace a terrain Obj WHILE it is still building!  This should not be possible!");
                    return;
                }
                var tp = getTilePosFor(terrain.transform);
                bool isCorrectPosition = (terrainManager.tilePos == tp);
                if (isCorrectPosition) {
                    if (terrainManager.buildingCompleted) {
                        print("finished building: " + tp);
                        return;
                    }

                    // Road tiles need their paved roads before heights can be fixed and paint
                    // applied; without roads the pass stops here and the tile stays unfinished.
                    if (terrainManager.containsRoad) {
                        if (!terrainManager.hasPavedRoads) {
                            Debug.LogError(("OOPS! terrain containsRoad but not hasPavedRoads yet!"));
                            return;
                        }

                        terrainManager.applySolidHeights(true);
                        // Stitching needs at least two registered terrains. Planet tiles are
                        // stitched by PlanetManager instead.
                        if (!planetMode)
                            if (terrains.Count > 1) //is there more than 1 terrain, we will needto stitch
                                terrainManager.stitchTerrainWithNeighbors();

                        terrainManager.paintRoadAndPlantTrees();
                    }
                    else if (!planetMode && terrains.Count > 1) terrainManager.stitchTerrainWithNeighbors(); // a generative tile: no road, the same edges
                    if (extensionTiles != null) { // again: this apply brought the tile's new heights (the buildings go onto the stitched ones)
                        // The centre tile and its eight extensions are re-stitched against the
                        // tile's current heights, and the manager's heights are then refreshed
                        // from the terrain data.
                        terrainStitcher.StitchTerrain(extensionTiles.ToArray());
                        terrainManager.applyTerrainDataToHeights();
                    }

                    if (planetMode) {
                        // Only one planet exists, keyed at the origin, and it is created on the
                        // first finished tile.
                        if (planets.Count == 0) {
                            print("TEMP: Adding one single planet for now!");
                            GameObject newPlatnetFolderOBJ = new GameObject("Planet 0,0");
                            planets.Add(Vector3.zero, newPlatnetFolderOBJ.AddComponent<PlanetManager>());
                        }
                        planets[Vector3.zero].addTerrainManager(terrainManager);
                    }

                    // The car is placed once per session, on the first finished tile while a
                    // client exists. Race mode starts it at the spline start (0); other modes pick
                    // a random point along the spline.
                    if (!ProcRoad.s.hasSetCarPos && Game.s.client) { // no client yet while the team is being chosen
                        print("Placing Player Car on Terrain: " + terrainManager.name);
                        var roadPos = UnityEngine.Random.value;
                        if (Game.playMode == PlayMode.Race) {
                            roadPos = 0f;
                        }
                        mgCar car = Game.s.client.drivingCar;
                        BezierSpline spline = terrainManager.GetComponent<BezierSpline>(); //none on a generative tile: the tile's centre
                        // Without a spline the car goes to the ground nearest the tile's centre,
                        // the terrain position plus half its size in x and z. It is then raised by
                        // the car's own height from ground.
                        car.tf.position = (spline != null ? spline.GetPoint(roadPos) : terrainManager.getClosestGroundPosAt(terrain.GetPosition() + terrain.terrainData.size.ClampY0() / 2)) + Vector3.up * car.heightFromGround;
                        Vector3 surfaceNorm = Vector3.up;

                        RaycastHit hit;
                        // The ray starts at the raised car and searches 100 units down. The normal
                        // it hits becomes the car's up vector; with no hit, world up is kept.
                        if (Physics.Raycast(car.tf.position, Vector3.down, out hit, 100f)) //attempt to find road angle:
                            surfaceNorm = hit.normal;
                        car.tf.LookAt(car.tf.position + (spline != null ? spline.GetDirection(roadPos) : Vector3.forward), surfaceNorm);
                        // The car's rigidbody constraints are cleared only after it is placed and
                        // aimed.
                        car.rb.constraints = RigidbodyConstraints.None;
                        ProcRoad.s.hasSetCarPos = true;
                        print("set Car position=" + car.tf.position);
                    }
                    terrainManager.buildingCompleted = true;
                    terrainIsReadyToBeVisible(terrainManager);
                    return;
                }
                removeTerrainAt(terrainManager.tilePos);
                Destroy(terrainManager);
            }

            //new terrain manager added
            var tilePos = getTilePosFor(terrain.transform);
            // Another terrain object may already be registered at this tile; it is removed so the
            // dictionary keeps one manager per tile. Failing that, leftover children from earlier
            // use are cleared.
            var existingTerrainManagerForThisPosition = getTerrainManagerAtTilePos(tilePos);
            if (existingTerrainManagerForThisPosition != null) {
                print("REPLACING: (removing existing terrainManager at): " + tilePos);
                removeTerrainAt(existingTerrainManagerForThisPosition.tilePos);
                Destroy(existingTerrainManagerForThisPosition);
            } else if (terrain.transform.childCount > 0) {
                var count = terrain.transform.childCount;
                print(count + " children found on : " + terrain);
                terrain.transform.RemoveChildren();
            }

            terrainManager = terrain.gameObject.AddComponent<TerrainManager>();
            terrainManager.init(terrain, chunk);
            // Names the object after its tile position.
            terrainManager.gameObject.name = "" + terrainManager.tilePos;

            // The new manager's heights are loaded from the terrain data before any road work uses
            // them.
            terrainManager.applyTerrainDataToHeights();

            addTerrainManager(terrainManager);

            // the arena's bases, the places a room may move them to ("basePos") and the pick-up cars with their spawns
            // stand on the ground of their tile once it is built (terrainIsReadyToBeVisible)
            GameObject basePos = GameObject.Find("basePos");
            // Candidates are the children of "basePos", both team bases, and each car with its
            // spawn point. Only those whose tile, found by flooring, matches this tile are handed
            // to the manager.
            var onGround = new List<Transform>(basePos ? basePos.transform.Cast<Transform>() : new Transform[0]);
            if (g.baseBlue) onGround.AddRange(new[] { g.baseBlue.transform, g.baseRed.transform });
            foreach (PlayerEntity car in g.carManager.cars) onGround.AddRange(new[] { car.tf, car.spawnTF });
            foreach (Transform t in onGround) if (getTilePosAtWorldPos(t.position) == terrainManager.tilePos) terrainManager.setMeOnGround(t.gameObject);

            // In edit mode no roads are made and the tile is not marked complete or made visible
            // here.
            if (inEditMode) {
                print("inEditMode!");
                return;
            }

            if (roadType == RoadType.Generative) {
                // Generative roads run MapMagic's RoadGenerator on the tile's chunk and set the
                // chunk's start flag; nothing is done if the graph has no such generator.
                MapMagic.RoadGenerator roadGenerator = MapMagic.MapMagic.instance.gens.GetGenerator<MapMagic.RoadGenerator>();
                if (roadGenerator != null) {
                    roadGenerator.Generate(terrainManager.chunk, null);
                    terrainManager.chunk.start = true;
                }
            }
            else if (roadType == RoadType.Procedural || roadType == RoadType.Circuit || roadType == RoadType.City) {
                procRoad.paveRoads(terrainManager);
            }
            else if (roadType == RoadType.Infinite) {
                // Infinite roads go on every third column. C#'s % keeps the sign, so x = -3, 0, 3,
                // 6 get roads, while x = -1 gives -1 and is finished straight away without roads.
                if (terrainManager.tilePos.x % 3 == 0) {
                    procRoad.paveRoads(terrainManager);
                }
                else {
                    terrainManager.buildingCompleted = true;
                    terrainIsReadyToBeVisible(terrainManager);
                }
            }
        }

        /// <summary>
        /// Called once a tile is finished. It adds trees if the zone lists any, drops registered
        /// objects onto the ground, shows the tile, and calls startGame once per finished tile.
        /// </summary>
        void terrainIsReadyToBeVisible(TerrainManager tm) {
            if (tm.tp.zone.trees.Length > 0) {
                tm.placeTrees();
            }
            tm.applySetMeOnGroundObjs();
            tm.setVisible(true);
            Game.s.gameManager.startGame();
        }

        //This should only be called for the first terrain
        public void buildTerrainExtensions(Terrain centerTerrain) {
            // Sets the flag first so the apply handler never builds extensions twice. The centre
            // tile is kept in the list for later re-stitching.
            hasBuiltTerrainExtensions = true;
            List<Terrain> tiles = extensionTiles = new List<Terrain>();
            tiles.Add(centerTerrain);

            // Index 0 of the direction table is the centre and is skipped, leaving eight
            // neighbours.
            foreach (var extPos in flatDirection9Vs) {
                if (extPos == Vector3.zero)
                    continue;

                // Each neighbour copies the centre's heightmap resolution, size, tag, layer, splat
                // prototypes and pixel error. It is filled with splat fillPaintSplatNum and sits
                // one tile width away. For example, with size 2400, back+left lands at (-2400, 0,
                // -2400).
                Terrain extTerrain = Terrain.CreateTerrainGameObject(new TerrainData()).GetComponent<Terrain>();
                extTerrain.GetComponent<Terrain>().Resize(centerTerrain.terrainData.heightmapResolution, centerTerrain.terrainData.size);
                extTerrain.tag = centerTerrain.gameObject.tag;
                extTerrain.gameObject.layer = centerTerrain.gameObject.gameObject.layer;
                extTerrain.transform.position = extPos * centerTerrain.terrainData.size.x;
                extTerrain.terrainData.splatPrototypes = centerTerrain.terrainData.splatPrototypes;
                TerrainManager.fillPaintSplat(extTerrain, fillPaintSplatNum);
                extTerrain.heightmapPixelError = centerTerrain.heightmapPixelError;
                tiles.Add(extTerrain);
            }
            // All nine tiles are stitched together in one call.
            s.terrainStitcher.StitchTerrain(tiles.ToArray());
        }

        /// <summary>
        /// A pair already in the queue, by List.Contains, is skipped and keeps its first callback.
        /// </summary>
        public void queueTerrainPairToStitch(TerrainPair terrainPair, OnStitchComplete callback = null) {
            if (!queueStitchTerrainPairs.Contains(terrainPair)) {
                terrainPair.stitchCallback = callback;
                queueStitchTerrainPairs.Add(terrainPair);
            }
        }

        /// <summary>
        /// Returns null when no terrain is registered at that tile.
        /// </summary>
        public float[,] getHeightsFor(TilePos tilePos) {
            if (getTerrainManagerAtTilePos(tilePos) != null)
                return terrains[tilePos.v()].allHeights;
            return null;
        }

        public TilePos getTilePosFor(Transform terrainTF) {
            // Terrain origins sit on tile multiples, so rounding absorbs small float drift. An
            // origin at x = 4800 with size 2400 gives tile 2.
            Vector3 posRelativeToW = terrainTF.position - worldTF.position;
            return new TilePos(Mathf.RoundToInt(posRelativeToW.x / terrainSize), Mathf.RoundToInt(posRelativeToW.z / terrainSize));
        }

        public TilePos getTilePosAtWorldPos(Vector3 worldPos) {
            // Any world point is floored to the tile that contains it, so x = 3000 with size 2400
            // gives 1 and x = -100 gives -1. Rounding would send points past the half-tile to the
            // next tile.
            return new TilePos(Mathf.FloorToInt((worldPos.x - worldTF.position.x) / terrainSize), Mathf.FloorToInt((worldPos.z - worldTF.position.z) / terrainSize));
        }

        public TerrainManager getTerrainManagerAtWorldPos(Vector3 worldPos) {
            return getTerrainManagerAtTilePos(getTilePosAtWorldPos(worldPos));
        }

        public bool nodeExistsAt(Vector3 pos) {
            // Inserts and lookups both key on pos.ClampY0(), so they must go through the same call
            // to match.
            return (mapNodes.ContainsKey(pos.ClampY0()));
        }

        /// <summary>
        /// A linear scan over all nodes using full 3D distance. Nodes of size 10 and 20 with
        /// minDist 5 count as in range when closer than 35.
        /// </summary>
        public bool nodeExistsWithinRange(Vector3 pos, float size, float minDist) {
            foreach (var kvp in mapNodes) {
                if ((pos - kvp.Value.pos).magnitude < size + kvp.Value.size + minDist)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A node whose key already exists is ignored rather than replacing the stored one.
        /// </summary>
        public void addMapNode(MapNode mapNode) {
            if (nodeExistsAt(mapNode.pos)) return;
            mapNodes.Add(mapNode.pos.ClampY0(), mapNode);
        }

        public MapNode getNodeAtPos(Vector3 pos) {
            if (nodeExistsAt(pos))
                return mapNodes[pos.ClampY0()];
            return null;
        }

        /// <summary>
        /// Matches are gathered first and removed afterwards; removing inside the foreach would
        /// throw InvalidOperationException.
        /// </summary>
        private void removeFromStitchQueueTerrainPairsContaining(TerrainManager removeTerrainManager) {
            List<TerrainPair> removePairsContaining = new List<TerrainPair>();
            foreach (var tp in queueStitchTerrainPairs) {
                //if queued to be stiched:
                if (tp.contains(removeTerrainManager)) {
                    removePairsContaining.Add(tp);
                }
            }

            foreach (var tp in removePairsContaining) {
                queueStitchTerrainPairs.Remove(tp);
            }
        }

        /// <summary>
        /// The dictionary entry is removed even when no manager was found; Dictionary.Remove on a
        /// missing key does nothing.
        /// </summary>
        public void removeTerrainAt(TilePos tilePos) {
            TerrainManager terrainManager = getTerrainManagerAtTilePos(tilePos);
            if (terrainManager != null) {
                terrainManager.removeChildren();

                removeFromStitchQueueTerrainPairsContaining(terrainManager);
            }
            else {
                Debug.Log("WARNING: TerrainManager not found at :" + tilePos);
            }

            terrains.Remove(tilePos.v());
        }

        public bool terrainExistsAt(TilePos tilePos) {
            return (terrains.ContainsKey(tilePos.v()));
        }

        /// <summary>
        /// Any manager already at this tile is removed and destroyed first, since Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        public void addTerrainManager(TerrainManager tm) {
            if (terrainExistsAt(tm.tilePos)) {
                TerrainManager couldBeDuplicateTerrain = getTerrainManagerAtTilePos(tm.tilePos);
                removeTerrainAt(couldBeDuplicateTerrain.tilePos);
                Destroy(couldBeDuplicateTerrain);
            }
            terrains.Add(tm.tilePos.v(), tm);
        }

        public TerrainManager getTerrainManagerAtTilePos(TilePos tilePos) {
            if (terrainExistsAt(tilePos)) {
                return terrains[tilePos.v()];
            }
            return null;
        }
        void slowUpdate() {
            // Once the player's flat distance from the origin passes centerOnPlayerDist, the world
            // is shifted so the player is back at the origin.
            if(centerOnPlayerDist > 0 && g.client) {
                var flatPlayerPos = new Vector3(g.client.tf.position.x, 0, g.client.tf.position.z);
                if (flatPlayerPos.magnitude > centerOnPlayerDist) {
                    centerWorldOnPlayer();
                }
            }


            // At most one pair is stitched per tick. A pair whose stitch() returns false stays at
            // the head and is retried on the next tick.
            if (queueStitchTerrainPairs != null && queueStitchTerrainPairs.Count > 0) {
                if(queueStitchTerrainPairs.ElementAt(0).stitch())
                    queueStitchTerrainPairs.Remove(queueStitchTerrainPairs.ElementAt(0));
            }

            // Only applies while one terrain exists and it has extensions.
            if (terrains.Count == 1 && extendSingleTerrain && g.client) {//slow!
                Terrain cTerrain = terrains[Vector3.zero].terrain;
                var playerHorPos = Game.s.client.tf;
                var camPlanePos = cTerrain.terrainData.size.x/2;
                var ctr = cTerrain.terrainData.size.ClampY0() / 2.0f;
                // This is the player's flat distance from the tile centre minus half the tile
                // diagonal. With size 2400 the half-diagonal is about 1697, so a player 2000 from
                // the centre gives about 303.
                var distance = (g.client.tf.position.ClampY0() - ctr).magnitude - Mathf.Sqrt((camPlanePos * camPlanePos) + (camPlanePos * camPlanePos));
                var dot = Vector3.Dot(playerHorPos.forward, (ctr - playerHorPos.position).normalized);
                // Outside that circle the player is out of bounds if facing mostly away from the
                // centre (dot below 0.2) or more than 512 beyond it. That costs 5 health per tick;
                // the early return keeps the flag set.
                if (distance > 0) {
                    //outside terrain
                    if (dot < 0.2f || distance > 512f) {
                        //player totally left terrain
                        g.client.curEntity.addHealth(-5f,PlayerEntity.InjuryCause.None);
                        g.client.isOutOfBounds = true;
                        return;
                    }
                }
                g.client.isOutOfBounds = false;
            }
        }

        /// <summary>
        /// Keeps the camera's offset from the player, moves the player to the origin and shifts the
        /// world root the opposite way. Off-planet the player's height is kept; on a planet the
        /// full position is zeroed.
        /// </summary>
        void centerWorldOnPlayer() {
            Vector3 posRelativeToPlayer = (Camera.main.transform.position - g.client.tf.position);
            Vector3 flatRelPlayerPos = Vector3.zero;
            if (!g.planet) {
                flatRelPlayerPos = (new Vector3(g.client.tf.position.x, 0, g.client.tf.position.z));
                g.client.tf.position = new Vector3(0, g.client.tf.position.y, 0);
            }
            else {
                flatRelPlayerPos = g.client.tf.position;
                g.client.tf.position = Vector3.zero;
            }
            g.client.curEntity.tf.position = g.client.tf.position; // the player's car (the Player follows it)

            worldTF.Translate(-flatRelPlayerPos);
            Camera.main.transform.position = g.client.tf.position + posRelativeToPlayer;
        }

        void updateCurTilePos() {
            // Camera position relative to the world root, flattened and rounded to the nearest
            // tile.
            camposXZ = (-worldTF.position + new Vector3(Camera.main.transform.position.x, 0, Camera.main.transform.position.z));
            curTilePos.z = Mathf.RoundToInt(camposXZ.z / terrainSize);
            curTilePos.x = Mathf.RoundToInt(camposXZ.x / terrainSize);
        }

        public static float[] convertToSingleDimensionalArray(float[,] array2D) {
            // One less than the first dimension is used on both axes, so the last row and column
            // are not copied. A 3x3 input gives 4 values: [0,0], [0,1], [1,0], [1,1].
            var arraySize = array2D.GetLength(0) - 1;
            float[] array = new float[arraySize * arraySize];
            for (int x = 0; x < arraySize; x++) {
                for (int z = 0; z < arraySize; z++) {
                    array[(x * arraySize) + z] = array2D[x, z];
                }
            }
            return array;
        }

        /// <summary>
        /// Updates the camera's tile every physics step.
        /// </summary>
        void FixedUpdate() {
            updateCurTilePos();
        }
        //singleton
        public static MapManager s;
        public System.Collections.Generic.Dictionary<Vector3, TerrainManager> terrains;
        public System.Collections.Generic.Dictionary<Vector3, PlanetManager> planets;
        public Dictionary<Vector3, MapNode> mapNodes;
        public List<TerrainPair> queueStitchTerrainPairs;
        [HideInInspector]
        public Transform worldTF;
        private Game g;
        private TilePos prevTilePos;
        [HideInInspector]
        public int terrainResolution;

        /// <summary>
        /// Holds the centre, the four cardinal directions, then the four diagonals, each one tile
        /// apart on the XZ plane.
        /// </summary>
        private Vector3[] flatDirection9Vs = new Vector3[] { Vector3.zero, Vector3.back, Vector3.forward, Vector3.left, Vector3.right, Vector3.back + Vector3.left, Vector3.back + Vector3.right, Vector3.forward + Vector3.left, Vector3.forward + Vector3.right };
        bool hasBuiltTerrainExtensions = false;
        /// <summary>
        /// Null until extensions are built; the apply handler only re-stitches them when set.
        /// </summary>
        List<Terrain> extensionTiles; // the single tile and its flat extensions, stitched together

        /// <summary>
        /// The MapMagic events are static, so handlers are detached on disable to stop a disabled
        /// or destroyed manager from receiving them.
        /// </summary>
        void OnEnable() { MapMagic.MapMagic.OnGenerateStarted += mapMagicGenerateStarted; MapMagic.MapMagic.OnApplyCompleted += mapMagicApplyCompleted; }
        void OnDisable() { MapMagic.MapMagic.OnGenerateStarted -= mapMagicGenerateStarted; MapMagic.MapMagic.OnApplyCompleted -= mapMagicApplyCompleted; }

        public delegate void OnStitchComplete(TerrainPair terrainPair);
    }
}
