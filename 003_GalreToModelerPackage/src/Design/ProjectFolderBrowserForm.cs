/*
 * Lets the user choose a folder path by typing it, by opening the standard folder browser, or by
 * clicking a node in a tree of the solution's project folders and, if requested, a templates
 * folder. The constructor fills the tree according to the option flags. Selecting a node goes
 * through SelectNode, which writes a path into the text box, and the text box's change event keeps
 * the OK button and tooltip in step. Load records the designed layout, and Resize moves and
 * stretches controls by how much the form has grown since then. Callers read the result from
 * SelectedPath, and from Language when a project node was picked.
 */
namespace GalreTo.Modeler.Package.Design
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using GalreTo.Model.Code;
    using GalreTo.Model.Design;
    using GalreTo.Modeler.Package.Utilities;
    using GalreTo.Runtime.Utilities;
    using Microsoft.VisualStudio.Shell.Interop;

    public partial class ProjectFolderBrowserForm : Form
    {
        /// <summary>
        /// Used only in the constructor, to enumerate the solution's projects; a null value is
        /// rejected there.
        /// </summary>
        private readonly IVsSolution _solution;
        /// <summary>
        /// These layout fields stay empty until Load fills them; Resize uses the OK button's
        /// location to tell whether that has happened yet.
        /// </summary>
        private Size _initialSize;
        private Size _treeViewFoldersInitialSize;
        private Point _buttonOkInitialLocation;
        private Point _buttonCancelInitialLocation;
        private Point _buttonBrowseInitialLocation;
        private Size _textBoxTargetPathInitialSize;

        public ProjectFolderBrowserForm(IVsSolution solution, FolderNameEditorOptions options)
        {
            if (solution == null)
                throw new ArgumentNullException("solution");

            _solution = solution;

            this.InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;

            // With AllProjects set, projects reporting IsCodeFluent are listed too; without it
            // they are skipped.
            bool allProjects = (options & FolderNameEditorOptions.AllProjects) == FolderNameEditorOptions.AllProjects;

            if ((options & FolderNameEditorOptions.ShowFolders) == FolderNameEditorOptions.ShowFolders)
            {
                IEnumerable<IVsHierarchy> projects = VsUtilities.GetProjectsInSolution(this._solution);
                List<IVsHierarchy> projectList = new List<IVsHierarchy>(projects);

                foreach (IVsHierarchy project in projectList)
                {
                    if (project == null)
                        continue;

                    VsHierarchyNode prj = new VsHierarchyNode(project);
                    if (prj.IsCodeFluent && !allProjects)
                        continue;

                    // A null result means no node was added for this project, so it gets no custom
                    // icon and is not expanded.
                    TreeNode projectNode = prj.AddPhysicalFoldersToTreeView(this.treeViewFolders, null, false);
                    if (projectNode != null)
                    {
                        if (prj.IsRoot)
                        {
                            // A root project's icon is appended after the designer's images, and
                            // its new last index becomes both the normal and selected image. The
                            // expand and collapse handlers only swap indexes 0 and 1, so this icon
                            // is never replaced.
                            using (Icon icon = prj.Icon)
                            {
                                if (icon != null)
                                {
                                    treeViewFolders.ImageList.Images.Add(icon);
                                    projectNode.ImageIndex = treeViewFolders.ImageList.Images.Count - 1;
                                    projectNode.SelectedImageIndex = projectNode.ImageIndex;
                                }
                            }
                        }

                        projectNode.Expand();
                    }
                }
            }

            if ((options & FolderNameEditorOptions.ShowCodeFluentTemplatesFolder) == FolderNameEditorOptions.ShowCodeFluentTemplatesFolder)
            {
                if (Model.Project.CodeFluentTemplatesPath != null)
                {
                    // AddFolder walks the whole templates directory on disk. The root's label is
                    // then replaced, and its Tag cleared, so selecting that root leaves the text
                    // box unchanged.
                    TreeNode templates = this.AddFolder(null, Model.Project.CodeFluentTemplatesPath);
                    templates.Text = "CodeFluent Entities Templates";
                    templates.Tag = null;
                    templates.Expand();
                }
            }

            // Only the Browse button is disabled here; the text box itself still accepts typing.
            if ((options & FolderNameEditorOptions.PathEditable) != FolderNameEditorOptions.PathEditable)
            {
                this.buttonBrowse.Enabled = false;
            }
        }

        /// <summary>
        /// Adds one node per directory and recurses into every subdirectory. Each node's Tag holds
        /// the full path string, which SelectNode later copies into the text box. For example,
        /// "C:\Templates\Web" is shown as "Web". Image 0 is the closed folder and image 1 the open
        /// one. Directory.GetDirectories throws on a missing or unreadable directory, which stops
        /// the walk.
        /// </summary>
        private TreeNode AddFolder(TreeNode parent, string path)
        {
            string name = Path.GetFileName(path);

            TreeNode newNode;

            if (parent == null)
            {
                newNode = this.treeViewFolders.Nodes.Add(name);
            }
            else
            {
                newNode = parent.Nodes.Add(name);
            }

            newNode.ImageIndex = 0;
            newNode.SelectedImageIndex = 1;
            newNode.Tag = path;

            foreach (string subPath in Directory.GetDirectories(path))
            {
                AddFolder(newNode, subPath);
            }

            return newNode;
        }

        private void ProjectFolderBrowserForm_Resize(object sender, EventArgs e)
        {
            // Skips Resize events raised before Load has recorded the layout.
            if (_buttonOkInitialLocation.IsEmpty)
                return;

            // Example: if the form grows by 100 by 50 pixels, the tree grows by the same amount,
            // OK and Cancel move right 100 and down 50, Browse moves right 100 only, and the text
            // box widens by 100.
            Size delta = this.Size - _initialSize;

            this.treeViewFolders.Size = _treeViewFoldersInitialSize + delta;
            this.buttonOK.Location = _buttonOkInitialLocation + delta;
            this.buttonCancel.Location = _buttonCancelInitialLocation + delta;
            this.buttonBrowse.Location = new Point(_buttonBrowseInitialLocation.X + delta.Width, _buttonBrowseInitialLocation.Y);
            this.textBoxTargetPath.Size = new Size(_textBoxTargetPathInitialSize.Width + delta.Width, _textBoxTargetPathInitialSize.Height);
        }

        private void ProjectFolderBrowserForm_Load(object sender, EventArgs e)
        {
            _initialSize = this.Size;
            // Using the initial size as the minimum keeps the delta in Resize from going negative,
            // so controls never shrink below their designed size.
            this.MinimumSize = _initialSize;

            _treeViewFoldersInitialSize = this.treeViewFolders.Size;
            _buttonOkInitialLocation = this.buttonOK.Location;
            _buttonCancelInitialLocation = this.buttonCancel.Location;
            _buttonBrowseInitialLocation = this.buttonBrowse.Location;
            _textBoxTargetPathInitialSize = this.textBoxTargetPath.Size;
        }

        /// <summary>
        /// Setting this raises the text box's TextChanged event when the value changes, which
        /// refreshes the OK button.
        /// </summary>
        public string SelectedPath
        {
            get { return textBoxTargetPath.Text.Nullify(true); }
            set { textBoxTargetPath.Text = value; }
        }

        /// <summary>
        /// Set only when a project hierarchy node is selected. It keeps its last value after the
        /// user types a path or picks a plain folder node.
        /// </summary>
        public LanguageCode Language
        {
            get;
            private set;
        }

        private void UpdateControls()
        {
            buttonOK.Enabled = textBoxTargetPath.Text.Nullify(true) != null;
            // The tooltip shows the full text, for paths longer than the box can display.
            _textBoxTargetPathToolTip.SetToolTip(this.textBoxTargetPath, textBoxTargetPath.Text);
        }

        private void SelectNode(TreeNode treeNode)
        {
            if (treeNode == null)
                return;

            // Project nodes carry a VsHierarchyNode. A trailing backslash is trimmed, so
            // "C:\Src\App\" becomes "C:\Src\App". If the URL names a file, its folder is used
            // instead.
            VsHierarchyNode node = treeNode.Tag as VsHierarchyNode;
            if (node != null)
            {
                this.Language = node.Language;

                if (node.Url.EndsWith("\\"))
                {
                    this.textBoxTargetPath.Text = node.Url.Substring(0, node.Url.Length - 1);
                }
                else
                {
                    this.textBoxTargetPath.Text = node.Url;
                }

                if (IOUtilities.FileExists(this.textBoxTargetPath.Text))
                    this.textBoxTargetPath.Text = Path.GetDirectoryName(this.textBoxTargetPath.Text);

                // Selecting the root directory of a node in a CodeFluent project clears the path.
                // The text change still updates the OK button through TextChanged.
                if (node.IsInCodeFluentProject && IOUtilities.PathIsEqual(textBoxTargetPath.Text, node.Root.ProjectDir))
                {
                    textBoxTargetPath.Text = string.Empty;
                    return;
                }

                UpdateControls();

                return;
            }

            // Folder nodes from AddFolder carry a string path. Nodes with any other Tag, including
            // null, change nothing.
            string path = treeNode.Tag as string;
            if (path != null)
            {
                this.textBoxTargetPath.Text = path;
                UpdateControls();
                return;
            }
        }

        private void treeViewFolders_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only the plain folder image is swapped, so nodes showing a project icon keep it.
            if (e.Node.ImageIndex == 0)
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = e.Node.ImageIndex;
            }
        }

        private void treeViewFolders_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.ImageIndex == 1)
            {
                e.Node.ImageIndex = 0;
                e.Node.SelectedImageIndex = e.Node.ImageIndex;
            }
        }

        private void textBoxTargetPath_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;

            // Starts the browser at the current path, if there is one. Only an OK result replaces
            // the text.
            if (!string.IsNullOrEmpty(this.SelectedPath))
            {
                folderBrowserDialog.SelectedPath = this.SelectedPath;
            }

            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxTargetPath.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void treeViewFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.SelectNode(e.Node);
        }
    }
}
