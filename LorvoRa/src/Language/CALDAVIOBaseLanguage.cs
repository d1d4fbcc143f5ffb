using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace LorvoRa.Language
{
    /// <summary>
    /// A string table keyed by the English text. STR returns the key itself when no language is
    /// loaded or the key has no translation.
    ///
    /// Language files are UTF-8 text files named *.lang, found in the folder registered with
    /// RegisterTranslationLanguageFilesPath and among the resources of the assemblies given to
    /// the tables (so the library's table and the program's load the same languages):
    ///   line 1: the English name of the language (e.g. "German")
    ///   line 2: its own name (e.g. "Deutsch")
    ///   then one line per string: the English text, a TAB, the translation.
    /// In the texts, \n, \t and \\ stand for a new line, a tab and a backslash.
    /// </summary>
    public class CALDAVIOBaseLanguage
    {
        private const string RegistryKey = @"Software\OBDELIN\CALDAVIOMatrix\Language";
        private const string Revert = "Revert";
        private const string English = "English";

        /// <summary>The folder of the language files, shared by every table of the program.</summary>
        private static string _filesPath = "";

        /// <summary>The assemblies given to any table; their language resources serve every table.</summary>
        private static ArrayList _assemblies = new ArrayList();

        private Hashtable _forward = new Hashtable();
        private Hashtable _table = new Hashtable();

        public CALDAVIOBaseLanguage(bool translationBuild, Assembly assembly)
        {
            TranslationBuild = translationBuild;
            lock (_assemblies)
                if (assembly != null && !_assemblies.Contains(assembly))
                    _assemblies.Add(assembly);
        }

        #region Properties
        public bool TranslationBuild { get; set; }

        /// <summary>
        /// The foreign names of the languages found, after "English" (the built-in texts) so the
        /// user can return to it; empty when no language was found.
        /// </summary>
        public ArrayList LanguageNames
        {
            get
            {
                ArrayList names = new ArrayList();
                foreach (string[] header in Headers())
                    if (!names.Contains(header[1]))
                        names.Add(header[1]);
                if (names.Count > 0 && !names.Contains(English))
                    names.Insert(0, English);
                return names;
            }
        }
        #endregion

        #region Public Methods
        public string GetTranslationLanguageFilesPath()
        {
            return _filesPath;
        }

        public void RegisterTranslationLanguageFilesPath(string path)
        {
            _filesPath = path ?? "";
        }

        /// <summary>Stores the chosen language so GetRegisteredLanguage reads it back.</summary>
        public void RegisterLanguage(string language)
        {
            new BaseRegistry(BaseGlobals.FullFramework).SetString(BaseRegistry.HKEY_CURRENT_USER, RegistryKey, "Language", language ?? "");
        }

        /// <summary>The stored language, or "" when none was registered.</summary>
        public string GetRegisteredLanguage()
        {
            return new BaseRegistry(BaseGlobals.FullFramework).GetString(BaseRegistry.HKEY_CURRENT_USER, RegistryKey, "Language");
        }

        /// <summary>The English name of a language given by either name; the argument when unknown.</summary>
        public string GetEnglishName(string language)
        {
            string[] header = Find(language);
            return header == null ? language : header[0];
        }

        /// <summary>The foreign name of a language given by either name; the argument when unknown.</summary>
        public string GetForeignName(string language)
        {
            string[] header = Find(language);
            return header == null ? language : header[1];
        }

        /// <summary>
        /// Loads the language given by its English or foreign name. "Revert" switches to the reverse
        /// of the loaded table (translation to English). Any unknown name leaves the English texts.
        /// </summary>
        public void LoadLanguage(string language)
        {
            if (language == Revert)
            {
                Hashtable reverse = new Hashtable();
                foreach (DictionaryEntry de in _forward)
                    reverse[de.Value] = de.Key;
                _table = reverse;
                return;
            }
            _forward = new Hashtable();
            string[] header = Find(language);
            if (header != null)
            {
                string[] lines = ReadLines(header[2]);
                for (int i = 2; i < lines.Length; i++)
                {
                    int tab = lines[i].IndexOf('\t');
                    if (tab < 0)
                        continue;
                    _forward[Unescape(lines[i].Substring(0, tab))] = Unescape(lines[i].Substring(tab + 1));
                }
            }
            _table = _forward;
        }

        /// <summary>The translation of str, or str itself.</summary>
        public string STR(string str)
        {
            if (str == null)
                return null;
            string s = _table[str] as string;
            return s ?? str;
        }
        #endregion

        #region Private Methods
        /// <summary>English name, foreign name and source ("file:" + path or "res:" + name) of every language found.</summary>
        private ArrayList Headers()
        {
            ArrayList list = new ArrayList();
            if (_filesPath.Length > 0 && Directory.Exists(_filesPath))
            {
                string[] files = Directory.GetFiles(_filesPath, "*.lang");
                Array.Sort(files);
                foreach (string f in files)
                    AddHeader(list, "file:" + f);
            }
            Assembly[] assemblies;
            lock (_assemblies)
                assemblies = (Assembly[])_assemblies.ToArray(typeof(Assembly));
            foreach (Assembly a in assemblies)
                foreach (string r in a.GetManifestResourceNames())
                    if (r.EndsWith(".lang", StringComparison.OrdinalIgnoreCase))
                        AddHeader(list, "res:" + a.FullName + "|" + r);
            return list;
        }

        private void AddHeader(ArrayList list, string source)
        {
            string[] lines = ReadLines(source);
            if (lines.Length >= 2 && lines[0].Trim().Length > 0 && lines[1].Trim().Length > 0)
                list.Add(new string[] { lines[0].Trim(), lines[1].Trim(), source });
        }

        private string[] Find(string language)
        {
            if (language == null)
                return null;
            foreach (string[] header in Headers())
                if (string.Equals(header[0], language.Trim(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(header[1], language.Trim(), StringComparison.OrdinalIgnoreCase))
                    return header;
            return null;
        }

        private string[] ReadLines(string source)
        {
            try
            {
                string text;
                if (source.StartsWith("file:"))
                    text = File.ReadAllText(source.Substring(5), Encoding.UTF8);
                else
                {
                    string[] parts = source.Substring(4).Split('|');
                    using (Stream s = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
                    using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                        text = r.ReadToEnd();
                }
                return text.Replace("\r\n", "\n").Split('\n');
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
        #endregion
    }
}
