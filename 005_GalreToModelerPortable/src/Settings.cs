/*
 * Stores user settings as XML in settings.config, in a folder named after this namespace under the
 * user's application data directory. XmlSerializer writes and reads every public read-write
 * property, including MaxFiles and the MostRecentFiles array. Load returns defaults when there is
 * no file. If the file cannot be read, Load shows a message, asks the application to exit and
 * returns null. AddRecentFiles keeps the list ordered from newest to oldest by renumbering Order
 * values, and then trims the list to MaxFiles.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace GalreTo.Modeler.Portable
{
    /// <summary>
    /// Class Settings
    /// </summary>
    public sealed class Settings
    {
        #region Fields

        /// <summary>
        /// This default is used only when no saved value overrides it during deserialization.
        /// </summary>
        private int _maxFiles = 30;
        /// <summary>
        /// Holds RecentFile items; Sort depends on RecentFile.CompareTo, which compares Order.
        /// </summary>
        private ArrayList _mostRecentFiles;

        #endregion

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings" /> class.
        /// </summary>
        public Settings()
        {
            this._mostRecentFiles = new ArrayList();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the max files.
        /// </summary>
        /// <value>The max files.</value>
        public int MaxFiles
        {
            get { return this._maxFiles; }
            set { this._maxFiles = value; }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            // Creates the folder on the first save.
            if (!Directory.Exists(Path.GetDirectoryName(FilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            // The writer replaces any existing file, and the finally block closes it even if
            // Serialize throws.
            XmlTextWriter tw = new XmlTextWriter(FilePath, Encoding.UTF8);
            try
            {
                serializer.Serialize(tw, this);
            }
            finally
            {
                tw.Close();
            }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public static string FilePath
        {
            get
            {
                // For example, this gives
                // ApplicationData\GalreTo.Modeler.Portable\settings.config.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Settings).Namespace), "settings.config");
            }
        }

        /// <summary>
        /// Loads the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>Settings.</returns>
        public static Settings Load(IWin32Window parent)
        {
            // The parent window is needed as the owner of the error message box.
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (!File.Exists(FilePath))
            {
                return new Settings();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            XmlTextReader tr = new XmlTextReader(FilePath);
            // No external DTDs or entities are fetched while parsing.
            tr.XmlResolver = null;
            Settings settings;
            try
            {
                settings = (Settings)serializer.Deserialize(tr);
            }
            catch (Exception e)
            {
                tr.Close();
                MessageBox.Show(parent, "An error occured trying to load settings file located at '" + FilePath + "':" + Environment.NewLine + e.Message, "Codefluent View");
                // Exit only requests shutdown, so callers must handle the null returned here.
                Application.Exit();
                return null;
            }
            finally
            {
                tr.Close();
            }

            return settings;
        }

        /// <summary>
        /// Adds the recent files.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void AddRecentFiles(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            ArrayList toRemove = new ArrayList();
            // Example: with a(1), b(2), c(3), adding b gives a order 2 and c order 3 and removes
            // the old b. The new b gets order 1, so sorting yields b, a, c. Matching ignores case.
            int i = 2;
            foreach (RecentFile mostRecentFile in _mostRecentFiles)
            {
                if (string.Compare(mostRecentFile.FilePath, filePath, true) == 0)
                {
                    toRemove.Add(mostRecentFile);
                }
                else
                {
                    mostRecentFile.Order = i++;
                }
            }

            // Items are removed after the loop because changing an ArrayList while enumerating it
            // throws.
            foreach (RecentFile r in toRemove)
            {
                _mostRecentFiles.Remove(r);
            }

            {
                RecentFile rf = new RecentFile();
                rf.FilePath = filePath;
                rf.Order = 1;
                _mostRecentFiles.Add(rf);
                // Sorting by ascending Order places the newest entry first.
                _mostRecentFiles.Sort();
                while (_mostRecentFiles.Count > this.MaxFiles)
                {
                    // Removing from the end drops the oldest entries beyond MaxFiles.
                    _mostRecentFiles.RemoveAt(_mostRecentFiles.Count - 1);
                }
            }
        }

        /// <summary>
        /// Gets or sets the recent files.
        /// </summary>
        /// <value>The recent files.</value>
        public RecentFile[] MostRecentFiles
        {
            get
            {
                // Returns at most MaxFiles entries, taken from the front of the list.
                RecentFile[] files = new RecentFile[_mostRecentFiles.Count <= this.MaxFiles ? _mostRecentFiles.Count : this.MaxFiles];
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = (RecentFile)_mostRecentFiles[i];
                }
                return files;
            }
            set
            {
                // A saved list is loaded through this setter, which copies the array into a new
                // list.
                this._mostRecentFiles = new ArrayList(value);
            }
        }

        #endregion
    }
}
