/*
 * Builds a square grid of voxel terrain chunks around the main camera, streams it as the camera
 * moves, and lets other code edit the chunks' density values. Start fills each chunk's density
 * grid from a per-biome function or from a value UniCraft returns. It then meshes the chunks near
 * the camera and can run ambient occlusion on all of them. For an unlimited world, Update shifts
 * the grid by at most one chunk per axis per frame, disposes the chunks left behind, creates new
 * ones, and queues nearby undrawn chunks. Edits go through modDensityAt, which clamps the value
 * and queues the touched chunk for a same-frame remesh in Update and a later occlusion pass.
 * FixedUpdate takes one chunk per step from the slower queues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
    /// <summary>
    /// worldChunks is indexed [x, z], with [0, 0] at worldStartPosition and each index step
    /// chunkSize units further along its axis; every lookup and edit converts world coordinates
    /// through that origin.
    /// </summary>
    public class TerraGen : MonoBehaviour
    {
        public bool generateOnStart = true;
        public bool ambientOcclusionEnabled = true;

        /// <summary>
        /// Selects the branch of generateDensityAt used for every cell that has no value from
        /// UniCraft.
        /// </summary>
        public Biome biome = Biome.FlatLand;

        public Material terrainMaterial;

        /// <summary>
        /// FlatLand density magnitude: cells at or below flatlandHeight get +flatlandSoftness, and
        /// cells above get its negative.
        /// </summary>
        public float flatlandSoftness = 0.05f;

        /// <summary>
        /// IcyTerrace step size: the noisy density is snapped down to a multiple of this before
        /// blending.
        /// </summary>
        public float terraceFreq = 0.4f;
        /// <summary>
        /// Sets how strongly terraces hold near the top of a chunk: the snap blend factor falls
        /// from 1 at y = 0 to terraceMag at y = chunkHeight.
        /// </summary>
        public float terraceMag = .2f;
        /// <summary>
        /// Divisor applied to x, y and z before sampling Perlin noise, so larger values give
        /// broader features.
        /// </summary>
        public float terraceNoiseScale = 12.0f;
        public float terraceSoftness = 0.5f;
        public PhysicMaterial chunkPhysMat;
        public float chunkUpdateDelay = 0.05f;
        public int viewDist = 16;
        public int chunkSize = 16;
        public int chunkHeight = 32;
        public int flatlandHeight = 0;

        /// <summary>
        /// Squared-distance budget for streaming: a chunk is queued if its squared horizontal
        /// distance is within chunkSize * viewArea, e.g. 16 * 160 = 2560, which is roughly 50.6
        /// units.
        /// </summary>
        public int viewArea = 160;
        /// <summary>
        /// Distance, in chunks, of a second look-ahead point placed along the camera's forward
        /// vector.
        /// </summary>
        public int viewAhead = 7;

        DynamicChunk[,] worldChunks;
        /// <summary>
        /// Threshold passed to every GenerateNewMesh call; only its declaration assigns it.
        /// </summary>
        float surfaceCrossValue = 0.0f;

        public Vector3 worldStartPosition;

        /// <summary>
        /// isSculpting mirrors the player's flag; finishedSculpting is raised when that flag drops
        /// and lowered once the occlusion queue has emptied.
        /// </summary>
        private bool isSculpting = false;
        private bool finishedSculpting = false;


        /// <summary>
        /// Three work queues: chunksToUpdate is meshed one chunk per FixedUpdate,
        /// chunksToUpdateImmediately is meshed in full in the next Update, and chunksToUpdateAO
        /// gets occlusion one chunk per FixedUpdate once sculpting has stopped.
        /// </summary>
        private List<DynamicChunk> chunksToUpdate = new List<DynamicChunk>();
        private List<DynamicChunk> chunksToUpdateImmediately = new List<DynamicChunk>();
        private List<DynamicChunk> chunksToUpdateAO = new List<DynamicChunk>();

        Transform camTF;
        UniCraft uc;

        /// <summary>
        /// Assigned in Awake so other components can reach this instance during their Start.
        /// </summary>
        public static TerraGen s;
        void Awake()
        {
            s = this;

        }
        void Start()
        {
            // Relies on UniCraft.s already being assigned when this Start runs.
            uc = UniCraft.s;
            camTF = Camera.main.transform;


            if (!generateOnStart)
            {
                // With generation off, an infinite world keeps this component enabled, but
                // worldChunks stays null: FixedUpdate does nothing and Update does not stream.
                if (!uc.worldIsInfinite)
                {
                    print("DISABLING TerraGen because apparently no use for it");
                    enabled = false;
                }
                return;
            }

            // A positive worldSizeLimit caps the grid width in chunks; zero means unlimited and
            // enables streaming in Update.
            if (uc.worldSizeLimit > 0 && uc.worldSizeLimit < viewDist)
            {
                viewDist = uc.worldSizeLimit;
                print("Restraining TerrGen viewDist to uc.worldSizeLimit: " + viewDist);
            }

            // The grid is filled completely before any mesh or occlusion pass, so the later loops
            // can read every cell's transform without a null check.
            worldChunks = new DynamicChunk[viewDist, viewDist];
            worldStartPosition = GetPotentialStartPosition();

            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    float curX = worldStartPosition.x + (x * chunkSize);
                    float curZ = worldStartPosition.z + (z * chunkSize);
                    worldChunks[x, z] = generateMarchingChunk(curX, 0, curZ);
                }
            }
            //order may seem wrong (should load in pairs of x & z), but I tested
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    Vector3 camNoY = Camera.main.transform.position;
                    camNoY.y = worldChunks[x, z].transform.position.y;
                    // A limited world meshes every chunk; otherwise only chunks whose horizontal
                    // distance to the camera is under half the grid width are meshed, e.g. 16 * 16
                    // * 0.5 = 128 units. The rest wait for Update to queue them.
                    if (uc.worldSizeLimit > 0 || Vector3.Distance(camNoY, worldChunks[x, z].transform.position) < chunkSize * viewDist * 0.5f)
                    {
                        worldChunks[x, z].GenerateNewMesh(surfaceCrossValue);
                    }
                }
            }
            // Occlusion runs for every chunk here, including chunks that got no mesh in the
            // previous pass.
            if (ambientOcclusionEnabled)
            {
                for (int x = 0; x < viewDist; x++)
                {
                    for (int z = 0; z < viewDist; z++)
                    {
                        worldChunks[x, z].GenerateAmbientOcculsion();
                    }
                }
            }

        }

        void FixedUpdate()
        {
            if (worldChunks != null)
            {
                // Skipped when generation was turned off in Start, because no grid exists then.
                slowUpdateChunks();
            }

        }
        /// <summary>
        /// Snaps the camera to the nearest multiple of chunkSize on x and z, with y set to 0. For
        /// example, x = 23 with chunkSize 16 gives 23 / 16 = 1.44, which rounds to 1, so the result
        /// is 16.
        /// </summary>
        private Vector3 ConvertCameraPosition()
        {
            Vector3 camPos = Camera.main.transform.position;
            Vector3 returnVec = new Vector3(Mathf.Round(camPos.x / chunkSize) * chunkSize, 0, Mathf.Round(camPos.z / chunkSize) * chunkSize);
            return returnVec;
        }
        /// <summary>
        /// Gives the grid origin that would centre the grid on the snapped camera. With viewDist 16
        /// and chunkSize 16, the integer offset is 256 / 2 = 128, so a snapped x of 16 gives -112.
        /// Update compares this with worldStartPosition to decide which way to shift.
        /// </summary>
        private Vector3 GetPotentialStartPosition()
        {
            Vector3 curPos = ConvertCameraPosition();
            Vector3 returnVec = new Vector3(curPos.x - ((viewDist * chunkSize) / 2), 0, curPos.z - ((viewDist * chunkSize) / 2));
            return returnVec;
        }

        public DynamicChunk generateMarchingChunk(Vector3 pos)
        {
            return generateMarchingChunk(pos.x, pos.y, pos.z);
        }
        /// <summary>
        /// Samples densities for a block of chunkSize by chunkHeight by chunkSize cells whose
        /// corner is the rounded (x, y, z), then wraps them in a new GameObject placed at that
        /// corner under this transform. Layer and tag follow the player's editMode at creation time
        /// only, so chunks already built keep theirs. No mesh is built here.
        /// </summary>
        public DynamicChunk generateMarchingChunk(float x, float y, float z)
        {
            float[,,] data = new float[chunkSize, chunkHeight, chunkSize];
            FillData(ref data, Mathf.RoundToInt(x), Mathf.RoundToInt(y), Mathf.RoundToInt(z));
            GameObject chunkGO = new GameObject(
                "Chunk" + x + "," + y + "," + z,
                typeof(DynamicChunk),
                typeof(MeshFilter),
                typeof(MeshRenderer),
                typeof(MeshCollider)
            );
            if (uc.uniPlayer != null && uc.uniPlayer.editMode)
            {
                chunkGO.layer = LayerMask.NameToLayer("UniShape");
                chunkGO.tag = "Renvofen";
            } else
            {
                chunkGO.layer = LayerMask.NameToLayer("Ground");
                chunkGO.tag = "Mud";
            }
            
            chunkGO.isStatic = true;
            chunkGO.transform.position = new Vector3(x, y, z);
            chunkGO.transform.parent = transform;
            DynamicChunk chunk = chunkGO.GetComponent<DynamicChunk>();
            chunkGO.GetComponent<MeshCollider>().sharedMaterial = chunkPhysMat;
            chunk.Initialize(data, chunkSize, chunkHeight, terrainMaterial, this);
            return chunk;
        }
        /// <summary>
        /// Maps a world cell to a grid index and a local offset; e.g. worldStartPosition.x = -112
        /// and x = -100 give an offset of 12, index 0 and local 12. Inside the grid and height
        /// range it reads the stored chunk value, so edits are seen; anywhere else it recomputes
        /// the generated value. Within the grid the corrected offset is non-negative, so % yields 0
        /// to chunkSize - 1.
        /// </summary>
        public float getDensity(int x, int y, int z)
        {
            int xCorr = Mathf.RoundToInt(x - worldStartPosition.x);
            int zCorr = Mathf.RoundToInt(z - worldStartPosition.z);
            int chunkXIndex = Mathf.FloorToInt(xCorr / (float)chunkSize);
            int chunkZIndex = Mathf.FloorToInt(zCorr / (float)chunkSize);
            if (chunkXIndex >= 0 && chunkXIndex < viewDist && y >= 0 && y < chunkHeight && chunkZIndex >= 0 && chunkZIndex < viewDist)
            { //the chunk is in the realm we have loaded, load it 
                return worldChunks[chunkXIndex, chunkZIndex].getDensity(Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize, y, Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize);
            }
            return generateDensityAt(x, y, z);
        }
        /// <summary>
        /// Uses the same mapping as getDensity, but a cell outside the grid or height range is
        /// ignored. Unlike modDensityAt, it does no clamping and queues no remesh.
        /// </summary>
        public void setDensity(int x, int y, int z, float value)
        {
            int xCorr = Mathf.RoundToInt(x - worldStartPosition.x);
            int zCorr = Mathf.RoundToInt(z - worldStartPosition.z);
            int chunkXIndex = Mathf.FloorToInt(xCorr / (float)chunkSize);
            int chunkZIndex = Mathf.FloorToInt(zCorr / (float)chunkSize);
            if (chunkXIndex >= 0 && chunkXIndex < viewDist && y >= 0 && y < chunkHeight && chunkZIndex >= 0 && chunkZIndex < viewDist)
            { //the chunk is in the realm we have loaded, load it 
                worldChunks[chunkXIndex, chunkZIndex].setDensity(Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize, y, Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize, value, false);
            }

        }

        /// <summary>
        /// Runs the streaming and the immediate remesh each frame; the sculpt tracking only has to
        /// catch the moment the player's isSculpting turns false.
        /// </summary>
        void Update()
        {
            if (uc.uniPlayer != null)
            {
                if (!uc.uniPlayer.isSculpting && isSculpting)
                {
                    isSculpting = false;
                    finishedSculpting = true;
                }
                else if (uc.uniPlayer.isSculpting)
                {
                    isSculpting = true;
                }
            }

            // Streaming applies only to unlimited worlds. At most one shift per axis happens per
            // frame, so a camera jump of several chunks is caught up over several frames.
            if (uc.worldSizeLimit == 0 && worldChunks != null)
            {
                Vector3 potentialStart = GetPotentialStartPosition();
                bool changed = false;
                if (worldStartPosition.x < potentialStart.x)
                {
                    MoveXPlus();
                    changed = true;
                }
                else if (worldStartPosition.x > potentialStart.x)
                {  //needs to go backwards in x
                    MoveXMinus();
                    changed = true;
                }

                if (worldStartPosition.z < potentialStart.z)
                {
                    MoveZPlus();
                    changed = true;
                }
                else if (worldStartPosition.z > potentialStart.z)
                {
                    MoveZMinus();
                    changed = true;
                }

                // After any shift, queues undrawn chunks that fall within the view budget, either
                // around the camera or around a point chunkSize * viewAhead units ahead of it
                // (e.g. 16 * 7 = 112). Chunks already queued are skipped, so no duplicates appear.
                if (changed)
                {
                    foreach (DynamicChunk chunk in worldChunks)
                        if (chunk != null && !chunk.isDrawn)
                            if (!chunksToUpdate.Contains(chunk))
                            {
                                Vector3 viewCtr = camTF.position;
                                viewCtr.y = chunk.transform.position.y;
                                if (Vector3.SqrMagnitude(chunk.transform.position - viewCtr) <= chunkSize * viewArea || Vector3.SqrMagnitude(chunk.transform.position - (viewCtr + camTF.forward * chunkSize * viewAhead)) <= chunkSize * viewArea)
                                {
                                    chunksToUpdate.Add(chunk);
                                }
                            }
                }
            }
            // All edited chunks are remeshed within this frame and the list is then emptied, so an
            // edit shows without waiting for the slow queue.
            if (chunksToUpdateImmediately.Count > 0)
            {
                foreach (DynamicChunk chunk in chunksToUpdateImmediately)
                {//update all
                    if (chunk != null)
                    {
                        chunk.GenerateNewMesh(surfaceCrossValue);
                    }
                }
                chunksToUpdateImmediately.Clear();
            }
        }

        //INCREMENTAL UPDATE (camera moved or editing)
        private void slowUpdateChunks()
        {
            // Meshes the first non-null queued chunk and returns right after removing it. The
            // enumerator is therefore never advanced over a changed list, and only one mesh is
            // built per fixed step.
            if (chunksToUpdate.Count > 0)
            {
                foreach (DynamicChunk chunk in chunksToUpdate)
                {
                    if (chunk != null)
                    {
                        chunk.GenerateNewMesh(surfaceCrossValue);
                        chunksToUpdate.Remove(chunk);
                        return;
                    }
                }
            }
            // Occlusion only proceeds when there is no player or when a sculpt stroke has ended;
            // while the player sculpts, edited chunks collect in chunksToUpdateAO. One chunk is
            // processed per step, and finishedSculpting is cleared only once that queue is empty.
            if (uc.uniPlayer == null || finishedSculpting)
            {
                if (ambientOcclusionEnabled && chunksToUpdateAO.Count > 0)
                {
                    DynamicChunk chunk = chunksToUpdateAO[0];
                    if (chunk != null) chunk.GenerateAmbientOcculsion();
                    chunksToUpdateAO.Remove(chunk);
                    return;
                }
                finishedSculpting = false;
            }
        }


        /// <summary>
        /// Fills the array cell by cell from generateDensityAt, offsetting the local indices by the
        /// chunk's world corner.
        /// </summary>
        private void FillData(ref float[,,] data, int xOffset, int yOffset, int zOffset)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                for (int y = 0; y < chunkHeight; y++)
                {
                    for (int z = 0; z < chunkSize; z++)
                    {
                        data[x, y, z] = generateDensityAt(x + xOffset, y + yOffset, z + zOffset);
                    }
                }
            }
        }



        /// <summary>
        /// Returns a density for one world cell; by the file's own notes, negative reads as above
        /// ground and positive as below, with surfaceCrossValue between.
        /// </summary>
        private float generateDensityAt(int x, int y, int z)
        {
            float customDensity = UniCraft.s.getMarchingDensityAt(new Vector3(x,y,z));
            // A value of -999999 from UniCraft falls through to the procedural rules. Any other
            // value is returned as is, ahead of the ceiling and floor rules.
            if (customDensity != -999999)
            {
                return customDensity;
            }
            // Forces the top two layers to -1 and the bottom layer to 1, so each column is closed
            // above and below. Because y == 0 returns here, a flatlandHeight of 0 leaves every
            // cell above the floor at -flatlandSoftness.
            if (y >= chunkHeight - 2) return -1.0f; //no floaters (-=up)
            if (y == 0) return 1.0f; //no stupid cave down there (+=down)
            float density = 1.0f;
            float noise = 1f;
            switch (biome)
            {
                case Biome.FlatLand:
                    density = (y <= flatlandHeight) ? flatlandSoftness : -flatlandSoftness;
                    break;
                case Biome.IcyTerrace:
                    float fX = x / terraceNoiseScale;
                    float fY = y / terraceNoiseScale;
                    float fZ = z / terraceNoiseScale;
                    // Two Perlin samples mixed across the axes, plus a second pair at 0.789 times
                    // the frequency, give the raw density.
                    density = Mathf.PerlinNoise(fY, fX + fZ) - Mathf.PerlinNoise(fX, fZ);
                    noise = 0.789f; //adds some variation, comment to see how overly random it is
                    density += Mathf.PerlinNoise(fY * noise, (fX + fZ) * noise) + Mathf.PerlinNoise(fX * noise, fZ * noise);
                    // C# % keeps the sign of the left operand, so a positive density is rounded
                    // down to a step; e.g. 1.3 with terraceFreq 0.4 gives 1.3 - 0.1 = 1.2.
                    float floorDen = density - (density % terraceFreq);
                    // The blend factor is 1 - (y / chunkHeight) * (1 - terraceMag). With
                    // chunkHeight 32 and terraceMag 0.2 it is 1 at y = 0 and 0.6 at y = 16, so
                    // steps are sharpest low down.
                    density = Mathf.Lerp(density, floorDen, 1.0f - ((float)y / (float)chunkHeight) * (1.0f - terraceMag));
                    // Lowers density with height: with chunkSize 16 the reduction is 0 at y = 8
                    // and 0.5 at y = 16.
                    density -= ((float)y / (float)chunkSize) - 0.5f;
                    density *= terraceSoftness;
                    if (density < -1.0f) density = -1.0f;
                    break;
                case Biome.Hills:
                    // Averages two low-frequency Perlin samples, each about 0 to 1, then applies
                    // the same height falloff. The surface therefore lies roughly where the
                    // average equals y / chunkSize - 0.5, which is between y = 8 and y = 24 for
                    // chunkSize 16.
                    density = (Mathf.PerlinNoise(z * 0.023f, x * 0.026f) + Mathf.PerlinNoise(z * 0.015f, x * 0.012f)) * 0.5f;
                    density -= ((float)y / (float)chunkSize) - 0.5f;
                    break;
            }
            return density;
        }
        /// <summary>
        /// Shifts the grid one chunk towards +x: column 0 is disposed, each column takes the one
        /// after it, and the last column gets a freshly generated chunk. Walking x upwards reads
        /// each source before it is overwritten.
        /// </summary>
        private void MoveXPlus()
        {
            worldStartPosition.x += chunkSize;
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (x == viewDist - 1)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + (x * chunkSize), 0, worldStartPosition.z + z * chunkSize);
                    }
                    else
                    {
                        if (x == 0)
                        {
                            worldChunks[x, z].Dispose();
                        }
                        worldChunks[x, z] = worldChunks[x + 1, z];
                    }
                }
            }
        }
        /// <summary>
        /// Works like MoveXPlus along z: row 0 is disposed, the rows move down by one, and the last
        /// row is generated at the new origin.
        /// </summary>
        private void MoveZPlus()
        {
            worldStartPosition.z += chunkSize;
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (z == viewDist - 1)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + (x * chunkSize), 0, worldStartPosition.z + z * chunkSize);
                    }
                    else
                    {
                        if (z == 0)
                        {
                            worldChunks[x, z].Dispose();
                        }
                        worldChunks[x, z] = worldChunks[x, z + 1];
                    }
                }
            }
        }
        /// <summary>
        /// Shifts the grid towards -x, walking x downwards so each column is copied before it is
        /// overwritten. The last column is disposed and column 0 is generated.
        /// </summary>
        private void MoveXMinus()
        {
            worldStartPosition.x -= chunkSize;
            for (int x = viewDist - 1; x >= 0; x--)
            {
                for (int z = 0; z < viewDist; z++)
                {
                    if (x == 0)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + (x * chunkSize), 0, worldStartPosition.z + z * chunkSize);
                    }
                    else
                    {
                        if (x == viewDist - 1)
                        {
                            worldChunks[x, z].Dispose();
                        }
                        worldChunks[x, z] = worldChunks[x - 1, z];
                    }
                }
            }
        }

        /// <summary>
        /// The z counterpart of MoveXMinus: row viewDist - 1 is disposed, the rows move up by one,
        /// and row 0 is generated.
        /// </summary>
        private void MoveZMinus()
        {
            worldStartPosition.z -= chunkSize;
            for (int x = 0; x < viewDist; x++)
            {
                for (int z = viewDist - 1; z >= 0; z--)
                {
                    if (z == 0)
                    {
                        worldChunks[x, z] = generateMarchingChunk(worldStartPosition.x + (x * chunkSize), 0, worldStartPosition.z + z * chunkSize);
                    }
                    else
                    {
                        if (z == viewDist - 1)
                        {
                            worldChunks[x, z].Dispose();
                        }
                        worldChunks[x, z] = worldChunks[x, z - 1];
                    }
                }
            }
        }
        /// <summary>
        /// Scans the cube from floor(center - radius) up to, but not including, ceil(center +
        /// radius), and changes cells strictly inside the sphere by modAmt times a log of the
        /// normalised distance. The log of a value below 1 is negative, so a positive modAmt
        /// removes density, most of all near the centre.
        /// </summary>
        public void digCrater(Vector3 center, float radius, float modAmt)
        {
            Vector3 curPos = new Vector3();

            for (int x = Mathf.FloorToInt(center.x - radius); x < Mathf.CeilToInt(center.x + radius); x++)
            {
                for (int y = Mathf.FloorToInt(center.y - radius); y < Mathf.CeilToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.FloorToInt(center.z - radius); z < Mathf.CeilToInt(center.z + radius); z++)
                    {
                        curPos.Set(x, y, z);
                        float dst = Vector3.Distance(center, curPos);
                        // Below the centre the ratio is offset by 0.1, which softens the crater
                        // floor. For example, modAmt 1 at half the radius gives ln 0.6 = -0.51
                        // below the centre against ln 0.5 = -0.69 above. For ratios of 0.9 or more
                        // below the centre the log is zero or positive, so the rim there gains a
                        // little density.
                        if (y < center.y)
                        {
                            if (dst < radius)
                            {
                                modDensityAt(x, y, z, modAmt * Mathf.Log((dst / radius) + 0.1f));
                            }
                        }
                        else
                        {
                            if (dst < radius)
                            {
                                modDensityAt(x, y, z, modAmt * Mathf.Log(dst / radius));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds 0.01 to every cell of the scanned cube below the centre height and removes 0.01
        /// from the rest, pushing the surface towards center.y. Cells are not filtered by distance.
        /// </summary>
        public void flatten(Vector3 center, float radius, float modAmt)
        {
            Vector3 curPos = new Vector3();

            for (int x = Mathf.FloorToInt(center.x - radius); x < Mathf.CeilToInt(center.x + radius); x++)
            {
                for (int y = Mathf.FloorToInt(center.y - radius); y < Mathf.CeilToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.FloorToInt(center.z - radius); z < Mathf.CeilToInt(center.z + radius); z++)
                    {
                        curPos.Set(x, y, z);
                        if (y < center.y)
                        { //the hit point is 'below it' so we want to add density
                            modDensityAt(x, y, z, .01f);
                        }
                        else
                        {
                            modDensityAt(x, y, z, -.01f);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Uses inclusive rounded bounds and changes a cell by the same modAmt whenever its
        /// distance is at most radius. Despite the name, it adds to the current value through
        /// modDensityAt.
        /// </summary>
        public void setDensityAtRadius(Vector3 center, float radius, float modAmt)
        {
            Vector3 curPos = new Vector3();
            for (int x = Mathf.RoundToInt(center.x - radius); x <= Mathf.RoundToInt(center.x + radius); x++)
            {
                for (int y = Mathf.RoundToInt(center.y - radius); y <= Mathf.RoundToInt(center.y + radius); y++)
                {
                    for (int z = Mathf.RoundToInt(center.z - radius); z <= Mathf.RoundToInt(center.z + radius); z++)
                    {
                        curPos.Set(x, y, z);
                        if (Vector3.Distance(center, curPos) <= radius)
                        {
                            modDensityAt(x, y, z, modAmt);
                        }
                    }
                }
            }
        }

        public void addDensity(Vector3 center, float radius, float strength)
        {
            setDensityAtRadius(center, radius, strength);
        }

        public void subtractDensity(Vector3 center, float radius, float strength)
        {
            setDensityAtRadius(center, radius, -strength);
        }


        public void modDensityAt(Vector3 pos, float density)
        {
            modDensityAt(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z), density);
        }
        /// <summary>
        /// Applies a relative change, clamped to -1..1, and queues the chunk for an immediate
        /// remesh and for occlusion. Cells at y = 0 and y = chunkHeight - 1 are skipped, which
        /// keeps the closed floor and ceiling from generateDensityAt.
        /// </summary>
        public void modDensityAt(int x, int y, int z, float density)
        {
            int xCorr = Mathf.RoundToInt(x - worldStartPosition.x);
            int zCorr = Mathf.RoundToInt(z - worldStartPosition.z);
            DynamicChunk curChunk = getChunkContaining(x, z);
            if (curChunk != null)
            {
                int relativeX = Mathf.RoundToInt(x - worldStartPosition.x) % chunkSize;
                int relativeZ = Mathf.RoundToInt(z - worldStartPosition.z) % chunkSize;
                if (relativeX >= 0 && relativeX < chunkSize && y > 0 && y < chunkHeight - 1 && relativeZ >= 0 && relativeZ < chunkSize)
                { //all is within range, now see in which chunk we have to make this change
                    float previousDensity = curChunk.getDensity(relativeX, y, relativeZ);
                    curChunk.setDensity(relativeX, y, relativeZ, Mathf.Max(-1, Mathf.Min(previousDensity + density, 1)), true);
                    addChunkToUpdateImmediately(curChunk);
                    DynamicChunk neighbour; // to update

                    // A cell on a chunk's low x or z edge also queues the chunk on that side, so
                    // the chunk sharing that edge is remeshed too; e.g. relativeX 0 queues the
                    // chunk at x - chunkSize.
                    if (relativeX == 0)
                    {
                        neighbour = getChunkContaining(x - chunkSize, z);
                        addChunkToUpdateImmediately(neighbour);
                    }
                    if (relativeZ == 0)
                    {
                        neighbour = getChunkContaining(x, z - chunkSize);
                        addChunkToUpdateImmediately(neighbour);
                    }
                    if (relativeX == chunkSize)
                    {
                        neighbour = getChunkContaining(x + chunkSize, z);
                        addChunkToUpdateImmediately(neighbour);
                    }
                    if (relativeZ == chunkSize)
                    {
                        neighbour = getChunkContaining(x, z + chunkSize);
                        addChunkToUpdateImmediately(neighbour);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a chunk once for the same-frame remesh and for occlusion, and takes it off the
        /// slow queue so it is not meshed twice. A null neighbour from outside the grid is ignored.
        /// </summary>
        private void addChunkToUpdateImmediately(DynamicChunk chunk)
        {
            if (chunk != null && !chunksToUpdateImmediately.Contains(chunk))
            {
                if (!chunksToUpdateAO.Contains(chunk)) chunksToUpdateAO.Add(chunk);
                chunksToUpdateImmediately.Add(chunk);
                if (chunksToUpdate.Contains(chunk))
                {
                    chunksToUpdate.Remove(chunk);
                }
            }
        }
        /// <summary>
        /// Returns null before Start has built the grid or when x, z fall outside it; y is not
        /// checked here.
        /// </summary>
        private DynamicChunk getChunkContaining(int x, int z)
        {
            int xCorr = Mathf.RoundToInt(x - worldStartPosition.x);
            int zCorr = Mathf.RoundToInt(z - worldStartPosition.z);
            int chunkXIndex = Mathf.FloorToInt(xCorr / (float)chunkSize);
            int chunkZIndex = Mathf.FloorToInt(zCorr / (float)chunkSize);
            if (worldChunks != null && chunkXIndex < viewDist && chunkXIndex >= 0 && chunkZIndex < viewDist && chunkZIndex >= 0)
            { //the chunk is in the realm we have loaded, load it 
                return worldChunks[chunkXIndex, chunkZIndex];
            }
            return null;
        }
    }
}
