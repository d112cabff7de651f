// Engine stand-in: ParticleSystem. No particles are simulated: it holds its settings, its play state
// and a count that Emit raises and Clear empties. Modules are structs that write through to their
// system, as in Unity; the legacy properties (emissionRate, startSize, ...) read and write the same
// settings.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }

	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// playing is set only by Play, so a system is not playing until Play is called, even with
		/// playOnAwake set; in Unity such a system starts playing by itself when it awakes.
		/// </summary>
		bool playing, paused;
		int count;
		float duration = 5f, simulationSpeed = 1f;
		bool looping = true, playOnAwake = true, emissionOn = true, shapeOn = true;
		MinMaxCurve lifetime = 5f, speed = 5f, size = 1f, gravity = 0f, rateTime = 10f, rateDistance = 0f;
		MinMaxGradient color = Color.white;
		int maxCount = 1000;
		ParticleSystemSimulationSpace space;
		float shapeRadius = 1f, shapeAngle = 25f;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;
		/// <summary>
		/// time stays at the value last set; Unity advances it while the system plays.
		/// </summary>
		public float time { get; set; }

		// ---- legacy properties ----
		public float emissionRate { get => rateTime.Multiplier; set => rateTime.Multiplier = value; }
		public Color startColor { get => color.color; set => color = value; }
		public float startSize { get => size.Multiplier; set => size.Multiplier = value; }
		public float startSpeed { get => speed.Multiplier; set => speed.Multiplier = value; }
		public float startLifetime { get => lifetime.Multiplier; set => lifetime.Multiplier = value; }
		public float gravityModifier { get => gravity.Multiplier; set => gravity.Multiplier = value; }
		public bool loop { get => looping; set => looping = value; }
		public float playbackSpeed { get => simulationSpeed; set => simulationSpeed = value; }
		public int maxParticles { get => maxCount; set => maxCount = value; }
		public ParticleSystemSimulationSpace simulationSpace { get => space; set => space = value; }

		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		public void Play() => Play(true);
		public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = true; p.paused = false; } }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = p.paused = false; p.time = 0; } }
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.playing) p.paused = true; }
		public void Clear() => Clear(true);
		public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.count = 0; }
		public void Emit(int count) => this.count = Mathf.Clamp(this.count + count, 0, maxCount);
		public bool IsAlive() => IsAlive(true);
		/// <summary>
		/// With nothing simulated, a system counts as alive until Stop, and after Stop for as long
		/// as Emit has left a count that only Clear empties; in Unity a non-looping system dies
		/// once its duration and its particles' lifetimes have run out.
		/// </summary>
		public bool IsAlive(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.playing || p.count > 0) return true; return false; }

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }

			public float duration { get => ps.duration; set => ps.duration = value; }
			public bool loop { get => ps.looping; set => ps.looping = value; }
			public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
			public MinMaxCurve startLifetime { get => ps.lifetime; set => ps.lifetime = value; }
			public MinMaxCurve startSpeed { get => ps.speed; set => ps.speed = value; }
			public MinMaxCurve startSize { get => ps.size; set => ps.size = value; }
			public MinMaxGradient startColor { get => ps.color; set => ps.color = value; }
			public MinMaxCurve gravityModifier { get => ps.gravity; set => ps.gravity = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => ps.space; set => ps.space = value; }
			public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
			public int maxParticles { get => ps.maxCount; set => ps.maxCount = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

			public bool enabled { get => ps.emissionOn; set => ps.emissionOn = value; }
			public float rateOverTimeMultiplier { get => ps.rateTime.Multiplier; set => ps.rateTime.Multiplier = value; }
			public float rateOverDistanceMultiplier { get => ps.rateDistance.Multiplier; set => ps.rateDistance.Multiplier = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

			public bool enabled { get => ps.shapeOn; set => ps.shapeOn = value; }
			public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
			public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public AnimationCurve curve { get; set; }
			public AnimationCurve curveMin { get; set; }
			public AnimationCurve curveMax { get; set; }
			public float constant { get => constantMax; set => constantMax = value; }

			public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

			/// The constant in the constant modes, else the curve multiplier (as the modules' *Multiplier).
			internal float Multiplier
			{
				get => mode == ParticleSystemCurveMode.Constant || mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
				set { if (mode == ParticleSystemCurveMode.Constant || mode == ParticleSystemCurveMode.TwoConstants) constantMax = value; else curveMultiplier = value; }
			}

			public float Evaluate(float time) => Evaluate(time, 1f);
			public float Evaluate(float time, float lerpFactor)
			{
				switch (mode)
				{
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
					case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
					case ParticleSystemCurveMode.TwoCurves: return Mathf.Lerp(curveMin != null ? curveMin.Evaluate(time) : 0f, curveMax != null ? curveMax.Evaluate(time) : 0f, lerpFactor) * curveMultiplier;
					default: return constantMax;
				}
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public Color color { get => colorMax; set => colorMax = value; }

			public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
			public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}
}
