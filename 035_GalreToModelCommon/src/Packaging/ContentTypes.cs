namespace GalreTo.Model.Common.Packaging
{
    using System;
    using System.IO;
    using System.Xml;
    using GalreTo.Runtime.Compression;

    /// <summary>
    /// Represents the Open Packaging Conventions content types system part: the MIME type of
    /// every part of the package.
    /// </summary>
    public class ContentTypes : Part
    {
        /// <summary>
        /// The file name of the content types part inside the package.
        /// </summary>
        public const string FileName = "[Content_Types].xml";

        /// <summary>
        /// The namespace of the content types document.
        /// </summary>
        public const string NamespaceUri = "http://schemas.openxmlformats.org/package/2006/content-types";

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentTypes"/> class.
        /// </summary>
        /// <param name="package">The containing package.</param>
        public ContentTypes(Package package)
            : base(package, FileName, "text/xml", Path.Combine(package.TempDirectoryPath, FileName))
        {
        }

        /// <summary>
        /// Gets the file name of the content types part.
        /// </summary>
        public new string Name
        {
            get { return FileName; }
        }

        public override bool IsContentTypes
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

        protected internal override void Save(ZipFile file, bool removeSensitiveInformation)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Types", NamespaceUri);
            doc.AppendChild(root);

            foreach (Part part in this.Package.Parts)
            {
                if (part.IsSystem)
                    continue;

                XmlElement element = doc.CreateElement("Override", NamespaceUri);
                element.SetAttribute("PartName", "/" + part.RelativePath.Replace('\\', '/'));
                element.SetAttribute("ContentType", part.ContentType);
                root.AppendChild(element);
            }

            this.Package.SavingContentTypes(doc);
            Manifest.SaveDocument(file, doc, this.RelativePath);
        }
    }
}
