// Small working replacement for BepInEx's logging: a ManualLogSource writes each line to the console
// (plain stand-in: no log listeners or LogOutput.log; see README).
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// A named source of log lines, printed as "[Info   :Source] text".
    /// </summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data)
        {
            Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
        }
    }
}
