/*
 * Drives a physics-based first-person character. Update runs mouse look and latches a jump
 * request. FixedUpdate first runs GroundCheck, whose sphere cast sets the grounded flag and ground
 * normal. It then turns the input axes into impulses scaled by the slope, and applies ground drag,
 * the jump, sleeping or the stick-to-ground helper. MovementSettings picks the target speed from
 * each input, and that speed both scales the impulse and caps when more force is added. m_Jumping
 * stays set from push until GroundCheck sees a landing.
 */
using System;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Zalritor
{
    [RequireComponent(typeof (Rigidbody))]
    [RequireComponent(typeof (CapsuleCollider))]
    public class mgRigidbodyFirstPersonController : MonoBehaviour
    {
        /// <summary>
        /// Speed and jump tuning; CurrentTargetSpeed is recomputed from input by
        /// UpdateDesiredTargetSpeed and read each physics step by FixedUpdate.
        /// </summary>
        [Serializable]
        public class MovementSettings
        {
            public float ForwardSpeed = 8.0f;   // Speed when walking forward
            public float BackwardSpeed = 4.0f;  // Speed when walking backwards
            public float StrafeSpeed = 4.0f;    // Speed when walking sideways
            public float RunMultiplier = 2.0f;   // Speed when sprinting
            public KeyCode RunKey = KeyCode.LeftShift;
            public float JumpForce = 30f;
            /// <summary>
            /// Evaluated with the angle between the ground normal and up, so flat ground gives 1
            /// and a 90 degree wall gives 0; with these flat-tangent keys a 45 degree slope gives
            /// 0.5.
            /// </summary>
            public AnimationCurve SlopeCurveModifier = new AnimationCurve(new Keyframe(-90.0f, 1.0f), new Keyframe(0.0f, 1.0f), new Keyframe(90.0f, 0.0f));
            /// <summary>
            /// Keeps its last value whenever input is zero, because the update returns early then.
            /// </summary>
            [HideInInspector] public float CurrentTargetSpeed = 8f;

            private bool m_Running;

            public void UpdateDesiredTargetSpeed(Vector2 input)
            {
                // With no input nothing changes, so the speed and the running flag from the last
                // move are kept.
                if (input == Vector2.zero) return;

                // Later checks override earlier ones, so diagonal input ends on the forward or
                // backward speed: input (1, 1) gives StrafeSpeed, then ForwardSpeed 8, and 16 with
                // the run key held.
                if (input.x > 0 || input.x < 0)
                    CurrentTargetSpeed = StrafeSpeed;

                if (input.y < 0)
                    CurrentTargetSpeed = BackwardSpeed;

                if (input.y > 0)
                    CurrentTargetSpeed = ForwardSpeed;

                // The run key is read through Input directly, not through the cross-platform input
                // manager used for the axes.
                if (Input.GetKey(RunKey))
                {
                    CurrentTargetSpeed *= RunMultiplier;
                    m_Running = true;
                }
                else
                    m_Running = false;
            }

            public bool Running
            {
                get { return m_Running; }
            }
        }

        [Serializable]
        public class AdvancedSettings
        {
            /// <summary>
            /// Also lets RotateView turn the velocity with the view while airborne.
            /// </summary>
            public bool airControl; // can the user control the direction that is being moved in the air
            /// <summary>
            /// Extra reach of the ground cast below the bottom of the capsule.
            /// </summary>
            public float groundCheckDistance = 0.01f;
            public float stickToGroundHelperDistance = 0.5f;
            /// <summary>
            /// Multiplies horizontal velocity on every grounded physics step; at 0.9, ten steps
            /// leave about 35 percent of the speed.
            /// </summary>
            public float dragOnGroundCoef = 0.9f;   // defines the deacceleration when on ground
        }

        private Camera cam;
        public MovementSettings movementSettings = new MovementSettings();
        public mgMouseLook mouseLook = new mgMouseLook();
        public AdvancedSettings advancedSettings = new AdvancedSettings();
        private Rigidbody m_RigidBody;
        private CapsuleCollider m_Capsule;
        
        private float m_YRotation;
        private Vector3 m_GroundContactNormal;
        /// <summary>
        /// m_Jump is set in Update and cleared each FixedUpdate; m_Jumping spans the time from push
        /// until the next landing.
        /// </summary>
        private bool m_Jump, m_PreviouslyGrounded, m_Jumping, m_IsGrounded;
        /// <summary>
        /// Scales the slope factor; on flat ground the movement impulse is multiplied by 10.
        /// </summary>
        public float curveHelperPush = 10f;

        LayerMask layerMaskGround;

        public Vector3 Velocity
        {
            get { return m_RigidBody.velocity; }
        }

        public bool Grounded
        {
            get { return m_IsGrounded; }
        }

        public bool Jumping
        {
            get { return m_Jumping; }
        }

        public bool Running
        {
            get 
            {
 				return movementSettings.Running;
            }
        }

        private void Start()
        {
            // Mask of every layer except "Player", used by GroundCheck so the cast skips colliders
            // on that layer.
            layerMaskGround = ~(1 << LayerMask.NameToLayer("Player"));

            // Camera.main must exist at this point, since mouse look is initialized with its
            // transform.
            cam = Camera.main;
            m_RigidBody = GetComponent<Rigidbody>();
            m_Capsule = GetComponent<CapsuleCollider>();
            mouseLook.Init (transform, cam.transform);
        }


        private void Update()
        {
            // Disable your own rotation when "tracking is off"
            if (!Game.cursorIsDefault)
                RotateView();

            // The flag is only set here and cleared in FixedUpdate, so a press between physics
            // steps is not lost.
            if (CrossPlatformInputManager.GetButtonDown("Jump") && !m_Jump)
            {
                m_Jump = true;
            }
        }


        private void FixedUpdate()
        {
            GroundCheck();
            Vector2 input = GetInput();

            // Force is added only for nonzero input, and only when grounded unless airControl is
            // on.
            if ((Mathf.Abs(input.x) > float.Epsilon || Mathf.Abs(input.y) > float.Epsilon) && (advancedSettings.airControl || m_IsGrounded))
            {
                // always move along the camera forward as it is the direction that it being aimed at
                Vector3 desiredMove = transform.forward*input.y + transform.right*input.x;
                // Each component is scaled by the target speed; full forward input on a level
                // transform gives an impulse of 8 before the slope factor.
                desiredMove.x = desiredMove.x*movementSettings.CurrentTargetSpeed;
                desiredMove.z = desiredMove.z*movementSettings.CurrentTargetSpeed;
                desiredMove.y = desiredMove.y*movementSettings.CurrentTargetSpeed;
                // Squared values avoid a square root: with target 8, a speed of 7 (49 < 64) still
                // gets pushed, a speed of 9 does not.
                if (m_RigidBody.velocity.sqrMagnitude <
                    (movementSettings.CurrentTargetSpeed*movementSettings.CurrentTargetSpeed))
                {
                    // The slope factor weakens the push on steep ground and gives the full 10
                    // times on flat ground or in the air.
                    m_RigidBody.AddForce(desiredMove * SlopeMultiplier(), ForceMode.Impulse);
                }
            }

            if (m_IsGrounded)
            {
                // Drag touches only x and z, so falling and jumping speed are not damped.
                m_RigidBody.velocity = new Vector3(m_RigidBody.velocity.x * advancedSettings.dragOnGroundCoef, m_RigidBody.velocity.y, m_RigidBody.velocity.z * advancedSettings.dragOnGroundCoef);

                if (m_Jump)
                {
                    // Vertical speed is zeroed first, so the jump impulse gives the same lift
                    // whether the character was moving up or down a slope.
                    m_RigidBody.velocity = new Vector3(m_RigidBody.velocity.x, 0f, m_RigidBody.velocity.z);

                    push(new Vector3(0f, movementSettings.JumpForce, 0f)); // Works, sets m_Jumping at true

                    print("movementSettings.JumpForce=" + movementSettings.JumpForce);
                    print("newvel=" + m_RigidBody.velocity);
                }

                // A grounded, idle, slow character that is not jumping is put to sleep, so it
                // stays still until a later force wakes it.
                if (!m_Jumping && Mathf.Abs(input.x) < float.Epsilon && Mathf.Abs(input.y) < float.Epsilon && m_RigidBody.velocity.magnitude < 1f)
                {
                    m_RigidBody.Sleep();
                }
            }
            else
            {
                // No drag while airborne.
                m_RigidBody.drag = 0f;
                // m_PreviouslyGrounded holds the previous step's result, so this runs only on the
                // first step after leaving the ground without a jump, such as walking off a crest.
                if (m_PreviouslyGrounded && !m_Jumping)
                {
                    StickToGroundHelper();
                }
            }
            // Cleared every step, so a jump pressed while airborne is dropped rather than queued
            // for landing.
            m_Jump = false;
        }
        /// <summary>
        /// Zeroes drag, adds an impulse and marks the character as jumping, which blocks sleeping
        /// and the stick-to-ground helper until GroundCheck sees a landing.
        /// </summary>
        public void push(Vector3 force)
        {
            //stick to ground will be broken
            m_RigidBody.drag = 0f;
            m_RigidBody.AddForce(force, ForceMode.Impulse);
            m_Jumping = true;

        }
        
        float SlopeMultiplier()
        {
            // When airborne the normal is Vector3.up, so the angle is 0 and the flat-ground value
            // is used.
            float angle = Vector3.Angle(m_GroundContactNormal, Vector3.up);
            return movementSettings.SlopeCurveModifier.Evaluate(angle) * curveHelperPush;
        }


        private void StickToGroundHelper()
        {
            RaycastHit hitInfo;
            // Half the height minus the radius puts the cast sphere's bottom at the capsule's
            // bottom; height 2, radius 0.5 and distance 0.5 give a reach of 1.0. No layer mask is
            // passed here.
            if (Physics.SphereCast(transform.position, m_Capsule.radius, Vector3.down, out hitInfo,
                                   ((m_Capsule.height/2f) - m_Capsule.radius) +
                                   advancedSettings.stickToGroundHelperDistance))
            {
                // Only surfaces under 85 degrees count; projecting onto the surface plane removes
                // the velocity part leaving the surface, so the character follows a downward slope
                // instead of lifting off.
                if (Mathf.Abs(Vector3.Angle(hitInfo.normal, Vector3.up)) < 85f)
                {
                    m_RigidBody.velocity = Vector3.ProjectOnPlane(m_RigidBody.velocity, hitInfo.normal);
                }
            }
        }


        private Vector2 GetInput()
        {
            
            // Reading the input also updates the target speed, so it must run before FixedUpdate
            // uses CurrentTargetSpeed.
            Vector2 input = new Vector2
                {
                    x = CrossPlatformInputManager.GetAxis("Horizontal"),
                    y = CrossPlatformInputManager.GetAxis("Vertical")
                };
			movementSettings.UpdateDesiredTargetSpeed(input);
            return input;
        }


        private void RotateView()
        {
            //avoids the mouse looking if the game is effectively paused
            if (Mathf.Abs(Time.timeScale) < float.Epsilon) return; 

            // get the rotation before it's changed
            float oldYRotation = transform.eulerAngles.y;

            // Mouse look turns the body and the camera; the yaw change is measured against the
            // value saved just before.
            mouseLook.LookRotation (transform, cam.transform);

            if (m_IsGrounded || advancedSettings.airControl)
            {
                // Rotate the rigidbody velocity to match the new direction that the character is looking
                Quaternion velRotation = Quaternion.AngleAxis(transform.eulerAngles.y - oldYRotation, Vector3.up);
                m_RigidBody.velocity = velRotation*m_RigidBody.velocity;
            }


        }

        

        /// sphere cast down just beyond the bottom of the capsule to see if the capsule is colliding round the bottom
        private void GroundCheck()
        {
            // Saved before the cast so that a landing and the first airborne step can be detected.
            m_PreviouslyGrounded = m_IsGrounded;
            // Same reach as the stick-to-ground cast but with groundCheckDistance and the ground
            // mask.
            RaycastHit[] hitInfo = Physics.SphereCastAll(transform.position, m_Capsule.radius, Vector3.down, (m_Capsule.height/2f) - m_Capsule.radius + advancedSettings.groundCheckDistance, layerMaskGround);
            // normal can belong to any collider

            if (hitInfo.Length != 0)
            {
                m_IsGrounded = true;
                // A single hit supplies the normal directly.
                if (hitInfo.Length == 1)
                {
                    m_GroundContactNormal = hitInfo[0].normal;
                }
                else // more than 1 collider at the same position
                {
                    // priority for ground
                    m_GroundContactNormal = hitInfo[0].normal;
                    // Starts from the first hit's normal, and each MeshCollider hit overrides it,
                    // so the last MeshCollider in the array wins.
                    for (int i = 0; i < hitInfo.Length; i++)
                    {
                        RaycastHit hit = hitInfo[i];
                        if (hit.collider.GetType() == typeof(MeshCollider))
                        {
                            m_GroundContactNormal = hit.normal;
                        }
                    }

                }
            }
            else
            {
                m_IsGrounded = false;
                // Vector3.up keeps SlopeMultiplier at its flat-ground value while airborne.
                m_GroundContactNormal = Vector3.up;
            }

            // m_Jumping is cleared only on the step where the character changes from airborne to
            // grounded.
            if (!m_PreviouslyGrounded && m_IsGrounded && m_Jumping)
            {
                m_Jumping = false;
            }
        }
    }
}
