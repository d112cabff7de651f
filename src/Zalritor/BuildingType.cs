/*
 * Three building kinds; Standard is the zero value, so it is the default.
 */
namespace Zalritor {
	public enum BuildingType { Standard, VictimHome, CenterTerrain }
}
