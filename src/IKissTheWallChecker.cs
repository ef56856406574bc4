// One of the conditions of a kiss-the-wall bonus (drift angle, speed, distance to the wall), checked while
// the car drifts.
public interface IKissTheWallChecker
{
	void InitChecker(DriftController driftController, KissTheWallCarConfig config);

	bool CheckCondition();
}
