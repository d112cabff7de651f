using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// Each test starts from a clean engine; Load builds a one-off scene as a scene load does.
	public abstract class EngineTest
	{
		protected EngineTest()
		{
			Engine.Reset();
			// A new process starts with these; the tests share one.
			Zalritor.Game.netOff = Zalritor.Game.isSinglePlayer = false;
		}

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

		protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
			Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
	}
}
