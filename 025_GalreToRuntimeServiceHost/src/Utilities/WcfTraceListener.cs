/*
 * Trace listener that ignores plain text messages. Trace data given as an XPathNavigator is
 * reloaded as an XML document, and its first Exception element in the trace-record namespace is
 * printed to the console. Data that is not a navigator, fails to parse or has no such element is
 * dropped without output.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Xml;
using System.Xml.XPath;

namespace GalreTo.Runtime.ServiceHost.Utilities
{
    public class WcfTraceListener : TraceListener {
        public const string TraceNamespaceUri = "http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord";
        public const string TraceNamespacePrefix = "tr";
        static XmlNamespaceManager _nsmgr;

        static WcfTraceListener() {
            // Shared by all instances; binds the "tr" prefix used by the XPath query below.
            _nsmgr = new XmlNamespaceManager(new NameTable());
            _nsmgr.AddNamespace(TraceNamespacePrefix, TraceNamespaceUri);
        }

        public override void Write(string message) {
        }

        public override void WriteLine(string message) {
        }

        public override void TraceData(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, object data) {
            XPathNavigator xpn = data as XPathNavigator;
 
            if(xpn == null) {
                return;
            }

            XmlDocument doc = new XmlDocument();

            try {
                doc.LoadXml(xpn.ToString());
            } catch {
                return;
            }

            // The './/' form searches all descendants, and only the first match in document order
            // is taken.
            XmlElement x = doc.SelectSingleNode(".//tr:Exception", _nsmgr) as XmlElement;

            if (x == null) {
                return;
            }

            Console.WriteLine(x.OuterXml);
        }
    }
}
