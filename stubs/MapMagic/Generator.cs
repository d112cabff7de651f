// MapMagic stand-in: the graph node base Generator with its Input/Output slots, HeightOutput, the node menu attribute and the editor Layout (no editor here).
using System;
using System.Collections.Generic;

namespace MapMagic
{
	public enum InoutType { Map }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class GeneratorMenuAttribute : Attribute
	{
		public string menu;
		public string name;
		public bool disengageable;
		public int priority;
	}

	[Serializable]
	public abstract class Generator
	{
		/// A slot taking the object of the Output it is linked to.
		[Serializable]
		public class Input
		{
			public string name;
			public InoutType type;
			public bool mandatory;
			public bool write;
			public Output link;

			public Input(string name, InoutType type, bool mandatory = false, bool write = false)
			{
				this.name = name; this.type = type; this.mandatory = mandatory; this.write = write;
			}

			/// The linked output's object for this chunk, or null when not linked or not yet generated.
			public object GetObject(Chunk chunk) =>
				link != null && chunk != null && chunk.results.TryGetValue(link, out object obj) ? obj : null;

			public void DrawIcon(Layout layout, string label = null, bool mandatory = false, bool setRectOnly = false) { }
		}

		/// A slot holding what its generator made, per chunk.
		[Serializable]
		public class Output
		{
			public string name;
			public InoutType type;

			public Output(string name, InoutType type) { this.name = name; this.type = type; }

			public void SetObject(Chunk chunk, object obj) { if (chunk != null) chunk.results[this] = obj; }

			public void DrawIcon(Layout layout, string label = null, bool debug = false) { }
		}

		public bool enabled = true;
		[NonSerialized] public Layout layout = new Layout();

		public virtual IEnumerable<Input> Inputs() { yield break; }
		public virtual IEnumerable<Output> Outputs() { yield break; }

		public abstract void Generate(Chunk chunk, Biome biome = null);

		public virtual void OnGUI() { }
	}

	/// The final height node: its Generate puts float[res+1,res+1] ([z,x], 0..1) in chunk.apply under typeof(HeightOutput).
	[Serializable]
	public abstract class HeightOutput : Generator
	{
		public Input input = new Input("Height", InoutType.Map, false, true);

		public override IEnumerable<Input> Inputs() { yield return input; }
	}

	/// The node editor's layout: there is no editor, so fields keep their values and nothing changes.
	public class Layout
	{
		public bool lastChange;

		public void Par(int height = 18) { }

		public void Field<T>(ref T value, string label = null, float min = -200000000, float max = 200000000) { lastChange = false; }
	}
}
