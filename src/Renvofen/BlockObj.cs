/*
 * Tags a scene object with a block shape, a name and a chunk-mesh flag.
 */
using UnityEngine;

namespace Renvofen
{
    public class BlockObj : MonoBehaviour
    {
        public bool isChunkMesh;
        public BlockType type = BlockType.cube;
        public string name = "";
    }
}
