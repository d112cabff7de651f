// Engine stand-in: Material and Shader. A material holds the property values scripts set
// (by name or by Shader.PropertyToID id); nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly List<string> ids = new List<string>();

		Shader() { }

		/// Every shader name resolves to one shared Shader of that name.
		public static Shader Find(string name)
		{
			// Any non-null name gives a shader, made on its first request and reused after that;
			// Unity's Shader.Find returns null for a name that no shader has.
			if (name == null) return null;
			if (!found.TryGetValue(name, out Shader s) || s == null) found[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			int i = ids.IndexOf(name);
			if (i < 0) { ids.Add(name); i = ids.Count - 1; }
			return i + 1;
		}

		internal static string IdToName(int id) => id > 0 && id <= ids.Count ? ids[id - 1] : "";
	}

	public class Material : Object
	{
		// Lists (not dictionaries) so that Instantiate copies them.
		List<string> propNames = new List<string>();
		List<object> propValues = new List<object>();

		Material() { }

		public Material(Shader shader) { this.shader = shader; color = Color.white; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			propNames = new List<string>(source.propNames);
			propValues = new List<object>(source.propValues);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		T Get<T>(string name, T fallback)
		{
			int i = propNames.IndexOf(name);
			return i >= 0 && propValues[i] is T v ? v : fallback;
		}

		void Set(string name, object value)
		{
			int i = propNames.IndexOf(name);
			if (i >= 0) propValues[i] = value;
			else { propNames.Add(name); propValues.Add(value); }
		}

		/// <summary>
		/// True only for properties set on this material or copied from its source; Unity asks the
		/// shader, so a property the shader declares but no script has set still counts there.
		/// </summary>
		public bool HasProperty(string name) => propNames.Contains(name);
		public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));

		public void SetColor(string name, Color value) => Set(name, value);
		public void SetColor(int nameID, Color value) => Set(Shader.IdToName(nameID), value);
		public Color GetColor(string name) => Get(name, default(Color));
		public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));

		public void SetFloat(string name, float value) => Set(name, value);
		public void SetFloat(int nameID, float value) => Set(Shader.IdToName(nameID), value);
		public float GetFloat(string name) => Get(name, 0f);
		public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));

		public void SetInt(string name, int value) => Set(name, (float)value);
		public void SetInt(int nameID, int value) => SetInt(Shader.IdToName(nameID), value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => GetInt(Shader.IdToName(nameID));

		public void SetVector(string name, Vector4 value) => Set(name, value);
		public void SetVector(int nameID, Vector4 value) => Set(Shader.IdToName(nameID), value);
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public Vector4 GetVector(int nameID) => GetVector(Shader.IdToName(nameID));

		public void SetTexture(string name, Texture value) => Set(name, value);
		public void SetTexture(int nameID, Texture value) => Set(Shader.IdToName(nameID), value);
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
	}
}
