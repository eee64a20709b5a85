// Stand-in for Microsoft.SharePoint.dll (namespace Microsoft.SharePoint): the SharePoint host's object model, members GalreTo.Runtime.SharePoint calls.
// SharePoint is a host program that can't be had here; SPContext.Current is null unless a host (or a test) sets it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Web;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The site and web of the current request; a host sets <see cref="Current"/>.</summary>
    public class SPContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPContext";

        public SPContext(SPSite site, SPWeb web)
        {
            Site = site;
            Web = web;
        }

        public static SPContext Current
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Items[ItemKey] as SPContext : null; }
            // SharePoint's own SPContext.Current is read-only and filled in by SharePoint for each
            // request; here a host or test stores it in HttpContext.Items, so setting it outside a
            // request fails because HttpContext.Current is null.
            set { HttpContext.Current.Items[ItemKey] = value; }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public class SPSite : IDisposable
    {
        private readonly Dictionary<string, SPWeb> _webs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The constructor reaches no server, so any URL gives a site with a single root web;
        /// SharePoint's constructor looks the site up in the farm and throws if none is found
        /// there.
        /// </summary>
        public SPSite(string url)
        {
            Url = url;
            RootWeb = new SPWeb(this, url);
            _webs[string.Empty] = RootWeb;
        }

        public string Url { get; private set; }
        public SPWeb RootWeb { get; private set; }

        public SPWeb OpenWeb()
        {
            // Gives the same root web object on every call, where SharePoint returns a new SPWeb
            // for the site's URL each time, which the caller must dispose.
            return RootWeb;
        }

        public SPWeb OpenWeb(string strUrl)
        {
            SPWeb web;
            // Any path makes a web on first use and later calls get that cached object, where
            // SharePoint opens a new SPWeb on each call.
            if (!_webs.TryGetValue(strUrl ?? string.Empty, out web))
            {
                web = new SPWeb(this, Url.TrimEnd('/') + "/" + strUrl.Trim('/'));
                _webs[strUrl] = web;
            }
            return web;
        }

        /// <summary>
        /// Releases nothing, unlike SharePoint's SPSite, which frees the unmanaged resources it
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        public SPWeb(SPSite site, string url)
        {
            Site = site;
            Url = url;
            Lists = new SPListCollection(this);
            ListTemplates = new List<SPListTemplate>();
            DocTemplates = new List<SPDocTemplate>();
            Users = new SPUserCollection();
            Groups = new SPGroupCollection();
            // Follows the machine's UI culture, where SharePoint gives the language the web was
            // created with.
            Language = (uint)CultureInfo.CurrentUICulture.LCID;
        }

        public SPSite Site { get; private set; }
        public string Url { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }
        public SPListCollection Lists { get; private set; }
        public IList<SPListTemplate> ListTemplates { get; private set; }
        public IList<SPDocTemplate> DocTemplates { get; private set; }
        public SPUser CurrentUser { get; set; }
        public SPUserCollection Users { get; private set; }
        public SPGroupCollection Groups { get; private set; }
        public uint Language { get; set; }

        /// <summary>
        /// Saves nothing; SharePoint's Update writes the web's changed properties to its content
        /// database.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Runs a batch of list commands; the stand-in knows the NewWebPage command only: it adds the page file
        /// (Title.aspx) to the library folder named by RelativeFolderPath.
        /// </summary>
        public string ProcessBatchData(string strBatchData)
        {
            System.Xml.XmlDocument batch = new System.Xml.XmlDocument();
            batch.LoadXml(strBatchData);
            System.Xml.XmlNode listNode = batch.SelectSingleNode("//SetList");
            SPList list = listNode != null ? Lists[new Guid(listNode.InnerText)] : null;
            if (list == null || Var(batch, "Cmd") != "NewWebPage")
                return "<Result Code=\"-2147024809\"><ErrorText>The stand-in runs NewWebPage commands on known lists only.</ErrorText></Result>";

            SPFolder folder = list.RootFolder;
            string relativePath = Var(batch, "RelativeFolderPath");
            if (!string.IsNullOrEmpty(relativePath))
            {
                foreach (string name in relativePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    folder = folder.SubFolders[name] ?? folder.SubFolders.Add(name);
                }
            }

            string fileName = Var(batch, "Title") + ".aspx";
            if (folder.Files[fileName] != null && !string.Equals(Var(batch, "Overwrite"), "true", StringComparison.OrdinalIgnoreCase))
                return "<Result Code=\"-2130575257\"><ErrorText>A file or folder with this name already exists.</ErrorText></Result>";

            if (folder.Files[fileName] == null)
            {
                folder.Files.Add(fileName);
            }
            return "<Result Code=\"0\"></Result>";
        }

        private static string Var(System.Xml.XmlDocument batch, string name)
        {
            System.Xml.XmlNode node = batch.SelectSingleNode("//SetVar[@Name='" + name + "']");
            return node != null ? node.InnerText : null;
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(string fullOrRelativeUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            // The scope argument is ignored here; SharePoint returns a manager for the shared or
            // personal view that the scope names.
            return new SPLimitedWebPartManager(fullOrRelativeUrl);
        }

        public void Dispose()
        {
        }
    }

    public abstract class SPPrincipal
    {
        public string Name { get; set; }
        public int ID { get; set; }
    }

    public class SPUser : SPPrincipal, IPrincipal
    {
        public SPUser()
        {
            Groups = new SPGroupCollection();
        }

        public string LoginName { get; set; }
        public bool IsSiteAdmin { get; set; }
        public SPGroupCollection Groups { get; private set; }

        IIdentity IPrincipal.Identity
        {
            get { return new GenericIdentity(LoginName ?? Name ?? string.Empty); }
        }

        bool IPrincipal.IsInRole(string role)
        {
            return Groups[role] != null;
        }
    }

    public class SPGroup : SPPrincipal
    {
        public string Description { get; set; }
    }

    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> _users = new List<SPUser>();

        public SPUser this[string loginName]
        {
            get { return _users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count { get { return _users.Count; } }

        public void Add(SPUser user)
        {
            _users.Add(user);
        }

        public IEnumerator GetEnumerator()
        {
            return _users.GetEnumerator();
        }
    }

    public class SPGroupCollection : IEnumerable
    {
        private readonly List<SPGroup> _groups = new List<SPGroup>();

        public SPGroup this[string name]
        {
            get { return _groups.Find(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count { get { return _groups.Count; } }

        public void Add(SPGroup group)
        {
            _groups.Add(group);
        }

        public IEnumerator GetEnumerator()
        {
            return _groups.GetEnumerator();
        }
    }

    public class SPList
    {
        public SPList(SPWeb parentWeb, string title)
        {
            ParentWeb = parentWeb;
            Title = title;
            // A new ID for each object made, where SharePoint reads the stored list's ID.
            ID = Guid.NewGuid();
            RootFolder = new SPFolder(parentWeb, title, title, this as SPDocumentLibrary);
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFolder RootFolder { get; private set; }
    }

    public class SPDocumentLibrary : SPList
    {
        public SPDocumentLibrary(SPWeb parentWeb, string title) : base(parentWeb, title)
        {
        }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb _web;
        private readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public SPList this[string title]
        {
            get { return _lists.Find(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPList this[Guid id]
        {
            get { return _lists.Find(l => l.ID == id); }
        }

        public SPList this[SPDocumentLibrary library]
        {
            get { return library; }
        }

        /// <summary>Adds a document library (the only kind of list the runtime creates).</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType, SPListTemplate.QuickLaunchOptions quickLaunchOptions)
        {
            // Only the title is used, and every call makes a document library whatever the
            // template type, where SharePoint builds a list from the given template, URL and
            // feature.
            SPDocumentLibrary library = new SPDocumentLibrary(_web, title);
            _lists.Add(library);
            return library.ID;
        }

        public IEnumerator GetEnumerator()
        {
            return _lists.GetEnumerator();
        }
    }

    public class SPFolder
    {
        internal SPFolder(SPWeb web, string name, string url, SPDocumentLibrary library)
        {
            ParentWeb = web;
            Name = name;
            Url = url;
            ContainingDocumentLibrary = library;
            SubFolders = new SPFolderCollection(this);
            Files = new SPFileCollection(this);
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPDocumentLibrary ContainingDocumentLibrary { get; internal set; }

        public string ServerRelativeUrl
        {
            get { return "/" + Url.TrimStart('/'); }
        }

        /// <summary>
        /// Saves nothing, unlike SharePoint's SPFolder.Update, which stores the folder's changes.
        /// </summary>
        public void Update()
        {
        }
        public SPFolderCollection SubFolders { get; private set; }
        public SPFileCollection Files { get; private set; }
    }

    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder _parent;
        private readonly List<SPFolder> _folders = new List<SPFolder>();

        internal SPFolderCollection(SPFolder parent)
        {
            _parent = parent;
        }

        public SPFolder this[string name]
        {
            get { return _folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count { get { return _folders.Count; } }

        public SPFolder Add(string name)
        {
            SPFolder folder = new SPFolder(_parent.ParentWeb, name, _parent.Url + "/" + name, _parent.ContainingDocumentLibrary);
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.GetEnumerator();
        }
    }

    public class SPFile
    {
        internal SPFile(SPFolder parentFolder, string name)
        {
            ParentFolder = parentFolder;
            Name = name;
            Url = parentFolder.Url + "/" + name;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SPFolder ParentFolder { get; private set; }

        public SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return new SPLimitedWebPartManager(Url);
        }
    }

    public class SPFileCollection : IEnumerable
    {
        private readonly SPFolder _parent;
        private readonly List<SPFile> _files = new List<SPFile>();

        internal SPFileCollection(SPFolder parent)
        {
            _parent = parent;
        }

        public SPFile this[string name]
        {
            get { return _files.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count { get { return _files.Count; } }

        public SPFile Add(string name)
        {
            SPFile file = new SPFile(_parent, name);
            _files.Add(file);
            return file;
        }

        public IEnumerator GetEnumerator()
        {
            return _files.GetEnumerator();
        }
    }

    public class SPListTemplate
    {
        public enum QuickLaunchOptions
        {
            Off,
            On,
            Default,
        }

        public string Name { get; set; }
        public string InternalName { get; set; }
        public Guid FeatureId { get; set; }
        public int Type { get; set; }
    }

    public class SPDocTemplate
    {
        public string Name { get; set; }
        public int Type { get; set; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code; the stand-in has no other account to run it under.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public class SPLanguage
    {
        public SPLanguage(CultureInfo culture)
        {
            DisplayName = culture.DisplayName;
            LCID = culture.LCID;
        }

        public string DisplayName { get; private set; }
        public int LCID { get; private set; }
    }

    public static class SPRegionalSettings
    {
        public static SPLanguage GlobalServerLanguage
        {
            get { return new SPLanguage(CultureInfo.InstalledUICulture); }
        }

        public static IEnumerable GlobalInstalledLanguages
        {
            // Lists only the server's own language, where SharePoint lists every installed
            // language pack.
            get { return new SPLanguage[] { GlobalServerLanguage }; }
        }
    }
}
