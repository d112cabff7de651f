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
	/// Defend the cows: the single-player map from a lobby room, the cows and their homes placed by the world, the
	/// UFOs, the escape plane, the round's end and the bucks that buy the next map in the panel menu.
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
		static CanvasDefender Hud => (CanvasDefender)CanvasGame.s;

		/// Waits for the round: the world's homes, the cows round them, the escape plane and the UFOs.
		static void Ready() => Until(() => D && D.victims != null && D.victims.Count > 0 && Ufos.Length == 4, 60);

		/// Signs in, creates a room on the lobby's "Defend" map and plays it from the garage: its single-player round.
		Player Defend(string login = "cowboy")
		{
			Host(login, 8); // the lobby's ninth map, "Defend"
			Ready();
			return Client;
		}

		static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

		static void Hold(KeyCode key, bool down) { if (down) Input.PressKey(key); else Input.ReleaseKey(key); }

		/// Drives with the keys (W, A/D) toward the point until done, coasting within `near` of it; with `fire`, holds
		/// the fire button with the mouse on the point.
		static void Drive(Func<Vector3> to, Func<bool> done, float near = 20, bool fire = false, float secs = 90)
		{
			Hold(KeyCode.Mouse0, fire);
			bool there = Engine.RunUntil(() =>
			{
				Vector3 d = to() - Client.tf.position, ahead = Client.tf.InverseTransformDirection(d);
				float angle = Mathf.Atan2(ahead.x, ahead.z) * Mathf.Rad2Deg;
				Hold(KeyCode.W, Flat(d) > near);
				Hold(KeyCode.A, angle < -10);
				Hold(KeyCode.D, angle > 10);
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(to()));
				return done();
			}, secs);
			foreach (KeyCode key in new[] { KeyCode.W, KeyCode.A, KeyCode.D, KeyCode.Mouse0 }) Hold(key, false);
			Assert.True(there, "not there: " + Client.tf.position + " to " + to());
		}

		/// Drives up to the cow and waits for it to leap into the car's hold.
		static void Board(Victim cow) => Drive(() => cow.tf.position, () => Client.drivingCar.passengers.Contains(cow.GetComponent<Player>()));

		/// A shot from the client (what a shell hitting does).
		static void Hit(Player target, float dmg) => Client.doDamage(target, -dmg, Vector3.zero);

		[Fact]
		public void ARoundWonByShootingTheUfosPaysItsBonusThatBuysAMap()
		{
			Defend();
			Assert.Equal(11, SceneManager.GetActiveScene().buildIndex); // map 9: build index − 2
			Assert.True(Zalritor.Game.isSinglePlayer && Zalritor.Game.netOff);
			Assert.Equal(PlayMode.Defend, Zalritor.Game.playMode);
			// the homes the world placed, the cows round them, one plane waiting frozen at the airport
			Assert.NotEmpty(D.victimHomes);
			Assert.All(D.victimHomes, h => Assert.NotNull(h.GetComponentInParent<TerrainManager>()));
			Assert.Equal(10, D.victims.Count);
			mgCar plane = Assert.Single(D.escapeVehicles);
			Assert.Equal(BotBrain.Intention.WaitForPassenger, plane.botBrain.intent);
			Assert.Equal(RigidbodyConstraints.FreezeAll, plane.rb.constraints);
			Near(GameObject.Find("EscapeVehicleSpawn").transform.position, plane.tf.position, 0.5f);
			Assert.Equal("0/5", Txt(Hud.numEnemiesDestroyedTxt));

			// the win: the enemies' five spawns shot down, the nearest first, $50 each
			for (int kills = 0; kills < 5; kills++)
			{
				Until(() => Ufos.Any(u => u.curEntity.isActive));
				PlayerEntity ufo = Ufos.Where(u => u.curEntity.isActive).OrderBy(u => (u.tf.position - Client.tf.position).sqrMagnitude).First().curEntity;
				Drive(() => ufo.tf.position, () => !ufo.isActive, 200, true, 180); // a UFO circling 150 m up takes a while
			}
			Assert.Equal(250 + D.totalBucksEarnedForRescues, ClientData.s.Bucks); // with any cows the car brought to the plane on its way
			Until(() => Hud.panelResults.activeSelf, 6);
			Engine.Frames(1);
			Assert.Equal(GameState.Results, Zalritor.Game.s.gameState);
			Assert.Equal("You Defended " + D.victims.Count + " Cows!", Txt(Hud.resultTxt));
			// the bonus: $25 a cow, $150 a home, $250 a life left, and the rescues'
			int bucks = 250 + D.totalBucksEarnedForRescues + D.victims.Count * 25 + D.victimHomes.Count * 150 + D.playerLivesRemaining * 250;
			Assert.Equal("+$" + bucks.commas(), Txt(Hud.scoreTxt));
			Assert.Equal(bucks, ClientData.s.Bucks);
			Assert.Equal(bucks, PlayerPrefs.GetInt("bucks"));
			Until(() => Time.timeScale == 0, 10); // the game slows to a stop behind the results

			GameObject.Find("Button_Continue").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(1, Time.timeScale);
			Until(() => SceneManager.GetActiveScene().name == "Splash");
			Engine.Frames(5);
			// back in the lobby, New Game's map panel: the bonus buys map 2, not map 3 as well
			GameObject.Find("Button_New").GetComponent<Button>().onClick.Invoke();
			Engine.Frames(2);
			BuyMapsPanel shop = BuyMapsPanel.s;
			Assert.Equal("$" + bucks.commas(), shop.bucksTxt.text);
			Assert.Equal("Map 2: $1,000", shop.mapBtns[1].GetComponentInChildren<Text>().text);
			shop.mapBtns[1].onClick.Invoke();
			Assert.True(ClientData.s.isOwned(2));
			Assert.Equal(2, ClientData.chosenMapID);
			Assert.Equal(bucks - 1000, ClientData.s.Bucks);
			Assert.Equal(bucks - 1000, PlayerPrefs.GetInt("bucks"));
			Assert.Equal(bucks, PlayerPrefs.GetInt("netWorth")); // spending leaves the worth
			Assert.Equal("Map 2: Chosen", shop.mapBtns[1].GetComponentInChildren<Text>().text);
			shop.mapBtns[2].onClick.Invoke(); // $2,500: not enough
			Assert.False(ClientData.s.isOwned(3));
			Assert.Equal(2, ClientData.chosenMapID);
			// the next round, from the lobby, is on map 2: more cows, more UFOs
			SplashUI.s.createRoom(8);
			Play();
			Until(() => SceneManager.GetActiveScene().name == "Defend");
			Ready();
			Assert.Equal(15, D.totalVictims);
			Assert.Equal(6, BotManager.s.maxSpawnCount);
			Assert.Equal(bucks - 1000, ClientData.s.Bucks);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CowsHopHomeRideTheSaviorAndJumpOutWhenItIsWeak()
		{
			Player me = Defend();
			// the nearest cow still on its way, heading for its home's goal, then its entrance
			Until(() => D.victims.All(v => v.GetComponent<PlayerEntity>().target != null));
			Victim cow = D.victims.Where(v => (v.tf.position - v.GetComponent<PlayerEntity>().targetTF.position).magnitude > 15)
				.OrderBy(v => (v.tf.position - me.tf.position).sqrMagnitude).First();
			var cowUnit = cow.GetComponent<PlayerEntity>();
			Assert.Equal("Victim", cow.tag);
			Assert.Contains(cowUnit.target.name, new[] { "Goal", "Entrance" });
			Assert.Same(cow.homeBuilding, cowUnit.target.GetComponentInParent<Building>());
			float dist = (cow.tf.position - cowUnit.targetTF.position).magnitude;
			Engine.Run(20); // a cow on the ground is pushed only every 10th step
			Assert.True((cow.tf.position - cowUnit.targetTF.position).magnitude < dist - 1, "the cow did not hop home");

			// the savior's car up to it: it runs to the car, leaps into the hold and rides there
			Board(cow);
			Assert.Same(me.tf, cowUnit.targetTF);
			Engine.Frames(1);
			Assert.True(cow.rb.isKinematic);
			Vector3 boarded = cow.tf.position;
			Building other = D.victimHomes.OrderBy(h => (h.tf.position - boarded).sqrMagnitude).First(h => (h.tf.position - boarded).magnitude > 150);
			Engine.Run(0.5f);
			Near(me.drivingCar.passengerHoldZone.position + me.drivingCar.tf.up, cow.tf.position, 0.5f);

			// driven to another home's front (100 on from where it boarded), it jumps out
			Drive(() => other.tf.position + other.tf.forward * 35, () => me.drivingCar.passengers.Count == 0);
			Assert.False(cow.rb.isKinematic);
			Assert.True((boarded - cow.tf.position).magnitude > 95);

			// another cow aboard, the car weak: it jumps out
			Victim cow2 = D.victims.Where(v => v != cow).OrderBy(v => (v.tf.position - me.tf.position).sqrMagnitude).First();
			Board(cow2);
			me.curEntity.health = 5;
			Engine.Frames(3);
			Assert.Empty(me.drivingCar.passengers);
			Assert.False(cow2.rb.isKinematic);

			// a third aboard, the car blown up: the cow is thrown out, and the car comes back at its own weight
			float empty = me.drivingCar.rb.mass;
			me.curEntity.health = 100;
			Board(D.victims.Where(v => v != cow && v != cow2).OrderBy(v => (v.tf.position - me.tf.position).sqrMagnitude).First());
			Ufos[0].doDamage(me, -200, Vector3.zero);
			Until(() => me.curEntity.isActive, 10);
			Assert.Empty(me.drivingCar.passengers);
			Assert.Equal(empty, me.drivingCar.rb.mass);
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

			// sent for the cows, one strayed from its home is beamed up and gone
			Victim[] cows = D.victims.ToArray();
			Until(() => D.totalVictimsAbducted == 1, 120);
			Assert.Single(cows, c => !c);
			Assert.Equal(9, D.victims.Count);
			Assert.Equal("9", Txt(Hud.numVictimsTxt));

			// angered by the client's fire, it drops the cow and turns on the client
			Until(() => Ufos.Any(u => u.curEntity.GetComponent<UFO>().abductingVictim != null), 120);
			ufoPlayer = Ufos.First(u => u.curEntity.GetComponent<UFO>().abductingVictim != null);
			brain = ufoPlayer.curEntity.botBrain;
			ufo = ufoPlayer.curEntity.GetComponent<UFO>();
			Assert.True(ufo.beamObj.activeSelf);
			Victim cow = ufo.abductingVictim;
			Assert.True(cow.isGettingAbducted);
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
			// the scoreboard: a line a player
			string[] names = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name.StartsWith("Text_Red") || t.name.StartsWith("Text_Blue"))
				.Select(t => t.text.Split('\n')[0]).Where(n => n != "").ToArray();
			Assert.Single(names, "You");
			Assert.Equal(names.Length, names.Distinct().Count());
			// the nearest cow driven back to the road and along it to the airport (past other homes it would leave for):
			// it leaps into the waiting plane, rescued, $50 + $50 a rescue
			Vector3 road = me.tf.position;
			float empty = me.drivingCar.rb.mass;
			Victim cow = D.victims.OrderBy(v => (v.tf.position - road).sqrMagnitude).First();
			Board(cow);
			Assert.True(me.drivingCar.rb.mass > empty);
			Drive(() => road, () => Flat(road - me.tf.position) < 25);
			mgCar plane = Assert.Single(D.escapeVehicles);
			Drive(() => plane.tf.position, () => D.numVictimsRescued == 1);
			Assert.Contains(cow.GetComponent<Player>(), plane.passengers);
			Assert.Equal(empty, me.drivingCar.rb.mass); // the cow's weight left with it at the airport
			Assert.True(cow.isEscaping);
			Assert.Equal(100, ClientData.s.Bucks);
			Assert.Equal("1", Txt(Hud.numRescuedTxt));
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
			// the other cows abducted: with the one rescued none is left, and the round ends
			UFO abductor = Ufos[0].curEntity.GetComponent<UFO>();
			foreach (Victim v in D.victims.Where(v => v).ToList()) D.abductVictim(v, abductor);
			Until(() => Hud.panelResults.activeSelf, 10);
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

		/// The cows are numbered on through a session's rounds: those of the third round lost in a row still run.
		[Fact]
		public void TheThirdRoundsCowsStillRun()
		{
			Defend();
			for (int round = 1; round < 3; round++)
			{
				for (int life = 3; life > 0; life--)
				{
					Until(() => Client.curEntity.isActive, 10);
					Ufos[0].doDamage(Client, -200, Vector3.zero);
				}
				Until(() => Hud.panelResults.activeSelf, 6);
				GameObject.Find("Button_Continue").GetComponent<Button>().onClick.Invoke();
				Until(() => SceneManager.GetActiveScene().name == "Splash");
				Engine.Frames(5);
				SplashUI.s.createRoom(8);
				Play();
				Until(() => SceneManager.GetActiveScene().name == "Defend");
				Ready();
			}
			Assert.All(D.victims, v => Assert.True(v.speed > 0, v.name + " has speed " + v.speed));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void FireDestroysAHomeAndItsCowsMoveOut()
		{
			Player me = Defend();
			Building home = D.victims.Select(v => v.homeBuilding).OrderBy(h => (h.tf.position - me.tf.position).sqrMagnitude).First();
			Victim[] residents = D.victims.Where(v => v.homeBuilding == home).ToArray();
			int homes = D.victimHomes.Count;
			// driven up to the home, the client's gun at its walls, shot after shot
			Transform walls = home.tf.Find("Walls");
			Drive(() => walls.position + Vector3.up * 8, () => !home.isActive, 80, true);
			Assert.False(home.isActive);
			Assert.True(home.health <= 0);
			Assert.Equal(homes - 1, D.victimHomes.Count);
			Assert.DoesNotContain(home, D.victimHomes);
			Engine.Frames(5);
			Assert.All(residents, v => Assert.NotSame(home, v.GetComponent<PlayerEntity>().target.GetComponentInParent<Building>()));
			Assert.Equal((homes - 1).ToString(), Hud.numHomesTxt.text);
			Assert.Empty(Engine.errors);
		}
	}
}
