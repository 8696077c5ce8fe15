// A plain stand-in for UnityEngine, not the engine: only what the mod calls, so that it runs without it.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's log: an error is a line on standard error.
    /// </summary>
    public static class Debug
    {
        public static void LogError(object _message)
        {
            Console.Error.WriteLine(_message);
        }
    }
}
