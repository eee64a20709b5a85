using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Web.Services;
using System.Xml;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Office;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// The list web service that Office clients (Access, Excel) call as if it were a SharePoint site.
    /// Generated code registers its lists, views and enumeration mappings in the static tables, keyed by name.
    /// </summary>
    [WebService(Namespace = XmlNodeSerializer.SharePointNamespace, Description = "Office lists.")]
    public class ListService : WebService
    {
        private static readonly Dictionary<string, List> _lists = new Dictionary<string, List>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, View> _views = new Dictionary<string, View>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, IDictionary> _mappings = new Dictionary<string, IDictionary>(StringComparer.Ordinal);

        /// <summary>
        /// Gets the lists, by name.
        /// </summary>
        public static IDictionary<string, List> Lists
        {
            get
            {
                return _lists;
            }
        }

        /// <summary>
        /// Gets the views, by name; a list's default view is registered under the list's name followed by "default".
        /// </summary>
        public static IDictionary<string, View> Views
        {
            get
            {
                return _views;
            }
        }

        /// <summary>
        /// Gets the enumeration mappings: value name to shown text under the enumeration's full type name,
        /// shown text to value name under '!' and that name.
        /// </summary>
        public static IDictionary<string, IDictionary> Mappings
        {
            get
            {
                return _mappings;
            }
        }

        public static IDictionary GetFlagsMappings(string clrFullTypeName)
        {
            IDictionary mappings;
            _mappings.TryGetValue(clrFullTypeName, out mappings);
            return mappings;
        }

        public static IDictionary GetFlagsReverseMappings(string clrFullTypeName)
        {
            IDictionary mappings;
            _mappings.TryGetValue("!" + clrFullTypeName, out mappings);
            return mappings;
        }

        protected virtual IListAndView CreateListAndView()
        {
            return new ListAndView();
        }

        protected virtual IListCollection CreateListCollection()
        {
            return new ListCollection();
        }

        protected virtual IViewCollection CreateViewCollection()
        {
            return new ViewCollection();
        }

        /// <summary>
        /// Gets a list by name, ID or title.
        /// </summary>
        public virtual List GetListObject(string listName)
        {
            if (listName == null)
                throw new ArgumentNullException("listName");

            List list;
            if (_lists.TryGetValue(listName, out list))
                return list;

            foreach (List l in _lists.Values)
            {
                if (string.Equals(l.ID, listName, StringComparison.OrdinalIgnoreCase) || string.Equals(l.Title, listName, StringComparison.CurrentCultureIgnoreCase))
                    return l;
            }
            throw new GalreToRuntimeOfficeException(string.Format(CultureInfo.CurrentCulture, "The list '{0}' does not exist.", listName));
        }

        /// <summary>
        /// Gets a view of a list by name; an empty name gives the list's default view, and null when it has none.
        /// </summary>
        public virtual View GetViewObject(List list, string viewName)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            View view;
            if (string.IsNullOrEmpty(viewName))
            {
                _views.TryGetValue(list.Name + "default", out view);
                return view;
            }

            if (_views.TryGetValue(viewName, out view))
                return view;

            throw new GalreToRuntimeOfficeException(string.Format(CultureInfo.CurrentCulture, "The view '{0}' of the list '{1}' does not exist.", viewName, list.Name));
        }

        [WebMethod]
        public virtual XmlNode GetListCollection()
        {
            try
            {
                IListCollection collection = CreateListCollection();
                collection.Lists = new List<List>(_lists.Values).ToArray();
                return XmlNodeSerializer.Serialize(collection);
            }
            catch (Exception e)
            {
                ReportException(e, "GetListCollection");
                throw;
            }
        }

        [WebMethod]
        public virtual XmlNode GetViewCollection()
        {
            try
            {
                IViewCollection collection = CreateViewCollection();
                collection.Views = new List<View>(_views.Values).ToArray();
                return XmlNodeSerializer.Serialize(collection);
            }
            catch (Exception e)
            {
                ReportException(e, "GetViewCollection");
                throw;
            }
        }

        [WebMethod]
        public virtual XmlNode GetList(string listName)
        {
            try
            {
                return XmlNodeSerializer.Serialize(GetListObject(listName));
            }
            catch (Exception e)
            {
                ReportException(e, "GetList", listName);
                throw;
            }
        }

        [WebMethod]
        public virtual XmlNode GetListAndView(string listName, string viewName)
        {
            try
            {
                IListAndView listAndView = CreateListAndView();
                listAndView.List = GetListObject(listName);
                listAndView.View = GetViewObject(listAndView.List, viewName);
                return XmlNodeSerializer.Serialize(listAndView);
            }
            catch (Exception e)
            {
                ReportException(e, "GetListAndView", listName, viewName);
                throw;
            }
        }

        /// <summary>
        /// Gets the rows of a list as a listitems element holding an rs:data element. A positive rowLimit keeps
        /// that many rows; the IncludeAttachmentUrls query option writes the Attachments field.
        /// </summary>
        [WebMethod]
        public virtual XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions)
        {
            try
            {
                List list = GetListObject(listName);
                View view = GetViewObject(list, viewName);
                Data data = list.GetData(view);

                int limit = ConvertUtilities.ToInt32(rowLimit, 0, CultureInfo.InvariantCulture);
                while (limit > 0 && data.Rows.Count > limit)
                {
                    data.Rows.RemoveAt(data.Rows.Count - 1);
                }

                if (queryOptions != null)
                {
                    XmlNode include = queryOptions.SelectSingleNode("descendant-or-self::*[local-name()='IncludeAttachmentUrls']");
                    data.IncludeAttachmentUrls = include != null && string.Equals(include.InnerText.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                }

                XmlElement rows = XmlNodeSerializer.Serialize(data);
                XmlDocument document = rows.OwnerDocument;
                XmlElement items = document.CreateElement("listitems", XmlNodeSerializer.SharePointNamespace);
                items.SetAttribute("xmlns:s", XmlNodeSerializer.RowsetDefinitionNamespace);
                items.SetAttribute("xmlns:dt", XmlNodeSerializer.DataTypeNamespace);
                items.SetAttribute("xmlns:rs", XmlNodeSerializer.RowsetNamespace);
                items.SetAttribute("xmlns:z", XmlNodeSerializer.RowsetSchemaNamespace);
                document.RemoveChild(rows);
                items.AppendChild(rows);
                document.AppendChild(items);
                return items;
            }
            catch (Exception e)
            {
                ReportException(e, "GetListItems", listName, viewName, rowLimit);
                throw;
            }
        }

        /// <summary>
        /// Runs a Batch of New, Update and Delete methods on a list and gets their Results.
        /// </summary>
        [WebMethod]
        public virtual XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            try
            {
                List list = GetListObject(listName);
                UpdateBatch batch = new UpdateBatch(list, updates);
                list.Update(batch, GetViewObject(list, null));
                return XmlNodeSerializer.Serialize(batch);
            }
            catch (Exception e)
            {
                ReportException(e, "UpdateListItems", listName);
                throw;
            }
        }

        [WebMethod]
        public virtual string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment)
        {
            throw new NotSupportedException("The list service keeps no attachments.");
        }

        [WebMethod]
        public virtual void DeleteAttachment(string listName, string listItemID, string url)
        {
            throw new NotSupportedException("The list service keeps no attachments.");
        }

        [WebMethod]
        public virtual XmlNode GetAttachmentCollection(string listName, string listItemID)
        {
            // No attachments: an empty Attachments element.
            XmlDocument document = new XmlDocument();
            XmlElement element = document.CreateElement("Attachments", XmlNodeSerializer.SharePointNamespace);
            document.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Reports an exception of a service method to the trace listeners.
        /// </summary>
        protected void ReportException(Exception e, string methodName, params object[] parameters)
        {
            ReportException(GetType().FullName, e, methodName, parameters);
        }

        /// <summary>
        /// Reports an exception of a service method to the trace listeners, with the method's parameters.
        /// </summary>
        public static void ReportException(string typeName, Exception e, string methodName, params object[] parameters)
        {
            if (e == null)
                return;

            StringBuilder sb = new StringBuilder();
            sb.Append(typeName).Append('.').Append(methodName).Append('(');
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(parameters[i]);
                }
            }
            sb.Append("): ").Append(e);
            Trace.TraceError(sb.ToString());
        }
    }

    /// <summary>
    /// The list and view a service answers when generated code gives none.
    /// </summary>
    public class ListAndView : IListAndView
    {
        public List List { get; set; }

        public View View { get; set; }
    }

    /// <summary>
    /// The lists a service answers when generated code gives no collection.
    /// </summary>
    public class ListCollection : IListCollection
    {
        [System.Xml.Serialization.XmlArrayItem("List", IsNullable = false)]
        public List[] Lists { get; set; }
    }

    /// <summary>
    /// The views a service answers when generated code gives no collection.
    /// </summary>
    public class ViewCollection : IViewCollection
    {
        [System.Xml.Serialization.XmlArrayItem("View", IsNullable = false)]
        public View[] Views { get; set; }
    }
}
