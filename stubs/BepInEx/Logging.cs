// Stand-in for BepInEx's logging: a named log source that prints to the console as BepInEx's console does.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogError(object data) => Write("Error  ", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogMessage(object data) => Write("Message", data);
        public void LogInfo(object data) => Write("Info   ", data);
        public void LogDebug(object data) => Write("Debug  ", data);

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ":" + SourceName.PadLeft(10) + "] " + data);
        }
    }
}
