/*
 * Supplies a drop-down property editor that lists a project's reusable model parts and lets the
 * user either pick one or create a new part or package. FillListBoxItems gets the project from the
 * editor context. FillItems then adds every part passed by EnumerateSelectableProjectParts,
 * followed by a PartItem entry, and a further null entry when Nullable is true. When the chosen
 * entry is a PartItem, ConvertTo turns it into a value: null for the null entry, a new package's
 * root model part when there is no project, or else a new part imported into the root model part.
 * ConvertToPart follows the same path for callers that have an owner window instead of the editor
 * service.
 */
namespace GalreTo.Model.Design
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.IO;
    using GalreTo.Model.Common.Packaging;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Packaging;
    using SytaRa.License;
    using System.Reflection;

    public class PartEditor : DropDownListEditor
    {
        public const string DefaultSurfaceName = "Default";
        public const string DefaultSurfacePartFormat = @"Surfaces\{0}.Surface.cfp";

        public PartEditor()
        {
        }

        /// <summary>
        /// Subclasses can override this to return true, which appends an extra entry whose
        /// selection converts to null; here no such entry is added.
        /// </summary>
        protected virtual bool Nullable
        {
            get
            {
                return false;
            }
        }

        protected override bool CloseOnSelect
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty name; otherwise formats the name into the
        /// pattern before passing it to ConvertUtilities.ToFilePath. For example,
        /// DefaultSurfacePartFormat with "Default" gives Surfaces\Default.Surface.cfp.
        /// </summary>
        public static string GetStandardSurfacePartName(string format, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            return ConvertUtilities.ToFilePath(string.Format(format, name));
        }

        /// <summary>
        /// Maps the selected list entry to the property value; entries that are not PartItem, such
        /// as existing parts, go to the base conversion.
        /// </summary>
        protected override object ConvertTo(object value)
        {
            PartItem partItem = value as PartItem;

            if (partItem == null)
            {
                return base.ConvertTo(value);
            }

            if (partItem.IsNull)
            {
                return null;
            }

            // Without a project there is nowhere to add a part, so a whole package is created and
            // its root model part becomes the value.
            if (partItem.Project == null)
            {
                NewPackageForm packageForm = new NewPackageForm();
                if (base.EditorService.ShowDialog(packageForm) == DialogResult.Cancel)
                {
                    // Cancelling keeps the value the property had before editing began.
                    return base.BaseValue;
                }

                ProjectPackage package = CreateDefaultPackage(packageForm.PackagePath);
                return package.RootModelPart;
            }

            NewPartForm form = new NewPartForm(partItem.Project, null);

            if (base.EditorService.ShowDialog(form) == DialogResult.Cancel)
            {
                return base.BaseValue;
            }

            // The part name entered in the dialog is taken relative to the package directory.
            string fileName = Path.Combine(partItem.Project.Package.DirectoryPath, form.PartName);

            ProjectPart part = partItem.Project.Package.CreatePart(fileName, true);

            // The new part is imported into the root model part with options read from the
            // handler, then registered in the package's part list.
            partItem.Project.Package.RootModelPart.AddImport(part, (AddImportOptions)SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));

            partItem.Project.Package.Parts.Add(part);

            return part;
        }

        /// <summary>
        /// Takes the same steps as ConvertTo, but shows dialogs over the given owner window and
        /// returns null on cancel instead of the earlier value; a non-PartItem value is returned
        /// only if it is a ProjectPart.
        /// </summary>
        public static ProjectPart ConvertToPart(IWin32Window owner, object value)
        {
            PartItem partItem = value as PartItem;

            if (partItem == null)
            {
                return value as ProjectPart;
            }

            if (partItem.IsNull)
            {
                return null;
            }

            if (partItem.Project == null)
            {
                NewPackageForm packageForm = new NewPackageForm();
                if (packageForm.ShowDialog(owner) == DialogResult.Cancel)
                {
                    return null;
                }

                ProjectPackage package = CreateDefaultPackage(packageForm.PackagePath);
                return package.RootModelPart;
            }

            NewPartForm form = new NewPartForm(partItem.Project, null);

            if (form.ShowDialog(owner) == DialogResult.Cancel)
            {
                return null;
            }

            string fileName = Path.Combine(partItem.Project.Package.DirectoryPath, form.PartName);

            ProjectPart part = partItem.Project.Package.CreatePart(fileName, true);

            partItem.Project.Package.RootModelPart.AddImport(part, (AddImportOptions)SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));

            partItem.Project.Package.Parts.Add(part);

            return part;
        }

        /// <summary>
        /// Creates and saves a package at the path, then adds one surface part whose file pattern
        /// and surface name come from the handler. It imports that part into the root model,
        /// registers a Surface bound to it, and saves again with different options so the surface
        /// is stored.
        /// </summary>
        public static ProjectPackage CreateDefaultPackage(string path)
        {
            ProjectPackage package = new ProjectPackage();
            package.CreateNew(path);
            package.Save((ProjectSaveOptions)SytaRa.License.Handler.GetValue<int>(847, Assembly.GetExecutingAssembly()));

            string fileName = SytaRa.License.Handler.GetValue<string>(2601, Assembly.GetExecutingAssembly());
            string name = SytaRa.License.Handler.GetValue<string>(565, Assembly.GetExecutingAssembly());
            fileName = Path.Combine(package.DirectoryPath, GetStandardSurfacePartName(fileName, name));

            ProjectPart part = package.CreateSurfacePart(fileName);
            package.RootModelPart.AddImport(part, (AddImportOptions)SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
            package.Parts.Add(part);
            Surface surface = new Surface();
            surface.Name = name;
            surface.Part = part;
            package.Project.Surfaces.Add(surface);
            surface.EnsureSelectAllSelector();

            package.Save((ProjectSaveOptions)SytaRa.License.Handler.GetValue<int>(391, Assembly.GetExecutingAssembly()));
            return package;
        }

        /// <summary>
        /// Yields lazily only those parts that are ProjectPart, model, not external and of Multiuse
        /// type. Because this is an iterator, the null check runs on first enumeration, not at the
        /// call.
        /// </summary>
        public static IEnumerable<ProjectPart> EnumerateSelectableProjectParts(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(1414, Assembly.GetExecutingAssembly()));
            }

            foreach (Part part in project.Package.Parts)
            {
                ProjectPart p = part as ProjectPart;
                if (p == null || !p.IsModel || p.IsExternal || p.PartType != ProjectPartType.Multiuse)
                {
                    continue;
                }

                yield return p;
            }
        }

        /// <summary>
        /// Adds the project's selectable parts to the list and selects the one equal to value; with
        /// no project, only the current value, if any, is listed. A PartItem for creating a new
        /// part or package is appended after these entries in both cases.
        /// </summary>
        public static void FillItems(Project project, ListControl list, object value)
        {
            if (list == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(534, Assembly.GetExecutingAssembly()));
            }

            list.DisplayMember = SytaRa.License.Handler.GetValue<string>(312, Assembly.GetExecutingAssembly());
            // The list's item collection is fetched by reflection through a property whose name
            // comes from the handler, so any ListControl exposing such an IList can be filled.
            System.Collections.IList items = (System.Collections.IList)list.GetType().GetProperty(SytaRa.License.Handler.GetValue<string>(1391, Assembly.GetExecutingAssembly())).GetValue(list, null);
            if (project == null)
            {
                if (value != null)
                {
                    items.Add(value);
                }
            }
            else
            {
                foreach (ProjectPart part in EnumerateSelectableProjectParts(project))
                {
                    int index = items.Add(part);
                    // When several parts equal value, the last match wins because SelectedIndex is
                    // overwritten on each one.
                    if (value != null && value.Equals(part))
                    {
                        list.SelectedIndex = index;
                    }
                }
            }

            items.Add(new PartItem(project));
        }

        protected override void FillListBoxItems(ListBox listBox, object value)
        {
            Project project = TypeNameEditor.GetProject(base.Context);
            FillItems(project, listBox, value);
            // The null entry is added after the PartItem added by FillItems, so it ends up as the
            // last item.
            if (Nullable)
            {
                PartItem partItem = new PartItem(project);
                partItem.IsNull = true;
                listBox.Items.Add(partItem);
            }
        }

        /// <summary>
        /// A placeholder list entry: with IsNull set it stands for no value; otherwise it stands
        /// for creating a new part in Project, or a new package when Project is null.
        /// </summary>
        private class PartItem
        {
            private bool _isNull;
            private Project _project;

            public PartItem(Project project)
            {
                this.Project = project;
            }

            public bool IsNull
            {
                get
                {
                    return _isNull;
                }

                set
                {
                    _isNull = value;
                }
            }

            public Project Project
            {
                get
                {
                    return _project;
                }

                private set
                {
                    _project = value;
                }
            }

            /// <summary>
            /// Text for the entry, chosen by whether it is the null entry, has no project, or
            /// targets a project; each text is read from the handler.
            /// </summary>
            public string RelativePath
            {
                get
                {
                    if (IsNull)
                    {
                        return SytaRa.License.Handler.GetValue<string>(2077, Assembly.GetExecutingAssembly());
                    }
                    else if (this.Project == null)
                    {
                        return SytaRa.License.Handler.GetValue<string>(469, Assembly.GetExecutingAssembly());
                    }

                    return SytaRa.License.Handler.GetValue<string>(1999, Assembly.GetExecutingAssembly());
                }
            }
        }
    }
}
