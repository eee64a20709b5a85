/*
 * Wraps a binary large object in a form that binary and XML serializers can save. Setting
 * BaseObject copies its metadata into plain properties, and Data reads the content on demand. The
 * live object is excluded from both serializers and is rebuilt from ContextName when read back.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace GalreTo.Runtime.BinaryServices
{
    [Serializable]
    [XmlTypeAttribute("BinaryLargeObject")]
    public class XmlSerializableBinaryLargeObject
    {
		/// <summary>
		/// Kept out of binary serialization; the BaseObject property carries XmlIgnore for the XML
		/// side.
		/// </summary>
		[NonSerialized]
        private BaseBinaryLargeObject _baseObject;

		private byte[] _data;
		/// <summary>
		/// Fixed at construction, so instances built by a serializer through the parameterless
		/// constructor always copy.
		/// </summary>
		private readonly bool _copyData;

        public XmlSerializableBinaryLargeObject()
        {
            this.Attributes = FileAttributes.Normal;
			_copyData = true;
        }

        /// <summary>
        /// Copies the content into Data on its first read.
        /// </summary>
        public XmlSerializableBinaryLargeObject(BaseBinaryLargeObject baseObject)
			: this(baseObject, true)
        {
        }

        public XmlSerializableBinaryLargeObject(BaseBinaryLargeObject baseObject, bool copyData)
        {
            this.Attributes = FileAttributes.Normal;
            
			if (baseObject == null)
            {
                throw new ArgumentNullException("baseObject");
            }
			
            _copyData = copyData;
            this.BaseObject = baseObject;
        }

        public string ContextName
        {
            get;
            set;
        }

        public BinaryLargeObjectMetaDatas MetaDatasMask
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public DateTime LastWriteTimeUtc
        {
            get;
            set;
        }

        public DateTime LastAccessTimeUtc
        {
            get;
            set;
        }

        public DateTime CreationTimeUtc
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }

        public FileAttributes Attributes
        {
            get;
            set;
        }

        public byte[] Data
        {
            // When copying is on, reads the whole content once through the context named by
            // ContextName and caches it. A null ContextName makes GalreToContext.Get throw.
            get { if (_copyData && _data == null && _baseObject != null) _data = _baseObject.ToArray(GalreToContext.Get(this.ContextName)); return _data; }
            set { _data = value; }
        }

		[XmlIgnore]
		public BaseBinaryLargeObject BaseObject
		{
			get
			{
				// After deserialization only the metadata and ContextName are present, so the
				// object is requested once from that context's binary services configuration and
				// then kept.
				if (_baseObject == null && this.ContextName != null)
				{
					_baseObject = GalreToContext.Get(this.ContextName).Configuration.BinaryServices.CreateObject(null);
				}

				return _baseObject;
			}
			set
			{
				// Setting the object overwrites every metadata property with its values, replacing
				// any values read from XML earlier.
				_baseObject = value;
				this.FileName = _baseObject.FileName;
				this.ContextName = _baseObject.ConfigurationContext.SlotName;
				this.Attributes = _baseObject.Attributes;
				this.ContentType = _baseObject.ContentType;
				this.CreationTimeUtc = _baseObject.CreationTimeUtc;
				this.LastAccessTimeUtc = _baseObject.LastAccessTimeUtc;
				this.LastWriteTimeUtc = _baseObject.LastWriteTimeUtc;
				this.MetaDatasMask = _baseObject.MetaDatasMask;
				this.Size = _baseObject.Size;
			}
		}
    }
}
