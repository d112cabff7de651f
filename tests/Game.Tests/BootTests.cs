/*
 * Runs the boot from its first scene: fullscreen at the native resolution, the logo after the
 * camera's flight, then Splash at normal time scale; a web build whose page URL lies outside the
 * allowed domains requests a quit.
 */
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests : EngineTest
	{
		[Fact]
		public void PreloadFliesPastMarsShowsTheLogoThenLoadsSplash()
		{
			Boot.Start();
			Assert.Equal("Preload", Application.loadedLevelName);
			Engine.Frames(1);
			Resolution native = Screen.resolutions[Screen.resolutions.Length - 1];
			Assert.True(Screen.fullScreen);
			Assert.Equal(native.width, Screen.width);
			GameObject logo = GameObject.Find("Canvas").transform.Find("logoIntro").gameObject;
			Assert.False(logo.activeSelf);
			Assert.True(Engine.RunUntil(() => logo.activeSelf, 200));
			Assert.True(Camera.main.transform.position.z > 10);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Splash", 20));
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(Engine.errors);
		}

		[Theory]
		[InlineData("http://elsewhere.example/play", true)]
		[InlineData("https://games.example/play", false)]
		public void SitelockQuitsAWebBuildOutsideTheAllowedDomains(string url, bool quits)
		{
			Zalritor.Game.isWebBuild = true;
			Application.absoluteURL = url;
			// The finally puts the static web-build flag and URL back even if Boot.Start throws,
			// so later tests boot as a non-web build with no URL.
			try { Boot.Start(); }
			finally { Zalritor.Game.isWebBuild = false; Application.absoluteURL = ""; }
			Assert.Equal(quits, Engine.quitRequested);
		}
	}
}
