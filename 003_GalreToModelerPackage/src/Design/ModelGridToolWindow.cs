/*
 * Hosts a ModelTreeViewList as the content of a tool window pane. Selecting a node sends a wrapped
 * form of the node's tag to the properties display. A go-to-XML request opens the node's source
 * file at its recorded line and column. ProjectNode must be assigned from outside before
 * navigation does anything, and the grid built in the constructor is what the pane exposes as its
 * window.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    [Guid("00000005-0003-0000-0000-000000c0def1")]
    public class ModelGridToolWindow : ToolWindowPane
    {
        private readonly ModelTreeViewList _grid;
        private readonly SelectionContainer _selection;

        /// <summary>
        /// The handlers are attached here, so they are in place before the pane first shows the
        /// grid.
        /// </summary>
        public ModelGridToolWindow()
            : base(null)
        {
            Caption = "Model Grid";
            BitmapResourceID = 301;
            BitmapIndex = 0;

            _selection = new SelectionContainer();

            _grid = new ModelTreeViewList();
            _grid.AfterSelect += OnGridAfterSelect;
            _grid.GoToXml += OnGridGoToXml;
        }

        private void OnGridGoToXml(object sender, TreeViewListNodeEventArgs e)
        {
            // Navigation needs the project's OLE site, so without an assigned ProjectNode the
            // request is ignored.
            if (this.ProjectNode == null)
            {
                return;
            }

            // Only tags that are a model Node carry a source location; any other tag ends the
            // handler.
            Node node = e.Node.Tag as Node;
            if (node == null)
            {
                return;
            }

            INodeInfo nodeInfo = node;
            // A negative line number marks a node without a position; for example, -1 skips
            // navigation even when FilePath is set.
            if (nodeInfo != null && nodeInfo.LineNumber >= 0)
            {
                // The editor opens only when the path is set and the file exists on disk;
                // otherwise nothing happens.
                if (nodeInfo.FilePath != null && IOUtilities.FileExists(nodeInfo.FilePath))
                {
                    VsUtilities.OpenStandardEditorAndNavigateToLineAndColumn(this.ProjectNode.OleSite, this.ProjectNode, nodeInfo.FilePath, nodeInfo.LineNumber, nodeInfo.LinePosition);
                }
            }
        }

        private void OnGridAfterSelect(object sender, TreeViewListNodeEventArgs e)
        {
            // Every selection is passed through Wrap with the grid's project, including one whose
            // tag is not a Node.
            VsUtilities.ShowProperties(this, _grid.Project, ModelFilteredTypeDescriptor.Wrap(e.Node.Tag));
        }

        public CfxProjectNode ProjectNode
        {
            get;
            set;
        }

        public ModelTreeViewList Grid
        {
            get
            {
                return _grid;
            }
        }

        /// <summary>
        /// Returning the grid makes it the window the pane hosts.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return _grid;
            }
        }
    }
}
