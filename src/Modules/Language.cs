namespace ZabuzaMod.Modules
{
    // The mod's text, handed to the game per language. A token without a translation is given in
    // English, which the game shows for any language that lacks it.
    public static class Language
    {
        private const string english = "en";

        public static void Add(string token, string text)
        {
            Add(token, text, english);
        }

        public static void Add(string token, string text, string language)
        {
            RoR2.Language.SetToken(language, token, text);
        }
    }
}
