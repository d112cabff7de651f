using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Zalritor.UI;

namespace Start
{
	/// "Defend": defend the cows, played single player (the panel menu's New Game, its last map, the garage). A map
	/// scene (MapScene.Build) with PlayMode.Defend and GameManagerDefend (started before Game, whose Start begins the
	/// round), the world's map prefab at each defend map number (ClientData.chosenMapID) whose victim homes
	/// ("Goal" trigger, "Entrance", walls, health bar) and airport (the tile's centre building: the escape vehicle's
	/// spawn and the "VictimEscapeZone") TerrainManager places, the cow prefab, the UFO bots (BotManager forces
	/// car UfoNum), the HUD (CanvasDefender on the arena's HUD) and the client's car on the "Player" spawn.
	/// The escape vehicle (car EscapeNum, spawnBot(3, ...)) and the UFO are appended to the settings' cars.
	public static class DefendScene
	{
		public const int EscapeNum = 3, UfoNum = 4, Maps = 3;
		public static readonly int[] mapPrices = { 0, 1000, 2500 };
		public static GameObject victimPrefab;

		public static void Register()
		{
			GameObject[] cars = Boot.settings != null ? Boot.settings.carPrefabs : null;
			if (cars != null && cars.Length > 0)
			{
				foreach (GameObject car in cars) HoldZone(car, new Vector3(0, 1.2f, -1.2f));
				var mg = cars[0].GetComponent<mgCar>();
				GameObject bullet = cars[0].GetComponentInChildren<WeaponLauncher>().projectilePrefab;
				GameObject dust = cars[0].GetComponentInChildren<Skidsmoke>().smokePrefab;
				Boot.settings.carPrefabs = cars.Concat(new[] { EscapeVehicle(bullet, dust, mg.deathOrbPrefab), Ufo(bullet, dust, mg.deathOrbPrefab) }).ToArray();
				victimPrefab = Cow();
			}
			Engine.RegisterScene("Defend", Build);
		}

		/// The car's passenger hold (mgCar.passengerHoldZone), where a rescued cow rides.
		static void HoldZone(GameObject car, Vector3 pos)
		{
			var mg = car.GetComponent<mgCar>();
			if (mg.passengerHoldZone == null) (mg.passengerHoldZone = Engine.Child(car, "PassengerHoldZone").transform).localPosition = pos;
		}

		/// A car flown as a jet (JetParams).
		static mgCar Flyer(GameObject car, string name)
		{
			car.name = name;
			var mg = car.GetComponent<mgCar>();
			mg.carType = CarType.Jet;
			mg.throttleCoef = 40;
			var jp = car.AddComponent<JetParams>();
			jp.jetRotSpeed = 2;
			jp.mouseSensitivity = new Vector2(0.2f, 0.2f);
			car.GetComponent<Cosmetic>().typeName = name;
			if (car.GetComponent<BotBrain>() == null) car.AddComponent<BotBrain>();
			return mg;
		}

		/// The escape plane: a pick-up (vacant, waits for its passenger, then flies away), its hold and take-off sound.
		static GameObject EscapeVehicle(GameObject bullet, GameObject dust, GameObject orb)
		{
			GameObject car = CarPrefabs.Car(EscapeNum, bullet, dust, orb);
			mgCar mg = Flyer(car, "EscapePlane");
			mg.isPickUp = true;
			HoldZone(car, new Vector3(0, 1.5f, 0));
			car.GetComponent<CarSound>().takeoffClip = AudioClip.Create("takeoff", 44100, 1, 44100, false);
			return car;
		}

		/// The UFO: its beam (a light with VolumetricLight and the "BeamCone"), the searchlight ("BeamCone-Headlight"),
		/// the beam's burst, the dummy it aims at, the orbs it drops, its engine sound.
		static GameObject Ufo(GameObject bullet, GameObject dust, GameObject orb)
		{
			GameObject car = CarPrefabs.Car(UfoNum, bullet, dust, orb);
			Flyer(car, "UFO").throttleCoef = 4;
			var ufo = car.AddComponent<UFO>();
			ufo.abductSpeed = 3;
			ufo.orbyPrefab = orb;
			ufo.engineAudio = car.AddComponent<AudioSource>();
			ufo.trackPlayerDummyPrefab = Engine.Prefab("TrackPlayerDummy", typeof(Rigidbody));
			ufo.beamObj = Engine.Child(car, "Beam");
			Engine.Child(ufo.beamObj, "BeamLight", typeof(Light), typeof(VolumetricLight));
			Engine.Child(ufo.beamObj, "BeamCone", typeof(MeshRenderer));
			ufo.headlightObj = Engine.Child(car, "Headlight", typeof(Light), typeof(VolumetricLight));
			ufo.headlightConeRenderer = Engine.Child(ufo.headlightObj, "BeamCone-Headlight", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			ufo.headlightMatPrefab = new Material(Shader.Find("Standard")) { name = "Headlight" };
			ufo.headlightMatPrefab.SetColor("_EmissionColor", Color.white);
			ufo.abductBeamBurst = Engine.Child(car, "AbductBeamBurst", typeof(ParticleSystem));
			ufo.abductBeamBurst.SetActive(false);
			return car;
		}

		/// The cow: a body that hops (Victim), its unit (PlayerEntity) and its ouch.
		static GameObject Cow()
		{
			GameObject cow = Engine.Prefab("Cow", typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource), typeof(PlayerEntity), typeof(Victim));
			cow.GetComponent<Rigidbody>().mass = 100;
			cow.GetComponent<BoxCollider>().size = new Vector3(1, 1.4f, 2);
			var v = cow.GetComponent<Victim>();
			v.nickname = "Cow";
			v.speed = 30; // each cow is slower by its number's last digit (Victim.Awake)
			v.ouchClips = new[] { AudioClip.Create("moo", 44100, 1, 44100, false) };
			return cow;
		}

		/// The world's map, its victim homes fitted to be homes, and the airport at the tile's centre.
		static GameObject Map()
		{
			GameObject map = MapPrefab.Make();
			map.name = "MapDefend";
			Zone zone = map.GetComponentInChildren<Zone>(true);
			GameObject home = zone.victimHomes[0];
			home.AddComponent<HealthManager>();
			Engine.Child(Engine.Child(home, "HealthBar", typeof(Healthbar)), "HealthGreen", typeof(MeshRenderer));
			var walls = Engine.Child(home, "Walls", typeof(BoxCollider)).GetComponent<BoxCollider>();
			walls.center = new Vector3(0, 8, 0);
			walls.size = new Vector3(20, 16, 20);
			walls.tag = "Concrete"; // a shell's impact (mgProjectile.impactObjects), so fire damages the home
			GameObject goal = Engine.Child(home, "Goal", typeof(BoxCollider));
			goal.GetComponent<BoxCollider>().isTrigger = true;
			goal.GetComponent<BoxCollider>().size = new Vector3(8, 6, 8);
			goal.transform.localPosition = new Vector3(0, 2, 12);
			GameObject door = Engine.Child(home, "Entrance");
			door.tag = "Entrance";
			door.transform.localPosition = new Vector3(0, 1, 16);

			GameObject airport = zone.centerBuildings[0];
			airport.name = "Airport";
			Engine.Child(airport, "EscapeVehicleSpawn", typeof(EscapeVehicleSpawn)).transform.localPosition = new Vector3(0, 3, 0);
			GameObject zoneTrig = Engine.Child(airport, "VictimEscapeZone", typeof(BoxCollider), typeof(EscapeZoneTrigger));
			zoneTrig.GetComponent<BoxCollider>().isTrigger = true;
			zoneTrig.GetComponent<BoxCollider>().size = new Vector3(60, 20, 60);
			return map;
		}

		public static void Build()
		{
			// first, so that its Start (the homes, the HUD) runs before Game's (the round)
			var gmd = Kit.Obj("GameManagerDefend").AddComponent<GameManagerDefend>();
			gmd.victimPrefab = victimPrefab;
			gmd.totalVictims = 10;
			GameObject map = Map();
			Game g = MapScene.Build(PlayMode.Defend, ArenaMode.TeamDeathMatch, map); // no flags in this game
			var gm = g.GetComponent<GameManager>();
			gm.mapManagers = Enumerable.Repeat(map, Maps).ToArray();
			gm.playerPrefab = PlayerPrefab.prefab;
			var bots = g.GetComponent<BotManager>();
			bots.forceCarChoiceNum = UfoNum;
			bots.blueSpawnTF = Kit.Obj("UFOSpawn", new Vector3(1300, 700, 1300)).transform;
			ArenaHud.Build(g, gm);
			Hud(g);

			// the client's car on the single-player spawn, above the tile's centre (MapManager puts it on the road)
			Vector3 spawn = new Vector3(1300, 650, 1300);
			Kit.Obj("PlayerSpawn", spawn).tag = "Player";
			Object.Instantiate(Boot.settings.carPrefabs[Mathf.Max(1, Zalritor.Game.chosenCarNum) - 1], spawn, Quaternion.identity);
		}

		/// CanvasDefender in place of CanvasGame (its fields kept): the stats, the dashboard, the popups, the results with Continue.
		static void Hud(Game g)
		{
			var hud = Kit.ModeHud<CanvasDefender>(g);
			Transform c = g.canvasUI.transform;
			hud.infoTxt = Kit.Text("Text_Info", c);
			hud.bucksTxt = Kit.Text("Text_Bucks", c);
			hud.panelStats = Kit.Panel("Panel_DefendStats", c);
			Transform s = hud.panelStats.transform;
			hud.numEnemiesDestroyedTxt = Kit.Text("Text_Enemies", s);
			hud.numVictimsTxt = Kit.Text("Text_Victims", s);
			hud.numRescuedTxt = Kit.Text("Text_Rescued", s);
			hud.numHomesTxt = Kit.Text("Text_Homes", s);
			hud.numLifesTxt = Kit.Text("Text_Lifes", s);
			hud.panelDash = Kit.Panel("Panel_Dash", c);
			hud.numBucksTxt = Kit.Text("Text_NumBucks", hud.panelDash.transform);
			hud.panelResults = Kit.Panel("Panel_DefendResults", c);
			Transform r = hud.panelResults.transform;
			hud.resultTxt = Kit.Text("Text_Result", r);
			hud.resultEnemiesKilledTxt = Kit.Text("Text_ResultEnemies", r);
			hud.resultVictimsTxt = Kit.Text("Text_ResultVictims", r);
			hud.resultRescuedTxt = Kit.Text("Text_ResultRescued", r);
			hud.resultHomesTxt = Kit.Text("Text_ResultHomes", r);
			hud.resultLifesTxt = Kit.Text("Text_ResultLifes", r);
			hud.scoreTxt = Kit.Text("Text_Score", r);
			Kit.Button("Button_Continue", r, "Continue").onClick.AddListener(hud.doResultsContinueBtn);
			hud.panelResults.SetActive(false);
		}

		/// The map shop on the single-player map panel: the bucks and a button a defend map (buy, then choose).
		public static BuyMapsPanel BuyMaps(Transform parent)
		{
			var p = Kit.Panel("Panel_BuyMaps", parent).AddComponent<BuyMapsPanel>();
			p.bucksTxt = Kit.Text("Text_Bucks", p.transform);
			p.mapPrices = mapPrices;
			p.mapBtns = new Button[Maps];
			for (int i = 0; i < Maps; i++) p.mapBtns[i] = Kit.Button("Button_Map" + (i + 1), p.transform);
			return p;
		}
	}
}
