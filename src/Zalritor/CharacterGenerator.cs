using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Builds avatar characters from a config string. Declared with the members MTAvatar uses; its
	/// behaviour comes with a later issue, so for now it is never ready and builds nothing.
	/// </summary>
	public class CharacterGenerator {
		public static bool ReadyToUse;

		public bool ConfigReady;
		public float CurrentConfigProgress;

		public static CharacterGenerator CreateWithConfig(string config) {
			return new CharacterGenerator();
		}

		public static CharacterGenerator CreateWithRandomConfig(string characterName) {
			return new CharacterGenerator();
		}

		public GameObject Generate() {
			return null;
		}

		public GameObject Generate(GameObject oldCharacter) {
			return null;
		}

		public void ChangeCharacter(bool next) {
		}

		public void ChangeElement(string category, bool next) {
		}

		public string GetConfig() {
			return "";
		}

		public void assignParent(Transform parent) {
		}
	}
}
