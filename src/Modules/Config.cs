using System;
using System.Linq;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // The mod's settings, kept in the plug-in's .cfg file so a player can rebind them there, and
    // the input helpers that read them.
    public static class Config
    {
        // Unity's legacy input reports a pad's d-pad as buttons on the common Xbox pad driver:
        // 5 is up and 6 is down.
        private const int dPadUpButton = 5;
        private const int dPadDownButton = 6;

        private static ConfigFile configFile;

        public static void Init(ConfigFile config)
        {
            configFile = config;
        }

        // There is no in-game options menu in this build, so the file is the only place to change
        // an entry.
        public static ConfigEntry<T> Bind<T>(string section, string name, T defaultValue, string description)
        {
            return configFile.Bind(section, name, defaultValue, description);
        }

        // Pressed this frame: the main key goes down while every modifier is already held.
        public static bool GetKeyPressed(KeyboardShortcut shortcut)
        {
            return Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
        }

        // Up or down on the d-pad of the user's own pad, pressed this frame; local users hold the
        // pads in the order they joined.
        public static bool DPadPressed(LocalUser user, bool up)
        {
            int pad = LocalUserManager.readOnlyLocalUsersList.IndexOf(user) + 1;
            int button = up ? dPadUpButton : dPadDownButton;
            return pad > 0 && Enum.TryParse($"Joystick{pad}Button{button}", out KeyCode key) && Input.GetKeyDown(key);
        }

        // A key's name shortened the way the game labels its own keys (Alpha1 is 1, Mouse0 is M1,
        // LeftShift is LShift) when shortForm is set; otherwise the name as the config file writes it.
        public static string KeyLabel(string keyName, bool shortForm)
        {
            string label = keyName;
            if (!shortForm)
            {
                return label;
            }
            if (label.StartsWith("Alpha"))
            {
                label = label.Substring("Alpha".Length);
            }
            else if (label.StartsWith("Keypad"))
            {
                label = "Num" + label.Substring("Keypad".Length);
            }
            else if (label.StartsWith("Mouse") && int.TryParse(label.Substring("Mouse".Length), out int button))
            {
                label = "M" + (button + 1);
            }
            label = label.Replace("Left", "L").Replace("Right", "R").Replace("Control", "Ctrl");
            return label;
        }
    }
}
