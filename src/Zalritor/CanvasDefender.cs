/*
 * Drives the defend-mode HUD: a money counter, two short-lived pop-up messages, a live stats panel
 * and an end-of-round results panel. init must run with the defend game manager before updateStats
 * or showResults, because both read its counters. Each pop-up text shrinks and vanishes in Update
 * as a per-text value decays every frame. Once showResults runs, updateStats stops refreshing and
 * FixedUpdate winds the time scale down to zero. The continue button then restores time and loads
 * the Splash scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Zalritor {
	public class CanvasDefender : CanvasGame {
		public Text infoTxt;
		/// <summary>
		/// Drives infoTxt's scale: above 1 the text is full size, between 0.1 and 1 it scales with
		/// the value, and below 0.1 it is cleared.
		/// </summary>
		float    infoTxtVel;

		public Text bucksTxt;
		float    bucksTxtVel;

		public Text resultTxt;
		public Text resultEnemiesKilledTxt;
		public Text resultVictimsTxt;
		public Text resultRescuedTxt;
		public Text resultHomesTxt;
		public Text resultLifesTxt;
		public Text scoreTxt;

		public Text numEnemiesDestroyedTxt;
		public Text numVictimsTxt;
		public Text numRescuedTxt;
		public Text numHomesTxt;
		public Text numLifesTxt;
		public Text numBucksTxt;

		public GameObject panelStats;
		public GameObject panelDash;

		public GameObject panelResults;

		// ------------- defend vars ------------
		public int bucksPerEnemy = 50;
		public int bucksPerVictim = 25;
		public int bucksPerVictimRescued = 50;
		public int bucksPerHome = 150;
		public int bucksPerLifeRemaining = 250;

		GameManagerDefend gmanDefend;
		/// <summary>
		/// Set by showResults, which stops updateStats and starts the time-scale wind-down in
		/// FixedUpdate; only doResultsContinueBtn clears it.
		/// </summary>
		bool showingResults = false;

		public void init( GameManagerDefend gameManagerDefend ) {
			base.init( null );

			gmanDefend = gameManagerDefend;

			// set initial bucks
			newBucks( ClientData.s.Bucks );
		}

		public void newBucks( int bucks, int increment = 0 ) {
			numBucksTxt.text = "$" + mgExtensions.commas( bucks );

			// Only a positive increment pops up the "+$" text, with duration 3; zero or negative
			// just refreshes the total.
			if ( increment > 0 ) showBucks( "+$" + increment.ToString(), 3 );
		}

		public void showInfo( string txt, float duration, Color clr ) {
			infoTxt.text = txt;
			infoTxt.color = clr;
			// Example: duration 1 gives 6. At 60 fps each frame multiplies it by 0.975, so it
			// stays full size for about 71 frames until it reaches 1, then shrinks for about 91
			// more before it hides.
			infoTxtVel = 6 * duration;
		}

		void hideInfo() {
			infoTxt.text = "";
			infoTxtVel = 0;
		}

		public void showBucks( string txt, float duration ) {
			bucksTxt.text = txt;
			// Uses a factor of 2 rather than 6 and decays faster in Update, so newBucks' duration
			// 3 also starts at 6 but fades sooner.
			bucksTxtVel = 2 * duration;

		}

		private void hideBucksTxt() {
			bucksTxt.text = "";
			bucksTxtVel = 0;
		}

		// code reference
		override public void updateStats() {

			// Guards calls made before init has stored the defend manager.
			if ( gmanDefend == null ) {
				print( "updateStats: OOPS! gman=" + gmanDefend );
				return;
			}


			// show results
			if ( showingResults == true ) return;

			// Turns the stats panel on at the first refresh if it starts hidden.
			if ( !panelStats.GetActive() ) panelStats.SetActive( true );

			// Kills shown against the bot spawn cap, e.g. "12/40".
			numEnemiesDestroyedTxt.text = GameManager.s.totalEnemiesKilled.ToString() + "/" + BotManager.s.maxSpawnCount.ToString();
			// Victims still present equal total victims minus abducted ones.
			numVictimsTxt.text   = (( gmanDefend.totalVictims - gmanDefend.totalVictimsAbducted ) ).ToString();
			numRescuedTxt.text   = ( gmanDefend.numVictimsRescued ).ToString();
			numHomesTxt.text   = ( gmanDefend.victimHomes.Count ).ToString();
			numLifesTxt.text   = ( gmanDefend.playerLivesRemaining ).ToString();
		}

		// code reference
		public void showResults( bool _bool ) {
			// Set even when _bool is false, so any call freezes the stats and starts slowing time.
			showingResults = true;
			panelResults.SetActive( _bool );
			panelStats.SetActive( !_bool );
			panelDash.SetActive( !_bool );

			resultEnemiesKilledTxt.text = GameManager.s.totalEnemiesKilled.ToString() + " Destroyed = $" + ( GameManager.s.totalEnemiesKilled * bucksPerEnemy );


			string resultTxtStr = "";
			int score = 0;
			// Losing branch (no lives, no homes or no victims left). Only kill and rescue bucks
			// make up the score, and nothing is added to ClientData here.
			if ( gmanDefend.playerLivesRemaining == 0 || gmanDefend.victimHomes.Count == 0 || gmanDefend.victims.Count == 0 ) {
				resultVictimsTxt.text = gmanDefend.numVictimsRescued.ToString() + " Rescued = $" + gmanDefend.totalBucksEarnedForRescues.commas();
				resultRescuedTxt.text = "";
				resultHomesTxt.text   = (gmanDefend.victimHomes.Count).ToString();
				resultLifesTxt.text   = (gmanDefend.playerLivesRemaining).ToString();

				score = GameManager.s.totalEnemiesKilled * bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues;
			} else {
				resultVictimsTxt.text = gmanDefend.victims.Count.ToString() + " Survived = $" + ( gmanDefend.victims.Count * bucksPerVictim ).commas();
				resultRescuedTxt.text = gmanDefend.numVictimsRescued.ToString() + " Rescued = $" + gmanDefend.totalBucksEarnedForRescues.commas();
				resultHomesTxt.text   = gmanDefend.victimHomes.Count.ToString() + " Intact = $" + ( gmanDefend.victimHomes.Count * bucksPerHome ).commas();
				resultLifesTxt.text   = gmanDefend.playerLivesRemaining.ToString() + " Remaining = $" + ( gmanDefend.playerLivesRemaining * bucksPerLifeRemaining ).commas();

				score = GameManager.s.totalEnemiesKilled * bucksPerEnemy +
						gmanDefend.victims.Count * bucksPerVictim +
						gmanDefend.totalBucksEarnedForRescues +
						gmanDefend.victimHomes.Count * bucksPerHome +
						gmanDefend.playerLivesRemaining * bucksPerLifeRemaining;

				// Only the surplus over kill and rescue bucks is added to ClientData. Example: 10
				// kills (500), 100 rescue bucks, 4 survivors (100), 2 homes (300) and 1 life (250)
				// give a score of 1250 and a currentScore of 600, so 650 is credited.
				int currentScore = GameManager.s.totalEnemiesKilled * bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues;

				ClientData.s.Bucks += ( score - currentScore );
			}

			scoreTxt.text = "+$" + score.commas();

			// The headline is built only when the panel is shown. The tests run in order, so
			// destroyed barns take precedence over a full rescue, which takes precedence over lost
			// trucks.
			if ( _bool ) {
				if ( gmanDefend.victimHomes.Count == 0 ) {
					resultTxtStr = "All your Barns were destroyed!";
				} else if ( gmanDefend.numVictimsRescued == gmanDefend.totalVictims ) {
					resultTxtStr = "All your cows are rescued!";
				} else if ( gmanDefend.playerLivesRemaining == 0 ) {
					resultTxtStr = "All your trucks were destroyed!";
				} else if ( gmanDefend.victims.Count > 0 ) {
					// Indexing victims[0] relies on the Count > 0 test just made.
					resultTxtStr = "You Defended " + gmanDefend.victims.Count + " " + gmanDefend.victims[ 0 ].nickname + "s!";
				} else {
					resultTxtStr = "All your cows were abducted!";
				}
			}
			resultTxt.text = resultTxtStr;
		}

		void FixedUpdate() {
			// disable game
			if ( showingResults ) {
				// Lowers the scale by 0.01 each physics step until it is 0.1 or less, then sets it
				// to 0. Starting from 1 that takes about 90 steps.
				if ( Time.timeScale > 0.1f ) {
					Time.timeScale -= 0.01f;
				} else {
					Time.timeScale = 0;
				}
			}
		}

		void Update() {
			if ( infoTxtVel > 0 ) {
				// Values above 1 keep full size, so a larger start value acts as a hold time
				// before the shrink.
				if ( infoTxtVel <= 1f ) infoTxt.transform.localScale = Vector3.one * infoTxtVel;
				else infoTxt.transform.localScale = Vector3.one;
				infoTxtVel *= 1 - Time.deltaTime * 1.5f;
				if ( infoTxtVel < 0.1f ) hideInfo();
			}

			if ( bucksTxtVel > 0 ) {
				if ( bucksTxtVel <= 1f ) bucksTxt.transform.localScale = Vector3.one * bucksTxtVel;
				else bucksTxt.transform.localScale = Vector3.one;
				bucksTxtVel *= 1 - Time.deltaTime * 2;
				if ( bucksTxtVel < 0.1f ) hideBucksTxt();
			}
		}

		public void doResultsContinueBtn() {
			panelResults.SetActive( false );
			showingResults = false;
			// Time.timeScale persists across scene loads, and FixedUpdate may have set it to 0, so
			// it is restored before Splash loads.
			Time.timeScale = 1;

			SceneManager.LoadScene( "Splash" );

		}

	}
}
