/*
 * Base class for templates that generate UI code from a model. ITemplate.Initialize hands it a
 * writer, a shared context dictionary, the running template and the UIProducer taken from the
 * context's Producer entry. Its helpers then compute names, paths and URLs for model types and
 * forms, and render model nodes. Rendering descends from form to tabs, zones, columns, fields and
 * typed objects. At each level it asks the producer for a RendererTemplateRunner; when one is
 * found, it writes to the same writer with the same context, and otherwise the method descends to
 * the children itself. WriterOptions is stored in the context, so templates sharing that
 * dictionary share mode and renderer type, and TargetPath, WriterOptions and GetId throw
 * InvalidOperationException until Initialize has run.
 */
namespace GalreTo.Producers.UI
{
    using Runtime.Utilities;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Model;
    using Model.Code;
    using Model.Common.Naming;
    using Model.Common.Templating;
    using Model.Persistence;
    using Model.UI;
    using Runtime.UI;

    public class BaseTemplate : GalreTo.Model.Common.Templating.ITemplate
    {
        /// <summary>
        /// Key of the context entry holding the WriterOptions. Because the options live in the
        /// context rather than in a field, every template given the same dictionary reads and
        /// changes the same options.
        /// </summary>
        internal const string WriterOptionsToken = "WriterOptions";

        /// <summary>
        /// Set only by Initialize. The conditional Write helpers return without output while it is
        /// still null, but renderer runners are handed it as it is.
        /// </summary>
        protected internal TextWriter Writer
        {
            get;
            private set;
        }

        /// <summary>
        /// Dictionary passed to Initialize and handed to every runner this template invokes.
        /// Besides WriterOptions it carries the Producer, TargetPath, what Template.GetStack reads,
        /// and, during WriteLightWeight, the typedObject entry.
        /// </summary>
        protected internal IDictionary Context
        {
            get;
            private set;
        }

        protected internal Model.Common.Templating.Template Template
        {
            get;
            private set;
        }

        protected internal UIProducer Producer
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the context's TargetPath entry on each access. A missing or non-string entry
        /// yields null, while a missing context throws InvalidOperationException.
        /// </summary>
        protected internal string TargetPath
        {
            get
            {
                if (Context == null)
                {
                    throw new InvalidOperationException();
                }
                return Context["TargetPath"] as string;
            }
        }
        
        /// <summary>
        /// Asks the producer for the id of obj under the form mode of the root template when there
        /// is one, so nested templates use the mode of the template that started the run. For the
        /// root itself, the mode comes from its own WriterOptions.
        /// </summary>
        public string GetId(object obj)
        {
            if (Producer == null)
            {
                throw new InvalidOperationException();
            }
            FormMode mode = this.RootTemplate != null ? this.RootTemplate.WriterOptions.Mode : this.WriterOptions.Mode;
            return Producer.GetId(obj, mode);
        }

        /// <summary>
        /// Cache for RootTemplate, filled on the first successful lookup. Null results are not
        /// cached, so a later call looks again.
        /// </summary>
        private BaseTemplate _rootTemplate;
        /// <summary>
        /// Instance of the first entry on the context's template stack, cast to BaseTemplate. It is
        /// null when there is no context, the stack is missing or empty, the first entry equals
        /// this template, or that instance is not a BaseTemplate.
        /// </summary>
        public BaseTemplate RootTemplate
        {
            get
            {
                if (_rootTemplate == null)
                {
                    if (this.Context == null)
                    {
                        return null;
                    }
                    TemplateStack stack = Model.Common.Templating.Template.GetStack(this.Context);
                    if (stack == null || stack.First == null)
                    {
                        return null;
                    }
                    if (stack.First.Equals(this))
                    {
                        return null;
                    }
                    _rootTemplate = stack.First.Instance as BaseTemplate;
                }
                return _rootTemplate;
            }
        }

        /// <summary>
        /// Factory used when the context holds no options yet; override it to supply a
        /// WriterOptions subclass.
        /// </summary>
        protected virtual WriterOptions NewWriterOptions()
        {
            return new WriterOptions(this);
        }

        /// <summary>
        /// Created lazily on first read and stored back into the context, so the first reader fixes
        /// the instance seen by all later readers of that context until the setter replaces it.
        /// Assigning null makes the next read create a fresh one.
        /// </summary>
        public WriterOptions WriterOptions
        {
            get
            {
                if (this.Context == null)
                {
                    throw new InvalidOperationException();
                }
                WriterOptions result = this.Context[WriterOptionsToken] as WriterOptions;
                if (result == null)
                {
                    result = this.NewWriterOptions();
                    this.Context[WriterOptionsToken] = result;
                }
                return result;
            }
            set
            {
                if (this.Context == null)
                {
                    throw new InvalidOperationException();
                }
                this.Context[WriterOptionsToken] = value;
            }
        }

        /// <summary>
        /// Folder for a type's generated files: basePath when the type has no relative namespace,
        /// otherwise basePath joined with the namespace as a single folder name with its dots kept.
        /// For example, "out" and "Sales.Orders" give out plus separator plus Sales.Orders, unlike
        /// Relative, which turns dots into separators.
        /// </summary>
        public virtual string GetDirectoryPath(BaseType baseType, string basePath)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            if (basePath == null)
            {
                throw new ArgumentNullException("basePath");
            }
            string relativeNamespace = baseType.RelativeNamespace;
            if (string.IsNullOrEmpty(relativeNamespace))
            {
                return basePath;
            }
            return Path.Combine(basePath, relativeNamespace);
        }

        /// <summary>
        /// True when the entity declares public binary large object properties itself or inherits
        /// them from a base entity.
        /// </summary>
        public virtual bool HasBinaryLargeObjectProperties(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            return entity.HasPublicBinaryLargeObjectProperties || entity.HasInheritedPublicBinaryLargeObjectProperties;
        }

        /// <summary>
        /// The visibility queries in this group forward to the producer without checks; being
        /// virtual, they can be overridden to filter the producer's lists.
        /// </summary>
        public virtual IList<VisibleForm> GetVisibleForms(Entity entity)
        {
            return Producer.GetVisibleForms(entity);
        }

        public virtual IList<VisibleForm> GetVisibleForms(Model.Code.Method method)
        {
            return Producer.GetVisibleForms(method);
        }

        public virtual IList<VisibleView> GetVisibleViews(Entity entity)
        {
            return Producer.GetVisibleViews(entity);
        }

        public virtual IList<VisibleMethod> GetVisibleMethods(Entity entity)
        {
            return Producer.GetVisibleMethods(entity);
        }

        public virtual IList<Entity> GetRelatedEntities(Entity entity)
        {
            return Producer.GetRelatedEntities(entity);
        }

        public virtual IList<VisibleField> GetVisibleFields(Form form, FormMode mode)
        {
            return Producer.GetVisibleFields(form, mode);
        }

        public virtual bool IsVisible(Model.UI.Field field, FormMode mode)
        {
            return Producer.IsVisible(field, mode);
        }

        /// <summary>
        /// File, Image, JPG, GIF and PNG count as binary content; every other UI type does not.
        /// </summary>
        public virtual bool IsBlobType(UIType uiType)
        {
            return
                    uiType == UIType.File ||
                    uiType == UIType.Image ||
                    uiType == UIType.JPG ||
                    uiType == UIType.GIF ||
                    uiType == UIType.PNG;
        }

        /// <summary>
        /// A null typed object reports false rather than throwing.
        /// </summary>
        public virtual bool IsBlobType(ITypedObject typedObject)
        {
            if (typedObject == null)
            {
                return false;
            }
            return IsBlobType(typedObject.UIType);
        }

        /// <summary>
        /// Comma-separated key member names: "EntityKey" alone, or "EntityKey,RowVersion" when the
        /// entity uses row-version concurrency.
        /// </summary>
        public virtual string KeyNames(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (entity.ConcurrencyMode == ConcurrencyMode.RowVersion)
            {
                return "EntityKey" + ',' + "RowVersion";
            }
            else
            {
                return "EntityKey";
            }
        }

        /// <summary>
        /// The shorter overloads default to a null separator and throwOnError true, so a node
        /// ClassName cannot name throws NotSupportedException.
        /// </summary>
        public virtual string ClassName(Node node)
        {
            return ClassName(node, true);
        }

        public virtual string ClassName(Node node, string baseTypeSeparator)
        {
            return ClassName(node, baseTypeSeparator, true);
        }

        public virtual string ClassName(Node node, bool throwOnError)
        {
            return ClassName(node, null, throwOnError);
        }

        /// <summary>
        /// A type yields its own name. A form yields the owning entity's name, the separator, the
        /// Uncamel'd identifier name and "Form", finding the entity directly, then through its view
        /// (adding the view name), then through its method (adding its unique readable name). A
        /// null separator adds nothing, so entity Customer and view Open give "CustomerOpen" +
        /// Uncamel(IdentifierName) + "Form". Any other node throws or returns null according to
        /// throwOnError.
        /// </summary>
        public virtual string ClassName(Node node, string baseTypeSeparator, bool throwOnError)
        {
            BaseType baseType = node as BaseType;
            if (baseType != null)
            {
                return baseType.Name;
            }
            Form form = node as Form;
            if (form != null)
            {
                if (form.Entity != null)
                {
                    return form.Entity.Name + baseTypeSeparator + ConvertUtilities.Uncamel(form.IdentifierName) + "Form";
                }
                if (form.View != null && form.View.Entity != null)
                {
                    return form.View.Entity.Name + baseTypeSeparator + form.View.Name + ConvertUtilities.Uncamel(form.IdentifierName) + "Form";
                }
                if (form.Method != null && form.Method.Entity != null)
                {
                    return form.Method.Entity.Name + baseTypeSeparator + form.Method.UniqueReadableName + ConvertUtilities.Uncamel(form.IdentifierName) + "Form";
                }
            }
            if (throwOnError)
            {
                throw new NotSupportedException();
            }

            return null;
        }

        public virtual string RelativePath(Node node)
        {
            return RelativePath(node, null);
        }

        /// <summary>
        /// A type maps straight to its relative path. Any other node is placed beside its enclosing
        /// type: the directory of that type's path joined with the node's class name. For type
        /// Customer in namespace Sales.Orders, a form lands in Sales\Orders\&lt;class name&gt;; for
        /// a type without a namespace, the result is just the class name. Nodes with no enclosing
        /// type, or that ClassName cannot name, throw NotSupportedException.
        /// </summary>
        public virtual string RelativePath(Node node, string baseTypeSeparator)
        {
            BaseType baseType = node as BaseType;
            if (baseType != null)
            {
                return RelativePath(baseType);
            }
            baseType = BaseType(node);
            if (baseType == null)
            {
                throw new NotSupportedException();
            }
            string name = ClassName(node, baseTypeSeparator);
            return Path.Combine(Path.GetDirectoryName(RelativePath(baseType)), name);
        }

        public virtual string RelativeUrl(Node node)
        {
            return RelativeUrl(node, null);
        }

        /// <summary>
        /// Same placement as RelativePath for nodes, but every platform directory separator in the
        /// combined result is turned into the alternate separator, giving slash-separated output.
        /// </summary>
        public virtual string RelativeUrl(Node node, string baseTypeSeparator)
        {
            BaseType baseType = node as BaseType;
            if (baseType != null)
            {
                return RelativeUrl(baseType);
            }
            baseType = BaseType(node);
            if (baseType == null)
            {
                throw new NotSupportedException();
            }
            string name = ClassName(node, baseTypeSeparator);
            return Path.Combine(Path.GetDirectoryName(RelativeUrl(baseType)), name).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }


        /// <summary>
        /// Dotted, backslash and slash forms of the same namespace-plus-name path, all built by
        /// Relative.
        /// </summary>
        public virtual string RelativeName(BaseType baseType)
        {
            return Relative(baseType, ".");
        }

        public virtual string RelativePath(BaseType baseType)
        {
            return Relative(baseType, "\\");
        }

        public virtual string RelativeUrl(BaseType baseType)
        {
            return Relative(baseType, "/");
        }

        /// <summary>
        /// Only the folder part of a type's URL: namespace "Sales.Orders" gives "Sales/Orders"
        /// without the type name, while a type with no namespace falls back to its own name.
        /// </summary>
        public virtual string RelativeUrlDirectory(BaseType baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            string relativeNamespace = baseType.RelativeNamespace;
            if (string.IsNullOrEmpty(relativeNamespace))
            {
                return baseType.Name;
            }
            return relativeNamespace.Replace(".", "/");
        }

        /// <summary>
        /// Walks up ModelParent until a BaseType is found. It returns the node itself when it is
        /// one, and null when the chain runs out, which includes a null node.
        /// </summary>
        public virtual BaseType BaseType(Node node)
        {
            if (node == null)
            {
                return null;
            }
            BaseType baseType = node as BaseType;
            if (baseType != null)
            {
                return baseType;
            }
            return BaseType(node.ModelParent);
        }

        /// <summary>
        /// Joins the relative namespace and the type name with separator after replacing each dot
        /// in the namespace by it. For example, "Sales.Orders" and "Customer" with "/" give
        /// "Sales/Orders/Customer", and an empty namespace gives "Customer".
        /// </summary>
        public virtual string Relative(BaseType baseType, string separator)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            if (separator == null)
            {
                throw new ArgumentNullException("separator");
            }
            string relativeNamespace = baseType.RelativeNamespace;
            if (string.IsNullOrEmpty(relativeNamespace))
            {
                return baseType.Name;
            }

            return relativeNamespace.Replace(".", separator) + separator + baseType.Name;
        }

        /// <summary>
        /// All Concatenate overloads funnel into the last one. The string-expression forms evaluate
        /// expression against each item with ConvertUtilities.Evaluate, and a result the as cast
        /// cannot treat as a string contributes nothing.
        /// </summary>
        public virtual string Concatenate<T>(IEnumerable<T> enumerable, string expression, string separator)
        {
            return Concatenate(enumerable, delegate(T o) { 
                return ConvertUtilities.Evaluate(o, expression, typeof(string), null) as string; 
            }, separator);
        }

        public virtual string Concatenate<T>(IEnumerable<T> enumerable, Func<T, string> expressionFunc, string separator)
        {
            return Concatenate<T>(enumerable, delegate(T o, IFormatProvider i)
            {
                return expressionFunc(o);
            }, separator, null);
        }

        /// <summary>
        /// The format provider reaches Evaluate through the captured parameter; the delegate's own
        /// provider argument carries the same value.
        /// </summary>
        public virtual string Concatenate<T>(IEnumerable<T> enumerable, string expression, string separator, IFormatProvider formatProvider)
        {
            return Concatenate(enumerable, delegate(T o, IFormatProvider _formatProvider)
            {
                return ConvertUtilities.Evaluate(o, expression, typeof(string), null, formatProvider) as string; 
            }, separator, formatProvider);
        }

        /// <summary>
        /// Joins the strings produced for each item. A null sequence gives an empty string, while a
        /// null function throws ArgumentNullException.
        /// </summary>
        public virtual string Concatenate<T>(IEnumerable<T> enumerable, Func<T, IFormatProvider, string> expressionFunc, string separator, IFormatProvider formatProvider)
        {
            if (expressionFunc == null)
            {
                throw new ArgumentNullException("expressionFunc");
            }
            if (enumerable == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (T o in enumerable)
            {
                // The separator is written only once some output exists, so leading items that
                // produce null or empty text leave no leading separator. A null separator joins
                // items directly.
                if (sb.Length > 0 && separator != null)
                {
                    sb.Append(separator);
                }
                string u = expressionFunc(o, formatProvider);
                if (u != null)
                {
                    sb.Append(u);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Binding path: a view property binds through its own expression, and any other typed
        /// object through its name.
        /// </summary>
        public virtual string BindExpression(ITypedObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            ViewProperty viewProperty = obj as ViewProperty;
            if (viewProperty != null)
            {
                return viewProperty.Expression;
            }
            return obj.Name;
        }

        /// <summary>
        /// Delegates to OrderByColumn.GetSelector for the typed object's selector text.
        /// </summary>
        public virtual string Selector(ITypedObject obj)
        {
            return OrderByColumn.GetSelector(obj);
        }

        /// <summary>
        /// Name of the method supplying choices for the object, or null when there is none. LoadAll
        /// is reported as null too, so it is treated like having no specific choice method.
        /// </summary>
        public virtual string ChoiceMethodName(ITypedObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (obj.ChoiceMethod == null)
            {
                return null;
            }
            if (obj.ChoiceMethod.Name == "LoadAll")
            {
                return null;
            }
            return obj.ChoiceMethod.Name;
        }

        /// <summary>
        /// The overloads without a culture use the current UI culture.
        /// </summary>
        public virtual string DisplayName(object obj)
        {
            return DisplayName(obj, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Model nodes go through the localized lookup; other objects go straight to the default
        /// name.
        /// </summary>
        public virtual string DisplayName(object obj, CultureInfo culture)
        {
            Node node = obj as Node;
            if (node != null)
            {
                return DisplayName(node, culture);
            }
            return GetDefaultDisplayName(obj, culture);
        }

        public virtual string DisplayName(Node node)
        {
            return DisplayName(node, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// A localized message keyed "_default" for the culture wins; without one, the default name
        /// is built. A null node gives null.
        /// </summary>
        public virtual string DisplayName(Node node, CultureInfo culture)
        {
            if (node == null)
            {
                return null;
            }

            Message message = node.GetMessage("_default", culture);
            if (message != null)
            {
                return message.Value;
            }

            return GetDefaultDisplayName(node, culture);
        }

        /// <summary>
        /// Picks the first usable name: a type's name as it is; the display name of an
        /// IDisplayNamedObject; the decamelized name of an INamedObject; and finally the object
        /// formatted with the culture and decamelized. Candidates pass through Nullify first, and
        /// one that becomes null moves the search to the next step.
        /// </summary>
        public static string GetDefaultDisplayName(object obj, CultureInfo culture)
        {
            string result = null;
            BaseType baseType = obj as BaseType;
            if (baseType != null)
            {
                return baseType.Name;
            }
            IDisplayNamedObject namedObject = obj as IDisplayNamedObject;
            // Typed objects skip their display name here and fall through to the decamelized name
            // step.
            if (namedObject != null && !(obj is ITypedObject))
            {
                result = ConvertUtilities.Nullify(namedObject.DisplayName, true);
            }
            if (result == null)
            {
                INamedObject o = obj as INamedObject;
                if (o != null)
                {
                    result = ConvertUtilities.Nullify(o.Name, true);
                    if (result != null)
                    {
                        result = ConvertUtilities.Decamelize(result);
                    }
                }
            }
            if (result == null)
            {
                result = ConvertUtilities.Decamelize(string.Format(culture, "{0}", obj));
            }
            return result;
        }

        /// <summary>
        /// Non-virtual shortcut using the default options; overriding the two-argument form changes
        /// both.
        /// </summary>
        public string Decamelize(string text)
        {
            return Decamelize(text, ConvertUtilities.DecamelizeOptions.Defaults);
        }

        public virtual string Decamelize(string text, ConvertUtilities.DecamelizeOptions options)
        {
            return ConvertUtilities.Decamelize(text, options);
        }

        /// <summary>
        /// Explicit ITemplate entry point that must run before the other members. It keeps the
        /// writer, context and running template, and casts the context's Producer entry to
        /// UIProducer, which fails with InvalidCastException for any other type.
        /// </summary>
        void ITemplate.Initialize(TextWriter writer, IDictionary context, Model.Common.Templating.Template template)
        {
            this.Writer = writer;
            this.Context = context;
            this.Template = template;
            this.Producer = (UIProducer)context["Producer"];
        }

        /// <summary>
        /// Renders source with the entity's LightWeight renderer, which must match that exact
        /// category. The entity must be light-weight, or ArgumentException is thrown; nothing is
        /// written when no renderer is found.
        /// </summary>
        public virtual void WriteLightWeight(ITypedObject source, Entity entity)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (!entity.IsLightWeight)
            {
                throw new ArgumentException(null, "entity");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(entity, "LightWeight", RendererTemplateSearchModes.NeedCategoryMatch);
            if (runner != null)
            {
                // The object is passed to the runner through the context's typedObject entry. That
                // entry is swapped in for the call and restored in finally, even on failure, so
                // outer templates get their own value back.
                object oldTypedObject = Context["typedObject"];
                try
                {
                    Context["typedObject"] = source;
                    runner.Write(Writer, Context, Template);
                }
                finally
                {
                    Context["typedObject"] = oldTypedObject;
                }
            }
        }

        /// <summary>
        /// Renders the form body and then its commands. With several tabs, or with single-tab
        /// rendering on, a renderer for the tab collection is looked up by the form's node type;
        /// without one, each tab is written in turn.
        /// </summary>
        public virtual void Write(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            if (form.Tabs.Count > 1 || Producer.RenderSingleTab)
            {
                RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(form.Tabs, form.NodeType.ToString());
                if (runner != null)
                {
                    runner.Write(Writer, Context, Template);
                }
                if (runner == null)
                {
                    foreach (Tab tab in form.Tabs)
                    {
                        Write(tab);
                    }
                }
            }
            else if (form.Tabs.Count == 1)
            {
                if (Producer.RenderSingleTab)
                {
                    Write(form.Tabs[0]);
                }
                else
                {
                    // With exactly one tab and single-tab rendering off, the tab wrapper is
                    // skipped and its zone is written directly; a form with no tabs writes no
                    // body.
                    Write(form.Tabs[0].Zone);
                }
            }

            // Commands follow the same pattern: one renderer for the whole collection, otherwise
            // each command on its own.
            if (form.Commands.Count > 0)
            {
                RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(form.Commands, form.NodeType.ToString());
                if (runner != null)
                {
                    runner.Write(Writer, Context, Template);
                }
                if (runner == null)
                {
                    foreach (Command command in form.Commands)
                    {
                        Write(command);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a Command-type renderer using the parent's node type as category, so
        /// ModelParent must be set; a command with no match writes nothing.
        /// </summary>
        public virtual void Write(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(command, command.ModelParent.NodeType.ToString(), RendererType.Command);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
            }
        }


        /// <summary>
        /// A tab is rendered by a category-matched renderer keyed on its parent's node type.
        /// Without one, only its zone is written, and the tab adds no output of its own.
        /// </summary>
        public virtual void Write(Tab tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(tab, tab.ModelParent.NodeType.ToString(), RendererTemplateSearchModes.NeedCategoryMatch);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
            }
            else
            {
                Write(tab.Zone);
            }
        }

        /// <summary>
        /// Chooses a category from the zone's layout, checked in this order: terminal, horizontal
        /// split, vertical split, tabs. A zone that is none of these throws NotSupportedException
        /// before any output, and a renderer matching the category writes the whole zone.
        /// </summary>
        public virtual void Write(Zone zone)
        {
            if (zone == null)
            {
                throw new ArgumentNullException("zone");
            }
            string category;
            if (zone.IsTerminal)
            {
                category = "Terminal";
            }
            else if (zone.Split == ZoneSplit.Horizontal)
            {
                category = "Horizontal";
            }
            else if (zone.Split == ZoneSplit.Vertical)
            {
                category = "Vertical";
            }
            else if (zone.UseTabs)
            {
                category = "Tabs";
            }
            else
            {
                throw new NotSupportedException();
            }

            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(zone, category, RendererTemplateSearchModes.NeedCategoryMatch);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
                return;
            }
            // Fallbacks when no zone renderer matched: a tabbed zone tries a renderer for its tab
            // collection and otherwise writes each tab; a terminal zone writes its columns; a
            // split zone without tabs writes nothing.
            if (zone.UseTabs)
            {
                runner = Producer.GetRendererTemplateRunner(zone.Tabs, zone.NodeType.ToString(), RendererTemplateSearchModes.NeedCategoryMatch);
                if (runner != null)
                {
                    runner.Write(Writer, Context, Template);
                    return;
                }
                foreach (Tab tab in zone.Tabs)
                {
                    Write(tab);
                }
            }
            else if (zone.IsTerminal)
            {
                Model.UI.ColumnCollection columns = zone.Columns;
                // Columns follow the form's tab rule. Several columns, or single-column rendering
                // on, go through a collection renderer or each column in turn; one column with
                // that option off is written directly, and no columns write nothing.
                if (columns.Count > 1 || Producer.RenderSingleColumn)
                {
                    runner = Producer.GetRendererTemplateRunner(zone.Columns, zone.NodeType.ToString());
                    if (runner != null)
                    {
                        runner.Write(Writer, Context, Template);
                        return;
                    }
                    foreach (Model.UI.Column column in zone.Columns)
                    {
                        Write(column);
                    }
                }
                else if (columns.Count == 1)
                {
                    Write(columns[0]);
                }
            }
        }

        /// <summary>
        /// The conditional writers do nothing before Initialize has set Writer. WriteIfNotNull
        /// tests only the condition object for null and then writes the separate value.
        /// </summary>
        public void WriteIfNotNull(object condition, object value)
        {
            if (condition == null || Writer == null)
            {
                return;
            }
            Writer.Write(value);
        }

        public void WriteIf(bool condition, object value)
        {
            if (!condition || Writer == null)
            {
                return;
            }
            Writer.Write(value);
        }

        /// <summary>
        /// Like WriteIf, but ends the line after the value.
        /// </summary>
        public void WriteLineIf(bool condition, object value)
        {
            if (!condition || Writer == null)
            {
                return;
            }
            Writer.WriteLine(value);
        }

        /// <summary>
        /// A renderer for the field collection, chosen by the parent's node type, writes all fields
        /// at once. Otherwise each field the producer deems visible in the current WriterOptions
        /// mode is written, and hidden ones are skipped.
        /// </summary>
        public virtual void Write(Model.UI.Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(column.Fields, column.ModelParent.NodeType.ToString());
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
            }
            else
            {
                foreach (Model.UI.Field field in column.Fields)
                {
                    if (Producer.IsVisible(field, WriterOptions.Mode))
                    {
                        Write(field);
                    }
                }
            }
        }

        /// <summary>
        /// A field renderer matching the current renderer type wins; otherwise the field's typed
        /// object, if any, is rendered. A field with neither writes nothing.
        /// </summary>
        public virtual void Write(Model.UI.Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(field, field.ModelParent.NodeType.ToString(), WriterOptions.RendererType);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
                return;
            }
            if (field.TypedObject != null)
            {
                Write(field.TypedObject);
            }
        }

        public virtual void WriteEntityKeyField(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(entity, "Key", RendererTemplateSearchModes.NeedCategoryMatch);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
            }
        }

        /// <summary>
        /// Composite format string built from the typed object's format: "N2" becomes "{0:N2}", and
        /// a missing or empty format gives null.
        /// </summary>
        public virtual string Format(ITypedObject typedObject)
        {
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }
            if (string.IsNullOrEmpty(typedObject.Format))
            {
                return null;
            }
            return "{0:" + typedObject.Format + "}";
        }

        /// <summary>
        /// Uses the renderer type from the current WriterOptions.
        /// </summary>
        public virtual string Renderer(ITypedObject typedObject)
        {
            return Renderer(typedObject, WriterOptions.RendererType);
        }

        /// <summary>
        /// Name of the first renderer of the requested type; failing that, of the first HtmlTextBox
        /// renderer; failing that, the UI type's name. For example, asking for HtmlHidden on an
        /// object whose only renderer is an HtmlTextBox named Text yields "Text".
        /// </summary>
        public virtual string Renderer(ITypedObject typedObject, RendererType rendererType)
        {
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }
            foreach (Renderer renderer in typedObject.Renderers)
            {
                if (renderer.RendererType == rendererType)
                {
                    return renderer.Name;
                }
            }
            if (rendererType != RendererType.HtmlTextBox)
            {
                foreach (Renderer renderer in typedObject.Renderers)
                {
                    if (renderer.RendererType == RendererType.HtmlTextBox)
                    {
                        return renderer.Name;
                    }
                }
            }
            return typedObject.UIType.ToString();
        }

        /// <summary>
        /// The short Write overloads use no category, require a category match, and take the
        /// renderer type from WriterOptions.
        /// </summary>
        public void Write(ITypedObject typedObject)
        {
            Write(typedObject, null, RendererTemplateSearchModes.NeedCategoryMatch, WriterOptions.RendererType);
        }

        /// <summary>
        /// Dispatches on the runtime type to the Property, ViewProperty or MethodParameter
        /// overload, so overrides of those see each call. Any other typed object throws
        /// NotSupportedException.
        /// </summary>
        public virtual void Write(ITypedObject typedObject, string category, RendererTemplateSearchModes modes, RendererType rendererType)
        {
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }
            Model.Property property = typedObject as Model.Property;
            if (property != null)
            {
                Write(property, category, modes, rendererType);
                return;
            }
            ViewProperty viewProperty = typedObject as ViewProperty;
            if (viewProperty != null)
            {
                Write(viewProperty, category, modes, rendererType);
                return;
            }
            Model.Code.MethodParameter methodParameter = typedObject as Model.Code.MethodParameter;
            if (methodParameter != null)
            {
                Write(methodParameter, category, modes, rendererType);
                return;
            }
            throw new NotSupportedException();
        }

        public void Write(Model.Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            Write(property, null, RendererTemplateSearchModes.NeedCategoryMatch, WriterOptions.RendererType);
        }

        public void Write(ViewProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            Write(property, null, RendererTemplateSearchModes.NeedCategoryMatch, WriterOptions.RendererType);
        }

        public void Write(Model.Code.MethodParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            Write(parameter, null, RendererTemplateSearchModes.NeedCategoryMatch, WriterOptions.RendererType);
        }

        public virtual void Write(Model.Property property, string category, RendererTemplateSearchModes modes, RendererType rendererType)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            // Protected properties are never rendered.
            if (property.IsProtected)
            {
                return;
            }
            WriteTypedObject(property, category, modes, rendererType);
        }

        public virtual void Write(ViewProperty property, string category, RendererTemplateSearchModes modes, RendererType rendererType)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            WriteTypedObject(property, category, modes, rendererType);
        }

        /// <summary>
        /// A hidden-field renderer is tried first whatever type was asked for, and if found, it
        /// alone writes the parameter. Without one, a request for a hidden field writes nothing,
        /// and any other type is rendered normally.
        /// </summary>
        public virtual void Write(Model.Code.MethodParameter parameter, string category, RendererTemplateSearchModes modes, RendererType rendererType)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(parameter, category, modes, RendererType.HtmlHidden);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
                return;
            }
            if (rendererType != RendererType.HtmlHidden)
            {
                WriteTypedObject(parameter, category, modes, rendererType);
            }
        }

        protected void WriteTypedObject(ITypedObject typedObject)
        {
            WriteTypedObject(typedObject, null, RendererTemplateSearchModes.NeedCategoryMatch, WriterOptions.RendererType);
        }

        /// <summary>
        /// Final step of typed-object rendering: the runner found for the object, category, search
        /// modes and renderer type writes it, and with no runner nothing is written.
        /// </summary>
        protected virtual void WriteTypedObject(ITypedObject typedObject, string category, RendererTemplateSearchModes modes, RendererType rendererType)
        {
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }
            RendererTemplateRunner runner = Producer.GetRendererTemplateRunner(typedObject, category, modes, rendererType);
            if (runner != null)
            {
                runner.Write(Writer, Context, Template);
            }
        }
    }
}
