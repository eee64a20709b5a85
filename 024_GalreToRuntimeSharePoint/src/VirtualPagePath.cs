/*
 * Serves generated ASP.NET page markup for virtual paths shaped as
 * prefix/namespace/pageType/options.aspx?query. VirtualPagePath encodes a page type and option
 * flags as numeric path segments and parses them back, with the query string carried in an
 * EditableUri. VirtualPageFile, a VirtualFile, parses its path once in its constructor and picks a
 * builder per page type. It keeps the resulting markup in a field and hands it out from Open,
 * encoded with the project's configured encoding. Most builders extend a dialog master page shell
 * made by BuildPageStart; the property grid pages are standalone HTML documents. Any error during
 * construction becomes an HTML error message served as the page.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Hosting;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Holds a page type, option flags and a URI whose query string carries the parameters named by
    /// the constants below.
    /// </summary>
    public class VirtualPagePath
    {
        /// <summary>
        /// Short query string keys; the builders below read et, cet, mn and nl through these
        /// constants when checking required arguments and choosing optional buttons.
        /// </summary>
        public const string QueryStringEntityKeyParameter = "ek";
        public const string QueryStringRowVersionParameter = "rv";
        public const string QueryStringEntityTypeParameter = "et";
        public const string QueryStringChoiceEntityTypeParameter = "cet";
        public const string QueryStringFormNameParameter = "fn";
        public const string QueryStringViewNameParameter = "vn";
        public const string QueryStringMethodNameParameter = "mn";
        public const string QueryStringChoiceMethodNameParameter = "cm";
        public const string QueryStringSearchMethodNameParameter = "sm";
        public const string QueryStringSearchFormNameParameter = "sf";
        public const string QueryStringNullableParameter = "nl";
        public const string QueryStringMethodFilterParameter = "mf";
        public const string QueryStringFieldNameParameter = "fln";
        public const string QueryStringButtonNameParameter = "bn";

        public const string QueryStringEntityTypeParameterName = "etp";
        public const string QueryStringMethodNameParameterName = "mnp";
        public const string QueryStringReadOnlyParameter = "ro";
        public const string QueryStringOptionsParameter = "o";
        public const string QueryStringStorageIdParameter = "s";
        public const string QueryStringReloadParameter = "r";
        public const string QueryStringCloseParameter = "c";
        public const string QueryStringScrollPosX = "sx";
        public const string QueryStringScrollPosY = "sy";

        /// <summary>
        /// Created lazily by the Uri getter, so callers of Uri never see null.
        /// </summary>
        private GalreTo.Runtime.Web.Utilities.EditableUri _uri = null;

        public VirtualPagePath()
        {

        }
        
        /// <summary>
        /// The getter creates an empty EditableUri on first read. The setter is protected and is
        /// used by ParseVirtualPath to store the URI built from the raw request URL.
        /// </summary>
        public EditableUri Uri
        {
            get
            {
                if (_uri == null)
                    _uri = new EditableUri(); ;

                return _uri;
            }
            protected set
            {
                _uri = value;
            }
        }

        public VirtualPagePath(PageOptions options)
        {

        }

        /// <summary>
        /// Every generated path starts with this prefix followed by the project's default
        /// namespace.
        /// </summary>
        private const string VirtualPagePrefix = "/_layouts/_cfvp/";

        /// <summary>
        /// True only when the path starts with the prefix, the namespace and a slash; the
        /// comparison is case-sensitive, so with namespace Acme "/_layouts/_cfvp/Acme/3/0.aspx" is
        /// handled but "/_layouts/_cfvp/acme/3/0.aspx" is not.
        /// </summary>
        public static bool IsVirtualPathHandled(GalreToProjectDescriptor project, string virtualPath)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (virtualPath == null)
                return false;

            if (virtualPath.StartsWith(VirtualPagePrefix + project.DefaultNamespace + "/"))
                return true;

            return false;
        }

        /// <summary>
        /// Page type and options are written as invariant integers so Enum.Parse can read them
        /// back. For example, namespace Acme, a page type of value 3, options 0 and query
        /// "?et=Order" give "/_layouts/_cfvp/Acme/3/0.aspx?et=Order". With a null project the
        /// namespace segment is empty ("/_layouts/_cfvp//3/0.aspx"), which still keeps type and
        /// options at the segment positions ParseVirtualPath reads.
        /// </summary>
        public string BuildVirtualPath(GalreToProjectDescriptor project)
        {
            StringBuilder sb = new StringBuilder(VirtualPagePrefix);

            if (project != null)
                sb.Append(project.DefaultNamespace);

            sb.Append('/');
            sb.Append(((int)this.PageType).ToString(CultureInfo.InvariantCulture));
            sb.Append('/');
            sb.Append(((int)this.Options).ToString(CultureInfo.InvariantCulture));
            sb.Append(".aspx");

            // The query is appended only when it has content beyond a bare "?", and a leading "?"
            // is added if the stored query lacks one.
            if (this.Uri != null && !string.IsNullOrEmpty(this.Uri.Query) && this.Uri.Query != "?")
            {
                if (!this.Uri.Query.StartsWith("?"))
                    sb.Append('?');
                sb.Append(this.Uri.Query);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splitting "/_layouts/_cfvp/Acme/3/0.aspx" on '/' gives "", "_layouts", "_cfvp", "Acme",
        /// "3" and "0.aspx", so index 4 is the page type and index 5 minus its extension is the
        /// options. Fewer segments throw IndexOutOfRangeException, and a text that is neither a
        /// number nor an enum name throws ArgumentException. The query parameters come from rawUrl,
        /// not from virtualPath.
        /// </summary>
        public static VirtualPagePath ParseVirtualPath(string virtualPath, string rawUrl)
        {
            if (virtualPath == null)
                throw new ArgumentNullException("virtualPath");

            VirtualPagePath path = new VirtualPagePath();

            string[] paths = virtualPath.Split('/');

            path.PageType = (VirtualPageType) Enum.Parse(typeof(VirtualPageType), paths[4]);
            path.Options = (PageOptions) Enum.Parse(typeof(PageOptions), paths[5].Split('.')[0]);
            path.Uri = new EditableUri(rawUrl, UriKind.RelativeOrAbsolute);
            

            return path;
        }

        /// <summary>
        /// Flags enum with only None defined, so Options is 0 unless a path carries another number,
        /// which Enum.Parse accepts even if it is undefined.
        /// </summary>
        [Flags]
        public enum PageOptions
        {
            None = 0,
        }

        public PageOptions Options { get; set; }

        public VirtualPageType PageType { get; set; }
    }

    /// <summary>
    /// Virtual file whose content is page markup generated from its own virtual path.
    /// </summary>
    public class VirtualPageFile : VirtualFile, IProjectObject
    {
        private GalreToProjectDescriptor _project;
        private string _text;

        /// <summary>
        /// All markup is produced here, once per instance. A null project, an unparsable path, a
        /// missing query argument or a missing HttpContext all raise exceptions that the catch
        /// below turns into error text, so Open still serves a page.
        /// </summary>
        public VirtualPageFile(GalreToProjectDescriptor project, string virtualPath)
            : base(virtualPath)
        {
            _project = project;

            try
            {
                if (_project == null)
                    throw new ArgumentNullException("project");

                VirtualPagePath options = VirtualPagePath.ParseVirtualPath(virtualPath, HttpContext.Current.Request.RawUrl);

                // A page type without a case leaves the text null, and Open then returns an empty
                // stream.
                switch (options.PageType)
                {
                    case VirtualPageType.GridColumnsEdit:
                        this._text = BuildGridColumnsEditPage(options);
                        break;

                    case VirtualPageType.FormFieldsEdit:
                        this._text = BuildFormFieldsEditPage(options);
                        break;

                    case VirtualPageType.GridEntityChoice:
                        this._text = BuildGridEntityChoicePage(options);
                        break;

                    case VirtualPageType.EntityChoice:
                        this._text = BuildEntityChoicePage(options);
                        break;

                    case VirtualPageType.EntityShow:
                        this._text = BuildEntityShowPage(options);
                        break;

                    case VirtualPageType.GridFieldProperties:
                        this._text = BuildGridFieldPropertiesPage(options);
                        break;

                    case VirtualPageType.ButtonProperties:
                        this._text = BuildButtonPropertiesPage(options);
                        break;

                    case VirtualPageType.EntityCollectionChoice:
                        this._text = BuildEntityCollectionChoicePage(options);
                        break;

                    case VirtualPageType.EntityCollectionShow:
                        this._text = BuildEntityCollectionShowPage(options);
                        break;

                    case VirtualPageType.EntityRights:
                        this._text = BuildEntityRightsPage(options);
                        break;

                    case VirtualPageType.FormFieldProperties:
                        this._text = BuildFormFieldPropertiesPage(options);
                        break;

                    case VirtualPageType.ToolbarEdit:
                        this._text = BuildToolbarEditPage(options);
                        break;
                }

                // When the project configuration asks for it, the generated markup is also written
                // to the physical file the virtual path maps to; a failure there is caught below
                // and replaces the otherwise valid markup with error text.
                if (project.Configuration.DumpVirtualCode)
                {
                    string resolved = HttpContext.Current.Server.MapPath(virtualPath);
                    IOUtilities.PathDelete(resolved);
                    IOUtilities.PathCreateDirectory(resolved);
                    File.WriteAllText(resolved, this._text);
                }
            }
            catch (Exception ex)
            {
                // Both the path and the exception text are HTML-encoded before they are embedded
                // in the error page.
                this._text = "An error occured trying to parse '" + HttpUtility.HtmlEncode(virtualPath) + "' virtual page path:<br/><pre>" + HttpUtility.HtmlEncode(ex.ToString()) + "</pre>";
            }
        }

		/// <summary>
		/// Opens an asp:Content block for the master page placeholder with the given id; every call
		/// must be followed by EndContent, and the id is written without encoding.
		/// </summary>
		protected void StartContent(StringBuilder sb, string id)
		{
			if (sb == null)
				throw new ArgumentNullException("sb");

			sb.Append("<asp:Content contentplaceholderid=\"");
			sb.Append(id);
			sb.Append("\" runat=\"server\">");
		}

		protected void EndContent(StringBuilder sb)
		{
			if (sb == null)
				throw new ArgumentNullException("sb");
			
			sb.Append("</asp:Content>");
		}

		/// <summary>
		/// Starts a dialog page on the dialog master with Register directives for the cf,
		/// WebPartPages and project tag prefixes used by the builders. A null title is replaced by
		/// the localized "pageTitle" + PageType resource, for example pageTitleEntityChoice; the
		/// title is appended raw into both the header and description placeholders. The
		/// placeholders also receive the cf-wp.js script reference and an SPWebPartManager. The
		/// builder is returned so callers can add their own content blocks.
		/// </summary>
		protected virtual StringBuilder BuildPageStart(VirtualPagePath options, string title)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<%@ Page Language=\"C#\" MasterPageFile=\"~/_layouts/dialog.master\"%>");
            // Tags with the cf prefix resolve in the namespace of EntityDialogControl inside the
            // assembly of GridColumnsEditControl, so cf controls must live in that namespace and
            // assembly.
            GalreToFormDescriptor.Register.Append(sb, "cf", typeof(EntityDialogControl).Namespace, typeof(GridColumnsEditControl).Assembly.FullName);
            GalreToFormDescriptor.Register.Append(sb, "WebPartPages", "Microsoft.SharePoint.WebPartPages", "Microsoft.SharePoint");
            GalreToFormDescriptor.Register.Append(sb, "project", _project.WebPartsNamespace, _project.GetType().Assembly.GetName().Name);

            if (title == null && options != null)
                title = SR.GetString("pageTitle" + options.PageType);

			StartContent(sb, "PlaceHolderDialogHeaderPageTitle");
			sb.Append(title);
			EndContent(sb);

			StartContent(sb, "PlaceHolderDialogDescription");
			sb.Append(title);
			EndContent(sb);

			StartContent(sb, "PlaceHolderAdditionalPageHead");
			sb.Append("<script type=\"text/javascript\" language=\"javascript\" src=\"" + GalreTo.Runtime.Web.Utilities.WebUtilities.GetWebResourceUrl(typeof(EntityPart), "GalreTo.Runtime.SharePoint.Resources.cf-wp.js") + "\"></script>");
			EndContent(sb);

			StartContent(sb, "PlaceHolderHelpLink");
			sb.Append("<WebPartPages:SPWebPartManager ID=\"SPWebPartManager\" runat=\"server\"/>");
			EndContent(sb);

			return sb;
		}

		/// <summary>
		/// Select all and unselect all call allCheckBoxes on the client and return false, so they
		/// never post back; Reset and Add new post back, and all four buttons sit beside the main
		/// control whose id is _cf_c.
		/// </summary>
		protected virtual string BuildGridColumnsEditPage(VirtualPagePath options)
		{
			// configure global
			StringBuilder sb = BuildPageStart(options, null);

			StartContent(sb, "PlaceHolderAdditionalButton");
			sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px;padding-left:5px;\"><asp:Button runat=\"server\" UseSubmitBehavior=\"false\" id=\"ResetButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("resetButton") + "\"/></td>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px\"><asp:Button runat=\"server\" OnClientClick=\"allCheckBoxes(true);return false;\" UseSubmitBehavior=\"false\" id=\"SelectAllButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("selectAllButton") + "\"/></td>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px\"><asp:Button runat=\"server\" OnClientClick=\"allCheckBoxes(false);return false;\" UseSubmitBehavior=\"false\" id=\"UnselectAllButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("unselectAllButton") + "\"/></td>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px\"><asp:Button runat=\"server\" id=\"AddNewButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("addNewButton") + "\"/></td>");
			sb.Append("</tr></table>");
			EndContent(sb);

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "cf", typeof(GridColumnsEditControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		protected virtual string BuildFormFieldsEditPage(VirtualPagePath options)
		{
			// configure global
			StringBuilder sb = BuildPageStart(options, null);

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
            sb.Append("<div style=\"padding:5px;margin:5px;\">");
			GalreToFormDescriptor.StartControl(sb, "cf", typeof(FormFieldsEditControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			sb.Append("</div>");
			EndContent(sb);

			return sb.ToString();
		}

		protected virtual string BuildGridEntityChoicePage(VirtualPagePath options)
		{
			// configure global
			StringBuilder sb = BuildPageStart(options, null);

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "cf", typeof(GridEntityChoiceControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// Requires the et parameter or throws, which the constructor turns into error text. The
		/// title is an inline expression that HTML-encodes Request["et"] at request time. nl
		/// defaults to true, so the Unset button is added unless nl is false; its click sets
		/// window.returnValue to true and closes the dialog. The body control uses the project
		/// prefix, so it resolves from the project's web parts namespace.
		/// </summary>
		protected virtual string BuildEntityChoicePage(VirtualPagePath options)
		{
			// check options
			if (options == null)
				throw new ArgumentNullException("options");

			// get query string elements
			string entityTypeName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringEntityTypeParameter, null);

			if (string.IsNullOrEmpty(entityTypeName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringEntityTypeParameter, options.Uri.Uri));

			// configure global
			StringBuilder sb = BuildPageStart(options, "<%=System.Web.HttpUtility.HtmlEncode(Request[\"" + VirtualPagePath.QueryStringEntityTypeParameter + "\"])%>");

			// confiure web page
			bool nullable = options.Uri.Parameters.GetValue<bool>(VirtualPagePath.QueryStringNullableParameter, true);

            if (nullable)
            {
				StartContent(sb, "PlaceHolderAdditionalButton");
				sb.Append("<asp:Button OnClientClick=\"window.returnValue = true;window.close();\" runat=\"server\" UseSubmitBehavior=\"false\" id=\"UnsetButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("unsetButton") + "\"/>");
				EndContent(sb);
            }

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "project", typeof(EntityChoiceControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// Needs no query arguments; the body holds only the rights choice control with id _cf_c.
		/// </summary>
		protected virtual string BuildEntityRightsPage(VirtualPagePath options)
		{
			// configure global
			StringBuilder sb = BuildPageStart(options, null);

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "cf", typeof(EntityRightsChoiceControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// Like the entity choice page, this requires et and uses it for the title, but it has no
		/// Unset button and hosts the show control.
		/// </summary>
		protected virtual string BuildEntityShowPage(VirtualPagePath options)
		{
			// check options
			if (options == null)
				throw new ArgumentNullException("options");

			// get query string elements
			string entityTypeName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringEntityTypeParameter, null);

			if (string.IsNullOrEmpty(entityTypeName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringEntityTypeParameter, options.Uri.Uri));

			// configure global
			StringBuilder sb = BuildPageStart(options, "<%=System.Web.HttpUtility.HtmlEncode(Request[\"" + VirtualPagePath.QueryStringEntityTypeParameter + "\"])%>");

			// confiure web page
			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "project", typeof(EntityShowControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// Requires et, cet and mn, each missing one throwing with its own key; the title shows
		/// cet. An Apply button that posts back is added after the body control.
		/// </summary>
		protected virtual string BuildEntityCollectionChoicePage(VirtualPagePath options)
		{
			// check options
			if (options == null)
				throw new ArgumentNullException("options");

			// get query string elements
			string entityTypeName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringEntityTypeParameter, null);

			if (string.IsNullOrEmpty(entityTypeName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringEntityTypeParameter, options.Uri.Uri));

			string choiceEntityTypeName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringChoiceEntityTypeParameter, null);

			if (string.IsNullOrEmpty(choiceEntityTypeName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringChoiceEntityTypeParameter, options.Uri.Uri));

			string methodName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringMethodNameParameter, null);

			if (string.IsNullOrEmpty(methodName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringMethodNameParameter, options.Uri.Uri));

			// configure global
			StringBuilder sb = BuildPageStart(options, "<%=System.Web.HttpUtility.HtmlEncode(Request[\"" + VirtualPagePath.QueryStringChoiceEntityTypeParameter + "\"])%>");

			// confiure web page
			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "project", typeof(CollectionChoiceControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			StartContent(sb, "PlaceHolderAdditionalButton");
			sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px;padding-left:5px;\"><asp:Button runat=\"server\" id=\"ApplyButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("applyButton") + "\"/></td>");
			sb.Append("</tr></table>");
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// Only cet is checked here, while the title expression reads et at request time; the body
		/// reuses the project's entity choice control.
		/// </summary>
		protected virtual string BuildEntityCollectionShowPage(VirtualPagePath options)
		{
			// check options
			if (options == null)
				throw new ArgumentNullException("options");

			string choiceEntityTypeName = options.Uri.Parameters.GetValue<string>(VirtualPagePath.QueryStringChoiceEntityTypeParameter, null);

			if (string.IsNullOrEmpty(choiceEntityTypeName))
				throw new GalreToRuntimeSharePointException(SR.GetString("missingQueryArgument", VirtualPagePath.QueryStringChoiceEntityTypeParameter, options.Uri.Uri));

			// configure global
			StringBuilder sb = BuildPageStart(options, "<%=System.Web.HttpUtility.HtmlEncode(Request[\"" + VirtualPagePath.QueryStringEntityTypeParameter + "\"])%>");

			// confiure web page
			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "project", typeof(EntityChoiceControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

		/// <summary>
		/// A standalone page without the master, with output caching disabled so every request runs
		/// it. The Width attribute is appended between StartControl and EndControl, which relies on
		/// StartControl leaving the tag open. The property grid has the id pg.
		/// </summary>
		protected virtual string BuildButtonPropertiesPage(VirtualPagePath options)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<%@ Page Language=\"C#\" %>");
			sb.Append("<%@ OutputCache Location=\"None\" %>");
			GalreToFormDescriptor.Register.Append(sb, "cf", typeof(PropertyGridControl).Namespace, typeof(PropertyGridControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "cfs", typeof(EntityDialogControl).Namespace, typeof(GridColumnsEditControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "WebPartPages", "Microsoft.SharePoint.WebPartPages", "Microsoft.SharePoint");
			GalreToFormDescriptor.Register.Append(sb, "project", _project.WebPartsNamespace, _project.GetType().Assembly.GetName().Name);
			sb.Append("<html><head runat=\"server\"><title></title><style>td{font-family:Verdana;font-size:11px;}</style></head><body><form runat=\"server\"><div>");
			GalreToFormDescriptor.StartControl(sb, "cfs", typeof(ButtonPropertyGrid).Name, "pg");
			sb.Append(" Width=\"500px\"");
			GalreToFormDescriptor.EndControl(sb);
			sb.Append("</div></form></body></html>");
			return sb.ToString();
		}

		/// <summary>
		/// Same standalone layout as the button properties page, hosting the grid field property
		/// grid.
		/// </summary>
		protected virtual string BuildGridFieldPropertiesPage(VirtualPagePath options)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<%@ Page Language=\"C#\" %>");
			sb.Append("<%@ OutputCache Location=\"None\" %>");
			GalreToFormDescriptor.Register.Append(sb, "cf", typeof(PropertyGridControl).Namespace, typeof(PropertyGridControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "cfs", typeof(EntityDialogControl).Namespace, typeof(GridColumnsEditControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "WebPartPages", "Microsoft.SharePoint.WebPartPages", "Microsoft.SharePoint");
			GalreToFormDescriptor.Register.Append(sb, "project", _project.WebPartsNamespace, _project.GetType().Assembly.GetName().Name);
			sb.Append("<html><head runat=\"server\"><title></title><style>td{font-family:Verdana;font-size:11px;}</style></head><body><form runat=\"server\"><div>");
			GalreToFormDescriptor.StartControl(sb, "cfs", typeof(GridFieldPropertyGrid).Name, "pg");
			sb.Append(" Width=\"500px\"");
			GalreToFormDescriptor.EndControl(sb);
			sb.Append("</div></form></body></html>");
			return sb.ToString();
		}

		/// <summary>
		/// Same standalone layout, but the HTML title is the localized fieldPropertyGrid resource
		/// and the grid edits form field properties.
		/// </summary>
		protected virtual string BuildFormFieldPropertiesPage(VirtualPagePath options)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<%@ Page Language=\"C#\" %>");
			sb.Append("<%@ OutputCache Location=\"None\" %>");
			GalreToFormDescriptor.Register.Append(sb, "cf", typeof(PropertyGridControl).Namespace, typeof(PropertyGridControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "cfs", typeof(EntityDialogControl).Namespace, typeof(GridColumnsEditControl).Assembly.FullName);
			GalreToFormDescriptor.Register.Append(sb, "WebPartPages", "Microsoft.SharePoint.WebPartPages", "Microsoft.SharePoint");
			GalreToFormDescriptor.Register.Append(sb, "project", _project.WebPartsNamespace, _project.GetType().Assembly.GetName().Name);
			sb.Append("<html><head runat=\"server\"><title>");
			sb.Append(SR.GetString("fieldPropertyGrid"));
			sb.Append("</title><style>td{font-family:Verdana;font-size:11px;}</style></head><body><form runat=\"server\"><div>");
			GalreToFormDescriptor.StartControl(sb, "cfs", typeof(FormFieldPropertyGrid).Name, "pg");
			sb.Append(" Width=\"500px\"");
			GalreToFormDescriptor.EndControl(sb);
			sb.Append("</div></form></body></html>");
			return sb.ToString();
		}

		/// <summary>
		/// Dialog page with an Add new button that posts back, above the toolbar edit control with
		/// id _cf_c.
		/// </summary>
		protected virtual string BuildToolbarEditPage(VirtualPagePath options)
		{
			// configure global
			StringBuilder sb = BuildPageStart(options, null);

			StartContent(sb, "PlaceHolderAdditionalButton");
			sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");
			sb.Append("<td valign=\"middle\" style=\"padding-right:15px\"><asp:Button runat=\"server\" id=\"AddNewButton\" class=\"ms-ButtonHeightWidth\" Text=\"" + SR.GetString("addNewButton") + "\"/></td>");
			sb.Append("</tr></table>");
			EndContent(sb);

			StartContent(sb, "PlaceHolderDialogBodyMainSection");
			GalreToFormDescriptor.StartControl(sb, "cf", typeof(ToolbarEditControl).Name, "_cf_c");
			GalreToFormDescriptor.EndControl(sb);
			EndContent(sb);

			return sb.ToString();
		}

        /// <summary>
        /// Lets derived classes read or replace the generated markup that Open serves.
        /// </summary>
        protected string Text
        {
            get { return this._text; }
            set { this._text = value; }
        }

		/// <summary>
		/// Each call returns a new stream over the markup encoded with the project's configured
		/// encoding; null text gives an empty stream.
		/// </summary>
		public override Stream Open()
		{
			if (_text == null)
				return new MemoryStream();

			return new MemoryStream(_project.Configuration.VirtualCodeEncoding.GetBytes(_text));
		}

        public GalreToProjectDescriptor Project
        {
            get { return _project; }
        }
	}
}
