/*
 * Drives a first-person builder in play levels. It sculpts terrain, places blocks with a
 * translucent preview, heats blocks with a ray, switches hotbar tools, and builds or enters a
 * vehicle. Awake caches scene objects; init must then run to attach the camera and call
 * setEditMode. setEditMode fills the inventory, creates the tool transform and selects slot 1, all
 * of which Update and stepEditMode rely on. Each frame stepEditMode aims a camera ray, snaps the
 * hit to grid cells and moves toolPosTF, and FixedUpdate eases the ghost toward it. Footing checks
 * freeze the body at its last good position when no terrain lies underneath.
 */
namespace Renvofen{
using Zalritor;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


public class UniPlayer : MonoBehaviour{
    public bool editMode = true; 
	public float toolRadius = 2f;
	public float toolStrength = 1f;
    /// <summary>
    /// Side of the square placement footprint in cells. At 2 the ghost is widened on x and z, aim
    /// positions snap to even coordinates, and nine blocks are placed per click.
    /// </summary>
    [Range(1, 2)] public int quantizeGrid = 1;
    float toolGhostAlpha = 0.45f;
    public int aimRayDist = 64;
    /// <summary>
    /// Rotation index reused when aiming at a face with any vertical normal component, so those
    /// faces keep the last sideways choice.
    /// </summary>
    int prevRotationNum = 1;
    /// <summary>
    /// Cell and face normal from the previous frame; a change in either resets curRotationNum to 0,
    /// meaning the rotation is derived again.
    /// </summary>
    Vector3 prevToolPosition = Vector3.zero;
    Vector3 prevHitNorm = Vector3.zero;
    [HideInInspector]public Vector3 playerGridPos = Vector3.zero;
    public bool lockCamToPlayer = true;

    /// <summary>
    /// True only when an active TerraGen instance exists at init; it gates every sculpt, crater and
    /// flatten action and terrain-hit handling.
    /// </summary>
    bool renvofenMode = false;
    public Text txtPressKey;
    public int3 inChunkPos = new int3(0,0,0);
    public List<BlockObj> startInventoryBlocks;
    [HideInInspector]public int maxInventory = 10; 
    [HideInInspector]public BlockType[] startInventoryTypes;
    [HideInInspector]public UniTool[] toolInventory;
    GameObject toolGhost;
    Renderer toolGhostRenderer;
    public Material toolGhostMat;
    [HideInInspector]public BlockType curBlockType; 
    /// <summary>
    /// One-based index into Block.RotationTypes; 0 means no choice has been made yet for the
    /// current cell and face.
    /// </summary>
    [HideInInspector]public int curRotationNum;
    /// <summary>
    /// One-based hotbar slot. Slot 1 is the sculpt tool in terrain mode, and the mouse wheel then
    /// resizes toolRadius instead of rotating.
    /// </summary>
    int curToolSlotNum = 1;
    [HideInInspector]public Vector3 curToolGhostOffsetPos = Vector3.zero;
    /// <summary>
    /// Last position where the player was not frozen; rayCheckFooting moves the body back here when
    /// no terrain can be found.
    /// </summary>
    Vector3 prevPos;
    /// <summary>
    /// Velocity captured each physics step while not frozen, so unfreezing from above can restore
    /// the motion the body had before freezing.
    /// </summary>
    Vector3 prevVel = Vector3.zero;
	Transform tf;
	Rigidbody rb;
    Transform toolPosTF;
    Transform camTF;
    public Vector3 camPos;
    public GameObject rayFX;
    [HideInInspector]public bool isInCar = false;
    [HideInInspector]public Transform curDriverBlock;
    bool uniMenuOpen = false;
    /// <summary>
    /// Bit mask for aim and footing rays: UniShape in edit mode, Ground otherwise.
    /// </summary>
    int layerMask;
    /// <summary>
    /// Distance from the body's pivot to its lowest point, used to start the footing ray near the
    /// feet. It stays 0 if neither collider type is present.
    /// </summary>
    float halfColliderHeight;
    bool isFrozen = false;
    [HideInInspector] public bool isSculpting = false;
    UniCraft uc;
    UniCanvas uniCanvas;
    TerraGen terraGen;
    PlayerEntity entryCar;
    Game g;
    Chunk inChunk;
    void Awake(){
        g = FindObjectOfType<Game>();
        // Outside play levels the component removes itself before caching anything, so later
        // callbacks see uc as null and return early.
        if(!g.isPlayLevel){ Destroy(this); return; }
        uc = FindObjectOfType<UniCraft>();
        uniCanvas = FindObjectOfType<UniCanvas>();
        tf = transform;
	    rb = GetComponent<Rigidbody>();
        camTF = Camera.main.transform;
    }

    public void init(){
        // Only the locally controlled Player keeps this component; other instances remove it so
        // only one object reads input and owns the camera.
        if(g.client!=GetComponent<Player>()){
            Destroy(this);
            return;
        }
        terraGen = TerraGen.s;
        if(terraGen!=null && terraGen.isActiveAndEnabled){
            renvofenMode = true;
        }
        if(lockCamToPlayer){
            // Parenting the camera makes it follow the body; camPos is then read as an offset
            // local to the player.
            camTF.parent = tf;
        }
        camTF.localPosition = camPos;
        camTF.localRotation = Quaternion.identity;
        setEditMode(editMode);
    }
    
    public void setEditMode(bool active){
        editMode = active;
        if(uniCanvas!=null) uniCanvas.gameObject.SetActive(active);
        if(active){
            if(GetComponent<CapsuleCollider>()){
                halfColliderHeight = GetComponent<CapsuleCollider>().height*0.5f;
            }
            else if(GetComponent<SphereCollider>()){
                halfColliderHeight = GetComponent<SphereCollider>().radius;
            }
            // With sculpting disabled, the first configured block, the one that would fill slot 1,
            // is dropped before the type list is built.
            if(!uc.terraGenSculptEnabled){
                startInventoryBlocks.Remove(startInventoryBlocks[0]);
            }
            int i = 0;
            startInventoryTypes = new BlockType[startInventoryBlocks.Count];
            foreach(BlockObj b in startInventoryBlocks){
                startInventoryTypes[i] = b.type;
                i++;
            }
            // A bare transform serves as the target pose for the ghost; stepEditMode writes into
            // it and FixedUpdate interpolates the ghost toward it.
            toolPosTF = new GameObject().transform;
            toolPosTF.name = "ptf";
            toolPosTF.rotation = Block.RotationTypes[0];
            // attach ray to camera
            Vector3 rayFXLocalPos = rayFX.transform.localPosition;
            rayFX.transform.parent = camTF;
            rayFX.transform.localPosition = rayFXLocalPos;
            rayFX.transform.localRotation = Quaternion.identity;
            updateInventory();
            // Cleared before selectTool so that, if slot 1 is empty and selectTool returns early,
            // no stale type remains selected.
            curBlockType = BlockType.none;
            selectTool(1);
            prevPos = tf.position;
            // Bit shift turns the layer index into a mask; for example, layer 8 gives 256.
            layerMask = 1 << LayerMask.NameToLayer("UniShape");
        }
        else{
            layerMask = 1 << LayerMask.NameToLayer("Ground");
            print("layerMask=Ground");
        }
    }

    public void updateInventory(){
        uniCanvas.init();
        // A fresh ten-slot array replaces the old one. Slots fill in list order, and types beyond
        // the tenth are dropped because addToInventory then finds no free slot.
        toolInventory = new UniTool[10];
        for(int i=0; i<startInventoryTypes.Length; i++){
            addToInventory(new UniTool(startInventoryTypes[i]));
        }
        uc.blueprintManager.loadBlueprints();
    }

    void OnTriggerEnter(Collider col){
        if(!isInCar){
            if(col.name=="EntrySphere"){
                // The trigger sphere is expected to be a direct child of the vehicle's
                // PlayerEntity; its built state decides which prompt is shown.
                entryCar = col.transform.parent.GetComponent<PlayerEntity>();
                if(entryCar.isBuilt){
                    txtPressKey.text = "Press 'E' to Enter Vehicle";
                }else{
                    txtPressKey.text = "Press 'B' to Build Vehicle";
                }
            }
        }
    }
    /// <summary>
    /// Leaving the sphere clears both the prompt and entryCar, so E and B stop acting on that
    /// vehicle.
    /// </summary>
    void OnTriggerExit(Collider col){
        if(!isInCar){
            if(col.name=="EntrySphere"){
                txtPressKey.text = "";
                entryCar = null;
            }
        }
    }

    void updateToolGhost(){
        // The old ghost is destroyed first, so each tool change leaves exactly one preview object.
        Destroy(toolGhost);
        if(curBlockType==BlockType.blueprint){
            int tempBPID = toolInventory[curToolSlotNum-1].ID;
            toolGhost = new GameObject("blueprint-"+tempBPID.ToString());
            // The blueprint is built at the origin, and the chunk the player is in is then
            // collapsed into the ghost object. This depends on inChunk, which stepEditMode sets.
            uc.blueprintManager.makeBlueprint(tempBPID, Vector3.zero, uc, false);
            uc.chunkCollapseToPrefab(inChunk, toolGhost.transform, UniCraft.ChunkfabType.ToolGhost, false);
            toolGhost.transform.GetChild(0).localPosition = curToolGhostOffsetPos;
        }else{
            // blockPrefabs is indexed one below the integer value of the block type.
            print("updateToolGhost:  Instantiate Prefab: "+uc.blockPrefabs[(int)curBlockType-1].name);
            toolGhost = Instantiate(uc.blockPrefabs[(int)curBlockType-1], tf.position, Quaternion.identity);
            if(toolGhost.GetComponent<Collider>()){
                toolGhost.GetComponent<Collider>().enabled = false;
            }
            if(toolGhost.GetComponent<Rigidbody>()){
                toolGhost.GetComponent<Rigidbody>().isKinematic = true;
            }
        }
        toolGhostRenderer = toolGhost.GetComponent<Renderer>();
        if(toolGhostRenderer==null){
            toolGhostRenderer = toolGhost.GetComponentInChildren<Renderer>();
            if(toolGhostRenderer){
                toolGhostRenderer.material = toolGhostMat;
            }
        }
        // All renderers, not just the first, get the ghost material; disabling every collider
        // keeps the preview out of physics.
        foreach(Renderer rend in toolGhost.GetComponentsInChildren<Renderer>()){
            rend.material = toolGhostMat;
        }
        foreach(Collider col in toolGhost.GetComponentsInChildren<Collider>()){
            col.enabled = false;
        }
        if(quantizeGrid>1){
            toolGhost.transform.localScale = new Vector3(quantizeGrid, 1, quantizeGrid);
        }
        // toolPosTF starts at the ghost's current pose, so the easing in FixedUpdate starts from
        // rest instead of jumping.
        toolPosTF.position = toolGhost.transform.localPosition;
        toolPosTF.localRotation = toolGhost.transform.localRotation;
    }

    void buildBlueprint(){
        if(entryCar){
            print("buildBlueprint:entryCar: "+entryCar.transform);
            // The current chunk is collapsed into the vehicle's transform. Wheels are looked up in
            // the chunk around curDriverBlock, so that field must be set before B is pressed next
            // to a vehicle.
            uc.chunkCollapseToPrefab(inChunk, entryCar.tf, UniCraft.ChunkfabType.Car, true);
            Transform newCarTF = entryCar.tf;
            SuperWheel[] wheelChildren = uc.chunkManager.getChunkContaining(curDriverBlock.position).tf.GetComponentsInChildren<SuperWheel>();
            foreach(SuperWheel sw in wheelChildren){
                sw.transform.parent = newCarTF;
            }
            entryCar.init();
            // Lifts the finished vehicle three units so it does not start inside the ground.
            entryCar.transform.Translate(0,3,0);
        }else if(inChunk!=null){
            Transform nChunk = new GameObject("Blueprint").transform;
            nChunk.parent = inChunk.transform;
            nChunk.transform.localPosition = Vector3.zero;
            uc.chunkCollapseToPrefab(inChunk, nChunk, UniCraft.ChunkfabType.Blueprint, true);
        }
        // Rebuilding the inventory reloads the saved blueprints after a build.
        updateInventory();
    }

    void enterCar(){
        Destroy(toolGhost);
        isInCar = true;
        txtPressKey.text = "";
        // Control passes to a new Player component on the vehicle. The camera is detached and the
        // vehicle camera takes over, and this object is then deactivated, which stops its Update.
        g.client = entryCar.gameObject.AddComponent<Player>();
        g.client.init(true, 0, 0, Game.chosenCarNum, false);
        uniCanvas.enterCar();
        Camera.main.transform.parent = null;
        entryCar.tf.GetComponent<CarCam>().enabled = true;
        uc.startTestMode();
        gameObject.SetActive(false);
    }

	/// <summary>
	/// Fills the first slot that is null or holds BlockType.none and reports false when all slots
	/// are taken. UI slots are one-based, hence i+1.
	/// </summary>
	public bool addToInventory(UniTool _uniTool){
        for(int i=0; i<toolInventory.Length; i++){
            if(toolInventory[i]==null || toolInventory[i].blockType==BlockType.none){
                toolInventory[i] = _uniTool;
                uniCanvas.insertToolIcon(i+1, _uniTool);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// keynum is one-based: key 1 maps to index 0 and key 0 to slot 10. An empty slot leaves the
    /// current tool and ghost unchanged.
    /// </summary>
    void selectTool(int keynum){
        UniTool uniTool = toolInventory[keynum-1];
        if(uniTool==null || uniTool.blockType==BlockType.none){
            print("Tool not available!"); return;
        }
        curRotationNum = 0;
        uniCanvas.selectTool(keynum);
        curToolSlotNum = keynum;
        curBlockType = uniTool.blockType;
        updateToolGhost();
    }

    void rayCheckFooting(){
        // Starts one unit above the lowest point of the collider, so a foot slightly sunk into new
        // terrain still finds the surface below it.
        Vector3 startPos = tf.position + (Vector3.down * halfColliderHeight) + Vector3.up;
        Ray floorRay = new Ray(startPos, Vector3.down);
        RaycastHit floorRayHit = new RaycastHit();
        if(!Physics.Raycast(floorRay, out floorRayHit, Mathf.Infinity, layerMask)){
            // player off terrain!
            Ray skyRay = new Ray(camTF.position+(Vector3.up*999999), Vector3.down);
            RaycastHit skyRayHit = new RaycastHit();
            if(Physics.Raycast(skyRay, out skyRayHit, Mathf.Infinity, layerMask)){
                tf.Translate(Vector3.up);
                if(isFrozen){
                    print("UN-FREEZE 1");
                    isFrozen = false;
                    rb.velocity = prevVel;
                }
                return;
            }
            print("no geometry to place player!");
            // With no geometry in the column the body is pinned to its last good position with
            // zero velocity until terrain appears.
            rb.velocity = Vector3.zero;
            tf.position = prevPos;
            rb.position = prevPos;
            isFrozen = true;
            print("FREEZE");
            return;
        }
        if(isFrozen){
            print("UN-FREEZE 2");
            isFrozen = false;
        }
    }

    void FixedUpdate(){
        if(uc==null) return;
        if(editMode){
            // The ghost eases toward the target each physics step. At a 0.02 second step the
            // factor is 0.24, so about a quarter of the remaining gap closes per step.
            toolGhost.transform.position = Vector3.Lerp(toolGhost.transform.position, toolPosTF.position, Time.deltaTime*12f);
            toolGhost.transform.localRotation = Quaternion.Slerp(toolGhost.transform.localRotation, toolPosTF.localRotation, Time.deltaTime*12f);
        }
        if(!isFrozen){
            prevVel = rb.velocity;
        }
    }
	
	void Update(){
        // TAB mouse toggle button
        if(Input.anyKey && !isInCar){
            // Lock cursor for edit mode
            if(Input.GetMouseButtonDown(0) && !uniMenuOpen){
                Cursor.lockState = CursorLockMode.Locked;
                Game.setCursor(false);
            }
            // TAB toggle menu / cursor
            if(uniCanvas!=null){
                if(Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.BackQuote)){
                    uniMenuOpen = !uniMenuOpen;
                    if(uniMenuOpen){
                        Cursor.lockState = CursorLockMode.None;
                        txtPressKey.text = "Press TAB to continue";
                    } else {
                        Cursor.lockState = CursorLockMode.Locked;
                        txtPressKey.text = "";
                    }
                    Game.setCursor(uniMenuOpen);
                }
            }
        }

        if(uc==null){ return; }
        if(Game.optionsMenuVisible) return;
        // An open menu blocks all building and sculpting input.
        if(uniMenuOpen) return;

        if(Application.isEditor){
            if(Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.C)){
                uc.blueprintManager.eraseAllBlueprints();
            }    
        }
        // Grid position rounds x and z but floors y. For example, (2.6, 1.9, -0.4) becomes (3, 1,
        // 0), the cell the feet stand in.
        playerGridPos = tf.position;
        playerGridPos.x = Mathf.RoundToInt(playerGridPos.x);
        playerGridPos.y = Mathf.FloorToInt(playerGridPos.y);
        playerGridPos.z = Mathf.RoundToInt(playerGridPos.z);
        if(editMode){ stepEditMode(); }
        // While frozen, prevPos keeps the last good position instead of following the pinned body.
        if(!isFrozen){ prevPos = tf.position; }
    }

    void stepEditMode(){
        // The chunk is looked up every frame because updateToolGhost and buildBlueprint read
        // inChunk.
        inChunk = uc.chunkManager.getChunkContaining(tf.position);
        if(inChunk!=null){
            inChunkPos = inChunk.pos;
        }
        if(renvofenMode && curToolSlotNum==1){
            // Each wheel notch changes the radius by 0.25 within 0.75 to 12. For example, 11.9
            // plus one notch gives 12.15, which is clamped to 12.
            if(Mathf.Abs(Input.mouseScrollDelta.y) != 0f){
                toolRadius += Input.mouseScrollDelta.y*0.25f;
                toolRadius = Mathf.Clamp(toolRadius, 0.75f, 12f);
            }
        }
        isSculpting = false;
        if(Input.anyKey){
            // Holding T lets the mouse buttons sculpt whatever tool is selected.
            bool divertMouseLeft = Input.GetKey(KeyCode.T);
            // TERRA BUILD-MODE (overrides quantize-tool)
                if(renvofenMode){
                    // SCULPT
                    if(divertMouseLeft || curToolSlotNum==1){
                        if(Input.GetMouseButton(0)){
                            isSculpting = true;
                            RaycastHit hit;
                            // Sculpt rays use the mouse position and no layer mask, unlike the aim
                            // ray below.
                            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)){
                                // The hit is moved into terrain-generator space by subtracting the
                                // mesh offset.
                                Vector3 hitPos = hit.point - WorldMeshGenerator.offsetV;
                                terraGen.addDensity(hitPos, toolRadius, toolStrength*Time.deltaTime);
                                // Adding terrain can bury the player, so footing is checked after
                                // each stroke.
                                rayCheckFooting();
                            }
                        }
                    }
                    if(divertMouseLeft || curToolSlotNum==1){
                        if(Input.GetMouseButton(1)){
                            isSculpting = true;
                            RaycastHit hit;
                            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)){
                                Vector3 hitPos = hit.point - WorldMeshGenerator.offsetV;
                                terraGen.subtractDensity(hitPos, toolRadius, toolStrength*Time.deltaTime);
                            }
                        }
                    }
                    // CRATER
                    if(Input.GetKeyDown(KeyCode.G)){
                        isSculpting = true;
                        RaycastHit hit;
                        if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)){
                            Vector3 hitPos = hit.point - WorldMeshGenerator.offsetV;
                            terraGen.digCrater(hitPos, toolRadius, 10);
                        }
                    }
                    // FLATTEN
                    if(Input.GetKey(KeyCode.F)){
                        isSculpting = true;
                        RaycastHit hit;
                        if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)){
                            Vector3 hitPos = hit.point - WorldMeshGenerator.offsetV;
                            terraGen.flatten(hitPos, toolRadius, 10);
                        }
                    }
                }

            // Keys 1 to 9 select slots 1 to 9, and key 0 selects slot 10.
            for(int i=1; i<=10; i++){
                string key = i.ToString();
                if(i==10) key = "0";
                if(Input.GetKeyDown(key)){
                    selectTool(i);
                }
            }
            if(entryCar!=null && !isInCar){
                if(Input.GetKeyDown("e") && entryCar.isBuilt){
                    enterCar();
                }
            }
            if(!isInCar){
                if(Input.GetKeyDown("b")){
                    buildBlueprint();
                }
            }
            // if ctrl and the mouse scroller
            if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
                // Ctrl plus the wheel cycles slots with wraparound. From slot 10, one notch up
                // gives 11, which wraps to 1; from slot 2, three notches down give -1, which wraps
                // to maxInventory.
                if(Mathf.Abs(Input.mouseScrollDelta.y) > 0){
                    int slotnum = curToolSlotNum;
                    slotnum += Mathf.RoundToInt(Input.mouseScrollDelta.y);
                    if(slotnum>maxInventory){ slotnum = 1; }
                    else if(slotnum<1){ slotnum = maxInventory; }
                    selectTool(slotnum);
                }
            }
        }
        // SHOW EXPLOSION-RAY
        if(Input.GetMouseButtonDown(1)){
            // The ray effect is shown while the right button is held; its visibility also switches
            // the branch below from placing blocks to heating them.
            rayFX.SetActive(true);
        }else if(Input.GetMouseButtonUp(1)){
            rayFX.SetActive(false);
        }
        // SHOW TOOL-GHOST
        toolGhost.SetActive(false);
        Ray aimRay = new Ray(camTF.position, camTF.forward);
        RaycastHit aimRayHit = new RaycastHit();
        // HIT COLLIDER RAYCAST
        if(Physics.Raycast(aimRay, out aimRayHit, aimRayDist, layerMask)){
            if(curBlockType==BlockType.terraform){
                toolPosTF.localPosition = aimRayHit.point;
                toolGhost.SetActive(true);
                // The sculpt preview is sized to the radius plus one; for example, radius 2 gives
                // a scale of 3.
                float toolGhostScale = toolRadius+1;
                toolGhost.transform.localScale = new Vector3(toolGhostScale, toolGhostScale, toolGhostScale);
            }else{
                // Moving half a unit along the face normal lands in the empty cell beside the hit
                // face. For example, hit (3.2, 1.5, 6.8) with normal up gives (3.2, 2.0, 6.8),
                // which rounds to (3, 2, 7).
                Vector3 newToolPos = (aimRayHit.point + (aimRayHit.normal*0.5f));
                if(quantizeGrid>1){
                    // With a grid of 2, x = 3.2 becomes 3.2/2 = 1.6, which rounds to 2 and gives
                    // 4, so the footprint lands on even coordinates.
                    newToolPos.x = Mathf.RoundToInt(newToolPos.x/quantizeGrid)*quantizeGrid;
                    newToolPos.z = Mathf.RoundToInt(newToolPos.z/quantizeGrid)*quantizeGrid;
                }
                newToolPos.x = Mathf.RoundToInt(newToolPos.x); 
                newToolPos.y = Mathf.RoundToInt(newToolPos.y);
                newToolPos.z = Mathf.RoundToInt(newToolPos.z);
                if(curBlockType==BlockType.wheel){
                    // Wheels sit one more cell out from the face they are attached to.
                    newToolPos += aimRayHit.normal;
                }
                Vector3 aimRayNormal = aimRayHit.normal;
                Vector3 aimRayHitCenter = Vector3.zero;
                bool isTerraHit = false;
                Block aimRayHitBlock = null;
            if(renvofenMode && aimRayHit.collider.tag=="Renvofen"){
                isTerraHit = true;
            }else{
                // Stepping 0.2 into the surface samples the cell of the block that was hit, not
                // the empty cell in front of it.
                aimRayHitCenter = -(aimRayNormal*0.2f); // center is inward
                Vector3 gridV = new int3(aimRayHit.point + aimRayHitCenter).v();
                aimRayHitBlock = uc.getSolidBlock(gridV);
            }
                if(rayFX.GetActive()){
                    // EXPLODE
                    if(aimRayHit.collider.tag!="Invincible"){
                        if(isTerraHit){
                            bool exploded = false;
                            // Terrain hits have no block of their own, so blocks are searched in a
                            // flat 3 by 3 ring just below and inside the hit point. If none are
                            // found, the ring one unit higher is tried.
                            Vector3 terraPos = (aimRayHit.point + (Vector3.down*0.5f - (aimRayNormal*0.2f) + aimRay.direction*0.2f));
                            foreach(Vector3 dv in Block.flatDirection9Vs){
                                Vector3 gridV = new int3(terraPos + dv).v();
                                Block terraHitBlock = uc.getSolidBlock(gridV);
                                if(terraHitBlock!=null){
                                    exploded = true;
                                    // Heat is scaled by frame time, so holding the ray adds 1000
                                    // per second.
                                    uc.blockStateManager.addTemperature(terraHitBlock, 1000f*Time.deltaTime);
                                }
                            }
                            if(!exploded){
                                terraPos += Vector3.up;
                                foreach(Vector3 dv in Block.flatDirection9Vs){
                                    Vector3 gridV = new int3(terraPos + dv).v();
                                    Block terraHitBlock = uc.getSolidBlock(gridV);
                                    if(terraHitBlock!=null){
                                        exploded = true;
                                        uc.blockStateManager.addTemperature(terraHitBlock, 1000f*Time.deltaTime);
                                    }
                                }
                            }
                        }else if(aimRayHitBlock!=null){
                            uc.blockStateManager.addTemperature(aimRayHitBlock, 1000f*Time.deltaTime);
                        }
                    }
                }
                // attach tool
                else if(uc.getSolidBlock(newToolPos)==null){
                    if(newToolPos!=prevToolPosition || prevHitNorm!=aimRayHit.normal){ 
                        curRotationNum = 0;
                    }
                    if(Block.isRotatable(curBlockType) && Mathf.Abs(Input.mouseScrollDelta.y) > 0){
                        curRotationNum += Mathf.RoundToInt(Input.mouseScrollDelta.y);
                        // Scrolling cycles rotation indices 1 to RotationTypes.Length with
                        // wraparound in both directions.
                        if(curRotationNum > Block.RotationTypes.Length){
                            curRotationNum = 1;
                        }else if(curRotationNum < 1){
                            curRotationNum = Block.RotationTypes.Length;
                        }
                    }
                    if(curBlockType==BlockType.wheel){
                        toolPosTF.LookAt(toolPosTF.position + aimRayHit.normal);
                        toolPosTF.Rotate(0,90,0);
                    }else if(Block.isRotatable(curBlockType)){
                        toolPosTF.LookAt(toolPosTF.position + aimRayHit.normal);
                        toolPosTF.Rotate(0,90,0);
                        // Index 0 means no rotation has been chosen since the target changed. On a
                        // face with any vertical normal component the previous index is reused;
                        // otherwise it is derived from the face-facing orientation, plus one for
                        // the one-based index.
                        if(curRotationNum==0){
                            // STUPID FIX!!
                            // prevents tilted rotation == Up
                            if(aimRayHit.normal.y !=0){
                                curRotationNum = prevRotationNum;
                            }else{
                                curRotationNum = Block.getRotationNum(toolPosTF.localRotation)+1;
                            }
                        }
                        if(curRotationNum>0){
                            toolPosTF.localRotation = Block.RotationTypes[curRotationNum-1];
                            prevRotationNum = curRotationNum;
                        }
                    }else{
                        toolPosTF.localRotation = Quaternion.identity;
                    }
                    toolGhost.SetActive(true);
                    toolPosTF.localPosition = newToolPos;
                    // A red ghost marks an invalid attachment. The return skips building and the
                    // updates of prevHitNorm and prevToolPosition for this frame.
                    if(uc.canAttach(newToolPos, curBlockType, aimRayHit.normal, toolPosTF.localRotation.eulerAngles, aimRayHitBlock)){
                        toolGhostMat.color = new Color(1f,1f,1f,toolGhostAlpha);
                    }else{
                        toolGhostMat.color = new Color(1f,0f,0f,toolGhostAlpha);
                        return; // stop building
                    }
                    // BUILD/ADD BLOCK
                    if(Input.GetMouseButtonDown(0)){
                        if(curBlockType==BlockType.blueprint){
                            uc.blueprintManager.makeBlueprint(toolInventory[curToolSlotNum-1].ID, newToolPos, uc, true);
                        }
                        else if(uc.canEditBlockAt(newToolPos)) {
                            bool checkForMerge = true;
                            // Driver and wheel blocks are added as not player-edited; all other
                            // types count as player edits.
                            bool playerEdited = !(curBlockType==BlockType.driver || curBlockType==BlockType.wheel);
                            if(quantizeGrid==1){
                                Block b = new Block(1, curBlockType);
                                b.isPlayerCreated = true;
                                uc.addBlock(newToolPos, toolPosTF.rotation, ref b, checkForMerge, playerEdited);
                            }else{
                                // With quantizeGrid above 1, one block is added at each of the
                                // nine flat offsets around the snapped centre.
                                foreach(Vector3 dv in Block.flatDirection9Vs){
                                    Block b = new Block(1, curBlockType);
                                    b.isPlayerCreated = true;
                                    uc.addBlock(newToolPos+dv, toolPosTF.rotation, ref b, checkForMerge, playerEdited);
                                }
                            }
                            // PUSH SELF AWAY
                            if((playerGridPos-newToolPos).magnitude<2f){ 
                                Vector3 pushAwayForce = aimRayHit.normal*rb.mass*5f;
                                tf.Translate(aimRayHit.normal, tf.root.parent);
                                mgRigidbodyFirstPersonController fpsCtrl = GetComponent<mgRigidbodyFirstPersonController>();
                                if(fpsCtrl){
                                    fpsCtrl.push(pushAwayForce);
                                }
                            }
                        }else{
                            toolGhostMat.color = new Color(1f,0f,0f,toolGhostAlpha); // if bad attach 
                            return;
                        }
                    }
                }
                prevHitNorm = aimRayHit.normal;
            }
        }
        // Stored every frame, even without a hit, so the next frame can detect a change of target
        // cell.
        prevToolPosition = toolPosTF.localPosition;
    }
  
}
}//space
