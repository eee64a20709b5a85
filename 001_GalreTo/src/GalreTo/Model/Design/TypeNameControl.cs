/*
 * Provides a WinForms tree from which the user picks a type name for a project model object, such
 * as a property or association. The constructor first builds a fixed skeleton through
 * DesignInitializer. It then prunes and fills the skeleton's groups according to
 * TypeNameControlOptions and the Project: standard types, custom types, project namespaces,
 * references, and the .NET runtime/plugins branch. User actions flow from the tree events through
 * SelectNode into the TypeName property, which trims the name and raises TypeChanged.
 * SelectTypeName works the other way: it finds and selects the node for the current TypedObject or
 * TypeName, adding a runtime node when nothing matches. Names added that way go into the static
 * specialTypes collection, which every instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
	using GalreTo.Model.Common;
	using System.ComponentModel;
	using System.Drawing;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Represents a control that you can use to select a type name
	/// (e.g. "System.String") using a tree-like interface.
	/// </summary>
	public class TypeNameControl : UserControl
	{
		private EventHandler<EventArgs> typeChanged;
		private readonly Project project;
		private EventHandler<EventArgs> typeDoubleClick;
		private string typeName;
		/// <summary>
		/// Top-level group node looked up by its Name in the constructor. The field keeps
		/// referencing the node even after the constructor removes it from the tree, so later
		/// searches such as SelectTypeName still walk its detached children.
		/// </summary>
		private readonly TreeNode nullNode;
		private TreeView treeView;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Model object whose type is being edited. Assigning it through TypedObject also copies
		/// its ClrFullTypeName into TypeName.
		/// </summary>
		private IPartTypedObject typedObject;
		/// <summary>
		/// The runtime and plugins fields stay null when ExcludeDotNetTypes removes the whole .NET
		/// branch. For that reason SelectTypeName checks runtimeNode for null before using it.
		/// </summary>
		private readonly TreeNode runtimeNode;
		private readonly TreeNode pluginsNode;
		private readonly TreeNode namespacesNode;
		private readonly TreeNode customTypesNode;
		private readonly TreeNode referencesNode;
		/// <summary>
		/// Starts as the options passed to the constructor. The constructor may add ExcludeArray
		/// and ExcludeArrayObject before any group is filled.
		/// </summary>
		private TypeNameControlOptions options;
		/// <summary>
		/// The Form that directly contains this control, tracked so its move and resize events can
		/// be unsubscribed when the parent changes.
		/// </summary>
		private Form parentForm;
		private object target;
		private bool selectOnSingleClick;
		/// <summary>
		/// Static list of extra runtime type names, shared by every instance of the control. The
		/// constructor lists it under the runtime node, and SelectTypeName and SelectNode append
		/// names they could not find, so an added name shows up in every control created later.
		/// </summary>
		private static readonly DistinctDictionary<string> specialTypes = new DistinctDictionary<string>();

		/// <summary>
		/// Seeds specialTypes once per process with the full names of three library types, before
		/// any instance copies the list into its runtime group.
		/// </summary>
		static TypeNameControl()
		{
			// special types
			specialTypes.Add(typeof(System.Collections.Specialized.OrderedDictionary).FullName);
			specialTypes.Add(typeof(PersistentList<string>).FullName);
			specialTypes.Add(typeof(PersistentList<int>).FullName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeNameControl"/> class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="target">The target object (property, association, ...).</param>
		/// <param name="options">The options.</param>
		public TypeNameControl(Project project, object target, TypeNameControlOptions options)
		{
			// When the target is wrapped, the wrapped Component becomes the Target. The Property
			// checks below and the DerivableEntitiesOnly comparison in LoadNamespace therefore see
			// the model object itself.
			GalreTo.Runtime.Design.IComponentWrapper wrapper = target as GalreTo.Runtime.Design.IComponentWrapper;
			if (wrapper != null)
			{
				this.Target = wrapper.Component;
			}
			else
			{
				this.Target = target;
			}

			this.Options = options;

			this.project = project;

			this.SelectOnSingleClick = false;
			
			// Initial size of the user control. The tree view is docked to fill, so its own
			// designer size is replaced by this one.
			Width = 260;
			Height = 300;

			// Must run before any treeView.Nodes[...] lookup below, because it creates treeView
			// and gives the group nodes the Name keys those lookups use.
			DesignInitializer();

			this.treeView.ImageList = ImageLibrary.ImageList;

			// A key property never offers array types, so ExcludeArray is forced on whatever the
			// caller passed.
			if (this.Target != null && this.Target is Property && ((Property)(this.Target)).IsKey)
			{
				this.Options = this.Options | TypeNameControlOptions.ExcludeArray;
			}
			// When the caller passed both ExcludeArray and StandardType, ExcludeArrayObject is
			// added as well. The combined pair also narrows the special runtime types and
			// namespace types further down.
			if ((options & (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType)) == (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType))
			{
				this.Options = this.Options | TypeNameControlOptions.ExcludeArrayObject;
			}

			this.nullNode = treeView.Nodes["nullNode"];
			// RemoveStandardTypes drops the whole standard-type group. None of the filtering below
			// is then applied to its children.
			if ((this.Options & TypeNameControlOptions.RemoveStandardTypes) == TypeNameControlOptions.RemoveStandardTypes)
			{
				this.nullNode.Remove();
			}
			else
			{
				if ((this.Options & TypeNameControlOptions.StandardType) == TypeNameControlOptions.StandardType)
				{
					this.nullNode.Text = Res.GetString(Res.NoType) + "()";
				}

				if ((this.Options & TypeNameControlOptions.StandardDictionary) == TypeNameControlOptions.StandardDictionary)
				{
					// If both StandardType and StandardDictionary are set, this text replaces the
					// one just assigned. The child filtering below still follows StandardType,
					// because it is tested first.
					this.nullNode.Text = Res.GetString(Res.NoDefaultType);
				}

				// A DBNull Tag marks a group node. SelectNode maps the selection of any such node
				// to a null TypeName.
				this.nullNode.Tag = DBNull.Value;
				this.nullNode.ImageIndex = (int)CodeDomImageType.DotProperty; // 7
				this.nullNode.SelectedImageIndex = this.nullNode.ImageIndex;

				// The children are first copied to a list because removing nodes from the
				// TreeNodeCollection while a foreach runs over it would break the enumeration.
				List<TreeNode> removal = new List<TreeNode>();
				foreach (TreeNode node in this.nullNode.Nodes)
				{
					removal.Add(node);
				}

				foreach (TreeNode node in removal)
				{
					// With StandardType only the names Property.IsSimpleKeyTypeName accepts
					// remain. With StandardDictionary only the names Property.IsKeyTypeName
					// accepts for the project remain, and nothing is filtered when there is no
					// project. With neither flag every standard type is kept.
					if ((this.Options & TypeNameControlOptions.StandardType) == TypeNameControlOptions.StandardType)
					{
						if (!Property.IsSimpleKeyTypeName(node.Name))
						{
							node.Remove();
						}
					}
					else if ((this.Options & TypeNameControlOptions.StandardDictionary) == TypeNameControlOptions.StandardDictionary)
					{
						if (this.project != null)
						{
							if (!Property.IsKeyTypeName(this.project, node.Name))
							{
								node.Remove();
							}
						}
					}
				}

				// Gives every surviving standard type the same image. These children have no Tag,
				// so SelectNode uses their Name as the type name.
				foreach (TreeNode node in this.nullNode.Nodes)
				{
					node.ImageIndex = (int)CodeDomImageType.VBStructure;
					node.SelectedImageIndex = node.ImageIndex;
				}

				if ((this.Options & TypeNameControlOptions.CollapseStandardTypes) == TypeNameControlOptions.CollapseStandardTypes)
				{
					this.nullNode.ExpandAll();
				}
			}

			this.customTypesNode = treeView.Nodes["customTypes"];
			this.customTypesNode.Tag = DBNull.Value;
			this.customTypesNode.ImageIndex = (int)CodeDomImageType.VBDelegate;
			this.customTypesNode.SelectedImageIndex = this.customTypesNode.ImageIndex;

			if (this.project != null)
			{
				foreach (GalreTo.Model.UserType custom in this.project.UserTypes)
				{
					// Each user type's Name is both the node key and its text. SelectTypeName
					// later matches this key by exact, case-sensitive comparison.
					TreeNode node = this.customTypesNode.Nodes.Add(custom.Name, custom.Name);
					node.ImageIndex = (int)CodeDomImageType.Custom;
					node.SelectedImageIndex = node.ImageIndex;
				}
			}
			

			if ((this.Options & TypeNameControlOptions.CollapseCustomTypes) == TypeNameControlOptions.CollapseCustomTypes)
			{
				this.customTypesNode.ExpandAll();
			}

			// The custom group leaves the tree when it has no entries, for example when there is
			// no project, or when it is excluded. The field still points to the removed node.
			if ((this.customTypesNode.Nodes.Count == 0) || ((this.Options & TypeNameControlOptions.ExcludeCustomTypes) == TypeNameControlOptions.ExcludeCustomTypes))
			{
				treeView.Nodes.Remove(this.customTypesNode);
			}

			this.namespacesNode = treeView.Nodes["namespaces"];
			this.namespacesNode.Tag = DBNull.Value;
			this.namespacesNode.ImageIndex = (int)CodeDomImageType.DotProperty; //7
			this.namespacesNode.SelectedImageIndex = this.namespacesNode.ImageIndex;

			if (this.project != null)
			{
				// Builds one subtree per root namespace, recursively. A namespace that ends up
				// with no type nodes and no surviving child namespaces is removed again inside
				// LoadNamespace.
				LoadNamespaces(this.project.RootNamespaces, this.namespacesNode);

				if ((this.Options & TypeNameControlOptions.CollapseNamespaces) == TypeNameControlOptions.CollapseNamespaces)
				{
					this.namespacesNode.ExpandAll();
				}
			}

			// Same rule as the custom group: the group is dropped if it is empty or excluded.
			if ((this.namespacesNode.Nodes.Count == 0) || ((this.Options & TypeNameControlOptions.ExcludeNamespaces) == TypeNameControlOptions.ExcludeNamespaces))
			{
				treeView.Nodes.Remove(this.namespacesNode);
			}

			this.referencesNode = treeView.Nodes["references"];

			if ((this.Options & TypeNameControlOptions.ExcludeReferences) == TypeNameControlOptions.ExcludeReferences)
			{
				this.referencesNode.Remove();
			}

			TreeNode runtimeGlobalNode = treeView.Nodes["runtimeGlobal"];
			// Excluding .NET types removes the branch before the runtime and plugins fields are
			// read, so those fields stay null for this instance.
			if ((this.Options & (TypeNameControlOptions.ExcludeDotNetTypes)) == TypeNameControlOptions.ExcludeDotNetTypes)
			{
				runtimeGlobalNode.Remove();
			}
			else
			{
				this.runtimeNode = runtimeGlobalNode.Nodes["runtime"];
				this.pluginsNode = runtimeGlobalNode.Nodes["plugins"];
				// DerivableEntitiesOnly and ExcludeTypeNames reduce the tree to the project's own
				// namespaces and rename that group. The runtime and plugins nodes are detached,
				// but their fields remain non-null.
				if ((this.Options & TypeNameControlOptions.DerivableEntitiesOnly) == TypeNameControlOptions.DerivableEntitiesOnly)
				{
					this.namespacesNode.Text = Res.GetString(Res.Entities) + "()";

					this.referencesNode.Remove();
					runtimeGlobalNode.Remove();
					this.runtimeNode.Remove();
					this.pluginsNode.Remove();
				}
				else if ((this.Options & TypeNameControlOptions.ExcludeTypeNames) == TypeNameControlOptions.ExcludeTypeNames)
				{
					this.namespacesNode.Text = Res.GetString(Res.Types) + "()";

					this.referencesNode.Remove();
					runtimeGlobalNode.Remove();
					this.runtimeNode.Remove();
					this.pluginsNode.Remove();
				}
				else
				{
					// Reference children are tagged DBNull like group nodes, so selecting one sets
					// TypeName to null rather than a reference name.
					this.referencesNode.Tag = DBNull.Value;
					this.referencesNode.ImageIndex = (int)CodeDomImageType.DotProperty; // 7;
					this.referencesNode.SelectedImageIndex = this.referencesNode.ImageIndex;

					if (this.project != null)
					{
						foreach (Reference reference in this.project.References)
						{
							TreeNode node = this.referencesNode.Nodes.Add(reference.Name);
							node.Tag = DBNull.Value;
							node.ImageIndex = (int)CodeDomImageType.File; // 4;
							node.SelectedImageIndex = node.ImageIndex;
						}
					}

					// With no project, or a project without references, the references group is
					// removed from the tree.
					if (this.referencesNode.Nodes.Count == 0)
					{
						treeView.Nodes.Remove(this.referencesNode);
					}

					runtimeGlobalNode.Tag = DBNull.Value;
					runtimeGlobalNode.ImageIndex = (int)CodeDomImageType.DotProperty; // 7;
					runtimeGlobalNode.SelectedImageIndex = runtimeGlobalNode.ImageIndex;
					runtimeGlobalNode.Expand();

					this.runtimeNode.Tag = DBNull.Value;
					this.runtimeNode.ImageIndex = (int)CodeDomImageType.DotProperty; // 7;
					this.runtimeNode.SelectedImageIndex = this.runtimeNode.ImageIndex;

					// With CollapseStandardTypes the runtime node is expanded here and then
					// removed from the tree at the end of this branch.
					if ((this.Options & TypeNameControlOptions.CollapseStandardTypes) == TypeNameControlOptions.CollapseStandardTypes)
					{
						this.runtimeNode.ExpandAll();
					}

					// Add all DotNet types...
					foreach (string runtimeType in TypeNameControl.specialTypes)
					{
						if (((this.Options & (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType)) != (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType)) || IsRuntimeTypeName(runtimeType))
						{
							// The full type name serves as both key and text, which lets
							// SelectTypeName and SelectNode find it by exact name.
							TreeNode node = this.runtimeNode.Nodes.Add(runtimeType, runtimeType);

							node.ImageIndex = (int)CodeDomImageType.VBStructure;
							node.SelectedImageIndex = node.ImageIndex;
						}
					}

					this.pluginsNode.Tag = DBNull.Value;
					this.pluginsNode.ImageIndex = (int)CodeDomImageType.VBInterface;
					this.pluginsNode.SelectedImageIndex = this.pluginsNode.ImageIndex;

					// The runtime node is filled first and only then detached. runtimeNode stays
					// non-null, so SelectTypeName's runtime search and fallback still operate on
					// this detached node.
					if ((this.Options & TypeNameControlOptions.CollapseStandardTypes) == TypeNameControlOptions.CollapseStandardTypes)
					{
						this.runtimeNode.Remove();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when the selected type changes.
		/// </summary>
		public event EventHandler<EventArgs> TypeChanged
		{
			// The Synchronized attribute makes the add and remove accessors lock on this instance
			// while they change the delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				typeChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				typeChanged -= value;
			}
		}

		/// <summary>
		/// Occurs when user double click a type node.
		/// </summary>
		public event EventHandler<EventArgs> TypeDoubleClick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				typeDoubleClick += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				typeDoubleClick -= value;
			}
		}

		/// <summary>
		/// Releases all resources used by this Control.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only
		/// unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the current options.
		/// </summary>
		/// <value>The options.</value>
		public TypeNameControlOptions Options
		{
			get { return options; }
			private set { options = value; }
		}

		/// <summary>
		/// Gets the current target object.
		/// </summary>
		/// <value>The target.</value>
		public object Target
		{
			get { return target; }
			private set { target = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether to select a type by a single click.
		/// </summary>
		/// <value><c>true</c> to select by a single click; otherwise, <c>false</c>.</value>
		public bool SelectOnSingleClick
		{
			get { return selectOnSingleClick; }
			set { selectOnSingleClick = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the tree view is empty.
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty
		{
			// True only when every top-level group was removed. For example, RemoveStandardTypes,
			// ExcludeCustomTypes, ExcludeNamespaces, ExcludeReferences and ExcludeDotNetTypes
			// together leave no nodes.
			get { return this.treeView.Nodes.Count == 0; }
		}

		/// <summary>
		/// Gets or sets the current typed object.
		/// </summary>
		/// <value>The typed object.</value>
		public IPartTypedObject TypedObject
		{
			get { return this.typedObject; }
			set
			{
				// The comparison is by reference. Assigning null clears the object but leaves
				// TypeName as it was, and assigning a non-null object copies its ClrFullTypeName
				// into TypeName, which can raise TypeChanged.
				if (this.typedObject != value)
				{
					this.typedObject = value;
					if (this.typedObject != null)
					{
						this.TypeName = this.typedObject.ClrFullTypeName;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the current type name.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName
		{
			get { return typeName; }
			set
			{
				// The incoming value is compared with the stored, already trimmed name. Any
				// difference stores Property.TrimType(value) and raises TypeChanged synchronously,
				// including when the change comes from SelectNode.
				if (typeName != value)
				{
					typeName = Property.TrimType(value);

					OnTypeChanged(this, System.EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.ParentChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			// Handlers are detached from the previous form first, so re-parenting does not leave
			// several subscriptions on an old form. Only a Form that is the direct Parent is
			// tracked.
			if (this.parentForm != null)
			{
				this.parentForm.LocationChanged -= new EventHandler(OnNeedRefresh);
				this.parentForm.Resize -= new EventHandler(OnNeedRefresh);
				this.parentForm = null;
			}

			this.parentForm = (this.Parent as Form);
			if (this.parentForm != null)
			{
				this.parentForm.LocationChanged += new EventHandler(OnNeedRefresh);
				this.parentForm.Resize += new EventHandler(OnNeedRefresh);
			}
		}

		private void OnNeedRefresh(object sender, EventArgs e)
		{
			// Runs after the parent form moves or resizes, pulling the form back inside its
			// screen's working area.
			CheckPosition(this.parentForm);
		}

		/// <summary>
		/// Checks the position.
		/// </summary>
		/// <param name="control">The control.</param>
		private static void CheckPosition(Control control)
		{
			// Clamps only the left and top edges and the size. For example, on a working area of
			// 0,0,1920,1040, bounds of -50,10,2000,300 become 0,10,1920,300. A form that fits in
			// width but extends past the right edge is not moved.
			Rectangle screen = Screen.FromControl(control).WorkingArea;
			Rectangle f = control.Bounds;

			if (f.X < screen.X)
			{
				f.X = screen.X;
			}

			if (f.Y < screen.Y)
			{
				f.Y = screen.Y;
			}

			//left & right
			if (f.Width > screen.Width)
			{
				f.Width = screen.Width;
			}

			//top & bottom
			if (f.Height > screen.Height)
			{
				f.Height = screen.Height;
			}

			control.SetBounds(f.X, f.Y, f.Width, f.Height);
		}

		/// <summary>
		/// Returns true when AssemblyUtilities cannot resolve the name (GetType with false, so a
		/// null result rather than an exception is expected). When the name does resolve, it
		/// returns true only for an enum type.
		/// </summary>
		private static bool IsRuntimeTypeName(string typeName)
		{
			Type type = GalreTo.Runtime.Utilities.AssemblyUtilities.GetType(typeName, false);
			if (type == null)
			{
				return true;
			}
			return type.IsEnum;
		}

		/// <summary>
		/// Adds one namespace node, tagged with the Namespace, under parent. Child namespaces are
		/// loaded before this namespace's own types, so the final empty check sees the surviving
		/// child namespaces too.
		/// </summary>
		private void LoadNamespace(TreeNode parent, Namespace ns)
		{
			TreeNode node = parent.Nodes.Add(ns.Name);
			node.Tag = ns;

			node.ImageIndex = (int)CodeDomImageType.Namespace;
			node.SelectedImageIndex = node.ImageIndex;


			LoadNamespaces(ns.ChildNamespaces, node);

			// When type names are excluded, the node's key becomes the namespace FullName and the
			// node is never removed for being empty. SelectNode then returns that FullName as the
			// TypeName.
			if ((this.Options & TypeNameControlOptions.ExcludeTypeNames) == TypeNameControlOptions.ExcludeTypeNames)
			{
				node.Name = ns.FullName;
			}
			else
			{
				// The base types are copied into a new list so that sorting with BaseTypeComparer
				// does not reorder ns.BaseTypes itself.
				List<BaseType> baseTypes = new List<BaseType>(ns.BaseTypes);
				baseTypes.Sort(new BaseTypeComparer());

				foreach (BaseType type in baseTypes)
				{
					// Each nested test drops one kind of type. NoSet drops sets, NoEnum drops
					// enumerations, and AssociatedOnly drops lightweight entities. ExcludeArray
					// together with StandardType keeps only enumerations. DerivableTypesOnly drops
					// enumerations and lightweight entities. DerivableEntitiesOnly drops sets,
					// enumerations, lightweight entities and the Target itself.
					if ((((this.Options & TypeNameControlOptions.NoSet) != TypeNameControlOptions.NoSet) || !(type is Set)))
					{
						if ((((this.Options & TypeNameControlOptions.NoEnum) != TypeNameControlOptions.NoEnum) || !(type is Enumeration)))
						{
							if ((((this.Options & TypeNameControlOptions.AssociatedOnly) != TypeNameControlOptions.AssociatedOnly) || !(type is Entity)
								|| !((Entity)type).IsLightWeight))
							{
								if (((this.Options & (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType)) != (TypeNameControlOptions.ExcludeArray | TypeNameControlOptions.StandardType))
									|| (type is Enumeration))
								{
									if (((this.Options & TypeNameControlOptions.DerivableTypesOnly) != TypeNameControlOptions.DerivableTypesOnly)
										|| ((!(type is Enumeration))
											&& ((!(type is Entity))
												|| (!((Entity)type).IsLightWeight))))
									{
										if ((((this.Options & TypeNameControlOptions.DerivableEntitiesOnly) != TypeNameControlOptions.DerivableEntitiesOnly)
											 || ((!(type is Set))
												&& (!(type is Enumeration))
												&& (!type.Equals(this.Target))
												&& ((!(type is Entity))
													|| (!((Entity)type).IsLightWeight))))
											)
										{
											// The key is the CLR full type name and the text is
											// the short Name. SelectTypeName and SelectNode both
											// work with the key.
											TreeNode child = node.Nodes.Add(type.ClrFullTypeName, type.Name);

											if (type is Entity)
											{
												Entity entity = (Entity)type;

												// Existing entities are checked before lightweight
												// ones, and only the remaining entities get the
												// derived-or-class image and the persistence check.
												if (entity.IsExisting)
												{
													child.ImageIndex = (int)CodeDomImageType.VBEnum;
												}
												else if (entity.IsLightWeight)
												{
													child.ImageIndex = (int)CodeDomImageType.VBModule;
												}
												else
												{
													if (entity.IsProjectDerived || entity.IsDerived)
													{
														child.ImageIndex = (int)CodeDomImageType.Derived;
													}
													else
													{
														child.ImageIndex = (int)CodeDomImageType.VBClass;
													}

													// Entities that are not persistent get a different
													// BackColor so they can be told apart in the tree.
													if (!entity.IsPersistent)
													{
														child.BackColor = Color.FromArgb(0, 0xD5, 0xD5, 0xD5);
													}
												}
											}
											else if (type is Set)
											{
												child.ImageIndex = (int)CodeDomImageType.VBComponent;
											}
											else
											{
												// Types other than entities and sets, such as
												// enumerations, take their image from ImageLibrary.
												child.ImageIndex = ImageLibrary.GetImageIndex(type);
											}
											child.SelectedImageIndex = child.ImageIndex;
										}
									}
								}
							}
						}
					}
				}

				// A namespace whose filters kept neither types nor child namespaces is removed, so
				// empty branches never show.
				if (node.Nodes.Count == 0)
				{
					node.Remove();
				}
			}
		}

		/// <summary>
		/// Searches for and selects a node rather than loading anything. It matches ns against the
		/// parent's key, then against the parent's Namespace FullName, then against each child's
		/// key, and recurses only into children tagged with a Namespace. It returns true at the
		/// first match.
		/// </summary>
		private bool LoadNamespace(TreeNode parent, string ns)
		{
			if (parent.Name == ns)
			{
				this.treeView.SelectedNode = parent;
				return true;
			}
			GalreTo.Model.Namespace nsparent = (parent.Tag as GalreTo.Model.Namespace);
			if (nsparent != null)
			{
				if (nsparent.FullName == ns)
				{
					this.treeView.SelectedNode = parent;
					return true;
				}
			}

			foreach (TreeNode node in parent.Nodes)
			{
				if (node.Name == ns)
				{
					this.treeView.SelectedNode = node;
					return true;
				}
				GalreTo.Model.Namespace nsnode = (node.Tag as GalreTo.Model.Namespace);
				if (nsnode != null)
				{
					if (LoadNamespace(node, ns))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void LoadNamespaces(IEnumerable<Namespace> namespaces, TreeNode parent)
		{
			foreach (Namespace ns in namespaces)
			{
				LoadNamespace(parent, ns);
			}
		}

		/// <summary>
		/// Selects the current typename in this tree view.
		/// </summary>
		public void SelectTypeName()
		{
			// Uses the stored typedObject and typeName. The typedObject, when set, takes
			// precedence inside the private overload.
			SelectTypeName(typedObject, typeName);
		}

		/// <summary>
		/// Selects the specified typedobject or typename in this tree view.
		/// </summary>
		/// <param name="typedObject">The typed object.</param>
		/// <param name="typeName">Name of the type.</param>
		private void SelectTypeName(IPartTypedObject typedObject, string typeName)
		{
			if (typedObject != null)
			{
				// Entities, sets and enumerations are looked up by their CLR full name, which is
				// the key LoadNamespace gives their nodes. Any other object's name comes from
				// Property.GetTypeName.
				if (typedObject.IsEntity || typedObject.IsSet || typedObject.IsEnumeration)
				{
					typeName = typedObject.ClrFullTypeName;
				}
				else
				{
					typeName = Property.GetTypeName(typedObject);
				}
			}

			// Unless null is allowed, a missing name falls back to the project's default property
			// type, or to "System.String" when there is no project.
			if (typeName == null && (this.Options & TypeNameControlOptions.NullAllowed) != TypeNameControlOptions.NullAllowed)
			{
				if (this.project != null)
				{
					typeName = this.project.DefaultPropertyTypeName;
				}
				else
				{
					typeName = "System.String";
				}
			}

			bool result = false;

			if (typeName != null)
			{
				// Only names without a dot are tried against the standard types, and the
				// comparison ignores case. For example, "int32" selects the Int32 node, while
				// "System.String" skips this search even though a node with that key exists there.
				if (typeName.IndexOf('.') < 0)
				{
					foreach (TreeNode node in this.nullNode.Nodes)
					{
						if (String.Compare(node.Name, typeName, true) == 0)
						{
							treeView.SelectedNode = node;
							result = true;
							break;
						}
					}
				}

				if (!result)
				{
					// Custom types, namespace types and runtime types are tried in that order,
					// each with exact key comparison. The first match wins and the later searches
					// are skipped.
					foreach (TreeNode node in this.customTypesNode.Nodes)
					{
						if (node.Name == typeName)
						{
							this.treeView.SelectedNode = node;
							result = true;
							break;
						}
					}
				}

				if (!result)
				{
					foreach (TreeNode parent in this.namespacesNode.Nodes)
					{
						if (LoadNamespace(parent, typeName))
						{
							result = true;
							break;
						}
					}
				}

				if (!result && this.runtimeNode != null)
				{
					foreach (TreeNode node in this.runtimeNode.Nodes)
					{
						if (node.Name == typeName)
						{
							this.treeView.SelectedNode = node;
							result = true;
							break;
						}
					}
				}

				// When nothing matched, the name is appended to the shared specialTypes and gets a
				// new runtime node, which is then selected. Later instances therefore list it as
				// well.
				if (!result && this.runtimeNode != null)
				{
					specialTypes.Add(typeName);

					TreeNode node = this.runtimeNode.Nodes.Add(typeName);
					node.Name = typeName;
					node.ImageIndex = (int)CodeDomImageType.VBStructure;
					node.SelectedImageIndex = node.ImageIndex;
					treeView.SelectedNode = node;
				}
			}

			// The tree view is focused and scrolled only when a node ended up selected. Focusing
			// is needed because HideSelection is false only for display, and EnsureVisible expands
			// the node's parents.
			if (treeView.SelectedNode != null)
			{
				treeView.Select();
				treeView.SelectedNode.EnsureVisible();
			}
		}

		private void DesignInitializer()
		{
			// Builds the fixed tree skeleton in designer style. The node Name keys assigned below
			// are the same strings the constructor uses to look the groups up, so renaming one
			// breaks those lookups.
			TreeNode binaryNode = new System.Windows.Forms.TreeNode("Binary");
			TreeNode booleanNode = new System.Windows.Forms.TreeNode("Boolean");
			TreeNode enumNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.Enumeration));
			TreeNode guidNode = new System.Windows.Forms.TreeNode("Guid");
			TreeNode byteNode = new System.Windows.Forms.TreeNode("Byte");
			TreeNode byteArrayNode = new System.Windows.Forms.TreeNode("array<Byte>");
			TreeNode charNode = new System.Windows.Forms.TreeNode("Char");
			TreeNode charArrayNode = new System.Windows.Forms.TreeNode("array<Char>");
			TreeNode int16Node = new System.Windows.Forms.TreeNode("Int16");
			TreeNode int32Node = new System.Windows.Forms.TreeNode("Int32");
			TreeNode int64Node = new System.Windows.Forms.TreeNode("Int64");
			TreeNode uint16Node = new System.Windows.Forms.TreeNode("UInt16");
			TreeNode uint32Node = new System.Windows.Forms.TreeNode("UInt32");
			TreeNode uint64Node = new System.Windows.Forms.TreeNode("UInt64");
			TreeNode singleNode = new System.Windows.Forms.TreeNode("Single");
			TreeNode doubleNode = new System.Windows.Forms.TreeNode("Double");
			TreeNode decimalNode = new System.Windows.Forms.TreeNode("Decimal");
			TreeNode stringNode = new System.Windows.Forms.TreeNode("String");
			TreeNode objectNode = new System.Windows.Forms.TreeNode("Object");
			TreeNode translatableStringNode = new System.Windows.Forms.TreeNode("TranslatableString");
			TreeNode translatableTextNode = new System.Windows.Forms.TreeNode("TranslatableText");
			TreeNode dateTimeNode = new System.Windows.Forms.TreeNode("DateTime");
			TreeNode dateNode = new System.Windows.Forms.TreeNode("Date");
			TreeNode timeNode = new System.Windows.Forms.TreeNode("Time");
			TreeNode systemStringNode = new System.Windows.Forms.TreeNode("System.String");
			TreeNode anyTypeNode = new System.Windows.Forms.TreeNode("AnyType");
			TreeNode anySimpleTypeNode = new System.Windows.Forms.TreeNode("AnySimpleType");
			TreeNode anyUriNode = new System.Windows.Forms.TreeNode("AnyURI");
			TreeNode encryptedStringNode = new System.Windows.Forms.TreeNode("EncryptedString");
			TreeNode sbyteNode = new System.Windows.Forms.TreeNode("SByte");
			TreeNode timeSpanNode = new System.Windows.Forms.TreeNode("TimeSpan");
			TreeNode dateTimeOffsetNode = new System.Windows.Forms.TreeNode("DateTimeOffset");
			// The standard-type group holds every built-in type choice. The constructor later
			// filters these children according to the options.
			TreeNode nullNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.NoType), new System.Windows.Forms.TreeNode[] {
						binaryNode,
						booleanNode,
						enumNode,
						guidNode,
						byteNode,
						byteArrayNode,
						charNode,
						charArrayNode,
						int16Node,
						int32Node,
						int64Node,
						uint16Node,
						uint32Node,
						uint64Node,
						singleNode,
						doubleNode,
						decimalNode,
						stringNode,
						objectNode,
						translatableStringNode,
						translatableTextNode,
						dateTimeNode,
						dateNode,
						timeNode,
						systemStringNode,
						anyTypeNode,
						anySimpleTypeNode,
						anyUriNode,
						encryptedStringNode,
						sbyteNode,
						timeSpanNode,
						dateTimeOffsetNode});
			TreeNode customNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.Custom));
			TreeNode namespacesNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.Namespaces));
			TreeNode referencesNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.References));
			TreeNode runtimeNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.Runtime));
			TreeNode pluginsNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.Plugins));
			TreeNode runtimeGlobalNode = new System.Windows.Forms.TreeNode(Res.GetString(Res.DotNet), new System.Windows.Forms.TreeNode[] {
						runtimeNode,
						pluginsNode});

			this.treeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			// Each standard node's Name is the value SelectNode writes to TypeName when that node
			// is chosen, because these nodes carry no Tag.
			binaryNode.Name = "Binary";
			binaryNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			binaryNode.Text = "Binary";
			binaryNode.ToolTipText = "Binary data.";
			booleanNode.BackColor = System.Drawing.Color.White;
			booleanNode.ForeColor = System.Drawing.Color.Black;
			booleanNode.Name = "Boolean";
			booleanNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			booleanNode.Text = "Boolean";
			booleanNode.ToolTipText = "Boolean value (true or false).";
			// The enumeration node's key is the resource identifier Res.Enumeration, while its
			// text is the localized string fetched for that identifier.
			enumNode.Name = Res.Enumeration;
			enumNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			enumNode.Text = Res.GetString(Res.Enumeration);
			guidNode.Name = "Guid";
			guidNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			guidNode.Text = "Guid";
			guidNode.ToolTipText = Res.GetString(Res.ToolTipGuid);
			byteNode.Name = "Byte";
			byteNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			byteNode.Text = "Byte";
			byteNode.ToolTipText = "8-bit unsigned integer.";
			byteArrayNode.Name = "array<Byte>";
			byteArrayNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			byteArrayNode.Text = "array<Byte>";
			byteArrayNode.ToolTipText = Res.GetString(Res.ToolTipByteArray);
			charNode.Name = "Char";
			charNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			charNode.Text = "Char";
			charNode.ToolTipText = Res.GetString(Res.ToolTipChar);
			charArrayNode.Name = "array<Char>";
			charArrayNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			charArrayNode.Text = "array<Char>";
			charArrayNode.ToolTipText = Res.GetString(Res.ToolTipCharArray);
			int16Node.Name = "Int16";
			int16Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			int16Node.Text = "Int16";
			int16Node.ToolTipText = Res.GetString(Res.ToolTipInt16);
			int32Node.Name = "Int32";
			int32Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			int32Node.Text = "Int32";
			int32Node.ToolTipText = Res.GetString(Res.ToolTipInt32);
			int64Node.Name = "Int64";
			int64Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			int64Node.Text = "Int64";
			int64Node.ToolTipText = Res.GetString(Res.ToolTipInt64);
			uint16Node.Name = "UInt16";
			uint16Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			uint16Node.Text = "UInt16";
			uint16Node.ToolTipText = Res.GetString(Res.ToolTipUInt16);
			uint32Node.Name = "UInt32";
			uint32Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			uint32Node.Text = "UInt32";
			uint32Node.ToolTipText = Res.GetString(Res.ToolTipUInt32);
			uint64Node.Name = "UInt64";
			uint64Node.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			uint64Node.Text = "UInt64";
			uint64Node.ToolTipText = Res.GetString(Res.ToolTipUInt64);
			singleNode.Name = "Single";
			singleNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			singleNode.Text = "Single";
			singleNode.ToolTipText = Res.GetString(Res.ToolTipSingle);
			doubleNode.Name = "Double";
			doubleNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			doubleNode.Text = "Double";
			doubleNode.ToolTipText = Res.GetString(Res.ToolTipDouble);
			decimalNode.Name = "Decimal";
			decimalNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			decimalNode.Text = "Decimal";
			decimalNode.ToolTipText = Res.GetString(Res.ToolTipDecimal);
			stringNode.Name = "String";
			stringNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			stringNode.Text = "String";
			stringNode.ToolTipText = Res.GetString(Res.ToolTipString);
			objectNode.Name = "Object";
			objectNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			objectNode.Text = "Object";
			objectNode.ToolTipText = Res.GetString(Res.ToolTipObject);
			translatableStringNode.Name = "TranslatableString";
			translatableStringNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			translatableStringNode.Text = "TranslatableString";
			translatableStringNode.ToolTipText = Res.GetString(Res.ToolTipTranslatableString);
			translatableTextNode.Name = "TranslatableText";
			translatableTextNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			translatableTextNode.Text = "TranslatableText";
			translatableTextNode.ToolTipText = Res.GetString(Res.ToolTipTranslatableText);
			dateTimeNode.Name = "DateTime";
			dateTimeNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			dateTimeNode.Text = "DateTime";
			dateTimeNode.ToolTipText = Res.GetString(Res.ToolTipDateTime);
			dateNode.Name = "Date";
			dateNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			dateNode.Text = "Date";
			dateNode.ToolTipText = Res.GetString(Res.ToolTipDate);
			timeNode.Name = "Time";
			timeNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			timeNode.Text = "Time";
			timeNode.ToolTipText = Res.GetString(Res.ToolTipTime);
			systemStringNode.Name = "System.String";
			systemStringNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			systemStringNode.Text = "System.String";
			systemStringNode.ToolTipText = "Unicode string.";
			anyTypeNode.Name = "AnyType";
			anyTypeNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			anyTypeNode.Text = "AnyType";
			anyTypeNode.ToolTipText = Res.GetString(Res.ToolTipAnyType);
			anySimpleTypeNode.Name = "AnySimpleType";
			anySimpleTypeNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			anySimpleTypeNode.Text = "AnySimpleType";
			anySimpleTypeNode.ToolTipText = Res.GetString(Res.ToolTipAnySimpleType);
			anyUriNode.Name = "AnyURI";
			anyUriNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			anyUriNode.Text = "AnyURI";
			anyUriNode.ToolTipText = Res.GetString(Res.ToolTipAnyUri);
			encryptedStringNode.Name = "EncryptedString";
			encryptedStringNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			encryptedStringNode.Text = "EncryptedString";
			encryptedStringNode.ToolTipText = Res.GetString(Res.ToolTipEncryptedString);
			sbyteNode.Name = "SByte";
			sbyteNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			sbyteNode.Text = "SByte";
			sbyteNode.ToolTipText = "8-bit signed integer.";
			timeSpanNode.Name = "TimeSpan";
			timeSpanNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			timeSpanNode.Text = "TimeSpan";
			timeSpanNode.ToolTipText = "Time interval.";
			dateTimeOffsetNode.Name = "DateTimeOffset";
			dateTimeOffsetNode.NodeFont = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			dateTimeOffsetNode.Text = "DateTimeOffset";
			dateTimeOffsetNode.ToolTipText = "Date and time with an offset.";
			// These group names are the keys the constructor uses in treeView.Nodes[...] and
			// Nodes[...] lookups.
			nullNode.Name = "nullNode";
			nullNode.Text = Res.GetString(Res.NoType);
			customNode.Name = "customTypes";
			customNode.Text = Res.GetString(Res.Custom);
			namespacesNode.Name = "namespaces";
			namespacesNode.Text = Res.GetString(Res.Namespaces);
			referencesNode.Name = "references";
			referencesNode.Text = Res.GetString(Res.References);
			runtimeNode.Name = "runtime";
			runtimeNode.Text = Res.GetString(Res.Runtime);
			pluginsNode.Name = "plugins";
			pluginsNode.Text = Res.GetString(Res.Plugins);
			runtimeGlobalNode.Name = "runtimeGlobal";
			runtimeGlobalNode.Text = Res.GetString(Res.DotNet);
			this.treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
						nullNode,
						customNode,
						namespacesNode,
						referencesNode,
						runtimeGlobalNode});
			this.treeView.Size = new System.Drawing.Size(292, 292);
			this.treeView.TabIndex = 0;
			// The expand and collapse handlers swap images, AfterSelect and Return commit
			// selections, and double click is forwarded as TypeDoubleClick.
			this.treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(OnTreeViewAfterCollapse);
			this.treeView.DoubleClick += new EventHandler(OnTreeViewDoubleClick);
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(OnTreeViewAfterSelect);
			this.treeView.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(OnPreviewKeyDown);
			this.treeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(OnTreeViewAfterExpand);
			// 
			// TypeNameControl
			// 
			this.Controls.Add(this.treeView);
			this.Name = "TypeNameControl";
			// false avoids an immediate layout pass; layout happens later when the control is
			// shown.
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Leave"/> event.
		/// </summary>
		/// <param name="eventArgs">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnLeave(System.EventArgs eventArgs)
		{
			// Leaving the control commits the current node as the type. The plugins node is
			// skipped so that losing focus never opens the type dialog.
			base.OnLeave(eventArgs);

			if (this.treeView.SelectedNode != this.pluginsNode)
			{
				SelectNode(this.treeView.SelectedNode);
			}
		}

		private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs args)
		{
			// Return commits the selected node, and on the plugins node it opens the type dialog.
			if (args.KeyCode == Keys.Return)
			{
				SelectNode(this.treeView.SelectedNode);
			}
		}

		/// <summary>
		/// Converts a node into a TypeName. The plugins node opens a dialog, group and reference
		/// nodes (DBNull Tag) give null, and namespace nodes give their FullName only when type
		/// names are excluded. Every other node gives its Name key.
		/// </summary>
		private void SelectNode(TreeNode treeNode)
		{
			if (treeNode == null)
			{
				return;
			}
			
			if (treeNode == this.pluginsNode)
			{
				// The dialog always gets AssociateNumberKeys. ExcludeArray on this control adds
				// ExcludeArrayObject, which keeps the dialog consistent with the array
				// restriction.
				ClrTypeFormOptions options = ClrTypeFormOptions.AssociateNumberKeys;

				if ((this.Options & TypeNameControlOptions.ExcludeArray) == TypeNameControlOptions.ExcludeArray)
				{
					options |= ClrTypeFormOptions.ExcludeArrayObject;
				}

				// A copy is passed by ref so that a cancelled dialog leaves typeName untouched.
				string tmpName = this.typeName;
				System.Windows.Forms.DialogResult result = ClrTypeForm.ChooseTypeName(this, project, options, ref tmpName);
				if (result == DialogResult.OK)
				{
					this.TypeName = tmpName;

					// Find with true searches all runtime descendants by key. A name already
					// present is not added again, and only a new node gets selected.
					if (this.runtimeNode.Nodes.Find(TypeName, true).Length == 0)
					{
						// The chosen name also goes into the shared static list, so every control
						// created later lists it under the runtime node.
						specialTypes.Add(TypeName);

						TreeNode childNode = this.runtimeNode.Nodes.Add(TypeName, TypeName);

						childNode.ImageIndex = (int)CodeDomImageType.VBStructure;
						childNode.SelectedImageIndex = childNode.ImageIndex;

						this.treeView.SelectedNode = childNode;
					}
				}
			}
			else if (Convert.IsDBNull(treeNode.Tag))
			{
				this.TypeName = null;
			}
			else if (treeNode.Tag is GalreTo.Model.Namespace)
			{
				// With ExcludeTypeNames the caller is choosing a namespace, so the namespace's
				// full name is the result. Otherwise a namespace is only a container and clears
				// the type.
				if ((this.Options & TypeNameControlOptions.ExcludeTypeNames) == TypeNameControlOptions.ExcludeTypeNames)
				{
					this.TypeName = ((GalreTo.Model.Namespace)treeNode.Tag).FullName;
				}
				else
				{
					this.TypeName = null;
				}
			}
			else
			{
				// Standard types, custom types, namespace types and runtime types all store their
				// type name as the node key.
				this.TypeName = treeNode.Name;
			}	
		}

		/// <summary>
		/// Raises the <see cref="TypeChanged"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs" /> that contains the data for the event.</param>
		protected virtual void OnTypeChanged(object sender, System.EventArgs e)
		{
			// The delegate is copied to a local so that an unsubscribe between the null check and
			// the call cannot leave a null to invoke.
			EventHandler<EventArgs> handler = this.typeChanged;
			if (null != handler)
			{
				handler(sender, e);
			}
		}


		/// <summary>
		/// Raises the <see cref="TypeDoubleClick"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs" /> that contains the data for the event.</param>
		protected virtual void OnTypeDoubleClick(object sender, System.EventArgs e)
		{
			EventHandler<EventArgs> handler = this.typeDoubleClick;
			if (null != handler)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Called when [tree view after expand].
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
		private void OnTreeViewAfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Nodes that show image index 7 switch to 8 when expanded and back when collapsed.
			// Nodes with any other image are left unchanged.
			if (e.Node.ImageIndex == 7)
			{
				e.Node.ImageIndex = 8;
				e.Node.SelectedImageIndex = e.Node.ImageIndex;
			}
		}

		/// <summary>
		/// Called when [tree view after collapse].
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
		private void OnTreeViewAfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node.ImageIndex == 8)
			{
				e.Node.ImageIndex = 7;
				e.Node.SelectedImageIndex = e.Node.ImageIndex;
			}
		}

		/// <summary>
		/// Raises treeview after select event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
		private void OnTreeViewAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Selections made in code, such as SelectTypeName assigning SelectedNode, are not
			// turned back into TypeName changes unless the runtime reports automation. Only
			// keyboard and mouse selections commit a type.
			if (e.Action == System.Windows.Forms.TreeViewAction.ByKeyboard || e.Action == System.Windows.Forms.TreeViewAction.ByMouse || GalreTo.Runtime.GalreToContext.IsAutomated)
			{
				this.SelectNode(e.Node);
			}
		}

		/// <summary>
		/// Raises treeview double-click event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnTreeViewDoubleClick(object sender, EventArgs e)
		{
			// A double click only forwards the event. It does not change TypeName, so handlers
			// read the type already committed by the preceding selection.
			OnTypeDoubleClick(sender, e);
		}
	}
}
