// Stand-in for Unity's UnityEngine.Time, Input, KeyCode and Debug: the clocks EngineHost advances, the keys it
// presses, and a log written to the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        private static double frameTime;
        private static double fixedTimeD;
        private static float frameDelta;
        private static bool inFixedStep;

        public static float fixedDeltaTime { get; } = 1f / 60f;

        // Inside FixedUpdate Unity reports the fixed clock and step, as here.
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble => inFixedStep ? fixedTimeD : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedTime => (float)fixedTimeD;
        // Nothing changes the time scale (it stays 1), so the unscaled clock is the frame clock.
        public static float unscaledTime => (float)frameTime;

        internal static void BeginFrame(float unscaled)
        {
            frameDelta = unscaled;
            frameTime += frameDelta;
        }

        // The fixed clock catches up with the frame clock one step at a time.
        internal static bool NextFixedStep()
        {
            if (fixedTimeD + fixedDeltaTime <= frameTime + 1e-7)
            {
                fixedTimeD += fixedDeltaTime;
                inFixedStep = true;
                return true;
            }
            inFixedStep = false;
            return false;
        }

        internal static void Reset()
        {
            frameTime = fixedTimeD = 0;
            frameDelta = 0f;
            inFixedStep = false;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        internal static void Set(KeyCode key, bool down)
        {
            if (!down)
            {
                held.Remove(key);
            }
            else if (held.Add(key))
            {
                pressed.Add(key);
            }
        }

        // A press is seen for the one frame that follows it.
        internal static void EndFrame()
        {
            pressed.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
        }
    }

    public enum KeyCode
    {
        None,
        Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4,
        Joystick1Button5, Joystick1Button6,
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
