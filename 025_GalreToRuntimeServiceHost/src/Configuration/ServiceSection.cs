using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using GalreTo.Runtime.ServiceHost.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.ServiceHost.Configuration
{
    /// <summary>
    /// Defines the Services configuration section.
    /// </summary>
    public class ServiceSection : ConfigurationSection
    {
        /// <summary>
        /// Filled on the first read of Current and kept for the process lifetime. The Get overloads
        /// return new sections that are not cached.
        /// </summary>
        private static ServiceSection _current;
        private List<ServiceElement> _services;
        private ServiceElement _hostInfoElement;
        private Hashtable _templates = new Hashtable();

        internal ServiceSection()
        { 
        }

        /// <summary>
        /// Name of the services configuration section.
        /// </summary>
        public static readonly string SectionName = "codeFluent.runtime.serviceHost";

        /// <summary>
        /// Gets a ServiceSection.
        /// </summary>
        public static ServiceSection Current
        {
            get
            {
                if (_current == null)
                {
                    // Null when the section is missing or has another type. The exception names
                    // the section and the config file.
                    _current = ConfigurationManager.GetSection(SectionName) as ServiceSection;

                    if (_current == null)
                    {
                        throw new CodeFluentRuntimeServiceHostException(SR.GetString("missingSection", SectionName, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
                    }
                }
                return _current;
            }
        }

        /// <summary>
        /// Gets a ServiceSection from a file.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        /// <returns>A Service section.</returns>
        public static ServiceSection Get(string filePath)
        {
            // A null or empty path falls back to the application's own section.
            if (String.IsNullOrEmpty(filePath))
            {
                return Current;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            // "//" finds the first element with the section name anywhere in the file. If there is
            // none, the node overload returns Current.
            return Get(doc.SelectSingleNode("//" + SectionName));
        }

        /// <summary>
        /// Gets a ServiceSection from an Xml node.
        /// </summary>
        /// <param name="node">An Xml node.</param>
        /// <returns>A Service section.</returns>
        public static ServiceSection Get(XmlNode node)
        {
            if (node == null)
            {
                return Current;
            }

            using (XmlNodeReader reader = new XmlNodeReader(node))
            {
                return Get(reader);
            }
        }

        /// <summary>
        /// Gets a ServiceSection from an Xml reader.
        /// </summary>
        /// <param name="reader">An Xml reader.</param>
        /// <returns>A Service section.</returns>
        public static ServiceSection Get(XmlReader reader)
        {
            if (reader == null)
            {
                return Current;
            }

            // DeserializeSection fills the properties and the services collection from the reader.
            ServiceSection section = new ServiceSection();
            section.DeserializeSection(reader);
            return section;
        }

        /// <summary>
		/// Gets the services list.
		/// </summary>
		/// <value>The services list.</value>
		public string ServicesList
        {
            get
            {
                // Example: "'$sys$info','orders'" when the built-in service is enabled and one
                // service is configured.
                if (this.AllServices.Length == 0)
                {
                    return "no service";
                }

                StringBuilder sb = new StringBuilder();
                foreach (ServiceElement service in this.AllServices)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }

                    sb.Append('\'');
                    sb.Append(service.Name);
                    sb.Append('\'');
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the host info element.
        /// </summary>
        /// <value>The host info element.</value>
        public ServiceElement HostInfoElement
        {
            get
            {
                // Built in code rather than read from config, so its other properties keep their
                // defaults, such as startBitsServer true.
                if (_hostInfoElement == null)
                {
                    // define
                    _hostInfoElement = new ServiceElement(HostInfo.ServiceElementName, typeof(HostInfo).FullName, false);
                }

                return _hostInfoElement;
            }
        }

        /// <summary>
        /// Gets the all services.
        /// </summary>
        /// <value>The all services.</value>
        public ServiceElement[] AllServices
        {
            get
            {
                // Built once and cached, with the built-in service first when enabled. ToArray
                // returns a new copy on every call.
                if (_services == null)
                {
                    _services = new List<ServiceElement>();

                    if (this.StartsHostInfo)
                    {
                        _services.Add(this.HostInfoElement);
                    }

                    foreach (ServiceElement service in this.Services)
                    {
                        _services.Add(service);
                    }
                }

                return _services.ToArray();
            }
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        /// <value>The services.</value>
        [ConfigurationProperty("services", IsDefaultCollection = false, IsRequired = false)]
        public ServiceElementCollection Services
        {
            get
            {
                return (ServiceElementCollection)this["services"];
            }
        }

        /// <summary>
        /// Gets the console close max wait time.
        /// </summary>
        /// <value>The console close max wait time.</value>
        [ConfigurationProperty("consoleCloseMaxWaitTime", IsRequired = false, DefaultValue = -1)]
        public int ConsoleCloseMaxWaitTime
        {
            get
            {
                return (int)this["consoleCloseMaxWaitTime"];
            }
        }

        /// <summary>
        /// Gets the max stop services wait time.
        /// </summary>
        /// <value>The max stop services wait time.</value>
        [ConfigurationProperty("stopServicesMaxWaitTime", IsRequired = false, DefaultValue = -1)]
        public int StopServicesMaxWaitTime
        {
            get
            {
                return (int)this["stopServicesMaxWaitTime"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether we want to wait Xml exit context.
        /// </summary>
        /// <value><c>true</c> if [wait context exit]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("waitExitContext", IsRequired = false, DefaultValue = true)]
        public bool WaitExitContext
        {
            get
            {
                return (bool)this["waitExitContext"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Host has to start the special host service.
        /// </summary>
        /// <value><c>true</c> if [starts host info]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("startsHostInfo", IsRequired = false, DefaultValue = true)]
        public bool StartsHostInfo
        {
            get
            {
                return (bool)this["startsHostInfo"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether stop services in asynchronize mode.
        /// </summary>
        /// <value><c>true</c> if [stop services async]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("stopServicesAsync", IsRequired = false, DefaultValue = true)]
        public bool StopServicesAsync
        {
            get
            {
                return (bool)this["stopServicesAsync"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether start services in asynchronize mode.
        /// </summary>
        /// <value><c>true</c> if [start services async]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("startServicesAsync", IsRequired = false, DefaultValue = true)]
        public bool StartServicesAsync
        {
            get
            {
                return (bool)this["startServicesAsync"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether stop on service run error.
        /// </summary>
        /// <value><c>true</c> if [stop on service run error]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("stopOnServiceRunError", IsRequired = false, DefaultValue = false)]
        public bool StopOnServiceRunError
        {
            get
            {
                return (bool)this["stopOnServiceRunError"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether stop on service start error.
        /// </summary>
        /// <value><c>true</c> if [stop on service start error]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("stopOnServiceStartError", IsRequired = false, DefaultValue = true)]
        public bool StopOnServiceStartError
        {
            get
            {
                return (bool)this["stopOnServiceStartError"];
            }
        }

        /// <summary>
        /// Gets the base address.
        /// </summary>
        /// <value>The base address.</value>
        [ConfigurationProperty("baseAddress", IsRequired = false, DefaultValue = null)]
        public string BaseAddress
        {
            get
            {
                // A relative value throws here, unlike in ServiceElement.BaseAddress, because
                // relative service addresses are resolved against this value. The check runs on
                // every read.
                string baseAddress = (string) this["baseAddress"];
                if (!String.IsNullOrEmpty(baseAddress))
                {
                    Uri uri = new Uri(baseAddress, UriKind.RelativeOrAbsolute);
                    if (!uri.IsAbsoluteUri)
                    {
                        throw new CodeFluentRuntimeServiceHostException(SR.GetString("baseAddressNotAbsolute", baseAddress));
                    }
                }

                return baseAddress;
            }
        }
    }
}
