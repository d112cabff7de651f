/*
 * Holds one inventory slot's block type plus an ID used to look up blueprint tools.
 */
using UnityEngine;

namespace Renvofen{
public class UniTool{
    public BlockType blockType;
    public int ID;
    public UniTool(){}
    public UniTool(BlockType _blockType){
        blockType = _blockType;
    }
    public UniTool(BlockType _blockType, int _ID){
        blockType = _blockType;
        ID = _ID;
    }
}
}//space
