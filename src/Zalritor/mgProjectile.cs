/*
 * Runs one projectile from launch to hit. fire sets the owner, team trail, speed and velocity, and
 * caches the enemy list. Update then lets a Rigidbody move the projectile or advances it by hand,
 * raycasting along a separate ray path every fourth frame. Water, a proximity check, a collision
 * or a ray hit leads to splash or impact; impact calls explode, which spawns the blast, applies
 * area damage and forces, hides renderers and schedules destruction. The alive and hasHit flags
 * keep these paths from running twice.
 */
using UnityEngine;
using System.Collections.Generic;
using Renvofen;

namespace Zalritor {
public class mgProjectile : MonoBehaviour {
	/// <summary>
	/// This value is also added to areaDmgDist to form the area damage radius in explode.
	/// </summary>
	public float explodeDistThresh;  // if 0, doesn't check for intersections
	public float areaDmgDist;
	public float damage = 4f;
	public int speed = 600;  // before the 40 force multiplier applied to the initial force
	public float life = 8;
	public GameObject hitBlastFX;
	public float hitBlastFXDur = 10f;
	public float hitBlastForce = 50000;
	public float hitBlastPlayerForceCoef = .1f;
	public float hitBlastRadius = 20f;
	public float hitBlastExtraDmg;
	public int impactForce = 200;
	public float impactArea = 10f;
	public float scaleDistHitArea = 2;
	
	public bool showTeamColorBlastOnHit = true;  // explode
	// fxs
	private GameObject bulletObj;
	private GameObject impactPrefab;
	public GameObject[] impactPrefabs;
	public GameObject damageBlast;
	public GameObject[] damageBlasts;
	public GameObject damageBlastBIG;  // if given enemy's health ends up <= 0
	public bool impactHoles = true;
	public List<GameObject> impactObjects = new List<GameObject>();
	
	[HideInInspector]
	public bool doDamage;  // depends if user, if your bot, if network-synced
	[HideInInspector]
	public Vector3 velocity;
	/// <summary>
	/// The ray path follows the camera's forward when fire raycasts from the camera, and the
	/// projectile's velocity otherwise.
	/// </summary>
	private Vector3 rayVelocity;
	
	private Vector3 newPos;
	private Vector3 newPosRay;
	/// <summary>
	/// This is the start of the next ray segment. It only advances after a raycast frame, so each
	/// cast covers all movement since the last one.
	/// </summary>
	private Vector3 prevRayEndPoint;
	private bool hasHit;
	private Game g;
	private LayerMask layerMask;
	
	private float rayUpdateDistance = 40f;
	
	[HideInInspector]
	public Transform tf;
	[HideInInspector]
	public Rigidbody rb;
	[HideInInspector]
	public PlayerEntity pentity;  // wep.player.curEntity
	[HideInInspector]
	public Player player;  // ibid.player
	[HideInInspector]
	public bool alive;
	bool forShowOnly = false;
   	
	private Player closestEnemy;
	/// <summary>
	/// Holds the smallest scaled enemy distance seen by checkArea. fire sets it to 999999, so the
	/// first in-range frame never counts as a hit.
	/// </summary>
	private float prevDist;
	/// <summary>
	/// These hold the direction, point and body of the latest ray hit. They are reset each
	/// non-rigidbody frame, and doImpactForce uses them to push only the body actually struck.
	/// </summary>
	private Vector3? impactDir = null;
	private Vector3? hitPoint = null;
	private Rigidbody hitRB;
	
	public GameObject fx_splash;
	public GameObject blueFX;
	public GameObject redFX;
	
	[HideInInspector]
	public PlayerEntity enemyTargetForShowOnly;
	List<Player> teamEnemies;
	int cFrame = 0;
	
	void Awake(){
		g = Game.s;
		tf = transform;
		rb = GetComponent<Rigidbody>();
	}
	
	void Start(){
		// Ray hits exclude the Ignore Raycast, TrackWall and Player layers and include every other
		// layer.
		int lmI = 1 << LayerMask.NameToLayer("Ignore Raycast");
		int lmT =  1 << LayerMask.NameToLayer("TrackWall");
		int lmP =  1 << LayerMask.NameToLayer("Player");
		this.layerMask = ~(lmI | lmT | lmP);
	}
	
	/// <summary>
	/// Stops both team trails at once, then hides their objects one second later through
	/// doRemoveFX.
	/// </summary>
	void removeFX(){
		blueFX.GetComponent<TrailRenderer>().enabled = false;
		redFX.GetComponent<TrailRenderer>().enabled = false;
		Invoke("doRemoveFX", 1);
	}
	
	void doRemoveFX(){
		if(blueFX){
			blueFX.SetActive(false);
			redFX.SetActive(false);
		}
	}
	
	public void fire(Player _player, GameObject bulletObj, bool raycastFromCamera = false){
		this.bulletObj = bulletObj;
		prevDist = 999999;
		Destroy(gameObject, life);  // destroy if doesn't hit for too long , e.g., if shoot in air
		
		if(_player == null){
			return;
		}
		player = _player;
		assignTeamName(player.teamName);
		pentity = player.curEntity;
		
		if( player.isBot ){
			showTeamColorBlastOnHit	= true;
			// Bot speed is scaled and rounded, so 600 with a coefficient of 0.8 gives 480.
			speed = Mathf.RoundToInt( (float)speed* pentity.botBrain.bulletVelocityCoef );
		}
		
		// For the local client, both trail lights are turned off when the average frame rate is
		// below 50.
		if(player.isClient){
			if( (player.isClient && Game.s.fpsAvg < 50) || (!player.isClient && Game.s.fpsAvg < 60) ){
				blueFX.GetComponent<Light>().enabled = false;
				redFX.GetComponent<Light>().enabled = false;
			}
		}
		
		velocity = (float)speed * tf.forward;
		// add the velocity from the source entity
		if(pentity != null && pentity.rb != null){
			// Keeps the firing direction but adds the length of the shooter's ClampY0 velocity.
			// For example, speed 600 plus 30 gives 630 along forward.
			float mag = velocity.magnitude + pentity.rb.velocity.ClampY0().magnitude;
			velocity = (velocity.normalized * mag);
		}
		
		newPos = tf.position;
		// The ray path starts at the camera or at the projectile; prevRayEndPoint starts at the
		// same point.
		if(raycastFromCamera){
			newPosRay = Camera.main.transform.position;
			rayVelocity = (float)speed * Camera.main.transform.forward;
		}
		else{
			newPosRay = newPos;
			rayVelocity = velocity;
		}
		prevRayEndPoint = newPosRay;
		
		if(rb != null){
			// Rigidbody projectiles receive this velocity times 40 as a single impulse.
			rb.AddForce(velocity * 40, ForceMode.Impulse);
		}
		
		alive = true;
		updateTeamEnemies();
	}
	
	public void assignTeamName(string teamName){
		if(blueFX == null){
			return; // for network calls where obj hasn't been instantiated yet, do nothing
		}
		if(teamName == "blue"){
			blueFX.SetActive(true);
		}
		else if(teamName == "red"){
			redFX.SetActive(true);
		}
	}
	
	/// <summary>
	/// Ends the projectile in water. It stops the trails, sets hasHit and clears alive so Update
	/// returns early, then spawns a splash just above the projectile.
	/// </summary>
	public void splash(){
		removeFX();
		hasHit = true;
		alive = false;
		GameObject.Instantiate(fx_splash, tf.position + Vector3.up *.05f, Quaternion.Euler(-90, 0, 0));
	}
	
	public void updateTeamEnemies(){
		teamEnemies = getTeamEnemies();
	}
	
	/// <summary>
	/// Distances are divided by the enemy's x scale and by scaleDistHitArea, then doubled for bots.
	/// With scale 1, scaleDistHitArea 2 and a distance of 10 units, a player counts as 5 and a bot
	/// as 10. The loop stops at the first enemy under explodeDistThresh, not the nearest one.
	/// </summary>
	public bool checkArea(){ 
	   // in area test, doesn't have to be that precise
		if(teamEnemies == null){
			updateTeamEnemies();
		}
		
		float dist;
		float minDist = 999999;
		foreach(Player ee in teamEnemies){
			if(ee != null && ee.tf != null && ee.isActive){
				dist = Vector3.Distance(tf.position, ee.tf.position);
				dist /= ee.tf.localScale.x;
				dist /= scaleDistHitArea;
				if(ee.isBot){
					dist *= 2f;
				}
				if( dist < explodeDistThresh ){
					if( dist <= minDist ){
						closestEnemy = ee;
						minDist = dist;
						break;
					}
				}
			}
		}
		// A hit is reported once the distance stops shrinking. closestEnemy is kept from earlier
		// frames, so a later frame with nobody in range leaves minDist at 999999 and also returns
		// true.
		if(closestEnemy != null){
			if( minDist >= prevDist){ // for hitting cars
				return true;
			}
			prevDist = minDist;
		}
		return false;
	}
	
	/// <summary>
	/// Uses a team prefab when asked and at least two exist. It digs a crater sized by damage and
	/// shakes the camera by 80 × damage over the squared camera distance, so damage 4 at 20 units
	/// gives 0.8. It then calls explode.
	/// </summary>
	public void impact(bool showTeamColorBlast = true){
		if(showTeamColorBlast && impactPrefabs.Length > 1){
			if( player.teamNameEnum == TeamName.Blue ){
				impactPrefab = impactPrefabs[0];
			}
			else
				impactPrefab = impactPrefabs[1];
		}
		if(impactPrefab){
			Destroy( Instantiate(impactPrefab, tf.position, tf.rotation), 2f);
		}
		// terraax crater
		if(TerraGen.s != null){
			TerraGen.s.digCrater(tf.position, damage* 0.1f, 0.5f);
		}
		// shake cam
		if(g.cam != null){
			g.cam.shakeCam(80* damage/ Vector3.SqrMagnitude(Camera.main.transform.position - tf.position));
		}
		
		explode();
	}
	
	void OnCollisionEnter(Collision collision){
		// Collisions with the Debri layer are ignored.
		if(!alive || collision.gameObject.layer == LayerMask.NameToLayer("Debri")){
			return;
		}
		impact();
	}
	
	public void explode(){
		// alive stops a second explosion from the collision, proximity or ray path.
		if(!alive || pentity == null){
			return;
		}
		alive = false;
		
		if(g == null || pentity == null){
			Destroy(gameObject);
			return; // hacky hack
		}
		
		if(hitBlastFX){
			GameObject hitBlast = Instantiate(hitBlastFX, tf.position, tf.rotation);
			hitBlast.GetComponent<Explosion>().init(hitBlastForce, hitBlastPlayerForceCoef,  hitBlastRadius, hitBlastExtraDmg, velocity);
			Destroy(hitBlast, hitBlastFXDur);
		}
		
		// The radius is the proximity threshold plus areaDmgDist, and both at zero skip area
		// damage.
		float dmgArea = explodeDistThresh + areaDmgDist;
		if(dmgArea > 0){
			doAreaDamage(dmgArea);
		}
		
		if(impactForce > 0){
			doImpactForce();
		}
		
		if(GetComponent<Renderer>()){
			GetComponent<Renderer>().enabled = false;
		}
		// Only the first child's renderer is hidden.
		if(tf.childCount > 0 && tf.GetChild(0).GetComponent<Renderer>() != null){
			tf.GetChild(0).GetComponent<Renderer>().enabled = false;
		}
		
		if(bulletObj){
			if(bulletObj.GetComponent<Renderer>()){
				bulletObj.GetComponent<Renderer>().enabled = false;
			}
			if(bulletObj.GetComponent<Rigidbody>()){
				bulletObj.GetComponent<Rigidbody>().isKinematic = true;
			}
			Destroy(bulletObj, 1.5f);
		}
		
		Destroy(gameObject, 2f);  // destroy after fxs are done playing
	}
	
	/// <summary>
	/// Needs a local client. It pushes the root Rigidbody of every collider within impactArea,
	/// except the client's own, then adds an impulse at the recorded ray hit point if Update set
	/// one.
	/// </summary>
	void doImpactForce(){
		if(g.client == null){
			return;
		}
		Collider[] hitColliders = Physics.OverlapSphere(tf.position, impactArea, Physics.AllLayers, QueryTriggerInteraction.Ignore );
		foreach(Collider c in hitColliders){
			if(! (c.transform.root == g.client.tf) ){
				Rigidbody rbH = c.transform.root.GetComponent<Rigidbody>();
				if(rbH){
					rbH.AddExplosionForce(impactForce, tf.position, impactArea, 1);
				}
			}
		}
		if(hitRB && impactDir.HasValue && hitPoint.HasValue){
			hitRB.AddForceAtPosition(impactDir.Value *impactForce, hitPoint.Value, ForceMode.Impulse);  // only true hits
		}
	}
	
	bool doAreaDamage(float dmgArea){
		bool isHit = false;
		if(teamEnemies != null){
			float dist;
			foreach(Player ee in teamEnemies){
				if(ee == null){
					continue;
				}
				if(ee.isActive){
					if(ee.drivingCar == null || ee.drivingCar.isActive) {
						// Non-bot players still inside spawn protection are skipped when their
						// entity allows it.
						if( ! (ee.curEntity.isSpawnProtectable && !ee.isBot && ee.secsSinceKilled < g.spawnProtectionSecs) ){
							dist = Vector3.Magnitude(tf.position - ee.tf.position);
							dist /= ee.tf.localScale.x;
							dist /= scaleDistHitArea;
							// Damage is negative and falls off as 1/(0.1 × dist). With damage 4
							// and no upgrade, scaled distance 20 gives -2, 5 gives -8, and 0 gives
							// the full -4.
							if( dist <= dmgArea ){
							   float dmgAtDist = 0f;
							   dmgAtDist = -(damage + pentity.damageUpgrade* g.damageUpgradeInfluence);
							   if(dist > 0){
									dmgAtDist /= (  dist * 0.1f);
							   }
							   if(dmgAtDist > 0){
									dmgAtDist = 0;  // don't do anythhing, no healing - maybe change
							   }
							   else{
									isHit = true;
									if(ee.drivingCar != null){
										ee.drivingCar.assignRecentHitInfo(tf.position - pentity.tf.position, velocity);
										// A car driver's car records the hit, and the damage is
										// scaled by the car's armor coefficient.
										dmgAtDist *= ee.drivingCar.armorCoef;  // weaken it rel to car armor
									}
							   }
							   bool isClientDamagedBySelf = false;
							   bool isBotDamagedBySelf = false;
							   // Only shots owned by the local client or a bot apply damage, and
							   // bot shots deal 1.8 times as much.
							   if(pentity.player != null && pentity.player.isClient){
									isClientDamagedBySelf = true;
							   }
							   else if(pentity.player.isBot){
								   isBotDamagedBySelf = true;
							   }
								if(isBotDamagedBySelf){
									dmgAtDist *= 1.8f;  // dmg coef for bot rel to client
								}
								
								if( (isClientDamagedBySelf || isBotDamagedBySelf) && dmgAtDist < 0 && !forShowOnly &&
								    ee.curEntity.health >0 ){
									// get relative pos, to see where the hit is coming from, for cockpit effect
									Vector3 relativePos = tf.position - ee.tf.position;
									
									causeDamage(player.curEntity, ee.curEntity, dmgAtDist, relativePos);
								}
							}
						}
					}
				}
			}
		}
		return isHit;
	}
	
	/// <summary>
	/// Damage is negative, and anything above -1, such as -0.4, becomes -1. A BIG blast is used
	/// when health would reach zero or less. Vehicle pickups go to the car manager and show no
	/// number; other targets go through the owner's doDamage, shown ×10 unless the target is the
	/// local client.
	/// </summary>
	public void causeDamage(PlayerEntity fromEntity, PlayerEntity damagedEntity, float _dmg, Vector3 relativePos){
		if(_dmg > -1){
			_dmg = -1;
		}
		if(damagedEntity.isSpawnProtectable && !damagedEntity.player.isBot && damagedEntity.player.secsSinceKilled < g.spawnProtectionSecs){
			g.inform("(Spawn Protected)");
			return;
		}
		if(damageBlast != null || damageBlasts.Length > 0){
			GameObject blast;
			if(damageBlastBIG != null && damagedEntity.health +_dmg <= 0){
				blast = Instantiate(damageBlastBIG, damagedEntity.tf.position, tf.rotation);
			}
			else if(damageBlasts.Length > 0) {
				int bInd = fromEntity.player.teamNameEnum == TeamName.Blue? 0: 1;
				blast = Instantiate(damageBlasts[bInd], tf.position, tf.rotation);
			}
			else
				blast = Instantiate(damageBlast, tf.position, tf.rotation);
			Destroy(blast, 2);
		}
		
		Vector3 damagedPos = damagedEntity.tf.position;
		float dmgResult = 0f;
		if(damagedEntity.isPickUp && damagedEntity.isVehicle){
			g.carManager.causeDamage(damagedEntity, _dmg);
		}
		else{
			dmgResult = player.doDamage(damagedEntity.player, _dmg, relativePos);
		}
		if( ! damagedEntity.player.isClient && dmgResult != 0){
			g.informDmg( Mathf.RoundToInt(dmgResult*10f), damagedPos, damagedEntity.rb.velocity);
		}
	}
	
	/// <summary>
	/// Collects players on other teams: the local client for bot shooters, then other players, then
	/// any bots not already listed, with ReferenceEquals preventing duplicates.
	/// </summary>
	List<Player> getTeamEnemies(){
		List<Player> teamEnemies = new List<Player>();
		if( player.isBot && g.client && g.client.teamNameEnum != player.teamNameEnum){
			teamEnemies.Add(g.client);
		}
		foreach(Player other in g.otherPlayers){
			if(other.teamNameEnum != player.teamNameEnum){
				teamEnemies.Add(other);
			}
		}
		foreach(Player bot in g.botManager.bots){
			if(bot.teamNameEnum != player.teamNameEnum && !teamEnemies.Exists(e => ReferenceEquals(e, bot))){  // bots are other players too
				teamEnemies.Add(bot);
			}
		}
		return teamEnemies;
	}
	
	void Update(){
		if(hasHit || !alive){
			return;
		}
		
		if(pentity == null){
			print ("DESTROY");
			Destroy(gameObject);
			return;
		}
		
		// Rigidbody projectiles are moved by physics. Other projectiles advance both themselves
		// and the ray path by their velocities each frame.
		if(rb){
			newPos = tf.position; // if terraax craterks it, changes tf.pos, has to catch up
		}
		else{
			newPos += velocity * Time.deltaTime;
			tf.position = newPos; // this wasn't being done by rb before - w/e
			newPosRay += rayVelocity * Time.deltaTime;
		}
		cFrame++;
		
		// Water is hit inside a planet's water radius, or below the wave height when within 10
		// units of ocean level, or otherwise below the flat water height.
		if(g.water && !pentity.insideUnderwaterTunnel){
			bool isHitWater = false;
			if(g.hasPlanet){
				isHitWater = (newPos - g.planet.tf.position).magnitude < g.planet.waterRadius;
			}
			else if(Ceto.Ocean.Instance && Mathf.Abs(tf.position.y - Ceto.Ocean.Instance.level) < 10){
				float waterH = Ceto.Ocean.Instance.QueryWaves(tf.position.x,tf.position.z);
				isHitWater = tf.position.y < waterH;
			}
			else{
				isHitWater = newPos.y < Game.s.waterY;
			}
			if(isHitWater){
				splash();
				return;
			}
		}

		if( explodeDistThresh > 0){
			if( checkArea() ){  // hit object detected by dist
				removeFX();
				impact( showTeamColorBlastOnHit);
			}
		}
		
		if(rb){
			return; // done for rigidbodies, not the raycasting ones
		}

		Vector3 curRayDir = newPosRay - prevRayEndPoint;
		float rayMag = curRayDir.magnitude;
		impactDir = null; hitPoint = null;
		hitRB = null;
		// Casts only every fourth frame and only after the ray path has moved at least one unit,
		// from prevRayEndPoint to the current ray position.
		if(cFrame%4==0 && rayMag >= 1){
			RaycastHit hit;
			if (Physics.Raycast( prevRayEndPoint, curRayDir.normalized, out hit, rayMag, layerMask.value)) {
				if(hit.collider.tag == "Water") {
					splash();
					return;
				}
				bool pass = false;
				Quaternion newRot = Quaternion.FromToRotation(Vector3.up, hit.normal);
				PlayerEntity ent = hit.transform.root.GetComponent<PlayerEntity>();
				Player itemPlayer = null;
				if(ent != null){
					itemPlayer = ent.player;
				}
				if(itemPlayer != null){
						if(  itemPlayer.isActive){
							pass = true;
						}
						else{
							pass = false; // don't do anything BUT create blast, if is a mine and small dur remains to explode
						} 
				}
				Collider itemHit = hit.collider;
				// Any tag starting with ForceField counts as a force field.
				bool isForceField = itemHit.tag.Length >= 10 && itemHit.tag.Substring(0,10) == "ForceField";
				
				// A hit on the shooter's own entity never passes, while an active player of any
				// team does.
				if(itemPlayer != null && itemPlayer == player ){
					if(Application.isEditor && pentity.gun.debugMode){
						print("HIT SELF!  " + hit.collider.name);
					}
					pass = false;  // only ur own, not teammates
				}
				else if(impactHoles){
					for(int i=0; i<impactObjects.Count; i++){
						GameObject impactObj = impactObjects[i];
						if(impactObj != null && hit.collider.tag == impactObj.name){
							pass = true;
							Instantiate(impactObj, hit.point + hit.normal *0.02f, newRot);
							break;
						}
					}
				}
				// Snaps the projectile to the hit point and records the data doImpactForce uses.
				if(pass){
					newPos = hit.point;  // fixes collider pivot point off center troble
					hasHit = true;
					impactDir = tf.forward;
					hitPoint = hit.point;
					hitRB = hit.rigidbody;
					tf.position = newPos;
					
					if(hitRB != null && hit.collider.tag == "Blood" && itemPlayer != null){
						itemPlayer.curEntity.bulletForce( impactDir.Value *impactForce, hit.point - hitRB.position,hit.collider);
					}
					if(itemPlayer == null){
						Building bt = hit.transform.GetComponentInParent<Building>();
						if(bt){
							bt.addHealth(-1);
						}
					}
					if(itemHit.tag == "Asteroid"){
						Asteroid ast = itemHit.gameObject.GetComponent<Asteroid>();
						if(ast){
							ast.doHit(damage);
						}
					}
					else if(itemHit.tag == "ExplosiveMine"){
						ExplosiveMine minet = itemHit.transform.root.GetComponent<ExplosiveMine>();	
						// Mines alive for 2 seconds or less are passed through: hasHit is cleared
						// and the ray segment moves on.
						if(minet.timeAlive > 2){
							minet.explode();
						}
						else{ // ignore it passes through
							hasHit = false;
							prevRayEndPoint = newPosRay;
							return;
						}
					}
					else if(isForceField){
						itemHit.gameObject.GetComponent<FadeShader>().setAlpha(0.5f);
					}
					removeFX();
					if(itemPlayer != null){
 						impact(showTeamColorBlastOnHit);
					}
					else{ // you hit the map 
						impact();
					}
					
					// Only a bot or the local client resolves what the hit does to players.
					if(player.isBot || (g.client && player == g.client) ){ // make client check register from its perspective regardless
						
						// Bot-on-bot hits skip this block.
						if(itemPlayer != null && (!player.isBot || !itemPlayer.isBot) ){  // bots should still pass through each other since there's 4 of them and 1 1v1 match has a low chance
								
         					if( itemPlayer.curEntity.isSpawnProtectable && itemPlayer.secsSinceKilled < g.spawnProtectionSecs ){ // player may be bot or client
								g.inform("(Spawn Protected)");
							}
							else if( itemPlayer.teamName == player.teamName ){
								
								if(itemPlayer.drivingCar != null && itemPlayer.drivingCar.isPickUp){ // shootable
								}
								else if(itemPlayer.curEntity.showTeammateProtected){
									g.inform("(TeamMate Protected)");
									g.informDmg(-999999, tf.position, Vector3.zero); // doesn't exist stop the decrease
								}
							}
							else if(hit.collider.tag == "Blood"){  // doDamage check in otherOwner
								// Blood hitboxes take damage only when the launcher set doDamage.
								if(doDamage)
									hit.collider.GetComponent<HitBox>().applyDamage(damage, this);
							}
						}
						else if(hit.collider.tag == "SoccerBall"){
							hit.transform.GetComponent<mgNetBall>().hit(this);
						}
					}
				}
			}
			prevRayEndPoint = newPosRay;
		}
	}
}

}
