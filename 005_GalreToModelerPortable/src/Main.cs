/*
 * Main window of a model editor. It loads a project file into a Project, shows each of the
 * project's surfaces as a tab holding a ModelerSurfaceRibbonHost, and sends menu, ribbon and
 * keyboard commands to the surface of the selected tab. A file is opened by setting _fileName and
 * then calling Reload, which runs SafeReload, then LoadModel and then LoadSurfaces, so _fileName
 * must be set before Reload runs. Most handlers read the same shared state: _project, the selected
 * tab and the static FocusUtilities.SelectedObject, and they return early when no project or
 * surface tab is present. HookSurface wires surface events into the property grid, the model grid,
 * the error list and the output box, and that wiring is redone whenever a host swaps its surface.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Modeler.Surface;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Production;
using GalreTo.Model.Common.Packaging;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Portable
{
	using Surface = GalreTo.Model.Design.Surface;

	/// <summary>
	/// Holds at most one open project at a time in _project. Each surface tab's Tag holds its
	/// Surface, and the tab's first control is the ribbon host that edits it.
	/// </summary>
	public class Main : Form
	{
		/// <summary>
		/// Base text for the window title and for the caption of every error box; it is internal
		/// static so other forms can use ShowError with the same caption.
		/// </summary>
		internal static string title = "CodeFluent Entities - Portable Modeler";

		/// <summary>
		/// Null when no project is open, for example before the first load or after Close. The menu
		/// handlers and the enablement code test for null before they use it.
		/// </summary>
		internal Project _project;
		private Settings _settings;

		/// <summary>
		/// The path that SafeReload loads. When it is null, SafeReload falls back to the most
		/// recent file in the settings.
		/// </summary>
		internal string _fileName;

		/// <summary>
		/// Built in code rather than in the designer and kept hidden until SafeReload shows it
		/// after a successful model load.
		/// </summary>
		private PropertyGrid _propertyGrid;

		private ProjectErrors _errors;

		private ModelTreeViewList _modelGrid;

		private TextBox _output;
		/// <summary>
		/// These three items are built in the constructor as OptionalShortcutMenuItem instances, so
		/// their Ctrl+X/C/V shortcuts only act while this form is the active form.
		/// </summary>
		private ToolStripMenuItem _pasteToolStripMenuItem;
		private ToolStripMenuItem _cutToolStripMenuItem;
		private ToolStripMenuItem _copyToolStripMenuItem;

		/// <summary>
		/// Builds the designer layout and then adds what the designer cannot hold: images, the
		/// shortcut-filtered edit items, the property grid, the model grid, the error list and the
		/// output box. No project is loaded here; OnShown handles that.
		/// </summary>
		public Main()
		{
			InitializeComponent();

			this.Icon = ImageLibrary.CodeFluentIcon;
			this.Icon = Properties.Resources.CodeFluent64;

			projectContextMenuStrip.OwnerItem = null;

			newEntityToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentEntity);
			newEnumerationToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentEnumeration);
			newValueToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentEnumerationValue);
			newInstanceToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentInstance);
			newMethodToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentMethod);
			newPropertyToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentProperty);
			newRuleToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentRule);
			newViewToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentView);
			layoutToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.Layout);
			namespacesToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentNamespace);
			addNewSurfaceToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.PaintSurfaceHS);
			solarToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSolarView);
			saveAsImageToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSave);
			saveAsToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSave);
			saveSurfaceToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSurface);
			saveToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSave);
			copyAsXmlToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.Xml);
			pasteSpecialToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentPasteSpecial);
			deleteToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentDelete);
			searchToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentSearch);
			buildToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentBuild);
			removeFromSurfaceToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentRemoveSurface);
			removeSurfaceToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.PaintSurfaceRemove);
			conceptActionsToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.FlagToolsPan);
			addToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentAdd);
			newAttributeToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentAttribute);
			modelGridToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentCollection);
			newRelationToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentRelation);

			this._cutToolStripMenuItem = new OptionalShortcutMenuItem(this);
			this._cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this._cutToolStripMenuItem.ShortcutKeys = (Keys.Control | Keys.X);
			this._cutToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this._cutToolStripMenuItem.Text = "Cu&t";
			this._cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
			this._cutToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentCut);
			// The insert positions count the designer items, where Copy as Xml is at 10. Cut goes
			// to 10, which pushes Copy as Xml to 11. Copy then goes to 11, which pushes Copy as
			// Xml to 12 and Paste Special to 13. The order ends up as Cut, Copy, Copy as Xml,
			// Paste, Paste Special, Delete.
			projectContextMenuStrip.Items.Insert(10, this._cutToolStripMenuItem);
			this._copyToolStripMenuItem = new OptionalShortcutMenuItem(this);
			this._copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this._copyToolStripMenuItem.ShortcutKeys = (Keys.Control | Keys.C);
			this._copyToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this._copyToolStripMenuItem.Text = "&Copy";
			this._copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			this._copyToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentCopy);
			projectContextMenuStrip.Items.Insert(11, this._copyToolStripMenuItem);
			this._pasteToolStripMenuItem = new OptionalShortcutMenuItem(this);
			this._pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this._pasteToolStripMenuItem.ShortcutKeys = (Keys.Control | Keys.V);
			this._pasteToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this._pasteToolStripMenuItem.Text = "&Paste";
			this._pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
			this._pasteToolStripMenuItem.Image = ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentPaste);
			// Index 13 already counts the two items inserted above, so Paste lands right after
			// Copy as Xml. Changing the insert order would shift these positions.
			projectContextMenuStrip.Items.Insert(13, this._pasteToolStripMenuItem);

			_propertyGrid = new PropertyGrid();
			_propertyGrid.Dock = DockStyle.Fill;
			_propertyGrid.Location = new System.Drawing.Point(0, 0);
			_propertyGrid.Name = "propertyGrid";
			_propertyGrid.Size = new System.Drawing.Size(256, 690);
			_propertyGrid.TabIndex = 1;
			_propertyGrid.Visible = false;
			this.splitContainer1.Panel2.Controls.Add(this._propertyGrid);

			_modelGrid = new ModelTreeViewList();
			this._modelGrid.AfterSelect += new EventHandler<TreeViewListNodeEventArgs>(OnModelGridAfterSelect);

			CollectionsTab.Controls.Add(_modelGrid);

			// Settings holds the recent-file list that SafeReload and the Recent Files menu use;
			// OnClosed saves it back.
			_settings = Settings.Load(this);

			_errors = new ProjectErrors();
			ErrorsTab.Controls.Add(_errors);

			_output = new TextBox();
			_output.Multiline = true;
			_output.Dock = DockStyle.Fill;
			OutputTab.Controls.Add(_output);


			// Both option sources share one handler, so any change to general or rendering options
			// lays out the selected surface again.
			Options.Current.PropertyChanged += new PropertyChangedEventHandler(OnOptionsPropertyChanged);
			FontsAndColorsOptions.Current.PropertyChanged += new PropertyChangedEventHandler(OnOptionsPropertyChanged);
		}

		/// <summary>
		/// Only the selected tab's surface is laid out again; surfaces on other tabs keep their
		/// current rendering until they are laid out by some other path.
		/// </summary>
		private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.CurrentSurfaceRibbonHost == null)
				return;

			this.CurrentSurfaceRibbonHost.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.RestoreFromSurface);
		}

		/// <summary>
		/// The tab's Tag holds a Surface, so the as-cast normally yields null and the host is found
		/// by scanning the tab's controls for the first ModelerSurfaceRibbonHost. Returns null when
		/// no tab is selected or the tab has no such control.
		/// </summary>
		private ModelerSurfaceRibbonHost CurrentSurfaceRibbonHost
		{
			get
			{
				if (SurfacesTab.SelectedTab == null)
					return null;

				ModelerSurfaceRibbonHost host = SurfacesTab.SelectedTab.Tag as ModelerSurfaceRibbonHost;

				if (host == null)
				{
					foreach (Control c in SurfacesTab.SelectedTab.Controls)
					{
						ModelerSurfaceRibbonHost h = c as ModelerSurfaceRibbonHost;
						if (h != null)
						{
							host = h;
							break;
						}
					}
				}

				return host;
			}
		}

		/// <summary>
		/// Same lookup as CurrentSurfaceRibbonHost, but it accepts either a bare ModelerSurfaceHost
		/// on the page or the Host inside a ribbon host, whichever control comes first. Most
		/// surface commands go through this and return early on null.
		/// </summary>
		private ModelerSurfaceHost CurrentSurfaceHost
		{
			get
			{
				if (SurfacesTab.SelectedTab == null)
					return null;

				ModelerSurfaceHost host = SurfacesTab.SelectedTab.Tag as ModelerSurfaceHost;

				if (host == null)
				{
					foreach (Control c in SurfacesTab.SelectedTab.Controls)
					{
						host = c as ModelerSurfaceHost;
						if (host != null)
							break;

						ModelerSurfaceRibbonHost h = c as ModelerSurfaceRibbonHost;
						if (h != null)
						{
							host = h.Host;
							break;
						}
					}
				}

				return host;
			}
		}

		/// <summary>
		/// Hard cast: pages made by LoadSurfaces or AddNewSurface carry a Surface, while a page
		/// with a null Tag yields null. A page whose Tag holds anything else would throw here.
		/// </summary>
		private Surface CurrentSurface
		{
			get
			{
				if (SurfacesTab.SelectedTab == null)
					return null;

				return (Surface)SurfacesTab.SelectedTab.Tag;
			}
		}

		/// <summary>
		/// Guards the command-line load in OnShown so it runs on the first show only.
		/// </summary>
		private bool _firstTime = true;

		[DebuggerNonUserCode]
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// The command-line file is loaded once the window is first shown, so the window is
			// already shown when loading starts (the form itself is covered by its panels and
			// menu, so it may never get a paint of its own). Argument 0 is the executable path,
			// so a file argument exists only when there are at least two arguments. A path that
			// does not exist is ignored. The load is attempted only once.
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
		/// Prefers the node's SelectedObject and falls back to its Tag. When neither is a Node, the
		/// grid is cleared, because the as-casts produce null.
		/// </summary>
		private void OnModelGridAfterSelect(object sender, TreeViewListNodeEventArgs e)
		{
			Node n = e.Node.Node.SelectedObject as Node;
			if (n == null && e.Node.Node.Tag != null)
				n = e.Node.Node.Tag as Node;

			_propertyGrid.SelectedObject = n;
		}

		/// <summary>
		/// Runs after the window has closed. It persists settings and stops the IPC server unless
		/// the options ask to keep it alive.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			_settings.Save();

			// The server is shut down unless every bit of KeepServerAlive is set in the background
			// compilation flags.
			if ((Options.Current.BackgroundCompilationOptions & BackgroundOptions.KeepServerAlive) != BackgroundOptions.KeepServerAlive)
				IpcServer.ShutdownServer();
		}

		/// <summary>
		/// Creates a package on disk and gives it a single surface named Default, then reloads it
		/// from the file like any opened project. Any failure leaves _project null and rethrows to
		/// the caller.
		/// </summary>
		private void New(string defaultNamespace, string filePath)
		{
			this._propertyGrid.SelectedObject = null;

			ProjectPackage project = new ProjectPackage();
			project.CreateNew(filePath, defaultNamespace);
			this._project = project.Project;
			this._project.EditorSignature = this.EditorSignature;

			try
			{
				// The first save writes the new package, with producers updated, before any
				// surface part exists. _fileName is recorded only once this save succeeds.
				project.Save(ProjectSaveOptions.UpdateProducers);
				this._fileName = filePath;

				// The surface part file sits in the package directory, and its file name comes
				// from the options for the surface name Default.
				string path = Path.Combine(this._project.Package.DirectoryPath, Options.Current.GetStandardSurfacePartName("Default"));
				ProjectPart part = project.CreateSurfacePart(path);
				// The part is imported into the root model part and also added to the package's
				// part list, so the saves below write it and the root part references it.
				this._project.Package.RootModelPart.AddImport(part, AddImportOptions.RefreshMembers | AddImportOptions.RefreshParts);

                this._project.Package.Parts.Add(part);

				// The Surface object links the Default name to the part and is registered on the
				// project before the second save, which includes surfaces.
				Surface surface = new Surface();
				surface.Name = "Default";
				surface.Part = part;

				this._project.Surfaces.Add(surface);

				surface.EnsureSelectAllSelector();

				project.Save(ProjectSaveOptions.MainPackage | ProjectSaveOptions.SaveSurface);

				// Reload discards this in-memory project and builds a fresh one from the saved
				// file, so the editor works on what was actually written.
				Reload();
			}
			catch
			{
				// Without this reset, a half-built project would stay in _project and the
				// enablement checks would treat it as open.
				this._project = null;
				throw;
			}
		}

		/// <summary>
		/// Loads _fileName and reports failures in an error box with all nested exception messages.
		/// </summary>
		private void Reload()
		{
			// With a debugger attached, exceptions are left uncaught so the debugger stops where
			// they are thrown.
			if (Debugger.IsAttached)
			{
				SafeReload();
				return;
			}

			try
			{
				SafeReload();
			}
			catch (Exception ex)
			{
				this.ShowError(GalreToRuntimeException.GetAllMessages(ex));
			}
		}

		/// <summary>
		/// Loads the current file, or the most recent one when none is set, and then rebuilds every
		/// view. It throws on load errors; Reload is the wrapper that catches them.
		/// </summary>
		private void SafeReload()
		{
			// With no file set and an empty recent list, nothing loads and the window stays in its
			// empty state.
			if (this._fileName == null)
			{
				if (this._settings.MostRecentFiles.Length == 0)
					return;

				this._fileName = this._settings.MostRecentFiles[0].FilePath;
			}

			// The file joins the recent list before loading is attempted, so a file that fails to
			// load is still listed.
			this._settings.AddRecentFiles(this._fileName);

			this.UpdateTitle();

			this.LoadModel();

			// These panels are revealed only after LoadModel returns, so a load that throws keeps
			// them in their previous visibility.
			this.projectToolStripMenuItem.Visible = true;
			this._propertyGrid.Visible = true;
			this.splitContainer1.Visible = true;

			// Surfaces are built after the model so each host gets surfaces from the newly loaded
			// project.
			this.LoadSurfaces();

			this.UpdateErrors();
		}

		// Its own method: its body names the WPF surface hosts, which Mono cannot compile, so the
		// model load above never has to.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void LoadSurfaces()
		{
			foreach (TabPage page in this.SurfacesTab.TabPages)
			{
				foreach (Control control in page.Controls)
				{
					if (control is ModelerSurfaceHost)
						page.Controls.Remove(control);
				}
			}

			// Clearing the tab pages also drops the designer's DefaultTab placeholder, so after a
			// load there is exactly one tab per project surface.
			this.SurfacesTab.TabPages.Clear();

			// For each surface: build a ribbon host, hook its events, lay out its shapes, then put
			// it on a new tab page.
			foreach (Surface surface in this._project.Surfaces)
			{
                ModelerSurfaceRibbonHost host = new ModelerSurfaceRibbonHost(surface);
                // The change events are subscribed before the first layout, so a host that swaps
                // its surface later still gets its old surface unhooked and its new one hooked.
                host.Host.ModelerSurfaceChanged += this.OnHostModelerSurfaceChanged;
				host.Host.ModelerSurfaceChanging += this.OnHostModelerSurfaceChanging;
				host.Dock = DockStyle.Fill;
				this.HookSurface(host.Host.ModelerSurface);
				// RestoreFromSurface lays out shapes from the positions stored with the surface.
				// AddNewSurface uses None because a new surface has no stored positions.
				host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.RestoreFromSurface);

				host.ButtonClick += new EventHandler(this.OnHostButtonClick);
				host.Host.ModelerSurface.KeyDown += OnModelerSurfaceKeyDown;

				TabPage page = new TabPage(surface.Name);
				page.Name = surface.Name;
				// CurrentSurface, removeSurfaceToolStripMenuItem_Click and SurfacesTab_Click all
				// read the Surface back from this Tag.
				page.Tag = surface;

				SurfacesTab.TabPages.Add(page);

				page.Controls.Add(host);
			}
		}

		/// <summary>
		/// Receives keys from the WPF surface and maps them onto the menu handlers: Shift+Delete
		/// cuts, Delete deletes, and Ctrl+C copies. Modifier state comes from the Windows Forms
		/// Control.ModifierKeys, not from the WPF event.
		/// </summary>
		private void OnModelerSurfaceKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Delete)
			{
				if ((ModifierKeys & Keys.Shift) == Keys.Shift)
					cutToolStripMenuItem_Click(this, EventArgs.Empty);
				else
					deleteToolStripMenuItem_Click(this, EventArgs.Empty);
			}
			else if (e.Key == System.Windows.Input.Key.C && (ModifierKeys & Keys.Control) == Keys.Control)
			{
				copyToolStripMenuItem_Click(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Ribbon buttons the host cannot handle itself come back here, identified by type.
		/// </summary>
		private void OnHostButtonClick(object sender, EventArgs e)
		{
			ModelerSurfaceRibbonButtonType type;

			// When the host handles the click itself, type is not used.
			if (this.CurrentSurfaceRibbonHost.TryHandleButtonClick(sender, e, this, out type))
				return;



			switch (type)
			{
				// These four buttons all show the Model Grid tab. The current selection is loaded
				// by default. NamespaceModelGrid switches to the namespace of a selected BaseType.
				// ProjectModelGrid always loads the project. A null selection falls back to the
				// project.
				case ModelerSurfaceRibbonButtonType.InformationWindow:
				case ModelerSurfaceRibbonButtonType.Properties:
				case ModelerSurfaceRibbonButtonType.ProjectModelGrid:
				case ModelerSurfaceRibbonButtonType.NamespaceModelGrid:
					{
						if (this.CurrentSurfaceHost == null)
							return;

						this.tabControlWindow.SelectTab(this.CollectionsTab);
						object o = FocusUtilities.SelectedObject;

						if (type == ModelerSurfaceRibbonButtonType.NamespaceModelGrid)
						{
							BaseType baseType = FocusUtilities.SelectedObject as BaseType;
							if (baseType != null)
								o = baseType.GetNamespace();
						}
						else if (type == ModelerSurfaceRibbonButtonType.ProjectModelGrid)
						{
							o = this._project;
						}

						if (o == null)
							o = this._project;

						this._modelGrid.LoadObject(o);
						this._modelGrid.SelectNode(o as Node);
						break;
					}
				case ModelerSurfaceRibbonButtonType.AddProducer:
					{
						NewProducer d = new NewProducer(this._project, null);
						d.ShowDialog(this);
						break;
					}

				// With 0 producers an error is shown. With exactly 1, its producer dialog opens
				// directly with that producer as parent. With 2 or more, the user picks the parent
				// first, and cancelling or picking none stops there.
				case ModelerSurfaceRibbonButtonType.AddSubProducer:
					{
						if (this._project.Producers.Count == 0)
						{
							this.ShowError("A sub producer must be attached to a producer. There is no producer defined in the project.");
							return;
						}

						if (this._project.Producers.Count == 1)
						{
							NewProducer d = new NewProducer(this._project, this._project.Producers[0]);
							d.ShowDialog(this);
							return;
						}

						NewSubProducer sp = new NewSubProducer(this._project);
						if (sp.ShowDialog(this) == DialogResult.OK
							&& sp.Producer != null)
						{
							NewProducer d = new NewProducer(this._project, sp.Producer);
							d.ShowDialog(this);
						}
						break;
					}

				case ModelerSurfaceRibbonButtonType.ShapeSearch:
					{
						this.searchToolStripMenuItem_Click(this, EventArgs.Empty);
						break;
					}

				case ModelerSurfaceRibbonButtonType.Import:
					{
						this.importToolStripMenuItem_Click(this, EventArgs.Empty);
						break;
					}

				case ModelerSurfaceRibbonButtonType.Build:
					{
						this.buildToolStripMenuItem_Click(this, EventArgs.Empty);
						break;
					}

				// Writes the current shape layout of the surface, not the project.
				case ModelerSurfaceRibbonButtonType.SaveLayout:
					{
						if (this.CurrentSurfaceHost == null)
							return;

						this.CurrentSurfaceHost.ModelerSurface.SaveLayout();
						break;
					}

				case ModelerSurfaceRibbonButtonType.ViewInferredModel:
					{
						InferredModelForm.ShowModel(this, this._project);
						break;
					}
			}
		}

		/// <summary>
		/// Raised before the host replaces its ModelerSurface. Unhooking the old one here means
		/// events from the discarded surface no longer reach this form.
		/// </summary>
		private void OnHostModelerSurfaceChanging(object sender, EventArgs e)
		{
			ModelerSurfaceHost host = (ModelerSurfaceHost)sender;
			this.UnhookSurface(host.ModelerSurface);
		}

		/// <summary>
		/// Raised after the replacement, so the new surface gets the same handlers the old one had.
		/// </summary>
		private void OnHostModelerSurfaceChanged(object sender, EventArgs e)
		{
			ModelerSurfaceHost host = (ModelerSurfaceHost)sender;
			this.HookSurface(host.ModelerSurface);
		}

		/// <summary>
		/// Asks for relation details after a relation is drawn on the surface, then redraws the
		/// links of the entities involved.
		/// </summary>
		private void OnSurfaceRelationCreated(object sender, RelationCreatedEventArgs e)
		{
			// No dialog opens when either entity is lightweight, or when either property belongs
			// to a lightweight entity or is not persistent.
			if ((e.RelatedEntity != null && e.RelatedEntity.IsLightWeight)
				|| (e.Entity != null && e.Entity.IsLightWeight)
				|| (e.Property != null && (e.Property.Entity.IsLightWeight || !e.Property.IsPersistent))
				|| (e.RelatedProperty != null && (e.RelatedProperty.Entity.IsLightWeight || !e.RelatedProperty.IsPersistent)))
				return;

			NewRelation d = new NewRelation(this._project, e.Entity, e.RelatedEntity, e.Property, e.RelatedProperty, false);

			// Links are refreshed only for entities that have a shape on the current surface.
			if (d.ShowDialog(this) == DialogResult.OK)
			{
				Shape s = this.CurrentSurfaceHost.ModelerSurface.GetShape(d.Entity);
				if (s != null)
					this.CurrentSurfaceHost.ModelerSurface.RefreshLinks(s);

				// For a relation from an entity to itself, the shape is refreshed once.
				if (d.Entity != d.RelatedEntity)
				{
					s = this.CurrentSurfaceHost.ModelerSurface.GetShape(d.RelatedEntity);
					if (s != null)
						this.CurrentSurfaceHost.ModelerSurface.RefreshLinks(s);
				}
			}
		}

		/// <summary>
		/// Reverses HookSurface. A null surface is ignored, because a host may have no surface yet.
		/// </summary>
		private void UnhookSurface(ModelerSurface surface)
		{
			if (surface == null)
				return;

			surface.TypeSet -= new EventHandler<TypeSetEventArgs>(OnSurfaceTypeSet);
			// SelectedObjectChanged is static. Each HookSurface adds one more copy of the handler
			// and each UnhookSurface removes one, so with three hooked surfaces
			// OnSelectedObjectChanged runs three times per change.
			FocusUtilities.SelectedObjectChanged -= new EventHandler(OnSelectedObjectChanged);
			surface.RelationCreated -= new EventHandler<RelationCreatedEventArgs>(this.OnSurfaceRelationCreated);
			surface.EnumerationReferenced -= new EventHandler<EnumerationReferencedEventArgs>(this.OnSurfaceEnumerationReferenced);
			surface.ModelNodeDoubleClicked -= new EventHandler<ModelNodeEventArgs>(OnSurfaceModelNodeDoubleClicked);
			surface.ModelNodeChanged -= new EventHandler<ModelNodeEventArgs>(OnSurfaceModelNodeChanged);
		}

		/// <summary>
		/// Connects the six surface and selection events this form reacts to. Any new event must
		/// also be removed in UnhookSurface, or a replaced surface keeps calling into this form.
		/// </summary>
		private void HookSurface(ModelerSurface surface)
		{
			surface.TypeSet += new EventHandler<TypeSetEventArgs>(OnSurfaceTypeSet);
			FocusUtilities.SelectedObjectChanged += new EventHandler(OnSelectedObjectChanged);
			surface.RelationCreated += new EventHandler<RelationCreatedEventArgs>(this.OnSurfaceRelationCreated);
			surface.EnumerationReferenced += new EventHandler<EnumerationReferencedEventArgs>(this.OnSurfaceEnumerationReferenced);
			surface.ModelNodeDoubleClicked += new EventHandler<ModelNodeEventArgs>(OnSurfaceModelNodeDoubleClicked);
			surface.ModelNodeChanged += new EventHandler<ModelNodeEventArgs>(OnSurfaceModelNodeChanged);
		}

		/// <summary>
		/// Runs when an enumeration is dropped onto a property. The property type changes only
		/// after the user confirms with OK.
		/// </summary>
		private void OnSurfaceEnumerationReferenced(object sender, EnumerationReferencedEventArgs e)
		{
			if (MessageBox.Show(this, "Property '" + e.Property.Name + "' type is currently set to '" + e.Property.OriginalTypeName + "'. Are you sure you want to change it to '" + e.Enumeration.Name + "'?", "Property Type", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
				return;

			// The property stores the enumeration's full CLR type name, not its short name.
			e.Property.TypeName = e.Enumeration.ClrFullTypeName;
			this._propertyGrid.Refresh();
		}

		private void OnSurfaceModelNodeChanged(object sender, ModelNodeEventArgs e)
		{
			this._propertyGrid.Refresh();
		}

		private void OnSurfaceModelNodeDoubleClicked(object sender, ModelNodeEventArgs e)
		{
			this.CurrentSurfaceHost.ModelerSurface.HandleDoubleClick(e.Node);
		}

		private void ShowDetails(Control control)
		{
			this.splitContainer2.Panel2.Controls.Clear();
			this.splitContainer2.Panel2.Controls.Add(control);
		}

		/// <summary>
		/// Handles a type dropped onto a model element. Only Property targets are handled; any
		/// other target gets no caption and is ignored.
		/// </summary>
		private void OnSurfaceTypeSet(object sender, TypeSetEventArgs e)
		{
			string caption = null;

			Property property = e.Target as Property;
			if (property != null)
				caption = "Property '" + property.Name + "'";

			if (caption == null)
				return;

			if (Utilities.FormUtilities.ShowConfirm(this, "Are you sure you want to set " + caption + " type name to '" + e.TypeName + "' ?") != DialogResult.Yes)
				return;

			property.TypeName = e.TypeName;

			// The grid is cleared, refreshed and given the object again so it rebuilds its rows
			// for the new type, while the same object stays selected.
			object o = this._propertyGrid.SelectedObject;
			_propertyGrid.SelectedObject = null;
			_propertyGrid.Refresh();
			_propertyGrid.SelectedObject = o;
		}

		/// <summary>
		/// Follows the surface selection into the property grid. Nothing changes while no surface
		/// tab is active.
		/// </summary>
		private void OnSelectedObjectChanged(object sender, EventArgs e)
		{
			object selectedObject = FocusUtilities.SelectedObject;

			if (this.CurrentSurfaceHost == null || this.CurrentSurfaceHost.ModelerSurface == null)
				return;

			// An object drawn as a shape shows the shape's PropertyGridObject; any other object is
			// wrapped by ModelFilteredTypeDescriptor built from its type; null clears the grid.
			Shape shape = this.CurrentSurfaceHost.ModelerSurface.GetShape(selectedObject);
			if (shape != null)
			{
				_propertyGrid.SelectedObject = shape.PropertyGridObject;
			}
			else if (selectedObject != null)
			{
				ModelFilteredTypeDescriptor ftd = new ModelFilteredTypeDescriptor(selectedObject.GetType());
				selectedObject = ftd.FromComponent(selectedObject);
				_propertyGrid.SelectedObject = selectedObject;
			}
			else
				_propertyGrid.SelectedObject = null;
		}

		/// <summary>
		/// Builds the title from the base title, the file and a dirty mark. For example, the file
		/// model.cfx with unsaved changes gives "&lt;title&gt; - model.cfx *".
		/// </summary>
		private void UpdateTitle()
		{
			string title = Main.title;

			if (this._fileName != null)
				title += " - " + this._fileName;

			if (this._project != null && this._project.IsDirty)
				title += " *";

			this.Text = title;
		}

		/// <summary>
		/// Replaces _project with a new Project loaded from _fileName and points the model grid at
		/// it. It throws if the load fails.
		/// </summary>
		private void LoadModel()
		{
			this._project = new Project();
			this._project.EditorSignature = EditorSignature;
			// The handlers are attached before Load so that changes raised during loading reach
			// them.
			this._project.PropertyChanged += new PropertyChangedEventHandler(OnProjectPropertyChanged);
			this._project.NamespaceChanged += new EventHandler<NamespaceChangedEventArgs>(OnProjectNamespaceChanged);
			this._project.Types.ListChanged += new ListChangedEventHandler(OnTypesListChanged);

			Options options = Options.Current;

			// The load always looks in the producers' local path, adds build services and makes a
			// backup. The Find option is added only when the search engine is enabled in the
			// options.
			ProjectLoadOptions loadOptions = ProjectLoadOptions.SearchProducerLocalPath | ProjectLoadOptions.AddBuildServices | ProjectLoadOptions.AutoBackup;

			if (options.UseSearchEngine)
				loadOptions |= ProjectLoadOptions.Find;

			this._project.Load(this._fileName, loadOptions);

			this._modelGrid.Project = this._project;
			this._propertyGrid.SelectedObject = null;
		}

		private void OnTypesListChanged(object sender, ListChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs when types change namespace. When the namespace's default part does not already
		/// hold all its types, the user chooses where they go.
		/// </summary>
		private void OnProjectNamespaceChanged(object sender, NamespaceChangedEventArgs e)
		{
			if (e.Namespace.DefaultPartContainsAllTypes())
				return;

			NamespaceTypesPart part = new NamespaceTypesPart(e.Namespace, NamespaceTypesPartMode.SetDefaultPart);
			if (part.ShowDialog(this) == DialogResult.Cancel)
				return;

			// Without a default part, the types move to the part picked in the dialog, or stay
			// where they are if none is picked. With a default part, they always move there,
			// whatever was picked.
			if (e.Namespace.DefaultPart == null)
			{
				if (part.SelectedPart != null)
					e.Namespace.ChangePart(part.BaseTypes, part.SelectedPart);
			}
			else
				e.Namespace.ChangePart(part.BaseTypes, e.Namespace.DefaultPart);
		}

		/// <summary>
		/// CodeBase is a file URI, so the last segment is the executable's file name. This gives
		/// "Name=&lt;exe file name&gt;;Version=&lt;informational version&gt;", which is stamped on
		/// every project this form creates or loads.
		/// </summary>
		private string EditorSignature
		{
			get
			{
				Uri uri = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
				return "Name=" + uri.Segments[uri.Segments.Length - 1] + ";Version=" + AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly());
			}
		}

		private void OnProjectNodeChanged(object sender, NodeChangedEventArgs e)
		{
			this.UpdateErrors();
		}

		/// <summary>
		/// Only IsDirty changes affect the title, which adds or removes the trailing " *".
		/// </summary>
		private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDirty")
				this.UpdateTitle();
		}

		/// <summary>
		/// The error list is refreshed only while background compilation is on; otherwise it keeps
		/// its last contents.
		/// </summary>
		private void UpdateErrors()
		{
			if (!Options.Current.BackgroundCompilation)
				return;

			this._errors.Parse(this._project);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The designer's dummy entry is replaced each time the submenu opens, so the list always
		/// reflects the current settings.
		/// </summary>
		private void recentFilesToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			recentFilesToolStripMenuItem.DropDown.Items.Clear();

			foreach (RecentFile recent in this._settings.MostRecentFiles)
			{
				ToolStripItem item = recentFilesToolStripMenuItem.DropDown.Items.Add(recent.MenuItemCaption);
				item.Click += new EventHandler(ItemClick);
			}
		}

		private void Open()
		{
			OpenFileDialog d = new OpenFileDialog();
			d.Multiselect = false;
			d.CheckFileExists = true;
			d.Filter = PackageFilePathEditor.PackageFilter;

			if (d.ShowDialog(this) != DialogResult.OK)
				return;

			this._fileName = d.FileName;
			this.Reload();
		}

		/// <summary>
		/// The file path is rebuilt from the clicked caption, so MenuItemCaption and the RecentFile
		/// string constructor must round-trip.
		/// </summary>
		private void ItemClick(object sender, EventArgs e)
		{
			RecentFile recent = new RecentFile(((ToolStripItem)sender).Text);
			this._fileName = recent.FilePath;
			this.Reload();
		}

		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Reload();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Open();
		}

		/// <summary>
		/// Every project-dependent File command is disabled while _project is null, and Recent
		/// Files is disabled when the list is empty.
		/// </summary>
		private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			this.recentFilesToolStripMenuItem.Enabled = this._settings.MostRecentFiles.Length > 0;
			this.saveAsImageToolStripMenuItem.Enabled = this._project != null;
			this.saveAsToolStripMenuItem.Enabled = this._project != null;
			this.closeToolStripMenuItem.Enabled = this._project != null;
			this.saveToolStripMenuItem.Enabled = this._project != null;
			this.openFolderToolStripMenuItem.Enabled = this._project != null;
		}

		/// <summary>
		/// Suggests "&lt;DefaultNamespace&gt;.png". Only the chosen file name is passed to
		/// SaveAsImage; the selected filter index is not.
		/// </summary>
		private void saveAsImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			SaveFileDialog d = new SaveFileDialog();
			d.CheckPathExists = true;
			d.ValidateNames = true;
			d.FileName = this._project.DefaultNamespace + ".png";
			d.DefaultExt = ".png";
			d.Filter = "Portable Network Graphics files (.png)|*.png|Bitmap files (.bmp)|*.bmp|Gif files (.gif)|*.gif|Media photo files (.wdp)|*.wdp|Jpeg files (.jpg)|*.jpg|Tiff files (.tiff)|*.tiff";

			if (d.ShowDialog(this) != DialogResult.OK)
				return;

			this.CurrentSurfaceHost.ModelerSurface.SaveAsImage(d.FileName);
		}

		/// <summary>
		/// Cancelling the dialog leaves the current project open.
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			NewProject d = new NewProject();

			if (d.ShowDialog(this) != DialogResult.OK)
				return;

			this.New(d.DefaultNamespace, d.FilePath);
		}

		/// <summary>
		/// Zooms to and focuses the shape of the found object. A result with no shape on this
		/// surface does nothing.
		/// </summary>
		private void searchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			object o = this.CurrentSurfaceHost.ModelerSurface.Search();
			Shape shape = this.CurrentSurfaceHost.ModelerSurface.GetShape(o);
			if (shape != null)
			{
				shape.ZoomTo();
				FocusUtilities.Focus(shape);
			}
		}

		/// <summary>
		/// Switches to the Output tab, clears it, saves, then builds; each builder message is
		/// appended as it arrives.
		/// </summary>
		private void buildToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			this.tabControlWindow.SelectTab(this.OutputTab);
			this._output.Text = string.Empty;

			// Saving first lets the build work from the model as it is on disk, including edits
			// not yet saved.
			this.saveToolStripMenuItem_Click(this, EventArgs.Empty);

			Builder builder = new Builder();
			builder.Output += OnBuilderOutput;
			builder.Build(this._project);
		}

		/// <summary>
		/// Each line is stamped with the local time when it is appended.
		/// </summary>
		private void OnBuilderOutput(object sender, BuilderOutputEventArgs e)
		{
			this._output.AppendText(DateTime.Now + ": " + e.Text + Environment.NewLine);
		}

		/// <summary>
		/// Drops the project and file references and hides the editing panels. The surface tabs
		/// stay inside the hidden split container until the next load replaces them.
		/// </summary>
		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this._project = null;
			this._fileName = null;

			this.projectToolStripMenuItem.Visible = false;
			this._propertyGrid.Visible = false;
			this._propertyGrid.SelectedObject = null;
			this.splitContainer1.Visible = false;

			this.UpdateTitle();
		}

		private void AddNode(Node node)
		{
			this.CurrentSurfaceHost.ModelerSurface.AddNode(node);
		}

		private void newEntityToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewEntity();
		}

		/// <summary>
		/// Writes the project to a hidden scratch folder next to the package and opens the result.
		/// For example, a package in folder D with root part Model.cfp is saved as
		/// D\$cfm$.tmp\Model.xml.
		/// </summary>
		private void SaveAndView(ProjectSaveOptions options)
		{
			if (this._project == null)
				return;

			string temp = Path.Combine(Path.GetDirectoryName(this._project.Package.FilePath), "$cfm$.tmp");
			string outputPath = Path.Combine(temp, Path.GetFileName(this._project.Package.RootModelPart.AbsoluteFilePath));
			outputPath = Path.ChangeExtension(outputPath, ".xml");
			IOUtilities.PathCreateDirectory(outputPath);

			DirectoryInfo di = new DirectoryInfo(temp);
			// The scratch folder is marked hidden each time, because
			// IOUtilities.PathCreateDirectory may have just created it.
			di.Attributes |= FileAttributes.Hidden;

			// Any previous output is deleted first, so the file opened afterwards comes from this
			// save.
			IOUtilities.PathDelete(outputPath);

			// The copy keeps the stored editor signature and includes surfaces, whatever options
			// the caller passed.
			options |= ProjectSaveOptions.KeepEditorSignature | ProjectSaveOptions.SaveSurface;
			_project.Package.Save(outputPath, options);

			// As in Reload, a debugger run lets load errors propagate; otherwise only the message
			// is shown.
			if (Debugger.IsAttached)
			{
				LoadAndView(outputPath);
			}
			else
			{
				try
				{
					LoadAndView(outputPath);
				}
				catch (Exception ex)
				{
					this.ShowError(ex.Message);
				}
			}
		}

		/// <summary>
		/// The saved file is loaded into a throwaway Project first, so a file that cannot be loaded
		/// raises an error instead of being opened.
		/// </summary>
		private static void LoadAndView(string filePath)
		{
			Project project = new Project();
			project.Load(filePath, ProjectLoadOptions.SearchProducerLocalPath | ProjectLoadOptions.AutoBackup);
			WindowsUtilities.OpenInternetExplorer(filePath);
		}

		private void viewAsXmlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.SaveAndView(ProjectSaveOptions.MainPackage);
		}

		internal void ShowError(string text)
		{
			Main.ShowError(this, text);
		}

		/// <summary>
		/// Static, so other windows can show errors with the same caption, "&lt;title&gt; Error".
		/// </summary>
		internal static void ShowError(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, Main.title + " Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Both XML views need an open project and are always enabled or disabled together.
		/// </summary>
		private void toolsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			this.viewAsXmlToolStripMenuItem.Enabled = this._project != null;
			this.viewAsXmlToolStripMenuItem1.Enabled = this.viewAsXmlToolStripMenuItem.Enabled;
		}

		private void aboutCodeFluentPortableModelerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			AboutBox d = new AboutBox();
			d.ShowDialog(this);
		}

		/// <summary>
		/// Sets the Project menu and the surface right-click menu for the current selection; the
		/// two share this ContextMenuStrip. With no surface tab, items keep the state they had last
		/// time.
		/// </summary>
		private void projectContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			// Only Entity counts here despite the name, so instance, method, property and view
			// commands need an entity selected.
			bool isEntityOrType = FocusUtilities.SelectedObject is Entity;
			bool isProperty = FocusUtilities.SelectedObject is Property;
			bool isMethod = FocusUtilities.SelectedObject is GalreTo.Model.Code.Method;
			bool isEnumeration = FocusUtilities.SelectedObject is Enumeration;
			bool isEnumerationValue = FocusUtilities.SelectedObject is EnumerationValue;
			bool isNamespace = FocusUtilities.SelectedObject is Namespace;

			// Context Tasks is rebuilt before its Enabled state is read, so the state matches the
			// current selection.
			SetupContextActions();

			this.conceptActionsToolStripMenuItem.Enabled = this.conceptActionsToolStripMenuItem.DropDownItems.Count > 0;

			// Removing from the surface needs an entity, enumeration or namespace selected and a
			// surface whose selectors are editable.
			this.removeFromSurfaceToolStripMenuItem.Enabled = (isEntityOrType || isEnumeration || isNamespace) && this.CurrentSurface.HasEditableSelectors;

			this.newEntityToolStripMenuItem.Enabled = true;
			this.newEnumerationToolStripMenuItem.Enabled = true;
			this.newInstanceToolStripMenuItem.Enabled = isEntityOrType;
			this.newMethodToolStripMenuItem.Enabled = isEntityOrType;
			this.newPropertyToolStripMenuItem.Enabled = isEntityOrType;
			this.newValueToolStripMenuItem.Enabled = isEnumeration;
			this.newViewToolStripMenuItem.Enabled = isEntityOrType;
			this.newAttributeToolStripMenuItem.Enabled = (isEntityOrType || isEnumeration || isMethod || isProperty || isEnumerationValue);

			this.deleteToolStripMenuItem.Enabled = this.CurrentSurfaceHost.ModelerSurface.CanDeleteSelectedNode;

            // Cut follows Delete and Copy as Xml follows Copy, because cut is copy followed by
            // delete.
            this._cutToolStripMenuItem.Enabled = this.deleteToolStripMenuItem.Enabled;
			this._copyToolStripMenuItem.Enabled = this.CurrentSurfaceHost.ModelerSurface.CanCopySelectedNode;
			this.copyAsXmlToolStripMenuItem.Enabled = this._copyToolStripMenuItem.Enabled;

			// Paste and Paste Special depend only on clipboard content, not on the selection.
			this._pasteToolStripMenuItem.Enabled = ClipboardUtilities.HasData();
			this.pasteSpecialToolStripMenuItem.Enabled = ClipboardUtilities.HasData();
			this.removeSurfaceToolStripMenuItem.Enabled = true;
		}

		private void newEnumerationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewEnumeration();
		}

		private void newInstanceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			// The target entity is looked up from the selected node with
			// Node.GetParentNode<Entity> instead of being cast from it. Method, property and view
			// use the same lookup.
			this.CurrentSurfaceHost.ModelerSurface.AddNewInstance(Node.GetParentNode<Entity>(FocusUtilities.SelectedObject as Node));
		}

		private void newMethodToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewMethod(Node.GetParentNode<Entity>(FocusUtilities.SelectedObject as Node));
		}

		private void newPropertyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewProperty(Node.GetParentNode<Entity>(FocusUtilities.SelectedObject as Node));
		}

		private void newRuleToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			// Rules are passed the selected node directly, with no lookup of a parent entity.
			this.CurrentSurfaceHost.ModelerSurface.AddNewRule(FocusUtilities.SelectedObject as Node);
		}

		private void newViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewView(Node.GetParentNode<Entity>(FocusUtilities.SelectedObject as Node));
		}

		private void namespaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.RearrangeSelectedGroup();
		}

		/// <summary>
		/// Group and Overlapping Groups both need a group selected on the surface; the Surface item
		/// is not changed here.
		/// </summary>
		private void arrangeToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null || this.CurrentSurfaceHost.ModelerSurface == null)
				return;

			GroupShape group = this.CurrentSurfaceHost.ModelerSurface.GetSelectedGroup();
			this.namespaceToolStripMenuItem.Enabled = group != null;
			this.overlappingNamespacesToolStripMenuItem.Enabled = this.namespaceToolStripMenuItem.Enabled;
		}

		private void surfaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			// None lays out the whole surface again without restoring stored positions.
			this.CurrentSurfaceHost.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		private void newValueToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewEnumerationValue(Node.GetParentNode<Enumeration>(FocusUtilities.SelectedObject as Node));
		}

		private void viewAsXmlToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			this.SaveAndView(ProjectSaveOptions.MainPackageKeepIndentation);
		}

		private void overlappingNamespacesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.MoveSelectedGroupOverlappingGroups();
		}

		/// <summary>
		/// Saves the main package with its surfaces, then updates the title so the dirty mark can
		/// clear.
		/// </summary>
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			this._project.Package.Save(ProjectSaveOptions.MainPackage
										| ProjectSaveOptions.SaveSurface);
			this.UpdateTitle();
		}

		/// <summary>
		/// Writes the package to a new path. _fileName and the title are not changed, so a later
		/// Save or Reload still uses the previous file.
		/// </summary>
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			SaveFileDialog d = new SaveFileDialog();
			d.CheckPathExists = true;
			d.ValidateNames = true;
			d.FileName = this._project.DefaultNamespace;
			d.AddExtension = true;
			d.SupportMultiDottedExtensions = true;
			d.Filter = "CodeFluent Entities Package (.cfx)|*.cfx|Zip File (.zip)|*.zip|Xml files (.xml)|*.xml";

			if (d.ShowDialog(this) != DialogResult.OK)
				return;

			string path = d.FileName;
			ProjectSaveOptions so = ProjectSaveOptions.MainPackage | ProjectSaveOptions.SaveSurface;
			string extension = Path.GetExtension(d.FileName);
			// Extensions are compared case-insensitively. "Model.ZIP" is kept as is, while
			// "Model.txt" becomes "Model.txt.xml".
			if (string.Compare(extension, ".cfx", StringComparison.OrdinalIgnoreCase) != 0
				&& string.Compare(extension, ".zip", StringComparison.OrdinalIgnoreCase) != 0
				&& string.Compare(extension, ".xml", StringComparison.OrdinalIgnoreCase) != 0)
			{
				path += ".xml";
			}

			this._project.Package.Save(path, so);
		}

		/// <summary>
		/// Runs the importer wizard. A wizard that closes with errors changes nothing here.
		/// </summary>
		private void importToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ImporterWizard d = new ImporterWizard();
			d.Project = this._project;

			if (d.ShowDialog(this) != DialogResult.OK)
				return;

			if (d.HasErrors)
				return;

			// With an open project, the imported part is referenced from the root part and the
			// selected surface is laid out again. Without one, the imported part becomes the file
			// that is opened.
			if (this._project != null)
			{
				this._project.Package.RootModelPart.AddImport(d.ImporterDescriptorElement.Importer.TargetPart, AddImportOptions.RefreshMembers | AddImportOptions.RefreshParts);
                if (this.CurrentSurfaceHost != null)
					this.CurrentSurfaceHost.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
            }
			else
			{
				this._fileName = d.ImporterDescriptorElement.Importer.TargetPart.AbsoluteFilePath;
				this.Reload();
			}
		}

		/// <summary>
		/// Copy must run before delete, because the delete removes the selection that copy reads.
		/// </summary>
		private void cutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			copyToolStripMenuItem_Click(sender, e);
			deleteToolStripMenuItem_Click(sender, e);
		}

		/// <summary>
		/// Puts the selected object on the clipboard in the form used by paste; Copy as Xml adds
		/// CopyAsString to the same call.
		/// </summary>
		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			Node.CopyToClipboard(FocusUtilities.SelectedObject,
									  ClipboardOptions.CollectionType | ClipboardOptions.DropDown,
									  ProjectSaveOptions.MainPackage);
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.PasteFromClipboard();
		}

		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.DeleteSelectedNode();
		}

		private void copyAsXmlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			Node.CopyToClipboard(FocusUtilities.SelectedObject,
									  ClipboardOptions.CollectionType | ClipboardOptions.DropDown | ClipboardOptions.CopyAsString,
									  ProjectSaveOptions.MainPackage);
		}

		private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OptionsForm f = new OptionsForm();
			f.ShowDialog(this);
		}

		/// <summary>
		/// Shows the current selection in the Model Grid tab and selects its node there.
		/// </summary>
		private void modelGridToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.tabControlWindow.SelectTab(this.CollectionsTab);
			this._modelGrid.LoadObject(FocusUtilities.SelectedObject);
			this._modelGrid.SelectNode(FocusUtilities.SelectedObject as Node);
		}

		/// <summary>
		/// ChangeLayout swaps the host's surface, which raises ModelerSurfaceChanging and
		/// ModelerSurfaceChanged, so the event wiring follows the new surface.
		/// </summary>
		private void namespacesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ModelerSurfaceHost host = this.CurrentSurfaceHost;
			if (host == null)
				return;

			host.ChangeLayout(ModelerSurfaceLayout.Namespaces, ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Switches to a solar layout without saving the layout, centers it on the selected
		/// BaseType (or on nothing if the selection is not a BaseType), then lays out. The cast
		/// relies on ChangeLayout having installed a SolarSurface.
		/// </summary>
		private void solarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ModelerSurfaceHost host = this.CurrentSurfaceHost;
			if (host == null)
				return;

			host.ChangeLayout(ModelerSurfaceLayout.Solar, ModelerSurfaceLayoutOptions.DontSaveLayout);
			((SolarSurface)host.ModelerSurface).Center = FocusUtilities.SelectedObject as BaseType;
			host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Both layout items start disabled, so they stay disabled when there is no surface tab.
		/// </summary>
		private void viewsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			this.namespacesToolStripMenuItem.Enabled = false;
			this.solarToolStripMenuItem.Enabled = false;

			ModelerSurfaceHost host = this.CurrentSurfaceHost;
			if (host == null)
				return;

			// The namespaces layout is offered only when it is not already the current one.
			this.namespacesToolStripMenuItem.Enabled = !(host.Child is NamespacesSurface);

			// With a BaseType selected, Solar is always enabled and names that type, so an open
			// solar layout can be centered again. Without one, Solar is offered only when not
			// already shown.
			BaseType baseType = FocusUtilities.SelectedObject as BaseType;
			if (baseType != null)
			{
				this.solarToolStripMenuItem.Text = "&Solar Layout on '" + baseType.Name + "'";
				this.solarToolStripMenuItem.Enabled = true;
			}
			else
			{
				this.solarToolStripMenuItem.Text = "&Solar Layout";
				this.solarToolStripMenuItem.Enabled = !(host.Child is SolarSurface);
			}
		}

		/// <summary>
		/// Only Cancel aborts; any other dialog result adds the surface the dialog returns.
		/// </summary>
		private void addNewSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			NewSurface s = new NewSurface(this._project, null, null);

			if (s.ShowDialog(this) == DialogResult.Cancel)
				return;

			this.AddNewSurface(s.Surface);
		}

		/// <summary>
		/// Same wiring as SafeReload, except the first layout uses None instead of RestoreFromSurface.
		/// </summary>
		private void AddNewSurface(Surface surface)
		{
            ModelerSurfaceRibbonHost host = new ModelerSurfaceRibbonHost(surface);
            host.ButtonClick += new EventHandler(this.OnHostButtonClick);
			host.Host.ModelerSurfaceChanged += this.OnHostModelerSurfaceChanged;
			host.Host.ModelerSurfaceChanging += this.OnHostModelerSurfaceChanging;
			host.Dock = DockStyle.Fill;
			this.HookSurface(host.Host.ModelerSurface);
			host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);

			TabPage page = new TabPage(surface.Name);
			// The Surface goes in the Tag as in LoadSurfaces, so CurrentSurface and removal work
			// on this tab too.
			page.Tag = surface;
			page.Name = surface.Name;

			SurfacesTab.TabPages.Add(page);

			page.Controls.Add(host);
		}

		/// <summary>
		/// Removes the selected surface from the project and then its tab. A tab whose Tag is not a
		/// Surface is only removed from the view.
		/// </summary>
		private void removeSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.SurfacesTab.SelectedTab == null)
				return;

			Surface surface = this.SurfacesTab.SelectedTab.Tag as Surface;
			if (surface != null)
				this._project.Surfaces.Remove(surface);

			this.SurfacesTab.TabPages.Remove(this.SurfacesTab.SelectedTab);
		}

		private void SetSurfacePropertyNameFormat(ModelerSurfaceHost host, string format)
		{
			if (host == null)
				return;

			string old = host.ModelerSurface.PropertyNameFormat;
			if (old == format)
				return;

			host.ModelerSurface.PropertyNameFormat = format;
			host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Only Cancel aborts; a null choice is ignored in SelectPropertyFormatString.
		/// </summary>
		private void customMemberFormatToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FormatStringChooser d = new FormatStringChooser(typeof(Property));

			if (d.ShowDialog(this) == DialogResult.Cancel)
				return;

			SelectPropertyFormatString(d.SelectedFormatString);
		}

		/// <summary>
		/// Rebuilds the list of known property formats above the separator every time the menu
		/// opens; the separator and Choose... stay in place.
		/// </summary>
		private void memberFormatToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// Holding Ctrl+Shift while opening resets the stored list to the known formats and
			// clears the chosen format, and the reset is saved to configuration.
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
			{
				Options o = Options.Current;
				o.PropertyFormatStrings = FormatString.KnownPropertyStrings;
				o.PropertyNameFormat = null;
				o.SerializeToConfiguration();
			}

			// Generated items are the ones before the first separator. For example, with three
			// formats the separator is at index 3, so the next opening counts 3 and removes index
			// 0 three times.
			int count = 0;

			foreach (ToolStripItem item in this.memberFormatToolStripMenuItem.DropDownItems)
			{
				if (item is ToolStripSeparator)
					break;

				count++;
			}

			for (int i = 0; i < count; i++)
			{
				this.memberFormatToolStripMenuItem.DropDownItems.RemoveAt(0);
			}

			count = 0;

			Options options = Options.Current;

			// Each format is inserted at the next index from 0, so the items stay in the same
			// order as the options. The caption is the Description, or the Text when the
			// Description is empty.
			foreach (FormatString formatString in options.PropertyFormatStrings)
			{
				string text = formatString.Description;
				if (string.IsNullOrEmpty(text))
					text = formatString.Text;

				ToolStripMenuItem item = new ToolStripMenuItem(text);
				item.Tag = formatString;
				item.Click += new EventHandler(OnPropertyFormatStringItemClick);

				// The format matching the stored choice is shown checked.
				if (formatString.Text == options.PropertyNameFormat)
					item.Checked = true;

				this.memberFormatToolStripMenuItem.DropDownItems.Insert(count++, item);
			}
		}

		/// <summary>
		/// Applies a property format to the selected surface and stores it as the default format in
		/// the options.
		/// </summary>
		private void SelectPropertyFormatString(FormatString formatString)
		{
			if (formatString == null)
				return;

			Options o = Options.Current;

			FormatString[] formatStrings = o.PropertyFormatStrings;
			// When no list exists yet, the chosen format becomes its only entry.
			if (formatStrings == null)
				o.PropertyFormatStrings = new FormatString[] { formatString };
			else
				o.PropertyFormatStrings = formatStrings;

			// If the surface already uses this format, nothing is stored and no layout happens.
			string oldFormat = this.CurrentSurfaceHost.ModelerSurface.PropertyNameFormat;
			if (oldFormat == formatString.Text)
				return;

			// The choice is saved to configuration before the surface changes, then the surface is
			// laid out with the new format.
			o.PropertyNameFormat = formatString.Text;

			o.SerializeToConfiguration();

			this.CurrentSurfaceHost.ModelerSurface.PropertyNameFormat = formatString.Text;
			this.CurrentSurfaceHost.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		private void OnPropertyFormatStringItemClick(object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			SelectPropertyFormatString((FormatString)item.Tag);
		}

		/// <summary>
		/// Saves only the selected surface's part file, not the package; it does nothing when the
		/// surface has no part.
		/// </summary>
		private void saveSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Surface surface = this.CurrentSurface;
			if (surface == null || surface.Part == null)
				return;

			surface.Part.Save();
		}

		/// <summary>
		/// Clicking the tab strip shows the selected Surface itself in the property grid.
		/// </summary>
		private void SurfacesTab_Click(object sender, EventArgs e)
		{
			Surface surface = this.CurrentSurface;
			if (surface == null)
				return;

			this._propertyGrid.SelectedObject = surface;
		}

		private void openFolderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._project == null || this._project.Package.DirectoryPath == null)
				return;

			WindowsUtilities.OpenExplorer(this._project.Package.DirectoryPath);
		}

		private void customHeaderFormatToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FormatStringChooser d = new FormatStringChooser(typeof(Entity));

			if (d.ShowDialog(this) == DialogResult.Cancel)
				return;

			SelectEntityFormatString(d.SelectedFormatString);
		}

		/// <summary>
		/// Same rebuild as the property format menu, but for entity formats and the entity name
		/// format; Ctrl+Shift resets them the same way.
		/// </summary>
		private void headerFormatToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
			{
				Options o = Options.Current;
				o.EntityFormatStrings = FormatString.KnownEntityStrings;
				o.EntityNameFormat = null;
				o.SerializeToConfiguration();
			}

			int count = 0;

			foreach (ToolStripItem item in this.headerFormatToolStripMenuItem.DropDownItems)
			{
				if (item is ToolStripSeparator)
					break;

				count++;
			}

			for (int i = 0; i < count; i++)
			{
				this.headerFormatToolStripMenuItem.DropDownItems.RemoveAt(0);
			}

			count = 0;

			Options options = Options.Current;

			foreach (FormatString formatString in options.EntityFormatStrings)
			{
				string text = formatString.Description;
				if (string.IsNullOrEmpty(text))
					text = formatString.Text;

				ToolStripMenuItem item = new ToolStripMenuItem(text);
				item.Tag = formatString;
				item.Click += new EventHandler(OnEntityFormatStringItemClick);

				if (formatString.Text == options.EntityNameFormat)
					item.Checked = true;

				this.headerFormatToolStripMenuItem.DropDownItems.Insert(count++, item);
			}
		}

		/// <summary>
		/// Entity counterpart of SelectPropertyFormatString, with the same null handling, the same
		/// no-change check and the same order of save before layout.
		/// </summary>
		private void SelectEntityFormatString(FormatString formatString)
		{
			if (formatString == null)
				return;

			Options o = Options.Current;

			FormatString[] formatStrings = o.EntityFormatStrings;
			if (formatStrings == null)
				o.EntityFormatStrings = new FormatString[] { formatString };
			else
				o.EntityFormatStrings = formatStrings;

			string oldFormat = this.CurrentSurfaceHost.ModelerSurface.EntityNameFormat;
			if (oldFormat == formatString.Text)
				return;

			o.EntityNameFormat = formatString.Text;

			o.SerializeToConfiguration();

			this.CurrentSurfaceHost.ModelerSurface.EntityNameFormat = formatString.Text;
			this.CurrentSurfaceHost.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		private void OnEntityFormatStringItemClick(object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			SelectEntityFormatString((FormatString)item.Tag);
		}

		private void treeLayoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ModelerSurfaceHost host = this.CurrentSurfaceHost;
			if (host == null)
				return;

			host.ChangeLayout(ModelerSurfaceLayout.Tree, ModelerSurfaceLayoutOptions.DontSaveLayout);
			((TreeSurface)host.ModelerSurface).Orientation = WalkerOrientation.East;
			((TreeSurface)host.ModelerSurface).Center = FocusUtilities.SelectedObject as BaseType;
			host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Fills Context Tasks for the selection: a rename action for a namespace, two
		/// project-level actions for the project, nothing otherwise.
		/// </summary>
		private void SetupContextActions()
		{
			this.conceptActionsToolStripMenuItem.DropDownItems.Clear();

			ModelerSurfaceHost surfaceHost = this.CurrentSurfaceHost;
			if (surfaceHost == null)
				return;
			object selectedObject = FocusUtilities.SelectedObject;

			// A namespace gets a single Rename action; the anonymous delegate captures ns, the
			// namespace selected when the menu opened.
			if (selectedObject is Namespace)
			{
				Namespace ns = (Namespace)selectedObject;

				this.conceptActionsToolStripMenuItem.DropDownItems.Add("&Rename Namespace", ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentRename), delegate(object sender, EventArgs e)
				{
					NewName n = new NewName(ns.FullName);
					if (n.ShowDialog(this) == DialogResult.OK)
					{
						// The input goes through ConvertUtilities.Nullify, and a null result means
						// no rename.
						string name = ConvertUtilities.Nullify(n.textBoxName.Text, true);

						// Names are compared case-insensitively, so entering the current name in
						// another case changes nothing.
						if (name != null && string.Compare(name, ns.FullName, StringComparison.OrdinalIgnoreCase) != 0)
						{
							Namespace[] namespaces = this._project.AllNamespaces;
							// A case-insensitive clash with another namespace offers to merge into
							// it. For example, renaming "A.B" to "a.c" while "A.C" exists asks
							// first; OK renames to the existing "A.C", and Cancel aborts.
							foreach (Namespace tns in namespaces)
							{
								if (string.Compare(name, tns.FullName, StringComparison.OrdinalIgnoreCase) == 0)
								{
									if (MessageBox.Show(this, "There is already a namespace named '" + name + "'. Do you want to move types in the '" + ns.FullName + "' namespace into the '" + tns.FullName + "' namespace?", "Namespace Rename", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
										name = tns.FullName;
									else
										name = null;
								}
							}

							if (name != null)
								ns.ChangeName(name);
						}
					}
				});

				return;
			}

			// The project gets actions for its resources and for membership entities; the handlers
			// check that a project is open again when run.
			if (selectedObject is Project)
			{
				this.conceptActionsToolStripMenuItem.DropDownItems.Add("&Project Resources", ImageLibrary.GetImage(ImageLibraryIndex.XmlEditor), OnAddGlobalResource);
				this.conceptActionsToolStripMenuItem.DropDownItems.Add("&Manage Membership Entities", ImageLibrary.GetImage(ImageLibraryIndex.CodeFluentMembership), OnAddMembershipEntities);
			}
		}

		private void OnAddMembershipEntities(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			MembershipEntities m = new MembershipEntities(this._project);
			m.ShowDialog(this);
		}

		private void OnAddGlobalResource(object sender, EventArgs e)
		{
			if (this._project == null)
				return;

			ModelGridEditor.ShowDialog(this, this._project, "Messages");
		}

		/// <summary>
		/// Unlike Shape Search, the result is resolved to its container shape, and the found node
		/// is also selected in that shape's tree view.
		/// </summary>
		private void modelSearchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			object o = this.CurrentSurfaceHost.ModelerSurface.ModelSearch();
			ContainerShape shape = this.CurrentSurfaceHost.ModelerSurface.GetContainerShape(o);
			if (shape != null)
			{
				shape.ZoomTo();
				FocusUtilities.Focus(shape);
				shape.SelectModelTreeViewNode(o as Node);
			}
		}

		private void openConfigurationFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			WindowsUtilities.OpenInternetExplorer(Options.ConfigurationFilePath);
		}

		private void fontsAndColorsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FontsAndColorsOptionsForm form = new FontsAndColorsOptionsForm();
			form.ShowDialog(this);
		}

		private void newAttributeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewAttribute(FocusUtilities.SelectedObject as Node);
		}

		/// <summary>
		/// Repeats the editable-selectors check made when the menu opened, because the selected tab
		/// may have changed since.
		/// </summary>
		private void removeFromSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!this.CurrentSurface.HasEditableSelectors)
				return;

			this.CurrentSurfaceHost.ModelerSurface.Remove(GalreTo.Modeler.Utilities.FocusUtilities.SelectedObject);
		}

		private void newRelationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.CurrentSurfaceHost == null)
				return;

			this.CurrentSurfaceHost.ModelerSurface.AddNewRelation(FocusUtilities.SelectedObject as Node);
		}

		/// <summary>
		/// Holds the designer components, such as the context menu, so Dispose can release them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutCodeFluentPortableModelerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ContextMenuStrip projectContextMenuStrip;
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.ToolStripMenuItem recentFilesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem dummyToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem saveAsImageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem projectToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newEntityToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newEnumerationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newRuleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newPropertyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newMethodToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newInstanceToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem buildToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewAsXmlToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem arrangeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem namespaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem surfaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem newValueToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewAsXmlToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem overlappingNamespacesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteSpecialToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyAsXmlToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		private System.Windows.Forms.TabControl tabControlWindow;
		private System.Windows.Forms.TabPage ErrorsTab;
		private System.Windows.Forms.TabPage OutputTab;
		private System.Windows.Forms.TabPage CollectionsTab;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.TabControl SurfacesTab;
		private System.Windows.Forms.TabPage DefaultTab;
		private System.Windows.Forms.ToolStripMenuItem layoutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem namespacesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem solarToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
		private System.Windows.Forms.ToolStripMenuItem addNewSurfaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveSurfaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem memberFormatToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
		private System.Windows.Forms.ToolStripMenuItem customMemberFormatToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeSurfaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeFromSurfaceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem headerFormatToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
		private System.Windows.Forms.ToolStripMenuItem customHeaderFormatToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
		private System.Windows.Forms.ToolStripMenuItem newViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem conceptActionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem modelSearchToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
		private System.Windows.Forms.ToolStripMenuItem openConfigurationFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fontsAndColorsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newAttributeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem modelGridToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newRelationToolStripMenuItem;

		/// <summary>
		/// Disposes the designer components when disposing is true, then lets the base Form release
		/// the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The editing split container starts hidden until a file loads.
		/// projectContextMenuStrip serves both as the Project menu's drop-down and as the
		/// right-click menu of the surface panel. DefaultTab is a placeholder that LoadSurfaces
		/// removes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.recentFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dummyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newAttributeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newEntityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newEnumerationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newInstanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newMethodToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newPropertyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newRuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.conceptActionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeFromSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.modelGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.arrangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.namespaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.overlappingNamespacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.surfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.layoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.namespacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.solarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
			this.saveSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
			this.removeSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addNewSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.headerFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
			this.customHeaderFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.memberFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
			this.customMemberFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.copyAsXmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteSpecialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.modelSearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.buildToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fontsAndColorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
			this.viewAsXmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewAsXmlToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
			this.openConfigurationFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutCodeFluentPortableModelerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panelMain = new System.Windows.Forms.Panel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.SurfacesTab = new System.Windows.Forms.TabControl();
			this.DefaultTab = new System.Windows.Forms.TabPage();
			this.tabControlWindow = new System.Windows.Forms.TabControl();
			this.ErrorsTab = new System.Windows.Forms.TabPage();
			this.OutputTab = new System.Windows.Forms.TabPage();
			this.CollectionsTab = new System.Windows.Forms.TabPage();
			this.newRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStripMain.SuspendLayout();
			this.projectContextMenuStrip.SuspendLayout();
			this.panelMain.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.SurfacesTab.SuspendLayout();
			this.tabControlWindow.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.viewToolStripMenuItem,
				this.projectToolStripMenuItem,
				this.toolsToolStripMenuItem,
				this.helpToolStripMenuItem});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(965, 24);
			this.menuStripMain.TabIndex = 0;
			this.menuStripMain.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.newToolStripMenuItem,
				this.openToolStripMenuItem,
				this.openFolderToolStripMenuItem,
				this.toolStripSeparator4,
				this.closeToolStripMenuItem,
				this.toolStripSeparator3,
				this.saveToolStripMenuItem,
				this.saveAsToolStripMenuItem,
				this.saveAsImageToolStripMenuItem,
				this.toolStripSeparator7,
				this.importToolStripMenuItem,
				this.toolStripSeparator1,
				this.recentFilesToolStripMenuItem,
				this.toolStripSeparator2,
				this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			this.fileToolStripMenuItem.DropDownOpening += new System.EventHandler(this.fileToolStripMenuItem_DropDownOpening);
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.newToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newToolStripMenuItem.Text = "New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// openFolderToolStripMenuItem
			// 
			this.openFolderToolStripMenuItem.Name = "openFolderToolStripMenuItem";
			this.openFolderToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.openFolderToolStripMenuItem.Text = "Open Containing &Folder";
			this.openFolderToolStripMenuItem.Click += new System.EventHandler(this.openFolderToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(198, 6);
			// 
			// closeToolStripMenuItem
			// 
			this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
			this.closeToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.closeToolStripMenuItem.Text = "&Close";
			this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(198, 6);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// saveAsImageToolStripMenuItem
			// 
			this.saveAsImageToolStripMenuItem.Name = "saveAsImageToolStripMenuItem";
			this.saveAsImageToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
			this.saveAsImageToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.saveAsImageToolStripMenuItem.Text = "Save As &Image...";
			this.saveAsImageToolStripMenuItem.Click += new System.EventHandler(this.saveAsImageToolStripMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(198, 6);
			// 
			// importToolStripMenuItem
			// 
			this.importToolStripMenuItem.Name = "importToolStripMenuItem";
			this.importToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.importToolStripMenuItem.Text = "&Import...";
			this.importToolStripMenuItem.Click += new System.EventHandler(this.importToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(198, 6);
			// 
			// recentFilesToolStripMenuItem
			// 
			this.recentFilesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.dummyToolStripMenuItem});
			this.recentFilesToolStripMenuItem.Name = "recentFilesToolStripMenuItem";
			this.recentFilesToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.recentFilesToolStripMenuItem.Text = "&Recent Files";
			this.recentFilesToolStripMenuItem.DropDownOpening += new System.EventHandler(this.recentFilesToolStripMenuItem_DropDownOpening);
			// 
			// dummyToolStripMenuItem
			// 
			this.dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
			this.dummyToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
			this.dummyToolStripMenuItem.Text = "dummy";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(198, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// viewToolStripMenuItem
			// 
			this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.refreshToolStripMenuItem});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.viewToolStripMenuItem.Text = "&View";
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			this.refreshToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
			this.refreshToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
			this.refreshToolStripMenuItem.Text = "&Reload";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// projectToolStripMenuItem
			// 
			this.projectToolStripMenuItem.DropDown = this.projectContextMenuStrip;
			this.projectToolStripMenuItem.Name = "projectToolStripMenuItem";
			this.projectToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
			this.projectToolStripMenuItem.Text = "&Project";
			this.projectToolStripMenuItem.Visible = false;
			// 
			// projectContextMenuStrip
			// 
			this.projectContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.addToolStripMenuItem,
				this.conceptActionsToolStripMenuItem,
				this.removeFromSurfaceToolStripMenuItem,
				this.modelGridToolStripMenuItem,
				this.toolStripSeparator6,
				this.arrangeToolStripMenuItem,
				this.layoutToolStripMenuItem,
				this.headerFormatToolStripMenuItem,
				this.memberFormatToolStripMenuItem,
				this.toolStripSeparator8,
				this.copyAsXmlToolStripMenuItem,
				this.pasteSpecialToolStripMenuItem,
				this.deleteToolStripMenuItem,
				this.toolStripSeparator5,
				this.modelSearchToolStripMenuItem,
				this.searchToolStripMenuItem,
				this.toolStripSeparator9,
				this.buildToolStripMenuItem});
			this.projectContextMenuStrip.Name = "contextMenuStrip1";
			this.projectContextMenuStrip.Size = new System.Drawing.Size(189, 358);
			this.projectContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.projectContextMenuStrip_Opening);
			// 
			// addToolStripMenuItem
			// 
			this.addToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.newAttributeToolStripMenuItem,
				this.newEntityToolStripMenuItem,
				this.newEnumerationToolStripMenuItem,
				this.newValueToolStripMenuItem,
				this.newInstanceToolStripMenuItem,
				this.newMethodToolStripMenuItem,
				this.newPropertyToolStripMenuItem,
				this.newRelationToolStripMenuItem,
				this.newRuleToolStripMenuItem,
				this.newViewToolStripMenuItem});
			this.addToolStripMenuItem.Name = "addToolStripMenuItem";
			this.addToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.addToolStripMenuItem.Text = "&Add";
			// 
			// newAttributeToolStripMenuItem
			// 
			this.newAttributeToolStripMenuItem.Name = "newAttributeToolStripMenuItem";
			this.newAttributeToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newAttributeToolStripMenuItem.Text = "New &Attribute";
			this.newAttributeToolStripMenuItem.Click += new System.EventHandler(this.newAttributeToolStripMenuItem_Click);
			// 
			// newEntityToolStripMenuItem
			// 
			this.newEntityToolStripMenuItem.Name = "newEntityToolStripMenuItem";
			this.newEntityToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newEntityToolStripMenuItem.Text = "New &Entity";
			this.newEntityToolStripMenuItem.Click += new System.EventHandler(this.newEntityToolStripMenuItem_Click);
			// 
			// newEnumerationToolStripMenuItem
			// 
			this.newEnumerationToolStripMenuItem.Name = "newEnumerationToolStripMenuItem";
			this.newEnumerationToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newEnumerationToolStripMenuItem.Text = "New E&numeration";
			this.newEnumerationToolStripMenuItem.Click += new System.EventHandler(this.newEnumerationToolStripMenuItem_Click);
			// 
			// newValueToolStripMenuItem
			// 
			this.newValueToolStripMenuItem.Name = "newValueToolStripMenuItem";
			this.newValueToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newValueToolStripMenuItem.Text = "New Enumeration &Value";
			this.newValueToolStripMenuItem.Click += new System.EventHandler(this.newValueToolStripMenuItem_Click);
			// 
			// newInstanceToolStripMenuItem
			// 
			this.newInstanceToolStripMenuItem.Name = "newInstanceToolStripMenuItem";
			this.newInstanceToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newInstanceToolStripMenuItem.Text = "New &Instance";
			this.newInstanceToolStripMenuItem.Click += new System.EventHandler(this.newInstanceToolStripMenuItem_Click);
			// 
			// newMethodToolStripMenuItem
			// 
			this.newMethodToolStripMenuItem.Name = "newMethodToolStripMenuItem";
			this.newMethodToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newMethodToolStripMenuItem.Text = "New &Method";
			this.newMethodToolStripMenuItem.Click += new System.EventHandler(this.newMethodToolStripMenuItem_Click);
			// 
			// newPropertyToolStripMenuItem
			// 
			this.newPropertyToolStripMenuItem.Name = "newPropertyToolStripMenuItem";
			this.newPropertyToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newPropertyToolStripMenuItem.Text = "New &Property";
			this.newPropertyToolStripMenuItem.Click += new System.EventHandler(this.newPropertyToolStripMenuItem_Click);
			// 
			// newRuleToolStripMenuItem
			// 
			this.newRuleToolStripMenuItem.Name = "newRuleToolStripMenuItem";
			this.newRuleToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newRuleToolStripMenuItem.Text = "New &Rule";
			this.newRuleToolStripMenuItem.Click += new System.EventHandler(this.newRuleToolStripMenuItem_Click);
			// 
			// newViewToolStripMenuItem
			// 
			this.newViewToolStripMenuItem.Name = "newViewToolStripMenuItem";
			this.newViewToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newViewToolStripMenuItem.Text = "New &View";
			this.newViewToolStripMenuItem.Click += new System.EventHandler(this.newViewToolStripMenuItem_Click);
			// 
			// conceptActionsToolStripMenuItem
			// 
			this.conceptActionsToolStripMenuItem.Name = "conceptActionsToolStripMenuItem";
			this.conceptActionsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.conceptActionsToolStripMenuItem.Text = "Context Tasks";
			// 
			// removeFromSurfaceToolStripMenuItem
			// 
			this.removeFromSurfaceToolStripMenuItem.Name = "removeFromSurfaceToolStripMenuItem";
			this.removeFromSurfaceToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.removeFromSurfaceToolStripMenuItem.Text = "Remove from Surface";
			this.removeFromSurfaceToolStripMenuItem.Click += new System.EventHandler(this.removeFromSurfaceToolStripMenuItem_Click);
			// 
			// modelGridToolStripMenuItem
			// 
			this.modelGridToolStripMenuItem.Name = "modelGridToolStripMenuItem";
			this.modelGridToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.modelGridToolStripMenuItem.Text = "Model Grid";
			this.modelGridToolStripMenuItem.Click += new System.EventHandler(this.modelGridToolStripMenuItem_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(185, 6);
			// 
			// arrangeToolStripMenuItem
			// 
			this.arrangeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.namespaceToolStripMenuItem,
				this.overlappingNamespacesToolStripMenuItem,
				this.surfaceToolStripMenuItem});
			this.arrangeToolStripMenuItem.Name = "arrangeToolStripMenuItem";
			this.arrangeToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.arrangeToolStripMenuItem.Text = "A&rrange";
			this.arrangeToolStripMenuItem.DropDownOpening += new System.EventHandler(this.arrangeToolStripMenuItem_DropDownOpening);
			// 
			// namespaceToolStripMenuItem
			// 
			this.namespaceToolStripMenuItem.Name = "namespaceToolStripMenuItem";
			this.namespaceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.namespaceToolStripMenuItem.Text = "&Group";
			this.namespaceToolStripMenuItem.Click += new System.EventHandler(this.namespaceToolStripMenuItem_Click);
			// 
			// overlappingNamespacesToolStripMenuItem
			// 
			this.overlappingNamespacesToolStripMenuItem.Name = "overlappingNamespacesToolStripMenuItem";
			this.overlappingNamespacesToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.overlappingNamespacesToolStripMenuItem.Text = "Overlapping Groups";
			this.overlappingNamespacesToolStripMenuItem.Click += new System.EventHandler(this.overlappingNamespacesToolStripMenuItem_Click);
			// 
			// surfaceToolStripMenuItem
			// 
			this.surfaceToolStripMenuItem.Name = "surfaceToolStripMenuItem";
			this.surfaceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.surfaceToolStripMenuItem.Text = "Surface";
			this.surfaceToolStripMenuItem.Click += new System.EventHandler(this.surfaceToolStripMenuItem_Click);
			// 
			// layoutToolStripMenuItem
			// 
			this.layoutToolStripMenuItem.AccessibleName = "";
			this.layoutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.namespacesToolStripMenuItem,
				this.solarToolStripMenuItem,
				this.toolStripSeparator12,
				this.saveSurfaceToolStripMenuItem,
				this.toolStripSeparator14,
				this.removeSurfaceToolStripMenuItem,
				this.addNewSurfaceToolStripMenuItem});
			this.layoutToolStripMenuItem.Name = "layoutToolStripMenuItem";
			this.layoutToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.layoutToolStripMenuItem.Text = "&Layout";
			this.layoutToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewsToolStripMenuItem_DropDownOpening);
			// 
			// namespacesToolStripMenuItem
			// 
			this.namespacesToolStripMenuItem.Name = "namespacesToolStripMenuItem";
			this.namespacesToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.namespacesToolStripMenuItem.Text = "&Namespaces Layout";
			this.namespacesToolStripMenuItem.Click += new System.EventHandler(this.namespacesToolStripMenuItem_Click);
			// 
			// solarToolStripMenuItem
			// 
			this.solarToolStripMenuItem.Name = "solarToolStripMenuItem";
			this.solarToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.solarToolStripMenuItem.Text = "S&olar Layout";
			this.solarToolStripMenuItem.Click += new System.EventHandler(this.solarToolStripMenuItem_Click);
			// 
			// toolStripSeparator12
			// 
			this.toolStripSeparator12.Name = "toolStripSeparator12";
			this.toolStripSeparator12.Size = new System.Drawing.Size(177, 6);
			// 
			// saveSurfaceToolStripMenuItem
			// 
			this.saveSurfaceToolStripMenuItem.Name = "saveSurfaceToolStripMenuItem";
			this.saveSurfaceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.saveSurfaceToolStripMenuItem.Text = "&Save Layout";
			this.saveSurfaceToolStripMenuItem.Click += new System.EventHandler(this.saveSurfaceToolStripMenuItem_Click);
			// 
			// toolStripSeparator14
			// 
			this.toolStripSeparator14.Name = "toolStripSeparator14";
			this.toolStripSeparator14.Size = new System.Drawing.Size(177, 6);
			// 
			// removeSurfaceToolStripMenuItem
			// 
			this.removeSurfaceToolStripMenuItem.Name = "removeSurfaceToolStripMenuItem";
			this.removeSurfaceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.removeSurfaceToolStripMenuItem.Text = "&Remove Surface";
			this.removeSurfaceToolStripMenuItem.Click += new System.EventHandler(this.removeSurfaceToolStripMenuItem_Click);
			// 
			// addNewSurfaceToolStripMenuItem
			// 
			this.addNewSurfaceToolStripMenuItem.Name = "addNewSurfaceToolStripMenuItem";
			this.addNewSurfaceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.addNewSurfaceToolStripMenuItem.Text = "&Add New Surface";
			this.addNewSurfaceToolStripMenuItem.Click += new System.EventHandler(this.addNewSurfaceToolStripMenuItem_Click);
			// 
			// headerFormatToolStripMenuItem
			// 
			this.headerFormatToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripSeparator11,
				this.customHeaderFormatToolStripMenuItem});
			this.headerFormatToolStripMenuItem.Name = "headerFormatToolStripMenuItem";
			this.headerFormatToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.headerFormatToolStripMenuItem.Text = "Entity Format";
			this.headerFormatToolStripMenuItem.DropDownOpening += new System.EventHandler(this.headerFormatToolStripMenuItem_DropDownOpening);
			// 
			// toolStripSeparator11
			// 
			this.toolStripSeparator11.Name = "toolStripSeparator11";
			this.toolStripSeparator11.Size = new System.Drawing.Size(120, 6);
			// 
			// customHeaderFormatToolStripMenuItem
			// 
			this.customHeaderFormatToolStripMenuItem.Name = "customHeaderFormatToolStripMenuItem";
			this.customHeaderFormatToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
			this.customHeaderFormatToolStripMenuItem.Text = "&Choose...";
			this.customHeaderFormatToolStripMenuItem.Click += new System.EventHandler(this.customHeaderFormatToolStripMenuItem_Click);
			// 
			// memberFormatToolStripMenuItem
			// 
			this.memberFormatToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripSeparator13,
				this.customMemberFormatToolStripMenuItem});
			this.memberFormatToolStripMenuItem.Name = "memberFormatToolStripMenuItem";
			this.memberFormatToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.memberFormatToolStripMenuItem.Text = "Property Format";
			this.memberFormatToolStripMenuItem.DropDownOpening += new System.EventHandler(this.memberFormatToolStripMenuItem_DropDownOpening);
			// 
			// toolStripSeparator13
			// 
			this.toolStripSeparator13.Name = "toolStripSeparator13";
			this.toolStripSeparator13.Size = new System.Drawing.Size(120, 6);
			// 
			// customMemberFormatToolStripMenuItem
			// 
			this.customMemberFormatToolStripMenuItem.Name = "customMemberFormatToolStripMenuItem";
			this.customMemberFormatToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
			this.customMemberFormatToolStripMenuItem.Text = "Choose...";
			this.customMemberFormatToolStripMenuItem.Click += new System.EventHandler(this.customMemberFormatToolStripMenuItem_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(185, 6);
			// 
			// copyAsXmlToolStripMenuItem
			// 
			this.copyAsXmlToolStripMenuItem.Name = "copyAsXmlToolStripMenuItem";
			this.copyAsXmlToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.copyAsXmlToolStripMenuItem.Text = "Copy as &Xml";
			this.copyAsXmlToolStripMenuItem.Click += new System.EventHandler(this.copyAsXmlToolStripMenuItem_Click);
			// 
			// pasteSpecialToolStripMenuItem
			// 
			this.pasteSpecialToolStripMenuItem.Name = "pasteSpecialToolStripMenuItem";
			this.pasteSpecialToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.pasteSpecialToolStripMenuItem.Text = "Paste Sp&ecial...";
			this.pasteSpecialToolStripMenuItem.Visible = false;
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.deleteToolStripMenuItem.Text = "&Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(185, 6);
			// 
			// modelSearchToolStripMenuItem
			// 
			this.modelSearchToolStripMenuItem.Name = "modelSearchToolStripMenuItem";
			this.modelSearchToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
			this.modelSearchToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.modelSearchToolStripMenuItem.Text = "&Model Search";
			this.modelSearchToolStripMenuItem.Click += new System.EventHandler(this.modelSearchToolStripMenuItem_Click);
			// 
			// searchToolStripMenuItem
			// 
			this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
			this.searchToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
			this.searchToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.searchToolStripMenuItem.Text = "&Shape Search";
			this.searchToolStripMenuItem.Click += new System.EventHandler(this.searchToolStripMenuItem_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(185, 6);
			// 
			// buildToolStripMenuItem
			// 
			this.buildToolStripMenuItem.Name = "buildToolStripMenuItem";
			this.buildToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
			this.buildToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
			this.buildToolStripMenuItem.Text = "&Build";
			this.buildToolStripMenuItem.Click += new System.EventHandler(this.buildToolStripMenuItem_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.optionsToolStripMenuItem,
				this.fontsAndColorsToolStripMenuItem,
				this.toolStripSeparator15,
				this.viewAsXmlToolStripMenuItem,
				this.viewAsXmlToolStripMenuItem1,
				this.toolStripSeparator16,
				this.openConfigurationFileToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";
			this.toolsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.toolsToolStripMenuItem_DropDownOpening);
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
			this.optionsToolStripMenuItem.Text = "&Options";
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
			// 
			// fontsAndColorsToolStripMenuItem
			// 
			this.fontsAndColorsToolStripMenuItem.Name = "fontsAndColorsToolStripMenuItem";
			this.fontsAndColorsToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
			this.fontsAndColorsToolStripMenuItem.Text = "Surface Rendering Options";
			this.fontsAndColorsToolStripMenuItem.Click += new System.EventHandler(this.fontsAndColorsToolStripMenuItem_Click);
			// 
			// toolStripSeparator15
			// 
			this.toolStripSeparator15.Name = "toolStripSeparator15";
			this.toolStripSeparator15.Size = new System.Drawing.Size(236, 6);
			// 
			// viewAsXmlToolStripMenuItem
			// 
			this.viewAsXmlToolStripMenuItem.Name = "viewAsXmlToolStripMenuItem";
			this.viewAsXmlToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.V)));
			this.viewAsXmlToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
			this.viewAsXmlToolStripMenuItem.Text = "&View as Xml (Normal)";
			this.viewAsXmlToolStripMenuItem.Click += new System.EventHandler(this.viewAsXmlToolStripMenuItem_Click);
			// 
			// viewAsXmlToolStripMenuItem1
			// 
			this.viewAsXmlToolStripMenuItem1.Name = "viewAsXmlToolStripMenuItem1";
			this.viewAsXmlToolStripMenuItem1.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.V)));
			this.viewAsXmlToolStripMenuItem1.Size = new System.Drawing.Size(239, 22);
			this.viewAsXmlToolStripMenuItem1.Text = "V&iew as Xml (Free)";
			this.viewAsXmlToolStripMenuItem1.Click += new System.EventHandler(this.viewAsXmlToolStripMenuItem1_Click);
			// 
			// toolStripSeparator16
			// 
			this.toolStripSeparator16.Name = "toolStripSeparator16";
			this.toolStripSeparator16.Size = new System.Drawing.Size(236, 6);
			// 
			// openConfigurationFileToolStripMenuItem
			// 
			this.openConfigurationFileToolStripMenuItem.Name = "openConfigurationFileToolStripMenuItem";
			this.openConfigurationFileToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
			this.openConfigurationFileToolStripMenuItem.Text = "Open Configuration File";
			this.openConfigurationFileToolStripMenuItem.Click += new System.EventHandler(this.openConfigurationFileToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.aboutCodeFluentPortableModelerToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// aboutCodeFluentPortableModelerToolStripMenuItem
			// 
			this.aboutCodeFluentPortableModelerToolStripMenuItem.Name = "aboutCodeFluentPortableModelerToolStripMenuItem";
			this.aboutCodeFluentPortableModelerToolStripMenuItem.Size = new System.Drawing.Size(314, 22);
			this.aboutCodeFluentPortableModelerToolStripMenuItem.Text = "&About CodeFluent Entities - Portable Modeler";
			this.aboutCodeFluentPortableModelerToolStripMenuItem.Click += new System.EventHandler(this.aboutCodeFluentPortableModelerToolStripMenuItem_Click);
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.splitContainer1);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(0, 24);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(965, 690);
			this.panelMain.TabIndex = 2;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			this.splitContainer1.Size = new System.Drawing.Size(965, 690);
			this.splitContainer1.SplitterDistance = 705;
			this.splitContainer1.TabIndex = 0;
			this.splitContainer1.Visible = false;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer2.Panel1.ContextMenuStrip = this.projectContextMenuStrip;
			this.splitContainer2.Panel1.Controls.Add(this.SurfacesTab);
			this.splitContainer2.Panel2.Controls.Add(this.tabControlWindow);
			this.splitContainer2.Size = new System.Drawing.Size(705, 690);
			this.splitContainer2.SplitterDistance = 474;
			this.splitContainer2.TabIndex = 0;
			// 
			// SurfacesTab
			// 
			this.SurfacesTab.Controls.Add(this.DefaultTab);
			this.SurfacesTab.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SurfacesTab.Location = new System.Drawing.Point(0, 0);
			this.SurfacesTab.Name = "SurfacesTab";
			this.SurfacesTab.SelectedIndex = 0;
			this.SurfacesTab.Size = new System.Drawing.Size(705, 474);
			this.SurfacesTab.TabIndex = 0;
			this.SurfacesTab.Click += new System.EventHandler(this.SurfacesTab_Click);
			// 
			// DefaultTab
			// 
			this.DefaultTab.Location = new System.Drawing.Point(4, 22);
			this.DefaultTab.Name = "DefaultTab";
			this.DefaultTab.Padding = new System.Windows.Forms.Padding(3);
			this.DefaultTab.Size = new System.Drawing.Size(697, 448);
			this.DefaultTab.TabIndex = 0;
			this.DefaultTab.Text = "Default";
			this.DefaultTab.UseVisualStyleBackColor = true;
			// 
			// tabControlWindow
			// 
			this.tabControlWindow.Controls.Add(this.ErrorsTab);
			this.tabControlWindow.Controls.Add(this.OutputTab);
			this.tabControlWindow.Controls.Add(this.CollectionsTab);
			this.tabControlWindow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlWindow.Location = new System.Drawing.Point(0, 0);
			this.tabControlWindow.Name = "tabControlWindow";
			this.tabControlWindow.SelectedIndex = 0;
			this.tabControlWindow.Size = new System.Drawing.Size(705, 212);
			this.tabControlWindow.TabIndex = 0;
			// 
			// ErrorsTab
			// 
			this.ErrorsTab.Location = new System.Drawing.Point(4, 22);
			this.ErrorsTab.Name = "ErrorsTab";
			this.ErrorsTab.Size = new System.Drawing.Size(697, 186);
			this.ErrorsTab.TabIndex = 0;
			this.ErrorsTab.Text = "Errors";
			this.ErrorsTab.UseVisualStyleBackColor = true;
			// 
			// OutputTab
			// 
			this.OutputTab.Location = new System.Drawing.Point(4, 22);
			this.OutputTab.Name = "OutputTab";
			this.OutputTab.Size = new System.Drawing.Size(697, 186);
			this.OutputTab.TabIndex = 1;
			this.OutputTab.Text = "Output";
			this.OutputTab.UseVisualStyleBackColor = true;
			// 
			// CollectionsTab
			// 
			this.CollectionsTab.Location = new System.Drawing.Point(4, 22);
			this.CollectionsTab.Name = "CollectionsTab";
			this.CollectionsTab.Size = new System.Drawing.Size(697, 186);
			this.CollectionsTab.TabIndex = 2;
			this.CollectionsTab.Text = "Model Grid";
			this.CollectionsTab.UseVisualStyleBackColor = true;
			// 
			// newRelationToolStripMenuItem
			// 
			this.newRelationToolStripMenuItem.Name = "newRelationToolStripMenuItem";
			this.newRelationToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
			this.newRelationToolStripMenuItem.Text = "New Re&lation";
			this.newRelationToolStripMenuItem.Click += new System.EventHandler(this.newRelationToolStripMenuItem_Click);
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(965, 714);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.menuStripMain);
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "Main";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "CodeFluent Entities - Portable Modeler";
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.projectContextMenuStrip.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.SurfacesTab.ResumeLayout(false);
			this.tabControlWindow.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Menu item whose shortcut fires only while its owning Main form is the active form.
		/// </summary>
		private class OptionalShortcutMenuItem : ToolStripMenuItem
		{
			private Main _main;

			public OptionalShortcutMenuItem(Main main)
			{
				_main = main;
			}

			/// <summary>
			/// When another window is active, this returns false without asking the base class, so
			/// Ctrl+X/C/V keep their normal meaning in that window's text boxes.
			/// </summary>
			protected override bool ProcessCmdKey(ref System.Windows.Forms.Message m, Keys keyData)
			{
				return Form.ActiveForm == _main && base.ProcessCmdKey(ref m, keyData);
			}
		}
	}
}
