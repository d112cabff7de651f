/*
 * Builds a MapMagic map generator that adds layered gradient noise to an incoming height map.
 * Generate creates a noise provider and a per-cell algorithm on first use and refreshes the ridged
 * spectral weights if needed. It then evaluates the chosen algorithm for each cell, shifts the
 * value, adds the input height and scales the sum. OnGUI edits the same fields and rebuilds the
 * provider, the delegate or the weights when their settings change, so both paths share noise,
 * generateNoise and spectralWeights. GradientNoiseProvider holds the seeded permutation table that
 * the concrete providers inherit.
 */
using System;
using System.Collections.Generic;
using MapMagic;
using UnityEngine;

namespace MapMagicExternalGenerators {
	[Serializable]
	[GeneratorMenu (menu="External", name ="FractalNoise", disengageable = true)]
	public class FractalNoise : Generator {

		public enum Base {
			Perlin,
			Simplex
		}

		public enum Type {
			Fractal,
			Billow,
			Ridged
		}

		public Input input = new Input("Input", InoutType.Map, false, false);
		public Output output = new Output("Output", InoutType.Map);

		public int seed;

		/// <summary>
		/// Overwritten from the MapMagic resolution on every Generate call, and used to turn cell
		/// indices into 0..1 noise coordinates.
		/// </summary>
		int hres = 513;

		public float scale = 1f;
		public int octaves = 8;
		public float lacunarity = 2.0f;
		public float persistence = 0.5f;
		public float frequency = 1.25f;

		/// <summary>
		/// Per-octave weights read only by Ridged; the list holds maxOctaves entries and Ridged
		/// reads indices up to octaves-1.
		/// </summary>
		private List<float> spectralWeights = new List<float>();
		private int maxOctaves = 30;
  		private float ridgedOffset = 1.0f;
		/// <summary>
		/// Set when lacunarity, persistence or ridgedOffset change in OnGUI; ComputeSpectralWeights
		/// clears it after rebuilding the list.
		/// </summary>
		private bool dirtySpectralWeights = true;

		private delegate float NoiseDelegate(float x, float y);

		private GradientNoiseProvider noise;
		public Base module;
		public Type type;
		private NoiseDelegate generateNoise;

		public override IEnumerable<Input> Inputs() {yield return input;}
		public override IEnumerable<Output> Outputs() {yield return output;}

		public override void Generate (Chunk tile, Biome biome=null) {
			if (tile.stop) return;

			// Input
			Matrix heights = (Matrix)input.GetObject(tile);
			// A missing input link falls back to the chunk's default matrix, so the noise is added
			// to that matrix instead.
			if (heights == null) 
				heights = tile.defaultMatrix;

			Matrix heightmap = new Matrix(heights.rect);
			Coord leftBottomCoord = heights.rect.Min;
			Coord rightTopCoord = heights.rect.Max;

			hres = MapMagic.MapMagic.instance.resolution;

			// Serializes chunks generated at the same time, because the provider, the delegate and
			// the weights list are shared fields that are built lazily here.
			lock (spectralWeights){


			// Initializing noise on demand
			if (noise == null) {
				// The generator seed is added to the global MapMagic seed; if the sum is zero or
				// less, SetSeed uses the tick count, so the pattern differs each time.
				initNoiseProvider(module, this.seed + MapMagic.MapMagic.instance.seed);
			}

			  // Chosing the generation delegate on demand
			if (generateNoise == null) {
				initNoiseMethod(type);
			}

			// Returns at once unless the weights are dirty and the algorithm is Ridged.
			ComputeSpectralWeights();

			// Generating the noise
			for (int x=leftBottomCoord.x; x<rightTopCoord.x; x++) {
				for (int z=leftBottomCoord.z; z<rightTopCoord.z; z++) {
					// The cell index is divided by the resolution minus one; with 513, cell 256
					// gives 0.5 and cell 512 gives 1.
					float xVal = (float)x / (hres-1);
					float zVal = (float)z / (hres-1);

					float result = generateNoise(xVal, zVal);

					// Fixing range issues
					heightmap[x, z] = result/2f + 0.5f;

					// Summarizing noise with an original data
					heightmap[x, z] = heightmap[x, z] + heights[x, z];

					// Scale multiplies the whole sum, input heights included: noise 0.2 becomes
					// 0.6, adding an input of 0.1 gives 0.7, and a scale of 2 gives 1.4.
					heightmap[x, z] = heightmap[x, z] * scale;
				}
			}
		}

		//returning result
		if (tile.stop) return;
		// Not reached when the chunk was stopped, so a cancelled chunk publishes nothing.
		output.SetObject(tile, heightmap);
	}

		public override void OnGUI () {
		layout.Par(20);
		input.DrawIcon(layout, null, false, false);
		output.DrawIcon(layout, null, false);

			layout.Field(ref module, "Base");
			// Changing the base replaces the provider with a new one seeded from the current
			// seeds.
			if (layout.lastChange || noise == null) {initNoiseProvider(module, this.seed + MapMagic.MapMagic.instance.seed);}

			layout.Field(ref type, "Algorithm");
			if (layout.lastChange || generateNoise == null) {initNoiseMethod(type);}

		layout.Par(20);
			layout.Field(ref seed, "Seed", min:0);
			// Reseeds the existing provider in place rather than creating a new one.
			if (layout.lastChange) {noise.SetSeed(this.seed + MapMagic.MapMagic.instance.seed);}
			layout.Field(ref scale, "Scale", min:0.001f);

		layout.Par(20);
			// Limited to 1..15 here, which stays within the maxOctaves entries that
			// spectralWeights holds.
			layout.Field(ref octaves, "Octaves", min:1, max:15);
			layout.Field(ref lacunarity, "Lacunarity");
			if (layout.lastChange) {dirtySpectralWeights = true;}
			layout.Field(ref persistence, "Persistence");
			if (layout.lastChange) {dirtySpectralWeights = true;}
			layout.Field(ref frequency, "Frequency");
			if (type == Type.Ridged) {
				layout.Field(ref ridgedOffset, "Ridged Offset");
				if (layout.lastChange) {dirtySpectralWeights = true;}
			}
		}

		#region Noise Algorithms

		/// <summary>
		/// Sums the octaves with amplitude shrinking by persistence and frequency growing by
		/// lacunarity, then divides by the summed amplitudes; with 3 octaves and persistence 0.5,
		/// the amplitudes are 1, 0.5 and 0.25 and the divisor is 1.75.
		/// </summary>
		private float Fractal(float x, float z) {
			float results = 0;
			float amp = 1;
			float total = 0;

			float freq = frequency;

			for (int i = 0; i < octaves; i++) {
				results += noise.Generate(x, z, freq) * amp;
				total += amp;

				freq *= lacunarity;
				amp *= persistence;
			}

			return results / total;
		}

		/// <summary>
		/// Folds each octave with 2|n|-1, which makes the valleys sharp creases. The first octave
		/// is weighted by persistence rather than 1, and 0.5 is added at the end with no division
		/// by the total amplitude.
		/// </summary>
		private float Billow(float x, float z) {
			float results = 0;
			float amp = persistence;

			float freq = frequency;

			for (int i = 0; i < octaves; i++) {
				float pn = 2.0f * Mathf.Abs(noise.Generate(x, z, freq)) - 1.0f;

				results += pn * amp;

				freq *= lacunarity;
				amp *= persistence;
			}

			results += 0.5f;

			return results;
		}

		/// <summary>
		/// Each octave's ridge value is offset minus |n|, squared. From the second octave on, it is
		/// multiplied by the previous octave's value times lacunarity, clamped to 0..1, so detail
		/// grows on high ridges and fades in low areas. The loop stops once that factor falls to
		/// 0.001 or below.
		/// </summary>
		private float Ridged(float x, float z) {
			float amplitude = 1.0f;
			float freq = frequency;

			float result = noise.Generate(x, z, freq);
			result = ridgedOffset - Mathf.Abs(result);
			result *= result;

			float results = result;
			freq *= lacunarity;

			for (int i = 1; i < octaves && amplitude > 0.001f; i++) {
				amplitude = Mathf.Clamp(result * lacunarity, 0.0f, 1.0f);
				
				result = noise.Generate(x, z, freq);
				result = ridgedOffset - Mathf.Abs(result);
				result *= result;

				result *= amplitude;

				results += result * spectralWeights[i];

				freq *= lacunarity;
			}

			// A linear remap of the weighted sum, applied before Generate divides by 2 and adds
			// 0.5.
			return ((results * 1.25f) - 1.0f) * 0.35f;
		}

		/// <summary>
		/// Weight i is lacunarity raised to -i*persistence; with lacunarity 2 and persistence 0.5,
		/// the weights are 1, 0.707, 0.5, 0.354 and so on.
		/// </summary>
		private void ComputeSpectralWeights() {
			if (!dirtySpectralWeights || type != Type.Ridged) { return; }

			float freq = 1.0f;

			spectralWeights.Clear();

			for (int i = 0; i < maxOctaves; i++) {
				spectralWeights.Add(Mathf.Pow(freq, -persistence));
				freq *= lacunarity;
			}

			dirtySpectralWeights = false;
		}

		/// <summary>
		/// Any value outside the two cases throws.
		/// </summary>
		private void initNoiseProvider(Base baseType, int seed) {
			switch (baseType) {
				case Base.Perlin:
					noise = new PerlinNoiseProvider(seed);
					break;
				case Base.Simplex:
					noise = new SimplexNoiseProvider(seed);
					break;
				default:
					throw new System.InvalidOperationException("Unsupported noise provider type!");
			}
		}

		private void initNoiseMethod(Type type) {
			switch (type) {
				case Type.Fractal:
					generateNoise = new NoiseDelegate(this.Fractal);
					break;
				case Type.Billow:
					generateNoise = new NoiseDelegate(this.Billow);
					break;
				case Type.Ridged:
					// The weights are built before the delegate is assigned, so a first Ridged
					// call finds the list filled.
					ComputeSpectralWeights();
					generateNoise = new NoiseDelegate(this.Ridged);
					break;
				default:
					throw new System.InvalidOperationException("Unsupported noise algorithm type!");
			}
		}

		#endregion
	}

	public abstract class GradientNoiseProvider {
		protected int[] permutation;

		protected int seed;

		public GradientNoiseProvider(int seed = 0) {
			SetSeed(seed); 
		}

		public int getSeed(){
			return this.seed;
		}

		/// <summary>
		/// A seed of zero or below is replaced by Environment.TickCount, so only positive seeds
		/// reproduce the same table.
		/// </summary>
		public void SetSeed(int seed) {
			if (seed > 0)
				this.seed = seed;
			else 
				this.seed = System.Environment.TickCount;


			var rnd = new System.Random(this.seed);

			permutation = new int[512];
			var values = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Range(0, 256));

			// Swaps each of the 256 values with the one at a random index drawn from the seeded
			// Random.
			for (int i = 0; i < values.Length; ++i) {
				int j = rnd.Next(values.Length);
				int tmp = values[i];

				values[i] = values[j];
				values[j] = tmp;
			}

			// The shuffled values are stored twice, so entries i and i+256 are equal across the
			// 512-entry table.
			for (int i = 0; i < 256; ++i)
				permutation[i] = permutation[256 + i] = values[i];
		}

		public abstract float Generate(float x, float frequency);

		public abstract float Generate(float x, float y, float frequency);

		public abstract float Generate(float x, float y, float z, float frequency);
	}
}
