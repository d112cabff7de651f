/*
 * Builds a chunk's surface mesh by marching cubes over densities read from TerraGen. FillMesh
 * visits each cell of a size by height-1 by size block and sorts its eight corners against
 * surfaceCrossValue into an 8-bit case. It then places a point on each crossed edge by linear
 * interpolation and emits the triangles the lookup tables list for that case. Vertices stay in
 * local cell coordinates, and the mesh is rebuilt with fixed UVs and recomputed normals and
 * bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
    public class WorldMeshGenerator
    {
        /// <summary>
        /// Added to every emitted vertex; being static, a change shifts all meshes built
        /// afterwards.
        /// </summary>
        public static Vector3 offsetV = new Vector3(0f,0,0f);
        
        public static void FillMesh(ref Mesh meshToUpdate, int chunkX, int chunkY, int chunkZ, TerraGen world, int size, int height, float surfaceCrossValue)
        {
            // Index of the next vertex; each triangle adds three fresh vertices, so its indices
            // are pointer, pointer+1 and pointer+2.
            int pointer = 0;
            Vector3[] edge = new Vector3[12];
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            // x and z reach size-1 yet sample x+1 and z+1, so samples reach chunkX + size; y stops
            // at height-2 so y+1 stays below height.
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < height - 1; y++)
                {
                    for (int z = 0; z < size; z++)
                    {
                        // Once past 64000 vertices every later z loop exits at once, so no further
                        // cells add geometry; a cell adds at most 15 vertices, so the total stays
                        // under the 65535 limit of Unity's default 16-bit index format.
                        if (verts.Count > 64000)
                        {
                            break;
                        }

                        // Corner names: Right means x+1, Front means y+1, and bottom means z+1.
                        float topLeftBack = world.getDensity(chunkX + x, chunkY + y, chunkZ + z);
                        float topRightBack = world.getDensity(chunkX + (x + 1), chunkY + y, chunkZ + z);
                        float topLeftFront = world.getDensity(chunkX + x, chunkY + y + 1, chunkZ + z);
                        float topRightFront = world.getDensity(chunkX + (x + 1), chunkY + y + 1, chunkZ + z);
                        float bottomLeftBack = world.getDensity(chunkX + x, chunkY + y, chunkZ + (z + 1));
                        float bottomRightBack = world.getDensity(chunkX + (x + 1), chunkY + y, chunkZ + (z + 1));
                        float bottomLeftFront = world.getDensity(chunkX + x, chunkY + y + 1, chunkZ + (z + 1));
                        float bottomRightFront = world.getDensity(chunkX + (x + 1), chunkY + y + 1, chunkZ + (z + 1));



                        // Each corner below surfaceCrossValue sets one bit, numbered 0 at (x,y,z),
                        // 1 at x+1, 2 at x+1,y+1, 3 at y+1, then 4 to 7 the same at z+1; that is
                        // why the Front corners take 8 and 4. E.g. only topLeftBack and
                        // topRightFront below gives 1|4 = 5.
                        int cubeIndex = 0;
                        if (topLeftBack < surfaceCrossValue) cubeIndex |= 1;
                        if (topRightBack < surfaceCrossValue) cubeIndex |= 2;
                        if (topLeftFront < surfaceCrossValue) cubeIndex |= 8;
                        if (topRightFront < surfaceCrossValue) cubeIndex |= 4;
                        if (bottomLeftBack < surfaceCrossValue) cubeIndex |= 16;
                        if (bottomRightBack < surfaceCrossValue) cubeIndex |= 32;
                        if (bottomLeftFront < surfaceCrossValue) cubeIndex |= 128;
                        if (bottomRightFront < surfaceCrossValue) cubeIndex |= 64;

                        int edgeIndex = Contouring3D.EdgeTableLookup[cubeIndex];
                        if (edgeIndex != 0)
                        {
                            // Edges 0 to 3 ring the z face, 4 to 7 the same ring at z+1, and 8 to
                            // 11 join them along z. Each crossed edge gets the point where the
                            // density reaches surfaceCrossValue: ends 0.2 and 0.8 with a value of
                            // 0.5 give offset 0.3 / 0.6 = 0.5, the midpoint.
                            float offset = 0.0f;

                            //interpolate along the edges with the density values

                            if ((edgeIndex & 1) > 0)
                            {
                                offset = (surfaceCrossValue - topLeftBack) / (topRightBack - topLeftBack);
                                edge[0] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x + 1, y, z), offset);
                            }

                            if ((edgeIndex & 2) > 0)
                            {
                                offset = (surfaceCrossValue - topRightBack) / (topRightFront - topRightBack);
                                edge[1] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y + 1, z), offset);
                            }

                            if ((edgeIndex & 4) > 0)
                            {
                                offset = (surfaceCrossValue - topLeftFront) / (topRightFront - topLeftFront);
                                edge[2] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x + 1, y + 1, z), offset);
                            }

                            if ((edgeIndex & 8) > 0)
                            {
                                offset = (surfaceCrossValue - topLeftBack) / (topLeftFront - topLeftBack);
                                edge[3] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y + 1, z), offset);
                            }

                            if ((edgeIndex & 16) > 0)
                            {

                                offset = (surfaceCrossValue - bottomLeftBack) / (bottomRightBack - bottomLeftBack);
                                edge[4] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x + 1, y, z + 1), offset);
                            }

                            if ((edgeIndex & 32) > 0)
                            {
                                offset = (surfaceCrossValue - bottomRightBack) / (bottomRightFront - bottomRightBack);
                                edge[5] = Vector3.Lerp(new Vector3(x + 1, y, z + 1), new Vector3(x + 1, y + 1, z + 1), offset);
                            }

                            if ((edgeIndex & 64) > 0)
                            {
                                offset = (surfaceCrossValue - bottomLeftFront) / (bottomRightFront - bottomLeftFront);
                                edge[6] = Vector3.Lerp(new Vector3(x, y + 1, z + 1), new Vector3(x + 1, y + 1, z + 1), offset);
                            }

                            if ((edgeIndex & 128) > 0)
                            {
                                offset = (surfaceCrossValue - bottomLeftBack) / (bottomLeftFront - bottomLeftBack);
                                edge[7] = Vector3.Lerp(new Vector3(x, y, z + 1), new Vector3(x, y + 1, z + 1), offset);
                            }

                            if ((edgeIndex & 256) > 0)
                            {
                                offset = (surfaceCrossValue - topLeftBack) / (bottomLeftBack - topLeftBack);
                                edge[8] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y, z + 1), offset);
                            }

                            if ((edgeIndex & 512) > 0)
                            {
                                offset = (surfaceCrossValue - topRightBack) / (bottomRightBack - topRightBack);
                                edge[9] = Vector3.Lerp(new Vector3(x + 1, y, z), new Vector3(x + 1, y, z + 1), offset);
                            }

                            if ((edgeIndex & 1024) > 0)
                            {
                                offset = (surfaceCrossValue - topRightFront) / (bottomRightFront - topRightFront);
                                edge[10] = Vector3.Lerp(new Vector3(x + 1, y + 1, z), new Vector3(x + 1, y + 1, z + 1), offset);
                            }

                            if ((edgeIndex & 2048) > 0)
                            {
                                offset = (surfaceCrossValue - topLeftFront) / (bottomLeftFront - topLeftFront);
                                edge[11] = Vector3.Lerp(new Vector3(x, y + 1, z), new Vector3(x, y + 1, z + 1), offset);
                            }

                            // Each case owns 16 table entries, so shifting by 4 multiplies by 16:
                            // case 5 starts at entry 80.
                            cubeIndex <<= 4;  // Re-purpose cubeIndex into an offset into TriangleLookupTable.

                            int index = 0;

                            // Entries are read as triples of edge numbers until the -1 end marker,
                            // and each triple becomes one triangle.
                            while (Contouring3D.TriangleLookupTable[cubeIndex + index] != -1)
                            {
                                int index1 = Contouring3D.TriangleLookupTable[cubeIndex + index];
                                int index2 = Contouring3D.TriangleLookupTable[cubeIndex + index + 1];
                                int index3 = Contouring3D.TriangleLookupTable[cubeIndex + index + 2];

                                // Each triangle gets its own three vertex copies, so
                                // RecalculateNormals later gives every face a flat normal.
                                verts.Add(new Vector3(edge[index1].x, edge[index1].y, edge[index1].z) + offsetV);
                                verts.Add(new Vector3(edge[index2].x, edge[index2].y, edge[index2].z) + offsetV);
                                verts.Add(new Vector3(edge[index3].x, edge[index3].y, edge[index3].z) + offsetV);

                                tris.Add(pointer);
                                tris.Add(pointer + 1);
                                tris.Add(pointer + 2);
                                pointer += 3;

                                index += 3;
                            }

                        }


                    }
                }
            }


            // Every triangle gets the UVs (0,1), (1,1) and (0,0) in vertex order; verts grows in
            // threes, so uvs ends the same length as verts.
            List<Vector2> uvs = new List<Vector2>();

            Vector2 uvA = new Vector2(0.0f, 0.0f);
            Vector2 uvB = new Vector2(0.0f, 1.0f);
            Vector2 uvC = new Vector2(1.0f, 1.0f);

            for (int i = 0; i < verts.Count; i += 3)
            {
                uvs.Add(uvB);
                uvs.Add(uvC);
                uvs.Add(uvA);
            }



            

            // Clearing first keeps the old triangles from referencing vertices that the new,
            // possibly shorter array lacks; normals and bounds are computed last from the new
            // data.
            meshToUpdate.Clear();
            meshToUpdate.vertices = verts.ToArray();
            meshToUpdate.triangles = tris.ToArray();
            meshToUpdate.uv = uvs.ToArray();
            meshToUpdate.RecalculateNormals();
            meshToUpdate.RecalculateBounds();
        }

        

    }
}
