/*
 * Drives the tool bar labels and highlight: each button in toolBtns shows its 1-based slot number
 * plus a label, and the selected slot turns white while the rest take btnColor. init blanks every
 * label, so it erases any icons inserted before it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Renvofen{
    public class UniCanvas : MonoBehaviour
    {
        UniCraft uc;
        public GameObject toolPanel;
        public GameObject[] toolBtns;
        public Color btnColor;
        void Awake()
        {
            uc = FindObjectOfType<UniCraft>();
        }

        public void init(){
            foreach(GameObject btn in toolBtns){
                btn.transform.Find("Text").GetComponent<Text>().text = "";
            }
        }

        public void insertToolIcon(int slotNum, UniTool tool){
            string text = "";
            if(tool.ID>0){
                text = "Blueprint \n#" + tool.ID.ToString();
            }else{
                // Block types are offset by one from Block.names, so blockType 1 reads names[0].
                text = Block.names[(int) (tool.blockType-1)];
            }
            // Slot 2 holding blueprint 5 shows "2", "Blueprint " and "#5" on three lines.
            toolBtns[slotNum - 1].transform.Find("Text").GetComponent<Text>().text = slotNum.ToString() + "\n" + text;
        }

        public void selectTool(int toolNum){
            if(toolNum > toolBtns.Length){
                return;
            }
            // Resetting every button first leaves only the chosen one white.
            foreach(GameObject btn in toolBtns){
                btn.GetComponent<Image>().color = btnColor;
            }
            toolBtns[toolNum - 1].GetComponent<Image>().color = Color.white;
        }

        public void enterCar(){
            toolPanel.SetActive(false);
        }



    }
}
