namespace GalreTo.Model.Production
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    using GalreTo.Model.Common;
    using GalreTo.Runtime;
    using GalreTo.Runtime.BinaryServices;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Provides a meta data file.
    /// </summary>
    public sealed class MetaDataFile
    {
        /// <summary>
        /// Name of the meta data file (e.g.: _cf_md.config).
        /// </summary>
        public const string FileName = "_cf_md.config";

        /// <summary>
        /// Name of the meta data file for alternate streams (e.g.: ":_cf_md.config").
        /// </summary>
        public const string AlternateFileName = ":" + FileName;

        /// <summary>
        /// Keys are the full paths of the described files, compared case-insensitively with the
        /// current culture, so paths differing only by case share one collection.
        /// </summary>
        private Dictionary<string, MetaDataFilePropertyCollection> _collections;
        private string _fullPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataFile"/> class.
        /// </summary>
        /// <param name="path">The full path to the meta data file.</param>
        public MetaDataFile(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The path is normalized here so that FullPath, and the AlternateStorage check that
            // reads its ending, use one form of the path.
            this.FullPath = NtfsAlternateStream.GetFullPath(path);
            this._collections = new Dictionary<string, MetaDataFilePropertyCollection>(StringComparer.CurrentCultureIgnoreCase);
            // Loading in the constructor means a new instance always reflects what is on disk; a
            // missing non-alternate file starts with empty collections.
            this.Load();
        }

        /// <summary>
        /// Gets the full path of the meta data file.
        /// </summary>
        /// <value>The full path of the meta file.</value>
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            private set
            {
                _fullPath = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the meta data file is stored in an alternate stream of another file.
        /// </summary>
        /// <value>true if the meta data file is stored in an alternate stream of another file; else false.</value>
        /// <remarks>
        /// If true, the meta data file path ends with ':_cf_md.config'.
        /// </remarks>
        public bool AlternateStorage
        {
            get
            {
                // Ordinal-free EndsWith uses the current culture; the suffix is plain ASCII, so
                // this only matches paths ending exactly in ':_cf_md.config'.
                return this.FullPath.EndsWith(AlternateFileName);
            }
        }

        /// <summary>
        /// Gets the full path of the meta data file for a file.
        /// </summary>
        /// <param name="fullPath">The path of the file.</param>
        /// <returns>The full path of the meta data file.</returns>
        public static string GetMetaDataFilePath(string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException("fullPath");
            }

            fullPath = Path.GetFullPath(fullPath);
            // The alternate stream is used only when configuration asks for it and the volume
            // supports it; otherwise a visible side file is placed in the same directory.
            if (GalreToConfiguration.AlternateMdFiles && NtfsAlternateStream.IsSupported(fullPath))
            {
                // The stream hangs off the directory itself, e.g. C:\gen\a.cs gives
                // C:\gen:_cf_md.config, so all files in one directory share one meta data file.
                string dir = Path.GetDirectoryName(fullPath);
                // no /!\ Path.DirectorySeparatorChar
                return dir + AlternateFileName;
            }
            // For example C:\gen\a.cs gives C:\gen\_cf_md.config.
            return Path.Combine(Path.GetDirectoryName(fullPath), FileName);
        }

        /// <summary>
        /// Gets the <see cref="MetaDataFilePropertyCollection"/> for the file with the specified full path.
        /// </summary>
        /// <param name="fileFullPath">The full path.</param>
        public MetaDataFilePropertyCollection this[string fileFullPath]
        {
            get
            {
                if (fileFullPath == null)
                {
                    throw new ArgumentNullException("fileFullPath");
                }

                MetaDataFilePropertyCollection collection;
                // The lookup uses the key as given, while insertion below uses the collection's
                // FullPath; both are the same string here, so a second call with the same path
                // finds the entry.
                if (this._collections.TryGetValue(fileFullPath, out collection))
                {
                    return collection;
                }
                collection = new MetaDataFilePropertyCollection(this, fileFullPath);
                _collections.Add(collection.FullPath, collection);
                return collection;
            }
        }

        /// <summary>
        /// Gets all the collections of properties.
        /// </summary>
        public IEnumerable<MetaDataFilePropertyCollection> Collections
        {
            get
            {
                return this._collections.Values;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file exists.
        /// </summary>
        /// <value>true if the file exists; else false.</value>
        public bool Exists
        {
            get
            {
                return NtfsAlternateStream.Exists(this.FullPath);
            }
        }

        /// <summary>
        /// Deletes the specified meta data file.
        /// </summary>
        /// <param name="path">The full path of the file to delete.</param>
        public static void Delete(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (NtfsAlternateStream.Exists(path))
            {
                NtfsAlternateStream.Delete(path);
            }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public void Delete()
        {
            if (!this.Exists)
            {
                return;
            }

            NtfsAlternateStream.Delete(this.FullPath);
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        public void Load()
        {
            // Load replaces all in-memory collections, so unsaved changes are discarded when it is
            // called again.
            this._collections.Clear();

            XmlDocument document = new XmlDocument();
            try
            {
                if (this.AlternateStorage)
                {
                    if (this.Exists)
                    {
                        string xml = NtfsAlternateStream.ReadAllText(this.FullPath);
                        document.LoadXml(xml);
                    }
                    else
                    {
                        // attempt to open old style file as XML
                        string path = this.FullPath.Substring(0, this.FullPath.Length - AlternateFileName.Length) + ".md";
                        if (File.Exists(path))
                        {
                            document.Load(path);
                        }
                    }
                }
                else
                {
                    if (File.Exists(this.FullPath))
                    {
                        document.Load(this.FullPath);
                    }
                }
            }
            catch (XmlException xerr)
            {
                // Only malformed XML is wrapped with the file path; I/O errors propagate
                // unchanged.
                throw new CodeFluentException(string.Format(CodeFluentModelResources.GetString("MetaDataFileInvalidExceptionMessage"), this.FullPath), xerr);
            }

            // An empty document, from a missing stream or old-style file, has no root element and
            // leaves the collections empty.
            XmlElement rootElement = document.FirstChild as XmlElement;
            if (rootElement == null)
            {
                return;
            }
            foreach (XmlNode fileNode in rootElement.ChildNodes)
            {
                string fileName = XmlUtilities.GetAttribute(fileNode, "name", (string)null);
                // File and property nodes without a name attribute are skipped silently, which
                // also skips comments and whitespace nodes.
                if (fileName == null)
                {
                    continue;
                }
                string fileFullPath;
                if (this.AlternateStorage)
                {
                    // In alternate storage the described file path is rebuilt as the directory
                    // combined with the stored name, e.g. C:\gen:_cf_md.config with name a.cs
                    // gives C:\gen\a.cs.
                    fileFullPath = Path.Combine(this.FullPath.Substring(0, this.FullPath.Length - AlternateFileName.Length), fileName);
                }
                else
                {
                    fileFullPath = Path.Combine(Path.GetDirectoryName(this.FullPath), fileName);
                }
                MetaDataFilePropertyCollection fileColl = new MetaDataFilePropertyCollection(this, fileFullPath);
                // Indexer assignment rather than Add lets a duplicate file name in the XML replace
                // the earlier entry instead of throwing.
                _collections[fileColl.FullPath] = fileColl;
                foreach (XmlNode propNode in fileNode.ChildNodes)
                {
                    string name = XmlUtilities.GetAttribute(propNode, "name", (string)null);
                    if (name == null)
                    {
                        continue;
                    }

                    string stringValue = XmlUtilities.GetAttribute(propNode, "value", (string)null);
                    // A missing type attribute means string, matching Save, which writes strings
                    // without a type.
                    string typeName = XmlUtilities.GetAttribute(propNode, "type", typeof(string).AssemblyQualifiedName);
                    Type type = Type.GetType(typeName);

                    object value;
                    // A property without a value attribute loads as null, matching Save, which
                    // writes no value for null or unsupported types.
                    if (stringValue == null)
                    {
                        value = null;
                    }
                    else if (type == typeof(Guid))
                    {
                        // Guid and TimeSpan are parsed here because Save writes a Guid in its
                        // default text form and a TimeSpan as its tick count.
                        value = new Guid(stringValue);
                    }
                    else if (type == typeof(TimeSpan))
                    {
                        value = new TimeSpan(ConvertUtilities.ChangeType<long>(stringValue));
                    }
                    else
                    {
                        // Values are parsed with the invariant culture to match the invariant
                        // formatting used by Save.
                        value = ConvertUtilities.ChangeType(stringValue, type, CultureInfo.InvariantCulture);
                    }

                    MetaDataFileProperty property = new MetaDataFileProperty(name, value);
                    fileColl.Add(property);
                }
            }
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        public void Save()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<MetaDataFile version=\"1.0\" schemaVersion=\"1.0\" />");
            XmlElement rootElement = (XmlElement)document.FirstChild;

            int count = 0;

            foreach (MetaDataFilePropertyCollection collection in _collections.Values)
            {
                // Empty collections are not written, so a file whose properties were all removed
                // drops out of the meta data file.
                if (collection.Count == 0)
                {
                    continue;
                }

                XmlElement fileElement = document.CreateElement("File");
                rootElement.AppendChild(fileElement);
                // Only the file name is stored; Load rebuilds the full path from the meta data
                // file location.
                XmlUtilities.SetAttribute(fileElement, "name", Path.GetFileName(collection.FullPath));
                count++;

                foreach (MetaDataFileProperty property in collection)
                {
                    XmlElement propertyElement = document.CreateElement("Property");
                    fileElement.AppendChild(propertyElement);
                    XmlUtilities.SetAttribute(propertyElement, "name", property.Name);

                    if (property.Value != null)
                    {
                        // Value types outside the listed cases, other than Guid and TimeSpan,
                        // produce a Property element with a name but no value, which reloads as
                        // null.
                        TypeCode code = Type.GetTypeCode(property.Value.GetType());
                        switch (code)
                        {
                            case TypeCode.Empty:
                                break;
                            case TypeCode.String:
                                XmlUtilities.SetAttribute(propertyElement, "value", ((string)property.Value).ToString(CultureInfo.InvariantCulture));
                                break;
                            case TypeCode.DateTime:
                                XmlUtilities.SetAttribute(propertyElement, "value", ((DateTime)property.Value).ToString(ConvertUtilities.DateTimeFormat, CultureInfo.InvariantCulture));
                                XmlUtilities.SetAttribute(propertyElement, "type", property.Value.GetType().AssemblyQualifiedName);
                                break;
                            case TypeCode.Boolean:
                            case TypeCode.Char:
                            case TypeCode.SByte:
                            case TypeCode.Byte:
                            case TypeCode.Int16:
                            case TypeCode.UInt16:
                            case TypeCode.Int32:
                            case TypeCode.UInt32:
                            case TypeCode.Int64:
                            case TypeCode.UInt64:
                            case TypeCode.Single:
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                XmlUtilities.SetAttribute(propertyElement, "value", (string)Convert.ChangeType(property.Value, typeof(string), CultureInfo.InvariantCulture));
                                XmlUtilities.SetAttribute(propertyElement, "type", property.Value.GetType().AssemblyQualifiedName);
                                break;
                            case TypeCode.Object:
                                if (property.Value is Guid)
                                {
                                    XmlUtilities.SetAttribute(propertyElement, "value", ((Guid)property.Value).ToString());
                                    XmlUtilities.SetAttribute(propertyElement, "type", property.Value.GetType().AssemblyQualifiedName);
                                }
                                else if (property.Value is TimeSpan)
                                {
                                    XmlUtilities.SetAttribute(propertyElement, "value", ((TimeSpan)property.Value).Ticks.ToString());
                                    XmlUtilities.SetAttribute(propertyElement, "type", property.Value.GetType().AssemblyQualifiedName);
                                }
                                break;
                        }
                    }
                }
            }

            if (!this.AlternateStorage)
            {
                // A side file with no File entries is deleted rather than written as an empty
                // document.
                if (count > 0)
                {
                    IOUtilities.PathCreateDirectory(this.FullPath);
                    // The target is made writable before saving, since an existing side file may
                    // be read-only.
                    IOUtilities.PathUnprotect(this.FullPath);
                    document.Save(this.FullPath);
                }
                else
                {
                    IOUtilities.PathDelete(this.FullPath);
                }
            }
            else
            {
                NtfsAlternateStream.WriteAllText(this.FullPath, document.OuterXml, Encoding.UTF8);
                // After the stream is written, the old-style ".md" file read by Load as a fallback
                // is removed so it is not picked up again.
                string path = this.FullPath.Substring(0, this.FullPath.Length - AlternateFileName.Length) + ".md";
                IOUtilities.PathDelete(path);
            }
        }
    }
}
