/*
 * Runs in loading scenes. On web builds outside the editor and the "TEST" version, it checks the
 * page URL against allowed domains and quits if no domain matches. It then sets the highest
 * quality level and, in the "Preload" scene, plays a logo intro. Update does nothing until
 * StartAnim clears showingLogoIntro. After that it reports streaming progress for preloadLevelName
 * and, when the level can be loaded, sets readyToRun and loads it if runAutomatically is set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Zalritor
{
    class Preload : MonoBehaviour
    {
        /// <summary>
        /// Static, so once Awake turns it off, it stays off for later instances in the same
        /// session.
        /// </summary>
        static bool sitelockEnabled = true;
        public bool runAutomatically = false;
        public string preloadLevelName = "";
        public GameObject bgImg;
        public GameObject logoIntro;
        bool showingLogoIntro;
        public static string sponsor = Game.sponsor;
        float percLoaded = 0;
        [HideInInspector] public Text progText;
        [HideInInspector] public bool readyToRun = false;
        Game g;

        //check that url is allowed
        bool allowedURL(string url)
        {
            // Case-insensitive substring match: a URL containing any listed domain anywhere
            // passes, and an empty list rejects every URL.
            foreach (string domain in GameData.s.settings.allowedDomains)
            {
                if (url.ToLower().Contains(domain.ToLower()))
                    return true;
            }
            return false;
        }

        void Awake()
        {
            g = Game.s;

            if (Application.isEditor || Game.gameVersion == "TEST")
                sitelockEnabled = false;

            if (sitelockEnabled)
            {
                print("Application.absoluteURL=" + Application.absoluteURL);
                if (Game.isWebBuild && allowedURL(Application.absoluteURL) == false)
                {
                    Application.OpenURL("http://game-studio.example");
                    Application.Quit();
                    return;
                }
            }

            // The last index in QualitySettings.names is the highest quality level.
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);

            print("QualityLevel=" + QualitySettings.GetQualityLevel());

            // progText is found only if this object exists, yet Update writes to it whenever
            // preloadLevelName is set.
            if (GameObject.Find("Text_LoadProg"))
            {
                progText = GameObject.Find("Text_LoadProg").GetComponent<Text>();
                progText.text = "";
            }

            if (Application.loadedLevelName == "Preload")
            {
                showingLogoIntro = true;

                if (bgImg)
                    bgImg.SetActive(false);

                if (logoIntro)
                    logoIntro.SetActive(false);
            }
            else
            {
                showingLogoIntro = false;
            }

            if (Application.loadedLevelName == "Preload")
                StartCoroutine(StartAnim());
        }

        IEnumerator StartAnim()
        {
            if (Camera.main.transform.Find("prelogo"))
            {
                // WaitForSeconds counts scaled time, so the 0.03 s light-off at timeScale 0.01
                // lasts about 3 real seconds.
                Time.timeScale = 0.01f;
                GameObject.Find("Sunlight").GetComponent<Light>().enabled = false;
                yield return new WaitForSeconds(0.03f);
                GameObject.Find("Sunlight").GetComponent<Light>().enabled = true;
                Camera.main.transform.Find("prelogo").gameObject.active = false;
            }

            Time.timeScale = 2;

            // Needs an mgMarsCamOrbit on this object; runs at double speed while polling it every
            // 0.1 scaled seconds.
            while (GetComponent<mgMarsCamOrbit>().readyForLogo == false)
                yield return new WaitForSeconds(0.1f);

            logoIntro.SetActive(true);

            // At timeScale 2, these 6 scaled seconds are about 3 real seconds.
            yield return new WaitForSeconds(6);

            Time.timeScale = 1;
            showingLogoIntro = false;

            if (bgImg)
                bgImg.SetActive(true);
        }

        void Update()
        {
            if (showingLogoIntro)
                return;

            if (preloadLevelName.Length > 0)
            {
                progText.text = "";

                if (runAutomatically)
                {
                    if (Application.GetStreamProgressForLevel(preloadLevelName) != 1)
                    {
                        // Progress runs from 0 to 1, so 0.456 shows "45%", and anything under 1%
                        // shows blank.
                        percLoaded = Application.GetStreamProgressForLevel(preloadLevelName) * 100;
                        int perc = Mathf.FloorToInt(percLoaded);

                        if (perc < 1)
                            progText.text = "";
                        else
                            progText.text = perc.ToString() + "%";
                    }
                    else
                    {
                        progText.text = "";
                    }
                }

                // readyToRun is set on every frame the level is loadable, but the scene loads only
                // when runAutomatically is set.
                if (Application.CanStreamedLevelBeLoaded(preloadLevelName))
                {
                    readyToRun = true;
                    print(preloadLevelName + " is readyToRun");

                    if (runAutomatically)
                    {
                        UnityEngine.SceneManagement.SceneManager.LoadScene(preloadLevelName);
                    }
                }
            }
        }
    }
}
