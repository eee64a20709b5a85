/*
 * Exposes file metadata for a model instance value: three UTC timestamps, file attributes, MIME
 * content type, file name and size in bytes. Each property is read from and written to an
 * attribute of the value's XML element through XmlUtilities. Each getter falls back to a fixed
 * default when its attribute is absent. TryGetDefaultValue supplies the shared default date for
 * three property names.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using SytaRa.License;
namespace GalreTo.Model
{
    public sealed class MetaDataInstanceValue : InstanceValue
    {
        /// <summary>
        /// Binds the value to its instance and to its XML element at the given position; every
        /// property reads and writes that element.
        /// </summary>
        internal MetaDataInstanceValue(Instance transform, int index, XmlElement parentElement)
            : base(transform, index, parentElement)
        {
        }

        public MetaDataInstanceValue()
        {
        }

        /// <summary>
        /// Three property names map to GalreToPersistence.DefaultDateTimeValue; any other name goes
        /// to the base lookup.
        /// </summary>
        protected override bool TryGetDefaultValue(string propertyName, out object value)
        {
            if (propertyName == Handler.GetValue<string>(2246, Assembly.GetExecutingAssembly()) || propertyName == Handler.GetValue<string>(924, Assembly.GetExecutingAssembly()) || propertyName == Handler.GetValue<string>(46, Assembly.GetExecutingAssembly()))
            {
                value = GalreToPersistence.DefaultDateTimeValue;
                return true;
            }
            return base.TryGetDefaultValue(propertyName, out value);
        }

        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("Last Write Time UTC")]
        [Category("Model")]
        [Description("Defines the last write time, expressed in UTC coordinates.")]
        public DateTime LastWriteTimeUtc
        {
            get
            {
                // A missing attribute reads as GalreToPersistence.DefaultDateTimeValue, the same
                // value TryGetDefaultValue gives for its three names.
                return XmlUtilities.GetAttribute<DateTime>(Element, "lastWriteTimeUtc", GalreToPersistence.DefaultDateTimeValue);
            }
            set
            {
                // Written with the invariant culture as the date, a T, the time with four
                // fractional-second digits, and a colon-separated UTC offset. Precision finer than
                // 100 microseconds is lost on the round trip.
                XmlUtilities.SetAttribute(Element, "lastWriteTimeUtc", value.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz", CultureInfo.InvariantCulture));
            }
        }

        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("Last Access Time UTC")]
        [Category("Model")]
        [Description("Defines the last access time, expressed in UTC coordinates.")]
        public DateTime LastAccessTimeUtc
        {
            get
            {
                return XmlUtilities.GetAttribute<DateTime>(Element, "lastAccessTimeUtc", GalreToPersistence.DefaultDateTimeValue);
            }
            set
            {
                // Uses the same timestamp text format as LastWriteTimeUtc, so the same precision
                // limit applies.
                XmlUtilities.SetAttribute(Element, "lastAccessTimeUtc", value.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz", CultureInfo.InvariantCulture));
            }
        }

        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("Creation UTC")]
        [Category("Model")]
        [Description("Defines the creation time, expressed in UTC coordinates.")]
        public DateTime CreationTimeUtc
        {
            get
            {
                return XmlUtilities.GetAttribute<DateTime>(Element, "creationTimeUtc", GalreToPersistence.DefaultDateTimeValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "creationTimeUtc", value.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz", CultureInfo.InvariantCulture));
            }
        }

        [ModelValue(FileAttributes.Normal)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("File Attributes")]
        [Category("Model")]
        [Description("Defines the file attributes.")]
        public FileAttributes FileAttributes
        {
            get
            {
                // An absent attribute reads as Normal. The setter stores the enum's name text, so
                // ReadOnly combined with Archive is written as "ReadOnly, Archive".
                return XmlUtilities.GetAttribute<FileAttributes>(Element, "attributes", FileAttributes.Normal);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "attributes", value.ToString());
            }
        }

        [ModelValue(null)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("Content Type")]
        [Category("Model")]
        [Description("Defines the MIME content type.")]
        public string ContentType
        {
            get
            {
                // Reads null when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "contentType", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "contentType", value);
            }
        }

        [ModelValue(null)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("File Name")]
        [Category("Model")]
        [Description("Defines the file name.")]
        public string FileName
        {
            get
            {
                // Reads null when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "fileName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "fileName", value);
            }
        }

        [ModelValue(0L)]
        [ModelLevel(ModelLevel.Queried)]
        [DisplayName("Size")]
        [Category("Model")]
        [Description("Defines the file size, in bytes.")]
        public long Size
        {
            get
            {
                // Reads 0 when the attribute is absent.
                return XmlUtilities.GetAttribute<long>(Element, "size", 0L);
            }
            set
            {
                // Written with long.ToString() and no format string, which gives plain digits for
                // a non-negative size.
                XmlUtilities.SetAttribute(Element, "size", value.ToString());
            }
        }
    }
}
