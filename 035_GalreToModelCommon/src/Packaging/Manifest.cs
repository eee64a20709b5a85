namespace GalreTo.Model.Common.Packaging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using GalreTo.Runtime.Compression;

    /// <summary>
    /// Represents the package manifest system part. It keeps the package creator, times, root
    /// model part and the names under which external parts are stored.
    /// </summary>
    public class Manifest : Part
    {
        /// <summary>
        /// The file name of the manifest part inside the package.
        /// </summary>
        public const string FileName = "manifest.xml";

        private readonly Dictionary<string, string> _externalMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="Manifest"/> class and reads the manifest
        /// file extracted from the package, if any.
        /// </summary>
        /// <param name="package">The containing package.</param>
        public Manifest(Package package)
            : base(package, FileName, "text/xml", Path.Combine(package.TempDirectoryPath, FileName))
        {
            if (!File.Exists(this.FilePath))
                return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(this.FilePath);
            XmlElement root = doc.DocumentElement;

            if (root.HasAttribute("creator"))
                package.Creator = root.GetAttribute("creator");

            if (root.HasAttribute("creationTimeUtc"))
                package.CreationTimeUtc = XmlConvert.ToDateTime(root.GetAttribute("creationTimeUtc"), XmlDateTimeSerializationMode.Utc);

            if (root.HasAttribute("lastWriteTimeUtc"))
                package.LastWriteTimeUtc = XmlConvert.ToDateTime(root.GetAttribute("lastWriteTimeUtc"), XmlDateTimeSerializationMode.Utc);

            if (root.HasAttribute("rootModelPart"))
                package.SetRootModelPart(root.GetAttribute("rootModelPart"));

            foreach (XmlElement external in root.SelectNodes("external"))
            {
                _externalMappings[external.GetAttribute("name")] = external.HasAttribute("path") ? external.GetAttribute("path") : null;
            }
        }

        /// <summary>
        /// Gets the file name of the manifest part.
        /// </summary>
        public new string Name
        {
            get { return FileName; }
        }

        public override bool IsManifest
        {
            get { return true; }
        }

        public override bool IsSystem
        {
            get { return true; }
        }

        public override bool IsModel
        {
            get { return false; }
        }

        protected override XmlDocument LoadModelDocument()
        {
            return null;
        }

        /// <summary>
        /// Gets the original path of the external part stored under the specified name, or null.
        /// </summary>
        /// <param name="uniqueName">The name of the part in the external parts folder.</param>
        public string GetExternalMapping(string uniqueName)
        {
            if (uniqueName == null)
                throw new ArgumentNullException("uniqueName");

            string originalPath;
            _externalMappings.TryGetValue(uniqueName, out originalPath);
            return originalPath;
        }

        /// <summary>
        /// Records the original path of an external part stored under the specified name.
        /// </summary>
        public void AddExternalMapping(string uniqueName, string originalPath)
        {
            if (uniqueName == null)
                throw new ArgumentNullException("uniqueName");

            _externalMappings[uniqueName] = originalPath;
        }

        /// <summary>
        /// Gets the name under which the external part with the specified original path is stored, or null.
        /// </summary>
        public string GetMappedPath(string originalPath)
        {
            foreach (KeyValuePair<string, string> mapping in _externalMappings)
            {
                if (string.Compare(mapping.Value, originalPath, StringComparison.OrdinalIgnoreCase) == 0)
                    return mapping.Key;
            }

            return null;
        }

        protected internal override void Save(ZipFile file, bool removeSensitiveInformation)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("manifest");
            doc.AppendChild(root);

            if (this.Package.Creator != null)
                root.SetAttribute("creator", this.Package.Creator);

            root.SetAttribute("creationTimeUtc", XmlConvert.ToString(this.Package.CreationTimeUtc, XmlDateTimeSerializationMode.Utc));
            root.SetAttribute("lastWriteTimeUtc", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));

            Part rootModelPart = this.Package.RootModelPart;
            if (rootModelPart != null)
                root.SetAttribute("rootModelPart", rootModelPart.RelativePath);

            foreach (KeyValuePair<string, string> mapping in _externalMappings)
            {
                XmlElement external = doc.CreateElement("external");
                external.SetAttribute("name", mapping.Key);
                if (mapping.Value != null)
                    external.SetAttribute("path", mapping.Value);

                root.AppendChild(external);
            }

            this.Package.SavingManifest(doc);
            SaveDocument(file, doc, this.RelativePath);
        }

        internal static void SaveDocument(ZipFile file, XmlDocument doc, string path)
        {
            string tempFileName = Path.GetTempFileName();
            try
            {
                doc.Save(tempFileName);
                file.AddFile(tempFileName, path);
            }
            finally
            {
                File.Delete(tempFileName);
            }
        }
    }
}
