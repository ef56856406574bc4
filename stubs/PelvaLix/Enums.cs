// Stand-in for the PelvaLix car physics engine (PelvaLix): the enums of the car simulation.
namespace PelvaLix
{
    // the four wheels; front wheels come first, left before right (odd index = right side)
    public enum WheelIndex
    {
        FrontLeft = 0,
        FrontRight = 1,
        RearLeft = 2,
        RearRight = 3
    }

    public enum DiffType
    {
        Open = 0,
        Locked = 1,
        Viscous = 2,
        Salisbury = 3
    }

    // which axle the engine drives
    public enum GearType
    {
        REAR = 0,
        FRONT = 1,
        FULL = 2,
        RWD = REAR,
        FWD = FRONT,
        AWD = FULL
    }

    // Automatic: the car changes gear by itself; the others leave the gear to whoever drives the car
    public enum GearShiftType
    {
        Automatic = 0,
        Manual = 1,
        PaddleSemiAutomatic = 2
    }
}
