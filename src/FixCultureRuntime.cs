/*
 * Before any scene loads, sets the current thread to invariant culture so number formatting
 * ignores the system locale.
 */
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class FixCultureRuntime
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void FixCulture()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    }
}
