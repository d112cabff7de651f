using System;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Game.Tests
{
	/// The soccer cow game from the start: the soccer title's Splash, its start button, the field with the cows, their
	/// guns, the ball and its owner, the goal and the round's reset.
	public class SoccerTests : GameTest
	{
		/// Starts the game as the soccer cow title (GAME_TITLE) on its Splash.
		static void Title()
		{
			Environment.SetEnvironmentVariable("GAME_TITLE", "SoccerCow");
			try { Boot.Start("Splash"); } finally { Environment.SetEnvironmentVariable("GAME_TITLE", null); }
			Engine.Frames(3);
		}

		/// From the soccer title's Splash, the start button, to the field with the client's car.
		static Player Kickoff()
		{
			Title();
			GameObject.Find("Button_Start").GetComponent<Button>().onClick.Invoke();
			Until(() => Zalritor.Game.s != null && Zalritor.Game.s.client != null && Zalritor.Game.s.gameState == GameState.Battle, 5);
			return Zalritor.Game.s.client;
		}

		static PlayerEntity[] Cows() => UnityEngine.Object.FindObjectsOfType<SoccerCow>().Select(c => c.GetComponent<PlayerEntity>()).OrderBy(c => c.player.actorID).ToArray();

		static GameObject Ball => GameObject.Find("SoccerBall");

		static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));

		static void Esc()
		{
			Input.PressKey(KeyCode.Escape);
			Engine.Frames(2);
			Input.ReleaseKey(KeyCode.Escape);
		}

		[Fact]
		public void TheStartButtonOpensTheFieldWhereEvenCowsChaseTheBallAndOddOnesThePlayer()
		{
			Player me = Kickoff();
			var g = Zalritor.Game.s;
			Assert.Equal("SoccerCow", Application.loadedLevelName);
			Assert.Equal("SoccerCow", Zalritor.Game.chosenMapName);
			Assert.True(g.isSoccerGame && Zalritor.Game.netOff && Zalritor.Game.isSinglePlayer);
			Near(SoccerScene.SpawnPos, me.drivingCar.tf.position, 0.5f);
			Assert.Equal("blue", me.teamName);

			// ids from 2 on, each slower by its id, red; even ones after the ball, odd ones after the player's car
			PlayerEntity[] cows = Cows();
			Assert.Equal(new[] { "Cow 2", "Cow 3", "Cow 4" }, cows.Select(c => c.player.nickname));
			Assert.Equal(new[] { 8f, 7f, 6f }, cows.Select(c => c.GetComponent<SoccerCow>().speed));
			Assert.All(cows, c => Assert.Equal("red", c.player.teamName));
			Assert.Equal(new[] { Ball, me.drivingCar.gameObject, Ball }, cows.Select(c => c.target));
			Vector3[] before = cows.Select(c => c.tf.position).ToArray();
			Engine.Run(2);
			for (int i = 0; i < 3; i++)
			{
				Vector3 moved = cows[i].tf.position - before[i];
				Assert.True(Vector3.Dot(moved, (cows[i].targetTF.position - before[i]).normalized) > 3, cows[i].player.nickname + " moved " + moved);
				Assert.True(Vector3.Dot(cows[i].tf.forward, (cows[i].targetTF.position - cows[i].tf.position).normalized) > 0.9f);
			}

			// within 20 of its target a cow is not driven on: it slides to a stop (the others, whose shots would push it, away)
			cows[0].gameObject.SetActive(false);
			cows[2].gameObject.SetActive(false);
			PlayerEntity cow3 = cows[1];
			cow3.tf.position = me.drivingCar.tf.position + Vector3.left * 15;
			cow3.rb.velocity = Vector3.zero;
			Engine.Run(1);
			Assert.True(cow3.rb.velocity.magnitude < 0.5f, "cow 3 moves at " + cow3.rb.velocity);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CowGunsShootTheBallAwayAndTheClientWhenClose()
		{
			Player me = Kickoff();
			PlayerEntity[] cows = Cows();
			Engine.Run(1);
			// the cows after the ball face it and fire at it
			mgGun gun2 = cows[0].gun;
			Assert.IsType<mgGunCow>(gun2);
			Assert.True(gun2.isFiring);
			Near(Ball.transform.position, gun2.aimPos, 1);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<mgProjectile>(), p => p.player == cows[0].player);

			// close to the client, the odd cow (facing the car) soon takes it for its target, leading it a little
			PlayerEntity cow3 = cows[1];
			Vector3 carPos = me.drivingCar.tf.position;
			cow3.tf.position = carPos + Vector3.forward * 8;
			Until(() => (cow3.gun.aimPos - (carPos + Vector3.up)).magnitude < 0.5f, 2);
			Until(() => me.drivingCar.health < 100, 2);

			// the ball, still while out of their shells' reach, is pushed once the cows come near
			Assert.Equal(Vector3.zero, Ball.GetComponent<Rigidbody>().velocity);
			Until(() => Ball.GetComponent<Rigidbody>().velocity.magnitude > 3, 15);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CarsAndShotsPushTheBallAndItsOwnerIsWhoeverTouchedItLast()
		{
			Player me = Host("kicker1");
			Until(() => Zalritor.Game.s.gameState == GameState.Battle);
			mgCar car = me.drivingCar;
			GameObject ball = SoccerScene.Ball(car.tf.position + car.tf.forward * 25 + Vector3.up * 1.5f);
			PhotonView view = ball.GetComponent<PhotonView>();
			Engine.Frames(30);

			// a remote player's car, as its pose arrives, drives through the ball: the ball is hers, and pushed
			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new Hashtable
			{
				{ "teamName", "red" }, { "nickname", "Ann" }, { "chosenCarNum", "1" }, { "xp", "0" }, { "xpEarned", "0" }, { "killsWon", "0" }
			});
			Player her = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, ball.transform.position + Vector3.left * 12, Quaternion.identity).GetComponent<Player>();
			Engine.Frames(2);
			Vector3 from = ball.transform.position + Vector3.left * 12 + Vector3.down * 1.5f;
			PhotonStandIn.DeliverRpc(ann, her.netPlayer.photonView, "RPCsyncCar", from, Quaternion.LookRotation(Vector3.right), Vector3.right * 20, Vector3.zero, 1f, 0f, false);
			Until(() => view.ownerId == ann.ID, 2);
			Engine.Frames(5);
			Assert.True(ball.GetComponent<Rigidbody>().velocity.x > 1, "ball at " + ball.GetComponent<Rigidbody>().velocity);

			// the client's shot hits it: the ball is the client's
			Input.PressMouse(0);
			Until(() =>
			{
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(ball.transform.position));
				return view.ownerId == PhotonNetwork.player.ID;
			}, 5);
			Input.ReleaseMouse(0);
			Assert.Empty(Engine.errors);
		}

		/// The player's dribble for a frame: W, and A or D toward the spot just behind the ball on its line to the goal.
		static void Dribble(mgCar car)
		{
			Vector3 ball = Ball.transform.position, to = ball - (SoccerScene.GoalPos - ball).normalized * 2 - car.tf.position;
			float side = Vector3.Cross(car.tf.forward, to.normalized).y;
			Input.PressKey(KeyCode.W);
			if (side > 0.05f) Input.PressKey(KeyCode.D); else Input.ReleaseKey(KeyCode.D);
			if (side < -0.05f) Input.PressKey(KeyCode.A); else Input.ReleaseKey(KeyCode.A);
		}

		[Fact]
		public void ThePlayerDribblesTheBallPastTheCowsIntoTheGoalWhichScoresOnceThenTheBallIsReset()
		{
			Player me = Kickoff();
			var g = Zalritor.Game.s;
			GameObject fireworks = GameObject.Find("SoccerGoal").transform.Find("Fireworks").gameObject;
			Transform resetPos = GameObject.Find("SoccerBallReset").transform;
			// the walls keep the ball on the field; the cows' short-lived shells stay few
			Until(() =>
			{
				Dribble(me.drivingCar);
				Assert.InRange(Ball.transform.position.y, 1, 5);
				Assert.InRange(UnityEngine.Object.FindObjectsOfType<mgProjectile>().Length, 1, 30);
				return g.infoTxt.text == "You Scored!\n+1";
			}, 60);
			Input.ReleaseKey(KeyCode.W);
			Assert.True(fireworks.activeSelf);

			// locked: the ball back in after the message is gone scores nothing more
			Engine.Run(3.2f);
			Assert.Equal("", g.infoTxt.text);
			Ball.transform.position = SoccerScene.GoalPos + new Vector3(0, -3.5f, -12);
			Ball.GetComponent<Rigidbody>().velocity = Vector3.forward * 10;
			Engine.Run(0.5f);
			Assert.Equal("", g.infoTxt.text);

			// 5 s after the goal: the next round, the ball on its spot, the car 90 from it looking at it
			Until(() => g.infoTxt.text == "Next Round!", 2);
			Assert.False(fireworks.activeSelf);
			Near(resetPos.position, Ball.transform.position, 1);
			mgCar car = me.drivingCar;
			Assert.Equal(90, Flat(car.tf.position, resetPos.position), 0);
			Vector3 away = car.tf.position - resetPos.position;
			Assert.True(away.x >= -1 && away.z >= -1, "placed at " + car.tf.position);
			Assert.True(Vector3.Dot(car.tf.forward, -away.normalized) > 0.99f);
			// every spot the reset may choose, with room for the car, is inside the walls; from this one it drives to the ball again
			for (int angle = 0; angle <= 90; angle += 5)
				Assert.DoesNotContain(Physics.RaycastAll(resetPos.position, Quaternion.Euler(0, angle, 0) * Vector3.forward, 95), h => h.collider.name == "Wall");
			Until(() =>
			{
				Dribble(car);
				return Flat(car.tf.position, Ball.transform.position) < 6;
			}, 30);
			Input.ReleaseKey(KeyCode.W);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void EscQuitsFromTheSoccerTitleButNotFromTheLobby()
		{
			Boot.Start("Splash");
			Engine.Frames(3);
			Assert.Null(GameObject.Find("Canvas_SoccerCow"));
			Esc();
			Assert.False(Engine.quitRequested);

			Title();
			Assert.NotNull(GameObject.Find("Canvas_SoccerCow"));
			Esc();
			Assert.True(Engine.quitRequested);
		}
	}
}
