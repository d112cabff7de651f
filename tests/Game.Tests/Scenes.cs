/*
 * Sets up the shared test base: each test's constructor resets the engine and the static game
 * settings it relies on, and the helpers build one-off scenes, positioned objects and tolerant
 * vector checks. Test parallelization is disabled, since these statics are shared across tests.
 */
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// Each test starts from a clean engine; Load builds a one-off scene as a scene load does.
	public abstract class EngineTest
	{
		/// <summary>
		/// xUnit makes a new instance per test, so this runs before every test.
		/// </summary>
		protected EngineTest()
		{
			Engine.Reset();
			// A new process starts with these; the tests share one.
			Zalritor.Game.netOff = Zalritor.Game.isSinglePlayer = false;
			Zalritor.Game.chosenCarNum = 0;
			Zalritor.Game.totalTimePerRound = 480;
			Zalritor.Game.chatEnabled = true;
			Zalritor.Game.totalRacers = 6;
			Zalritor.Game.rankCount = 0;
			Zalritor.Game.chosenPhase = 1;
			Zalritor.CarCam.viewModeCockpit = Zalritor.CarCam.viewModeAimed = false;
			Zalritor.CarCam.camHealthBarGreenTF = null;
			Zalritor.GameManager.winningTeam = "";
			Zalritor.MainMenu.chosenRoomName = null;
			Zalritor.MainMenu.pIsHost = false;
			Zalritor.PauseMenu.isVisible = false;
			Zalritor.Game.showMenu = Zalritor.Game.optionsMenuVisible = false;
			Zalritor.SoccerCow.cowID = 1;
		}

		/// <summary>
		/// The scene's contents come only from build, which runs when the scene loads.
		/// </summary>
		protected static void Load(Action build, string name = "Test")
		{
			Engine.RegisterScene(name, build);
			Engine.LoadScene(name);
		}

		protected static GameObject Make(string name, Vector3 position = default)
		{
			var go = new GameObject(name);
			go.transform.position = position;
			return go;
		}

		/// <summary>
		/// Compares by distance, e.g. (0,0,0) against (0,0,0.0005) passes at the default tolerance.
		/// </summary>
		protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
			Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
	}
}
