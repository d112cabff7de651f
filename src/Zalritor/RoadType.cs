/*
 * Names five road kinds; their order sets values 0 to 4.
 */
namespace Zalritor {
	public enum RoadType { Infinite, Generative, Procedural, Circuit, City }
}
