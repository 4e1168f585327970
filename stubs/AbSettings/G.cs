// Stand-in for the maker's AbSettings library: only the members CaptureAndTray calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AbFlexTrans;

namespace AbSettings
{
    public static class G
    {
        private static readonly string DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia", "schirmfoto");
        private static readonly LanguageInfo[] Languages = { new LanguageInfo("de", "Deutsch"), new LanguageInfo("en", "English") };
        private static readonly object LogLock = new object();

        public static SettingsKeeper Sk { get; } = new SettingsKeeper(Path.Combine(DataDirectory, "settings.txt"));

        public static AppInfo S { get; } = new AppInfo();

        public static LanguageInfo Language
        {
            get
            {
                string code = Sk.GetValue("Language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                return Languages.FirstOrDefault(l => l.Code == code) ?? Languages[1];
            }
            set { Sk.SetEntry("Language", value.Code); }
        }

        public static void log(string message)
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(DataDirectory);
                File.AppendAllText(Path.Combine(DataDirectory, "log.txt"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
        }

        public static string GetAppDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static LanguageInfo[] GetLanguages()
        {
            return Languages;
        }

        public static string GetLocalAppDataLangPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", "schirmfoto", "lang") + Path.DirectorySeparatorChar;
        }
    }
}
