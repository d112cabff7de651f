/*
 * Runs a defend round in which victims spawn around their home buildings, bots pick victims to
 * attack, and escape vehicles carry victims away for a reward. Start scales difficulty, victim
 * count and the bot spawn limit by the chosen map and gathers victim homes from the scene. The
 * game then calls startGame to spawn bots, an escape vehicle and the victims. Bots call back in to
 * pick victims, homes and the nearest escape vehicle, and to report rescues, abductions, destroyed
 * homes and kills. Every ending goes through endRound, which fires when all victims are rescued or
 * abducted, no homes remain, the player's lives run out or the kill total reaches the spawn limit.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
    public class GameManagerDefend : MonoBehaviour {
        [Range (0f, 100f)]
        public float difficultyLevel = 50f;
        public string victimName = "Cow";
        /// <summary>
        /// Base count; Start adds five per map past the first, so map 3 gives 35 with the default,
        /// and the rescued plus abducted total is compared against it.
        /// </summary>
        public int totalVictims = 25;
        public int playerLivesRemaining = 3;
        public List<Building> testDefendTargets;
        [HideInInspector]
        public List<Building> victimHomes;
        [HideInInspector]
        public int numVictimsRescued;
        [HideInInspector]
        public int totalBucksEarnedForRescues;
        public GameObject victimPrefab;
        [HideInInspector]
        public Transform escapeVehicleSpawnTF;
        /// <summary>
        /// Vehicles that are waiting or flying: spawnVictimEscapeVehicle adds to it and
        /// finishFlyAway removes from it.
        /// </summary>
        public List<mgCar> escapeVehicles;
        public bool startVictimsIntendEscape;
        [HideInInspector]
        public int totalVictimsAbducted;
        [HideInInspector]
        public List<Victim> victims;
        [HideInInspector]
        public CanvasDefender canvas;
        /// <summary>
        /// Singleton set in Awake, which Start itself reads for difficultyLevel.
        /// </summary>
        public static GameManagerDefend s;

        void Awake () {
            s = this;
        }

		// Use this for initialization
		void Start () {
            // Clamping the map id to at least 1 keeps the per-map bonuses below from going
            // negative.
            if (ClientData.chosenMapID < 1) {
                print ("OOPS! ClientData.chosenMapID<1 !");
                ClientData.chosenMapID = 1;
            }
            // For map 4, difficulty and victims each rise by 15, the spawn limit becomes 8, and
            // one extra bot is added because the map is past 3.
            s.difficultyLevel += (ClientData.chosenMapID - 1) * 5;
            totalVictims += (ClientData.chosenMapID - 1) * 5;

            BotManager.s.maxSpawnCount = 4 + ClientData.chosenMapID;

            if (ClientData.chosenMapID > 3) {
                BotManager.s.totalBots++;
            }


            canvas = Game.s.canvasUI.GetComponent<CanvasDefender>();
            canvas.init (this);

            //enable/disable test victimHomes
            if (testDefendTargets.Count > 0) {
                foreach (Building victimHome in testDefendTargets) {
                    // Test homes are shown only when there is no MapManager or it is disabled.
                    victimHome.gameObject.SetActive (!MapManager.s || MapManager.s.isEnabled == false);
                }
            }

            //Check for victimHomes..
            Building[] victimHomesArray = FindObjectsOfType<Building>();

            // FindObjectsOfType finds only active objects, so test homes disabled above are not
            // gathered as victim homes.
            if (victimHomesArray.Length > 0) {
                foreach (Building victimHome in victimHomesArray) {
                    print (victimHome);
                    if (victimHome.isVictimHome == false) {
                        continue;
                    }
                    victimHomes.Add (victimHome);
                }
            }
        }

        //rather than Start(), this is called directly by Game.s after initializing the Player components (which Start depends on)
        public void startGame () {
            print ("GameManagerDefend: startGame()");
            if (victimHomes.Count == 0) return; // a world places its homes with its first tile, whose MapManager starts the game again
            BotManager.s.startSpawnBots ();
            spawnVictimEscapeVehicle ();

            if (victimHomes.Count > 0) {
                // Victims are dealt round-robin across homes: with 3 homes and 25 victims, the
                // homes get 9, 8 and 8.
                int homeIndex = 0;
                //spawn victims
                victims = new List<Victim> ();
                for (int i = 0; i < totalVictims; i++) {
                    var newVictim = Instantiate (victimPrefab).GetComponent<Victim> ();
                    Building home = victimHomes[homeIndex].GetComponent<Building>();
                    newVictim.homeBuilding = home;
                    // Each victim is placed at its home plus the offset from mgExtensions.rnd,
                    // raised five units.
                    newVictim.tf.position = home.tf.position + mgExtensions.rnd(newVictim.tf.position, 40) + Vector3.up * 5;
                    if (startVictimsIntendEscape) {
                        // This needs a vehicle in escapeVehicles; the spawnVictimEscapeVehicle
                        // call above supplies index 0.
                        newVictim.assignSavior (escapeVehicles [0].player);
                    }
                    
                    victims.Add (newVictim);
                    homeIndex++;
                    if (homeIndex >= victimHomes.Count)
                        homeIndex = 0;
                }
            }

            canvas.updateStats ();

        }
        /// <summary>
        /// Plays the takeoff and spawns a replacement escape vehicle four seconds later, so a new
        /// one is waiting while the loaded one leaves.
        /// </summary>
        public void startFlyAway (BotBrain botSavior) {
            botSavior.gameObject.GetComponent<CarSound>().takeOff();
            Invoke ("spawnVictimEscapeVehicle", 4);
        }
        /// <summary>
        /// The bonus grows with the running total: with bucksPerVictimRescued at 10, a load of 2
        /// after 3 earlier rescues pays 50 + 5 * 10 = 100, once per call rather than per passenger.
        /// </summary>
        public void rewardRescue (BotBrain botSavior) {
            List<Player> passengers = botSavior.player.drivingCar.passengers;
            if (passengers.Count > 0) {
                numVictimsRescued += passengers.Count;
                int bonus = 50 + numVictimsRescued * canvas.bucksPerVictimRescued;
                ClientData.s.Bucks += bonus;
                totalBucksEarnedForRescues += bonus;
                canvas.showInfo (numVictimsRescued + " " + victimName + "s Rescued!", 3, Color.white);
                canvas.updateStats ();
            }
            else {
                print ("OOPS! this rescue vehicle has no passengers! " + botSavior.player.drivingCar);
            }
        }
        public void finishFlyAway (BotBrain botSavior) {
            if (numVictimsRescued + totalVictimsAbducted == totalVictims) { //every cow rescued or abducted: the rescued stay in victims
                endRound ();
            }

            // Passengers jump out and the car leaves the list before its bot object is destroyed,
            // so later nearest-vehicle searches no longer see it.
            botSavior.player.drivingCar.allPassengersJumpOut (true);
            escapeVehicles.Remove (botSavior.player.drivingCar);
            Destroy (botSavior.gameObject);
        }
        public void assignEscapeVehicleSpawn (Transform tf) {
            print ("assignEscapeVehicleSpawn: " + tf);
            escapeVehicleSpawnTF = tf;
        }

        void spawnVictimEscapeVehicle () {
            // A bot of kind 3 on the client's team spawns at the assigned transform; it is told to
            // wait for passengers and flagged as an escape vehicle before being tracked.
            Player vehicle = BotManager.s.spawnBot (3, Game.s.client.teamName, escapeVehicleSpawnTF);
            vehicle.curEntity.botBrain.intendWaitForPassenger ();
            vehicle.nickname = "Escape Vehicle"; // not the number of the UFO that BotManager spawns next

            vehicle.drivingCar.isEscapeVehicle = true;
            escapeVehicles.Add (vehicle.drivingCar);
        }

        public void addVictimHome (Building building) {
            victimHomes.Add (building);
        }

        public Building getIdealVictimHomeToAttack (BotBrain botBrain) {
            // Picks a home uniformly at random, ignoring the bot's position; victimHomes must not
            // be empty.
            return victimHomes[Random.Range(0, victimHomes.Count)];
        }

        public mgCar getEscapeVehicleNearest (Vector3 pos) {
            // Returns null when there are no escape vehicles.
            float sqrDistMin = Mathf.Infinity, sqrDist = 0;
            mgCar car, closestCar = null;
            for (int i = 0; i < escapeVehicles.Count; i++) {
                car = escapeVehicles[i];
                print ("escapeVehicle: " + car);
                sqrDist = Vector3.SqrMagnitude (car.tf.position - pos);
                if (sqrDist < sqrDistMin) {
                    sqrDistMin = sqrDist;
                    closestCar = car;
                }
            }
            return closestCar;
        }

        //assign a victim to the bot
        public Victim chooseVictim (BotBrain botBrain) {
            //unassign current victim if exists
            Victim prevVictim = botBrain.attackVictim;
            // This is a distance that getIdealVictim squares, so 45 becomes 2025; only victims at
            // least that far from their home target qualify. With no homes left, any free victim
            // qualifies.
            float minSqrDistStrayed = 45;
            if (victimHomes.Count == 0)
                minSqrDistStrayed = 0;

            Victim victim = getIdealVictim (botBrain.transform.position, minSqrDistStrayed);

            if (victim == null) {
                print ("No ideal victim found!");
            }
            else {
                victim.assignAttacker (botBrain.player);
            }

            // The previous victim is released only when it differs from the new choice, so
            // re-choosing the same one keeps its attacker; a null choice releases it too.
            if (prevVictim) {
                //unassign previous victim
                if (victim != prevVictim) {
                    print ("Assign prevVictim.attacker to null!");
                    prevVictim.assignAttacker (null);
                }
            }
            return victim;
        }
        public Victim getIdealVictim (Vector3 pos, float minSqrDistStrayed = 0) {
            minSqrDistStrayed *= minSqrDistStrayed;
            // Score is the squared distance to the bot minus half the victim's squared distance
            // from its home target, so strays win. A victim 30 away and 40 from home scores 900 -
            // 800 = 100, beating one 20 away and 10 from home at 400 - 50 = 350. Victims already
            // attacked or escaping are skipped, and null comes back if none qualify.
            float sqrDistMin = 999999, sqrDist = 0;
            Victim v, closestVictim = null;
            for (int i = 0; i < victims.Count; i++) {
                v = victims[i];
                if (v.attacker || v.isEscaping || v.sqrDistToHomeTarget < minSqrDistStrayed)
                    continue;

                sqrDist = Vector3.SqrMagnitude (v.tf.position - pos);
                sqrDist -= v.sqrDistToHomeTarget * 0.5f;
                if (sqrDist < sqrDistMin) {
                    sqrDistMin = sqrDist;
                    closestVictim = v;
                }
            }

            return closestVictim;
        }

        //get the closest building home entrance
        public GameObject getClosestVictimHomeEntrance (Vector3 pos, bool includingGoal = false) {
            float sqrDistMin = Mathf.Infinity, sqrDist = 0;
            Transform bldgTF, closestBldgTF = null;

            for (int i = 0; i < victimHomes.Count; i++) {
                if (victimHomes[i].gameObject.GetActive () == false)
                    continue;
                sqrDist = Vector3.SqrMagnitude (victimHomes[i].transform.position - pos);
                if (sqrDist < sqrDistMin) {
                    sqrDistMin = sqrDist;
                    closestBldgTF = victimHomes[i].transform;
                }
            }

            //then pick the nearest entrance child..
            Transform[] entrances;
            Transform closestEntrance = null;
            sqrDistMin = Mathf.Infinity;
            if (closestBldgTF) {
                //..unless includingGoal
                if (includingGoal) {
                    return closestBldgTF.Find ("Goal").gameObject;
                }
                else {
                    entrances = closestBldgTF.GetComponentsInChildren<Transform>();
                }

                for (int i = 0; i < entrances.Length; i++) {
                    // GetComponentsInChildren includes the building's own transform, so it is
                    // skipped.
                    if (entrances[i] == closestBldgTF)
                        continue;
                    if (entrances[i].tag != "Entrance")
                        continue;
                    sqrDist = Vector3.SqrMagnitude (entrances[i].position - pos);
                    if (sqrDist < sqrDistMin) {
                        sqrDistMin = sqrDist;
                        closestEntrance = entrances[i];
                    }
                }
                if (closestEntrance) {
                    return closestEntrance.gameObject;
                }
            }
            if (closestBldgTF != null) {
                return closestBldgTF.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Victims no longer in the list are ignored, so abducting the same victim twice counts
        /// once.
        /// </summary>
        public void abductVictim (Victim victim, UFO ufo) {
            if (victims.Contains (victim) == false)
                return;

            totalVictimsAbducted++;
            victim.abducted ();
            victims.Remove (victim);

            Destroy (victim.gameObject);
            canvas.updateStats ();
            
            if (totalVictimsAbducted + numVictimsRescued == totalVictims) { //not victims.Count: a rescued cow stays in it
                // The round ends three seconds later, plus endRound's own four-second delay.
                Invoke ("endRound", 3);
            }
        }

        /// <summary>
        /// endRound only schedules the ending, so rehoming victims and redirecting bots below still
        /// run when the last home falls.
        /// </summary>
        public void destroyVictimHome (Building building) {
            victimHomes.Remove (building);
            canvas.updateStats ();

            if (victimHomes.Count == 0) {
                endRound ();
            }

            //assign all victims to find alternative victim home
            foreach (Victim victim in victims) {
                if (victim.homeBuilding == building) {
                    victim.findNewHome ();
                }
            }

            //redirect any bot who was trying for this target
            foreach (Player bot in BotManager.s.bots) {
                // Bots aiming at the destroyed building drop it and switch to targeting a victim.
                if (bot.curEntity.botBrain.targetBuilding == building) {
                    bot.curEntity.botBrain.targetBuilding = null;
                    bot.curEntity.botBrain.intendTargetVictim ();
                }
            }
        }

        /// <summary>
        /// Only the client's own deaths cost lives, and the round ends when the count reaches
        /// exactly zero.
        /// </summary>
        public void botKill (Player bot, Player playerKilled) {
            print ("GameManagerDefend: botKill: " + bot.name + ":" + playerKilled.name);
            if (playerKilled == Game.s.client) {
                playerLivesRemaining--;
                CanvasGame.s.updateStats ();

                if (playerLivesRemaining == 0) {
                    endRound ();
                }
            }
        }

        /// <summary>
        /// Each kill pays bucksPerEnemy, and the round ends when newTotal equals the spawn limit,
        /// for example 8 on map 4.
        /// </summary>
        public void incrementTotalEnemiesKIlled (int newTotal) {
            ClientData.s.Bucks += s.canvas.bucksPerEnemy;

            if (newTotal == BotManager.s.maxSpawnCount) {
                print ("YOU WIN!  All enemies are killed!");
                endRound ();
            }
        }

        /// <summary>
        /// Delays four seconds before doEndRound ends the game's round and shows results.
        /// </summary>
        void endRound () {
            print ("endRound");
            Invoke ("doEndRound", 4);
        }
        void doEndRound () {
            print ("doEndRound");
            Game.s.endRound ();
            canvas.showResults (true);
        }

       
    }

}
