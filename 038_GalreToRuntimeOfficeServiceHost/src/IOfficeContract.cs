/*
 * Declares the WCF contract that lets the host answer as a SharePoint-style SOAP endpoint: each
 * SOAP operation carries an explicit Action under the contract namespace, so dispatch matches the
 * incoming SOAP action rather than method names, while WebInvoke exposes the same methods over a
 * web HTTP binding. OfficeService implements it, passing list calls to its ListService base and
 * WebUrlFromPageUrl to a WebsServices instance, while Options and Head answer raw HTTP verbs at
 * the root.
 */
#region Using Directives

using System.ServiceModel;
using System.Xml;
using System.ServiceModel.Web;

#endregion

namespace GalreTo.Runtime.Office.ServiceHost
{
    /// <summary>
    /// The namespace sets the XML namespace of request and response elements, so clients must send
    /// their elements in it for parameters to bind.
    /// </summary>
    [ServiceContractAttribute(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public interface IOfficeContract
    {
        #region WebUrlFromPageUrl

        /// <summary>
        /// ReplyAction "*" leaves the reply's action unfixed; Wrapped places the parameters inside
        /// an element named after the operation.
        /// </summary>
        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/WebUrlFromPageUrl", ReplyAction = "*")]
        [WebInvoke(BodyStyle= WebMessageBodyStyle.Wrapped)]
        string WebUrlFromPageUrl(string pageUrl);

        #endregion

        #region GetListCollection

        /// <summary>
        /// Returning XmlElement writes the list data as raw XML instead of serializing a typed
        /// object.
        /// </summary>
        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetListCollection", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetListCollection();

        #endregion

        #region AddAttachment

        /// <summary>
        /// The attachment bytes travel as a byte array, which the XML serializer carries as base64
        /// text.
        /// </summary>
        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/AddAttachment", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment);

        #endregion

        #region DeleteAttachment

        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/DeleteAttachment", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void DeleteAttachment(string listName, string listItemID, string url);

        #endregion

        #region GetAttachmentCollection

        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetAttachmentCollection", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetAttachmentCollection(string listName, string listItemID);

        #endregion

        #region GetListAndView

        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetListAndView", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetListAndView(string listName, string viewName);

        #endregion

        #region GetList

        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetList", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetList(string listName);

        #endregion

        #region GetListItems

        /// <summary>
        /// query, viewFields and queryOptions arrive as XmlElement so their query fragments pass
        /// through unparsed; rowLimit stays a string and is not converted here.
        /// </summary>
        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetListItems", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetListItems(string listName, string viewName, XmlElement query, XmlElement viewFields, string rowLimit, XmlElement queryOptions);

        #endregion

        #region UpdateListItems

        /// <summary>
        /// updates holds the batch element as raw XML, and the reply is whatever XML the
        /// implementation builds.
        /// </summary>
        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/UpdateListItems", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement UpdateListItems(string listName, XmlElement updates);

        #endregion

        #region GetViewCollection

        [OperationContractAttribute(Action = @"http://schemas.microsoft.com/sharepoint/soap/GetViewCollection", ReplyAction = "*")]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        XmlElement GetViewCollection();

        #endregion

        #region Options

        /// <summary>
        /// With no Action given, WCF derives a default one; UriTemplate "/" with method OPTIONS
        /// binds root OPTIONS requests here, where OfficeService adds its capability headers, and
        /// Bare means no wrapper element.
        /// </summary>
        [OperationContract(ReplyAction = "*")]
        [WebInvoke(UriTemplate = "/", Method = "OPTIONS", BodyStyle = WebMessageBodyStyle.Bare)]
        void Options();

        #endregion

        #region Head

        /// <summary>
        /// HEAD requests on the root map here; OfficeService's implementation is empty, so the
        /// reply carries only default headers and no body.
        /// </summary>
        [OperationContract(ReplyAction = "*")]
        [WebInvoke(UriTemplate = "/", Method = "HEAD", BodyStyle = WebMessageBodyStyle.Bare)]
        void Head();

        #endregion
    }
}
