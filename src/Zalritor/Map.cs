/*
 * Describes road-map nodes: a base with position, size and shared direction tables, a road path
 * point, a building spot that registers itself with MapManager.s when constructed, and an
 * intersection linking up to four neighbours and owning the road objects toward them. A Dir value
 * cast to int indexes ConnectionDirs, dirNames, connectedSects and connectedRoads alike.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Zalritor {
	public class MapNode
	{
		public enum Dir { Forward, Back, Left, Right }
		public enum CubeDir { Left, Forward, Right, Back, Up, Down }

		public static Vector3[] ConnectionDirs = new Vector3[] {Vector3.forward, Vector3.back, Vector3.left, Vector3.right};
		public static String[] dirNames = new String[] { "Forward", "Back", "Left", "Right" };
		/// <summary>
		/// Each index holds the name of the opposite direction, so index 0 (Forward) gives Back.
		/// </summary>
		public static String[] dirNamesInverted = new String[] { "Back", "Forward", "Right", "Left" };

		public static Vector3[] CubeDirs = new Vector3[] { Vector3.left, Vector3.forward, Vector3.right, Vector3.back, Vector3.up, Vector3.down };

		/// <summary>
		/// CubeDirs, CubeTiles and CubeTileIndices share the CubeDir order, so CubeTileIndices
		/// turns a tile back into the index of its vector.
		/// </summary>
		public static TilePos[] CubeTiles = new TilePos[] { TilePos.CubeLeft, TilePos.CubeForward, TilePos.CubeRight, TilePos.CubeBack, TilePos.CubeUp, TilePos.CubeDown };
		public static Dictionary<TilePos, int> CubeTileIndices = new Dictionary<TilePos, int>() {
			{ TilePos.CubeLeft, 0 }, { TilePos.CubeForward, 1 }, { TilePos.CubeRight, 2 }, { TilePos.CubeBack, 3 }, { TilePos.CubeUp, 4 }, { TilePos.CubeDown, 5 }};


		public float size;
		public Vector3 pos;
		public MapNode()
		{
		}
	}

	public class MapRoadPath : MapNode
	{
		public MapRoadPath(Vector3 pos)
		{
			this.pos = pos;
		}
	}

	public class MapBuilding : MapNode
	{
		public int idNum;
		public Vector3? lookAtPos;

		public MapBuilding(Vector3 pos, Vector3? lookAtPos, int idNum, TerrainManager terrainManager)
		{
			this.pos = pos;
			this.lookAtPos = lookAtPos;
			this.idNum = idNum;
			MapManager.s.addMapNode(this);
		}
	}

	public class Intersection : MapNode
	{
		public Intersection[] connectedSects = new Intersection[ConnectionDirs.Length];
		public AnimationCurve roadShape;
		public float roadShapeYcoef;
		public Material mat;
		public Vector3? lookAtPos;
		public GameObject meshObj;
		public TerrainManager terrainManager;
		public bool terrainConformed = false;

		public GameObject[] connectedRoads = new GameObject[ConnectionDirs.Length];

		public Intersection(Vector3 pos, TerrainManager terrainManager, float size, AnimationCurve roadShape, float roadShapeYcoef, Material mat, Vector3? lookAtPos = null)
		{
			this.pos = pos;
			this.terrainManager = terrainManager;
			this.size = size;
			this.roadShape = roadShape;
			this.roadShapeYcoef = roadShapeYcoef;
			this.mat = mat;
			this.lookAtPos = lookAtPos;
		}

		public Dir addConnection(Intersection connectTo)
		{
			// The x offset is tested before z, so a neighbour far enough away on both axes counts
			// as Left or Right. With size 10 and an offset of (0,0,25), only the z >= 10 test
			// passes and slot 0, Forward, is filled. An offset shorter than size on both axes
			// stores nothing and returns Left.
			Vector3 distTo = (connectTo.pos-this.pos);
			if (distTo.x <= -size) {
				connectedSects[2] = connectTo;
				return Dir.Left;
			} else if (distTo.x >= size) {
				connectedSects[3] = connectTo;
				return MapNode.Dir.Right;
			} else if (distTo.z <= -size) {
				connectedSects[1] = connectTo;
				return MapNode.Dir.Back;
			} else if (distTo.z >= size) {
				connectedSects[0] = connectTo;
				return MapNode.Dir.Forward;
			} else {
				Debug.Log("WARNING: No ConnectionDir found for isect connection!");
				return MapNode.Dir.Left;
			}
		}

		public void replaceConnectedRoad(Dir dir, GameObject newConnectedRoadObj)
		{
			// A road object already in that slot is destroyed first, so each direction keeps at
			// most one, and passing null empties the slot.
			if (connectedRoads[(int)dir] != null) {
				GameObject.Destroy(connectedRoads[(int)dir]);
			}
			connectedRoads[(int)dir] = newConnectedRoadObj;
		}
	}
}
