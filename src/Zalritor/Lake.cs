/*
 * Flags the client's car as in the lake while its "NetSphere" collider is inside this trigger;
 * while that car is below the surface, the main camera is held at least minCamHeight above the
 * water, the car is held no deeper than maxDepth, and its depth is recorded. Projectiles entering
 * the trigger splash and are otherwise ignored. Each Lake adds itself to the static lakes list on
 * Start, and destroying or disabling any one sets the whole list to null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
    public class Lake : MonoBehaviour
    {
        public static List<Lake> lakes;
        public Transform waterSurfaceTF;
        /// <summary>
        /// A value of 0 or less turns off the camera clamp.
        /// </summary>
        public float minCamHeight = 4;
        public float maxDepth = 3;
        public float underwaterFogDist = 200;
        public Color underwaterFogColor;
        float waterY;
        mgCar car;
        bool playerIsInWater = false;
        bool fogEnabledAboveWater;
        BoxCollider boxCol;
        void Start(){
            if (lakes == null)
                lakes = new List<Lake>();
            lakes.Add(this);
            boxCol = GetComponent<BoxCollider>();
            fogEnabledAboveWater = RenderSettings.fog;
            // Water height is read once at Start.
            waterY = waterSurfaceTF.position.y;
        }

        void OnDestroy(){
            lakes = null;
        }

        void OnDisable()
        {
            lakes = null;
        }

        void OnTriggerEnter(Collider col){
            if(col.transform.root.tag=="Bullet"){
                col.transform.root.GetComponent<mgProjectile>().splash();
                return;
            }
            // The client's car is looked up on the first non-bullet trigger once the client
            // exists.
            if(car==null){
                if (Game.s.client != null)
                    car = Game.s.client.drivingCar;
                else
                    return;
            }
            if(col.transform.root.tag != "Player")
                return;
            if(col.transform.name != "NetSphere")
                return;
            // Only the client's own car is tracked.
            if (!car || col.transform.root != car.tf.root)
                return;
            car.isInLake = true;
        }
        void OnTriggerExit(Collider col){
            if(col.transform.root.tag != "Player")
                return;
            if(col.transform.name != "NetSphere")
                return;
            if (!car || col.transform.root != car.tf.root)
                return;
            car.isInLake = false;
        }
        void FixedUpdate(){
            if(car==null)
                return;
            // Nothing happens unless the car is flagged in the lake and at or below the surface.
            if(!car.isInLake || car.tf.position.y > waterY)
                return;

            if(minCamHeight>0 && Camera.main.transform.position.y<waterY+minCamHeight){
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,waterY+minCamHeight,Camera.main.transform.position.z);
            }
            // With waterY 10 and maxDepth 3, a car at y 5 is moved up to 7.
            if(car.tf.position.y < waterY - maxDepth){
                car.tf.position = new Vector3(car.tf.position.x,waterY-maxDepth,car.tf.position.z);
            }
            // Positive below the surface and at most maxDepth, 3 in the example above.
            car.underwaterDepth = waterY - car.tf.position.y;
        }
    }
}
