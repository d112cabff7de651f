/*
 * The two vehicle kinds a player can drive; Car is the default zero value.
 */
namespace Zalritor {
	public enum CarType {
		Car,
		Jet
	}
}
