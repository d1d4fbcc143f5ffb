using System.Reflection;

namespace LorvoRa.Language
{
    /// <summary>
    /// The library's own string table (e.g. "On"/"Off"), switched together with the program's.
    /// </summary>
    public static class BaseStrings
    {
        private static CALDAVIOBaseLanguage _language = new CALDAVIOBaseLanguage(false, Assembly.GetExecutingAssembly());

        /// <summary>Loads a language by English or foreign name; "Revert" loads the reverse table.</summary>
        public static void LoadLanguage(string language)
        {
            _language.LoadLanguage(language);
        }

        /// <summary>The translation of str, or str itself.</summary>
        public static string STR(string str)
        {
            return _language.STR(str);
        }
    }
}
