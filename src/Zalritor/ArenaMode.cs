/*
 * Names the two arena match modes.
 */
namespace Zalritor {
	public enum ArenaMode {
		CaptureTheFlag,
		TeamDeathMatch
	}
}
