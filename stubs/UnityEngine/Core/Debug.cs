// Stand-in for Unity's Debug (UnityEngine): log lines go to the host's output as they happen.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        /// <summary>Receives every log line (the host writes them out); Console when nobody listens.</summary>
        public static Action<string> Output;

        private static void Write(string prefix, object message)
        {
            var line = prefix + (message ?? "Null");
            if (Output != null) Output(line); else Console.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
    }
}
