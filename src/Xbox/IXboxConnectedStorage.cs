/*
 * Contract for byte storage inside a named container. Checking for sync, initializing, submitting
 * and clearing are IEnumerator coroutine steps; the sync check reports its answer through
 * onResult. Reads and writes are synchronous, keyed by model name, and return a success flag.
 */
using System;
using System.Collections;

namespace Xbox
{
    public interface IXboxConnectedStorage
    {
        IEnumerator CheckNeedSync(string containerName, Action<bool> onResult);

        IEnumerator InitAsync(string containerName, string prefix);

        IEnumerator Submit();

        IEnumerator Clear();

        bool Write(string modelName, byte[] data);

        bool Read(string modelName, out byte[] data);

        void Dispose();

        string prefix { get; }
    }
}
