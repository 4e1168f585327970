// Stand-in for the maker's AbSettings library: the settings keeper, kept as name=value lines in a file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AbSettings
{
    public class SettingsKeeper
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();

        public SettingsKeeper(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        _entries[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
        }

        public void SetEntry(string name, string value)
        {
            lock (_entries)
            {
                _entries[name] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, _entries.Select(entry => entry.Key + "=" + entry.Value));
            }
        }

        public void SetEntry(string name, bool value)
        {
            SetEntry(name, value.ToString());
        }

        public void SetEntry(string name, int value)
        {
            SetEntry(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public string GetValue(string name, string defaultValue)
        {
            lock (_entries)
            {
                string value;
                return _entries.TryGetValue(name, out value) ? value : defaultValue;
            }
        }

        public bool GetValue(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetValue(name, string.Empty), out value) ? value : defaultValue;
        }

        public int GetValue(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetValue(name, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
