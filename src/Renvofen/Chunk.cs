/*
 * Builds and draws one 16-cube of blocks at the GameObject's world position, plus a dictionary of
 * overhang blocks whose local x or z falls outside the cube. buildBlocks is the entry point. It
 * re-adds player-created blocks from UniCraft, or generates surface ground from the height map,
 * and then draws or initializes. Ground generation places cubes, adds wedges, corners and tridges
 * on slopes, and uses raiseGround to fill steep drops, even into the chunk below. buildEveryBlock
 * lazily fills everything under the surface and then marks it player created. Drawing is a
 * coroutine that merges per-block mesh data; isDrawing and redrawQueued keep draws from
 * overlapping. init must run before blocks or osBlocks are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Renvofen;

namespace Renvofen{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Chunk : MonoBehaviour{	// Component
        /// <summary>
        /// Set only in buildBlocks, and the ground and fill methods read it, so buildBlocks has to
        /// run first.
        /// </summary>
        UniCraft uc;
        MeshRenderer rend;
        MeshCollider col;
        [HideInInspector]
        public Transform tf;//cache transform
        /// <summary>
        /// Becomes true when a player-created block lands in a world chunk or any block is removed.
        /// It turns off ground generation and delayed drawing in buildBlocks.
        /// </summary>
        public bool isPlayerInfluenced;
        /// <summary>
        /// When true, each draw also feeds the collider and sets the layer, and setEnabled toggles
        /// the collider.
        /// </summary>
        public bool hasMeshCollider;
        /// <summary>
        /// Null until init; indexed [x, y, z] in local cell coordinates from 0 to size - 1.
        /// </summary>
        public Block[,,] blocks = null;
        public bool isChunkfab =false;

        bool doBuildGround;
        public static readonly int size = 16;
        /// <summary>
        /// buildGround scans from -os to size + os on x and z, so slope shapes at chunk edges can
        /// see their neighbours; cells outside the cube end up in osBlocks.
        /// </summary>
        static int os = 1;//overhang
        /// <summary>
        /// Keyed by exact local coordinates. addBlockAt puts any block whose x or z is out of range
        /// here, whatever its y.
        /// </summary>
        public Dictionary<Vector3, Block> osBlocks = null;

        /// <summary>
        /// Counts filled cells of blocks only, not osBlocks. addBlockAt adds one only when the cell
        /// was empty, and removeBlockAt subtracts one.
        /// </summary>
        public int numBlocks;
        /// <summary>
        /// World origin of the chunk, truncated from transform.position in buildBlocks.
        /// </summary>
        public int3 pos;
        /// <summary>
        /// True once the fill below the surface is done. A chunk that was player influenced when
        /// built also counts as filled.
        /// </summary>
        bool everyBlockBuilt = false;
        int chunkX, chunkZ;// chunk's position in chunks units
        [HideInInspector]
        public int highestY = -2147483647;
        [HideInInspector]
        public bool isDrawing = false;

        void Awake() {
            // addBlockAt converts world positions to local ones with this cached transform.
            tf = transform;
        }

        bool inited = false;
        /// <summary>
        /// rend is only assigned in init, so this must not run before init.
        /// </summary>
        public void setEnabled(bool _bool) { //not for chunkfabs
            rend.enabled = _bool;
            if(hasMeshCollider) {
                col.enabled = _bool;
            }
        }

        public void buildBlocks(bool doBuildGround, bool withDelay) {
            this.doBuildGround = doBuildGround;
            // Each rebuild starts unfilled; the first player-created block found below triggers
            // buildEveryBlock through addBlockAt.
            everyBlockBuilt = false;
            uc = UniCraft.s;

            Vector3 chunkPos = transform.position;
            pos = new int3((int)chunkPos.x, (int)chunkPos.y, (int)chunkPos.z);

            for(int x = 0; x < size; x++) {
                for(int y = 0; y < size; y++) {
                    for(int z = 0; z < size; z++) {
                        // All 4096 cells are checked against UniCraft, and only player-created
                        // blocks are copied in, each at its own stored position.
                        Block tempBlock = uc.getBlockAt(new Vector3(x + pos.x, y + pos.y, z + pos.z));
                        if(tempBlock != null && tempBlock.isPlayerCreated) {
                            isPlayerInfluenced = true;
                            addBlockAt(tempBlock.pos, tempBlock, false);
                        }
                    }
                }
            }

            // Any player-created block already forced the fill through addBlockAt, so only an
            // untouched chunk stays unfilled here.
            everyBlockBuilt = isPlayerInfluenced;

            if(doBuildGround && !isPlayerInfluenced) { //if something is built in chunk, no ground is built to save on update and memory cost
                buildGround();
            }
            if(UniCraft.s.buildMeshes) {
                // Drawing runs init when needed, and only untouched chunks draw in delayed passes.
                redrawBlocks(withDelay && (!isPlayerInfluenced));
            } else {
                init();
            }

            // When surface-only building is off, the full fill happens now instead of waiting for
            // the first edit.
            if(UniCraft.s.buildSurfaceGroundOnly == false) {
                if(!inited) {
                    init();
                }
                buildEveryBlock();
            }
        }//end buildBlocks

        /// <summary>
        /// Puts a cube in every empty cell whose world height is above 0 and at or below the height
        /// map. Every block in the cube is then marked player created and handed to
        /// uc.insertIntoBlocks, so a later buildBlocks copies them back through the player-created
        /// path.
        /// </summary>
        public void buildEveryBlock() {
            if(everyBlockBuilt) {
                return;
            }

            //ground is built lazily when necessary
            for(int y = 0; y < size; y++) {
                // Cells at world y 0 or below are never filled here. For example, in a chunk with
                // pos.y 0, local layer 0 is skipped.
                if(y + pos.y > 0) {
                    for(int x = 0; x < size; x++) {
                        for(int z = 0; z < size; z++) {
                            if(uc.getHeight((x + pos.x), (z + pos.z)) >= pos.y + y && blocks[x, y, z] == null) {
                                addGroundBlock(x, y, z);
                            } //no wedges
                        }
                    }
                }
            }
            everyBlockBuilt = true;

            //afterwards make all ground blocks player created
            for(int y = 0; y < size; y++) {
                for(int x = 0; x < size; x++) {
                    for(int z = 0; z < size; z++) {
                        Block b = blocks[x, y, z];
                        if(b != null && !b.isPlayerCreated) {
                            b.isPlayerCreated = true;
                            uc.insertIntoBlocks(b.pos, b);//bring to itemBlocks
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the column at heightPos to height h, where heightPos.y holds world z, and stacks
        /// cubes from h down to just above the old height. Example: old height 3, h 6, pos.y 0
        /// gives cubes at y 6, 5 and 4.
        /// </summary>
        void raiseGround(Vector2 heightPos, int h) {
            int origY = uc.getHeight(heightPos); //get current GroundHeight

            int x = (int)heightPos.x - pos.x; //chunk local coords
            int y = h - pos.y;
            int z = (int)heightPos.y - pos.z;

            // The height changes before the cubes are added, so addGroundBlock flags the block at
            // h as the new surface.
            uc.alterHeightAt(heightPos, h); //don't forget to update height

            while(y + pos.y > origY) { //move area up to uc.groundHeight
                // The loop reaches at most one chunk below; a drop deeper than that stops with a
                // warning and leaves the rest unfilled.
                if(y < -size) {//prevent eternal loop
                    print("WARNING: steepness limit exceeded!");
                    return;
                }
                if(y < 0) {
                    int3 belowPos = new int3(pos.v() + Vector3.down*size);
                    Chunk chunkBelow = ChunkManager.s.getChunkAt(belowPos.v());
                    if(chunkBelow == null) {
                        // A missing lower chunk is generated without ground, and the cube goes
                        // into it at y + size.
                        chunkBelow = ChunkManager.s.generateChunk(belowPos, false);
                    }
                    chunkBelow.addGroundBlock(x, y+size, z);
                    if(UniCraft.s.buildMeshes) {
                        chunkBelow.redrawBlocks();
                    }
                } else {
                    addGroundBlock(x, y, z);
                }
                y--;
            }
        }

        /// <summary>
        /// Works on an 18 by 18 area that includes the one-cell overhang, in three passes. The
        /// first places surface cubes and wedges, the second places outer corners above them, and
        /// the third places inner tridges. Vector2.up and Vector2.down step along world +z and -z.
        /// </summary>
        void buildGround() {
            //flat ground
            for(int x = -os; x < size + os; x++) {
                for(int z = -os; z < size + os; z++) { //for first pass add all cubes, overhang needed for corners
                    //############# actual ground level ################
                    Vector2 worldPos = new Vector2(x + pos.x, z + pos.z);
                    int groundHeight = uc.getHeight(worldPos);
                    // Only columns whose surface height falls inside this chunk's vertical range
                    // are handled.
                    if(groundHeight >= pos.y && groundHeight < pos.y + size) {
                        int localY = groundHeight - pos.y;

                        addGroundBlock(x, localY, z);

                        int heightSouth = uc.getHeight(worldPos + Vector2.down);
                        int heightNorth = uc.getHeight(worldPos + Vector2.up);
                        int heightWest = uc.getHeight(worldPos + Vector2.left);
                        int heightEast = uc.getHeight(worldPos + Vector2.right);

                        if(!uc.groundHasCubesOnly) {
                            // For each lower neighbour, a wedge goes at that neighbour's x/z on
                            // the same layer as this cube. West uses rotation 0, east 2, north 1
                            // and south 3. A drop of two or more first raises the neighbour to
                            // groundHeight - 1, so slopes descend one layer per cell.
                            if(heightWest < groundHeight) { //wedges
                                addGroundBlock(x - 1, localY, z, BlockType.wedge, 0);
                                if(heightWest < groundHeight - 1) {
                                    raiseGround(worldPos + Vector2.left, groundHeight - 1);
                                }
                            }
                            if(heightEast < groundHeight) {
                                addGroundBlock(x + 1, localY, z, BlockType.wedge, 2);
                                if(heightEast < groundHeight - 1) {
                                    raiseGround(worldPos + Vector2.right, groundHeight - 1);
                                }
                            }
                            if(heightNorth < groundHeight) {
                                addGroundBlock(x, localY, z + 1, BlockType.wedge, 1);
                                if(heightNorth < groundHeight - 1) {
                                    raiseGround(worldPos + Vector2.up, groundHeight - 1);
                                }
                            }
                            if(heightSouth < groundHeight) {
                                addGroundBlock(x, localY, z - 1, BlockType.wedge, 3);
                                if(heightSouth < groundHeight - 1) {
                                    raiseGround(worldPos + Vector2.down, groundHeight - 1);
                                }
                            }
                        }
                    }
                }
            }

            // With nothing built there is nothing for corners to join, so both corner passes are
            // skipped.
            if(numBlocks == 0) {
                return;
            }

            //CORNERS !!! ################################################
            if(!uc.groundHasCubesOnly) {//outer overhang needed for corners to calc correct position and to determine cubes that need corners
                                        //outer corners
                for(int x = -os; x < size + os; x++) {
                    for(int z = -os; z < size + os; z++) {
                        // Corners sit one layer above the surface cube of their column, on the
                        // layer where neighbouring wedges were placed.
                        int groundHeight = uc.getHeight(new Vector2(x + pos.x, z + pos.z)) + 1;

                        if(groundHeight >= pos.y && groundHeight < pos.y + size) {
                            int localY = groundHeight - pos.y;

                            Block block1 = getBlock(x - 1, localY, z), block2 = getBlock(x, localY, z + 1);
                            // Two neighbouring wedges with matching rotations get a corner between
                            // them, and two neighbouring cubes get a corner with a different
                            // rotation. addGroundBlock may replace a wedge here, but it never
                            // replaces a cube.
                            if(block1 != null && block2 != null) {
                                if(block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(block1.rot == 1 && block2.rot == 0) {
                                        addGroundBlock(x, localY, z, BlockType.corner, 0);//SouthEast
                                    }
                                } else if(block1.type == BlockType.cube && block2.type == BlockType.cube) {
                                    addGroundBlock(x, localY, z, BlockType.corner, 2);
                                }
                            }

                            block1 = getBlock(x - 1, localY, z);
                            block2 = getBlock(x, localY, z - 1);
                            if(block1 != null && block2 != null) {
                                if(block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(block1.rot == 3 && block2.rot == 0) {
                                        addGroundBlock(x, localY, z, BlockType.corner, 3);//NorthEast
                                    }
                                } else if(block1.type == BlockType.cube && block2.type == BlockType.cube) {
                                    addGroundBlock(x, localY, z, BlockType.corner, 1);
                                }
                            }
                            block1 = getBlock(x + 1, localY, z);
                            block2 = getBlock(x, localY, z - 1);
                            if(block1 != null && block2 != null) {
                                if(block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(block1.rot == 3 && block2.rot == 2) {
                                        addGroundBlock(x, localY, z, BlockType.corner, 2);//NorthWest
                                    }
                                } else if(block1.type == BlockType.cube && block2.type == BlockType.cube) {
                                    addGroundBlock(x, localY, z, BlockType.corner, 0);
                                }
                            }
                            block1 = getBlock(x, localY, z + 1);
                            block2 = getBlock(x + 1, localY, z);
                            if(block1 != null && block2 != null) {
                                if(block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(block1.rot == 2 && block2.rot == 1) {
                                        addGroundBlock(x, localY, z, BlockType.corner, 1);//SouthWest
                                    }
                                } else if(block1.type == BlockType.cube && block2.type == BlockType.cube) {
                                    addGroundBlock(x, localY, z, BlockType.corner, 3);
                                }
                            }
                        }
                    }
                }

                //inner corners
                for(int x = -os; x < size + os; x++) {
                    for(int z = -os; z < size + os; z++) {
                        int groundHeight = uc.getHeight(new Vector2(x + pos.x, z + pos.z)) + 1;

                        // Checks the two layers one and two above the surface. The lower bound
                        // lets that two-layer span begin one below this chunk.
                        if(groundHeight >= pos.y - 1 && groundHeight < pos.y + size) {
                            //2 height col
                            for(int y = groundHeight - pos.y; y <= groundHeight - pos.y + 1; y++) {
                                //NorthWest
                                Block block1 = getBlock(x - 1, y, z), block2 = getBlock(x, y, z + 1);
                                if(block1 != null && block2 != null && block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    // A tridge joins neighbours that are wedges or corners with
                                    // fitting rotations. Each direction has its own rotation test,
                                    // and the south-west test also rejects neighbours that are
                                    // already tridges.
                                    if((block1.type == BlockType.wedge && block1.rot == 3) ||//tridge corner
                                        (block1.type == BlockType.corner && block1.rot == 2 && ((block2.type == BlockType.wedge && block2.rot == 2) ||
                                        (block2.type == BlockType.corner && block2.rot == 2)))) {
                                        addGroundBlock(x, y, z, BlockType.tridge, 2);
                                    }
                                }

                                //NorthEast
                                block1 = getBlock(x + 1, y, z);
                                block2 = getBlock(x, y, z + 1);
                                if(block1 != null && block2 != null && block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(((block1.type == BlockType.wedge && block1.rot == 3) ||//tridge corner
                                        (block1.type == BlockType.corner && block1.rot == 3)) && ((block2.type == BlockType.wedge && block2.rot == 0) ||
                                        (block2.type == BlockType.corner && block2.rot == 3))) {
                                        addGroundBlock(x, y, z, BlockType.tridge, 3);
                                    }
                                }

                                //SouthWest
                                block1 = getBlock(x - 1, y, z);
                                block2 = getBlock(x, y, z - 1);
                                if(block1 != null && block2 != null && block1.type != BlockType.cube && block2.type != BlockType.cube && block1.type != BlockType.tridge && block2.type != BlockType.tridge) {
                                    if(block1.rot == 1 && (block2.rot == 2 || block2.rot == 1)) {
                                        addGroundBlock(x, y, z, BlockType.tridge, 1);
                                    }
                                }

                                //SouthEast
                                block1 = getBlock(x + 1, y, z);
                                block2 = getBlock(x, y, z - 1);
                                if(block1 != null && block2 != null && block1.type != BlockType.cube && block2.type != BlockType.cube) {
                                    if(((block1.type == BlockType.wedge && block1.rot == 1) ||//tridge corner
                                            (block1.type == BlockType.corner && block1.rot == 0)) && ((block2.type == BlockType.wedge && block2.rot == 0) ||
                                            (block2.type == BlockType.corner && block2.rot == 0))) {
                                        addGroundBlock(x, y, z, BlockType.tridge, 0);
                                    }
                                }
                            } //end yLoop
                        }
                    }
                } //end Outer x Loop
            }
        }//end buildGround() !!!

        Block getBlock(int x, int y, int z) {
            // Out-of-range lookups go to osBlocks, so init must have run. Since only cells with x
            // or z out of range are ever stored there, a cell with only y out of range comes back
            // null.
            if(x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size) {
                Vector3 sPos = new Vector3(x, y, z);
                if(osBlocks.ContainsKey(sPos)) {
                    return osBlocks[sPos];
                } else {
                    return null;
                }
            } else {
                return blocks[x, y, z];
            }
        }//end getBlocks

        public Block addGroundBlock(Vector3 localPos, BlockType type = BlockType.cube, int rot = 0) {
            // The float coordinates are truncated toward zero.
            return addGroundBlock((int)localPos.x, (int)localPos.y, (int)localPos.z, type, rot);
        }

        public Block addGroundBlock(int x, int y, int z, BlockType type = BlockType.cube, int rot = 0) {
            if(!inited) {
                init();
            }

            // Targets outside the cube are stored as overhang through addBlockAt, not through
            // UniCraft.
            bool willWorldPrefab = false;
            if(x<0 || y< 0|| z <0 || x>=size || y>=size || z>=size) {
                willWorldPrefab = true;
            }

            Block block = getBlock(x, y, z);
            //No building over same building
            if(block != null && block.type == type && block.rot == rot) {
                return null;
            }
            //No building under cube
            if(type != BlockType.cube && block != null && block.type == BlockType.cube) {
                return null;
            }

            Block newBlock = new Block();

            newBlock.type = type;

            Vector3 surfacePos = new Vector3(x + pos.x, y + pos.y, z + pos.z);
            newBlock.pos = surfacePos;
            newBlock.isSupport = true;
            // The block counts as surface when its world height equals the height-map height of
            // its column.
            newBlock.isSurface = (int)surfacePos.y == uc.getHeight((int)surfacePos.x, (int)surfacePos.z);
            newBlock.isAboveSurface = false;
            // While ground is being built, blocks at world height 0 are made invincible.
            if(doBuildGround && y + pos.y == 0) {
                newBlock.isInvincible = true; //bottommost block act differenctly
            }

            if(willWorldPrefab) {
                // Only on this path is the rotation index stored on the block here; the other path
                // passes the RotationTypes quaternion to uc.addTerrainBlock.
                newBlock.rot = (byte)rot;
                addBlockAt(surfacePos, newBlock, false);
            } else {
                uc.addTerrainBlock(surfacePos, Block.RotationTypes[rot], newBlock, this);
            }
            return newBlock;
        }//addGroundBlock()

        public void removeBlockAt(Vector3 removeWorldPos, bool redraw) {
            // The fill fills every empty cell under the height map, so running it after the
            // removal would put the removed cell back. Filling first keeps the removal.
            if(!everyBlockBuilt) {
                buildEveryBlock();
            }

            isPlayerInfluenced = true;

            Vector3 localPos = removeWorldPos - pos.v();

            int x = (int)localPos.x, y = (int)localPos.y, z = (int)localPos.z;
            // Only cells inside the cube can be removed; overhang entries are never removed here.
            if(x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size) {
                print("Out Of Range: " + x + "," + y + "," + z);
                return;
            }

            if(blocks[x, y, z] != null) {
                blocks[x, y, z] = null;
                numBlocks--;
                if(UniCraft.s.buildMeshes && redraw) {
                    print("Chunk: removeBlockAt: redraw Blocks!");
                    // Removal always redraws at once, without delayed passes.
                    redrawBlocks(false);//withDelay - removing is imemdiate for positive effect
                }
            }
        }//end removeBlockAt

        /// <summary>
        /// Each call replaces blocks and osBlocks with empty storage and drops any blocks already
        /// held; most callers check inited first.
        /// </summary>
        void init() { //lazy init
            rend = GetComponent<MeshRenderer>();
            col = GetComponent<MeshCollider>();

            blocks = new Block[size, size, size];
            osBlocks = new Dictionary<Vector3, Block>();

            inited = true;
        }

        public void addBlocks(List<Block> _blocks) {
            // Each block goes to its own world position without redrawing, so the caller has to
            // trigger a draw afterwards.
            foreach(Block b in _blocks) {
                if(ChunkManager.s.isBuildingChunkfab) {
                    print("isBuildingChunkfab: " + b.type);
                }
                addBlockAt(b.pos, b, false);//local
            }
        }

        public void addBlockAt(Vector3 _pos, Block block, bool redraw) {
            if(!inited) {
                init();
            }


            // The fill has to finish before the first player block is stored. Chunkfabs skip it.
            if(!isChunkfab && block.isPlayerCreated){//world
                isPlayerInfluenced = true;
                if(!everyBlockBuilt) {
                    buildEveryBlock();//to create support dependency, before first player block
                }
            }

            Vector3 localPos = _pos - tf.position; //world to local conversion

            //blocks that are built on this chunk, but their position is outside of the chunk counts as overshoots
            if( localPos.x < 0 || localPos.x >= size || 
                localPos.z < 0 || localPos.z >= size) { //onOutShoot
                    
                if(osBlocks.ContainsKey(localPos)) {
                    osBlocks[localPos] = block;
                } else {
                    osBlocks.Add(localPos, block);
                }
                return;
            }
            // Inside the x/z range, a block below the chunk is dropped.
            if(localPos.y < 0) {
                return;
            }

            // The count rises only when an empty cell is filled, so replacing a block keeps
            // numBlocks accurate.
            if(blocks[(int)localPos.x, (int)localPos.y, (int)localPos.z] == null) {
                numBlocks++;
            }
            blocks[(int)localPos.x, (int)localPos.y, (int)localPos.z] = block;
            // Water gets prefab 7 and is registered with the state manager at 255; driver, wheel
            // and axel get neither a prefab nor a mesh here.
            if(block.type == BlockType.water) { //prefab instantiation
                Instantiate(uc.blockPrefabs[7], _pos, Quaternion.identity);
                uc.blockStateManager.addWater(block,255f);
            } else if(block.type != BlockType.driver && block.type != BlockType.wheel && block.type != BlockType.axel){ //mesh draw
                if(UniCraft.s.buildMeshes) {
                    block.buildMesh();
                    if(redraw) {
                        redrawBlocks();
                    }
                }
            }
        }

        bool redrawQueued = false;	
        /// <summary>
        /// Many calls in one frame lead to a single draw, started in the next LateUpdate.
        /// </summary>
        public void queueRedraw() {
            redrawQueued = true;
        }

        void LateUpdate() {
            if(redrawQueued) {
                redrawQueued = false;
                StartCoroutine(drawChunk(false));
            }
        }

        public void redrawBlocks(bool withDelay = false) {
            // Starts a draw immediately. Unlike queueRedraw, a second call in the same frame
            // starts a second coroutine, and that coroutine finds isDrawing set and queues a
            // redraw instead.
            StartCoroutine(drawChunk(withDelay));
        }

        bool waitingForEndFrameToReDraw=false;
        public IEnumerator drawChunk(bool withDelay=false) {
            if(numBlocks == 0) {
                yield return false;
            }//no block in chunk

            if(!inited) {
                init();
            }

            if(!isDrawing) {
                isDrawing = true;
                //prepare data
                Mesh mesh = new Mesh();
                ChunkMeshData dataTotal = new ChunkMeshData();
                // Layers go from the top down. Each block's data is shifted by its cell index
                // minus half a block, so vertices are centred on the cell.
                for(int y = size - 1; y >= 0; y--) { //y for stability, move water blocks to end ahead of transparents
                    for(int x = 0; x < size; x++) {
                        for(int z = 0; z < size; z++) {
                            if(blocks[x, y, z] != null) { //y here inverted to have water always rendered last
                                ChunkMeshData blockData = blocks[x, y, z].buildMesh();
                                if(blockData != null) {
                                    blockData.addPos(new Vector3(x, y, z) - Vector3.one * 0.5f); //BlockCenter
                                    dataTotal.Add(blockData);
                                    // In delayed mode, the coroutine waits a frame after each
                                    // block at x == 0 that produced data, which means up to 16
                                    // waits per layer.
                                    if(withDelay && x == 0) {//if withDelay drawing is in passes. each block column is a pass
                                        yield return new WaitForEndOfFrame();
                                    }
                                }
                            }
                        }
                    }
                }

                // A chunk whose blocks are all invisible or prefabs has nothing to draw, so it is
                // hidden and the flag is released.
                if(dataTotal.worldVertices.Count == 0) {
                    Destroy(mesh);
                    setEnabled(false);
                    isDrawing = false;
                    yield break;
                }

                // Vertices are assigned before triangles, so the triangle indices refer to
                // existing vertices; UVs and colors line up with vertices by index.
                mesh.vertices = dataTotal.worldVertices.ToArray();
                mesh.triangles = dataTotal.triangleVertIndicesList.ToArray();
                mesh.uv = dataTotal.uvs.ToArray();
                mesh.RecalculateBounds();
                mesh.RecalculateNormals();
                mesh.SetColors(dataTotal.colors);

                Destroy(GetComponent<MeshFilter>().sharedMesh); // the one the last draw made (the chunk prefab has none)
                GetComponent<MeshFilter>().mesh = mesh;
                if(hasMeshCollider) {
                    // The collider uses the same mesh object as the renderer.
                    GetComponent<MeshCollider>().sharedMesh = mesh;
                    gameObject.layer = LayerMask.NameToLayer("UniShape");
                }

                setEnabled(true);//make visible

                isDrawing = false;
            } else {
                redrawQueued = true; // a draw is under way: this one follows it
            }
        }
    }//end Chunk
}//end namespace
