/*
 * Shows a modal tree of public types from a set of assemblies so the user can pick one, and
 * returns the picked type's full name. Callers use the static ChooseTypeName. It gathers project
 * reference paths and runs the dialog through ClrTypeFormProxy, which lives in a fresh application
 * domain when called from the default domain and is unloaded afterwards. The constructor fills the
 * tree through AddAssembly, which filters types by the option flags, groups them by namespace,
 * sorts by name and preselects a node matching SelectedTypeName. Options and SelectedTypeName must
 * therefore be set before any assembly is added. Closing with OK, or double-clicking a type node,
 * turns the node's Type tag into a name with generic arguments in angle brackets.
 */
namespace GalreTo.Model.Design
{
    using System;
    using System.IO;
    using System.Web;
    using System.Xml;
    using System.Data;
    using System.Text;
    using System.Drawing;
    using System.Reflection;
    using System.Configuration;
    using System.Collections;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using GalreTo.Model.Packaging;

    /// <summary>
    /// Represents a Type browser.
    /// </summary>
    public class ClrTypeForm : Form
    {
        /// <summary>
        /// Baseline sizes and locations, captured in OnLoad and used by OnResize to compute how far
        /// the tree and buttons move when the form is resized.
        /// </summary>
        private Size _initialSize;
        private Size _initialTreeViewSize;
        private Point _initialSelectButtonLocation;
        private Point _initialCancelButtonLocation;
        private IContainer components;
        private TableLayoutPanel _tableLayoutPanel;
        private Button _cancelButton;
        private TreeView _treeView;
        private Button _selectButton;
        /// <summary>
        /// Flag set read by AddAssembly to filter types; it is assigned once in the constructor,
        /// before any assembly is added.
        /// </summary>
        private ClrTypeFormOptions _options;
        /// <summary>
        /// Serves as both input and output: before loading it names the type to preselect, and
        /// after an OK close it holds the chosen type's name.
        /// </summary>
        private string _selectedTypeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClrTypeForm"/> class.
        /// </summary>
        public ClrTypeForm()
            : this(null, ClrTypeFormOptions.Default, null)
        {
        }

        /// <summary>
        /// Created at field initialisation, so it exists before the constructor places it near the
        /// bottom of the client area; OnResize keeps it there.
        /// </summary>
        private Label label1 = new System.Windows.Forms.Label();

        /// <summary>
        /// Initializes a new instance of the <see cref="ClrTypeForm"/> class.
        /// </summary>
        /// <param name="assemblyNames">A list of assembly names.</param>
        /// <param name="options">The options.</param>
        /// <param name="selectedTypeName">The default selected type name.</param>
        private ClrTypeForm(IEnumerable<string> assemblyNames, ClrTypeFormOptions options, string selectedTypeName)
        {
            // Must run first, because the following lines use _treeView, which only exists after
            // the designer code creates it.
            this.InitializeComponent();
            // Every ImageIndex assigned later in this class is an index into this image list.
            _treeView.ImageList = ImageLibrary.ClrTypeImages;
            _treeView.ShowNodeToolTips = true;
            // Both values are assigned before any assembly is added, because AddAssembly reads
            // Options for filtering and SelectedTypeName for preselection.
            this.Options = options;
            this.SelectedTypeName = selectedTypeName;

            // Flag test that requires every bit of AddStandardAssemblies to be set in options.
            if ((options & ClrTypeFormOptions.AddStandardAssemblies) == ClrTypeFormOptions.AddStandardAssemblies)
            {
                this.AddStandardAssemblies();
            }
// With a null list, only the standard assemblies (if that flag is set) appear in the tree.
if (assemblyNames != null)
            {
                foreach (string fileName in assemblyNames)
                {
                    // Null and empty entries are skipped without adding any node.
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        Assembly assembly = null;
                        try
                        {
                            // If loading throws, a placeholder node is added for the file and the
                            // loop moves on; if it returns null instead, nothing is shown for that
                            // entry.
                            assembly = Reference.TryLoad((Project)null, fileName, false);
                        }
                        catch
                        {
                            this.AddNotLoadedAssembly(fileName);
                            continue;
                        }
                        if (assembly != null)
                        {
                            this.AddAssembly(assembly);
                        }
                    }
                }
                    }

            this.Icon = ImageLibrary.CodeFluentIcon;
            label1.AutoSize = true;
            // Label text is a handler-supplied string followed by the running CLR version from
            // Environment.Version.
            label1.Text = global::SytaRa.License.Handler.GetValue<string>(1936, global::System.Reflection.Assembly.GetExecutingAssembly()) + System.Environment.Version;
            // The Y position is the client height minus a handler-supplied offset; OnResize uses
            // the same offset so the label keeps its distance from the bottom edge.
            label1.Location = new System.Drawing.Point(3, this.ClientRectangle.Height - global::SytaRa.License.Handler.GetValue<int>(1002, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this.Controls.Add(label1);
            // Brought to the front so it draws above the table panel, which is docked to fill the
            // whole form.
            label1.BringToFront();
        }

        /// <summary>
        /// Chooses the type name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="selectedTypeName">Location for the selected type name.</param>
        /// <param name="project">The project.</param>
        /// <param name="options">The options.</param>
        /// <returns>Return values are described under <see cref="DialogResult"/> Enumeration.</returns>
        public static DialogResult ChooseTypeName(IWin32Window owner, Project project, ClrTypeFormOptions options, ref string selectedTypeName)
        {
            // Forwards a null title, so the form keeps the caption set in InitializeComponent.
            return ChooseTypeName(owner, project, options, null, ref selectedTypeName);
        }

        /// <summary>
        /// Chooses the type name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="selectedTypeName">Location for the selected type name.</param>
        /// <param name="project">The project.</param>
        /// <param name="options">The options.</param>
        /// <param name="title">The title.</param>
        /// <returns>Return values are described under <see cref="DialogResult"/> Enumeration.</returns>
        public static DialogResult ChooseTypeName(IWin32Window owner, Project project, ClrTypeFormOptions options, string title, ref string selectedTypeName)
        {
            // Passes the owner's raw handle (IntPtr.Zero when owner is null) rather than the
            // window object; the proxy re-wraps it in Win32WindowWrapper on its own side.
            return ClrTypeFormProxy.ChooseTypeName(owner != null ? owner.Handle : IntPtr.Zero, project, options, title, ref selectedTypeName);
        }

/// <summary>
/// Adds the built-in assemblies in a fixed order; each call appends a top-level node, so this order
/// is the order shown in the tree. Assemblies named by typeof are already loaded, while the two
/// given by string go through the string overload.
/// </summary>
private void AddStandardAssemblies()
        {
            this.AddAssembly(typeof(System.String).Assembly);
            this.AddAssembly(typeof(System.Uri).Assembly);
            this.AddAssembly(typeof(System.Configuration.ConfigurationManager).Assembly);

            // Uses the string overload, which silently adds nothing if the load throws or returns
            // null, unlike the constructor path, which shows a placeholder node.
            AddAssembly(global::SytaRa.License.Handler.GetValue<string>(3159, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this.AddAssembly(typeof(System.Data.DbType).Assembly);
            this.AddAssembly(global::SytaRa.License.Handler.GetValue<string>(2984, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this.AddAssembly(typeof(System.Web.HttpContext).Assembly);
            this.AddAssembly(typeof(System.Xml.XmlDocument).Assembly);
            this.AddAssembly(typeof(GalreTo.Runtime.GalreToContext).Assembly);
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public ClrTypeFormOptions Options
        {
            get
            {
                return _options;
            }

            // Private setter, so the flags can only be chosen through the constructor.
            private set
            {
                _options = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected type.
        /// </summary>
        /// <value>The name of the selected type.</value>
        public string SelectedTypeName
        {
            get
            {
                return _selectedTypeName;
            }

            set
            {
                _selectedTypeName = value;
            }
        }

        /// <summary>
        /// Adds the not loaded assembly.
        /// </summary>
        /// <param name="path">The path.</param>
        public void AddNotLoadedAssembly(string path)
        {
            // The node gets no Tag, so selecting it leaves the Select button disabled
            // (OnAfterSelect requires a Type tag). It shows only the file name, with the full path
            // in the tooltip.
            TreeNode assemblyNode = _treeView.Nodes.Add(Path.GetFileName(path));
            assemblyNode.ToolTipText = path;
            assemblyNode.ImageIndex = 5;
            assemblyNode.SelectedImageIndex = assemblyNode.ImageIndex;
        }

        /// <summary>
        /// Adds the assembly.
        /// </summary>
        /// <param name="name">The name.</param>
        public void AddAssembly(string name)
        {
            // Any exception from loading is swallowed, and a null result is ignored; in both cases
            // the tree is left unchanged.
            Assembly assembly;
            try
            {
                assembly = Reference.TryLoad((Project)null, name, false);
            }
            catch
            {
                return;
            }
            if (assembly != null)
            {
                this.AddAssembly(assembly);
            }
        }

        /// <summary>
        /// Adds the assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public void AddAssembly(Assembly assembly)
        {
            // Throws with a parameter name taken from the handler.
            if (assembly == null)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1322, global::System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // Suspends redrawing while nodes are added; the matching EndUpdate sits in the finally
            // block, so painting resumes even if reflection throws.
            _treeView.BeginUpdate();

            try
            {
                // Groups are local to this call, so types from several modules of one assembly
                // merge into shared namespace groups, while each assembly gets its own.
                Dictionary<string, Namespace> namespaces = new Dictionary<string, Namespace>();

                Type[] types;

                // take only public types, and no delegates
                foreach (Module m in assembly.GetModules(false))
                {
                    // Modules are read with GetModules(false), which leaves out resource modules.
                    try
                    {
                        types = m.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // On a partial load failure, the types that did load are still used; the
                        // entries that failed are null in ex.Types, which is why the next check
                        // tests for null.
                        types = ex.Types;
                    }

                    foreach (Type type in types)
                    {
                        if (type != null && type.IsPublic)
                        {
                            // When OnlyEnums is set, only enums pass; if OnlyEnumsWithoutFlags is
                            // also set, flags enums are dropped too. For example, with both flags
                            // set, a [Flags] enum fails and a plain enum passes. Without
                            // OnlyEnums, the second flag has no effect here.
                            if ((this.Options & ClrTypeFormOptions.OnlyEnums) != ClrTypeFormOptions.OnlyEnums || (type.IsEnum && ((this.Options & ClrTypeFormOptions.OnlyEnumsWithoutFlags) != ClrTypeFormOptions.OnlyEnumsWithoutFlags || !ConvertUtilities.IsFlagsEnum(type))))
                            {
                                // When every bit of this handler-supplied option value is set, the
                                // filter below applies and only types deriving from
                                // System.Attribute are kept.
                                if ((this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1557, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1557, global::System.Reflection.Assembly.GetExecutingAssembly()))
                {
                    if (!typeof(Attribute).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    AttributeUsageAttribute validator = AssemblyUtilities.GetAttribute<AttributeUsageAttribute>(type);
                    // An attribute type is skipped if it declares AttributeUsage, its ValidOn
                    // differs from a handler-supplied value, and any clause matches. Each clause
                    // pairs an option bit with a node type (because && binds tighter than ||) and
                    // matches when that bit is set but IsValidOn says the attribute cannot target
                    // that node type. Attributes with no AttributeUsage always pass.
                    if (validator != null && (int)validator.ValidOn != global::SytaRa.License.Handler.GetValue<int>(2006, global::System.Reflection.Assembly.GetExecutingAssembly()) &&
                        ((this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(775, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(775, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn(NodeType.Entity, validator.ValidOn) ||
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(2950, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(2950, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn(NodeType.Property, validator.ValidOn) || 
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1938, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1938, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn((NodeType)global::SytaRa.License.Handler.GetValue<int>(3069, global::System.Reflection.Assembly.GetExecutingAssembly()), validator.ValidOn) ||
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(970, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(970, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn((NodeType)global::SytaRa.License.Handler.GetValue<int>(1002, global::System.Reflection.Assembly.GetExecutingAssembly()), validator.ValidOn) ||
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(981, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(981, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn(NodeType.Enumeration, validator.ValidOn) ||
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(3111, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(3111, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn(NodeType.EnumerationValue, validator.ValidOn) ||
                        (this.Options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1605, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(1605, global::System.Reflection.Assembly.GetExecutingAssembly()) && !GalreTo.Model.Attribute.IsValidOn((NodeType)global::SytaRa.License.Handler.GetValue<int>(2944, global::System.Reflection.Assembly.GetExecutingAssembly()), validator.ValidOn)))
                    {
                        continue;
                    }
                }

                                // Interfaces are removed only when FilterInterfaces is set.
                                if (!type.IsInterface || (this.Options & ClrTypeFormOptions.FilterInterfaces) != ClrTypeFormOptions.FilterInterfaces)
                                {
                                    // Delegate types are excluded; IsSubclassOf(Delegate) also
                                    // covers types derived from MulticastDelegate.
                                    if (!type.IsSubclassOf(typeof(System.Delegate)))
                                    {
                                        // Types in the global namespace (Namespace is null) never
                                        // appear in the tree.
                                        if (type.Namespace != null)
                                        {
                                            Namespace ns;
                                            // Creates the group the first time a namespace is
                                            // seen; every group is created together with its first
                                            // type, so a group never starts out empty.
                                            if (!namespaces.TryGetValue(type.Namespace, out ns))
                                            {
                                                ns = new Namespace();
                                                ns.Name = type.Namespace;
                                                namespaces.Add(ns.Name, ns);
                                            }
                                            ns.Types.Add(type);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // build tree nodes
                List<Namespace> list;
                TreeNode assemblyNode;
                {
                    // The assembly node is added even when no type passed the filters, so such an
                    // assembly shows up as an empty node. Its Tag is the Assembly, not a Type, so
                    // it cannot be chosen.
                    assemblyNode = _treeView.Nodes.Add(assembly.GetName().Name);
                    assemblyNode.ToolTipText = assembly.FullName;
                    assemblyNode.Tag = assembly;
                    assemblyNode.ImageIndex = 4;
                    assemblyNode.SelectedImageIndex = assemblyNode.ImageIndex;

                    TreeNode namespaceNode;
                    TreeNode typeNode;

                    list = new List<Namespace>(namespaces.Values);
                    // Namespaces are ordered by Namespace.CompareTo, a culture-sensitive
                    // comparison of their names.
                    list.Sort();
                    foreach (Namespace ns in list)
                    {
                        if (ns.Types.Count != 0)
                        {
                            // Types in each namespace are ordered by their short Name through
                            // TypeComparer.
                            ns.Sort();

                            namespaceNode = assemblyNode.Nodes.Add(ns.Name);
                            namespaceNode.Tag = ns;
                            // The namespace image index is a handler-supplied value.
                            namespaceNode.ImageIndex = (int)global::SytaRa.License.Handler.GetValue<int>(2950, global::System.Reflection.Assembly.GetExecutingAssembly());
                            namespaceNode.SelectedImageIndex = namespaceNode.ImageIndex;

                            foreach (Type t in ns.Types)
                            {
                                // The node text uses the short name; for example, an open
                                // Dictionary`2 shows as "Dictionary<,>", because its generic
                                // parameters have a null FullName and are skipped.
                                typeNode = namespaceNode.Nodes.Add(GetClrName(t));
                                typeNode.Tag = t;

                                // The icon is chosen in this order: flags enum, other enum, other
                                // value type, anything else. Each index comes from the handler.
                                if (t.IsEnum)
                                {
                                    if (ConvertUtilities.IsFlagsEnum(t))
                                    {
                                        typeNode.ImageIndex = global::SytaRa.License.Handler.GetValue<int>(1655, global::System.Reflection.Assembly.GetExecutingAssembly());
                                    }
                                    else
                                    {
                                        typeNode.ImageIndex = global::SytaRa.License.Handler.GetValue<int>(2185, global::System.Reflection.Assembly.GetExecutingAssembly());
                                    }
                                }
                                else if (t.IsValueType)
                                {
                                    typeNode.ImageIndex = global::SytaRa.License.Handler.GetValue<int>(83, global::System.Reflection.Assembly.GetExecutingAssembly());
                                }
                                else
                                {
                                    typeNode.ImageIndex = global::SytaRa.License.Handler.GetValue<int>(242, global::System.Reflection.Assembly.GetExecutingAssembly());
                                }
                                typeNode.SelectedImageIndex = typeNode.ImageIndex;

                                // Matches against Type.FullName. If several assemblies hold a type
                                // with the same full name, the last one added ends up selected.
                                if (this.SelectedTypeName != null && this.SelectedTypeName == t.FullName)
                                {
                                    _treeView.SelectedNode = typeNode;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _treeView.EndUpdate();
            }

            // Focuses the tree and scrolls to the selection. SelectedNode persists across calls,
            // so this also runs again for assemblies added after the match.
            if (_treeView.SelectedNode != null)
            {
                _treeView.Select();
                _treeView.SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Builds the name stored as the result. For example, List`1 gives
        /// "System.Collections.Generic.List&lt;&gt;": the text before the backtick is kept, and
        /// each generic parameter's FullName is null, which StringBuilder.Append treats as an empty
        /// string.
        /// </summary>
        private static string GetFullName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.FullName;
            }

            // A generic type's FullName can be null, for example when it is built from unbound
            // generic parameters; null is then returned.
            if (type.FullName == null)
            {
                return null;
            }

            // Only the text before the first backtick is kept as the base name.
            int index = type.FullName.IndexOf('`');

            if (index < 0)
            {
                return type.FullName;
            }

            StringBuilder sb = new StringBuilder(type.FullName.Substring(0, index));
            sb.Append('<');

            Type[] types = type.GetGenericArguments();

            for (int i = 0; i < types.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                // Closed arguments add their full names, for example
                // "System.Collections.Generic.List<System.Int32>"; unbound parameters add nothing,
                // leaving just the comma separators.
                sb.Append(types[i].FullName);
            }

            sb.Append('>');
            return sb.ToString();
        }

        /// <summary>
        /// Gets the CLR full name of the type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The full name.</returns>
        private static string GetClrName(Type type)
        {
            // Same shape as GetFullName but starts from the short Name, so the namespace is left
            // out of the display text, and it tests each argument's FullName for null before
            // appending it.
            if (!type.IsGenericType)
            {
                return type.Name;
            }

            if (type.Name == null)
            {
                return null;
            }

            int index = type.Name.IndexOf('`');

            if (index < 0)
            {
                return type.Name;
            }

            StringBuilder sb = new StringBuilder(type.Name.Substring(0, index));
            sb.Append('<');

            Type[] types = type.GetGenericArguments();

            for (int i = 0; i < types.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                if (types[i].FullName != null)
                {
                    sb.Append(types[i].FullName);
                }
            }

            sb.Append('>');

            return sb.ToString();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Baselines are taken after designer layout. Using the initial size as MinimumSize
            // stops the form from shrinking below it, so the deltas in OnResize stay non-negative.
            _initialSize = this.Size;
            this.MinimumSize = _initialSize;
            _initialTreeViewSize = _treeView.Size;
            _initialSelectButtonLocation = this._selectButton.Location;
            _initialCancelButtonLocation = _cancelButton.Location;

            // Restoring a saved layout can resize the form, which raises Resize after the
            // baselines above are already in place.
            LayoutOptions.Current.LoadForm(this, null);
        }

        private void OnResize(object sender, EventArgs e)
        {
            // Resize can fire before OnLoad has stored the baselines; while the saved button
            // location is still empty, nothing is moved.
            if (_initialSelectButtonLocation.IsEmpty)
            {
                return;
            }

            Size deltaSize;

            Size size = this.Size;
            // The buttons move by half the growth in each direction, while the tree grows by the
            // full amount. For example, going from 400x300 to 501x360 grows the tree by 101x60 and
            // moves the buttons by 50x30, since integer division truncates.
            deltaSize = new Size((size.Width - _initialSize.Width) / 2, (this.Size.Height - _initialSize.Height) / 2);

            _treeView.Size = _initialTreeViewSize + this.Size - _initialSize;

            _selectButton.Location = _initialSelectButtonLocation + deltaSize;
            _cancelButton.Location = _initialCancelButtonLocation + deltaSize;
			
			// Re-anchors the label to the same handler-supplied distance from the bottom as in the
			// constructor.
			label1.Location = new System.Drawing.Point(label1.Location.X, this.ClientRectangle.Height - global::SytaRa.License.Handler.GetValue<int>(1002, global::System.Reflection.Assembly.GetExecutingAssembly()));
            label1.BringToFront();
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode selectedNode = _treeView.SelectedNode;
            // Only type nodes enable Select; assembly, namespace and not-loaded nodes have a
            // non-Type tag or none.
            _selectButton.Enabled = selectedNode != null && selectedNode.Tag is Type;
        }

        private void OnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                // A double-click on a type node accepts at once; OnClosing then recomputes the
                // same name from the selected node.
                Type type = e.Node.Tag as Type;

                if (type != null)
                {
                    this.SelectedTypeName = GetFullName(type);
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
            }
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // The name is captured only for user-initiated or unspecified closes; other close
            // reasons skip this step but still save the layout.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    TreeNode selectedNode = _treeView.SelectedNode;
                    if (selectedNode != null)
                    {
                        Type type = selectedNode.Tag as Type;

                        if (type == null)
                        {
                            // An OK close while a non-type node is selected is cancelled, which
                            // keeps the dialog open; the return also skips saving the layout.
                            e.Cancel = true;
                            return;
                        }

                        // If no node is selected, SelectedTypeName keeps the value it had before.
                        this.SelectedTypeName = GetFullName(type);
                    }
                }
            }

            // Saves the form's layout so the LoadForm call in OnLoad can restore it next time.
            LayoutOptions.Current.SaveForm(this, null);
        }

        private void OnSelectButtonClick(object sender, EventArgs e)
        {
            // The designer sets this button's DialogResult to OK, so the form already carries OK
            // here, and OnClosing captures the name.
            this.Close();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            // The button's DialogResult is Cancel, so OnClosing skips name capture.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the controls added to the form are
            // released by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a two-column table holds the tree across both columns in the first row
        /// and the two buttons in the second row. Sizes, names and texts come from the handler.
        /// Select starts disabled until OnAfterSelect enables it, and AcceptButton and CancelButton
        /// map Enter and Escape to the two buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this._tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this._treeView = new System.Windows.Forms.TreeView();
            this._selectButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel
            // 
            this._tableLayoutPanel.ColumnCount = 2;
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, global::SytaRa.License.Handler.GetValue<float>(1776, global::System.Reflection.Assembly.GetExecutingAssembly())));
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, global::SytaRa.License.Handler.GetValue<float>(1776, global::System.Reflection.Assembly.GetExecutingAssembly())));
            this._tableLayoutPanel.Controls.Add(this._treeView, 0, 0);
            this._tableLayoutPanel.Controls.Add(this._selectButton, 0, 1);
            this._tableLayoutPanel.Controls.Add(this._cancelButton, 1, 1);
            this._tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel.Name = global::SytaRa.License.Handler.GetValue<string>(96, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._tableLayoutPanel.RowCount = 2;
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, global::SytaRa.License.Handler.GetValue<float>(2998, global::System.Reflection.Assembly.GetExecutingAssembly())));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, global::SytaRa.License.Handler.GetValue<float>(693, global::System.Reflection.Assembly.GetExecutingAssembly())));
            this._tableLayoutPanel.Size = new System.Drawing.Size(global::SytaRa.License.Handler.GetValue<int>(493, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(2680, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._tableLayoutPanel.TabIndex = 4;
            // 
            // _treeView
            // 
            this._treeView.AccessibleName = global::SytaRa.License.Handler.GetValue<string>(3421, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._tableLayoutPanel.SetColumnSpan(this._treeView, 2);
            this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._treeView.Location = new System.Drawing.Point(3, 3);
            this._treeView.Name = global::SytaRa.License.Handler.GetValue<string>(1956, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._treeView.Size = new System.Drawing.Size(global::SytaRa.License.Handler.GetValue<int>(1643, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(1483, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._treeView.TabIndex = 0;
            this._treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseDoubleClick);
            this._treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            // 
            // _selectButton
            // 
            this._selectButton.AccessibleName = global::SytaRa.License.Handler.GetValue<string>(245, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._selectButton.Anchor = (System.Windows.Forms.AnchorStyles)global::SytaRa.License.Handler.GetValue<int>(749, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._selectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._selectButton.Enabled = false;
            this._selectButton.Location = new System.Drawing.Point(global::SytaRa.License.Handler.GetValue<int>(2719, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(2233, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._selectButton.Name = global::SytaRa.License.Handler.GetValue<string>(1799, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._selectButton.Size = new System.Drawing.Size(global::SytaRa.License.Handler.GetValue<int>(490, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(3069, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._selectButton.TabIndex = 1;
            this._selectButton.Text = global::SytaRa.License.Handler.GetValue<string>(245, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._selectButton.UseVisualStyleBackColor = true;
            this._selectButton.Click += new System.EventHandler(this.OnSelectButtonClick);
            // 
            // _cancelButton
            // 
            this._cancelButton.AccessibleName = global::SytaRa.License.Handler.GetValue<string>(131, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(global::SytaRa.License.Handler.GetValue<int>(847, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(2233, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._cancelButton.Name = global::SytaRa.License.Handler.GetValue<string>(1247, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._cancelButton.Size = new System.Drawing.Size(global::SytaRa.License.Handler.GetValue<int>(3375, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(3069, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = global::SytaRa.License.Handler.GetValue<string>(1316, global::System.Reflection.Assembly.GetExecutingAssembly());
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // ClrTypeForm
            // 
            this.AcceptButton = this._selectButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(global::SytaRa.License.Handler.GetValue<float>(3405, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<float>(802, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(global::SytaRa.License.Handler.GetValue<int>(493, global::System.Reflection.Assembly.GetExecutingAssembly()), global::SytaRa.License.Handler.GetValue<int>(2680, global::System.Reflection.Assembly.GetExecutingAssembly()));
            this.Controls.Add(this._tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = global::SytaRa.License.Handler.GetValue<string>(1275, global::System.Reflection.Assembly.GetExecutingAssembly());
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::SytaRa.License.Handler.GetValue<string>(1710, global::System.Reflection.Assembly.GetExecutingAssembly());
            this.Load += new System.EventHandler(this.OnLoad);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Resize += new System.EventHandler(this.OnResize);
            this._tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Win32

        /// <summary>
        /// A wrapper class to IWin32Window to wrap an handle
        /// </summary>
        private class Win32WindowWrapper : IWin32Window
        {
            /// <summary>
            /// Window handle passed in from ChooseTypeName, used only as the owner for ShowDialog.
            /// </summary>
            private IntPtr _handle;

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="handle">Handle to wrap</param>
            public Win32WindowWrapper(IntPtr handle)
            {
                // The handle is stored as given; IntPtr.Zero means the dialog has no owner window.
                this.Handle = handle;
            }

            #endregion
            #region Properties overrides

            /// <summary>
            /// Original ptr
            /// </summary>
            public IntPtr Handle
            {
                get
                {
                    return _handle;
                }

                private set
                {
                    _handle = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Represents a proxy for ClrTypeForm.
        /// </summary>
        private class ClrTypeFormProxy : MarshalByRefObject
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ClrTypeFormProxy"/> class.
            /// </summary>
            public ClrTypeFormProxy()
            {
            }

            #region Static Methods

            /// <summary>
            /// Reference paths are collected only when a project is given and every bit of a
            /// handler-supplied option value is set; references with a null path are skipped. The
            /// list is passed even when empty.
            /// </summary>
            public static DialogResult ChooseTypeName(IntPtr owner, Project project, ClrTypeFormOptions options, string title, ref string selectedTypeName)
            {
                AppDomain newDomain = null;

                ClrTypeFormProxy proxy;

                List<string> assemblies = new List<string>();

                if (project != null && (options & (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(2699, global::System.Reflection.Assembly.GetExecutingAssembly())) == (ClrTypeFormOptions)global::SytaRa.License.Handler.GetValue<int>(2699, global::System.Reflection.Assembly.GetExecutingAssembly()))
                {
                    foreach (Reference reference in project.References)
                    {
                        if (reference.ReferencedPath != null)
                        {
                            assemblies.Add(reference.ReferencedPath);
                        }
                    }
                }

                // From the default domain, the proxy is created in a new, uniquely named domain
                // loaded from this assembly's file. Assemblies loaded for browsing then stay in
                // that domain, which is unloaded in the finally block; from any other domain, the
                // proxy runs in place.
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {
                    newDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(global::SytaRa.License.Handler.GetValue<string>(2525, global::System.Reflection.Assembly.GetExecutingAssembly())));
                    proxy = (ClrTypeFormProxy)newDomain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().Location, typeof(ClrTypeFormProxy).FullName);
                }
                else
                {
                    proxy = new ClrTypeFormProxy();
                }

                DialogResult result;

                try
                {
                    // Options are passed as an int and the owner as a raw handle. The ref string
                    // is written back to the caller, even when the call crosses the domain
                    // boundary.
                    result = proxy.ChooseTypeNameL(owner, assemblies, (int)options, title, ref selectedTypeName);
                }
                finally
                {
                    // Unloading happens in finally, so the temporary domain is removed even if the
                    // dialog throws.
                    if (newDomain != null)
                    {
                        AppDomain.Unload(newDomain);
                    }
                }

                return result;
            }

            #endregion

            private DialogResult ChooseTypeNameL(IntPtr owner, IEnumerable<string> assemblyNames, int options, string title, ref string selectedTypeName)
            {
                // Registers the project resolver on the domain where the form is about to load
                // assemblies, before the constructor starts loading them.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ProjectPackage.ProjectAssemblyResolver);
                ClrTypeFormOptions clrTypeFormOptions = (ClrTypeFormOptions)options;
                ClrTypeForm form = new ClrTypeForm(assemblyNames, clrTypeFormOptions, selectedTypeName);

                if (!String.IsNullOrEmpty(title))
                {
                    // A non-empty title replaces the designer caption; a null or empty one keeps
                    // it.
                    form.Text = title;
                }

                Win32WindowWrapper wrapper = new Win32WindowWrapper(owner);
                DialogResult result = form.ShowDialog(wrapper);
                // The caller's value is replaced only on OK; Cancel leaves selectedTypeName as it
                // was passed in.
                if (result == DialogResult.OK)
                {
                    selectedTypeName = form.SelectedTypeName;
                }

                return result;
            }
        }

        /// <summary>
        /// One group of types sharing a namespace. Name is set once, right after creation, and
        /// Types collects the matching types from one assembly.
        /// </summary>
        private class Namespace : IComparable<Namespace>, IComparable
        {
            public string Name;
            public readonly List<Type> Types = new List<Type>();

            public Namespace()
            {
            }

            public void Sort()
            {
                // A new TypeComparer is created on every call; it holds no state.
                this.Types.Sort(new TypeComparer());
            }

            int IComparable.CompareTo(object obj)
            {
                // A non-Namespace argument becomes null, so this path throws
                // ArgumentNullException.
                return this.CompareTo(obj as Namespace);
            }

            #region IComparable<Namespace> Members

            public int CompareTo(Namespace other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException("other");
                }

                // Culture-sensitive string comparison; Name is never null here, because groups are
                // only created for types with a non-null namespace.
                return this.Name.CompareTo(other.Name);
            }

            #endregion
        }

        /// <summary>
        /// Orders types by their short Name, including any backtick arity, so List and List`1 sort
        /// next to each other.
        /// </summary>
        private class TypeComparer : IComparer<Type>
        {
            public TypeComparer()
            {
            }

            #region IComparer<Type> Members

            int IComparer<Type>.Compare(Type x, Type y)
            {
                // Culture-sensitive comparison of Type.Name; neither argument is checked for null.
                return x.Name.CompareTo(y.Name);
            }
            #endregion
        }
        #endregion
    }
}
