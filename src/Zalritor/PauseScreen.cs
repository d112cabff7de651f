/*
 * Shows or hides a UI pause panel and its background image, freezing time while they are shown.
 * Update toggles it on Escape, backquote or F1. setVisible keeps Game's static menu flags, the
 * cursor and Time.timeScale in step, and gotoLobby unpauses before loading the Splash scene.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;

namespace Zalritor
{
    public class PauseScreen : MonoBehaviour
    {
        public GameObject pausePanel;

        public Image bgImg;

        /// <summary>
        /// Restored on unpause, so a time scale already set when Start ran is kept; pausing always
        /// sets 0.
        /// </summary>
        private float origTimeScale = 1f;

        // True if player hit the pause button
        private bool isVisible = false;

        // Set the original timescale
        private void Start()
        {
            origTimeScale = Time.timeScale;
        }

        // Return to the splash scene
        public void gotoLobby()
        {
            this.setVisible(false);
            SceneManager.LoadScene("Splash");
        }

        // Set visibility
        public void setVisible(bool _bool)
        {
            this.isVisible = _bool;
            Game.optionsMenuVisible = this.isVisible;
            Game.showMenu = this.isVisible;
            this.pausePanel.SetActive(this.isVisible);

            if (this.isVisible)
            {
                Game.setCursor(this.isVisible);
                if (Game.s.client.curEntity.gun)
                {
                    Game.s.client.curEntity.gun.reset();
                }
            }

            Game.setCursor(this.isVisible);
            bgImg.enabled = this.isVisible;
            // Time.timeScale carries over between scenes, so hiding first in gotoLobby keeps the
            // next scene from starting frozen.
            Time.timeScale = this.isVisible ? 0f : this.origTimeScale;
        }

        // Hit menu button
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown("`") || Input.GetKeyDown(KeyCode.F1))
            {
                this.setVisible(this.isVisible == false);
            }
        }

    }
}
