/*
 * Provides the shared base for producers that generate user interface from the model. It stores
 * producer settings as attributes on the configuration element, offers filtered and sorted views
 * of namespaces, entities, methods, forms, views, fields and enumeration values, and resolves
 * renderer template runners. Template directories come from combining TemplatesPath with
 * CategoryPath and expanding each source directory into its Ascendency directories. That one
 * ordered list drives producer template initialization and its BeforeProduce and AfterProduce
 * hooks, as well as the fonts-and-colors and image-path overrides. Renderer runners are cached per
 * instance, while control ids live in a static map shared by every instance and reset at the end
 * of Produce. An optional resolution log file is opened on the first logged line and closed by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.UI;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.UI;
using GalreTo.Modeler;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Controls;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.CodeDom.UI.Web;
using GalreTo.Modeler.Design;
using GalreTo.Producers.ServiceModel;
using GalreTo.Producers.UI.Resources;
using System.Collections;

namespace GalreTo.Producers.UI
{
    /// <summary>
    /// Defines a base UI producer.
    /// </summary>
    public abstract class UIProducer : BaseProducer, IDisposable
    {
        /// <summary>
        /// The root category path.
        /// </summary>
        public static string RootCategoryPath = "UI";

        /// <summary>
        /// Cache of runners created by GetRendererTemplateRunner for this instance, keyed by
        /// source, category, renderer type and search modes. Only runners reporting IsValid are
        /// stored, so a lookup that failed once is attempted again, with a new runner, on every
        /// later identical call.
        /// </summary>
        private Dictionary<RendererCache, RendererTemplateRunner> _rendererProducers = new Dictionary<RendererCache, RendererTemplateRunner>();

        /// <summary>
        /// Gets the default category path.
        /// </summary>
        /// <value>The default category path.</value>
        protected abstract string DefaultCategoryPath
        {
            // Fallback for CategoryPath when the categoryPath attribute is missing or nullified;
            // through CategoryPath it also shapes GetRenderersRootPath and every template
            // directory walk in this class.
            get;
        }

        /// <summary>
        /// Gets the default type images path format.
        /// </summary>
        /// <value>The default type images path format.</value>
        protected virtual string DefaultTypeImagesPathFormat
        {
            get
            {
                // GenerateTypeImages formats {0} with each project type, and the text after the
                // colon is the format string handed to that type; the backslash puts the images in
                // an Images subfolder of the target directory.
                return "Images\\{0:ClrFullTypeName}.png";
            }
        }

        /// <summary>
        /// Gets the property name format.
        /// </summary>
        /// <value>The property name format.</value>
        protected virtual string DefaultPropertyNameFormat
        {
            get
            {
                // The named placeholders are not resolved in this class; GenerateTypeImages only
                // copies the text into SaveAsImageOptions.PropertyNameFormat.
                return "{Name} : {DisplayTypeName}";
            }
        }

        /// <summary>
        /// Defines the string format to use for base types images generation.
        /// </summary>
        [Description("Defines the string format to use for base types images generation. The {0} argument represents the current type.")]
        [DisplayName("Type Images Path Format")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue("Images\\{0:ClrFullTypeName}.png")]
        public virtual string TypeImagesPathFormat
        {
            get
            {
                // A missing attribute gives null, and Nullify(true) may also reduce the stored
                // text to null; in both cases the virtual DefaultTypeImagesPathFormat is returned
                // instead.
                string value = XmlUtilities.GetAttribute<string>(this.Element, "typeImagesPathFormat", null).Nullify(true);
                if (value == null)
                {
                    value = this.DefaultTypeImagesPathFormat;
                }
                return value;
            }
            set
            {
                // Stores the text as given; GetTypeImagesPathFormat can still replace it with a
                // value from a template directory.
                XmlUtilities.SetAttribute(this.Element, "typeImagesPathFormat", value.ToString());
            }
        }

        /// <summary>
        /// Defines the string format to use for dumping the renderer resolution log.
        /// </summary>
        [Description("Defines the string format to use for dumping the renderer resolution log. The {0} argument represents the current type.")]
        [DisplayName("Resolution Log Format")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue(null)]
        public virtual string ResolutionLogFormat
        {
            get
            {
                // There is no default: a null or empty result means AppendLineResolutionLog never
                // opens a log file.
                return XmlUtilities.GetAttribute<string>(this.Element, "resolutionLogFormat", null).Nullify(true);
            }
            set
            {
                // The format is used only when the log file is opened, so a change made while the
                // log is open has no effect until CloseResolutionLog runs.
                XmlUtilities.SetAttribute(this.Element, "resolutionLogFormat", value.ToString());
            }
        }

        /// <summary>
        /// Gets the default fonts and colors set name.
        /// </summary>
        /// <value>The default fonts and colors set name.</value>
        protected virtual string DefaultFontsAndColorsSetName
        {
            get
            {
                // Used only when the attribute is missing; GenerateTypeImages prefers a set named
                // by a template directory over the FontsAndColorsSetName property built on this
                // default.
                return @"Class Designer Style";
            }
        }

        /// <summary>
        /// Determines if tabs are rendered if there is only one defined.
        /// </summary>
        [Description("Determines if tabs are rendered if there is only one defined.")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue(false)]
        [DisplayName("Render Single Tab")]
        public virtual bool RenderSingleTab
        {
            get
            {
                // A missing attribute reads as false; in this class the value is read only to be
                // published by RaiseParameterValue in Produce.
                return XmlUtilities.GetAttribute(this.Element, "renderSingleTab", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "renderSingleTab", value.ToString());
            }
        }

        /// <summary>
        /// Defines the page size for grids.
        /// </summary>
        [Description("Defines the page size for grids.")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue(10)]
        [DisplayName("Page Size")]
        public virtual int PageSize
        {
            get
            {
                // A missing attribute reads as 10, matching the DefaultValue attribute; the setter
                // stores the number's text form.
                return XmlUtilities.GetAttribute(this.Element, "pageSize", 10);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "pageSize", value.ToString());
            }
        }

        /// <summary>
        /// Determines if columns are rendered if there is only one defined.
        /// </summary>
        [Description("Determines if columns are rendered if there is only one defined.")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue(false)]
        [DisplayName("Render Single Column")]
        public virtual bool RenderSingleColumn
        {
            get
            {
                // Same storage pattern as RenderSingleTab: false when absent, text form of the
                // bool when set.
                return XmlUtilities.GetAttribute(this.Element, "renderSingleColumn", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "renderSingleColumn", value.ToString());
            }
        }

        /// <summary>
        /// Defines the property name format to use. If nothing is specified, the current property name format will be used.
        /// </summary>
        [Description("Defines the property name format to use. If nothing is specified, the current property name format will be used.")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Source Production")]
        [DefaultValue("{Name} : {DisplayTypeName}")]
        [DisplayName("Property Name Format")]
        public virtual string PropertyNameFormat
        {
            get
            {
                // As with the other format getters, a missing or nullified attribute falls back to
                // a virtual default, here DefaultPropertyNameFormat.
                string value = XmlUtilities.GetAttribute<string>(this.Element, "propertyNameFormat", null).Nullify(true);
                if (value == null)
                {
                    value = this.DefaultPropertyNameFormat;
                }
                return value;
            }
            set
            {
                // Unlike TypeImagesPathFormat, the string is passed straight to SetAttribute
                // without ToString.
                XmlUtilities.SetAttribute(this.Element, "propertyNameFormat", value);
            }
        }

        /// <summary>
        /// Defines the 'fonts and colors' set name to use for base types images generation. If nothing is specified, the producer will use the current set.
        /// </summary>
        [Description("Defines the 'fonts and colors' set name to use for base types images generation. If nothing is specified, the producer will use the current set.")]
        [ModelLevel(ModelLevel.Library)]
        [Category("Source Production")]
        [Editor(typeof(FontsAndColorsSetEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(@"Class Designer Style")]
        [DisplayName("Fonts And Colors Set Name")]
        public virtual string FontsAndColorsSetName
        {
            get
            {
                // A missing or nullified attribute falls back to DefaultFontsAndColorsSetName;
                // GenerateTypeImages uses this only when no template directory names a set.
                string value = XmlUtilities.GetAttribute<string>(this.Element, "fontsAndColorsSetName", null).Nullify(true);
                if (value == null)
                {
                    value = this.DefaultFontsAndColorsSetName;
                }
                return value;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "fontsAndColorsSetName", value);
            }
        }

        /// <summary>
        /// Gets or sets the tree view render options.
        /// </summary>
        /// <value>The tree view render options.</value>
        [CLSCompliant(false)]
        [Browsable(false)]
        public virtual ModelTreeViewRenderOptions TreeViewRenderOptions
        {
            get
            {
                // Read as a ModelTreeViewRenderOptions value with Default as fallback; the setter
                // stores value.ToString(), the enum's name form, for this getter to read back.
                return XmlUtilities.GetAttribute<ModelTreeViewRenderOptions>(this.Element, "treeViewRenderOptions", ModelTreeViewRenderOptions.Default);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "treeViewRenderOptions", value.ToString());
            }
        }

        /// <summary>
        /// Defines a comma separated list of source directories. A source directory must contain templates that this producer can handle.
        /// </summary>
        [Description("Defines a comma separated list of source directories. A source directory must contain templates that this producer can handle.")]
        [DisplayName("Template Source Directories")]
        [ModelLevel(ModelLevel.Process)]
        [FolderNameEditorAttribute(Options = FolderNameEditorOptions.CreateNew | FolderNameEditorOptions.EditBox | FolderNameEditorOptions.ShowFullPath)]
        [Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Configuration")]
        [DefaultValue(null)]
        public virtual string EditorSourceDirectories
        {
            get
            {
                // The comma separated text is not split in this class; the element holding it is
                // passed to CodeDomWebBaseProducer.GetFullSourceDirectories when template
                // directories are listed.
                return XmlUtilities.GetAttribute<string>(this.Element, "sourceDirectories", null).Nullify(true);
            }
            set
            {
                // Normalized with Nullify before storing, unlike most setters in this class, so
                // the attribute holds the same value the getter would return.
                XmlUtilities.SetAttribute(this.Element, "sourceDirectories", ConvertUtilities.Nullify(value, true));
            }
        }

        /// <summary>
        /// Defines a string to append to all generated control ids.
        /// </summary>
        [Description("Defines a string to append to all generated control ids.")]
        [DisplayName("Id Prefix")]
        [ModelLevel(ModelLevel.Process)]
        [Category("Configuration")]
        [DefaultValue(null)]
        public virtual string IdPrefix
        {
            get
            {
                // Not nullified, so stored text is returned as is; GetId concatenates it in front
                // of every id, and a null value adds nothing to that concatenation.
                return XmlUtilities.GetAttribute<string>(this.Element, "idPrefix", null);                
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "idPrefix", value);
            }
        }

        /// <summary>
        /// Gets the renderers root path.
        /// </summary>
        /// <returns>The renderers root path.</returns>
        public virtual string GetRenderersRootPath()
        {
            // Plain concatenation onto the resolved CategoryPath, so a category path of Web gives
            // Web_Renderers.
            return this.CategoryPath + "_Renderers";
        }

        /// <summary>
        /// Defines the base directory that contains templates and renderers for this producer.
        /// </summary>
        [Description("Defines the base directory that contains templates and renderers for this producer.")]
        [ModelLevel(ModelLevel.Library)]
        [Category("Configuration")]
        [DefaultValue(null)]
        [DisplayName("Template Category")]
        [Editor(typeof(CategoryPathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string CategoryPath
        {
            get
            {
                // Falls back to the abstract DefaultCategoryPath; if that also gives null,
                // InitializeUITemplateProducers, RunUITemplateProducers, GetFontsAndColorsSetName
                // and GetTypeImagesPathFormat all skip the template directories.
                string value = XmlUtilities.GetAttribute<string>(this.Element, "categoryPath", null).Nullify(true);
                if (value == null)
                {
                    value = this.DefaultCategoryPath;
                }
                return value;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "categoryPath", value);
            }
        }

        /// <summary>
        /// Defines the root directory that contains templates sub directories. If left empty, the standard templates directory will be used.
        /// </summary>
        [Description("Defines the root directory that contains templates sub directories. If left empty, the standard templates directory will be used.")]
        [DisplayName("Templates Directory Path")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevel(ModelLevel.Library)]
        [Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(null)]
        [Category("Configuration")]
        public virtual string EditorTemplatesPath
        {
            get
            {
                // Raw attribute only; TemplatesPath adds the project fallback on top of it.
                return XmlUtilities.GetAttribute<string>(this.Element, "templatesPath", null).Nullify(true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "templatesPath", value);
            }
        }

        /// <summary>
        /// Gets or sets the root directory used to load templates. Can be set to null to use project default.
        /// </summary>
        /// <value>The templates path.</value>
        [Browsable(false)]
        public virtual string TemplatesPath
        {
            get
            {
                // An explicit templatesPath attribute wins; otherwise
                // Project.CodeFluentTemplatesPath is used, and if that is null too
                // GetFullSourceDirectories yields no directories at all.
                string dir = this.EditorTemplatesPath;
                if (dir == null)
                {
                    dir = Project.CodeFluentTemplatesPath;
                }
                return dir;
            }
            set
            {
                // Writes through to the attribute, so assigning null restores the project default
                // on the next read.
                this.EditorTemplatesPath = value;
            }
        }

        /// <summary>
        /// Service producer for this project, looked up on first use by ServiceModelProducer and
        /// then kept.
        /// </summary>
        private ServiceProducer _serviceModelProducer;

        /// <summary>
        /// Gets the service producer.
        /// </summary>
        /// <value>The service producer.</value>
        [Browsable(false)]
        public ServiceProducer ServiceModelProducer
        {
            get
            {
                // A null lookup result is not remembered, so the search repeats on every access
                // until a service producer is found.
                if (_serviceModelProducer == null)
                {
                    _serviceModelProducer = ServiceProducer.GetServiceProducer(this.Project);
                    // A service producer is refused unless its JsonOptions contain the whole
                    // EnableJson flag; the mask comparison fails if any bit of that flag is
                    // missing.
                    if (_serviceModelProducer != null && (_serviceModelProducer.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
                        throw new CodeFluentUIProducerException(SR.GetString("binaryServiceUnsupported"));
                }
                return _serviceModelProducer;
            }
        }

        /// <summary>
        /// Gets the visible entity forms.
        /// </summary>
        /// <value>The visible entity forms.</value>
        public virtual IEnumerable<Form> VisibleEntityForms
        {
            get
            {
                // Nothing runs until the caller iterates; VisibleNamespaces then builds its sorted
                // list once for this enumeration and forms are yielded one at a time.
                foreach (VisibleNamespace ns in this.VisibleNamespaces)
                {
                    foreach (Entity e in ns.Entities)
                    {
                        if (e.UIEnabled)
                        {
                            // The entity's own forms come first, then forms reached through its
                            // views; a form is yielded only if the entity, the form and, for view
                            // forms, the view are all UIEnabled.
                            foreach (Form f in e.Forms)
                            {
                                if (f.UIEnabled)
                                {
                                    yield return f;
                                }                                
                            }

                            // A disabled view hides every form below it, even forms that are
                            // themselves UIEnabled.
                            foreach (View v in e.Views)
                            {
                                if (v.UIEnabled)
                                {
                                    foreach (Form f in v.Forms)
                                    {
                                        if (f.UIEnabled)
                                        {
                                            yield return f;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the visible method forms.
        /// </summary>
        /// <value>The visible method forms.</value>
        public virtual IEnumerable<Form> VisibleMethodForms
        {
            get
            {
                // Same walk as VisibleEntityForms but through methods instead of forms and views;
                // a disabled entity or method hides every form below it.
                foreach (VisibleNamespace ns in this.VisibleNamespaces)
                {
                    foreach (Entity e in ns.Entities)
                    {
                        if (e.UIEnabled)
                        {
                            foreach (Method m in e.Methods)
                            {
                                if (m.UIEnabled)
                                {
                                    foreach (Form f in m.Forms)
                                    {
                                        if (f.UIEnabled)
                                        {
                                            yield return f;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the visible forms method with parameters.
        /// </summary>
        /// <value>The visible forms method with parameters.</value>
        public virtual IEnumerable<Form> VisibleMethodFormsWithParameters
        {
            get
            {
                foreach (VisibleNamespace ns in this.VisibleNamespaces)
                {
                    foreach (Entity e in ns.Entities)
                    {
                        if (e.UIEnabled)
                        {
                            foreach (Method m in e.Methods)
                            {
                                // The only difference from VisibleMethodForms: methods with an
                                // empty Parameters collection are skipped, so their forms never
                                // appear here.
                                if (m.UIEnabled && m.Parameters.Count != 0)
                                {
                                    foreach (Form f in m.Forms)
                                    {
                                        if (f.UIEnabled)
                                        {
                                            yield return f;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the visible entities.
        /// </summary>
        /// <value>The visible entities.</value>
        public virtual IEnumerable<Entity> VisibleEntities
        {
            get
            {
                // Namespace order comes from the VisibleNamespaces sort; entity order within a
                // namespace is the order of ns.Entities.
                foreach (VisibleNamespace ns in this.VisibleNamespaces)
                {
                    foreach (Entity e in ns.Entities)
                    {
                        if (e.UIEnabled)
                        {
                            yield return e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the service enabled entities.
        /// </summary>
        /// <value>The service enabled entities.</value>
        public virtual IEnumerable<Entity> ServiceEnabledEntities
        {
            get
            {
                foreach (VisibleNamespace ns in this.VisibleNamespaces)
                {
                    foreach (Entity e in ns.Entities)
                    {
                        // Selection uses ServiceProducer.PublishService, not UIEnabled, so an
                        // entity hidden from the UI can still be listed here.
                        if (ServiceProducer.PublishService(e))
                        {
                            // The service producer is demanded only once enumeration reaches the
                            // first published entity, so a project that publishes none never needs
                            // one; the ServiceModelProducer getter may itself throw for a producer
                            // without JSON.
                            if (this.ServiceModelProducer == null)
                            {
                                throw new CodeFluentUIProducerException(SR.GetString("serviceModelProducerRequired"));
                            }
                            yield return e;
                        }
                    }
                }
            }
        }
                
        /// <summary>
        /// Gets the visible namespaces.
        /// </summary>
        /// <value>The visible namespaces.</value>
        public virtual IList<VisibleNamespace> VisibleNamespaces
        {
            get
            {
                // A new list is built on every access, wrapping each project namespace, so callers
                // that iterate it repeatedly repeat that work each time.
                List<VisibleNamespace> list = new List<VisibleNamespace>();
                foreach (Namespace ns in this.Project.AllNamespaces)
                {
                    VisibleNamespace namespc = new VisibleNamespace(ns);
                    // Namespaces whose VisibleNamespace wrapper exposes no entities are dropped,
                    // so they produce no UI.
                    if (namespc.Entities.Count > 0)
                    {
                        list.Add(namespc);
                    }
                }
                // Ordering uses VisibleNamespace's own comparison.
                list.Sort();
                return list;
            }
        }
                
        /// <summary>
        /// Gets the related entities.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The related entities.</returns>
        public virtual IList<Entity> GetRelatedEntities(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // DistinctDictionary collapses duplicates, so an entity reached through several
            // relations, including the given entity when it sits on either side of a relation, is
            // listed once.
            DistinctDictionary<Entity> entities = new DistinctDictionary<Entity>();

            foreach (Relation r in entity.Relations)
            {
                entities.Add(r.Entity);
                entities.Add(r.RelatedEntity);
            }

            // The distinct set is copied into a list and sorted so the result does not depend on
            // the order of entity.Relations.
            List<Entity> entityList = new List<Entity>(entities);
            entityList.Sort();

            return entityList;
        }

        /// <summary>
        /// Gets the visible methods.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The visible methods.</returns>
        public virtual IList<VisibleMethod> GetVisibleMethods(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            List<VisibleMethod> visibleMethods = new List<VisibleMethod>();

            foreach (Method method in entity.Methods)
            {
                // Seven MethodType values are excluded before the UIEnabled test, whatever their
                // UI setting: ExternalMethodReference, Extension, Io, MethodReference,
                // ServiceReferenceIoMethod, ServiceReferenceMethod and TableValuedFunction.
                if (method.MethodType == MethodType.ExternalMethodReference ||
                    method.MethodType == MethodType.Extension ||
                    method.MethodType == MethodType.Io ||
                    method.MethodType == MethodType.MethodReference ||
                    method.MethodType == MethodType.ServiceReferenceIoMethod ||
                    method.MethodType == MethodType.ServiceReferenceMethod ||
                    method.MethodType == MethodType.TableValuedFunction)
                {
                    continue;
                }

                if (method.UIEnabled)
                {
                    visibleMethods.Add(new VisibleMethod(method));
                }
            }

            // Sorting uses VisibleMethod's own comparison, so callers do not see declaration
            // order.
            visibleMethods.Sort();

            return visibleMethods;
        }

        /// <summary>
        /// Gets the visible forms.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The visible forms.</returns>
        public virtual IList<VisibleForm> GetVisibleForms(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            List<VisibleForm> forms = new List<VisibleForm>();
            // Only the entity's own forms; forms under views or methods are reached through
            // VisibleEntityForms, VisibleMethodForms or the Method overload.
            foreach (Form form in entity.Forms)
            {
                if (form.UIEnabled)
                {
                    forms.Add(new VisibleForm(form));
                }
            }

            forms.Sort();

            return forms;
        }

        /// <summary>
        /// Gets the visible forms.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>The visible forms.</returns>
        public virtual IList<VisibleForm> GetVisibleForms(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            List<VisibleForm> forms = new List<VisibleForm>();
            // Same UIEnabled filter and sort as the Entity overload, applied to the method's
            // forms.
            foreach (Form form in method.Forms)
            {
                if (form.UIEnabled)
                {
                    forms.Add(new VisibleForm(form));
                }
            }

            forms.Sort();

            return forms;
        }

        /// <summary>
        /// Gets the visible views.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The visible views.</returns>
        public virtual IList<VisibleView> GetVisibleViews(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            List<VisibleView> visibleViews = new List<VisibleView>();

            // Views are wrapped only when UIEnabled and then sorted by VisibleView's comparison.
            foreach (View view in entity.Views)
            {
                if (view.UIEnabled)
                {
                    visibleViews.Add(new VisibleView(view));
                }
            }

            visibleViews.Sort();

            return visibleViews;
        }

        /// <summary>
        /// Gets the enumeration values.
        /// </summary>
        /// <param name="enumTypeName">Name of the enum type.</param>
        /// <returns>The enumeration values.</returns>
        public IList<VisibleEnumerationValue> GetEnumerationValues(string enumTypeName)
        {
            if (enumTypeName == null)
            {
                throw new ArgumentNullException("enumTypeName");
            }

            // A CLR type takes priority: if AssemblyUtilities.GetType finds a type for the name,
            // its values come from reflection even when a project enumeration has the same name.
            Type realEnum = AssemblyUtilities.GetType(enumTypeName, false);
            if (realEnum != null)
            {
                // A found type that is not an enum makes the Type overload throw
                // ArgumentException, not the project exception below.
                return this.GetEnumerationValues(realEnum);
            }

            // Otherwise the project's Enumerations collection is searched by the same name; a name
            // matching neither source ends in CodeFluentUIProducerException.
            Enumeration e = this.Project.Enumerations[enumTypeName];
            if (e != null)
            {
                return this.GetEnumerationValues(e);
            }

            throw new CodeFluentUIProducerException(SR.GetString("typeNotAProjectEnum", enumTypeName));
        }

        /// <summary>
        /// Gets the enumeration values.
        /// </summary>
        /// <param name="enumType">Type of the enum.</param>
        /// <returns>The enumeration values.</returns>
        public virtual IList<VisibleEnumerationValue> GetEnumerationValues(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            // Guards the reflection path, including a non-enum type found by name in the string
            // overload.
            if (!enumType.IsEnum)
            {
                throw new ArgumentException(SR.GetString("typeNotAnEnum", enumType.FullName), "enumType");
            }

            List<VisibleEnumerationValue> values = new List<VisibleEnumerationValue>();

            // Enum.GetNames and Enum.GetValues list members in the same order, so names[i] and
            // realValues.GetValue(i) describe the same member; the loop index i is passed as the
            // fourth argument.
            string[] names = Enum.GetNames(enumType);
            Array realValues = Enum.GetValues(enumType);

            for (int i = 0; i < names.Length; i++)
            {
                values.Add(new VisibleEnumerationValue(enumType, names[i], realValues.GetValue(i), i));
            }

            // The index was captured before sorting, so each value keeps the position it had in
            // the reflection order.
            values.Sort();

            return values;
        }

        /// <summary>
        /// Gets the enumeration values.
        /// </summary>
        /// <param name="enumeration">The enumeration.</param>
        /// <returns>The enumeration values.</returns>
        public virtual IList<VisibleEnumerationValue> GetEnumerationValues(Enumeration enumeration)
        {
            if (enumeration == null)
            {
                throw new ArgumentNullException("enumeration");
            }

            List<VisibleEnumerationValue> values = new List<VisibleEnumerationValue>();

            // Unlike the Type overload, project enumeration values are filtered by UIEnabled,
            // while a CLR enum has all its members listed.
            foreach (EnumerationValue v in enumeration.Values)
            {
                if (v.UIEnabled)
                {
                    values.Add(new VisibleEnumerationValue(v));
                }
            }

            values.Sort();

            return values;
        }

        /// <summary>
        /// Gets the visible fields.
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>The visible fields.</returns>
        public virtual IList<VisibleField> GetVisibleFields(Form form, FormMode mode)
        {
            List<VisibleField> fields = new List<VisibleField>();
            // A null form gives an empty list instead of an exception, unlike the other Get
            // methods in this class.
            if (form != null)
            {
                // Fields keep layout order, tab by tab and column by column, and are not sorted; a
                // disabled tab or column hides all its fields, and IsVisible decides each
                // remaining field for the given mode.
                foreach (Tab tab in form.Tabs)
                {
                    if (tab.UIEnabled)
                    {
                        foreach (Column column in tab.Columns)
                        {
                            if (column.UIEnabled)
                            {
                                foreach (Field f in column.Fields)
                                {
                                    if (this.IsVisible(f, mode))
                                    {
                                        fields.Add(new VisibleField(f));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Creates a new renderer template runner.
        /// </summary>
        /// <returns>The new template runner.</returns>
        protected virtual RendererTemplateRunner NewRendererTemplateRunner(object source, string category, RendererType type, RendererTemplateSearchModes searchModes)
        {
            // Overridable factory so a subclass can supply its own runner type;
            // GetRendererTemplateRunner calls it only on a cache miss.
            return new RendererTemplateRunner(this, source, category, type, searchModes);
        }

        /// <summary>
        /// Gets the renderer template runner.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="category">The category.</param>
        /// <returns>The new template runner.</returns>
        public RendererTemplateRunner GetRendererTemplateRunner(object source, string category)
        {
            // Shortest overload: no search modes and the Control renderer type.
            return this.GetRendererTemplateRunner(source, category, RendererType.Control);
        }

        /// <summary>
        /// Gets the renderer template runner.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="category">The category.</param>
        /// <param name="type">The type.</param>
        /// <returns>The new template runner.</returns>
        public RendererTemplateRunner GetRendererTemplateRunner(object source, string category, RendererType type)
        {
            // Fills in RendererTemplateSearchModes.None and delegates to the full overload.
            return this.GetRendererTemplateRunner(source, category, RendererTemplateSearchModes.None, type);
        }

        /// <summary>
        /// Gets the renderer template runner.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="category">The category.</param>
        /// <param name="searchModes">The search modes.</param>
        /// <returns>The new template runner.</returns>
        public RendererTemplateRunner GetRendererTemplateRunner(object source, string category, RendererTemplateSearchModes searchModes)
        {
            // Fills in RendererType.Control and delegates to the full overload.
            return this.GetRendererTemplateRunner(source, category, searchModes, RendererType.Control);
        }

        /// <summary>
        /// Gets the renderer template runner.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="category">The category.</param>
        /// <param name="searchModes">The search modes.</param>
        /// <param name="type">The type.</param>
        /// <returns>The new template runner.</returns>
        public RendererTemplateRunner GetRendererTemplateRunner(object source, string category, RendererTemplateSearchModes searchModes, RendererType type)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }


            // When the resolution log is enabled, each request is logged at indent 0 and its
            // outcome at indent 1.
            this.AppendLineResolutionLog(0, "GetRendererTemplateRunner Source:'" + Node.Trace(source) + "' (" + source.GetType().Name + ") Category:" + category + " RendererType:" + type + " SearchModes:" + searchModes);

            // A new key object is built for every lookup; RendererCache compares by value, so it
            // finds a stored entry with equal fields.
            RendererCache cacheKey = new RendererCache();

            cacheKey.Source = source;
            cacheKey.Category = category;
            cacheKey.RendererType = type;
            cacheKey.SearchModes = searchModes;

            RendererTemplateRunner producer;

            // On a miss a runner is created through the factory and kept only if it proves valid.
            if (!_rendererProducers.TryGetValue(cacheKey, out producer))
            {
                producer = this.NewRendererTemplateRunner(source, category, type, searchModes);

                // An invalid runner is discarded and null is returned, so callers must handle a
                // missing renderer; nothing is cached for the failure.
                if (!producer.IsValid)
                {
                    this.AppendLineResolutionLog(1, "GetRendererTemplateRunner -> not found");
                    return null;
                }
                // future lookup may reuse the same template 

                this.AppendLineResolutionLog(1, "GetRendererTemplateRunner AddedNew. Source:'" + Node.Trace(source) + "' (" + source.GetType().Name + ") Category:" + category + " RendererType:" + type + " SearchModes:" + searchModes + " -> " + producer.TemplateFilePath);

                // Add cannot find a duplicate here, because TryGetValue has just failed for an
                // equal key in this same dictionary.
                _rendererProducers.Add(cacheKey, producer);
            }
            else
            {
                // A hit logs the template path of the runner already built.
                this.AppendLineResolutionLog(1, "GetRendererTemplateRunner GotFromCache. -> " + producer.TemplateFilePath);
            }
            return producer;
        }

        /// <summary>
        /// Gets the full source directories.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The full source directories.</returns>
        public IEnumerable<string> GetFullSourceDirectories(string category)
        {
            // Forward order: each source directory preceded by its Ascendency directories.
            return this.GetFullSourceDirectories(category, false);
        }

        /// <summary>
        /// Gets the full source directories.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="reverse">Inversed order.</param>
        /// <returns>The full source directories.</returns>
        public virtual IEnumerable<string> GetFullSourceDirectories(string category, bool reverse)
        {
            // Because this method is an iterator, the null check and the rest of the body run only
            // when enumeration begins, not at the call.
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }
            // Reverse order is produced by collecting the whole forward sequence into a list and
            // reversing it, so the full directory walk runs before the first item is returned.
            if (reverse)
            {
                var dirs = new List<string>(this.GetFullSourceDirectories(category, false));
                dirs.Reverse();

                foreach (string dir in dirs)
                {
                    yield return dir;
                }
            }
            else
            {
                // No templates root means no directories are yielded.
                if (this.TemplatesPath == null)
                {
                    yield break;
                }

                // For a templates root T and category Web this gives T\Web, the base category
                // directory handed to the web producer's directory resolver.
                string templateCategoryPath = System.IO.Path.Combine(this.TemplatesPath, category);

                string[] sourceDirs = CodeDomWebBaseProducer.GetFullSourceDirectories(this.Project, this.Element, true, templateCategoryPath);

                // Duplicates are detected ignoring case, so differently cased spellings of one
                // source directory are expanded once.
                DistinctDictionary<string> alreadySent = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

                foreach (string sourceDir in sourceDirs)
                {
                    if (alreadySent.Contains(sourceDir))
                    {
                        continue;
                    }
                    alreadySent.Add(sourceDir);

                    // Each source directory is preceded by its Ascendency directories; only source
                    // directories are deduplicated, so an Ascendency directory shared by two
                    // source directories is yielded for each of them.
                    TemplateDirectory dir = TemplateDirectory.GetFromCache(sourceDir);

                    foreach (TemplateDirectory ascendencyDir in dir.Ascendency)
                    {
                        yield return ascendencyDir.DirectoryPath;
                    }

                    // The directory itself comes after its Ascendency, which makes it the later
                    // and therefore overriding entry in the last-wins scans below.
                    yield return dir.DirectoryPath;
                }
            }
        }

        /// <summary>
        /// Gets the fonts and colors set name.
        /// </summary>
        /// <returns>The fonts and colors set name.</returns>
        public virtual string GetFontsAndColorsSetName()
        {
            string fontsAndColorsSetName = null;

            // Scans every directory in forward order and keeps the last non-null set name; null
            // means no directory names one, and GenerateTypeImages then falls back to the
            // FontsAndColorsSetName property.
            if (this.CategoryPath != null)
            {
                foreach (string dirPath in this.GetFullSourceDirectories(this.CategoryPath))
                {
                    TemplateDirectory dir = TemplateDirectory.GetFromCache(dirPath);

                    if (dir.FontsAndColorsSetName != null)
                    {
                        fontsAndColorsSetName = dir.FontsAndColorsSetName;
                    }
                }
            }
            return fontsAndColorsSetName;
        }

        /// <summary>
        /// Gets the type images path format.
        /// </summary>
        /// <returns>The type images path format.</returns>
        public virtual string GetTypeImagesPathFormat()
        {
            // Starts from the property value, attribute or default, and lets template directories
            // override it, the last one in forward order winning.
            string typeImagesPathFormat = this.TypeImagesPathFormat;

            if (this.CategoryPath != null)
            {
                foreach (string dirPath in this.GetFullSourceDirectories(this.CategoryPath))
                {
                    TemplateDirectory dir = TemplateDirectory.GetFromCache(dirPath);

                    if (dir.TypeImagesPathFormat != null)
                    {
                        typeImagesPathFormat = dir.TypeImagesPathFormat;
                    }
                }
            }
            return typeImagesPathFormat;
        }

        /// <summary>
        /// Open resolution log, or null when logging is off or the log has been closed.
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        /// Closes the resolution log.
        /// </summary>
        public virtual void CloseResolutionLog()
        {
            // Clearing the field after disposal makes a second call do nothing and lets
            // AppendLineResolutionLog open a new file later.
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
        }

        /// <summary>
        /// Appends a line to the resolution log.
        /// </summary>
        /// <param name="indent">The indentation.</param>
        /// <param name="value">The value.</param>
        public virtual void AppendLineResolutionLog(int indent, string value)
        {
            string format = this.ResolutionLogFormat;
            // The file is opened on the first line written while a non-empty format is set and no
            // writer is open.
            if (_writer == null && !string.IsNullOrEmpty(format))
            {
                // The format receives the project's default namespace as {0} and this producer as
                // {1}, and the result is combined with the package directory; a format of {0}.log
                // with namespace Sample gives Sample.log there.
                string filePath = Path.Combine(this.Project.Package.DirectoryPath, string.Format(format, this.Project.DefaultNamespace, this));

                // The directory is created first so the StreamWriter constructor is not handed a
                // path whose folder does not exist.
                BaseProducer.CreateFileDirectory(filePath, this);

                // A StreamWriter built from a path overwrites an existing file, so reopening after
                // CloseResolutionLog starts the log afresh.
                _writer = new StreamWriter(filePath);
                _writer.WriteLine("*** Resolution Log Start. Date: " + DateTime.Now);
            }

            if (_writer != null)
            {
                // indent counts spaces, so indent 1 prefixes one space; a negative value makes the
                // string constructor throw ArgumentOutOfRangeException.
                string ident = new string(' ', indent);

                _writer.WriteLine(ident + value);
                // Flushing every line keeps the file current even if production stops with an
                // exception before the log is closed.
                _writer.Flush();
            }
        }

        /// <summary>
        /// Generates the type images.
        /// </summary>
        public virtual void GenerateTypeImages()
        {
            string typeImagesPathFormat = this.GetTypeImagesPathFormat();
            // The format keeps its {0} placeholder; it is only made relative to
            // FullTargetDirectory so each type's image lands under the target directory.
            string filePathFormat = System.IO.Path.Combine(this.FullTargetDirectory, typeImagesPathFormat);

            // Creates the folder part of the image path before any image is saved, the Images
            // folder for the default format.
            CreateDirectory(System.IO.Path.Combine(this.FullTargetDirectory, System.IO.Path.GetDirectoryName(filePathFormat)), this);
            SaveAsImageOptions options = new SaveAsImageOptions();
            options.PropertyNameFormat = this.PropertyNameFormat;
            options.TreeViewRenderOptions = this.TreeViewRenderOptions;
            string fontsAndColorsSetName = this.GetFontsAndColorsSetName();
            // A set name from the template directories takes precedence over the
            // FontsAndColorsSetName property.
            if (fontsAndColorsSetName != null)
            {
                options.FontsAndColorsSetName = fontsAndColorsSetName;
            }
            else
            {
                options.FontsAndColorsSetName = this.FontsAndColorsSetName;
            }
            // All project types are passed to SaveAsImage at once together with the unformatted
            // path format.
            ModelerSurface.SaveAsImage(this.Project.Types, filePathFormat, options);

            foreach (BaseType type in this.Project.Types)
            {
                // Set types are left out of the generated files list; each remaining type's file
                // name comes from formatting filePathFormat with the type itself.
                if (type is Set)
                {
                    continue;
                }
                this.AddToGeneratedFiles(string.Format(filePathFormat, type));
            }
        }

        /// <summary>
        /// Initializes the producer.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="producer">The producer.</param>
        public override void Initialize(Project project, Producer producer)
        {
            // base.Initialize runs first so Project and Element are in place before the template
            // directories are read from them.
            base.Initialize(project, producer);

            InitializeUITemplateProducers();
        }

        /// <summary>
        /// Initializes the UI template producers.
        /// </summary>
        protected virtual void InitializeUITemplateProducers()
        {
            // Without a category path there are no template directories whose producer templates
            // could be initialized.
            if (this.CategoryPath == null)
                return;
            // ascendency

            foreach (string dirPath in this.GetFullSourceDirectories(this.CategoryPath))
            {
                // Each directory's producer template, when present, is initialized with this
                // producer and its directory, in GetFullSourceDirectories order.
                TemplateDirectory dir = TemplateDirectory.GetFromCache(dirPath);

                if (dir.ProducerTemplate != null)
                {
                    dir.ProducerTemplate.Initialize(this, dir);
                }
            }
        }

        /// <summary>
        /// Runs the template producers action.
        /// </summary>
        /// <param name="action">The action.</param>
        protected void RunUITemplateProducers(Action<IUIProducerTemplate> action)
        {
            if (action == null)
            {
                // A null action, like a missing category path below, makes this method a no-op.
                return;
            }
            if (this.CategoryPath == null)
            {
                return;
            }
            // ascendency

            foreach (string dirPath in this.GetFullSourceDirectories(this.CategoryPath))
            {
                // Walks the same directories in the same order as InitializeUITemplateProducers
                // and skips directories without a producer template.
                TemplateDirectory dir = TemplateDirectory.GetFromCache(dirPath);

                if (dir.ProducerTemplate != null)
                {
                    action(dir.ProducerTemplate);
                }
            }
        }

        /// <summary>
        /// Produces the UI using the producer.
        /// </summary>
        public override void Produce()
        {
            // Template BeforeProduce hooks run before the base production step, in directory
            // order.
            this.RunUITemplateProducers(t => t.BeforeProduce());

            base.Produce();

            // Resolved values, defaults included, are published under fixed names after the base
            // production step.
            this.RaiseParameterValue("FontsAndColorsSetName", this.FontsAndColorsSetName);
            this.RaiseParameterValue("PropertyNameFormat", this.PropertyNameFormat);
            this.RaiseParameterValue("ResolutionLogFormat", this.ResolutionLogFormat);
            this.RaiseParameterValue("RenderSingleColumn", this.RenderSingleColumn);
            this.RaiseParameterValue("RenderSingleTab", this.RenderSingleTab);
            this.RaiseParameterValue("SourceDirectories", this.EditorSourceDirectories);
            this.RaiseParameterValue("TreeViewRenderOptions", this.TreeViewRenderOptions);
            this.RaiseParameterValue("TypeImagesPathFormat", this.TypeImagesPathFormat);
            this.RaiseParameterValue("CategoryPath", this.CategoryPath);

            // The static id map and counter are reset so the next run numbers objects from 0
            // again; both are static, so this also resets ids handed out through every other
            // UIProducer instance.
            _ids.Clear();
            _uid = 0;
        }

        /// <summary>
        /// Afters the produce.
        /// </summary>
        protected void AfterProduce()
        {
            // Runs the AfterProduce hook of each directory's producer template in the same order
            // as BeforeProduce; Produce itself does not call this method.
            this.RunUITemplateProducers(t => t.AfterProduce());
        }

        /// <summary>
        /// Gets the mode character.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns>The mode character.</returns>
        protected virtual string GetModePrefix(FormMode mode)
        {
            // Any mode other than the three listed maps to r, the same letter as ReadOnly, so ids
            // for such modes share the ReadOnly prefix.
            switch (mode)
            {
                case FormMode.ReadOnly:
                    return "r";
                case FormMode.Edit:
                    return "e";
                case FormMode.Insert:
                    return "i";
                default:
                    return "r";
            }
        }

        /// <summary>
        /// Equality for the id map: strings compare by value and every other object by identity, so
        /// two distinct but Equal model objects get separate ids while equal strings share one.
        /// </summary>
        private class MyReferenceComparer : IEqualityComparer<object>
        {
            /// <summary>
            /// Single shared instance; the private constructor leaves Current as the only way to
            /// get one.
            /// </summary>
            private static readonly MyReferenceComparer _current = new MyReferenceComparer();

            private MyReferenceComparer()
            {
            }

            public static MyReferenceComparer Current
            {
                get
                {
                    return _current;
                }
            }

            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                string xs = x as string;
                if (xs != null)
                {
                    // Equals on a string is false for a non-string y, so a string key never
                    // matches an object of another type.
                    return xs.Equals(y);
                }
                return object.ReferenceEquals(x, y);
            }

            /// <summary>
            /// Hashes follow the same split as Equals, so equal keys always hash alike.
            /// </summary>
            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                string objs = obj as string;
                if (objs != null)
                {
                    return objs.GetHashCode();
                }
                // RuntimeHelpers.GetHashCode ignores any GetHashCode override, which keeps the
                // hash consistent with the identity comparison above.
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Static, so ids are shared across all UIProducer instances and threads; GetId reads and
        /// writes it under the SyncObject lock.
        /// </summary>
        private static Dictionary<object, int> _ids = new Dictionary<object, int>(MyReferenceComparer.Current);
        
        internal static object SyncObject
        {
            get
            {
                // The lock object is created lazily; CompareExchange stores it only while the
                // field is still null, so racing threads all return the one object that won.
                if (_syncObject == null)
                {
                    object syncObj = new object();
                    Interlocked.CompareExchange(ref _syncObject, syncObj, null);
                }
                return _syncObject;
            }
        }
        /// <summary>
        /// Next id to hand out; advanced under the lock in GetId and reset to 0 in Produce.
        /// </summary>
        private static int _uid;
        private static object _syncObject;

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>The object id.</returns>
        public virtual string GetId(object obj, FormMode mode)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Example: the first object seen gets 0 and the next new one 1; asking again for the
            // first object with IdPrefix x returns xe0 in Edit mode and xr0 in ReadOnly mode,
            // since the number belongs to the object, not the mode.
            lock (SyncObject)
            {
                int id;
                if (!_ids.TryGetValue(obj, out id))
                {
                    // Post-increment returns the old value, so numbering starts at 0.
                    id = _uid++;
                    _ids.Add(obj, id);
                }
                return this.IdPrefix + this.GetModePrefix(mode) + id;
            }
        }

        /// <summary>
        /// Determines whether the specified field is visible in the UI.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>
        /// 	<c>true</c> when the specified field is visible in the UI; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsVisible(Field field, FormMode mode)
        {
            // Checks run in order and the first decisive one wins: disabled fields are hidden,
            // untyped fields shown, metadata properties hidden, method form fields shown, and only
            // then do the mode rules apply.
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            
            if (!field.UIEnabled)
            {
                return false;
            }

            // A field not bound to a typed object is shown in every mode.
            if (field.TypedObject == null)
            {
                return true;
            }

            Property p = field.TypedObject as Property;
            if (p != null && p.IsMetaData)
            {
                return false;
            }

            // The method is reached through the field's column and form; a missing column or form
            // counts as no method.
            Method m = (field.Column != null && field.Column.Form != null) ? field.Column.Form.Method : null;
            // Fields on a method's form skip the mode rules entirely, so read-only, generated or
            // key values are still shown there.
            if (m != null)
            {
                return true; // method's inputs
            }

            switch (mode)
            {
                // ReadOnly mode shows every field that got this far.
                case FormMode.ReadOnly:
                    break;
                case FormMode.Insert:
                    // Insert hides read-only and generated values but keeps key values visible.
                    if (field.TypedObject != null)
                    {
                        if (field.TypedObject.IsReadOnly)
                        {
                            return false;
                        }
                        if (field.TypedObject.IsGenerated)
                        {
                            return false;
                        }
                    }
                    break;
                case FormMode.Edit:
                    // Edit also hides keys; an editable, non-generated key property is shown in
                    // Insert and ReadOnly but not in Edit.
                    if (field.TypedObject != null)
                    {
                        if (field.TypedObject.IsReadOnly)
                        {
                            return false;
                        }
                        if (field.TypedObject.IsGenerated)
                        {
                            return false;
                        }
                        if (field.TypedObject.IsKey)
                        {
                            return false;
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Value-equal key for _rendererProducers; GetRendererTemplateRunner sets all four fields
        /// before the key is used.
        /// </summary>
        private class RendererCache : IEquatable<RendererCache>
        {
            public object Source;
            public string Category;
            public RendererType RendererType;
            public RendererTemplateSearchModes SearchModes;

            public override int GetHashCode()
            {
                // Category is left out of the hash because Equals compares it ignoring case, so
                // keys differing only in category casing still hash alike; Source is not null here
                // because GetRendererTemplateRunner rejects a null source.
                return this.Source.GetHashCode() ^ this.RendererType.GetHashCode() ^ this.SearchModes.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as RendererCache);
            }

            public bool Equals(RendererCache other)
            {
                if (object.ReferenceEquals(this, other))
                {
                    return true;
                }
                if (other == null)
                {
                    return false;
                }
                if (this.RendererType != other.RendererType)
                {
                    return false;
                }
                if (this.SearchModes != other.SearchModes)
                {
                    return false;
                }
                // A null category matches only another null category; string.Compare with
                // OrdinalIgnoreCase then makes Web and WEB the same key.
                if (this.Category == null && other.Category != null)
                {
                    return false;
                }
                if (this.Category != null && other.Category == null)
                {
                    return false;
                }
                if (string.Compare(this.Category, other.Category, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false;
                }
                // Source is compared with its own Equals, so two distinct but equal sources share
                // one cached runner.
                return this.Source.Equals(other.Source);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposing closes the resolution log file only; the runner cache and the static id map
        /// are left untouched.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.CloseResolutionLog();
        }

        #endregion
    }
}
