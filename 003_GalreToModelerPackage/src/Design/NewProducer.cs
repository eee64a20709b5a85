using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Configuration;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using System.ComponentModel.Design;
using static GalreTo.Model.Design.FolderNameEditor;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Utilities;
using SubProducer = GalreTo.Model.SubProducer;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents a CodeFluent producer creation utility.
    /// </summary>
    /// <permission cref="System.Security.Permissions.FileIOPermission" version="2.0">Access to project folder.</permission>
    /// <permission cref="System.Security.Permissions.ReflectionPermission" version="2.0">Access to private type members for serialization purpose.</permission>
    public class NewProducer : GalreTo.Modeler.Design.NewProducer, IFolderBrowserDialogOwner
    {
        private readonly CfxProjectNode _projectNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewProducer"/> class.
        /// </summary>
        /// <param name="projectNode">The CodeFluent project node.</param>
        /// <param name="project">The target project to create the producer for.</param>
        /// <param name="parentProducer">The parent producer if creating a sub producer; otherwise, <b>null</b>.</param>
        public NewProducer(CfxProjectNode projectNode, GalreTo.Model.Project project, Producer parentProducer)
            : base(project, parentProducer)
        {
            _projectNode = projectNode;
            Icon = ImageLibrary.CodeFluentIcon;
        }

        /// <summary>
        /// Creates a folder browser dialog that will be used to retrieve folder prompts.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <param name="provider">A service provider object through which editing services can be obtained.</param>
        /// <param name="value">An instance of the value being edited.</param>
        /// <returns>An instance of a dialog editor implementing the <see cref="IFolderBrowserDialog"/> interface.</returns>
        public IFolderBrowserDialog CreateFolderBrowserDialog(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            return new ProjectFolderBrowserDialog(_projectNode)
            {
                Options = FolderNameEditorAttribute.GetOptions(context.PropertyDescriptor, FolderNameEditorOptions.Default)
            };
        }

        /// <summary>
        /// Called when the selected producer changed.
        /// </summary>
        /// <param name="producer">The selected producer <see cref="ProducerDescriptorElement"/>.</param>
        /// <param name="obj">The selected producer instance.</param>
        protected override void SelectObject(ProducerDescriptorElement producer, object obj)
        {
            try
            {
                // The wrapped object, not the raw producer, is passed to the base so the property
                // grid shows the added TargetProject and TargetProjectLayout properties; objects
                // without a usable TargetPropertyAttribute pass through unchanged.
                base.SelectObject(producer, GetAugmentedProducer(obj, _projectNode.Package.Project));
            }
            catch (Exception e)
            {
                // Errors are reported rather than rethrown so a producer whose wrapping fails does
                // not close the dialog; the base selection is skipped in that case.
                ReportProducerError(e);
                if (producer != null)
                {
                    // Producer name and type name are attached only when a descriptor was
                    // selected, since both are read from it.
                    ExceptionHandler.Current.Report(e, new KeyValuePair<string, object>("Producer Name", producer.Name), new KeyValuePair<string, object>("Producer Type Name", producer.TypeName)); 
                }
                else
                {
                    ExceptionHandler.Current.Report(e);
                }
            }
        }

        /// <summary>
        /// Configures the configuration element to be set by this <see cref="NewProducer"/> dialog once OK clicked.
        /// </summary>
        /// <param name="selectedObject">The selected configuration element object.</param>
        /// <param name="producer">The target producer to which the sub producer is being added.</param>
        /// <param name="configurationElement">The configuration element to set.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> or <c>configurationElement</c> is <b>null</b>.</exception>
        protected override void ConfigureProducer(object selectedObject, SubProducer producer, XmlElement configurationElement)
        {
            // The base configures first, then the target attributes are written, so they are added
            // on top of whatever the base put into the element.
            base.ConfigureProducer(selectedObject, producer, configurationElement);
            ConfigureAugmentedProducer(selectedObject, producer, configurationElement);
        }

        /// <summary>
        /// Configures the configuration element to be set by this <see cref="NewProducer"/> dialog once OK clicked.
        /// </summary>
        /// <param name="selectedObject">The selected configuration element object.</param>
        /// <param name="producer">The target producer to which the sub producer is being added.</param>
        /// <param name="configurationElement">The configuration element to set.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> or <c>configurationElement</c> is <b>null</b>.</exception>
        protected override void ConfigureProducer(object selectedObject, Producer producer, XmlElement configurationElement)
        {
            base.ConfigureProducer(selectedObject, producer, configurationElement);
            ConfigureAugmentedProducer(selectedObject, producer, configurationElement);
        }

        /// <summary>
        /// Gets the target project path of a producer.
        /// </summary>
        /// <param name="producer">The producer to get the target project for.</param>
        /// <returns>The path of the target project.</returns>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static string GetTargetProject(Producer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // Relative paths stored in the configuration are resolved against the package
            // directory, so the caller always gets a full path or null.
            return GetTargetProject(producer.Project.Package.DirectoryPath, producer.GetConfigurationElement());
        }

        /// <summary>
        /// Gets the target project path of a sub producer.
        /// </summary>
        /// <param name="producer">The sub producer to get the target project for.</param>
        /// <returns>The path of the target project.</returns>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static string GetTargetProject(SubProducer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            return GetTargetProject(producer.Project.Package.DirectoryPath, producer.Element);
        }

        private static string GetTargetProject(string directoryPath, XmlElement element)
        {
            // A producer with no configuration element has no target project.
            if (element == null)
            {
                return null;
            }

            // An attribute that is missing or blank reads as null, and null is returned instead of
            // resolving to the package directory itself.
            string targetProject = element.GetAttribute<string>("targetProject", Constants.CodeFluentModelerNamespaceUri, null, null).Nullify(true);
            if (targetProject == null)
            {
                return null;
            }

            // For example, a package directory of C:\Model with "..\Web\Web.csproj" gives
            // C:\Web\Web.csproj.
            return Path.GetFullPath(Path.Combine(directoryPath, targetProject));
        }

        /// <summary>
        /// Sets the target project path of a producer.
        /// </summary>
        /// <param name="producer">The producer to set the target project for.</param>
        /// <param name="targetProject">The path of the target project.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static void SetTargetProject(Producer producer, string targetProject)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            SetTargetProject(producer.GetConfigurationElement(), targetProject);
        }

        /// <summary>
        /// Sets the target project path of a sub producer.
        /// </summary>
        /// <param name="subProducer">The sub producer to set the target project for.</param>
        /// <param name="targetProject">The path of the target project.</param>
        /// <exception cref="ArgumentNullException"><c>subProducer</c> is <b>null</b>.</exception>
        public static void SetTargetProject(SubProducer subProducer, string targetProject)
        {
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            SetTargetProject(subProducer.Element, targetProject);
        }

        private static void SetTargetProject(XmlElement element, string targetProject)
        {
            // Setting is silently skipped when there is no element to write to.
            if (element == null)
            {
                return;
            }

            // The value is stored as given; only ConfigureAugmentedProducer turns it into a
            // relative path first.
            XmlUtilities.SetAttribute(element, "targetProject", Constants.CodeFluentModelerNamespaceUri, targetProject);
        }

        /// <summary>
        /// Gets the default target project layout configured by a specific <see cref="TargetPropertyAttribute"/>.
        /// </summary>
        /// <param name="obj">The object to get the default layout from.</param>
        /// <returns>The default target project layout.</returns>
        private static TargetProjectLayoutOptions GetDefaultLayout(object obj)
        {
            // A null object falls back to the global default rather than throwing.
            if (obj == null)
            {
                return TargetProjectLayoutOptions.Default;
            }

            // The attribute on the producer type supplies its own default layout, used when the
            // configuration has no layout attribute.
            TargetPropertyAttribute attribute = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(obj.GetType());
            if (attribute != null)
            {
                return attribute.ProjectLayoutOptions;
            }

            return TargetProjectLayoutOptions.Default;
        }

        /// <summary>
        /// Gets the target project layout of a producer.
        /// </summary>
        /// <param name="producer">The producer to get the target project layout from.</param>
        /// <returns>The target project layout.</returns>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static TargetProjectLayoutOptions GetTargetProjectLayout(Producer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // The default layout comes from the producer's type attribute, so two producer types
            // can read different layouts from the same empty element.
            return GetTargetProjectLayout(producer.GetConfigurationElement(), GetDefaultLayout(producer));
        }

        /// <summary>
        /// Gets the target project layout of a sub producer.
        /// </summary>
        /// <param name="producer">The sub producer to get the target project layout from.</param>
        /// <returns>The target project layout.</returns>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static TargetProjectLayoutOptions GetTargetProjectLayout(SubProducer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            return GetTargetProjectLayout(producer.Element, GetDefaultLayout(producer));
        }

        private static TargetProjectLayoutOptions GetTargetProjectLayout(XmlElement element, TargetProjectLayoutOptions defaultLayout)
        {
            // Without an element the type default is returned, matching what an absent attribute
            // would give.
            if (element == null)
            {
                return defaultLayout;
            }

            return element.GetAttribute<TargetProjectLayoutOptions>("targetProjectLayout", Constants.CodeFluentModelerNamespaceUri, defaultLayout, null);
        }

        /// <summary>
        /// Sets the target project layout of a producer.
        /// </summary>
        /// <param name="producer">The producer to set the target project layout of.</param>
        /// <param name="targetProjectLayout">The target project layout.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static void SetTargetProjectLayout(Producer producer, TargetProjectLayoutOptions targetProjectLayout)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            SetTargetProjectLayout(producer.GetConfigurationElement(), targetProjectLayout);
        }

        /// <summary>
        /// Sets the target project layout of a sub producer.
        /// </summary>
        /// <param name="subProducer">The producer to set the target project layout of.</param>
        /// <param name="targetProjectLayout">The target project layout.</param>
        /// <exception cref="ArgumentNullException"><c>subProducer</c> is <b>null</b>.</exception>
        public static void SetTargetProjectLayout(SubProducer subProducer, TargetProjectLayoutOptions targetProjectLayout)
        {
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            SetTargetProjectLayout(subProducer.Element, targetProjectLayout);
        }
        private static void SetTargetProjectLayout(XmlElement element, TargetProjectLayoutOptions targetProjectLayout)
        {
            if (element == null)
            {
                return;
            }

            // The enum is stored by name, which GetTargetProjectLayout parses back.
            XmlUtilities.SetAttribute(element, "targetProjectLayout", Constants.CodeFluentModelerNamespaceUri, targetProjectLayout.ToString());
        }

        /// <summary>
        /// Configures a configuration element to be set once OK clicked, with the provided augmented object.
        /// </summary>
        /// <param name="augmented">The augmented object to syn with the configuration element.</param>
        /// <param name="producer">The target producer.</param>
        /// <param name="configurationElement">The configuration element to set.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static void ConfigureAugmentedProducer(object augmented, SubProducer producer, XmlElement configurationElement)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // The package file path, not its directory, is the base for the relative path here.
            ConfigureAugmentedProducer(augmented, producer.Project.Package.FilePath, configurationElement);
        }

        /// <summary>
        /// Configures a configuration element to be set once OK clicked, with the provided augmented object.
        /// </summary>
        /// <param name="augmented">The augmented object to syn with the configuration element.</param>
        /// <param name="producer">The target producer.</param>
        /// <param name="configurationElement">The configuration element to set.</param>
        /// <exception cref="ArgumentNullException"><c>producer</c> is <b>null</b>.</exception>
        public static void ConfigureAugmentedProducer(object augmented, Producer producer, XmlElement configurationElement)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            ConfigureAugmentedProducer(augmented, producer.Project.Package.FilePath, configurationElement);
        }

        private static void ConfigureAugmentedProducer(object augmented, string directoryPath, XmlElement configurationElement)
        {
            // Only wrapped objects carry the added properties; anything else leaves the element
            // untouched.
            AugmentedTypeDescriptor component = augmented as AugmentedTypeDescriptor;
            if (component == null)
            {
                return;
            }

            // A blank target project becomes null before it is written, so no relative path is
            // computed from an empty string.
            string targetProject = component.GetPropertyValue<string>("TargetProject", null).Nullify(true);
            if (targetProject != null)
            {
                // The path is stored relative to the package so the model still works when the
                // solution folder is moved.
                targetProject = IOUtilities.PathMakeRelative(directoryPath, targetProject);
            }
            // This runs even when targetProject is null, so an existing targetProject value is
            // overwritten.
            XmlUtilities.SetAttribute(configurationElement, "targetProject", Constants.CodeFluentModelerNamespaceUri, targetProject);

            TargetProjectLayoutOptions targetProjectLayout = component.GetPropertyValue<TargetProjectLayoutOptions>("TargetProjectLayout", TargetProjectLayoutOptions.Default);
            // The layout is always written, falling back to Default when the property is missing.
            XmlUtilities.SetAttribute(configurationElement, "targetProjectLayout", Constants.CodeFluentModelerNamespaceUri, targetProjectLayout.ToString());
        }
        
        /// <summary>
        /// Gets an agumented version of an object supporting a TargetProjectAttribute.
        /// </summary>
        /// <param name="obj">The object to agument.</param>
        /// <param name="project">The project in which the object will be used. This allows to resolve relative path when updating the UI.</param>
        /// <returns>An augmented object wrapping the provided object.</returns>
        public static object GetAugmentedProducer(object obj, Project project)
        {
            if (obj == null)
            {
                return null;
            }

            TargetPropertyAttribute targetProjectAttribute = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(obj.GetType());
            // Wrapping needs both the attribute and a named property; otherwise the object is
            // returned unchanged.
            if (targetProjectAttribute != null && !string.IsNullOrEmpty(targetProjectAttribute.Name))
            {
                TargetProjectLayoutOptions layoutOptions = targetProjectAttribute.ProjectLayoutOptions;

                string targetProject;
                TargetProjectLayoutOptions targetProjectLayoutOptions;
                IConfigurable configurable = obj as IConfigurable;
                if (configurable != null)
                {
                    // The stored value is read raw, so it may be relative and is resolved below.
                    targetProject = configurable.Element.GetAttribute<string>("targetProject", Constants.CodeFluentModelerNamespaceUri, null, null);
                    // The layout attribute falls back to the type's declared layout, not the
                    // global default.
                    targetProjectLayoutOptions = configurable.Element.GetAttribute<TargetProjectLayoutOptions>("targetProjectLayout", Constants.CodeFluentModelerNamespaceUri, layoutOptions, null);
                }
                else
                {
                    targetProject = null;
                    targetProjectLayoutOptions = layoutOptions;
                }

                if (targetProject != null)
                {
                    // Paths already rooted are kept, and without a project there is no base to
                    // resolve against, so relative paths stay relative.
                    if (!Path.IsPathRooted(targetProject)
                        && project != null)
                    {
                        targetProject = Path.GetFullPath(Path.Combine(project.Package.DirectoryPath, targetProject));
                    }
                }
                
                // The property named by the attribute must exist on the type, because
                // property.Name is read next without a null check.
                PropertyInfo property = obj.GetType().GetProperty(targetProjectAttribute.Name);

                // The display name is built into the TargetProject description so users see which
                // property drives it.
                string propertyDisplayName = AssemblyUtilities.GetDisplayName(property, property.Name);

                CategoryAttribute category = AssemblyUtilities.GetAttribute<CategoryAttribute>(property);

                AugmentedTypeDescriptor descriptor = new AugmentedTypeDescriptor(obj.GetType(), project);
                // The wrapper is built from the live object, so edits go through to the original
                // producer.
                AugmentedTypeDescriptor newComponent = descriptor.FromComponent(obj);
                
                ((AugmentedTypeDescriptor.AugmentedProperty)newComponent.Properties[property.Name]).SetEditor(typeof(UITypeEditor), new ProjectFolderBrowserEditor());
                // The handler is static and keeps no state; it reads everything it needs from the
                // sender.
                newComponent.PropertyChanged += OnComponentDescriptorPropertyChanged;
                // TargetProject is added in the same category as the driving property so the two
                // appear together in the grid.
                newComponent.AddProperty(typeof(string), "TargetProject", targetProject, "Target Project", "Defines the Visual Studio target project to update when generating files. This is a file path to the project file, such as a .csproj, etc. and is determined by the " + propertyDisplayName + " property.", (category == null) ? null : category.Category, true, null, true, GalreTo.Model.Common.Design.ModelLevel.Normal);
                // The layout also lists the type's declared layout, shown in the grid through the
                // enum editor.
                newComponent.AddProperty(typeof(TargetProjectLayoutOptions), "TargetProjectLayout", targetProjectLayoutOptions, "Target Project Layout", "Defines options when updating the Visual Studio target project.", (category == null) ? null : category.Category, true, layoutOptions, false, GalreTo.Model.Common.Design.ModelLevel.Normal, typeof(GalreTo.Runtime.Design.EnumEditor));

                return newComponent;
            }

            return obj;
        }

        private static bool UpdateSilverlightTargetVersion(AugmentedTypeDescriptor type, VsHierarchyNode node)
        {
            // Only producers that expose a SilverlightTargetVersion property get it synced; the
            // return value tells whether it was set.
            PropertyDescriptor descriptor = type.Properties["SilverlightTargetVersion"];
            if (descriptor == null)
            {
                return false;
            }

            // The project's type name is converted to whatever type the property declares.
            object value = ConvertUtilities.ChangeType(node.SilverlightProjectType.ToString(), descriptor.PropertyType);
            type.SetPropertyValue("SilverlightTargetVersion", value);
            return true;
        }

        private static void OnComponentDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AugmentedTypeDescriptor descriptor = (AugmentedTypeDescriptor)sender;

            TargetPropertyAttribute attribute = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(descriptor.Component.GetType());
            // Only changes to the property named by the attribute drive TargetProject; any other
            // change is ignored.
            if (e.PropertyName != attribute.Name)
            {
                return;
            }

            string value = descriptor.GetPropertyValue<string>(e.PropertyName, null);
            if (!string.IsNullOrEmpty(value))
            {
                // A value with a path separator is treated as a folder path; otherwise it is
                // matched as a project name.
                if (value.IndexOfAny(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }) >= 0)
                {
                    // Relative folders are resolved against the model package directory before
                    // comparing with project directories.
                    if (!Path.IsPathRooted(value))
                    {
                        Project project = TypeNameEditor.GetProject(descriptor.Component);
                        if (project != null)
                        {
                            value = Path.GetFullPath(Path.Combine(project.Package.DirectoryPath, value));
                        }
                    }

                    IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                    List<IVsHierarchy> hierarchies = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));
                    foreach (IVsHierarchy hierarchy in hierarchies)
                    {
                        VsHierarchyNode node = new VsHierarchyNode(hierarchy);
                        // Modeling projects are skipped so the target is never another model
                        // project; the first project whose directory contains the folder wins.
                        if (!node.IsCodeFluent
                            && node.ProjectDir != null
                            && IOUtilities.PathIsChildOrEqual(node.ProjectDir, value))
                        {
                            // If no project matches, TargetProject keeps its previous value.
                            descriptor.SetPropertyValue("TargetProject", node.Url);
                            UpdateSilverlightTargetVersion(descriptor, node);
                            break;
                        }
                    }
                }
                else
                {
                    IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                    List<IVsHierarchy> hierarchies = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));
                    foreach (IVsHierarchy hierarchy in hierarchies)
                    {
                        VsHierarchyNode node = new VsHierarchyNode(hierarchy);
                        // Project names are compared ignoring case, and the first non-modeling
                        // match wins.
                        if (!node.IsCodeFluent
                            && string.Compare(node.Name, value, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            descriptor.SetPropertyValue("TargetProject", node.Url);
                            UpdateSilverlightTargetVersion(descriptor, node);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Clearing the driving property clears the target project too.
                descriptor.SetPropertyValue("TargetProject", null);
            }
        }

        /// <summary>
        /// Displays the dialog box so the user can create a new producer.
        /// </summary>
        /// <param name="projectNode">The CodeFluent project node.</param>
        /// <param name="parentProducer">The parent producer in case of sub producer creation; otherwise, <b>null</b>.</param>
        /// <returns>The created producer, if OK clicked; otherwise <b>null</b>.</returns>
        /// <exception cref="System.ArgumentNullException"><c>projectNode</c> is <b>null</b>.</exception>
        /// <exception cref="System.Security.Permissions.FileIOPermission">Access to project folder.</exception>
        /// <exception cref="System.Security.Permissions.ReflectionPermission">Access to private type members for serialization purpose.</exception>
        public static Producer AddNewProducer(CfxProjectNode projectNode, Producer parentProducer)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }

            Producer producer = null;
            // The dialog runs with surface syncing suspended; the delegate runs inline, so the
            // producer is set before return.
            projectNode.NoSyncDirtySurfaces(delegate
            {
                NewProducer dlg = new NewProducer(projectNode, projectNode.Package.Project, parentProducer);
                if (projectNode.ShowDialog(dlg) == DialogResult.OK)
                {
                    // The producer is kept only on OK; a cancel returns null.
                    producer = dlg.Producer;
                }
            });
            return producer; 
        }

        /// <summary>
        /// Displays the dialog box so the user can create a new producer.
        /// </summary>
        /// <param name="projectNode">The CodeFluent project node.</param>
        /// <param name="surface">The surface invoking this command.</param>
        /// <returns>The created producer, if OK clicked; otherwise <b>null</b>.</returns>
        /// <exception cref="System.ArgumentNullException"><c>projectNode</c> or <c>surface</c> is <b>null</b>.</exception>
        /// <exception cref="System.Security.Permissions.FileIOPermission">Access to project folder.</exception>
        /// <exception cref="System.Security.Permissions.ReflectionPermission">Access to private type members for serialization purpose.</exception>
        public static Producer AddNewProducer(CfxProjectNode projectNode, ModelerSurface surface)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }

            if (surface == null)
            {
                throw new ArgumentNullException("surface");
            }

            Producer producer = null;
            projectNode.NoSyncDirtySurfaces(delegate
            {
                // The producer currently selected in the surface, if any, becomes the parent, so a
                // sub producer is created under it.
                NewProducer dlg = new NewProducer(projectNode, surface.Project, FocusUtilities.SelectedObject as Producer);
                if (surface.ShowDialog(dlg) == DialogResult.OK)
                {
                    producer = dlg.Producer;
                }
            });
            return producer;
        }
    }
}
