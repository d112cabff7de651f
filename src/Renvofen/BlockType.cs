namespace Renvofen
{
    // Block kinds; cube..terraform index Block.names and UniCraft.blockPrefabs at (int)type-1.
    // air is 0 so that a saved blueprint's block list ends where PlayerPrefs.GetInt gives its default.
    public enum BlockType
    {
        none = -1,
        air = 0,
        cube = 1,
        wedge = 2,
        axel = 3,
        wheel = 4,
        driver = 5,
        tridge = 6,
        corner = 7,
        water = 8,
        terraform = 10,
        blueprint = 11
    }
}
