// Photon stand-in: lets the PUN callbacks of a frame come after that frame's Starts, as PUN's
// PhotonHandler.Update delivers them.
namespace UnityEngine
{
	public static partial class Engine
	{
		internal static void StartPending() => RunStarts();
	}
}
