/*
 * Spawns, steps and removes AI-controlled players for the local game. Spawning runs as the
 * coroutine spawnBots, started by name so that destroyAllBots can stop it by the same name. Both
 * that coroutine and the per-bot stepping in FixedUpdate are gated by isEnabled, which
 * destroyAllBots clears. Each spawned bot goes into the bots list, and every physics frame each
 * bot in it is stepped through its bot brain. The other public methods apply game events caused by
 * bots: kills, flag grabs and captures, and group targeting.
 */
using UnityEngine;
using Level;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {
  public class BotManager : MonoBehaviour {
    /// <summary>
    /// When true, the first spawned bot keeps and initialises its car camera, and every other bot's
    /// camera is destroyed.
    /// </summary>
    public bool dbMode = false;
    public int totalBots = 4;
    public float botSpawnDelay = 1f;
    public Transform blueSpawnTF;
    public Transform redSpawnTF;
    /// <summary>
    /// When above zero, every bot spawned by spawnBots uses this 1-based car number instead of the
    /// level order.
    /// </summary>
    public int forceCarChoiceNum;

    /// <summary>
    /// Caps how many enemy bots countEnemySpawn will count; 0 means no cap.
    /// </summary>
    public int maxSpawnCount = 0;
    [HideInInspector]
    public int spawnCount;

    [HideInInspector]
    public List<Player> bots;
    /// <summary>
    /// Running 1-based count of bots spawned in the current run, also used as each bot's ids,
    /// nickname number and race speed step; only destroyAllBots resets it to 0.
    /// </summary>
    int cBotSpawn;
    bool isEnabled; // instead of disabling this gameobject, we disable this bool
    Game g;

    /// <summary>
    /// Set in Awake to the most recently awakened instance.
    /// </summary>
    public static BotManager s;

    /// <summary>
    /// Lets OnEnable tell a re-enable after OnDisable apart from the first enable at startup.
    /// </summary>
    bool wasDisabled;

    void Awake() {
      print("BotManager.Awake()");
      g = Game.s;
      s = this;

      // In race mode bots fill every racer slot except the local one, e.g. 6 racers give 5 bots.
      if (Game.playMode == PlayMode.Race)
        totalBots = Game.totalRacers - 1;
      print("totalBots=" + totalBots);
      isEnabled = totalBots > 0;
    }

    public void otherPlayerJoinedRoom() {
      print("otherPlayerJoinedRoom");
      destroyAllBots();
    }

    public void allPlayersLeftRoom() {
      // Skips when bots are already active, so a second call does not start a second spawn run.
      if (isEnabled)
        return;
      print("allPlayersLeftRoom");
      startSpawnBots();
    }

    void OnDisable() {
      wasDisabled = true;
      destroyAllBots();
    }
    void OnEnable() {
      // Respawns only after an earlier OnDisable has destroyed the bots; the first enable at
      // startup does nothing here.
      if(wasDisabled)startSpawnBots();
      wasDisabled = false;
    }

    public void startSpawnBots() {
      print("spawnBots");
      if (totalBots > 0) {
        isEnabled = true;
        // Started by name so that StopCoroutine("spawnBots") in destroyAllBots can stop it.
        StartCoroutine("spawnBots");
      }
    }

    IEnumerator spawnBots() {
      print("BotManger: spawnBots()  totalBots=" + totalBots);
      isEnabled = true;

      GameObject[] carPrefabs = GameData.s.settings.carPrefabs;

      int difficultyLevel = totalBots;
      int totalCars = GameData.s.settings.carLevelOrder.Length;
      int carChoiceNum = 1;
      // Caps the starting level at the length of carLevelOrder so lvlToUse stays a valid index.
      if (difficultyLevel > totalCars)
        difficultyLevel = totalCars;
      // cBotSpawn is incremented in the test, so inside the loop it is the 1-based number of the
      // bot being spawned; after the last bot it ends one past totalBots.
      while (cBotSpawn++ < totalBots) {
        if (!isEnabled)
          yield break;

        // Ends the whole run once the enemy cap is reached.
        if (maxSpawnCount > 0 && spawnCount >= maxSpawnCount) {
          yield break;
        }

        // Each wait starts after the previous bot, so with a delay of 1, bot 1 waits 1 to 2 s and
        // bot 3 then waits a further 3 to 4 s.
        if (botSpawnDelay > 0)
          yield return new WaitForSeconds(botSpawnDelay * (cBotSpawn) + Random.value * botSpawnDelay); // we want the bots to spawn at different times, preferably        
        // Checked again because destroyAllBots may have run during the wait.
        if (!isEnabled)
          yield break;
        
  
        if (forceCarChoiceNum > 0) {
          carChoiceNum = forceCarChoiceNum;
        }else if (totalCars <= 1) {
          carChoiceNum = 1;
        } else {
          // Bots take levels from the top down: with difficultyLevel 4, bots 1 to 4 use
          // carLevelOrder[3], [2], [1] and [0], and any later bot is held at [0].
          int lvlToUse = difficultyLevel - cBotSpawn;
          if (lvlToUse < 0)
            lvlToUse = 0;
          {
            // carLevelOrder holds 1-based car numbers, matching the carPrefabs[carChoiceNum-1]
            // lookup.
            carChoiceNum = GameData.s.settings.carLevelOrder[lvlToUse];

            // avoid letting bots use the same vehicle as the client for now
            if (g.client && totalCars> 2 && g.client.drivingCar != null && carPrefabs[carChoiceNum-1].GetComponent<PlayerEntity>().typeNum == g.client.drivingCar.typeNum) {
              // Moves to the next car and wraps past the end: with 5 prefabs, car 5 becomes car 1.
              carChoiceNum++;
              if (carChoiceNum > carPrefabs.Length)
                carChoiceNum-=carPrefabs.Length;
            }
          }
        }
        // Bots from this loop always join the client's enemy team.
        spawnBot(carChoiceNum, g.client.enemyTeamName);
      }
      yield break;
    }

    /// <summary>
    /// Creates one bot from a 1-based car number, registers it with the game and with this manager,
    /// and places it at botSpawnTF or, when none is given, at a team spawn point. Its ids and name
    /// come from the current cBotSpawn, so calls from outside the loop reuse the current count.
    /// </summary>
    public Player spawnBot(int carChoiceNum, string teamAssignment, Transform botSpawnTF = null) {
      // Marks bots as active so FixedUpdate steps them and destroyAllBots will clear them.
      isEnabled = true;
      GameObject carPrefab = GameData.s.settings.carPrefabs[carChoiceNum - 1];
      GameObject botObj = Instantiate(carPrefab);
      Player newPlayer = botObj.AddComponent<Player>();
      newPlayer.init(false, cBotSpawn, cBotSpawn, carChoiceNum, true);
      newPlayer.nickname = "Bot " + cBotSpawn;
      newPlayer.assignTeam(teamAssignment);

      g.addOtherPlayer(newPlayer);

      if (botSpawnTF == null) {
        if (g.client) {
          // With a client present, the spawn point follows the client's enemy team rather than the
          // bot's own team.
          botSpawnTF = g.client.enemyTeamName == "blue" ? blueSpawnTF : redSpawnTF;
        } else {
          botSpawnTF = newPlayer.teamName == "blue" ? blueSpawnTF : redSpawnTF;
        }
      } 

      PlayerEntity npEntity = newPlayer.curEntity;
      npEntity.initPos(botSpawnTF);
      

      if (Game.playMode == PlayMode.Race && newPlayer.drivingCar) {
        newPlayer.drivingCar.isRaceBot = true;
        // Later bots are faster: with a base of 1 and a separation of 0.05, bot 3 gets 1.15.
        npEntity.botBrain.speedCoef = GameManagerRace.s.baseBotSpeedCoef + cBotSpawn * GameManagerRace.s.botSpeedSeparation;
      }

      npEntity.botBrain.id = cBotSpawn;
      if (cBotSpawn == 1 && dbMode)
        newPlayer.curEntity.carCam.init();
      else
        Destroy(newPlayer.curEntity.carCam);

      // Only enemy bots are counted toward maxSpawnCount.
      bots.Add(newPlayer);
      if(newPlayer.isEnemy)
        countEnemySpawn(newPlayer);
      return newPlayer;
    }
     

    /// <summary>
    /// Counts one enemy spawn and returns true, or returns false without counting once a non-zero
    /// maxSpawnCount is reached; e.g. with a max of 3, the fourth call returns false.
    /// </summary>
    public bool countEnemySpawn(Player playerBot) {
      if (spawnCount < maxSpawnCount || maxSpawnCount == 0) {
        spawnCount++; return true;
      } else {
        return false;
      }
    }
    public void allAvailableBotsTargetVictims() {
      foreach (Player bot in bots) {
        // Bots already sent at a building keep that target.
        if (bot.isEnemy && bot.curEntity.botBrain.targetBuilding == null) {
          bot.curEntity.botBrain.intendTargetVictim();
        }
      }
    }

    public void allEnemyBotsTargetClient(float _permaAnger = 0) {
      print("allBotsTargetPlayer()");
      foreach (Player bot in bots) {
        if (bot.isEnemy) {
          bot.curEntity.botBrain.intendTargetClient(_permaAnger);
        }
      }
    }

    void destroyAllBots() {
      // Guarded so that a second call after clearing does nothing.
      if (!isEnabled)
        return;
      print("destroyAllBots!");
      isEnabled = false; // so no new bot spawns while destroying what we currently have
      StopCoroutine("spawnBots");

      foreach (Player bot in bots) {
        // When a bot holds a flag, the room's flag owner is cleared through the client's network
        // player before the bot is removed.
        if (bot.curEntity.flagAttached) {
          print("EXITING player was carrying flag, so we must now cleanup the flag for him!");
          g.client.netPlayer.updateRoomPropFlagOwner(bot.enemyTeamName, null);
        }
        // Each bot is killed first, with Suicide as the cause, then removed from the game and
        // ejected from its car before its entity object is destroyed.
        bot.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
        g.removeOtherPlayer(bot);
        if(bot.drivingCar && bot.canExitCar)
          bot.drivingCar.ejectPlayer();
        if(bot.curEntity)
          Destroy(bot.curEntity.gameObject);
      }
      // A fresh list and a zero count let the next spawn run number bots from 1 again.
      bots = new List<Player>();
      cBotSpawn = 0;

    }
    
    /// <summary>
    /// Credits playerKiller with a kill, XP and a team kill, resets the killed player's per-life
    /// stats and announces the kill. The message only shows during Battle, and a killed client is
    /// also passed to the game manager.
    /// </summary>
    public void botKillWon(Player playerKiller, Player playerKilled) {
      print("botKillWon!");
      PlayerEntity pKillerEntity = playerKiller.curEntity;
      PlayerEntity pKilledEntity = playerKilled.curEntity;
      pKillerEntity.player.killsWon++;
      print(pKillerEntity.player.nickname + " killsWon=" + pKillerEntity.player.killsWon);
      int xpEarned = pKilledEntity.getXPEarnedForKill(pKillerEntity);
      pKillerEntity.player.addXPearned(xpEarned);

      g.addTeamKill(playerKiller.teamNameEnum);
      pKilledEntity.player.dmgLocalPlayerCaused = 0f;
      pKilledEntity.player.secsSinceKilled = 0f;
      pKilledEntity.player.killedHoldingFlag = false;
      // The client gets "were" instead of "was".
      string verbWas = pKilledEntity.player.isClient ? "were" : "was";
      string statement = pKilledEntity.player.nickname + " " + verbWas + " killed by " + pKillerEntity.player.nickname + "!  +1 " + pKillerEntity.player.teamName + " Team!";
      print(statement);
      if (g.gameState == GameState.Battle)
        g.inform(statement, 2);
      if (playerKilled == g.client) {
        g.gameManager.botKill(pKillerEntity.player, g.client);
      }
    }

    public void flagGrab(Flag flag, PlayerEntity botCurEntity) {
      if(g.gameState != GameState.Battle) {
        print("OOPS! flagGrab() called but we are not in Battle mode yet!");
        return;
      }
      string statement = botCurEntity.player.nickname + " grabbed " + g.client.teamName + " flag!";

      g.inform(statement, 1);
    }

    public void flagWon(PlayerEntity botCurEntity) {
      // Ignored once results are showing, so a late capture does not change the winner.
      if(g.gameState == GameState.Results)
        return;
      Player ply = botCurEntity.player;

      string statement = ply.nickname + " captured the flag! +1 " + ply.teamName + " Team!";
      g.inform(statement, 5);
      g.winningTeam = ply.teamName;
      g.flagCaptured(ply.curEntity);
      if (g.winningTeam == "red")
        g.teamRedFlags++; // just for displaying it
      else if (g.winningTeam == "blue")
        g.teamBlueFlags++; // just for displaying it
      g.updateTeamStats();

      // The bonus grows with the enemy count and then with the base distance: a coefficient of 10
      // and 3 enemies give 40, and a distance factor of 0.01 times a distance of 200 doubles it to
      // 80. The first value is floored before scaling.
      int totalEnemies = g.getTeamEnemies(ply).Length;

      // bot //
      int bonus = Mathf.FloorToInt(Game.flagWinBonusCoef * (totalEnemies + 1));
      bonus = Mathf.RoundToInt(bonus * Game.distBetweenBasesFlagWinBonusCoef*g.distBetweenBases);
      ply.addXPearned(bonus);

      ply.damageICausedSinceCapture = 0; // so no harm done

    }
    
    void FixedUpdate () {
      if(!isEnabled)
        return;
      // Bot brains are stepped in list order.
      foreach (Player bot in bots) {
        bot.curEntity.botBrain.fixStepBot();          
      }
    }
  }
}
