/*
 * Lowers a riverbed into the input height map along an A* path from start to end, both in
 * chunk-relative cells. The grid, width, height and offset fields are rebuilt at the start of each
 * Generate call and then read by carveRiverbed and GetNeighbors, so those helpers rely on Generate
 * having run first. Alongside the carved heights, it outputs a 0/1 mask of cells at or above the
 * source level and the Sobel edge strength of that mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MapMagic;


namespace MapMagicExternalGenerators
{
    [System.Serializable]
    [GeneratorMenu(menu = "External", name = "Watershed", disengageable = true)]
    public class Watershed : MapMagic.Generator
    {
        /// <summary>
        /// Per-call state: width and height bound the coordinates GetNeighbors returns.
        /// </summary>
        private AStar.Node[,] grid;
        private uint width;
        private uint height;

        /// <summary>
        /// Chunk-relative grid coordinates edited in the GUI and truncated to int for the path
        /// search.
        /// </summary>
        private Vector2 start;
        private Vector2 end;

        private MapMagic.Matrix target;
        private MapMagic.Matrix source;
        private Coord offset;     // the chunk's first cell: the grid and the path are chunk-relative

        public Input input = new Input("Input", InoutType.Map, false, false);
        public Output output = new Output("Output", InoutType.Map);
        public Output riverOut = new Output("River", InoutType.Map);
        public Output sourceOut = new Output("River Source", InoutType.Map);

        /// <summary>
        /// W is the riverbed width in cells, and N is the depth removed at the centre line in
        /// normalized height units.
        /// </summary>
        private int W = 4;
        private float N = 0.0225f;
        /// <summary>
        /// In world height units; dividing by terrainHeight normalizes it, so 2 over a height of
        /// 200 gives 0.01.
        /// </summary>
        public float sourceLevel = 0.02f * 100;

        public override IEnumerable<Input> Inputs() { yield return input; }
        public override IEnumerable<Output> Outputs()
        {
            yield return output;
            yield return sourceOut;
            yield return riverOut;
        }


        public override void Generate(MapMagic.Chunk tile, MapMagic.Biome biome = null)
        {
            //get input
            MapMagic.Matrix prevmatrix = (MapMagic.Matrix)input.GetObject(tile);

            //set stop if generator stopping
            if (tile.stop || !enabled || prevmatrix == null) return;

            //do the actual generating
            MapMagic.Matrix newmatrix = new MapMagic.Matrix(prevmatrix.rect);
            MapMagic.Matrix riverGrad = new MapMagic.Matrix(prevmatrix.rect);

            MapMagic.Matrix highMask = new MapMagic.Matrix(prevmatrix.rect);

            var min = prevmatrix.rect.Min;
            var max = prevmatrix.rect.Max;

            /*
             * Riverbed parameters
             * W = Width
             * N = Carved depth inside of riverbed
             */

            float springLevel = sourceLevel / MapMagic.MapMagic.instance.terrainHeight;

            offset = min;
            // The grid is indexed from zero, so matrix cell (x, z) maps to grid[x - min.x, z -
            // min.z].
            grid = new AStar.Node[max.x - min.x, max.z - min.z];
            width = (uint)grid.GetLength(0);
            height = (uint)grid.GetLength(1);

            for (int z = min.z; z < max.z; z++)
            {
                for (int x = min.x; x < max.x; x++)
                {
                    // The third argument is true where the cell is lower than 1.02 times the
                    // height at (min.x + 10, min.z + 40); the fourth is the cell height.
                    grid[x - min.x, z - min.z] = new AStar.Node(x - min.x, z - min.z, prevmatrix[x, z] < (prevmatrix[min.x + 10, min.z + 40] * 1.02f), prevmatrix[x, z]);
                    newmatrix[x, z] = prevmatrix[x, z];
                    if (prevmatrix[x, z] >= springLevel)
                        highMask[x, z] = 1;

                }
            }

            // The first row and column and the last two of each are skipped, so those riverGrad
            // cells keep their initial values.
            for (int z = min.z + 1; z < max.z - 2; z++)
            {
                for (int x = min.x + 1; x < max.x - 2; x++)
                {
                    float gx = ImageEdgeDetection.convolution(highMask, x, z, ImageEdgeDetection.SobelFilterHorizontal);
                    float gy = ImageEdgeDetection.convolution(highMask, x, z, ImageEdgeDetection.SobelFilterVertical);

                    // The sum of absolute responses approximates the gradient magnitude, which is
                    // nonzero only near the boundary of the 0/1 mask.
                    float edge = Mathf.Abs(gx) + Mathf.Abs(gy);

                    riverGrad[x, z] = edge;
                }
            }

            AStar aStar = new AStar(grid, CalculateTraversalCost);
            // Truncation means a start of (12.7, 3.2) becomes cell (12, 3).
            List<AStar.Point> path = aStar.FindPath(new AStar.Point((int)start.x, (int)start.y), new AStar.Point((int)end.x, (int)end.y));

            // Carving comes first, so path cells that are also neighbours of other path cells are
            // lowered both here and by the loop below.
            carveRiverbed(path, ref newmatrix);

            foreach (AStar.Point p in path)
            {
                newmatrix[p.X + min.x, p.Y + min.z] -= N;
                riverGrad[p.X + min.x, p.Y + min.z] -= 0;
            }

            if (tile.stop) return;

            output.SetObject(tile, newmatrix);
            sourceOut.SetObject(tile, highMask);
            riverOut.SetObject(tile, riverGrad);
        }


        public override void OnGUI()
        {
            layout.Par(20);
            input.DrawIcon(layout);
            output.DrawIcon(layout);

            layout.Par(20);
            sourceOut.DrawIcon(layout);

            layout.Par(20);
            riverOut.DrawIcon(layout);
            layout.Par(20);

            layout.Field(ref W, "Width", min: 2, max: 200000000);
            layout.Field(ref start, "Start", min: 0, max: 256);
            layout.Field(ref end, "End", min: 0, max: 256);
            layout.Field(ref sourceLevel, "River Source-Level", min: 0, max: 200000000);
        }

        /// <summary>
        /// Octile distance with weights 10 and 14: dx 5 and dy 2 give 14·2 + 10·3 = 58.
        /// </summary>
        private int CalculateTraversalCost(AStar.Point p1, AStar.Point p2)
        {
            int xDistance = Math.Abs(p2.X - p1.X);
            int yDistance = Math.Abs(p2.Y - p1.Y);

            int cost = 0;

            if (xDistance > yDistance)
            {
                cost = (14 * yDistance) + (10 * (xDistance - yDistance));
            }
            else
            {
                cost = (14 * xDistance) + (10 * (yDistance - xDistance));
            }
            return cost;
        }

        /// <summary>
        /// Each cell within W/2 of a path point along its row or column is lowered once; the
        /// excluded list lets the earliest path point that reaches a cell decide its depth.
        /// </summary>
        private void carveRiverbed(List<AStar.Point> path, ref MapMagic.Matrix dst)
        {
            List<AStar.Point> excluded = new List<AStar.Point>();
            for (int i = 0; i < path.Count; i++)
            {
                foreach (AStar.Point p in GetNeighbors(path[i], W / 2))
                {
                    if (!excluded.Contains(p))
                    {
                        float height = dst[p.X + offset.x, p.Y + offset.z];
                        float railHeight = dst[path[i].X + offset.x, path[i].Y + offset.z];

                        int Xdistance = Math.Abs(p.X - path[i].X);
                        int Ydistance = Math.Abs(p.Y - path[i].Y);

                        float distance = Xdistance + Ydistance;

                        // This simplifies to height - N·sqrt((W - d)/W). With W 4 and N 0.0225, d
                        // 1 lowers by about 0.0195 and d 2 by about 0.0159.
                        var newHeight = dst[p.X + offset.x, p.Y + offset.z] - N + (N) * (1 - Mathf.Sqrt((W - distance) / W));

                        dst[p.X + offset.x, p.Y + offset.z] = newHeight;

                        excluded.Add(p);

                    }
                }
            }
        }

        /// <summary>
        /// Returns up to 2·depth chunk-relative points on the waypoint's row and column, excluding
        /// the waypoint and clipped to the grid. Depth 2 at (0, 5) gives (1, 5), (2, 5), (0, 3),
        /// (0, 4), (0, 6) and (0, 7).
        /// </summary>
        public List<AStar.Point> GetNeighbors(AStar.Point waypoint, int depth = 1)
        {
            List<AStar.Point> neighbors = new List<AStar.Point>();

            //left
            for (int i = -depth; i <= depth; i++)
            {

                int possibleX = waypoint.X + i;

                if (possibleX >= 0 && possibleX < width
                    && possibleX != waypoint.X)
                {
                    neighbors.Add(new AStar.Point(possibleX, waypoint.Y));
                }
            }

            //top
            for (int i = -depth; i <= depth; i++)
            {

                int possibleY = waypoint.Y + i;

                if (possibleY >= 0 && possibleY < height
                    && possibleY != waypoint.Y)
                {
                    neighbors.Add(new AStar.Point(waypoint.X, possibleY));
                }
            }

            return neighbors;
        }
    }

}
