/*
 * Draws an immediate-mode pause menu on the left of the screen with Resume, Graphics, Report and
 * lobby buttons, plus a side window for graphics options or the player-report flow. Visibility
 * lives in static flags shared with Game (isVisible, showMenu, optionsMenuVisible). These are
 * flipped by the Escape, backquote or F1 keys in Update, by toggleVisibleOptionMenu, or cleared by
 * closeMenu. Every visible OnGUI pass recomputes layout from the screen size, draws the side
 * window for the current PauseMenuState, then draws the button column, whose clicks change that
 * state for the next pass. Reporting steps through reportMode until sendReport hands the choice to
 * the reported player's HackOff component and closes the menu.
 */
using System.Collections.Generic;

using System.Collections;

using System.Linq;

using UnityEngine;

namespace Zalritor
{
    internal class PauseMenu : MonoBehaviour
    {
        /// <summary>
        /// Static so toggleVisible can flip it without an instance; closeMenu clears it together
        /// with Game's menu flags.
        /// </summary>
        public static bool isVisible;
        public Texture2D menuBackground;
        public Texture2D windowBackground;
        public Texture2D playGame;
        public Texture2D playGameOver;
        public Texture2D resume;
        public Texture2D resumeOver;
        public Texture2D toLobby;
        public Texture2D toLobbyOver;
        public Texture2D report;
        public Texture2D reportOver;
        public Texture2D options;
        public Texture2D optionsOver;
        public Texture2D graphics;
        public Texture2D graphicsOver;
        public GUISkin hudSkin;
        public Texture2D black;
        public static bool goingToGame;
        public Texture2D greenBar;
        public Texture2D checkOn;
        public Texture2D checkOff;
        public Texture2D whiteMarker;
        public AudioClip overSound;
        public AudioClip clickSound;
        public GUIStyle textStyle;
        public Texture2D loadingBackground;
        /// <summary>
        /// Instance registered in Start so other code can reach the menu.
        /// </summary>
        public static PauseMenu s;
        private Rect menuBackgroundRect;
        private Rect windowBackgroundRect;
        private Rect playGameRect;
        private Rect resumeRect;
        private Rect toLobbyRect;
        private Rect reportRect;
        private Rect optionsRect;
        private Rect graphicsRect;
        private GUIStyle panelLeft;
        private Rect panelLeftRect;
        private GUIStyle panelRight;
        private Rect panelRightRect;
        private GUIStyle descriptionStyle;
        private GUIStyle titleStyle;
        private GUIStyle bigStyle;
        private GUIStyle customBox;
        private Vector2 mousePos;
        private Vector2 screenSize;
        private Event evt;
        /// <summary>
        /// Which side window is open; IDLE shows only the button column. The button handlers set
        /// it, and Resume and sendReport put it back to IDLE.
        /// </summary>
        public PauseMenuState state;
        private float lastMouseTime;
        private Rect scrollPosition;
        private Rect scrollView;
        private Vector2 scroll;
        /// <summary>
        /// Fade level moved up or down each frame in Update and not clamped to any range.
        /// </summary>
        private float alpha;
        private Vector2 connectScroll;
        /// <summary>
        /// Scroll offset shared by the graphics window and both report screens, so switching
        /// between them keeps the same offset.
        /// </summary>
        private Vector2 graphicsScroll;
        private GUIStyle conectStyle;
        private bool resumeGame;
        private GUIStyle sliderBackground;
        private GUIStyle sliderButton;
        private Rect questionRect;
        /// <summary>
        /// Rectangle in scroll-view coordinates where the next slider's green fill is drawn. Its y
        /// is advanced by hand in step with the GUILayout rows, because GUI.DrawTexture takes no
        /// part in layout.
        /// </summary>
        private Rect greenRect;
        private GUIStyle tooltipStyle;
        private GUIStyle questionButtonStyle;
        private GUIStyle aquirisLogo;
        private GUIStyle unityLogo;
        private GUIStyle textFieldStyle;
        /// <summary>
        /// Stays true while the mouse is over any button, so the hover sound plays once on entry
        /// rather than on every OnGUI pass.
        /// </summary>
        private bool over;
        private bool hideOptions;
        private bool loadingIndustry;
        private float angle;

        // List of open games
        private Hashtable GameList = new Hashtable();
        private Game g;
        /// <summary>
        /// Step of the report flow: "select" lists players, "confirm" asks for a reason, "submit"
        /// is set just before sending, and an empty string means no flow.
        /// </summary>
        private string reportMode = "";
        private string reportType = "";
        /// <summary>
        /// Gates both drawing and click handling of the Report button.
        /// </summary>
        private bool reportEnabled = true;
        private string nameRoom = "";
        private int limit = 8;
        /// <summary>
        /// Left indent in pixels for settings rows; slider fills and tick markers use it as their x
        /// origin so they line up with the sliders.
        /// </summary>
        private float margin = 30f;
        /// <summary>
        /// Both sounds play through one AudioSource, so this volume, like clickVolume for clicks,
        /// is written to the source right before each PlayOneShot.
        /// </summary>
        public float overVolume = 0.4f;
        public float clickVolume = 0.7f;
        private Player reportPlayer;

        // Push the list of open games
        private void PushList(Hashtable _gameList)
        {
            // If the list is not the same, empty old list
            if (_gameList != GameList)
            {
                // Clearing before reassigning empties the old table object itself, so any other
                // holder of that reference sees it emptied as well. Passing the same table skips
                // this step and leaves its data in place.
                GameList.Clear();
                GameList = _gameList;
            }
        }

        /// <summary>
        /// Starts closed and idle, then, when a skin is assigned, caches its named styles and sizes
        /// each button at 75% of its texture, e.g. a 200×60 texture gives a 150×45 button. Only
        /// sizes are set here; DrawMenu fills in positions on every pass.
        /// </summary>
        private void Start()
        {
            g = Game.s;
            s = this;
            this.closeMenu();
            this.angle = 0f;
            this.over = false;
            this.loadingIndustry = false;
            this.hideOptions = true;
            this.alpha = 1f;
            PauseMenu.goingToGame = false;
            this.resumeGame = false;
            this.state = PauseMenuState.IDLE;
            if (!this.hudSkin)
            {
                print("WARNING: hudSkin missing!");
            }
            else
            {
                this.tooltipStyle = this.hudSkin.GetStyle("TooltipStyle");
                this.aquirisLogo = this.hudSkin.GetStyle("AquirisLogo");
                this.unityLogo = this.hudSkin.GetStyle("UnityLogo");
                this.textFieldStyle = this.hudSkin.GetStyle("textField");
                this.descriptionStyle = this.hudSkin.GetStyle("Description");
                this.titleStyle = this.hudSkin.GetStyle("Titles");
                this.bigStyle = this.hudSkin.GetStyle("Big");
                this.customBox = this.hudSkin.GetStyle("CustomBox");
                this.panelLeft = this.hudSkin.GetStyle("PanelLeft");
                this.panelRight = this.hudSkin.GetStyle("PanelRight");
                this.conectStyle = this.hudSkin.GetStyle("Conect");
                this.menuBackgroundRect = new Rect(0f, 0f, this.menuBackground.width, this.menuBackground.height);
                this.windowBackgroundRect = new Rect(0f, 0f, this.windowBackground.width, this.windowBackground.height);
                this.panelLeftRect = new Rect(0f, 0f, 235f, 240f);
                this.panelRightRect = new Rect(0f, 0f, 235f, 240f);
                this.playGameRect = new Rect(0f, 0f, this.playGame.width * 0.75f, this.playGame.height * 0.75f);
                this.optionsRect = new Rect(0f, 0f, this.options.width * 0.75f, this.options.height * 0.75f);
                this.graphicsRect = new Rect(0f, 0f, this.graphics.width * 0.75f, this.graphics.height * 0.75f);
                this.toLobbyRect = new Rect(0f, 0f, this.toLobby.width * 0.75f, this.toLobby.height * 0.75f);
                this.resumeRect = new Rect(0f, 0f, this.resume.width * 0.75f, this.resume.height * 0.75f);
                // Without a report texture the rectangle keeps zero width and height, so the mouse
                // can never register as hovering it.
                if (this.report != null)
                {
                    this.reportRect = new Rect(0f, 0f, this.report.width * 0.75f, this.report.height * 0.75f);
                }
            }
        }

        /// <summary>
        /// Flips visibility and mirrors it into Game's menu flags, then sets the cursor to match in
        /// either direction. On opening it releases the cursor lock and resets the current entity's
        /// gun, which requires Game.s.client.curEntity to exist.
        /// </summary>
        private static void toggleVisible()
        {
            PauseMenu.isVisible = !PauseMenu.isVisible;
            Game.optionsMenuVisible = PauseMenu.isVisible;
            Game.showMenu = PauseMenu.isVisible;
            if (PauseMenu.isVisible)
            {
                Screen.lockCursor = false;
                if (Game.s.client.curEntity.gun)
                {
                    Game.s.client.curEntity.gun.reset();
                }
            }
            Game.setCursor(PauseMenu.isVisible);
        }

        /// <summary>
        /// Public entry for toggling from other objects or UI events; it has the same effect as
        /// pressing a pause key.
        /// </summary>
        public void toggleVisibleOptionMenu()
        {
            PauseMenu.toggleVisible();
        }

        /// <summary>
        /// Applies the alpha rule twice per frame. While the menu is hidden and no game is loading,
        /// alpha loses Time.deltaTime*0.5 twice, e.g. starting from 1 at 60 fps it drops by 1/60
        /// per frame and reaches 0 in about a second. While the menu is shown it gains
        /// Time.deltaTime, and gains it again when goingToGame is set.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown("`") || Input.GetKeyDown(KeyCode.F1))
            {
                PauseMenu.toggleVisible();
            }
            if (this.alpha > 0f && !Game.showMenu)
            {
                this.alpha = this.alpha - Time.deltaTime * 0.5f;
            }
            else
            {
                this.alpha = this.alpha + Time.deltaTime;
            }
            if (PauseMenu.goingToGame)
            {
                this.alpha = this.alpha + Time.deltaTime;
            }
            else if (this.alpha > 0f && !Game.showMenu)
            {
                this.alpha = this.alpha - Time.deltaTime * 0.5f;
            }
            // While paused or in the menu, lastMouseTime slides back by 0.01 each frame; Graphics
            // and Report clicks reset it to Time.time.
            if (Time.timeScale == 0f || Game.showMenu)
            {
                this.lastMouseTime -= 0.01f;
            }
        }

        // Draw the correct menu options/window
        private void OnGUI()
        {
            // Cached for DrawMenu, which reads the event type to detect clicks.
            this.evt = Event.current;
            if (PauseMenu.isVisible)
            {
                this.screenSize = new Vector2(Screen.width, Screen.height);
                // Input.mousePosition measures y up from the bottom while GUI rects measure down
                // from the top, so y is flipped; e.g. y 100 on a 768-high screen becomes 668.
                this.mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                if (this.state != PauseMenuState.IDLE)
                {
                    // The side window sits flush against the right edge of the button column and
                    // is centred vertically.
                    this.windowBackgroundRect.x = this.menuBackgroundRect.x + this.menuBackgroundRect.width;
                    this.windowBackgroundRect.y = (this.screenSize.y - this.windowBackgroundRect.height) * 0.5f;
                    GUI.DrawTexture(this.windowBackgroundRect, this.windowBackground);
                    if (this.state == PauseMenuState.GRAPHICS || this.state == PauseMenuState.REPORT || this.state == PauseMenuState.CONECTION)
                    {
                        // These states use one wide panel instead of the 235-wide one.
                        // DrawGraphicOptions and DrawReport read this width to size their content
                        // areas, so it must be set before they run.
                        this.panelLeftRect.width = 475f;
                        this.panelLeftRect.x = this.windowBackgroundRect.x + 15f;
                        this.panelLeftRect.y = this.windowBackgroundRect.y + 55f;
                        GUI.Box(this.panelLeftRect, string.Empty, this.panelLeft);
                    }
                }
                if (this.state == PauseMenuState.GRAPHICS)
                {
                    this.DrawGraphicOptions();
                }
                else if (this.state == PauseMenuState.REPORT)
                {
                    this.DrawReport();
                }
                // The column is drawn after the window so it paints over it. Its handlers change
                // state only for the next pass.
                this.DrawMenu();
            }
        }

        /// <summary>
        /// Lays out a two-panel GAME OPTIONS window: the left panel returns to 235 wide and the
        /// right panel sits 5 pixels beyond it on the same row.
        /// </summary>
        private void DrawGameOptions()
        {
            this.panelLeftRect.width = 235f;
            this.panelLeftRect.x = this.windowBackgroundRect.x + 15f;
            this.panelLeftRect.y = this.windowBackgroundRect.y + 55f;
            this.panelRightRect.x = this.panelLeftRect.x + 5f + this.panelLeftRect.width;
            this.panelRightRect.y = this.panelLeftRect.y;
            GUI.Label(new Rect(this.windowBackgroundRect.x + 20f, this.windowBackgroundRect.y + 15f, 200f, 20f), "GAME OPTIONS", this.titleStyle);
        }

        /// <summary>
        /// Scales a 0..1 fraction to a 0..199 pixel fill and clamps it, so 0.5 gives about 99.5
        /// pixels and out-of-range values stop at the ends.
        /// </summary>
        private void DrawSliderOverlay(Rect rect, float val)
        {
            rect.width = Mathf.Clamp(val * 199f, 0f, 199f);
            GUI.DrawTexture(rect, this.greenBar);
        }

        /// <summary>
        /// Draws a labelled slider in a margin-indented row and returns the possibly changed value.
        /// greenRect moves down 39 pixels per row to follow the layout, so rows must be drawn in
        /// visual order. The text beside the slider is dispname plus v*dispmul+dispadd to two
        /// decimals, e.g. v 0.3 with dispmul 100 and dispadd 0 shows 30.00.
        /// </summary>
        private float SettingsSlider(string name, int nameLen, string tooltip, float v, float vmin, float vmax, string dispname, float dispmul, float dispadd)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(this.margin);
            GUILayout.BeginVertical();
            GUILayout.Label(name);
            v = GUILayout.HorizontalSlider(v, vmin, vmax, new GUILayoutOption[]
            {
                GUILayout.Width(210f)
            });
            this.greenRect.y = this.greenRect.y + 39f;
            this.DrawSliderOverlay(this.greenRect, Mathf.InverseLerp(vmin, vmax, v));
            float x = v*dispmul + dispadd;
            GUI.Label(new Rect(this.greenRect.x + 220f, this.greenRect.y - 7f, 200f, 20f), dispname + x.ToString("0.00"));
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            return v;
        }

        /// <summary>
        /// Integer variant: the cast truncates the float slider value toward zero. When names are
        /// given the label is dispnames[v - vmin], so the array needs one entry per value from vmin
        /// to vmax.
        /// </summary>
        private int SettingsIntSlider(string name, int nameLen, string tooltip, int v, int vmin, int vmax, string[] dispnames)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(this.margin);
            GUILayout.BeginVertical();
            GUILayout.Label(name);
            v = (int)GUILayout.HorizontalSlider(v, vmin, vmax, new GUILayoutOption[]
            {
                GUILayout.Width(210f)
            });
            this.greenRect.y = this.greenRect.y + 39f;
            this.DrawSliderOverlay(this.greenRect, Mathf.InverseLerp(vmin, vmax, v));
            GUI.Label(new Rect(this.greenRect.x + 220f, this.greenRect.y - 7f, 200f, 20f), (dispnames == null) ? v.ToString() : dispnames[v - vmin]);
            // Ranges of fewer than 8 steps get one tick per integer, e.g. 0..3 draws 4 ticks.
            if (Mathf.Abs(vmin - vmax) < 8)
            {
                this.DrawMarker(this.greenRect.y + 5f, Mathf.Abs(vmin - vmax));
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            return v;
        }

        /// <summary>
        /// Adds layout space and advances both hand-tracked rectangles by the same amount, so later
        /// overlays stay aligned with their rows.
        /// </summary>
        private void SettingsSpace(int pix)
        {
            GUILayout.Space(pix);
            this.questionRect.y = this.questionRect.y + pix;
            this.greenRect.y = this.greenRect.y + pix;
        }

        /// <summary>
        /// Draws a checkbox with the on or off texture for the current value, nudged down 7 pixels
        /// to line up with its label, and returns the new value. It is meant to sit between
        /// BeginToggleRow and EndToggleRow.
        /// </summary>
        private bool SettingsToggle(bool v, string name, int nameLen, string tooltip)
        {
            GUILayout.BeginVertical();
            GUILayout.Space(7f);
            v = GUILayout.Toggle(v, v ? this.checkOn : this.checkOff, new GUILayoutOption[]
            {
                GUILayout.Width(14f),
                GUILayout.Height(14f)
            });
            GUILayout.EndVertical();
            GUILayout.Space(5f);
            GUILayout.Label(name);
            return v;
        }

        /// <summary>
        /// Opens three nested groups (horizontal, vertical, then a 400-wide horizontal);
        /// EndToggleRow must close all three in reverse order or the layout groups are mismatched.
        /// </summary>
        private void BeginToggleRow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(this.margin);
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal(new GUILayoutOption[]
            {
                GUILayout.Width(400f)
            });
            this.questionRect.y = this.questionRect.y + 21f;
        }

        /// <summary>
        /// Pads the row by pix pixels before closing the groups that BeginToggleRow opened.
        /// </summary>
        private void EndToggleRow(int pix)
        {
            GUILayout.Space(pix);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Swaps in the HUD skin, opens a scrolling area inside the wide panel, paints two
        /// background boxes and shows the chat toggle, which writes straight back to
        /// Game.chatEnabled. The previous skin is restored at the end so other OnGUI code keeps its
        /// look.
        /// </summary>
        private void DrawGraphicOptions()
        {
            GUI.Label(new Rect(this.windowBackgroundRect.x + 20f, this.windowBackgroundRect.y + 15f, 200f, 20f), "GRAPHICS OPTIONS", this.titleStyle);
            // Content area inset 7 pixels in and 30 down, and 9 narrower and 35 shorter than the
            // panel, e.g. a 475×240 panel gives a 466×205 area.
            Rect position = new Rect(this.panelLeftRect.x + 7f, this.panelLeftRect.y + 30f, this.panelLeftRect.width - 9f, this.panelLeftRect.height - 35f);
            GUISkin skin = GUI.skin;
            GUI.skin = this.hudSkin;
            this.greenRect = new Rect(this.margin, 0f, 210f, 5f);
            GUILayout.BeginArea(position);
            this.graphicsScroll = GUILayout.BeginScrollView(this.graphicsScroll, new GUILayoutOption[]
            {
                GUILayout.Width(position.width)
            });
            // Box coordinates are inside the scroll view; the second box starts at 0 + 57 + 10 =
            // 67 and is 93 tall.
            Rect boxRect = new Rect(17f, 0f, 430f, 0f);
            boxRect.height = 57f;
            GUI.Box(boxRect, string.Empty, this.customBox);
            boxRect.y += 10f + boxRect.height;
            boxRect.height = 93f;
            GUI.Box(boxRect, string.Empty, this.customBox);
            GUILayout.BeginVertical();
            this.questionRect.y = -31f;
            this.greenRect.y = -9f;
            GUILayout.Space(29f);
            this.questionRect.y += 47f;
            this.BeginToggleRow();
            Game.chatEnabled = this.SettingsToggle(Game.chatEnabled, "Chat Enabled", 100, "Chat Enabled");
            GUILayout.FlexibleSpace();
            this.EndToggleRow(73);
            GUILayout.EndVertical();
            GUILayout.EndScrollView();
            GUILayout.EndArea();
            GUI.skin = skin;
        }

        /// <summary>
        /// Draws the report window for the current reportMode. In "select" it lists g.otherPlayers
        /// as buttons, or as plain labels for players already reported, and picking one moves to
        /// "confirm". In "confirm" it shows the chosen player with a reason button, which sends at
        /// once, and Cancel, which returns to the list. Other modes draw only the title.
        /// </summary>
        private void DrawReport()
        {
            GUI.Label(new Rect(this.windowBackgroundRect.x + 20f, this.windowBackgroundRect.y + 15f, 200f, 20f), "REPORT A PLAYER", this.titleStyle);
            Rect position = new Rect(this.panelLeftRect.x + 7f, this.panelLeftRect.y + 30f, this.panelLeftRect.width - 9f, this.panelLeftRect.height - 35f);
            GUISkin skin = GUI.skin;
            GUI.skin = this.hudSkin;
            this.greenRect = new Rect(this.margin, 0f, 210f, 5f);
            if (this.reportMode == "select")
            {
                GUI.Label(new Rect(this.windowBackgroundRect.x + 20f, this.windowBackgroundRect.y + 50f, 300f, 40f), "Which player?", this.titleStyle);
                GUILayout.BeginArea(position);
                this.graphicsScroll = GUILayout.BeginScrollView(this.graphicsScroll, new GUILayoutOption[]
                {
                    GUILayout.Width(position.width)
                });
                GUILayout.BeginVertical();
                foreach (Player player in this.g.otherPlayers)
                {
                    if (!player.reported)
                    {
                        if (GUILayout.Button(player.nickname + " - " + player.curLevel, new GUILayoutOption[]
                        {
                            GUILayout.Width(position.width)
                        }))
                        {
                            this.reportMode = "confirm";
                            this.reportPlayer = player;
                        }
                    }
                    else
                    {
                        GUILayout.Label(player.nickname + " (reported)");
                    }
                }
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                GUILayout.EndArea();
            }
            else if (this.reportMode == "confirm")
            {
                // reportPlayer is set whenever reportMode becomes "confirm" and cleared whenever
                // it leaves it, so it is non-null here.
                GUI.Label(new Rect(this.windowBackgroundRect.x, this.windowBackgroundRect.y + 100f, 400f, 20f), this.reportPlayer.nickname + " - " + this.reportPlayer.curLevel, this.bigStyle);
                GUILayout.BeginArea(position);
                this.graphicsScroll = GUILayout.BeginScrollView(this.graphicsScroll, new GUILayoutOption[]
                {
                    GUILayout.Width(position.width)
                });
                GUILayout.BeginVertical();
                GUILayout.Space(100f);
                if (GUILayout.Button("Is Cheating"))
                {
                    // "submit" lasts only until sendReport, called next, resets the mode to an
                    // empty string.
                    this.reportType = "cheating";
                    this.reportMode = "submit";
                    this.sendReport();
                }
                if (GUILayout.Button("Cancel"))
                {
                    this.reportPlayer = null;
                    this.reportMode = "select";
                }
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                GUILayout.EndArea();
            }
            GUI.skin = skin;
        }

        /// <summary>
        /// Announces the report through g.inform and delegates it to the HackOff component on the
        /// reported player's object. The player is then marked so the list shows it as reported and
        /// it cannot be picked again. Finally the flow is cleared and the whole menu closed.
        /// Requires reportPlayer to be set and to carry a HackOff component.
        /// </summary>
        private void sendReport()
        {
            this.g.inform("Reporting " + this.reportPlayer.nickname);
            //to HackOff only: HackOffSpeed beside it has a sendReport too, which would report the client itself
            this.reportPlayer.GetComponent<HackOff>().sendReport(this.reportType);
            this.reportPlayer.reported = true;
            this.reportPlayer = null;
            this.reportMode = string.Empty;
            this.state = PauseMenuState.IDLE;
            this.closeMenu();
        }

        /// <summary>
        /// Clears every shared visibility flag and passes false to Game.setCursor; it leaves state
        /// untouched, so callers reset that themselves.
        /// </summary>
        private void closeMenu()
        {
            Game.showMenu = false;
            Game.optionsMenuVisible = false;
            PauseMenu.isVisible = false;
            Game.setCursor(false);
        }

        /// <summary>
        /// Draws steps+1 one-pixel ticks spread over 196 pixels, starting 5 past the margin; with 4
        /// steps and a margin of 30 they fall at x 35, 84, 133, 182 and 231.
        /// </summary>
        private void DrawMarker(float y, int steps)
        {
            Rect position = new Rect(this.margin, y + 2f, 1f, 5f);
            for (int i = 0; i <= steps; i++)
            {
                float t = i / (float)steps;
                position.x = this.margin + 5f + t * 196f;
                GUI.DrawTexture(position, this.whiteMarker);
            }
        }

        // Draw the pause menu
        private void DrawMenu()
        {
            // The column is left-aligned, centred vertically and then lifted 50 pixels; e.g. a
            // 400-high background on a 768 screen gets y = 184 - 50 = 134.
            this.menuBackgroundRect.x = 0f;
            this.menuBackgroundRect.y = (this.screenSize.y - this.menuBackgroundRect.height) * 0.5f - 50f;
            this.playGameRect.x = this.menuBackgroundRect.x + 93f;
            // Resume shares the play slot. With hideOptions set, the column starts lower and
            // Graphics takes the spot an Options button would use.
            if (this.hideOptions)
            {
                this.playGameRect.y = this.menuBackgroundRect.y + 80f;
            }
            else
            {
                this.playGameRect.y = this.menuBackgroundRect.y + 62f;
            }
            this.resumeRect.x = this.playGameRect.x;
            this.resumeRect.y = this.playGameRect.y;
            this.optionsRect.x = this.playGameRect.x;
            this.optionsRect.y = this.playGameRect.y + this.playGameRect.height + 15f;
            this.graphicsRect.x = this.playGameRect.x;
            if (this.hideOptions)
            {
                this.graphicsRect.y = this.playGameRect.y + this.playGameRect.height + 15f;
            }
            else
            {
                this.graphicsRect.y = this.optionsRect.y + this.optionsRect.height + 15f;
            }
            this.toLobbyRect.x = this.playGameRect.x;
            this.toLobbyRect.y = this.graphicsRect.y + this.graphicsRect.height + 15f;
            // Report sits below the lobby button with a wider 34-pixel gap.
            this.reportRect.x = this.playGameRect.x;
            this.reportRect.y = this.toLobbyRect.y + this.toLobbyRect.height + 34f;
            GUI.DrawTexture(this.menuBackgroundRect, this.menuBackground);
            // Set by any hovered button this pass; if none is hovered, over is cleared so the next
            // hover replays the sound.
            bool overButton = false;

            if (this.resumeRect.Contains(this.mousePos))
            {
                overButton = true;
                if (!this.over)
                {
                    this.over = true;
                    GetComponent<AudioSource>().volume = this.overVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.overSound);
                }
                GUI.DrawTexture(this.resumeRect, this.resumeOver);
                // Resume acts on MouseDown, while Report and the lobby button act on MouseUp.
                if (this.evt.type == EventType.MouseDown && PauseMenu.isVisible)
                {
                    GetComponent<AudioSource>().volume = this.clickVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.clickSound);
                    this.state = PauseMenuState.IDLE;
                    this.closeMenu();
                }
            }
            else
            {
                GUI.DrawTexture(this.resumeRect, this.resume);
            }

            // A second click on Graphics returns to IDLE and clears Game.showMenu without closing
            // the pause menu.
            if (this.graphicsRect.Contains(this.mousePos))
            {
                overButton = true;
                if (!this.over)
                {
                    this.over = true;
                    GetComponent<AudioSource>().volume = this.overVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.overSound);
                }
                GUI.DrawTexture(this.graphicsRect, this.graphicsOver);
                if (this.evt.type == EventType.MouseDown)
                {
                    GetComponent<AudioSource>().volume = this.clickVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.clickSound);
                    if (this.state != PauseMenuState.GRAPHICS)
                    {
                        this.state = PauseMenuState.GRAPHICS;
                        Game.showMenu = true;
                    }
                    else
                    {
                        this.state = PauseMenuState.IDLE;
                        Game.showMenu = false;
                    }
                    this.lastMouseTime = Time.time;
                }
            }
            else
            {
                GUI.DrawTexture(this.graphicsRect, this.graphics);
            }
            if (reportEnabled)
            {
                if (this.reportRect.Contains(this.mousePos))
                {
                    overButton = true;
                    if (!this.over)
                    {
                        this.over = true;
                        GetComponent<AudioSource>().volume = this.overVolume;
                        GetComponent<AudioSource>().PlayOneShot(this.overSound);
                    }
                    GUI.DrawTexture(this.reportRect, this.reportOver);
                    // Like Graphics, a second click on Report toggles back to IDLE, and the flow
                    // is emptied so the next opening starts at "select".
                    if (this.evt.type == EventType.MouseUp)
                    {
                        GetComponent<AudioSource>().volume = this.clickVolume;
                        GetComponent<AudioSource>().PlayOneShot(this.clickSound);
                        if (this.state != PauseMenuState.REPORT)
                        {
                            this.state = PauseMenuState.REPORT;
                            Game.showMenu = true;
                            this.reportMode = "select";
                        }
                        else
                        {
                            this.state = PauseMenuState.IDLE;
                            Game.showMenu = false;
                            this.reportMode = string.Empty;
                        }
                        this.lastMouseTime = Time.time;
                    }
                }
                else
                {
                    GUI.DrawTexture(this.reportRect, this.report);
                }
            }
            if (this.toLobbyRect.Contains(this.mousePos))
            {
                overButton = true;
                if (!this.over)
                {
                    this.over = true;
                    GetComponent<AudioSource>().volume = this.overVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.overSound);
                }
                GUI.DrawTexture(this.toLobbyRect, this.toLobbyOver);
                // The state check stops a second LeaveRoom while the state stays CONECTION; the
                // menu is closed before the room is left.
                if (this.evt.type == EventType.MouseUp && this.state != PauseMenuState.CONECTION)
                {
                    GetComponent<AudioSource>().volume = this.clickVolume;
                    GetComponent<AudioSource>().PlayOneShot(this.clickSound);
                    this.state = PauseMenuState.CONECTION;
                    this.closeMenu();
                    this.g.gameManager.LeaveRoom();
                }
            }
            else
            {
                GUI.DrawTexture(this.toLobbyRect, this.toLobby);
            }
            if (!overButton)
            {
                this.over = false;
            }
        }
    }
}
