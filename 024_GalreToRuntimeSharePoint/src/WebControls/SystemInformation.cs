/*
 * Diagnostic web part that shows runtime settings as a series of two-column tables.
 * CreateChildControls first adds a button that unloads the application domain. If a subclass
 * supplies a Project, it then adds a project and store table. Tables follow for the current user,
 * the operating system and process, ASP.NET configuration including a recursive listing of the bin
 * folder, and the SharePoint server. AddInfoTable appends each table with a bold header row, and
 * AddInfo adds one label/value row, flattening non-string enumerables into comma-separated text.
 * Some rows or sections are skipped or left blank when their configuration section is absent or
 * their lookup throws.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Diagnostics;
using System.Resources;
using System.Text;
using System.Security.Principal;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.Management;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Net.Configuration;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using System.Collections;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.SharePoint;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class SystemInformation : WebPart, IProjectObject
    {
        public SystemInformation()
        {
            Title = "System Information";
        }

        /// <summary>
        /// Returns null here, so the project table is left out unless a subclass overrides this.
        /// </summary>
        public virtual GalreToProjectDescriptor Project
        {
            get { return null; }
        }

        protected virtual void OnButtonClick(object sender, EventArgs e)
        {
            // Unloading the AppDomain makes ASP.NET start the application afresh on the next
            // request, which drops every in-memory cache.
            HttpRuntime.UnloadAppDomain();
        }

        protected override void CreateChildControls()
        {
            Controls.Add(new LiteralControl("<BR/>"));

            Button button = new Button();
            button.Click += new EventHandler(OnButtonClick);
            button.Text = "Restart AppDomain";
            button.Width = Unit.Pixel(150);
            button.ToolTip = "This will reset all cached information";
            button.CssClass = "ms-ButtonHeightWidth";
            Controls.Add(button);

            if (Project != null)
            {
                Table iTable = AddInfoTable("GalreTo Project '" + Project.DefaultNamespace + "'");
                // The store context is looked up by the project's default store name. Its
                // configuration supplies the blob and persistence rows that follow.
                GalreToContext context = GalreToContext.Get(Project.DefaultStoreName);
                AddInfo(iTable, "Default Store", Project.DefaultStoreName);
                AddInfo(iTable, "Blob Handler Path", Project.BlobHandlerPath);
                AddInfo(iTable, "Blob Cache Enabled", context.Configuration.BinaryServices.IsCacheEnabled);
                AddInfo(iTable, "Blob Cache Path", context.Configuration.BinaryServices.CacheDirectoryPath);
                AddInfo(iTable, "Blob Icons Cache Path", context.Configuration.BinaryServices.IconCacheDirectoryPath);
                AddInfo(iTable, "Blob Type Name", context.Configuration.BinaryServices.TypeName);
                AddInfo(iTable, "Persistence Hook", context.Configuration.PersistenceHook);
                AddInfo(iTable, "Persistence Type Name", context.Configuration.PersistenceTypeName);
                AddInfo(iTable, "Persistence Command Timeout", context.Configuration.CommandTimeout);
                AddInfo(iTable, "Persistence Auto Enlist Transaction", context.Persistence.AutoEnlistTransaction);
                AddInfo(iTable, "Global Lcid", Project.Configuration.GlobalLcid);
                AddInfo(iTable, "Default Culture", Project.DefaultCulture);
                // Cultures are joined by their Name property with ', ', for example 'en-US,
                // fr-FR'.
                AddInfo(iTable, "Declared Cultures", ConvertUtilities.ConcatenateCollection(Project.Cultures, "Name", ", "));
                AddInfo(iTable, "Virtual Controls Cache Timeout", Project.Configuration.CacheTimerTimeout);
                AddInfo(iTable, "Dump Virtual Code", Project.Configuration.DumpVirtualCode);
                AddInfo(iTable, "Office List Base Url", Project.Configuration.OfficeListBaseUrl);
                AddInfo(iTable, "Page Traces", Project.Configuration.PageTraces);
                AddInfo(iTable, "Run With Elevated Privileges", Project.Configuration.RunWithElevatedPrivileges);
                AddInfo(iTable, "Show Validation Stack Trace", Project.Configuration.ShowValidationStackTrace);
                AddInfo(iTable, "Virtual Code Encoding", Project.Configuration.VirtualCodeEncoding.HeaderName);
                AddInfo(iTable, "Display Tabs As Groups", Project.Configuration.DisplayTabsAsGroups);
            }

            Table uTable = AddInfoTable("Current User");
            // Lists the Windows, ASP.NET and SharePoint views of the current caller side by side.
            // These rows need a current SharePoint context (SPContext.Current).
            AddInfo(uTable, "Windows Identity", GalreToUser.Get(GalreToUserIdentityType.WindowsIdentity).Name);
            AddInfo(uTable, "ASP.Net Identity", HttpContext.Current.User.Identity.Name);
            AddInfo(uTable, "SharePoint Identity Name", SPContext.Current.Web.CurrentUser.Name);
            AddInfo(uTable, "SharePoint Identity Login", SPContext.Current.Web.CurrentUser.LoginName);
            AddInfo(uTable, "SharePoint Identity ID", SPContext.Current.Web.CurrentUser.ID);
            AddInfo(uTable, "SharePoint Identity Site Admin", SPContext.Current.Web.CurrentUser.IsSiteAdmin);
            // The current SharePoint user's roles, joined with ', '.
            AddInfo(uTable, "SharePoint Roles", ConvertUtilities.Concatenate(EntityPartAuthorization.GetRoles(SPContext.Current.Web.CurrentUser), ", "));

            Table sTable = AddInfoTable("Windows System");
            AddInfo(sTable, "Version", Environment.OSVersion.ToString());
            AddInfo(sTable, "CLR Version", Environment.Version.ToString());
            AddInfo(sTable, "Processor Count", Environment.ProcessorCount);
            AddInfo(sTable, "Machine Name", Environment.MachineName);
            AddInfo(sTable, "Process Bitness", GalreToContext.BitnessDescription);
            // Working set in bytes, divided twice by 1024 with integer division. For example,
            // 157,286,400 bytes gives 150 Mb.
            AddInfo(sTable, "Process Working Set", (Environment.WorkingSet / 1024 / 1024) + " Mb");

            Table wTable = AddInfoTable("ASP.Net");
            // ConfigurationManager.GetSection returns null when the section is not found, and its
            // rows are then skipped.
            CompilationSection compilation = (CompilationSection)ConfigurationManager.GetSection("system.web/compilation");
            if (compilation != null)
            {
                AddInfo(wTable, "Compilation Debug", compilation.Debug);
                AddInfo(wTable, "Compilation Temp Directory", compilation.TempDirectory);
            }
            System.Net.Configuration.MailSettingsSectionGroup mail;
            // Mail settings are read by opening the configuration at '~\web.config' through
            // WebConfigurationManager, not through ConfigurationManager.GetSection. Each nested
            // part is null-checked before use.
            System.Net.Configuration.NetSectionGroup group = System.Net.Configuration.NetSectionGroup.GetSectionGroup(WebConfigurationManager.OpenWebConfiguration("~\\web.config"));
            if (group != null)
            {
                mail = group.MailSettings;
                if (mail != null && mail.Smtp != null)
                {
                    AddInfo(wTable, "Smtp Delivery Method", mail.Smtp.DeliveryMethod);
                    AddInfo(wTable, "Smtp From", mail.Smtp.From);
                    if (mail.Smtp.Network != null)
                    {
                        AddInfo(wTable, "Smtp Network Host", mail.Smtp.Network.Host);
                        AddInfo(wTable, "Smtp Network Port", mail.Smtp.Network.Port);
                        AddInfo(wTable, "Smtp Network UserName", mail.Smtp.Network.UserName);
                    }
                }
            }


            TrustSection trust = (TrustSection)ConfigurationManager.GetSection("system.web/trust");
            if (trust != null)
            {
                // The role-provider row sits inside the trust check, so it appears only when the
                // trust section was found.
                AddInfo(wTable, "Role Provider Enabled", Roles.Enabled);
                AddInfo(wTable, "Trust Level", trust.Level);
                AddInfo(wTable, "Trust Origin Url", trust.OriginUrl);
            }

            IdentitySection identity = (IdentitySection)ConfigurationManager.GetSection("system.web/identity");
            if (identity != null)
            {
                AddInfo(wTable, "Identity Impersonation", identity.Impersonate);
            }

            HttpHandlersSection handlers = (HttpHandlersSection)ConfigurationManager.GetSection("system.web/httpHandlers");
            StringBuilder sb = new StringBuilder();
            if (handlers != null)
            {
                foreach (HttpHandlerAction handler in handlers.Handlers)
                {
                    // These two handler types only refuse requests, so they are left out of the
                    // list.
                    if (handler.Type == "System.Web.HttpForbiddenHandler" ||
                        handler.Type == "System.Web.HttpMethodNotAllowedHandler")
                        continue;
                    // Entries are separated by <br> so each handler shows on its own line.
                    // TableCell.Text is written without HTML encoding.
                    if (sb.Length > 0)
                        sb.Append("<br>");
                    sb.Append("Verb='" + handler.Verb + "' Path='" + handler.Path + "' Type='" + handler.Type + "'");
                }
            }
            // A StringBuilder is not enumerable, so AddInfo writes it through ToString. An empty
            // builder gives an empty cell.
            AddInfo(wTable, "Http Handlers", sb);

            HttpModulesSection modules = (HttpModulesSection)ConfigurationManager.GetSection("system.web/httpModules");
            sb = new StringBuilder();
            if (modules != null)
            {
                foreach (HttpModuleAction module in modules.Modules)
                {
                    if (sb.Length > 0)
                        sb.Append("<br/>");
                    sb.Append("Name='" + module.Name + "' Type='" + module.Type + "'");
                }
            }
            AddInfo(wTable, "Http Modules", sb);

            GlobalizationSection globalization = SharePointUtilities.GetGlobalizationSection();
            if (globalization != null)
            {
                AddInfo(wTable, "Globalization Culture", globalization.Culture);
                AddInfo(wTable, "Globalization UI Culture", globalization.UICulture);
                AddInfo(wTable, "Globalization Enable Client Based Culture", globalization.EnableClientBasedCulture);
                AddInfo(wTable, "Globalization Enable Best Fit Response Encoding", globalization.EnableBestFitResponseEncoding);
                AddInfo(wTable, "Globalization File Encoding", globalization.FileEncoding.HeaderName);
                AddInfo(wTable, "Globalization Response Encoding", globalization.ResponseEncoding.HeaderName);
            }

            try
            {
                // The header cells are written first, and AddDirectory appends one table row per
                // file after them.
                sb = new StringBuilder("<table cellpadding='2' cellspacing='2' border='0'>");
                sb.Append("<th align='left'>File Name</th>");
                sb.Append("<th align='right'>Size</th>");
                sb.Append("<th>Last Write Time</th>");
                sb.Append("<th>Product Version</th>");
                sb.Append("<th>File Version</th>");
                sb.Append("<th align='left'>Assembly Name</th>");

                // The listing starts at the bin folder under the application base, and the same
                // path is passed as the root for relative names.
                string root = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "bin");
                AddInfo(wTable, "Bin Path", root);
                AddDirectory(sb, root, root);
            }
            catch
            {
                // Any exception from the listing discards the partial table. A Bin Path row added
                // before the failure stays, but no Bin Content row follows.
                sb = new StringBuilder();
            }

            // Only a listing that completed has content here. The closing tag is added once, after
            // all recursion.
            if (sb.Length > 0)
            {
                sb.Append("</table>");
                AddInfo(wTable, "Bin Content", sb);
            }

            // Server-level table: all roles joined with ',' and no space, the local server role,
            // the farm build, and language settings.
            Table spServerTable = AddInfoTable("SharePoint Server");
            string roles;
            try
            {
                // If the role lookup fails, the row is shown with an empty value instead of
                // stopping the part.
                roles = ConvertUtilities.Concatenate(EntityPartAuthorization.GetAllRoles(false), ",");
            }
            catch
            {
                roles = null;
            }
            AddInfo(spServerTable, "SharePoint Roles", roles);
            AddInfo(spServerTable, "Server Role", SPServer.LocalServerRole);
            AddInfo(spServerTable, "Build Version", SPFarm.Local.BuildVersion);
            AddInfo(spServerTable, "Assembly Version", SharePointUtilities.GetSharePointVersion());
            int lang = SharePointUtilities.GetSharePointLanguage();
            // Shows the LCID with the culture's native name, for example '1033 = English (United
            // States)'.
            AddInfo(spServerTable, "Current Web Language", lang + " = " + CultureInfo.GetCultureInfo(lang).NativeName);
            AddInfo(spServerTable, "Server Language", SPRegionalSettings.GlobalServerLanguage.DisplayName);
            AddInfo(spServerTable, "Installed Languages", ConvertUtilities.ConcatenateCollection(SPRegionalSettings.GlobalInstalledLanguages, "DisplayName", ", "));
        }

        /// <summary>
        /// Appends one row per file in path, then recurses depth-first into each subfolder, keeping
        /// the same rootPath. An error on one file skips only that file. An error while listing a
        /// folder goes up to the caller's catch.
        /// </summary>
        private static void AddDirectory(StringBuilder sb, string path, string rootPath)
        {
            FileInfo info;
            FileVersionInfo fileVersion;
            string assemblyName;
            foreach (string filePath in Directory.GetFiles(path))
            {
                try
                {
                    info = new FileInfo(filePath);

                    if (!info.Exists)
                        continue;

                    // A file with this name is left out of the listing in every folder.
                    if (String.Compare(info.Name, "_cf_md.config", StringComparison.OrdinalIgnoreCase) == 0) // we don't want to expose this sensible information
                        continue;

                    sb.Append("<tr>");
                    sb.Append("<td>");
                    // The path is made relative against rootPath followed by a '\x' entry, which
                    // is a path inside the root folder.
                    sb.Append(IOUtilities.PathMakeRelative(rootPath + "\\x", info.FullName));

                    sb.Append("</td><td align='right'>");
                    sb.Append(info.Length);

                    sb.Append("</td><td>");
                    sb.Append(info.LastWriteTime);

                    sb.Append("</td><td>");

                    // Reset for each file so that a failed version read never reuses the previous
                    // file's values.
                    fileVersion = null;
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(info.FullName);
                    }
                    catch
                    {
                    }
                    if (fileVersion != null)
                    {
                        sb.Append(fileVersion.ProductVersion);
                        sb.Append("</td><td>");

                        sb.Append(fileVersion.FileVersion);
                        sb.Append("</td><td>");
                    }

                    // Only .dll files are probed for an assembly name. A failed or empty result
                    // leaves that part of the cell blank.
                    if (String.Compare(info.Extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        assemblyName = null;
                        try
                        {
                            assemblyName = StrongName.GetAssemblyName(info.FullName, true);
                        }
                        catch
                        {
                        }
                        if (!string.IsNullOrEmpty(assemblyName))
                        {
                            sb.Append(assemblyName);
                        }
                    }
                    sb.Append("</td></tr>");
                }
                catch
                {
                }
            }

            foreach (string dir in Directory.GetDirectories(path))
            {
                AddDirectory(sb, dir, rootPath);
            }
        }

        private static void AddInfo(Table table, string name, object value)
        {
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableCell cell = new TableCell();
            cell.CssClass = "ms-formlabel";
            cell.Width = Unit.Pixel(190);
            if (table.Rows.Count == 1)
            {
                cell.Style["border-top"] = "none";
            }
            row.Cells.Add(cell);
            cell.Text = name;

            cell = new TableCell();
            cell.CssClass = "ms-formbody";
            row.Cells.Add(cell);
            // A null value leaves the value cell empty.
            if (value != null)
            {
                // Strings and char arrays are enumerable but are written whole. Other enumerables
                // become a comma list of each item's text, so a list {1, 2, 3} shows '1, 2, 3'.
                if (!(value is string) && !(value is char[]))
                {
                    IEnumerable enumerable = value as IEnumerable;
                    if (enumerable != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (object v in enumerable)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }
                            sb.Append(v);
                        }
                        value = sb.ToString();
                    }
                }
                cell.Text = value.ToString();
            }
        }

        /// <summary>
        /// Adds the table to Controls at once, so tables appear in the order they are created. The
        /// header cell spans both the label and value columns.
        /// </summary>
        private Table AddInfoTable(string name)
        {
            Table table = new Table();
            table.CellSpacing = 0;
            table.CellPadding = 0;
            table.CssClass = "ms-formtable";
            table.BorderStyle = BorderStyle.None;
            table.BorderWidth = 0;
            table.Style["margin-top"] = "8px";
            Controls.Add(table);
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableHeaderCell cell = new TableHeaderCell();
            cell.CssClass = "ms-formbody";
            cell.HorizontalAlign = HorizontalAlign.Left;
            cell.BorderWidth = Unit.Pixel(2);
            cell.Font.Bold = true;
            cell.Text = name;
            cell.ColumnSpan = 2;
            row.Cells.Add(cell);
            return table;
        }
    }
}
