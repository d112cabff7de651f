using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Responsible for drawing the mesh based on the contouring algorithm.
/// </summary>
public class TerrainMeshGenerator
{
	/// <summary>
	/// Fills in the mesh being passed in, based on the parameters given in and the length to be used in each iteration
	/// </summary>
	/// <param name="meshToUpdate">The Mesh Object that we have to update your vertices into</param>
	/// <param name="data">A 3 dimensional array of data points, each data point is a single point on the cube radiating out of the central position. We will march in on this data, checking against the surfaceCrossValue as we go along.</param>
	/// <param name="size">The length of the current cube being marched upon</param>
	/// <param name="height">The height of the current cube being marched upon</param>
	/// <param name="surfaceCrossValue">The value which dictates if the vertex we are generating sits inside or outside the generated mesh</param>
	public static void FillMesh(ref Mesh meshToUpdate, float[,,] data, int size, int height, float surfaceCrossValue)
	{
		// Always equals vec3Vertices.Count, because every triangle appends three new vertices and
		// no vertex is shared between triangles.
		int vertexCount = 0;

		// Reused for every cube. Only the slots for flagged edges are rewritten, so unflagged
		// slots keep positions from earlier cubes. Slot n holds edge bit 2^n; for example, bit 4
		// fills slot 2.
		Vector3[] edgePositions = new Vector3[12];
		List <Vector3> vec3Vertices = new List<Vector3>();
		List <int> intIndices       = new List<int>();

		// Cubes sit between neighbouring samples, so data must be at least [size, height, size]. A
		// size of 4 gives 3 cubes along x and z, and sizes below 2 give an empty mesh.
		for (int x = 0; x < size - 1; x++)
		{
			for (int y = 0; y < height - 1; y++)
			{
				for (int z = 0; z < size - 1; z++)
				{
					// 65534 is max number of vertices for a mesh, we check we dont exceed that limit, to be safe we are using saved mesh data, if this were dynamic we need to break into many pieces of mesh.
					if (vec3Vertices.Count > 64000) break;
                    
                    // Assign to simple vars to make checking less messy and faster
                    float tlf = data[x, y, z];
                    // Corner naming: tl* corners are at z and bl* corners at z+1. The b suffix
                    // steps +x, the t suffix steps +y, and bt steps both.
                    float tlb = data[x + 1, y, z];
                    float tlt = data[x, y + 1, z];
                    float tlbt = data[x + 1, y + 1, z];
                    float blf = data[x, y, z + 1];
					float blb = data[x + 1, y, z + 1];
					float blt = data[x, y + 1, z + 1];
                    float blbt = data[x + 1, y + 1, z + 1];
                    
                    // then with our surfaceCrossValue we can bitshift to generate our edge table index
                    int edgeIndex = 0;
                    // A bit is set for each corner below the threshold. These bit values choose
                    // the table entry, so tlt takes 8 and tlbt takes 4 rather than following
                    // declaration order. Changing them reads a different pattern.
                    if (tlf < surfaceCrossValue) edgeIndex |= 1;
                    if (tlb < surfaceCrossValue) edgeIndex |= 2;
                    if (tlt < surfaceCrossValue) edgeIndex |= 8;
                    if (tlbt < surfaceCrossValue) edgeIndex |= 4;
                    if (blf < surfaceCrossValue) edgeIndex |= 16;
                    if (blb < surfaceCrossValue) edgeIndex |= 32;
                    if (blt < surfaceCrossValue) edgeIndex |= 128;
                    if (blbt < surfaceCrossValue) edgeIndex |= 64;

                    // Then we simply reference the bitmask against our lookup table to get our pattern
                    int edges = Contouring3D.EdgeTableLookup[edgeIndex];
                    
                    // If the value exists we can start trying to generate our triangle
                    if (edges != 0)
                    {
                        // If we pass an edge index we will get 1 else 0
                        const int edgeOne = 1;
                        const int edgeTwo = 2;
                        const int edgeThree = 4;
                        const int edgeFour = 8;
                        const int edgeFive = 16;
                        const int edgeSix = 32;
                        const int edgeSeven = 64;
                        const int edgeEight = 128;                        
                        const int edgeNine = 256;
                        const int edgeTen = 512;
                        const int edgeEleven = 1024;
                        const int edgeTwelve = 2048;
                        
                        // interp falls in 0..1 when the edge's two corners straddle
                        // surfaceCrossValue. For example, corners 0.2 and 0.6 with threshold 0.5
                        // give 0.75.
                        float interp = 0;
                        // the normalised value on our 'ray'
                        // Check all possible edges
                        if ((edges & edgeOne) > 0)
                        {
                            // Amount to interpolate between vertices by
		                    interp = (surfaceCrossValue - tlf) / (tlb - tlf);
                            // Interpolate between the 2 original vertices
                            edgePositions[0] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x+1, y, z), interp);
		                }
		                
		                if((edges & edgeTwo) > 0)
		                {
		                    interp = (surfaceCrossValue - tlb) / (tlbt - tlb);
		                    edgePositions[1] = Vector3.Lerp(new Vector3(x+1, y, z), new Vector3(x+1, y+1, z), interp);
		                }
		                
		                if((edges & edgeThree) > 0)
		                {
		                    interp = (surfaceCrossValue - tlt) / (tlbt - tlt);
		                    edgePositions[2] = Vector3.Lerp(new Vector3(x, y+1, z), new Vector3(x+1, y+1, z), interp);
		                }
		                
		                if((edges & edgeFour) > 0)
		                {
		                    interp = (surfaceCrossValue - tlf) / (tlt - tlf);
		                    edgePositions[3] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y+1, z), interp);
		                }
		                
		                if((edges & edgeFive) > 0)
		                {
		                    interp = (surfaceCrossValue - blf) / (blb - blf);
		                    edgePositions[4] = Vector3.Lerp(new Vector3(x, y, z+1), new Vector3(x+1, y, z+1), interp);
		                }
		                
		                if((edges & edgeSix) > 0)
		                {
		                    interp = (surfaceCrossValue - blb) / (blbt - blb);
		                    edgePositions[5] = Vector3.Lerp(new Vector3(x+1, y, z+1), new Vector3(x+1, y+1, z+1), interp);
		                }
		                
		                if((edges & edgeSeven) > 0)
		                {
		                    interp = (surfaceCrossValue - blt) / (blbt - blt);
		                    edgePositions[6] = Vector3.Lerp(new Vector3(x, y+1, z+1), new Vector3(x+1, y+1, z+1), interp);
		                }
		                
		                if((edges & edgeEight) > 0)
		                {
		                    interp = (surfaceCrossValue - blf) / (blt - blf);
		                    edgePositions[7] = Vector3.Lerp(new Vector3(x, y, z+1), new Vector3(x, y+1, z+1), interp);
		                }
		                
		                if((edges & edgeNine) > 0)
		                {
		                    interp = (surfaceCrossValue - tlf) / (blf - tlf);
		                    edgePositions[8] = Vector3.Lerp(new Vector3(x, y, z), new Vector3(x, y, z+1), interp);
		                }
		                
		                if((edges & edgeTen) > 0)
		                {
		                    interp = (surfaceCrossValue - tlb) / (blb - tlb);
		                    edgePositions[9] = Vector3.Lerp(new Vector3(x+1, y, z), new Vector3(x+1, y, z+1), interp);
		                }
		                
		                if((edges & edgeEleven) > 0)
		                {
		                    interp = (surfaceCrossValue - tlbt) / (blbt - tlbt);
		                    edgePositions[10] = Vector3.Lerp(new Vector3(x+1, y+1, z), new Vector3(x+1, y+1, z+1), interp);
		                }
		                
		                if((edges & edgeTwelve) > 0)
		                {
		                    interp = (surfaceCrossValue - tlt) / (blt - tlt);
		                    edgePositions[11] = Vector3.Lerp(new Vector3(x, y+1, z), new Vector3(x, y+1, z+1), interp);      
		                }
                        
                        // now that we have all our positioned edges we are ready to create our tri indices.                        
                        
                        edgeIndex <<= 4;// to look up index into the triangle table we need to multiply by 16
                        // as we iterate through we are going to create triangles until we get the marker '-1'
                        for (int i = 0; Contouring3D.TriangleLookupTable[edgeIndex + i] != -1; i += 3)
                        {
                            // Entries are edge slots read three at a time. Case 5 starts at entry
                            // 80, and the walk stops at that case's -1 entry.
                            int vertex1 = Contouring3D.TriangleLookupTable[edgeIndex + i];
                            int vertex2 = Contouring3D.TriangleLookupTable[edgeIndex + i + 1];
                            int vertex3 = Contouring3D.TriangleLookupTable[edgeIndex + i + 2];

                            vec3Vertices.Add(new Vector3(edgePositions[vertex1].x, edgePositions[vertex1].y, edgePositions[vertex1].z));
                            vec3Vertices.Add(new Vector3(edgePositions[vertex2].x, edgePositions[vertex2].y, edgePositions[vertex2].z));
                            vec3Vertices.Add(new Vector3(edgePositions[vertex3].x, edgePositions[vertex3].y, edgePositions[vertex3].z));

							// Indices are sequential because no vertex is shared. As a result,
							// RecalculateNormals gives each triangle its own flat normal.
							intIndices.Add((vertexCount));
							intIndices.Add((vertexCount + 1));
							intIndices.Add((vertexCount + 2));

							vertexCount += 3;
                        } // End of triangles section
                    } // End of mesh cube.
                } // End of mesh z val
            } // End of mesh y val
		} // End of mesh x val

		// Every triangle gets the same three UVs, one per vertex, so the UV count always matches
		// the vertex count.
		List<Vector2> uvs = new List<Vector2>();	
		Vector2 uv0 = new Vector2(0f,0f);
		Vector2 uv1 = new Vector2(0f,1f);
		Vector2 uv2 = new Vector2(1f,1f);
		for (int i=0 ; i < vec3Vertices.Count ; i+=3)
		{
			uvs.Add(uv1);
			uvs.Add(uv2);
			uvs.Add(uv0);
		}

        // Clearing first removes the old triangle list, so old indices never point past a shorter
        // new vertex array.
        meshToUpdate.Clear();
		meshToUpdate.vertices = vec3Vertices.ToArray();
        meshToUpdate.triangles = intIndices.ToArray();
        meshToUpdate.uv = uvs.ToArray();

        // Normals and bounds are derived from the new vertices and must follow their assignment.
        // Stale bounds could cull the mesh wrongly.
        meshToUpdate.RecalculateNormals();
        meshToUpdate.RecalculateBounds();
    }
}
