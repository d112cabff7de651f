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
	/// against the bots, the finish with its rank, XP and progress, and the race HUD.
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
			DriveTo(car, new Vector3(50, 0, 0), Vector3.left);
			DriveTo(car, new Vector3(0, 0, 0), Vector3.left);
		}

		[Fact]
		public void LapsAreCountedAlongThePathWrongWayCostsACarAndBotsFollowThePath()
		{
			Player me = StartRace(2);
			mgCar car = me.drivingCar;
			var g = Zalritor.Game.s;
			Assert.Same(Paths.s, g.paths);
			Assert.Equal(12, Paths.s.points.Count);
			Assert.Equal(1, car.curLap);

			// a lap along the path, then over the line: lap 2 of 2
			DriveLap(car);
			Assert.Equal(2, car.curLap);
			Assert.Equal(0, car.curPathNum);
			Assert.Equal(0, car.cPathsMetCurLap);
			Assert.Equal("Lap 2/2", ((CanvasRace)g.canvasGame).lapTxt.text);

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
			var hud = (CanvasRace)g.canvasGame;
			Engine.Run(2);
			Assert.Matches(@"^Pos [1-3]/3$", hud.rankTxt.text);
			Assert.Equal("Lap 1/1", hud.lapTxt.text);
			Assert.NotEqual("", hud.timeTxt.text);

			// over the line first: rank 1 at the master, the results, the points saved
			DriveLap(me.drivingCar);
			Engine.Frames(3);
			Assert.Equal(GameState.FinishRace, g.gameState);
			Assert.Equal(1, me.rankWon);
			Assert.Equal(1, me.drivingCar.rankWon);
			Assert.True(me.rankWonElapsedTime > 2 && me.rankWonElapsedTime == me.drivingCar.rankWonElapsedTime);
			Assert.True(hud.panelResults.activeSelf);
			Assert.Equal("You Won!", hud.resultTxt.text);
			Assert.Equal("+200 XP", hud.resultXPTxt.text);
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
			Assert.Equal(new[] { me, bot }, GameManagerRace.s.finishers);
			Assert.Equal(1, PlayerPrefs.GetInt("racer13-playerRacesWon"));
			Transform rows = g.gameManager.playerResultsParentTF;
			Assert.Equal("Driver", rows.GetChild(0).Find("Text_Name").GetComponent<Text>().text);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TheRaceHudCountsDownAndFollowsLapPlaceAndTime()
		{
			Player me = HostRace("hud1");
			var g = Zalritor.Game.s;
			var hud = Assert.IsType<CanvasRace>(g.canvasGame);
			Assert.True(hud.panelStats.activeSelf && !hud.panelResults.activeSelf);
			Until(() => hud.infoTxt.text == "3", 2);
			Until(() => hud.infoTxt.text == "1", 3);
			Until(() => hud.infoTxt.text == "GO!", 2);
			Assert.Equal("Lap 1/2", hud.lapTxt.text);

			// ahead of the bots on the path: first; the clock runs
			DriveTo(me.drivingCar, Paths.s.points[1].position, Vector3.forward);
			DriveTo(me.drivingCar, Paths.s.points[2].position, Vector3.forward);
			DriveTo(me.drivingCar, Paths.s.points[3].position, Vector3.forward);
			Engine.Frames(2);
			Assert.Equal("Pos 1/3", hud.rankTxt.text);
			string time = hud.timeTxt.text;
			Engine.Run(1);
			Assert.NotEqual(time, hud.timeTxt.text);
			Assert.Equal(hud.timeTxt.text, g.canvasGame.txtClock.text);
			// a bot put further on takes the lead
			mgCar bot = BotManager.s.bots[0].drivingCar;
			for (int i = bot.curPathNum + 1; i <= 5; i++) DriveTo(bot, Paths.s.points[i].position, Paths.s.points[i].forward);
			Engine.Frames(2);
			Assert.Equal("Pos 2/3", hud.rankTxt.text);
			Assert.Empty(Engine.errors);
		}
	}
}
