using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Producers.CodeDom;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using IOPath = System.IO.Path;

namespace GalreTo.Modeler.Package.Design
{
	public class ProjectFolderBrowserForm : Form
	{
		private readonly IVsSolution _solution;
		private Size _initialSize;
		private Size _treeViewFoldersInitialSize;
		private Point _buttonOkInitialLocation;
		private Point _buttonCancelInitialLocation;
		private Point _buttonBrowseInitialLocation;
		private Size _textBoxTargetPathInitialSize;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.TreeView treeViewFolders;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxTargetPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectFolderBrowserForm));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.treeViewFolders = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxTargetPath = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(434, 285);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(353, 285);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.HideSelection = false;
			this.treeViewFolders.ImageIndex = 0;
			this.treeViewFolders.ImageList = this.imageList1;
			this.treeViewFolders.Location = new System.Drawing.Point(12, 57);
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.SelectedImageIndex = 0;
			this.treeViewFolders.Size = new System.Drawing.Size(497, 222);
			this.treeViewFolders.TabIndex = 3;
			this.treeViewFolders.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFolders_AfterCollapse);
			this.treeViewFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFolders_AfterSelect);
			this.treeViewFolders.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFolders_AfterExpand);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "VSFolder_closed.bmp");
			this.imageList1.Images.SetKeyName(1, "VSFolder_open.bmp");
			this.imageList1.Images.SetKeyName(2, "Control_FolderBrowserDialog.bmp");
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(74, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Physical Path:";
			// 
			// textBoxTargetPath
			// 
			this.textBoxTargetPath.Location = new System.Drawing.Point(85, 9);
			this.textBoxTargetPath.Name = "textBoxTargetPath";
			this.textBoxTargetPath.Size = new System.Drawing.Size(343, 20);
			this.textBoxTargetPath.TabIndex = 1;
			this.textBoxTargetPath.TextChanged += new System.EventHandler(this.textBoxTargetPath_TextChanged);
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(434, 7);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 2;
			this.buttonBrowse.Text = "&Browse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(167, 13);
			this.label2.TabIndex = 13;
			this.label2.Text = "Available Solution Project Folders:";
			// 
			// ProjectFolderBrowserForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(522, 320);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.textBoxTargetPath);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.treeViewFolders);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProjectFolderBrowserForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Browse for Path or Project Folder";
			this.Load += new System.EventHandler(this.ProjectFolderBrowserForm_Load);
			this.Resize += new System.EventHandler(this.ProjectFolderBrowserForm_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private readonly ToolTip _textBoxTargetPathToolTip = new System.Windows.Forms.ToolTip();

		public ProjectFolderBrowserForm(IVsSolution solution, FolderNameEditorOptions options)
		{
			if (solution == null)
				throw new ArgumentNullException("solution");

			_solution = solution;

			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			Icon = ImageLibrary.CodeFluentIcon;

			bool allowCodeFluentProject = (options & FolderNameEditorOptions.AllowCodeFluentProject) == FolderNameEditorOptions.AllowCodeFluentProject;

			if ((options & FolderNameEditorOptions.IncludeProjectOutputFolder) == FolderNameEditorOptions.IncludeProjectOutputFolder)
			{
				var projects = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(_solution));

				foreach (IVsHierarchy project in projects)
				{
					if (project == null)
						continue;

					var hierarchyNode = new VsHierarchyNode(project);

					if (hierarchyNode.IsCodeFluent && !allowCodeFluentProject)
						continue;

					var treeNode = hierarchyNode.AddPhysicalFoldersToTreeView(treeViewFolders, null, false);
					if (treeNode == null)
						continue;
					
					if (hierarchyNode.IsRoot)
					{
						var icon = hierarchyNode.Icon;
						try
						{
							if (icon != null)
							{
								treeViewFolders.ImageList.Images.Add(icon);
								treeNode.ImageIndex = treeViewFolders.ImageList.Images.Count - 1;
								treeNode.SelectedImageIndex = treeNode.ImageIndex;
							}
						}
						finally
						{
							if (icon != null)
							{
							    icon.Dispose();
							}
						}
					}

					treeNode.Expand();
				}
			}

			if ((options & FolderNameEditorOptions.IncludeCodeFluentTemplatePath) == FolderNameEditorOptions.IncludeCodeFluentTemplatePath)
			{
				if (Project.CodeFluentTemplatesPath != null)
				{
					TreeNode node = AddFolder(null, Project.CodeFluentTemplatesPath);
					node.Text = "CodeFluent Entities Templates";
					node.Tag = null;
					node.Expand();
				}
			}

			if ((options & FolderNameEditorOptions.AllowChangeValue) != FolderNameEditorOptions.AllowChangeValue)
			{
				buttonBrowse.Enabled = false;
			}
        }

		private TreeNode AddFolder(TreeNode parent, string path)
		{
			string text = IOPath.GetFileName(path);

			TreeNode parentNode;
			
			if (parent == null)
				parentNode = treeViewFolders.Nodes.Add(text);
			else
			    parentNode = parent.Nodes.Add(text);

			parentNode.ImageIndex = 0;
			parentNode.SelectedImageIndex = 1;
			parentNode.Tag = path;

			foreach (var subDirectory in System.IO.Directory.GetDirectories(path))
			{
				AddFolder(parentNode, subDirectory);
			}

			return parentNode;
		}

		private void ProjectFolderBrowserForm_Resize(object sender, EventArgs e)
		{
			if (_buttonOkInitialLocation.IsEmpty)
			{
				return;
			}

			var heightDelta = Size - _initialSize;

			treeViewFolders.Size = _treeViewFoldersInitialSize + heightDelta;
			buttonOK.Location = _buttonOkInitialLocation + heightDelta;
			buttonCancel.Location = _buttonCancelInitialLocation + heightDelta;
			buttonBrowse.Location = new Point(_buttonBrowseInitialLocation.X + heightDelta.Width, _buttonBrowseInitialLocation.Y);
			textBoxTargetPath.Size = new Size(_textBoxTargetPathInitialSize.Width + heightDelta.Width, _textBoxTargetPathInitialSize.Height);
		}

		private void ProjectFolderBrowserForm_Load(object sender, EventArgs e)
		{
			_initialSize = Size;
			MinimumSize = _initialSize;
			_treeViewFoldersInitialSize = treeViewFolders.Size;

			_buttonOkInitialLocation = buttonOK.Location;
			_buttonCancelInitialLocation = buttonCancel.Location;
			_buttonBrowseInitialLocation = buttonBrowse.Location;
			_textBoxTargetPathInitialSize = textBoxTargetPath.Size;
		}

		public string SelectedPath
		{
			get
			{
				return ConvertUtilities.Nullify(textBoxTargetPath.Text, true);
			}
			set
			{
				textBoxTargetPath.Text = value;
			}
		}

		public LanguageCode Language
		{
			get;
			private set;
		}

		private void UpdateControls()
		{
			buttonOK.Enabled = ConvertUtilities.Nullify(textBoxTargetPath.Text, true) != null;
			_textBoxTargetPathToolTip.SetToolTip(textBoxTargetPath, textBoxTargetPath.Text);
		}

		private void SelectNode(TreeNode treeNode)
		{
			if (treeNode == null)
				return;

			var hierarchyNode = treeNode.Tag as VsHierarchyNode;
			if (hierarchyNode != null)
			{
				Language = hierarchyNode.Language;
				if (hierarchyNode.Url.EndsWith("\\"))
				{
					textBoxTargetPath.Text = hierarchyNode.Url.Substring(0, hierarchyNode.Url.Length - 1);
				}
				else
				{
					textBoxTargetPath.Text = hierarchyNode.Url;
				}

				if (IOUtilities.FileExists(textBoxTargetPath.Text))
				{
					textBoxTargetPath.Text = System.IO.Path.GetDirectoryName(textBoxTargetPath.Text);
				}

				if (hierarchyNode.IsInCodeFluentProject && IOUtilities.PathIsEqual(textBoxTargetPath.Text, hierarchyNode.Root.ProjectDir))
				{
					textBoxTargetPath.Text = String.Empty;
				}
				else
				{
					UpdateControls();
				}

				return;
			}

			var path = treeNode.Tag as string;
			if (path != null)
			{
				textBoxTargetPath.Text = path;
				UpdateControls();

				return;
			}
		}
		
		private void treeViewFolders_AfterExpand(object sender, TreeViewEventArgs e)
		{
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
			var dlg = new FolderBrowserDialog();
			dlg.ShowNewFolderButton = true;
			if (!string.IsNullOrEmpty(SelectedPath))
			{
				dlg.SelectedPath = SelectedPath;
			}

			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				textBoxTargetPath.Text = dlg.SelectedPath;
			}
		}


		private void treeViewFolders_AfterSelect(object sender, TreeViewEventArgs e)
		{
			SelectNode(e.Node);
		}
	}
}
