// Stand-in for the CryptoPlayerPrefs plug-in (global namespace): encrypted PlayerPrefs wrapper; here DeleteAll clears the PlayerPrefs store.
using UnityEngine;

public static class CryptoPlayerPrefs
{
    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }
}
