/*
 * Creates a SharePoint document library for a project and fills it with web part pages, one set
 * per entity that is not flagged LightWeight. CreateDocLib resolves a site from a URL or the
 * current SPContext, opens a web, and finds or creates the library. CreateEntityPages then loops
 * over the entities and calls CreatePages, which ensures the entity's folder and calls CreatePage.
 * CreatePage creates the .aspx through a CAML batch in CreateWebPartPage, then calls AddWebParts
 * to import a grid part and a form part from .webpart template files and connect them. Subclasses
 * supply WebPartsNamespace and may override the virtual hooks that choose folders, names,
 * templates and logging. The constructor hooks AssemblyResolve so that the concrete subclass's
 * assembly can be found by its full name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Resources;
using System.Reflection;
using GalreTo.Runtime.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Abstract base: a subclass must supply WebPartsNamespace, and may also supply
    /// WebPartsAssemblyName and override Log to see progress.
    /// </summary>
    public abstract class SiteCreator : IProjectObject
    {
        /// <summary>
        /// Result code that CreateWebPartPage reports through its existing flag instead of
        /// throwing. unchecked keeps the bit pattern of a hex literal above int.MaxValue, so the
        /// constant is a negative int compared with the parsed batch result code.
        /// </summary>
        private const int ErrorWebPageOrFolderAlreadyExists = unchecked((int)0x81020067);

        private GalreToProjectDescriptor _project;

        public SiteCreator(GalreToProjectDescriptor project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
            // The handler is attached to the whole AppDomain, not just this instance, so it
            // answers assembly lookups from anywhere in the process.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnCurrentDomainAssemblyResolve);
        }

        protected virtual Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // GetType() is the runtime subclass, so only an exact match on that assembly's full
            // display name is answered. Any other request gets null, which leaves it to other
            // handlers or the normal load failure.
            if (GetType().Assembly.FullName == args.Name)
                return GetType().Assembly;
            return null;
        }
        /// <summary>
        /// Prefix for the EntityGridPart and EntityFormPart type names that AddWebParts substitutes
        /// for $typeName$ in the .webpart templates.
        /// </summary>
        protected abstract string WebPartsNamespace { get; }

        /// <summary>
        /// When true, GetRelativeFolderPath takes the entity's category path instead of its type
        /// namespace.
        /// </summary>
        public bool UseCategoryPath { get; set; }
        
        /// <summary>
        /// Takes effect only when WebPartsAssemblyName is non-empty, in which case ",
        /// &lt;assembly&gt;" is appended to the web part type name.
        /// </summary>
        public bool UseAssemblyQualifiedTypeName { get; set; }
        
        public GalreToProjectDescriptor Project
        {
            get
            {
                return _project;
            }
        }

        /// <summary>
        /// Linear scan of the part's provider connection points, matched on ID with ordinal,
        /// case-sensitive string equality. Returns null when no point has that ID.
        /// </summary>
        public static ProviderConnectionPoint GetProviderConnectionPoint(SPLimitedWebPartManager mgr, WebPart wp, string id)
        {
            if (mgr == null)
                throw new ArgumentNullException("mgr");
            if (wp == null)
                throw new ArgumentNullException("wp");
            if (id == null)
                throw new ArgumentNullException("id");

            foreach (ProviderConnectionPoint p in mgr.GetProviderConnectionPoints(wp))
            {
                if (p.ID == id)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetProviderConnectionPoint, but over consumer connection points.
        /// </summary>
        public static ConsumerConnectionPoint GetConsumerConnectionPoint(SPLimitedWebPartManager mgr, WebPart wp, string id)
        {
            if (mgr == null)
                throw new ArgumentNullException("mgr");
            if (wp == null)
                throw new ArgumentNullException("wp");
            if (id == null)
                throw new ArgumentNullException("id");

            foreach (ConsumerConnectionPoint p in mgr.GetConsumerConnectionPoints(wp))
            {
                if (p.ID == id)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the page by posting a CAML Method batch to ProcessBatchData on the library's
        /// parent web. The returned URL joins the web URL, the library root folder URL and the
        /// title, e.g. web W, root folder Lib, title OrderList gives W/Lib/OrderList.aspx.
        /// </summary>
        public static string CreateWebPartPage(SPDocumentLibrary docLib, string title, string relativeFolderPath, WebPartPageTemplate template, bool overwrite, out bool existing)
        {
            if (docLib == null)
                throw new ArgumentNullException("docLib");
            if (title == null)
                throw new ArgumentNullException("title");

            // Assigned up front so every path sets the out parameter; only the already-exists
            // branch sets it to true.
            existing = false;

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));

            XmlElement root = xmlDoc.CreateElement("Method");
            xmlDoc.AppendChild(root);

            XmlElement list = xmlDoc.CreateElement("SetList");
            root.AppendChild(list);
            list.SetAttribute("Scope", "Request");
            // The library GUID tells the request-scoped batch which list receives the new page.
            list.InnerText = docLib.ID.ToString();

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "ID");
            list.InnerText = "New";

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "Cmd");
            list.InnerText = "NewWebPage";

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "Type");
            list.InnerText = "WebPartPage";

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "WebPartPageTemplate");
            // The enum is sent as its integer value, e.g. HeaderLeftColumnBody becomes "3".
            list.InnerText = ((int)template).ToString();

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "Title");
            list.InnerText = title;

            // The folder variable is sent only when the path is non-empty, so a null or empty path
            // puts the page in the library root.
            if (!string.IsNullOrEmpty(relativeFolderPath))
            {
                list = xmlDoc.CreateElement("SetVar");
                root.AppendChild(list);
                list.SetAttribute("Name", "RelativeFolderPath");
                list.InnerText = relativeFolderPath;
            }

            list = xmlDoc.CreateElement("SetVar");
            root.AppendChild(list);
            list.SetAttribute("Name", "Overwrite");
            // bool.ToString yields "True" or "False".
            list.InnerText = overwrite.ToString();

            XmlDocument xmlDoc2 = new XmlDocument();
            xmlDoc2.LoadXml(docLib.ParentWeb.ProcessBatchData(xmlDoc.OuterXml));
            // The batch reply is XML; its Result element's Code attribute is 0 on success.
            int error = int.Parse(xmlDoc2.SelectSingleNode("/Result/@Code").Value);
            if (error != 0)
            {
                // Only with overwrite false is the already-exists code turned into existing =
                // true. With overwrite true, every non-zero code throws.
                if (!overwrite && error == ErrorWebPageOrFolderAlreadyExists)
                {
                    existing = true;
                }
                else
                {
                    // The code is shown as eight hex digits, e.g. 1 becomes "0x00000001", followed
                    // by the batch's error text.
                    throw new SPException("0x" + error.ToString("X8") + ": " + xmlDoc2.SelectSingleNode("/Result/ErrorText/text()").Value);
                }
            }

            return docLib.ParentWeb.Url + "/" + docLib.RootFolder.Url + "/" + title + ".aspx";
        }

        /// <summary>
        /// Maps the entity to a folder path through GetRelativeFolderPath, so both overloads follow
        /// UseCategoryPath.
        /// </summary>
        protected SPFolder EnsureFolderPath(SPDocumentLibrary docLib, GalreToEntityDescriptor entity)
        {
            if (docLib == null)
                throw new ArgumentNullException("docLib");
            if (entity == null)
                throw new ArgumentNullException("entity");

            return EnsureFolderPath(docLib, GetRelativeFolderPath(entity));
        }
        protected virtual SPFolder EnsureFolderPath(SPDocumentLibrary docLib, string folderPath)
        {
            if (docLib == null)
                throw new ArgumentNullException("docLib");
            if (folderPath == null)
                throw new ArgumentNullException("folderPath");

            // Splits on both separator characters and drops empty pieces, so "A//B/" and "\A\B"
            // both give [A, B]. An empty or separator-only path returns the root folder.
            string[] ss = folderPath.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length == 0)
                return docLib.RootFolder;

            SPFolder folder = docLib.RootFolder;
            SPFolder subFolder;
            foreach (string s in ss)
            {
                try
                {
                    // An ArgumentException from the name indexer is treated the same as a null
                    // result, meaning the subfolder does not exist yet.
                    subFolder = folder.SubFolders[s];
                }
                catch (ArgumentException)
                {
                    subFolder = null;
                }
                if (subFolder == null)
                {
                    Log("Create Folder:" + s);
                    // Each missing level is created and updated before descending into it, so the
                    // next segment is added inside it. Existing levels are reused, so repeated
                    // calls create nothing new.
                    subFolder = folder.SubFolders.Add(s);
                    subFolder.Update();
                }
                folder = subFolder;
            }
            return folder;
        }

        /// <summary>
        /// Shorthand that logs at Normal level.
        /// </summary>
        protected void Log(object value)
        {
            Log(LogLevel.Normal, value);
        }

        public enum LogLevel
        {
            High,
            Normal,
            Low,
        }

        /// <summary>
        /// The base implementation discards messages; a subclass overrides it to capture progress
        /// such as created folders and pages.
        /// </summary>
        protected virtual void Log(LogLevel level, object value)
        {
        }

        /// <summary>
        /// The path is relative, so File.ReadAllText resolves it against the process's current
        /// directory. For example, List, zone "Header" and index 0 give "List.Header.0.webpart".
        /// </summary>
        protected virtual string GetWebPartFilePath(GalreToWebPartPageType pageType, string zoneId, int zoneIndex)
        {
            if (zoneId == null)
                throw new ArgumentNullException("zoneId");

            return pageType + "." + zoneId + "." + zoneIndex + ".webpart";
        }

        /// <summary>
        /// Reads the template file and expands entity placeholders with EvaluateTemplatedString,
        /// then replaces $typeName$. Because of that order, the type name itself is never
        /// template-evaluated. The result is imported, added to the zone at zoneIndex and saved.
        /// </summary>
        protected virtual WebPart ImportWebPart(SPLimitedWebPartManager mgr, GalreToEntityDescriptor entity, GalreToWebPartPageType pageType, string zoneId, int zoneIndex, string typeName)
        {
            if (mgr == null)
                throw new ArgumentNullException("mgr");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (zoneId == null)
                throw new ArgumentNullException("zoneId");
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            string path = GetWebPartFilePath(pageType, zoneId, zoneIndex);

            string webPart = File.ReadAllText(path);
            string webPartMergedContent = ConvertUtilities.EvaluateTemplatedString(webPart, entity).Replace("$typeName$", typeName);
            using (StringReader stringReader = new StringReader(webPartMergedContent))
            using (XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
            {
                string message;
                WebPart wp;
                try
                {
                    wp = mgr.ImportWebPart(xmlTextReader, out message);
                }
                catch (WebPartPageUserException e)
                {
                    // Both failure exceptions carry the merged XML, so the exact markup that
                    // failed to import can be seen.
                    throw new GalreToRuntimeException(SR.GetString("cannotImportWebPart2", webPartMergedContent), e);
                }
                // A non-empty import message counts as failure even when a web part object was
                // returned.
                if (!string.IsNullOrEmpty(message))
                {
                    throw new GalreToRuntimeException(SR.GetString("cannotImportWebPart", message, webPartMergedContent));
                }

                mgr.AddWebPart(wp, zoneId, zoneIndex);
                // AddWebPart alone is followed by SaveChanges so the part's state is persisted on
                // the page.
                mgr.SaveChanges(wp);
                return wp;
            }
        }

        /// <summary>
        /// In category mode, an empty category falls back to the project default namespace and one
        /// leading slash or backslash is removed, e.g. "/Sales/Orders" becomes "Sales/Orders".
        /// Otherwise namespace dots become slashes, e.g. "App.Sales" becomes "App/Sales".
        /// </summary>
        protected virtual string GetRelativeFolderPath(GalreToEntityDescriptor entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (this.UseCategoryPath)
            {
                string categoryPath = entity.CategoryPath;
                if (string.IsNullOrEmpty(categoryPath))
                {
                    categoryPath = entity.Project.DefaultNamespace;
                }
                if ((categoryPath.StartsWith("/")) || (categoryPath.StartsWith("\\")))
                {
                    categoryPath = categoryPath.Substring(1);
                }
                return categoryPath;
            }

            return entity.EntityType.Namespace.Replace('.', '/');
        }

        /// <summary>
        /// Concatenates the entity type name and the page type name, e.g. Order and List give
        /// "OrderList".
        /// </summary>
        protected virtual string GetWebPartPageName(GalreToEntityDescriptor entity, GalreToWebPartPageType pageType)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            return entity.EntityType.Name + pageType;
        }

        /// <summary>
        /// Returns the same template for every entity and page type; a subclass overrides it to
        /// vary the layout.
        /// </summary>
        protected virtual WebPartPageTemplate GetWebPartPageTemplate(GalreToEntityDescriptor entity, GalreToWebPartPageType pageType)
        {
            if (entity== null)
                throw new ArgumentNullException("entity");

            return WebPartPageTemplate.HeaderLeftColumnBody;
        }

        /// <summary>
        /// The base creates only the List page. The folder is ensured first so that the
        /// RelativeFolderPath sent in the batch already exists.
        /// </summary>
        protected virtual void CreatePages(SPDocumentLibrary docLib, GalreToEntityDescriptor entity)
        {
            if (docLib == null)
                throw new ArgumentNullException("docLib");
            if (entity == null)
                throw new ArgumentNullException("entity");

            SPFolder folder = EnsureFolderPath(docLib, entity);
            string relativeFolderPath = this.GetRelativeFolderPath(entity);
            CreatePage(docLib, folder, relativeFolderPath, entity, GalreToWebPartPageType.List);
        }

        protected virtual void CreatePage(SPDocumentLibrary docLib, SPFolder folder, string relativeFolderPath, GalreToEntityDescriptor entity, GalreToWebPartPageType pageType)
        {
            if (docLib == null)
                throw new ArgumentNullException("docLib");
            if (folder == null)
                throw new ArgumentNullException("folder");
            if (relativeFolderPath == null)
                throw new ArgumentNullException("relativeFolderPath");
            if (entity == null)
                throw new ArgumentNullException("entity");

            string pageName = this.GetWebPartPageName(entity, pageType);
            Log("Create Page:" + pageName);
            WebPartPageTemplate template = GetWebPartPageTemplate(entity, pageType);
            bool existing;
            // Never overwrites an existing page. existing feeds overwriteTitle, so the title bar
            // header is set only on newly created pages.
            CreateWebPartPage(docLib, pageName, relativeFolderPath, template, false, out existing);
            // The library file name includes the extension, which the batch title does not.
            pageName += ".aspx";
            AddWebParts(folder, entity, pageType, pageName, !existing);
        }

        /// <summary>
        /// Scans the page's existing parts, keeping the first title bar, grid and form found. For
        /// List pages it then imports whichever of the grid (Header zone, index 0) and form (index
        /// 1) is missing. They are connected only when both were imported in this call, so running
        /// it again on a finished page adds no duplicate parts or connections.
        /// </summary>
        protected virtual void AddWebParts(SPFolder folder, GalreToEntityDescriptor entity, GalreToWebPartPageType pageType, string pageName, bool overwriteTitle)
        {
            if (folder == null)
                throw new ArgumentNullException("folder");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (pageName == null)
                throw new ArgumentNullException("pageName");

            SPFile file = folder.Files[pageName];

            Log("Add WebPart to file '" + file.Url + "'");
            // Shared scope edits the page as every user sees it; the using block disposes the
            // manager when done.
            using (SPLimitedWebPartManager mgr = file.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
            {
                Log("Existing WebParts:" + mgr.WebParts.Count);
                TitleBarWebPart title = null;
                EntityGridPart list = null;
                EntityFormPart form = null;
                foreach (WebPart wpt in mgr.WebParts)
                {
                    // The null checks keep the first match of each type, because the as-cast
                    // yields null for every other part.
                    if (title == null)
                    {
                        title = wpt as TitleBarWebPart;
                    }
                    if (list == null)
                    {
                        list = wpt as EntityGridPart;
                    }
                    if (form == null)
                    {
                        form = wpt as EntityFormPart;
                    }
                    Log("WebPart type:" + wpt.GetType().FullName);
                }

                if (overwriteTitle)
                {
                    string value;
                    if (title != null)
                    {
                        // The header becomes "List of " plus the entity type name, e.g. "List of
                        // Order", and is saved only when it differs.
                        value = "List of " + entity.EntityType.Name;
                        if (title.HeaderTitle != value)
                        {
                            title.HeaderTitle = value;
                            mgr.SaveChanges(title);
                        }
                    }
                }

                // Stays true only if neither the grid nor the form already existed; either branch
                // below clears it.
                bool optional = true;
                ConsumerConnectionPoint consumer = null;
                ProviderConnectionPoint provider = null;
                switch (pageType)
                {
                    case GalreToWebPartPageType.List:
                        if (list == null)
                        {
                            string typeName = this.WebPartsNamespace + "." + typeof(EntityGridPart).Name;
                            // For example, namespace "My.Parts" and assembly name "MyParts" give
                            // "My.Parts.EntityGridPart, MyParts".
                            if (UseAssemblyQualifiedTypeName && !string.IsNullOrEmpty(WebPartsAssemblyName))
                                typeName += ", " + WebPartsAssemblyName;

                            list = (EntityGridPart)this.ImportWebPart(mgr, entity, pageType, "Header", 0, typeName);

                            // The IDs "Selected Entity" and "Entity" must match the connection
                            // point IDs the parts expose; a mismatch yields null, which is passed
                            // to SPConnectWebParts unchanged.
                            provider = GetProviderConnectionPoint(mgr, list, "Selected Entity");
                        }
                        else
                        {
                            optional = false;
                        }
                        if (form == null)
                        {
                            string typeName = this.WebPartsNamespace + "." + typeof(EntityFormPart).Name;
                            if (UseAssemblyQualifiedTypeName && !string.IsNullOrEmpty(WebPartsAssemblyName))
                                typeName += ", " + WebPartsAssemblyName;

                            form = (EntityFormPart)this.ImportWebPart(mgr, entity, pageType, "Header", 1, typeName);
                            consumer = GetConsumerConnectionPoint(mgr, form, "Entity");
                        }
                        else
                        {
                            optional = false;
                        }

                        if (optional)
                        {
                            mgr.SPConnectWebParts(list, provider, form, consumer);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A null webUrl makes CreateDocLib open the site's root web.
        /// </summary>
        public SPDocumentLibrary CreateDocLib(string siteUrl)
        {
            return CreateDocLib(siteUrl, null);
        }

        /// <summary>
        /// An empty siteUrl falls back to the current SPContext site. Otherwise an SPSite is opened
        /// for the URL and disposed after use. GalreToRuntimeException instances pass through
        /// unchanged; every other exception is wrapped with a message that includes the site URL
        /// when one was given.
        /// </summary>
        public virtual SPDocumentLibrary CreateDocLib(string siteUrl, string webUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    if (SPContext.Current == null)
                        throw new GalreToRuntimeException(SR.GetString("missingSiteUrlArgument"));

                    if (SPContext.Current.Site == null)
                        throw new GalreToRuntimeException(SR.GetString("missingSiteUrlArgument"));
                    
                    // The context's site is not wrapped in using, because it belongs to the
                    // request context rather than to this method.
                    return CreateDocLib(SPContext.Current.Site, webUrl);
                }

                try
                {
                    using (SPSite site = new SPSite(siteUrl))
                    {
                        return CreateDocLib(site, webUrl);
                    }
                }
                catch (FileNotFoundException e)
                {
                    // When the process token is UAC-limited, a FileNotFoundException from opening
                    // the site is re-raised with a UAC-specific message. Otherwise it is rethrown
                    // and wrapped by the outer catch.
                    if (GalreToContext.GetTokenElevationType() == GalreTo.Runtime.Utilities.TokenElevationType.Limited)
                        throw new GalreToRuntimeSharePointException(SR.GetString("siteAccessErrorUac", siteUrl), e);
                    throw;
                }
            }
            catch (Exception e)
            {
                if (e is GalreToRuntimeException)
                    throw;

                if (!string.IsNullOrEmpty(siteUrl))
                    throw new GalreToRuntimeSharePointException(SR.GetString("errorCreatingDocLib", siteUrl), e);

                throw new GalreToRuntimeSharePointException(SR.GetString("errorCreatingDocLib2"), e);
            }
        }

        /// <summary>
        /// Matches InternalName case-insensitively with ordinal rules and returns null when no
        /// template matches.
        /// </summary>
        public static SPListTemplate GetDocLibTemplateByInternalName(SPWeb web, string internalName)
        {
            if (web == null)
                throw new ArgumentNullException("web");

            foreach (SPListTemplate t in web.ListTemplates)
            {
                if (string.Compare(t.InternalName, internalName, StringComparison.OrdinalIgnoreCase) == 0)
                    return t;
            }
            return null;
        }

        protected virtual string GetDocLibName()
        {
            // The resource is ignored when it is empty or equals its own key "DocLibName"; the
            // project default namespace is used instead.
            string docLibName = Project.GetGlobalResourceString("DocLibName");
            if (string.IsNullOrEmpty(docLibName) || docLibName == "DocLibName")
            {
                return Project.DefaultNamespace;
            }
            return docLibName;
        }

        /// <summary>
        /// Finds the library by title in the root web or in the web named by webUrl, creating it
        /// when absent. A same-named list that is not a document library throws. Entity pages are
        /// created on every call, whether the library is new or existing.
        /// </summary>
        public virtual SPDocumentLibrary CreateDocLib(SPSite site, string webUrl)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            string docLibName = GetDocLibName();

            Log("Creating doc lib '" + docLibName + "'");

            Log("Site: " + site.Url);

            SPDocumentLibrary lib;
            using (SPWeb web = string.IsNullOrEmpty(webUrl) ? site.OpenWeb() : site.OpenWeb(webUrl))
            {
                Log("Web: " + web.Url);
                SPList list;
                try
                {
                    // An ArgumentException from the title indexer is treated as "no such list".
                    list = web.Lists[docLibName];
                }
                catch(ArgumentException)
                {
                    list = null;
                }
                if (list == null)
                {
                    SPListTemplate listTemplate = GetDocLibTemplateByInternalName(web, "doclib");
                    if (listTemplate == null)
                        throw new GalreToRuntimeException(SR.GetString("docLibListTemplateNotFound", web.Url));

                    // find webpartpage doctype
                    SPDocTemplate docType = null;
                    foreach (SPDocTemplate dt in web.DocTemplates)
                    {
                        if (dt.Type == 106)
                        {
                            docType = dt;
                            break;
                        }
                    }
                    if (docType == null)
                        throw new GalreToRuntimeException(SR.GetString("webPartPageDocTemplateNotFound", web.Url));

                    // create the library with webpartpage as doctype
                    Guid id = web.Lists.Add(docLibName, null, null, listTemplate.FeatureId.ToString(), (int)listTemplate.Type, docType.Type.ToString(), SPListTemplate.QuickLaunchOptions.On);
                    // After the add, the web is updated and the list is fetched again by its
                    // returned GUID, then cast to SPDocumentLibrary.
                    web.Update();
                    lib = (SPDocumentLibrary)web.Lists[id];
                }
                else
                {
                    lib = list as SPDocumentLibrary;
                    if (lib == null)
                        throw new GalreToRuntimeException(SR.GetString("docLibNotADocLib", web.Url));
                }

                Log("DocLib:" + lib.RootFolder.Name);

                // create views
                CreateEntityPages(lib);
                return lib;
            }
        }

        /// <summary>
        /// Entities with the LightWeight flag set in Options are skipped; every other entity gets
        /// its pages.
        /// </summary>
        protected virtual void CreateEntityPages(SPDocumentLibrary docLib)
        {
            foreach (GalreToEntityDescriptor entity in Project.Entities)
            {
                if ((entity.Options & EntityOptions.LightWeight) == 0)
                {
                    CreatePages(docLib, entity);
                }
            }
        }

        /// <summary>
        /// null by default, so no assembly name is appended unless a subclass overrides it.
        /// </summary>
        protected virtual string WebPartsAssemblyName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The values start at 1 and are sent to the batch as integers by CreateWebPartPage.
        /// </summary>
        public enum WebPartPageTemplate
        {
            FullPageVertical = 1,
            HeaderFooter3Columns = 2,
            HeaderLeftColumnBody = 3,
            HeaderRightColumnBody = 4,
            HeaderFooter2Columns4Rows = 5,
            HeaderFooter4ColumnsTopRows = 6,
            LeftColumnHeaderFooterTopRow3Columns = 7,
            RightColumnHeaderFooterTopRow3Columns = 8,
        }
    }
}
