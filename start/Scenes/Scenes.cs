using UnityEngine;

namespace Start
{
	/// The scene build list, in build order.
	public static class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Preload", PreloadScene.Build);
			Engine.RegisterScene("Splash", SplashScene.Build);
			Engine.RegisterScene("Garage", GarageScene.Build);
			Engine.RegisterScene("ArenaCTF", MapScene.BuildArenaCTF);
			Engine.RegisterScene("ArenaTDM", MapScene.BuildArenaTDM);
			Worlds.Register();
			Engine.RegisterScene("Renvofen", RenvofenScene.Build);
			Engine.RegisterScene("Race", RaceScene.Build);
			DefendScene.Register(); // a map of mapNames (build index - 2 = its map number), before the road editor
			JetsAndSoldiers.RegisterMaps();
			Worlds.RegisterEditor();
			CombatParts.Fit(Boot.settings != null ? Boot.settings.carPrefabs : null); // the guns' shells, the bots' brains, the mine
			JetsAndSoldiers.Register(); // the avatar art and the cars' drivers; "Profile"
			Engine.RegisterScene("SoccerCow", SoccerScene.Build);
		}
	}
}
