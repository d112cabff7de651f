using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "SoccerCow": the soccer cow game, single player. A map scene (MapScene.Build) with the Game set for soccer and
	/// the arena's HUD, a flat field walled in up to the goal, the "SoccerBall" (mgNetBall), the goal (SoccerGoalTrigger) with its fireworks and the ball's reset
	/// spot, the cows (SoccerCow with their guns, mgGunCow), and the car on the "Player"-tagged spawn (Game.Start
	/// binds the client to it, net off). Reached from the soccer title's Splash (StartCanvas).
	public static class SoccerScene
	{
		public static readonly Vector3 BallStart = new Vector3(0, 1.5f, 0), GoalPos = new Vector3(0, 5, 150), SpawnPos = new Vector3(0, 0, -40);

		public static void Build()
		{
			Game g = MapScene.Build(PlayMode.Arena, ArenaMode.TeamDeathMatch, null);
			g.isSoccerGame = true;
			var gm = g.GetComponent<GameManager>();
			gm.mapManagers = new GameObject[0];
			gm.singlePlayerTeam = TeamName.Blue; // the cows are red
			g.GetComponent<BotManager>().totalBots = 0;
			ArenaHud.Build(g, gm);

			GameObject ground = Kit.Obj("Ground", new Vector3(0, -1, 0), null, typeof(BoxCollider));
			ground.GetComponent<BoxCollider>().size = new Vector3(1000, 2, 1000);
			ground.layer = MapScene.GroundLayer;
			ground.GetComponent<BoxCollider>().sharedMaterial = new PhysicMaterial("Grass") { dynamicFriction = 0.2f };
			// the field's walls, narrowing to the goal, whose back is the end wall (the cows' "player shouldn't be able to get to wall without scoring");
			// the sides at x ±100 leave room for the car that a goal's reset puts 90 m from the ball's spot
			Vector3[] edge = { new Vector3(-80, 5, -80), new Vector3(-100, 5, -60), new Vector3(-100, 5, 80), new Vector3(-20, 5, 156), new Vector3(20, 5, 156), new Vector3(100, 5, 80), new Vector3(100, 5, -60), new Vector3(80, 5, -80) };
			for (int i = 0; i < edge.Length; i++)
			{
				Vector3 a = edge[i], b = edge[(i + 1) % edge.Length];
				GameObject wall = Kit.Obj("Wall", (a + b) / 2, null, typeof(BoxCollider));
				wall.transform.rotation = Quaternion.LookRotation(b - a);
				wall.GetComponent<BoxCollider>().size = new Vector3(2, 10, (b - a).magnitude);
			}

			// the client's car before the cows: net off, Player.init takes the first PlayerEntity found
			Object.Instantiate(Boot.settings.carPrefabs[0], SpawnPos, Quaternion.identity);
			Kit.Obj("PlayerSpawn", SpawnPos).tag = "Player";
			// the cows fire every frame (mgGunCow sets no shot delay): their shell, a bot's at half speed, reaches 30 m, past the 20 m they stop at
			GameObject shell = CombatParts.Shell(0.1f);
			// its blast pushes the ball, a loose body, with its whole force: a tenth of the arena shell's, as a car takes it
			shell.GetComponent<mgProjectile>().hitBlastForce = 500;
			shell.GetComponent<mgProjectile>().hitBlastPlayerForceCoef = 1;
			Cow(new Vector3(-50, 1, 60), shell);
			Cow(new Vector3(50, 1, 60), shell);
			Cow(new Vector3(0, 1, 100), shell);

			GameObject ball = Ball(BallStart);
			GameObject goal = Kit.Obj("SoccerGoal", GoalPos, null, typeof(BoxCollider));
			goal.GetComponent<BoxCollider>().isTrigger = true;
			goal.GetComponent<BoxCollider>().size = new Vector3(40, 10, 10);
			GameObject fireworks = Kit.Obj("Fireworks", goal.transform, typeof(ParticleSystem));
			fireworks.SetActive(false);
			var trigger = goal.AddComponent<SoccerGoalTrigger>();
			trigger.soccerBallObj = ball;
			trigger.fireworksObj = fireworks;
			trigger.resetSoccerBallPos = Kit.Obj("SoccerBallReset", BallStart).transform;
		}

		/// The ball: named and tagged "SoccerBall" (the cows, their guns, the goal and the shells look it up), a body
		/// with its PhotonView, whose owner mgNetBall passes to the car or shooter touching it.
		public static GameObject Ball(Vector3 position)
		{
			GameObject ball = Kit.Obj("SoccerBall", position, null, typeof(SphereCollider), typeof(Rigidbody), typeof(PhotonView));
			ball.tag = "SoccerBall";
			ball.GetComponent<SphereCollider>().radius = 1.5f;
			ball.GetComponent<Rigidbody>().mass = 500;
			ball.AddComponent<mgNetBall>();
			return ball;
		}

		/// A cow (the root named "SoccerCow", as ExplosiveMine tests): its body, its unit (PlayerEntity, with the BotBrain
		/// its shots read as a bot's), SoccerCow, and the gun on its back (mgGunCow firing the cars' shell, short-lived).
		static void Cow(Vector3 position, GameObject shell)
		{
			GameObject cow = Kit.Obj("SoccerCow", position, null, typeof(Rigidbody), typeof(BoxCollider), typeof(PlayerEntity), typeof(BotBrain), typeof(SoccerCow));
			var rb = cow.GetComponent<Rigidbody>();
			rb.mass = 400;
			rb.drag = 1;
			cow.GetComponent<BoxCollider>().center = new Vector3(0, 0.8f, 0);
			cow.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1.6f, 2.6f);
			cow.GetComponent<BoxCollider>().sharedMaterial = new PhysicMaterial("Cow") { dynamicFriction = 0 }; // it slides on after its target
			GameObject gunObj = Kit.Obj("Gun", cow.transform, typeof(AudioSource), typeof(WeaponLauncher));
			gunObj.transform.localPosition = new Vector3(0, 2, 0);
			GameObject firePoint = Kit.Obj("FirePoint", gunObj.transform);
			firePoint.transform.localPosition = new Vector3(0, 0, 1.5f);
			var launcher = gunObj.GetComponent<WeaponLauncher>();
			launcher.projectilePrefab = shell;
			launcher.InfinityAmmo = true;
			var gun = gunObj.AddComponent<mgGunCow>();
			gun.firePoint = firePoint.transform;
			gun.weapons = new[] { launcher };
			gun.enemyFireAheadCoef = 0.01f; // the lead on the client: its velocity and forward times the distance, by 0.01 to 0.03
		}

		/// The soccer title's start canvas on the Splash: SplashCanvasSoccerCow with its start button.
		public static void StartCanvas()
		{
			GameObject canvas = Kit.Obj("Canvas_SoccerCow", null, typeof(RectTransform), typeof(Canvas));
			var soccer = canvas.AddComponent<SplashCanvasSoccerCow>();
			soccer.startBtn = Kit.Button("Button_Start", canvas.transform, "Start");
			soccer.startBtn.gameObject.AddComponent<Image>();
		}
	}
}
