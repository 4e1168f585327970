// Stand-in for the maker's AbSettings library: facts of the running program.
using System.IO;
using System.Reflection;

namespace AbSettings
{
    public class AppInfo
    {
        private static readonly Assembly Program = Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public string AppName
        {
            get { return Program.GetName().Name; }
        }

        public string AppVersion
        {
            get { return Program.GetName().Version.ToString(); }
        }

        public int Year
        {
            get { return File.GetLastWriteTime(Program.Location).Year; }
        }
    }
}
