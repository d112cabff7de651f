/*
 * Drives a physics-based character that wanders between home entrances, runs to its savior and
 * rides in the savior car's passenger hold zone. Awake gives it its own Player, registers that
 * with its PlayerEntity and starts slowUpdate every half second; slowUpdate picks targets while
 * FixedUpdate moves the Rigidbody by hopping toward the target or a short collision detour.
 * Boarding goes jumpTowardHoldZone, then FixedUpdate pulls the victim in until its jump energy
 * runs out, then enterHoldZone; jumpOutOfHoldZone reverses this. While carried the body is
 * kinematic and LateUpdate pins it to the hold zone, and the static oneVictimJumpingTowardHoldZone
 * lets FixedUpdate start a boarding jump only while no other victim holds it.
 */
using UnityEngine;

using Zalritor;



public class Victim : MonoBehaviour, IPassenger{

	/// <summary>
	/// Shared counter across all victims; Awake increments it before copying, so the first victim
	/// gets id 2.
	/// </summary>
	public static int cID = 1;

	/// <summary>
	/// Gates the diagnostic prints and db calls below.
	/// </summary>
	private bool dbMode = false;



	public AudioClip[] ouchClips;



	/// <summary>
	/// Forward force factor; Awake lowers it by id % 10.
	/// </summary>
	public float speed = 10;

	/// <summary>
	/// Degrees between facing and target direction beyond which the victim turns while moving and
	/// may bounce.
	/// </summary>
	public float jumpAngToTarget = 10;

	/// <summary>
	/// Seconds a collision detour point stays in force; within twice this a new detour keeps the
	/// previous side.
	/// </summary>
	public float tempTargetDur = 5;

	/// <summary>
	/// Falling below this height makes slowUpdate call resetPos rather than remove the victim.
	/// </summary>
	public float autoKillAtYpos = -10;



	[HideInInspector]

	public Transform tf;

	[HideInInspector]

	public Rigidbody rb;



	private PlayerEntity curEntity;

	public string nickname = "Victim";

	[HideInInspector]

	public bool isGettingAbducted = false;

	[HideInInspector]

	public bool isEscaping = false;

	private bool intendingEscape = false;

	[HideInInspector]

	public float sqrDistToHomeTarget = 999;

	[HideInInspector]

	public Player attacker;

	[HideInInspector]

	public Player savior;

	[HideInInspector]

	public Building homeBuilding;



	/// <summary>
	/// These -999 starts put the 5 s, 8 s and 2 s waits measured from them already in the past.
	/// </summary>
	private float timeEnteredHoldZone = -999;

	private float timeExitedHoldZone = -999;

	private float timeJumpTowardHoldZone = -999;



	private int id;



	private Player player;

	private bool runningToSavior = false;



	/// <summary>
	/// FixedUpdate step counter; drives the every-tenth-step ground sampling and the
	/// every-other-step locomotion.
	/// </summary>
	private int cFrame = 0;

	private float timeOfLastBounce = 0;



	private bool onGround = false;

	private bool headingTowardGoal = false;

	private bool withinGoal = false;



	private bool inHoldZone = false;

	private Transform holdZoneTF;

	private Vector3 enteredHoldZonePos = Vector3.zero;

	private float prevSqrDistToHoldZone = 0;



	private AudioSource audioSrc;



	private bool physicsActive = true;



	/// <summary>
	/// Counts consecutive airborne walking steps to ramp the extra gravity.
	/// </summary>
	private int cFramesOffGround = 0;



	/// <summary>
	/// Set to 100 when a jump starts and drained by 4 per physics step; dropping below 0 boards the
	/// hold zone.
	/// </summary>
	private float jumpTowardHoldZoneEnergy = 0;

	/// <summary>
	/// Infinity until measured, so the savior never looks nearer than the home target at first.
	/// </summary>
	private float sqrDistToSavior = Mathf.Infinity;

	/// <summary>
	/// Only one victim may be mid-jump toward a savior's hold zone at a time; a new jump starts only
	/// while this is null. Escape leaps take it only when it is free.
	/// </summary>
	private static Victim oneVictimJumpingTowardHoldZone;



	private Vector3? tempTargetPos = null;

	private float startTempTargetTime = 0;

	/// <summary>
	/// Static, so ouch sounds from all victims share one 0.2 s gap.
	/// </summary>
	private static float lastOuchClipTime = 0;



	/// <summary>
	/// Step of the last sampled collision stay; FixedUpdate clears onGround once cFrame moves past
	/// it.
	/// </summary>
	private int collisionStayFrame = 0;



	private Vector3 prevTempTurnDir;



	public void Awake(){

		tf = transform;

		rb = GetComponent<Rigidbody>();

		// Caps spin at 1 radian per second so impacts do not tumble the victim.
		rb.maxAngularVelocity = 1;

		curEntity = GetComponent<PlayerEntity>();
		audioSrc = GetComponent<AudioSource>();
		curEntity.init();



		// The added Player lets the victim sit in a car's passenger list like any player.
		player = gameObject.AddComponent<Player>();

		cID++;
		id = cID;

		player.init(false, cID, cID, 1, true);

		player.nickname = nickname + " " +  cID;

		curEntity.insertPlayer(player);

		// A new empty object saved at the starting pose serves as the entity's spawn point.
		curEntity.spawnTF = new GameObject().transform;

		curEntity.spawnTF.position = curEntity.tf.position;

		curEntity.spawnTF.rotation = curEntity.tf.rotation;



		// Each victim is slower by its id's last digit: speed 10 with id 4 or 14 gives 6.
		speed -= id % 10;
		// In soccer games even ids chase the object named SoccerBall and odd ids the first object
		// tagged Player.
		if(Game.s.isSoccerGame){

			if(id % 2 == 0){

				curEntity.assignTarget(GameObject.Find("SoccerBall"));

			}else{
				curEntity.assignTarget(GameObject.FindGameObjectWithTag("Player"));
			}

		}

		gameObject.tag = "Victim";

		
		// slowUpdate starts at once and repeats every 0.5 s for target choice.
		InvokeRepeating("slowUpdate", 0, 0.5f);
	}

	/// <summary>
	/// Runs after every Awake, so the client exists and the victim joins the client's team.
	/// </summary>
	void Start(){

		player.assignTeam(Game.s.client.teamName, false);



		// Falls back to the local client unless assignSavior ran before Start.
		if(savior == null){


			savior = Game.s.client;


		}
	}

	void OnDestroy(){
		StopAllCoroutines();
	}

	/// <summary>
	/// Resetting the three times to -999 lets the new savior's jump and run waits pass at once.
	/// </summary>
	public void assignSavior(Player newSavior){
		savior = newSavior;
		print(id + " new savior=" + savior.nickname);
		timeExitedHoldZone = -999;
		timeEnteredHoldZone = -999;
		timeJumpTowardHoldZone = -999;
	}


	public void assignAttacker(Player _attacker){
		attacker = _attacker;
	}

	/// <summary>
	/// Half-second brain: picks between home entrances, the savior or leaving the car, and returns
	/// early once escaping.
	/// </summary>
	private void slowUpdate(){

		if(isEscaping){
			return;
		}

		if(savior){
			sqrDistToSavior = (tf.position - savior.tf.position).sqrMagnitude;
		}


		// Home distance is refreshed only while the target is not the savior, so it keeps its last
		// home value while running to the savior.
		if(curEntity.targetTF != savior.tf){

			updateSqrDistToHome();

		}

		if(inHoldZone){

			// After riding about 95 units (9000 squared) from the boarding point, if the nearest
			// home is over 100 units from that point yet within 50 of the victim, it leaps out.
			if( (enteredHoldZonePos - tf.position).sqrMagnitude > 9000  &&  GameManagerDefend.s.victimHomes.Count > 0){

				Building b = Building.getClosestBuilding(tf.position, GameManagerDefend.s.victimHomes.ToArray());

				if(  (b.tf.position - enteredHoldZonePos).sqrMagnitude > 10000  ){
					if((b.tf.position - tf.position).sqrMagnitude < 2500){

						print("JUMP TOWARD NEW BARN!");

						jumpOutOfHoldZone();

					}

				}


			}

		}else if(runningToSavior){

			// A client savior over 150 units away is abandoned for the nearest home.
			if(savior.isClient && sqrDistToSavior > 150*150  &&  GameManagerDefend.s.victimHomes.Count > 0){
				if(dbMode){ print(id + " give up on Client savior"); }
				findNewHome();

			}

		}else{

			GameObject newTarget = null;
			if(withinGoal || headingTowardGoal){

				// Random.value above 0.98 is about a 2% chance per half second to leave the goal
				// for another entrance.
				if(UnityEngine.Random.value > 0.98f){
					newTarget = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position);
					headingTowardGoal = false;
					withinGoal = false;
				}

			}else if(!headingTowardGoal){

				// Within about 6.3 units (40 squared) of the target, the next entrance is chosen.
				if(sqrDistToHomeTarget < 40){
					newTarget = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position, true);

				}

			}

			// Reassigns only on a real change, recording the entrance's Building as home.
			if(newTarget != null && newTarget != curEntity.target){
				homeBuilding = newTarget.GetComponentInParent<Building>();
				curEntity.assignTarget( newTarget );
			}


			if(curEntity.target){
				if(curEntity.target.name == "Goal"){
					headingTowardGoal = true;
				}else{
					headingTowardGoal = false;
				}
			}

		}

		if(runningToSavior == false){
			if(Time.time - timeExitedHoldZone > 5){
				// After 5 s out of the car, runs to the savior if it is nearer than the home
				// target or within about 31.6 units (1000 squared), provided its health exceeds
				// 20.
				if(sqrDistToHomeTarget > sqrDistToSavior || sqrDistToSavior < 1000){
					if(savior.curEntity.health > 20){
						runToSavior();
					}
				}
			}
		}

		// Victims that fall off the world are dropped 50 units above the client by resetPos.
		if(tf.position.y < autoKillAtYpos){
			resetPos();
		}

	}

	public void resetPos(){
		tf.position = Game.s.client.tf.position + Vector3.up * 50;
	}

	private void updateSqrDistToHome(){
		
		if(curEntity.targetTF){
			sqrDistToHomeTarget = (tf.position - curEntity.targetTF.transform.position).sqrMagnitude;
		}else{
			// No target counts as 0, which triggers the under-40 entrance pick and the under-30
			// damping.
			sqrDistToHomeTarget = 0;
		}

	}

	public void findNewHome(){

		// Ignored once an escape has begun, so no target change interrupts it.
		if(isEscaping || intendingEscape){
			return;
		}
		runningToSavior = false;
		headingTowardGoal = false;
		withinGoal = false;
		GameObject newTarget = null;

		if(GameManagerDefend.s.victimHomes.Count > 0){

			newTarget = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position, true);


			// No entrance found, or a 20% roll while the savior is within 100 units, sends the
			// victim to the savior if its health exceeds 10.
			if(newTarget == null || (UnityEngine.Random.value > 0.8f  && (tf.position - savior.tf.position).sqrMagnitude < 100*100)){
				if(savior.curEntity.health > 10){
					runToSavior();
				}
			}else if(newTarget != null){

				if(dbMode){ print(id + " target=" + newTarget.name); }
				curEntity.assignTarget( newTarget );
				headingTowardGoal = true;

			}

		}else{
			// With no homes registered the victim always runs to the savior, without the health
			// check.
			runToSavior();

		}

	}

	/// <summary>
	/// Targeting the savior's transform also switches slowUpdate to its savior branch and widens
	/// the stopping distance to 80 squared.
	/// </summary>
	private void runToSavior(){

		if(isEscaping || intendingEscape){
			return;
		}

		if(dbMode){ print(id + " runToSavior: " + savior.gameObject); }
		runningToSavior = true;
		curEntity.assignTarget( savior.tf.gameObject );

	}

	void OnTriggerEnter(Collider other){

		if(other.name == "Goal"){
			withinGoal = true;

		}

	}

	void OnTriggerExit(Collider other){

		// Exits while kinematic are ignored, so withinGoal survives being carried.
		if(!physicsActive){
			return;
		}

		if(other.name == "Goal"){
			withinGoal = false;

		}

	}

	void OnCollisionStay(UnityEngine.Collision collision){

		// Ground contact is sampled only on every tenth FixedUpdate count; Ground, Collider_Road
		// and Player layers count as ground.
		if(cFrame % 10 == 0){

			collisionStayFrame = cFrame;

			onGround = false;
			int layer = collision.collider.gameObject.layer;
			if(layer == LayerMask.NameToLayer("Ground") || layer == LayerMask.NameToLayer("Collider_Road") || layer == LayerMask.NameToLayer("Player") ){

				onGround = true;
			}

		}


	}


	void OnCollisionEnter(UnityEngine.Collision collision){

		// Escaping victims neither cry out nor detour.
		if(intendingEscape || isEscaping){
			return;
		}

		Vector3 v =collision.relativeVelocity;
		// Relative speed above about 70.7 (5000 squared) plays an ouch.
		if(v.sqrMagnitude  > 5000){

			sayOuch();
		}

		int layer = collision.collider.gameObject.layer;
		if(layer == LayerMask.NameToLayer("Ground") || layer == LayerMask.NameToLayer("Collider_Road") || layer == LayerMask.NameToLayer("Player") ){

			onGround = true;
		}else{

			// Hitting anything that is not ground sets a detour point 20 units to one side for
			// tempTargetDur seconds.
			Vector3 detourDir = -tf.right;

			if(curEntity.targetTF){
				Vector3 localTargetPos = tf.InverseTransformPoint(curEntity.targetTF.position);
				if(dbMode){ db.cube(curEntity.targetTF.position, 3); }
				if(Time.time - startTempTargetTime < tempTargetDur*2){
					detourDir = (prevTempTurnDir == Vector3.right)? tf.right: -tf.right;
				}else{
					// Positive local x puts the target on the right: local (3, 0, 4) gives atan2
					// about 0.64 rad, so the detour goes right.
					if(Mathf.Atan2(localTargetPos.x, localTargetPos.z) / Mathf.PI > 0){
						prevTempTurnDir = Vector3.right;
						detourDir = tf.right;
					}else{
						prevTempTurnDir -= Vector3.right;
						detourDir = -tf.right;
					}
				}
			}

			tempTargetPos = tf.position + detourDir * 20;
			if(dbMode){ db.cube((Vector3)tempTargetPos, 1.02f);}
			startTempTargetTime = Time.time;

		}



	}

	void OnCollisionExit(UnityEngine.Collision collision){

		if(!physicsActive){
			return;
		}

		int layer = collision.collider.gameObject.layer;
		if(layer == LayerMask.NameToLayer("Ground") || layer == LayerMask.NameToLayer("Collider_Road")){

			onGround = false;

		}

	}


	/// <summary>
	/// Inactive makes the body kinematic; reactivation can restore collision detection after a
	/// delay.
	/// </summary>
	private void setPhysicsActive(bool _bool, float detectCollisionsDelay=0){

		print(id + " setPhysicsActive: " + _bool + "   detectCollisionsDelay=" + detectCollisionsDelay);

		physicsActive = _bool;

		rb.isKinematic = !physicsActive;

		// Cancelling first keeps an earlier pending re-enable from firing after a later
		// deactivation.
		CancelInvoke("delayedCollisionsActivate");

		if(_bool && detectCollisionsDelay > 0){
			
			Invoke("delayedCollisionsActivate", detectCollisionsDelay);


		}else{

			rb.detectCollisions = physicsActive;

		}

	}

	private void delayedCollisionsActivate(){
		rb.detectCollisions = true;
	}

	public void startGettingAbducted(){
		isGettingAbducted = true;
		sayOuch();
	}

	public void stopGettingAbducted(){
		isGettingAbducted = false;
	}

	private void sayOuch(){

		// Needs at least one clip in ouchClips; Random.Range with ints never returns
		// ouchClips.Length.
		if(Time.time - lastOuchClipTime < 0.2f){ return; }
		audioSrc.PlayOneShot( ouchClips[Random.Range(0, ouchClips.Length)] );
		audioSrc.pitch = Random.Range (0.8f, 1.6f);
		lastOuchClipTime = Time.time;
	}

	/// <summary>
	/// Frees the jump slot if this victim held it.
	/// </summary>
	public void abducted(){
		if(oneVictimJumpingTowardHoldZone == this){
			oneVictimJumpingTowardHoldZone = null;
		}
	}

	public void enterEscapeZone(bool doRemoveFromList=true){
		print("enterEscapeZone: intendingEscape!");
		// Only the local client's victims can escape. The victim is handed to the nearest escape
		// vehicle's player and leaps with full energy, taking the single jump slot if it is free.
		if(savior != Game.s.client || isEscaping || intendingEscape){
			return;
		}

		// Leaves the current savior's car before the escape vehicle's player becomes savior.
		jumpOutOfHoldZone(doRemoveFromList);
		mgCar c = GameManagerDefend.s.getEscapeVehicleNearest(tf.position);
		assignSavior( c.player );
		intendingEscape = true;
		if(oneVictimJumpingTowardHoldZone == null){ oneVictimJumpingTowardHoldZone = this; }
		// Kinematic with collisions off, so FixedUpdate's jump branch moves it by position and
		// force toward the escape vehicle.
		setPhysicsActive(false);
		jumpTowardHoldZoneEnergy = 100;

	}

	public void enterHoldZone(Transform _holdZoneTF){
		// The victim's jump slot is freed even when the car is full and entry is refused.
		if(oneVictimJumpingTowardHoldZone == this){ oneVictimJumpingTowardHoldZone = null; print("oneVictimJumpingTowardHoldZone=null"); }

		// A full car refuses entry and clears holdZoneTF, so FixedUpdate's walking resumes.
		if(savior.drivingCar.passengers.Count == savior.drivingCar.maxPassengers){

			print(id + " cannot enter hold zone because there is already max passengers in savior vehicle!");
			holdZoneTF = null;
			return;
		}
		// Registered as passenger before flags change so car capacity counts this victim.
		savior.drivingCar.addPassenger(player);

		holdZoneTF = _holdZoneTF;

		inHoldZone = true;
		timeEnteredHoldZone = Time.time;

		// Boarding point used by slowUpdate's ride-distance check.
		enteredHoldZonePos = tf.position;

		//if hero, inform text
		if(savior.isClient){

			// For the client's first rescue the hint is shown and the method returns before the
			// escape-vehicle check.
			if(GameManagerDefend.s.numVictimsRescued == 0){
				Game.s.informBottom("Get to the Airport!", 10);
				return;
			}

		}

		// Boarding an escape vehicle rewards the driver's botBrain and freezes the victim as
		// escaping, which stops slowUpdate.
		if(savior.drivingCar.isEscapeVehicle){

			GameManagerDefend.s.rewardRescue( savior.curEntity.botBrain );
			isEscaping = true;
			setPhysicsActive(false);

		}


	}

	/// <summary>
	/// Needs a target transform; claims the jump slot, launches diagonally up toward the target
	/// with an impulse of 25 times mass, and disables collisions.
	/// </summary>
	public void jumpTowardHoldZone(){
		oneVictimJumpingTowardHoldZone = this;
		timeJumpTowardHoldZone = Time.time;
		runningToSavior = false;

		Vector3 targetDir = (curEntity.targetTF.position - tf.position).normalized;

		rb.AddForce(  (targetDir + Vector3.up) * rb.mass * 25, ForceMode.Impulse);

		rb.detectCollisions = false;
		jumpTowardHoldZoneEnergy = 100;

	}

	public void jumpOutOfHoldZone(bool doRemoveFromList=true){
		print(player.nickname + " jumpOutOfHoldZone");
		// doRemoveFromList false skips removal from the savior car's passenger list.
		if(doRemoveFromList && savior.drivingCar.passengers.Contains(player)){
				savior.drivingCar.removePassenger(player);
			}

		if(oneVictimJumpingTowardHoldZone == this){
			oneVictimJumpingTowardHoldZone = null;
		}

		// Starts the 8 s wait before another auto jump and the 5 s wait before running to the
		// savior.
		timeExitedHoldZone = Time.time;

		holdZoneTF = null;

		inHoldZone = false;
		onGround = false;
		runningToSavior = false;

		// Physics returns at once but collisions only after 0.1 s.
		setPhysicsActive(true, 0.1f);

		curEntity.assignTarget(null);

		// The victim inherits the car's velocity plus a small forward and upward hop.
		rb.velocity = savior.drivingCar.rb.velocity;
		rb.AddForce(( tf.forward + Vector3.up ) * rb.mass * 2 , ForceMode.Impulse);

		Game.s.informBottom("", 0.1f);

	}

	private void FixedUpdate(){

		cFrame++;

		// Carrying and jump steering only run while the savior is active; otherwise the victim
		// walks.
		if(savior.isActive){


			if(inHoldZone || (this == oneVictimJumpingTowardHoldZone) || intendingEscape){

				if(inHoldZone){

					if(physicsActive){
						setPhysicsActive(false);
					}

					// A savior below 10 health makes the passenger bail out.
					if(savior.curEntity.health < 10){
						jumpOutOfHoldZone();
						return;
					}

					//teleport.. and match car rotation
					Quaternion prevRot = tf.localRotation;
					tf.rotation = holdZoneTF.root.rotation;
					if(savior.isClient){
						// The client's car seats the victim turned 180 degrees.
						tf.Rotate(0, 180, 0);
					}
					// Energy is 0 after boarding, so each step turns 25% toward the car's heading.
					tf.rotation = Quaternion.Slerp(prevRot, tf.localRotation, 0.25f / (jumpTowardHoldZoneEnergy+1));

				}else if(this == oneVictimJumpingTowardHoldZone || intendingEscape){

					// From 100 this reaches 0 on the 25th step and boards on the 26th.
					jumpTowardHoldZoneEnergy -= 4;

					if(jumpTowardHoldZoneEnergy < 0){
						jumpTowardHoldZoneEnergy = 0;

						enterHoldZone(savior.drivingCar.passengerHoldZone);

						return;

					}else{

						sqrDistToSavior = (tf.position - savior.tf.position).sqrMagnitude;
						float sqrDistToPassengerHold = (savior.drivingCar.passengerHoldZone.position - tf.position).sqrMagnitude;

						// From the 6th step (energy 76) a growing distance to the hold zone zeroes
						// energy so the next step boards.
						if(jumpTowardHoldZoneEnergy < 80 && sqrDistToPassengerHold > prevSqrDistToHoldZone){
							jumpTowardHoldZoneEnergy = 0;
						}
						
						prevSqrDistToHoldZone = sqrDistToPassengerHold;



						// A client savior over 10 units away (100 squared) ends the jump once
						// energy is under 50.
						if(savior.isClient && jumpTowardHoldZoneEnergy < 50 && sqrDistToSavior > 100){
							print("Too far from savior.. so jumping giving up");
							jumpOutOfHoldZone();
							return;
						}
						Vector3 lookAtHoldZone = savior.drivingCar.passengerHoldZone.position+Vector3.up*2 - tf.position;


						Vector3 forceVec = (lookAtHoldZone + lookAtHoldZone.normalized)*rb.mass * (jumpTowardHoldZoneEnergy+1);

						// In FixedUpdate deltaTime is the fixed step; at 0.02 s an escape pulls 8%
						// of the gap per step, a normal jump 1%.
						float div = (intendingEscape)? Time.deltaTime*4f: Time.deltaTime/2f;
						rb.AddForce( forceVec * div * 10);

						// Bleeds 4% of velocity per step to keep the pull from overshooting.
						rb.velocity *= 0.96f;

						tf.position = Vector3.Lerp(tf.position, savior.drivingCar.passengerHoldZone.position+Vector3.up, div);

						Quaternion prevRot = tf.rotation;
						tf.LookAt(savior.drivingCar.passengerHoldZone.position);
						tf.rotation = Quaternion.Lerp(prevRot, tf.rotation, Time.deltaTime*3);
					}
				}



				// Carried or jumping victims skip all walking below.
				return;
			}
		}


		if(!curEntity.targetTF){

			if(dbMode){ print(id + " no more targetTF, so findNewHome()"); }
			findNewHome();

			return;

		}

		if(isGettingAbducted){
			return;
		}

		// Walking runs on every other step, with odd and even ids on alternate steps.
		if((cFrame + id) % 2 == 0){
			return;
		}

		// Auto jump into the client's car: slot free, on ground, within about 17.3 units (300
		// squared), room in the car, and past the 8 s and 2 s waits.
		if( savior.isClient 
		    && oneVictimJumpingTowardHoldZone == null 
		    && savior.isActive 
		    && onGround 
		    && sqrDistToSavior < 300 
		    && savior.drivingCar.passengers.Count < savior.drivingCar.maxPassengers 
		    && (Time.time - timeExitedHoldZone > 8)
		    && (Time.time - timeJumpTowardHoldZone > 2)
		    ){

			jumpTowardHoldZone();

		}

		// Stands still inside the goal it was heading for.
		if(withinGoal && headingTowardGoal){
			return;
		}

		Vector3 gotoPosition = curEntity.targetTF.transform.position;

		// A detour point overrides the target for tempTargetDur seconds, then is cleared.
		if(tempTargetPos != null){
			if(Time.time - startTempTargetTime < tempTargetDur){
				gotoPosition =(Vector3)tempTargetPos;
				if(dbMode){ db.lineFollow(9, tf.position, (Vector3)tempTargetPos, 0.1f, ""); }
			}else{
				tempTargetPos = null;
			}
		}

		Vector3 lookAtPos = gotoPosition - tf.position;

		float rotAngleDiff = Vector3.Angle(lookAtPos.normalized, tf.forward);

		bool liftPhase = (rotAngleDiff > jumpAngToTarget);

		// Turns only around the vertical axis toward the target at its own height; the turn rate
		// scales with speed, so a resting victim barely turns.
		if(!onGround || rotAngleDiff > jumpAngToTarget){
			
			Quaternion pastRot = tf.localRotation;

			Vector3 hackLookTo = gotoPosition;
			hackLookTo.y = tf.position.y;

			tf.LookAt( hackLookTo );

			tf.rotation = Quaternion.Slerp(pastRot, tf.localRotation, Time.deltaTime * 0.4f * rb.velocity.magnitude);

		}
	
		if(onGround ){


			cFramesOffGround = 0;

			float sqDist = (tf.position-gotoPosition).sqrMagnitude;

			// Stops about 8.9 units from the savior, about 5.9 from other targets.
			float minSqDist = (runningToSavior)? 80: 35;

			if(sqDist > minSqDist){

			liftPhase = true;

				// Thrust scales with squared distance: 40 units gives 1600 times 0.0005, or 0.8;
				// the factor is 0.5 under about 31.6 units and 1.5 beyond about 54.8.
				rb.AddRelativeForce(0, 0, rb.mass*speed * Mathf.Clamp(sqDist * 0.0005f, 0.5f, 1.5f));

			}else{
			liftPhase = false;

			}

			//added force.. leap up!
			if(liftPhase){

				// Bounces when misaligned after 0.5 s, or when 20/(speed squared + 1) seconds have
				// passed: 20 s at rest, about 1.2 s at speed 4.
				if(    ( rotAngleDiff > jumpAngToTarget && (Time.time - timeOfLastBounce > 0.5f)  )   || ( Time.time - timeOfLastBounce > 20 / (rb.velocity.sqrMagnitude+1))    ){

					timeOfLastBounce = Time.time;

					rb.AddForce(Vector3.up * rb.mass * 8, ForceMode.Impulse);

					if(Time.time - startTempTargetTime < tempTargetDur){
						// During a detour the bounce also pushes back in proportion to the
						// misalignment.
						rb.AddForce(-tf.forward * rb.mass * rotAngleDiff*0.1f, ForceMode.Impulse);
					}

				}

			}

		}else{
			cFramesOffGround++;
			// Extra gravity grows as 0.2 times steps squared, reaching the 80 cap at step 20.
			float cGravForce = cFramesOffGround*cFramesOffGround*0.2f;
			if(cGravForce > 80) cGravForce = 80;
			rb.AddForce(0, -rb.mass * cGravForce, 0);

		}

		if(sqrDistToHomeTarget < 30 || headingTowardGoal){
			// Near the target or heading for the goal, horizontal speed loses 3% per step.
			rb.velocity = new Vector3(rb.velocity.x * 0.97f, rb.velocity.y, rb.velocity.z * 0.97f);
		}

		// Ground status persists only through the step of the last collision stay sample.
		if(cFrame > collisionStayFrame){
			onGround = false;
		}

	}

	/// <summary>
	/// Runs after the physics step, pinning a kinematic passenger 1 unit above the hold zone along
	/// the car root's up axis.
	/// </summary>
	void LateUpdate(){
		if(tf && inHoldZone && !physicsActive){
			tf.position = holdZoneTF.position + holdZoneTF.root.up * 1;
		}

	}

}
