/*
 * Aims and fires a gun for a player's vehicle or soldier. init picks the transform to turn and the
 * owner, and must run first because isEnabled starts false. Each frame, Update works out the shot
 * delay and reads mouse input for the local client, while bots decide for themselves; it then
 * calls updateAim, which sets aimPos, and shoot. LateUpdate turns the aim transform toward aimPos.
 * shoot limits the fire rate, sends the aim point over the network in multiplayer, and hands the
 * shot to the current WeaponLauncher; showFire replays such a shot with no delay check.
 */
using UnityEngine;

namespace Zalritor
{
    public class mgGun : Photon.MonoBehaviour
    {
        internal Game g;
        public bool debugMode = false;

        public float shootDelayTurboJuiceCoef;
        public GameObject rotateObj;
        // Which axis (forward, right, up) of 'this' rotateObj will rotate towards.
        public Axis rotateObjAxis;
        private bool useRotateObj;
        public Transform firePoint;
        private float shootDelay; // Time between each shot.

        [HideInInspector]
        public Player player;
        [HideInInspector]
        public Rigidbody rb;

        [HideInInspector]
        public float timeOfLastShowFire;
        public WeaponLauncher[] weapons;

        [HideInInspector]
        private int curWeaponNum;

        [HideInInspector]
        public PlayerEntity pentity;
        [HideInInspector]
        internal Transform tf;
        internal float xmove = 0f;
        internal float ymove = 0f;

        [HideInInspector]
        public bool isFiring;
        [HideInInspector]
        public bool isPanning;

        // Position of aimed crosshair after raycasting.
        [HideInInspector]
        public Vector3 aimPos = new Vector3(0f, 0f, 0f);

        [HideInInspector]
        protected Ray ray;

        [HideInInspector]
        protected float damageUpgrade;

        internal bool mouseAimEnabled = true;

        public float tankAimForwardDist = 100f;
        public float speedRot = 12f;
        public float panSensitivity = 20f;

        [HideInInspector]
        public Vector2 mousePos = new Vector2(0f, 0f);

        protected float aimPosLimitDownY = -10f;
        public float enemyFireAheadCoef = 1f;

        public bool isPanningEnabled = true;

        private bool isEnabled;
        protected int layerMask;
        private GunTurret turret;

        /// <summary>
        /// Picks the aim transform in a fixed order: the turret's aim dummy, then rotateObj, then
        /// this object. Only the rotateObj case sets useRotateObj, which makes LateUpdate use
        /// rotateObjAxis as the up vector.
        /// </summary>
        public void init()
        {
            g = Game.s;
            turret = GetComponent<GunTurret>();
            if (turret)
            {
                tf = turret.aimDummyTF;
            }
            else if (rotateObj != null)
            {
                tf = rotateObj.transform;
                useRotateObj = true;
            }
            else
            {
                tf = transform;
            }
            // Outside a play level the component removes itself before it looks up any owner.
            if (!g.isPlayLevel) { print("DESTROY!"); Destroy(this); return; }
            pentity = tf.root.GetComponent<PlayerEntity>();
            if (pentity != null) { player = pentity.player; rb = pentity.rb; }
            else { player = tf.root.GetComponent<mgSoldier>().player; rb = tf.root.GetComponent<Rigidbody>(); }
            if (player.isClient) { CarCam.viewModeCockpit = false; }
            // Only non-bots build the mask; bots keep 0, but the mask is read only in the client's
            // raycast in updateAim.
            if (!player.isBot)
            {
                int playerLayer = 1 << LayerMask.NameToLayer("Player");
                int ignorelayer = 1 << LayerMask.NameToLayer("Ignore Raycast");
                int projectilelayer = 1 << LayerMask.NameToLayer("Projectile");
                int trackWallLayer = 1 << LayerMask.NameToLayer("TrackWall");
                layerMask = ~(playerLayer | ignorelayer | projectilelayer | trackWallLayer);
            }
            reset();
            setType(0);
            // Stays disabled, so Update does nothing, when there is no client or the entity is a
            // pickup.
            if (!g || !g.client || pentity.isPickUp) { isEnabled = false; return; }
            isEnabled = true;
        }

        /// <summary>
        /// Only stores the index; shoot and showFire index weapons with it directly, so it must be
        /// in range.
        /// </summary>
        void setType(int newTypeNum)
        {
            curWeaponNum = newTypeNum;
        }

        public void reset()
        {
            isFiring = false;
            if (pentity != null && player != null && player.isClient)
            {
                setPanning(false);
            }
        }

        bool isGUIenabled()
        {
            return isEnabled && !Game.optionsMenuVisible && g.client.cFreezeMode == CFreezeMode.None && mouseAimEnabled;
        }


        void Update()
        {
            if (!isEnabled || pentity.player != player) { return; } // the car's gun is its driver's only
            if (player.isClient)
            {
                if (Game.optionsMenuVisible) { return; }
                if (g.client.cFreezeMode > CFreezeMode.None) { return; }
            }
            else if (!player.isBot) { return; }

            // Example: baseShootDelay 0.5, gunRechargeUpgrade 10 and influence 2 give 0.5 -
            // 10*2*0.012 = 0.26 seconds; the clamp keeps it at 0.1 or more.
            shootDelay = Mathf.Clamp(pentity.baseShootDelay - pentity.gunRechargeUpgrade * g.rechargeGunUpgradeInfluence * 0.012f, 0.1f, Mathf.Infinity);
            // Full turbo juice (100) adds nothing; at 40 the delay grows by 60 *
            // shootDelayTurboJuiceCoef.
            if (!player.isBot && player.isInCar) { shootDelay += (100 - player.drivingCar.turboJuice) * shootDelayTurboJuiceCoef; }

            if (player.isActive)
            {
                if (player.isBot || player.isClient)
                {
                    updateAim();
                    if (isFiring) { shoot(); }
                }
            }
            // Input is read after shoot has been called, so the client's shot each frame uses the
            // button state from the previous frame.
            if (player.isClient && mouseAimEnabled)
            {
                isFiring = false;
                if (Input.GetMouseButton(0)) { isFiring = true; }

                if (isPanningEnabled)
                {
                    // C toggles panning only in a jet with a cockpit while chat is not focused;
                    // otherwise holding the right button pans.
                    if (! mgChat.s.isFocused && g.client.drivingCar && g.client.drivingCar.carType == CarType.Jet && g.client.drivingCar.jetParams.cockpitEnabled && Input.GetKeyDown(KeyCode.C))
                    {
                        setPanning(!isPanning);
                    }
                    else if (Input.GetMouseButtonDown(1))
                    {
                        setPanning(true);
                    }
                    else if (Input.GetMouseButtonUp(1))
                    {
                        setPanning(false);
                    }
                }
            }
        }


        /// <summary>
        /// In a jet with a cockpit, panning switches to cockpit view, sets the near clip plane to 2
        /// and shows the cockpit model. In other cars it locks the cursor and zeroes mousePos.
        /// </summary>
        public void setPanning(bool _bool)
        {
            if (g.client.isInCar)
            {
                if (g.client.drivingCar.carType == CarType.Jet)
                {
                    if (g.client.drivingCar.jetParams.cockpitEnabled)
                    {
                        CarCam.viewModeCockpit = _bool;
                        if (_bool) { Camera.main.nearClipPlane = 2f; }
                        else { Camera.main.nearClipPlane = g.cam.nearClip; }
                        g.client.drivingCar.cockpit.gameObject.SetActive(_bool);
                    }
                }
                else
                {
                    Game.setCursor(false);
                    Cursor.lockState = _bool ? CursorLockMode.Locked : CursorLockMode.None;
                    mousePos = Vector2.zero;
                }
            }
            // viewModeCockpit was just set above, so aimed view changes only when cockpit view is
            // off.
            if (!CarCam.viewModeCockpit) { CarCam.viewModeAimed = _bool; }

            isPanning = _bool;
        }


        void updateAim()
        {
            if (player.isClient)
            {
                if (Game.optionsMenuVisible) { return; }
                if (g.client.cFreezeMode > CFreezeMode.None) { return; }
                if (CarCam.viewModeCockpit) { g.cam.updateCockpitPos(); }
            }

            targetRotation = Quaternion.identity;
            RaycastHit hit;
            if (g.client.curEntity && player.isBot && pentity.isTrackingPlayer) // the client on foot, out of his car, is no target
            {
                isFiring = false;
                if (player.botIsFinished) { return; }
                if (g.client.curEntity.isSpawnProtectable && g.client.secsSinceKilled < g.spawnProtectionSecs) { return; }
                float dist = Vector3.Distance(tf.position, g.client.tf.position);
                if (g.client.curEntity.isActive)
                {
                    if (pentity != null && pentity.isVehicle && pentity.player.drivingCar.isRaceBot)
                    {
                        // Negative when the bot's path number is higher than the client's.
                        // Example: -50 gives a speed factor of 0.985; the 0.95 floor is reached
                        // from about -167. It is applied every frame, so the bot's speed keeps
                        // shrinking.
                        int pathDiff = g.client.drivingCar.curPathNum - pentity.curPathNum;
                        int absPathDiff = Mathf.Abs(pathDiff);
                        float maxPathDiff = 10f;
                        float minPathDiff = 0.5f;
                        if (pathDiff < 0)
                        {
                            float speedCoef = 1f + pathDiff * 0.0003f;
                            if (speedCoef < 0.95f) { speedCoef = 0.95f; }
                            pentity.rb.velocity *= speedCoef;
                        }
                        // pathDiff is an int, so the test means a gap of 1 to 9 segments. Example:
                        // dist 30 and health 100 draw from [0, 3000), so the chance is about 3%
                        // per frame.
                        if (Mathf.Abs(pathDiff) < 10 && absPathDiff > minPathDiff && absPathDiff < maxPathDiff && Random.Range(0f, dist * pentity.health) < 90f)
                        {
                            isFiring = true;
                        }
                    }
                    else if (dist < 2000 && pentity.botBrain.cFrame % pentity.botBrain.shootPlayerFreq == 0 && pentity.isTrackingPlayer && Random.value < (pentity.botBrain.anger + pentity.botBrain.minAnger) * 0.1f)
                    {
                        Vector3 target = g.client.tf.position;
                        float angle = Vector3.Angle(pentity.tf.forward, (target - tf.position).normalized);
                        if (player.drivingCar && Mathf.Abs(angle) < pentity.shootingRangeAngle)
                        {
                            isFiring = true;
                        }
                    }
                }
                if (isFiring)
                {
                    Player clientPlayer = g.client;
                    Vector3 v = clientPlayer.curEntity.rb.velocity;
                    float coef = enemyFireAheadCoef;
                    if (clientPlayer.curEntity.curVelocityMag < 2) { coef = 0; }
                    // Leads the target. Example: dist 500, coef 1 and velocity (20,0,0) shift the
                    // aim by (10,0,0) plus half a unit along the client's forward. Below speed 2
                    // there is no lead.
                    aimPos = clientPlayer.tf.position + (v * dist * coef + clientPlayer.tf.forward * dist * coef) * 0.001f;
                    aimPos.y = clientPlayer.tf.position.y + 1;
                    // The random spread grows with badAim and with distance.
                    aimPos += Game.getRndVector(pentity.botBrain.badAim * dist * 0.001f);
                }
                else
                {
                    // When the bot is not firing, its gun settles on a point 100 units straight
                    // ahead.
                    ray = new Ray(tf.position, this.tf.forward);
                    aimPos = ray.GetPoint(100f);
                }
            }
            else
            {
                ray = new Ray(tf.position, this.tf.forward);
                hit = new RaycastHit();
                if (mouseAimEnabled)
                {
                    // Non-jet vehicles pan by briefly turning tf by the mouse delta, taking the
                    // ray from that pose, and then restoring the rotation; the turn itself is left
                    // to LateUpdate. With a turret, yaw is this frame's delta alone, not added to
                    // the current local yaw.
                    if (isPanning && pentity.isVehicle && ((mgCar)pentity).carType != CarType.Jet)
                    {
                        Quaternion originalRot = tf.localRotation;
                        mousePos = new Vector2(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"));
                        if (turret)
                        {
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity, -mousePos.x * panSensitivity, 0f);
                        }
                        else
                        {
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity, tf.localRotation.eulerAngles.y - mousePos.x * panSensitivity, 0f);
                        }
                        tf.localRotation = targetRotation;

                        ray = new Ray(tf.position, tf.forward);
                        tf.localRotation = originalRot;
                    }
                    else
                    {
                        // Otherwise the ray goes through the mouse cursor.
                        ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    }

                }
            }
            // If we hit something in our view area, we get the point hit position and rotate the firepoint towards it - else just shoot in the direction the gun is pointed.
            if (player.isClient)
            {
                // Tanks aim at a fixed distance along the ray and never raycast.
                if (player.isInCar && player.drivingCar.isTank)
                {
                    aimPos = ray.GetPoint(tankAimForwardDist);
                    return;
                }
                // Default point 1000 units out; it is replaced by a hit point only while firing in
                // a car, with the mask that skips the player, projectile, track wall and
                // ignore-raycast layers.
                aimPos = ray.GetPoint(+1000f);
                if (player.isClient && player.isInCar && isFiring && Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
                {
                    aimPos = hit.point;
                }
            }
        }


        /// <summary>
        /// Any other Axis value falls back to world up.
        /// </summary>
        private Vector3 getLocalRotAxis(Transform localTF, Axis axis)
        {
            Vector3 v = Vector3.up;
            switch (axis) {
                case Axis.Forward: v = localTF.forward; break;
                case Axis.Right: v = localTF.right; break;
                case Axis.Up: v = localTF.up; break;
            }
            return v;
        }


        private Quaternion targetRotation;
        void LateUpdate()
        {
            if (! tf) { return; }
            if (useRotateObj)
            {
                // With rotateObj, the chosen local axis serves as up, so the object can roll with
                // the aim.
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, getLocalRotAxis(tf, rotateObjAxis));
            }
            else
            {
                // Otherwise up comes from the root, and roll is then forced to the root's z angle.
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, tf.root.up);
                targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y, tf.root.rotation.eulerAngles.z);
            }
            // Turns a fixed fraction per frame toward the target; with a fixed step of 0.02 and
            // speedRot 12 that is 0.24 of the remaining angle.
            tf.rotation = Quaternion.Slerp(tf.rotation, targetRotation, speedRot * Time.fixedDeltaTime);
            // Local roll is cleared after the slerp.
            tf.localEulerAngles = new Vector3(tf.localEulerAngles.x, tf.localEulerAngles.y, 0);
        }

        protected float timeOfLastShot;

        /// <summary>
        /// Drops calls made less than shootDelay seconds after the last accepted shot.
        /// </summary>
        public void shoot()
        {
            if (Time.time - timeOfLastShot < shootDelay) { return; }
            timeOfLastShot = Time.time;
            if (! Game.isSinglePlayer)
            {
                // Sends the aim point so that other clients can replay the shot through showFire.
                g.client.netPlayer.showFireAim(aimPos);
                g.client.timeOfLastActivity = Time.time;
            }

            weapons[curWeaponNum].shoot(this);

            if (turret) { turret.recoilTurret(); }
        }

        /// <summary>
        /// Has no rate check, since the sender has already limited the rate; it records when the
        /// last replayed shot was shown.
        /// </summary>
        public void showFire(Vector3 _aimPos)
        {
            aimPos = _aimPos;
            weapons[curWeaponNum].shoot(this);
            timeOfLastShowFire = Time.time;
            if (turret) { turret.recoilTurret(); }
        }

    }


    /// <summary>
    /// Holds a hit position relative to the target together with a velocity.
    /// </summary>
    public class HitInfo
    {
        public Vector3 relativePos; // Relative to the target.
        public Vector3 velocity;

        public HitInfo(Vector3 relativePos, Vector3 velocity)
        {
            this.relativePos = relativePos;
            this.velocity = velocity;
        }
    }
}
