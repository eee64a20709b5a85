#region Using Directives

using System;
using System.ServiceModel;
using System.Xml;
using GalreTo.Runtime.Office.SharePoint.Lists;
using GalreTo.Runtime.Office.SharePoint.Webs;
using System.ServiceModel.Web;

#endregion

namespace GalreTo.Runtime.Office.ServiceHost
{
	/// <summary>
	/// Exposes the inherited list operations through the document-server contract and adds the
	/// probe handlers. The contract members are implemented explicitly so they can narrow the base
	/// results to XmlElement without changing the public ListService signatures.
	/// </summary>
	public abstract class OfficeService : ListService, IOfficeContract
	{
        #region Fields

        /// <summary>
        /// One WebsServices instance is created per service object and serves every
        /// WebUrlFromPageUrl call made on it.
        /// </summary>
        private WebsServices _webService = new WebsServices();

        #endregion

        #region Constructors

        protected OfficeService()
        {
        }

        #endregion

        #region Methods

        #region WebUrlFromPageUrl

        /// <summary>
        /// Virtual so derived services can map page URLs themselves; the default delegates to the
        /// web service.
        /// </summary>
        public virtual string WebUrlFromPageUrl(string pageUrl)
        {
            try
            {
                return _webService.WebUrlFromPageUrl(pageUrl);
            }
            catch (Exception ex)
            {
                // Reports the failing page URL, then rethrows so the caller still sees the
                // original exception and stack trace.
                this.ReportException(ex, nameof(WebUrlFromPageUrl), pageUrl);
                throw;
            }
        }

        #endregion

        #region Options

        public virtual void Options()
        {
            try
            {
                // Outside a web-bound request, such as a plain SOAP call, there is no outgoing web
                // response to decorate, so the probe quietly does nothing instead of failing.
                if (WebOperationContext.Current == null || WebOperationContext.Current.OutgoingResponse == null)
                {
                    return;
                }

                // Names the concrete service type in the reply, so a probe shows which subclass
                // answered.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("X-SytaRa", this.GetType().AssemblyQualifiedName);
                // Office clients read these headers from the OPTIONS reply to decide which
                // protocols the server speaks; the values imitate a document server and must stay
                // in the form those clients expect.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("MicrosoftSharePointTeamServices", "6.0.2.6568");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("MS-Author-Via", "MS-FP/4.0,DAV");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Public-Extension", "http://schemas.microsoft.com/repl-2");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("DAV", "1,2");
                // The advertised methods are only a claim made to the client; this class itself
                // handles only OPTIONS and HEAD on the root address.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Allow", "GET, POST, OPTIONS, HEAD, MKCOL, PUT, PROPFIND, PROPPATCH, DELETE, MOVE, COPY, GETLIB, LOCK, UNLOCK");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Accept-Ranges", "none");
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Cache-Control", "private");
            }
            catch (Exception ex)
            {
                // Failures while writing headers are reported and rethrown unchanged, as in the
                // other operations.
                this.ReportException(ex, "Options");
                throw;
            }
        }

        #endregion

        #region Head

        /// <summary>
        /// Answers the HEAD probe with an empty success response so clients that check the address
        /// before calling the list operations carry on.
        /// </summary>
        public virtual void Head()
        {
        }

        #endregion

        #region IOfficeContract

        /// <summary>
        /// Retrieves information about View types.
        /// </summary>
        /// <returns>A string of embedded XML Collection that contains information about View types.</returns>
        XmlElement IOfficeContract.GetViewCollection()
        {
            // The casts assume the ListService methods return XmlElement values; a result of
            // another type throws InvalidCastException here rather than reaching the client.
            return (XmlElement)GetViewCollection();
        }

        /// <summary>
        /// Retrieves the collection of lists.
        /// </summary>
        /// <returns>A string of embedded XML that contains information about the lists.</returns>
        XmlElement IOfficeContract.GetListCollection()
        {
            return (XmlElement)GetListCollection();
        }

        /// <summary>
        /// Adds an attachment to a list item. <c>AddAttachment</c> returns the encoded URL (without the server name), including the file name.
        /// </summary>
        /// <param name="listItemID">Identifier of the list item.</param>
        /// <param name="fileName">Name of the file including the extension.</param>
        /// <param name="attachment">Specifies the binary file to be added.</param>
        string IOfficeContract.AddAttachment(string listName, string listItemID, string fileName, byte[] attachment)
        {
            return AddAttachment(listName, listItemID, fileName, attachment);
        }

        /// <summary>
        /// Deletes an attachment from a list item.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        /// <param name="listItemID">Identifier of the list item.</param>
        /// <param name="url">Encoded URL (without the server name), including the file name.</param>
        void IOfficeContract.DeleteAttachment(string listName, string listItemID, string url)
        {
            DeleteAttachment(listName, listItemID, url);
        }

        /// <summary>
        /// Retrieves a collection of attachment URLs for a list item.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        /// <param name="listItemID">Identifier of the list item.</param>
        XmlElement IOfficeContract.GetAttachmentCollection(string listName, string listItemID)
        {
            return (XmlElement)GetAttachmentCollection(listName, listItemID);
        }

        /// <summary>
        /// Retrieve information about the specified list.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        XmlElement IOfficeContract.GetList(string listName)
        {
            return (XmlElement)GetList(listName);
        }

        /// <summary>
        /// Retrieve information about the specified list and view.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        /// <param name="viewName">
        /// Internal identifier the view. The viewName attribute contains the GUID corresponding to the ows_BaseViewID field in the preview schema obtained by a call to GetListItems, or is an empty string ("")to specify the list's default view.
        /// </param>
        XmlElement IOfficeContract.GetListAndView(string listName, string viewName)
        {
            return (XmlElement)GetListAndView(listName, viewName);
        }

        /// <summary>
        /// Retrieves list items from the specified list.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        /// <param name="viewName">
        /// Internal identifier the view. The viewName attribute contains the GUID corresponding to the ows_BaseViewID field in the preview schema obtained by a call to GetListItems, or is an empty string ("")to specify the list's default view.
        /// </param>
        /// <param name="query">
        /// <c>Query</c> element that specifies the criteria for retrieving list items.
        /// </param>
        /// <param name="viewFields">
        /// ViewFields element that specifies which list fields will be returned (and in what order).
        /// </param>
        /// <param name="rowLimit">
        /// A value of 0 specifies no value, which means no hard limit.
        /// </param>
        /// <param name="queryOptions">
        /// <c>QueryOptions</c> element that specifies additional formatting or state options that should be applied when returning results.
        /// </param>
        XmlElement IOfficeContract.GetListItems(string listName, string viewName, XmlElement query, XmlElement viewFields, string rowLimit, XmlElement queryOptions)
        {
            // rowLimit is passed on as a string, unparsed; any meaning given to "0" is left to the
            // base implementation.
            return (XmlElement)GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions);
        }

        /// <summary>
        /// Updates list items.
        /// </summary>
        /// <param name="listName">Internal identifier for the list.</param>
        /// <param name="updates">
        /// <c>Batch</c> element that describes the updates to the list items as CALM commands.
        /// </param>
        XmlElement IOfficeContract.UpdateListItems(string listName, XmlElement updates)
        {
            return (XmlElement)UpdateListItems(listName, updates);
        }

        #endregion

        #endregion
    }
}
