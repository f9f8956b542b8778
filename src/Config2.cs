using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;

namespace CyvaRia
{
    /// <summary>
    /// Class for accessing to INI configuration files.
    /// </summary>
    /// <remarks>
    /// This is a simplification of Config class implemented for use exclusively in Windows systems.
    /// </remarks>
    public class Config2
    {
        /// <summary>
        /// Builds "&lt;AppData&gt;\&lt;company&gt;\&lt;exe name&gt;\&lt;exe name&gt;.&lt;ext&gt;".
        /// The executable name is used for both the folder and the file name. For example, company
        /// "A &amp; B, Ltd.", executable "Tool.exe" and ext "ini" give
        /// "&lt;AppData&gt;\ABLtd.\Tool\Tool.ini".
        /// </summary>
        public static string GetUserPath(string ext)
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
            // The regex removes every character that is not a word character, '-', '_' or '.', so
            // the company folder name has no spaces or punctuation other than those.
            return string.Format("{0}{1}{2}{1}{3}{1}{3}.{4}",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Path.DirectorySeparatorChar,
                Regex.Replace(fvi.CompanyName, @"[^\w\-_\.]", "", RegexOptions.IgnoreCase),
                Path.GetFileNameWithoutExtension(Application.ExecutablePath),
                ext);
        }

        /// <summary>
        /// Instance for user configuration file
        /// </summary>
        public Config User { get { return user; } }

        /// <summary>
        /// Instance for system configuration file
        /// </summary>
        public Config Sys
        {
            get { return sys; }
        }

        /// <summary>
        /// Check the availability of user configuration file
        /// </summary>
        /// <remarks>
        /// If set to 'true', reading and writing operations occurs in the user configuration file. 
        /// If set to 'false', this operations occurs in system configuration file.
        /// </remarks>
        public bool UserFirst
        {
            get { return userFirst; }
            set { userFirst = value; }
        }

        /// <summary>
        /// If set to 'true', auto save to storage device is enabled for each property write operation like: config[key] = value
        /// </summary>
        public bool Autosave
        {
            // There is only a setter, and it always sets both files to the same value.
            set { user.Autosave = sys.Autosave = value; }
        }

        /// <summary>
        /// Returns true if the configuration files is loaded.
        /// </summary>
        public bool IsLoaded
        {
            // Reports loaded only when both files are loaded, so one failed file makes the pair
            // count as not loaded.
            get { return sys.IsLoaded && user.IsLoaded; }
        }

        /// <summary>
        /// Default constructor. The user data file will be in the application data folder of the current user.
        /// </summary>
        public Config2()
        {
            user = new Config(GetUserPath("ini"));
            sys = new Config();
        }

        /// <summary>
        /// This constructor specifies the path and data file name of the user configuration file.
        /// </summary>
        /// <remarks>
        /// The path is relative to the application data folder of the current user.
        /// </remarks>
        /// <param name="relatPath">the path with file name</param>
        public Config2(string relatPath)
        {
            string path = string.Format("{0}{1}{2}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Path.DirectorySeparatorChar, relatPath);
            user = new Config(path);
            sys = new Config();
        }

        /// <summary>
        /// Loads all data from storage device.
        /// </summary>
        /// <returns>
        /// Returns the status of the operation.
        /// </returns>
        public bool Load()
        {
            // '&' rather than '&&': the system file is loaded even when the user file fails.
            return user.Load() & sys.Load();
        }

        /// <summary>
        /// Writes the configuration file to storage device.
        /// </summary>
        /// <returns>Returns the status of the operation.</returns>
        public bool Save()
        {
            // Read-only files are skipped and count as success, so this returns true when both are
            // read-only.
            bool ok = true;
            if (!user.ReadOnly)
                ok = user.Save();
            if (!sys.ReadOnly)
                ok = sys.Save() && ok;
            return ok;
        }

        /// <summary>
        /// Gets or sets a settings for a key of the default section.
        /// </summary>
        public string this[string key]
        {
            get 
            {
                string s;
                // An empty string counts as "not set" and the other file is consulted. So an empty
                // value in the preferred file never hides a value in the other file.
                if (userFirst)
                {
                    s = user[key];
                    if (s == "")
                        s = sys[key];
                }
                else
                {
                    s = sys[key];
                    if (s == "")
                        s = user[key];
                }
                return s; 
            }
            set
            {
                // Writes go to the user file only when it is preferred and writable. Otherwise
                // they go to the system file.
                if (userFirst && !user.ReadOnly)
                    user[key] = value;
                else
                    sys[key] = value;
            }
        }

        /// <summary>
        /// Gets/sets a settings for a key of a section (or category, equivalently).
        /// </summary>
        public string this[string category, string key]
        {
            get
            {
                string s;
                if (userFirst)
                {
                    s = user[category, key];
                    if (s == "")
                        s = sys[category, key];
                }
                else
                {
                    s = sys[category, key];
                    if (s == "")
                        s = user[category, key];
                }
                return s;
            }
            set
            {
                // Same routing as the single-key setter: the user file only when it is preferred
                // and writable, otherwise the system file.
                if (userFirst && !user.ReadOnly)
                    user[category, key] = value;
                else
                    sys[category, key] = value;
            }
        }

        #region Private variables
        /// <summary>
        /// By default the user file is read first and receives writes.
        /// </summary>
        private bool userFirst = true;
        readonly Config user;
        readonly Config sys;
        #endregion
    }
}
