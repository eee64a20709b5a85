// Stand-in for Microsoft.SharePoint.dll (namespace Microsoft.SharePoint.WebPartPages): web part storage, page and manager types.
// The stand-in keeps the web parts of each page in memory, by page URL, for the life of the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None,
        Personal,
        Shared,
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    public class WebPartPageUserException : Exception
    {
        public WebPartPageUserException() { }
        public WebPartPageUserException(string message) : base(message) { }
        public WebPartPageUserException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class WebPartPage : Page
    {
    }

    public class SPWebPartManager : WebPartManager
    {
    }

    /// <summary>An entry of a web part's menu: its text and the script it runs.</summary>
    public class MenuItem
    {
        public MenuItem(string text, string clientEvent)
        {
            Text = text;
            ClientEvent = clientEvent;
        }

        public string Text { get; set; }
        public string ClientEvent { get; set; }
        public bool Visible { get; set; }
    }

    public class WebPartMenu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public IList<MenuItem> MenuItems
        {
            get { return _items; }
        }
    }

    public class SPChromeSettings
    {
        private readonly WebPartMenu _menu = new WebPartMenu();

        public WebPartMenu Menu
        {
            get { return _menu; }
        }
    }

    public class SPLimitedWebPartCollection : IEnumerable
    {
        private readonly List<WebPart> _parts;
        private readonly Dictionary<WebPart, Guid> _keys;

        internal SPLimitedWebPartCollection(List<WebPart> parts, Dictionary<WebPart, Guid> keys)
        {
            _parts = parts;
            _keys = keys;
        }

        public int Count
        {
            get { return _parts.Count; }
        }

        public WebPart this[int index]
        {
            get { return _parts[index]; }
        }

        public WebPart this[string id]
        {
            get { return _parts.Find(p => string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase)); }
        }

        public WebPart this[Guid storageKey]
        {
            get
            {
                foreach (KeyValuePair<WebPart, Guid> pair in _keys)
                {
                    if (pair.Value == storageKey)
                        return pair.Key;
                }
                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _parts.GetEnumerator();
        }
    }

    /// <summary>Manages the web parts of one page outside a request.</summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private class PageParts
        {
            public readonly List<WebPart> Parts = new List<WebPart>();
            public readonly Dictionary<WebPart, Guid> Keys = new Dictionary<WebPart, Guid>();
        }

        private static readonly Dictionary<string, PageParts> _pages = new Dictionary<string, PageParts>(StringComparer.OrdinalIgnoreCase);
        private readonly PageParts _page;

        public SPLimitedWebPartManager(string pageUrl)
        {
            lock (_pages)
            {
                if (!_pages.TryGetValue(pageUrl ?? string.Empty, out _page))
                {
                    _page = new PageParts();
                    _pages[pageUrl ?? string.Empty] = _page;
                }
            }
        }

        public SPLimitedWebPartCollection WebParts
        {
            get { return new SPLimitedWebPartCollection(_page.Parts, _page.Keys); }
        }

        public Guid GetStorageKey(WebPart webPart)
        {
            Guid key;
            return webPart != null && _page.Keys.TryGetValue(webPart, out key) ? key : Guid.Empty;
        }

        /// <summary>
        /// zoneId and zoneIndex are ignored in this stub: the part is only appended to the page's
        /// in-memory list, whereas SharePoint places it in the named zone at that index.
        /// </summary>
        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            if (webPart == null)
                throw new ArgumentNullException("webPart");

            if (string.IsNullOrEmpty(webPart.ID))
            {
                webPart.ID = "g_" + Guid.NewGuid().ToString("N");
            }
            _page.Parts.Add(webPart);
            _page.Keys[webPart] = Guid.NewGuid();
        }

        /// <summary>
        /// Empty in this stub, so nothing about the part is kept beyond the in-memory list;
        /// SharePoint saves the part's changed properties to the page here.
        /// </summary>
        public void SaveChanges(WebPart webPart)
        {
        }

        /// <summary>Imports a web part from its .webpart (v3) XML: the type named by its metaData/type element.</summary>
        public WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            errorMessage = null;
            XmlDocument document = new XmlDocument();
            document.Load(reader);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);
            nsmgr.AddNamespace("wp", "http://schemas.microsoft.com/WebPart/v3");
            XmlElement type = document.SelectSingleNode("//wp:metaData/wp:type", nsmgr) as XmlElement;
            if (type == null)
                throw new WebPartPageUserException("The web part document names no type.");

            Type partType = Type.GetType(type.GetAttribute("name"), true);
            return (WebPart)Activator.CreateInstance(partType);
        }

        public ProviderConnectionPointCollection GetProviderConnectionPoints(WebPart webPart)
        {
            List<ProviderConnectionPoint> points = new List<ProviderConnectionPoint>();
            foreach (System.Reflection.MethodInfo method in webPart.GetType().GetMethods())
            {
                foreach (ConnectionProviderAttribute attribute in method.GetCustomAttributes(typeof(ConnectionProviderAttribute), true))
                {
                    points.Add(new ProviderConnectionPoint(method, attribute.ConnectionPointType ?? method.ReturnType, webPart.GetType(), attribute.DisplayName, attribute.ID, attribute.AllowsMultipleConnections));
                }
            }
            return new ProviderConnectionPointCollection(points);
        }

        public ConsumerConnectionPointCollection GetConsumerConnectionPoints(WebPart webPart)
        {
            List<ConsumerConnectionPoint> points = new List<ConsumerConnectionPoint>();
            foreach (System.Reflection.MethodInfo method in webPart.GetType().GetMethods())
            {
                foreach (ConnectionConsumerAttribute attribute in method.GetCustomAttributes(typeof(ConnectionConsumerAttribute), true))
                {
                    Type interfaceType = attribute.ConnectionPointType ?? method.GetParameters()[0].ParameterType;
                    points.Add(new ConsumerConnectionPoint(method, interfaceType, webPart.GetType(), attribute.DisplayName, attribute.ID, attribute.AllowsMultipleConnections));
                }
            }
            return new ConsumerConnectionPointCollection(points);
        }

        /// <summary>
        /// In this stub the connection is only built and returned, not recorded on the page and
        /// with no check that the two points match; SharePoint adds it to the page's web part
        /// connections.
        /// </summary>
        public SPWebPartConnection SPConnectWebParts(WebPart provider, ProviderConnectionPoint providerConnectionPoint, WebPart consumer, ConsumerConnectionPoint consumerConnectionPoint)
        {
            return new SPWebPartConnection(provider, providerConnectionPoint, consumer, consumerConnectionPoint);
        }

        public void Dispose()
        {
        }
    }

    public class SPWebPartConnection
    {
        public SPWebPartConnection(WebPart provider, ProviderConnectionPoint providerConnectionPoint, WebPart consumer, ConsumerConnectionPoint consumerConnectionPoint)
        {
            Provider = provider;
            ProviderConnectionPoint = providerConnectionPoint;
            Consumer = consumer;
            ConsumerConnectionPoint = consumerConnectionPoint;
        }

        public WebPart Provider { get; private set; }
        public ProviderConnectionPoint ProviderConnectionPoint { get; private set; }
        public WebPart Consumer { get; private set; }
        public ConsumerConnectionPoint ConsumerConnectionPoint { get; private set; }
    }

    /// <summary>The chrome of SharePoint web parts.</summary>
    public class SPChrome : WebPartChrome
    {
        public SPChrome(WebPartZoneBase zone, WebPartManager manager) : base(zone, manager)
        {
        }

        public SPChromeSettings GetSPChromeSettings(WebPart webPart)
        {
            return new SPChromeSettings();
        }
    }

    public class TitleBarWebPart : WebPart
    {
        public string HeaderTitle { get; set; }
    }
}
