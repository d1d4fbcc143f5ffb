using System.Collections;

namespace SSMHDLanguage
{
    /// <summary>
    /// Static facade over one shared CALDAVIOBaseLanguage instance, so every caller in the application
    /// reads and changes the same language state. The instance is built with the executing
    /// assembly, so it belongs to this assembly rather than the caller's.
    /// </summary>
    public class SSMHDStrings
    {

        /// <summary>
        ///     Singleton instance of the Language
        /// </summary>
        private static LorvoRa.Language.CALDAVIOBaseLanguage Language = new LorvoRa.Language.CALDAVIOBaseLanguage(false, System.Reflection.Assembly.GetExecutingAssembly());

        public static bool TranslationBuild { get => Language.TranslationBuild; set => Language.TranslationBuild = value; }

        /// <summary>
        /// Setting this property does the same as calling RegisterTranslationLanguageFilesPath.
        /// </summary>
        public static string TranslationLanguageFilesPath { get => Language.GetTranslationLanguageFilesPath(); set => Language.RegisterTranslationLanguageFilesPath(value); }

        public static ArrayList LanguageNames => Language.LanguageNames;

        public static string RegisteredLanguage => Language.GetRegisteredLanguage();
        public static string GetEnglishName(string language) => Language.GetEnglishName(language);

        public static string GetForeignName(string language) => Language.GetForeignName(language);

        public static void LoadLanguage(string language) => Language.LoadLanguage(language);

        public static void RegisterLanguage(string language) => Language.RegisterLanguage(language);

        /// <summary>
        ///     Translation string builder, these are passed through to the language class
        /// </summary>
        public static string STR(string str) => Language.STR(str);
        /// <summary>
        /// Same effect as setting TranslationLanguageFilesPath; both forward to one registration
        /// call.
        /// </summary>
        public static void RegisterTranslationLanguageFilesPath(string path) => Language.RegisterTranslationLanguageFilesPath(path);

    }
}
