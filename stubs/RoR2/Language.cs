// Stand-in for the game's RoR2.Language: string tokens per language name ("en", "es-419", "es-ES", ...) and a current
// language. A mod adds its text with Language.SetToken(languageName, token, value); GetString reads the current
// language, falling back to English and then to the token itself.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public static class Language
    {
        public const string english = "en";

        private static readonly Dictionary<string, Dictionary<string, string>> tokens =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static string currentLanguageName { get; private set; } = english;

        public static void SetToken(string languageName, string token, string value)
        {
            if (!tokens.TryGetValue(languageName, out Dictionary<string, string> table))
            {
                table = new Dictionary<string, string>();
                tokens[languageName] = table;
            }
            table[token] = value;
        }

        public static string GetString(string token)
        {
            if (token == null)
            {
                return null;
            }
            if (Lookup(currentLanguageName, token, out string value) || Lookup(english, token, out value))
            {
                return value;
            }
            return token;
        }

        public static void SetCurrentLanguage(string languageName)
        {
            currentLanguageName = languageName;
        }

        private static bool Lookup(string languageName, string token, out string value)
        {
            value = null;
            return languageName != null && tokens.TryGetValue(languageName, out Dictionary<string, string> table) && table.TryGetValue(token, out value);
        }
    }
}
