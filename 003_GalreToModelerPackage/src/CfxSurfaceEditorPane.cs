/*
 * Hosts a model design surface as a Visual Studio editor pane. The constructor wraps the node's
 * model in a ModelerSurfaceRibbonHost and wires surface, option and ribbon events; the shell then
 * sites the pane through SetSite, which supplies the service provider that Frame, selection
 * tracking and closing all depend on. Surface events such as drops, relation creation, double
 * clicks and layout changes are passed on to the owning project node, often wrapped in
 * NoSyncDirtySurfaces. Focus changes rebuild the _selectables list, which the shell reads back
 * through ISelectionContainer to fill the Properties window. Shell commands arrive through
 * IOleCommandTarget: QueryStatus reports what is enabled or checked, and Exec runs commands
 * against the surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using System.IO;

using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Constants = GalreTo.Modeler.Package.Constants;
using OLECMDTEXT = GalreTo.Modeler.Package.Utilities.OLECMDTEXT;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;
using NewProducer = GalreTo.Modeler.Package.Design.NewProducer;

namespace GalreTo.Modeler.Package
{
	// <summary>
	// This class implements the surface editor pane exposed by this package and hosts a user control.
	//
	// In Visual Studio windows are composed of a frame (implemented by the shell) and a pane, 
	// usually implemented by the package implementer.
	//
	// This class derives from the WindowPane class provided from the MPF in order to use its 
	// implementation of the IVsWindowPane interface.
	// </summary>
	[ComVisible(true)]
	public sealed class CfxSurfaceEditorPane : WindowPane, IOleCommandTarget, IVsWindowFrameNotify3, ISelectionContainer, IObjectWithSite
	{
		private const int WM_ACTIVATEAPP = 0x1C;
		/// <summary>
		/// Command id of the context menu shown on a right click, paired with
		/// Constants.GuidPackageCmdSet in OnSurfaceMouseRightButtonDown.
		/// </summary>
		private const int ContextMenuId = 0x108;
		/// <summary>
		/// When QueryStatus is asked about this id, it rebuilds the dynamic context task items
		/// through AddContextTasks before reporting their state.
		/// </summary>
		private const int ContextTasksCommandId = 0x112;
		/// <summary>
		/// First id of the dynamic context task items. AddContextTasks numbers them upward from
		/// here, ClearMenuItems removes them from here, and Exec maps ids from here up to 255 above
		/// it back to handlers.
		/// </summary>
		private const int ContextMenuEntryFirst = 0x15000;
		/// <summary>
		/// Flags that Close() passes to CloseFrame. IVsWindowFrameNotify3.OnClose also compares
		/// incoming flags with this value and writes it back into the save options.
		/// </summary>
		private const __FRAMECLOSE DefaultCloseOptions = (__FRAMECLOSE)0x10100;

		/// <summary>
		/// Listens for shell broadcast messages on the project's site. It is created in the
		/// constructor and detached and disposed in Dispose.
		/// </summary>
		private VsBroadcastMessageEvents _broadcastMessages;

		/// <summary>
		/// Filled only by IObjectWithSite.SetSite and cleared when the site is null. Frame,
		/// UpdateSelectables and GetSite all go through it, so they work only after the shell has
		/// sited the pane.
		/// </summary>
		private System.IServiceProvider _serviceProvider;
		private readonly CfxSurfaceNode _surfaceNode;

		/// <summary>
		/// The WinForms control that the shell hosts through the Window property. Its
		/// Host.ModelerSurface is the surface that every command and handler here acts on, and
		/// Dispose sets it to null.
		/// </summary>
		private ModelerSurfaceRibbonHost _host;

		// The selected object
		private readonly List<object> _selectables = new List<object>();

		/// <summary>
		/// Standard constructor for the tool window.
		/// </summary>
		public CfxSurfaceEditorPane(CfxSurfaceNode surfaceNode, GalreToPackage package)
			: base(surfaceNode.ProjectNode.Site)
		{
			// Traces entry into the constructor. The base call has already bound the pane to the
			// project node's site.
			Tracer.TraceRanges.Trace(TraceLevel.Package, null);

			// Any option or font/colour change relays out this pane's surface. These subscriptions
			// are removed in Dispose.
			Options.Current.PropertyChanged += OnOptionsPropertyChanged;
			FontsAndColorsOptions.Current.PropertyChanged += OnOptionsPropertyChanged;

			this._broadcastMessages = new VsBroadcastMessageEvents(surfaceNode.ProjectNode.Site);
			this._broadcastMessages.Message += OnBroadcastMessagesMessage;

			this._surfaceNode = surfaceNode;
			// The host is built from the node's model before any surface wiring, because
			// InitializeSurface and the surface swap handlers reach the surface through
			// _host.Host.
			this._host = new ModelerSurfaceRibbonHost(this._surfaceNode.ModelNode);
			this._host.ButtonClick += OnHostButtonClick;
			this._host.Dock = DockStyle.Fill;
			// When the host replaces its surface, these two events move every handler from the old
			// surface to the new one.
			this._host.Host.ModelerSurfaceChanging += OnHostModelerSurfaceChanging;
			this._host.Host.ModelerSurfaceChanged += OnHostModelerSurfaceChanged;

			// Hooks the initial surface last, once _host and its events exist, because the surface
			// handlers dereference _host.
			this.InitializeSurface(this._host.Host.ModelerSurface);
		}

		/// <summary>
		/// Resolves the shell frame that contains this pane through the sited service provider. It
		/// returns null before SetSite or after the site is cleared, which makes Close a no-op.
		/// </summary>
		private IVsWindowFrame Frame
		{
			get
			{
				if (this._serviceProvider == null)
					return null;
				return (IVsWindowFrame)this._serviceProvider.GetService(typeof(SVsWindowFrame));
			}
		}

		internal ModelerSurfaceRibbonHost Host
		{
			get { return this._host; }
		}

		/// <summary>
		/// Disposes the Surface and the inner host.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            // Uses null-conditional access on _surfaceNode so this trace cannot throw during
            // disposal.
            Tracer.TraceRanges.Trace(TraceLevel.Package, "name:" + this._surfaceNode?.Name +
                                     " Url:" + this._surfaceNode?.ProjectNode.Url);
			base.Dispose(disposing);

			// The handler dereferences _host, so these subscriptions on the shared option objects
			// are removed before _host is set to null below.
			Options.Current.PropertyChanged -= OnOptionsPropertyChanged;
			FontsAndColorsOptions.Current.PropertyChanged -= OnOptionsPropertyChanged;

			// Detaches the surface handlers before the host is disposed, and only when a surface
			// exists. Afterwards _host is null, so Window returns null.
			if (this._host != null && this._host.Host != null && this._host.Host.ModelerSurface != null)
			{
				this.UnhookSurface(this._host.Host.ModelerSurface);
				this._host.Dispose();
				this._host = null;
			}

			// Detaches and disposes the broadcast listener once. The null assignment lets a second
			// Dispose call skip this block.
			if (this._broadcastMessages != null)
			{
				this._broadcastMessages.Message -= OnBroadcastMessagesMessage;
				this._broadcastMessages.Dispose();
				this._broadcastMessages = null;
			}

            Tracer.TraceRanges.Trace(TraceLevel.Package, "ok");
		}

		public void Close()
		{
			// Closes with DefaultCloseOptions. IVsWindowFrameNotify3.OnClose does not auto-save
			// the layout when it receives flags that contain every bit of that value.
			this.Close(DefaultCloseOptions);
		}

		public void Close(__FRAMECLOSE flags)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "flags:" + flags);
			// Without a site there is no frame, and the call does nothing.
			IVsWindowFrame frame = this.Frame;
			if (frame != null)
				frame.CloseFrame((uint)flags);
		}

		/// <summary>
		/// This method is called when the associated window frame is closing.
		/// </summary>
		protected override void OnClose()
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "");
			base.OnClose();

			// Pairs with OpenEditor(this) in OnCreate, so the project node is told when this pane
			// goes away.
			this._surfaceNode.ProjectNode.CloseEditor(this);
		}

		/// <summary>
		/// Shows the surface in the environment.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			// Registers this pane with its project node once the shell has created the window.
			this._surfaceNode.ProjectNode.OpenEditor(this);
		}

		/// <summary>
		/// Handles the surface loaded by updating the surface layout.
		/// </summary>
		private void OnSurfaceLoaded(object sender, RoutedEventArgs e)
		{
			// need to re-layout once all contents are fully loaded
			this._host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Handles property grid object changes.
		/// </summary>
		private void OnSelectedObjectChanged(object sender, EventArgs e)
		{
			// FocusUtilities.SelectedObjectChanged is a shared event that every open pane
			// subscribes to. UpdateSelection therefore ignores changes whose focused element is
			// not inside this pane's surface.
			this.UpdateSelection();
		}

		/// <summary>
		/// Handles surface type setting.
		/// </summary>
		private void OnSurfaceTypeSet(object sender, TypeSetEventArgs e)
		{
		}

		/// <summary>
		/// Undoes InitializeSurface for a surface that is being replaced or disposed. A null
		/// surface is ignored.
		/// </summary>
		private void UnhookSurface(ModelerSurface surface)
		{
			if (surface == null)
				return;

			surface.Loaded -= OnSurfaceLoaded;
			surface.TypeSet -= OnSurfaceTypeSet;
			// This is a static event rather than a surface event, so it has to be removed here or
			// a replaced surface's pane would keep reacting to selection changes.
			FocusUtilities.SelectedObjectChanged -= OnSelectedObjectChanged;
			surface.MouseRightButtonDown -= OnSurfaceMouseRightButtonDown;
			surface.RelationCreated -= OnSurfaceRelationCreated;
			surface.Drop -= OnSurfaceDrop;
			surface.DragOver -= OnSurfaceDragOver;
			// DragEnter and DragOver share one handler, so both are removed together.
			surface.DragEnter -= OnSurfaceDragOver;
			surface.LayoutChanged -= OnSurfaceLayoutChanged;
			surface.ModelNodeDoubleClicked -= OnSurfaceModelNodeDoubleClicked;
			surface.ModelNodeNavigate -= OnSurfaceModelNodeNavigate;
			surface.ModelNodeChanged -= OnSurfaceModelNodeChanged;
			surface.ShapeRemoved -= OnSurfaceShapeRemoved;
		}

		/// <summary>
		/// Subscribes this pane to a surface. It runs from the constructor and again from
		/// OnHostModelerSurfaceChanged each time the host swaps in a new surface.
		/// </summary>
		private void InitializeSurface(ModelerSurface surface)
		{
			surface.Loaded += OnSurfaceLoaded;
			surface.TypeSet += OnSurfaceTypeSet;
			FocusUtilities.SelectedObjectChanged += OnSelectedObjectChanged;
			surface.MouseRightButtonDown += OnSurfaceMouseRightButtonDown;
			surface.RelationCreated += OnSurfaceRelationCreated;
			// Subscribed here so a property retyped to an enumeration can be confirmed by the user
			// in OnSurfaceEnumerationReferenced.
			surface.EnumerationReferenced += OnSurfaceEnumerationReferenced;
			surface.Drop += OnSurfaceDrop;
			surface.DragOver += OnSurfaceDragOver;
			// DragEnter and DragOver share OnSurfaceDragOver, so every drag over the surface gets
			// the Copy effect.
			surface.DragEnter += OnSurfaceDragOver;
			surface.LayoutChanged += OnSurfaceLayoutChanged;
			surface.ModelNodeDoubleClicked += OnSurfaceModelNodeDoubleClicked;
			surface.ModelNodeNavigate += OnSurfaceModelNodeNavigate;
			surface.ModelNodeChanged += OnSurfaceModelNodeChanged;
			surface.ShapeRemoved += OnSurfaceShapeRemoved;
		}

		private void OnSurfaceShapeRemoved(object sender, ShapeEventArgs e)
		{
			// A removed shape may have held the current selection, so the Properties window
			// content is rebuilt.
			this.UpdateSelection();
		}

		private void OnSurfaceEnumerationReferenced(object sender, EnumerationReferencedEventArgs e)
		{
			// Asks before retyping the property and returns when the user declines. For example, a
			// property typed 'string' that is dropped onto enumeration 'Color' prompts to change
			// it to 'Color'.
			if (!VsUtilities.ShowWarningMessageBox(this._surfaceNode.ProjectNode.Site, null, "Property '" + e.Property.Name + "' type is currently set to '" + e.Property.OriginalTypeName + "'. Are you sure you want to change it to '" + e.Enumeration.Name + "'?"))
				return;

			// Stores the enumeration's full CLR type name, not its short name, as the property
			// type.
			e.Property.TypeName = e.Enumeration.ClrFullTypeName;

			VsUtilities.RefreshPropertyBrowser(this._surfaceNode.ProjectNode.Site);

			// Only the shape of the entity that owns the property gets its links refreshed, and
			// only when that entity is drawn on this surface.
			Shape shape = this._host.Host.ModelerSurface.GetShape(e.Property.Entity);
			if (shape != null)
				this._host.Host.ModelerSurface.RefreshLinks(shape);
		}

		/// <summary>
		/// Lazily yields the other open editors of the same project whose surface has a shape for
		/// node. This pane is always skipped, and a null node yields nothing.
		/// </summary>
		internal IEnumerable<CfxSurfaceEditorPane> GetPanesFromOtherSurfaces(object node)
		{
			if (node == null)
				yield break;

			foreach (CfxSurfaceEditorPane pane in this._surfaceNode.ProjectNode.OpenEditors)
			{
				if (pane == this)
					continue;

				Shape shape = pane._host.Host.ModelerSurface.GetShape(node);
				if (shape == null)
					continue;

				yield return pane;
			}
		}

		private void OnSurfaceModelNodeChanged(object sender, ModelNodeEventArgs e)
		{
			VsUtilities.RefreshPropertyBrowser(this._surfaceNode.ProjectNode.Site);
		}

		private void OnSurfaceModelNodeNavigate(object sender, ModelNodeEventArgs e)
		{
			// Only properties can be navigated. The target is the property's entity type, then its
			// set's item entity, then its enumeration, and the first one that is not null wins.
			Property property = e.ModelNode as Property;
			if (property == null)
				return;
			Model.BaseType entity = property.ProjectEntity;
			if (entity == null && property.ProjectSet != null)
				entity = property.ProjectSet.ItemEntity;
			if (entity == null)
				entity = property.ProjectEnumeration;
			if (entity == null)
				return;

			// Collects the other surfaces that show the target. When none does, nothing happens.
			List<CfxSurfaceEditorPane> list = new List<CfxSurfaceEditorPane>(this.GetPanesFromOtherSurfaces(entity));

			if (list.Count == 0)
				return;

			CfxSurfaceEditorPane pane = null;
			// With several candidates the user picks one in SurfaceSelection, and cancelling
			// leaves pane null. A single candidate is used directly.
			if (list.Count > 1)
			{
				SurfaceSelection surfaceSelection = new SurfaceSelection(list);

				if (this._surfaceNode.ProjectNode.ShowDialog(surfaceSelection) == DialogResult.OK)
					pane = surfaceSelection.SelectedPane;
			}
			else
			{
				pane = list[0];
			}

			if (pane == null)
				return;

			// Activates the chosen editor through its node's default action before its shape is
			// selected.
			pane.SurfaceNode.DoDefaultAction();

			Shape shape = pane._host.Host.ModelerSurface.GetShape(entity);
			if (shape != null)
				SelectedAdorner.Select(shape);
		}

		private void OnSurfaceModelNodeDoubleClicked(object sender, ModelNodeEventArgs e)
		{
			// Runs the surface's double-click handling inside the project's NoSyncDirtySurfaces
			// wrapper, like other model-changing actions here.
			this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
			{
				this._host.Host.ModelerSurface.HandleDoubleClick(e.Node);
			});
		}

		private void OnSurfaceLayoutChanged(object sender, LayoutChangedEventArgs e)
		{
			// mark node dirty/sort to save layout
			this._surfaceNode.Data.IsDirty = e.IsDirty;
		}

		private void OnSurfaceDragOver(object sender, System.Windows.DragEventArgs e)
		{
			// Every drag is offered as a copy, whatever the data is. Whether the data is usable is
			// decided only on drop.
			e.Effects = System.Windows.DragDropEffects.Copy;
		}

		private void OnSurfaceDrop(object sender, System.Windows.DragEventArgs e)
		{
			// Wraps the WPF drag data in a WinForms DataObject so the project node's drop handling
			// can read it.
			this._surfaceNode.ProjectNode.HandleDropDataFormats(new System.Windows.Forms.DataObject(e.Data), null);
		}

		private void OnSurfaceRelationCreated(object sender, RelationCreatedEventArgs e)
		{
			// No relation dialog appears when any of the entities involved is lightweight, whether
			// passed directly or through the owner of a passed property.
			if ((e.RelatedEntity != null && e.RelatedEntity.IsLightWeight) || (e.Entity != null && e.Entity.IsLightWeight) || (e.Property != null && e.Property.Entity.IsLightWeight) || (e.RelatedProperty != null && e.RelatedProperty.Entity.IsLightWeight))
				return;

			NewRelation newRelation = new NewRelation(this._surfaceNode.ProjectNode.Package.Project, e.Entity, e.RelatedEntity, e.Property, e.RelatedProperty, false);
			// Links are refreshed only when the dialog returns OK. A relation from an entity to
			// itself refreshes its single shape once, because the second refresh is skipped when
			// both ends are the same entity.
			if (this._surfaceNode.ProjectNode.ShowDialog(newRelation) == DialogResult.OK)
			{
				Shape shape = this._host.Host.ModelerSurface.GetShape(newRelation.Entity);
				if (shape != null)
					this._host.Host.ModelerSurface.RefreshLinks(shape);

				if (newRelation.Entity != newRelation.RelatedEntity)
				{
					shape = this._host.Host.ModelerSurface.GetShape(newRelation.RelatedEntity);
					if (shape != null)
						this._host.Host.ModelerSurface.RefreshLinks(shape);
				}
			}
		}

		private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Relayout keeps shapes in line with changed options or fonts. This handler must not
			// run after Dispose, which is why Dispose unsubscribes it.
			this._host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		private void OnHostModelerSurfaceChanging(object sender, EventArgs e)
		{
			// The sender is the host whose surface is changing, so the old surface is still
			// reachable here to unhook.
			ModelerSurfaceHost host = (ModelerSurfaceHost)sender;
			this.UnhookSurface(host.ModelerSurface);
		}

		private void OnHostModelerSurfaceChanged(object sender, EventArgs e)
		{
			// By now host.ModelerSurface is the new surface, and it gets the same handlers as the
			// first one.
			ModelerSurfaceHost host = (ModelerSurfaceHost)sender;
			this.InitializeSurface(host.ModelerSurface);
		}

		private void OnHostButtonClick(object sender, EventArgs e)
		{
			// All button work runs inside NoSyncDirtySurfaces. Buttons the host handles itself
			// stop at TryHandleButtonClick, and only unhandled types reach the switch.
			this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
			{
				ModelerSurfaceRibbonButtonType type;
				if (!this._host.TryHandleButtonClick(sender, e, this._host, out type))
				{
					switch (type)
					{
						case ModelerSurfaceRibbonButtonType.InformationWindow:
						case ModelerSurfaceRibbonButtonType.Properties:
						case ModelerSurfaceRibbonButtonType.ProjectModelGrid:
						case ModelerSurfaceRibbonButtonType.NamespaceModelGrid:
							{
								// InformationWindow and Properties pass the current selection
								// unchanged. NamespaceModelGrid replaces a selected type with its
								// namespace, and ProjectModelGrid passes null instead of a
								// selection.
								object selectedObject = FocusUtilities.SelectedObject;
								if (type == ModelerSurfaceRibbonButtonType.NamespaceModelGrid)
								{
									if (FocusUtilities.SelectedObject is Model.BaseType entity)
										selectedObject = entity.GetNamespace();
								}
								else if (type == ModelerSurfaceRibbonButtonType.ProjectModelGrid)
								{
									selectedObject = null;
								}
								this._surfaceNode.ProjectNode.ShowModelGridToolWindow(selectedObject);
								break;
							}
						case ModelerSurfaceRibbonButtonType.ViewInferredModel:
							{
								// The inferred model window is shown inside
								// RunWithoutModelPartChanges.
								this._surfaceNode.ProjectNode.RunWithoutModelPartChanges(delegate
								{
									InferredModelForm.ShowModel(this._host, this._surfaceNode.ProjectNode.Package.Project);
								});
								break;
							}
						case ModelerSurfaceRibbonButtonType.AddModelPart:
							{
								CfxPartsFolderNode.AddNewModelPart(this._surfaceNode.ProjectNode, this._surfaceNode.ProjectNode.Package.DirectoryPath);
								break;
							}
						case ModelerSurfaceRibbonButtonType.AddProducer:
							{
								NewProducer.AddNewProducer(this._surfaceNode.ProjectNode, (Producer)null);
								break;
							}
						case ModelerSurfaceRibbonButtonType.AddSubProducer:
							{
								// A sub producer needs a parent. With no producers an error is
								// shown; with exactly one it is attached to Producers[0] without
								// asking; with more, NewSubProducer lets the user choose and
								// cancelling adds nothing.
								if (this._surfaceNode.ProjectNode.Package.Project.Producers.Count == 0)
								{
									VsUtilities.ShowErrorMessageBox(this._surfaceNode.ProjectNode.Site, "A sub producer must be attached to a producer. There is no producer defined in the project.");
									break;
								}
								if (this._surfaceNode.ProjectNode.Package.Project.Producers.Count == 1)
								{
									NewProducer.AddNewProducer(this._surfaceNode.ProjectNode, this._surfaceNode.ProjectNode.Package.Project.Producers[0]);
									break;
								}

								NewSubProducer subProducer = new NewSubProducer(this._surfaceNode.ProjectNode.Package.Project);
								if (this._surfaceNode.ProjectNode.ShowDialog(subProducer) == System.Windows.Forms.DialogResult.OK)
								{
									NewProducer.AddNewProducer(this._surfaceNode.ProjectNode, subProducer.Producer);
								}
								break;
							}
						case ModelerSurfaceRibbonButtonType.AddReference:
							{
								this._surfaceNode.ProjectNode.ReferencesNode.AddReference();
								break;
							}
						case ModelerSurfaceRibbonButtonType.ShapeSearch:
							{
								this.SearchNode();
								break;
							}
						case ModelerSurfaceRibbonButtonType.Import:
							{
								this._surfaceNode.ProjectNode.Import(new[] { this._host.Host.ModelerSurface }, null);
								break;
							}
						case ModelerSurfaceRibbonButtonType.Build:
							{
								// Holding Shift when clicking Build passes true to StartBuild, and
								// a plain click passes false.
								if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
									VsUtilities.StartBuild(this._surfaceNode.ProjectNode.Site, this._surfaceNode.ProjectNode, true);
								else
									VsUtilities.StartBuild(this._surfaceNode.ProjectNode.Site, this._surfaceNode.ProjectNode, false);
								break;
							}
						case ModelerSurfaceRibbonButtonType.SaveLayout:
							{
								// Saves this surface's layout inside RunWithoutFileChanges for the
								// part file's Url, using VSSAVE_Save.
								this._surfaceNode.RunWithoutFileChanges(delegate
								{
									CfxSurfaceNode.SaveSurfaceLayout(this._surfaceNode.ProjectNode.Site, this._host.Host.ModelerSurface, VSSAVEFLAGS.VSSAVE_Save);
								}, this._surfaceNode.PartNode.Url);
								break;
							}
						default:
							break;
					}
				}
			});
		}

		/// <summary>
		/// The shared focus selection viewed as a namespace. It is null when nothing is selected or
		/// the selection is of another type, and the sibling properties below work the same way for
		/// their types.
		/// </summary>
		public GalreTo.Model.Namespace SelectedNamespace
		{
			get { return FocusUtilities.SelectedObject as Model.Namespace; }
		}

		public GalreTo.Model.Node SelectedNode
		{
			get { return FocusUtilities.SelectedObject as Model.Node; }
		}

		public Model.Entity SelectedEntity
		{
			get { return FocusUtilities.SelectedObject as Model.Entity; }
		}

		public Method SelectedMethod
		{
			get { return FocusUtilities.SelectedObject as Method; }
		}

		public Model.Enumeration SelectedEnumeration
		{
			get { return FocusUtilities.SelectedObject as Model.Enumeration; }
		}

		// the selected object changed
		private void UpdateSelection()
		{
			// Walks up from the focused element to the nearest ModelerSurface. Because the
			// selection event is shared by all panes, changes focused elsewhere are traced and
			// ignored.
			ModelerSurface currentSurface = WpfUtilities.GetSelfOrParent<ModelerSurface>(FocusUtilities.FocusedElement);
			if (currentSurface == null)
			{
				Tracer.TraceRanges.Trace(TraceLevel.Package, "parent surface null, current '" + this._surfaceNode.Name + "'");
				return;
			}
			if (currentSurface != this._host.Host.ModelerSurface)
			{
				Tracer.TraceRanges.Trace(TraceLevel.Package, "selection out of parent surface '" + currentSurface.Surface.Name + "', current '" + this._surfaceNode.Name + "'");
				return;
			}

			// Rebuilt from scratch on every change. Index 0 is always the object shown in the
			// Properties window, and OnShow and GetObjects rely on that.
			this._selectables.Clear();

			object selectedObject = FocusUtilities.SelectedObject;
			Shape shape = this._host.Host.ModelerSurface.GetShape(selectedObject);

			Tracer.TraceRanges.Trace(TraceLevel.Package, "before parent surface:" + currentSurface.Surface.Name + " Name:" + this._surfaceNode.Name + " selected:" + selectedObject + " shape:" + shape);

			// A selection that has a shape here uses the shape's own property-grid object.
			// Anything else is wrapped by ModelFilteredTypeDescriptor.Wrap.
			object pageObject;
			if (shape != null)
				pageObject = shape.PropertyGridObject;
			else
				pageObject = ModelFilteredTypeDescriptor.Wrap(selectedObject);

			if (pageObject != null)
			{
				this._selectables.Add(pageObject);
				// Adds the other selectable nodes for the page object and skips nulls and the page
				// object itself, so it never appears twice.
				ICollection c = this._host.Host.ModelerSurface.GetSelectableNodes(pageObject);
				if (c != null)
				{
					foreach (object o in c)
					{
						if (o == null)
							continue;
						if (pageObject.Equals(o))
							continue;
						this._selectables.Add(o);
					}
				}
			}

			// Tells the shell that the selection changed, and the shell then reads _selectables
			// through CountObjects and GetObjects.
			this.UpdateSelectables();
			Tracer.TraceRanges.Trace(TraceLevel.Package, "after Name:" + this._surfaceNode.Name);
		}

		private void UpdateSelectables()
		{
			// Relies on SetSite having filled _serviceProvider. With no tracking service the shell
			// is not notified.
			IVsTrackSelectionEx trackSelection = (IVsTrackSelectionEx)this._serviceProvider.GetService(typeof(SVsTrackSelectionEx));
			Tracer.TraceRanges.Trace(TraceLevel.Package, "trackSelection:" + trackSelection);
			if (trackSelection == null)
				return;

			trackSelection.OnSelectChange(this);
		}

		/// <summary>
		/// Handles surface mouse button down.
		/// </summary>
		private void OnSurfaceMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Tracer.TraceRanges.Trace(TraceLevel.Package, "begin");
				// The click position is taken relative to the surface, and the host's screen
				// position of its inner control is added to it. For example, a click at (10, 20)
				// with the host control at screen (300, 400) opens the menu at (310, 420).
				System.Windows.Point p = e.GetPosition(this._host.Host.ModelerSurface);

				// The menu appears only when the menu command service is an OleMenuCommandService.
				OleMenuCommandService mcs = (OleMenuCommandService)this.GetService(typeof(IMenuCommandService));
				if (mcs != null)
				{
					System.Drawing.Point p3 = this._host.PointToScreen(this._host.Host.Location);
					int x = (int)p.X + p3.X;
					int y = (int)p.Y + p3.Y;
					Tracer.TraceRanges.Trace(TraceLevel.Package, "X:" + p.X + "=>" + x + ", X:" + p.Y + "=>" + y);

					CommandID cmd = new CommandID(Constants.GuidPackageCmdSet, ContextMenuId);
					mcs.ShowContextMenu(cmd, x, y);
					Tracer.TraceRanges.Trace(TraceLevel.Package, "parentTarget:" + mcs.ParentTarget);
				}
				Tracer.TraceRanges.Trace(TraceLevel.Package, "end");

				// Repaints the host and its child controls after the menu closes.
				this._host.Invalidate(true);
			}
			catch (Exception ex)
			{
				// Exceptions are traced and swallowed, so a failed menu never escapes the WPF
				// mouse handler.
				Tracer.TraceRanges.Trace(TraceLevel.Package, "MouseRightButtonDown e:" + ex);
			}
		}

		/// <summary>
		/// Registers a menu command with the given id in the package command set and returns it, so
		/// the caller can change it later.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private OleMenuCommand AddCommand(OleMenuCommandService mcs, int id, string text, EventHandler handler)
		{
			CommandID ctxttask = new CommandID(Constants.GuidPackageCmdSet, id);
			OleMenuCommand menu = new OleMenuCommand(handler, ctxttask);
			menu.Text = text;
			mcs.AddCommand(menu);
			return menu;
		}

		// Delete the Context Tasks added.
        private void ClearMenuItems(OleMenuCommandService mcs, int startIndex)
		{
			// Removes the dynamic items with consecutive ids from startIndex upward and stops at
			// the first free id. If six items were added before, ids startIndex to startIndex + 5
			// go and the search stops at startIndex + 6.
			int counter = 0;
			// Some dynamically generated items has been given successively increasing Ids, 
            // and we stop when we cannot find anymore
			while (true)
			{
				CommandID ctxttask = new CommandID(Constants.GuidPackageCmdSet, (startIndex + counter++));

				MenuCommand handler = mcs.FindCommand(ctxttask);
				if (handler == null)
					return;

				mcs.RemoveCommand(handler);
			}
		}

		// Add Menu Items.
		private int AddContextTasks(OleMenuCommandService mcs)
		{
			// Clears the previous items first so the menu never holds stale or duplicate ids. The
			// three fixed items take slots 0 to 2, and the three namespace items take slots 3 to 5
			// only when a namespace is selected, so this returns 3 or 6.
			int counter = 0;
			this.ClearMenuItems(mcs, ContextMenuEntryFirst);
			this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Project Resources", OnAddGlobalResource);
			this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Manage Membership Entities", OnAddMembershipEntities);
			this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Remove All Notes", OnRemoveAllComments);
			if (this.SelectedNamespace != null)
			{
				this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Rename Namespace", OnRenameNamespace);
				this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Create Namespace Surface", OnCreateNamespaceSurface);
				this.AddCommand(mcs, (ContextMenuEntryFirst + (counter++)), "&Namespace Types Part", OnChangeNamespaceTypesPart);
				return counter;
			}

			return counter;
		}

		private void OnChangeNamespaceTypesPart(object sender, EventArgs e)
		{
			// Each context handler re-reads the selection when it runs, because the namespace may
			// have changed since the menu was built.
			Model.Namespace ns = this.SelectedNamespace;
			if (ns == null)
				return;

			bool refresh = true;
			// The dialog and ChangePart run inside NoSyncDirtySurfaces. Cancelling, or confirming
			// with no part selected, returns without changing the namespace.
			this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
			{
				NamespaceTypesPart part = new NamespaceTypesPart(ns, NamespaceTypesPartMode.SetDefaultPart);
				if (this._surfaceNode.ProjectNode.ShowDialog(part) == DialogResult.Cancel)
				{
					refresh = false;
					return;
				}

				if (part.SelectedPart != null)
				{
					ns.ChangePart(part.BaseTypes, part.SelectedPart);
				}
				else
				{
					refresh = false;
					return;
				}
			}, refresh);
		}

		/// <summary>
		/// Creates a surface scoped to the selected namespace and opens it in a new editor only
		/// when the dialog returns OK.
		/// </summary>
		private void OnCreateNamespaceSurface(object sender, EventArgs e)
		{
			Model.Namespace ns = this.SelectedNamespace;
			if (ns == null)
				return;

			NewSurface newSurface = new NewSurface(this._surfaceNode.ProjectNode.Package.Project, null, ns);
			if (this._surfaceNode.ProjectNode.ShowDialog(newSurface) == DialogResult.OK)
				this._surfaceNode.ProjectNode.OpenEditor(newSurface.Surface);
		}

		private void OnRenameNamespace(object sender, EventArgs e)
		{
			Model.Namespace ns = this.SelectedNamespace;
			if (ns == null)
				return;

			// The dialog starts with the current full name. Nullify turns blank input into null,
			// and a name that differs from the current one only by case is not treated as a
			// rename.
			NewName name = new NewName(ns.FullName);

			if (this._surfaceNode.ProjectNode.ShowDialog(name) == DialogResult.Cancel)
				return;

			string s = ConvertUtilities.Nullify(name.textBoxName.Text, true);
			if (s != null && string.Compare(s, ns.FullName, StringComparison.OrdinalIgnoreCase) != 0)
			{
				// Checks the new name against every namespace, ignoring case. The namespace being
				// renamed never matches here, because s differs from its own name.
				Model.Namespace[] namespaces = this._host.Host.ModelerSurface.Project.AllNamespaces;
				foreach (Model.Namespace macthingNamespace in namespaces)
				{
					if (string.Compare(s, macthingNamespace.FullName, StringComparison.OrdinalIgnoreCase) != 0)
						continue;

					// If the name is taken, OK merges into the existing namespace under that
					// namespace's exact spelling, and any other answer cancels. For example,
					// renaming A.B to 'a.c' while A.C exists becomes a move into A.C.
					if (VsShellUtilities.ShowMessageBox(this._surfaceNode.ProjectNode.Site, "There is already a namespace named '" + s + "'. Do you want to move types in the '" + ns.FullName + "' namespace into the '" + macthingNamespace.FullName + "' namespace?", "Namespace Rename", OLEMSGICON.OLEMSGICON_QUERY, OLEMSGBUTTON.OLEMSGBUTTON_OKCANCEL, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_SECOND) == 1)
						s = macthingNamespace.FullName;
					else
						s = null;
				}

				if (s != null)
					this._surfaceNode.ProjectNode.RenameNamespace(ns, s);
			}
		}

		private void OnAddMembershipEntities(object sender, EventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "OnAddMembershipEntities!");

			try
			{
				// Needs a loaded project. The surface call runs inside NoSyncDirtySurfaces.
				if (this._host.Host.ModelerSurface.Project == null)
					return;

				this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
				{
					this._host.Host.ModelerSurface.AddMembershipEntities();
				});
			}
			catch (Exception exception)
			{
				// Reports the exception and then rethrows it, so the caller still sees the
				// failure.
				ExceptionHandler.Current.Report(exception);
				throw;
			}
		}

		private void OnRemoveAllComments(object sender, EventArgs e)
		{
			// Does nothing when the host has no surface.
			if (this._host.Host.ModelerSurface == null)
				return;

			this._host.Host.ModelerSurface.DeleteAllComments();
		}

		private void OnAddGlobalResource(object sender, EventArgs e)
		{
			if (this._host.Host.ModelerSurface.Project == null)
				return;

			this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
			{
				// Opens the model grid editor on the project's 'Messages' inside
				// NoSyncDirtySurfaces, and only when a project is loaded.
				ModelGridEditor.ShowDialog(this._surfaceNode.ProjectNode.GetOwnerWindow(), this._host.Host.ModelerSurface.Project, "Messages");
			});
		}

		/// <summary>
		/// This property returns the handle to the user control that should
		/// be hosted in the Tool Window.
		/// </summary>
		public override IWin32Window Window
		{
			// The shell embeds this control as the pane's content. After Dispose it returns null.
			get
			{
				return this._host;
			}
		}

		internal CfxSurfaceNode SurfaceNode
		{
			get
			{
				return this._surfaceNode;
			}
		}

		#region IOleCommandTarget members

		/// <summary>
		/// Standard Save, Cut, Copy, Paste, Delete and F1 Help return S_OK once handled, as does
		/// Explore Folder from the 2K set. Every other command, including those of the package
		/// command set, reaches the trace and the final not-supported return.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		int IOleCommandTarget.Exec(ref Guid cmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			try
			{
				if (cmdGroup == VsMenus.guidStandardCommandSet97)
				{
					VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)nCmdId;
					switch (cmd)
					{
						case VSConstants.VSStd97CmdID.Save:
							Tracer.TraceRanges.Trace(TraceLevel.Package, CfxNode.TraceCommand(cmdGroup, nCmdId));
							// Saves the surface node with VSSAVE_SaveCopyAs through
							// CfxNode.SaveNode.
							CfxNode.SaveNode(this._surfaceNode, VSSAVEFLAGS.VSSAVE_SaveCopyAs, null, IntPtr.Zero);
							return VSConstants.S_OK;
						case VSConstants.VSStd97CmdID.Paste:
							this._host.Host.ModelerSurface.PasteFromClipboard();
							return VSConstants.S_OK;
						case VSConstants.VSStd97CmdID.Cut:
							// Cut is a copy followed by deleting the selected node, so it relies
							// on both surface operations working on the same selection.
							this._host.Host.ModelerSurface.CopyToClipboard();
							this._host.Host.ModelerSurface.DeleteSelectedNode();
							return VSConstants.S_OK;
						case VSConstants.VSStd97CmdID.Copy:
							// With certain combinations of siting and use of custom designers, 
							// the default COPY command is never advertised.  This results in us 
							// not receiving a query status for our parent hierarchy or node for
							// the command, which prevents this command from executing when the
							// project node has the selection.  In order to compensate for this,
							// we should handle Copy specifically here.

							this._host.Host.ModelerSurface.CopyToClipboard();
							return VSConstants.S_OK;
						case VSConstants.VSStd97CmdID.Delete:
							this._host.Host.ModelerSurface.DeleteSelectedNode();
							return VSConstants.S_OK;
						case VSConstants.VSStd97CmdID.F1Help:
							this._surfaceNode.ProjectNode.ShowHelp(FocusUtilities.SelectedObject);
							return VSConstants.S_OK;
						default:
							break;
					}
				}
				else if (cmdGroup == VsMenus.guidStandardCommandSet2K)
				{
					VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)nCmdId;
					switch (cmd)
					{
						case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
							// Opens Explorer only when the model part exists and its directory is
							// present on disk. S_OK is returned either way.
							if (this._surfaceNode.ModelNode != null && this._surfaceNode.ModelNode.Part != null && Directory.Exists(this._surfaceNode.ModelNode.Part.DirectoryPath))
								WindowsUtilities.OpenExplorer(this._surfaceNode.ModelNode.Part.DirectoryPath);
							return VSConstants.S_OK;
						default:
							break;
					}
				}
				else if (cmdGroup == Constants.GuidPackageCmdSet)
				{
					switch (nCmdId)
					{
						case PkgCmdIDList.cmdidAddNewAttribute:
							// Most add commands act on the selection's nearest parent of the
							// required type through GetParentNode. QueryStatus enables them only
							// when such a parent exists.
							this._host.Host.ModelerSurface.AddNewAttribute(FocusUtilities.SelectedObject as Model.Node);
							break;
						case PkgCmdIDList.cmdidAddNewEntity:
							this._host.Host.ModelerSurface.AddNewEntity();
							break;
						case PkgCmdIDList.cmdidAddNewEnumeration:
							this._host.Host.ModelerSurface.AddNewEnumeration();
							break;
						case PkgCmdIDList.cmdidAddNewEnumerationValue:
							this._host.Host.ModelerSurface.AddNewEnumerationValue(Model.Node.GetParentNode<GalreTo.Model.Enumeration>(FocusUtilities.SelectedObject as Model.Node));
							break;
						case PkgCmdIDList.cmdidAddNewProperty:
							this._host.Host.ModelerSurface.AddNewProperty(Model.Node.GetParentNode<Model.Entity>(FocusUtilities.SelectedObject as Model.Node));
							break;
						case PkgCmdIDList.cmdidAddNewMethod:
							this._host.Host.ModelerSurface.AddNewMethod(Model.Node.GetParentNode<Model.Entity>(FocusUtilities.SelectedObject as Model.Node));
							break;
						case PkgCmdIDList.cmdidAddNewForm:
							this._host.Host.ModelerSurface.AddNewForm(Model.Node.GetParentNode<Model.Entity>(FocusUtilities.SelectedObject as Model.Node));
							break;
						case PkgCmdIDList.cmdidAddNewInstance:
							// Only adding an instance is wrapped in NoSyncDirtySurfaces.
							this._surfaceNode.ProjectNode.NoSyncDirtySurfaces(delegate
							{
								this._host.Host.ModelerSurface.AddNewInstance(Model.Node.GetParentNode<Model.Entity>(FocusUtilities.SelectedObject as Model.Node));
							});
							break;
						case PkgCmdIDList.cmdidAddNewRule:
							this._host.Host.ModelerSurface.AddNewRule(FocusUtilities.SelectedObject as Model.Node);
							break;
						case PkgCmdIDList.cmdidAddNewView:
							this._host.Host.ModelerSurface.AddNewView(Model.Node.GetParentNode<Model.Entity>(FocusUtilities.SelectedObject as Model.Node));
							break;
						case PkgCmdIDList.cmdidAddNewRelation:
							this._host.Host.ModelerSurface.AddNewRelation(FocusUtilities.SelectedObject as Model.Node);
							break;
						case PkgCmdIDList.cmdidArrangeSurface:
							this._host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
							break;
						case PkgCmdIDList.cmdidArrangeGroup:
							this._host.Host.ModelerSurface.RearrangeSelectedGroup();
							break;
						case PkgCmdIDList.cmdidArrangeOverlappingGroups:
							this._host.Host.ModelerSurface.MoveSelectedGroupOverlappingGroups();
							break;
						case PkgCmdIDList.cmdidShowModelGrid:
							this._surfaceNode.ProjectNode.ShowModelGridToolWindow(this._surfaceNode.ProjectNode.GetSelectedNodes());
							break;
						case PkgCmdIDList.cmdidQuickSearch:
							this.SearchNode();
							break;
						case PkgCmdIDList.cmdidModelSearch:
							{
								// Zooms to and focuses the container shape of the search result
								// and selects the result in its tree. A result with no container
								// shape on this surface does nothing.
								object result = this._host.Host.ModelerSurface.ModelSearch();
								ContainerShape topLevelShape = this._host.Host.ModelerSurface.GetContainerShape(result);
								if (topLevelShape == null)
									break;
								topLevelShape.ZoomTo();
								FocusUtilities.Focus(topLevelShape);
								topLevelShape.SelectModelTreeViewNode(result as Model.Node);
								break;
							}
						case PkgCmdIDList.cmdidExportAsImage:
							{
								SaveFileDialog dialog = new SaveFileDialog();
								dialog.CheckPathExists = true;
								dialog.ValidateNames = true;

								// The default file name is the project's default namespace, plus
								// the surface name unless that name is 'default' in any case, plus
								// '.png'. Namespace Shop with surface Orders gives
								// Shop.Orders.png, and surface Default gives Shop.png.
								string fileName = this._surfaceNode.ProjectNode.Package.Project.DefaultNamespace;
								if (string.Compare(this._surfaceNode.ModelNode.Name, "default", StringComparison.OrdinalIgnoreCase) != 0)
									fileName += "." + this._surfaceNode.ModelNode.Name;

								fileName += ".png";

								dialog.FileName = fileName;
								dialog.DefaultExt = ".png";
								dialog.Filter = "Portable Network Graphics files (.png)|*.png|Bitmap files (.bmp)|*.bmp|Gif files (.gif)|*.gif|Media photo files (.wdp)|*.wdp|Jpeg files (.jpg)|*.jpg|Tiff files (.tiff)|*.tiff";

								// A cancelled dialog exports nothing and shows no message.
								if (dialog.ShowDialog(this._surfaceNode.ProjectNode.GetOwnerWindow()) != DialogResult.OK)
									break;

								this._host.Host.ModelerSurface.SaveAsImage(dialog.FileName);

								VsShellUtilities.ShowMessageBox(this._surfaceNode.ProjectNode.Site, "Surface was exported to '" + dialog.FileName + "'", "Model Export", OLEMSGICON.OLEMSGICON_INFO, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

								break;
							}
						case PkgCmdIDList.cmdidCopyAsXml:
							// Copies the selection with containers, shape, details and appearance,
							// saving ids, serialized data and deleted items, so the clipboard
							// holds the full XML form.
							this._host.Host.ModelerSurface.CopyToClipboard(ClipboardOptions.Containers | ClipboardOptions.Shape | ClipboardOptions.Details | ClipboardOptions.Appearance, ProjectSaveOptions.SaveIds | ProjectSaveOptions.SaveSerialized | ProjectSaveOptions.SaveDeleted);
							break;
						case PkgCmdIDList.cmdidGoToXml:
							{
								GalreTo.Model.Common.INodeInfo node = FocusUtilities.SelectedObject as GalreTo.Model.Common.INodeInfo;
								// Opens the source file at the node's line and column only when
								// the line is non-negative, the path is set and the file exists.
								// These are the same checks QueryStatus uses to enable the
								// command.
								if (node != null && node.LineNumber >= 0 && node.FilePath != null && IOUtilities.FileExists(node.FilePath))
									VsUtilities.OpenStandardEditorAndNavigateToLineAndColumn(this._surfaceNode.ProjectNode.OleSite, this._surfaceNode.ProjectNode, node.FilePath, node.LineNumber, node.LinePosition);
								break;
							}
						case PkgCmdIDList.cmdidRemoveFromSurface:
							// Removal is allowed only when the surface's model node has editable
							// selectors.
							if (this._surfaceNode.ModelNode.HasEditableSelectors)
								this._host.Host.ModelerSurface.Remove(FocusUtilities.SelectedObject);
							break;
						case PkgCmdIDList.cmdidLayoutNamespaces:
							this._host.Host.ChangeLayout(ModelerSurfaceLayout.Namespaces, ModelerSurfaceLayoutOptions.None);
							break;
						case PkgCmdIDList.cmdidLayoutSolar:
							this._host.Host.ChangeLayout(ModelerSurfaceLayout.Solar, ModelerSurfaceLayoutOptions.None);
							break;
						case PkgCmdIDList.cmdidHeaderFormatChoose:
							{
								// Lets the user pick an entity header format. Cancel leaves
								// everything as it is, and any other result applies the choice.
								FormatStringChooser chooser = new FormatStringChooser(typeof(Model.Entity));
								if (this._surfaceNode.ProjectNode.ShowDialog(chooser) == System.Windows.Forms.DialogResult.Cancel)
									break;

								this.SelectEntityFormatString(chooser.SelectedFormatString);
								break;
							}
						case PkgCmdIDList.cmdidMemberFormatChoose:
							{
								FormatStringChooser chooser = new FormatStringChooser(typeof(Property));
								if (this._surfaceNode.ProjectNode.ShowDialog(chooser) == System.Windows.Forms.DialogResult.Cancel)
									break;

								this.SelectPropertyFormatString(chooser.SelectedFormatString);
								break;
							}
						case PkgCmdIDList.cmdidZoomOut:
							// Zoom out multiplies by 0.75 and zoom in by 1.15, so from 1.0 one
							// step out gives 0.75 and one step back in gives 0.8625, not 1.0.
							this.ChangeZoom(this._host.Host.ModelerSurface.Zoom * 0.75);
							break;
						case PkgCmdIDList.cmdidZoomIn:
							this.ChangeZoom(this._host.Host.ModelerSurface.Zoom * 1.15);
							break;
						case PkgCmdIDList.cmdidZoom:
							// Opens the dialog at the current zoom and applies the new value only
							// when the dialog returns OK.
							ZoomChoose zoom = new ZoomChoose();
							zoom.Zoom = this._host.Host.ModelerSurface.Zoom;

							if (this._surfaceNode.ProjectNode.ShowDialog(zoom) != System.Windows.Forms.DialogResult.OK)
								break;

							this.ChangeZoom(zoom.Zoom);
							break;
						default:
							break;
					}

					// The context task slots follow the menu built by AddContextTasks: slots 0 to 2
					// are the three fixed items, and slots 3 to 5 are the namespace items, run only
					// with a namespace selected. Every context task slot then falls through to the
					// final not-supported return.
					if (nCmdId >= ContextMenuEntryFirst && nCmdId < (ContextMenuEntryFirst + 256))
					{
						Model.Namespace ns = this.SelectedNamespace;
						if (ns != null)
						{
							switch (nCmdId)
							{
								case ContextMenuEntryFirst + 3:
									OnRenameNamespace(this, EventArgs.Empty);
									break;
								case ContextMenuEntryFirst + 4:
									OnCreateNamespaceSurface(this, EventArgs.Empty);
									break;
								case ContextMenuEntryFirst + 5:
									OnChangeNamespaceTypesPart(this, EventArgs.Empty);
									break;
							}
						}
						switch (nCmdId)
						{
							case ContextMenuEntryFirst:
								OnAddGlobalResource(this, EventArgs.Empty);
								break;
							case ContextMenuEntryFirst + 1:
								OnAddMembershipEntities(this, EventArgs.Empty);
								break;
							case ContextMenuEntryFirst + 2:
								OnRemoveAllComments(this, EventArgs.Empty);
								break;
						}
					}
					else if (nCmdId >= PkgCmdIDList.cmdidZoom10 && nCmdId <= PkgCmdIDList.cmdidZoom400)
					{
						// Standard zoom ids map to percentages that are divided by 100. For
						// example, the 150 item sets the zoom to 1.5.
						this.ChangeZoom(GetStandardZoom(nCmdId) / 100.0);
					}
					else if (nCmdId >= PkgCmdIDList.cmdidMemberFormatList && nCmdId < (PkgCmdIDList.cmdidMemberFormatList + 256))
					{
						// The offset from the list base selects a configured format. Base + 2
						// picks the third property format, and an index past the end of the array,
						// or a null array, does nothing.
						int index = (int)(nCmdId - PkgCmdIDList.cmdidMemberFormatList);

						Options options = Options.Current;
						FormatString[] propertyStrings = options.PropertyFormatStrings;

						if (propertyStrings != null && index < propertyStrings.Length)
						{
							this.SelectPropertyFormatString(propertyStrings[index]);
						}
					}
					else if (nCmdId >= PkgCmdIDList.cmdidHeaderFormatList && nCmdId < (PkgCmdIDList.cmdidHeaderFormatList + 256))
					{
						int index = (int)(nCmdId - PkgCmdIDList.cmdidHeaderFormatList);

						Options options = Options.Current;
                        FormatString[] entityStrings = options.EntityFormatStrings;

						if (entityStrings != null && index < entityStrings.Length)
						{
							this.SelectEntityFormatString(entityStrings[index]);
						}
					}
				}

				Tracer.TraceRanges.Trace(TraceLevel.Package, CfxNode.TraceCommand(cmdGroup, nCmdId));
				return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
			}
			catch (Exception ex)
			{
				// Reports the exception and rethrows it to the shell.
				ExceptionHandler.Current.Report(ex);
				throw;
			}
		}

		private void ChangeZoom(double zoom)
		{
			this._host.Host.ModelerSurface.ChangeZoom(zoom);
		}

        /// <summary>
        /// Static so search results can be shown from outside a pane. When no shape is given, it
        /// finds a surface that shows the node, opens it, and looks up the node's container shape
        /// there before zooming and selecting.
        /// </summary>
        internal static void NavigateToNode(CfxProjectNode projectNode, ContainerShape searchedShape, Model.Node node)
		{
			if (searchedShape == null && node != null)
			{
				// note: must check if the element was added in suface

				GalreTo.Model.Design.Surface surface = node as GalreTo.Model.Design.Surface;
				DistinctDictionary<GalreTo.Model.Design.Surface> surfaces;
				// A node that is itself a surface is opened directly. Otherwise every surface
				// matching the node is collected.
				if (surface != null)
					surfaces = new DistinctDictionary<GalreTo.Model.Design.Surface>(new[] { surface });
				else
					surfaces = new DistinctDictionary<Model.Design.Surface>(projectNode.Package.Project.Surfaces.GetMatchingSurfaces(node));

				// When no surface shows the node itself, this falls back to surfaces that show its
				// parent entity, or else its parent enumeration.
				if (surfaces.Count == 0)
				{
					Model.BaseType parentType = Model.Node.GetParentNode<Model.Entity>(node);
					if (parentType == null)
						parentType = Model.Node.GetParentNode<Model.Enumeration>(node);
					if (parentType != null)
						surfaces = new DistinctDictionary<Model.Design.Surface>(projectNode.Package.Project.Surfaces.GetMatchingSurfaces(parentType));
				}

				if (surfaces.Count > 0)
				{
					CfxSurfaceEditorPane pane = null;

					// One surface opens straight away. With several, ChooseSurface lets the user
					// pick, and cancelling leaves pane null so nothing is shown.
					if (surfaces.Count == 1)
					{
						pane = projectNode.OpenEditor(surfaces[0]);
					}
					else
					{
						GalreTo.Modeler.Design.ChooseSurface choose = new GalreTo.Modeler.Design.ChooseSurface(surfaces);
						if (projectNode.ShowDialog(choose) == System.Windows.Forms.DialogResult.OK)
							pane = projectNode.OpenEditor(choose.SelectedSurface);
					}

					if (pane != null)
						searchedShape = pane._host.Host.ModelerSurface.GetContainerShape(node);
				}
			}

			// Runs the same steps as the ModelSearch command: zoom to the shape, give it focus,
			// and select the node in its tree.
			if (searchedShape != null)
			{
				searchedShape.ZoomTo();
				FocusUtilities.Focus(searchedShape);
				searchedShape.SelectModelTreeViewNode(node);
			}
		}

		private void SearchNode()
		{
			// A result with a shape on this surface is shown here. Otherwise NavigateToNode looks
			// for it on other surfaces.
			object result = this._host.Host.ModelerSurface.Search();

            Model.Node node = result as Model.Node;
			ContainerShape searchedShape = this._host.Host.ModelerSurface.GetContainerShape(result);

			NavigateToNode(this._surfaceNode.ProjectNode, searchedShape, node);
		}

		private void SelectPropertyFormatString(FormatString formatString)
		{
			if (formatString == null)
				return;

			Options o = Options.Current;
			FormatString[] formats = o.PropertyFormatStrings;

			// Seeds the configured list with this format when none exists. Otherwise the existing
			// array is assigned back unchanged.
			if (formats == null)
				o.PropertyFormatStrings = new[] { formatString };
			else
				o.PropertyFormatStrings = formats;

			string oldFormatString = this._host.Host.ModelerSurface.PropertyNameFormat;

			// Picking the format already in use stops here, with no save and no relayout.
			if (oldFormatString == formatString.Text)
				return;

			// The choice is stored in the options and saved to configuration before being applied
			// to this surface and relaid out, so later panes start with it.
			o.PropertyNameFormat = formatString.Text;
			o.SerializeToConfiguration();
			this._host.Host.ModelerSurface.PropertyNameFormat = formatString.Text;
			this._host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		private void SelectEntityFormatString(FormatString formatString)
		{
			if (formatString == null)
				return;

			Options o = Options.Current;
			FormatString[] formats = o.EntityFormatStrings;

			// Same flow as SelectPropertyFormatString, applied to entity header formats.
			if (formats == null)
				o.EntityFormatStrings = new[] { formatString };
			else
				o.EntityFormatStrings = formats;

			string oldFormatString = this._host.Host.ModelerSurface.EntityNameFormat;

			if (oldFormatString == formatString.Text)
				return;

			o.EntityNameFormat = formatString.Text;
			o.SerializeToConfiguration();
			this._host.Host.ModelerSurface.EntityNameFormat = formatString.Text;
			this._host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
		}

		/// <summary>
		/// Maps a whole percentage to its menu id, and any value without a standard item maps to
		/// the generic zoom command. For example, 75 maps to cmdidZoom75 and 80 to cmdidZoom.
		/// </summary>
		private static int GetStandardZoomCmd(int zoom)
        {
            return zoom switch
            {
                10 => PkgCmdIDList.cmdidZoom10,
                25 => PkgCmdIDList.cmdidZoom25,
                33 => PkgCmdIDList.cmdidZoom33,
                50 => PkgCmdIDList.cmdidZoom50,
                66 => PkgCmdIDList.cmdidZoom66,
                75 => PkgCmdIDList.cmdidZoom75,
                100 => PkgCmdIDList.cmdidZoom100,
                125 => PkgCmdIDList.cmdidZoom125,
                150 => PkgCmdIDList.cmdidZoom150,
                200 => PkgCmdIDList.cmdidZoom200,
                300 => PkgCmdIDList.cmdidZoom300,
                400 => PkgCmdIDList.cmdidZoom400,
                _ => PkgCmdIDList.cmdidZoom,
            };
        }

        /// <summary>
        /// The inverse of GetStandardZoomCmd. An id that is not a standard zoom item yields 100.
        /// </summary>
        private static int GetStandardZoom(uint cmd)
		{
            return cmd switch
            {
                PkgCmdIDList.cmdidZoom10 => 10,
                PkgCmdIDList.cmdidZoom25 => 25,
                PkgCmdIDList.cmdidZoom33 => 33,
                PkgCmdIDList.cmdidZoom50 => 50,
                PkgCmdIDList.cmdidZoom66 => 66,
                PkgCmdIDList.cmdidZoom75 => 75,
                PkgCmdIDList.cmdidZoom100 => 100,
                PkgCmdIDList.cmdidZoom125 => 125,
                PkgCmdIDList.cmdidZoom150 => 150,
                PkgCmdIDList.cmdidZoom200 => 200,
                PkgCmdIDList.cmdidZoom300 => 300,
                PkgCmdIDList.cmdidZoom400 => 400,
                _ => 100,
            };
        }

        /// <summary>
        /// Only prgCmds[0] is examined, so a batch query gets an answer for its first command only.
        /// Anything unhandled falls to the not-supported return.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid cmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
		{
			try
			{
				if (cmdGroup == VsMenus.guidStandardCommandSet97)
				{
					if (prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.Cut || prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.Delete)
					{
						prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);

						// Cut and Delete are enabled only for a single non-null selection, not a
						// collection. Copy is enabled for any non-null selection.
						if (FocusUtilities.SelectedObject != null && !(FocusUtilities.SelectedObject is ICollection))
							prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
						return VSConstants.S_OK;
					}
					else if (prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.Paste)
					{
						prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
						// Paste is enabled only while the clipboard holds data the surface
						// utilities accept.
						if (ClipboardUtilities.HasData())
							prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
						return VSConstants.S_OK;
					}
					else if (prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.Copy)
					{
						prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
						if (FocusUtilities.SelectedObject != null)
							prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
						return VSConstants.S_OK;
					}
					else if (prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.Find)
					{
						// Find is always reported as available.
						prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);
						return VSConstants.S_OK;
					}
					else if (prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.SaveAs || prgCmds[0].cmdID == (uint)VSConstants.VSStd97CmdID.SaveProjectItemAs)
                    {
						// Save As and Save Project Item As are reported supported but hidden, so the shell
						// does not show them for this editor.
						prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_INVISIBLE | OLECMDF.OLECMDF_SUPPORTED);
						return VSConstants.S_OK;
					}
				}
				else if (cmdGroup == Constants.GuidPackageCmdSet)
				{
					// These package commands are always enabled, whatever the selection.
					Tracer.TraceRanges.Trace(TraceLevel.Package, CfxNode.TraceCommands(this._surfaceNode.ProjectNode, cmdGroup, prgCmds));

					switch (prgCmds[0].cmdID)
					{
						case PkgCmdIDList.cmdidAddNewEntity:
						case PkgCmdIDList.cmdidAddNewRule:
						case PkgCmdIDList.cmdidAddNewEnumeration:
						case PkgCmdIDList.cmdidAddNewRelation:
						case PkgCmdIDList.cmdidArrangeSurface:
						case PkgCmdIDList.cmdidShowModelGrid:
						case PkgCmdIDList.cmdidQuickSearch:
						case PkgCmdIDList.cmdidModelSearch:
						case PkgCmdIDList.cmdidHeaderFormatChoose:
						case PkgCmdIDList.cmdidMemberFormatChoose:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
                        case PkgCmdIDList.cmdidZoom10:
                        case PkgCmdIDList.cmdidZoom25:
                        case PkgCmdIDList.cmdidZoom33:
                        case PkgCmdIDList.cmdidZoom50:
                        case PkgCmdIDList.cmdidZoom66:
                        case PkgCmdIDList.cmdidZoom75:
                        case PkgCmdIDList.cmdidZoom100:
                        case PkgCmdIDList.cmdidZoom125:
                        case PkgCmdIDList.cmdidZoom150:
                        case PkgCmdIDList.cmdidZoom200:
                        case PkgCmdIDList.cmdidZoom300:
                        case PkgCmdIDList.cmdidZoom400:
                        case PkgCmdIDList.cmdidZoom:
							{
								OLECMDF flags = OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
								// The zoom is truncated to a whole percentage before matching. A
								// zoom of 0.75 checks the 75% item, while 0.8 or 0.999 map to the
								// generic Zoom item, which is then the one shown as checked.
								int zoom = (int)(this._host.Host.ModelerSurface.Zoom * 100.0);
								if (GetStandardZoomCmd(zoom) == prgCmds[0].cmdID)
									flags |= OLECMDF.OLECMDF_LATCHED;
								prgCmds[0].cmdf = (uint)flags;
								return VSConstants.S_OK;
							}
						case ContextTasksCommandId:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							// Querying this id rebuilds the dynamic context task items as a side
							// effect, so the menu reflects the selection every time it opens.
							if (this.AddContextTasks((OleMenuCommandService)this.GetService(typeof(IMenuCommandService))) > 0)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							else
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_INVISIBLE);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidLayoutNamespaces:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							// The namespaces layout is disabled while the surface is already a
							// NamespacesSurface. The solar layout is always enabled.
							if (!(this._host.Host.ModelerSurface is NamespacesSurface))
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidLayoutSolar:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidAddNewAttribute:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							if (this.SelectedNode != null)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidAddNewEnumerationValue:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							if (this.SelectedEnumeration != null)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidArrangeGroup:
						case PkgCmdIDList.cmdidArrangeOverlappingGroups:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							if (this._host.Host.ModelerSurface.GetSelectedGroup() != null)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidAddNewProperty:
						case PkgCmdIDList.cmdidAddNewMethod:
						case PkgCmdIDList.cmdidAddNewInstance:
						case PkgCmdIDList.cmdidAddNewForm:
						case PkgCmdIDList.cmdidAddNewView:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							// Enabled only when the selected node has an entity among its parents,
							// which matches the target that Exec passes to the surface.
							if (Model.Node.GetParentNode<Model.Entity>(this.SelectedNode) != null)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidCopyAsXml:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							if (FocusUtilities.SelectedObject != null)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidRemoveFromSurface:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							if (this._surfaceNode.ModelNode.HasEditableSelectors)
							{
								// Besides editable selectors, removal needs a selected type or
								// namespace.
								if ((FocusUtilities.SelectedObject is Model.BaseType || FocusUtilities.SelectedObject is Model.Namespace))
									prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							}
							return VSConstants.S_OK;
						case PkgCmdIDList.cmdidGoToXml:
							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED);
							GalreTo.Model.Common.INodeInfo node = FocusUtilities.SelectedObject as GalreTo.Model.Common.INodeInfo;
							// Uses the same line and file checks as Exec, so the command is
							// enabled only when navigation can succeed.
							if (node != null && node.LineNumber >= 0 && node.FilePath != null && IOUtilities.FileExists(node.FilePath))
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_ENABLED);
							return VSConstants.S_OK;
						}
						
					if (prgCmds[0].cmdID >= PkgCmdIDList.cmdidMemberFormatList && prgCmds[0].cmdID < (PkgCmdIDList.cmdidMemberFormatList + 256))
					{
						// Shows each configured format by its description, or by its text when the
						// description is empty, and checks the item whose text equals the active
						// property format.
						int index = (int)(prgCmds[0].cmdID - PkgCmdIDList.cmdidMemberFormatList);

						Options options = Options.Current;
						FormatString[] strings = options.PropertyFormatStrings;

						if (strings != null && index < strings.Length)
						{
							FormatString str = strings[index];

							OLECMDTEXT.OLECMDTEXTF nParam = OLECMDTEXT.GetFlags(pCmdText);

							if (nParam == OLECMDTEXT.OLECMDTEXTF.OLECMDTEXTF_NAME)
							{
								string txt = str.Description;
								if(string.IsNullOrEmpty(txt))
									txt = str.Text;

								OLECMDTEXT.SetText(pCmdText, txt);
							}

							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);

							if (str.Text == options.PropertyNameFormat)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_LATCHED);

							return VSConstants.S_OK;
						}
					}
					else if (prgCmds[0].cmdID >= PkgCmdIDList.cmdidHeaderFormatList && prgCmds[0].cmdID < (PkgCmdIDList.cmdidHeaderFormatList + 256))
					{
						// Mirrors the property format list for entity header formats, compared
						// against EntityNameFormat.
						int index = (int)(prgCmds[0].cmdID - PkgCmdIDList.cmdidHeaderFormatList);

						Options options = Options.Current;
						FormatString[] strings = options.EntityFormatStrings;

						if (strings != null && index < strings.Length)
						{
							FormatString str = strings[index];

							OLECMDTEXT.OLECMDTEXTF nParam = OLECMDTEXT.GetFlags(pCmdText);

							if (nParam == OLECMDTEXT.OLECMDTEXTF.OLECMDTEXTF_NAME)
							{
								string txt = str.Description;
								if (string.IsNullOrEmpty(txt))
									txt = str.Text;

								OLECMDTEXT.SetText(pCmdText, txt);
							}

							prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);

							if (str.Text == options.EntityNameFormat)
								prgCmds[0].cmdf |= (uint)(OLECMDF.OLECMDF_LATCHED);

							return VSConstants.S_OK;
						}
					}

					// A package command that is not recognised gets no flags before the
					// not-supported return.
					prgCmds[0].cmdf = 0;
				}
				return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
			}
			catch (Exception ex)
			{
				// Exceptions are reported and rethrown, as in Exec.
				ExceptionHandler.Current.Report(ex);
				throw;
			}
		}
		#endregion

		private void OnBroadcastMessagesMessage(object sender, MessageEventArgs e)
		{
		}

		#region IVsWindowFrameNotify3

		int IVsWindowFrameNotify3.OnClose(ref uint pgrfSaveOptions)
		{
			// The shell's close flags arrive here before the frame closes.
			__FRAMECLOSE options = (__FRAMECLOSE)pgrfSaveOptions;
			Tracer.TraceRanges.Trace(TraceLevel.Package, "pgrfSaveOptions:" + options + " dirty:" + this._surfaceNode.IsDirty);

			try
			{
				// Auto-saves the layout only when the flags lack some bit of DefaultCloseOptions,
				// the node is dirty, and AutoSaveSurfaceLayout is on. A close with the flags that
				// Close() passes never auto-saves.
				if (((options & DefaultCloseOptions) != DefaultCloseOptions) && this._surfaceNode.IsDirty && Options.Current.AutoSaveSurfaceLayout)
				{
					Tracer.TraceRanges.Trace(TraceLevel.Package, "Auto saving");
					this._surfaceNode.RunWithoutFileChanges(delegate
					{
						// Saves the layout with VSSAVE_SaveCopyAs inside RunWithoutFileChanges for
						// the part file.
						CfxSurfaceNode.SaveSurfaceLayout(this._surfaceNode.ProjectNode.Site, this._host.Host.ModelerSurface, VSSAVEFLAGS.VSSAVE_SaveCopyAs);
					}, this._surfaceNode.PartNode.Url);
				}
			}
			catch (Exception ex)
			{
				// Save failures are handled rather than rethrown, so the close goes ahead.
				ExceptionHandler.HandleException(ex);
			}

			// Overwrites the shell's save options with DefaultCloseOptions, whatever was passed
			// in.
			pgrfSaveOptions = (uint)DefaultCloseOptions;

			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnDockableChange(int fDockable, int x, int y, int w, int h)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "fDockable:" + fDockable + ", x:" + x + ", y:" + y + ", w:" + w + ", h:" + h);
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnMove(int x, int y, int w, int h)
		{
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnShow(int fShow)
		{
			__FRAMESHOW show = (__FRAMESHOW)fShow;
			Tracer.TraceRanges.Trace(TraceLevel.Package, "name:" + this._surfaceNode.Name + " (" + this._surfaceNode.ProjectNode.Url + ") fShow:" + show);
			switch (show)
			{
				// When the window is shown, focus goes back to the first selectable object, or to
				// the surface itself when nothing is selected.
				case __FRAMESHOW.FRAMESHOW_WinShown:
					if (this._selectables.Count > 0)
						this._host.Host.ModelerSurface.Focus(this._selectables[0], false);
					else
						FocusUtilities.Focus(this._host.Host.ModelerSurface);
					break;
			}
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnSize(int x, int y, int w, int h)
		{
			return VSConstants.S_OK;
		}
		#endregion

		protected override object GetService(Type serviceType)
		{
			// Answers queries for IObjectWithSite with the pane itself, and sends every other
			// service to the base pane.
			if (serviceType == typeof(IObjectWithSite))
				return this;

			return base.GetService(serviceType);
		}

		#region ISelectionContainer

		int ISelectionContainer.CountObjects(uint dwFlags, out uint pc)
		{
			pc = 0;

			// A selected-objects query reports at most 1, because only _selectables[0] is the
			// selection. An all-objects query reports the full list.
			if (dwFlags == (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_SELECTED)
				pc = this._selectables.Count == 0 ? 0U : 1U;

			if (dwFlags == (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_ALL)
				pc = (uint)this._selectables.Count;

			Tracer.TraceRanges.Trace(TraceLevel.Package, "name:" + this._surfaceNode.Name + " dwFlags:" + dwFlags + " pc:" + pc);

			return VSConstants.S_OK;
		}

		int ISelectionContainer.GetObjects(uint dwFlags, uint cObjects, object[] apUnkObjects)
		{
			// Only index 0 is handed back for the selection. The full list is copied only when the
			// caller's count equals the list length exactly, and on any other count the array is
			// left as it is.
			if (dwFlags == (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_SELECTED && cObjects > 0 && this._selectables.Count > 0)
			{
				Tracer.TraceRanges.Trace(TraceLevel.Package, "selectables[0]:" + this._selectables[0]);
				apUnkObjects[0] = this._selectables[0];
			}

			if (dwFlags == (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_ALL && cObjects == this._selectables.Count)
			{
				for (int i = 0; i < this._selectables.Count; i++)
				{
					apUnkObjects[i] = this._selectables[i];
				}
			}

			Tracer.TraceRanges.Trace(TraceLevel.Package, "name:" + this._surfaceNode.Name + " dwFlags:" + dwFlags + " cObjects:" + cObjects);

			return VSConstants.S_OK;
		}

		int ISelectionContainer.SelectObjects(uint cSelect, object[] apUnkSelect, uint dwFlags)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "name:" + this._surfaceNode.Name + " dwFlags:" + dwFlags + " cSelect:" + cSelect);

			// Selecting from the Properties window focuses the first object on the surface. The
			// _host check skips this after Dispose.
			if (cSelect > 0)
			{
				Tracer.TraceRanges.Trace(TraceLevel.Package, "OnSelectedObjectsChanged focus to :" + apUnkSelect[0]);
				// select in surface, for shape/surface/group
				if (this._host != null)
					this._host.Host.ModelerSurface.Focus(apUnkSelect[0]);
			}
			
			return VSConstants.S_OK;
		}
 
		#endregion

		#region IObjectWithSite

		void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
		{
			ppvSite = IntPtr.Zero;
			// Forwards site queries to the stored provider. Unsited, it returns a zero pointer.
			if (this._serviceProvider != null)
				((IObjectWithSite)this._serviceProvider).GetSite(ref riid, out ppvSite);
			Tracer.TraceRanges.Trace(TraceLevel.Package, "riid:" + riid + " ppvSite:" + ppvSite);
		}

		void IObjectWithSite.SetSite(Object pUnkSite)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Package, "pUnkSite:" + pUnkSite);
			// A null site clears the provider, which leaves Frame and selection tracking without
			// services.
			if (pUnkSite == null)
			{
				_serviceProvider = null;
				return;
			}
			_serviceProvider = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)pUnkSite);

			IVsWindowFrame frame = this.Frame;
			// Once the site is known, the frame caption is set to the surface model node's name.
			if (frame != null)
				frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, this._surfaceNode.ModelNode.Name);
		}
		#endregion
	}
}
