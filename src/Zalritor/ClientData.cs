/*
 * Keeps the player's bucks, net worth and owned maps in PlayerPrefs, with the latest instance
 * reachable through the static s field. Setting Bucks saves the balance, adds any gain to netWorth
 * and passes the new total to the defend-mode canvas and the map shop when either exists.
 */
using Zalritor.UI;
using UnityEngine;

namespace Zalritor
{
	public class ClientData
	{
		public static ClientData s;

		public static int chosenMapID = 1;

		int bucks;

		public int Bucks
		{
			get
			{
				return bucks;
			}
			set
			{
				int dif = value - bucks;
				bucks = value;

				PlayerPrefs.SetInt ("bucks", bucks);

				// Only gains raise netWorth; spending lowers bucks and leaves netWorth unchanged.
				if (dif > 0)
				{
					netWorth += dif;
					PlayerPrefs.SetInt ("netWorth", netWorth);
				}

				if (GameManagerDefend.s != null)
				{
					GameManagerDefend.s.canvas.newBucks (bucks, dif);
				}

				if (BuyMapsPanel.s != null)
				{
					BuyMapsPanel.s.updateBucks ();
				}
			}
		}

		public int netWorth;

		public ClientData ()
		{
			s = this;
			bucks = PlayerPrefs.GetInt ("bucks");
			netWorth = PlayerPrefs.GetInt ("netWorth");

			// A stored net worth of 0 counts as unset, so it is seeded from the balance; e.g. 250
			// bucks gives netWorth 250.
			if (netWorth == 0)
			{
				netWorth = bucks;
				PlayerPrefs.SetInt ("netWorth", netWorth);
			}
		}

		public void chooseMap (int id)
		{
			chosenMapID = id;
			Debug.Log ("chooseMap: " + chosenMapID);
		}

		public void ownMap (int id)
		{
			PlayerPrefs.SetInt ("ownedMap" + id, 1);
		}

		public bool isOwned (int id)
		{
			bool ret = PlayerPrefs.GetInt ("ownedMap" + id) == 1;
			return ret;
		}
	}
}
