/*
 * Finds and runs the `.tpl` template that renders a given source object for a category and
 * renderer type. It tries candidate base names in a fixed order across the producer's renderer
 * source directories and follows a one-line redirect directive in the file found. The file path
 * and the loaded template are computed on first access and cached. A run exposes the runner, the
 * source and the renderer type to the template through a case-insensitive context. An ASP.NET
 * subclass only narrows the producer type, and a comparer orders entities by namespace nesting,
 * then by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.UI;
using CF = GalreTo.Model;
using GalreTo.Runtime.UI;

namespace GalreTo.Producers.UI
{
    public class RendererTemplateRunner
    {
        /// <summary>
        /// Lazily filled caches. A null value means "not found yet", so a failed lookup is retried
        /// on the next access.
        /// </summary>
        private Template _template;
        private ITypedObject _typedObjectSource;
        private string _sourceBaseName;
        private string _templateFilePath;
        /// <summary>
        /// Two case-insensitive tables with matching keys: the declared types handed to the
        /// template loader, and the values passed at run time.
        /// </summary>
        private IDictionary _templateContextTypes;
        private IDictionary _templateContext;

        public RendererTemplateRunner(UIProducer producer, object source, string category, GalreTo.Runtime.UI.RendererType type, RendererTemplateSearchModes searchModes)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.Producer = producer;
            this.Source = source;
            this.SearchModes = searchModes;
            this.Category = category;
            this.RendererType = type;

            // Null when the source is not an `ITypedObject`. Base-name, UI-type fallback and
            // generic `Renderer` lookups apply only to typed sources.
            _typedObjectSource = (this.Source as ITypedObject);

            _templateContextTypes = new Hashtable(StringComparer.OrdinalIgnoreCase);
            _templateContextTypes.Add("RendererTemplate", this.GetType());
            if (this.Source is ITypedObject)
            {
                // Typed sources are declared as the interface type whatever their concrete class.
                _templateContextTypes.Add("Source", typeof(ITypedObject));
            }
            else
            {
                _templateContextTypes.Add("Source", this.Source.GetType());
            }
            _templateContextTypes.Add("RendererType", typeof(GalreTo.Runtime.UI.RendererType));

            _templateContext = new Hashtable(StringComparer.OrdinalIgnoreCase);
            _templateContext.Add("RendererTemplate", this);
            _templateContext.Add("Source", this.Source);
            _templateContext.Add("RendererType", this.RendererType);
        }

        /// <summary>
        /// One-step fallback used by the file search; it is not applied repeatedly. `EMailBox` maps
        /// to `Link`, `RecordGrid` to `RecordForm`, and `TextBox` to `None`, which ends the
        /// fallback. Any type not listed maps to `TextBox`.
        /// </summary>
        public virtual UIType GetFallbackUIType(UIType uiType)
        {
            switch (uiType)
            {
                case UIType.TextBox:
                    return UIType.None;

                case UIType.CreditCardTextBox:
                case UIType.EMailBox:
                case UIType.PasswordBox:
                case UIType.RecordFinder:
                case UIType.UrlBox:
                    return UIType.Link;

                case UIType.RecordGrid:
                    return UIType.RecordForm;

                case UIType.RecordList:
                    return UIType.RecordForm;

                case UIType.ImageLink:
                    return UIType.Image;

                case UIType.Image:
                case UIType.File:
                    return UIType.Panel;

                default:
                    return UIType.TextBox;
            }
        }

        public ITypedObject TypedObjectSource
        {
            get { return _typedObjectSource; }
        }

        public virtual bool IsValid
        {
            // Reading `Template` triggers the file search and load.
            get { return this.Template != null; }
        }

        public UIProducer Producer { get; private set; }
        public RendererTemplateSearchModes SearchModes { get; private set; }
        public object Source { get; private set; }
        public string Category { get; private set; }
        public GalreTo.Runtime.UI.RendererType RendererType { get; private set; }

        public virtual string SourceBaseName
        {
            get
            {
                // Computed once: typed sources give `Renderer.` plus the renderer's name; other
                // sources give their CLR type's simple name, e.g. `Foo`.
                if (_sourceBaseName == null)
                {
                    if (this.TypedObjectSource != null)
                    {
                        Renderer renderer = Renderer.GetRenderer(this.TypedObjectSource, this.RendererType, null);
                        _sourceBaseName = "Renderer." + renderer.Name;
                    }
                    else
                    {
                        _sourceBaseName = this.Source.GetType().Name;
                    }
                }
                return _sourceBaseName;
            }
        }

        /// <summary>
        /// Caller entries are added to the runner's own context only when their key is absent, so
        /// the runner's `RendererTemplate`, `Source` and `RendererType` win. Added entries remain
        /// in that table for later calls on the same runner.
        /// </summary>
        public virtual void Write(TextWriter writer, IDictionary context, Template parentTemplate)
        {
            // No matching template means nothing is written.
            if (this.Template == null)
            {
                return;
            }

            IDictionary templateContext = this.TemplateContext;
            if (templateContext != null)
            {
                if (context != null)
                {
                    foreach (DictionaryEntry entry in context)
                    {
                        // `WriterOptions` always overrides, so the caller's current options reach
                        // the template.
                        if ((entry.Key as string) == "WriterOptions")
                        {
                            templateContext[entry.Key] = entry.Value;
                            continue;
                        }
                        if (!templateContext.Contains(entry.Key))
                        {
                            templateContext.Add(entry.Key, entry.Value);
                        }
                    }
                }
            }
            else
            {
                // Without an own context, the caller's dictionary is used directly.
                templateContext = context;
            }

            this.RunTemplate(writer, templateContext);

            // Options changed by the template are copied back so the caller continues with them.
            if (context != null)
            {
                object writerOptions = templateContext["WriterOptions"];
                if (writerOptions != null)
                {
                    context["WriterOptions"] = writerOptions;
                }
            }
        }

        public virtual string TemplateFilePath
        {
            get
            {
                if (_templateFilePath == null)
                {
                    _templateFilePath = this.GetMatchingFilePath();
                }
                return _templateFilePath;
            }
        }

        public virtual IDictionary TemplateContext
        {
            get { return _templateContext; }
        }

        public virtual IDictionary TemplateContextTypes
        {
            get { return _templateContextTypes; }
        }
        
        public Template Template
        {
            get
            {
                if (_template == null && this.TemplateFilePath != null)
                {
                    _template = BaseProducer.LoadTemplate(Producer, this.TemplateFilePath, this.TemplateContextTypes);
                }
                return _template;
            }
        }

        public void RunTemplate(TextWriter writer, IDictionary context)
        {
            this.RunTemplate(writer, context, ProductionFlags.None);
        }

        /// <summary>
        /// For a line-tracking writer, the indent is temporarily set to the current column, so
        /// every line the template emits aligns under where it started. The space part is the
        /// position minus the tab count. The old indents are restored afterwards.
        /// </summary>
        public virtual void RunTemplate(TextWriter writer, IDictionary context, ProductionFlags flags)
        {
            LineInfoStreamWriter liswriter = writer as LineInfoStreamWriter;
            int old_space_indent = -1;
            int old_tab_indent = -1;
            if (liswriter != null)
            {
                old_space_indent = liswriter.SpaceIndent;
                old_tab_indent = liswriter.TabIndent;

                liswriter.SpaceIndent = liswriter.LinePosition - liswriter.LineTabsNumber;
                liswriter.TabIndent = liswriter.LineTabsNumber;
            }

            BaseProducer.RunTemplate(Producer, this.Template, writer, BaseProducer.GetCultureFromContext(context), flags, context);

            if (liswriter != null)
            {
                liswriter.SpaceIndent = old_space_indent;
                liswriter.TabIndent = old_tab_indent;
            }
        }

        /// <summary>
        /// Search order: first `base.category.type` for each compatible type, then `base.category`.
        /// Next, when category-less names are allowed, `base.type`, then the UI-type fallback name
        /// with each type, then `base`. Finally, for typed sources, `Renderer.type` and `Renderer`.
        /// The first existing file wins. The bare forms are tried only when the renderer type is
        /// specified and an exact type match is not required.
        /// </summary>
        protected virtual string GetMatchingFilePath()
        {
            Producer.AppendLineResolutionLog(2, "GetMatchingFilePath Source:'" + Node.Trace(this.Source) + "' (" + this.Source.GetType().Name + ") BaseName:" + this.SourceBaseName + " Category:" + this.Category + " RendererType:" + this.RendererType);

            string path;
            if (!string.IsNullOrEmpty(this.Category))
            {
                foreach (GalreTo.Runtime.UI.RendererType t in Renderer.GetCompatibleRendererTypes(this.RendererType, (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) == RendererTemplateSearchModes.NeedRendererTypeMatch))
                {
                    Producer.AppendLineResolutionLog(3, "GetMatchingFilePath Category:" + this.Category + " CompatibleRendererType:" + t);
                    path = this.GetMatchingFilePath(this.SourceBaseName + "." + this.Category + "." + t);
                    if (path != null)
                    {
                        return path;
                    }
                }
                if (Renderer.IsSpecified(this.RendererType) && (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) != RendererTemplateSearchModes.NeedRendererTypeMatch)
                {
                    path = this.GetMatchingFilePath(this.SourceBaseName + "." + this.Category);
                    if (path != null)
                    {
                        return path;
                    }
                }
            }
            // Category-less names are skipped only when a category is set and `NeedCategoryMatch`
            // is requested.
            if (string.IsNullOrEmpty(this.Category) || (this.SearchModes & RendererTemplateSearchModes.NeedCategoryMatch) != RendererTemplateSearchModes.NeedCategoryMatch)
            {
                foreach (GalreTo.Runtime.UI.RendererType t in Renderer.GetCompatibleRendererTypes(this.RendererType, (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) == RendererTemplateSearchModes.NeedRendererTypeMatch))
                {
                    Producer.AppendLineResolutionLog(3, "GetMatchingFilePath CompatibleRendererType:" + t);
                    path = this.GetMatchingFilePath(this.SourceBaseName + "." + t);
                    if (path != null)
                    {
                        return path;
                    }
                }
                if (this.TypedObjectSource != null)
                {
                    UIType uiType = this.TypedObjectSource.UIType;
                    if (uiType != UIType.None)
                    {
                        UIType fallback = this.GetFallbackUIType(uiType);
                        Producer.AppendLineResolutionLog(3, "GetMatchingFilePath FallbackUIType:" + fallback);
                        if (fallback != UIType.None)
                        {
                            // Swaps the UI type both inside and at the end of the base name, e.g.
                            // `Renderer.EMailBox` becomes `Renderer.Link`. `Replace` is
                            // case-sensitive, while the suffix test ignores case.
                            string baseName = this.SourceBaseName.Replace("." + uiType + ".", "." + fallback + ".");
                            if (baseName.EndsWith("." + uiType, StringComparison.OrdinalIgnoreCase))
                            {
                                baseName = baseName.Substring(0, baseName.Length - uiType.ToString().Length) + fallback;
                            }
                            Producer.AppendLineResolutionLog(3, "GetMatchingFilePath sourceBaseName:" + baseName + " old:" + this.SourceBaseName);

                            // When the name did not contain the UI type it is unchanged, and
                            // searching again would only repeat the earlier lookups.
                            if (string.Compare(baseName, this.SourceBaseName, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                foreach (GalreTo.Runtime.UI.RendererType t in Renderer.GetCompatibleRendererTypes(this.RendererType, (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) == RendererTemplateSearchModes.NeedRendererTypeMatch))
                                {
                                    Producer.AppendLineResolutionLog(3, "GetMatchingFilePath FallbackUIType: " + fallback + " CompatibleRendererType:" + t);
                                    path = this.GetMatchingFilePath(baseName + "." + t);
                                    if (path != null)
                                    {
                                        return path;
                                    }
                                }
                            }
                        }
                    }
                }
                if (Renderer.IsSpecified(this.RendererType) && (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) != RendererTemplateSearchModes.NeedRendererTypeMatch)
                {
                    path = this.GetMatchingFilePath(this.SourceBaseName);
                    if (path != null)
                    {
                        return path;
                    }
                }
            }

            // The generic `Renderer` templates are tried for typed sources even when a category
            // match was required.
            if (this.TypedObjectSource != null)
            {
                if (Renderer.IsSpecified(this.RendererType))
                {
                    foreach (GalreTo.Runtime.UI.RendererType t in Renderer.GetCompatibleRendererTypes(this.RendererType, (this.SearchModes & RendererTemplateSearchModes.NeedRendererTypeMatch) == RendererTemplateSearchModes.NeedRendererTypeMatch))
                    {
                        Producer.AppendLineResolutionLog(3, "GetMatchingFilePath default CompatibleRendererType:" + t);
                        path = this.GetMatchingFilePath("Renderer." + t);
                        if (path != null)
                        {
                            return path;
                        }
                    }
                }

                path = this.GetMatchingFilePath("Renderer");
                if (path != null)
                {
                    return path;
                }
            }

            return null;
        }

        /// <summary>
        /// If the trimmed first line reads like `[%@ redirect Base.tpl %]`, the path becomes
        /// `Base.tpl` in `fullSourceDirectory`. The keyword is matched case-insensitively.
        /// Otherwise, or for an empty file, `path` is returned. Only one level is followed, and the
        /// new path is not checked for existence.
        /// </summary>
        public static string GetRedirect(UIProducer producer, string fullSourceDirectory, string path)
        {
            if (fullSourceDirectory == null)
            {
                throw new ArgumentNullException("fullSourceDirectory");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            using (TextReader reader = new StreamReader(path))
            {
                string line = reader.ReadLine();
                if (line != null)
                {
                    line = line.Trim();

                    if (line.StartsWith("[%@", StringComparison.Ordinal) && line.EndsWith("%]", StringComparison.Ordinal))
                    {
                        // Drops the three opening characters `[%@` and the two closing ones `%]`.
                        line = line.Substring(2 + 1, line.Length - 2 - 2 - 1).Trim();
                        const string redirect = "redirect ";
                        if (line.StartsWith(redirect, StringComparison.OrdinalIgnoreCase))
                        {
                            string fileName = line.Substring(redirect.Length).Trim();
                            string newPath = Path.Combine(fullSourceDirectory, fileName);
                            if (producer != null)
                            {
                                producer.AppendLineResolutionLog(4, "Redirect Path:" + path + " To:" + newPath);
                            }
                            return newPath;
                        }
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Appends `.tpl` and checks each renderer source directory in order. The first existing
        /// file wins, and its redirect is resolved relative to that same directory.
        /// </summary>
        protected virtual string GetMatchingFilePath(string baseName)
        {
            if (baseName == null)
            {
                throw new ArgumentNullException("baseName");
            }

            foreach (string directory in Producer.GetFullSourceDirectories(Producer.GetRenderersRootPath(), true))
            {
                string path = Path.Combine(directory, baseName) + ".tpl";

                bool exists = IOUtilities.FileExists(path);
                Producer.AppendLineResolutionLog(4, "GetMatchingFilePath Path:" + path + " Exists:" + exists);
                if (exists)
                {
                    return GetRedirect(Producer, directory, path);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The constructor accepts only an `AspNetProducer`, so the cast in `Producer` cannot fail.
    /// </summary>
    public class AspNetRendererTemplateRunner : RendererTemplateRunner
    {
        public AspNetRendererTemplateRunner(AspNetProducer producer, object source, string category, RendererType type, RendererTemplateSearchModes searchModes)
            : base(producer, source, category, type, searchModes)
        {
        }

        /// <summary>
        /// This property hides the base one rather than overriding it, so callers holding a
        /// base-class reference still get a `UIProducer`.
        /// </summary>
        public new AspNetProducer Producer
        {
            get
            {
                return (AspNetProducer)base.Producer;
            }
        }
    }

    public class AspNetRouteComparer : IComparer<Entity>
    {
        /// <summary>
        /// Entities in the same namespace are ordered by name with culture-sensitive `CompareTo`. A
        /// child namespace sorts before its parent, so entities in `A.B` come before those in `A`.
        /// Unrelated namespaces are ordered by full name.
        /// </summary>
        public int Compare(Entity x, Entity y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }

            Namespace xn = x.GetNamespace();
            Namespace yn = y.GetNamespace();
            if (xn == yn)
            {
                return x.Name.CompareTo(y.Name);
            }

            if (xn.IsChildOf(yn))
            {
                return -1;
            }
            if (yn.IsChildOf(xn))
            {
                return 1;
            }

            return xn.FullName.CompareTo(yn.FullName);
        }
    }
}
