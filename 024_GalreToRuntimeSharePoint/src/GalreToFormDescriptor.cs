/*
 * Describes a form made of tabs and generates ASP.NET user-control (ascx) markup for it. A form is
 * bound to an entity or to a method, and Project, DisplayName and the field bindings all resolve
 * through the method first and the entity otherwise. Setting Method or Entity reassigns Form on
 * every tab; each tab then sets its columns' Tab, and each column binds its fields to the method
 * or the entity. GetForm and GetCustomForm load controls from a virtual path keyed by the form
 * key. BuildForm writes the markup body through BuildMethodForm or BuildEntityForm, then BuildTabs
 * and BuildField, while a shared register list collects tag prefixes for the directives written
 * last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// A GalreTo form descriptor.
    /// </summary>
    public class GalreToFormDescriptor : IFormattable, IDisplayable, INamed, IProjectObject
    {
        /// <summary>
        /// At least one of _entity and _method must be set before Project or DisplayName is read,
        /// because both read through whichever of them is present.
        /// </summary>
        private GalreToEntityDescriptor _entity;
        private GalreToMethodDescriptor _method;
        /// <summary>
        /// Never null; the constructor rejects a null array. Every tab is rebound whenever Method
        /// or Entity is assigned.
        /// </summary>
        private GalreToTabDescriptor[] _tabs;
        private FormOptions _options;
        /// <summary>
        /// Serves as the resource key for DisplayName and also as Key, which becomes the FormKey
        /// segment of virtual control paths. The constructor does not check it for null.
        /// </summary>
        private string _textResourceKey;
        private bool _custom;
        /// <summary>
        /// Computed once from the name; DisplayName falls back to it when the project has no
        /// resource for the key.
        /// </summary>
        private string _defaultText;
        private string _name;
        private static object _syncObject;

        /// <summary>
        /// Creates a new instance of the <see cref="GalreToFormDescriptor"/> class.
        /// </summary>
        /// <param name="name">The form name.</param>
        /// <param name="textResourceKey">The text resource key.</param>
        /// <param name="options">The form options.</param>
        /// <param name="tabs">The tabs.</param>
        public GalreToFormDescriptor(string name, string textResourceKey, FormOptions options, GalreToTabDescriptor[] tabs)
        {
            // Only name and tabs are required; textResourceKey may be null and options may be any
            // flag combination.
            if (name == null)
                throw new ArgumentNullException("name");
            if (tabs == null)
                throw new ArgumentNullException("tabs");

            _textResourceKey = textResourceKey;
            _name = name;
            _defaultText = ConvertUtilities.Decamelize(name);
            _tabs = tabs;
            _options = options;
        }

        /// <summary>
        /// Gets whether this form is custom.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return _custom;
            }
            internal set
            {
                _custom = value;
            }
        }

        /// <summary>
        /// Gets the form options. Flags of <see cref="Runtime.SharePoint.FormOptions"/> .
        /// </summary>
        public virtual FormOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Lazily creates a lock object shared by all instances.
        /// </summary>
        private static object SyncObject
        {
            get
            {
                // Several threads may each allocate an instance here, but CompareExchange stores
                // only the first into a still-null field. Every caller then reads that same stored
                // object, and the other instances are discarded.
                if (_syncObject == null)
                {
                    object instance = new object();
                    System.Threading.Interlocked.CompareExchange(ref _syncObject, instance, null);
                }
                return _syncObject;
            }
        }

        /// <summary>
        /// Maps a control type to the tag prefix used in the generated markup. Types from the
        /// assembly that defines Control use the built-in "asp" prefix and add no directive.
        /// </summary>
        internal string RegisterType(List<Register> registers, Type type)
        {
            if (type.Assembly == typeof(Control).Assembly)
                return "asp";

            foreach (Register register in registers)
            {
                // An existing entry matches on the assembly simple name, compared
                // case-insensitively, and on the namespace, compared exactly.
                if (string.Compare(type.Assembly.GetName().Name, register.Assembly, StringComparison.OrdinalIgnoreCase) == 0 && type.Namespace == register.Namespace)
                    return register.Prefix;
            }

            Register newRegister = new Register();
            newRegister.Assembly = type.Assembly.GetName().Name;
            newRegister.Namespace = type.Namespace;
            // The prefix is taken from the count before the add, so entries added through these
            // methods are named r0, r1, r2 and so on. With two entries already present, the new
            // entry gets "r2".
            newRegister.Prefix = "r" + registers.Count;
            registers.Add(newRegister);
            return newRegister.Prefix;
        }

        /// <summary>
        /// String overload of the above, taking an assembly-qualified type name.
        /// </summary>
        internal string RegisterType(IList<Register> registers, string typeName)
        {
            string fullTypeName;
            string n;
            string assemblyName;
            AssemblyUtilities.ParseAssemblyQualifiedTypeName(typeName, out fullTypeName, out n, out assemblyName);

            // Both an assembly and a namespace are needed to write a Register directive, so a bare
            // type name throws instead of returning a prefix.
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(n))
                throw new GalreToRuntimeSharePointException(SR.GetString("assemblyNameAndNamespaceMustBeSpecified", typeName));

            // Any assembly whose name starts with "System.Web" maps to "asp". For example,
            // "System.Web.UI.WebControls.Button, System.Web, ..." returns "asp" and leaves the
            // list unchanged.
            if (assemblyName.StartsWith("System.Web", StringComparison.OrdinalIgnoreCase))
                return "asp";

            foreach (Register register in registers)
            {
                if (string.Compare(assemblyName, register.Assembly, StringComparison.OrdinalIgnoreCase) == 0 && n == register.Namespace)
                    return register.Prefix;
            }

            Register newRegister = new Register();
            newRegister.Assembly = assemblyName;
            newRegister.Namespace = n;
            newRegister.Prefix = "r" + registers.Count;
            registers.Add(newRegister);
            return newRegister.Prefix;
        }

        /// <summary>
        /// One Register directive that binds a tag prefix to a namespace and an assembly.
        /// </summary>
        internal class Register
        {
            public string Prefix;
            public string Namespace;
            public string Assembly;

            /// <summary>
            /// Writes a directive straight into the builder without adding it to any register list,
            /// so it does not affect the r-numbering.
            /// </summary>
            public static void Append(StringBuilder sb, string prefix, string ns, string asm)
            {
                Register register = new Register();
                register.Prefix = prefix;
                register.Namespace = ns;
                register.Assembly = asm;
                register.Append(sb);
            }

            /// <summary>
            /// With Prefix "r0", Namespace "N" and Assembly "A", this writes &lt;%@ Register
            /// TagPrefix="r0" Namespace="N" Assembly="A"%&gt;. The values are appended as given,
            /// with no escaping.
            /// </summary>
            public void Append(StringBuilder sb)
            {
                sb.Append("<%@ Register TagPrefix=\"");
                sb.Append(Prefix);
                sb.Append("\" Namespace=\"");
                sb.Append(Namespace);
                sb.Append("\" Assembly=\"");
                sb.Append(Assembly);
                sb.Append("\"%>");
            }
        }

        /// <summary>
        /// Closes a tag left open by StartControl as self-closing "/&gt;".
        /// </summary>
        internal static void EndControl(StringBuilder sb)
        {
            EndControl(sb, null, null);
        }

        internal static void EndControl(StringBuilder sb, string prefix, string name)
        {
            // When prefix is null, name is ignored and the tag self-closes. Otherwise a separate
            // closing tag is written, such as </r0:Tab>, for controls that have inner content.
            if (prefix == null)
            {
                sb.Append("/>");
            }
            else
            {
                sb.Append("</");
                sb.Append(prefix);
                sb.Append(':');
                sb.Append(name);
                sb.Append('>');
            }
        }

        /// <summary>
        /// Leaves the start tag open with a trailing space, so callers append attributes and then
        /// close it with "&gt;" or EndControl. StartControl(sb, "asp", "button", "_cf_fb") writes
        /// &lt;asp:button runat="server" id="_cf_fb" . The id attribute is omitted when id is null
        /// or empty.
        /// </summary>
        internal static void StartControl(StringBuilder sb, string prefix, string name, string id)
        {
            sb.Append('<');
            sb.Append(prefix);
            sb.Append(':');
            sb.Append(name);
            sb.Append(" runat=\"server\"");

            if (!string.IsNullOrEmpty(id))
            {
                sb.Append(" id=\"");
                sb.Append(id);
                sb.Append('"');
            }
            sb.Append(' ');
        }

        /// <summary>
        /// Indicates whether a form key represents a .NET code or a GalreTo form.
        /// </summary>
        /// <param name="formKey">The form key.</param>
        /// <returns>True if the form key represents a GalreTo based form, false otherwise.</returns>
        public static bool IsCustomForm(string formKey)
        {
            // A custom form key has the shape "storageId$name". The result is true only when the
            // segment before the first '$' parses as a storage id; segments after the second are
            // ignored.
            if (string.IsNullOrEmpty(formKey))
                return false;

            string[] parts = formKey.Split(new char[] { '$' });
            if (parts.Length < 2)
                return false;

            Guid id;
            string namespaceName;
            return EntityPart.ParseStorageId(parts[0], out id, out namespaceName);
        }

        /// <summary>
        /// A null key throws, and a key without '$' returns null. Otherwise the first two '$'
        /// segments are passed on as storage id and form name.
        /// </summary>
        internal static GalreToFormDescriptor GetCustomForm(string formKey)
        {
            if (formKey == null)
                throw new ArgumentNullException("name");

            string[] parts = formKey.Split(new char[] { '$' });
            if (parts.Length < 2)
                return null;

            return GetCustomForm(parts[0], parts[1]);
        }

        /// <summary>
        /// Gets a form from a storage id and a name.
        /// </summary>
        /// <param name="storageId">The storage id.</param>
        /// <param name="name">The name.</param>
        /// <returns>The form found, null otherwise.</returns>
        public static GalreToFormDescriptor GetCustomForm(string storageId, string name)
        {
            // Each failed step returns null rather than throwing: an empty argument, no part for
            // the storage id or a part that is not an IFormEntityPart, an id that does not parse,
            // or no entity found.
            if (string.IsNullOrEmpty(storageId))
                return null;
            if (string.IsNullOrEmpty(name))
                return null;

            IFormEntityPart part = EntityPart.GetEntityPart(storageId) as IFormEntityPart;
            if (part == null)
                return null;

            Guid id;
            string namespaceName;
            if (!EntityPart.ParseStorageId(storageId, out id, out namespaceName))
                return null;

            GalreToEntityDescriptor entity = EntityPart.FindEntity(namespaceName, (EntityPart)part);
            if (entity == null)
                return null;

            // Names are compared case-insensitively, and the first matching form is returned as a
            // descriptor bound to the entity found above.
            foreach (GalreToForm form in part.GalreToCustomForms)
            {
                if (string.Compare(form.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return form.ToDescriptor(entity);
            }
            return null;
        }

        /// <summary>
        /// Gets a registered custom form.
        /// </summary>
        /// <param name="page">The parent page.</param>
        /// <param name="path">The virtual control path.</param>
        /// <param name="storageId">The owner's part storage id</param>
        /// <returns>The custom form.</returns>
        public Control GetCustomForm(Page page, VirtualControlPath path, string storageId)
        {
            if (page == null)
                throw new ArgumentNullException("page");
            if (path == null)
                throw new ArgumentNullException("path");

            // Overwrites the caller's path FormKey with "storageId$Key", the same shape that
            // InvalidateCustomFormCache builds, so cache removal targets the same virtual path.
            path.FormKey = storageId + "$" + Key;

            try
            {
                return page.LoadControl(path.BuildVirtualPath(Project));
            }
            catch (Exception ex)
            {
                // When a provider type is configured, CheckInstalled runs before the wrap and may
                // throw on its own. Otherwise the load error is wrapped with the form name, and
                // the original exception is kept as the inner exception.
                if (Project.VirtualControlProviderType != null)
                    VirtualControlProvider.CheckInstalled(Project.VirtualControlProviderType);
                throw new GalreToRuntimeSharePointException(SR.GetString("errorLoadingVirtualControl", Name), ex);
            }
        }

        /// <summary>
        /// Removes cached controls for a custom form in every project culture. Twelve paths are
        /// removed per culture, one for each of the six renderer types with each of the two control
        /// types, so two cultures give 24 removals.
        /// </summary>
        internal static void InvalidateCustomFormCache(GalreToProjectDescriptor project, string storageId, string formKey)
        {
            foreach (CultureInfo culture in project.Cultures)
            {
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Print, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Print, culture.LCID, VirtualControlType.MethodForm);

                // insert
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Insert, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Insert, culture.LCID, VirtualControlType.MethodForm);

                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Excel, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Excel, culture.LCID, VirtualControlType.MethodForm);

                // readOnly
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.ReadOnly, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.ReadOnly, culture.LCID, VirtualControlType.MethodForm);

                // edit
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Edit, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Edit, culture.LCID, VirtualControlType.MethodForm);

                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Unspecified, culture.LCID, VirtualControlType.EntityForm);
                InvalidateCustomFormCache(project, storageId, formKey, RendererType.Unspecified, culture.LCID, VirtualControlType.MethodForm);
            }
        }

        private static void InvalidateCustomFormCache(GalreToProjectDescriptor project, string storageId, string formKey, RendererType rendererType, int lcid, VirtualControlType type)
        {
            // The path is built only from renderer type, LCID, control type and the
            // "storageId$formKey" key. It removes the cache entry that a load with the same values
            // would have produced.
            VirtualControlPath path = new VirtualControlPath(rendererType, lcid, type);
            path.FormKey = storageId + "$" + formKey;
            project.TimeoutCacheManager.RemoveDependency(path.BuildVirtualPath(project));
        }

        /// <summary>
        /// Gets the form as a control.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The virtual control path.</param>
        /// <returns>The control.</returns>
        public virtual Control GetForm(Page page, VirtualControlPath path)
        {
            if (page == null)
                throw new ArgumentNullException("page");
            if (path == null)
                throw new ArgumentNullException("path");

            // The project gets the first chance to supply the control, and a non-null result is
            // returned unchanged.
            Control control = Project.GetForm(page, this, path);
            if (control != null)
                return control;

            // Plain forms use Key alone as FormKey, while custom forms prefix it with the storage
            // id and '$'.
            path.FormKey = Key;
            try
            {
                return page.LoadControl(path.BuildVirtualPath(Project));
            }
            catch (Exception ex)
            {
                if (Project.VirtualControlProviderType != null)
                    VirtualControlProvider.CheckInstalled(Project.VirtualControlProviderType);
                throw new GalreToRuntimeSharePointException(SR.GetString("errorLoadingVirtualControl", Name), ex);
            }
        }

        /// <summary>
        /// Builds the form virtual control file.
        /// </summary>
        /// <param name="path">The virtual control path.</param>
        /// <returns>The content of the ascx virtual control.</returns>
        public virtual string BuildForm(VirtualControlPath path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // A non-null markup string from the project replaces the generated markup entirely.
            string result = Project.BuildForm(this, path);
            if (result != null)
                return result;

            List<Register> registers = new List<Register>();
            // The tab strip types are registered before any field type, so they take the first
            // prefixes. The TabStrip prefix is used for FreeFormView and Tab, and the
            // EntityTabStrip prefix is used for the entity controls.
            string cfPrefix = RegisterType(registers, typeof(TabStrip).AssemblyQualifiedName);
            string prefix = RegisterType(registers, typeof(EntityTabStrip).AssemblyQualifiedName);
            StringBuilder sb = new StringBuilder();

            // Tabs are shown when there is more than one tab or when the options force it. A
            // single tab is otherwise rendered as bare tables with no tab strip.
            bool showTabs = Tabs.Length > 1 || (path.Options & VirtualControlOptions.FormAlwaysShowTabs) == VirtualControlOptions.FormAlwaysShowTabs;
            bool displayTabsAsGroups = (path.Options & VirtualControlOptions.FormDisplayTabsAsGroups) == VirtualControlOptions.FormDisplayTabsAsGroups;

            StringBuilder head;
            // MethodForm selects the method layout; every other control type, including
            // EntityForm, selects the entity layout.
            switch (path.ControlType)
            {
                case VirtualControlType.MethodForm:
                    BuildMethodForm(path, sb, registers, cfPrefix, prefix, showTabs, displayTabsAsGroups);
                    break;
                case VirtualControlType.EntityForm:
                default:
                    BuildEntityForm(path, sb, registers, cfPrefix, prefix, showTabs, displayTabsAsGroups);
                    break;
            }

            // The head is built after the body because field renderers receive the register list
            // and can add entries while the body is written. Directives written earlier would miss
            // those prefixes.
            head = new StringBuilder("<%@ Control Language=\"C#\" Inherits=\"" + typeof(BaseUserControl).FullName + "\" %>");
            foreach (Register register in registers)
            {
                register.Append(head);
            }

            // The concatenation calls ToString on head, so the result is the directives followed
            // by the body.
            return head + sb.ToString();
        }

        private static void AddFormButton(StringBuilder sb)
        {
            // Writes the single OK button with id "_cf_fb". Quotes in the resource text become
            // &quot; so the text attribute stays well-formed.
            StartControl(sb, "asp", "button", "_cf_fb");
            sb.Append(" cssClass=\"ms-ButtonHeightWidth\" text=\"");
            sb.Append(SR.GetString("okButton").Replace("\"", "&quot;"));
            sb.Append("\"");
            EndControl(sb);
        }

        /// <summary>
        /// Builds a FreeFormView whose item template holds the tabs in Insert mode and an OK button
        /// placed according to the path options.
        /// </summary>
        private void BuildMethodForm(VirtualControlPath path, StringBuilder sb, List<Register> registers, string cfPrefix, string spPrefix, bool showTabs, bool displayTabsAsGroups)
        {
            VirtualControlOptions options = path.Options;
            // When no button position flag is set, the button defaults to the top.
            if ((options & VirtualControlOptions.FormButtonBottom) == 0 &&
                (options & VirtualControlOptions.FormButtonTop) == 0 &&
                (options & VirtualControlOptions.FormButtonRight) == 0 &&
                (options & VirtualControlOptions.FormButtonLeft) == 0)
            {
                options |= VirtualControlOptions.FormButtonTop;
            }
            // A side layout is used only when Top is absent and Left or Right is present. Top|Left
            // gives a single top button, Bottom|Left gives a left-side button with Bottom ignored,
            // and Left|Right gives buttons on both sides.
            bool buttonAsSide = (options & VirtualControlOptions.FormButtonTop) == 0 && ((options & VirtualControlOptions.FormButtonLeft) == VirtualControlOptions.FormButtonLeft || (options & VirtualControlOptions.FormButtonRight) == VirtualControlOptions.FormButtonRight);

            StartControl(sb, cfPrefix, "FreeFormView", "_cf_ff");
            sb.Append(" DecamelizeOptions=\"None\"><ItemTemplate>");

            if ((options & VirtualControlOptions.FormButtonTop) == VirtualControlOptions.FormButtonTop)
            {
                AddFormButton(sb);
            }
            else if (buttonAsSide)
            {
                sb.Append("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr><td");

                if ((options & VirtualControlOptions.FormButtonLeft) == VirtualControlOptions.FormButtonLeft)
                {
                    sb.Append(" style=\"padding-top:7px;\">");
                    AddFormButton(sb);
                    sb.Append("</td><td style=\"padding-left:5px;\"");
                }
                sb.Append(" width=\"100%\">");
            }

            if (showTabs)
            {
                StartControl(sb, spPrefix, "EntityTabStrip", null);
                if (displayTabsAsGroups)
                    sb.Append("DisplayTabsAsGroups=\"true\" ");
                sb.Append("DefaultHeaderWidth=\"50\"><Tabs>");
            }

            // Method forms always render their fields as insert fields.
            BuildTabs(path, sb, registers, cfPrefix, spPrefix, showTabs, FormViewMode.Insert);

            if (showTabs)
            {
                sb.Append("</Tabs>");
                EndControl(sb, spPrefix, "EntityTabStrip");
            }

            if (buttonAsSide)
            {
                // The right-hand button goes in a trailing cell after the content, and the table
                // is closed in either side case.
                if ((options & VirtualControlOptions.FormButtonRight) == VirtualControlOptions.FormButtonRight)
                {
                    sb.Append("</td><td style=\"padding-left:5px;\">");
                    AddFormButton(sb);
                }
                sb.Append("</td></tr></table>");
            }
            else if ((options & VirtualControlOptions.FormButtonBottom) == VirtualControlOptions.FormButtonBottom)
            {
                AddFormButton(sb);
            }

            sb.Append("</ItemTemplate>");
            EndControl(sb, cfPrefix, "FreeFormView");
        }

        /// <summary>
        /// Writes one table row for a field and returns whether a row was written. Callers advance
        /// their indices only on true, so a skipped field consumes no row index and no control id.
        /// </summary>
        private bool BuildField(StringBuilder sb, List<Register> registers, string cfPrefix, string spPrefix, bool showTabs, FormViewMode mode, GalreToFieldDescriptor field, int index, int globalIndex)
        {
            // In Insert mode, a field that cannot be updated by the insert renderer is dropped
            // before anything is appended.
            if (mode == FormViewMode.Insert)
            {
                if (!field.CanBeUpdated(RendererType.Insert))
                    return false;
            }

            sb.Append("<tr><td");

            if (field.ShowLabel)
            {
                // The label width comes from the column, and the column falls back to the project
                // configuration when no width of its own is set.
                sb.Append(" class=\"ms-formlabel\" style=\"");
                if (!string.IsNullOrEmpty(field.Column.LabelWidth))
                {
                    sb.Append("width:");
                    sb.Append(field.Column.LabelWidth);
                    sb.Append(";");
                }
            }
            else
            {
                sb.Append(" class=\"ms-formbody\" style=\"");
            }
            // The first rendered row in a column drops its top border, so the border is not
            // doubled under the table edge.
            if (index == 0)
            {
                sb.Append("border-top:none;");
            }
            sb.Append("\"");

            // A label-only field, or a field with no label, spans both cells of the row.
            if (field.IsLabel || !field.ShowLabel)
            {
                sb.Append(" colspan=\"2\"");
            }
            sb.Append(">");

            if (field.ShowLabel)
            {
                sb.Append(Project.GetPrefixedResourceString(field.DisplayName, this));
                sb.Append("</td>");
            }

            if (!field.IsLabel)
            {
                // The value cell is opened only when a label cell was closed before it. Without a
                // label, the spanning cell opened above already holds the control.
                if (field.ShowLabel)
                {
                    if (index == 0)
                    {
                        sb.Append("<td class=\"ms-formbody\" style=\"border-top:none;\">");
                    }
                    else
                    {
                        sb.Append("<td class=\"ms-formbody\">");
                    }
                }
                RendererType rendererType;
                // The form mode chooses the renderer type; any mode other than Insert or Edit
                // renders read-only.
                switch (mode)
                {
                    case FormViewMode.Insert:
                        rendererType = RendererType.Insert;
                        break;
                    case FormViewMode.Edit:
                        rendererType = RendererType.Edit;
                        break;
                    case FormViewMode.ReadOnly:
                    default:
                        rendererType = RendererType.ReadOnly;
                        break;
                }

                GalreToRendererDescriptor renderer = field.GetRenderer(rendererType);
                // The control id "_cf_f" plus globalIndex is distinct within one BuildTabs call,
                // because globalIndex counts across all of that call's tabs and columns.
                renderer.AddControlDeclaration(this, field, registers, sb, "_cf_f" + globalIndex);
                // The required-field text is added only after write renderers, so read-only rows
                // never show it.
                if (GalreToRendererDescriptor.IsWrite(renderer.RendererType) && !string.IsNullOrEmpty(field.RequiredText))
                {
                    sb.Append(field.RequiredText);
                }
                sb.Append("</td>");
            }
            sb.AppendLine("</tr>");
            return true;
        }

        /// <summary>
        /// Writes every tab, each as a row of side-by-side columns, for one form mode. Each call
        /// restarts its tab and field counters, so each template gets ids from zero.
        /// </summary>
        private void BuildTabs(VirtualControlPath path, StringBuilder sb, List<Register> registers, string cfPrefix, string spPrefix, bool showTabs, FormViewMode mode)
        {
            int globalIndex = 0;
            int tabIndex = 0;
            foreach (GalreToTabDescriptor tab in Tabs)
            {
                if (showTabs)
                {
                    // Tab controls get the ids _cf_t0, _cf_t1 and so on, only when tabs are shown.
                    StartControl(sb, cfPrefix, "Tab", "_cf_t" + tabIndex++);
                    sb.Append("HeaderText=\"");
                    sb.Append(Project.GetPrefixedResourceString(tab.DisplayName, this));
                    sb.Append("\"><ItemTemplate>");
                }
                sb.AppendLine("<table cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;\"><tr>");

                foreach (GalreToColumnDescriptor column in tab.Columns)
                {
                    sb.Append("<td valign=\"top\" width=\"");
                    // Columns split the width by integer division, so three columns give 33% each.
                    // Each column is followed by a spacer cell.
                    sb.Append(100 / tab.Columns.Length);
                    sb.AppendLine("%\"><table class=\"ms-formtable\" cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;margin-top:8px;\">");

                    // actualIndex restarts in every column, so the first rendered field of each
                    // column gets border-top:none.
                    int actualIndex = 0;

                    foreach (GalreToFieldDescriptor field in column.Fields)
                    {
                        // Fields hidden for the current mode are skipped without consuming an
                        // index.
                        if ((field.Options & FieldOptions.DontShowInInsertForm) == FieldOptions.DontShowInInsertForm && mode == FormViewMode.Insert)
                            continue;

                        if ((field.Options & FieldOptions.DontShowInReadOnlyForm) == FieldOptions.DontShowInReadOnlyForm && mode == FormViewMode.ReadOnly)
                            continue;

                        if ((field.Options & FieldOptions.DontShowInEditForm) == FieldOptions.DontShowInEditForm && mode == FormViewMode.Edit)
                            continue;

                        // A property whose entity is LightWeight expands into one row per inner
                        // property. Each row is named "Outer.Inner", has no options and belongs to
                        // the same column, so it inherits that column's label width.
                        if (field.Property != null && field.Property.ProjectEntity != null && (field.Property.ProjectEntity.Options & EntityOptions.LightWeight) == EntityOptions.LightWeight)
                        {
                            foreach (GalreToPropertyDescriptor innerField in field.Property.ProjectEntity.Properties)
                            {
                                GalreToFieldDescriptor clonedProperty = new GalreToFieldDescriptor(innerField, FieldOptions.None, innerField.RendererKeys);
                                clonedProperty.Name = field.Property.Name + "." + innerField.Name;
                                clonedProperty.DisplayName = innerField.DisplayName;
                                clonedProperty.Column = column;

                                // Each inner row advances both counters when written. The shared
                                // increments below then run once more, so two inner rows written
                                // at 0 and 1 leave the counters at 3.
                                if (BuildField(sb, registers, cfPrefix, spPrefix, showTabs, mode, clonedProperty, actualIndex, globalIndex))
                                {
                                    actualIndex++;
                                    globalIndex++;
                                }
                            }
                        }
                        else
                        {
                            // A field that BuildField declines skips the increments below.
                            if (!BuildField(sb, registers, cfPrefix, spPrefix, showTabs, mode, field, actualIndex, globalIndex))
                                continue;
                        }

                        actualIndex++;
                        globalIndex++;
                    }

                    sb.Append("</table></td><td>&nbsp;</td>");
                }

                sb.Append("</tr></table>");
                if (showTabs)
                {
                    sb.Append("</ItemTemplate>");
                    EndControl(sb, cfPrefix, "Tab");
                }
            }
        }

        /// <summary>
        /// Builds an entity data source "_cf_ds" and an entity form bound to it. The form holds
        /// three templates, read-only, edit and insert, and each has its own tab strip and fields.
        /// </summary>
        private void BuildEntityForm(VirtualControlPath path, StringBuilder sb, List<Register> registers, string cfPrefix, string spPrefix, bool showTabs, bool displayTabsAsGroups)
        {
            StartControl(sb, spPrefix, "EntityDataSourceControl", "_cf_ds");
            sb.Append(" >");
            EndControl(sb, spPrefix, "EntityDataSourceControl");

            StartControl(sb, spPrefix, "EntityFormControl", "_cf_fv");
            // DataKeyNames comes from the entity, while the LCID and the renderer type name come
            // from the path. The form starts in Edit mode.
            sb.Append("DefaultMode=\"Edit\" Lcid=\"" + path.Lcid + "\" DataSourceID=\"_cf_ds\" DataKeyNames=\"" + Entity.ConcatenatedDataKeyNames + "\" width=\"100%\" rendererType=\"" + path.RendererType + "\" >");

            // read only
            sb.Append("<ItemTemplate>");
            if (showTabs)
            {
                StartControl(sb, spPrefix, "EntityTabStrip", null);
                if (displayTabsAsGroups)
                    sb.Append("DisplayTabsAsGroups=\"true\" ");
                sb.Append("DefaultHeaderWidth=\"50\"><Tabs>");
            }
            // Each template calls BuildTabs separately, so the same field can appear in all three
            // templates with the same control ids.
            BuildTabs(path, sb, registers, cfPrefix, spPrefix, showTabs, FormViewMode.ReadOnly);
            if (showTabs)
            {
                sb.Append("</Tabs>");
                EndControl(sb, spPrefix, "EntityTabStrip");
            }
            sb.Append("</ItemTemplate>");

            // edit
            sb.Append("<EditItemTemplate>");
            if (showTabs)
            {
                StartControl(sb, spPrefix, "EntityTabStrip", null);
                if (displayTabsAsGroups)
                    sb.Append("DisplayTabsAsGroups=\"true\" ");
                sb.Append("DefaultHeaderWidth=\"50\"><Tabs>");
            }
            BuildTabs(path, sb, registers, cfPrefix, spPrefix, showTabs, FormViewMode.Edit);
            if (showTabs)
            {
                sb.Append("</Tabs>");
                EndControl(sb, spPrefix, "EntityTabStrip");
            }
            sb.Append("</EditItemTemplate>");
            
            // insert
            sb.Append("<InsertItemTemplate>");
            if (showTabs)
            {
                StartControl(sb, spPrefix, "EntityTabStrip", null);
                if (displayTabsAsGroups)
                    sb.Append("DisplayTabsAsGroups=\"true\" ");
                sb.Append("DefaultHeaderWidth=\"50\"><Tabs>");
            }
            BuildTabs(path, sb, registers, cfPrefix, spPrefix, showTabs, FormViewMode.Insert);
            if (showTabs)
            {
                sb.Append("</Tabs>");
                EndControl(sb, spPrefix, "EntityTabStrip");
            }
            sb.Append("</InsertItemTemplate>");

            EndControl(sb, spPrefix, "EntityFormControl");
        }

        /// <summary>
        /// Gets the form tabs.
        /// </summary>
        public virtual GalreToTabDescriptor[] Tabs
        {
            get
            {
                return _tabs;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the fixed key of the form.
        /// </summary>
        public string Key
        {
            // Returns the same value as TextResourceKey; this is the segment used in virtual
            // control paths.
            get
            {
                return _textResourceKey;
            }
        }

        #region IDisplayable Members

        /// <summary>
        /// Gets the value returned by <see cref="Runtime.Design.IDisplayable.DisplayName"/>.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // When a method is set, its entity's project resolves the text; otherwise the
                // form's own entity is used. The decamelized name is the fallback.
                if (Method != null)
                    return Method.Entity.Project.GetResourceString(_textResourceKey, _defaultText);
                return Entity.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets the text resource key.
        /// </summary>
        public string TextResourceKey
        {
            get
            {
                return _textResourceKey;
            }
        }

        #endregion

        /// <summary>
        /// Gets the parent project.
        /// </summary>
        public GalreToProjectDescriptor Project
        {
            get
            {
                // The method's entity project takes precedence, and _entity is read only when no
                // method is set.
                if (_method == null)
                    return _entity.Project;
                return _method.Entity.Project;
            }
        }

        /// <summary>
        /// Gets or sets the parent method.
        /// </summary>
        public GalreToMethodDescriptor Method
        {
            get
            {
                return _method;
            }
            // Reassigning Form on every tab cascades to the columns and then to the fields. Each
            // column binds its fields to the method and the method's entity when a method is set,
            // and to the form entity otherwise.
            protected internal set
            {
                _method = value;
                foreach (GalreToTabDescriptor tab in _tabs)
                {
                    tab.Form = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent entity.
        /// </summary>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                return _entity;
            }
            // Also rebinds every tab. If a method was set earlier, the fields stay bound to that
            // method, because each column checks Form.Method first.
            protected internal set
            {
                _entity = value;
                foreach (GalreToTabDescriptor tab in _tabs)
                {
                    tab.Form = this;
                }
            }
        }

        /// <summary>
        /// Returns the string representation of this <see cref="GalreToFormDescriptor"/>.
        /// </summary>
        /// <param name="format">A string format.</param>
        /// <param name="formatProvider">An <see cref="System.IFormatProvider"/>.</param>
        /// <returns>The string representation.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2301:EmbeddableTypesInContainersRule", MessageId = "System.Runtime.Serialization.ISerializable", Justification = "Legacy")]
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // An empty format gives the default object string, the type name; any other format
            // goes through ConvertUtilities.Format.
            if (string.IsNullOrEmpty(format))
                return base.ToString();
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
