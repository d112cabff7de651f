/*
 * Flies a UFO bot: the BotBrain picks intent and target, and fixStep turns them into yaw, thrust,
 * shooting, headlight aim and victim abduction on the mgCar rigidbody. A separate gravity-free
 * rigidbody dummy serves as the aim point. It follows the client while the car tracks the player,
 * and otherwise drifts toward random points from updateTrackPos. An abduction starts in
 * detectVictim or startAbductingVictim and runs through fixStep. It ends when abductVictim hands
 * the victim to GameManagerDefend or stopAbductingVictim gives up, and both endings turn off the
 * beam and set a new intent.
 */
using UnityEngine;

namespace Zalritor {
  [RequireComponent(typeof(BotBrain))]
  [RequireComponent(typeof(mgCar))]
  public class UFO : MonoBehaviour {

    public GameObject orbyPrefab;
    public AudioSource engineAudio;
    public float minAltitude = 50;
    public float abductSpeed = 1;
    public GameObject trackPlayerDummyPrefab;
    public GameObject beamObj;
    public GameObject headlightObj;
    public GameObject abductBeamBurst;

    public bool useHeadlight = true;
    public Material headlightMatPrefab; // we dynamically create a material from this
    public MeshRenderer headlightConeRenderer;
    Material headlightMat;
    float headlightEmissionBrightness = 1f;
    Color headlightEmissionClr;
    Light headlight;

    /// <summary>
    /// Chooses between volumetric light components and plain mesh cones for both the beam and the
    /// headlight; the headlight easing in fixStep differs by mode.
    /// </summary>
    bool useVolumetricLights = true;

    public float trackPlayerDummySpeed = 3;
    public float trackPlayerDummyFrict = 0.9f;
    GameObject trackPlayerDummy;
    bool isShootingBuilding;
    Rigidbody trackPlayerDummyRB;
    [HideInInspector]
    public Victim abductingVictim;

    /// <summary>
    /// Shared counter; each UFO takes the current value as its id, starting at 0.
    /// </summary>
    public static int cID;
    int id;
    [HideInInspector]
    public Transform tf;
    Game g;
    BotBrain botBrain;
    [HideInInspector]
    public mgCar car;

    Vector3 trackPos;
    /// <summary>
    /// Start time of the current abduction, from which fixStep measures its 5 s limit.
    /// </summary>
    float timeStartedAbductingVictim;

    void Start() {
      id = cID++;
      tf = transform;
      g = Game.s;
      botBrain = GetComponent<BotBrain>();
      car = GetComponent<mgCar>();
      car.isTrackingPlayer = false;
      car.isSpawnProtectable = false;

      trackPlayerDummy = Instantiate(trackPlayerDummyPrefab) as GameObject;
      trackPlayerDummyRB = trackPlayerDummy.GetComponent<Rigidbody>();
      // The dummy only marks a point to aim at, so it ignores gravity and hits nothing.
      trackPlayerDummyRB.useGravity = false;
      trackPlayerDummyRB.detectCollisions = false;
      trackPlayerDummyRB.position = tf.forward * 10;
      trackPlayerDummyRB.name = "Track Player Dummy " + id;
      beamObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;
      beamObj.transform.Find("BeamCone").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;

      setBeam(false);

      if (useHeadlight) {
        headlight = headlightObj.GetComponent<Light>();
        // A per-UFO copy, so changing its emission does not alter the shared asset.
        headlightMat = Instantiate(headlightMatPrefab) as Material;
        headlightConeRenderer.sharedMaterial = headlightMat;
        // Base emission colour, later scaled by headlightEmissionBrightness.
        headlightEmissionClr = headlightMat.GetColor("_EmissionColor");
        headlightObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;
        headlightObj.transform.Find("BeamCone-Headlight").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;
      } else {
        if(headlightObj)Destroy(headlightObj);
      }
    }

    void updateTrackPos() {
      // Near the target building, the aim point hops every 10 frames within a spread of 50;
      // elsewhere it hops every 80 frames within 500 of the UFO. Each hop happens with an 80%
      // chance.
      if (botBrain.withinTargetMagnetRange) {
        if (botBrain.cFrame % 10 == 0 && Random.value > 0.2f) {
          trackPos = botBrain.targetBuilding.tf.position + mgExtensions.rnd(new Vector3(), 50f);
        }
      } else {
        if (botBrain.cFrame % 80 == 0 && Random.value > 0.2f) {
          trackPos = (tf.position + mgExtensions.rnd(new Vector3(), 500f)).ClampY0();
        }
      }
    }

    public void notifyIncreasedAnger(float newAnger, Player enemy) {
      // Anger above 5 makes the UFO drop a victim it is pulling in.
      if (newAnger > 5 && abductingVictim) {
        stopAbductingVictim();
      }
      if (enemy.isClient) {
        detectPlayer(true);
      }
    }

    public void detectPlayer(bool _bool) {
      // Kinematic while tracking, because fixStep then sets the dummy's position directly instead
      // of pushing it.
      trackPlayerDummyRB.isKinematic = _bool;
      car.isTrackingPlayer = _bool;
      if (_bool) {      
        botBrain.intendTargetClient();
        setBeam(false);
      }
    }

    public void detectVictim(Victim newVictim) {
      // A victim is ignored while the UFO is angry, already abducting, or near its target
      // building.
      if (botBrain.anger > 5f)
        return;
      if (abductingVictim)
        return;
      if (botBrain.withinTargetMagnetRange)
        return;
      startAbductingVictim(newVictim);
    }

    public void startAbductingVictim(Victim victim) {
      timeStartedAbductingVictim = Time.time;
      abductingVictim = victim;
      abductingVictim.startGettingAbducted();
      setBeam(true);
    }
    public void stopAbductingVictim() {
      abductingVictim.stopGettingAbducted();
      setBeam(false);
      abductingVictim = null;
      // After giving up, the brain switches to attacking victim homes.
      botBrain.intendAttackVictimHomes();
    }

    public void setBeam(bool active) {
      beamObj.SetActive(active);
    }

    public void fixStep() {
      // Offsetting by id spreads the spawns over frames: id 1 spawns when cFrame is 237, 477 and
      // so on.
      if (orbyPrefab && (botBrain.cFrame + botBrain.id * 3) % 240 == 0) {
        Instantiate(orbyPrefab, tf.position, Quaternion.identity);
      }

      // Tracking ends once the UFO is calm (anger at most 1), the player is farther away than when
      // tracking began, and more than 10 s have passed.
      if (car.isTrackingPlayer && botBrain.anger <= 1 && car.trackingPlayerStartDist < car.distToPlayer && Time.time - car.startTrackingPlayerTime > 10f) {
        detectPlayer(false);
      }

      Vector3 targetPos = botBrain.botTargetPos;
      // Over the target homes, the UFO cuts its throttle and turns to face the client.
      if (botBrain.intent == BotBrain.Intention.AttackVictimHomes && botBrain.withinTargetMagnetRange) {
        car.throttle = 0;
        targetPos = g.client.curEntity.tf.position;
      }

      // Levelling the target height makes LookAt turn only about the vertical; the Slerp from the
      // saved rotation then eases the turn at a rate of deltaTime*3.
      targetPos.y = tf.position.y;
      Quaternion origLocalRot = tf.localRotation;
      tf.LookAt(targetPos);
      tf.localRotation = Quaternion.Slerp(origLocalRot, tf.localRotation, Time.deltaTime * 3);
      
      if (car.throttle != 0) {
        float minDistToTargetMult = (botBrain.intent == BotBrain.Intention.AttackVictims) ? 2f : 0.5f;
        // Thrust grows with distance: 100 units gives 1 and 400 or more gives 4, with a floor of 2
        // while chasing victims and 0.5 otherwise.
        float distToTargetMult = Mathf.Clamp(botBrain.distToTarget * 0.01f, minDistToTargetMult, 4f);
        Vector3 addVel = tf.forward * car.throttle * car.throttleCoef * botBrain.speedCoef * distToTargetMult;
        
        // Below minAltitude the UFO climbs by the shortfall, e.g. 10 up at altitude 40 with a
        // minimum of 50; above it, the UFO eases toward the target's height.
        if (car.altitude < minAltitude) {
          addVel += Vector3.up * (minAltitude - car.altitude);
        } else {
          addVel += Vector3.up * (botBrain.botTargetPos.y - tf.position.y); // for directing UFO toward target Y but not constraining it
        }

        // Multiplying by mass makes the push act as an acceleration, independent of the car's
        // mass.
        car.rb.AddForce(addVel * car.rb.mass);
      }

      if (!car.isTrackingPlayer && botBrain.withinTargetMagnetRange) {
        isShootingBuilding = true;
      } else {
        isShootingBuilding = false;
      }
      // Shots come every shootBuildingFreq frames with a 70% chance, aimed at the dummy, which
      // wanders near the building.
      if (isShootingBuilding && botBrain.cFrame % botBrain.shootBuildingFreq == 0 && Random.value > 0.3f) {
        car.gun.aimPos = trackPlayerDummyRB.position;
        car.gun.shoot();
      }

      // trackingPlayer dummy
      if(car.isTrackingPlayer)
        trackPos = g.client.tf.position;
      else
        updateTrackPos();
      
      Vector3 dif = (trackPos) - trackPlayerDummyRB.position;
      Vector3 dirVec = dif.normalized * trackPlayerDummySpeed;    
      // While tracking, the dummy eases toward the client. Otherwise it is pushed, slowed by
      // trackPlayerDummyFrict each step, and snapped straight to trackPos when it is more than
      // about 70.7 units away (5000 squared).
      if (car.isTrackingPlayer) {
        trackPlayerDummyRB.position = Vector3.Lerp(trackPlayerDummyRB.position, trackPos, Time.deltaTime * 2);
      } else {
        trackPlayerDummyRB.AddForce(dirVec);
        trackPlayerDummyRB.velocity *= trackPlayerDummyFrict;
        if (dif.sqrMagnitude > 5000f) {
          trackPlayerDummyRB.position = trackPos;
        }
      }

      // headlight
      if (useHeadlight) {
        // The headlight always points at the dummy, so it lights the player while tracking and
        // wanders otherwise.
        headlightObj.transform.LookAt(trackPlayerDummyRB.position);
        float distToPlayer = Vector3.Distance(tf.position, trackPlayerDummyRB.position);
        if (useVolumetricLights) {
          if (car.isTrackingPlayer) {
            // Farther aim points give a brighter, narrower cone: at 100 units, tracking aims for
            // intensity 3 and 6 degrees; otherwise it aims for 5 and 12 degrees with slower
            // easing.
            headlight.intensity = Mathf.Lerp(headlight.intensity, distToPlayer * 0.03f, Time.deltaTime * 2);
            headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 600f / distToPlayer, Time.deltaTime * 2f);
          } else {            
            headlight.intensity = Mathf.Lerp(headlight.intensity, distToPlayer * 0.05f, Time.deltaTime / 2);
            headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 1200f / distToPlayer, Time.deltaTime / 2f);
          }
        } else {
          if (car.isTrackingPlayer) {
            // Without volumetric lights, the cone fades out while tracking and fades back in
            // otherwise.
            headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 0f, Time.deltaTime * 2);
          } else {
            headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 1f, Time.deltaTime / 2);
          }
          headlightMat.SetColor("_EmissionColor", headlightEmissionClr * headlightEmissionBrightness);
          float headlightConeScale = 12f;
          // The cone's depth follows the distance: at 240 units its z scale is 10.
          Vector3 headlightObjScale = new Vector3(headlightEmissionBrightness, headlightEmissionBrightness, distToPlayer / headlightConeScale / 2f);
          headlightObj.transform.localScale = headlightObjScale;
        }
      }

      // a cow within range of the beam
      if (botBrain.intent == BotBrain.Intention.AttackVictims && botBrain.attackVictim && (botBrain.attackVictim.tf.position - tf.position).sqrMagnitude < 10000f) detectVictim(botBrain.attackVictim);

      // abducting!
      if (abductingVictim) {
        // An abduction starts when the victim comes within 100 units (10000 squared) while
        // attacking victims; once started, it gives up after 5 s.
        if (Time.time - timeStartedAbductingVictim > 5f) {
          stopAbductingVictim();
          return;
        }
        // The abduction completes when the victim is within 10 units.
        if ((tf.position - abductingVictim.tf.position).sqrMagnitude < 100f) {
          abductVictim();
          return;
        }

        // The UFO brakes while the victim, damped by 0.97 each step, is pulled toward it with a
        // force scaled by the victim's mass and abductSpeed.
        car.rb.velocity *= 0.8f;
        Vector3 victimAttractForce = ((tf.position - abductingVictim.rb.position).normalized) * abductingVictim.rb.mass * Time.deltaTime * 1000f * abductSpeed;
        abductingVictim.rb.AddForce(victimAttractForce);
        abductingVictim.rb.velocity *= 0.97f;
       }

    }
    void abductVictim() {
      // The reference is cleared right after the hand-over, so later steps stop pulling.
      GameManagerDefend.s.abductVictim(abductingVictim, this);
      abductingVictim = null;
      // Turned off first so the burst goes through activation again even if it is still on.
      if (abductBeamBurst.GetActive()) abductBeamBurst.SetActive(false);
      abductBeamBurst.SetActive(true);
      setBeam(false);

      // The next intent is the homes when near the target building, and a new victim otherwise.
      if (botBrain.withinTargetMagnetRange) {
        botBrain.intendAttackVictimHomes();
      } else {
        botBrain.intendTargetVictim();
      }
    }

    /// <summary>
    /// Only the engine sound is switched here.
    /// </summary>
    public void explode() {
      engineAudio.enabled = false;
    }
    public void revive() {
      engineAudio.enabled = true;
    }
  }
}
