/*
 * Keeps the team scoreboard rows. Each player gets an Infotag, and once a second all tags are
 * written into the red or blue panel's child Text rows in list order, after every row is cleared.
 * Rows are collected from the panels' children on first use. In capture-the-flag each row also
 * gets a hidden flag icon, shown only for tags whose showFlag is set. Tags beyond a panel's row
 * count are not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor{
public class Infotags : MonoBehaviour
{

    /// <summary>
    /// Order here decides row order: the nth red tag fills the nth red row.
    /// </summary>
    List<Infotag> playerInfoTags;

    public Text[] playerInfoTxtsRed;
    public Text[] playerInfoTxtsBlue;

    /// <summary>
    /// addTag bumps these, but updateUI resets and recounts them on every pass, so they only act as
    /// row cursors during a redraw.
    /// </summary>
    private int cInfoTxtRed = 0;
    private int cInfoTxtBlue = 0;
	
	public Transform panelRedTeam;
	public Transform panelBlueTeam;

    private bool inited;

    public void init()
    {


        inited = true;

        playerInfoTags = new List<Infotag>();




        // Replaces any arrays set in the inspector with one Text per panel child; each child needs
        // a Text component or the next line throws.
        playerInfoTxtsRed = new Text[panelRedTeam.childCount];
        for (int i = 0; i < panelRedTeam.childCount; i++)
        {
            playerInfoTxtsRed[i] = panelRedTeam.GetChild(i).GetComponent<Text>();
            playerInfoTxtsRed[i].text = "";

            // Red rows get the blue-flag prefab and blue rows the red one; updateUI reads the icon
            // as child 0.
            if(Game.arenaMode==ArenaMode.CaptureTheFlag){
                //add flag
                GameObject flagIcon=GameObject.Instantiate(CanvasGame.s.flagIconBluePrefab);
                flagIcon.transform.SetParent(playerInfoTxtsRed[i].transform,false);
				flagIcon.SetActive(false);
            }
			
        }

        playerInfoTxtsBlue = new Text[panelBlueTeam.childCount];
        for (int i = 0; i < panelBlueTeam.childCount; i++)
        {
            playerInfoTxtsBlue[i] = panelBlueTeam.GetChild(i).GetComponent<Text>();
            playerInfoTxtsBlue[i].text = "";

            if(Game.arenaMode==ArenaMode.CaptureTheFlag){
                //add flag
                GameObject flagIcon=GameObject.Instantiate(CanvasGame.s.flagIconRedPrefab);
                flagIcon.transform.SetParent(playerInfoTxtsBlue[i].transform,false);
				flagIcon.SetActive(false);
            }

        }

        InvokeRepeating("updateUI", 0f, 1f);

    }
    

    /// <summary>
    /// Initializes lazily on the first tag; any team name other than exactly "red" lands on the
    /// blue side.
    /// </summary>
    public Infotag addTag(string _teamName)
    {

        if (!inited)
        {
            init();
        }


        Infotag tag;
        if (_teamName == "red")
        {
            cInfoTxtRed++;
            tag = new Infotag();
        }else{
            cInfoTxtBlue++;
            tag = new Infotag();
        }

        tag.teamName = _teamName;
        playerInfoTags.Add(tag);

        return tag;

    }

    /// <summary>
    /// Clears showFlag and redraws before removing the tag, then clears and redraws again so the
    /// remaining tags shift up into the freed row.
    /// </summary>
    public void removeTag(Infotag _playerInfoTag)
    {
        _playerInfoTag.showFlag = false;
        updateUI();
        playerInfoTags.Remove(_playerInfoTag);

        clearUI();
        updateUI();
    }


    void clearUI()
    {

        foreach (Text _playerInfoTxt in playerInfoTxtsRed)
        {
            if (_playerInfoTxt)
            {
                _playerInfoTxt.text = "";
				
				
				if(_playerInfoTxt.transform.childCount>0){
					_playerInfoTxt.transform.GetChild(0).gameObject.SetActive(false);
				}
            }

        }

        foreach (Text _playerInfoTxt in playerInfoTxtsBlue)
        {
             if (_playerInfoTxt)
            {
                _playerInfoTxt.text = "";
				
				if(_playerInfoTxt.transform.childCount>0){
					_playerInfoTxt.transform.GetChild(0).gameObject.SetActive(false);
				}
				
            }
        }
    }


    /// <summary>
    /// Example: with three red tags and two red rows, the third tag raises the counter to 3, fails
    /// the length check and is not drawn.
    /// </summary>
    void updateUI()
    {

        clearUI();

        cInfoTxtRed = 0;
        cInfoTxtBlue = 0;

        foreach (Infotag _playerInfoTag in playerInfoTags)
        {
            if (_playerInfoTag != null)
            {
                if (_playerInfoTag.teamName == "red")
                {
                    cInfoTxtRed++;
                    if (cInfoTxtRed <= playerInfoTxtsRed.Length)
                    {
                        if (playerInfoTxtsRed[cInfoTxtRed-1] != null)
                        {
							if(Game.arenaMode==ArenaMode.CaptureTheFlag){
								// The flag image is switched off, then on only if showFlag is set,
								// so each redraw matches the tag's current state.
								GameObject flagImg=playerInfoTxtsRed[cInfoTxtRed - 1].transform.GetChild(0).gameObject;
								flagImg.SetActive(false);
								if(_playerInfoTag.showFlag){
									flagImg.SetActive(true);
								}
							}
                            playerInfoTxtsRed[cInfoTxtRed - 1].text = _playerInfoTag.infoString;


                        }
                    }
                }
                else {

                    cInfoTxtBlue++;
                    if (cInfoTxtBlue <= playerInfoTxtsBlue.Length)
                    {
                        if (playerInfoTxtsBlue[cInfoTxtBlue - 1] != null)
                        {
						
						if(Game.arenaMode==ArenaMode.CaptureTheFlag){
								GameObject flagImg=playerInfoTxtsBlue[cInfoTxtBlue - 1].transform.GetChild(0).gameObject;
								flagImg.SetActive(false);
								if(_playerInfoTag.showFlag){
									flagImg.SetActive(true);
								}
								}
							
                            playerInfoTxtsBlue[cInfoTxtBlue - 1].text = _playerInfoTag.infoString;
                        }
                    }
                }

            }
        }
    }
}
}
