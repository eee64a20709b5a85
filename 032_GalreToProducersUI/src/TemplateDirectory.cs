/*
 * Loads template folders described by an XML manifest named cf_template.xml and exposes their
 * settings: display text, browsability, the producers they support, an optional producer template
 * object and an optional base template. The constructor reads the manifest once and fills the
 * read-only properties. A base named in the manifest is resolved as a sibling folder and built
 * recursively, and a per-thread stack of paths under construction rejects cycles. GetFromCache
 * memoizes instances by path, Ascendency walks the base chain, and BrowseTemplates scans one
 * folder level and filters the browsable templates by producer type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;
using System.Xml;
using System.Collections;

namespace GalreTo.Producers.UI
{
    public class TemplateDirectory
    {
        /// <summary>
        /// Looked up directly inside each template folder; a folder without it still yields a
        /// template with default values.
        /// </summary>
        public const string ManifestFileName = "cf_template.xml";

        /// <summary>
        /// Keyed by the path string exactly as passed, compared case-insensitively, so two
        /// spellings of one folder, such as relative and absolute, get separate entries. Entries
        /// are never removed.
        /// </summary>
        private static Dictionary<string, TemplateDirectory> _cache = new Dictionary<string, TemplateDirectory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Paths whose base chain is being built on the current thread.
        /// </summary>
        [ThreadStatic]
        private static List<string> _building;

        /// <summary>
        /// Scans the current thread's stack linearly with IOUtilities.PathIsEqual, the same test
        /// the constructor uses for self-reference. When no base chain is being built, the list is
        /// null and the answer is false.
        /// </summary>
        private static bool IsBeingBuilt(string directoryPath)
        {
            if (_building != null)
            {
                foreach (string path in _building)
                {
                    if (IOUtilities.PathIsEqual(path, directoryPath))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the instance built earlier for this path, or builds and stores one. A
        /// constructor that throws leaves nothing cached, so the next call for that path retries.
        /// </summary>
        public static TemplateDirectory GetFromCache(string directoryPath)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }

            TemplateDirectory value;
            if (!_cache.TryGetValue(directoryPath, out value))
            {
                value = new TemplateDirectory(directoryPath);
                _cache[directoryPath] = value;
            }

            return value;
        }

        /// <summary>
        /// Reads everything in one pass. A missing folder, a missing manifest or a root element not
        /// named template leaves the defaults: IsBrowsable false, no supported producers, Name from
        /// the last path segment and the other strings null. A manifest that fails to load, a
        /// cyclic base, or a producer template type that does not implement IUIProducerTemplate
        /// throws CodeFluentUIProducerException.
        /// </summary>
        public TemplateDirectory(string directoryPath)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }

            DirectoryPath = directoryPath;
            Name = System.IO.Path.GetFileName(DirectoryPath);

            SupportedProducers = new List<string>();

            if (IOUtilities.DirectoryExists(directoryPath))
            {
                string manifestFilePath = System.IO.Path.Combine(directoryPath, ManifestFileName);
                if (IOUtilities.FileExists(manifestFilePath))
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities
                    // referenced by the manifest.
                    document.XmlResolver = null;
                    try
                    {
                        document.Load(manifestFilePath);
                    }
                    catch (Exception exception)
                    {
                        // The load error is kept as the inner exception.
                        throw new CodeFluentUIProducerException(Resources.SR.GetString("invalidManifest", manifestFilePath), exception);
                    }

                    // Matches only a root element named template; any other root leaves the
                    // defaults.
                    XmlElement node = document.SelectSingleNode("template") as XmlElement;
                    if (node != null)
                    {
                        IsBrowsable = XmlUtilities.GetAttribute(node, "browsable", false);

                        string baseName = XmlUtilities.GetAttribute<string>(node, "base", null).Nullify(true);
                        if (baseName != null)
                        {
                            // The base is a sibling folder: for templates\Blue with base Gray,
                            // this gives templates\Gray.
                            string baseDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(directoryPath), baseName);
                            // A self-reference, or a longer loop such as A to B to A, is rejected.
                            if (IOUtilities.PathIsEqual(baseDirectoryPath, this.DirectoryPath) || IsBeingBuilt(baseDirectoryPath))
                            {
                                // Trace for A based on B based on A: building A pushes A and
                                // builds B. B's base resolves to A, which is on the stack, so B
                                // throws here and the exception reaches A's caller.
                                throw new CodeFluentUIProducerException(Resources.SR.GetString("cyclicTemplateDirectory", this.DirectoryPath));
                            }
                            // Created lazily because a [ThreadStatic] field starts out null on
                            // every thread.
                            if (_building == null)
                            {
                                _building = new List<string>();
                            }
                            // Pushed before the base is built, so every deeper constructor on this
                            // thread sees this path.
                            _building.Add(this.DirectoryPath);
                            try
                            {
                                // Built through the constructor rather than GetFromCache, so each
                                // instance holds its own chain of base objects.
                                BaseDirectory = new TemplateDirectory(baseDirectoryPath);
                            }
                            finally
                            {
                                // Popped in finally, so a failure deeper in the chain still leaves
                                // the stack balanced for later builds on this thread.
                                _building.RemoveAt(_building.Count - 1);
                            }
                        }

                        // Read after the base has been built. The folder name set at the start of
                        // the constructor is the fallback, and DisplayName then falls back to this
                        // result.
                        Name = XmlUtilities.GetAttribute<string>(node, "name", Name).Nullify(true);
                        DisplayName = XmlUtilities.GetAttribute<string>(node, "displayName", Name).Nullify(true);
                        Description = XmlUtilities.GetAttribute<string>(node, "description", null).Nullify(true);
                        FontsAndColorsSetName = XmlUtilities.GetAttribute<string>(node, "fontsAndColorsSetName", null).Nullify(true);
                        TypeImagesPathFormat = XmlUtilities.GetAttribute<string>(node, "typeImagesPathFormat", null).Nullify(true);

                        // Each supportedProducer child contributes its typeName. Children whose
                        // value comes back null are skipped, and duplicates are kept.
                        foreach (XmlNode producerNode in node.SelectNodes("supportedProducer"))
                        {
                            string supportedProducer = XmlUtilities.GetAttribute<string>(producerNode, "typeName", null).Nullify(true);
                            if (supportedProducer != null)
                            {
                                SupportedProducers.Add(supportedProducer);
                            }
                        }

                        string producerTemplateTypeName = XmlUtilities.GetAttribute<string>(node, "producerTemplateTypeName", null).Nullify(true);
                        if (!String.IsNullOrEmpty(producerTemplateTypeName))
                        {
                            Type producerTemplateType = AssemblyUtilities.GetType(producerTemplateTypeName, true);
                            // Needs a public parameterless constructor. The as cast yields null
                            // when the type does not implement IUIProducerTemplate, and the next
                            // check turns that null into an exception.
                            ProducerTemplate = Activator.CreateInstance(producerTemplateType) as IUIProducerTemplate;
                            if (ProducerTemplate == null)
                            {
                                throw new CodeFluentUIProducerException(Resources.SR.GetString("invalidProducerTemplate", producerTemplateType.AssemblyQualifiedName));
                            }
                        }
                    }
                }
            }
        }

        public bool IsBrowsable
        {
            get;
            private set;
        }

        public string FontsAndColorsSetName
        {
            get;
            private set;
        }

        public string TypeImagesPathFormat
        {
            get;
            private set;
        }

        public string DirectoryPath
        {
            get;
            private set;
        }

        public TemplateDirectory BaseDirectory
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public IList<string> SupportedProducers
        {
            get;
            private set;
        }

        public IUIProducerTemplate ProducerTemplate
        {
            get;
            private set;
        }

        /// <summary>
        /// Lists every base from the farthest to the immediate one, excluding this instance: for C
        /// based on B based on A, it yields A then B. It is empty when there is no base, and the
        /// recursion depth equals the chain length.
        /// </summary>
        public IEnumerable<TemplateDirectory> Ascendency
        {
            get
            {
                if (this.BaseDirectory != null)
                {
                    foreach (TemplateDirectory directory in this.BaseDirectory.Ascendency)
                    {
                        yield return directory;
                    }
                    yield return this.BaseDirectory;
                }
            }
        }

        public static IEnumerable<TemplateDirectory> BrowseTemplates(string rootDirectoryPath)
        {
            return BrowseTemplates(rootDirectoryPath, null);
        }

        /// <summary>
        /// An iterator: nothing runs, not even the null check, until the result is enumerated, and
        /// each enumeration builds fresh instances without using the cache. Only immediate
        /// subfolders are examined, and a subfolder whose manifest fails to load ends the
        /// enumeration with that exception.
        /// </summary>
        public static IEnumerable<TemplateDirectory> BrowseTemplates(string rootDirectoryPath, Type producerType)
        {
            if (rootDirectoryPath == null)
            {
                throw new ArgumentNullException("rootDirectoryPath");
            }

            if (IOUtilities.DirectoryExists(rootDirectoryPath))
            {
                foreach (DirectoryInfo directory in new DirectoryInfo(rootDirectoryPath).GetDirectories())
                {
                    TemplateDirectory templateDirectory = new TemplateDirectory(directory.FullName);
                    if (templateDirectory.IsBrowsable)
                    {
                        // Without a producer type, every browsable template qualifies. With one, a
                        // template that lists no producers accepts any type; otherwise the type's
                        // FullName must appear in its list by exact, case-sensitive match.
                        if (producerType != null)
                        {
                            if (templateDirectory.SupportedProducers.Count == 0)
                            {
                                yield return templateDirectory;
                            }
                            else
                            {
                                if (templateDirectory.SupportedProducers.IndexOf(producerType.FullName) >= 0)
                                {
                                    yield return templateDirectory;
                                }
                            }
                        }
                        else
                        {
                            yield return templateDirectory;
                        }
                    }
                }
            }
        }
    }
}
