using UnityEngine;

namespace Zalritor
{
    [System.Serializable]
    public class Offroad_Wheel
    { // a simple class to store references to each wheel's collider, and some variables to apply settings to each wheel
        public WheelCollider wheelCollider;
        public bool Steering; // steerable wheels?
        public float brakeTorq; //brake multiplier
    }

    public class OffroadCarController :  ExposableMonobehaviour
    {
        mgCar car;
        public Offroad_Wheel[] Wheels;
        public float MotorPower;
        [Space(10)]
        public float tireAngle = 40.0f; // maximum angle that the wheels can steer
        public Transform CenterOfMass;   // empty transform that we set as the car's center of mass (allows us to control how stable the car feels while moving)
        // some internal variables:
        Rigidbody rb;
        SuspensionOffroadCar suspension;

        float steerAngle; // new steerAnge calculated by the script
        
        // anti-roll stuff:
        public float AngFrict = 0.95f;
        public float maxSteerVel = 10; // max velocity used to limit the car's rotation velocity. used to keep the car from flipping too easily
        public float yRotDampCoef = 0.8f;

        // when initializing the script:
        void Start()
        {
            car = GetComponent<mgCar>();
            rb = GetComponent<Rigidbody>();
            suspension = GetComponent<SuspensionOffroadCar>();
            SetCenterOfMass();
        }

        // called every physics step
        void FixedUpdate()
        {
            car.wheelsOnGround = 0; // will be incremented for each wheel that's grounded
            foreach (Offroad_Wheel wheel in Wheels)
            {
                if(wheel.wheelCollider.isGrounded)
                {
                    car.wheelsOnGround ++;
                }

                wheel.wheelCollider.motorTorque = car.engineThrottle * MotorPower;

                steerAngle = car.steer;
                if (wheel.Steering) // this wheel can steer? apply the new steering angle
                    wheel.wheelCollider.steerAngle = steerAngle * tireAngle;
            }

            // apply throttle force
            if (car.wheelsOnGround > 0) // throttle is disabled in the air
            {
                Vector3 ff = car.tf.forward * car.engineThrottle * rb.mass * car.throttleCoef;
                rb.AddForce(ff);
            }

            if (car.turboActive)
            {
                float turboCoef = (car.wheelsOnGround > 0) ? 1 : car.airborneThrottleCoef;
                car.rb.AddForce(car.tf.forward * rb.mass * turboCoef * car.turboThrottleCoef, ForceMode.Force); //  turbo
            }

            // update angular velocity:
            Vector3 localAngVel = transform.InverseTransformDirection(rb.angularVelocity);

            float airSteerCoef = 1;
            float yRotSteerCoef = 1;
            float curSteer = car.steer;

            if (car.wheelsOnGround == 0)  // car is in air
            {
                airSteerCoef = (car.canSteerInAir) ? car.airSteerFrict : 0; // can the car rotate around y axis when in the air? if so, with how much torque? 
            }
            else // on the ground
            {
                if (car.throttle == 0 && Mathf.Sign(car.prevSteerDir) == Mathf.Sign(car.steer))
                {
                }
                else
                {
                    // Works ! don't remove
                    if ((car.throttle >= 0 && car.relativeVelocity.z > 0)) //// car is moving FORWARD OR not moving
                        yRotSteerCoef = 1;
                    else if (car.throttle < 0) // reverse
                        yRotSteerCoef = -1;
                }
                car.prevSteerDir = car.steer;
            }
            //dampening Y rot, so that steering is faster as the car is slower:

            car.prevSteerDir = car.steer;

            // original formula: relVel.z / maxVel
            float speedDampCoef = 1 - Mathf.Abs(car.relativeVelocity.z) * car.rotSpeedToVelCoef;
            if (speedDampCoef < 0.001f) // prevent from getting 0 (full stop)
                speedDampCoef = 0.001f;

            // add steer to y rot
            if(Mathf.Abs(localAngVel.y) < maxSteerVel)
                localAngVel.y += (steerAngle * yRotSteerCoef * car.steerCoef);

            localAngVel.y *= yRotDampCoef; // anti-roll
            localAngVel.y *= speedDampCoef * airSteerCoef; // smoothing steer at high speed- slow speed = faster steer

            rb.angularVelocity = transform.TransformDirection(localAngVel);  // set the new angular velocity
            rb.angularVelocity *= AngFrict; // friction


            if (car.wheelsOnGround > 0)
            {
                // friction:
                // cancel out sliding
                Vector3 tmpRelVel = transform.InverseTransformVector(rb.velocity);
                tmpRelVel.x *= car.groundFrict;
                tmpRelVel.z *= car.groundFrict;
                rb.velocity = transform.TransformVector(tmpRelVel);
            }
            else
            {
                // deaden air velocity
                Vector3 rbv = rb.velocity;
                rbv.x *= car.airFrict;
                rbv.z *= car.airFrict;
                rb.velocity = rbv;
            }
        }


        void SetCenterOfMass()
        { // just a function to set the center of mass for the car to the position of the empty transform we've set
            if (CenterOfMass == null) return; // no center of mass set? return
            if (transform.InverseTransformPoint(CenterOfMass.position) == rb.centerOfMass) return; // center of mass already set as we want? return
            // oherwise set the center of mass to the CenterOfMass localposition
            rb.centerOfMass = transform.InverseTransformPoint(CenterOfMass.transform.position);
        }
    }
}
