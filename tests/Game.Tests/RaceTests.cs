using System;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// The race from the start: login, lobby, garage, the "Race" map's room, the countdown, laps along the path
	/// against the bots, the finish with its rank, XP and progress, the results and Continue back to the lobby.
	public class RaceTests : GameTest
	{
		/// Hosts a race room through the lobby and the garage and waits for the client's car on the grid.
		Player HostRace(string login, int racers = 3)
		{
			Zalritor.Game.totalRacers = racers;
			LogIn(login);
			SplashUI.s.createRoom(Boot.settings.mapNames.IndexOf("Race"));
			Play();
			Until(() => Zalritor.Game.s != null && Zalritor.Game.s.isPlayLevel && Zalritor.Game.s.client != null);
			return Zalritor.Game.s.client;
		}

		[Fact]
		public void TheRaceCountsDownThenReleasesTheRacers()
		{
			Player me = HostRace("race1");
			var g = Zalritor.Game.s;
			Assert.Equal("Race", Application.loadedLevelName);
			Assert.Equal(PlayMode.Race, Zalritor.Game.playMode);
			Assert.Same(GameManagerRace.s, g.gameManager);
			// on the grid, the bots beside, all held
			Near(GameObject.Find("StartPos1").transform.position, me.drivingCar.tf.position, 1);
			Assert.Equal(2, BotManager.s.bots.Count);
			Until(() => g.gameState == GameState.Countdown, 2);
			Assert.Equal(3.0, (double)PhotonNetwork.room.CustomProperties["countdownToRace"]);
			Input.PressKey(KeyCode.W);
			Engine.Run(1);
			Assert.True(me.drivingCar.rb.velocity.magnitude < 0.5f, "moved before the start: " + me.drivingCar.rb.velocity);
			Assert.All(BotManager.s.bots, b => Assert.NotEqual(0, b.cFreezeMode));
			// the start: the master's RPC, every racer released
			Until(() => g.gameState == GameState.Racing, 4);
			Assert.Equal(0.0, (double)PhotonNetwork.room.CustomProperties["countdownToRace"]);
			Engine.Run(1);
			Input.ReleaseKey(KeyCode.W);
			Assert.True(Vector3.Dot(me.drivingCar.rb.velocity, me.drivingCar.tf.forward) > 3, "not driving: " + me.drivingCar.rb.velocity);
			Assert.All(BotManager.s.bots, b => Assert.Equal(0, b.cFreezeMode));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void EightRacersBotsKeepTheirOwnSpeeds()
		{
			HostRace("race8", 8);
			Until(() => Zalritor.Game.s.gameState == GameState.Racing, 6);
			Engine.Run(2);
			// seven bots at 0.92 to 1.04: each at the car's throttle (raised to 0.8) times its own speed, never more
			var bots = BotManager.s.bots;
			Assert.Equal(1.04, Math.Round(bots.Max(b => b.curEntity.botBrain.speedCoef), 3));
			Assert.All(bots, b => Assert.Equal(0.8f * b.curEntity.botBrain.speedCoef, b.drivingCar.throttleCoef, 3));
			Assert.Empty(Engine.errors);
		}

		/// Hosts the race and runs the countdown to the start.
		Player StartRace(int laps, int racers = 3)
		{
			Player me = HostRace("racer" + laps + racers, racers);
			GameManagerRace.s.totalLaps = laps;
			Until(() => Zalritor.Game.s.gameState == GameState.Racing, 6);
			return me;
		}

		/// Puts the car on the road at a point of the path, heading along it, and lets the physics run a moment.
		static void DriveTo(mgCar car, Vector3 pos, Vector3 forward)
		{
			car.tf.position = pos + Vector3.up;
			car.tf.rotation = Quaternion.LookRotation(forward);
			car.rb.velocity = forward.normalized * 5;
			Engine.Frames(3);
		}

		/// Drives the car along the path from its current point to the line, and over it.
		static void DriveLap(mgCar car)
		{
			var points = Paths.s.points;
			for (int i = car.curPathNum + 1; i < points.Count; i++)
			{
				DriveTo(car, points[i].position, points[i].forward);
				// the last point of a lap before the last already counts as the next lap's first
				Assert.Equal(i == points.Count - 1 && car.curLap < GameManagerRace.s.totalLaps ? 0 : i, car.curPathNum);
			}
			DriveTo(car, Vector3.zero, Vector3.forward);
		}

		[Fact]
		public void LapsAreCountedAlongThePathWrongWayCostsACarAndBotsFollowThePath()
		{
			Player me = StartRace(2);
			mgCar car = me.drivingCar;
			var g = Zalritor.Game.s;
			Assert.Same(Paths.s, g.paths);
			Assert.Equal(24, Paths.s.points.Count);
			Assert.Equal(1, car.curLap);

			// a lap along the path, then over the line: lap 2 of 2
			DriveLap(car);
			Assert.Equal(2, car.curLap);
			Assert.Equal(0, car.curPathNum);
			Assert.Equal(0, car.cPathsMetCurLap);

			// too far from the track: wrong way, the car is lost and comes back on the track
			DriveTo(car, Paths.s.points[1].position, Vector3.forward);
			DriveTo(car, Paths.s.points[2].position, Vector3.forward);
			Assert.Equal(2, car.curPathNum);
			DriveTo(car, new Vector3(-600, 0, 200), Vector3.forward);
			Assert.True(car.health <= 0);
			Until(() => car.isActive && car.health > 0, 8);
			Near(Paths.s.points[1].position + Vector3.up * 2, car.tf.position, 3);

			// the bots drive the path, each at its own speed
			var bots = BotManager.s.bots;
			Assert.Equal(new[] { 0.92, 0.94 }, bots.Select(b => Math.Round(b.curEntity.botBrain.speedCoef, 3)).ToArray());
			Assert.All(bots, b => Assert.True(b.drivingCar.isRaceBot));
			Until(() => bots.All(b => b.drivingCar.curPathNum >= 2), 10);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TheFinishRanksTheRacersSavesTheXPAndOpensTheNextMap()
		{
			Player me = StartRace(1);
			var g = Zalritor.Game.s;
			Engine.Run(2);

			// over the line first: rank 1 at the master, the results, the points saved
			DriveLap(me.drivingCar);
			Engine.Frames(3);
			Assert.Equal(GameState.FinishRace, g.gameState);
			Assert.Equal(1, me.rankWon);
			Assert.Equal(1, me.drivingCar.rankWon);
			Assert.True(me.rankWonElapsedTime > 2 && me.rankWonElapsedTime == me.drivingCar.rankWonElapsedTime);
			Assert.True(g.gameManager.panelResults.activeSelf);
			Assert.Equal(200, phpLogin.curXP);
			Assert.True(GameObject.Find("FinishBox").GetComponent<FinishBox>().isActivated);
			Until(() => OnServer(sv => sv.Accounts["racer13"].XP) == 200);
			// the progress the panel menu's locks read
			Assert.Equal(1, PlayerPrefs.GetInt("racer13-playerRacesWon"));
			Assert.Equal(1, PlayerPrefs.GetInt("racer13" + Zalritor.Game.curMapLevelNum + "-phasesCompleted"));
			Assert.Equal(1, PlayerPrefs.GetInt("racer13-numberOfRacesDone")); // map 2's lock is open

			// a bot over the line: 2nd, ranked on its own car
			Player bot = BotManager.s.bots[1];
			DriveLap(bot.drivingCar);
			Engine.Frames(3);
			Assert.True(bot.botIsFinished, "lap " + bot.drivingCar.curLap + " met " + bot.drivingCar.cPathsMetCurLap + " at " + bot.drivingCar.tf.position + " " + string.Join(" | ", Engine.errors.Take(2)));
			Assert.Equal(2, bot.rankWon);
			Assert.Equal(2, bot.drivingCar.rankWon);
			Assert.Equal(1, PlayerPrefs.GetInt("racer13-playerRacesWon"));
			Transform rows = g.gameManager.playerResultsParentTF;
			Assert.Equal("Driver", rows.GetChild(0).Find("Text_Name").GetComponent<Text>().text);
			// 10 s on, the room's next round: the results close, nothing throws, and the other bot still drives to its finish
			Engine.Run(11);
			Assert.False(g.gameManager.panelResults.activeSelf);
			Until(() => BotManager.s.bots[0].botIsFinished, 60);
			Assert.Equal(3, BotManager.s.bots[0].rankWon);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ThePlayerRacesTheBotsToTheResultsAndContinuesToTheLobby()
		{
			Player me = HostRace("race4", 6);
			var g = Zalritor.Game.s;
			var hud = Assert.IsType<CanvasRace>(g.canvasGame);
			Until(() => hud.infoTxt.text == "3", 2);
			Until(() => hud.infoTxt.text == "1", 3);
			Until(() => hud.infoTxt.text == "GO!", 2);

			// W held, A or D toward the path point after the next, until the client and the five bots are over the line
			mgCar car = me.drivingCar;
			var bots = BotManager.s.bots;
			Input.PressKey(KeyCode.W);
			Until(() =>
			{
				var points = Paths.s.points;
				float side = car.tf.InverseTransformPoint(points[(car.curPathNum + 2) % points.Count].position).x;
				Input.ReleaseKey(KeyCode.A);
				Input.ReleaseKey(KeyCode.D);
				if (side > 5) Input.PressKey(KeyCode.D); else if (side < -5) Input.PressKey(KeyCode.A);
				return me.rankWon > 0 && bots.All(b => b.botIsFinished);
			}, 120);
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, bots.Select(b => b.rankWon).Append(me.rankWon).OrderBy(r => r));
			Assert.StartsWith(Zalritor.Game.getClockTxt((float)me.rankWonElapsedTime, false), g.canvasGame.txtClock.text);

			// the results, a row a racer, and Continue out of the race's room to the lobby
			Assert.True(g.gameManager.panelResults.activeSelf);
			Assert.Equal(6, g.gameManager.playerResultsParentTF.childCount);
			GameObject.Find("Button_Continue").GetComponent<Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Splash" && RoomButton("[ CREATE NEW ]") != null, 10);
			Assert.Null(PhotonNetwork.room);
			Assert.Empty(Engine.errors);
		}
	}
}
