/*
 * Joins an existing room when clicked: it records the room name and the parent MapPanel's map as
 * the choices of a non-host, then shows the loading panel and queues the Garage scene through the
 * parent MainMenuControler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    public class uiJoinBtn : MonoBehaviour
    {
        public string roomName = "";
        MainMenuControler mainRef;
        MapPanel mapPanel;
        Button btn;

        // Use this for initialization
        void Start()
        {
            mainRef = GetComponentInParent<MainMenuControler>();
            mapPanel = GetComponentInParent<MapPanel>();
            btn = GetComponent<Button>();
            btn.onClick.AddListener(delegate () { clicked(); });
        }

        void clicked()
        {
            if (roomName == "")
            {
                print("WARNING: roomName is missing!");
                return;
            }

            MainMenu.pIsHost = false;
            MainMenu.chosenRoomName = roomName;
            // curMap counts from 1 here: curMap 1 reads mapNames[0].
            Game.chosenMapName = GameData.s.settings.mapNames[mapPanel.curMap - 1]; ;

            mainRef.setCPanel(mainRef.loadingMsgPanel);
            mainRef.queueLoadLevel("Garage", 1f);
        }
    }
}
