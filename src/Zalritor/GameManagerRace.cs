using System.Collections;
using System.Linq;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The race mode's game manager: the start grid, the countdown (the master writes it to the room as
	/// "countdownToRace"), the start for every racer, the race clock, the ranks, rank points and results.
	/// </summary>
	public class GameManagerRace : GameManager {
		public static new GameManagerRace s;

		public int totalLaps = 3;
		public int numBotLookAheadPathPoints = 2;
		public float baseBotSpeedCoef = 0.9f;
		public float botSpeedSeparation = 0.02f;
		public int countdownSecs = 3;
		public int xpPerPlaceBeaten = 100;
		public Transform startPositionsTF;

		[HideInInspector] public bool raceStarted = false;
		int cStartPos = 0;
		CanvasRace canvasRace;

		void Awake() {
			s = this;
			GameManager.s = this;
			doAwake();
		}

		/// The next free place on the start grid (children of startPositionsTF, in order).
		public Transform getStartTF() {
			if (startPositionsTF == null || startPositionsTF.childCount == 0) return transform;
			Transform tf = startPositionsTF.GetChild(cStartPos % startPositionsTF.childCount);
			cStartPos++;
			return tf;
		}

		public override void startGame() {
			base.startGame();
			if (!Game.isSinglePlayer) startClient("red");
		}

		public override void startClient(string chooseTeamName) {
			base.startClient(chooseTeamName);
			StopAllCoroutines(); // no round clock: the race keeps its own
			if (!g.paths) g.paths = Paths.s;
			if (Game.isSinglePlayer && BotManager.s && g.otherPlayers.Count == 0) BotManager.s.startSpawnBots();
			canvasRace = g.canvasGame as CanvasRace;
			holdRacers();
			StartCoroutine(countdownToRace());
		}

		/// Keeps every racer on the grid until the race starts.
		void holdRacers() {
			foreach (Player p in g.getAllPlayers()) {
				if (p && p.curEntity && p.cFreezeMode == CFreezeMode.None) p.curEntity.startFreezeMode();
			}
		}

		void setCountdownProp(int secs) {
			if (!Game.isSinglePlayer && PhotonNetwork.room != null && PhotonNetwork.isMasterClient) setMyRoomProp("countdownToRace", (double)secs);
		}

		IEnumerator countdownToRace() {
			yield return null;
			yield return null;
			StartCoroutine(g.setGameState(GameState.Countdown));
			bool isMaster = Game.isSinglePlayer || PhotonNetwork.isMasterClient;
			for (int n = countdownSecs; n > 0 && !raceStarted; n--) {
				setCountdownProp(n);
				if (canvasRace) canvasRace.showInfo("" + n, 0.9f, Color.white);
				yield return new WaitForSeconds(1);
				if (!isMaster && PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties["countdownToRace"] != null) {
					n = (int)(double)PhotonNetwork.room.CustomProperties["countdownToRace"] + 1;
				}
			}
			if (!isMaster || raceStarted) yield break;
			setCountdownProp(0);
			g.client.drivingCar.netcar.startRace();
		}

		void FixedUpdate() {
			if (!raceStarted && g != null && g.client && g.gameState == GameState.Countdown) holdRacers();
		}

		/// The start (RPCstartRace, or directly in single player): the racers are released and the clock runs.
		public void StartRace() {
			if (raceStarted) return;
			raceStarted = true;
			Game.rankCount = 0;
			g.startTime = Time.time;
			g.elapsedTime = 0;
			// a new race: nothing earned yet, and the XP saved at the countdown may be saved again at the finish
			if (Game.isSinglePlayer) g.client.savedClientXP = false;
			else resetAllPlayerBattleProps();
			StartCoroutine(g.setGameState(GameState.Racing));
			foreach (Player p in g.getAllPlayers()) {
				if (p && p.curEntity && p.cFreezeMode != CFreezeMode.None) p.curEntity.stopFreezeMode();
			}
			if (canvasRace) canvasRace.showInfo("GO!", 1, Color.green);
			StartCoroutine(raceClock());
		}

		IEnumerator raceClock() {
			while (raceStarted && g.client && g.client.rankWon == 0) {
				g.elapsedTime = Time.time - g.startTime;
				if (g.canvasGame) g.canvasGame.txtClock.text = Game.getClockTxt((float)g.elapsedTime, true);
				yield return null;
			}
		}

		/// A racer's finish, once ranked: its car keeps the rank and time too, the client's XP is saved.
		public override void updateCarInfo(PlayerEntity _car) {
			mgCar car = _car as mgCar;
			if (!car) return;
			car.rankWon = car.player.rankWon;
			car.rankWonElapsedTime = car.player.rankWonElapsedTime;
			if (car.player == g.client) saveClientXP();
		}

		/// Points for each racer finished behind.
		public override int getMyRankPointsEarned(int rankWon) {
			if (rankWon <= 0) return 0;
			int racers = Mathf.Max(g.getAllPlayers().Count, rankWon);
			return (racers - rankWon) * xpPerPlaceBeaten;
		}

		/// The client crossed the line: the clock stops at its time, the line's fireworks go off.
		public override void finish() {
			g.elapsedTime = Time.time - g.startTime;
			FinishBox finishBox = FindObjectOfType<FinishBox>();
			if (finishBox) finishBox.activate();
		}

		/// The results in finishing order: finishers by rank, then the rest.
		public override void sortThePlayerList() {
			base.sortThePlayerList();
			int[] order = Enumerable.Range(0, sortedPlayerList.Length)
				.OrderBy(i => sortedPlayerList[i].rankWon > 0 ? sortedPlayerList[i].rankWon : int.MaxValue).ToArray();
			sortedPlayerList = order.Select(i => sortedPlayerList[i]).ToArray();
			sortedPlayerListResults = order.Select(i => sortedPlayerListResults[i]).ToArray();
		}
	}
}
