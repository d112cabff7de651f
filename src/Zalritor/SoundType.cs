/*
 * Names sound kinds; HitBlast is its only member, value 0.
 */
namespace Zalritor {
	public enum SoundType {
		HitBlast
	}
}
