/*
 * Creates player info Text tags from a red or blue prefab and parents them to the matching team
 * panel. Each tag is stacked downward by ySep per tag of its team. removeTag destroys a tag and
 * realignTags repositions the remaining ones in list order. Start adds sample tags and then
 * removes one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfotagsDynamic : MonoBehaviour {
	public float ySep = 40;

	private List<Text> playerInfoTxts;
	private int cInfoTxtRed;
	private int cInfoTxtBlue;

	public Transform panelRedTeam;
	public Transform panelBlueTeam;
	public GameObject playerInfoTxtObjRed;
	public GameObject playerInfoTxtObjBlue;

	private float borderX;
	private float borderY;

	void Start () {
		borderX = 50;
		borderY = 20;

		playerInfoTxts = new List<Text>();

		addTag("red").text = "Nova Racer\nK:123  F:123";
		Text playerInfoTxt = addTag("blue");
		playerInfoTxt.text = "TEST\nK:123  F:123";

		addTag("red").text = "Nova Racer3\nK:123  F:123";
		addTag("blue").text = "Nova Racer4\nK:123  F:123";
		addTag("blue").text = "Nova Racer5\nK:123  F:123";
		addTag("blue").text = "Nova Racer6\nK:123  F:123";
		addTag("blue").text = "Nova Racer7\nK:123  F:123";
		addTag("blue").text = "Nova Racer8\nK:123  F:123";
		addTag("blue").text = "Nova Racer9\nK:123  F:123";
		addTag("blue").text = "Nova Racer10\nK:123  F:123";



		// Let's remove one test player tag as an example
		removeTag(playerInfoTxt);
	}

	/// <summary>
	/// Any team name other than "red" is treated as blue.
	/// </summary>
	public Text addTag(string _teamName) {
		GameObject pInfoObj;
		if (_teamName=="red") {
			pInfoObj = Instantiate(playerInfoTxtObjRed);
		}
		else {
			pInfoObj = Instantiate(playerInfoTxtObjBlue);
		}

		Text playerInfoTxt = pInfoObj.GetComponent<Text>();
		playerInfoTxts.Add(playerInfoTxt);

		if (_teamName=="red") {
			playerInfoTxt.transform.SetParent(panelRedTeam);
		}
		else {
			playerInfoTxt.transform.SetParent(panelBlueTeam);
		}

		// Anchors stretch the tag along the panel's bottom edge. Equal x offsets keep the panel
		// width and shift the tag right by borderX for red and left for blue.
		playerInfoTxt.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
        playerInfoTxt.rectTransform.anchorMax = new Vector2(1.0f, 0.0f);

        // The counter is raised before use, so the first tag sits one ySep below the top border.
        // With Screen.height 1080, borderY 20 and ySep 40, the first red tag gets a y offset of
        // 1020 and the second 980.
        if (_teamName=="red") {
			cInfoTxtRed++;
	        playerInfoTxt.rectTransform.offsetMin = new Vector2(borderX, 0);
	        playerInfoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height-borderY-(cInfoTxtRed*ySep));
	    }
	    else {
	    	cInfoTxtBlue++;
	        playerInfoTxt.rectTransform.offsetMin = new Vector2(-borderX, 0);
	        playerInfoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height-borderY-(cInfoTxtBlue*ySep));
	    }
	    return playerInfoTxt;
	}

	/// <summary>
	/// Removal from the list comes first. Destroy runs only if the Text still exists, by Unity's
	/// object null check. The realign then closes the gap left behind.
	/// </summary>
	public void removeTag(Text _playerInfoTxt) {
		playerInfoTxts.Remove(_playerInfoTxt);
		if (_playerInfoTxt) {
			Destroy(_playerInfoTxt.gameObject);
		}

		realignTags();
	}

	/// <summary>
	/// Counters are reset and rebuilt in list order, so remaining tags move up to fill gaps. Only
	/// offsetMax is rewritten; the anchors and offsetMin set in addTag stay as they were.
	/// </summary>
	void realignTags() {
		cInfoTxtRed = 0;
		cInfoTxtBlue = 0;

		foreach (Text playerInfoTxt in playerInfoTxts) {
			// Team is read from the GameObject's tag, not from the name passed to addTag, so red
			// prefabs must carry the "red" tag or they are placed in the blue column.
			if (playerInfoTxt.tag=="red") {
				cInfoTxtRed++;
				playerInfoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height - borderY - (cInfoTxtRed * ySep));
			}
			else {
				cInfoTxtBlue++;
				playerInfoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height - borderY - (cInfoTxtBlue * ySep));
			}
		}
	}
}
