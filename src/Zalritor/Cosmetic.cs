/*
 * Inside the garage, writes its typeName to the scene's MainMenu as the car name.
 */
using Zalritor;
using UnityEngine;

namespace Zalritor
{
	public class Cosmetic : MonoBehaviour
	{

		public string typeName = "";

		void Start ()
		{
			if (Game.s.isInGarage)
			{
				var menu = FindObjectOfType (typeof (MainMenu)) as MainMenu;
				menu.carName = typeName;
			}
		}
	}
}
