namespace Zalritor {
	/// <summary>A unit that can ride in a car's passenger hold (Victim); the car makes all passengers jump out.</summary>
	public interface IPassenger {
		void jumpOutOfHoldZone(bool doRemoveFromList = true);
	}
}
