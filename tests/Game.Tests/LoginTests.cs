/*
 * Login tests boot the Splash scene against the in-process game server and work the IMGUI login
 * form by its labels. They check the outcome through phpLogin's static fields, the SplashUI texts,
 * PlayerPrefs and the server's own accounts and request log. The GameTest constructor resets those
 * static login fields before each test, because every test shares one process.
 */
using System.Linq;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	public class LoginTests : GameTest
	{
		[Fact]
		public void SignInShowsTheStatsConnectsAndLogsOut()
		{
			server.AddAccount("tester1", "secret1", "Tester", 2500);
			Boot.Start("Splash");
			Engine.Frames(10);
			Assert.True(Shows("Sign In"));
			SignIn("tester1", "secret9");
			// A wrong password leaves phpLogin.logged false, and the form stays on screen for the
			// retry below.
			Until(() => Shows("Your Login or Password is wrong"));
			Assert.False(phpLogin.logged);

			SignIn("tester1", "secret1");
			Until(() => phpLogin.logged && SplashUI.s.tRank.text != "" && PhotonNetwork.connected);
			// The level is checked against Game.calcLevel for the same 2500 XP, rather than
			// against a fixed number.
			Assert.Equal(Zalritor.Game.calcLevel(2500), phpLogin.curLevel);
			Assert.Contains("Tester", SplashUI.s.tNickname.text);
			// The shown XP is the stored 2500 divided by ten.
			Assert.Equal("XP: 250", SplashUI.s.tXP.text);
			Assert.Equal("Rank: 1", SplashUI.s.tRank.text);
			Assert.StartsWith("Need: ", SplashUI.s.tNeed.text);
			Assert.True(phpLogin.totalMotorBucks > 0);
			Assert.False(Shows("Sign In"));

			// bBack logs out and brings the Sign In form back.
			SplashUI.s.bBack.onClick.Invoke();
			Engine.Frames(2);
			Assert.False(phpLogin.logged);
			Assert.True(Shows("Sign In"));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void NewAccountIsRefusedWhenTakenThenCreated()
		{
			server.AddAccount("taken", "secret1", "Someone");
			Boot.Start("Splash");
			Engine.Frames(10);
			GUI.Click("New Account");
			Engine.Frames(2);
			GUI.Type("Login:", "taken");
			GUI.Type("Pass:", "abcdef");
			GUI.Type("Nickname:", "Racer");
			Engine.Frames(2);
			GUI.Click("Create Account");
			Until(() => Shows("That Login ID already exists"));

			// Only the login is retyped; the password and nickname typed before stay in the form.
			GUI.Type("Login:", "fresh");
			Engine.Frames(2);
			GUI.Click("Create Account");
			Until(() => phpLogin.logged);
			Assert.Equal("Racer", OnServer(sv => sv.Accounts["fresh"].Nickname));
			Assert.Equal("fresh", PlayerPrefs.GetString("savedLogin"));
		}

		[Fact]
		public void GuestPlaysUnderTheNicknameTheServerGives()
		{
			Boot.Start("Splash");
			Engine.Frames(10);
			GUI.Click("Play as Guest");
			Until(() => phpLogin.logged);
			// Either flag is accepted as the mark of a guest login.
			Assert.True(phpLogin.isGuest || phpLogin.loggedWithIP != "");
			Assert.True(OnServer(sv => sv.RequestLog.Any(r => r.Contains("playerLogin.php"))));
		}

		[Fact]
		public void AFailedGuestLoginLeavesSignInToTheTypedAccount()
		{
			server.AddAccount("tester1", "secret1", "Tester");
			// A LoginHash that differs from phpLogin.hash makes the server turn the request away.
			// It is restored before the real sign-in, so only the guest attempt fails.
			lock (server.Sync) server.LoginHash = "elsewhere"; // the server turns the guest's request away
			Boot.Start("Splash");
			Engine.Frames(10);
			GUI.Click("Play as Guest");
			Until(() => Shows("Cannot Connect"));
			lock (server.Sync) server.LoginHash = phpLogin.hash;
			SignIn("tester1", "secret1");
			Until(() => phpLogin.logged);
			Assert.Equal("tester1", Zalritor.Game.login);
			Assert.Equal("Tester", phpLogin.formNickname);
		}

		[Fact]
		public void CountryIsDetectedShownSavedAndTypedByHand()
		{
			server.AddAccount("tester1", "secret1", "Tester");
			Boot.Start("Splash");
			Engine.Frames(10);
			SignIn("tester1", "secret1");
			// "DE" is the country GameTest's default gives the stub server, which answers the
			// geo-IP lookup through the http_proxy setting.
			Until(() => phpLogin.logged && Shows("Germany, Europe"));
			Assert.Equal("DE", PlayerPrefs.GetString("CountryCode"));
			// The detected code is also sent to the server's account, which may happen after the
			// display, hence the wait.
			Until(() => OnServer(sv => sv.Accounts["tester1"].CountryCode == "DE"));
			Assert.NotEqual(Quaternion.identity, GameObject.Find("Locator").transform.rotation);

			// A control with a blank label opens the country-code entry, as the next assertion
			// confirms.
			GUI.Click("");
			Engine.Frames(2);
			Assert.True(Shows("Enter Country Code"));
			// The code is typed in lower case and saved in upper case.
			GUI.Type("CCField", "fr");
			Engine.Frames(2);
			Input.PressKey(KeyCode.Return);
			Until(() => Shows("France, Europe"));
			Assert.Equal("FR", PlayerPrefs.GetString("CountryCode"));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void NewNicknameIsCleanedOfBadWords()
		{
			server.AddAccount("tester1", "secret1", "Tester");
			Boot.Start("Splash");
			Engine.Frames(10);
			SignIn("tester1", "secret1");
			Until(() => phpLogin.logged);
			Engine.Frames(60);
			SplashUI.s.bEditNickname.onClick.Invoke();
			var field = SplashUI.s.inputField_NewNickname.GetComponent<UnityEngine.UI.InputField>();
			Assert.True(field.gameObject.activeInHierarchy);
			field.text = "Ace~Dick";
			// onEndEdit is invoked by hand, since setting text alone does not fire it; the
			// filtered nickname keeps only the part before the removed word.
			field.onEndEdit.Invoke(field.text);
			Assert.Equal("Ace", phpLogin.formNickname);
			Assert.Equal("Ace", PlayerPrefs.GetString("nickname"));
			Assert.Equal("Ace", SplashUI.s.tNickname.text);
			Assert.False(field.gameObject.activeSelf);
		}
	}
}
