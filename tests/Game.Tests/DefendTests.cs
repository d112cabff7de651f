using System;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalritor;
using Zalritor.UI;
using Xunit;

namespace Game.Tests
{
	/// Defend the cows: the single-player map from the panel menu, the cows and their homes placed by the world, the
	/// UFOs, the escape plane, the round's end and the bucks that buy the next map.
	public class DefendTests : GameTest, IDisposable
	{
		public DefendTests() => ResetStatics();

		public new void Dispose()
		{
			ResetStatics();
			base.Dispose();
		}

		// A new process would start with these; the tests share one.
		static void ResetStatics()
		{
			Victim.cID = 1;
			UFO.cID = 0;
			ClientData.chosenMapID = 1;
			Zalritor.Game.upgradesEnabled = true;
			Zalritor.Game.returnToLobbyState = Zalritor.Game.chosenMapName = "";
		}

		static GameManagerDefend D => GameManagerDefend.s;
		static Player Client => Zalritor.Game.s.client;
		static Player[] Ufos => BotManager.s.bots.Where(b => b.curEntity.GetComponent<UFO>() != null).ToArray();
		static string Txt(Text t) => t.text;

		/// Waits for the round: the world's homes, the cows round them, the escape plane and the UFOs.
		static void Ready() => Until(() => D && D.victims != null && D.victims.Count > 0 && Ufos.Length == 4);

		/// Boots into the defend map, as its single-player level.
		static Player Defend()
		{
			Zalritor.Game.chosenCarNum = 1;
			Boot.Start("Defend");
			Ready();
			return Client;
		}

		/// Boots into the lobby as a new player (the name panel) and starts a new single-player game: the map panel.
		static MapPanel SinglePlayerMaps()
		{
			Boot.Start("Splash");
			Engine.Frames(10);
			var menu = GameObject.Find("PanelMenu").GetComponent<MainMenuControler>();
			menu.SendMessage("doShowNameInput");
			Engine.Frames(1);
			var names = menu.namePanel.GetComponent<NameInputPanel>();
			names.nameField.text = "Ann";
			names.nickField.text = "Cowboy";
			names.okButton.onClick.Invoke();
			Engine.Frames(1);
			menu.mainPanel.GetComponent<MainPanel>().newGame.onClick.Invoke();
			Engine.Frames(2);
			return menu.mapPanel.GetComponent<MapPanel>();
		}

		/// Stops the car beside the cow and waits for the cow to leap into its hold.
		static void Board(Player me, Victim cow)
		{
			mgCar car = me.drivingCar;
			Vector3 pos = cow.tf.position + cow.tf.right * 8;
			car.tf.position = pos + Vector3.up * (Terrain.activeTerrain.SampleHeight(pos) - pos.y + 1);
			car.rb.velocity = Vector3.zero;
			Until(() => car.passengers.Contains(cow.GetComponent<Player>()), 20);
		}

		/// Takes the cow 100 away from its home, out of its shelter.
		static Victim Stray(Victim cow)
		{
			Vector3 pos = cow.tf.position + (cow.tf.position - cow.homeBuilding.tf.position).normalized * 100;
			cow.tf.position = pos + Vector3.up * (Terrain.activeTerrain.SampleHeight(pos) - pos.y + 1);
			Engine.Run(0.6f);
			return cow;
		}

		/// Takes the UFO over the stray cow and sends it for the cows (it looks 1000 round); it hovers over its choice.
		static void Over(BotBrain ufo, Victim cow)
		{
			ufo.transform.position = cow.tf.position + Vector3.up * 60;
			ufo.intendTargetVictim();
			Engine.Frames(1);
			ufo.transform.position = ufo.attackVictim.tf.position + Vector3.up * 60;
		}

		/// A shot from the client (what a shell hitting does).
		static void Hit(Player target, float dmg) => Client.doDamage(target, -dmg, Vector3.zero);

		[Fact]
		public void FromTheMenuARoundIsWonByKillsAndPaysItsBonus()
		{
			// New Game, the map panel's map 9, left of Carrier and Soldiers (unlocked by the races done), Go, the garage's Play
			MapPanel maps = SinglePlayerMaps();
			PlayerPrefs.SetInt(phpLogin.formLogin + "-numberOfRacesDone", 8);
			for (int i = 0; i < 3; i++) maps.arrowL.onClick.Invoke();
			Assert.Equal("Defend", Zalritor.Game.chosenMapName);
			Assert.True(maps.newRoomBtn.interactable);
			maps.newRoomBtn.onClick.Invoke();
			Play();
			Until(() => SceneManager.GetActiveScene().name == "Defend");
			Ready();
			Assert.Equal(11, SceneManager.GetActiveScene().buildIndex); // map 9: build index − 2
			Assert.Equal(9, Zalritor.Game.curMapLevelNum);
			Assert.True(Zalritor.Game.isSinglePlayer && Zalritor.Game.netOff);
			Assert.Equal(PlayMode.Defend, Zalritor.Game.playMode);
			// the homes the world placed, the cows round them, the plane waiting frozen at the airport
			Assert.NotEmpty(D.victimHomes);
			Assert.All(D.victimHomes, h => Assert.NotNull(h.GetComponentInParent<TerrainManager>()));
			Assert.Equal(10, D.victims.Count);
			mgCar plane = D.escapeVehicles.Last();
			Assert.Equal(BotBrain.Intention.WaitForPassenger, plane.botBrain.intent);
			Assert.Equal(RigidbodyConstraints.FreezeAll, plane.rb.constraints);
			Near(GameObject.Find("EscapeVehicleSpawn").transform.position, plane.tf.position, 0.5f);
			CanvasDefender hud = (CanvasDefender)CanvasGame.s;
			Assert.Equal("0/5", Txt(hud.numEnemiesDestroyedTxt));

			// the win: the enemies' five spawns destroyed, $50 each
			for (int kills = 0; kills < 5; kills++)
			{
				Until(() => Ufos.Any(u => u.curEntity.isActive));
				Hit(Ufos.First(u => u.curEntity.isActive), 200);
			}
			Assert.Equal(250, ClientData.s.Bucks);
			Until(() => hud.panelResults.activeSelf, 6);
			Engine.Frames(1);
			Assert.Equal(GameState.Results, Zalritor.Game.s.gameState);
			Assert.Equal("You Defended 10 Cows!", Txt(hud.resultTxt));
			// the bonus: 10 cows $250, 12 homes $1800 (or as many as stand), 3 lives $750
			int bonus = 10 * 25 + D.victimHomes.Count * 150 + 3 * 250;
			Assert.Equal("+$" + (250 + bonus).commas(), Txt(hud.scoreTxt));
			Assert.Equal(250 + bonus, ClientData.s.Bucks);
			Assert.Equal(250 + bonus, PlayerPrefs.GetInt("bucks"));
			Until(() => Time.timeScale == 0, 10); // the game slows to a stop behind the results

			hud.panelResults.transform.Find("Button_Continue").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(1, Time.timeScale);
			Until(() => SceneManager.GetActiveScene().name == "Splash");
			Engine.Frames(5);
			// back in the lobby, the bonus buys the next map
			var menu = GameObject.Find("PanelMenu").GetComponent<MainMenuControler>();
			menu.mainPanel.GetComponent<MainPanel>().newGame.onClick.Invoke();
			Engine.Frames(2);
			BuyMapsPanel.s.mapBtns[1].onClick.Invoke();
			Assert.Equal(2, ClientData.chosenMapID);
			Assert.Equal(250 + bonus - 1000, ClientData.s.Bucks);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CowsHopHomeRideTheSaviorAndJumpOutWhenItIsWeak()
		{
			Player me = Defend();
			Victim cow = D.victims[0];
			var cowUnit = cow.GetComponent<PlayerEntity>();
			Assert.Equal("Victim", cow.tag);
			// heading for its home's goal, then its entrance
			Until(() => cowUnit.target != null);
			Assert.Contains(cowUnit.target.name, new[] { "Goal", "Entrance" });
			Assert.Same(cow.homeBuilding, cowUnit.target.GetComponentInParent<Building>());
			float dist = (cow.tf.position - cowUnit.targetTF.position).magnitude;
			Engine.Run(10);
			Assert.True((cow.tf.position - cowUnit.targetTF.position).magnitude < dist - 1, "the cow did not hop home");

			// the savior's car beside it: it runs to the car, leaps into the hold and rides there
			Board(me, cow);
			Assert.Same(me.tf, cowUnit.targetTF);
			Engine.Frames(1);
			Assert.True(cow.rb.isKinematic);
			me.drivingCar.tf.position += new Vector3(30, 0, 0);
			Engine.Frames(2);
			Near(me.drivingCar.passengerHoldZone.position + me.drivingCar.tf.up, cow.tf.position, 0.5f);

			// near another home (100 on from where it boarded), it jumps out
			Vector3 boarded = cow.tf.position;
			Building other = D.victimHomes.First(h => (h.tf.position - boarded).magnitude > 150);
			Vector3 there = other.tf.position + other.tf.forward * 35;
			me.drivingCar.tf.position = there + Vector3.up * (Terrain.activeTerrain.SampleHeight(there) - there.y + 1);
			Until(() => me.drivingCar.passengers.Count == 0, 2);
			Assert.False(cow.rb.isKinematic);

			// another cow aboard, the car weak: it jumps out
			Victim cow2 = D.victims[1];
			Board(me, cow2);
			me.curEntity.health = 5;
			Engine.Frames(3);
			Assert.Empty(me.drivingCar.passengers);
			Assert.False(cow2.rb.isKinematic);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void UfosAttackHomesDropOrbsAndAbductACowUnlessAngered()
		{
			Defend();
			Player ufoPlayer = Ufos[0];
			BotBrain brain = ufoPlayer.curEntity.botBrain;
			UFO ufo = ufoPlayer.curEntity.GetComponent<UFO>();
			// at a home, hovering in its magnet range and dropping orbs
			Engine.Frames(2);
			Assert.Equal(BotBrain.Intention.AttackVictimHomes, brain.intent);
			Assert.Contains(brain.targetBuilding, D.victimHomes);
			Until(() => brain.withinTargetMagnetRange && UnityEngine.Object.FindObjectsOfType<Orb>().Length > 0, 40);

			// sent for the cows, a stray one (45 from home) within range is beamed up and gone
			Over(brain, Stray(D.victims[0]));
			Until(() => ufo.abductingVictim != null, 5);
			Assert.True(ufo.beamObj.activeSelf);
			Victim beamed = ufo.abductingVictim;
			Assert.True(beamed.isGettingAbducted);
			Until(() => D.totalVictimsAbducted == 1, 6);
			Assert.False(beamed);
			Assert.Equal(9, D.victims.Count);
			Assert.Equal("9", ((CanvasDefender)CanvasGame.s).numVictimsTxt.text);

			// angered by the client's fire, it drops the cow and turns on the client
			Over(brain, Stray(D.victims[0]));
			Until(() => ufo.abductingVictim != null, 5);
			Victim cow = ufo.abductingVictim;
			Hit(ufoPlayer, 20);
			Assert.Null(ufo.abductingVictim);
			Assert.False(cow.isGettingAbducted);
			Assert.Equal(BotBrain.Intention.AttackClient, brain.intent);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TheEscapePlaneTakesARescuedCowPaysAndFliesAway()
		{
			Player me = Defend();
			Victim cow = D.victims[0];
			Board(me, cow);
			mgCar plane = D.escapeVehicles.Last();
			// at the airport, the rider leaps into the waiting plane: rescued, $50 + $50 a rescue
			GameObject zone = GameObject.Find("VictimEscapeZone");
			me.drivingCar.tf.position = zone.transform.position + Vector3.up;
			Until(() => D.numVictimsRescued == 1, 5);
			Assert.Contains(cow.GetComponent<Player>(), plane.passengers);
			Assert.True(cow.isEscaping);
			Assert.Equal(100, ClientData.s.Bucks);
			Assert.Equal("1", ((CanvasDefender)CanvasGame.s).numRescuedTxt.text);
			// full, it takes off; a new plane waits after 4 s; the first is gone after 12 s with its rider
			Assert.Equal(BotBrain.Intention.FlyAway, plane.botBrain.intent);
			Engine.Frames(1);
			Assert.Equal(RigidbodyConstraints.None, plane.rb.constraints);
			int planes = D.escapeVehicles.Count;
			Engine.Run(4.5f);
			Assert.Equal(planes + 1, D.escapeVehicles.Count);
			Assert.Equal(BotBrain.Intention.WaitForPassenger, D.escapeVehicles.Last().botBrain.intent);
			Until(() => !plane, 10);
			Assert.DoesNotContain(plane, D.escapeVehicles);
			Assert.False(cow);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void LosingTheThirdTruckLosesTheRound()
		{
			Player me = Defend();
			Player ufo = Ufos[0];
			for (int life = 3; life > 0; life--)
			{
				Until(() => me.curEntity.isActive, 10);
				ufo.doDamage(me, -200, Vector3.zero);
				Assert.Equal(life - 1, D.playerLivesRemaining);
			}
			var hud = (CanvasDefender)CanvasGame.s;
			Until(() => hud.panelResults.activeSelf, 6);
			Assert.Equal("All your trucks were destroyed!", hud.resultTxt.text);
			Assert.Equal("+$0", hud.scoreTxt.text);
			Assert.Equal(0, ClientData.s.Bucks);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void FireDestroysAHomeAndItsCowsMoveOut()
		{
			Player me = Defend();
			Building home = D.victims[0].homeBuilding;
			Victim[] residents = D.victims.Where(v => v.homeBuilding == home).ToArray();
			int homes = D.victimHomes.Count;
			// the client's gun at the home's walls, shot after shot
			mgCar car = me.drivingCar;
			Transform walls = home.tf.Find("Walls");
			car.tf.position = walls.position + home.tf.forward * 60 + Vector3.up * 10;
			car.rb.isKinematic = true;
			for (int i = 0; i < 60 && home.isActive; i++)
			{
				car.gun.aimPos = walls.position + Vector3.up * 4;
				car.gun.shoot();
				Engine.Frames(8);
			}
			Assert.False(home.isActive);
			Assert.True(home.health <= 0);
			Assert.Equal(homes - 1, D.victimHomes.Count);
			Assert.DoesNotContain(home, D.victimHomes);
			Engine.Frames(5);
			Assert.All(residents, v => Assert.NotSame(home, v.GetComponent<PlayerEntity>().target.GetComponentInParent<Building>()));
			Assert.Equal((homes - 1).ToString(), ((CanvasDefender)CanvasGame.s).numHomesTxt.text);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void BucksAreKeptAndBuyAndChooseTheMaps()
		{
			PlayerPrefs.SetInt("bucks", 1200);
			SinglePlayerMaps();
			Assert.Equal(1200, ClientData.s.Bucks);
			Assert.Equal(1200, ClientData.s.netWorth); // none stored: seeded from the bucks
			BuyMapsPanel shop = BuyMapsPanel.s;
			Assert.Equal("$1,200", shop.bucksTxt.text);
			Assert.Equal("Map 2: $1,000", shop.mapBtns[1].GetComponentInChildren<Text>().text);

			shop.mapBtns[2].onClick.Invoke(); // $2,500: not enough
			Assert.False(ClientData.s.isOwned(3));
			Assert.Equal(1, ClientData.chosenMapID);
			shop.mapBtns[1].onClick.Invoke();
			Assert.True(ClientData.s.isOwned(2));
			Assert.Equal(2, ClientData.chosenMapID);
			Assert.Equal(200, PlayerPrefs.GetInt("bucks"));
			Assert.Equal(1200, PlayerPrefs.GetInt("netWorth")); // spending leaves the worth
			Assert.Equal("$200", shop.bucksTxt.text);
			Assert.Equal("Map 2: Chosen", shop.mapBtns[1].GetComponentInChildren<Text>().text);
			ClientData.s.Bucks += 300;
			Assert.Equal("$500", shop.bucksTxt.text);
			Assert.Equal(1500, PlayerPrefs.GetInt("netWorth"));

			// the next run keeps them; map 2 is owned, chosen again at no cost; map 2's round is harder
			SinglePlayerMaps();
			Assert.Equal(500, ClientData.s.Bucks);
			BuyMapsPanel.s.mapBtns[1].onClick.Invoke();
			Assert.Equal(500, ClientData.s.Bucks);
			Zalritor.Game.chosenCarNum = 1;
			Engine.LoadScene("Defend");
			Ready();
			Assert.Equal(15, D.totalVictims);
			Assert.Equal(6, BotManager.s.maxSpawnCount);
			Assert.Empty(Engine.errors);
		}
	}
}
