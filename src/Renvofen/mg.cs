// Namespace imported by ChunkManager; nothing in it is used yet.
namespace mg
{
    static class MgNamespace
    {
    }
}
