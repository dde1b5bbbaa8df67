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

        public void LogError(object data)
        {
            Console.WriteLine("[Error  :" + SourceName.PadLeft(10) + "] " + data);
        }
    }
}
