/*
 * Keeps the user's most recently opened files and saves them as XML under the application data
 * folder, and separately records and restores a tree view's expanded and selected nodes.
 * RecentFile pairs a file path with an Order number that serves as its rank in a numbered menu,
 * where 1 is the newest. Settings holds that list, renumbers and sorts it on each add or remove,
 * and caps it at MaxFiles. TreeViewSettings remembers nodes by their FullPath and later finds them
 * again by matching node text one path segment at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Text;
using GalreTo.Runtime.Utilities;

namespace GalreTo.View
{
    public class RecentFile : IComparable, IComparable<RecentFile>
    {

        public RecentFile()
        {
        }

        /// <summary>
        /// Parses a caption in the form built by MenuItemCaption. A leading "&amp;" is dropped, the
        /// text before the first space becomes Order through ConvertUtilities.ToInt32, and the rest
        /// becomes the path. For example, "&amp;3 C:\My Files\a.xml" gives Order 3 and path "C:\My
        /// Files\a.xml". Without any space, the whole text is the path and Order is 1.
        /// </summary>
        public RecentFile(string menuItemCaption)
        {
            if (menuItemCaption == null)
            {
                throw new ArgumentNullException("menuItemCaption");
            }

            if (menuItemCaption.StartsWith("&"))
            {
                menuItemCaption = menuItemCaption.Substring(1);
            }

            int index = menuItemCaption.IndexOf(' ');
            if (index < 0)
            {
                this.FilePath = menuItemCaption;
                this.Order = 1;
                return;
            }

            this.FilePath = menuItemCaption.Substring(index + 1);
            this.Order = ConvertUtilities.ToInt32(menuItemCaption.Substring(0, index), 1, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Get the Item Menu Caption of the recent file. This string is composed of the order number, plus the file path.
        /// </summary>
        public string MenuItemCaption
        {
            get { return "&" + Order + " " + FilePath; }
        }

        /// <summary>
        /// Gets or sets the order number of this recent file in the MRU file list.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the full file path name of this recent file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Orders by Order alone, so List.Sort puts order 1 first. Through IComparable, an object
        /// that is not a RecentFile becomes null and throws.
        /// </summary>
        public int CompareTo(RecentFile other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return this.Order.CompareTo(other.Order);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as RecentFile);
        }
    }

    public sealed class Settings
    {
        /// <summary>
        /// Sorted by Order after each add or remove, because AddRecentFile and RemoveRecentFile
        /// renumber entries in list order.
        /// </summary>
        private List<RecentFile> _mostRecentFiles;

        public Settings()
        {
            _mostRecentFiles = new List<RecentFile>();
            // Default cap, replaced by the stored value when settings are loaded from a file that
            // contains one.
            this.MaxFiles = 30;
        }

        public int MaxFiles { get; set; }

        /// <summary>
        /// XmlSerializer writes the public read/write properties, here MaxFiles and MostRecentFiles
        /// with each RecentFile's Order and FilePath. The folder is created first when it is
        /// missing.
        /// </summary>
        public void Save()
        {
            if (!Directory.Exists(
                Path.GetDirectoryName(FilePath)))
            {
                Directory.CreateDirectory(
                    Path.GetDirectoryName(FilePath));
            }

            XmlSerializer xs = new XmlSerializer(typeof(Settings));

            using (XmlTextWriter tw = new XmlTextWriter(FilePath, Encoding.UTF8))
            {
                xs.Serialize(tw, this);
            }
        }

        public static string FilePath
        {
            get
            {
                // Lives under the user's application data folder, in a folder named after this
                // class's namespace, GalreTo.View.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Settings).Namespace), "settings.config");
            }
        }

        /// <summary>
        /// A missing file gives default settings. If the file cannot be deserialized, an error box
        /// is shown, Application.Exit is called and null is returned, so callers must handle null.
        /// </summary>
        public static Settings Load(IWin32Window parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (!File.Exists(FilePath))
            {
                return new Settings();
            }
            
            XmlSerializer xs = new XmlSerializer(typeof(Settings));

            using (XmlTextReader tr = new XmlTextReader(FilePath))
            {
                // With no resolver, external resources referenced from the file are not fetched.
                tr.XmlResolver = null;
                try
                {
                    return (Settings)xs.Deserialize(tr);
                }
                catch (Exception error)
                {
                    tr.Close();

                    MessageBox.Show(parent, "An error occured trying to load settings file located at '" + FilePath + "':" + Environment.NewLine + error.Message, "Codefluent View");
                    Application.Exit();
                    return null;
                }
            }
        }

        /// <summary>
        /// Puts filePath at the top of the list. Other entries are renumbered from 2 in list order,
        /// and entries matching the path case-insensitively are removed. The new entry gets 1, then
        /// the list is sorted and trimmed from the end down to MaxFiles. Example: with a(1), b(2),
        /// c(3), adding b gives a(2), c(3), b(1), which sorts to b, a, c.
        /// </summary>
        public void AddRecentFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            List<RecentFile> same = new List<RecentFile>();

            int order = 2;

            foreach (RecentFile fi in _mostRecentFiles)
            {
                if (string.Compare(fi.FilePath, filePath, true) == 0)
                {
                    same.Add(fi);
                }
                else
                {
                    fi.Order = order++;
                }
            }

            foreach (RecentFile fi in same)
            {
                _mostRecentFiles.Remove(fi);
            }

            RecentFile f = new RecentFile();
            f.FilePath = filePath;
            f.Order = 1;

            this._mostRecentFiles.Add(f);
            this._mostRecentFiles.Sort();

            while (_mostRecentFiles.Count > this.MaxFiles)
            {
                _mostRecentFiles.RemoveAt(_mostRecentFiles.Count - 1);
            }
        }

        /// <summary>
        /// Removes every case-insensitive match and renumbers the rest from 1 in list order.
        /// Removing b from a(1), b(2), c(3) gives a(1), c(2).
        /// </summary>
        public void RemoveRecentFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            List<RecentFile> same = new List<RecentFile>();

            int order = 1;

            foreach (RecentFile fi in _mostRecentFiles)
            {
                if (string.Compare(fi.FilePath, filePath, true) == 0)
                {
                    same.Add(fi);
                }
                else
                {
                    fi.Order = order++;
                }
            }

            foreach (RecentFile fi in same)
            {
                _mostRecentFiles.Remove(fi);
            }

            this._mostRecentFiles.Sort();
        }

        public RecentFile[] MostRecentFiles
        {
            get
            {
                // Returns a new array of at most MaxFiles entries, so resizing it leaves the list
                // alone, though the RecentFile objects in it are shared.
                RecentFile[] files = new RecentFile[_mostRecentFiles.Count <= this.MaxFiles ? _mostRecentFiles.Count : this.MaxFiles];

                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = _mostRecentFiles[i];
                }

                return files;
            }
            // Used by XmlSerializer when loading. Null gives an empty list; otherwise the entries
            // are copied in the given order without sorting.
            set
            {
                if (value == null)
                {
                    _mostRecentFiles = new List<RecentFile>();
                }
                else
                {
                    _mostRecentFiles = new List<RecentFile>(value);
                }
            }
        }
    }

    public class TreeViewSettings
    {
        List<string> _expandedNodes;
        string _selectedPath;

        public TreeViewSettings()
        {

        }

        /// <summary>
        /// Records the FullPath of each expanded node and of the selected node. The recursion stops
        /// at collapsed nodes, so an expanded node below a collapsed parent is not recorded.
        /// </summary>
        public void Set(TreeView tv)
        {
            _expandedNodes = new List<string>();

            foreach (TreeNode tn in tv.Nodes)
            {
                GetExpandedNodes(tn, _expandedNodes);
            }

            TreeNode tnSel = tv.SelectedNode;

            if (tnSel == null)
            {
                _selectedPath = null;
            }
            else
            {
                _selectedPath = tnSel.FullPath;
            }
        }

        private void GetExpandedNodes(TreeNode node, List<string> al)
        {
            if (!node.IsExpanded)
            {
                return;
            }

            al.Add(node.FullPath);

            foreach (TreeNode child in node.Nodes)
            {
                GetExpandedNodes(child, al);
            }
        }

        /// <summary>
        /// Matches node text case-insensitively in the current culture and returns the first match,
        /// or null.
        /// </summary>
        private static TreeNode GetSubNode(TreeNodeCollection nodes, string text)
        {
            for (int j = 0; j < nodes.Count; j++)
            {
                if (string.Compare(nodes[j].Text, text, true, CultureInfo.CurrentCulture) == 0)
                {
                    return nodes[j];
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the path one segment at a time from the root, expanding each node on the way and
        /// then the last one. If a segment no longer exists, the walk stops and the nodes expanded
        /// so far stay expanded.
        /// </summary>
        private static void ExpandSubNode(TreeView tv, string path)
        {
            string[] paths = path.Split(tv.PathSeparator.ToCharArray());

            TreeNode tn = null;
            for (int i = 0; i < paths.Length; i++)
            {
                if (i == 0)
                {
                    tn = GetSubNode(tv.Nodes, paths[i]);
                }
                else
                {
                    tn.Expand();
                    tn = GetSubNode(tn.Nodes, paths[i]);
                }

                if (tn == null)
                {
                    return;
                }
            }

            tn.Expand();
        }

        /// <summary>
        /// Reapplies state saved by Set to a tree that may have been rebuilt. Nothing is expanded
        /// or selected if Set was never called. BeginUpdate and EndUpdate stop the tree from
        /// redrawing at each expansion.
        /// </summary>
        public void Get(TreeView tv)
        {
            tv.BeginUpdate();

            if (_expandedNodes != null)
            {
                foreach (string path in _expandedNodes)
                {
                    ExpandSubNode(tv, path);
                }
            }

            if (_selectedPath != null)
            {
                string[] paths = _selectedPath.Split(tv.PathSeparator.ToCharArray());

                TreeNode tn = null;
                // Same walk as ExpandSubNode, except that the final node is selected instead of
                // expanded. If any segment is missing, nothing is selected.
                for (int i = 0; i < paths.Length; i++)
                {
                    if (i == 0)
                    {
                        tn = GetSubNode(tv.Nodes, paths[i]);
                    }
                    else
                    {
                        tn.Expand();
                        tn = GetSubNode(tn.Nodes, paths[i]);
                    }

                    if (tn == null)
                    {
                        break;
                    }
                }

                if (tn != null)
                {
                    tv.SelectedNode = tn;
                }
            }

            tv.EndUpdate();
        }
    }
}
