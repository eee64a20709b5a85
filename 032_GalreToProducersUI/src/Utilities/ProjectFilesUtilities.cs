/*
 * Static helpers that open a web application's web.config through System.Web configuration and add
 * entries to it: a model section, a control tag prefix and an HTTP handler. UpdateWebConfig ties
 * them together: it makes sure a web.config exists in the folder, opens it with
 * GetWebConfigConfiguration, lets the caller's action apply changes such as the Add methods, and
 * saves. The Add methods change only the in-memory Configuration, and nothing reaches disk until
 * Save is called on it.
 */
using System;
using System.Configuration;
using System.Security;
using System.Web.Configuration;
using GalreTo.Producers.ServiceModel;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.IO;
using GalreTo.Producers.CodeDom;
using System.Xml;

namespace GalreTo.Producers.UI.Utilities
{
    public sealed class ProjectFilesUtilities
    {
        /// <summary>
        /// Private so that the class, which holds only static methods, is never instantiated.
        /// </summary>
        private ProjectFilesUtilities()
        {
        }

        public static Configuration GetWebConfigConfiguration()
        {
            // Uses the current working directory, which the overload resolves to a full path.
            return GetWebConfigConfiguration(".");
        }

        public static Configuration GetWebConfigConfiguration(string applicationPhysicalRootDirectory)
        {
            if (applicationPhysicalRootDirectory == null)
            {
                throw new ArgumentNullException("applicationPhysicalRootDirectory");
            }

            // Relative paths are resolved against the process's current directory.
            if (!System.IO.Path.IsPathRooted(applicationPhysicalRootDirectory))
            {
                applicationPhysicalRootDirectory = System.IO.Path.GetFullPath(applicationPhysicalRootDirectory);
            }

            // Maps the virtual root "/" to the folder as the application root and opens the
            // configuration at "/", so edits target that folder's web.config.
            return
                WebConfigurationManager.OpenMappedWebConfiguration(
                    new WebConfigurationFileMap
                        {
                            VirtualDirectories =
                                {
                                    {
                                        "/",
                                        new VirtualDirectoryMapping(
                                        applicationPhysicalRootDirectory, true)
                                    }
                                }
                        }, "/");
        }

        /// <summary>
        /// Ensures a section named after defaultNamespace exists, adds only the attributes it does
        /// not already have, and always resets its handler type to
        /// GalreToConfigurationSectionHandler.
        /// </summary>
        public static void AddModelSection(Configuration config, string defaultNamespace, params Pair<string, string>[] attributes)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (defaultNamespace == null)
            {
                throw new ArgumentNullException("defaultNamespace");
            }

            // we add the section if it does not already exists
            XmlDocument section = new XmlDocument();
            section.XmlResolver = null;
            // The namespace serves as the section name and also becomes the XML element name
            // below, so it must be a valid XML name.
            ConfigurationSection endpointSection = config.Sections[defaultNamespace];
            if (endpointSection == null)
            {
                endpointSection = new DefaultSection();
                config.Sections.Add(defaultNamespace, endpointSection);
            }
            else
            {
                // if the section already exists, we load its XML (it could be important for writing correctly later)
                string rawData = endpointSection.SectionInformation.GetRawXml();
                if (rawData != null)
                {
                    rawData = rawData.Trim();
                    if (rawData.Length > 0)
                    {
                        // Loading the existing XML lets existing attributes win: for <Ns a="1"/>
                        // with pairs (a,2) and (b,3), the result is <Ns a="1" b="3"/>.
                        section.LoadXml(rawData);
                    }
                }
            }

            // A params call with no pairs passes an empty array, not null, so the element is still
            // created; only an explicit null skips this block.
            if (attributes != null)
            {
                if (section.DocumentElement == null)
                {
                    section.LoadXml("<" + defaultNamespace + "/>");
                }

                // we add user required attributes on the "missing" side
                foreach (Pair<string, string> attribute in attributes)
                {
                    // When a name appears twice in the pairs, the first value is kept, because
                    // later pairs find the attribute already present.
                    if (!section.DocumentElement.HasAttribute(attribute.First))
                    {
                        section.DocumentElement.SetAttribute(attribute.First, attribute.Second);
                    }
                }
            }

            // The handler type is overwritten even on a section that already existed.
            endpointSection.SectionInformation.Type = typeof(GalreToConfigurationSectionHandler).AssemblyQualifiedName;
            endpointSection.SectionInformation.SetRawXml(section.OuterXml);
        }

        public static void AddControlsPrefix(Configuration webConfig, string tagPrefix, string @namespace, string assembly)
        {
            if (webConfig == null)
            {
                throw new ArgumentNullException("webConfig");
            }

            if (tagPrefix == null)
            {
                throw new ArgumentNullException("tagPrefix");
            }

            if (@namespace == null)
            {
                throw new ArgumentNullException("namespace");
            }

            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            SystemWebSectionGroup webGroup = webConfig.GetSectionGroup("system.web") as SystemWebSectionGroup;
            if (webGroup == null)
            {
                // Thrown when the configuration has no system.web group of the expected type.
                throw new ArgumentException(null, "webConfig");
            }

            // Stops at any existing entry with the same prefix, compared case-insensitively,
            // whatever its namespace or assembly, so repeated calls leave a single entry.
            foreach (TagPrefixInfo info in webGroup.Pages.Controls)
            {
                if (String.Compare(info.TagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
            }

            // A null tag name and source register a namespace and assembly rather than a single
            // user control.
            TagPrefixInfo tagPrefixInfo = new TagPrefixInfo(tagPrefix, @namespace, assembly, null, null);
            webGroup.Pages.Controls.Add(tagPrefixInfo);
        }

        /// <summary>
        /// Adds a GET-only handler at path, which defaults to blobhandler.ashx. Unlike
        /// AddControlsPrefix, it does not look for an existing entry, so each call appends another.
        /// </summary>
        public static void AddBlobHandler(Configuration webConfig, string typeName, string path)
        {
            if (webConfig == null)
            {
                throw new ArgumentNullException("webConfig");
            }

            if (path == null)
            {
                path = "blobhandler.ashx";
            }

            SystemWebSectionGroup webGroup = webConfig.GetSectionGroup("system.web") as SystemWebSectionGroup;
            if (webGroup == null)
            {
                throw new ArgumentException(null, "webConfig");
            }

            HttpHandlerAction httpHandler = new HttpHandlerAction(path, typeName, "GET");
            webGroup.HttpHandlers.Handlers.Add(httpHandler);
        }

        public static void UpdateWebConfig(BaseProducer producer, string directoryPath, Action<Configuration> action)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }

            // A null action returns before any file is created.
            if (action == null)
            {
                return;
            }

            string file = System.IO.Path.Combine(directoryPath, "web.config");
            
            // we create a base file if none is present
            if (!IOUtilities.FileExists(file))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml("<configuration />");
                // Receives the file path and runs before Save, so the target folder exists.
                IOUtilities.PathCreateDirectory(file);
                document.Save(file);
            }

            if (IOUtilities.FileExists(file))
            {
                Configuration config = GetWebConfigConfiguration(directoryPath);
                action(config);
                // Runs after the action and just before Save; producer is passed through without a
                // null check.
                BaseProducer.PathUnprotect(file, producer);
                config.Save();
            }
        }
    }
}
