/*
 * Drives one vehicle or character that a Player occupies, covering health, death, respawn,
 * freezing, upgrades and kill rewards. Awake caches components and hides the floating health bar,
 * and init finds the gameplay components once. insertPlayer then binds a Player and switches the
 * entity on, and initPos places it at a spawn point. Damage and healing go through addHealth. At
 * zero health it calls explode, which deactivates the entity and schedules revive. FixedUpdate
 * regenerates health and refreshes distance, altitude and planet data, while Update sizes the
 * health bars.
 */
using UnityEngine;

namespace Zalritor {
public class PlayerEntity : MonoBehaviour {
  /// <summary>
  /// Orbs spawned per point of xpEarnedForDeath in getXPEarnedForKill; 100 XP × 0.03 rounds to 3
  /// orbs.
  /// </summary>
  public float deathOrbCountCoef=0.03f;
  public int typeNum=1;
  protected Game g;
  public GameObject[] activateOnInitObjs;
  public GameObject[] deactivateOnDeathObjs;
  public GameObject deathOrbPrefab;
  public float baseShootDelay=0.13f;
  public bool isPickUp=false;
  public bool ignoreBulletForce=false;
  public bool isVehicle=false;
  public float shootingRangeAngle=180;
  public bool insideUnderwaterTunnel=false;
  bool _isTrackingPlayer = true;
  /// <summary>
  /// The setter needs g, so it should only run after Awake. When a client exists it also records
  /// the client's position, the current distance to it and the time, as the start of tracking.
  /// </summary>
  public bool isTrackingPlayer {
    get { return _isTrackingPlayer; }
    set { _isTrackingPlayer = value;
      if (g.client) {
        trackingPlayerStartPos = g.client.transform.position;
        trackingPlayerStartDist = (tf.position-g.client.tf.position).magnitude;
        startTrackingPlayerTime=Time.time;
      }
    }
  }
  public float trackingPlayerStartDist;
  public Vector3 trackingPlayerStartPos;
  public float startTrackingPlayerTime;
  public float rotSpeedToVelCoef=1f;
  
  public float distToPlayer;
  [HideInInspector]
  public float damageUpgrade=0f;
  [HideInInspector]
  public float gunRechargeUpgrade=0f;
  public bool isSpawnProtectable=true;
  public float altitude;
  [HeaderAttribute("Special Attributes")]
  public int xpEarnedForDeath=100;
  public float throttleCoef=2f;
  public float turboThrottleCoef=1.5f;
  public float armorCoef=1f;  // higher is stronger (0-2)
  public float turboJuiceBurnRate=30f;
  public float turboJuiceRechargeRate=5f;
  [HideInInspector]
  public Transform tf;
  [HideInInspector]
  public Rigidbody rb;
  [HideInInspector]
  public Player player;
  [HideInInspector]
  public mgGun gun;
  [HideInInspector]
  public Victim victim;
  [HideInInspector]
  public Flag targetFlag;
  [HideInInspector]
  public GameObject homeBase;
  [HideInInspector]
  public bool isBuilt; //if obj has been initialized
  [HideInInspector]
  public bool isInFront; //if visible in camera
  [HideInInspector]
  public float health=100;
  [HideInInspector]
  public bool isActive=true; //for movement
  [HideInInspector]
  public float distToCam=999999;
  [Space(10)]
  public Vector3 flagPos=new Vector3(0,2,2);
  [HideInInspector]
  public float curVelocityMag;
  [HideInInspector]
  public bool optimized=false;
  [HideInInspector]
  public HitInfo recentHitInfo;
  [HideInInspector]
  public Flag flagAttached;
  [HideInInspector]
  public Transform spawnTF;
  [HideInInspector]
  public Transform startposT;
  [HideInInspector]
  public Transform startTrans;
  [HideInInspector]
  public int netID;
  [HideInInspector]
  public InjuryCause recentDeathCause=InjuryCause.None;
  [HideInInspector]
  public int curPathNum=0;  // IMPORTANT:  0 based index (starts at 0)
  [HideInInspector]
  public int curLap=1;
  [HideInInspector]
  public int goalPathNum=5;
  [HideInInspector]
  public Collider[] colliders;
  [HideInInspector]
  public Vector3 localPlanetUp=Vector3.up;
  [HideInInspector]
  public float distToPlanet;
  [HideInInspector]
  public float distToPlanetSeaLevel;
  [HideInInspector]
  public int cPathsMetCurLap;
  protected Transform healthBarGreenTF;
  protected RadarSystem radar;
  protected bool inited;
  [HideInInspector]
  public Vector3 deathPos;
  public GameObject target;  //current target
  public Transform targetTF;  //current target
  [HideInInspector]
  public CarCam carCam;
  [HideInInspector]
  public BotBrain botBrain;
  protected RigAssembly rigAssembly;
  /// <summary>
  /// Describes the last projectile hit: its force direction, world hit point and the RigAssembly
  /// index of the collider that was struck.
  /// </summary>
  public struct ProjectileImpact {
    public Vector3 impactDir;
    public Vector3 hitPoint;
    public int rigAssemblyIndex;
    public ProjectileImpact(Vector3 impactDir, Vector3 hitPoint , int rigAssemblyID ) {
      this.impactDir = impactDir;
      this.hitPoint = hitPoint;
      this.rigAssemblyIndex = rigAssemblyID;
    }
  }
  public enum InjuryCause {
    None=0,
    Suicide=1,
    Projectile=2
  }
  /// <summary>
  /// Overwritten by each bulletForce call, so only the most recent hit is kept.
  /// </summary>
  protected ProjectileImpact lastImpact;

  /// <summary>
  /// Finds the HealthBar child, its HealthGreen child and its Healthbar scaleCoef, then hides every
  /// renderer under it. Without a HealthBar child, healthBarObj stays null and the floating bar
  /// logic in addHealth is skipped.
  /// </summary>
  void Awake(){
    g=Game.s;
    tf=this.transform;
    rb=GetComponent<Rigidbody>();
    radar=tf.GetComponentInChildren<RadarSystem>();
    rigAssembly=GetComponent<RigAssembly>();
    if (tf.Find("HealthBar")!=null) {
      healthBarObj=tf.Find("HealthBar").gameObject;
      healthBarGreenTF=healthBarObj.transform.Find("HealthGreen");
      healthBarScaleCoef=healthBarObj.GetComponent<Healthbar>().scaleCoef;
    }
    if (healthBarObj!=null) showChildren(healthBarObj.transform,false);
  }
  public float healthBarYPosCoef=-2f;
  public float healthBarMinSize=3;
  public float healthRegenRate=1;
  /// <summary>
  /// Caching the target's transform lets callers use targetTF without calling transform again. If a
  /// Victim exists, its squared distance to the new target is reset as well.
  /// </summary>
  public virtual void assignTarget(GameObject newTargetObj) {
    target=newTargetObj;
    if (target) {
      targetTF=target.transform;
      if (victim) {
        victim.sqrDistToHomeTarget=(tf.position-target.transform.position).sqrMagnitude;
      }
    }
    else targetTF=null;
  }
  /// <summary>
  /// The inited flag makes repeated calls do nothing. On a planet level the rigidbody is registered
  /// with the planet, and OnDestroy removes it again.
  /// </summary>
  public virtual void init(){
    if (inited) return;
    inited=true;
    g=Game.s;
    tf=this.transform;
    botBrain=GetComponent<BotBrain>();
    victim=GetComponent<Victim>();
    if (g.hasPlanet) g.planet.addRigidbody(rb);
    gun=this.gameObject.GetComponentInChildren<mgGun>();
    colliders=gameObject.GetComponentsInChildren<Collider>();
  }
  /// <summary>
  /// The Player and the entity point at each other, and the player is marked as not in a car. The
  /// local client gets the Player tag and physics layer; every other player gets Enemy. A remote
  /// human's CarCam is destroyed, the client's is initialised, and a bot's is left in place.
  /// </summary>
  public virtual void insertPlayer(Player _player) {
    player=_player;
    player.curEntity=this;
    player.drivingCar=null;
    player.isInCar=false;
    if (player.isClient) gameObject.tag="Player"; else gameObject.tag="Enemy";
    initLayers();
    carCam=GetComponent<CarCam>();
    if (carCam!=null) {
      if (player.isClient) carCam.init();
      else if (!player.isBot) Destroy(carCam);
    }
    if (gun!=null) gun.init();
    setActive(true);
  }
  
  public void assignRecentHitInfo(Vector3 pos,Vector3 vel) {
    recentHitInfo=new HitInfo(pos,vel);
  }
  /// <summary>
  /// Only colliders on Default (client) or Player (others) move to the other layer; colliders on
  /// any other layer keep theirs.
  /// </summary>
  private void initLayers() {
    foreach(Collider col in tf.GetComponentsInChildren<Collider>()) {
      if (player.isClient) {
        if (col.gameObject.layer == LayerMask.NameToLayer("Default"))
          col.gameObject.layer = LayerMask.NameToLayer("Player");
      } else {
        if (col.gameObject.layer == LayerMask.NameToLayer("Player"))
          col.gameObject.layer = LayerMask.NameToLayer("Default");
      }
    }
  }
  /// <summary>
  /// An explicit transform wins. Otherwise Arena mode uses spawnPos_ plus the team name, Race mode
  /// asks GameManagerRace, and other modes use spawnPos_.
  /// </summary>
  public void initPos(Transform assignSpawnTF=null){
    if (assignSpawnTF!=null) {
      spawnTF=assignSpawnTF;
    }
    else {
      if (Game.playMode==PlayMode.Arena) {
        // With no team spawn, a new transform is created. A bot is placed ahead of the client at
        // 20 units plus 3 for each Enemy-tagged object, and 10 units up; with 4 enemies that is 32
        // units ahead. A non-bot keeps its own position and rotation.
        if (GameObject.Find("spawnPos_"+player.teamName)==null) {
          spawnTF=new GameObject("spawnPos"+tf.name).transform;
          print("initPos:WARNING:  no spawnPos_"+player.teamName+" found!");
          if (player.isBot) {
            spawnTF.position=g.client.tf.position+g.client.tf.forward*(20+GameObject.FindGameObjectsWithTag("Enemy").Length*3)+Vector3.up*10;
            spawnTF.localRotation=g.client.tf.localRotation;
          } else {
            spawnTF.position=tf.position;
            spawnTF.localRotation=tf.localRotation;
          }
        } 
        else spawnTF=GameObject.Find("spawnPos_"+player.teamName).transform;
      }
      else if (Game.playMode==PlayMode.Race) spawnTF=GameManagerRace.s.getStartTF();
      else spawnTF=GameObject.Find("spawnPos_").transform;
    }
    tf.position=spawnTF.position;
    tf.rotation=spawnTF.rotation;
    // startTrans keeps a copy of the spawn pose taken after the move.
    startTrans=Game.dupTrans(tf);
    for(int a=0; a<activateOnInitObjs.Length; a++) activateOnInitObjs[a].SetActive(true);
  }

  /// <summary>
  /// Heals by the orb's amount. When the player is driving a car it also adds turbo and caps it at
  /// 100.
  /// </summary>
  public void suckOrb(Orb orb) {
    addHealth(orb.replenishHealth,InjuryCause.None);
    if (player.drivingCar) {
      player.drivingCar.turboJuice+=orb.replenishTurbo;
      CarDash.s.highlightTurbo();
      if (player.drivingCar.turboJuice>100) player.drivingCar.turboJuice=100;
    }
  }
  protected GameObject healthBarObj;
  protected float healthBarScaleCoef;
  protected float cShowHealth=0;
  /// <summary>
  /// Negative amounts damage and positive amounts heal. Nothing happens outside a play level, when
  /// healing at 100 or more, or when the entity is inactive, dead, a finished bot, or frozen.
  /// Health is not clamped, so healing from 95 by 10 gives 105. Damage to a non-client shows its
  /// floating bar for 3 seconds.
  /// </summary>
  public void addHealth(float amount,InjuryCause injuryCause=InjuryCause.None) {
    if (!g.isPlayLevel) return;
    if (amount>0 && health>=100) return;
    if (!isActive || health<=0 ||player.botIsFinished || player.cFreezeMode!=CFreezeMode.None) return;
    if (player.nametag!=null && player.isEnemy && amount<0) player.nametag.showEnemyTag();
    health+=amount;
    if (!player.isClient && healthBarObj!=null && amount<0) {
      cShowHealth=3f;
      showChildren(healthBarObj,true);
    }
    if (health<= 0) {
      cShowHealth=0;
      showChildren(healthBarObj,false);
      explode(injuryCause);
    }
  }
  /// <summary>
  /// Applies the difference as a delta through addHealth, so the same gates and death handling
  /// apply; setting 40 when health is 70 adds -30.
  /// </summary>
  public void updateHealth(float newHealth,InjuryCause injuryCause=InjuryCause.None) {
    if (newHealth!=health) {
      addHealth(newHealth-health,InjuryCause.None);
    }
  }
  public virtual void showDamageBlast(PlayerEntity fromEntity,Vector3 pos, int weaponNum=0) {}
  protected Vector3 rbDeathVel=Vector3.zero;
  /// <summary>
  /// The velocity and position are saved before setActive changes the rigidbody. Only an active
  /// entity schedules revive, so a second call while dead does not queue another respawn. A bot
  /// respawns after a suicide, or when BotManager still allows another spawn.
  /// </summary>
  protected virtual void explode(InjuryCause injuryCause) {
    recentDeathCause=injuryCause;
    rbDeathVel=rb.velocity; deathPos=rb.position;
    if (botBrain) botBrain.explode();
    else if (victim) victim.resetPos();
    if (isActive) {
      setActive(false);
      
      if (player.isBot && botBrain!=null) {  //bot check
        if (injuryCause==InjuryCause.Suicide) Invoke("revive",botBrain.respawnDelay);
        else if (BotManager.s.countEnemySpawn(player)) Invoke("revive",botBrain.respawnDelay);
        else print("revive:ABORT - ALL Bots have Spawned!");
      } else {
        Invoke("revive",Game.respawnDelay);
      }
    }
  }
  /// <summary>
  /// Toggles the player's activity, the root collider, kinematic state of this object's
  /// rigidbodies, the death-toggled objects and the client camera health bar. When deactivated, a
  /// non-client entity is parked 100 units below its team's base, as long as a red base exists.
  /// </summary>
  protected virtual void setActive(bool b) {
    isActive=b;
    player.isActive=b;
    if (this.tf.root.GetComponent<Collider>()!=null) this.tf.root.GetComponent<Collider>().enabled=b;
    if (!player.isClient && !isActive && g.baseRed!=null) {
      if (player.teamName=="red") tf.position=g.baseRed.transform.position+new Vector3(0,-100,0);
      else tf.position=g.baseBlue.transform.position+new Vector3(0,-100,0);
    }
    if (tf!=null) {
      Rigidbody[] rigs=tf.GetComponents<Rigidbody>();
      foreach(Rigidbody rig in rigs) rig.isKinematic=!b;
    }
    foreach (GameObject obj in deactivateOnDeathObjs) {
      if (obj!=null) obj.SetActive(b);
    }
    
    if (g.cam && player.isClient && g.cam.healthBar!=null) {
      g.cam.healthBar.SetActive(b);
    }
  }
  void OnDestroy() {
    if (g && g.hasPlanet) g.planet.removeRigidbody(rb);
  }
  
  /// <summary>
  /// Looks up the RigAssembly index of the hit collider, so that collider must belong to the
  /// assembly. The impulse is applied at the hit point, which adds spin as well as push.
  /// </summary>
  public void bulletForce(Vector3 impactDir, Vector3 hitPoint, Collider rigCollider) {
    int rigAssemID=rigAssembly.getID(rigCollider.transform);
    lastImpact=new ProjectileImpact(impactDir,hitPoint,rigAssemID);
    
    if (!ignoreBulletForce) rb.AddForceAtPosition(impactDir,hitPoint,ForceMode.Impulse);
  }
  /// <summary>
  /// Reactivates the entity before restoring health to 100, because addHealth ignores inactive
  /// entities. It then revives the player and the brain and, for the client, moves the camera back
  /// to the car.
  /// </summary>
  protected virtual void revive() {
    setActive(true);
    health=100f;
    addHealth(100,InjuryCause.None);
    if (healthBarObj!=null) showChildren(healthBarObj,false);
    player.revive();
    if (botBrain) botBrain.revive();
    if (player.isClient) carCam.moveCamToCar();
  }
  bool uAssigned=false;
  /// <summary>
  /// Runs once per entity; later calls only print a warning. Each upgrade array slot holds a level.
  /// Speed multiplies throttleCoef by 1 plus level times the influence. Shield lowers armorCoef
  /// with a floor of 0.4. Turbo adds 0.065 per level, so level 2 raises 1.5 to 1.63.
  /// </summary>
  public void assignUpgrades (int[] upgrades) {
    if (uAssigned) {
      print ("WARNING: upgrades are already Assigned!!!");
      return;
    }
    uAssigned=true;
    if (upgrades[Game.kSpeed]>0)  {
      throttleCoef*=1+(upgrades[Game.kSpeed]*g.speedUpgradeInfluence);
    }
    if (upgrades[Game.kGunDamage]>0) {
      damageUpgrade=upgrades[Game.kGunDamage];
    }
    if (upgrades[Game.kGunRecharge]>0) {
      gunRechargeUpgrade=upgrades[Game.kGunRecharge];
    }
    if (upgrades[Game.kShield]>0) {
      armorCoef-=g.armorUpgradeInfluence*upgrades[Game.kShield];
      if (armorCoef<0.4f) {
        print ("WARNING:  armorCoef<0.4  ABORT!!");
        armorCoef=0.4f;
      }
    }
    if (upgrades[Game.kShieldRecharge]>0) {
      healthRegenRate+=((upgrades[Game.kShieldRecharge])*g.armorRechargeUpgradeInfluence);
    }
    if (upgrades[Game.kTurbo]>0) {
      turboThrottleCoef+=upgrades[Game.kTurbo]*0.065f;
    }
    if (upgrades[Game.kTurboRecharge]>0) {
      turboJuiceRechargeRate+=upgrades[Game.kTurboRecharge]*g.turboRechargeInfluence;
    }
  }
  protected Vector3 freezeAngVel=Vector3.zero;
  protected Vector3 freezeVel=Vector3.zero;
  protected Vector3 freezePos=Vector3.zero;
  protected Quaternion freezeRot=Quaternion.identity;
  /// <summary>
  /// Saves velocities and pose so that FixedUpdate can pin the body in place and stopFreezeMode can
  /// restore its motion.
  /// </summary>
  public virtual void startFreezeMode() {
    freezeVel=rb.velocity;
    freezeAngVel=rb.angularVelocity;
    freezePos=tf.position;
    print ("------------------------- freezePos = "+freezePos);
    freezeRot=tf.localRotation;
    isActive=false;
    player.cFreezeMode=999999;
    if(gun) gun.reset();
    if(radar) radar.isVisible=false;
  }
  /// <summary>
  /// Restores the saved velocities. The position is not restored here, because FixedUpdate has held
  /// it at freezePos.
  /// </summary>
  public virtual void stopFreezeMode() {
    rb.velocity=freezeVel;
    rb.angularVelocity=freezeAngVel;
    isActive=true;
    player.cFreezeMode=CFreezeMode.None;
    if(radar) radar.isVisible=true;
  }
  /// <summary>
  /// Spawns the death orbs at deathPos, then builds the XP. With upgrades off, 100 base XP and one
  /// kill give 200. A victim killed 50 seconds after its last death halves that to 100, and a bot
  /// victim divides it by 4 to 25, before the global coefficient is applied.
  /// </summary>
  public int getXPEarnedForKill(PlayerEntity pentityKiller) {
    PlayerEntity entity=this;
    int XP=0;
    XP=entity.xpEarnedForDeath;
    for(int a=0; a<Mathf.RoundToInt(XP*deathOrbCountCoef); a++) Instantiate(deathOrbPrefab,deathPos,Quaternion.identity);
    if (Game.upgradesEnabled) {
      XP+=(entity.player.curLevel*4);
      int levelDiff=g.client.curLevel-entity.player.curLevel;
      if (levelDiff>0) XP-=levelDiff;  // bot is lower level, XP is less
      else if (levelDiff<0) XP+=-levelDiff*5;
    }
    // 100 XP per kill the victim won, clamped to 0 through 1000.
    int killStreak=(int)Mathf.Clamp(entity.player.killsWon*100,0,1000);
    XP+=killStreak;
    // If the client's enemy team has a flag carrier who is not the client, and this entity died
    // within 3000 units of that carrier, the bonus is (3000 minus distance) × 0.2 plus twice the
    // XP so far.
    if (Game.arenaMode==ArenaMode.CaptureTheFlag) {
      PlayerEntity flagger=g.getTeamFlagger(g.client.enemyTeamName);
      if (flagger!=null && !flagger.player.isClient) {
        float distToFlag=Vector3.Distance(entity.tf.position,flagger.tf.position);
        if(distToFlag<3000) {
          int assistBonus=Mathf.FloorToInt((3000-distToFlag)*.2f);
          assistBonus+=Mathf.FloorToInt(XP*2);
          if (pentityKiller.player.isClient) g.inform("Flagger Assist Bonus: +"+assistBonus+"XP");
          XP+=assistBonus;
        }
      }
    }
    // Victims killed again soon after respawning are worth less, scaled linearly by seconds since
    // the last death. The result is then raised to at least 10.
    if(XP>0 && entity.player.secsSinceKilled<100) XP=(int)(XP*(entity.player.secsSinceKilled*.01));
    if(XP<10) XP=10;
    if (entity.player.killedHoldingFlag) XP=Mathf.RoundToInt(XP*Game.xpEarnedForKillingFlagHolderCoef);

    // When the client did not make the kill, only the share of XP matching the client's damage
    // percentage is kept. A share of 10 or less gives 0.
    if(!pentityKiller.player.isClient) {
      int dmgFrac=Mathf.FloorToInt(XP*entity.player.dmgLocalPlayerCaused*0.01f);
      if(dmgFrac>XP) dmgFrac=XP;
      XP=dmgFrac;
      if(XP<=10) return 0;  // don't recognize tiny damaging hits
    }
    if(entity.player.isBot) XP=Mathf.RoundToInt(XP/4f);
    XP=Mathf.RoundToInt(XP*GameData.s.settings.earnXPcoef);
    return XP;
  }
  /// <summary>
  /// While frozen, velocities are zeroed and the pose is pinned each step. Otherwise health
  /// regenerates through addHealth by healthRegenRate per second.
  /// </summary>
  protected virtual void FixedUpdate () {
    if (player.cFreezeMode>CFreezeMode.None) {
      rb.velocity=Vector3.zero;
      rb.angularVelocity=Vector3.zero;
      tf.position=freezePos;
      tf.localRotation=freezeRot;
      return;
    }
    float dLife=healthRegenRate*Time.deltaTime;
    addHealth(dLife);
    if (Camera.main.transform.InverseTransformPoint(tf.position).z>0) isInFront=true; else isInFront=false;
    distToCam=Vector3.Distance(tf.position,Camera.main.transform.position);
    if (g.client==null) return;
    distToPlayer=0;
    if(!player.isClient) distToPlayer=Vector3.Distance(tf.position,g.client.tf.position);
    if (MapManager.s) {
      // The terrain height lookup runs only every 30th frame, so altitude can lag between samples.
      if ((Game.cframe%30==0 )) {
        TerrainManager tm=MapManager.s.getTerrainManagerAtWorldPos(tf.position);
        if (tm) altitude=tf.position.y - tm.getHeightAt(tf.position) ;
      }
    } else altitude=tf.position.y;
    // localPlanetUp points from the planet centre to the entity. Sea-level distance subtracts the
    // planet radius.
    if (g.hasPlanet) {
      localPlanetUp=tf.position-g.planet.tf.position;
      distToPlanet=(tf.position-g.planet.tf.position).magnitude;
      distToPlanetSeaLevel=distToPlanet-g.planet.radius;
      localPlanetUp.Normalize();
    }
    if (rb) curVelocityMag=rb.velocity.magnitude;
    // Remote human players that are behind the camera or far from it are marked optimized. Every
    // 40th frame the flag is cleared for them.
    if (!player.isBot && !player.isClient && (!isInFront || distToCam>500 || distToCam>g.fpsAvg*5) && Game.cframe%40!=0) { // optimize - makes no sense to calculate hits for armies out of sight
      optimized=true;
    } else optimized=false;
  }
  protected virtual void Update(){
    // The client's camera health bar has a z scale of health × 0.02, which is 2 at full health.
    if (player.isClient && CarCam.camHealthBarGreenTF!=null) {
      Vector3 scale=CarCam.camHealthBarGreenTF.localScale;
      scale.z=health*0.02f;
      CarCam.camHealthBarGreenTF.localScale=scale;
    }
    // The floating bar grows with camera distance: at 1000 units the size is healthBarMinSize plus
    // healthBarScaleCoef. The depth adds 0.5 / armorCoef. It hides when the countdown set by
    // addHealth runs out.
    if (cShowHealth>0) {
      float springA=health*0.02f;
      healthBarGreenTF.localScale=new Vector3(0.25f,0.25f,springA);
      
      float sizeCoef=Vector3.Distance(Camera.main.transform.position,tf.position)*0.001f;
      springA=healthBarMinSize+(sizeCoef*healthBarScaleCoef);
      Vector3 scale=new Vector3(springA,springA*0.7f,springA);
      scale.z+=(1/armorCoef)*0.5f;
      healthBarObj.transform.localScale=scale;
      healthBarObj.transform.position=player.tf.position+Vector3.up*(10+springA*healthBarYPosCoef);
      cShowHealth-=Time.deltaTime;
      if (cShowHealth<=0) {
        cShowHealth=0f;
        if(healthBarObj)showChildren(healthBarObj,false);
      }
    }
  }
  public void showChildren(GameObject obj,bool _bool) {
    //This method is being used due to multiple meshes in obj in order to show or hide the entire enemy when needed.
    if(obj==null) return;
    showChildren(obj.transform,_bool);
  }
  /// <summary>
  /// Toggles renderers on the object and on up to three levels of descendants; anything deeper
  /// keeps its state.
  /// </summary>
  public void showChildren(Transform obj,bool _bool) {
    if(obj==null) return;
    if (obj.GetComponent<Renderer>()) obj.GetComponent<Renderer>().enabled=_bool;
    for (int a=0; a<obj.transform.childCount; a++) {
      Transform child=obj.transform.GetChild(a);
      if (child.GetComponent<Renderer>()) child.GetComponent<Renderer>().enabled=_bool;
      for (int b=0; b<child.transform.childCount; b++) {
        Transform child2=child.transform.GetChild(b);
        if (child2.GetComponent<Renderer>()) child2.GetComponent<Renderer>().enabled=_bool;
        for (int c=0; c<child2.transform.childCount; c++) {
          Transform child3=child2.transform.GetChild(c);
          if (child3.GetComponent<Renderer>()) child3.GetComponent<Renderer>().enabled=_bool;
        }
      }
    }
  }
  [HideInInspector]
  public bool showTeammateProtected=true;
}
}
