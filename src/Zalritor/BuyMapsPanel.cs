using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.UI {
	/// <summary>
	/// The map shop: a button a defend map (ClientData.chosenMapID, 1-based) showing its price until owned.
	/// A click buys the map with the in-game bucks when there are enough (ClientData.ownMap), and chooses
	/// an owned one (ClientData.chooseMap). ClientData.Bucks calls updateBucks on every change.
	/// </summary>
	public class BuyMapsPanel : MonoBehaviour {
		public static BuyMapsPanel s;

		public Text bucksTxt;
		public Button[] mapBtns;
		public int[] mapPrices;

		void Awake() {
			s = this;
		}

		void Start() {
			for (int i = 0; i < mapBtns.Length; i++) {
				int id = i + 1;
				mapBtns[i].onClick.AddListener(() => mapClicked(id));
			}
			updateBucks();
		}

		public void mapClicked(int id) {
			ClientData data = ClientData.s;
			if (!data.isOwned(id)) {
				if (data.Bucks < mapPrices[id - 1]) return;
				data.ownMap(id);
				data.Bucks -= mapPrices[id - 1];
			}
			data.chooseMap(id);
			updateBucks();
		}

		public void updateBucks() {
			bucksTxt.text = "$" + ClientData.s.Bucks.commas();
			for (int i = 0; i < mapBtns.Length; i++) {
				int id = i + 1;
				string state = !ClientData.s.isOwned(id) ? "$" + mapPrices[i].commas() : id == ClientData.chosenMapID ? "Chosen" : "Owned";
				mapBtns[i].GetComponentInChildren<Text>().text = "Map " + id + ": " + state;
			}
		}
	}
}
