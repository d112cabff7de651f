/*
 * Holds the block world's shared state in one scene singleton: edited blocks by position, cached
 * and edited ground heights per column, and marching-cube density edits per cell. Block placement
 * and removal go through addBlock, which updates the block dictionary, the list of player-built
 * blocks, support links and the chunk meshes through ChunkManager. Removing a block rechecks the
 * structures that leaned on it and hands them to BlockStateManager to fall when none of them
 * touches the ground. getSolidBlock checks the edited blocks before the chunk's own array, so any
 * dictionary entry, air included, overrides generated terrain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zalritor;

namespace Renvofen
{
    // Hub of the block world: the edited blocks, the ground heights, the marching-cube edits, building and collapsing.
    public class UniCraft : MonoBehaviour
    {
        public enum ChunkfabType { ToolGhost, Car, Blueprint }

        /// <summary>
        /// Set in Awake, so reads made before any UniCraft has woken see null.
        /// </summary>
        public static UniCraft s;

        public GameObject[] blockPrefabs;
        public bool buildMeshes = true;
        public bool buildSurfaceGroundOnly = true;
        public bool groundHasCubesOnly;
        public bool worldIsInfinite = true;
        public int worldSizeLimit;
        public bool terraGenSculptEnabled = true;
        public Transform worldTF;

        [HideInInspector] public UniPlayer uniPlayer;
        [HideInInspector] public BlockStateManager blockStateManager;
        [HideInInspector] public BlueprintManager blueprintManager;
        [HideInInspector] public ChunkManager chunkManager;
        [HideInInspector] public Blueprint nonPhysicalBlueprint;
        [HideInInspector] public bool blueprintIsChangedFromOriginal;
        /// <summary>
        /// An air entry marks a removed cell and hides whatever the chunk holds there; keys match
        /// only exactly equal vectors.
        /// </summary>
        public Dictionary<Vector3, Block> blocks = new Dictionary<Vector3, Block>();
        /// <summary>
        /// Replaced rather than cleared on each updateAllConnectedBlocks call, so a list kept from
        /// an earlier call does not change.
        /// </summary>
        public List<Block> allConnectedBlocks = new List<Block>();

        Dictionary<Vector2, int> heights = new Dictionary<Vector2, int>(); // noise heights, cached
        /// <summary>
        /// Checked before the noise cache, so an edit wins even for a column whose height was
        /// already cached.
        /// </summary>
        Dictionary<Vector2, int> alteredHeights = new Dictionary<Vector2, int>();
        Dictionary<Vector3, float> marchingDensities = new Dictionary<Vector3, float>();
        List<Block> builtBlocks = new List<Block>(); // blocks built by addBlock, in build order
        Dictionary<Block, GameObject> partObjects = new Dictionary<Block, GameObject>(); // the object of each axel, wheel and seat
        /// <summary>
        /// Until Start has initialised the chunks, getSolidBlock returns null and canEditBlockAt
        /// returns false instead of touching chunk data.
        /// </summary>
        bool chunksReady;

        void Awake() {
            s = this;
            blueprintManager = new BlueprintManager(this);
            nonPhysicalBlueprint = new Blueprint();
            if (worldTF == null) worldTF = transform;
        }

        // runs after Game.Start (the client Player), MeshGen.Start and BlockStateManager.Start: the scene makes UniCraft after them
        void Start() {
            chunkManager = ChunkManager.s != null ? ChunkManager.s : FindObjectOfType<ChunkManager>();
            blockStateManager = FindObjectOfType<BlockStateManager>();
            uniPlayer = FindObjectOfType<UniPlayer>();
            // The chunks are initialised before chunksReady is set and before the player
            // initialises, so both see usable chunk lookups.
            chunkManager.init();
            chunksReady = true;
            if (uniPlayer != null) uniPlayer.init();
        }

        //----- ground heights -----
        public int getHeight(int x, int z) {
            return getHeight(new Vector2(x, z));
        }

        public int getHeight(Vector2 xz) {
            int h;
            if (alteredHeights.TryGetValue(xz, out h)) return h;
            if (heights.TryGetValue(xz, out h)) return h;
            // Falls back to the ChunkManager singleton, so heights can be read before Start has
            // filled the field.
            TerrainProto tp = chunkManager != null ? chunkManager.tp : ChunkManager.s.tp;
            float scale = Mathf.Max(0.01f, tp.perlinScale) * Chunk.size;
            float sum = 0f, amp = 1f, ampSum = 0f, freq = 1f / scale;
            // Each octave halves the amplitude and doubles the frequency; the 0.01 cutoff allows
            // at most seven octaves (amplitudes 1 down to 1/64), whatever perlinIterations says.
            for (int i = 0; i < tp.perlinIterations && amp > 0.01f; i++) {
                sum += Mathf.PerlinNoise(1000.5f + xz.x * freq, 1000.5f + xz.y * freq) * amp;
                ampSum += amp;
                amp *= 0.5f;
                freq *= 2f;
            }
            // Dividing by the summed amplitudes brings n back into Mathf.PerlinNoise's range; with
            // zero iterations n is 0 and every height is 1.
            float n = ampSum > 0 ? sum / ampSum : 0f;
            // Example: n = 0.5 and altitudeCoef 20 give 1 + 10 = 11.
            h = 1 + Mathf.FloorToInt(n * tp.altitudeCoef);
            heights[xz] = h;
            return h;
        }

        public void alterHeightAt(Vector2 xz, int h) {
            alteredHeights[xz] = h;
        }

        // raises the column's ground so that it touches the block at pos from below
        public void alterHeightToTouch(Vector3 pos) {
            Vector2 xz = new Vector2(pos.x, pos.z);
            // Only raises the ground: a block at y 5 lifts a column lower than 4 to 4 and leaves
            // higher ground alone.
            if (getHeight(xz) < (int)pos.y - 1) alterHeightAt(xz, (int)pos.y - 1);
        }

        //----- the block store -----
        public void insertIntoBlocks(Vector3 pos, Block b) {
            blocks[pos] = b;
        }

        public Block getBlockAt(Vector3 pos) {
            Block b;
            blocks.TryGetValue(pos, out b);
            return b;
        }

        public Block getSolidBlock(Vector3 pos) {
            Block b;
            if (blocks.TryGetValue(pos, out b)) return b.type == BlockType.air ? null : b;
            if (!chunksReady) return null;
            Chunk ch = chunkManager.getChunkContaining(pos);
            if (ch == null || ch.blocks == null) return null;
            // Integer casts give the cell within the chunk; anything outside 0..Chunk.size-1 is
            // treated as empty.
            Vector3 l = pos - ch.pos.v();
            int x = (int)l.x, y = (int)l.y, z = (int)l.z;
            if (x < 0 || y < 0 || z < 0 || x >= Chunk.size || y >= Chunk.size || z >= Chunk.size) return null;
            b = ch.blocks[x, y, z];
            return b != null && b.type != BlockType.air ? b : null;
        }

        public Block getSolidBlockBelow(Vector3 pos) {
            return getSolidBlock(pos + Vector3.down);
        }

        public void addTerrainBlock(Vector3 pos, Quaternion rot, Block b, Chunk ch) {
            b.pos = pos;
            b.rot = Block.getRotationNum(rot);
            // Terrain goes only into the chunk, not into builtBlocks, so isGrounded counts it as
            // ground.
            ch.addBlockAt(pos, b, false);
        }

        // an air block removes what is at pos; isPhysical false only records the block in the ghost blueprint
        public Block addBlock(Vector3 pos, Quaternion rot, ref Block b, bool isPhysical = true, bool isPlayerEdited = true, bool redraw = true) {
            b.pos = pos;
            b.rot = Block.getRotationNum(rot);
            // A ghost placement stops here, leaving the world, the chunks and the edit flag
            // untouched.
            if (!isPhysical) {
                nonPhysicalBlueprint.addBlock(b);
                return b;
            }
            if (isPlayerEdited) blueprintIsChangedFromOriginal = true;
            if (b.type == BlockType.air) {
                // The old block is read before the chunk removal so its part object and dependants
                // can still be cleaned up.
                Block old = getSolidBlock(pos);
                if (old != null) builtBlocks.Remove(old);
                if (old != null && partObjects.Remove(old, out GameObject part)) Destroy(part);
                chunkManager.removeBlockAt(pos, redraw); // a chunk's first removal puts its ground blocks into blocks
                // Written after the chunk removal, so the air entry hides whatever the chunk held
                // in this cell.
                blocks[pos] = b;
                if (old != null && old.dependants != null) {
                    foreach (Block d in old.dependants) {
                        // Every dependant loses the removed support before any structure is
                        // rechecked.
                        if (d.supportBlocks != null) d.supportBlocks.Remove(old);
                    }
                    // The loop runs over a copy, so the dependants collection can change while
                    // structures are rechecked and dropped. Each recheck walks the dependant's
                    // whole structure.
                    foreach (Block d in old.dependants.ToArray()) {
                        if (d.state == 0 && builtBlocks.Contains(d)) updateAllConnectedBlocks(d.pos, true, true, false);
                    }
                }
                return b;
            }
            blocks[pos] = b;
            builtBlocks.Add(b);
            Chunk ch = chunkManager.getChunkContaining(pos);
            if (b.type == BlockType.axel || b.type == BlockType.wheel || b.type == BlockType.driver) {
                // a part placed inside a vehicle's entry sphere is fixed to that vehicle (its wheels find the car at their root)
                Collider entry = Array.Find(Physics.OverlapSphere(pos, 0.1f), c => c.name == "EntrySphere");
                Transform holder = entry != null ? entry.transform.parent : (ch != null ? ch.tf : null);
                // Prefabs are indexed by (int)type - 1, so an axel (3) uses blockPrefabs[2].
                GameObject go = Instantiate(blockPrefabs[(int)b.type - 1], pos, rot, holder);
                partObjects[b] = go;
                if (b.type == BlockType.driver && uniPlayer != null) uniPlayer.curDriverBlock = go.transform;
            }
            linkSupports(b);
            chunkManager.addBlockAt(pos, b, ch, redraw);
            return b;
        }

        // the solid neighbours below and beside hold a block up
        void linkSupports(Block b) {
            // Skipping up means a block resting on top of another never counts as its support.
            for (int d = 0; d < Block.directionVs.Length; d++) {
                if (Block.directionVs[d] == Vector3.up) continue;
                Block n = getSolidBlock(b.pos + Block.directionVs[d]);
                if (n != null && n.isSupport) b.addSupportBlock(n);
            }
        }

        bool isGrounded(Block b) {
            // Grounded when something solid sits directly below and the column's ground reaches
            // within one cell, or when any neighbour is solid but not player-built, such as chunk
            // terrain.
            if (b.pos.y - 1 <= getHeight((int)b.pos.x, (int)b.pos.z) && getSolidBlockBelow(b.pos) != null) return true;
            foreach (Vector3 dv in Block.directionVs) {
                Block n = getSolidBlock(b.pos + dv);
                if (n != null && !builtBlocks.Contains(n)) return true; // ground
            }
            return false;
        }

        // fills allConnectedBlocks with the built blocks joined face to face to the one at pos; relinks their supports,
        // and lets the whole structure fall when none of it rests on the ground
        public void updateAllConnectedBlocks(Vector3 pos, bool relinkSupports, bool dropUnsupported, bool log) {
            allConnectedBlocks = new List<Block>();
            Block root = getSolidBlock(pos);
            // Only player-built blocks start a walk; otherwise the list stays empty.
            if (root == null || !builtBlocks.Contains(root)) return;
            var seen = new HashSet<Block> { root };
            var open = new Queue<Block>();
            open.Enqueue(root);
            while (open.Count > 0) {
                Block b = open.Dequeue();
                allConnectedBlocks.Add(b);
                foreach (Vector3 dv in Block.directionVs) {
                    Block n = getSolidBlock(b.pos + dv);
                    // seen.Add returns false for blocks already visited, so each block is queued
                    // once.
                    if (n != null && builtBlocks.Contains(n) && seen.Add(n)) open.Enqueue(n);
                }
            }
            if (relinkSupports) {
                foreach (Block b in allConnectedBlocks) linkSupports(b);
            }
            if (log) print("updateAllConnectedBlocks: " + allConnectedBlocks.Count + " blocks from " + pos);
            // A single grounded block anywhere in the structure keeps all of it up.
            if (dropUnsupported && !allConnectedBlocks.Exists(isGrounded)) {
                foreach (Block b in allConnectedBlocks.ToArray()) blockStateManager.fall(b);
            }
        }

        public bool canEditBlockAt(Vector3 pos) {
            if (pos.y <= 0 || !chunksReady) return false;
            Block b = getSolidBlock(pos);
            if (b != null && b.isInvincible) return false;
            return worldIsInfinite || chunkManager.getChunkContaining(pos) != null;
        }

        // a block attaches to a free cell above the floor that touches a block or the ground; a wheel needs the block it is aimed at
        public bool canAttach(Vector3 pos, BlockType type, Vector3 hitNormal, Vector3 localEuler, Block hitBlock) {
            if (pos.y <= 0 || getSolidBlock(pos) != null) return false;
            if (type == BlockType.wheel) return hitBlock != null;
            // Example: with ground height 4, a cell at y 5 touches the ground, because 4 >= 5 - 1.
            if (hitBlock != null || getHeight((int)pos.x, (int)pos.z) >= (int)pos.y - 1) return true;
            foreach (Vector3 dv in Block.directionVs) {
                if (getSolidBlock(pos + dv) != null) return true;
            }
            return false;
        }

        //----- chunkfabs: tool ghost, car, blueprint -----
        public void chunkCollapseToPrefab(Chunk ch, Transform parent, ChunkfabType type, bool isPhysical) {
            if (type == ChunkfabType.ToolGhost) {
                List<Block> ghostBlocks = nonPhysicalBlueprint.blocks;
                GameObject fab;
                // The Count check is needed because TrueForAll on an empty list returns true.
                if (ghostBlocks.Count > 0 && ghostBlocks.TrueForAll(b => chunkManager.getChunkContaining(b.pos) != null)) {
                    fab = chunkManager.buildChunkfabFromBlocks(ghostBlocks);
                    fab.GetComponent<MeshCollider>().enabled = false;
                } else {
                    fab = new GameObject("Chunkfab"); // nothing to mesh against here: an empty ghost
                }
                fab.transform.parent = parent;
                fab.transform.localPosition = Vector3.zero;
                return;
            }
            Block root = null;
            if (type == ChunkfabType.Car && uniPlayer != null && uniPlayer.curDriverBlock != null) {
                root = getSolidBlock(uniPlayer.curDriverBlock.position);
            }
            if (root == null && ch != null) {
                // Without a driver, the first block built in this chunk, in build order, is the
                // root.
                root = builtBlocks.Find(b => chunkManager.getChunkContaining(b.pos) == ch);
            }
            if (root == null) {
                print("chunkCollapseToPrefab: nothing built in " + (ch != null ? ch.name : "no chunk"));
                return;
            }
            if (type == ChunkfabType.Blueprint) {
                // Saving a blueprint leaves the world unchanged.
                blueprintManager.saveNewBlueprint(new Blueprint(), root);
                return;
            }
            // Car: the connected blocks leave the world and become the car's body
            updateAllConnectedBlocks(root.pos, true, false, true);
            // The blocks are copied because later calls replace allConnectedBlocks.
            List<Block> carBlocks = new List<Block>(allConnectedBlocks);
            GameObject body = chunkManager.buildChunkfabFromBlocks(carBlocks);
            body.transform.SetParent(parent, true);
            foreach (Block b in carBlocks) {
                builtBlocks.Remove(b);
                // Each cell is marked air so that the chunk's contents there stay hidden.
                blocks[b.pos] = new Block(2, BlockType.air);
                chunkManager.removeBlockAt(b.pos, true);
            }
            if (uniPlayer != null && uniPlayer.curDriverBlock != null) uniPlayer.curDriverBlock.SetParent(parent, true);
            PlayerEntity car = parent.GetComponent<PlayerEntity>();
            if (car != null) car.isBuilt = true;
        }

        // from edit mode to driving the built vehicle: the client Player just added to it takes it as its entity
        public void startTestMode() {
            if (uniPlayer != null) uniPlayer.editMode = false;
            Game g = Game.s;
            // Edit mode is already off when these early returns leave the car untouched.
            if (g == null || g.client == null) return;
            PlayerEntity car = g.client.GetComponent<PlayerEntity>();
            if (car == null) return;
            car.enabled = true;
            car.init();
            car.insertPlayer(g.client);
            Rigidbody rb = car.GetComponent<Rigidbody>();
            if (rb != null) {
                // Turning kinematic off hands the car over to the physics engine.
                rb.isKinematic = false;
                rb.WakeUp();
            }
            Game.setCursor(false);
        }

        //----- marching-cubes edits -----
        public void addMarchingDensity(Vector3 cell, float newAbsDensity) {
            // Stores an absolute density, replacing any earlier edit of the cell.
            marchingDensities[cell] = newAbsDensity;
        }

        public float getMarchingDensityAt(Vector3 cell) {
            float d;
            // A cell that was never edited reads as -999999.
            return marchingDensities.TryGetValue(cell, out d) ? d : -999999f; // -999999: cell never edited
        }
    }
}
