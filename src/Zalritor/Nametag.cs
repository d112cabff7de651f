/*
 * Floating player nickname on the UI canvas plus a line in the game canvas's info-tag list.
 * assignTeam sets both up and starts a once-a-second refresh of the info text. LateUpdate moves
 * and scales the name to the player's screen position each frame, and OnDestroy removes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{

///	\brief	Does flag and info tags for player
public class Infotag {
	public bool		showFlag = false;
	public string	infoString = "";
	public string	teamName = "";
}

public class Nametag : MonoBehaviour {

	/// <summary>
	/// Seconds left to show an enemy's name; showEnemyTag sets it to 5 and LateUpdate counts it
	/// down.
	/// </summary>
	[HideInInspector]
	public float cShowName = 0;	
	
	[HideInInspector]
	public Text			nameText;
	GameObject			nameTextObj;
	Infotag				playerInfoTag;	
	Transform			tf;
	Transform			tfCam;
	RectTransform		rectTF;
	string				teamName = "";
	
	Game				g;
	Player				player;

	void Awake() {
		g = Game.s;

		tf = transform;
		player = GetComponent<Player>();

		if ( Camera.main ) tfCam = Camera.main.transform;
	}
	
	public void assignTeam( string _teamName ) {
		teamName = _teamName;

		// Only players that are not isClient get a name text, so nameText stays null for them and
		// LateUpdate returns early.
		if ( ! player.isClient ) {
			nameTextObj = Instantiate( g.nameTextPrefab );
			nameTextObj.transform.SetParent( g.canvasUI.transform );
			nameText = nameTextObj.GetComponent<Text>();
			nameText.text = player.nickname;
			rectTF = nameTextObj.GetComponent<RectTransform>();

			if ( teamName == "red" ) {
				nameText.color = new Color( 1.0f, 0.30f, 0.30f, 0.80f);
			} else {
				nameText.color = new Color( 0.30f, 0.30f, 1.0f, 0.80f);
			}
		}

		if ( g.canvasGame ) {
			if ( playerInfoTag != null ) g.canvasGame.infotags.removeTag( playerInfoTag ); // a team assigned again: one line a player
			playerInfoTag = g.canvasGame.infotags.addTag( teamName );
		}

		// Starts with no delay and repeats every second.
		InvokeRepeating( "slowUpdate", 0, 1 );
	}

	void OnDestroy() {
		if ( g.canvasGame ) {
			g.canvasGame.infotags.removeTag( playerInfoTag );
		}
		if ( nameText ) {
			Destroy( nameText.gameObject );
		}
	}

	void slowUpdate() {
		if ( g.canvasGame ) {
			playerInfoTag.showFlag = false;
			if ( player ) {
				if ( Game.arenaMode == ArenaMode.CaptureTheFlag ) {
					playerInfoTag.infoString = player.nickname + "\nK: " + player.killsWon.ToString() + "  F: " + player.flagsWon.ToString() + "  Lvl: " + player.curLevel.ToString();
					playerInfoTag.showFlag = player.drivingCar && player.drivingCar.flagAttached;
				} else{
					playerInfoTag.infoString = player.nickname + "\nKills: " + player.killsWon.ToString() + "  Lvl: " + player.curLevel.ToString();
				}
			}
		}
	}
	
	public void showEnemyTag() {
		cShowName = 5.0f;
	}
	
	void LateUpdate() {
		if ( ! nameText ) return;
		if ( ! g.client ) return;
		if ( player.isBot && g.hideBotNames ) return;
		
		// Teammates always show; other players show only while the countdown runs, unless
		// alwaysShowNicknames is set.
		if ( ! g.alwaysShowNicknames && teamName != g.client.teamName  ) {
			if ( cShowName > 0 ) {
				cShowName -= Time.deltaTime;
			} else {
				nameText.text = "";
				return;
			}
		}
		
		//Don't show names for players behind the camera
		if ( !player.curEntity.isInFront ) {
			nameText.text = "";
			return;
		}
		
		nameText.text = player.nickname;

		Vector3 pos = player.tf.position;
		float dist = Vector3.Distance(Camera.main.transform.position, pos);
		// The height offset is nametagYPos plus dist times nametagDistYcoef, so it grows with
		// camera distance.
		Vector3 screenPos = Camera.main.WorldToScreenPoint( pos + Vector3.up * (g.nametagYPos + dist * g.nametagDistYcoef) );

		// A negative z means the point is behind the camera.
		if ( screenPos.z >= 0 && player.isActive ) {
			screenPos.z = 1;
			nameText.text = player.nickname;
			nameText.rectTransform.position = screenPos;

			//Scale the text based on the distance from it.
			float scale = 0.8f - Mathf.Clamp(dist * 0.00005f, 0.0f, 0.7f);
			if(scale < 0.1f)
				scale = 0.1f;

			rectTF.localScale = new Vector3( scale, scale, scale );
		} else {
			nameText.text = "";
		}
	}
}
}
