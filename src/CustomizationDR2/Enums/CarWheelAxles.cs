namespace CustomizationDR2.Enums
{
    // The axles of a car that a wheel is mounted on.
    public enum CarWheelAxles
    {
        Front,
        Rear
    }
}
