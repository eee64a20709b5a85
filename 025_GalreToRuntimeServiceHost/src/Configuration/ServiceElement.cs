using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml;
using System.Configuration.Install;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.XPath;
using System.ServiceProcess;
using GalreTo.Runtime.ServiceHost.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.ServiceHost.Configuration
{
    /// <summary>
    /// Defines a Service configuration element.
    /// </summary>
    public class ServiceElement : ConfigurationElement
    {
		/// <summary>
		/// Created lazily by Instance and cached, so each element yields one service instance.
		/// </summary>
		private IService _instance;
        private XmlElement _element;
        private Exception _startException;
        private Exception _stopException;
        /// <summary>
        /// Holds attributes not declared as configuration properties. If a name repeats, the last
        /// value wins.
        /// </summary>
        private Dictionary<string, string> _unrecognizedAttributes = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceElement"/> class.
        /// </summary>
        public ServiceElement()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceElement"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="typeName">The type name.</param>
        /// <param name="stopOnFault">if set to <c>true</c> [stop on fault].</param>
        public ServiceElement(string name, string typeName, bool stopOnFault)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            this["name"] = name;
            this["typeName"] = typeName;
            this["stopOnFault"] = stopOnFault;
        }
        
        /// <summary>
        /// Gets the unrecognized attributes.
        /// </summary>
        /// <value>The unrecognized attributes.</value>
        public IDictionary<string, string> UnrecognizedAttributes
        {
            get
            {
                return _unrecognizedAttributes;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether an unknown attribute is encountered during deserialization.
        /// </summary>
        /// <param name="name">The name of the unrecognized attribute.</param>
        /// <param name="value">The value of the unrecognized attribute.</param>
        /// <returns>
        /// true when an unknown attribute is encountered while deserializing; otherwise, false.
        /// </returns>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // Returning true makes the configuration system accept an unknown attribute instead of
            // throwing.
            _unrecognizedAttributes[name] = value;
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether [on deserialize unrecognized element] [the specified element name].
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>
        /// true when an unknown element is encountered while deserializing; otherwise, false.
        /// </returns>
        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            // Reads the whole child element and moves the reader past it. Each unknown child
            // overwrites _element, so only the last one is kept.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reader.ReadOuterXml());
            _element = doc.DocumentElement;
            return true;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        /// <returns>A full name.</returns>
        public string GetFullName(string hostName)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            // Example: "Host1" and a service named "orders" give "Host1/orders".
            return hostName + "/" + this.Name;
        }

        /// <summary>
        /// Gets the Open timeout.
        /// </summary>
        public TimeSpan OpenTimeout
        {
            get
            {
                // A negative value means no limit. The default -1 gives TimeSpan.MaxValue, 5000
                // gives 5 s, and 0 gives an immediate timeout.
                if (StartWaitTime < 0)
                {
                    return TimeSpan.MaxValue;
                }

                return TimeSpan.FromMilliseconds(StartWaitTime);
            }
        }

        /// <summary>
        /// Gets the start wait time.
        /// </summary>
        /// <value>The start wait time.</value>
        [ConfigurationProperty("startWaitTime", IsRequired = false, DefaultValue = -1)]
        public int StartWaitTime
        {
            get
            {
                return (int)this["startWaitTime"];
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
                string baseAddress = (string)this["baseAddress"];

                if (!String.IsNullOrEmpty(baseAddress))
                {
                    // Throws UriFormatException for a malformed value.
                    Uri uri = new Uri(baseAddress, UriKind.RelativeOrAbsolute);
                    if (!uri.IsAbsoluteUri)
                    {
                        return GetAbsoluteAddressFromRelative(baseAddress);
                    }
                    return baseAddress;
                }

                return GetAbsoluteAddressFromRelative(this.Name);
            }
        }

        private string GetAbsoluteAddressFromRelative(string relativeAddress)
        {
            string baseAddress = MultiInstanceServiceHost.Configuration.BaseAddress;

            // With no section base address, both relative and unset values resolve to null.
            if (String.IsNullOrEmpty(baseAddress))
            {
                return null;
            }

            if (!baseAddress.EndsWith(Path.DirectorySeparatorChar.ToString())
                && !baseAddress.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseAddress += Path.AltDirectorySeparatorChar;
            }

            return baseAddress + relativeAddress;
        }

        /// <summary>
        /// Gets the base address <see cref="Uri"/>.
        /// </summary>
        /// <value>The base address URI.</value>
        public Uri BaseAddressUri
        {
            get
            {
                // Throws on a null BaseAddress, so callers check BaseAddress first.
                return new Uri(this.BaseAddress);
            }
        }

        /// <summary>
        /// Gets the metadata address.
        /// </summary>
        /// <value>The metadata address.</value>
        [ConfigurationProperty("metadataAddress", IsRequired = false, DefaultValue = "mex")]
        public string MetadataAddress
        {
            get
            {
                return (string)this["metadataAddress"];
            }
        }

        /// <summary>
        /// Gets the metadata address Uri.
        /// </summary>
        /// <value>The metadata address URI.</value>
        public Uri MetadataAddressUri
        {
            get
            {
                // The default "mex" stays relative here.
                return new Uri(this.MetadataAddress, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [add metadata behavior].
        /// </summary>
        /// <value><c>true</c> if [add metadata behavior]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("addMetadataBehavior", IsRequired = false, DefaultValue = true)]
        public bool AddMetadataBehavior
        {
            get
            {
                return (bool)this["addMetadataBehavior"];
            }
        }

        /// <summary>
        /// Gets the Stop On Fault indicator.
        /// </summary>
        [ConfigurationProperty("stopOnFault", IsRequired = false, DefaultValue = false)]
        public bool StopOnFault
        {
            get
            {
                return (bool)this["stopOnFault"];
            }
        }

        /// <summary>
        /// Gets a value indicating whether to start a BITS server for this service.
        /// </summary>
        /// <value><c>true</c> if [start BITS server]; otherwise, <c>false</c>.</value>
        [ConfigurationProperty("startBitsServer", IsRequired = false, DefaultValue = true)]
        public bool StartBitsServer
        {
            get
            {
                return (bool)this["startBitsServer"];
            }
        }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The name of the type.</value>
        [ConfigurationProperty("typeName", IsRequired = true)]
        public string TypeName
        {
            get
            {
                return (string)this["typeName"];
            }
        }

        /// <summary>
        /// Gets or sets the start exception.
        /// </summary>
        /// <value>The start exception.</value>
        public Exception StartException
        {
            get
            {
                return _startException;
            }
            set
            {
                _startException = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the stop exception.
        /// </summary>
        /// <value>The stop exception.</value>
        public Exception StopException
        {
            get
            {
                return _stopException;
            }
            set
            {
                _stopException = value;
            }
        }

        /// <summary>
        /// Gets the Enabled indicator.
        /// </summary>
        [ConfigurationProperty("enabled", IsRequired = false, DefaultValue = true)]
        public bool Enabled
        {
            get
            {
                return (bool)this["enabled"];
            }
        }

        /// <summary>
        /// Gets the <see cref="IService"/> instance.
        /// </summary>
        /// <value>The instance.</value>
        public IService Instance
        {
            get
            {
                if (_instance == null)
                {
                    Type type;

                    // The built-in HostInfo type is matched by its full name and resolved without
                    // AssemblyUtilities.
                    if (this.TypeName == typeof(HostInfo).FullName)
                    {
                        type = typeof(HostInfo);
                    }
                    else
                    {
                        type = AssemblyUtilities.GetType(this.TypeName, true);
                    }

                    // A type that implements IService is created through its parameterless
                    // constructor. Any other type is wrapped as a WCF service in
                    // CommunicationService.
                    if (typeof(IService).IsAssignableFrom(type))
                    {
						//create an instance of the service
						object instance = type.Assembly.CreateInstance(type.FullName);
						_instance = instance as IService;

						if (_instance == null)
						{
							throw new CodeFluentRuntimeServiceHostException(SR.GetString("invalidServiceType", type.FullName));
						}
					}
                    else
                    {
                        _instance = new CommunicationService(this);
                    }
                  
                    // Host is set before Element and Name because the CommunicationService Element
                    // setter logs through Host. Name is set last, so that log line has an empty
                    // name.
                    _instance.Host = MultiInstanceServiceHost.Host;

                    // An extra configured child element requires the instance to implement
                    // IConfigurable, or the cast throws InvalidCastException.
                    if (_element != null)
                    {
                        ((IConfigurable)_instance).Element = _element;
                    }

                    _instance.Name = this.Name;
                }

                return _instance;
            }
        }
	}
}
