/*
 * Holds one terrain chunk's density grid and turns world densities into a rendered, collidable
 * mesh. Initialize must run first, because it caches the mesh components, the grid and the
 * TerraGen source. GenerateNewMesh fills a fresh mesh through WorldMeshGenerator and gives it to
 * both the filter and the collider. GenerateAmbientOcculsion then reads that mesh's vertices and
 * writes an occlusion value into each vertex colour's alpha.
 */
using UnityEngine;

namespace Renvofen
{
    public class DynamicChunk : MonoBehaviour
    {
        /// <summary>
        /// Truncated world position, used to turn local cells into world ones; the cast truncates
        /// toward zero, so an x of -2.7 gives -2.
        /// </summary>
        public int3 pos;

        private int size;
        private int height;

        public bool isDrawn;
        public bool isPlayerInfluenced;

        public MeshFilter meshFilter;
        MeshCollider meshCollider;

        TerraGen terraGen;

        Vector3[] rayz = new Vector3[] { Vector3.up,
        Vector3.left, Vector3.right, Vector3.forward, 
        Vector3.back, Vector3.down }; 

        public float amboRayCellDist = 8f;


        float[,,] densities = new float[0,0,0];
        /// <summary>
        /// Reused across calls while the vertex count stays the same.
        /// </summary>
        Color32[] colors;

        public void Initialize(float[,,] data, int XZSize, int YSize, Material material, TerraGen terraGen)
        {
            this.pos = new int3(
                (int)transform.position.x, 
                (int)transform.position.y, 
                (int)transform.position.z);

            this.isPlayerInfluenced = false;

            this.meshFilter = GetComponent<MeshFilter>();
            this.meshCollider = GetComponent<MeshCollider>();
            GetComponent<MeshRenderer>().material = material;



            this.densities = data;
            this.size = XZSize;
            this.height = YSize;

            this.terraGen = terraGen;

            isDrawn = false;
           
        }

        /// <summary>
        /// Samples TerraGen at this object's truncated position, not the local densities array, and
        /// destroys the previous mesh before assigning the new one so replaced meshes are freed.
        /// </summary>
        public void GenerateNewMesh(float surfaceCrossValue)
        {
            isDrawn = true;
            var mesh = new Mesh();
           

            WorldMeshGenerator.FillMesh(
                ref mesh, 
                (int)transform.position.x,
                (int)transform.position.y,
                (int)transform.position.z,
                terraGen,
                size, height, surfaceCrossValue);


            Destroy(meshFilter.sharedMesh); // the one this chunk made before
            meshFilter.mesh = mesh;

            meshCollider.sharedMesh = meshFilter.mesh;

            if (UniCraft.s.uniPlayer != null && UniCraft.s.uniPlayer.editMode)
            {
                tag = "Renvofen";
            }
            else
            {
                tag = "Mud";
            }

        }

        /// <summary>
        /// Only negative indices are clamped to 0, so (-3, 5, 2) reads [0, 5, 2]; indices past the
        /// grid's end throw.
        /// </summary>
        public float getDensity(int x, int y, int z)
        {
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            if (z < 0) { z = 0; }

            return densities[x, y, z];
        }

        /// <summary>
        /// The local grid is always written; with the flag, the edit also goes to UniCraft at world
        /// position, e.g. pos (16,0,32) and cell (1,2,3) give (17,2,35).
        /// </summary>
        public void setDensity(int x, int y, int z, float density, bool assignIsPlayerInfluenced = false)
        {
            if (assignIsPlayerInfluenced)
            {
                this.isPlayerInfluenced = true;
                 UniCraft.s.addMarchingDensity(new Vector3(x + pos.x, y + pos.y, z + pos.z), density);
            }
            
            densities[x, y, z] = density;
        }


        public void Dispose()
        {
            Destroy(meshFilter.sharedMesh);
            Destroy(gameObject);
        }

        public void GenerateAmbientOcculsion()
        {

            int len = rayz.Length;
            float divisor = 1.0f / len;

            

            Mesh mesh = meshFilter.mesh;
            Vector3[] vertices = mesh.vertices;


            if (vertices.Length == 0) return;

            // With the default 8, sampleAmt is 8, integer division 6 / 8 gives 0 and the floor
            // raises cellIter to 4; rayStepInverse of 1/8 makes each step one unit long.
            int sampleAmt = Mathf.FloorToInt(amboRayCellDist); //this is from the rayCellDist.
            int cellIter = rayz.Length / sampleAmt;
            cellIter = cellIter < 4 ? 4 : cellIter;

            float rayStepInverse = 1.0f / sampleAmt;


            //start generating the colors.

            if (colors == null || colors.Length != vertices.Length)
            {
                colors = new Color32[vertices.Length];
            }

            for (int i = 0; i < colors.Length; i++)
            {

                float occAvg = 0f;

                for (int j = 0; j < len; j++)
                {
                    Vector3 currentRay = rayz[j];
                    Vector3 testVertex = vertices[i] + currentRay;
                    Vector3 currentRayCellTest = currentRay * amboRayCellDist;

                    float occ = 1f; // 1 = no shadow, 0 = shadow;

                    //sample along the ray
                    currentRayCellTest *= rayStepInverse;

                    //this only samples a few times across the current ray.
                    for (int k = 0; k < (MCTables.occlusion_amt.Length - 3); k += cellIter)
                    {
                        testVertex += currentRayCellTest;

                        float currentDensity = sampleWorld(densities, testVertex);

                        // Each sample pulls occ toward 0 by clamped density times a table weight;
                        // e.g. density 0.5 and weight 0.4 take occ from 1 to 0.8.
                        occ = Mathf.Lerp(occ, 0, Mathf.Clamp01(currentDensity) * MCTables.occlusion_amt[k + 1]);
                    }


                    occAvg += occ;

                }
                // Averages the six rays, e.g. four at 1 and two at 0.4 give 0.8, stored as alpha
                // 204 in the Color32.
                occAvg *= divisor;



                colors[i] = new Color(1, 1, 1, occAvg);

            }

            mesh.colors32 = colors;


        }
        /// <summary>
        /// Moves to world space, rounds to the nearest cell and samples one cell higher: local
        /// (3.4, 5.2, 1.7) with pos (16,0,0) reads TerraGen at (19, 6, 2).
        /// </summary>
        float sampleWorld(float[,,] data, Vector3 _pos)
        {
            _pos += pos.v();

            
            return terraGen.getDensity(Mathf.RoundToInt(_pos.x), Mathf.RoundToInt(_pos.y + 1), Mathf.RoundToInt(_pos.z));


        }
    }
}
