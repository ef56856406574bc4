// Stand-in for Fingers - Touch Gestures (DigitalRubyShared): src only imports the namespace; this is the
// state set of its gesture recognizers.
namespace DigitalRubyShared
{
    public enum GestureRecognizerState
    {
        Possible = 1,
        Began = 2,
        Executing = 4,
        Ended = 8,
        EndPending = 16,
        Failed = 32
    }
}
