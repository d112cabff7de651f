/*
 * Holds an ordered list of blocks and a numeric ID for one blueprint, with methods to add to,
 * remove from or reset the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Renvofen
{
    public class Blueprint
    {
        public int ID;
        public List<Block> blocks;


        public Blueprint()
        {
            blocks = new List<Block>();
        }


        public void clear()
        {
            // Assigns a fresh list instead of clearing the old one, so any reference to the old
            // list keeps its blocks.
            blocks = new List<Block>();
        }

        public void addBlock(Block b)
        {
            blocks.Add(b);
        }

        public void removeBlock(Block b)
        {
            blocks.Remove(b);
        }

    }
}
