/*
 * Gives a top-down editing mode in which each mouse click, snapped to the map grid, places an
 * intersection through ProcRoad.placeIsectAt, joined to the previously placed one. Outside edit
 * mode the component removes itself at startup.
 */
using UnityEngine;

namespace Zalritor
{
    [RequireComponent(typeof(MapManager))]
    public class RoadEditor : MonoBehaviour
    {
        public static bool isActive;

        private ProcRoad procRoad;
        public float camDist = 512;

        private GameObject toolObj;
        private Renderer toolRenderer;

        private Intersection prevIsect;

        private float gridSize;

        // Use this for initialization
        void Start ()
        {
            if (!MapManager.s) { enabled = false; return; }
            // The static flag is read by ProcRoad.Start to switch on its editMode.
            isActive = MapManager.s.startInEditMode;

            procRoad = GetComponent<ProcRoad>();

            gridSize = MapManager.s.gridSize;

            if (isActive)
            {
                print("EDIT MODE!  (Set camera)");
            }
            else
            {
                Destroy(this);
                return;
            }

            // The cursor cube is one grid cell wide and an eighth of a cell tall. Its Ignore
            // Raycast layer keeps it out of the mouse ray.
            toolObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            float toolSize = MapManager.s.gridSize;
            toolObj.transform.localScale = new Vector3(toolSize, toolSize / 8, toolSize);
            toolObj.layer = LayerMask.NameToLayer("Ignore Raycast");
            toolRenderer = toolObj.GetComponent<Renderer>();
        }
	
	    // Update is called once per frame
	    void Update ()
        {
            if (!isActive) { return; }

            // The camera is pinned every frame and pitched 90 degrees so that it looks straight
            // down.
            Camera.main.transform.position = new Vector3(camDist, camDist * 2, camDist);
            Camera.main.transform.localRotation = Quaternion.identity;
            Camera.main.transform.Rotate(90, 0, 0);


            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity))
            {

                if (!toolRenderer.enabled)
                {
                    toolRenderer.enabled = true;
                }

                Vector3 pos = (hit.point + new Vector3(gridSize / 2, 0, gridSize / 2));

                // Adding half a cell and then removing the remainder rounds to the nearest grid
                // line: with gridSize 64, x = 100 becomes 132 and then 128.
                pos = pos - new Vector3(pos.x % gridSize, 0, pos.z % gridSize);
                if (Input.GetMouseButtonDown(0))
                {
                    TerrainManager tm = MapManager.s.getTerrainManagerAtWorldPos(pos);

                    if (tm)
                    {
                        pos.y = tm.getHeightAt(pos);

                        toolObj.transform.position = pos;
                        // The tool cube moves only on a click, and true makes the terrain update
                        // right after each placement.
                        procRoad.placeIsectAt(pos, tm, true);
                    }
                    else { print("OOPS! no terrainManager exists at: " + pos + " tilePos: " + MapManager.s.getTilePosAtWorldPos(pos).v()); }
                }



            }
            else
            {
                toolRenderer.enabled = false;
            }


        }


        
    }
}
