/*
 * Tracks heat and water for each block in a dictionary keyed by Block. An entry is created the
 * first time a block is heated or watered. Heating past vaporCelsius marks the block vaporized,
 * spawns vaporFX and passes an air block for its position to UniCraft. fall marks the block dead
 * and spawns a physics copy before the same removal. Every 0.1 seconds slowUpdate pulls each
 * tracked temperature back toward ambientCelsius.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
    /// <summary>
    /// Holds mutable heat, water and stress values for one block; celsius starts at whatever
    /// ambientCelsius holds when the instance is constructed.
    /// </summary>
    internal class BlockState
    {
        public float celsius = BlockStateManager.ambientCelsius;
        public float water = 0.0f;
        public float stress = 0.0f;

        public Block block;
        public BlockState(Block b)
        {
            block = b;
        }

    }

    public class BlockStateManager : MonoBehaviour
    {
        public static float ambientCelsius = 20f;
        public static float vaporCelsius = 200f;
        public bool dbMode;

        const byte VAPOR_STATE = 1;
        const byte DEAD_STATE = 2;
        const byte AIR_MATERIAL = 2;

        /// <summary>
        /// Holds only blocks that have received heat or water, and entries leave through
        /// removeBlock. It is created in Start, so the public methods need Start to have run first.
        /// </summary>
        Dictionary<Block, BlockState> blockStates;

        public GameObject vaporFX;

        UniCraft uc;

        // Use this for initialization
        void Start()
        {
            blockStates = new Dictionary<Block, BlockState>();
            uc = UniCraft.s;
            // Schedules slowUpdate by method name, first after 0.1 seconds and then every 0.1
            // seconds.
            InvokeRepeating("slowUpdate", .1f, .1f);
        }

        public void addBlock(Block b)
        {
            // Dictionary.Add throws on a duplicate key, so callers check ContainsKey before
            // calling this.
            blockStates.Add(b, new BlockState(b));
        }


        /// <summary>
        /// Adds amount to the block's temperature, so a negative amount cools it. Null and
        /// invincible blocks are ignored, and air blocks are rejected with an error.
        /// </summary>
        public void addTemperature(Block b, float amount)
        {
            if (b == null || b.isInvincible)
            {
                return;
            }
            if (b.type == BlockType.air)
            {
                Debug.LogError("OOPS!  Trying to addTemperature to an Air Block!  (ABORT)");
                return;
            }


            //is this the first temperature event, then...
            if (!blockStates.ContainsKey(b))
            {
                addBlock(b);
            }

            blockStates[b].celsius += amount;
            // With the defaults of 20 and 200, a block needs 180 degrees of net heat, gained
            // faster than slowUpdate sheds it. At the threshold the block is vaporized and its
            // entry removed, so a later call starts a fresh entry.
            if (blockStates[b].celsius >= vaporCelsius)
            {
                setState(b, VAPOR_STATE);
            }

        }

        public void addWater(Block b, float amount)
        {
            //is this the first addWater, then...
            if (!blockStates.ContainsKey(b))
            {
                addBlock(b);

            }

            blockStates[b].water += amount;
            // Water is capped at 255, so adding 100 to a block already at 200 leaves it at 255.
            if (blockStates[b].water > 255)
            {
                blockStates[b].water = 255;
                print("block overflowed with water!");  // gimmick for now

            }


        }

        /// <summary>
        /// Stores the state on the block itself; only VAPOR_STATE triggers the effect and removal
        /// here.
        /// </summary>
        void setState(Block b, byte newState)
        {
            b.state = newState;

            if (newState == VAPOR_STATE)
            {
                Instantiate(vaporFX, b.pos, Quaternion.identity);
                removeBlock(b);
            }
        }

        /// <summary>
        /// Drops the block's tracked state, then passes a player-created air block for the same
        /// position to uc.addBlock.
        /// </summary>
        public void removeBlock(Block removeB)
        {
            blockStates.Remove(removeB);

            Block airBlock = new Block(AIR_MATERIAL, BlockType.air);
            airBlock.isPlayerCreated = true;

            uc.addBlock(removeB.pos, Quaternion.identity, ref airBlock, true, true);
        }

        public void fall(Block b)
        {
            // Setting DEAD_STATE before spawning makes later calls on the same block return here,
            // so at most one falling copy is made.
            if (b.state == DEAD_STATE || b.state == VAPOR_STATE)
                return;

            b.state = DEAD_STATE;
            spawnFallingBlock(b);
            removeBlock(b);
        }

        void spawnFallingBlock(Block copyBlock)
        {
            // The prefab index is the type value minus one, and the rotation comes from
            // Block.RotationTypes indexed by rot.
            GameObject block = (GameObject)Instantiate(uc.blockPrefabs[(int)copyBlock.type - 1], copyBlock.pos, Block.RotationTypes[copyBlock.rot]);


            block.AddComponent<Rigidbody>();
            block.GetComponent<Rigidbody>().mass = 10;
            // The copy gets a Rigidbody of mass 10 and a FallingBlock carrying the original
            // material, type and rotation.
            FallingBlock fb = block.AddComponent<FallingBlock>();
            fb.init(copyBlock.material, copyBlock.type, copyBlock.rot);
        }

        void slowUpdate()
        {
            // Each tick moves 40% of the remaining gap to ambient, so 220 becomes 140 and then 92.
            // Blocks at or below ambient are left unchanged.
            foreach (BlockState blockState in blockStates.Values)
            {
                //cool down to ambient
                if (blockState.celsius > ambientCelsius)
                    blockState.celsius = Mathf.Lerp(blockState.celsius, ambientCelsius, .1f * 4f); // .1f: the interval slowUpdate repeats at

            }
        }


    }
}
