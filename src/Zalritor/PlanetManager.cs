/*
 * PlanetManager gathers six finished tile managers into cube-face slots looked up by tile
 * position. On the sixth it queues five stitches through MapManager's queue, and each completion
 * callback removes its pair. When the last one completes it applies the optional height brush and
 * stitches the seven remaining face edges directly. It then converts every tile into a planet tile
 * under this transform and lifts the planet 3000 units up.
 */
using UnityEngine;
using System.Collections.Generic;
using MapMagic;

namespace Zalritor {
    public class PlanetManager : MonoBehaviour {
        int cTerrainManagers;
        void Start() {
        }

        public void addTerrainManager(TerrainManager _terrainManager) {
            // Counts calls, not distinct slots; the stitches are queued on the sixth call.
            cTerrainManagers++;
            int idx = MapNode.CubeTileIndices[_terrainManager.tilePos];
            terrainManagers[idx] = _terrainManager;

            // These five pairs are edges that already touch in the flat cross layout.
            if (cTerrainManagers == 6) {
                addTerrainPairToStitch(new TerrainPair(terrainManagers[1],terrainManagers[0]) );
                addTerrainPairToStitch(new TerrainPair(terrainManagers[1], terrainManagers[4]) );
                addTerrainPairToStitch(new TerrainPair(terrainManagers[1], terrainManagers[5]) );
                addTerrainPairToStitch(new TerrainPair(terrainManagers[1], terrainManagers[2]) );
                addTerrainPairToStitch(new TerrainPair(terrainManagers[3], terrainManagers[2]) );
            }
        }

        private void addTerrainPairToStitch(TerrainPair tp) {
            terrainPairsToStitch.Add(tp);
            MapManager.s.queueTerrainPairToStitch(tp, callBackStitchComplete);
        }

        public void callBackStitchComplete(TerrainPair terrainPair) {
                
            terrainPairsToStitch.Remove(terrainPair);
            if (terrainPairsToStitch.Count == 0) {

                if (MapManager.s.heightBrush != null) {
                    foreach (var tm in terrainManagers) {
                        tm.applyHeightBrush(MapManager.s.heightBrush, 1f, false);
                        tm.applyHeightsToTerrainData();
                    }
                    
                }

                // The remaining seven edges only meet once the faces are folded, so each names the
                // side of each face to join.
                var tp3 = new TerrainPair(terrainManagers[5], terrainManagers[2]); // x- and z+
                tp3.stitchSideToSide(Vector3.right, Vector3.down);

                var tp1 = new TerrainPair(terrainManagers[5], terrainManagers[0]); // x- and z-
                tp1.stitchSideToSide(Vector3.left, Vector3.down);

                var tp2 = new TerrainPair(terrainManagers[0], terrainManagers[4]); // x+ and z-
                tp2.stitchSideToSide(Vector3.forward, Vector3.left);

                var tp5 = new TerrainPair(terrainManagers[4], terrainManagers[2]);
                tp5.stitchSideToSide(Vector3.right, Vector3.forward);

                var tp4 = new TerrainPair(terrainManagers[4], terrainManagers[3]); // x+ and z-
                tp4.stitchSideToSide(Vector3.forward, Vector3.forward);

                var tp6 = new TerrainPair(terrainManagers[5], terrainManagers[3]); // x+ and z-
                tp6.stitchSideToSide(Vector3.back, Vector3.back);

                var tp7 = new TerrainPair(terrainManagers[0], terrainManagers[3]); // x+ and z-
                tp7.stitchSideToSide(Vector3.left, Vector3.right);

                print("buildPlanetFromTerrains!");

                buildPlanetFromTerrains();
            }
        }

        private void buildPlanetFromTerrains() {
            foreach (var tm in terrainManagers) {
                tm.convertToPlanetTile(transform);
            }

            transform.position = Vector3.up * 3000;
        }

        /// <summary>
        /// One slot per entry in MapNode.CubeTileIndices.
        /// </summary>
        TerrainManager[] terrainManagers = new TerrainManager[MapNode.CubeTileIndices.Count];
        List<TerrainPair> terrainPairsToStitch= new List<TerrainPair>();
    }
}
