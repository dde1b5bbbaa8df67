// Host entry for the Unity stand-in: the host program (example, tests) drives time and keys from here, as the
// engine's player loop and keyboard would.
namespace UnityEngine
{
    public static class EngineHost
    {
        private static double owed;

        // Runs whole frames of one fixed step each (deltaTime = fixedDeltaTime) for the given seconds; a remainder
        // smaller than a step is kept for the next call.
        public static void Advance(float seconds)
        {
            owed += seconds;
            while (owed >= Time.fixedDeltaTime - 1e-6)
            {
                owed -= Time.fixedDeltaTime;
                Scene.Frame(Time.fixedDeltaTime);
            }
        }

        // Destroys every object in the scene (prefabs and other assets stay) and sets the clocks and keys back.
        public static void Reset()
        {
            owed = 0;
            Scene.Reset();
        }

        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
    }
}
