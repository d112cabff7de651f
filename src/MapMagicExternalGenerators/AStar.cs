/*
 * Finds an 8-way shortest path over a 2-D grid of nodes with A*. One caller-supplied cost function
 * gives both the cost of each step and the estimate from a cell to the goal. FindPath allocates
 * its own score, closed and parent arrays sized to the grid on every call, so an instance keeps
 * only the grid and the cost function between calls. Open cells wait in a priority queue keyed on
 * estimated total cost, and the path is rebuilt by walking parent links back from the goal.
 */
using System;
using System.Collections.Generic;

namespace MapMagicExternalGenerators {

	/// A* path finding over a grid of nodes, 8-way, without cutting blocked corners.
	/// The step and heuristic costs both come from the cost function.
	public class AStar {

		public class Node {
			public int X;
			public int Z;
			public bool Walkable;
			public float Height;

			public Node(int x, int z, bool walkable, float height) {
				X = x;
				Z = z;
				Walkable = walkable;
				Height = height;
			}
		}

		/// <summary>
		/// A cell address used as grid[X, Y]; Y indexes the grid's second dimension, which Node
		/// calls Z.
		/// </summary>
		public struct Point : IEquatable<Point> {
			public int X;
			public int Y;

			public Point(int x, int y) {
				X = x;
				Y = y;
			}

			public bool Equals(Point other) { return X == other.X && Y == other.Y; }
			public override bool Equals(object obj) { return obj is Point && Equals((Point)obj); }
			public override int GetHashCode() { return X * 397 ^ Y; }
			public static bool operator ==(Point a, Point b) { return a.Equals(b); }
			public static bool operator !=(Point a, Point b) { return !a.Equals(b); }
			public override string ToString() { return "(" + X + "," + Y + ")"; }
		}

		private Node[,] grid;
		private Func<Point, Point, int> cost;

		public AStar(Node[,] grid, Func<Point, Point, int> cost) {
			this.grid = grid;
			this.cost = cost;
		}

		/// <summary>
		/// Out-of-range indices and null cells both count as blocked, so neighbour checks at the
		/// border need no separate bounds test.
		/// </summary>
		private bool IsWalkable(int x, int y) {
			if (x < 0 || y < 0 || x >= grid.GetLength(0) || y >= grid.GetLength(1)) return false;
			Node node = grid[x, y];
			return node != null && node.Walkable;
		}

		/// The cells from start to end inclusive; empty when either is blocked or no path exists.
		public List<Point> FindPath(Point start, Point end) {
			List<Point> path = new List<Point>();
			if (grid == null || !IsWalkable(start.X, start.Y) || !IsWalkable(end.X, end.Y)) return path;

			int w = grid.GetLength(0);
			int h = grid.GetLength(1);
			int[,] gScore = new int[w, h];
			bool[,] closed = new bool[w, h];
			Point[,] cameFrom = new Point[w, h];
			// int.MaxValue marks a cell as not reached yet, so the first route found to any cell
			// always passes the comparison below.
			for (int x = 0; x < w; x++)
				for (int y = 0; y < h; y++)
					gScore[x, y] = int.MaxValue;

			// Ties on f are broken by insertion order, so the result depends only on the input.
			PriorityQueue<Point, (int f, long order)> open = new PriorityQueue<Point, (int, long)>();
			long order = 0;
			gScore[start.X, start.Y] = 0;
			open.Enqueue(start, (cost(start, end), order++));

			while (open.Count > 0) {
				Point current = open.Dequeue();
				// A cell can be queued several times when cheaper routes to it turn up; once it is
				// closed, its older, stale entries are skipped here.
				if (closed[current.X, current.Y]) continue;
				// When start equals end, the walk below adds nothing and the path is just [start].
				if (current == end) {
					for (Point p = end; p != start; p = cameFrom[p.X, p.Y])
						path.Add(p);
					path.Add(start);
					path.Reverse();
					return path;
				}
				closed[current.X, current.Y] = true;

				for (int dx = -1; dx <= 1; dx++) {
					for (int dy = -1; dy <= 1; dy++) {
						if (dx == 0 && dy == 0) continue;
						int nx = current.X + dx;
						int ny = current.Y + dy;
						if (!IsWalkable(nx, ny) || closed[nx, ny]) continue;
						// A diagonal step needs both orthogonal cells beside it open: going from
						// (2,2) to (3,3) requires (3,2) and (2,3) to be walkable.
						if (dx != 0 && dy != 0 && (!IsWalkable(current.X + dx, current.Y) || !IsWalkable(current.X, current.Y + dy))) continue;

						Point next = new Point(nx, ny);
						int g = gScore[current.X, current.Y] + cost(current, next);
						if (g >= gScore[nx, ny]) continue;
						gScore[nx, ny] = g;
						cameFrom[nx, ny] = current;
						open.Enqueue(next, (g + cost(next, end), order++));
					}
				}
			}
			return path;
		}
	}
}
