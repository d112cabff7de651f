/*
 * Keeps a dictionary of live chunks keyed by each chunk's world-space corner (a multiple of
 * Chunk.size on every axis), builds missing chunks in a sphere around the player and unloads those
 * that fall too far behind. init must run before anything else: it creates the dictionary, clamps
 * renderDist for finite worlds, copies the noise settings into tp, finds or creates the player
 * transform and does a first full build. For infinite worlds it then starts a coroutine that calls
 * updateChunks every 0.2 s. Block edits find their chunk by flooring the position to a chunk
 * corner, and edits on a chunk face also rebuild the neighbouring chunk.
 */
using mg;
using Zalritor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Renvofen {
    public class ChunkManager : MonoBehaviour {
        /// <summary>
        /// Singleton set in Awake; FallingBlock and other code reach the manager through
        /// ChunkManager.s.
        /// </summary>
        public static ChunkManager s;
        public static Transform playerTF;

        public bool updateWithDelay = true;
        public bool buildGround = true;
        public int perlinIterations = 32;
        public float altitudeCoef = 4f;
        public float perlinScale = 4f;
        /// <summary>
        /// Diameter of the loaded area in chunks; init derives the radius halfRenderDist from it.
        /// </summary>
        [Range(4, 128)]
        public int renderDist = 8;

        /// <summary>
        /// While false, removeChunk destroys chunks and generateChunk always instantiates new ones,
        /// so chunkPool is never created.
        /// </summary>
        bool poolChunks = false;

        public TerrainProto tp;
        public int seed;
        public GameObject chunkPrefab;

        int halfRenderDist;
        /// <summary>
        /// Unload radius in chunks. With renderDist 8, halfRenderDist is 4 and destroyDist is 6, so
        /// chunks are kept up to 6 * Chunk.size units away.
        /// </summary>
        float destroyDist;

        /// <summary>
        /// Player chunk position from the previous updateChunks call; distant chunks are only
        /// scanned for removal when this changes.
        /// </summary>
        int3 prevInChunkPos = new int3(0,0,0);

        /// <summary>
        /// Keys are the chunk corner positions produced by chunkInt3v, so a lookup must use a
        /// snapped position to hit.
        /// </summary>
        Dictionary<Vector3, Chunk> chunks;
        Dictionary<Vector3, Chunk> chunkPool;
        Transform tf;
        UniCraft uc;

        /// <summary>
        /// True only while buildChunkfabFromBlocks runs; MeshGen.getData reads it through
        /// UniCraft.s.chunkManager to skip terrain-height culling.
        /// </summary>
        [HideInInspector]
        public bool isBuildingChunkfab;

        private void Awake(){
            s = this;
        }

        public void init()
        {
            uc = UniCraft.s;
            chunks = new Dictionary<Vector3, Chunk>();
            if (poolChunks) chunkPool = new Dictionary<Vector3, Chunk>();

            if (!uc.worldIsInfinite) {
                // A finite world cannot show more chunks than its limit, so a larger renderDist is
                // reduced to worldSizeLimit.
                if (renderDist > uc.worldSizeLimit) {
                    print("Clamping renderDist to uc.worldSizeLimit: " + uc.worldSizeLimit);
                    renderDist = uc.worldSizeLimit;
                }
            }

            // Mathf.RoundToInt rounds halves to even, so renderDist 5 gives 2 while renderDist 7
            // gives 4.
            halfRenderDist = Mathf.RoundToInt(renderDist / 2f);
            destroyDist = (float)halfRenderDist+2; 

            tp.perlinIterations = perlinIterations;
            tp.altitudeCoef = altitudeCoef;
            tp.perlinScale = perlinScale;

            var playerGO = GameObject.FindGameObjectWithTag("Player");
            if (playerGO) {
                playerTF = playerGO.transform;
            }

            tf = transform;

            // Without a player, an empty transform at height 15 takes the "Player" tag and layer
            // and becomes the main camera's parent, so the camera follows it.
            if (playerTF == null) {
                playerTF = new GameObject("playerTF").transform;
                playerTF.tag = "Player";
                playerTF.gameObject.layer = LayerMask.NameToLayer("Player");
                playerTF.position = new Vector3(0,15,0);
                Camera.main.transform.position = playerTF.position;
                Camera.main.transform.parent = playerTF;
            }

            // With withDelay false, buildChunkAtRelativePos never asks the loop to stop, so this
            // first call builds every missing chunk in range.
            updateChunks(false);

            // Finite worlds receive only the initial build above and are never updated again.
            if (uc.worldIsInfinite) {
                StartCoroutine(chunkUpdater());
            }
        }

        // this is for entire chunk mesh rebuild: useful for chunks loaded via save files
        public void rebuildChunkContaining(Vector3 pos){
            // Nothing happens when no chunk is loaded at pos.
            Chunk ch = getChunkContaining(pos);
            if (ch != null) {
                ch.buildEveryBlock();
                if (UniCraft.s.buildMeshes) ch.redrawBlocks();
            }
        }

        public void removeBlockAt(Vector3 pos, bool redraw) {
            Chunk ch = getChunkContaining(pos);
            // Block position inside the chunk, taken before removal so the face checks below know
            // whether the block sat on a chunk boundary. If Chunk.size is 16 and pos is (31,5,16),
            // the chunk corner is (16,0,16) and rPos is (15,5,0), so the right and back neighbours
            // are rebuilt.
            Vector3 rPos = ch ? pos - ch.pos.v() : Vector3.zero;
            if (ch) {
                ch.removeBlockAt(pos, redraw);
                // for edge chunk updates, if you remove a known air block, 
                // you still need to update adjacent chunk meshes to be redrawn
                if (rPos.y == Chunk.size-1) {                                       // if right on top of target side, update
                    rebuildChunkContaining(pos + Vector3.up);
                }
                if (rPos.y == 0) {                                                  // if right on bottom of target side, update
                    rebuildChunkContaining(pos + Vector3.down);
                 }
                if (rPos.x == 0) {                                                  // if right on left of target side, update
                    rebuildChunkContaining(pos + Vector3.left);
                }

                if (rPos.x == Chunk.size - 1) {                                     // if right on right of target side, update
                    rebuildChunkContaining(pos + Vector3.right);
                }
                if (rPos.z == 0) {                                                  // if back of target side, update
                    rebuildChunkContaining(pos + Vector3.back);
                }
                if (rPos.z == Chunk.size - 1) {                                     // if front of target side, update
                    rebuildChunkContaining(pos + Vector3.forward);
                }
            }
            else {
                print("WARNING: missing chunk at: " + pos);
            }
        }



        public void addBlockAt(Vector3 pos, Block newBlock, Chunk chunk, bool redraw)
        {
            // With no chunk, the first block prefab is spawned at pos as a free-standing object
            // and the block data is not stored.
            if (chunk == null) {
                Instantiate(uc.blockPrefabs[0], pos, Quaternion.identity);
                print("WARNING: addBlockAt() no chunk: " + chunkInt3v(pos));
                return;
            }
            chunk.addBlockAt(pos, newBlock, redraw);
        }

        public Chunk getChunkContaining(Vector3 pos)
        {
            pos = chunkInt3v(pos);
            return getChunkAt(pos);
        }

        /// <summary>
        /// Snaps a world position to the corner of its chunk. Flooring, rather than truncating,
        /// sends negative coordinates to the chunk below: with size 16, x = -1 becomes -16 and x =
        /// 17 becomes 16.
        /// </summary>
        public Vector3 chunkInt3v(Vector3 pos)
        {
            
            pos.x = Mathf.FloorToInt(pos.x / Chunk.size) * Chunk.size;
            pos.y = Mathf.FloorToInt(pos.y / Chunk.size) * Chunk.size;
            pos.z = Mathf.FloorToInt(pos.z / Chunk.size) * Chunk.size;

            return pos;
        }

        /// <summary>
        /// Returns null when no chunk is stored at that exact corner.
        /// </summary>
        public Chunk getChunkAt(Vector3 pos){
            Chunk ch;
            chunks.TryGetValue(pos, out ch);
            return ch;
        }


        /// <summary>
        /// Runs for as long as this coroutine is alive on the component, with one update every 0.2
        /// s.
        /// </summary>
        public IEnumerator chunkUpdater() {
            while (true) 
            {
                updateChunks(updateWithDelay);
                yield return new WaitForSeconds(.2f);
            }
        }

        public void updateChunks(bool withDelay)
        {
            tp.perlinIterations = perlinIterations;
            tp.altitudeCoef = altitudeCoef;
            tp.perlinScale = perlinScale;
            int3 playerPos = new int3(playerTF.position);

            // The unload scan runs only on the first update after the player enters a different
            // chunk.
            if (uc.uniPlayer.inChunkPos != prevInChunkPos) { // if in a different chunk
                // Chunks are collected first and removed afterwards because removeChunk deletes
                // entries from chunks, which would break the enumeration of chunks.Values.
                List<Chunk> removeChunkList = new List<Chunk>();
                foreach (Chunk ch in chunks.Values){
                    if (ch == null) continue;
                    // Measured from the player to the chunk's corner transform. With destroyDist 6
                    // and Chunk.size 16, the limit is 96 units.
                    if (Vector3.Distance(playerTF.position, ch.tf.position) > destroyDist * Chunk.size){
                        removeChunkList.Add(ch);
                    }
                }
                if (removeChunkList.Count > 0) {
                    foreach (Chunk ch in removeChunkList){
                        removeChunk(ch);
                    }
                }
            }
           
            prevInChunkPos = uc.uniPlayer.inChunkPos;

            ///Even and Odd are tricky because chunks are generated around the player
            ///so you can get errant single chunks unless we pad our worldSizeLimit to a large odd number
            ///Eg... worldSize of 10 gives you  5, 6, 7, 8, 9, 10, [0], -1, -2, -3, -4, -5 chunks, and the -Size numbers are asymertical, dependong on biome
            if (uc.worldSizeLimit == 1) {
                // Only the origin chunk is built, and it is built without checking the distance
                // limit.
                buildChunkAtRelativePos(Vector3.zero, Vector3.zero, withDelay);
                return;
            } 

            int rad = halfRenderDist;

            //not efficient checking all of these done repeatedly below bottom, but accomodates flying
            //Main Building Loop
            for (int y = rad; y > -rad; --y) {
                for (int x = -rad; x < rad+1; ++x) {
                    for (int z = -rad; z < rad+1; ++z) {
                        // A true result ends the whole sweep for this call, which spreads chunk
                        // building over later coroutine ticks.
                        if (buildChunkAtRelativePos(new Vector3(x, y, z), playerPos.v(), withDelay)) return;
                    }
                }
            }
        }




        /// <summary>
        /// chunkGridPos is an offset in chunk units and relativePos is the player's world position.
        /// The method returns true only to ask updateChunks to stop building for this call.
        /// </summary>
        bool buildChunkAtRelativePos(Vector3 chunkGridPos, Vector3 relativePos, bool withDelay = false) {
            if (!uc.worldIsInfinite) {
                // Only the x and z components of the offset are compared with the limit; y is not
                // bounded.
                if (Mathf.Abs(chunkGridPos.x) > uc.worldSizeLimit || Mathf.Abs(chunkGridPos.z) > uc.worldSizeLimit) {
                    print("aborting chunkGridPos outside worldSizeLimit: " + chunkGridPos);
                    return false;
                }
            }

            Vector3 pos = new Vector3(chunkGridPos.x*Chunk.size, chunkGridPos.y*Chunk.size, chunkGridPos.z*Chunk.size) ;

            // add circular renderDist (else the chunks are more rectangular)
            if (pos.magnitude < Chunk.size * renderDist * 0.5f) {
                pos += relativePos;
                // Adding the player position and snapping aligns the offset to the chunk grid. The
                // player at (20,3,-5) with offset (16,0,0) gives (36,3,-5), which snaps to
                // (32,0,-16).
                pos = chunkInt3v(pos);
            
                // if there's no chunk there build one
                if (getChunkAt(pos) == null) {
                    generateChunk(new int3(pos), withDelay);
                    // !! specific base terrain fix to prevent floating chunks/hard edges with grass !!
                    if (uc.getHeight((int)pos.x, (int)pos.z) >= pos.y){           // SKIP if there's no ground above!!
                        // With delay enabled, building stops for this tick after a new chunk in
                        // the player's own layer whose terrain column reaches at least its corner
                        // y. Chunks built earlier in the same sweep stay.
                        if (withDelay && chunkGridPos.y == 0) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For chunks the player has not changed, each non-null block's entry is removed from
        /// uc.blocks by its position. Player-influenced chunks keep their blocks registered there
        /// after the chunk object goes.
        /// </summary>
        public void removeChunk(Chunk _chunk) {
            if (!_chunk.isPlayerInfluenced) {
                if (_chunk.blocks != null){
                    Block[,,] blocks = _chunk.blocks;
                    int xMax = blocks.GetUpperBound(0);
                    int yMax = blocks.GetUpperBound(1);
                    int zMax = blocks.GetUpperBound(2);
                    for (int x = blocks.GetLowerBound(0); x <= xMax; x++) {
                        for (int y = blocks.GetLowerBound(1); y <= yMax; y++) {
                            for (int z = blocks.GetLowerBound(2); z <= zMax; z++) {
                                Block b = blocks[x, y, z];
                                if (b != null) {
                                    uc.blocks.Remove(b.pos);
                                }
                            }
                        }
                    }
                }
            }
            chunks.Remove(_chunk.pos.v());

            if (poolChunks) {
                if (!chunkPool.ContainsKey(_chunk.pos.v())) {
                    chunkPool.Add(_chunk.pos.v(), _chunk);
                    _chunk.setEnabled(false);
                }
            }
            else {
                // A mesh created at runtime is not freed together with its GameObject, so the
                // chunk's last drawn mesh is destroyed separately.
                Destroy(_chunk.GetComponent<MeshFilter>().sharedMesh); // the one its last draw made
                Destroy(_chunk.gameObject);
            }
        }


        /// <summary>
        /// Registers a chunk at pos and fills it. When pooling, the first pooled chunk the
        /// dictionary yields is taken out and moved here. In every other case chunkTF stays null
        /// and a new prefab instance is made.
        /// </summary>
        public Chunk generateChunk(int3 pos, bool withDelay)
        {
            // attempt to get from chunkPool
            Chunk ch = null;
            Transform chunkTF = null;

            if (poolChunks) {
                if (chunkPool.Count > 0) {
                    if (!chunkPool.TryGetValue(pos.v(), out ch)) {
                        ch = chunkPool.First().Value;

                        chunkPool.Remove(ch.pos.v());
                        chunkTF = ch.transform;
                        if (chunkTF == null) print("WARNING chunkTF==" + chunkTF + ":" + ch.pos.v());
                    }
                }
            }

            if (chunkTF == null) {
                chunkTF = Instantiate(chunkPrefab, pos.v(), Quaternion.identity).transform;
                ch = chunkTF.GetComponent<Chunk>();
            }
            
            chunkTF.name = pos.x + ":" + pos.y + ":" + pos.z + " Chunk";
            chunkTF.parent = uc.worldTF;
            chunkTF.position = pos.v();
            // Dictionary.Add throws on a duplicate key; buildChunkAtRelativePos calls this only
            // after getChunkAt returned null.
            chunks.Add(pos.v(), ch);

            // buildGround and withDelay are passed through unchanged to the chunk's own block
            // generation.
            ch.buildBlocks(buildGround, withDelay);
            return ch;
        }

        // main end-of-game Chunkfab save creator
        public GameObject buildChunkfabFromBlocks(List<Block> connectedBlocks){
            print("buildChunkfabFromBlocks: " + connectedBlocks.Count);
            // Setting the flag before addBlocks and redrawBlocks makes MeshGen cull faces only
            // against blocks inside this chunk, never against terrain height. It is cleared again
            // before returning.
            isBuildingChunkfab = true;
            var chunkObj = Instantiate(chunkPrefab, Vector3.zero, Quaternion.identity);
            var ch = chunkObj.GetComponent<Chunk>();
            ch.isChunkfab = true;
            chunkObj.name = "Chunkfab";
            chunkObj.transform.position = Vector3.zero;
            chunkObj.GetComponent<MeshCollider>().convex = true;
            // send the blocklist to this chunk
            ch.addBlocks(connectedBlocks);
            ch.redrawBlocks();
            chunkObj.isStatic = false;
            isBuildingChunkfab = false;
            return chunkObj;
		}
    }

}
