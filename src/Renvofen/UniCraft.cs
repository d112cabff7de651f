using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
    // Hub of the block world. Declared with the members its callers use; the behaviour comes later.
    public class UniCraft : MonoBehaviour
    {
        public enum ChunkfabType { ToolGhost, Car, Blueprint }

        public static UniCraft s;

        public GameObject[] blockPrefabs;
        public bool buildMeshes;
        public bool buildSurfaceGroundOnly;
        public bool groundHasCubesOnly;
        public bool worldIsInfinite;
        public int worldSizeLimit;
        public bool terraGenSculptEnabled;
        public Transform worldTF;

        [HideInInspector] public UniPlayer uniPlayer;
        [HideInInspector] public BlockStateManager blockStateManager;
        [HideInInspector] public BlueprintManager blueprintManager;
        [HideInInspector] public ChunkManager chunkManager;
        [HideInInspector] public Blueprint nonPhysicalBlueprint;
        [HideInInspector] public bool blueprintIsChangedFromOriginal;
        public Dictionary<Vector3, Block> blocks = new Dictionary<Vector3, Block>();
        public List<Block> allConnectedBlocks = new List<Block>();

        void Awake() {
            s = this;
        }

        public Block getBlockAt(Vector3 pos) { return null; }
        public Block getSolidBlock(Vector3 pos) { return null; }
        public Block getSolidBlockBelow(Vector3 pos) { return null; }
        public int getHeight(int x, int z) { return 0; }
        public int getHeight(Vector2 xz) { return 0; }
        public void alterHeightAt(Vector2 xz, int h) { }
        public void alterHeightToTouch(Vector3 pos) { }
        public void insertIntoBlocks(Vector3 pos, Block b) { }
        public void addTerrainBlock(Vector3 pos, Quaternion rot, Block b, Chunk ch) { }
        public void addBlock(Vector3 pos, Quaternion rot, ref Block b, bool isPhysical = true, bool isPlayerEdited = true, bool redraw = true) { }
        public bool canAttach(Vector3 pos, BlockType type, Vector3 hitNormal, Vector3 localEuler, Block hitBlock) { return false; }
        public bool canEditBlockAt(Vector3 pos) { return false; }
        public void updateAllConnectedBlocks(Vector3 pos, bool p1, bool p2, bool p3) { }
        public void chunkCollapseToPrefab(Chunk ch, Transform parent, ChunkfabType type, bool isPhysical) { }
        public void startTestMode() { }
        public void addMarchingDensity(Vector3 cell, float newAbsDensity) { }
        public float getMarchingDensityAt(Vector3 cell) { return -999999f; } // -999999: cell never edited
    }
}
