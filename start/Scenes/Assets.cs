using UnityEngine;

namespace Start
{
	/// The assets the scripts load from Resources. Missing art is a blank placeholder.
	public static class Assets
	{
		public static void Register()
		{
			var flagCodes = new System.Collections.Generic.List<string> { "XX" };
			foreach (CountryInfo c in CountryTable.Load(Boot.DataPath("Data/countries.csv"))) flagCodes.Add(c.countryCode);
			foreach (string scale in new[] { "100percent/", "200percent/" })
				foreach (string code in flagCodes)
					Engine.AddResource(scale + "flags/" + code, Blank(code, 32, 20));
		}

		/// A blank image, imported as a sprite.
		public static Sprite Blank(string name, int width, int height)
		{
			var tex = new Texture2D(width, height) { name = name };
			Sprite sprite = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}
	}
}
