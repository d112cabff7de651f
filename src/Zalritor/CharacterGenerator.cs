using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Builds avatar characters from a config "Character|category|element|…" (as MTAvatar saves it).
	/// The parts come from the avatar art in Resources ("AvatarParts", the same prefab as
	/// MTAvatar.allFabs): a MaterialPack, and per character an inactive child (its Animation and
	/// SkinnedMeshRenderer) whose inactive children "category-N" are the elements; an element's config
	/// name is "character_category-N" (lower-case character), also the name of its material.
	/// </summary>
	public class CharacterGenerator {
		public const string resourcePath = "AvatarParts";

		static GameObject parts;
		static readonly List<string> characters = new List<string>();
		// per character: category → its element names, in the art's order
		static readonly Dictionary<string, Dictionary<string, List<string>>> elements = new Dictionary<string, Dictionary<string, List<string>>>();

		/// <summary>True once the avatar art is loaded (it loads on first ask).</summary>
		public static bool ReadyToUse {
			get {
				GameObject art = Resources.Load<GameObject>(resourcePath);
				if (art != parts) load(art);
				return parts != null;
			}
		}

		public bool ConfigReady;
		public float CurrentConfigProgress;

		string character;
		readonly Dictionary<string, string> chosen = new Dictionary<string, string>();
		Transform parent;

		static void load(GameObject art) {
			parts = null;
			characters.Clear();
			elements.Clear();
			if (art == null) return;
			foreach (Transform c in art.transform) {
				var cats = new Dictionary<string, List<string>>();
				foreach (Transform e in c) {
					int dash = e.name.IndexOf('-');
					if (dash <= 0) continue;
					string cat = e.name.Substring(0, dash);
					if (!cats.ContainsKey(cat)) cats[cat] = new List<string>();
					cats[cat].Add(c.name.ToLower() + "_" + e.name);
				}
				characters.Add(c.name);
				elements[c.name] = cats;
			}
			parts = art;
		}

		public static CharacterGenerator CreateWithConfig(string config) {
			var gen = new CharacterGenerator();
			string[] f = config.Split('|');
			if (!ReadyToUse || !elements.ContainsKey(f[0])) {
				// an unknown character (or a config of other art): a random one
				return CreateWithRandomConfig(characters.Count > 0 ? characters[0] : f[0]);
			}
			gen.character = f[0];
			gen.randomize();
			for (int i = 1; i + 1 < f.Length; i += 2) {
				List<string> list;
				if (elements[gen.character].TryGetValue(f[i], out list) && list.Contains(f[i + 1])) gen.chosen[f[i]] = f[i + 1];
			}
			gen.ready();
			return gen;
		}

		public static CharacterGenerator CreateWithRandomConfig(string characterName) {
			var gen = new CharacterGenerator();
			if (ReadyToUse) {
				gen.character = elements.ContainsKey(characterName) ? characterName : characters[Random.Range(0, characters.Count)];
				gen.randomize();
			} else {
				gen.character = characterName;
			}
			gen.ready();
			return gen;
		}

		void ready() {
			ConfigReady = ReadyToUse;
			CurrentConfigProgress = 1;
		}

		void randomize() {
			chosen.Clear();
			foreach (KeyValuePair<string, List<string>> kv in elements[character]) {
				chosen[kv.Key] = kv.Value[Random.Range(0, kv.Value.Count)];
			}
		}

		/// <summary>A new character object with the chosen elements, under the assigned parent.</summary>
		public GameObject Generate() {
			if (!ReadyToUse || !elements.ContainsKey(character)) return null;
			GameObject source = parts.transform.Find(character).gameObject;
			GameObject obj = Object.Instantiate(source);
			obj.name = character;
			if (parent != null) {
				obj.transform.parent = parent;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
			}
			obj.SetActive(true);
			dress(obj);
			return obj;
		}

		/// <summary>Dresses the old character anew (its animations go on), or makes a new one.</summary>
		public GameObject Generate(GameObject oldCharacter) {
			if (oldCharacter == null || oldCharacter.name != character) {
				if (oldCharacter != null) Object.Destroy(oldCharacter);
				return Generate();
			}
			dress(oldCharacter);
			return oldCharacter;
		}

		void dress(GameObject obj) {
			Material[] mats = parts.GetComponent<MaterialPack>() ? parts.GetComponent<MaterialPack>().materials : new Material[0];
			string prefix = character.ToLower() + "_";
			foreach (Transform e in obj.transform) {
				string cat = e.name.Split('-')[0];
				string el = prefix + e.name;
				bool on = chosen.ContainsKey(cat) && chosen[cat] == el;
				e.gameObject.SetActive(on);
				if (!on) continue;
				Renderer r = e.GetComponent<Renderer>();
				if (r == null) continue;
				foreach (Material m in mats) {
					if (m.name == el) r.material = m;
				}
			}
		}

		/// <summary>The next or previous character, dressed at random.</summary>
		public void ChangeCharacter(bool next) {
			if (!ReadyToUse) return;
			int i = characters.IndexOf(character);
			i = (i + (next ? 1 : -1) + characters.Count) % characters.Count;
			character = characters[i];
			randomize();
		}

		/// <summary>The next or previous element of a category.</summary>
		public void ChangeElement(string category, bool next) {
			List<string> list;
			if (character == null || !elements.ContainsKey(character) || !elements[character].TryGetValue(category, out list)) return;
			int i = list.IndexOf(chosen[category]);
			chosen[category] = list[(i + (next ? 1 : -1) + list.Count) % list.Count];
		}

		public string GetConfig() {
			var sb = new StringBuilder(character);
			if (character != null && elements.ContainsKey(character)) {
				foreach (string cat in elements[character].Keys) {
					sb.Append('|').Append(cat).Append('|').Append(chosen[cat]);
				}
			}
			return sb.ToString();
		}

		/// <summary>The parent the generated character is put under.</summary>
		public void assignParent(Transform parent) {
			this.parent = parent;
		}
	}
}
