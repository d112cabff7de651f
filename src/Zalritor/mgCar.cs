/*
 * Runs a driven vehicle, car or jet, on top of PlayerEntity: init caches child objects, wheels and
 * rigidbody setup, and insertPlayer binds a Player along with its sound, colour and wake spray.
 * Update turns keyboard and mouse input (local client), bot rules or the network turbo flag into
 * the shared steer, throttle and turbo fields, and manages turboJuice. FixedUpdate then turns that
 * state into forces: jumps, water drag and buoyancy, jet steering and aerodynamics, car torque,
 * engine throttle, airborne levelling and lateral grip, and it advances race path tracking.
 * Triggers and collisions handle laps, flags, passengers, speed pads and contact damage, while
 * explode, revive, gotoCheckpoint and resetToTrack handle death and respawn. Each passenger's mass
 * is added to or removed from the rigidbody, so the car's mass follows its load.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Zalritor{
/// <summary>
/// Vehicle state lives in fields shared between Update (input and turbo) and FixedUpdate (forces);
/// carType selects the car or jet branch throughout.
/// </summary>
public class mgCar : PlayerEntity {
	
	[Header("Car")]
	
	public float throttleJuiceCost = 0f;
	
	[SerializeField]
	MeshRenderer[] colorRenderers = null;
	[SerializeField]
	Material blueMat = null;
	[SerializeField]
	Material redMat = null;
	
	public Transform debugDummy;
	/// <summary>
	/// Fetched in init only for jets; the jet branches read it without null checks.
	/// </summary>
	[HideInInspector]
	public JetParams jetParams;  // must be attached to Players/PlayerCar prefab
	public bool canSteerInAir;
	
	[Space(20)]
	
	public bool isTank = false;
	/// <summary>
	/// Only other players' vehicles are scaled, by 1 + distToCam*0.0001*scaleWithDistCoef clamped
	/// to [1, scaleWithDistMax].
	/// </summary>
	public bool scaleWithDist = false;
	public float scaleWithDistCoef = 4.0f;
	public float scaleWithDistMax = 2.0f;
	
	public float floatOffsetY = 0f;  // vertical height in water  
	public Collider netSphereCol;
	
	/// <summary>
	/// Captured in init from the child named Exploder, so that explode can detach its mesh and
	/// restore its world scale, offset and rotation at the death position.
	/// </summary>
	GameObject exploderObj;
	Vector3 exploderObjLocalPos;
	Exploder.ExploderObject exploder;
	Vector3 exploderOrigWorldScale = Vector3.one;
	Quaternion exploderMeshOrientation;
	
	[HideInInspector]
	public float bank = 0;
	[HideInInspector]
	public Ceto.BuoyantStructure buoyStruct=null;
	[HideInInspector]
	public bool isUniCar = false;
	[HideInInspector]
	public bool dbMode = false;
	[HideInInspector]
	public bool insideLoop = false;
	
	Transform prevRespawnTF;
	[HideInInspector]
	public bool dbCar = false;
	[HideInInspector]
	public float steer = 0;
	[HideInInspector]
	public float prevSteerDir = 0;
	[System.NonSerialized]
	public float heightFromGround = 3.5f;  // use only as default
	[HideInInspector]
	public float wheelGraphicPosLerpCoef = 1;
	/// <summary>
	/// Set to 0 in OnCollisionStay and incremented in each active FixedUpdate, so it counts physics
	/// steps since the last contact; the high start value makes a new car read as not colliding.
	/// </summary>
	int cFramesSinceCol = 9999;
	[HideInInspector]
	public float throttle = 0;
	[HideInInspector]
	public bool isBraking = false;
	[HideInInspector]
	public bool isOffroad = false;
	
	SkinnedMeshRenderer colorSkinnedRenderer = null;
	public float blastObjRndForce = 10.0f;
	
	public GameObject fx_splash;
	public GameObject fx_spark;
	public GameObject fx_grass;
	public GameObject fx_explode;
	public GameObject[] blastObjs;
	
	GameObject antennae;
	GameObject wakeSprayL;
	GameObject wakeSprayR;
	GameObject wakeSprayLB;
	GameObject wakeSprayRB;
	
	Light tailLightL;
	Light tailLightR;
	Vector3 prevWakeSegPos = Vector3.zero;
	
	public bool turboEnabled = true;
	[HideInInspector]
	public float turboJuice = 100;
	
	public bool botTurboAlwaysOn = false;
	
	GameObject turboFX;
	
	[HideInInspector]
	public bool pressingTurbo = false;
	[HideInInspector]
	public bool turboActive = false;
	[HideInInspector]
	public bool superTurboActive = false;
	[HideInInspector]
	public bool muTurboActive = false;
	[HideInInspector]
	public float curSpeedFactor=0;
	[HideInInspector]
	public float curSpeed=0;      // linear velocity magnitude
	[HideInInspector]
	public float recordSpeed=0;


	float[] engineForceValues;
	float[] gearSpeeds;
	int currentGear=0;
	[HideInInspector]
	public Vector3 relativeVelocity;
	[HideInInspector]
	public CarSound carSound;

	[HideInInspector]
	public Transform cockpit;
	[HideInInspector]
	public Transform cockpitCamPos;
	/// <summary>
	/// Counts consecutive FixedUpdate steps spent in water; a value of 1 marks the first step of an
	/// entry, which triggers the splash check; it is zeroed when out of water.
	/// </summary>
	[HideInInspector]
	public int cOnWater=0;
	[HideInInspector]
	public bool isFloating = false;
	[HideInInspector]
	public bool isInLake = false; // use Ceto.OceanRegion instead of orientation
	[HideInInspector]
	public float underwaterDepth = 0;   // for consuming by other scripts.
	
	[HideInInspector]
	public float engineThrottle=0;
	
	/// <summary>
	/// Set only for the local client's non-jet vehicles in insertPlayer; it turns on airborne
	/// levelling in FixedUpdate.
	/// </summary>
	bool pushUprightIfFlipped = false;

	public bool jumpEnabled = true;
	public float jumpForce = 1.0f;
	public float jumpInitForce = 300.0f;
	/// <summary>
	/// Extra boosted jump steps after a ground jump; the post-increment check allows
	/// maxJumpFrames+1 of them.
	/// </summary>
	public int maxJumpFrames = 10;   
	[Header("Jump")]
	public GameObject jumpTurboFX;

	bool pressingJump = false;
	[HideInInspector]
	public int cJumpFrames=0;
	/// <summary>
	/// Set to 10 by a ground jump and decremented once per FixedUpdate, so the next ground jump
	/// waits at least 10 physics steps.
	/// </summary>
	int cJumpLock=0;
	
	[Space(20)]
	
	AudioSource snd;
	AudioSource sndBoost;
	
	public bool isRaceBot=false;
	[HideInInspector]
	public int rankWon=0;
	[HideInInspector]
	public double rankWonElapsedTime=0;
	[HideInInspector]
	public bool useRayCol = false;
	
	[HideInInspector]
	public NetCar netcar;
	/// <summary>
	/// While true, path tracking searches up to 100 points ahead for the closest one instead of
	/// stepping one point at a time.
	/// </summary>
	bool insideAllowCutting = false;
	
	[HideInInspector]
	public Transform inGravZone=null;

	public GameObject wakeSeg;
	bool hasWakeSpray = false;
	
	int shiftFPS = 0;
	/// <summary>
	/// Reset at the start of each Update for the client; for single-player bots it carries over
	/// between frames and so forms the hysteresis of their turbo decision.
	/// </summary>
	bool turboDesired = false;

	protected float freezeThrottle = 0;  // used during idle start (this is to be able to race from a stopped position)

	// [Config] **************************************************************************
	public float airborneThrottleCoef = 1f; // how much turbo boost apply midair
	
	[Space(25)]
	
	public bool applyForces=true;   // For when a car is driving around but physics can be ignored
	public CarType carType = CarType.Car;

	
	[Header("Wheels")]
	SuperWheel[] superWheels = null;

	[Space(20)]
	
	[Header("Steering")]                      // Category Header on Inspector
	public float steerCoef = 0.1f;            // how strong is the torque for turning
	[SerializeField]
	float xtraDownForceOnSteer = 4;
	[SerializeField]
	float minSteerThrottle = 0.1f;
	[SerializeField]
	float steerDampCoef = 0.9f;

	[SerializeField]
	private float maxAngVel = 8;
	[SerializeField]
	float uprightSpringCoef = 100f;
	[SerializeField]
	float airUprightSpringCoef = 0.01f;

	public float airSteerFrict = 0.9f;
	
	/// <summary>
	/// Rigidbody mass recorded at init, before any passenger mass is added.
	/// </summary>
	float emptyMass;
	
	[HideInInspector]
	public WheelFrictionCurve frictCurve;
	[HideInInspector]
	public int wheelsOnGround = 0;
	[HideInInspector]
	public float maxForwardStiffness = 0;
	public float forwardStiffnessVelRatio = 0.01f;
	
	[Header("Friction")]
	public float groundFrict = 0.97f;
	
	public float waterFrict = 0.93f;
	public float airFrict = 0.99f;

	
	public float wheelSlipCoef = 1;

	public float waterDmg = 30f;
	public float colliderDamageCoef = 0.01f;
	
	JointSpring spr;
	public bool canGrabFlag=true;
	public bool hasFloatTires = true;
	
	[HideInInspector]
	public bool isEscapeVehicle = false;
	public int maxPassengers = 1;
	public List<Player> passengers;
	public Transform passengerHoldZone;
	public GameObject pasZoneExplodeOnEntry;
	
	Collider teamForceFieldCol;
	
	Vector2 addMouseOffsetPan = Vector2.zero;
	
	Quaternion deathRot;
	
	// ***********************************************************************
	public bool addPassenger(Player passenger){
		
		// Rejects a full hold or a player already aboard; with maxPassengers 1, a second call
		// returns false.
		if(passengers.Count == maxPassengers){
			return false;
		}  
		if(passengers.Contains(passenger)){
			return false;
		}
		
		if(pasZoneExplodeOnEntry){
			// A sqrMagnitude under 200 means within about 14.1 units of the car.
			if((pasZoneExplodeOnEntry.transform.position-tf.position).sqrMagnitude < 200){
				pasZoneExplodeOnEntry.SendMessage("explode");
			}
		}
		
		passengers.Add(passenger);
		
		
		// The passenger's rigidbody mass is added to the car; removePassenger and the jump-out
		// paths subtract the same amount.
		rb.mass += passenger.curEntity.rb.mass;
		

		// A pickup bot whose hold has just become full is told to leave.
		if(isPickUp && passengers.Count==maxPassengers && botBrain){
			botBrain.intendFlyAway();
		}
		return true;
		
	}  public bool removePassenger(Player passenger){ print("removePassenger:"+passenger.actorID);
		
		// The empty case and the missing case both log and return false without changing the mass.
		if(passengers.Count == 0){
			print("Cannot find passenger!");
			return false;
		}
		
		if(!passengers.Contains(passenger)){ 
			print("Cannot find passenger!");
			return false;
		}
		
		passengers.Remove(passenger);
		
		// Undoes the mass that addPassenger added.
		rb.mass -= passenger.curEntity.rb.mass;
		
		print("REMOVED!");
		return true;
	}
	
	// ***********************************************************************
	// ***********************************************************************
	// ***********************************************************************
	public override void init()
	{
		base.init();

		throttle = 0;
		engineThrottle = 0;
		curSpeed = 0;
		recordSpeed = 0;
		isVehicle = true;
		
		// Recorded before any passenger adds mass.
		emptyMass = rb.mass;
		
		// Caps the spin rate at maxAngVel (8 rad/s by default) for all steering and collision
		// torque.
		rb.maxAngularVelocity =maxAngVel;


		if(carType == CarType.Jet){
			jetParams = GetComponent<JetParams>();
		}
		
		// Later code indexes superWheels[0] and superWheels[idx], so the vehicle needs at least
		// one SuperWheel child.
		superWheels = gameObject.GetComponentsInChildren<SuperWheel>();   // this is new way of wheels.. super brilliant!
		
		Transform exploderTF = tf.Find("Exploder");
		if(exploderTF){
			exploder = exploderTF.GetComponent<Exploder.ExploderObject>();
			exploderObj = exploder.transform.GetChild(0).gameObject;
			exploderOrigWorldScale = exploderObj.transform.lossyScale;
			exploderObj.tag = "Exploder";
			exploderMeshOrientation = exploderObj.transform.localRotation;
			// Stored as a world-space offset from tf.position, not a local one, so explode re-adds
			// it to deathPos without applying the car's rotation.
			exploderObjLocalPos = exploderObj.transform.position - tf.position;
		}
		
		buoyStruct = GetComponent<Ceto.BuoyantStructure>();
		
		// With a CenterOfMass child, its local position sets the rigidbody's centre of mass;
		// otherwise the rigidbody is fetched or created (mass 100), and a CenterOfMass child is
		// made at the current centre so later lookups find one.
		if(rb && tf.Find("CenterOfMass")){
			
			rb.centerOfMass = tf.Find("CenterOfMass").localPosition;
		}else{
			rb = GetComponent<Rigidbody>();
			if(rb == null){
				rb = gameObject.AddComponent<Rigidbody>();
				rb.mass = 100;
				print("TEMP assume mass 100");
			}
			
			Transform t = new GameObject("CenterOfMass").transform;
			t.parent = tf;
			t.localPosition = rb.centerOfMass;
		}

		// Multiplies whatever throttleCoef currently holds by g.topSpeedCoef, each time init runs.
		throttleCoef *= g.topSpeedCoef;
		
		netcar = tf.root.GetComponent<NetCar>();
		
		if(tf.Find("Body")){
			if(tf.Find("Body").Find("Lights") && tf.Find("Body").Find("Lights").Find("TailLightL")){
				tailLightL = tf.Find("Body").Find("Lights").Find("TailLightL").GetComponent<Light>();
				tailLightR = tf.Find("Body").Find("Lights").Find("TailLightR").GetComponent<Light>();
			}

			if(tf.Find("Body").Find("TurboFX")!=null){
				turboFX = tf.Find("Body").Find("TurboFX").gameObject;
			}
		}
		
		if(tf.Find("Antennae")!=null){
			antennae = tf.Find("Antennae").gameObject;
		}

		if(isPickUp){
			gameObject.tag = "PickUpCar";
		}
		
		
		// Only wheel 0's forward friction curve is read.
		frictCurve = superWheels[0].wheelCol.forwardFriction;
		maxForwardStiffness = frictCurve.stiffness;
		
		
		if(isUniCar){
			rb.isKinematic = false;
		}
		
		carSound = transform.GetComponent<CarSound>();
		
		
		// Expects a Body child; cockpitCamPos stays null when there is no Cockpit.
		cockpit = tf.Find("Body").Find("Cockpit");
		if(cockpit){
			cockpitCamPos = cockpit.Find("CockpitCamPos");
		}

		// Jets start at full throttle in play levels unless they are pickups; otherwise their
		// turbo effect is hidden. Other vehicle types get a JointSpring instance.
		if(carType == CarType.Jet){
			if(g.isPlayLevel && !isPickUp){
				throttle = 1;
				engineThrottle = 1;
			}else{
				if(turboFX){
					turboFX.SetActive(false);
				}
			}
		}else{
			spr = new JointSpring();
		}
	}
	
	// ***********************************************************************
	void jump(bool fromGround){
		// A ground jump multiplies power by jumpInitForce: with jumpForce 1, jumpInitForce 300 and
		// mass 100, the force is 1*100*30000 = 3,000,000 for one step, while each sustained step
		// uses 1*100*100 = 10,000.
		float power = 100;
		if(fromGround){
			power *= jumpInitForce;
			cJumpFrames = 0;
			carSound.jump();
			
			// Clearing the spin keeps the launch straight along tf.up.
			rb.angularVelocity = new Vector3(0,0,0);
			
			cJumpLock = 10;
		}
		rb.AddForce(tf.up * jumpForce * rb.mass * power);
		
		
	}
	
	
	// ***********************************************************************
	public override void insertPlayer(Player _player){

		base.insertPlayer(_player);
	
		// Marks the player as driving this car; ejectPlayer clears these links.
		player.curEntity = this;
		player.drivingCar = this;
		player.isInCar = true;
		
		// Only the local human's wheeled vehicles get the airborne self-levelling.
		if(player.isClient && carType!=CarType.Jet){
			pushUprightIfFlipped = true;
		}

		if(g.hasPlanet){
			g.planet.assignPlayerRB(rb);
		}

		if(carSound!=null){
			carSound.init();
			// Two more AudioSources are added each time a player is inserted.
			snd = gameObject.AddComponent<AudioSource>();
			sndBoost = gameObject.AddComponent<AudioSource>();
			
		}
		
		if(player.isClient && rb != null){
			// Continuous collision detection is used only for the local client, which reduces
			// passing through thin colliders at speed.
			rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}
		
		if(player.isClient || g.isInGarage){
			
			// The stored colour choice is 1-based and keyed per login and car type; 0 means none,
			// so colorNum 3 selects MainMenu.carColorChoices[2].
			int colorNum = PlayerPrefs.GetInt(phpLogin.formLogin+"-carColor"+typeNum, 0);
			
			if(colorNum>0){
				
				FindObjectOfType(typeof(MainMenu));
				
				MainMenu.carColorChoice = MainMenu.carColorChoices[colorNum-1];
				
				assignColor(MainMenu.carColorChoice);
			}
			
			
		}
		
		if(tf.Find("wakeSprayL")){
			hasWakeSpray = true;
			wakeSprayL = tf.Find("wakeSprayL").gameObject;
			wakeSprayR = tf.Find("wakeSprayR").gameObject;
			
			if(tf.Find("wakeSprayLB")){
				wakeSprayLB = tf.Find("wakeSprayLB").gameObject;
				wakeSprayRB = tf.Find("wakeSprayRB").gameObject;
			}
			
			// Remote jets have their wake spray objects hidden and hasWakeSpray cleared.
			if(carType == CarType.Jet && !player.isClient){
				hasWakeSpray = false;
				wakeSprayL.SetActive(false);
				wakeSprayR.SetActive(false);
				if(wakeSprayLB){
					wakeSprayLB.SetActive(false);
				}
				if(wakeSprayRB){
					wakeSprayRB.SetActive(false);
				}
			}
		}
	}
	
	// ***********************************************************************
	public void ejectPlayer(){
		
		// Refuses to eject when the player cannot exit, and leaves all links intact.
		if(!player.canExitCar){
			print("WARNING: ejectPlayer() called but player.canExitCar==false!  (ABORT)");
			return;
		}
		
		print("ejectPlayer");
		
		player.isInCar = false;
		player.curEntity = null;
		// With player cleared, Update, FixedUpdate, the triggers and the collisions return early
		// from now on.
		player = null;
		carCam = null;
		
		if(carSound){
			// Removes the CarSound component itself; insertPlayer only re-initialises sound when
			// carSound is non-null.
			Destroy(carSound);
		}
	}
	
	// ***********************************************************************
	public void turnOffEngine(){
		
		turboActive = false;
		superTurboActive = false;
		
		if(carSound){
			carSound.stopTurbo();
		}
		
		if(turboFX){
			turboFX.SetActive(false);
		}
		
		
	}
	
	// ***********************************************************************
	public override void showDamageBlast(PlayerEntity fromEntity, Vector3 pos, int weaponNum=0){
		
		// Blast prefab index: 0 for a Blue attacker, 1 for any other team.
		int colorNum = fromEntity.player.teamNameEnum==TeamName.Blue ? 0 : 1;
		
		GameObject blast = (GameObject) GameObject.Instantiate(gun.weapons[weaponNum].projectilePrefab.GetComponent<mgProjectile>().damageBlasts[colorNum]);

		// Placed 60% of the way from the hit point toward the car's position.
		blast.transform.position = Vector3.Lerp(pos, tf.position, 0.6f);
		
		// Gives the blast the car's current velocity through InheritVelocity, with factor 0.99.
		blast.AddComponent<InheritVelocity>().init(rb.velocity, 0.99f);
		
	}
		

	// ***********************************************************************
	public void allPassengersJumpOut(bool alsoDestroyObj=false){
		
		if(passengers.Count == 0){
			return;
		}
		
		foreach(Player p in passengers){
			
			// Each passenger leaves the hold, and its mass comes off the car.
			p.GetComponent<IPassenger>().jumpOutOfHoldZone(false);
			rb.mass -= p.curEntity.rb.mass;
			
			if(alsoDestroyObj){
				print("Destroying: "+p.nickname);
				GameObject.Destroy(p.gameObject);
			}
		}
		
		// A new list replaces the old one because the foreach above cannot remove items while it
		// iterates.
		passengers = new List<Player>();
		

	}
	// ***********************************************************************
	protected override void explode(InjuryCause deathCause){
		
		if(tf==null){
			return;
		}

		// Position and rotation are captured before base.explode, so later steps place debris
		// where the car died.
		deathPos = tf.position;
		deathRot = tf.rotation;
		
		
		base.explode(deathCause);
		
		allPassengersJumpOut();
		
		turnOffEngine();
		if(carSound!=null){
			carSound.explode();
		}
		
		if(jetParams!=null){
			jetParams.explode();
		}
		
		GameObject explosionGO = null;
		if(fx_explode){
			explosionGO = (GameObject)Instantiate(fx_explode, deathPos, Quaternion.identity);
			
			
			// For projectile deaths with a known hit velocity, the explosion's push is the average
			// of the hit velocity and rbDeathVel; for example, hit (10,0,0) and death velocity
			// (0,0,20) give (5,0,10).
			if(deathCause==InjuryCause.Projectile && recentHitInfo != null && recentHitInfo.velocity != Vector3.zero){
				Vector3 v3 = Vector3.Lerp(recentHitInfo.velocity, rbDeathVel, 0.5f);
				Explosion explosion = explosionGO.GetComponent<Explosion>();
				explosion.init(explosion.force, explosion.playerForceCoef, explosion.radius, explosion.damageCoef, v3);
			}
			
			Rigidbody[] childrenRigidbodies = explosionGO.transform.GetComponentsInChildren<Rigidbody>();
			foreach(Rigidbody rb in childrenRigidbodies){
				// The loop variable rb here is each debris body, not the car's rigidbody; debris
				// inherits 40% of the car's death velocity.
				rb.velocity += rbDeathVel*0.4f;
			}
		}
		
		if(!optimized && blastObjs!=null && blastObjs.Length>0){
			int idx = 0;
			
			foreach(GameObject blast in blastObjs){
				
				// The default spot is 1 unit up plus a random point on a radius-2 sphere around
				// the death position.
				Vector3 pos = deathPos + new Vector3(0,1,0) + Random.onUnitSphere * 2;
				if(blast.tag=="BlastTire"){
					// Tire pieces appear instead above the wheel with the same index, so the nth
					// blast object maps to superWheels[n].
					pos = superWheels[idx].transform.position + new Vector3(0,1,0);
				}
				
				GameObject newGO = (GameObject)Instantiate(blast, pos, Quaternion.identity);
				
				if(blastObjRndForce != 0){
					// Two pushes of blastObjRndForce are applied, one away from the car's centre
					// and one in a random direction; a value of zero skips both.
					newGO.GetComponent<Rigidbody>().AddForce( ((newGO.transform.position-transform.position).normalized) *blastObjRndForce);
					newGO.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.onUnitSphere*blastObjRndForce);
				}
				
				newGO.GetComponent<Rigidbody>().velocity += rbDeathVel;
				
				idx++;
			}
		}
		

		// Only the local client resets its gun and reports its own death, and only while it is
		// still in the car.
		if(player.isClient){
			if(gun){
				gun.reset();
			}
			
			if(player.isInCar){
				player.die(deathCause);
			}
		}
		
		// In Arena mode a carried flag is dropped, and the kill is recorded on the player.
		if(Game.playMode==PlayMode.Arena && flagAttached){
			flagAttached.drop();
			player.killedHoldingFlag=true;
		}
		

		if(exploder && exploderObj){

			exploderObj.SetActive(true);
			
			// The exploder mesh is unparented and rebuilt in world space: original world scale,
			// deathPos plus the stored offset, then the death rotation followed by its local mesh
			// orientation.
			exploderObj.transform.parent = null;
			exploderObj.transform.localScale = exploderOrigWorldScale;
			exploderObj.transform.position = deathPos + exploderObjLocalPos;
			exploderObj.transform.rotation = deathRot;
			exploderObj.transform.Rotate(exploderMeshOrientation.eulerAngles);
			// Debris launches with the death velocity plus an upward kick of a third of the
			// exploder's Force.
			exploderObj.GetComponent<Rigidbody>().velocity = rbDeathVel + Vector3.up*(exploder.Force/3f);
			
			exploder.ExplodeObject(exploderObj);
			
		}

		
	}
	
	// ***********************************************************************
	protected override void setActive(bool b){
		base.setActive(b);
		
		if(antennae!=null){
			showChildren(antennae, b);
		}
	}

	// ***********************************************************************
	protected override void revive(){
		
		// Race bots stay dead once the chosen phase reaches kPhaseKillAll; gotoCheckpoint has the
		// same guard.
		if(isRaceBot && Game.chosenPhase>=Game.kPhaseKillAll){
			print("Game.chosenPhase="+Game.chosenPhase+" so, ignoring revive()");
			return;
		}
		
		base.revive();
		
		// Turbo is refilled and throttle and water state are cleared before the car is moved.
		turboJuice = 100;
		
		throttle = 0;
		engineThrottle = 0;
		cOnWater = 0;
		isInLake = false;
		
		gotoCheckpoint();
		
		if(carType == CarType.Jet && jetParams.aircraftCarrier){
			jetParams.aircraftCarrier.init(this);
		}
	}
	
	// ***********************************************************************
	void gotoCheckpoint(){print("gotoCheckpoint..");
		
		if(isRaceBot && Game.chosenPhase>=Game.kPhaseKillAll){
			print("Game.chosenPhase="+Game.chosenPhase+" so, ignoring gotoCheckpoint()");
			return;
		}
		
		if(rb!=null){
			// Momentum is cleared so the car does not carry its old motion to the new spot.
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		
		if(player.isBot){
			botBrain.cStuckframes = 0;
		}
		
		// Without a play mode the car is only lifted 500 units above where it is.
		if(Game.playMode==PlayMode.None){print("No play mode, so push car high up into air");
			
			tf.position = new Vector3(tf.position.x, tf.position.y+500, tf.position.z);
			
		}else{
			
			Transform closestSpawnTF=null;
			// A starting value larger than any expected spawn distance.
			float closestSpawnDist=999999;
			
			
			Transform spawns = null;
			
			if(GameObject.Find("spawns")){
				spawns = GameObject.Find("spawns").transform;
			}
			
			if(spawns!=null){
				
				// Only the local client and bots use spawn points; other players fall through to
				// the race branch or to spawnTF.
				if(player.isClient || player.isBot){ // AI or human
				
					if(spawns!=null){
						
						foreach(Transform tr in spawns){
							
							if(tr==null){
								break;
							}
							
							if(tr!=prevRespawnTF){
								float d = Vector3.Distance(tf.position, tr.position);
								
								// Picks the nearest spawn child farther than 50 units away,
								// skipping the one used last time; spawns at 30, 80 and 120 units
								// choose the one at 80.
								if(d>50 && d<closestSpawnDist){
									closestSpawnDist = d;  
									closestSpawnTF = tr;
								}
							}
						}
						
						// If no spawn qualifies, spawnTF is used; the method returns after this
						// block even if no spot was found.
						if(closestSpawnTF==null){
							closestSpawnTF = spawnTF;
						}
						
						if(closestSpawnTF!=null){
							
							// The car is dropped 15 units above the spawn, with a random sideways
							// offset of up to 10 units along its current right vector.
							tf.position = closestSpawnTF.transform.position + Vector3.up*15 + tf.right*Random.Range(-10f,10f);
							tf.rotation = closestSpawnTF.transform.rotation;
							prevRespawnTF = closestSpawnTF;
							
							tf.rotation = closestSpawnTF.transform.rotation;
						}
						return;
					}
				}
			}

			
			// With no spawns object, racing cars go back onto the path; others reset to spawnTF
			// when there is one.
			if(g.gameState == GameState.Racing){
				resetToTrack();
			}else if(spawnTF != null){ 
				
				tf.position = spawnTF.transform.position;
				
				tf.rotation = spawnTF.transform.rotation;
				
			}
			
		}
		
		

	}
	
	// ***********************************************************************
	public void resetToTrack(){print("resetToTrack()");
		if(rb){
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		
		if(isRaceBot){
			botBrain.cStuckframes = 0;
		}
		
			curPathNum -= 1;  // the safest is to respawn just flat-out 1 point back
			
			// The path index is kept at 1 or more.
			if(curPathNum<1){
				curPathNum=1;
			}
			
			
			// With road-only reset and water present, it walks further back along the path,
			// raycasting down from 10 units above each point; it stops after 11 consecutive points
			// whose hit is a road collider more than 1 unit above the water, at index 1, or after
			// 999 steps.
			if(g.resetCarOnRoadOnly && g.water!=null){
				int cRoadHits=0;
				for(int i=1;i<1000;i++){
					
					curPathNum -= 1;  
					
					if(curPathNum<1){
						curPathNum=1;
						break;
					}
					
					RaycastHit hit;
					if(Physics.Raycast(g.paths.points[curPathNum].position+(Vector3.up*10), -Vector3.up, out hit, Mathf.Infinity)){
						// A hit on anything else, or on road at or below water level + 1, resets
						// the streak; a raycast miss leaves the streak unchanged.
						if(hit.transform.name=="Collider_Road" || hit.transform.name=="road"){
							if(hit.point.y > g.water.transform.position.y + 1){
								cRoadHits+=1;
								
								if(cRoadHits>10){
									break;
								}
								
								continue;
							}
							
						}
						
						cRoadHits = 0;
					}
				}
			}

			// The car is placed 2 units above the chosen path point, with that point's rotation.
			tf.position = g.paths.points[curPathNum].position + Vector3.up*2;
			tf.rotation = g.paths.points[curPathNum].rotation;
	}
	
	// ***********************************************************************
	public void assignTeam(string newTeamName){
		
		newTeamName = newTeamName.ToLower();
		
		// The local client turns on the enemy team's force field (layer ForceField-on, alpha 0.2);
		// for other players, the car's non-wheel colliders ignore their own team's field.
		if(player.isClient && GameObject.FindGameObjectWithTag("ForceField-"+player.enemyTeamName)!=null){
			
			GameObject forcefield = GameObject.FindGameObjectWithTag("ForceField-"+player.enemyTeamName).gameObject;
			forcefield.layer = LayerMask.NameToLayer("ForceField-on");
			forcefield.SendMessage("setOrigAlpha", 0.2f);

		}else{
			if(player.teamName.Length>0 && GameObject.FindGameObjectWithTag("ForceField-"+player.teamName)){
				teamForceFieldCol = GameObject.FindGameObjectWithTag("ForceField-"+player.teamName).GetComponent<Collider>();

				// ignore colliders of same enemy team
				foreach(Collider col in tf.root.GetComponentsInChildren<Collider>()){
					// Wheel colliders are left out of the ignore list.
					if(col.GetComponent<WheelCollider>()==null){
						Physics.IgnoreCollision(col, teamForceFieldCol);
					}
				}

				Collider rootCol  = tf.root.GetComponent<Collider>();
				if(rootCol!=null){
					print("rootCol="+rootCol+"  IGNORE:"+teamForceFieldCol);
					Physics.IgnoreCollision(rootCol, teamForceFieldCol);
				}
			}
		}
		
		
		base.SendMessage("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);
		
		if(colorSkinnedRenderer!=null){
			colorSkinnedRenderer.gameObject.SendMessage("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);
		}
		
		bool didSetColor = false;
		
		// Tint comes from player.teamName; assignColor reports whether the very first material
		// slot took it.
		if(player.teamName=="blue"){
			didSetColor = assignColor(new Color(0.5f,0.5f,0.9f));
		}else if(player.teamName=="red"){
			didSetColor = assignColor(new Color(0.9f,0.5f,0.5f));
		}else{
			didSetColor = assignColor(Color.white);
		}
		

		// When the tint did not count, whole materials are swapped: blueMat for team blue, redMat
		// for anything else.
		if(!didSetColor){
			
			if(colorRenderers!=null){
				print("Applying Color Texture..");
				foreach(MeshRenderer meshRend in colorRenderers){
					meshRend.material = newTeamName=="blue" ? blueMat : redMat;
				}
			}
			
		}
		
		
		
		if(carType==CarType.Jet){
			
			if(newTeamName=="blue"){
				jetParams.assignTeam(TeamName.Blue);
			}else if(newTeamName=="red"){
				jetParams.assignTeam(TeamName.Red);
			}
			
		}
		
		// Remote players work out whether they are enemies, only when g.client is set.
		if(!player.isClient && g.client!=null){
			
			player.assignIsEnemy();
		}
		

		
	}
	
	// ***********************************************************************
	public bool assignColor(Color newColor){
		
		bool didSetMat = false;
		
		// idx counts material slots across all renderers, so idx==1 is the first slot of the first
		// renderer.
		int idx = 0;
		
		if(colorRenderers==null){
			return false;
		}
		
		foreach(MeshRenderer meshRend in colorRenderers){
			// Renderer.materials returns per-renderer material instances, so recolouring affects
			// only this car.
			Material[] mats = meshRend.materials;
			for(int i=0;i<mats.Length;i++){
				
				Material mat = mats[i];
				idx++;
				if(mat.name.StartsWith("ColorMe")){

					// Only a ColorMe material in that first slot makes the result true; materials
					// [Body, ColorMe] get tinted but return false, which triggers the material
					// swap in assignTeam.
					if(idx==1){
						didSetMat = true;
					}

					mat.color = newColor;
					
					print("assignColor "+mat.name+": mat.color="+mat.color);
					
				}
			}
		}
		
		return didSetMat;

	}

	// ********************************************************************
	void OnTriggerExit(Collider col){
		// Exits only clear flags for the local client.
		if(player==null){return;}
		
		if(player.isClient){
			if(col.name=="AllowCutting"){
				insideAllowCutting = false;
			}
			
			if(col.name=="GravZone"){
				inGravZone = null;
			}
		}
	}
	
	// ***********************************************************************
	void OnTriggerEnter(Collider col){
		
		if(player==null){
			return;
		}
		
		if(player.isClient || player.isBot){
			
			if(Game.playMode==PlayMode.Race){
				if(col.name=="ResetCube"){
					wrongWay();
				}else if(col.name=="AllowCutting"){
					insideAllowCutting = true;
				}
			}
			
			
			// The local client carrying passengers into a VictimEscapeZone unloads all of them and
			// sheds their mass.
			if(player.isClient && passengers.Count>0 && col.name=="VictimEscapeZone"){
				foreach(Player pass in passengers){
					pass.GetComponent<Victim>().enterEscapeZone(false);
					rb.mass -= pass.curEntity.rb.mass;
				}
				passengers = new List<Player>();
			}
			
			
			if(!isPickUp){
				// Touching the enemy flag in Arena grabs it; touching the home base trigger while
				// carrying a flag scores.
				if(Game.playMode==PlayMode.Arena && isActive && canGrabFlag
				   && col.name=="flag-"+player.enemyTeamName){
					grabFlag(col.gameObject.GetComponent<Flag>());
				}
				if(col.name=="baseTrig-"+player.teamName && flagAttached){
					// A capture is reported through BotManager for bots and in single player, and
					// through netPlayer for networked humans.
					if(player.isBot){
						BotManager.s.flagWon(this);
					}else if(player.netPlayer){
						player.netPlayer.flagWon();
					}else{
						BotManager.s.flagWon(this); // single player: the same capture as a bot's
					}
				}
			}
		}
		
		// Checked for every player, not only the client and bots: this zone kills instantly.
		if(col.name=="Collider_Road_Bot"){  // planet Bot killing area
			print("HIT Collider_Road_Bot !!!");
			addHealth(-100, InjuryCause.Suicide);
			return;
		}else if(col.name=="Decal_Speed"){
			superTurboActive = true;
			turboJuice = 100;

		}else if(col.name=="FinishBox"){
			
			// A lap counts only if more than half the path points were passed this lap; with 200
			// points, cPathsMetCurLap must exceed 100.
			if(cPathsMetCurLap>Paths.s.points.Count/2){
				
				newLap();
				
			}
			
		}else if(col.name=="CubeLoop_enter"){
			insideLoop = true;
			
		}else if(col.name=="CubeLoop_exit"){
			insideLoop = false;

		}else if(col.name=="GravZone"){
			inGravZone = col.transform;
		}
	}
	
	// ***********************************************************************
	void grabFlag(Flag flag){

		// Flags can be grabbed only during Battle, and only one at a time.
		if(g.gameState!=GameState.Battle){
			print("IGNORING grabFlag:  because g.gameState!=GameState.Battle!");
			return;
		}
		
		if(flagAttached != null){
			return;
		}
		
		print("i have no flag attached, therefore i am grabbing "+	player.enemyTeamName);
		
		flag.attachTo(player.drivingCar);
		flagAttached = flag;
		
		// In multiplayer the grab is reported, through BotManager for bots and through netPlayer
		// for humans.
		if(!Game.isSinglePlayer){
			if(player.isBot){
				BotManager.s.flagGrab(flag, this);
			}else{
				player.netPlayer.flagGrab();
			}
		}
		
	}
	
	// ***********************************************************************
	void newLap(){
		
		float numLaps = GameManagerRace.s.totalLaps;
		
		// A curLap above totalLaps ends the race; otherwise the client is told the lap, with Final
		// Lap shown on the last one.
		curLap += 1;
		
		print(gameObject+": newLap: "+curLap);
		
		cPathsMetCurLap = 0;
		
		// Path tracking restarts from point 0 on each lap.
		curPathNum = 0;
		

		if(curLap > numLaps){
			finishLine();
			return;
		}else{
			if(player.isClient && numLaps>1){
				if(curLap == numLaps){
					g.inform("Final Lap!");
				}else{
					g.inform("Lap "+curLap+" of "+numLaps);
				}
			}
		}

	}
	// ***********************************************************************
	
	public void finishLine(){print("finishLine()");
		
		turnOffEngine();

		// The client switches game state and saves XP in single player; a race bot reports its
		// rank once, guarded by botIsFinished.
		if(player.isClient){
			StartCoroutine(g.setGameState(GameState.FinishRace));
			if(Game.isSinglePlayer){
				GameManagerRace.s.saveClientXP();
			}else{print("IGNORING saveClientXP() .. is this really what we want to do here??");}
		}else if(isRaceBot && !player.botIsFinished){
			netcar.rankWonBot(player.photonID);
			player.botIsFinished = true;
		}
		
		
	}
	
	// ********************************************************************
	
	public void updatePathPos(){

		if(Game.s.paths == null){
			return;
		}
		
		int numPoints = Paths.s.points.Count;
		
		int newPathNum = getPathNum();
		
		// When the tracked point changes, the bot goal is set numBotLookAheadPathPoints beyond the
		// old point; past the end it wraps for multi-lap races or clamps to the last point. With
		// 200 points, current 195 and look-ahead 10, 205 becomes 5 or 199.
		if(curPathNum != newPathNum){
			goalPathNum = curPathNum + GameManagerRace.s.numBotLookAheadPathPoints;
			if(goalPathNum >= numPoints){
				if(GameManagerRace.s.totalLaps > 1){
					goalPathNum -= numPoints;
				}else{
					goalPathNum = numPoints-1;
				}
			}
			
			// A forward move adds the step difference plus one to lap progress; a backward move
			// adds nothing.
			if(newPathNum > curPathNum){
				cPathsMetCurLap+=1;
				
				cPathsMetCurLap += newPathNum-curPathNum;
			}

		}
		
		curPathNum = newPathNum;
	}
	
	// ***********************************************************************
	int getPathNum(){
		// dbMode pins tracking to point 0.
		if(dbMode){
			return 0;
		}
		
		int newPathNum = curPathNum;
		
		// The distance tests need a next point; at the last point a multi-lap race wraps to 0,
		// otherwise the index stays where it is.
		if(curPathNum+1 < Paths.s.points.Count){
			
			if(insideAllowCutting){
				return getClosestNextPointNum(100);
			}

			float distToCurPoint = Vector3.Distance(tf.position, Paths.s.points[newPathNum].position);
			
			float distToNextPoint = Vector3.Distance(tf.position, Paths.s.points[newPathNum+1].position);
			
			// Outside free roam, the local client is killed through wrongWay when both the current
			// and the next point are farther than Game.maxDistToTrack.
			if(player.isClient && Game.chosenPhase!=Game.kPhaseFreeRoam && distToCurPoint > Game.maxDistToTrack && distToNextPoint > Game.maxDistToTrack){
				print("Too Far From Track!  Wrong Way!   distToCurPoint:"+distToCurPoint+"    isPlayer="+player.isClient);
				
				wrongWay();
			}
			
			
			float distToPrevPoint;
			if(newPathNum>=1){
				distToPrevPoint = Vector3.Distance(tf.position, Paths.s.points[newPathNum-1].position);
			}else{
				distToPrevPoint = 999999;
			}
			
			// Moves at most one point per call: forward if the next point is closer than the
			// current one, back if the previous one is closer; index 0 has no previous point, so
			// the large placeholder distance blocks stepping back.
			if(distToCurPoint > distToNextPoint){
				newPathNum += 1;
			}else if(distToCurPoint > distToPrevPoint){
				newPathNum -= 1;
				if(newPathNum<0){
					newPathNum = 0;
				}
			}
			
		}else{
			
			if(GameManagerRace.s.totalLaps>1){
				print("NEW LAP!");
				
				newPathNum = 0;
			}
		}

		

		return newPathNum;
		
	}
	
	// ***********************************************************************
	int getClosestNextPointNum(int numAhead){
		
		float distToPoint;

		float closestDist=999999;
		int idxClosest = 0;
		// Scans forward from the current point over at most numAhead points and returns the
		// nearest; if the scan covers no points, it returns 0.
		for(int i=curPathNum;i<Paths.s.points.Count;i++){
			distToPoint = Vector3.Distance(tf.position, Paths.s.points[i].position);
			if(distToPoint<closestDist){
				idxClosest=i;
				closestDist = distToPoint;
			}
			numAhead -= 1;
			if(numAhead<=0){
				break;
			}
		}
		
		return idxClosest;
		
	}
	
	// ***********************************************************************
	void wrongWay(){
		
		if(player.isClient){
			string str = "WRONG WAY!";
			// The message is not restarted if it is already the last one shown; the car is then
			// destroyed by 100 damage.
			if(g.lastInformMsg != str){
				g.StartCoroutine(g.inform(str, 0.5f, Color.red, false));
			}
		}
		addHealth(-100, InjuryCause.Suicide);
	}
	
	// **********************************************************
	public override void startFreezeMode(){
		base.startFreezeMode();
		// Throttle is saved for stopFreezeMode to restore, so a race can start from a standstill;
		// turbo is shut off and the tail lights lit.
		freezeThrottle = throttle;
		if(tailLightL){
			tailLightL.enabled = true;
			tailLightR.enabled = true;
		}
		if(turboActive){
			carSound.stopTurbo();
			if(turboFX){
				turboFX.SetActive(false);
			}
			turboActive = false;
			superTurboActive = false;
		}
		pressingTurbo = false;
		throttle = 0;
		steer = 0;
	}
	// **********************************************************
	public override void stopFreezeMode(){
		base.stopFreezeMode();
		throttle = freezeThrottle;
	}
	
	// **********************************************************
	protected override void Update(){
		if(player==null){
			return;
		}
		
		base.Update();
		
		// Frozen players get no steering or throttle; only the local client reads input here, and
		// other drivers keep the values already in steer and throttle.
		if(player.cFreezeMode>CFreezeMode.None){
			steer = 0;
			throttle = 0;
			engineThrottle = 0;
		}else if(player.isClient){
			turboDesired = false;
			float mod=0;
			if(Input.anyKey){
				player.timeOfLastActivity = Time.time;
			}
			
			// Typing in chat zeros steering and, for non-jets, throttle; jets keep their set
			// throttle.
			if(mgChat.s.isFocused){
				steer = 0;
				if(carType!=CarType.Jet){
					throttle = 0;
				}
				if(pressingJump){
					pressingJump = false;
					carSound.stopJump();
				}
			}else{
				
				
				if(Input.GetKey(KeyCode.Q)){
					steer = -1;
				}else{
					steer = Input.GetAxisRaw("Horizontal");
				}
				
				if(carType == CarType.Jet){
					mod = Input.GetAxisRaw("Vertical");
					if(mod==0 && Input.GetKey(KeyCode.Z)){
						mod = 1;
					}
					
					// Jet throttle works as a lever: input moves it at jetThrottleRate per second,
					// clamped to 0–1; a rate of 0.5 held for one second adds 0.5.
					throttle += mod * jetParams.jetThrottleRate * Time.deltaTime;
					
					
					throttle = Mathf.Clamp01(throttle);
					
				}else{
					mod = Input.GetAxisRaw("Vertical");
					if(mod==0 && Input.GetKey(KeyCode.Z)){
						mod = 1;
					}
					
					// Car throttle follows the axis directly, from -1 to 1, with Z as forward.
					throttle = mod;
				}



				if(carType == CarType.Car){
					// Holding Space sets pressingJump for FixedUpdate; releasing it stops the jump
					// sound.
					if(Input.GetKey(KeyCode.Space) && jumpEnabled && player.cFreezeMode==CFreezeMode.None){
						pressingJump = true;
					}else if(pressingJump){
						pressingJump = false;
						carSound.stopJump();
					}
				}else if(carType == CarType.Jet && jumpEnabled){
					
					if(Input.GetKey(KeyCode.R) || Input.GetKey(KeyCode.Space)){
						// Jets move vertically by changing velocity along tf.up at jumpForce per
						// second.
						rb.velocity += tf.up * jumpForce*Time.deltaTime;
					}if(Input.GetKey(KeyCode.F)){
						rb.velocity -= tf.up * jumpForce*Time.deltaTime;
					}
				}
				
			}
			
		}
		

		if(tailLightL!=null){
			// Tail lights show while reversing or braking; the right one mirrors the left.
			tailLightL.gameObject.SetActive(throttle<0 || isBraking);
			tailLightR.gameObject.SetActive(tailLightL.gameObject.GetActive());
		}
		
		// Non-bots pay throttleJuiceCost per second per unit of |throttle|, on top of any turbo
		// use.
		if(!player.isBot && turboJuice>0 && throttleJuiceCost>0){
			turboJuice -= Time.deltaTime * turboJuiceBurnRate*throttleJuiceCost*Mathf.Abs(throttle);
		}
		
		if(isActive && turboEnabled){
			if(player.isClient){
				if(turboEnabled && !mgChat.s.isFocused){
					if(carType == CarType.Jet){
						// Jets want turbo on an auto-turbo runway or whenever forward input is
						// held.
						if(jetParams.autoTurboOnRunway && jetParams.isOnRunway){
							turboDesired = true;
						}else if(Input.GetAxisRaw("Vertical") > 0 || Input.GetKey(KeyCode.Z)){
							turboDesired = true;
						}
					}else if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
						turboDesired = true;
					}
				}
			}else if(Game.isSinglePlayer){
				if(player.isBot){

					if(botTurboAlwaysOn){
						turboDesired = true;
					}else if(carType == CarType.Jet || wheelsOnGround>=2){
						if(turboJuice>90 || turboDesired){
							if(turboJuice>10 && Mathf.Abs(steer)<0.05f){
								turboDesired = true;
							}else{
								turboDesired = false;
							}
						}else{
							turboDesired = false;
						}
					}
				}
			}else{  // network modo
				// Network cars mirror muTurboActive.
				turboDesired = muTurboActive;
			}
			
			
			if(superTurboActive){
				turboDesired = true;
			}
			
			
			if(turboDesired){
				if(turboJuice>0){
					// Juice burns only once turbo is actually active; super turbo burns twice as
					// fast and ends once juice falls under 20.
					if(turboActive){
						turboJuice -= Time.deltaTime * turboJuiceBurnRate;
						
						if(superTurboActive){
							turboJuice -= Time.deltaTime * turboJuiceBurnRate;
						}
					}
					
					if(superTurboActive){
						if(turboJuice<20){
							superTurboActive = false;
						}
					}
					
					if(turboJuice<0){
						turboJuice=0;
						
						if(turboActive){
							carSound.stopTurbo();
						}
					}
				}
				
				// Starting needs more than 20 juice, so an emptied tank must recharge past 20
				// before turbo can restart.
				if(!turboActive && turboJuice > 20){
					carSound.startTurbo();
					pressingTurbo = true;
					turboActive = true;
					
				}
				
				pressingTurbo = true;
				
			}else{
				
				if(pressingTurbo && turboActive){
					carSound.stopTurbo();
				}
				turboActive = false;
				superTurboActive = false;
			}
			// Recharge runs whenever turbo is off, even while turbo is wanted but below the start
			// threshold; it stops adding once the value reaches 100 or more.
			if(!turboActive && turboJuice<100){
				turboJuice += Time.deltaTime * turboJuiceRechargeRate;
			}
			
			
			if(turboJuice<=0){
				turboActive = false;
				superTurboActive = false;
			}

			// Active turbo forces full throttle for non-jets.
			if(carType != CarType.Jet && turboActive){
				throttle = 1;
			}

			if(turboFX){
				turboFX.SetActive(turboActive);
			}
		}
	}

	// *************** Collision *************************************
	void OnCollisionStay(Collision col) {
		
		if(player==null){
			return;
		}
		
		if(!player.isClient){
			return;
		}
		
		if(carType == CarType.Jet){
			if(jetParams.isOnRunway){
				return;
			}
		}
		
		// Dead vehicles take no more contact damage.
		if(health<=0){
			return;
		}

		cFramesSinceCol = 0;
		
		
		if(col.collider==teamForceFieldCol){
			print(tf.name+":"+col.transform.name);
			print("is forcefield collision!");
		}
		
		// Contact damage per callback is relative speed × colliderDamageCoef × deltaTime; 20 m/s
		// with 0.01 at 0.02 s costs 0.004 health.
		float d = -(col.relativeVelocity.magnitude*colliderDamageCoef * Time.deltaTime);
		addHealth(d, InjuryCause.Suicide);
		
		if(health<=0){
			player.selfDestruct("Committed Suicide!");
		}
	}

	// ***********************************************************************
	
	void  FixedUpdate (){
		
		if(player==null){
			return;
		}
		
		base.FixedUpdate();
		
		// Nothing below runs while frozen or inactive, including turbo jumps and water handling.
		if(player.cFreezeMode>CFreezeMode.None || !isActive){
			return;
		}
		
		cFramesSinceCol+=1;
		
		// Velocity in the car's local axes: z forward, x sideways, y up.
		relativeVelocity = tf.InverseTransformDirection(rb.velocity);
		
		// curSpeed ignores local vertical motion.
		curSpeed = new Vector3(relativeVelocity.x, 0, relativeVelocity.z).magnitude;
		

		
		if(curSpeed>recordSpeed){
			recordSpeed = curSpeed;
		}
		// curSpeedFactor is forward speed divided by 50, so 25 m/s gives 0.5.
		curSpeedFactor = Mathf.Abs(relativeVelocity.z/50);
		

		if(!isVehicle){
			return;
		}

		// ***************
		// update which path we are going toward (race bots go on to their finish, also after the client's and into the room's next round)
		if(g.gameState == GameState.Racing || isRaceBot){
			updatePathPos();
		}
		
		// *********************
		isBraking = false;
		// Braking means reverse throttle while moving forward or standing still.
		if(throttle<0 && relativeVelocity.z>=0){
			isBraking = true;
		}
		
		// ****************************
		bool showJumpTurbo = false;
		if(jumpEnabled && player.cFreezeMode==CFreezeMode.None && pressingJump && carType==CarType.Car){
			
			// A ground jump needs the lock to have expired and wheels down or floating; otherwise,
			// while juice remains, up to maxJumpFrames+1 weaker boost steps follow, each burning
			// juice at twice the turbo rate.
			if(cJumpLock==0 && (wheelsOnGround>0 || isFloating)){
				
				jump(true);
				showJumpTurbo = true;
				
			}else if(turboJuice>0){
				
				if(cJumpFrames++ <= maxJumpFrames){
					
					jump(false);
					
					turboJuice -= Time.deltaTime * turboJuiceBurnRate*2;
					
					if(turboJuice<=0){
						carSound.stopTurbo();
					}
					
					showJumpTurbo = true;
				}
				
			}
		}
		
		// The jump effect object is switched only when its state changes.
		if(jumpTurboFX!=null){
			if(jumpTurboFX.GetActive() != showJumpTurbo){
				jumpTurboFX.SetActive(showJumpTurbo);
			}
		}
		
		if(g.hasPlanet){
			// Depth is water level plus floatOffsetY minus height, with height measured as
			// distance to the planet when there is one; positive means submerged.
			underwaterDepth = g.waterY + floatOffsetY - distToPlanet;
		}else{
			underwaterDepth = g.waterY + floatOffsetY - tf.position.y;
		}
		
		if(buoyStruct!=null){  // using ceto instead of my bogus ghetto underwater detector
			if(buoyStruct.isInWater){
				underwaterDepth = 1;  // dummy number
			}else{
				cOnWater = 0;
			}
		}
		
		if(insideUnderwaterTunnel || underwaterDepth <= 0){
			cOnWater = 0;
			isFloating = false;
		}else{
			cOnWater+=1;
			isFloating = hasFloatTires;
			// On the first water step, falling faster than 10 m/s (world y, or planet-local y)
			// plays a splash and spawns fx_splash.
			if(cOnWater==1) { // game hasn't detected water recently
				if(!g.hasPlanet && rb.velocity.y<-10 || g.hasPlanet && g.planet.tf.InverseTransformVector(rb.velocity).y<-10){
					carSound.splash();
					
					if(fx_splash){
						Instantiate(fx_splash, tf.position, Quaternion.identity);
					}
				}
			}
				
			// Water drag scales horizontal components by waterFrict and vertical by its square,
			// 0.93 and about 0.865 per step; spin scales by waterFrict.
			Vector3 vel = rb.velocity;
			vel *= waterFrict;
			vel.y *= waterFrict;
			rb.velocity = vel;

			rb.angularVelocity *= waterFrict;

			
			if(isActive && waterDmg>0){
				if(player.isClient || player.isBot){
					// Drowning damage grows with speed: waterDmg 30, speed 0 and 0.02 s give
					// 30*2*0.02 = 1.2 health per step.
					addHealth(-waterDmg * (curVelocityMag+2) * Time.deltaTime, InjuryCause.Suicide);
					if(health<=0){
						player.selfDestruct("Drowned!");
					}
				}
			}
		}
		
		if(isFloating && cOnWater > 0){
			// Floating vehicles are driven at 30 × mass × throttle × throttleCoef and pushed up
			// along localPlanetUp by 40 × mass per unit of depth.
			rb.AddForce(tf.forward * throttle * throttleCoef * rb.mass * 30);
			
			if(underwaterDepth>0){
				
				rb.AddForce(localPlanetUp * (underwaterDepth*rb.mass*40));
				
			}
		}
		
		// *************************************************************
		// *************************************************************
		// *************************************************************
		if(isInLake){
			// isInLake adds to cOnWater after the reset above, so later water checks in this step
			// still see water.
			cOnWater+=1;
		}
		
		// *************** BOAT ROLL ANIMATION **********************
		if(!optimized && wakeSeg!=null){
			updateBoatGraphics(relativeVelocity);
		}
		
		// ************ SCALE WITH DIST ******************
		if(scaleWithDist){
			if(!player.isClient){  // non main player
				
				// With distToCam 1000 and coef 4, the scale is 1.4, clamped to [1,
				// scaleWithDistMax].
				float coef = distToCam*0.0001f*scaleWithDistCoef;
				
				float scale = Mathf.Clamp(1+coef, 1, scaleWithDistMax);
				
				tf.localScale = new Vector3(scale,scale,scale);
			}
		}

		// ***************** JET *****************
		if(carType == CarType.Jet && isActive){
			
			if(player.isClient){
				if(jetParams.isOnRunway){
					// On the runway the jet is held at full throttle and its rotation recorded;
					// more than 600 units from its carrier, the runway flag is cleared.
					throttle = 1;
					jetParams.timeSinceRunway = 0;
					jetParams.exitRunwayRot = tf.localRotation;
					
					if(Vector3.Distance(tf.position, jetParams.aircraftCarrier.transform.position)>600){
						jetParams.isOnRunway = false;
						print("WARNING: Player is faraway from its runway, yet still thinks we are on runway! (FIXING)");
					}
				}else{
					jetParams.timeSinceRunway += Time.deltaTime;
				
					float takeoffTime = 1.2f;
					
					// For 1.2 s after leaving the runway, rotation blends from the recorded runway
					// rotation and vertical velocity ramps up from zero; at 0.6 s each is halfway.
					if(jetParams.timeSinceRunway<takeoffTime){
						tf.localRotation = Quaternion.Lerp(jetParams.exitRunwayRot, tf.localRotation, jetParams.timeSinceRunway/takeoffTime);
						
						rb.velocity = new Vector3(rb.velocity.x, Mathf.Lerp(0, rb.velocity.y, jetParams.timeSinceRunway/takeoffTime), rb.velocity.z);
					}
				}
			}
				
				
			if(player.isClient || player.isBot){
				
				Vector3 closeAimPos;
				
				Ray mouseRay = new Ray(tf.position, tf.forward);
				
				Vector2 mousePos = Input.mousePosition;
				
				Vector2 scaledMousePosRelativeToCenter = Vector2.zero;
				
				float screenXCoef = 0;
				float screenYCoef = 0;
				
				if(player.isClient){

					// On the runway the aim point is fixed at 60% of screen height; with the pause
					// menu open it is centred.
					if(jetParams.isOnRunway){
						mousePos = new Vector2(Screen.width/2f,Screen.height*0.6f);
					}else if(PauseMenu.isVisible){
						mousePos = new Vector2(Screen.width/2f,Screen.height/2f);
					}
				
					// Mouse position becomes -0.5..0.5 per axis and is then scaled to a 960×540
					// frame, so the screen edges give ±480 and ±270.
					screenXCoef = Mathf.Clamp(mousePos.x, 0, Screen.width) / Screen.width - 0.5f;
					screenYCoef = Mathf.Clamp(mousePos.y, 0, Screen.height) / Screen.height - 0.5f;
					
					if(PauseMenu.isVisible && !CarCam.viewModeCockpit){ 
						screenYCoef = 0.02f;  // keep it straight when talking with mouse pointer! 
					}
					
					
					scaledMousePosRelativeToCenter.x = 960 * screenXCoef;
					scaledMousePosRelativeToCenter.y = 540 * screenYCoef;
					
				}else{
					// Bots supply the same kind of offset from their brain.
					scaledMousePosRelativeToCenter = botBrain.getSteerVector();
				}
				
				
				if(player.isClient){
					// The client aims 1000 units along the camera ray through the offset point;
					// bots aim 100 units straight ahead.
					mouseRay = Camera.main.ScreenPointToRay(g.screenCenter + scaledMousePosRelativeToCenter);
					
					closeAimPos = mouseRay.GetPoint(1000);
				}else{
					closeAimPos = tf.position + tf.forward*100;
				}
				

				//------------
				Quaternion rotation = Quaternion.LookRotation(closeAimPos - tf.position, localPlanetUp);

				bank = 0;
				// Banking applies only with no wheels down: bank = -x × sensitivity, clamped to
				// bankingClamp.x.
				if(wheelsOnGround==0){
					bank = -scaledMousePosRelativeToCenter.x * jetParams.mouseSensitivity.x;
					bank = Mathf.Clamp(bank, -jetParams.bankingClamp.x, jetParams.bankingClamp.x);
				}
				
				// Pitch is set directly from the vertical offset and clamped, replacing the pitch
				// of the look rotation.
				float newRX = -scaledMousePosRelativeToCenter.y * jetParams.mouseSensitivity.y;
				
				newRX = Mathf.Clamp(newRX, -jetParams.bankingClamp.y, jetParams.bankingClamp.y);
				rotation.eulerAngles = new Vector3(newRX, rotation.eulerAngles.y, rotation.eulerAngles.z);
				float jetRotSpeed = jetParams.jetRotSpeed;
				// In water, rotation speed, bank and velocity are all damped by the jet's
				// underwater factors.
				if(cOnWater>0){
					jetRotSpeed *= jetParams.underwaterSteerFrict;
					bank *= jetParams.underwaterSteerFrict;
					
					rb.velocity *= jetParams.underwaterFrict;
				}
				
				// Faster jets turn more slowly, with a floor of 0.1: jetRotSpeed 2, forward speed
				// 500 and coef 10 give 2 - 0.5 = 1.5.
				jetRotSpeed -= Mathf.Abs(relativeVelocity.z)*0.0001f*jetParams.rotSpeedToVelCoef;
				if(jetRotSpeed<0.1f){
					jetRotSpeed=0.1f;
				}
				
				// While the gun pans, cockpit view rotates directly from the offset, and other
				// views lerp toward a clamped rotation at the unreduced rate.
				if(gun && gun.isPanning){

					
					if(CarCam.viewModeCockpit){
						
						tf.Rotate(-scaledMousePosRelativeToCenter.y * jetRotSpeed*0.18f*Time.deltaTime, 0, 0);
						tf.Rotate(0, 0, -scaledMousePosRelativeToCenter.x * jetRotSpeed*0.12f*Time.deltaTime);
						
					}else{
						// Clamps raw quaternion components, not angles.
						rotation = new Quaternion(Mathf.Clamp(rotation.x, -0.3f, 0.2f), rotation.y, rotation.z, rotation.w);
						tf.localRotation = Quaternion.Lerp(tf.rotation, rotation, jetParams.jetRotSpeed*Time.deltaTime);
					}
				}else{
					tf.localRotation = Quaternion.Lerp(tf.rotation, rotation, jetRotSpeed*Time.deltaTime);
					
					if(bank!=0){
						
						// Bank rolls the jet around its forward axis and, by its absolute size,
						// also pitches it around its right axis.
						tf.RotateAround(tf.position, tf.forward, bank*jetParams.jetBankZCoef * jetRotSpeed);
						tf.RotateAround(tf.position, tf.right, -Mathf.Abs(bank*jetParams.jetBankXCoef * jetRotSpeed));
						
					}
				}
			}
			

			calculateJetForces();

		}
		
		// ********** check for offroad; apply offroad slow-down coef ****************** /
		isOffroad = false;
		int numWheelsOnGround=0;
		// isOffroad is set when any wheel reports onGround, and numWheelsOnGround counts those
		// wheels.
		if(superWheels!=null){
			foreach(SuperWheel s in superWheels){
				if(s.onGround){
					isOffroad = true;
					numWheelsOnGround++;
				}
			}
		}

		if(isOffroad && g.isSlowerOffroad){
			// The offroad slowdown is applied once per grounded wheel: with coef 0.9 and four
			// wheels, world x and z velocity are scaled by 0.9^4 ≈ 0.656 per step.
			for(int i=1;i<=numWheelsOnGround;i++){
				rb.velocity = new Vector3(rb.velocity.x*g.slowerOffroadCoef, rb.velocity.y, rb.velocity.z*g.slowerOffroadCoef);
			}
		}

		if(cJumpLock>0){
			cJumpLock-=1;
		}
		
		
		if(steer !=0)	{
			
			if(carType == CarType.Jet){
				
				if(wheelsOnGround>0){
	
					// Grounded jets need at least minSteerThrottle to steer, keeping its sign;
					// Mathf.Sign(0) is 1, so a zero throttle becomes +minSteerThrottle.
					if(Mathf.Abs(throttle) < minSteerThrottle){
						throttle = Mathf.Sign(throttle) * minSteerThrottle;
					}
					
					float torqueVal = steer * rb.mass * steerCoef;
					
					float nimbleness = 1;   // stability when turning while being a fast
					if(cOnWater>0){
						nimbleness *= waterFrict;
					}
					
					// Nimbleness falls with speed and in water; forward speed 500 with
					// rotSpeedToVelCoef 10 gives 1 - 0.5 = 0.5, with a floor of 0.1.
					nimbleness -= Mathf.Abs(relativeVelocity.z)*0.0001f*rotSpeedToVelCoef;
					if(nimbleness<0.1f){
						nimbleness=0.1f;
					}
					
					rb.AddRelativeTorque(0, torqueVal * nimbleness, 0);
					
				}else{
					rb.AddRelativeTorque(0, steer * rb.mass * steerCoef * 0.4f, 0);

				}
				// Turning jets get extra downforce in proportion to their local yaw rate.
				rb.AddForce(-tf.up * rb.mass * Mathf.Abs(tf.InverseTransformVector(rb.angularVelocity).y) *xtraDownForceOnSteer);
				

				
			}else{
				rb.AddRelativeTorque(0, steer* rb.mass*steerCoef, 0);

				// Cars get a downforce of 30000 per unit of world yaw rate, not scaled by mass.
				rb.AddForce(-tf.up * Mathf.Abs(rb.angularVelocity.y)*30000);
			}
			
		}else{
			Vector3 angularVelocity = rb.angularVelocity;
			// Without steering input, yaw spin decays by steerDampCoef per step (0.9 by default).
			angularVelocity.y *= steerDampCoef;
			rb.angularVelocity = angularVelocity;
		}
		
		//---------------------------------
		//---------  ADD PROPULSION
		if(carType == CarType.Jet && applyForces){
			if(throttle != 0){
				
				Vector3 vForce = tf.forward * rb.mass * throttle * throttleCoef;
				
				rb.AddForce(vForce);
			}
		}else{
			if(wheelsOnGround>0){
	
				// On the ground, throttle against the direction of motion cuts engineThrottle by
				// 10% and velocity by 5% per step, which acts as a brake.
				if(relativeVelocity.z>0 && engineThrottle<0){
					engineThrottle *= 0.9f;
					rb.velocity *= 0.95f;
				}else if(relativeVelocity.z<0 && engineThrottle>0){
					engineThrottle *= 0.9f;
					rb.velocity *= 0.95f;
				}
			}
			
			engineThrottle += throttle*throttleCoef;  // optimized so we dont have to store this as a separate var
			// Add, then decay by 3%: the steady state is 0.97/0.03 ≈ 32.3 × throttle ×
			// throttleCoef; this file only accumulates the value.
			engineThrottle *= 0.97f;
		}
		
		if(turboActive && applyForces){
			
			// Turbo adds turboThrottleCoef per step for non-jets, plus g.superTurboCoef during
			// super turbo.
			if(carType != CarType.Jet){
				engineThrottle += throttle*turboThrottleCoef;  // optimized so we dont have to store this as a separate var
				
				if(superTurboActive){
					
					engineThrottle += throttle*g.superTurboCoef;  // optimized so we dont have to store this as a separate var
				}
			}
			
			if(wheelsOnGround==0){
				// Airborne turbo pushes along forward, scaled by juice/50: a full tank doubles the
				// force, and a half tank gives the base force.
				Vector3 force = tf.forward * rb.mass * turboThrottleCoef * airborneThrottleCoef;
				force *= turboJuice/50;
				
				rb.AddForce(force);
			}
		}
		
		
		//------------ PUSH UPRIGHT IF FLIPPED ------------
		if(pushUprightIfFlipped){
			Quaternion tempRot = tf.rotation;

			if(!g.hasPlanet){
				
				// Only fully airborne vehicles are levelled: forward is flattened to horizontal,
				// and the rotation slerps 1% (airUprightSpringCoef 0.01) toward it each step.
				if( wheelsOnGround < 4){
					
					if(wheelsOnGround==0){ // airborne
						
						Vector3 pos = tf.position+tf.forward;
						pos.y = tf.position.y;
						
						tf.LookAt(pos, localPlanetUp);
						tf.rotation = Quaternion.Slerp (tempRot, tf.rotation, airUprightSpringCoef);
					}
				
				}
				
				if(maxForwardStiffness>0f){				
					// Forward stiffness drops with forward speed: max 1, speed 50 and ratio 0.01
					// give 0.5, clamped to 0–1; frictCurve is the stored struct copy.
					frictCurve.stiffness = Mathf.Clamp01(maxForwardStiffness - (relativeVelocity.z*forwardStiffnessVelRatio));
				}
			}
			
			
			
		}

		
		if(wheelsOnGround>0){
			
			Vector3 newVel = tf.InverseTransformVector(rb.velocity);
			
			// Lateral grip uses slip = wheelSlipCoef / local speed²: at 10 m/s with coef 1,
			// sideways velocity keeps 99%; below 1 m/s slip exceeds 1 and sideways velocity is
			// removed, as it is at zero speed, where the division gives infinity.
			float slip = wheelSlipCoef/newVel.sqrMagnitude;
			
			if(slip>1){
				slip = 1;
				newVel.x = 0;
			}else{
				newVel.x *= 1-slip;
			}
			
			rb.velocity = tf.TransformVector(newVel);
			
		}
	}
	
	// **********************************************************************
	void updateBoatGraphics(Vector3 relativeVelocity){
		if(g.water == null){
			return;
		}
		
		if(cOnWater>0){
			// A new wake segment appears after 4 to 6 units of travel, placed 0.2 above the water
			// surface with yaw only.
			if(Vector3.Distance(prevWakeSegPos, tf.position) > 3 + Random.Range(1.0f,3.0f)){
				GameObject wake = (GameObject)Instantiate(wakeSeg, tf.position, tf.rotation);
				wake.GetComponent<WakeSeg>().setParent(this);
				
				wake.transform.position = new Vector3(tf.position.x, g.water.transform.position.y+0.2f, tf.position.z);
				wake.transform.localEulerAngles = new Vector3(0, tf.localEulerAngles.y, 0);
				
				prevWakeSegPos = tf.position;
			}
		}
	}
	
	// **********************************************************************
	void calculateJetForces(){

		// Planets with zero playerFrict skip all jet aerodynamics.
		if(g.hasPlanet && g.planet.playerFrict==0){
			return;
		}

		if(!player.isClient && jetParams.isOnRunway){
			print(netID+" isOnRunway!");
		}
		
		// On the runway, vertical velocity is zeroed and nothing else is applied.
		if(jetParams.isOnRunway){
			rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
			return;
		}
		
		Vector3 localVelocity = tf.InverseTransformDirection(rb.velocity);
		
		float forward_x = Mathf.Max(0, localVelocity.z);
		
		float dot = 0;
		
		// When moving forward, velocity is pulled toward the nose by a lerp factor of alignment² ×
		// forward speed × aerodynamicEffect × deltaTime, so faster and better-aligned jets snap
		// harder; dot 1, speed 50, effect 0.02 and 0.02 s give 0.02.
		if(forward_x > 0){
			dot = Vector3.Dot (base.transform.forward, rb.velocity.normalized);
			dot *= dot;
			
			float aeff = jetParams.aerodynamicEffect;
			
			if(g.hasPlanet){
				aeff *= g.planet.playerFrict;
			}
			
			Vector3 newVel = Vector3.Lerp (rb.velocity, base.transform.forward * forward_x, dot * forward_x * aeff * Time.deltaTime);
			
			rb.velocity = newVel;
		}
		
		// Lift is forward speed along tf.forward, with extra world-up lift near the ground or
		// water, all scaled by jetLiftCoef.
		Vector3 upForce = localVelocity.z * tf.forward;
		
		
		if(wheelsOnGround>0 || cOnWater>0){
			upForce.y += localVelocity.z * jetParams.groundedLiftCoef;
		}

		if(g.hasPlanet){
			upForce *= g.planet.playerFrict;
		}
		
		rb.AddForce(upForce * jetParams.jetLiftCoef);
		
		// Above jetHeightLimit, a downward force proportional to the excess height and the mass
		// pushes the jet back.
		if(g.jetHeightLimit>0 && rb.position.y>g.jetHeightLimit){
			rb.AddForce(-Vector3.up*(rb.position.y-g.jetHeightLimit)*rb.mass);
		}
		
		Vector3 vel = rb.velocity;
		
		// Air friction scales x and z each step, and y only when gravity is off, so falls under
		// gravity are not damped.
		vel.x *= airFrict;
		if(!rb.useGravity){
			vel.y *= airFrict;
		}
		
		vel.z *= airFrict;
		
		rb.velocity = vel;
	}
}

} // Zalritor namespace
