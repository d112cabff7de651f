using UnityEngine;
using UnityEngine.UI;

//********** Start of Game Specific code *************
namespace Zalritor
{
    public class uiColorBtn : MonoBehaviour
    {
        Button btn;
        public int colorID;
        bool inited;

        // Use this for initialization
        void Start()
        {
            btn = GetComponent<Button>();
            btn.onClick.AddListener(delegate () { clicked(); });
        }

        // Update is called once per frame
        void Update()
        {
            if (!inited) init();
        }

        void init()
        {

        }

        void clicked()
        {
            MainMenu.carColorChoice = MainMenu.carColorChoices[colorID - 1];

            // this color belongs to selected Car GUI
            mgCar car = (UnityEngine.Object.FindObjectOfType(typeof(mgCar)) as mgCar);
            car.assignColor(MainMenu.carColorChoice);
            print("car.carTypeNum=" + car.typeNum);

            // Save Player Color choice
            PlayerPrefs.SetInt(phpLogin.formLogin + "-carColor" + car.typeNum, this.colorID);
            print("SetInt:" + phpLogin.formLogin + "-carColor" + car.typeNum + " = " + this.colorID);
        }
    }
}
