using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CyvaRia
{
    /// <summary>
    /// Class for accessing an INI configuration file.
    /// </summary>
    /// <remarks>
    /// Keys that stand before any [section] line belong to the default section. Section and key
    /// names compare without regard to case; a missing key reads as "".
    /// </remarks>
    public class Config
    {
        /// <summary>
        /// The system configuration file: the executable's path with the extension .ini.
        /// </summary>
        public Config() : this(Path.ChangeExtension(Application.ExecutablePath, ".ini")) { }

        /// <summary>
        /// The configuration file at the given path.
        /// </summary>
        public Config(string path)
        {
            this.path = path;
            sections = NewSections();
        }

        /// <summary>
        /// Returns true after a successful Load.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        /// <summary>
        /// Returns true if the file exists and is marked read-only.
        /// </summary>
        public bool ReadOnly
        {
            get { return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0; }
        }

        /// <summary>
        /// If set to 'true', each property write operation like config[key] = value saves the file.
        /// </summary>
        public bool Autosave
        {
            set { autosave = value; }
        }

        /// <summary>
        /// Reads the file. A file that does not exist yet loads as empty.
        /// </summary>
        public bool Load()
        {
            Dictionary<string, Dictionary<string, string>> read = NewSections();
            try
            {
                if (File.Exists(path))
                {
                    Dictionary<string, string> section = read[""];
                    foreach (string text in File.ReadAllLines(path))
                    {
                        string line = text.Trim();
                        if (line.Length == 0 || line.StartsWith(";"))
                            continue;
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            section = Section(read, line.Substring(1, line.Length - 2).Trim());
                            continue;
                        }
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }
            sections = read;
            isLoaded = true;
            return true;
        }

        /// <summary>
        /// Writes the file, creating its folder.
        /// </summary>
        public bool Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                // The default section comes first, so it needs no header.
                if (section.Key.Length > 0)
                    lines.Add("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> entry in section.Value)
                    lines.Add(entry.Key + "=" + entry.Value);
            }
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                File.WriteAllLines(path, lines.ToArray());
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets or sets a setting for a key of the default section.
        /// </summary>
        public string this[string key]
        {
            get { return this["", key]; }
            set { this["", key] = value; }
        }

        /// <summary>
        /// Gets or sets a setting for a key of a section (or category, equivalently).
        /// </summary>
        public string this[string category, string key]
        {
            get
            {
                Dictionary<string, string> section;
                string value;
                if (sections.TryGetValue(category, out section) && section.TryGetValue(key, out value))
                    return value;
                return "";
            }
            set
            {
                Section(sections, category)[key] = value;
                if (autosave)
                    Save();
            }
        }

        private static Dictionary<string, Dictionary<string, string>> NewSections()
        {
            Dictionary<string, Dictionary<string, string>> created = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Section(created, "");
            return created;
        }

        private static Dictionary<string, string> Section(Dictionary<string, Dictionary<string, string>> all, string name)
        {
            Dictionary<string, string> section;
            if (!all.TryGetValue(name, out section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                all.Add(name, section);
            }
            return section;
        }

        #region Private variables
        private readonly string path;
        private Dictionary<string, Dictionary<string, string>> sections;
        private bool isLoaded;
        private bool autosave;
        #endregion
    }
}
