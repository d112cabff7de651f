namespace Renvofen
{
    // Terrain shapes TerraGen can generate.
    public enum Biome
    {
        FlatLand,
        IcyTerrace,
        Hills
    }
}
