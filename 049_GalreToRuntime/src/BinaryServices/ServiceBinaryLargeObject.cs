/*
 * A binary large object for an entity whose content is served by a remote binary service. The
 * remote entity type name is the local type name with ".Proxy" removed, and the remote property
 * name is the entity's short type name, an underscore and the property name. On first read,
 * ServerUrl resets the identifiers to the entity's key and builds a handler URL from configuration
 * and these names. BuildUrl produces a query string whose identifier part is a compact binary
 * encoding: a count, then each value as a one-byte type marker plus the smallest payload that
 * holds it, all Base64-encoded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using GalreTo.Runtime.ServiceModel;
using System.ComponentModel;
using GalreTo.Runtime.Web.UI;
using System.Collections.Generic;

namespace GalreTo.Runtime.BinaryServices
{
    public class ServiceBinaryLargeObject : BaseBinaryLargeObject
    {
        public const string DefaultSubDirectoryPostfix = "_svc";

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Guid.Parse(System.String)")]
        public ServiceBinaryLargeObject(GalreToContext configurationContext, IGalreToEntity entity, string propertyName, BinaryLargeObjectMetaDatas metaDatasMask, IGalreToBinaryService binaryService)
            : base(configurationContext)
        {
            if (binaryService == null)
                throw new ArgumentNullException("binaryService");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            // The entity is kept by reference, so later name and URL reads use its type and key at
            // that time.
            _entity = entity;
            _binaryService = binaryService;
            // This _propertyName is the derived class's own field; GetPropertyName returns it, and
            // the base PropertyName getter caches it on first read.
            _propertyName = propertyName;
            this.MetaDatasMask = metaDatasMask;
        }

        protected override string GetEntityClrFullTypeName()
        {
            return this._entity.GetType().FullName;
        }

        protected override string GetPropertyName()
        {
            return this._propertyName;
        }

        #region Properties

        /// <summary>
        /// Example: "Shop.Proxy.Customer" becomes "Shop.Customer". Every ".Proxy" occurrence is
        /// removed. The result stays cached until the setter replaces it, and that setter raises no
        /// event.
        /// </summary>
        private string _remoteEntityClrFullTypeName;
        public string RemoteEntityClrFullTypeName
        {
            get
            {
                if (_remoteEntityClrFullTypeName == null)
                    _remoteEntityClrFullTypeName = this.EntityClrFullTypeName.Replace(".Proxy", "");

                return _remoteEntityClrFullTypeName;
            }
            set
            {
                _remoteEntityClrFullTypeName = value;
            }
        }

        private string _remotePersistencePropertyName;
        /// <summary>
        /// Example: entity type Customer and property Photo give "Customer_Photo"; the short type
        /// name is used, not the full name.
        /// </summary>
        public string RemotePersistencePropertyName
        {
            get
            {
                if (_remotePersistencePropertyName == null)
                    _remotePersistencePropertyName = this._entity.GetType().Name + '_' + this.PropertyName;

                return _remotePersistencePropertyName;
            }
            set
            {
                _remotePersistencePropertyName = value;
            }
        }

        private string _serverUrl;
        /// <summary>
        /// Built once and cached, so later changes to the entity key or configuration do not reach
        /// it until the setter stores a new value; setting null makes the next read rebuild it.
        /// </summary>
        public string ServerUrl
        {
            get
            {
                if (_serverUrl == null)
                {
                    // The identifiers are reset to exactly one value, the entity key, so values
                    // added earlier do not end up in the URL; a null key throws
                    // ArgumentNullException.
                    ClearIdentifiersValues();
                    AddIdentifierValue(this._entity.EntityKey);

                    string path = ConfigurationContext.Configuration.BinaryServices.BlobHandlerPath;
                    _serverUrl = ConfigurationContext.Configuration.BinaryServices.BaseServerUrl;
                    // Ensures exactly one slash sits between the base URL and the handler path
                    // when the base lacks a trailing slash.
                    if (!_serverUrl.EndsWith("/"))
                        _serverUrl += "/";

                    _serverUrl += BinaryLargeObjectHttpHandler.BuildUrl(path, this.RemoteEntityClrFullTypeName, this.RemotePersistencePropertyName, this.IdentifiersValues);
                }

                return _serverUrl;
            }
            set
            {
                if (_serverUrl != value)
                {
                    _serverUrl = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("ServerUrl"));
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds base URL + handler path + "?e=&lt;remote
        /// type&gt;&amp;p=&lt;type_property&gt;&amp;i=&lt;identifiers&gt;", with no slash added
        /// between base URL and path. The identifier block is the Base64 of an int count followed
        /// by each value as written by Write.
        /// </summary>
        protected virtual string BuildUrl()
        {
            // Same value as the default of RemotePersistencePropertyName but recomputed here, so a
            // value assigned to that property does not affect this URL.
            string propertyName = this._entity.GetType().Name + '_' + this.PropertyName;

            System.Text.StringBuilder queryString = new System.Text.StringBuilder();

            queryString.Append(string.Format("e={0}&p={1}", this.RemoteEntityClrFullTypeName, propertyName));

            string base64;

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // A four-byte little-endian count comes first, so a reader knows how many
                    // encoded values follow.
                    writer.Write(this.IdentifiersValues.Length);
                    foreach (object identifierValue in this.IdentifiersValues)
                        Write(writer, identifierValue);

                    // '+' becomes ',' because a '+' in a query string reads as a space; '/' and
                    // '=' are left as they are.
                    base64 = Convert.ToBase64String(ms.ToArray()).Replace('+', ',');
                }
            }

            queryString.Append("&i=" + base64);

            string url = this.ConfigurationContext.Configuration.BinaryServices.BaseServerUrl + this.ConfigurationContext.Configuration.BinaryServices.BlobHandlerPath + "?" + queryString.ToString();

            return url;
        }

        /// <summary>
        /// The byte written before each value; it names the type and payload layout, and the
        /// …AsByte, …AsInt16 and similar variants mark integers stored in fewer bytes than their
        /// type.
        /// </summary>
        private enum Marker : byte
        {
            Null = 0x0,

            BooleanTrue = 0x01,
            BooleanFalse = 0x02,

            Byte = 0x03,
            Char = 0x04,

            DateTimeAsByte = 0x05,
            DateTimeAsUInt16 = 0x06,
            DateTimeAsUInt32 = 0x07,
            DateTimeAsUInt64 = 0x08,

            DateTimeAsDateLocal = 0x09,
            DateTimeAsDateUtc = 0x0A,
            DateTimeAsDateUnspecified = 0x0B,
            DateTimeAsDateTimeLocal = 0x0C,
            DateTimeAsDateTimeUtc = 0x0D,
            DateTimeAsDateTimeUnspecified = 0x0E,

            DBNull = 0x0F,

            DecimalAsString = 0x10,
            Decimal = 0x11,

            DoubleAsString = 0x12,
            Double = 0x13,

            Int16AsSByte = 0x14,
            Int16 = 0x15,

            Int32AsSByte = 0x16,
            Int32AsInt16 = 0x17,
            Int32 = 0x18,

            Int64AsSByte = 0x19,
            Int64AsInt16 = 0x1A,
            Int64AsInt32 = 0x1B,
            Int64 = 0x1C,

            UInt16AsByte = 0x1D,
            UInt16 = 0x1E,

            UInt32AsByte = 0x1F,
            UInt32AsUInt16 = 0x20,
            UInt32 = 0x21,

            UInt64AsByte = 0x22,
            UInt64AsUInt16 = 0x23,
            UInt64AsUInt32 = 0x24,
            UInt64 = 0x25,

            SByte = 0x26,

            SingleAsString = 0x27,
            Single = 0x28,

            String = 0x29,

            Guid = 0x2A,
            TimeSpan = 0x2B,

            ByteArray = 0x2C,
            LongByteArray = 0x2D,

            EmptyEnumerable = 0x2E,
            Enumerable = 0x2F,
            LongEnumerable = 0x30,

            Serializable = 0x31
        }

        /// <summary>
        /// Writes one value as a marker plus payload, taking the shortest form listed for its type;
        /// arrays and other enumerables recurse element by element. Types with no case here, such
        /// as an arbitrary object, throw InvalidOperationException.
        /// </summary>
        private static void Write(BinaryWriter writer, object value)
        {
            // Null is the marker alone, with no payload.
            if (value == null)
            {
                writer.Write((byte)Marker.Null);
            }
            else
            {
                System.TypeCode typeCode = Type.GetTypeCode(value.GetType());
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        bool booleanValue = (bool)value;
                        // Booleans need no payload, since the marker itself carries true or false.
                        writer.Write(booleanValue ? (byte)Marker.BooleanTrue : (byte)Marker.BooleanFalse);
                        break;

                    case TypeCode.Byte:
                        writer.Write((byte)Marker.Byte);
                        writer.Write((byte)value);
                        break;

                    case TypeCode.Char:
                        writer.Write((byte)Marker.Char);
                        writer.Write((char)value);
                        break;

                    case TypeCode.DateTime:
                        DateTime dateTime = (DateTime)value;
                        // Three DateTime forms are tried in order. A midnight value is written as
                        // a marker naming its Kind, then a ushort year, a byte month and a byte
                        // day: 5 bytes.
                        if (dateTime.TimeOfDay == System.TimeSpan.Zero)
                        {
                            switch (dateTime.Kind)
                            {
                                case DateTimeKind.Local:
                                    writer.Write((byte)Marker.DateTimeAsDateLocal);
                                    break;

                                case DateTimeKind.Utc:
                                    writer.Write((byte)Marker.DateTimeAsDateUtc);
                                    break;

                                case DateTimeKind.Unspecified:
                                    writer.Write((byte)Marker.DateTimeAsDateUnspecified);
                                    break;
                            }
                            writer.Write((ushort)dateTime.Year);
                            writer.Write((byte)dateTime.Month);
                            writer.Write((byte)dateTime.Day);
                            return;
                        }

                        // A value with zero milliseconds adds hour, minute and second bytes to the
                        // date form: 8 bytes in total.
                        if (dateTime.Millisecond == 0)
                        {
                            switch (dateTime.Kind)
                            {
                                case DateTimeKind.Local:
                                    writer.Write((byte)Marker.DateTimeAsDateTimeLocal);
                                    break;

                                case DateTimeKind.Utc:
                                    writer.Write((byte)Marker.DateTimeAsDateTimeUtc);
                                    break;

                                case DateTimeKind.Unspecified:
                                    writer.Write((byte)Marker.DateTimeAsDateTimeUnspecified);
                                    break;
                            }
                            writer.Write((ushort)dateTime.Year);
                            writer.Write((byte)dateTime.Month);
                            writer.Write((byte)dateTime.Day);

                            writer.Write((byte)dateTime.Hour);
                            writer.Write((byte)dateTime.Minute);
                            writer.Write((byte)dateTime.Second);
                            return;
                        }

                        dateTime = (DateTime)value;
                        // Otherwise the raw tick count is written in the narrowest unsigned width
                        // that holds it, without the Kind. 0xFFFFFFFF ticks is about 7 minutes, so
                        // only values within minutes of DateTime.MinValue use the shorter forms;
                        // any later value takes the 8-byte form.
                        long l = dateTime.Ticks;
                        if (l <= 0xFF)
                        {
                            writer.Write((byte)Marker.DateTimeAsByte);
                            writer.Write((byte)l);
                        }
                        else if (l <= 0xFFFF)
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt16);
                            writer.Write((ushort)l);
                        }
                        else if (l <= 0xFFFFFFFF)
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt32);
                            writer.Write((uint)l);
                        }
                        else
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt64);
                            writer.Write((ulong)l);
                        }
                        break;

                    case TypeCode.DBNull:
                        writer.Write((byte)Marker.DBNull);
                        break;

                    case TypeCode.Decimal:
                        decimal decimalValue = (decimal)value;
                        // A decimal goes as its invariant-culture string when that is under 15
                        // characters, e.g. "12.5" costs marker + length byte + 4 chars = 6 bytes.
                        // Longer values use the four ints of decimal.GetBits, 16 bytes.
                        string d = decimalValue.ToString(CultureInfo.InvariantCulture);
                        if (d.Length < 15)
                        {
                            writer.Write((byte)Marker.DecimalAsString);
                            writer.Write(d);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Decimal);
                            int[] bits = decimal.GetBits(decimalValue);
                            for (int i = 0; i < bits.Length; i++)
                                writer.Write(bits[i]);
                        }
                        break;

                    case TypeCode.Double:
                        double doubleValue = (double)value;
                        // A double whose invariant string is under 7 characters goes as text, e.g.
                        // "0.5" as marker, length byte and 3 chars; any other double goes as the
                        // 8-byte binary value.
                        string dd = doubleValue.ToString(CultureInfo.InvariantCulture);
                        if (dd.Length < 7)
                        {
                            writer.Write((byte)Marker.DoubleAsString);
                            writer.Write(dd);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Double);
                            writer.Write(doubleValue);
                        }
                        break;

                    case TypeCode.Int16:
                        short b16 = (short)value;
                        // An Int16 in -128..127 takes one sbyte; any other Int16 takes two bytes.
                        if (b16 <= sbyte.MaxValue && b16 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int16AsSByte);
                            writer.Write((sbyte)b16);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int16);
                            writer.Write(b16);
                        }
                        break;

                    case TypeCode.Int32:
                        int b32 = (int)value;
                        // Int32 takes the first range that fits: 100 → Int32AsSByte (2 bytes with
                        // marker), 1000 → Int32AsInt16 (3), 70000 → Int32 (5).
                        if (b32 <= sbyte.MaxValue && b32 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsSByte);
                            writer.Write((sbyte)b32);
                        }
                        else if (b32 <= Int16.MaxValue && b32 >= Int16.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsInt16);
                            writer.Write((Int16)b32);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int32);
                            writer.Write(b32);
                        }
                        break;

                    case TypeCode.Int64:
                        long b64 = (long)value;
                        // Int64 follows the same ladder with an extra Int32 step, e.g. 70000 →
                        // Int64AsInt32 (5 bytes).
                        if (b64 <= sbyte.MaxValue && b64 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsSByte);
                            writer.Write((sbyte)b64);
                        }
                        else if (b64 <= Int16.MaxValue && b64 >= Int16.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt16);
                            writer.Write((Int16)b64);
                        }
                        else if (b64 <= Int32.MaxValue && b64 >= Int32.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt32);
                            writer.Write((Int32)b64);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int64);
                            writer.Write(b64);
                        }
                        break;

                    case TypeCode.SByte:
                        writer.Write((byte)Marker.SByte);
                        writer.Write((sbyte)value);
                        break;

                    case TypeCode.Single:
                        float f = (float)value;
                        string ff = f.ToString(CultureInfo.InvariantCulture);
                        // Only strings of at most two characters go as text, e.g. "1" or "-5";
                        // "1.5" gives 3 + 1 = 4, which is not below 4, so it is written as the
                        // 4-byte binary float.
                        if (ff.Length + 1 < 4)    // Kind char + data...
                        {
                            writer.Write((byte)Marker.SingleAsString);
                            writer.Write(ff);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Single);
                            writer.Write(f);
                        }
                        break;

                    case TypeCode.String:
                        writer.Write((byte)Marker.String);
                        writer.Write((string)value);
                        break;

                    case TypeCode.UInt16:
                        ushort ub16 = (ushort)value;
                        // The unsigned ladders start at one byte: 200 → UInt16AsByte, 300 →
                        // UInt16.
                        if (ub16 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt16AsByte);
                            writer.Write((byte)ub16);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt16);
                            writer.Write(ub16);
                        }
                        break;

                    case TypeCode.UInt32:
                        uint ub32 = (uint)value;
                        // Example: 200 → UInt32AsByte, 300 → UInt32AsUInt16, 70000 → UInt32.
                        if (ub32 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsByte);
                            writer.Write((byte)ub32);
                        }
                        else if (ub32 <= UInt16.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsUInt16);
                            writer.Write((ushort)ub32);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt32);
                            writer.Write(ub32);
                        }
                        break;

                    case TypeCode.UInt64:
                        ulong ub64 = (ulong)value;
                        // Same ladder with one more step: 70000 → UInt64AsUInt32, and anything
                        // above UInt32.MaxValue takes the full 8 bytes.
                        if (ub64 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsByte);
                            writer.Write((byte)ub64);
                        }
                        else if (ub64 <= UInt16.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt16);
                            writer.Write((ushort)ub64);
                        }
                        else if (ub64 <= UInt32.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt32);
                            writer.Write((uint)ub64);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt64);
                            writer.Write(ub64);
                        }
                        break;

                    // Guid, TimeSpan, byte arrays and other enumerables all report
                    // TypeCode.Object, so they are told apart here by their runtime type.
                    default:

                        if (value is Guid)
                        {
                            Byte[] bytes = ((Guid)value).ToByteArray();
                            writer.Write((byte)Marker.Guid);
                            // 16 raw bytes from Guid.ToByteArray, with no length prefix.
                            writer.Write(bytes);
                        }
                        else if (value is TimeSpan)
                        {
                            writer.Write((byte)Marker.TimeSpan);
                            // A TimeSpan goes as its 8-byte tick count.
                            writer.Write(((TimeSpan)value).Ticks);
                        }
                        else
                        {
                            // byte[] is checked before IEnumerable because it is enumerable too,
                            // and would otherwise be written byte by byte, each with its own
                            // marker.
                            Byte[] bytes = value as byte[];
                            if (bytes != null)
                            {
                                // Arrays under 256 bytes use a one-byte length and longer ones a
                                // four-byte int, e.g. 300 bytes → LongByteArray, int 300, then the
                                // bytes.
                                if (bytes.Length < 0x100)
                                {
                                    writer.Write((byte)Marker.ByteArray);
                                    writer.Write((byte)bytes.Length);
                                }
                                else
                                {
                                    writer.Write((byte)Marker.LongByteArray);
                                    writer.Write(bytes.Length);
                                }

                                writer.Write(bytes);
                            }
                            else
                            {
                                System.Collections.IEnumerable enumerable = value as System.Collections.IEnumerable;
                                if (enumerable != null)
                                {
                                    // The enumerable is walked twice, once to count and once to
                                    // write, so it must yield the same items on both passes.
                                    // Strings never reach here, since TypeCode.String is handled
                                    // above.
                                    int count = 0;
                                    System.Collections.IEnumerator enumerator = enumerable.GetEnumerator();
                                    while (enumerator.MoveNext())
                                        count++;

                                    if (count == 0)
                                    {
                                        writer.Write((byte)Marker.EmptyEnumerable);
                                    }
                                    else if (count < 256)
                                    {
                                        writer.Write((byte)Marker.Enumerable);
                                        writer.Write((byte)count);
                                    }
                                    else
                                    {
                                        writer.Write((byte)Marker.LongEnumerable);
                                        writer.Write(count);
                                    }

                                    enumerator = enumerable.GetEnumerator();
                                    while (enumerator.MoveNext())
                                        Write(writer, enumerator.Current);
                                }
                                else
                                {
                                    throw new InvalidOperationException("unsupportedUriParameterType");
                                }
                            }
                        }
                        break;
                }
            }
        }
        private readonly IGalreToEntity _entity;
        private readonly IGalreToBinaryService _binaryService;
        private readonly string _propertyName;
    }
}
