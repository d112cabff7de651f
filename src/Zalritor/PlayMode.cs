/*
 * The play modes; None is the default zero value, before any mode is chosen.
 */
namespace Zalritor {
	public enum PlayMode {
		None,
		Arena,
		Race,
		Defend
	}
}
