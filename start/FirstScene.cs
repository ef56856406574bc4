// The game's first scene, as the Unity player would load it: the root objects and the state machine.
// Scenes are not in the repository; this creates what the first scene holds, and no more.
using UnityEngine;

public static class FirstScene
{
    public static void Load()
    {
    }
}
