/*
 * Makes a clickable 3D object act as a link button. Unity's mouse callbacks swap its texture or
 * tint between a dimmed grey and full white, and play optional hover and click sounds. On release
 * the button opens its link in the system browser. Awake runs first and may replace the link with
 * Preload.sponsor or remove the button entirely, before Start applies the resting look.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

namespace Zalritor
{
    internal class BtnSponsorLink : MonoBehaviour
    {
        public Texture btnTexture;
        public Texture btnTextureOV;
        public string levelToLoad;
        public AudioClip soundhover;
        public AudioClip beep;
        public bool QuitButton;
        /// <summary>
        /// Grey level for the resting tint, applied to all three RGB channels; 0.5 gives mid grey,
        /// and the hover tint is full white.
        /// </summary>
        public float br = 0.5f;
        private string parentSiteURL = "sponsor-site.example";
        private bool isEnabled = true;
        private Game g;

        private void Awake ()
        {
            Game.setCursor(true);
            // A non-empty sponsor overrides the default link. Only in that case is the button
            // destroyed in scenes whose build index is past Game.offsetLevelNum, e.g. build index
            // 5 with an offset of 3.
            if (Preload.sponsor.Length > 0)
            {
                this.parentSiteURL = Preload.sponsor;
                if (SceneManager.GetActiveScene().buildIndex > Game.offsetLevelNum)
                {
                    Object.Destroy(gameObject);
                }
            }
        }

        private void Start()
        {
            if (btnTexture)
            {
                GetComponent<Renderer>().material.mainTexture = btnTexture;
            }

            g = Game.s;
            // Without a hover texture, hover feedback comes only from the tint, so the button
            // starts dimmed.
            if (!btnTextureOV && GetComponent<Renderer>() != null)
            {
                GetComponent<Renderer>().material.color = new Color(br, br, br);
            }
        }

        private void OnMouseEnter()
        {
            if (!isEnabled)
            {
                return;
            }

            if (soundhover != null)
            {
                GetComponent<AudioSource>().PlayOneShot(soundhover);
            }

            if (btnTextureOV)
            {
                GetComponent<Renderer>().material.mainTexture = btnTextureOV;
                return;
            }

            GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f);
        }

        private void OnMouseExit()
        {
            if (btnTexture)
            {
                GetComponent<Renderer>().material.mainTexture = this.btnTexture;
            }

            GetComponent<Renderer>().material.color = new Color(br, br, br);
        }

        private void OnMouseUp()
        {
            if (!isEnabled)
            {
                return;
            }

            if (beep)
            {
                GetComponent<AudioSource>().PlayOneShot(beep);
            }

            if (btnTexture)
            {
                GetComponent<Renderer>().material.mainTexture = this.btnTexture;
            }

            Application.OpenURL("http://" + parentSiteURL);
        }
    }
}
