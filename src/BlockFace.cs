/*
 * Defines integer corner points and prebuilt four-vertex quad faces of a unit cube. It also
 * defines ChunkMeshData, which collects vertex, world-vertex, UV, color and triangle-index lists.
 * Per-block data is moved to a world position with addPos and then merged into a larger chunk with
 * Add, which re-bases the triangle indices.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small mutable integer point; as a class it is shared by reference, not copied.
/// </summary>
public class int3 {
    public int x, y, z;
    public int3(int _x, int _y, int _z) {
        this.x = _x; this.y = _y; this.z = _z;
    }
    /// <summary>
    /// Rounds each component to the nearest integer, so (0.6, -1.2, 2.0) becomes (1, -1, 2).
    /// </summary>
    public int3(Vector3 v) {
        x = Mathf.RoundToInt(v.x);
        y = Mathf.RoundToInt(v.y);
        z = Mathf.RoundToInt(v.z);
    }
    public Vector3 v() {
        return new Vector3(x, y, z);
    }
}

public class BlockFace {

    public Vector3[] verts;
    public Vector2[] uvs;

    /// <summary>
    /// Vertices are copied element by element into a new array, so later edits to the caller's
    /// array do not reach the face. The uvs array is kept as given and stays null when omitted.
    /// </summary>
    public BlockFace(Vector3[] _verts, int[] _triangles, Vector2[] _uvs = null) {
        verts = new Vector3[_verts.Length];
        int ctr = 0;
        foreach (Vector3 B in _verts) {
            verts[ctr] = B;
            ctr++;
        }
        uvs = _uvs;
    }

    public struct Cube {
        /// <summary>
        /// The eight corners of the unit cube, each coordinate 0 or 1; every face below picks four
        /// of them.
        /// </summary>
        private static int3[] p = { 
            new int3(0, 0, 0),  // 0 bottom
            new int3(0, 0, 1),  // 1 
            new int3(0, 1, 0),  // 2
            new int3(0, 1, 1),  // 3
            new int3(1, 0, 0),  // 4
            new int3(1, 0, 1),  // 5
            new int3(1, 1, 1),  // 6
            new int3(1, 1, 0)   // 7 top
        };

        /// <summary>
        /// Two triangles over a face's four vertices, (0,2,1) and (3,1,2), which share the edge
        /// between vertices 1 and 2.
        /// </summary>
        private static int[] tris = { 0, 2, 1, 3, 1, 2 };

        public static BlockFace bottom = new BlockFace(new Vector3[] { p[0].v(), p[1].v(), p[4].v(), p[5].v() }, tris);
        public static BlockFace top = new BlockFace(new Vector3[] { p[7].v(), p[6].v(), p[2].v(), p[3].v() }, tris);
        public static BlockFace front = new BlockFace(new Vector3[] { p[6].v(), p[5].v(), p[3].v(), p[1].v() }, tris);
        public static BlockFace back = new BlockFace(new Vector3[] { p[2].v(), p[0].v(), p[7].v(), p[4].v() }, tris);
        public static BlockFace left = new BlockFace(new Vector3[] { p[3].v(), p[1].v(), p[2].v(), p[0].v() }, tris);
        public static BlockFace right = new BlockFace(new Vector3[] { p[7].v(), p[4].v(), p[6].v(), p[5].v() }, tris);
        /// <summary>
        /// A face with no vertices and no indices.
        /// </summary>
        public static BlockFace empty = new BlockFace(new Vector3[]{}, new int[]{});
    }

}

public class ChunkMeshData {
    public List<Vector3> vertices = new List<Vector3>();
    public List<Vector3> worldVertices = new List<Vector3>();
    public List<Vector2> uvs = new List<Vector2>();
    public List<Color32> colors = new List<Color32>();
    public byte cullSides = 0b000000;
    public List<int> triangleVertIndicesList = new List<int>();

	public ChunkMeshData() { }

    /// <summary>
    /// vertices and worldVertices start out identical. _uvs must not be null, since it is
    /// enumerated once for UVs and, when no colors are given, again for the colors.
    /// </summary>
    public ChunkMeshData(Vector3[] verts, int[] tris, Vector2[] _uvs, Color32[] _colors=null) {
		foreach (Vector3 V in verts) {
            vertices.Add(V);
            worldVertices.Add(V);
        }
    	foreach (Vector2 uv in _uvs) {
    		uvs.Add(uv);
    	}
    	if (_colors!=null) {
    		foreach (Color32 c in _colors) {
    			colors.Add(c);
    		}
    	}
    	else {
    		// The default color is mid gray (127) with alpha 0, added once per UV, so colors ends
    		// up as long as uvs.
    		byte ao = 127;
    		Color32 col = new Color32(ao,ao,ao,0);
	    	foreach (Vector2 uv in _uvs) {
	    		colors.Add(col);
	    	}
    	}
    	foreach (int I in tris) {
        	triangleVertIndicesList.Add(I);
        }
    }

	/// <summary>
	/// Recomputes world positions from local vertices each call instead of adding to them: calling
	/// twice with (1,0,0) shifts by 1, not 2.
	/// </summary>
	public void addPos(Vector3 movePos) {
        for (int i=0; i<vertices.Count; i++) {
            worldVertices[i] = vertices[i]+movePos;
        }
    }

    /// <summary>
    /// Appends another mesh's data after this one's; the offset must be read before any vertices
    /// are appended.
    /// </summary>
    public void Add(ChunkMeshData d) {
        // Increment the offset by the current nr of vertices in ChunkMeshData. 
        // We need to add this bunch of derived indices, to refer correctly to the appended
        // block of vertex data.
    	int verticesIndOffset = vertices.Count;

        foreach (Vector3 V in d.worldVertices) {
            worldVertices.Add(V);
        }
        foreach (Vector3 V in d.vertices) {
            vertices.Add(V);
        }

    	// For example, if this mesh holds 8 vertices, d's indices 0, 2, 1 become 8, 10, 9.
    	foreach (int I in d.triangleVertIndicesList) {
        	triangleVertIndicesList.Add(I + verticesIndOffset);
        }

        foreach (Vector2 uv in d.uvs) {
    		uvs.Add(uv);
    	}
    	foreach (Color32 c in d.colors) {
    		colors.Add(c);
    	}
    }
}
