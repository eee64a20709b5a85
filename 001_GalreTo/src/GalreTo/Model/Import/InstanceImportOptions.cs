/*
 * Holds the options that control how instance rows and blob values are imported.
 * ExpandableObjectConverter lets a property grid expand it inline under
 * Importer.InstanceImportOptions. Values start at false, 0 or null. The attributes only describe
 * the options for designers. The fallbacks named in the descriptions are left to the code that
 * reads these options.
 */
namespace GalreTo.Model.Import {
    using System;
    using System.ComponentModel;
    
    using GalreTo.Model.Common.Design;
    
    
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class InstanceImportOptions {
        
        private bool _skipUnmappedInstanceRowValues;
        
        private int _inlineBlobInstanceMaxSize;
        
        private bool _oleObjectFormat;
        
        private string _externalBlobInstanceFileFormat;
        
        private string _externalBlobInstanceDirectoryPath;
        
        public InstanceImportOptions() {
        }
        
        /// <summary>
        /// Gives the collapsed one-line view in a property grid, and null strings print as empty.
        /// Defaults read: "InlineBlobInstanceMaxSize: 0, OleObjectFormat: False,
        /// ExternalBlobInstanceFileFormat: , ExternalBlobInstanceDirectoryPath: ,
        /// SkipUnmappedInstanceRowValues: False."
        /// </summary>
        public override string ToString() {
            return string.Concat("InlineBlobInstanceMaxSize: ", this.InlineBlobInstanceMaxSize, ", OleObjectFormat: ", this.OleObjectFormat, ", ExternalBlobInstanceFileFormat: ", this.ExternalBlobInstanceFileFormat, ", ExternalBlobInstanceDirectoryPath: ", this.ExternalBlobInstanceDirectoryPath, ", SkipUnmappedInstanceRowValues: ", this.SkipUnmappedInstanceRowValues, ".");
        }
        
        /// <summary>
        /// DefaultValue(false) matches the field's initial value, so designers show false as
        /// unchanged and XmlSerializer leaves it out when saving.
        /// </summary>
        [Description("Determines if import process must continue if row values that do not correspond to a model property are found.")]
        [DisplayName("Skip Unmapped Instance Row Values")]
        [Category("Input")]
        [ModelLevel(ModelLevel.All)]
        [DefaultValue(false)]
        public virtual bool SkipUnmappedInstanceRowValues {
            get {
                return this._skipUnmappedInstanceRowValues;
            }
            set {
                this._skipUnmappedInstanceRowValues = value;
            }
        }
        
        /// <summary>
        /// Stored as given, with no range check here; 0 equals the declared default, so it is
        /// omitted from serialized configuration.
        /// </summary>
        [DefaultValue(0)]
        [DisplayName("Inline Blob Instance Max Size")]
        [Description("Defines the maximum size for imported blob that are stored inline in the model part.")]
        [ModelLevel(ModelLevel.All)]
        [Category("Input")]
        public virtual int InlineBlobInstanceMaxSize {
            get {
                return this._inlineBlobInstanceMaxSize;
            }
            set {
                this._inlineBlobInstanceMaxSize = value;
            }
        }
        
        /// <summary>
        /// Only a flag here; any OLE handling of blobs is done by the code that reads it.
        /// </summary>
        [Category("Input")]
        [DisplayName("Ole Object Format")]
        [DefaultValue(false)]
        [Description("Determines if blobs are stored using the OLE format. Mostly used for Access / Jet Databases.")]
        [ModelLevel(ModelLevel.All)]
        public virtual bool OleObjectFormat {
            get {
                return this._oleObjectFormat;
            }
            set {
                this._oleObjectFormat = value;
            }
        }
        
        /// <summary>
        /// Under the described default pattern, table Product, column Photo, key 7 and file a.png
        /// give "Product.Photo.7.a.png". Null or empty is kept as stored here rather than replaced.
        /// </summary>
        [DisplayName("External Blob Instance File Format")]
        [Description("Defines the file format for blob stored as resource files. {0}, {1}, {2} and {3} can be used as placeholders for table name, column name, entity key and file name, respectively. If null or empty, \'{0}.{1}.{2}.{3}\' will be used.")]
        [Category("Input")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.All)]
        public virtual string ExternalBlobInstanceFileFormat {
            get {
                return this._externalBlobInstanceFileFormat;
            }
            set {
                this._externalBlobInstanceFileFormat = value;
            }
        }
        
        /// <summary>
        /// A null or empty value stays as stored; the described "Blobs" fallback is applied by the
        /// reader, not by this property.
        /// </summary>
        [ModelLevel(ModelLevel.All)]
        [DisplayName("External Blob Instance Directory Path")]
        [Description("Defines the relative directory path for blob stored as resource files. If null or empty, \'Blobs\' will be used.")]
        [Category("Input")]
        [DefaultValue(null)]
        public virtual string ExternalBlobInstanceDirectoryPath {
            get {
                return this._externalBlobInstanceDirectoryPath;
            }
            set {
                this._externalBlobInstanceDirectoryPath = value;
            }
        }
    }
}
