/*
 * Extends the new-producer dialog inside Visual Studio so a producer can carry a target project
 * and a target project layout. When an object is selected, GetAugmentedProducer may wrap it in an
 * AugmentedTypeDescriptor. It does so when the object's type has a TargetPropertyAttribute with a
 * name, and the wrapper adds TargetProject and TargetProjectLayout properties. When the producer
 * is configured, ConfigureAugmentedProducer writes those two values as namespaced attributes on
 * the configuration XML element. Static Get/Set helpers read and write the same attributes on
 * existing Producer and SubProducer elements. A PropertyChanged handler matches the target
 * property's value to a project in the open solution. AddNewProducer shows the dialog while
 * dirty-surface syncing is suppressed and returns the new producer, or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Packaging;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Utilities;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Design
{
    public class NewProducer : Modeler.Design.NewProducer, IFolderBrowserDialogOwner
    {
        /// <summary>
        /// Namespace used for every targetProject and targetProjectLayout attribute read or written
        /// here, so reads and writes stay paired; changing it would stop these methods from finding
        /// attributes written under the old value.
        /// </summary>
        private const string ModelerNamespace = "http://www.sytara.com/codefluent/modeler/2008/1";

        /// <summary>
        /// Project node that roots the folder browser dialog and supplies the package project used
        /// when augmenting the selected object.
        /// </summary>
        private readonly CfxProjectNode _projectNode;

        public NewProducer(CfxProjectNode projectNode, Project project, Producer parentProducer)
            : base(project, parentProducer)
        {
            _projectNode = projectNode;

            Icon = (Icon)ImageLibrary.CodeFluentIcon;
        }

        /// <summary>
        /// Builds a folder browser scoped to the project node; its options come from the edited
        /// property's attribute, falling back to ReadOnlySettable combined with the editor's
        /// default options. The context must not be null because its PropertyDescriptor is read.
        /// </summary>
        public GalreTo.Model.Design.FolderNameEditor.IFolderBrowserDialog CreateFolderBrowserDialog(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return new ProjectFolderBrowserDialog(_projectNode) 
            { 
                Options = FolderNameEditorAttribute.GetOptions(context.PropertyDescriptor, FolderNameEditorOptions.ReadOnlySettable | (FolderNameEditorOptions)FolderNameEditor.FolderNameEditorAttribute.DefaultOptions) 
            };
        }

        /// <summary>
        /// Hands the base class the augmented wrapper instead of the raw object. Any failure is
        /// shown to the user and sent to the exception handler, with producer name and type when
        /// known, and is not rethrown.
        /// </summary>
        protected override void SelectObject(ProducerDescriptorElement producer, Object obj)
        {
            try
            {
                base.SelectObject(producer, GetAugmentedProducer(obj, _projectNode.Package.Project));
            }
            catch(Exception ex)
            {
                ReportProducerError(ex);

                if (producer != null)
                    ExceptionHandler.Current.Report(ex, new KeyValuePair<string, object>("Producer Name", producer.Name), new KeyValuePair<string, object>("Producer Type Name", producer.TypeName) );
                else
                    ExceptionHandler.Current.Report(ex);
            }
        }
        /// <summary>
        /// Runs base configuration first, then adds the target-project attributes to the same
        /// element.
        /// </summary>
        protected override void ConfigureProducer(object selectedObject, SubProducer producer, XmlElement configurationElement)
        {
            base.ConfigureProducer(selectedObject, producer, configurationElement);
            ConfigureAugmentedProducer(selectedObject, producer, configurationElement);
        }

        protected override void ConfigureProducer(object selectedObject, Producer producer, XmlElement configurationElement)
        {
            base.ConfigureProducer(selectedObject, producer, configurationElement);
            ConfigureAugmentedProducer(selectedObject, producer, configurationElement);
        }

        /// <summary>
        /// Returns the absolute target project path stored on the producer's configuration element,
        /// or null when there is none.
        /// </summary>
        public static string GetTargetProject(Producer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return GetTargetProject(producer.Project.Package.DirectoryPath, producer.GetConfigurationElement());
        }

        public static string GetTargetProject(SubProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return GetTargetProject(producer.Project.Package.DirectoryPath, producer.Element);
        }

        /// <summary>
        /// A stored relative value is resolved against the package directory: directory
        /// C:\Sol\Model with attribute ..\App\App.csproj gives C:\Sol\App\App.csproj. A null
        /// element, or a value that Nullify turns into null such as an empty attribute, yields
        /// null.
        /// </summary>
        private static string GetTargetProject(string directoryPath, XmlElement element)
        {
            if (element == null)
                return null;

            string targetProject = ConvertUtilities.Nullify(element.GetAttribute<string>("targetProject", ModelerNamespace), true);
            
            if (targetProject == null)
                return null;

            return Path.GetFullPath(Path.Combine(directoryPath, targetProject));
        }

        /// <summary>
        /// Writes the value as given, without making it relative; a null configuration element is
        /// silently ignored by the private overload.
        /// </summary>
        public static void SetTargetProject(Producer producer, string targetProject)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            SetTargetProject(producer.GetConfigurationElement(), targetProject);
        }

        public static void SetTargetProject(SubProducer subProducer, string targetProject)
        {
            if (subProducer == null)
                throw new ArgumentNullException("subProducer");

            SetTargetProject(subProducer.Element, targetProject);
        }

        private static void SetTargetProject(XmlElement element, string targetProject)
        {
            if (element == null)
                return;

            XmlUtilities.SetAttribute(element, "targetProject", ModelerNamespace, targetProject);
        }

        /// <summary>
        /// Default layout comes from the TargetPropertyAttribute on the object's runtime type; a
        /// null object or a type without the attribute gives Default.
        /// </summary>
        private static GalreTo.Model.Design.TargetProjectLayoutOptions GetDefaultLayout(object obj)
        {
            if (obj == null)
                return GalreTo.Model.Design.TargetProjectLayoutOptions.Default;

            TargetPropertyAttribute producerTargetProperty = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(obj.GetType());

            if (producerTargetProperty != null)
                return producerTargetProperty.ProjectLayoutOptions;

            return GalreTo.Model.Design.TargetProjectLayoutOptions.Default;
        }

        public static GalreTo.Model.Design.TargetProjectLayoutOptions GetTargetProjectLayout(Producer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            // The producer itself is passed for the default lookup, so its own type's attribute
            // decides the fallback layout.
            return GetTargetProjectLayout(producer.GetConfigurationElement(), GetDefaultLayout(producer));
        }

        public static GalreTo.Model.Design.TargetProjectLayoutOptions GetTargetProjectLayout(SubProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return GetTargetProjectLayout(producer.Element, GetDefaultLayout(producer));
        }

        /// <summary>
        /// Returns the stored layout, or defaultLayout when the element is null or lacks the
        /// attribute.
        /// </summary>
        private static GalreTo.Model.Design.TargetProjectLayoutOptions GetTargetProjectLayout(XmlElement element, GalreTo.Model.Design.TargetProjectLayoutOptions defaultLayout)
        {
            if (element == null)
                return defaultLayout;

            return element.GetAttribute("targetProjectLayout", ModelerNamespace, defaultLayout);
        }

        public static void SetTargetProjectLayout(Producer producer, GalreTo.Model.Design.TargetProjectLayoutOptions targetProjectLayout)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            SetTargetProjectLayout(producer.GetConfigurationElement(), targetProjectLayout);
        }

        public static void SetTargetProjectLayout(SubProducer subProducer, GalreTo.Model.Design.TargetProjectLayoutOptions targetProjectLayout)
        {
            if (subProducer == null)
                throw new ArgumentNullException("subProducer");

            SetTargetProjectLayout(subProducer.Element, targetProjectLayout);
        }

        private static void SetTargetProjectLayout(XmlElement element, GalreTo.Model.Design.TargetProjectLayoutOptions targetProjectLayout)
        {
            if (element == null)
                return;

            // The enum is stored by name via ToString, the form the typed GetAttribute reads back.
            XmlUtilities.SetAttribute(element, "targetProjectLayout", ModelerNamespace, targetProjectLayout.ToString());
        }

        /// <summary>
        /// Both public overloads pass the package's FilePath to the private overload as the base
        /// for the relative path.
        /// </summary>
        public static void ConfigureAugmentedProducer(object augmented, SubProducer producer, XmlElement configurationElement)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            ConfigureAugmentedProducer(augmented, producer.Project.Package.FilePath, configurationElement);
        }

        public static void ConfigureAugmentedProducer(object augmented, Producer producer, XmlElement configurationElement)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            ConfigureAugmentedProducer(augmented, producer.Project.Package.FilePath, configurationElement);
        }

        /// <summary>
        /// Only acts on an AugmentedTypeDescriptor; any other selected object leaves the element
        /// untouched. An absolute TargetProject is stored relative to the given base path, and a
        /// missing layout value is stored as Default.
        /// </summary>
        private static void ConfigureAugmentedProducer(object augmented, string directoryPath, XmlElement configurationElement)
        {
            AugmentedTypeDescriptor desc = augmented as AugmentedTypeDescriptor;

            if (desc == null)
                return;

            string targetProject = ConvertUtilities.Nullify(desc.GetPropertyValue<string>("TargetProject"), true);

            if (targetProject != null)
                targetProject = IOUtilities.PathMakeRelative(directoryPath, targetProject);

            XmlUtilities.SetAttribute(configurationElement, "targetProject", ModelerNamespace, targetProject);

            GalreTo.Model.Design.TargetProjectLayoutOptions targetProjectLayout = desc.GetPropertyValue<GalreTo.Model.Design.TargetProjectLayoutOptions>("TargetProjectLayout", GalreTo.Model.Design.TargetProjectLayoutOptions.Default);
            XmlUtilities.SetAttribute(configurationElement, "targetProjectLayout", ModelerNamespace, targetProjectLayout.ToString());
        }

        /// <summary>
        /// Returns obj unchanged when it is null, or when its type lacks a TargetPropertyAttribute
        /// or that attribute has no name. Otherwise it returns a descriptor bound to obj. That
        /// descriptor carries the two extra properties, seeded from any values already stored on an
        /// IConfigurable element.
        /// </summary>
        public static object GetAugmentedProducer(object obj, Project project)
        {
            if (obj == null)
                return null;

            TargetPropertyAttribute producerTargetProperty = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(obj.GetType());

            if (producerTargetProperty != null && !String.IsNullOrEmpty(producerTargetProperty.Name))
            {
                GalreTo.Model.Design.TargetProjectLayoutOptions targetProjectLayout = producerTargetProperty.ProjectLayoutOptions;

                string targetProject;
                GalreTo.Model.Design.TargetProjectLayoutOptions layout;

                IConfigurable configurable = obj as IConfigurable;

                if (configurable != null)
                {
                    targetProject = configurable.Element.GetAttribute<string>("targetProject", ModelerNamespace);
                    // A missing layout attribute falls back to the layout declared by the
                    // TargetPropertyAttribute.
                    layout = configurable.Element.GetAttribute("targetProjectLayout", ModelerNamespace, targetProjectLayout);
                }
                else
                {
                    targetProject = null;
                    layout = targetProjectLayout;
                }

                // Relative stored paths become absolute against the package directory, e.g.
                // App\App.csproj under C:\Sol gives C:\Sol\App\App.csproj; rooted paths are kept,
                // and nothing is resolved without a project.
                if (targetProject != null && !Path.IsPathRooted(targetProject) && project != null)
                    targetProject = Path.GetFullPath(Path.Combine(project.Package.DirectoryPath, targetProject));

                // The attribute's Name must match a public property of the type; otherwise prop is
                // null and the following line throws.
                PropertyInfo prop = obj.GetType().GetProperty(producerTargetProperty.Name);
                String propName = AssemblyUtilities.GetDisplayName(prop, prop.Name);
                CategoryAttribute category = AssemblyUtilities.GetAttribute< CategoryAttribute>(prop);
                string strCategory;

                if (category != null)
                    strCategory = category.Category;
                else
                    strCategory = null;
                
                AugmentedTypeDescriptor baseType = new AugmentedTypeDescriptor(obj.GetType(), project);

                // The editor override and event subscription below apply to this component-bound
                // descriptor, not to baseType.
                AugmentedTypeDescriptor type = baseType.FromComponent(obj);
                
                ((AugmentedTypeDescriptor.AugmentedProperty)type.Properties[prop.Name]).SetEditor(typeof(System.Drawing.Design.UITypeEditor), new ProjectFolderBrowserEditor());
                
                // Static handler; it reacts only when the attribute-named property changes and
                // then rewrites TargetProject.
                type.PropertyChanged += OnComponentDescriptorPropertyChanged;

                // The new property is placed in the same category as the target property, and its
                // description quotes that property's display name.
                type.AddProperty(typeof(String), 
                    "TargetProject", 
                    targetProject, 
                    "Target Project", 
                    "Defines the Visual Studio target project to update when generating files. This is a file path to the project file, such as a .csproj, etc. and is determined by the " + propName + " property.",
                    strCategory,
                    true,
                    null,
                    true,
                    ModelLevel.Environment);

                // Layout property uses the attribute's layout as its default value and is edited
                // through EnumEditor.
                type.AddProperty(typeof(GalreTo.Model.Design.TargetProjectLayoutOptions),
                    "TargetProjectLayout",
                    layout,
                    "Target Project Layout", 
                    "Defines options when updating the Visual Studio target project.",
                    strCategory,
                    true,
                    targetProjectLayout,
                    false,
                    ModelLevel.Environment,
                    typeof(EnumEditor));

                return type;
            }

            return obj;
        }

        /// <summary>
        /// Converts the matched node's SilverlightProjectType name to the type of the descriptor's
        /// SilverlightTargetVersion property and assigns it; returns false, changing nothing, when
        /// that property does not exist.
        /// </summary>
        private static bool UpdateSilverlightTargetVersion(AugmentedTypeDescriptor type, VsHierarchyNode node)
        {
            PropertyDescriptor pd = type.Properties["SilverlightTargetVersion"];

            if (pd == null)
                return false;

            object value = ConvertUtilities.ChangeType(node.SilverlightProjectType.ToString(), pd.PropertyType);
            type.SetPropertyValue("SilverlightTargetVersion", value);

            return true;
        }

        private static void OnComponentDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast assumes the sender is an AugmentedTypeDescriptor, and the attribute lookup
            // below assumes the component type carries TargetPropertyAttribute, as it does for
            // every descriptor GetAugmentedProducer subscribes.
            AugmentedTypeDescriptor desc = (AugmentedTypeDescriptor)sender;

            TargetPropertyAttribute producerTargetProperty = AssemblyUtilities.GetAttribute<TargetPropertyAttribute>(desc.Component.GetType());

            if (e.PropertyName != producerTargetProperty.Name)
                return;

            // An empty or null value clears TargetProject in the else branch at the end.
            string value = desc.GetPropertyValue<string>(e.PropertyName);

            if (!String.IsNullOrEmpty(value))
            {
                // this value could point to a project in the solution or be an absolute path or be a relative path from the .cfx file.

                if (value.IndexOfAny(new char[] {Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar}) >= 0)
                {
                    // we have a path like our last saved value, absolute or relative 

                    if (!Path.IsPathRooted(value))
                    {
                        // The relative path is resolved against the component's project directory;
                        // without a project it stays relative for the comparison below.
                        Project project = TypeNameEditor.GetProject(desc.Component);

                        if (project != null)
                            value = Path.GetFullPath(Path.Combine(project.Package.DirectoryPath, value));
                    }

                    // Takes the first solution project, among those IsCodeFluent does not flag,
                    // whose directory equals or contains the path. Example: C:\Sol\App\bin matches
                    // a project in C:\Sol\App, and TargetProject becomes that node's Url. With no
                    // match, TargetProject keeps its previous value.
                    IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                    List<IVsHierarchy> hierarchies = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));

                    foreach (IVsHierarchy hierarchy in hierarchies)
                    {
                        VsHierarchyNode node = new VsHierarchyNode(hierarchy);

                        if (!node.IsCodeFluent && node.ProjectDir != null && IOUtilities.PathIsChildOrEqual(node.ProjectDir, value))
                        {
                            desc.SetPropertyValue("TargetProject", node.Url);
                            UpdateSilverlightTargetVersion(desc, node);

                            break;
                        }
                    }
                }
                else
                {
                    // we have a project name or we need to create it

                    IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                    List<IVsHierarchy> hierarchies = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));

                    foreach (IVsHierarchy hierarchy in hierarchies)
                    {
                        VsHierarchyNode node = new VsHierarchyNode(hierarchy);

                        // A value without separators is compared to project names ignoring case,
                        // so myapp matches MyApp; with no match TargetProject is left as it was.
                        if (!node.IsCodeFluent && String.Compare(node.Name, value, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            desc.SetPropertyValue("TargetProject", node.Url);
                            UpdateSilverlightTargetVersion(desc, node);

                            break;
                        }
                    }
                }
            }
            else
                desc.SetPropertyValue("TargetProject", null);
        }

        /// <summary>
        /// Shows the dialog while dirty-surface syncing is suppressed, and returns the form's
        /// Producer only when the user confirms with OK; cancelling returns null.
        /// </summary>
        public static Producer AddNewProducer(CfxProjectNode projectNode, Producer parentProducer)
        {
            if (projectNode == null)
                throw new ArgumentNullException("projectNode");

            Producer producer = null;

            projectNode.NoSyncDirtySurfaces(delegate
            {
                NewProducer form = new NewProducer(projectNode, projectNode.Package.Project, parentProducer);
                
                if (projectNode.ShowDialog(form) == DialogResult.OK)
                    producer = form.Producer;
            });

            return producer;
        }

        public static Producer AddNewProducer(CfxProjectNode projectNode, ModelerSurface surface)
        {
            if (projectNode == null)
                throw new ArgumentNullException("projectNode");

            if (surface == null)
                throw new ArgumentNullException("surface");

            Producer producer = null;

            projectNode.NoSyncDirtySurfaces(delegate
            {
                // The parent producer is the currently focused object when it is a Producer,
                // otherwise null; the surface's project is used instead of the package project.
                NewProducer form = new NewProducer(projectNode, surface.Project, FocusUtilities.SelectedObject as Producer);

                if (surface.ShowDialog(form) == DialogResult.OK)
                    producer = form.Producer;
            });

            return producer;
        }
    }
}
