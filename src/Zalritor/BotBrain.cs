/*
 * Drives one AI-controlled vehicle (a ground car, a jet, or a UFO) by turning goals into throttle
 * and steer values on its mgCar. Start caches components and layer masks, and removes the
 * component from cars that are not bots. fixStepBot does all per-step work and returns early while
 * g or tf is still null, so it depends on Start having run. Each step it picks botTargetPos from
 * the current Intention (and IntentMode when attacking the client), reshapes it for obstacles,
 * nearby bots and altitude, then converts it to an angle that sets throttle and steer. The intend*
 * methods, decideIntent and the runway triggers are the only places that change the intention, and
 * tempOffsetTargetPos carries evasion state from one step to the next.
 */
using UnityEngine;



namespace Zalritor
{
    // This class is the controlling process for each individual bot.
    // each bot has one instance.
    public class BotBrain : MonoBehaviour
    {
        /// <summary>
        /// The bot's high-level goal, which fixStepBot branches on to choose botTargetPos; when it
        /// is None on a non-race bot, decideIntent runs at the next step, and FlyStraight has no
        /// branch of its own, so the previous target is kept.
        /// </summary>
        public enum Intention : int { None = 0, CaptureFlag, AttackClient, AttackVictimHomes, AttackVictims, Kamikaze, WaitForPassenger, FlyAway, FlyStraight };
        /// <summary>
        /// Sub-state read only while the intent is AttackClient: GetInFront and ShootAt switch back
        /// and forth by distance, health and which side of the client the bot is on, and
        /// ReturnToBase is entered in capture-the-flag when the bot strays too far from home.
        /// </summary>
        public enum IntentMode : int { None = 0, GetInFront, ShootAt, ReturnToBase };
        /// <summary>
        /// Set by intendFlyAway to a point 10000 units along the escape spawn's forward and 100
        /// units up, and used as the target while the intent is FlyAway.
        /// </summary>
        public Vector3 flyAwayGoalPos;

        /// <summary>
        /// Evasion offset built from raycasts, kept across steps, shrunk each step by dampRate
        /// percent and added to botTargetPos; its length also sets collisionPanic.
        /// </summary>
        private Vector3 tempOffsetTargetPos = new Vector3();
        /// <summary>
        /// Race bots only: horizontal velocity is multiplied by one minus this each step, so 0
        /// leaves it unchanged and 0.1 removes a tenth per step.
        /// </summary>
        [Range(0, 1)] public float extraBotFriction = 0f;
        /// <summary>
        /// Compared as a squared value with squared distances to other bots; a bot nearer than this
        /// pushes the target away.
        /// </summary>
        public float minDistToOtherBots = 1000f;
        public float evadeOtherBotsRate = 1f;
        /// <summary>
        /// Fraction of the vertical gap between the client and the target that is written into the
        /// offset's y during calm flight.
        /// </summary>
        public float getUnderClientRate = 0.05f;
        public float respawnDelay = 2f;
        /// <summary>
        /// Applied after the 0.8 to 1.2 clamp on race throttle, so it can take throttleCoef outside
        /// that range.
        /// </summary>
        public float speedCoef = 1f;
        /// <summary>
        /// angleToTarget runs from -1 to 1, so steer ranges over plus or minus this value before
        /// any damping.
        /// </summary>
        public float steerCoef = 4f;
        /// <summary>
        /// Scales steer damping when attacking a client from in front: with 0.005, a target 100
        /// units away gives 0.01 + 0.5 = 0.51 of full steer, and 198 units or more gives full
        /// steer.
        /// </summary>
        public float distSteerCoef = 0.005f;
        /// <summary>
        /// Throttle loses |angle| times this times 0.1, so with 1.2 a target directly behind (angle
        /// 1) cuts 0.12.
        /// </summary>
        public float slowOnTurnsCoef = 1.2f;
        public float getInFrontMinDist = 5f;
        [Range(0.1f, 1f)] public float minThrottleOnTurns = 0.25f;
        public float jetLiftNoseOnTurnsCoef = 1f;
        /// <summary>
        /// Degrees the nose is rotated down about the local x axis every step while gravity is on.
        /// </summary>
        public float jetTiltAgainstGravX = 0.15f;
        /// <summary>
        /// Per-second rate at which the target's height moves from the bot's own height toward the
        /// goal height, so climbs and dives are spread out.
        /// </summary>
        public float dogfightLerpYrate = 2f;
        public int shootBuildingFreq = 10;
        public int shootPlayerFreq = 20;
        public float badAim = 10f;
        public float bulletVelocityCoef = 0.5f;
        /// <summary>
        /// raycastDelay is the seconds between forward raycasts when calm, scanDist is both the ray
        /// length and the scale in the evasion formulas, and collisionRaycastPanic times offset
        /// length times 0.001 gives collisionPanic.
        /// </summary>
        public float raycastDelay = 1f, scanDist = 1000f, collisionRaycastPanic = 5;
        public float evadeSpeedH = 1f, evadeSpeedV =1;
        /// <summary>
        /// Percent removed from the evasion offset per step; 1 multiplies it by 0.99.
        /// </summary>
        public float dampRate = 1f;
        /// <summary>
        /// Anger above this multiplies steer when attacking a client from in front.
        /// </summary>
        public float minAnger;

        /// <summary>
        /// Set only by intendTargetClient; while positive, anger is overwritten with it every step,
        /// and it stops a healthy Defend-mode bot from dropping its attack on the client.
        /// </summary>
        private float permaAnger = 0;                                       //maintain anger above the set value
        /// <summary>
        /// Computed in Start as 1.25 times the distance between bases, so 2000 gives 2500.
        /// </summary>
        private float maxDistToBase;                                        //don't follow client too far from base
        /// <summary>
        /// Accumulated nose-up amount, capped at 0.5 and multiplied by 0.95 every jet step.
        /// </summary>
        private float jetLiftNoseOnTurnsCurrent;
        /// <summary>
        /// Recomputed each jet step; true within 700 units of the target flag while not carrying
        /// it, and it multiplies steer by 9.
        /// </summary>
        private bool approachingFlag;
        private int layerMask;
        private UFO ufo;
        private mgCar car;
        private Rigidbody rb;
        private Transform tf;
        public Building targetBuilding;
        public Victim attackVictim;
        private Game g;
        [Space(10)]
        public float magnetTargetRange = 150f;
        public float magnetTargetForce = 100f;
        public float magnetTargetAltitude = 150;
        [HeaderAttribute("HideInInspector")]
        public Vector3 botTargetPos = new Vector3();
        /// <summary>
        /// Counts consecutive steps with throttle set while nearly still; any movement or zero
        /// throttle resets it, and passing 300 triggers recovery.
        /// </summary>
        public int cStuckframes;
        /// <summary>
        /// Copied into cFrame in Start so wander phases differ between bots, and its parity splits
        /// capture-the-flag roles in decideIntent.
        /// </summary>
        public int id;
        public int cFrame;
        /// <summary>
        /// Multiplied by 0.99 each step unless permaAnger is set, so after 100 steps about 37
        /// percent is left; dmgByPlayer adds minus half the damage value.
        /// </summary>
        public float anger;
        public Player player;
        public Intention intent = Intention.None;
        public IntentMode intentMode = IntentMode.None;
        /// <summary>
        /// Recomputed each jet step from the evasion offset; below 0.1 it allows bot spacing and
        /// steer damping, and below 0.02 it allows level flight.
        /// </summary>
        public float collisionPanic;
        [HideInInspector]
        public float distToTarget;
        private float timeOfLastRaycast;
        /// <summary>
        /// Reset to 1 at the start of each active step and set to 0 only in building magnet mode,
        /// where it passes straight to car.throttle.
        /// </summary>
        private float intendThrottle;
        /// <summary>
        /// Stored once so that the difficulty scaling in fixStepBot starts from the same value each
        /// step instead of compounding.
        /// </summary>
        private float baseThrottleCoef; // the car's own, before the race's difficulty and this bot's speed
        /// <summary>
        /// Cleared every step and set only while hovering over a building, where it also turns off
        /// obstacle avoidance.
        /// </summary>
        [HideInInspector] public bool withinTargetMagnetRange;
        private bool isOnRunway;
        /// <summary>
        /// Time the carrier trigger was left; re-entry is ignored for 4 seconds after it, and 0
        /// means no recent exit.
        /// </summary>
        private float timeExitedRunway;
        /// <summary>
        /// Starts far in the past and is set by intendFlyAway; 12 seconds after it, fixStepBot
        /// calls finishFlyAway on each step.
        /// </summary>
        private float startFlyAwayTime = -9999;
        void Start()
        {

            g = Game.s;
            player = GetComponent<Player>();
            car = GetComponent<mgCar>();
            ufo = GetComponent<UFO>();
            if (car)
            {
                // Destroy(this) removes only this component, and the return skips the rest of the
                // setup for non-bot cars.
                if (!car.player || !car.player.isBot)
                {//only for bots
                    Destroy(this);
                    return;
                }
                tf = car.tf;
                rb = car.rb;
                // In multiplayer, the upgrades stored in the Photon custom properties of the
                // client's owner are applied to this bot's car, and its armor is then scaled by
                // 0.8.
                if (!Game.isSinglePlayer && g.client)
                {
                    var upgrades = g.client.netPlayer.photonView.owner.CustomProperties["upgrades"];
                    if (upgrades != null)
                    {
                        string upobj = (string)upgrades;
                        var upgradeList = phpLogin.getUpgradesList(upobj);
                        car.assignUpgrades(upgradeList);
                        //reduce the advantage of the bot
                        car.armorCoef *= 0.8f;
                    }
                }
                // Taken after the upgrades are applied, so the race difficulty scaling starts from
                // the upgraded value.
                baseThrottleCoef = car.throttleCoef;

            }
            else
            {
                tf = transform;
                rb = GetComponent<Rigidbody>();
            }

            // Bit masks for the Ground and Default layers combined, so the obstacle raycasts hit
            // only those two layers.
            int ground = 1 << LayerMask.NameToLayer("Ground");
            int mask = 1 << LayerMask.NameToLayer("Default");
            layerMask = ground | mask;
            // Starting the frame counter at id offsets each bot's wander pattern.
            cFrame = id;
            maxDistToBase = g.distBetweenBases * 1.25f;
        }


        /// <summary>
        /// Only a UFO has anything to explode here; a plain car does nothing.
        /// </summary>
        public void explode()
        {
            if (ufo)
            {
                ufo.explode();
            }
        }

        /// <summary>
        /// Clearing the runway state lets the carrier trigger catch the revived bot again at once.
        /// </summary>
        public void revive()
        {
            print("REVIVE!");
            timeExitedRunway = 0;
            isOnRunway = false;
            if (ufo)
            {
                ufo.revive();
            }
        }



        /// <summary>
        /// Runs one control step: returns early for missing state, waiting, a missing client or an
        /// inactive car; updates anger; freezes during results; otherwise detects being stuck,
        /// picks a target from the intent, shapes it for jets, and finally converts it to throttle
        /// and steer, or passes control to the UFO.
        /// </summary>
        public void fixStepBot()
        {
            if (g == null)
            {
                return;
            }
            if (tf == null)
            {
                return;
            }

            // Freezing all axes and returning first skips anger decay, stuck checks and steering
            // until the intent changes; intendFlyAway is what calls stopFreezeMode.
            if (intent == Intention.WaitForPassenger)
            {

                rb.constraints = RigidbodyConstraints.FreezeAll;
                car.startFreezeMode();
                return;
            }

            // With no client to attack nothing is updated, so the throttle and steer from the last
            // step stay on the car.
            if (intent == Intention.AttackClient && g.client == null)
            {
                return;
            }
            if (!car.isActive)
            {
                return;
            }

            cFrame++;
            //do anger decay
            if (permaAnger > 0)
            {
                anger = permaAnger;
            }
            else anger *= 0.99f;

            // During results the body is frozen, and since the step returns here throttle and
            // steer are left as they were.
            if (g.gameState == GameState.Results)
            {

                rb.constraints = RigidbodyConstraints.FreezeAll;
                return;

            }
            else
            {
                // Clearing constraints every step undoes the freeze from the results or waiting
                // states.
                rb.constraints = RigidbodyConstraints.None;
                intendThrottle = 1;
                withinTargetMagnetRange = false;
                distToTarget = Vector3.Distance(tf.position, botTargetPos);

                //stuck detect
                if (car)
                {
                    // Race bots are checked only after passing more than 3 path points this lap,
                    // so a slow start is not treated as stuck; stuck means speed below 2 and
                    // squared angular speed below 2.
                    if (!car.isRaceBot || car.cPathsMetCurLap > 3)
                    {

                        if (car.throttle != 0)
                        {
                            //STUCK DETECT
                            if (rb.velocity.sqrMagnitude < 4f && rb.angularVelocity.sqrMagnitude < 2f)
                            {
                                cStuckframes++;
                                if (cStuckframes > 300)
                                {
                                    print(tf.name + " is STUCK");
                                    cStuckframes = 0;
                                    // A race bot is put back on the track; any other bot takes 100
                                    // damage with cause Suicide.
                                    if (car.isRaceBot)
                                    {
                                        car.resetToTrack();
                                    }
                                    else
                                    {
                                        car.addHealth(-100f, PlayerEntity.InjuryCause.Suicide);
                                    }
                                }
                            }
                            else
                            {
                                cStuckframes = 0;
                            }
                        }
                        else
                        {
                            cStuckframes = 0;
                        }
                    }
                }
                if (car)
                {
                    if (car.isRaceBot)
                    {



                        // Difficulty is 5 percent per unlock level capped at 25 percent; base 1.0
                        // at level 3 gives 1.15, and base 1.1 at level 10 gives 1.375, which is
                        // clamped to 1.2 before speedCoef is applied.
                        float diffCoef = g.unlockLevel * 0.05f;
                        if (diffCoef > 0.25f)
                        {
                            diffCoef = 0.25f;
                        }
                        car.throttleCoef = baseThrottleCoef * (1 + diffCoef);
                        if (car.throttleCoef < 0.8f)
                        {
                            car.throttleCoef = 0.8f;
                        }
                        if (car.throttleCoef > 1.2f)
                        {
                            car.throttleCoef = 1.2f;

                        }

                        car.throttleCoef *= speedCoef;
                        float friction = 1f - extraBotFriction;
                        // Only x and z are damped, so falling and climbing are unaffected.
                        car.rb.velocity = new Vector3(car.rb.velocity.x * friction, car.rb.velocity.y, car.rb.velocity.z * friction);

                        if (Paths.s.points.Count > 0)
                        {
                            // Race bots steer toward the path point at goalPathNum instead of
                            // using intentions.
                            botTargetPos = Paths.s.points[car.goalPathNum].position;
                        }
                    }
                    else
                    {
                        //have to make decisions
                        if (intent == Intention.None)
                        {
                            decideIntent();
                        }

                        if (intent == Intention.CaptureFlag)
                        {
                            if (car.flagAttached == null)
                            {
                                // The bot aims 10 units above the enemy flag until the flag is
                                // attached, then 100 units above its own base.
                                botTargetPos = car.targetFlag.transform.position + (Vector3.up) * 10;
                            }
                            else
                            {
                                botTargetPos = car.homeBase.transform.position + (Vector3.up) * 100;
                            }
                        }
                        else if (intent == Intention.AttackClient && g.client.curEntity) // none while the client is out of his car
                        {
                            if (Game.playMode == PlayMode.Defend)
                            {
                                // A Defend-mode bot above 90 health with no permaAnger goes back
                                // to None; the switch below then matches no case, and decideIntent
                                // runs on the next step.
                                if (car.health > 90 && permaAnger == 0)
                                {
                                    intent = Intention.None;
                                    intentMode = IntentMode.None;
                                }
                            }
                            switch (intentMode)
                            {
                                case IntentMode.GetInFront:
                                    // The point is ahead of the client by getInFrontMinDist times
                                    // (speed + 1) and 20 units higher; with 5 and speed 19 that is
                                    // 100 units ahead.
                                    botTargetPos = g.client.tf.position + g.client.tf.forward * getInFrontMinDist * (g.client.curEntity.curVelocityMag + 1);
                                    botTargetPos.y = g.client.tf.position.y + 20f;
                                    // Low health or closing within 800 units starts the attack
                                    // run.
                                    if (car.health < 80 || distToTarget < 800)
                                    {
                                        intentMode = IntentMode.ShootAt;
                                    }
                                    else
                                    {


                                        if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                                        {

                                            // In capture-the-flag the bot heads home once it is
                                            // beyond maxDistToBase; in Defend mode it switches to
                                            // attacking buildings.
                                            if (Vector3.Distance(tf.position, car.homeBase.transform.position) > maxDistToBase)
                                            {

                                                intentMode = IntentMode.ReturnToBase;
                                            }

                                        }
                                        else if (Game.playMode == PlayMode.Defend)
                                        {
                                            intent = Intention.AttackVictimHomes;
                                            intentMode = IntentMode.ShootAt;
                                        }
                                    }
                                    break;
                                case IntentMode.ShootAt:
                                    // Aims just ahead of the client at the same height; a bot
                                    // whose position in the client's local space has negative z is
                                    // behind the client, so it goes back to getting in front.
                                    botTargetPos = g.client.tf.position + g.client.tf.forward * 10;
                                    botTargetPos.y = g.client.tf.position.y;

                                    Vector3 targetInClientSpace = g.client.tf.InverseTransformPoint(tf.position);
                                    if (targetInClientSpace.z < 0)
                                    {
                                        intentMode = IntentMode.GetInFront;
                                    }
                                    break;
                                case IntentMode.ReturnToBase:
                                    // The bot aims 200 units above its base and hands control to
                                    // decideIntent once within 600 units of it.
                                    botTargetPos = car.homeBase.transform.position + (Vector3.up) * 200;
                                    //know we arrived
                                    if (Vector3.Distance(tf.position, car.homeBase.transform.position) < 600)
                                    {
                                        decideIntent();
                                    }
                                    break;

                            }

                        }
                        else if (intent == Intention.AttackVictimHomes)
                        {
                            if (GameManagerDefend.s.victimHomes.Count > 0)
                            {
                                //get target
                                if (!targetBuilding)
                                {
                                    // The building is chosen lazily, and it is chosen again only
                                    // after the reference is lost.
                                    targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack(this);
                                }
                                //if we are close enough, go into magnet mode
                                if (Vector3.Distance(tf.position, botTargetPos) < magnetTargetRange)
                                {
                                    withinTargetMagnetRange = true;

                                    //make targets wander for interest
                                    Vector3 wanderPos = new Vector3(Mathf.Sin(cFrame * 0.01f) * 80, Mathf.Sin(cFrame * 0.02f) * 40, Mathf.Sin(cFrame * 0.017f) * 70);
                                    //stop throttle
                                    intendThrottle = 0f;
                                    //set new target
                                    botTargetPos = targetBuilding.tf.position + wanderPos + Vector3.up * magnetTargetAltitude;
                                    // The pull grows with the offset and the mass, and the 0.95
                                    // velocity factor damps it so the bot settles instead of
                                    // swinging past the point.
                                    rb.AddForce((botTargetPos - rb.position) * rb.mass * Time.deltaTime * magnetTargetForce);
                                    rb.velocity *= 0.95f;
                                }
                                else
                                {
                                    botTargetPos = targetBuilding.tf.position + Vector3.up * magnetTargetAltitude;
                                }
                            }
                        }
                        else if (intent == Intention.AttackVictims)
                        {
                            if (!attackVictim)
                            {
                                // If no victim can be found, the bot falls back to buildings, then
                                // to the client with the difficulty level as its permanent anger.
                                attackVictim = GameManagerDefend.s.chooseVictim(this); ;
                            }

                            if (attackVictim)
                            {
                                botTargetPos = attackVictim.tf.position;
                            }
                            else if (GameManagerDefend.s.victimHomes.Count > 0)
                            {
                                //attack victim homes instead (will not go to client)
                                intendAttackVictimHomes();
                            }
                            else
                            {
                                intendTargetClient(GameManagerDefend.s.difficultyLevel);
                            }

                        }
                        else if (intent == Intention.FlyAway)
                        {
                            botTargetPos = flyAwayGoalPos;
                            if (Time.time - startFlyAwayTime > 12)
                            {
                                // This is called on every step after 12 seconds, not only once.
                                GameManagerDefend.s.finishFlyAway(this);
                            }
                        }
                    }

                    if (car.carType == CarType.Jet) //works for UFO as well
                    {
                        //make targetY lowly, for more straight flight
                        botTargetPos.y = Mathf.Lerp(tf.position.y, botTargetPos.y, Time.deltaTime * dogfightLerpYrate);
                        //if fighting, forget about raycasts
                        if (!(intent == Intention.FlyAway) && !(intent == Intention.FlyStraight))
                        {
                            // Hovering over a building uses the magnet force, so all avoidance
                            // shaping is skipped there.
                            if (!(intent == Intention.AttackVictimHomes && withinTargetMagnetRange))
                            {

                                Vector3 trueDirToTarget = (botTargetPos - tf.position).normalized;
                                // Projecting the target to 100 units along its direction keeps the
                                // offsets below in proportion to the steering, however far away
                                // the real target is.
                                botTargetPos = trueDirToTarget * 100 + tf.position;
                                // A ray is cast once panic plus collisionPanic exceeds
                                // raycastDelay; with a delay of 1 and collisionPanic of 0.3, a ray
                                // is cast after 0.7 seconds.
                                float panic = Time.time - timeOfLastRaycast;
                                float cpan = tempOffsetTargetPos.magnitude * 0.001f * collisionRaycastPanic;
                                collisionPanic = cpan;
                                bool execRay = false;
                                //first add some evasions if we are panicking. this panic will decay with evasions because the direction changes.
                                if (panic + collisionPanic > raycastDelay)
                                {
                                    execRay = true;
                                }
                                approachingFlag = false;
                                // Near the flag the rays are skipped so that evasion does not
                                // steer the bot off the flag.
                                if (intent == Intention.CaptureFlag)
                                {
                                    if (!car.flagAttached)
                                    {
                                        if (Vector3.Distance(tf.position, car.targetFlag.transform.position) < 700f)
                                        { //don't do it when close to the flag; it will miss
                                            execRay = false;
                                            approachingFlag = true;
                                        }
                                    }
                                }

                                if (execRay)
                                {
                                    if (BotManager.s.dbMode)
                                    {
                                        print("ray");
                                    }
                                    timeOfLastRaycast = Time.time;

                                    //get spec direction
                                    RaycastHit dontCare = new RaycastHit();
                                    // Adding a quarter of down tilts the ray about 14 degrees
                                    // below the nose, so it catches the terrain ahead.
                                    Vector3 dir = (tf.forward + Vector3.down / 4).normalized;
                                    Ray r = new Ray(tf.position, dir);
                                    float distToCollisionForward = 0;
                                    //check forward is sufficient since jets move forward, get to know the worst case.
                                    bool hitOne = Physics.Raycast(r, out dontCare, scanDist, layerMask);
                                    if (hitOne && dontCare.collider)
                                    {
                                        //test for base
                                        Transform pTF= dontCare.collider.transform.root;
                                        GameObject hitRoot=pTF.gameObject;

                                        // Hits on either team base are ignored, so the bases do
                                        // not push the bot away.
                                        if (hitRoot == g.baseBlue || hitRoot == g.baseRed) {
                                            //don't count
                                        } else {
                                            distToCollisionForward = Vector3.Distance(tf.position, dontCare.point);
                                            // The climb grows with how close the hit is; with
                                            // scanDist 1000, a hit at 400 and evadeSpeedV 1 the
                                            // offset gains 1000 * 600 * 0.00001 = 6 units up per
                                            // ray.
                                            tempOffsetTargetPos += Vector3.up * scanDist * (scanDist - distToCollisionForward) * evadeSpeedV * (0.00001f);
                                            if (BotManager.s.dbMode) {
                                                db.line(tf.position, dontCare.point, 0.1f, "");
                                            }
                                        }

                                    }
                                    if (distToCollisionForward > 0)
                                    { //if forward is danger
                                        // The sideways push keeps the offset's height; with no
                                        // side hits, scanDist 1000 and a hit at 400, the offset
                                        // moves 60 units along the side the car is already
                                        // steering toward.
                                        float amount = getBestTurnDir(distToCollisionForward) * evadeSpeedH * 0.0001f;
                                        float storeY = tempOffsetTargetPos.y;
                                        tempOffsetTargetPos += tf.right * amount;
                                        tempOffsetTargetPos.y = storeY;
                                    }

                                }

                                //if there is no collision panic
                                if (collisionPanic < 0.1f)
                                {
                                    //find closest bot
                                    Transform closest = null;
                                    // Squared distances are used so that no square roots are
                                    // needed; the loop finds the nearest other bot in the
                                    // manager's list.
                                    float minDist = minDistToOtherBots * minDistToOtherBots;
                                    float closeDistance = float.PositiveInfinity;
                                    foreach (Player p in BotManager.s.bots)
                                    {
                                        if (p == player)
                                        {
                                            continue;
                                        }
                                        float newDist = (p.tf.position - tf.position).sqrMagnitude;
                                        if (newDist < closeDistance)
                                        {
                                            closest = p.tf;
                                            closeDistance = newDist;
                                        }
                                    }

                                    if (closeDistance < minDist)
                                    {
                                        //too close - adjust target
                                        Vector3 dir = (tf.position - closest.position).normalized;
                                        // The push size is a difference of squared distances, so
                                        // it grows fast as bots close in; at 1000 and 900 it is
                                        // 190000 times evadeOtherBotsRate.
                                        botTargetPos += dir.ClampY0() * ((minDist - closeDistance) * evadeOtherBotsRate);
                                    }
                                }
                                //AUTO FLY LEVEL
                                if (collisionPanic < 0.02f && g.client)
                                {
                                    float distToClientYaxis = g.client.tf.position.y - botTargetPos.y;
                                    // The offset's y is replaced, not added to; a client 200 units
                                    // above the target with a rate of 0.05 gives 10.
                                    tempOffsetTargetPos.y = distToClientYaxis * getUnderClientRate;
                                }


                                //damp evasions
                                tempOffsetTargetPos *= (1f - dampRate * 0.01f);
                                //finally, add the evasion to the target
                                botTargetPos += tempOffsetTargetPos;


                                //TILT AGAINST GRAV
                                if (rb.useGravity)
                                {
                                    // This counters gravity, since the target logic alone would
                                    // let the nose sag.
                                    tf.Rotate(-jetTiltAgainstGravX, 0, 0);//POINT NOSE DOWN
                                }
                                //LIFT NOSE ON TURNS
                                if (botTargetPos.y > tf.position.y)
                                {
                                    // The nose is raised only while the target is above and the
                                    // bot is falling, and sharper steering adds more, at 0.03 per
                                    // step up to the cap of 0.5.
                                    if (rb.velocity.y < 0)
                                    {
                                        float liftAmount = Mathf.Abs(car.steer) * jetLiftNoseOnTurnsCoef;
                                        liftAmount = Mathf.Clamp(liftAmount, 0, jetLiftNoseOnTurnsCoef);
                                        jetLiftNoseOnTurnsCurrent += liftAmount * 0.03f;
                                        if (jetLiftNoseOnTurnsCurrent > 0.5f)
                                        {
                                            jetLiftNoseOnTurnsCurrent = 0.5f;
                                        }
                                    }
                                }
                                jetLiftNoseOnTurnsCurrent *= 0.95f;
                                if (jetLiftNoseOnTurnsCurrent > 0.001f)
                                {
                                    tf.Rotate(-jetLiftNoseOnTurnsCurrent, 0, 0);
                                    // The nose is rotated up and an upward force is added in
                                    // proportion to the mass, so both fade as the value decays by
                                    // 5 percent per step.
                                    Vector3 force = Vector3.up * jetLiftNoseOnTurnsCurrent * rb.mass * 100;

                                    rb.AddForce(force);
                                }
                            }
                        }
                    }


                }
            }
            Vector3 localTargetPos = tf.InverseTransformPoint(botTargetPos);
            // In local space, atan2(x, z) divided by pi is 0 straight ahead, positive to the right
            // and 1 or -1 behind; a target at local (1, 0, 1) gives 0.25.
            float angleToTarget = Mathf.Atan2(localTargetPos.x, localTargetPos.z) / Mathf.PI;
            if (intendThrottle > 0)
            {
                // A positive intention is reduced on turns but never below minThrottleOnTurns; a
                // zero intention (magnet mode) is passed through unchanged.
                car.throttle = Mathf.Clamp(intendThrottle - Mathf.Abs(angleToTarget * slowOnTurnsCoef * 0.1f), minThrottleOnTurns, float.PositiveInfinity);
            }
            else
            {
                car.throttle = intendThrottle;
            }
            if (ufo)
            {
                // A UFO uses the throttle set above and its own fixStep; steer is not written.
                ufo.fixStep();
                return;
            }
            else
            {
                car.steer = angleToTarget * steerCoef;
                if (approachingFlag)
                {
                    // Near the flag, steering is multiplied by 9 so the bot can turn tightly
                    // enough to reach it.
                    car.steer *= 9f;
                }
                if (intent == Intention.AttackClient)
                {
                    if (car.isInFront)
                    {
                        if (collisionPanic < 0.1f)
                        {
                            // Close to the target, steering is damped so the bot does not
                            // overshoot, and anger above minAnger scales steering back up.
                            float damp = Mathf.Clamp01(0.01f + distToTarget * distSteerCoef);
                            car.steer *= damp;
                            if (anger > minAnger)
                            {
                                car.steer *= anger;
                            }
                        }
                    }
                }

                // Finished bots coast with no throttle, steer or turbo.
                if (car.player.botIsFinished)
                {
                    car.throttle = 0f;
                    car.steer = 0f;
                    car.turboActive = false;
                }
            }

        }

        /// <summary>
        /// Returns a signed push where positive means right along tf.right; two rays about 11
        /// degrees either side of the nose are compared, and the magnitude is scanDist times
        /// (scanDist minus the relevant hit distance).
        /// </summary>
        float getBestTurnDir(float distToCollisionForward)
        {//left or right

            Vector3 rayDirRight = (tf.forward + tf.right / 5).normalized;

            Ray rRight = new Ray(tf.position, rayDirRight);
            Vector3 rayDirLeft = (tf.forward - tf.right / 5).normalized;

            Ray rLeft = new Ray(tf.position, rayDirLeft);

            RaycastHit dontCare = new RaycastHit();
            float distToCollisionR = 0f, distToCollisionL = 0f;
            bool Rblocked = false, Lblocked = false;
            bool hitOne = Physics.Raycast(rLeft, out dontCare, scanDist, layerMask);
            if (hitOne && dontCare.collider)
            {
                if (BotManager.s.dbMode) {
                    db.line(tf.position, dontCare.point, 1f, cFrame + "-L");
                }
                distToCollisionL = Vector3.Distance(tf.position, dontCare.point);
                Lblocked = true;
            }

            hitOne = Physics.Raycast(rRight, out dontCare, scanDist, layerMask);
            if (hitOne && dontCare.collider)
            {
                if (BotManager.s.dbMode) {
                    db.line(tf.position, dontCare.point, 1f, cFrame + "-R");
                }
                distToCollisionR = Vector3.Distance(tf.position, dontCare.point);
                Rblocked = true;
            }

            //if no hit
            if (!(Rblocked || Lblocked))
            {
                // With both sides clear the current steer direction is kept, sized by the forward
                // hit distance.
                if (car.steer >= 0f)
                {
                    return scanDist * (scanDist - distToCollisionForward);
                }
                else
                {
                    return -scanDist * (scanDist - distToCollisionForward);
                }
            }
            //if both danger
            if (Rblocked && Lblocked)
            {
                // When both sides are blocked, the bot turns toward the farther hit, sized by that
                // farther distance; hits at 300 left and 500 right give 1000 * 500 to the right.
                if (distToCollisionL > distToCollisionR)
                {//left side is further away and safer
                    return -scanDist * (scanDist - distToCollisionL);
                }
                else
                { //right side further away
                    return scanDist * (scanDist - distToCollisionR);
                }
            }
            // With one side blocked the bot turns the other way, sized by how close the blocked
            // side's hit is.
            if (Rblocked)
            { //right has danger, go left
                return -scanDist * (scanDist - distToCollisionR);
            }
            if (Lblocked)
            { //left has danger, go right
                return scanDist * (scanDist - distToCollisionL);
            }
            print("OOPS!");
            return 0f;
        }

        /// <summary>
        /// Scales steer by 200 clamped to plus or minus 150 for x, and ten times the height gap to
        /// the target for y; it returns zero when there is no car.
        /// </summary>
        public Vector2 getSteerVector () {
			if(car==null){
				return Vector2.zero;
			}
            float x= Mathf.Clamp(car.steer*200f,-150,150);
            float y= (botTargetPos.y - tf.position.y)*10;
            return new Vector2(x,y);
        }

        /// <summary>
        /// In Defend mode the bot attacks buildings while any remain, otherwise the client,
        /// starting in ShootAt; in capture-the-flag, with no client all bots go for the flag.
        /// </summary>
        void decideIntent()
        {

            if (Game.playMode == PlayMode.Defend)
            {
                if (GameManagerDefend.s.victimHomes.Count > 0)
                {
                    //attack victims
                    intent = BotBrain.Intention.AttackVictimHomes;
                }
                else
                {
                    intent = BotBrain.Intention.AttackClient;
                }
                intentMode = IntentMode.ShootAt;
            }

            else
            {
                if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                {
                    if (!g.client)
                    {
                        intendCaptureFlag();
                    }
                    else
                    {
                        // Even ids go for the flag and odd ids attack the client with a permanent
                        // anger of 50.
                        if (id % 2 == 0)
                        {
                            //one bot will go for the flag
                            intendCaptureFlag();
                        }
                        else
                        {
                            //one will attack the player
                            intendTargetClient(50f);
                        }
                    }
                }
            }
        }
        public void intendCaptureFlag()
        {
            intent = Intention.CaptureFlag;
            intentMode = IntentMode.None;
        }
		/// <summary>
		/// Only the intent is set; fixStepBot does the freezing on its next step.
		/// </summary>
		public void intendWaitForPassenger(){
			if(intent==Intention.WaitForPassenger){
				return;
			}
			intent=Intention.WaitForPassenger;
		}
        /// <summary>
        /// Repeated calls are ignored so that the start time and the manager's startFlyAway run
        /// once; leaving freeze mode and clearing isPickUp lets the vehicle move again.
        /// </summary>
        public void intendFlyAway()
        {
            if (intent == Intention.FlyAway)
            {
                return;
            }
            startFlyAwayTime = Time.time;
            intent = Intention.FlyAway;
            car.stopFreezeMode();
            car.isPickUp = false;
            //make it a straight flight in a direction
            var tr = GameManagerDefend.s.escapeVehicleSpawnTF;

            flyAwayGoalPos = tr.position + tr.forward * 10000 + Vector3.up * 100;
            GameManagerDefend.s.startFlyAway(this);
        }

        public void intendTargetVictim()
        {
            if (intent == Intention.AttackVictims)
            {
                return;
            }
            intent = Intention.AttackVictims;
        }

        /// <summary>
        /// Repeated calls return before anything changes, so a later call does not change
        /// permaAnger; a first call starts in GetInFront and raises permaAnger only when the
        /// argument is positive.
        /// </summary>
        public void intendTargetClient(float _permaAnger = 0)
        {
            if (intent == Intention.AttackClient)
            {
                return;
            }
            intent = Intention.AttackClient;
            intentMode = IntentMode.GetInFront;
            car.isTrackingPlayer = true;
            if (ufo)
            {
                ufo.detectPlayer(true);
            }
            if (_permaAnger > 0)
            {
                permaAnger = _permaAnger;
            }


        }

        /// <summary>
        /// A UFO drops any abduction and turns off its beam before switching; the building is
        /// picked at once rather than lazily.
        /// </summary>
        public void intendAttackVictimHomes()
        {
            if (intent == Intention.AttackVictimHomes)
            {
                return;
            }
            if (ufo)
            {
                if (ufo.abductingVictim)
                {
                    ufo.stopAbductingVictim();
                }
                ufo.setBeam(false);
            }


            intent = Intention.AttackVictimHomes;

            targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack(this);

        }

        public void dmgByPlayer(Player enemy, float dmg)
        {
            // Anger changes by minus half of dmg, so a dmg of -20 adds 10; a UFO is told the new
            // value and who caused it.
            anger += -dmg / 2;
            if (ufo)
            {
                ufo.notifyIncreasedAnger(anger, enemy);
            }
        }

        private void OnTriggerStay(Collider col)
        {
            //if trigger for running on the AirCraftCarrier
            if (isOnRunway || (timeExitedRunway > 0 && Time.time - timeExitedRunway < 4f))
            {
                return;
            }
            if (col.name == "AirCraftCarrier")
            {
                isOnRunway = true;
                // FlyStraight has no target branch, so the last target is kept and all avoidance
                // is skipped while on the deck.
                intent = BotBrain.Intention.FlyStraight;
                return;
            }

        }


        void OnTriggerExit(Collider other)
        {
            if (other.name == "AirCraftCarrier")
            {
                isOnRunway = false;
                // Leaving the carrier always turns the bot against the client, with no permanent
                // anger, and starts the 4-second re-entry block.
                intendTargetClient();
                timeExitedRunway = Time.time;
            }
        }
    }
}
