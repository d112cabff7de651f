/*
 * Holds one voxel's state: world position, shape type, material, rotation index, light byte,
 * flags, and links to the blocks it rests on and the blocks resting on it. Setting the type always
 * recomputes isPrefab, and the constructor derives transparency and invisibility from the material
 * only for non-prefab types. addSupportBlock keeps support and dependant lists paired on both
 * blocks. buildMesh yields null for invisible or prefab blocks and otherwise asks MeshGen for data
 * using the chunk that contains pos. Static tables give rotations, direction offsets and bit
 * masks, and the bit helpers count bits from 1 at the right.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen{
    public class Block{
        public Vector3 pos;
        public ChunkMeshData meshData;
        /// <summary>
        /// Index into RotationTypes, so only 0 to 7 are meaningful; getRotationNum turns a
        /// quaternion back into this index.
        /// </summary>
        public byte rot = 0;
        public byte material = 0;
        //0=Ground(cube, wedge, corner, tridge), 1=Construct, 2=Air, 3=Water
        public BlockType type{
            get{
                return _type;
            }
            set{
                // Every type change goes through here so isPrefab never disagrees with the current
                // type.
                _type = value;
                isPrefab = isPrefabType(type);
            }
        }
        BlockType _type = BlockType.cube;
        public bool isInvincible = false;
        public bool isPlayerCreated = false;
        public bool isPrefab = false;
        public bool isSupport = true;
        public bool isSurface = false;
        public bool isAboveSurface = false;
        public byte brightness = 0x80;
        public static int uvTileSize = 8;
        public static byte darkestLight = 0x1E;
        public List<Block> supportBlocks = null;
        public List<Block> dependants = null;
        public byte state = 0;
        bool _isTransparent = false;
        bool _isInvisible = false;

        /// <summary>
        /// Entries 0 to 3 turn about y in 90-degree steps. Entries 4 to 7 also flip 180 degrees
        /// about x, each with its own yaw.
        /// </summary>
        public static readonly Quaternion[] RotationTypes ={
        Quaternion.Euler(0f, 0f, 0f),
                Quaternion.Euler(0f, 90f, 0f),
                Quaternion.Euler(0f, 180f, 0f),
                Quaternion.Euler(0f, 270f, 0f),
                Quaternion.Euler(180f, 90f, 0f),
                Quaternion.Euler(180f, 180f, 0f),
                Quaternion.Euler(180f, 270f, 0f),
                Quaternion.Euler(180f, 0f, 0f)
    };

        public static readonly Vector3[] directionVs ={
                Vector3.down, Vector3.up,	//y
				Vector3.back, Vector3.forward,	//z
				Vector3.left, Vector3.right		//x
		};

        public static readonly Vector3[] flatDirectionVs ={
                Vector3.back, Vector3.forward,	//z
				Vector3.left, Vector3.right		//x
		};

        /// <summary>
        /// Entry 0 is the cell itself, 1 to 4 are the four side neighbours and 5 to 8 are the
        /// diagonals, all in the x/z plane.
        /// </summary>
        public static readonly Vector3[] flatDirection9Vs ={
                Vector3.zero,
                Vector3.back, Vector3.forward,	//z
				Vector3.left, Vector3.right,	//x
				Vector3.back + Vector3.left, Vector3.back+Vector3.right,	//zx
				Vector3.forward + Vector3.left, Vector3.forward+Vector3.right //zx
		};

        /// <summary>
        /// The 2x2 square of cells reaching from the origin toward +z and +x.
        /// </summary>
        public static readonly Vector3[] flatDirectionSquare4Vs ={
                Vector3.zero,
                 Vector3.forward,  Vector3.right,	//z,x
		         Vector3.forward + Vector3.right	//zx
		};

        public static string[] names={
            "Cube",
            "Wedge",
            "Axel",
            "Wheel",
            "Driver",
            "Tridge",
            "Corner",
            "Water",
            "Air",
            "Terra"
        };

        /// <summary>
        /// bitPow[i] equals 1 &lt;&lt; i; setBit uses it with a zero-based index.
        /// </summary>
        public static byte[] bitPow = new byte[]{
                1,
                2,
                4,
                8,
                0x10,
                0x20,
                0x40,
                0x80
        };
        public static class CullSides{
            public const byte empty = 0x3F;
        }

        public bool isTransparent{
            get{
                return _isTransparent;
            }
            set{
                _isTransparent = value;
            }
        }

        public bool isInvisible{
            get{
                return _isInvisible;
            }
            set{
                _isInvisible = value;
                // Clearing invisibility also clears transparency, because both flags always take
                // the same value here.
                isTransparent = value;
            }
        }

        /// <summary>
        /// The type is set first so isPrefab is already known; prefab types skip the material check
        /// entirely. For example, new Block(2, BlockType.cube) becomes transparent and invisible,
        /// so its buildMesh returns null.
        /// </summary>
        public Block(byte _material, BlockType _type) {
            type = _type;
            material = _material;
            isTransparent = false;
            if(!isPrefab) {
                if(material == 2) {
                    isTransparent = true;
                    isInvisible = true;
                }else if(material == 3) {
                    isTransparent = true;
                }
            }
        }

        /// <summary>
        /// Material defaults to 1, which is neither of the transparent materials handled in the
        /// constructor.
        /// </summary>
        public Block() : this(1, BlockType.cube){}
        public Block(BlockType type) : this(1, type) { }

        /// <summary>
        /// Links both directions at once: this block lists newBlock as support, and newBlock lists
        /// this block as a dependant. The Contains check keeps repeated calls from adding
        /// duplicates, and both lists are created on first use.
        /// </summary>
        public void addSupportBlock(Block newBlock) {
            if(supportBlocks == null) {
                supportBlocks = new List<Block>();
            }
            if(!supportBlocks.Contains(newBlock)) {
                supportBlocks.Add(newBlock);
                newBlock.addDependant(this);
            }
        }

        public void addDependant(Block dependantBlock) {
            if(dependants == null) {
                dependants = new List<Block>();
            }
            if(!dependants.Contains(dependantBlock)) {
                dependants.Add(dependantBlock);
            }
        }

        public float getHorizontalDistanceTo(Block otherBlock){
            // Gives the squared distance in the x/z plane and ignores height. For example, from
            // (0,5,0) to (3,0,4) the result is 25, not 5.
            return (new Vector2(otherBlock.pos.x, otherBlock.pos.z) - new Vector2(pos.x, pos.z)).sqrMagnitude;
        }

        /// <summary>
        /// The result is also cached in meshData. ChunkManager.s must already exist, because it
        /// supplies the chunk passed to MeshGen.
        /// </summary>
        public ChunkMeshData buildMesh() {
            if(isInvisible) {
                return null;
            }

            if(isPrefab) {
                Debug.Log("Instantiate Prefab for: " + type);
                return null;
            }

            meshData = MeshGen.getData(this, ChunkManager.s.getChunkContaining(pos));

            return meshData;
        }

        public static bool isRotatable(BlockType blockNum) {
            switch(blockNum) {
                case BlockType.corner:
                case BlockType.tridge:
                case BlockType.wedge: {
                        return true;
                    }
                default: {
                        return false;
                    }
            }
        }

        public static byte getRotationNum(Quaternion rot) {
            // The first matching entry wins. Unity's Quaternion == compares approximately, through
            // the dot product.
            for(byte i = 0; i < RotationTypes.Length; i++) {
                if(RotationTypes[i] == rot) {
                    return i;
                }
            }
            // A rotation outside the table falls back to 0, which cannot be told apart from the
            // identity entry.
            return 0;
        }

        /// <summary>
        /// bitNum 1 ~ 8 start from right
        /// </summary>
        public static bool getBit(byte b, int bitNum) {
            // Example: getBit(0x05, 3) masks with 1 << 2 = 4, so the result is true.
            return (b & (1 << (bitNum - 1))) != 0;
        }

        public static void setBit(ref byte b, int bitNum, bool value) {
            // The index becomes zero-based for bitPow. Example: setBit(ref b, 1, false) with b =
            // 0x05 clears mask 1 and leaves 0x04. A bitNum outside 1 to 8 indexes past bitPow.
            bitNum--;
            if(value) {
                b = (Byte)(b | bitPow[bitNum]);
            } else {
                b = (Byte)(b & (~bitPow[bitNum]));
            }
        }

        public static int countBits(byte b) {
            int count = 0;
            // Each of the 8 bits is shifted down to position 0 and added. For example, 0xB1 gives
            // 4.
            for(int bit = 0; bit < 8; bit++) {
                count += (byte)((b >> bit) & 1);
            }
            return count;
        }

        public static bool isPrefabType(BlockType t) {
            // buildMesh skips these four types. Water counts here too, so a water block never gets
            // transparency from its material in the constructor.
            return (t == BlockType.axel || t == BlockType.wheel || t == BlockType.driver || t==BlockType.water);
        }
    } //end Block
}//end namespace
