/*
 * Drives the race HUD for a defend-style round. It shows the bucks total, kill count and lives,
 * pops up info and bucks texts that shrink away, and at the end shows a results panel that pays
 * the lives bonus and slows time to a stop. init must run with the GameManagerDefend before
 * updateStats does anything. showResults sets showingResults, which stops stat updates and starts
 * the FixedUpdate slowdown. doResultsContinueBtn restores time and loads the Splash scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Zalritor
{
	public class CanvasRace : CanvasGame
	{
		[HeaderAttribute("Race")]
		[SpaceAttribute(20)]
		public Text infoTxt;
		/// <summary>
		/// Serves as both timer and scale: Update shows the text at full size while this is above
		/// 1, scales it down with the value below 1, and hides it under 0.1.
		/// </summary>
		private float infoTxtVel = 0;
		public Text bucksTxt;
		private float bucksTxtVel = 0;
		public Text resultTxt;
		public Text resultEnemiesKilledTxt;
		public Text resultLifesTxt;
		public Text scoreTxt;
		public Text numEnemiesDestroyedTxt;
		public Text numLifesTxt;
		public Text numBucksTxt;
		public GameObject panelStats, panelDash, panelResults;
		public int bucksPerEnemy = 50;
		public int bucksPerLifeRemaining = 250;
		
		private GameManagerDefend gmanDefend;
		private bool showingResults = false;

		
		/// <summary>
		/// Passes null to the base init, then stores the defend manager that updateStats and
		/// showResults read.
		/// </summary>
		public void init(GameManagerDefend gameManagerDefend) 
		{
			base.init(null);
			gmanDefend = gameManagerDefend;
			
			newBucks(ClientData.s.Bucks);
		}		

		
		public void newBucks(int bucks, int increment = 0)
		{
			numBucksTxt.text = "$"+mgExtensions.commas(bucks);
			
			// Only a positive increment shows the popup; zero or a negative change just updates
			// the total.
			if (increment > 0) {
				showBucks("+$"+increment, 3);
			}
		}	
		
		
		public void showInfo(string txt, float duration, Color clr) {
			infoTxt.text = txt;
			infoTxt.color = clr;
			// For example, a duration of 2 gives 12, so the text stays full size until the decay
			// in Update brings it below 1.
			infoTxtVel = duration * 6;
		}	
		
		
		private void hideInfo() {
			infoTxt.text = "";
			infoTxtVel = 0;
		}
		
		
		public void showBucks(string txt, float duration) {
			bucksTxt.text = txt;
			// Scaled by 2 rather than 6, so this popup reaches the shrinking stage sooner than the
			// info text for the same duration.
			bucksTxtVel = duration * 2;
		}	
		
		
		private void hideBucksTxt() {
			bucksTxt.text = "";
			bucksTxtVel = 0;
		}				
		
		
		public override void updateStats()
		{				
			// Returns before init has supplied the manager, since every line below reads it.
			if (gmanDefend == null) {
				print ("updateStats: OOPS! gman="+gmanDefend);
				return;
			}
			
			// Once results are up, the stats panel must stay hidden, so updates stop here.
			if (showingResults) {
				return;
			}
			
			if (panelStats.GetActive() == false) {
				panelStats.SetActive(true);
			}
			
			numEnemiesDestroyedTxt.text = GameManager.s.totalEnemiesKilled + "/" + BotManager.s.maxSpawnCount;
			numLifesTxt.text = gmanDefend.playerLivesRemaining.ToString();
		}
		
		public void showResults(bool _bool) 
		{
			showingResults = true;
			
			panelResults.SetActive(_bool);
			panelStats.SetActive(!_bool);
			panelDash.SetActive(!_bool);
			
			resultEnemiesKilledTxt.text = GameManager.s.totalEnemiesKilled + " Destroyed = $" + (GameManager.s.totalEnemiesKilled * bucksPerEnemy);
			
			int totalBucksEarned = 0;
			string bonusTitle;
			string bonus;
			
			// If the lives, victim homes or victims have run out, no lives bonus is paid or shown.
			if (gmanDefend.playerLivesRemaining == 0 || gmanDefend.victimHomes.Count == 0 || gmanDefend.victims.Count == 0) {
				resultLifesTxt.text = gmanDefend.playerLivesRemaining.ToString();
				totalBucksEarned = GameManager.s.totalEnemiesKilled * bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues;
			}
			else {
				resultLifesTxt.text = gmanDefend.playerLivesRemaining + " Remaining = $" + (gmanDefend.playerLivesRemaining * bucksPerLifeRemaining).commas();
				
				// Only the lives part is credited to ClientData here; kill and rescue bucks are
				// subtracted back out. For example, 10 kills × 50 + 300 rescues + 2 lives × 250 =
				// 1300 shown, and 500 is added.
				totalBucksEarned = GameManager.s.totalEnemiesKilled * bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues + (gmanDefend.playerLivesRemaining * bucksPerLifeRemaining);
				
				//give bonus
				ClientData.s.Bucks += (totalBucksEarned - (GameManager.s.totalEnemiesKilled * bucksPerEnemy + gmanDefend.totalBucksEarnedForRescues));
			}
			
			scoreTxt.text = "+$" + totalBucksEarned.commas();
			
			bonusTitle = "";	
			bonus = "";
			
			resultTxt.text = bonusTitle + bonus;
		}
		
		
		private void FixedUpdate()
		{
			if (showingResults) {
				// Each physics step lowers timeScale by 0.01 until it is 0.1 or less, then it
				// snaps to 0 and stays there.
				if (Time.timeScale > 0.1f) {
					Time.timeScale-=0.01f;
				} else {
					Time.timeScale = 0;
				}
			}
		}
		
		
		private void Update()
		{			
			if (infoTxtVel > 0) 
			{
				if (infoTxtVel <= 1) {	
					infoTxt.transform.localScale = Vector3.one * infoTxtVel;
				} else {
					infoTxt.transform.localScale = Vector3.one;
				}
				
				// Decays by a share of deltaTime each frame, so the fade keeps roughly the same
				// length across frame rates.
				infoTxtVel *= (1 - Time.deltaTime * 1.5f);
				
				if (infoTxtVel < 0.1f)
					hideInfo();
			}			
			
			if (bucksTxtVel > 0) 
			{
				if (bucksTxtVel <= 1) {	
					bucksTxt.transform.localScale = Vector3.one * bucksTxtVel;
				} else {
					bucksTxt.transform.localScale = Vector3.one;
				}
				
				bucksTxtVel *= (1 - Time.deltaTime * 2f);
				
				if (bucksTxtVel < 0.1f)
					hideBucksTxt();
			}
		}
		
		public void doResultsContinueBtn() 
		{		
			panelResults.SetActive(false);
			showingResults = false;			
			
			// timeScale is global and outlasts scene loads, so it must be reset from 0 or the
			// Splash scene would start frozen.
			Time.timeScale = 1;
            SceneManager.LoadScene("Splash");
		}
		
	}
}
