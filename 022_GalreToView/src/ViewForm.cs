/*
 * Windows Forms explorer for model project files. It loads a file through a progress dialog and
 * shows the result as a tree of sections: business model, database objects, UI applications and
 * forms, producers, aspects, parts, references and surfaces. Reload is the single path that
 * rebuilds the tree. Open, recent files, drag-and-drop, refresh, the View toggles, F6 and the
 * first paint all reach it after setting _fileName and the option fields it reads. Selecting a
 * node fills the list view, property grid and text pane, or renders HTML into an embedded browser
 * for UI forms and control definitions. Main can instead export a model image from the command
 * line without ever showing the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using System.Xml.Schema;
using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.Persistence;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Utilities;
using GalreTo.Model.UI;
using GalreTo.Model.UI.ControlDefinitions;
using GalreTo.View.Properties;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model.Code;
using System.Drawing.Design;
using System.Reflection;
using System.ComponentModel.Design;

namespace GalreTo.View
{
    /// <summary>
    /// Summary description for ViewForm.
    /// </summary>
    public class ViewForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Base window caption with the build number appended. Reload and the thread-exception
        /// handler append to it or restore it, and every message box in the form uses it as its
        /// caption.
        /// </summary>
        internal static string title = "CodeFluent Entities Meta Model Explorer - B" + GalreToContext.GalreToBuildNumber;
        /// <summary>
        /// The one window created by Main, kept internal and static so it can be reached from
        /// elsewhere in the assembly.
        /// </summary>
        internal static ViewForm _main;
        private MenuItem menuFile;
        private MenuItem menuExit;
        private MainMenu mainMenu;
        private MenuItem menuOpen;
        private MenuItem menuSep1;
        private TreeView treeView;
        private Splitter splitter;
        private Splitter splitter1;
        private Panel panel1;
        private ListView listView;
        private ColumnHeader columnName;
        private ColumnHeader columnType;
        private ColumnHeader columnSize;
        private ColumnHeader columnNullable;
        private Splitter splitter2;
        private PropertyGrid propertyGrid;
        private Splitter splitter3;
        private TextBox textBox;
        private MenuItem menuView;
        private MenuItem menuRefresh;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Path that Reload loads. When it is null, Reload falls back to the first recent file.
        /// Open, recent-file clicks, drag-and-drop and the first paint set it, and RemoveFromMru
        /// clears it.
        /// </summary>
        private string _fileName;
        private MenuItem menuHelp;
        private MenuItem menuHelpAbout;
        private MenuItem menuViewGraph;
        private MenuItem menuItem2;
        private MenuItem menuRecentFiles;
        private MenuItem menuItem3;
        /// <summary>
        /// Receives the tree through Set while the tree still holds the old nodes, and through Get
        /// after every section has been rebuilt.
        /// </summary>
        private TreeViewSettings _treeViewSettings = new TreeViewSettings();
        /// <summary>
        /// Project on display, or null when nothing is loaded or after an unhandled thread
        /// exception. Most menu handlers and popups test it before acting.
        /// </summary>
        private GalreTo.Model.Project _project = null;
        private MenuItem menuItem1;
        private MenuItem menuViewFile;
        /// <summary>
        /// Loaded in the constructor and saved in Dispose. Its recent-file list is read and updated
        /// by Reload, RemoveFromMru and the File and View popups.
        /// </summary>
        internal Settings _settings;
        /// <summary>
        /// Lets ViewForm_Paint look for a command-line file on the first paint only.
        /// </summary>
        private bool _firstTime = true;
        private MenuItem menuTools;
        private MenuItem menuClearTemplateCache;
        private MenuItem menuOpenTemplateCache;
        private MenuItem menuItem4;
        private MenuItem menuFullNames;
        private MenuItem menuFullNamesWithTypes;
        private MenuItem menuShortNames;
        private MenuItem menuModelFileNotepad2;
        private MenuItem menuProduceTextLog;
        private MenuItem menuItem5;
        private MenuItem menuShowNamespaces;
        private MenuItem menuShowCollections;
        private ImageList imageList1;
        /// <summary>
        /// True while the text pane is open for a procedure or view, so moving between such nodes
        /// keeps the current splitter position instead of resetting it.
        /// </summary>
        private bool _splitterOn;
        /// <summary>
        /// Control definition most recently drawn in the browser. It is taken from the selected
        /// node's tag and reset to null when a procedure or view is selected.
        /// </summary>
        private GalreTo.Model.UI.ControlDefinition _control;
        private MenuItem menuDisableProducers;
        private MenuItem menuItem7;
        private MenuItem menuDisableImports;
        private MenuItem menuSave;
        private MenuItem menuItem8;
        private MenuItem menuIconCache;
        private MenuItem menuItem9;
        private MenuItem menuExtractSchemaToVS;
        private MenuItem menuShowCFQL;
        private MenuItem menuExtractSchemaToVS9;
        private MenuItem menuReSave;
        private WebBrowser _browser;
        private MenuItem menuGraphviz;
        private MenuItem menuSaveMerged;
        private MenuItem OpenWithoutGeneration;
        /// <summary>
        /// True when Shift and Ctrl were both held while the window was created. It makes the
        /// open-without-inference, in-memory model and save commands visible.
        /// </summary>
        private bool _debugMode;
        /// <summary>
        /// Text pane height to use for procedures and views. A negative value means half of the
        /// tree's height is used instead.
        /// </summary>
        private int _splitPosition = -1;
        private MenuItem menuItem6;
        private MenuItem menuItemDatabaseExplorer;
        private MenuItem menuItem11;
        private MenuItem menuExtractSchemaToVS10;
        private MenuItem menuItem12;
        private MenuItem menuItemOpenContainingFolder;
        private MenuItem menuViewPendingModel;
        private MenuItem menuExtractSchemaToVS11;
        private MenuItem menuItem14;
        private MenuItem menuViewInferredModel;
        /// <summary>
        /// When true, GetLoadOptions adds DisableInference. F6 and the open-without-inference
        /// command set it; the plain open and refresh commands clear it. Recent files,
        /// drag-and-drop and the View toggles reuse whatever value it already holds.
        /// </summary>
        private bool _disableInference;

        public ViewForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            Icon = ImageLibrary.CodeFluentIcon;
            treeView.ImageList = ImageLibrary.Images;
            Icon = Resources.CodeFluent64;
            // Sizing the top-docked splitter to the tree's full height gives the panel above it
            // all the space, so the text pane starts collapsed. treeView_AfterSelect opens the
            // pane only for procedures and views.
            splitter3.SplitPosition = treeView.Height;
            _settings = Settings.Load(this);
            // Sampled once, so the debug commands depend on the keys held at startup, not on keys
            // pressed later.
            _debugMode = (ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control);
            OpenWithoutGeneration.Visible = _debugMode;
            menuViewPendingModel.Visible = _debugMode;

			// The browser shares panel1 with the list view and is brought to the front so that,
			// once docked to fill, it covers the list. treeView_AfterSelect switches which of the
			// two is visible.
			_browser = new WebBrowser();
            panel1.Controls.Add(_browser);
            _browser.Visible = false;
            _browser.BringToFront();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Settings are written whenever Dispose runs, before components are released, so the
            // recent-file list persists across sessions.
            if (_settings != null)
            {
                _settings.Save();
            }
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewForm));
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.OpenWithoutGeneration = new System.Windows.Forms.MenuItem();
            this.menuItemOpenContainingFolder = new System.Windows.Forms.MenuItem();
            this.menuSave = new System.Windows.Forms.MenuItem();
            this.menuReSave = new System.Windows.Forms.MenuItem();
            this.menuSaveMerged = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuProduceTextLog = new System.Windows.Forms.MenuItem();
            this.menuItemDatabaseExplorer = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuRecentFiles = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuSep1 = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.menuView = new System.Windows.Forms.MenuItem();
            this.menuShortNames = new System.Windows.Forms.MenuItem();
            this.menuFullNames = new System.Windows.Forms.MenuItem();
            this.menuFullNamesWithTypes = new System.Windows.Forms.MenuItem();
            this.menuShowNamespaces = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuShowCollections = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuDisableProducers = new System.Windows.Forms.MenuItem();
            this.menuDisableImports = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuRefresh = new System.Windows.Forms.MenuItem();
            this.menuTools = new System.Windows.Forms.MenuItem();
            this.menuOpenTemplateCache = new System.Windows.Forms.MenuItem();
            this.menuClearTemplateCache = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuIconCache = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuExtractSchemaToVS = new System.Windows.Forms.MenuItem();
            this.menuExtractSchemaToVS9 = new System.Windows.Forms.MenuItem();
            this.menuExtractSchemaToVS10 = new System.Windows.Forms.MenuItem();
            this.menuExtractSchemaToVS11 = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuShowCFQL = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuViewGraph = new System.Windows.Forms.MenuItem();
            this.menuViewFile = new System.Windows.Forms.MenuItem();
            this.menuModelFileNotepad2 = new System.Windows.Forms.MenuItem();
            this.menuGraphviz = new System.Windows.Forms.MenuItem();
            this.menuViewPendingModel = new System.Windows.Forms.MenuItem();
            this.menuViewInferredModel = new System.Windows.Forms.MenuItem();
            this.menuHelp = new System.Windows.Forms.MenuItem();
            this.menuHelpAbout = new System.Windows.Forms.MenuItem();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splitter = new System.Windows.Forms.Splitter();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.listView = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnType = new System.Windows.Forms.ColumnHeader();
            this.columnSize = new System.Windows.Forms.ColumnHeader();
            this.columnNullable = new System.Windows.Forms.ColumnHeader();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this.textBox = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuView,
            this.menuTools,
            this.menuHelp});
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuOpen,
            this.OpenWithoutGeneration,
            this.menuItemOpenContainingFolder,
            this.menuSave,
            this.menuReSave,
            this.menuSaveMerged,
            this.menuItem11,
            this.menuProduceTextLog,
            this.menuItemDatabaseExplorer,
            this.menuItem3,
            this.menuRecentFiles,
            this.menuSep1,
            this.menuExit});
            this.menuFile.Text = "&File";
            this.menuFile.Popup += new System.EventHandler(this.menuFile_Popup);
            // 
            // menuOpen
            // 
            this.menuOpen.Index = 0;
            this.menuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuOpen.Text = "&Open Model File...";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // OpenWithoutGeneration
            // 
            this.OpenWithoutGeneration.Index = 1;
            this.OpenWithoutGeneration.Text = "&Open Model File Without Inference...";
            this.OpenWithoutGeneration.Visible = false;
            this.OpenWithoutGeneration.Click += new System.EventHandler(this.OpenWithoutGeneration_Click);
            // 
            // menuItemOpenContainingFolder
            // 
            this.menuItemOpenContainingFolder.Index = 2;
            this.menuItemOpenContainingFolder.Text = "&Open Containing Folder...";
            this.menuItemOpenContainingFolder.Click += new System.EventHandler(this.menuItemOpenContainingFolder_Click);
            // 
            // menuSave
            // 
            this.menuSave.Index = 3;
            this.menuSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuSave.Text = "&Save Model File...";
            this.menuSave.Visible = false;
            this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
            // 
            // menuReSave
            // 
            this.menuReSave.Index = 4;
            this.menuReSave.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftM;
            this.menuReSave.Text = "Save Modified &Model File...";
            this.menuReSave.Visible = false;
            this.menuReSave.Click += new System.EventHandler(this.menuReSave_Click);
            // 
            // menuSaveMerged
            // 
            this.menuSaveMerged.Index = 5;
            this.menuSaveMerged.Text = "Save Merged Model File...";
            this.menuSaveMerged.Visible = false;
            this.menuSaveMerged.Click += new System.EventHandler(this.menuSaveMerged_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 6;
            this.menuItem11.Text = "-";
            // 
            // menuProduceTextLog
            // 
            this.menuProduceTextLog.Index = 7;
            this.menuProduceTextLog.Text = "&Produce...";
            this.menuProduceTextLog.Click += new System.EventHandler(this.menuProduceTextLog_Click);
            // 
            // menuItemDatabaseExplorer
            // 
            this.menuItemDatabaseExplorer.Index = 8;
            this.menuItemDatabaseExplorer.Text = "&Database Explorer...";
            this.menuItemDatabaseExplorer.Click += new System.EventHandler(this.menuItemDatabaseExplorer_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 9;
            this.menuItem3.Text = "-";
            // 
            // menuRecentFiles
            // 
            this.menuRecentFiles.Index = 10;
            this.menuRecentFiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1});
            this.menuRecentFiles.Text = "&Recent Files";
            this.menuRecentFiles.Popup += new System.EventHandler(this.menuRecentFiles_Popup);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "zzz";
            // 
            // menuSep1
            // 
            this.menuSep1.Index = 11;
            this.menuSep1.Text = "-";
            // 
            // menuExit
            // 
            this.menuExit.Index = 12;
            this.menuExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuView
            // 
            this.menuView.Index = 1;
            this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuShortNames,
            this.menuFullNames,
            this.menuFullNamesWithTypes,
            this.menuShowNamespaces,
            this.menuItem5,
            this.menuShowCollections,
            this.menuItem2,
            this.menuDisableProducers,
            this.menuDisableImports,
            this.menuItem7,
            this.menuRefresh});
            this.menuView.Text = "&View";
            this.menuView.Popup += new System.EventHandler(this.menuView_Popup);
            // 
            // menuShortNames
            // 
            this.menuShortNames.Index = 0;
            this.menuShortNames.Text = "Show Short Names";
            this.menuShortNames.Click += new System.EventHandler(this.menuShortNames_Click);
            // 
            // menuFullNames
            // 
            this.menuFullNames.Checked = true;
            this.menuFullNames.Index = 1;
            this.menuFullNames.Text = "Show Full Names";
            this.menuFullNames.Click += new System.EventHandler(this.menuFullNames_Click);
            // 
            // menuFullNamesWithTypes
            // 
            this.menuFullNamesWithTypes.Index = 2;
            this.menuFullNamesWithTypes.Text = "Show Full Names With Types";
            this.menuFullNamesWithTypes.Click += new System.EventHandler(this.menuFullNamesWithTypes_Click);
            // 
            // menuShowNamespaces
            // 
            this.menuShowNamespaces.Index = 3;
            this.menuShowNamespaces.Text = "Show Model Namespaces";
            this.menuShowNamespaces.Click += new System.EventHandler(this.menuShowNamespaces_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 4;
            this.menuItem5.Text = "-";
            // 
            // menuShowCollections
            // 
            this.menuShowCollections.Index = 5;
            this.menuShowCollections.Text = "Show Model Collections";
            this.menuShowCollections.Visible = false;
            this.menuShowCollections.Click += new System.EventHandler(this.menuShowCollections_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 6;
            this.menuItem2.Text = "-";
            this.menuItem2.Visible = false;
            // 
            // menuDisableProducers
            // 
            this.menuDisableProducers.Index = 7;
            this.menuDisableProducers.Text = "Disable Producers";
            this.menuDisableProducers.Click += new System.EventHandler(this.menuDisableProducers_Click);
            // 
            // menuDisableImports
            // 
            this.menuDisableImports.Index = 8;
            this.menuDisableImports.Text = "Disable Imports";
            this.menuDisableImports.Click += new System.EventHandler(this.menuDisableImports_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 9;
            this.menuItem7.Text = "-";
            // 
            // menuRefresh
            // 
            this.menuRefresh.Index = 10;
            this.menuRefresh.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.menuRefresh.Text = "&Refresh";
            this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            // 
            // menuTools
            // 
            this.menuTools.Index = 2;
            this.menuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuOpenTemplateCache,
            this.menuClearTemplateCache,
            this.menuItem8,
            this.menuIconCache,
            this.menuItem6,
            this.menuItem12,
            this.menuItem9,
            this.menuExtractSchemaToVS,
            this.menuExtractSchemaToVS9,
            this.menuExtractSchemaToVS10,
            this.menuExtractSchemaToVS11,
            this.menuItem14,
            this.menuShowCFQL,
            this.menuItem4,
            this.menuViewGraph,
            this.menuViewFile,
            this.menuModelFileNotepad2,
            this.menuGraphviz,
            this.menuViewPendingModel,
            this.menuViewInferredModel});
            this.menuTools.Text = "&Tools";
            this.menuTools.Popup += new System.EventHandler(this.menuTools_Popup);
            // 
            // menuOpenTemplateCache
            // 
            this.menuOpenTemplateCache.Index = 0;
            this.menuOpenTemplateCache.Text = "&Open default templates cache";
            this.menuOpenTemplateCache.Click += new System.EventHandler(this.menuOpenTemplateCache_Click);
            // 
            // menuClearTemplateCache
            // 
            this.menuClearTemplateCache.Index = 1;
            this.menuClearTemplateCache.Text = "&Clear default templates cache";
            this.menuClearTemplateCache.Click += new System.EventHandler(this.menuClearTemplateCache_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 2;
            this.menuItem8.Text = "-";
            // 
            // menuIconCache
            // 
            this.menuIconCache.Index = 3;
            this.menuIconCache.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.menuIconCache.Text = "&Icon Cache Tools";
            this.menuIconCache.Click += new System.EventHandler(this.menuIconCache_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 4;
            this.menuItem6.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
            this.menuItem6.Text = "&Database Generic Explorer";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 5;
            this.menuItem12.Text = "Visual Studio Model Converter";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 6;
            this.menuItem9.Text = "-";
            // 
            // menuExtractSchemaToVS
            // 
            this.menuExtractSchemaToVS.Index = 7;
            this.menuExtractSchemaToVS.Text = "&Extract CodeFluent Entities Schema to Visual Studio 2005";
            this.menuExtractSchemaToVS.Click += new System.EventHandler(this.menuExtractSchemaToVS_Click);
            // 
            // menuExtractSchemaToVS9
            // 
            this.menuExtractSchemaToVS9.Index = 8;
            this.menuExtractSchemaToVS9.Text = "Ex&tract CodeFluent Entities Schema to Visual Studio 2008";
            this.menuExtractSchemaToVS9.Click += new System.EventHandler(this.menuExtractSchemaToVS9_Click);
            // 
            // menuExtractSchemaToVS10
            // 
            this.menuExtractSchemaToVS10.Index = 9;
            this.menuExtractSchemaToVS10.Text = "Ext&ract CodeFluent Entities Schema to Visual Studio 2010";
            this.menuExtractSchemaToVS10.Click += new System.EventHandler(this.menuExtractSchemaToVS10_Click);
            // 
            // menuExtractSchemaToVS11
            // 
            this.menuExtractSchemaToVS11.Index = 10;
            this.menuExtractSchemaToVS11.Text = "Extr&act CodeFluent Entities Schema to Visual Studio 2012";
            this.menuExtractSchemaToVS11.Click += new System.EventHandler(this.menuExtractSchemaToVS11_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 11;
            this.menuItem14.Text = "-";
            // 
            // menuShowCFQL
            // 
            this.menuShowCFQL.Index = 12;
            this.menuShowCFQL.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
            this.menuShowCFQL.Text = "&Show CFQL grammar";
            this.menuShowCFQL.Click += new System.EventHandler(this.menuShowCFQL_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 13;
            this.menuItem4.Text = "-";
            // 
            // menuViewGraph
            // 
            this.menuViewGraph.Enabled = false;
            this.menuViewGraph.Index = 14;
            this.menuViewGraph.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
            this.menuViewGraph.Text = "&Model Graph...";
            this.menuViewGraph.Click += new System.EventHandler(this.menuViewGraph_Click);
            // 
            // menuViewFile
            // 
            this.menuViewFile.Enabled = false;
            this.menuViewFile.Index = 15;
            this.menuViewFile.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.menuViewFile.Text = "Model &File As Xml...";
            this.menuViewFile.Visible = false;
            this.menuViewFile.Click += new System.EventHandler(this.menuViewFile_Click);
            // 
            // menuModelFileNotepad2
            // 
            this.menuModelFileNotepad2.Enabled = false;
            this.menuModelFileNotepad2.Index = 16;
            this.menuModelFileNotepad2.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuModelFileNotepad2.Text = "Model File As Text...";
            this.menuModelFileNotepad2.Visible = false;
            this.menuModelFileNotepad2.Click += new System.EventHandler(this.menuModelFileNotepad2_Click);
            // 
            // menuGraphviz
            // 
            this.menuGraphviz.Enabled = false;
            this.menuGraphviz.Index = 17;
            this.menuGraphviz.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuGraphviz.Text = "Model Graph using GraphViz...";
            this.menuGraphviz.Visible = false;
            this.menuGraphviz.Click += new System.EventHandler(this.menuGraphviz_Click);
            // 
            // menuViewPendingModel
            // 
            this.menuViewPendingModel.Index = 18;
            this.menuViewPendingModel.Text = "View In-Memory Model...";
            this.menuViewPendingModel.Visible = false;
            this.menuViewPendingModel.Click += new System.EventHandler(this.menuViewPendingModel_Click);
            // 
            // menuViewInferredModel
            // 
            this.menuViewInferredModel.Index = 19;
            this.menuViewInferredModel.Text = "View Inferred Model...";
            this.menuViewInferredModel.Visible = false;
            this.menuViewInferredModel.Click += new System.EventHandler(this.menuViewInferredModel_Click);
            // 
            // menuHelp
            // 
            this.menuHelp.Index = 3;
            this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpAbout});
            this.menuHelp.Text = "&Help";
            // 
            // menuHelpAbout
            // 
            this.menuHelpAbout.Index = 0;
            this.menuHelpAbout.Text = "&About CodeFluent Entities Meta Model Explorer...";
            this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeView.FullRowSelect = true;
            this.treeView.HideSelection = false;
            this.treeView.HotTracking = true;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList1;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(280, 689);
            this.treeView.TabIndex = 0;
            this.treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "");
            this.imageList1.Images.SetKeyName(4, "VSProject_database.bmp");
            this.imageList1.Images.SetKeyName(5, "Webcontrol_Sqldatasrc.bmp");
            this.imageList1.Images.SetKeyName(6, "Webcontrol_Sitemapdatasrc.bmp");
            this.imageList1.Images.SetKeyName(7, "Webcontrol_Objectdatasrc.bmp");
            this.imageList1.Images.SetKeyName(8, "Webcontrol_Datasetdatasrc.bmp");
            this.imageList1.Images.SetKeyName(9, "Control_Form.bmp");
            this.imageList1.Images.SetKeyName(10, "Control_WebBrowser.bmp");
            this.imageList1.Images.SetKeyName(11, "VSProject_asa.bmp");
            this.imageList1.Images.SetKeyName(12, "VSProject_css.bmp");
            this.imageList1.Images.SetKeyName(13, "genericInternet.bmp");
            this.imageList1.Images.SetKeyName(14, "Webcontrol_Webpartzone.bmp");
            this.imageList1.Images.SetKeyName(15, "window.bmp");
            this.imageList1.Images.SetKeyName(16, "Control_TabControl.bmp");
            this.imageList1.Images.SetKeyName(17, "VSObject_Namespace.bmp");
            this.imageList1.Images.SetKeyName(18, "VSProject_schema.bmp");
            this.imageList1.Images.SetKeyName(19, "VSObject_DialogID.bmp");
            this.imageList1.Images.SetKeyName(20, "VSObject_Constant.bmp");
            this.imageList1.Images.SetKeyName(21, "VSObject_union.bmp");
            this.imageList1.Images.SetKeyName(22, "DataSet_TableView.bmp");
            this.imageList1.Images.SetKeyName(23, "appwindow_database_16.bmp");
            this.imageList1.Images.SetKeyName(24, "VSObject_Class_Shortcut.bmp");
            this.imageList1.Images.SetKeyName(25, "VSObject_Structure.bmp");
            this.imageList1.Images.SetKeyName(26, "Control_ActiveDocumentHost.bmp");
            this.imageList1.Images.SetKeyName(27, "pattern.bmp");
            this.imageList1.Images.SetKeyName(28, "VSProject_database2.bmp");
            this.imageList1.Images.SetKeyName(29, "Webcontrol_Sqldatasrc2.bmp");
            this.imageList1.Images.SetKeyName(30, "VSProject_reference.bmp");
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(280, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(3, 689);
            this.splitter.TabIndex = 1;
            this.splitter.TabStop = false;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(283, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(853, 3);
            this.splitter1.TabIndex = 3;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.propertyGrid);
            this.panel1.Controls.Add(this.splitter2);
            this.panel1.Controls.Add(this.listView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(283, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(853, 341);
            this.panel1.TabIndex = 5;
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid.Location = new System.Drawing.Point(523, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(330, 341);
            this.propertyGrid.TabIndex = 6;
            // 
            // splitter2
            // 
            this.splitter2.Location = new System.Drawing.Point(520, 0);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(3, 341);
            this.splitter2.TabIndex = 5;
            this.splitter2.TabStop = false;
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnType,
            this.columnSize,
            this.columnNullable});
            this.listView.Dock = System.Windows.Forms.DockStyle.Left;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(520, 341);
            this.listView.TabIndex = 3;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // columnName
            // 
            this.columnName.Text = "Name";
            this.columnName.Width = 121;
            // 
            // columnType
            // 
            this.columnType.Text = "Type";
            this.columnType.Width = 298;
            // 
            // columnSize
            // 
            this.columnSize.Text = "Size";
            this.columnSize.Width = 47;
            // 
            // columnNullable
            // 
            this.columnNullable.Text = "Nullable";
            this.columnNullable.Width = 50;
            // 
            // splitter3
            // 
            this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter3.Location = new System.Drawing.Point(283, 344);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(853, 3);
            this.splitter3.TabIndex = 6;
            this.splitter3.TabStop = false;
            // 
            // textBox
            // 
            this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox.Location = new System.Drawing.Point(283, 347);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox.Size = new System.Drawing.Size(853, 342);
            this.textBox.TabIndex = 7;
            // 
            // ViewForm
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1136, 689);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.splitter3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.treeView);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "ViewForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CodeFluent Entities Meta Model Explorer";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewForm_Paint);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ViewForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ViewForm_DragEnter);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Windows Forms, its common dialogs and the COM-based web browser control all require a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // The image-export check runs before any window or visual style is set up; when it
            // reports that it handled the run, the process ends without a UI.
            if (HandleSaveModelImage())
            {
                return;
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            _main = new ViewForm();
            // The global handler is attached only when no debugger is present, so under a debugger
            // unhandled UI exceptions break normally instead of reaching ShowError.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                System.Windows.Forms.Application.ThreadException += _main.Application_ThreadException;
            }
            System.Windows.Forms.Application.Run(_main);
		}
        
        /// <summary>
        /// Returns false, and the window starts normally, when either argument is null after
        /// Nullify or the model file does not exist. Otherwise it returns true even if loading or
        /// saving threw; in that case the failure goes only to the trace. Example: an existing
        /// model path as the first argument plus an imgPath argument writes the image and exits.
        /// </summary>
        private static bool HandleSaveModelImage()
        {
            string filePath = CommandLineUtilities.GetArgument(0, (string)null).Nullify(true);
            string imgPath = CommandLineUtilities.GetArgument<string>("imgPath", (string)null).Nullify(true);

            if (filePath == null || imgPath == null)
            {
                return false;
            }

            try
            {
                if (!IOUtilities.FileExists(filePath))
                {
                    return false;
                }
                Project project = new Project();
                // Loads with producers and inference disabled, together with extra option bits
                // passed as a raw value.
                project.Load(filePath, ProjectLoadOptions.DisableProducers | ProjectLoadOptions.DisableInference | (ProjectLoadOptions)0x1A0);
                SaveModelImage(project, imgPath);
            }
            catch (Exception exp)
            {
                TraceRangeCollection.Current.Trace(GalreTo.Runtime.Diagnostics.TraceLevel.Error, "Error trying to save model '" + filePath + "' image to file '" + imgPath + "': " + exp);
            }

            return true;
        }

        // Its own method: its body names the WPF surface, which Mono cannot compile, so the window
        // start (through HandleSaveModelImage) never has to.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SaveModelImage(Project project, string imgPath)
        {
            ModelerSurface.SaveAsImage(project, imgPath);
        }

        /// <summary>
        /// Shows the detail dialog. The whole application exits if the user cancels it, and it also
        /// exits for either license exception type whichever button is pressed.
        /// </summary>
        internal void ShowError(Exception e)
        {
            // An empty clip rectangle lifts any cursor confinement, so the user can reach the
            // dialog.
            Cursor.Clip = Rectangle.Empty;
            Error error = new Error();
            error.Text = "An error was detected";
            error.textBoxMessage.Text = e.Message;
            error.textBoxDetails.Text = e.ToString();
            if (error.ShowDialog() == DialogResult.Cancel || (e is GalreToLicenseException) || (e is LicenseException))
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Clearing the project first makes every popup and handler that tests _project treat
            // the model as unloaded after the error. The caption then drops the file name.
            _project = null;
            ShowError(e.Exception);
            Text = title;
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            // A plain open always resets the inference switch, so a model opened earlier with F6
            // does not keep that mode.
            _disableInference = false;
            Open();
        }

        /// <summary>
        /// Shows the file picker. Cancelling leaves _fileName and the loaded model untouched. On OK
        /// the path is recorded, and holding Shift at that moment hands the file to OpenNotepad
        /// instead of loading it.
        /// </summary>
        private void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.CheckFileExists = true;
            dialog.Filter = PackageFilePathEditor.PackageFilter;
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _fileName = dialog.FileName;
            if ((ModifierKeys & Keys.Shift) != 0)
            {
                OpenNotepad(dialog.FileName);
                return;
            }
            Reload();
        }

        /// <summary>
        /// Builds load flags from the View menu: one naming mode from the three mutually exclusive
        /// items (short names map to None), plus the disable flags. Example: short names checked,
        /// producers disabled and F6 pressed gives DisableProducers | DisableInference.
        /// </summary>
        private ProjectLoadOptions GetLoadOptions()
        {
            ProjectLoadOptions options;
            if (menuFullNames.Checked)
            {
                options = ProjectLoadOptions.ShowFullNames;
            }
            else if (menuFullNamesWithTypes.Checked)
            {
                options = ProjectLoadOptions.ShowFullNamesWithTypes;
            }
            else
            {
                options = ProjectLoadOptions.None;
            }

            if (menuDisableProducers.Checked)
            {
                options |= ProjectLoadOptions.DisableProducers;
            }
            if (menuDisableImports.Checked)
            {
                options |= ProjectLoadOptions.DisableImports;
            }
            if (_disableInference)
            {
                options |= ProjectLoadOptions.DisableInference;
            }
            return options;
        }

        /// <summary>
        /// Reload treats a match as a silent stop: no dialog appears and the tree stays empty. A
        /// real ThreadAbortException counts, and so does a FileLoadException whose message contains
        /// that fixed digit string.
        /// </summary>
        private static bool IsThreadAbortException(Exception e)
        {
            if (e is System.Threading.ThreadAbortException)
            {
                return true;
            }
            if (e is FileLoadException && e.Message != null && e.Message.IndexOf("80131519") >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the current path from the recent list and clears _fileName. A later Reload with
        /// no new path then uses whatever entry is first in the list.
        /// </summary>
        private void RemoveFromMru(bool showMessage)
        {
            if (showMessage)
            {
                MessageBox.Show(this, "File '" + _fileName + "' does not exists or is invalid. Removing from list of recent files.", title);
            }

            _settings.RemoveRecentFile(_fileName);
            _fileName = null;
        }

        /// <summary>
        /// Rebuilds the whole UI from _fileName. It resolves the path, clears every pane, loads the
        /// project through the progress dialog, then adds the top-level sections in a fixed order.
        /// The error paths close the tree update themselves before returning, and the finally block
        /// also ends the update.
        /// </summary>
        private void Reload()
        {
            if (_fileName == null)
            {
                if (_settings.MostRecentFiles.Length == 0)
                {
                    return;
                }
                // With no explicit path, the first recent file is reloaded; this is what the View
                // menu's Reload last command relies on.
                _fileName = _settings.MostRecentFiles[0].FilePath;
            }

            // A missing file is dropped from the recent list with a message before any pane is
            // cleared, so the current display survives.
            if (!IOUtilities.FileExists(_fileName))
            {
                RemoveFromMru(true);
                return;
            }

            textBox.Text = null;
            listView.Items.Clear();
            treeView.BeginUpdate();
            try
            {
                // The tree settings object sees the old nodes before they are cleared.
                _treeViewSettings.Set(treeView);
                treeView.Nodes.Clear();
                propertyGrid.SelectedObject = null;

                if (_settings != null)
                {
                    // The file becomes the most recent entry before loading, so a failed load
                    // still leaves it at the top unless the not-found code below removes it.
                    _settings.AddRecentFile(_fileName);
                }

                Text = title + " - " + _fileName;

                Progress p = new Progress();
                _project = new Project();
                Exception exception;
                TimeSpan elapsed;
                // The progress dialog performs the load and reports failure through the out
                // parameter instead of throwing. elapsed is shown in the caption on success.
                _project = p.ShowLoadingProjectDialog(this, _fileName, GetLoadOptions(), out exception, out elapsed);
                if (exception != null)
                {
                    if (IsThreadAbortException(exception))
                    {
                        treeView.EndUpdate();
                        return;
                    }

                    // The numeric code is parsed from the exception message. Only the not-found
                    // code drops the entry silently; the error dialog is shown in every case.
                    int code = GalreToRuntimeException.GetCode(exception.Message);
                    if (code == 156) // file does not exists
                    {
                        RemoveFromMru(false);
                    }
                    ShowError(exception);
                    Text = title;
                    treeView.EndUpdate();
                    return;
                }

                if (_project == null)
                {
                    treeView.EndUpdate();
                    return;
                }

                // The caption lists the path, default namespace and load time, for example "… -
                // model.cfx - Sales - 00:00:01.2345678", with a suffix when inference was off.
                this.Text = title + " - " + _fileName + " - " + _project.DefaultNamespace + " - " + elapsed;
                if (_disableInference)
                {
                    this.Text += " (No Inference)";
                }
                TreeNode modelNode = treeView.Nodes.Add("Business Model Layer");
                modelNode.ImageIndex = 89;
                modelNode.SelectedImageIndex = modelNode.ImageIndex;
                // Node tags carry the model objects, and treeView_AfterSelect dispatches on their
                // runtime type.
                modelNode.Tag = _project;

                TreeNode node;
                foreach (Entity entity in _project.Entities)
                {

                    // With namespaces hidden this returns the model node itself, so entities and
                    // enumerations sit directly under it.
                    node = AddNode(modelNode, entity.Namespace);

                    TreeNode entityNode = node.Nodes.Add(entity.Name);
                    entityNode.ImageIndex = ImageLibrary.GetImageIndex(entity);
                    entityNode.SelectedImageIndex = entityNode.ImageIndex;
                    // Non-persistent entities get a distinct background so they stand apart from
                    // stored ones.
                    if (!entity.IsPersistent)
                    {
                        entityNode.BackColor = Color.FromArgb(0, 0xF0, 0xF0, 0xF0);
                    }
                    entityNode.Tag = entity;
                }

                foreach (Enumeration enumeration in _project.Enumerations)
                {
                    node = AddNode(modelNode, enumeration.Namespace);

                    TreeNode enumerationNode = node.Nodes.Add(enumeration.Name);
                    enumerationNode.ImageIndex = ImageLibrary.GetImageIndex(enumeration);
                    enumerationNode.SelectedImageIndex = enumerationNode.ImageIndex;
                    enumerationNode.Tag = enumeration;
                }

                TreeNode persistenceNode = treeView.Nodes.Add("Platform-Independent Database Layer");
                persistenceNode.ImageIndex = 47;
                persistenceNode.SelectedImageIndex = persistenceNode.ImageIndex;
                persistenceNode.Tag = _project.Database;
                {
					TreeNode n2 = persistenceNode.Nodes.Add("Tables");
					n2.ImageIndex = 94;
					n2.SelectedImageIndex = n2.ImageIndex;

					foreach (Table table in _project.Database.Tables)
					{
						TreeNode tableNode;
						// A table with a schema is labelled "Name (Schema)", for example "Orders
						// (dbo)"; without one only the name is shown.
						if ((table.Schema == null))
						{
							tableNode = n2.Nodes.Add(table.Name);
						}
						else
						{
							tableNode = n2.Nodes.Add((table.Name + (" (" + (table.Schema + ")"))));
						}
						tableNode.ImageIndex = ImageLibrary.GetImageIndex(table);
						tableNode.SelectedImageIndex = tableNode.ImageIndex;
						tableNode.Tag = table;
                    }
                    {
                        TreeNode n3 = persistenceNode.Nodes.Add("Views");
                        n3.ImageIndex = 105;
                        n3.SelectedImageIndex = n3.ImageIndex;
                      
                        foreach (GalreTo.Model.Persistence.View table in _project.Database.Views)
                        {
                            TreeNode tableNode;
                            if ((table.Schema == null))
                            {
                                tableNode = n3.Nodes.Add(table.Name);
                            }
                            else
                            {
                                tableNode = n3.Nodes.Add((table.Name + (" (" + (table.Schema + ")"))));
                            }
                            tableNode.ImageIndex = ImageLibrary.GetImageIndex(table);
                            tableNode.SelectedImageIndex = tableNode.ImageIndex;
                            tableNode.Tag = table;
                        }
                    }
                    {
						TreeNode n4 = persistenceNode.Nodes.Add("Procedures");
						n4.ImageIndex = 93;
						n4.SelectedImageIndex = n4.ImageIndex;

						foreach (Procedure procedure in _project.Database.Procedures)
						{
							// The schema comes from the procedure's package, not the procedure
							// itself.
							string schema = procedure.Package.Schema;
							string text;
							if ((schema == null))
							{
								text = procedure.Name;
							}
							else
							{
								text = (procedure.Name + (" (" + (schema + ")")));
							}
							TreeNode procedureNode = n4.Nodes.Add(text);
							procedureNode.Tag = procedure;
							// When the body declares a language, that language in upper case
							// prefixes the label, for example "SQL: LoadAll (dbo)" for a language
							// of "sql".
							if (((procedure.MethodBody != null) && !GalreTo.Model.Code.Body.IsUnspecifiedLanguage(procedure.MethodBody.Language)))
							{
								procedureNode.Text = (procedure.MethodBody.Language.ToUpperInvariant() + (": " + text));
							}

							procedureNode.ImageIndex = ImageLibrary.GetImageIndex(procedure);
							procedureNode.SelectedImageIndex = procedureNode.ImageIndex;
						}
                    }
                }

                TreeNode uiNode = treeView.Nodes.Add("Platform-Independent UI Layer - Applications");
                uiNode.ImageIndex = 35;
                uiNode.SelectedImageIndex = uiNode.ImageIndex;

                foreach (GalreTo.Model.UI.Application app in _project.Applications)
                {
                    TreeNode appNode = uiNode.Nodes.Add(app.Name);
                    appNode.ImageIndex = ImageLibrary.GetImageIndex(app);
                    appNode.SelectedImageIndex = appNode.ImageIndex;
                    appNode.Tag = app;

                    TreeNode styleSheetsNode = appNode.Nodes.Add("Style Sheets");
                    styleSheetsNode.ImageIndex = 27;
                    styleSheetsNode.SelectedImageIndex = styleSheetsNode.ImageIndex;
                    foreach (GalreTo.Model.UI.Stylesheet stylesheet in app.Stylesheets)
                    {
                        TreeNode stylesheetNode = styleSheetsNode.Nodes.Add(stylesheet.Name);
                        stylesheetNode.ImageIndex = ImageLibrary.GetImageIndex(stylesheet);
                        stylesheetNode.SelectedImageIndex = stylesheetNode.ImageIndex;
                        stylesheetNode.Tag = stylesheet;
                    }

                    TreeNode culturesNode = appNode.Nodes.Add("Cultures");
                    culturesNode.ImageIndex = 100;
                    culturesNode.SelectedImageIndex = culturesNode.ImageIndex;
                    foreach (GalreTo.Model.UI.Culture culture in app.Cultures)
                    {
                        TreeNode cultureNode = culturesNode.Nodes.Add(culture.Name);
                        cultureNode.ImageIndex = ImageLibrary.GetImageIndex(culture);
                        cultureNode.SelectedImageIndex = cultureNode.ImageIndex;
                        cultureNode.Tag = culture;
                    }

                    TreeNode definitionsNode = appNode.Nodes.Add("Control Definitions");
                    definitionsNode.ImageIndex = 101;
                    definitionsNode.SelectedImageIndex = definitionsNode.ImageIndex;

                    TreeNode windowsNode = appNode.Nodes.Add("Windows");
                    windowsNode.ImageIndex = 115;
                    windowsNode.SelectedImageIndex = windowsNode.ImageIndex;

                    // Sorts the application's own list in place, so the model's order changes as
                    // well as the tree's.
                    app.ControlDefinitions.Sort();
                    foreach (GalreTo.Model.UI.ControlDefinition controlDefinition in app.ControlDefinitions)
                    {
                        // Windows are filed under Windows by their title; every other definition
                        // goes under Control Definitions by its name.
                        Window window = controlDefinition as Window;
                        if (window != null)
                        {
                            TreeNode windowNode = windowsNode.Nodes.Add(window.Title);
                            windowNode.ImageIndex = ImageLibrary.GetImageIndex(controlDefinition);
                            windowNode.SelectedImageIndex = windowNode.ImageIndex;
                            windowNode.Tag = window;
                        }
                        else
                        {
                            TreeNode definitionNode = definitionsNode.Nodes.Add(controlDefinition.Name);
                            definitionNode.ImageIndex = ImageLibrary.GetImageIndex(controlDefinition);
                            definitionNode.SelectedImageIndex = definitionNode.ImageIndex;
                            definitionNode.Tag = controlDefinition;
                        }
                    }
                }

                TreeNode uiFormsNode = treeView.Nodes.Add("Platform-Independent UI Layer - Forms");
                uiFormsNode.ImageIndex = 99;
                uiFormsNode.SelectedImageIndex = uiFormsNode.ImageIndex;

                // Forms are listed flat as "Entity / Form", "Entity / Method / Form" or "Entity /
                // View / Form". Method forms are shaded grey and view forms coral.
                foreach (Entity entity in _project.Entities)
                {
                    if (entity.Forms.Count == 0)
                    {
                        continue;
                    }

                    foreach (GalreTo.Model.UI.Form form in entity.Forms)
                    {
                        TreeNode formNode = uiFormsNode.Nodes.Add(entity.Name + " / " + form.Name);
                        formNode.ImageIndex = ImageLibrary.GetImageIndex(form);
                        formNode.SelectedImageIndex = formNode.ImageIndex;
                        formNode.Tag = form;
                    }

                    foreach (Method method in entity.Methods)
                    {
                        foreach (GalreTo.Model.UI.Form form in method.Forms)
                        {
                            TreeNode formNode = uiFormsNode.Nodes.Add(entity.Name + " / " + method.Name + " / " + form.Name);
                            formNode.ImageIndex = ImageLibrary.GetImageIndex(form);
                            formNode.SelectedImageIndex = formNode.ImageIndex;
                            formNode.Tag = form;
                            formNode.BackColor = Color.LightGray;
                        }
                    }

                    foreach (GalreTo.Model.View view in entity.Views)
                    {
                        foreach (GalreTo.Model.UI.Form form in view.Forms)
                        {
                            TreeNode formNode = uiFormsNode.Nodes.Add(entity.Name + " / " + view.Name + " / " + form.Name);
                            formNode.ImageIndex = ImageLibrary.GetImageIndex(form);
                            formNode.SelectedImageIndex = formNode.ImageIndex;
                            formNode.Tag = form;
                            formNode.BackColor = Color.LightCoral;
                        }
                    }
                }

                // The Producers section is left out entirely when producers were disabled for this
                // load.
                if (!menuDisableProducers.Checked)
                {
                    {
                        TreeNode producersNode = treeView.Nodes.Add("Producers");
                        producersNode.ImageIndex = 86;
                        producersNode.SelectedImageIndex = producersNode.ImageIndex;

                        foreach (Producer producer in _project.Producers)
                        {
                            TreeNode producerNode = producersNode.Nodes.Add(producer.TypeName);
                            producerNode.ImageIndex = ImageLibrary.GetImageIndex(producer);
                            producerNode.SelectedImageIndex = producerNode.ImageIndex;
                            producerNode.Tag = producer;
                        }
                    }
                }

                {
                    TreeNode patternsNode = treeView.Nodes.Add("Aspects");
                    patternsNode.ImageIndex = 90;
                    patternsNode.SelectedImageIndex = patternsNode.ImageIndex;

                    foreach (Pattern pattern in _project.Patterns)
                    {
                        TreeNode patternNode = patternsNode.Nodes.Add(pattern.DisplayName);
                        patternNode.ImageIndex = ImageLibrary.GetImageIndex(pattern);
                        patternNode.SelectedImageIndex = patternNode.ImageIndex;
                        patternNode.Tag = pattern;
                    }

                    TreeNode projectNode = treeView.Nodes.Add("Parts");
                    projectNode.ImageIndex = 88;
                    projectNode.SelectedImageIndex = projectNode.ImageIndex;
                    projectNode.Tag = _project.Package;


                    // Only ProjectPart entries appear; other part kinds in the package are
                    // skipped.
                    foreach (Part part in _project.Package.Parts)
                    {
                        ProjectPart projectPart = part as ProjectPart;
                        if (projectPart == null)
                        {
                            continue;
                        }

                        TreeNode partNode = projectNode.Nodes.Add(projectPart.RelativePath);
                        partNode.ImageIndex = ImageLibrary.GetImageIndex(projectPart);
                        partNode.SelectedImageIndex = partNode.ImageIndex;
                        partNode.Tag = projectPart;
                    }
                }

                {
                    TreeNode referencesNode = treeView.Nodes.Add("References");
                    referencesNode.ImageIndex = 3;
                    referencesNode.SelectedImageIndex = referencesNode.ImageIndex;

                    foreach (Reference reference in _project.References)
                    {
                        TreeNode referenceNode = referencesNode.Nodes.Add(reference.Name);
                        referenceNode.ImageIndex = ImageLibrary.GetImageIndex(reference);
                        referenceNode.SelectedImageIndex = referenceNode.ImageIndex;
                        referenceNode.Tag = reference;
                    }
                }

                {
                    TreeNode surfacesNode = treeView.Nodes.Add("Surfaces");
                    surfacesNode.ImageIndex = 87;
                    surfacesNode.SelectedImageIndex = surfacesNode.ImageIndex;

                    foreach (Surface surface in _project.Surfaces)
                    {
                        TreeNode surfaceNode = surfacesNode.Nodes.Add(surface.DisplayName);
                        surfaceNode.ImageIndex = ImageLibrary.GetImageIndex(surface);
                        surfaceNode.SelectedImageIndex = surfaceNode.ImageIndex;
                        surfaceNode.Tag = surface;
                    }
                }  
                // Called only after every section exists, so the settings object can work against
                // the complete new tree.
                _treeViewSettings.Get(treeView);
            }
            finally
            {
                treeView.EndUpdate();
            }
            // Runs after EndUpdate, because scrolling a node into view needs the tree to be
            // drawing again.
            if (treeView.SelectedNode != null)
            {
                treeView.SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Orders package nodes for the list shown when a part is selected. Nulls sort first, then
        /// nodes are ordered by the text of their NodeType, and nodes of the same type by their
        /// outer XML.
        /// </summary>
        private class NodeComparer : IComparer<Node>
        {
            #region IComparer<Node> Members

            public int Compare(Node x, Node y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                if (x.NodeType == y.NodeType)
                {
                    if (x.Element != null && y.Element != null)
                    {
                        // string.CompareTo is culture-sensitive, so the order of the XML text
                        // follows the current culture's rules, not ordinal character codes.
                        return x.Element.OuterXml.CompareTo(y.Element.OuterXml);
                    }

                    return -1;
                }

                // Comparing the enum's name text orders types alphabetically, not by their
                // underlying values.
                return x.NodeType.ToString().CompareTo(y.NodeType.ToString());
            }

            #endregion
        }

        /// <summary>
        /// Returns the parent under which a type node should go. Example: with default namespace
        /// "Acme.Sales", "Acme.Sales.Orders.Archive" becomes "Orders.Archive" and yields Orders
        /// &gt; Archive, while "Acme.Sales" itself becomes empty and yields the model node.
        /// </summary>
        private TreeNode AddNode(TreeNode modelNode, string ns)
        {
            if (!menuShowNamespaces.Checked)
            {
                return modelNode;
            }

            if (ns.StartsWith(_project.DefaultNamespace))
            {
                ns = ns.Substring(_project.DefaultNamespace.Length);
            }
            // Removes the dot left after the default prefix, so the first segment is not empty.
            if (ns.StartsWith("."))
            {
                ns = ns.Substring(1);
            }
            return AddNode(modelNode, modelNode, ns);
        }


        /// <summary>
        /// Consumes one dot-separated segment per call, reusing a child whose text equals the
        /// segment or creating a namespace node, then recurses on the rest. An empty remainder
        /// returns the model node unchanged.
        /// </summary>
        private TreeNode AddNode(TreeNode modelNode, TreeNode currentNode, string nsRest)
        {
            if (nsRest == null || nsRest.Length == 0)
            {
                return modelNode;
            }

            string name;
            int index = nsRest.IndexOf('.');
            if (index < 0)
            {
                name = nsRest;
                nsRest = null;
            }
            else
            {
                name = nsRest.Substring(0, index);
                nsRest = nsRest.Substring(index + 1);
            }
            TreeNode n = null;
            // A linear scan over the current children by exact text keeps one folder per segment,
            // even when many types share a namespace.
            foreach (TreeNode c in currentNode.Nodes)
            {
                if (c.Text == name)
                {
                    n = c;
                    break;
                }
            }
            if (n == null)
            {
                n = currentNode.Nodes.Add(name);
                n.ImageIndex = 64;
                n.SelectedImageIndex = n.ImageIndex;
            }
            if (nsRest != null && nsRest.Length > 0)
            {
                return AddNode(modelNode, n, nsRest);
            }
            return n;
        }

        /// <summary>
        /// Selection router. Every node first puts its tag in the property grid. Procedures and
        /// views then fill the list and open the text pane, control definitions and forms switch to
        /// the browser, and other known types fill the list. Each branch returns, so the order of
        /// the type checks decides which branch applies.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            listView.Items.Clear();
            propertyGrid.SelectedObject = e.Node.Tag;

            Procedure procedure = e.Node.Tag as Procedure;
            if (procedure != null)
            {
                _control = null;
                _browser.Visible = false;
                listView.Visible = true;
                foreach (GalreTo.Model.Persistence.Parameter p in procedure.Parameters)
                {
                    // Parameters are listed with an "@" prefix. A parameter bound to a primary-key
                    // column is highlighted yellow.
                    ListViewItem item = listView.Items.Add("@" + p.Name);
                    item.Tag = p;
                    if (p.Column != null && p.Column.IsPrimaryKey)
                    {
                        item.BackColor = Color.Yellow;
                    }
                    item.SubItems.Add(p.DbType.ToString());
                    // A size of int.MaxValue is shown as an empty cell instead of the number.
                    if (p.Size == int.MaxValue)
                    {
                        item.SubItems.Add(string.Empty);
                    }
                    else
                    {
                        item.SubItems.Add(p.Size.ToString(CultureInfo.CurrentCulture));
                    }
                    item.SubItems.Add(p.IsNullable.ToString(CultureInfo.CurrentCulture));
                }

                textBox.Text = procedure.Body.GetDisplayName(0);
                // The pane is sized only when it is not already open. With _splitPosition negative
                // it takes half the tree's height, for example 344 for a tree 689 pixels high.
                if (!_splitterOn)
                {
                    if (_splitPosition < 0)
                    {
                        splitter3.SplitPosition = treeView.Height / 2;
                    }
                    else
                    {
                        splitter3.SplitPosition = _splitPosition;
                    }
                    _splitterOn = true;
                }
                return;
            }

            GalreTo.Model.Persistence.View view = e.Node.Tag as GalreTo.Model.Persistence.View;
            if (view != null)
            {
                _control = null;
                _browser.Visible = false;
                listView.Visible = true;
                foreach (GalreTo.Model.Persistence.Column column in view.Columns)
                {
                    ListViewItem item = listView.Items.Add(column.DisplayName);
                    item.Tag = column;
                    item.SubItems.Add(column.DbType.ToString());
                    if (column.Size == int.MaxValue)
                    {
                        item.SubItems.Add(string.Empty);
                    }
                    else
                    {
                        item.SubItems.Add(column.Size.ToString(CultureInfo.CurrentCulture));
                    }
                }

                // Passing null asks for a statement that does not depend on a language. When there
                // is none, each language's statement is listed under a "Statement for language"
                // heading.
                ProcedureStatement s = view.GetBodyStatement(null);
                if (s != null)
                {
                    textBox.Text = s.GetDisplayName(0);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, ProcedureStatement> m in view.BodyStatementsPairs)
                    {
                        sb.Append("Statement for language '");
                        sb.Append(m.Key);
                        sb.AppendLine("' :");
                        sb.AppendLine(m.Value.GetDisplayName(0));
                    }
                    textBox.Text = sb.ToString();
                }
                if (!_splitterOn)
                {
                    if (_splitPosition < 0)
                    {
                        splitter3.SplitPosition = treeView.Height / 2;
                    }
                    else
                    {
                        splitter3.SplitPosition = _splitPosition;
                    }
                    _splitterOn = true;
                }
                return;
            }
            // Every remaining node type collapses the text pane back to the tree's height and
            // clears the flag, so the next procedure or view reopens it.
            textBox.Text = string.Empty;
            splitter3.SplitPosition = treeView.Height;
            _splitterOn = false;

            _control = e.Node.Tag as GalreTo.Model.UI.ControlDefinition;
            if (_control != null)
            {
                _browser.Dock = DockStyle.Fill;
                _browser.Visible = true;
                listView.Visible = false;

                // Control definitions and forms are rendered as HTML in the browser instead of the
                // list.
                Draw(_control);
                return;
            }

            GalreTo.Model.UI.Form form = e.Node.Tag as GalreTo.Model.UI.Form;
            if (form != null)
            {
                _browser.Dock = DockStyle.Fill;
                _browser.Visible = true;
                listView.Visible = false;

                Draw(form);
                return;
            }

            _browser.Visible = false;
            listView.Visible = true;


            Entity entity = e.Node.Tag as Entity;
            if (entity != null)
            {
                textBox.Text = null;
                foreach (Property p in entity.Properties)
                {
                    ListViewItem item = listView.Items.Add(p.Name);
                    item.Tag = p;
                    // Colour legend: orange for a key that is itself an entity, yellow for other
                    // keys, light steel blue for related entity or set properties, sea green for
                    // enumerations and light blue for lightweight entity types. The first matching
                    // test wins.
                    if (p.IsKey)
                    {
                        if (p.IsEntity)
                        {
                            item.BackColor = Color.Orange;
                        }
                        else
                        {
                            item.BackColor = Color.Yellow;
                        }
                    }
                    else if (p.IsEntity && p.ProjectRelation != null)
                    {
                        item.BackColor = Color.LightSteelBlue;
                    }
                    else if (p.IsSet && p.ProjectRelation != null)
                    {
                        item.BackColor = Color.LightSteelBlue;
                    }
                    else if (p.IsEnumeration)
                    {
                        item.BackColor = Color.LightSeaGreen;
                    }
                    else if (p.ProjectEntity != null && p.ProjectEntity.IsLightWeight)
                    {
                        item.BackColor = Color.LightBlue;
                    }
                    // The Type column joins three type views as "<clr type>/DbType.<db
                    // type>/UIType.<ui type>", with "?" appended when the model marks the property
                    // nullable.
                    string name = p.ClrFullTypeName + "/DbType." + p.DbType + "/UIType." + p.UIType;
                    if (p.IsModelNullable)
                    {
                        name += "?";
                    }
                    item.SubItems.Add(name);
                    if (p.MaxLength == int.MaxValue)
                    {
                        item.SubItems.Add(string.Empty);
                    }
                    else
                    {
                        item.SubItems.Add(p.MaxLength.ToString(CultureInfo.CurrentCulture));
                    }
                    item.SubItems.Add(p.IsNullable.ToString());
                }
                return;
            }

            GalreTo.Model.Set set = e.Node.Tag as GalreTo.Model.Set;
            if (set != null)
            {
                propertyGrid.SelectedObject = set;
                return;
            }

            Enumeration enumeration = e.Node.Tag as Enumeration;
            if (enumeration != null)
            {
                propertyGrid.SelectedObject = enumeration;
                foreach (EnumerationValue value in enumeration.Values)
                {
                    ListViewItem item = listView.Items.Add(value.Name);
                    item.Tag = value;
                    // The enumeration's default value is highlighted. The third column shows the
                    // typed value when one exists.
                    if (value == enumeration.DefaultEnumerationValue)
                    {
                        item.BackColor = Color.Yellow;
                    }
                    item.SubItems.Add(value.ClrFullTypeName);
                    if (value.TypedValue != null)
                    {
                        item.SubItems.Add(value.TypedValue.ToString());
                    }
                }
                return;
            }

            Producer producer = e.Node.Tag as Producer;
            if (producer != null)
            {
                try
                {
                    // Creating or initializing the producer instance can throw. In that case the
                    // grid falls back to the producer's model entry.
                    IProducer p = producer.Instance;
                    if (p != null)
                    {
                        p.Initialize(_project, producer);
                        propertyGrid.SelectedObject = p;
                    }
                }
                catch
                {
                    propertyGrid.SelectedObject = producer;
                }
            }

            Table t = e.Node.Tag as Table;
            if (t != null)
            {
                textBox.Text = null;
                foreach (GalreTo.Model.Persistence.Column c in t.Columns)
                {
                    ListViewItem item = listView.Items.Add(c.Name);
                    item.Tag = c;
                    // The colours are assigned in sequence, so later rules win: a column that is
                    // both a foreign key and a primary key ends up yellow, and a system column
                    // stays grey unless it is a key.
                    foreach (GalreTo.Model.Persistence.Constraint cs in t.ForeignKeys)
                    {
                        foreach (GalreTo.Model.Persistence.Column xc in cs.Columns)
                        {
                            if (c == xc)
                            {
                                item.BackColor = Color.LightSteelBlue;
                            }
                        }
                    }
                    if ((c.Property != null && c.Property.IsMetaData) || c.IsSystem)
                    {
                        item.BackColor = Color.LightGray;
                    }
                    if (c.IsPrimaryKey)
                    {
                        item.BackColor = Color.Yellow;
                    }
                    item.SubItems.Add(c.DbType.ToString());
                    if (c.Size == int.MaxValue)
                    {
                        item.SubItems.Add(string.Empty);
                    }
                    else
                    {
                        item.SubItems.Add(c.Size.ToString(CultureInfo.CurrentCulture));
                    }
                    item.SubItems.Add(c.IsNullable.ToString(CultureInfo.CurrentCulture));
                }
                return;
            }

            ProjectPart pp = e.Node.Tag as ProjectPart;
            if (pp != null)
            {
                propertyGrid.SelectedObject = pp;
                // The nodes are copied before sorting, so the part's own collection keeps its
                // order.
                List<Node> nodes = new List<Node>(pp.Nodes);
                nodes.Sort(new NodeComparer());
                foreach (Node node in nodes)
                {
                    ListViewItem item = listView.Items.Add(node.NodeType.ToString());
                    item.Tag = node;
                    item.SubItems.Add(node.Element.OuterXml);
                }
            }
        }


        /// <summary>
        /// Opens the page shared by both Draw entry points: a charset meta matching the project's
        /// output encoding, CSS that keeps tooltip divs hidden and absolutely placed, and the hover
        /// scripts. It leaves body open for DrawFooter to close.
        /// </summary>
        private void DrawHeader(StringBuilder sb)
        {
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + _project.OutputEncoding.WebName + "\">");
            sb.Append("<style>");
            sb.Append(" body {margin:3px;padding:3px;font-family:trebuchet ms;font-size: 12px;}");
            sb.Append(" table {width:100%;}");
            sb.Append(" td {font-family:trebuchet ms;font-size: 12px;}");
            sb.Append(" .xstooltip {visibility:hidden;position:absolute;top:0;left:0;z-index:2;font:normal 8pt sans-serif;padding:3px;border:solid 1px;background-color:yellow;}");
            sb.Append("</style>");
            sb.Append("</head>");


            sb.Append("<script>");
            // Sums offsetLeft up the offsetParent chain to turn an element's position into page
            // coordinates; the Y version does the same for offsetTop.
            sb.Append(@"function xstooltip_findPosX(obj) {
  var curleft = 0;
  if (obj.offsetParent) 
  {
    while (obj.offsetParent) 
        {
            curleft += obj.offsetLeft
            obj = obj.offsetParent;
        }
    }
    else if (obj.x)
        curleft += obj.x;
    return curleft;}");
            sb.Append(Environment.NewLine);
            sb.Append(@"function xstooltip_findPosY(obj) {
    var curtop = 0;
    if (obj.offsetParent) 
    {
        while (obj.offsetParent) 
        {
            curtop += obj.offsetTop
            obj = obj.offsetParent;
        }
    }
    else if (obj.y)
        curtop += obj.y;
    return curtop;}");
            sb.Append(Environment.NewLine);
            // Places a tooltip only the first time, while its top and left are still unset, then
            // just shows it again. X is clamped inside the anchor: with an anchor 100 wide and a
            // tooltip 120 wide, posX 20 becomes -20 and then 0.
            sb.Append(@"function xstooltip_show(tooltipId, parentId, posX, posY) {
    it = document.getElementById(tooltipId);
    if ((it.style.top == '' || it.style.top == 0) 
        && (it.style.left == '' || it.style.left == 0))
    {
        it.style.width = it.offsetWidth + 'px';
        it.style.height = it.offsetHeight + 'px';
        img = document.getElementById(parentId); 
        if (posX + it.offsetWidth > img.offsetWidth) posX = img.offsetWidth - it.offsetWidth;
        if (posX < 0 ) posX = 0; 
        x = xstooltip_findPosX(img) + posX;
        y = xstooltip_findPosY(img) + posY;
        it.style.top = y + 'px';
        it.style.left = x + 'px';
    }
    it.style.visibility = 'visible';}");
            sb.Append(Environment.NewLine);
            sb.Append("function xstooltip_hide(id){ it = document.getElementById(id); it.style.visibility = 'hidden'; }</script>");
            sb.Append(Environment.NewLine);
            sb.Append("<body>");

        }

        /// <summary>
        /// Closes the document and hands it to the browser as a stream.
        /// </summary>
        private void DrawFooter(StringBuilder sb)
        {
            sb.Append("</body></html>");
            // The bytes use the same encoding that DrawHeader declared in the meta tag, so the
            // browser decodes them correctly.
            _browser.DocumentStream = new MemoryStream(_project.OutputEncoding.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// Renders a UI form as nested tables: one bordered table per tab, one yellow cell per
        /// column, and one light blue row per field with its renderers.
        /// </summary>
        private void Draw(GalreTo.Model.UI.Form form)
        {
            if (_project == null)
            {
                return;
            }

            StringBuilder res = new StringBuilder();
            DrawHeader(res);
            // The header names the form's owner. Entity is checked first, then View; otherwise the
            // form is assumed to belong to a method.
            if (form.Entity != null)
            {
                res.Append("Form '" + form.Name + "' for Entity '" + form.Entity.ClrFullTypeName + "' (size " + form.WidthPercentage + "% x " + form.HeightPercentage + "%)<br><br>");
            }
            else if (form.View != null)
            {
                res.Append("Form '" + form.Name + "' for View '" + form.View.Entity.ClrFullTypeName + "." + form.View.Name + "' (size " + form.WidthPercentage + "% x " + form.HeightPercentage + "%)<br><br>");
            }
            else
            {
                res.Append("Form '" + form.Name + "' for Method '" + form.Method.Entity.ClrFullTypeName + "." + form.Method.Name + "' (size " + form.WidthPercentage + "% x " + form.HeightPercentage + "%)<br><br>");
            }
            foreach (Tab tab in form.Tabs)
            {
                // The tab title cell spans every column, for example colspan=3 for a tab with
                // three columns.
                res.Append("<table border=1 bordercolor=black><tr><td colspan=" + tab.Columns.Count + ">");
                res.Append("Tab '" + tab.Name + "' (SortOrder:" + tab.SortOrder + ")</td></tr><tr>");

                foreach (GalreTo.Model.UI.Column column in tab.Columns)
                {
                    res.Append("<td bgcolor=yellow>");
                    res.Append("Column " + column.ModelIndex);
                    res.Append("<table border=1 bordercolor=black>");

                    foreach (Field field in column.Fields)
                    {
                        res.Append("<tr><td bgcolor=lightblue>" + field.SortOrder + ": ");
                        // Fields with a typed object show its UI type; fields without one are
                        // labelled static.
                        if (field.TypedObject != null)
                        {
                            res.Append(field.TypedObject.UIType + " Field '" + field.Name + "'");
                        }
                        else
                        {
                            res.Append("Static Field '" + field.Name + "'");

                        }
                        foreach (GalreTo.Model.UI.Renderer renderer in field.Renderers)
                        {
                            res.Append("<br/>&nbsp;&nbsp;Renderer:");
                            res.Append(renderer.Name);
                            res.Append(" type:");
                            res.Append(renderer.RendererType);
                            res.Append(" descriptor:<b>");
                            // The renderer descriptor is XML-escaped before it goes into the page.
                            res.Append(ConvertUtilities.EscapeXml(renderer.Descriptor));
                            res.Append("</b>");
                        }
                        res.Append("</td></tr>");
                    }

                    res.Append("</table>");
                    res.Append("</td>");
                }

                res.Append("</tr></table><br>");
            }
            DrawFooter(res);
        }

        /// <summary>
        /// Renders a control definition: a hover tooltip div, a heading span wired to it, then each
        /// child control through the recursive Draw.
        /// </summary>
        private void Draw(GalreTo.Model.UI.ControlDefinition controlDefinition)
        {
            StringBuilder sb = new StringBuilder();
            DrawHeader(sb);

            DrawTooltip(sb, controlDefinition);
            sb.Append("<span");
            // The "N" format gives the GUID as 32 hex digits with no hyphens. That string becomes
            // the tooltip div's id and, with "p_" in front, the span's id, and the scripts look
            // both up by those ids.
            DrawTooltipReference(sb, controlDefinition.PermanentModelId.ToString("N"));
            sb.Append(">");

            Window window = controlDefinition as Window;
            if (window != null)
            {
                sb.Append("<b>Window:</b> '");
                sb.Append(window.Title);
                sb.Append("'");
                foreach (string attribute in window.ControlDefinitionAttributes)
                {
                    // The title attribute is already shown as the window's heading, so it is
                    // skipped here using a case-insensitive match.
                    if (String.Compare(attribute, "title", true, CultureInfo.CurrentCulture) == 0)
                    {
                        continue;
                    }
                    sb.Append(" ");
                    sb.Append(attribute);
                    sb.Append("=\"<i>");
                    sb.Append(window.ControlDefinitionAttributes[attribute]);
                    sb.Append("</i>\"");
                }
                sb.Append("<br>");
            }
            else
            {
                sb.Append(controlDefinition.Name);
            }

            sb.Append("<br></span>");

            foreach (GalreTo.Model.UI.Control c in controlDefinition.Controls)
            {
                Draw(sb, c);
            }
            DrawFooter(sb);
        }

        /// <summary>
        /// Writes one line describing the model node behind a definition. Entity, Enumeration and
        /// Method are tested before the general display-name interface, so those three get their
        /// specific wording.
        /// </summary>
        private void DrawTooltip(StringBuilder sb, Node node)
        {
            if (node is Entity)
            {
                sb.Append("<b>Definition Node: Entity</b> ");
                sb.Append(((Entity)node).ClrFullTypeName);
                return;
            }
            if (node is Enumeration)
            {
                sb.Append("<b>Definition Node: Enumeration</b> ");
                sb.Append(((Enumeration)node).ClrFullTypeName);
                return;
            }
            if (node is Method)
            {
                sb.Append("<b>Definition Node: Method</b> ");
                sb.Append(((Method)node).DisplayName);
                return;
            }
            if (node is IDisplayNamedObject)
            {
                sb.Append("<b>Definition Node:</b> '");
                sb.Append(((IDisplayNamedObject)node).DisplayName);
                sb.Append("' (");
                sb.Append(node);
                sb.Append(")");
                return;
            }
            sb.Append("<b>Definition Node:</b> ");
            sb.Append(node);
        }

        /// <summary>
        /// Tooltip for an ordinary control: its identity fields, its styleClass attribute, and a
        /// line for the model node of its definition.
        /// </summary>
        private void DrawTooltip(StringBuilder sb, GalreTo.Model.UI.Control control)
        {
            sb.Append("<div id=");
            sb.Append(control.PermanentModelId.ToString("N"));
            sb.Append(" class=xstooltip>");
            sb.Append("<b>Name:</b> ");
            sb.Append(control.Name);
            sb.Append("<br>");
            sb.Append("<b>Namespace:</b> ");
            sb.Append(control.Namespace);
            sb.Append("<br>");
            sb.Append("<b>AssemblyName:</b> ");
            sb.Append(control.AssemblyName);
            sb.Append("<br>");
            sb.Append("<b>ClrFullTypeName:</b> ");
            sb.Append(control.ClrFullTypeName);
            sb.Append("<br>");
            sb.Append("<b>StyleClass:</b> ");
            sb.Append(control.ControlAttributes["styleClass"]);
            sb.Append("<br>");
            DrawTooltip(sb, control.Definition.Node);
            sb.Append("</div>");
        }

        /// <summary>
        /// Adds the id and mouse handlers that show the tooltip with the same id at offset 20,20
        /// from the anchor and hide it on mouse-out.
        /// </summary>
        private void DrawTooltipReference(StringBuilder sb, string nodeId)
        {
            sb.Append(" id=p_");
            sb.Append(nodeId);
            sb.Append(" onmouseover=\"xstooltip_show('");
            sb.Append(nodeId);
            sb.Append("', 'p_");
            sb.Append(nodeId);
            sb.Append("', 20, 20);\" ");
            sb.Append(" onmouseout=\"xstooltip_hide('");
            sb.Append(nodeId);
            sb.Append("');\"");
        }

        /// <summary>
        /// Definition tooltip. Besides the identity fields it lists every definition in
        /// AllDefinitions, adding the assembly name in parentheses when one is set.
        /// </summary>
        private void DrawTooltip(StringBuilder sb, GalreTo.Model.UI.ControlDefinition controlDefinition)
        {
            sb.Append("<div id=");
            sb.Append(controlDefinition.PermanentModelId.ToString("N"));
            sb.Append(" class=xstooltip>");
            sb.Append("<b>Name:</b> ");
            sb.Append(controlDefinition.Name);
            sb.Append("<br>");
            sb.Append("<b>Namespace:</b> ");
            sb.Append(controlDefinition.Namespace);
            sb.Append("<br>");
            sb.Append("<b>AssemblyName:</b> ");
            sb.Append(controlDefinition.AssemblyName);
            sb.Append("<br>");
            sb.Append("<b>ClrFullTypeName:</b> ");
            sb.Append(controlDefinition.ClrFullTypeName);
            sb.Append("<br>");
            DrawTooltip(sb, controlDefinition.Node);
            sb.Append("<br>");
            sb.Append("<b>References:</b><ul>");
            // Sorts the definition's own list in place before listing it.
            controlDefinition.AllDefinitions.Sort();
            foreach (GalreTo.Model.UI.ControlDefinition cd in controlDefinition.AllDefinitions)
            {
                sb.Append("<li>");
                sb.Append(cd.ClrFullTypeName);
                if (cd.AssemblyName != null)
                {
                    sb.Append(" (");
                    sb.Append(cd.AssemblyName);
                    sb.Append(")");
                }
                sb.Append("</li>");
            }
            sb.Append("</ul></div>");
        }

        /// <summary>
        /// Writes nothing when there is no style class and neither span is positive. Otherwise it
        /// writes a tooltip div with only the values that are present.
        /// </summary>
        private void DrawCellTooltip(StringBuilder sb, GalreTo.Model.UI.Control control, int rowspan, int colspan)
        {
            string styleClass = control.ControlAttributes["styleClass"].Nullify(true);
            if (rowspan <= 0 && colspan <= 0 && styleClass == null)
            {
                return;
            }
            sb.Append("<div id=");
            sb.Append(control.PermanentModelId.ToString("N"));
            sb.Append(" class=xstooltip>");

            if (styleClass != null)
            {
                sb.Append("<b>StyleClass:</b> ");
                sb.Append(styleClass);
                sb.Append("<br>");
            }
            if (rowspan > 0)
            {
                sb.Append("<b>RowSpan:</b> ");
                sb.Append(rowspan);
                sb.Append("<br>");
            }
            if (colspan > 0)
            {
                sb.Append("<b>ColSpan:</b> ");
                sb.Append(colspan);
                sb.Append("<br>");
            }
            sb.Append("</div>");
        }

        /// <summary>
        /// Recursive renderer. Controls named row, cell or table (any case) become tr, td and table
        /// elements. Any other control becomes a red-bordered box showing its name, attributes and
        /// messages, followed by its children.
        /// </summary>
        private void Draw(StringBuilder sb, GalreTo.Model.UI.Control control)
        {
            if (String.Compare(control.Name, "row", true) == 0)
            {
                sb.Append("<tr>");
                foreach (GalreTo.Model.UI.Control subControl in control.Controls)
                {
                    Draw(sb, subControl);
                }
                sb.Append("</tr>");
                return;
            }
            if (String.Compare(control.Name, "cell", true) == 0)
            {
                sb.Append("<td");
                // A missing or unparsable span becomes -1, and only positive spans are written, so
                // colspan=2 is emitted while 0 or text is dropped.
                int colspan = ConvertUtilities.ToInt32(control.ControlAttributes["colspan"], -1);
                if (colspan > 0)
                {
                    sb.Append(" colspan=");
                    sb.Append(colspan);
                }
                int rowspan = ConvertUtilities.ToInt32(control.ControlAttributes["rowspan"], -1);
                if (rowspan > 0)
                {
                    sb.Append(" rowspan=");
                    sb.Append(rowspan);
                }
                sb.Append(">");
                DrawCellTooltip(sb, control, rowspan, colspan);
                foreach (GalreTo.Model.Message message in control.Messages)
                {
                    sb.Append("'");
                    sb.Append(message.Value);
                    sb.Append("' (");
                    sb.Append(message.Culture.Name);
                    sb.Append(")<br>");
                }
                foreach (GalreTo.Model.UI.Control subControl in control.Controls)
                {
                    Draw(sb, subControl);
                }
                sb.Append("</td>");
                return;
            }
            if (String.Compare(control.Name, "table", true) == 0)
            {
                sb.Append("<table border=1 bordercolor=black>");
                foreach (GalreTo.Model.UI.Control subControl in control.Controls)
                {
                    Draw(sb, subControl);
                }
                sb.Append("</table>");
                return;
            }

            // The tooltip div is written just before the box whose cell references it by the same
            // id.
            DrawTooltip(sb, control);
            sb.Append("<table border=1 bordercolor=red><tr><td");
            DrawTooltipReference(sb, control.PermanentModelId.ToString("N"));
            sb.Append("><b>");
            sb.Append(control.Name);
            sb.Append("</b>");

            foreach (string attribute in control.ControlAttributes)
            {
                sb.Append(" ");
                sb.Append(attribute);
                sb.Append("=\"<i>");
                sb.Append(control.ControlAttributes[attribute]);
                sb.Append("</i>\"");
            }
            sb.Append("<br>");

            foreach (GalreTo.Model.Message message in control.Messages)
            {
                sb.Append("'");
                sb.Append(message.Value);
                sb.Append("' (");
                sb.Append(message.CultureName);
                sb.Append(")<br>");
            }

            foreach (GalreTo.Model.UI.Control subControl in control.Controls)
            {
                // Each child's name is printed before the child itself is rendered inside this
                // box.
                sb.Append(subControl.Name);
                sb.Append("<br>");
                Draw(sb, subControl);
            }
            sb.Append("</td></tr></table>");
        }

        /// <summary>
        /// Shows the selected row's model object in the grid. The check returns early while the
        /// selection is empty, which also happens while a selection is changing.
        /// </summary>
        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            Object item = listView.SelectedItems[0].Tag;
            propertyGrid.SelectedObject = item;
        }

        /// <summary>
        /// KeyPreview is on, so F6 reaches the form even while a child control has focus. It
        /// reloads the current file with inference disabled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F6)
            {
                _disableInference = true;
                Reload();
            }
            base.OnKeyDown(e);
        }

        private void menuRefresh_Click(object sender, EventArgs e)
        {
            // Refresh reloads with inference back on, even after an F6 reload.
            _disableInference = false;
            Reload();
        }

        private void menuHelpAbout_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog(this);
        }

        private void menuViewGraph_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }
            SurfaceForm surfaceForm = new SurfaceForm(_project);
            surfaceForm.ShowDialog(this);
        }

        /// <summary>
        /// With no project loaded the item becomes Reload last, enabled only when a recent file
        /// exists. Reload then picks the first recent file.
        /// </summary>
        private void menuView_Popup(object sender, EventArgs e)
        {
            if (_project == null)
            {
                menuRefresh.Enabled = (_settings.MostRecentFiles.Length != 0);
                menuRefresh.Text = "&Reload last";
                return;
            }
            
            menuRefresh.Enabled = _project != null;
            menuRefresh.Text = "&Refresh";
        }

        /// <summary>
        /// The submenu is rebuilt on every opening, so it always matches the current settings.
        /// </summary>
        private void menuRecentFiles_Popup(object sender, EventArgs e)
        {
            if (_settings == null)
            {
                return;
            }

            menuRecentFiles.MenuItems.Clear();
            foreach (RecentFile f in _settings.MostRecentFiles)
            {
                MenuItem item = menuRecentFiles.MenuItems.Add(f.MenuItemCaption);
                item.Click += ItemClick;
            }
        }

        /// <summary>
        /// The save commands appear only in debug mode and need a loaded project. The recent-file
        /// early returns skip the explorer and folder updates that follow.
        /// </summary>
        private void menuFile_Popup(object sender, EventArgs e)
        {
            menuSave.Visible = _debugMode;
            menuSave.Enabled = (_project != null);
            menuSaveMerged.Visible = _debugMode;
            menuSaveMerged.Enabled = (_project != null);
            menuReSave.Visible = _debugMode;

            menuProduceTextLog.Enabled = (_project != null) && !menuDisableProducers.Checked;
            
            if (_settings == null)
            { 
                menuRecentFiles.Enabled = false;
                return;
            }
            if (_settings.MostRecentFiles.Length == 0)
            {
                menuRecentFiles.Enabled = false;
                return;
            }
            menuRecentFiles.Enabled = true;
            menuItemDatabaseExplorer.Enabled = (_project != null);
            menuItemOpenContainingFolder.Enabled = (_project != null);
        }

        /// <summary>
        /// The path is recovered by parsing the clicked item's caption, so RecentFile must read
        /// back what MenuItemCaption produced. Shift opens the file as text instead of loading it.
        /// </summary>
        private void ItemClick(object sender, EventArgs e)
        {
            RecentFile recentFile = new RecentFile(((MenuItem)sender).Text);
            _fileName = recentFile.FilePath;
            if ((ModifierKeys & Keys.Shift) != 0)
            {
                OpenNotepad(_fileName);
                return;
            }
            Reload();
        }

        /// <summary>
        /// Passes the package file path to the browser executable named here, through the shell.
        /// </summary>
        private void menuViewFile_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            ProcessStartInfo p = new ProcessStartInfo("iexplore.exe");
            p.WindowStyle = ProcessWindowStyle.Normal;
            p.Arguments = _project.Part.Package.FilePath;
            p.UseShellExecute = true;
            System.Diagnostics.Process.Start(p);
        }

        /// <summary>
        /// The command-line file is loaded on the first paint, once the window is visible, so the
        /// progress dialog has an owner on screen. Later paints do nothing.
        /// </summary>
        private void ViewForm_Paint(object sender, PaintEventArgs e)
        {
            if (_firstTime)
            {
                _firstTime = false;
                if (Environment.GetCommandLineArgs().Length > 1 && File.Exists(Environment.GetCommandLineArgs()[1]))
                {
                    _fileName = Environment.GetCommandLineArgs()[1];
                    Reload();
                }
            }
        }

        /// <summary>
        /// After the progress dialog, a non-recursive Directory.Delete removes the cache folder
        /// only if it is already empty; any failure is ignored.
        /// </summary>
        private void menuClearTemplateCache_Click(object sender, EventArgs e)
        {
            Template t = new Template();

            Progress p = new Progress();
            p.ShowDeleteCacheDialog(this, t.TempDirectoryPath);
            try
            {
                Directory.Delete(t.TempDirectoryPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the cache folder through the shell, which shows it in the file browser.
        /// </summary>
        private void menuOpenTemplateCache_Click(object sender, EventArgs e)
        {
            Template t = new Template();
            if (!Directory.Exists(t.TempDirectoryPath))
            {
                MessageBox.Show(this, "Default templates cache does not exist yet", ViewForm.title);
                return;
            }

            ProcessStartInfo p = new ProcessStartInfo(t.TempDirectoryPath);
            p.WindowStyle = ProcessWindowStyle.Normal;
            p.UseShellExecute = true;
            System.Diagnostics.Process.Start(p);
        }

        /// <summary>
        /// Checking one naming mode unchecks the other two and reloads, because the mode is a load
        /// option. Clicking the mode that is already checked does nothing.
        /// </summary>
        private void menuFullNames_Click(object sender, EventArgs e)
        {
            if (menuFullNames.Checked)
            {
                return;
            }
            menuFullNames.Checked = true;
            menuFullNamesWithTypes.Checked = false;
            menuShortNames.Checked = false;
            Reload();
        }

        private void menuFullNamesWithTypes_Click(object sender, EventArgs e)
        {
            if (menuFullNamesWithTypes.Checked)
            {
                return;
            }
            menuFullNames.Checked = false;
            menuFullNamesWithTypes.Checked = true;
            menuShortNames.Checked = false;
            Reload();
        }

        private void menuShortNames_Click(object sender, EventArgs e)
        {
            if (menuShortNames.Checked)
            {
                return;
            }
            menuFullNames.Checked = false;
            menuFullNamesWithTypes.Checked = false;
            menuShortNames.Checked = true;
            Reload();
        }

        private void menuModelFileNotepad2_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }
            OpenNotepad(_project.Part.Package.FilePath);
        }

        /// <summary>
        /// Tries the notepad2.exe executable first and falls back to Windows Notepad when starting
        /// it throws.
        /// </summary>
        private void OpenNotepad(string filePath)
        {
            try
            {
                ProcessStartInfo p = new ProcessStartInfo("notepad2.exe");
                p.WindowStyle = ProcessWindowStyle.Normal;
                p.Arguments = filePath;
                p.UseShellExecute = true;
                System.Diagnostics.Process.Start(p);
            }
            catch
            {
                ProcessStartInfo p = new ProcessStartInfo("notepad.exe");
                p.WindowStyle = ProcessWindowStyle.Normal;
                p.Arguments = filePath;
                p.UseShellExecute = true;
                System.Diagnostics.Process.Start(p);
            }
        }

        /// <summary>
        /// Enables model-dependent tools only when a project is loaded. Each schema export is
        /// enabled only when its target directory can be found, and the graph image only when
        /// DotGenerator reports its tool as installed.
        /// </summary>
        private void menuTools_Popup(object sender, EventArgs e)
        {
            menuViewGraph.Enabled = _project != null;
            menuGraphviz.Enabled = (_project != null) && DotGenerator.IsGraphvizInstalled;
            menuViewFile.Enabled = _project != null;
            menuModelFileNotepad2.Enabled = _project != null;
            menuExtractSchemaToVS.Enabled = (XmlUtilities.GetVs2005SchemasDirectory() != null);
            menuExtractSchemaToVS9.Enabled = (XmlUtilities.GetVs2008SchemasDirectory() != null);
            menuExtractSchemaToVS10.Enabled = (XmlUtilities.GetVs2010SchemasDirectory() != null);    
            menuExtractSchemaToVS11.Enabled = (XmlUtilities.GetVs2012SchemasDirectory() != null);
            menuViewPendingModel.Enabled = _project != null;
        }

        private void menuProduceTextLog_Click(object sender, EventArgs e)
        {
            // Opens the produce dialog with the current project. The File popup enables this item
            // only when a project is loaded and producers are on.
            BuildTextLog log = new BuildTextLog(_project);
            log.ShowDialog(this);
        }

        /// <summary>
        /// Toggling namespaces needs a full reload, because AddNode reads the check mark only while
        /// the tree is being built.
        /// </summary>
        private void menuShowNamespaces_Click(object sender, EventArgs e)
        {
            menuShowNamespaces.Checked = !menuShowNamespaces.Checked;
            Reload();
        }

        /// <summary>
        /// Accepts only file drops, shown as a copy.
        /// </summary>
        private void HandleDragEnter(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Takes the first dropped file. Reload runs through BeginInvoke so it starts after the
        /// drop event returns, not while the drag operation is still in progress.
        /// </summary>
        private void HandleDragDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
            if(files == null || files.Length == 0)
            {
                return;
            }

            _fileName = files[0];
            this.BeginInvoke(new ReloadDelegate(Reload));
        }

        private delegate void ReloadDelegate();

        private void ViewForm_DragDrop(object sender, DragEventArgs e)
        {
            HandleDragDrop(e);
        }

        private void ViewForm_DragEnter(object sender, DragEventArgs e)
        {
            HandleDragEnter(e);
        }

        private void menuShowCollections_Click(object sender, EventArgs e)
        {
            return;
        }

        private void menuDisableProducers_Click(object sender, EventArgs e)
        {
            menuDisableProducers.Checked = !menuDisableProducers.Checked;
            Reload();
        }

        private void menuDisableImports_Click(object sender, EventArgs e)
        {
            menuDisableImports.Checked = !menuDisableImports.Checked;
            Reload();
        }

        /// <summary>
        /// Saves the package under a chosen name, defaulting to the current file's name. Whether
        /// Shift is held is passed as Save's second argument.
        /// </summary>
        private void menuSave_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = ".cfx";

            dlg.Filter = PackageFilePathEditor.PackageFilter;
            dlg.FileName = Path.GetFileNameWithoutExtension(_project.Part.Package.FilePath);

            dlg.OverwritePrompt = true;
            dlg.ValidateNames = true;

            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _project.Part.Package.Save(dlg.FileName, (ModifierKeys & Keys.Shift) != 0);
        }

        private void menuIconCache_Click(object sender, EventArgs e)
        {
            IconCache cache = new IconCache();
            cache.ShowDialog(this);
        }

        /// <summary>
        /// Proceeds without asking unless the process token is limited, which means UAC is on and
        /// the program is not elevated; in that case the user must confirm.
        /// </summary>
        private bool ConfirmUac()
        {
            if(SystemUtilities.GetTokenElevationType() != TokenElevationType.Limited)
            {
                return true;
            }
            return (MessageBox.Show(this, "It looks like you are running with User Account Control (UAC) activated, and this program was not ran as Administrator. The files may not be copied successfully. Are you sure you want to continue?", ViewForm.title, MessageBoxButtons.YesNo) == DialogResult.Yes);
        }

        /// <summary>
        /// Writes the project's XML schema into the schema directory reported for the matching IDE
        /// year, overwriting any earlier copy. The handlers for the other years below repeat these
        /// steps and differ only in the directory lookup, so a change here has to be made in all of
        /// them.
        /// </summary>
        private void menuExtractSchemaToVS_Click(object sender, EventArgs e)
        {
            if(!ConfirmUac())
            {
                return;
            }
            string schemas = XmlUtilities.GetVs2005SchemasDirectory();
            if (schemas == null)
            {
                MessageBox.Show(this, "Visual Studio 2005 schema directory was not found.", title);
                return;
            }
            
            schemas = Path.Combine(schemas, "CodeFluent.xsd");
            
            XmlSchema s = Project.GetSchema();

            XmlTextWriter w = null;
            try
            {
                // Encoding.Default is the system's ANSI code page, so the file is written in that
                // encoding, not UTF-8.
                w = new XmlTextWriter(schemas, Encoding.Default);
                s.Write(w);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }
            }

            MessageBox.Show(this, "CodeFluent.xsd was extracted to '" + schemas + "'", title);
        }

        private void menuShowCFQL_Click(object sender, EventArgs e)
        {
            CFQL doc = new CFQL();
            doc.ShowDialog(this);
        }

        private void menuExtractSchemaToVS9_Click(object sender, EventArgs e)
        {
            if (!ConfirmUac())
            {
                return;
            }
            string schemas = XmlUtilities.GetVs2008SchemasDirectory();
            if (schemas == null)
            {
                MessageBox.Show(this, "Visual Studio 2008 schema directory was not found.", title);
                return;
            }

            schemas = Path.Combine(schemas, "CodeFluent.xsd");

            XmlSchema s = Project.GetSchema();

            XmlTextWriter w = null;
            try
            {
                w = new XmlTextWriter(schemas, Encoding.Default);
                s.Write(w);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }
            }

            MessageBox.Show(this, "CodeFluent.xsd was extracted to '" + schemas + "'", title);
        }

        /// <summary>
        /// Writes the package into a chosen folder. An archive package keeps its file name; any
        /// other package is saved as "&lt;name&gt;.cfx", for example model.xml becomes model.cfx.
        /// </summary>
        private void menuReSave_Click(object sender, EventArgs e)
        {
            if(_project == null)
            {
                return;
            }
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = "Saving as CodeFluent Entities Parts";
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.SelectedPath = _project.Part.Package.DirectoryPath;
			if (dlg.ShowDialog(this) != DialogResult.OK) 
			{
				return;
			}

			string filePath;
			if (_project.Package.IsArchive)
			{
				filePath = Path.Combine(dlg.SelectedPath, Path.GetFileName(_project.Part.Package.FilePath));
			}
			else
			{
				filePath = Path.Combine(dlg.SelectedPath, Path.GetFileNameWithoutExtension(_project.Part.Package.FilePath) + ".cfx");
            }
            ProjectSaveOptions options = ProjectSaveOptions.DisablePackageReserved | ProjectSaveOptions.EnableXmlFormatting;
            // An exact comparison means Shift alone adds EnableNotMerged, while Shift with Ctrl
            // does not.
            if (ModifierKeys == Keys.Shift)
            {
                options |= ProjectSaveOptions.EnableNotMerged;
            }
            _project.Package.Save(filePath, null, options);
        }

        private void menuGraphviz_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }
            
            // The image goes to "<temp>\<this type's namespace>\<default namespace as a valid file
            // name>.png". The directory is created first, and each run overwrites the previous
            // image.
            string filePath = Path.Combine(Path.Combine(Path.GetTempPath(), GetType().Namespace), IOUtilities.PathToValidFileName(_project.DefaultNamespace)) + ".png";
            IOUtilities.PathCreateDirectory(filePath);
            DotGenerator generator = new DotGenerator(_project);
            generator.GenerateImage(filePath);
            
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);

            // Opens the image with the system picture viewer started through rundll32, in
            // full-screen mode.
            ProcessStartInfo p = new ProcessStartInfo(Path.Combine(system, "rundll32.exe"));
            p.Arguments = Path.Combine(system, "shimgvw.dll") + ",ImageView_Fullscreen " + filePath;
            p.WindowStyle = ProcessWindowStyle.Normal;
            System.Diagnostics.Process.Start(p);
        }

        /// <summary>
        /// Saves the XML document that owns the project element, which is the in-memory merged
        /// model. The default name is the project's default namespace plus ".xml".
        /// </summary>
        private void menuSaveMerged_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = ".xml";
            dlg.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            dlg.FileName = _project.DefaultNamespace + ".xml";
            dlg.OverwritePrompt = true;
            dlg.ValidateNames = true;

            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _project.Element.OwnerDocument.Save(dlg.FileName);
            MessageBox.Show(this, "Merged model file was save to '" + dlg.FileName + "'", title);
        }

        private void OpenWithoutGeneration_Click(object sender, EventArgs e)
        {
            // Same as Open, but the load runs with inference disabled.
            _disableInference = true;
            Open();
        }

        private void menuItem6_Click(object sender, EventArgs e)
        {
            DbExplorer dbe = new DbExplorer(null);
            dbe.ShowDialog(this);
        }

		private void menuItemDatabaseExplorer_Click(object sender, EventArgs e)
		{
			if (_project == null)
			{
				return;
			}

            // With no connection string the explorer opens with null; with exactly one it is used
            // directly; with several the user chooses, and closing the chooser without a choice
            // cancels.
            DistinctDictionary<string> cnx = GalreTo.Modeler.Design.DbExplorer.GetAvailableConnectionStrings(_project);
            string constr;
            if(cnx.Count == 0)
            {
                constr = null;
            }
            else if(cnx.Count == 1)
            {
                constr = cnx.ToArray()[0];
            }
            else
            {
                CnxChoose choose = new CnxChoose(cnx);
                choose.ShowDialog(this);
                constr = choose.ConnectionString;
                if(constr == null)
                {
                    return;
                }
            }

			GalreTo.Modeler.Design.DbExplorer dbe = new GalreTo.Modeler.Design.DbExplorer(constr);
            dbe.Text = "Database Explorer";
			dbe.ShowDialog(this);
		}

        private void menuExtractSchemaToVS10_Click(object sender, EventArgs e)
        {
            if (!ConfirmUac())
            {
                return;
            }
            string schemas = XmlUtilities.GetVs2010SchemasDirectory();
            if (schemas == null)
            {
                MessageBox.Show(this, "Visual Studio 2010 schema directory was not found.", title);
                return;
            }

            schemas = Path.Combine(schemas, "CodeFluent.xsd");

            XmlSchema s = Project.GetSchema();

            XmlTextWriter w = null;
            try
            {
                w = new XmlTextWriter(schemas, Encoding.Default);
                s.Write(w);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }
            }

            MessageBox.Show(this, "CodeFluent.xsd was extracted to '" + schemas + "'", title);

        }

        /// <summary>
        /// The converter's settings are edited in a property-grid dialog. Conversion runs only on
        /// OK, and the success message appears only when Convert returns true.
        /// </summary>
        private void menuItem12_Click(object sender, EventArgs e)
        {
            ProjectConverter converter = new ProjectConverter();
            converter.Owner = this;

            AdvancedPropertyGridEditorForm form = new AdvancedPropertyGridEditorForm(converter);
            form.ButtonOK.Text = "&Convert";
            form.Height = 250;
            form.Text = "Visual Studio Model Converter";
            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (converter.Convert())
            {
                MessageBox.Show(this, "'" + converter.PackagePath + "' was successfully converted to " + converter.TargetDirectoryPath + "'", ViewForm.title);
            }
        }

        /// <summary>
        /// Double-clicking a form node opens the forms editor for the entity that owns it. Other
        /// node types are ignored.
        /// </summary>
        private void treeView_DoubleClick(object sender, EventArgs e)
        {
            if (treeView.SelectedNode == null)
            {
                return;
            }

            GalreTo.Model.UI.Form form = treeView.SelectedNode.Tag as GalreTo.Model.UI.Form;
            if (form != null)
            {
                GalreTo.Modeler.Design.FormsEditor editor = new GalreTo.Modeler.Design.FormsEditor(form.Entity);
                editor.ShowDialog(this);
            }
        }

        private void menuItemOpenContainingFolder_Click(object sender, EventArgs e)
        {
            if (_project == null || _project.Package.DirectoryPath == null)
            {
                return;
            }

            // Does nothing when the package has no directory path, for example when the model has
            // no folder on disk.
            WindowsUtilities.OpenExplorer(_project.Package.DirectoryPath);
        }

        private void menuViewPendingModel_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            // GetTempFileName creates an empty temporary file. Appending ".xml" gives a separate
            // path, so the dump is written next to that file, not into it.
            string tempFile = Path.GetTempFileName() + ".xml";
            _project.Element.OwnerDocument.Save(tempFile);
            WindowsUtilities.OpenInternetExplorer(tempFile);
        }

        private void menuExtractSchemaToVS11_Click(object sender, EventArgs e)
        {
            if (!ConfirmUac())
            {
                return;
            }
            string schemas = XmlUtilities.GetVs2012SchemasDirectory();
            if (schemas == null)
            {
                MessageBox.Show(this, "Visual Studio 2012 schema directory was not found.", title);
                return;
            }

            schemas = Path.Combine(schemas, "CodeFluent.xsd");

            XmlSchema s = Project.GetSchema();

            XmlTextWriter w = null;
            try
            {
                w = new XmlTextWriter(schemas, Encoding.Default);
                s.Write(w);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }
            }

            MessageBox.Show(this, "CodeFluent.xsd was extracted to '" + schemas + "'", title);
        }

        private void menuViewInferredModel_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            // Available only while a project is loaded; the inferred-model window receives the
            // current project.
            InferredModelForm.ShowModel(this, _project);
        }
    }
}
