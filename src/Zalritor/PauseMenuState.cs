/*
 * The pause menu's states; IDLE is the zero value, so it is the default.
 */
namespace Zalritor {
	public enum PauseMenuState {
		IDLE,
		GRAPHICS,
		REPORT,
		CONECTION
	}
}
