using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
    /// <summary>
    /// handles car spawning, entering/exiting and damage forwarding
    /// </summary>
    public class CarManager : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is the car prefab and index 1 the jet prefab; spawn points whose TypeTag is
        /// "jet" use index 1, every other spawn point uses index 0.
        /// </summary>
        public GameObject[] carPrefabs;
        
        public PlayerEntity[] cars;
        /// <summary>
        /// Net IDs start at 1 and follow spawn point order, so a car's slot in cars is its net ID
        /// minus one.
        /// </summary>
        public int cCarNetID;//server counter

        Game g;

        void Awake(){
            g = Game.s;
        }

        void Start()
        {
            if (carPrefabs.Length > 0)
            {
                GameObject[] objs = GameObject.FindGameObjectsWithTag("SpawnCar");                
                // The array is sized by the number of "SpawnCar"-tagged objects, but the loop
                // walks the names SpawnCar1, SpawnCar2 and so on until a name is missing. A gap in
                // the numbering stops spawning early and leaves later slots null. More named
                // points than tagged objects overflows the array.
                cars = new PlayerEntity[objs.Length];
                cCarNetID = 1;
                while (GameObject.Find("SpawnCar" + cCarNetID) != null){
                    GameObject carSpawnHolder = GameObject.Find("SpawnCar" + cCarNetID);
                    int carType = 0;
                    if (carSpawnHolder.GetComponent<TypeTag>().ttag == "jet") {
                        carType = 1;
                    }
                    GameObject prefabClone = Instantiate(carPrefabs[carType], carSpawnHolder.transform.position, carSpawnHolder.transform.rotation) as GameObject;
                    prefabClone.GetComponent<PlayerEntity>().netID = cCarNetID;
                    prefabClone.GetComponent<PlayerEntity>().isPickUp = true; //vacant until a player gets in
                    prefabClone.GetComponent<PlayerEntity>().init(); //a vehicle ready to be entered (Game.enterCar inserts the player only)
                    // Keeps the spawn pose in its own object, so it stays put while the car drives
                    // away.
                    Transform _spawnTF = new GameObject().transform;
                        _spawnTF.position = carSpawnHolder.transform.position;
                        _spawnTF.rotation = carSpawnHolder.transform.rotation;
                    prefabClone.GetComponent<PlayerEntity>().spawnTF = _spawnTF;
                    cars[cCarNetID - 1] = prefabClone.GetComponent<PlayerEntity>(); //telescoped value to begin at 0
                    cCarNetID++;
                }
            }
            StartCoroutine(carJanitor()); //checks if any occupied car has lost its player and frees it
        }
        IEnumerator carJanitor(){
            while (cars.Length > 0){
                foreach (PlayerEntity car in cars) {
                    if (car.player == null && !car.isPickUp){
                        exitPlayer(car.netID, 0); //0 photonviewID is for np players
                    }                    
                }
                yield return new WaitForSeconds(3F);
            }
        }

        /// <summary>
        /// for debug purposes
        /// </summary>
        public void spawnCarNearPlayer(Player _player)
        {
            //find and enable an available car
            PlayerEntity carAvailable = getAvailableCar();
            if (carAvailable != null)
            {
                // Puts the car 30 units in front of the player and 30 units above them.
                carAvailable.tf.position = _player.tf.position + (_player.tf.forward * 30) + (Vector3.up * 30);
            }
        }
        public PlayerEntity getAvailableCar()
        {
            //find and return an available carm, otherwise return null
            foreach (PlayerEntity car in cars)
            {
                // Only a vacant pick-up car counts; the first match in array order wins.
                if (car.player == null && car.isPickUp)
                {
                    return car;
                }
            }
            return null;
        }
        public void causeDamage(PlayerEntity _damagedCar, float _dmg){
            //causes damage on the client, adds health for the car in all cases (so it is consistent on both players)            
            _dmg *= _damagedCar.armorCoef;
            _damagedCar.addHealth(_dmg, PlayerEntity.InjuryCause.None);
            g.informDmg(Mathf.FloorToInt(_dmg), _damagedCar.tf.position, _damagedCar.rb.velocity);            
        }
        /// <summary>
        /// Returns true when the player was seated or is the local client. Returns false when no
        /// car has that net ID or the car is not a pick-up.
        /// </summary>
        public bool insertPlayer(int _carNetID, int _viewID) 
        {
            //the local client is already handled
            if (g.client != null && _viewID == g.client.photonID){
                return true;
            }   

            //get player game obj
            Player thisPlayer = g.getPlayerWithPhotonID(_viewID);
            
            //get the correct car object
            PlayerEntity thisCar = getCarByNetID(_carNetID);
            if (thisCar != null && thisCar.isPickUp) {
                thisCar.insertPlayer(thisPlayer);

                //disable player's collider until they exit the car
                thisPlayer.tf.GetComponent<CharacterController>().enabled = false;
                return true;
            } else {
                //couldn't find the car with the net ID or the player is in the wrong spawn state
                if (thisCar == null){
                    print("WARNING!  Player: " + _viewID + " cannot enter car because the _carNetID:" + _carNetID + " cannot be found!  (ABORT)");
                } else if (!thisCar.isPickUp){
                    print("Player: " + _viewID + " cannot enter car because it is already occupied!  (ABORT)");
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true when the player was ejected or the view ID is the local client's. Returns
        /// false when the car is missing or already vacant.
        /// </summary>
        public bool exitPlayer(int _netID, int _viewID)
        {
            //the local client is already handled
            if (g.client != null && _viewID == g.client.photonID){
                return true;
            }   

            //get player game obj
            Player thisPlayer = g.getPlayerWithPhotonID(_viewID);

            //get the correct car object
            mgCar thisCar = getCarByNetID(_netID);            
            if (thisCar != null && !thisCar.isPickUp){                
                print("Exiting player: " + _viewID + " from Car: " + _netID);
                thisCar.ejectPlayer();
                //re-enable the player's collider                
                StartCoroutine(startDelayedColliderEnable(thisPlayer));
                return true;
            } else {
                //couldn't find the car with the net ID or the player is in the wrong spawn state
                if (thisCar == null){
                    print("WARNING!  Player: " + _viewID + " cannot exit car because the _carNetID:" + _netID + " cannot be found!  (ABORT)");
                } else if (thisCar.isPickUp){
                    print("Player: " + _viewID + " cannot exit car because it is already Vacant!  (ABORT)");
                }
                return false;
            }
        }
        IEnumerator startDelayedColliderEnable(Player _player){
            yield return new WaitForSeconds(4F);
            // The player may have been destroyed or got back into a car during the wait; either
            // case leaves the collider off.
            if (_player != null && _player.tf.GetComponent<CharacterController>() != null && _player.isInCar == false){
                _player.tf.GetComponent<CharacterController>().enabled = true;
            }
        }
        mgCar getCarByNetID(int _carNetID)
        {
            foreach (mgCar car in cars)
            {
                if (car.netID == _carNetID)
                {
                    return car;
                }
            }
            return null;
        }
    }
}
