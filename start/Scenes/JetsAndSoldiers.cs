using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zalritor;
using Object = UnityEngine.Object;

namespace Start
{
	/// Jets, soldiers and avatars: the avatar art ("AvatarParts" in Resources, for CharacterGenerator and
	/// MTAvatar.allFabs) and each car's driver (an MTAvatar in the cockpit); the single-player scenes
	/// "Carrier" (a jet on its team's aircraft carrier, with the runway trigger and "spawnPos") and
	/// "Soldiers" (a soldier on foot); and "Profile", the avatar editor the lobby's Profile tab loads.
	public static class JetsAndSoldiers
	{
		public const int GroundLayer = 8;
		public static readonly string[] categories = { "face", "eyes", "hair", "top", "pants", "shoes" };
		public static GameObject avatarParts;
		static int botSoldierNum;

		public static void Register()
		{
			avatarParts = AvatarParts();
			Engine.AddResource(CharacterGenerator.resourcePath, avatarParts);
			if (Boot.settings != null)
			{
				foreach (GameObject car in Boot.settings.carPrefabs) Driver(car);
				// the bot soldier, after the cars: the entity "Soldiers" has BotManager spawn; mgSoldier walks it, so its
				// brain (BotManager's bot id and respawn delay; its steering drives cars) is off
				GameObject bot = Soldier(Engine.Prefab("BotSoldier"), false);
				bot.AddComponent<BotBrain>().enabled = false;
				Boot.settings.carPrefabs = Boot.settings.carPrefabs.Concat(new[] { bot }).ToArray();
				botSoldierNum = Boot.settings.carPrefabs.Length;
			}
			Engine.RegisterScene("Profile", Profile);
		}

		/// "Carrier" and "Soldiers", the last maps of mapNames (build index - 2 = their map number).
		public static void RegisterMaps()
		{
			Engine.RegisterScene("Carrier", Carrier);
			Engine.RegisterScene("Soldiers", Soldiers);
		}

		static AnimationClip Clip(string name, float length)
		{
			var c = new AnimationClip { name = name };
			c.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(length, 0)));
			return c;
		}

		/// Per character an inactive body (Animation with idle1, drive and walkin; SkinnedMeshRenderer) with
		/// inactive elements "category-N"; the MaterialPack holds a material per element "character_category-N".
		static GameObject AvatarParts()
		{
			GameObject art = Engine.Prefab("AvatarParts", typeof(MaterialPack));
			var mats = new System.Collections.Generic.List<Material>();
			foreach (string ch in new[] { "Female", "Male" })
			{
				GameObject body = Engine.Child(art, ch, typeof(Animation), typeof(SkinnedMeshRenderer));
				var anim = body.GetComponent<Animation>();
				anim.AddClip(Clip("idle1", 2), "idle1");
				anim.AddClip(Clip("drive", 1), "drive");
				anim.AddClip(Clip("walkin", 1.5f), "walkin");
				anim.AddClip(Clip("item_shirt", 1), "item_shirt");
				anim.AddClip(Clip("item_pants", 1), "item_pants");
				anim.AddClip(Clip("item_boots", 1), "item_boots");
				foreach (string cat in categories)
					for (int n = 1; n <= 3; n++)
					{
						string el = cat + "-" + n;
						Engine.Child(body, el, typeof(MeshRenderer)).SetActive(false);
						mats.Add(new Material(Shader.Find("Standard")) { name = ch.ToLower() + "_" + el });
					}
				body.SetActive(false);
			}
			art.GetComponent<MaterialPack>().materials = mats.ToArray();
			return art;
		}

		/// The driver in a car's cockpit, built from the player's avatar config (random for bots).
		static void Driver(GameObject car)
		{
			if (car == null || car.transform.Find("Driver") != null) return;
			GameObject seat = Engine.Child(car, "Driver");
			seat.transform.localPosition = new Vector3(0, 1.2f, 0);
			var av = Engine.Child(seat, "Avatar", typeof(MTAvatar)).GetComponent<MTAvatar>();
			av.isEditor = false;
			av.allFabs = avatarParts;
		}

		/// "Profile": the avatar editor (MTAvatar's IMGUI buttons), saving to PlayerPrefs, and its way back to the lobby.
		public static void Profile()
		{
			Kit.GameData();
			Kit.MainCamera(new Vector3(0, 1, -3));
			var av = Kit.Obj("Avatar").AddComponent<MTAvatar>();
			av.isEditor = true;
			av.allFabs = avatarParts;
			av.bgPanel = new Texture2D(200, 600) { name = "AvatarPanel" };
			GameObject canvas = Kit.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
			Kit.Button("Button_Back", canvas.transform, "Back").onClick.AddListener(() => SceneManager.LoadScene("Splash")); // back to the lobby
		}

		/// A single-player play level: settings, camera, the managers, ground, and the "Player" spawn.
		static Game Level(Vector3 spawn)
		{
			Engine.DefineLayer(GroundLayer, "Ground");
			Game g = Kit.PlayLevel(spawn + new Vector3(0, 5, -15));
			g.GetComponent<BotManager>().totalBots = 0;
			var chat = g.GetComponent<mgChat>();
			Kit.ChatBox(chat, Kit.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform);
			GameObject ground = Kit.Obj("Ground", new Vector3(0, -1, 0), null, typeof(BoxCollider));
			ground.GetComponent<BoxCollider>().size = new Vector3(6000, 2, 6000);
			ground.layer = GroundLayer;
			Kit.Obj("PlayerSpawn", spawn).tag = "Player";
			return g;
		}

		/// "Carrier": the red team's aircraft carrier (deck, runway trigger with AircraftCarrier, "spawnPos")
		/// and the client's jet on it, at sea level 0.
		public static void Carrier()
		{
			Vector3 spawn = new Vector3(0, 21, -140);
			Level(spawn);
			AircraftCarrier carrier = CarrierObj("AircraftCarrier-red", TeamName.Red, Vector3.zero);
			var jet = Object.Instantiate(Boot.settings.carPrefabs[1], spawn, Quaternion.identity);
			Jet(jet);
			jet.GetComponent<JetParams>().aircraftCarrier = carrier;
		}

		public static AircraftCarrier CarrierObj(string name, TeamName team, Vector3 position)
		{
			GameObject root = Kit.Obj(name, position, null, typeof(Rigidbody));
			root.GetComponent<Rigidbody>().isKinematic = true;
			GameObject deck = Kit.Obj("Deck", root.transform, typeof(BoxCollider));
			deck.GetComponent<BoxCollider>().center = new Vector3(0, 10, 0);
			deck.GetComponent<BoxCollider>().size = new Vector3(40, 20, 320);
			deck.layer = GroundLayer;
			Kit.Obj("spawnPos", root.transform).transform.localPosition = new Vector3(0, 21, -140);
			GameObject runway = Kit.Obj("Runway", root.transform, typeof(BoxCollider));
			runway.SetActive(false);
			var trig = runway.GetComponent<BoxCollider>();
			trig.isTrigger = true;
			trig.center = new Vector3(0, 24, 0);
			trig.size = new Vector3(30, 8, 320);
			var ac = runway.AddComponent<AircraftCarrier>();
			ac.teamName = team;
			ac.runwaySnd = AudioClip.Create("runway", 44100, 1, 44100, false);
			runway.SetActive(true);
			return ac;
		}

		/// Fits a car as a jet: CarType.Jet with its JetParams, the exhaust (JetEffect) and the contrail; the net sphere
		/// the runway trigger meets is the car's own (CarPrefabs.Car).
		public static void Jet(GameObject car)
		{
			var mg = car.GetComponent<mgCar>();
			mg.carType = CarType.Jet;
			mg.throttleCoef = 40;
			mg.turboThrottleCoef = 10;
			mg.jumpForce = 15;
			var jp = car.AddComponent<JetParams>();
			jp.jetRotSpeed = 2;
			jp.jetLiftCoef = 1;
			jp.mouseSensitivity = new Vector2(0.2f, 0.2f);
			GameObject exhaust = Engine.Child(car, "JetExhaust", typeof(ParticleSystem), typeof(LensFlare), typeof(JetEffect));
			exhaust.transform.localPosition = new Vector3(0, 1, -2.2f);
			Engine.Child(car, "Contrail", typeof(TrailRenderer), typeof(Contrail)).transform.localPosition = new Vector3(0, 1, -2.4f);
			car.GetComponent<Cosmetic>().typeName = "Jet";
		}

		/// "Soldiers": the client's soldier on foot (walker and mouse look), and a test map's round (the arena's, team
		/// deathmatch) whose two bot soldiers BotManager spawns ahead of him.
		public static void Soldiers()
		{
			Game g = Level(new Vector3(0, 1, 0));
			g.assignPlayMode = PlayMode.Arena;
			g.assignArenaMode = ArenaMode.TeamDeathMatch;
			g.startInEditorTestMapMode = true;
			ArenaHud.Build(g, g.GetComponent<GameManager>());
			var bots = g.GetComponent<BotManager>();
			bots.totalBots = 2;
			bots.forceCarChoiceNum = botSoldierNum;
			Soldier(Kit.Obj("Soldier", new Vector3(0, 1, 0)), true);
		}

		/// A soldier: its body (capsule, rigidbody), the "CamPos", the rig with RigAssembly (also on its
		/// ragdoll), the animated death body, mgSoldier and its walkers; the client's has the first-person
		/// controller and the (idle) CarCam, a bot's only the simple character mgSoldier walks.
		public static GameObject Soldier(GameObject s, bool client)
		{
			s.SetActive(false);
			var rb = s.AddComponent<Rigidbody>();
			rb.mass = 80;
			rb.constraints = RigidbodyConstraints.FreezeRotation;
			var cap = s.AddComponent<CapsuleCollider>();
			cap.radius = 0.4f;
			cap.height = 1.8f;
			Engine.Child(s, "CamPos").transform.localPosition = new Vector3(0, 0.7f, 0);
			Engine.Child(Engine.Child(s, "HealthBar", typeof(Healthbar)), "HealthGreen", typeof(MeshRenderer));
			Rig(s, false);
			var so = s.AddComponent<mgSoldier>();
			so.ragdollObj = Ragdoll();
			so.animDeathBodyObj = Engine.Prefab("SoldierDeathBody", typeof(Animation));
			s.AddComponent<mgThirdPersonCharacterSimple>();
			if (client)
			{
				s.AddComponent<mgRigidbodyFirstPersonController>();
				s.AddComponent<mgPlayer3rdPersonMouseLook>();
				// the game's camera handle (Game.cam); it stays off: the camera rides at "CamPos"
				s.AddComponent<CarCam>().enabled = false;
			}
			s.SetActive(true);
			return s;
		}

		static readonly string[] joints = { "Hips", "Spine", "Head", "ArmL", "ArmR", "LegL", "LegR" };

		/// The rig's joints, in RigAssembly order; the ragdoll's have bodies.
		static void Rig(GameObject root, bool bodies)
		{
			var rig = root.AddComponent<RigAssembly>();
			rig.joints = new Transform[joints.Length];
			for (int i = 0; i < joints.Length; i++)
			{
				GameObject j = bodies ? Engine.Child(root, joints[i], typeof(Rigidbody), typeof(SphereCollider)) : Engine.Child(root, joints[i], typeof(SphereCollider));
				j.transform.localPosition = new Vector3(i == 3 ? -0.4f : i == 4 ? 0.4f : 0, 1.5f - i * 0.2f, 0);
				j.GetComponent<SphereCollider>().radius = 0.15f;
				rig.joints[i] = j.transform;
			}
		}

		static GameObject Ragdoll()
		{
			GameObject ragdoll = Engine.Prefab("SoldierRagdoll");
			Rig(ragdoll, true);
			return ragdoll;
		}
	}
}
