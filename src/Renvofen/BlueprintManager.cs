/*
 * Stores blueprints in PlayerPrefs as numbered slots. numBluePrints counts the slots, and block K
 * of slot N is kept under keys "N-Kx", "N-Ky", "N-Kz", "N-Krot" and "N-Ktype". saveNewBlueprint
 * appends a slot. loadBlueprints turns each slot number into an inventory tool, while the
 * Blueprint objects it creates carry an ID but no blocks. makeBlueprint rereads a slot's keys,
 * shifts the blocks so the first one lands at a requested position, and places them through
 * UniCraft.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Zalritor;

namespace Renvofen
{
    public class BlueprintManager
    {

        public List<Blueprint> blueprints;
        UniCraft uc;

        public BlueprintManager(UniCraft _uc)
        {
            uc = _uc;
        }


        public void eraseAllBlueprints()
        {
            // DeleteAll wipes every PlayerPrefs key, including ones unrelated to blueprints, and
            // resets the slot count to its default of 0.
            PlayerPrefs.DeleteAll();
            uc.uniPlayer.updateInventory();
        }


        public void saveNewBlueprint(Blueprint curBlueprint, Block rootBlock)
        {


            if (rootBlock != null)
                Debug.Log("saveNewBlueprint > rootBlock=" + rootBlock.pos.ToString() + ":" + Block.names[(int)rootBlock.type - 1]);

            //get the mostrecent save slot  and save there this new blueprint
            int numBluePrints = PlayerPrefs.GetInt("numBluePrints", 0);
            numBluePrints += 1;
            PlayerPrefs.SetInt("numBluePrints", numBluePrints);

            List<Block> saveList = curBlueprint.blocks; //default save the recorded list

            if (rootBlock != null)  //if the player has selected a root then save the whole connected structure (totally updating physics !)
            {
                // This call fills uc.allConnectedBlocks, so it must run before that list is read
                // on the next line.
                uc.updateAllConnectedBlocks(rootBlock.pos, true, true, true);
                saveList = uc.allConnectedBlocks;
            }

            // Block indices start at 1, and the casts truncate positions: an x of 2.7 is saved as
            // 2.
            int count = 0;
            foreach (Block b in saveList)
            {

                count++;
                PlayerPrefs.SetInt(numBluePrints.ToString() + "-" + count.ToString() + "x", (int)b.pos.x);  //-> "1-1x"
                PlayerPrefs.SetInt(numBluePrints.ToString() + "-" + count.ToString() + "y", (int)b.pos.y);  //-> "1-1y"
                PlayerPrefs.SetInt(numBluePrints.ToString() + "-" + count.ToString() + "z", (int)b.pos.z);  //-> "1-1z"

                PlayerPrefs.SetInt(numBluePrints.ToString() + "-" + count.ToString() + "rot", (int)b.rot);
                PlayerPrefs.SetInt(numBluePrints.ToString() + "-" + count.ToString() + "type", (int)b.type);

            }
        }

        public void loadBlueprints()
        {
            // Creates one Blueprint and one inventory tool per stored slot, with IDs running 1 to
            // numBluePrints.
            int numBluePrints = PlayerPrefs.GetInt("numBluePrints", 0);


            blueprints = new List<Blueprint>();
            for (int i = 1; i <= numBluePrints; i++)
            {
                Blueprint newBlueprint = new Blueprint();
                newBlueprint.ID = i;
                blueprints.Add(newBlueprint);

                UniTool newUniTool = new UniTool();
                newUniTool.blockType = BlockType.blueprint;
                newUniTool.ID = newBlueprint.ID;

                if (uc.uniPlayer.addToInventory(newUniTool))
                {
                    //blue prints go in the Action/Tools Menu
                    Debug.Log("ADDED: _uniTool " + newUniTool.blockType.ToString());
                }
                else
                {
                    //if you cant fit anymore into inventory!  stop trying to load into inventory
                    Debug.Log("FINISHED: blueprint #" + i.ToString());
                    // The blueprint whose tool did not fit has already been added to blueprints,
                    // and the slots after it are skipped.
                    return;

                }
            }

        }



        /// <summary>
        /// Uses the uc passed in, which hides the field of the same name. Reads the slot twice: the
        /// first pass only settles the offset, and the second places the blocks.
        /// </summary>
        public void makeBlueprint(int blueprintNum, Vector3 pos, UniCraft uc, bool isPhysical)
        {

            Debug.Log("makeBlueprint: " + blueprintNum.ToString() + "  isFunctional=" + isPhysical.ToString());
            // Aborts only when the slot number is above the stored count.
            if (PlayerPrefs.GetInt("numBluePrints", 0) < blueprintNum)
            {
                Debug.Log("makeBlueprint: ABORT >> numBluePrints==" + PlayerPrefs.GetInt("numBluePrints", 0));
                return;
            }


            int count = 0;
            Vector3 firstOffset = Vector3.zero;
            Vector3 origFirstPos = Vector3.zero;  // original blueprint-root-block pos
            Vector3 newFirstPos = Vector3.zero; // new blueprint-root-block pos


            //make the null functional blueprint 
            if (!isPhysical)
            {
                uc.nonPhysicalBlueprint = new Blueprint();
            }

            //make new blueprint list
            while (true)
            {

                count++;

                Block newBlock = new Block();
                newBlock.type = (BlockType)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "type");
                if (newBlock.type == BlockType.air)
                {
                    newBlock = null;
                    break; //we're done re-making the list,  return
                }
                newBlock.pos.x = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "x");
                newBlock.pos.y = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "y");
                newBlock.pos.z = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "z");

                if (count == 1)
                {
                    origFirstPos = newBlock.pos;
                    // Offsetting by pos minus the first stored position lands the first block
                    // exactly at pos. For example, a first block stored at (5,0,5) with pos
                    // (2,0,2) gives an offset of (-3,0,-3).
                    firstOffset = pos - origFirstPos;
                    newFirstPos = firstOffset;
                }

                newBlock.pos += firstOffset;


                //dont allow anything to have a negative pos
                if (newBlock.pos.x < 0)
                {
                    firstOffset.x += (newBlock.pos.x * -1);  //lock the world :-)
                }
                if (newBlock.pos.y < 0)
                {
                    firstOffset.y += (newBlock.pos.y * -1);
                }
                if (newBlock.pos.z < 0)
                {
                    firstOffset.z += (newBlock.pos.z * -1);
                }

            }



            count = 0;

            // ADD IT TO THE GHOST TOOL AS WELL
            uc.uniPlayer.curToolGhostOffsetPos = (newFirstPos - firstOffset);

            while (true)
            {
                count++;
                BlockType bType =
                    (BlockType)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "type");
                if (bType == BlockType.air)
                {
                    break; //we're done re-making the list,  return
                }
                Block b = new Block();
                b.type = bType;

                Debug.Log("makeBlueprint : set type: " + b.type.ToString());

                Debug.Log("b.type: " + b.type.ToString());
                b.pos.x = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "x");
                b.pos.y = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "y");
                b.pos.z = (float)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "z");
                // Rotation is saved as an int but read back as a byte index into
                // Block.RotationTypes.
                b.rot = (byte)PlayerPrefs.GetInt(blueprintNum.ToString() + "-" + count.ToString() + "rot");

                // Every block uses the final offset from the first pass, so none lands below zero
                // on any axis.
                b.pos += firstOffset;  //move to where we want
                uc.addBlock(b.pos, Block.RotationTypes[b.rot], ref b, isPhysical, true);
                // b is passed by ref, so the flag is set on whatever b refers to after addBlock
                // returns.
                b.isPlayerCreated = true;
            }


            // I know everything about creating a player entity could be in the UniPlayer ASAP when I fix this working hack
            if (uc.transform.root.GetComponent<PlayerEntity>() != null)
            {

                uc.transform.root.GetComponent<PlayerEntity>().isBuilt = true;
                Debug.Log("uc.transform.root.GetComponent<mgCar>().isbuilt=" + uc.transform.root.GetComponent<PlayerEntity>().isBuilt.ToString());
            }
        

        // Marks the freshly built structure as matching its saved blueprint.
        uc.blueprintIsChangedFromOriginal = false;
        }

    }
}
