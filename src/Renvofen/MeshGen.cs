/*
 * Builds static mesh tables in Start, which must run before getData is used. For each rotation and
 * chunk-mesh block prefab it stores a cube mesh in block-local space from 0 to 1, plus a number
 * describing each face's vertex layout. getData then builds a mask of the block's faces hidden by
 * neighbours or by terrain height and returns that mesh with those faces' triangles removed.
 * Results are cached per rotation, type and mask. Vertex colours from the block's brightness are
 * written onto the returned cached instance on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen {
    public class MeshGen : MonoBehaviour {
        UniCraft uc;
        /// <summary>
        /// Indexed by rotation index and keyed by block type; this is the unculled template each
        /// culled variant is copied from.
        /// </summary>
        public static Dictionary<BlockType, ChunkMeshData>[] cubeMeshTypes = new Dictionary<BlockType, ChunkMeshData>[Block.RotationTypes.Length];
        /// <summary>
        /// Indexed [rotation, type] and keyed by the cull mask.
        /// </summary>
        public static Dictionary<byte, ChunkMeshData>[,] culledMeshTypes;

        /// <summary>
        /// Indexed [block type, rotation, direction]; holds the face signature from
        /// getFaceShapeType.
        /// </summary>
        public static int[,,] faceShapes;

        public static ChunkMeshData emptyMeshData = new ChunkMeshData();

        void Start() {
            print("meshGen Start()");
            uc = UniCraft.s;

            faceShapes = new int[uc.blockPrefabs.Length, Block.RotationTypes.Length, Block.directionVs.Length];

            culledMeshTypes = new Dictionary<byte, ChunkMeshData>[Block.RotationTypes.Length, uc.blockPrefabs.Length];

            for (int r = 0; r < Block.RotationTypes.Length; r++) {
                cubeMeshTypes[r] = new Dictionary<BlockType, ChunkMeshData>();
                int bNum = -1;
                foreach (var prefab in uc.blockPrefabs) {
                    ++bNum;
                    culledMeshTypes[r, bNum] = new Dictionary<byte, ChunkMeshData>();
                    // A null prefab still gets an empty cache dictionary, so later indexing by
                    // that slot does not fail.
                    if (prefab == null) continue;
                    var blockObj = prefab.GetComponent<BlockObj>();
                    if (blockObj.isChunkMesh) {
                        var cubeMesh = prefab.GetComponent<MeshFilter>().sharedMesh;

                        //get localized meshdata w/ correct transforms
                        prefab.transform.localRotation = Block.RotationTypes[r];
                        var verts = cubeMesh.vertices;
                        for (int i = 0; i < verts.Length; i++) {
                            verts[i] = prefab.transform.TransformPoint(verts[i]);
                            verts[i] += Vector3.one * .5f;
                        }

                        // With texAddress 0, both u and v are 0, so the UVs are only scaled by 1 /
                        // uvTileSize into the first tile.
                        int texAddress = 0;
                        int u = texAddress % Block.uvTileSize;
                        int v = texAddress - texAddress % Block.uvTileSize;
                        var uvOffset = new Vector2(u, v);

                        Vector2[] uvs = cubeMesh.uv;
                        for (int i = 0; i < uvs.Length; i++) {
                            uvs[i] /= Block.uvTileSize;
                            uvs[i] += uvOffset/(float)Block.uvTileSize;
                        }

                        // Dictionary.Add throws if two chunk-mesh prefabs share a block type.
                        cubeMeshTypes [r] .Add(blockObj.type, new ChunkMeshData(verts, cubeMesh.triangles, uvs, null));

                        for (int d = 0; d < Block.directionVs.Length; d++) {
                            Vector3 dir = Block.directionVs[d];
                            faceShapes[(int)blockObj.type, r, d] = getFaceShapeType(dir, verts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the rounded vertices lying on the face plane (coordinate 0 for a negative
        /// direction, 1 for a positive one) and zeroes the face axis. It then adds 0.2 to y and 0.3
        /// to z, sums the distinct squared lengths and returns ten times that, rounded. For a full
        /// x face the lengths are 0.13, 1.53, 1.73 and 3.13, so it returns 65 for both the -x and
        /// +x faces.
        /// </summary>
        int getFaceShapeType(Vector3 dir, Vector3[] verts) {
            List<float> faceVertsSqSums = new List<float> { };
            int tt = (int)dir.x;
            if (dir.x < 0) { tt = 0; }
            int uu = (int)dir.y;
            if (dir.y < 0) { uu = 0; }
            int vv = (int)dir.z;
            if (dir.z < 0) { vv = 0; }

            for (int i = 0; i < verts.Length; i++) {
                Vector3 v3 = new Vector3(Mathf.RoundToInt(verts[i].x), Mathf.RoundToInt(verts[i].y), Mathf.RoundToInt(verts[i].z));
                if (dir.x != 0) {
                    if (v3.x == tt) {
                        if (tt == 1) { v3.x = 0;}
                        v3.y += 0.2f;
                        v3.z += 0.3f;
                        if (!faceVertsSqSums.Contains(v3.sqrMagnitude)) {
                            faceVertsSqSums.Add(v3.sqrMagnitude);
                        }
                    }
                }
                else if (dir.y != 0) {
                    if (v3.y == uu) {
                        if (uu == 1) { v3.y = 0; }
                        v3.y += 0.2f;
                        v3.z += 0.3f;
                        if (!faceVertsSqSums.Contains(v3.sqrMagnitude)) {
                            faceVertsSqSums.Add(v3.sqrMagnitude);
                        }
                    }
                }
                else if (dir.z != 0) {
                    if (v3.z == vv) {
                        if (vv == 1) { v3.z = 0; }
                        v3.y += 0.2f;
                        v3.z += 0.3f;
                        if (!faceVertsSqSums.Contains(v3.sqrMagnitude)) {
                            faceVertsSqSums.Add(v3.sqrMagnitude);
                        }
                    }
                }
            }

            float mm = 0;
            foreach (float f in faceVertsSqSums) {
                mm += f;
            }
            return Mathf.RoundToInt(mm*10);
        }

        public static ChunkMeshData getData (Block b, Chunk chunk) {
            byte dex = 0;
            bool isBuildingChunkfab = UniCraft.s.chunkManager.isBuildingChunkfab;

            // check for block neighbors
            Vector3 relativePos = b.pos - chunk.pos.v();
            // The loop counter i runs 1..6 and is the flag index given to Block.setBit for
            // direction directionVs[i-1]; the same numbering is read back with getBit below.
            for (int i = 1; i <= Block.directionVs.Length; i++) {
                Vector3 dir = Block.directionVs[i - 1];
                Vector3 dirRelP = relativePos + dir;
                // if neighbor block is across chunk boundary, ask UniCraft for Block object and set dex accordingly
                if (dirRelP.x < 0 || dirRelP.x >= Chunk.size
                    || dirRelP.z < 0 || dirRelP.z >= Chunk.size
                    || dirRelP.y < 0 || dirRelP.y >= Chunk.size
                    ) {
                    // add terrain height authority, as long as not Chunkfab creation mode
                    if (!isBuildingChunkfab && UniCraft.s.getHeight((int)(b.pos.x+dir.x), (int)(b.pos.z+dir.z)) >= (int)(b.pos.y+dir.y)) {
                        Block.setBit(ref dex, i, true);
                    
                    }
                }
                else {
                    Block nBlock;
                    
                    nBlock = chunk.blocks[(int)dirRelP.x, (int)dirRelP.y, (int)dirRelP.z];
                    
                    if (nBlock != null) {
                        // A transparent neighbour never hides a face. An opaque cube always does,
                        // and another opaque shape does only when its opposite face has the same
                        // signature number.
                        if (!nBlock.isTransparent) {
                            if (nBlock.type == BlockType.cube) {
                                Block.setBit(ref dex, i, true);
                            }
                            else if (faceShapes[(int)b.type, b.rot, i - 1] == faceShapes[(int)nBlock.type, nBlock.rot, oppositeDirNum(dir)]) {
                                Block.setBit(ref dex, i, true);
                            }
                        }
                    }
                    else {
                        // An empty cell inside the chunk hides the face only when terrain height
                        // is strictly greater than that cell's y. The cross-chunk case above uses
                        // greater-or-equal.
                        if (!isBuildingChunkfab && UniCraft.s.getHeight((int)(b.pos.x+dir.x), (int)(b.pos.z+dir.z)) > (int)(b.pos.y+dir.y)) {
                            Block.setBit(ref dex, i, true);
                        }
                    }
                }
            }
            ChunkMeshData mesh = new ChunkMeshData();
            if (!culledMeshTypes[b.rot, (int)b.type].TryGetValue(dex, out mesh)) {

                ChunkMeshData cubeData = cubeMeshTypes[b.rot][b.type];
                // The culled mesh is built from ToArray copies of the template lists, so the
                // template stays complete.
                mesh = new ChunkMeshData(cubeData.vertices.ToArray(), cubeData.triangleVertIndicesList.ToArray(), cubeData.uvs.ToArray(), cubeData.colors.ToArray());

                // Triangles are marked in a separate list while removeTrianglesAt keeps reading
                // vertex indices from the unmodified mesh list.
                List<int> tris = new List<int>();
                foreach (var item in mesh.triangleVertIndicesList) { tris.Add(item); }

                for (int i = 1; i <= Block.directionVs.Length; i++) {
                    Vector3 dir = Block.directionVs[i - 1];
                    if (Block.getBit(dex, i)) {
                        removeTrianglesAt(dir, mesh, ref tris);
                    }
                }


                // The -1 markers are removed only after every direction is done, so indices stay
                // aligned with the mesh list while marking.
                tris.RemoveAll(t => t < 0); // the culled triangles' slots
                // A fully hidden block gets the shared emptyMeshData, and that instance is cached
                // under this mask.
                if (tris.Count == 0) { mesh = emptyMeshData;  } // return empty mesh
                else { mesh.triangleVertIndicesList = tris; } // set the culled triangles

                mesh.cullSides = dex;
                culledMeshTypes[b.rot, (int)b.type].Add(dex, mesh);
                
            }
            List<Color32> colors = new List<Color32>();
            byte brightness = b.brightness;
            
            // One grey vertex colour per vertex, with the block's brightness on all three channels
            // and full alpha.
            for (int i = 0; i < mesh.vertices.Count; i++) {
                colors.Add(new Color32(brightness, brightness, brightness, 255));
            }
            mesh.colors = colors;


            return mesh;
        }

        /// <summary>
        /// Returns the index of the reversed direction in Block.directionVs, or -1 when it is not
        /// listed.
        /// </summary>
        static int oppositeDirNum (Vector3 dir) {
            return Array.IndexOf (Block.directionVs, -dir);
        }

        /// <summary>
        /// Walks the index list in groups of three. A triangle whose three vertices all round onto
        /// the face plane (for example y = 1 for direction up, y = 0 for down) has its three slots
        /// set to -1 in tris.
        /// </summary>
        static void removeTrianglesAt(Vector3 dir, ChunkMeshData cubeMesh, ref List<int> tris) {
            List<int> serVerts = cubeMesh.triangleVertIndicesList;
            List<Vector3> vertices = cubeMesh.vertices;
            int tt = (int)dir.x;
            if (dir.x < 0) { tt = 0; }
            int uu = (int)dir.y;
            if (dir.y < 0) { uu = 0; }
            int vv = (int)dir.z;
            if (dir.z < 0) { vv = 0; }

            int i = 0;
            for (int w = 0; w < serVerts.Count; w++) {
                i++;
                // The counter reaches 3 at the last index of each triangle, so w - 2, w - 1 and w
                // are that triangle's three indices.
                if (i == 3) {
                    if (dir.x != 0) {
                        if (Mathf.RoundToInt(vertices[serVerts[w - 2]].x) == tt &&
                            Mathf.RoundToInt(vertices[serVerts[w - 1]].x) == tt &&
                            Mathf.RoundToInt(vertices[serVerts[w]].x) == tt
                            ) {
                            tris[w - 2] = -1;
                            tris[w - 1] = -1;
                            tris[w] = -1;
                        }
                    }
                    else if (dir.y != 0) {
                        if (Mathf.RoundToInt(vertices[serVerts[w - 2]].y) == uu &&
                            Mathf.RoundToInt(vertices[serVerts[w - 1]].y) == uu &&
                            Mathf.RoundToInt(vertices[serVerts[w]].y) == uu
                            ) {
                            tris[w - 2] = -1;
                            tris[w - 1] = -1;
                            tris[w] = -1;
                        }
                    }
                    else if (dir.z != 0) {
                        if (Mathf.RoundToInt(vertices[serVerts[w - 2]].z) == vv &&
                            Mathf.RoundToInt(vertices[serVerts[w - 1]].z) == vv &&
                            Mathf.RoundToInt(vertices[serVerts[w]].z) == vv
                            ) {
                            tris[w - 2] = -1;
                            tris[w - 1] = -1;
                            tris[w] = -1;
                        }
                    }

                    i = 0;
                }
            }
        }

    }
}
