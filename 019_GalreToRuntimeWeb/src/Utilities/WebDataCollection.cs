/*
 * Stores named WebData items in a case-insensitive lookup table plus an insertion-ordered list,
 * and turns the whole collection into a compact text token and back. Serialize writes each item as
 * a type-tagged value followed by its name and ends with an EOS tag, then escapes the bytes with a
 * URL-style encoding that uses ',' plus two hex digits. Deserialize(string) undoes the escaping
 * and reads records until the EOS tag. The private Serialize/Deserialize pair handles one value
 * each and recurses for lists, hashtables, arrays and nested collections. Objects without their
 * own tag go through BinaryFormatter wrapped in MachineKey protection, or else fall back to their
 * ToString text.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Runtime.Serialization.Formatters.Binary;
using GalreTo.Runtime.Web.Resources;
using BinaryReader = System.IO.BinaryReader;

namespace GalreTo.Runtime.Web.Utilities
{
    /// <summary>
    /// Represents a collection of web datas.
    /// </summary>
	public class WebDataCollection : IEnumerable, ICloneable
	{
        /// <summary>
        /// The Key,Value databinded control encoding separator character.
        /// </summary>
		private const char EncodingSeparator = ',';

        /// <summary>
        /// _table and _list hold the same items, because Add and Remove update both: the table
        /// gives lookup by name, and the list keeps the order used by the int indexer, enumeration
        /// and Serialize.
        /// </summary>
        private readonly Hashtable _table;
        private readonly ArrayList _list;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebDataCollection"/> class.
        /// </summary>
		public WebDataCollection()
		{
			// Names are compared with the current culture, ignoring case, so 'Key' and 'KEY'
			// address the same item.
			_table = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
			_list = new ArrayList();
		}

		/// <summary>
		/// Gets the count of items in the collection.
		/// </summary>
		/// <value>The number of items.</value>
		public int Count => _list.Count;

		/// <summary>
		/// Gets the web data at the specified index.
		/// </summary>
		/// <value>The web data.</value>
		public WebData this[int index] => (WebData)_list[index];

		/// <summary>
		/// Gets the <see cref="WebData"/> with the specified name.
		/// </summary>
		/// <value>The web data.</value>
		public WebData this[string name]
		{
			get
			{
			    if (name == null)
			    {
			        throw new ArgumentNullException("name");
			    }
			    // Returns null when no item has this name.
			    return (WebData)_table[name];
			}
		}

        /// <summary>
        /// Adds the I web data to the collection.
        /// </summary>
        /// <param name="data"></param>
		public void Add(WebData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// An existing item with the same name (ignoring case) is dropped from both stores
			// first. The new item replaces it and moves to the end of the order instead of taking
			// the old position. A null Name makes the Hashtable lookup throw.
			var found = (WebData)_table[data.Name];
			if (found != null)
			{
				_table.Remove(found.Name);
				_list.Remove(found);
			}

			_table.Add(data.Name, data);
			_list.Add(data);
		}

		/// <summary>
		/// Adds a data to the collection.
		/// </summary>
		/// <param name="name">Name of the data.</param>
		/// <param name="value">Value of the data.</param>
		/// <returns>The newly added item.</returns>
		public WebData Add(string name, object value)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

		    var data = new WebData(name, value);
		    // Goes through Add(WebData), so an item with the same name is replaced.
		    Add(data);

		    return data;
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="name">Name of the data.</param>
		public void Remove(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// Removing a name that isn't present does nothing.
			var data = (WebData)_table[name];
			if (data != null)
			{
				_table.Remove(data.Name);
				_list.Remove(data);
			}
		}

        /// <summary>
        /// Gets an enumerator that enumerates the <see cref="WebData"/> in the collection.
        /// </summary>
		public IEnumerator GetEnumerator()
		{
			// Enumerates in insertion order; changing the collection while enumerating makes the
			// ArrayList enumerator throw.
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Deserializes a web data collection.
		/// </summary>
		/// <returns>A new web data collection</returns>
		public static WebDataCollection Deserialize(string encoded)
		{
			// A null token gives an empty collection, not an error.
			if (encoded == null)
			{
				return new WebDataCollection();
			}
			
			try
			{
				// The token is turned into UTF-8 bytes and unescaped before the binary records are
				// read.
				var bytes = UrlDecodeToBytes(encoded);

				using (var stream = new MemoryStream(bytes))
				{
					return Deserialize(stream);
				}
			}
			catch(Exception ex)
			{
				// Any failure, including the error already wrapped by Deserialize(Stream), is
				// wrapped again. The message carries the token and, when a request with a user
				// agent is present, the user agent as well.
				if (HttpContext.Current != null && HttpContext.Current.Request != null && !string.IsNullOrEmpty(HttpContext.Current.Request.UserAgent))
				{
					throw new GalreTo.Runtime.GalreToRuntimeException(SR.GetString("invalidContextData3", encoded, HttpContext.Current.Request.UserAgent), ex);
				}
				throw new GalreTo.Runtime.GalreToRuntimeException(SR.GetString("invalidContextData2", encoded), ex);
			}
		}

		/// <summary>
		/// Deserializes a web data collection.
		/// </summary>
		/// <param name="stream">Stream to read from</param>
		/// <returns>A new web data collection</returns>
		public static WebDataCollection Deserialize(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// The reader is not disposed, so the caller's stream stays open.
			var reader = new BinaryReader(stream);
			var collection = new WebDataCollection();
			
			try
			{
				// Each record is a tagged value followed by its name, the order Serialize(Stream)
				// writes. The EOS tag, returned as Type.Missing, ends the loop; a stream that ends
				// without it makes ReadByte throw, which the catch below wraps.
				while(true)
				{
					var value = Deserialize(reader);
					if (value == Type.Missing)
					{
						break;
					}

					var name = reader.ReadString();
					
					var data = new WebData(name, value);
					// Duplicate names are resolved by Add, so the last record with a given name
					// wins.
					collection.Add(data);
				}
			}
			catch(Exception ex)
			{
				if (HttpContext.Current != null && HttpContext.Current.Request != null && !string.IsNullOrEmpty(HttpContext.Current.Request.UserAgent))
				{
					throw new GalreTo.Runtime.GalreToRuntimeException(SR.GetString("invalidContextData4", HttpContext.Current.Request.UserAgent), ex);
				}
				throw new GalreTo.Runtime.GalreToRuntimeException(SR.GetString("invalidContextData"), ex);
			}
			return collection;
		}

		/// <summary>
		/// Serializes the web data collection.
		/// </summary>
		/// <returns></returns>
		public string Serialize()
		{
			// GetBuffer returns the stream's internal array, which can be longer than the data, so
			// Length is passed as the count.
			using (var stream = new MemoryStream())
			{
				Serialize(stream);
				return UrlEncode(stream.GetBuffer(), 0, (int) stream.Length);
			}
		}

		/// <summary>
		/// Serializes the web data collection.
		/// </summary>
		/// <param name="stream">Stream to write to</param>
		public void Serialize(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// The writer is not disposed, so the caller's stream stays open.
			var writer = new BinaryWriter(stream);

			foreach(WebData data in this)
			{
				// Value comes before name for each item, matching the read order in
				// Deserialize(Stream).
				Serialize(writer, data.Value);
				writer.Write(data.Name);
			}

			// The EOS tag marks the end of the records; the reader stops only when it sees this
			// tag.
			writer.Write((byte) WebDataType.EOS);
		}

		/// <summary>
		/// Reads one tag byte and the payload that tag implies, recursing for containers. Returns
		/// Type.Missing for EOS so the caller can tell the end apart from a stored null.
		/// </summary>
		private static object Deserialize(BinaryReader reader)
		{
			if (!reader.BaseStream.CanRead)
			{
				return null;
			}

			var type = (WebDataType)reader.ReadByte();

			if (type == WebDataType.EOS)
			{
				return Type.Missing;
			}

			int count;
		    object value;
			Hashtable table;
			switch (type)
			{
				case WebDataType.Boolean:
					value = reader.ReadBoolean();
					break;
				case WebDataType.Byte:
					value = reader.ReadByte();
					break;
				case WebDataType.Char:
					value = reader.ReadChar();
					break;
				case WebDataType.DBNull:
					value = DBNull.Value;
					break;
				case WebDataType.Decimal:
					value = reader.ReadDecimal();
					break;
				case WebDataType.Double:
					value = reader.ReadDouble();
					break;
				case WebDataType.Int16:
					value = reader.ReadInt16();
					break;
				case WebDataType.Int32:
					value = reader.ReadInt32();
					break;
				case WebDataType.Int64:
					value = reader.ReadInt64();
					break;
				// Invalid is the tag Serialize uses for values it can only write as ToString text,
				// so such a value comes back as a string, not its original type.
				case WebDataType.Invalid:
					value = reader.ReadString();
					break;
				case WebDataType.SByte:
					value = reader.ReadSByte();
					break;
				case WebDataType.Single:
					value = reader.ReadSingle();
					break;
				case WebDataType.String:
					value = reader.ReadString();
					break;
				case WebDataType.UInt16:
					value = reader.ReadUInt16();
					break;
				case WebDataType.UInt32:
					value = reader.ReadUInt32();
					break;
				case WebDataType.UInt64:
					value = reader.ReadUInt64();
					break;
				case WebDataType.TimeSpan:
					// TimeSpan, DateTime and Guid travel as text and are parsed back here.
					value = TimeSpan.Parse(reader.ReadString());
					break;
				case WebDataType.DateTime:
					value = DateTime.Parse(reader.ReadString());
					break;
				case WebDataType.Guid:
					value = new Guid(reader.ReadString());
					break;
				case WebDataType.Hashtable:
					// The rebuilt table uses the default comparer, whatever comparer the original
					// had. Hashtable.Add throws on a duplicate or null key, and that ends the
					// whole read with the wrapped error.
					table = new Hashtable();
					count = reader.ReadInt32();
					for(var i = 0; i < count; i++)
					{
						var key = Deserialize(reader);
						var val = Deserialize(reader);
						table.Add(key, val);
					}
					value = table;
					break;
				case WebDataType.Array:
					value = DeserializeArray(reader);
					break;
				case WebDataType.ArrayList:
					var list = new ArrayList();
					count = reader.ReadInt32();
					for(var i = 0; i < count; i++)
					{
						list.Add(Deserialize(reader));
					}
					value = list;
					break;
				case WebDataType.WebDataCollection:
					// A nested collection is stored as its own encoded token, so the string
					// overload decodes it recursively.
					var collection = Deserialize(reader.ReadString());
					value = collection;
					break;
				case WebDataType.Serializable:
					// Layout is an Int32 length followed by that many protected bytes; a short
					// read means the data was cut off.
					var protectedLength = reader.ReadInt32();
					var protectedData = reader.ReadBytes(protectedLength);
					if (protectedData.Length != protectedLength)
					{
						throw new EndOfStreamException();
					}
					// The purpose string must match the one used in Serialize; bytes protected
					// under another purpose or machine key make Unprotect throw.
					var payload = MachineKey.Unprotect(protectedData, typeof(WebDataCollection).FullName);
					var formatter = new BinaryFormatter();
					using (var payloadStream = new MemoryStream(payload))
					{
						value = formatter.Deserialize(payloadStream);
					}
					break;
				default:
					// The Null tag and any unknown tag give null.
					value = null;
					break;
			}
			return value;
		}

		/// <summary>
		/// Layout is an Int32 element count, an element-type tag, then each element with its own
		/// tag. Array.CreateInstance builds a typed array, so an element value that doesn't fit
		/// that type makes SetValue throw.
		/// </summary>
		private static Array DeserializeArray(BinaryReader reader)
		{
			var count = reader.ReadInt32();
			var type = (WebDataType)reader.ReadByte();
			var t = GetArrayType(type);
			var array = Array.CreateInstance(t, count);
			for(var i = 0; i < count; i++)
			{
				var value = Deserialize(reader);
				array.SetValue(value, i);
			}
			return array;
		}

		/// <summary>
		/// Maps an element-type tag to the array's element type. Null maps to object, so arrays of
		/// types without their own tag come back as object[]. Tags with no case here, such as
		/// Serializable or Invalid, throw.
		/// </summary>
		private static Type GetArrayType(WebDataType type)
		{
			switch (type)
			{
				case WebDataType.Boolean:
					return typeof(Boolean);
				case WebDataType.Byte:
					return typeof(Byte);
				case WebDataType.Char:
					return typeof(Char);
				case WebDataType.DateTime:
					return typeof(DateTime);
				case WebDataType.DBNull:
					return typeof(DBNull);
				case WebDataType.Decimal:
					return typeof(Decimal);
				case WebDataType.Double:
					return typeof(Double);
				case WebDataType.Guid:
					return typeof(Guid);
				case WebDataType.Int16:
					return typeof(Int16);
				case WebDataType.Int32:
					return typeof(Int32);
				case WebDataType.Int64:
					return typeof(Int64);
				case WebDataType.SByte:
					return typeof(SByte);
				case WebDataType.Single:
					return typeof(Single);
				case WebDataType.String:
					return typeof(String);
				case WebDataType.TimeSpan:
					return typeof(TimeSpan);
				case WebDataType.UInt16:
					return typeof(UInt16);
				case WebDataType.UInt32:
					return typeof(UInt32);
				case WebDataType.UInt64:
					return typeof(UInt64);
				case WebDataType.ArrayList:
					return typeof(ArrayList);
				case WebDataType.Hashtable:
					return typeof(Hashtable);
				case WebDataType.Array:
					return typeof(Array);
				case WebDataType.Null:
					return typeof(Object);
			}
			throw new GalreTo.Runtime.GalreToRuntimeInternalException();
		}

		/// <summary>
		/// Counterpart of GetArrayType on the write side: picks the tag from the array's element
		/// type. For example, an array of a custom class is written with tag Null and read back as
		/// object[], whose elements still carry their own tags.
		/// </summary>
		private static WebDataType GetArrayDataType(Type arrayType)
		{
			var type = arrayType.GetElementType();
			TypeCode code = Type.GetTypeCode(type);
			switch(code)
			{
				case TypeCode.Boolean:
					return WebDataType.Boolean;
				case TypeCode.Byte:
					return WebDataType.Byte;
				case TypeCode.Char:
					return WebDataType.Char;
				case TypeCode.DateTime:
					return WebDataType.DateTime;
				case TypeCode.DBNull:
					return WebDataType.DBNull;
				case TypeCode.Decimal:
					return WebDataType.Decimal;
				case TypeCode.Double:
					return WebDataType.Double;
				case TypeCode.Int16:
					return WebDataType.Int16;
				case TypeCode.Int32:
					return WebDataType.Int32;
				case TypeCode.Int64:
					return WebDataType.Int64;
				case TypeCode.SByte:
					return WebDataType.SByte;
				case TypeCode.Single:
					return WebDataType.Single;
				case TypeCode.String:
					return WebDataType.String;
				case TypeCode.UInt16:
					return WebDataType.UInt16;
				case TypeCode.UInt32:
					return WebDataType.UInt32;
				case TypeCode.UInt64:
					return WebDataType.UInt64;
				case TypeCode.Object:
		            if (type == typeof(TimeSpan))
		            {
		                return WebDataType.TimeSpan;
		            }
		            if (type == typeof(Guid))
		            {
		                return WebDataType.Guid;
		            }
		            if (type == typeof(ArrayList))
		            {
		                return WebDataType.ArrayList;
		            }
		            if (type == typeof(Hashtable))
		            {
		                return WebDataType.Hashtable;
		            }
		            // Covers jagged arrays, which are read back as an Array[] holding the inner
		            // arrays.
		            if (type != null && type.IsArray)
		            {
		                return WebDataType.Array;
		            }
		            return WebDataType.Null;
		    }
			throw new GalreTo.Runtime.GalreToRuntimeInternalException();
		}

		/// <summary>
		/// Writes one tag byte, then the payload. The tag decides how the private Deserialize reads
		/// the value back, so each case here must match a case there.
		/// </summary>
		private static void Serialize(BinaryWriter writer, object value)
		{
			if (value == null)
			{
				writer.Write((byte) WebDataType.Null);
				return;
			}
			var type = value.GetType();
			var code = Type.GetTypeCode(type);
			switch(code)
			{
				case TypeCode.Boolean:
					writer.Write((byte) WebDataType.Boolean);
					writer.Write((bool) value);
					return;
				case TypeCode.Byte:
					writer.Write((byte) WebDataType.Byte);
					writer.Write((byte) value);
					return;
				case TypeCode.Char:
					writer.Write((byte) WebDataType.Char);
					writer.Write((char) value);
					return;
				case TypeCode.DateTime:
					writer.Write((byte) WebDataType.DateTime);
					// The text keeps only four fractional-second digits, so finer ticks are lost
					// on the round trip.
					writer.Write(((DateTime) value).ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz"));
					return;
				case TypeCode.DBNull:
					writer.Write((byte) WebDataType.DBNull);
					return;
				case TypeCode.Decimal:
					writer.Write((byte) WebDataType.Decimal);
					writer.Write((decimal) value);
					return;
				case TypeCode.Double:
					writer.Write((byte) WebDataType.Double);
					writer.Write((double) value);
					return;
				case TypeCode.Empty:
					writer.Write((byte) WebDataType.Null);
					return;
				case TypeCode.Int16:
					writer.Write((byte) WebDataType.Int16);
					writer.Write((short) value);
					return;
				case TypeCode.Int32:
					writer.Write((byte) WebDataType.Int32);
					writer.Write((int) value);
					return;
				case TypeCode.Int64:
					writer.Write((byte) WebDataType.Int64);
					writer.Write((long) value);
					return;
				case TypeCode.SByte:
					writer.Write((byte) WebDataType.SByte);
					writer.Write((sbyte) value);
					return;
				case TypeCode.Single:
					writer.Write((byte) WebDataType.Single);
					writer.Write((float) value);
					return;
				case TypeCode.String:
					writer.Write((byte)WebDataType.String);
					writer.Write((string) value);
					return;
				case TypeCode.UInt16:
					writer.Write((byte) WebDataType.UInt16);
					writer.Write((ushort) value);
					return;
				case TypeCode.UInt32:
					writer.Write((byte) WebDataType.UInt32);
					writer.Write((uint) value);
					return;
				case TypeCode.UInt64:
					writer.Write((byte) WebDataType.UInt64);
					writer.Write((ulong) value);
					return;
			    // Object-typed values are checked in a fixed order. ArrayList and Hashtable come
			    // before the IsSerializable check so they get the compact encoding rather than
			    // BinaryFormatter.
			    case TypeCode.Object:
		            if (value is TimeSpan)
		            {
				writer.Write((byte) WebDataType.TimeSpan);
				writer.Write(((TimeSpan) value).ToString());
				return;
			}
			if (value is Guid)
			{
				writer.Write((byte) WebDataType.Guid);
				// Format N gives 32 hex digits without hyphens, which the Guid constructor accepts
				// on read.
				writer.Write(((Guid) value).ToString("N"));
				return;
			}
			if (value is WebDataCollection)
			{
				writer.Write((byte) WebDataType.WebDataCollection);
				var webDatas = (WebDataCollection) value;
				// The nested collection is written as its encoded string, so its bytes are escaped
				// once here and again when the outer collection is encoded.
				writer.Write(webDatas.Serialize());
				return;
			}
			if (value is ArrayList)
			{
				writer.Write((byte) WebDataType.ArrayList);
				var list = (ArrayList) value;
				// The count goes first so the reader knows how many tagged elements follow.
				writer.Write(list.Count);
				for(var i = 0; i < list.Count; i++)
				{
					Serialize(writer, list[i]);
				}
				return;
			}
			if (value is Hashtable)
			{
				writer.Write((byte) WebDataType.Hashtable);
				var table = (Hashtable) value;
				// Hashtable enumeration order is not defined, so two tables with the same content
				// can serialize to different bytes.
				writer.Write(table.Count);
				foreach(DictionaryEntry entry in table)
				{
					Serialize(writer, entry.Key);
					Serialize(writer, entry.Value);
				}
			}
			else if(type.IsArray)  
			{
				writer.Write((byte)WebDataType.Array);
				var array = (Array)value;
				writer.Write(array.Length);
				// The element-type tag from GetArrayDataType follows the length, matching
				// DeserializeArray; each element still carries its own tag.
				writer.Write((byte)GetArrayDataType(type));
				for(var i = 0 ; i < array.Length ; ++i)
				{
					Serialize(writer, array.GetValue(i));
				}
			}
			else if (type.IsSerializable)
			{
				// Any other serializable type goes through BinaryFormatter. It is then protected
				// with MachineKey, using the class's full name as the purpose, and stored
				// length-prefixed.
				writer.Write((byte) WebDataType.Serializable);
				var formatter = new BinaryFormatter();
				using (var payloadStream = new MemoryStream())
				{
					formatter.Serialize(payloadStream, value);
					var protectedData = MachineKey.Protect(payloadStream.ToArray(), typeof(WebDataCollection).FullName);
					writer.Write(protectedData.Length);
					writer.Write(protectedData);
				}
			}
			else{
				// Values that match nothing above keep only their ToString text and come back as
				// strings.
				writer.Write((byte) WebDataType.Invalid);
				writer.Write(value.ToString());
			}
			break;
				default:
					throw new GalreTo.Runtime.GalreToRuntimeInternalException();
			}
		}

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clone the current instance.
        /// </summary>
        public WebDataCollection Clone()
        {
            // Items are cloned one by one and added in order, so the copy keeps the same order and
            // name lookup; how deep each copy goes depends on WebData.Clone.
            var table = new WebDataCollection();

            foreach (WebData data in this)
            {
                table.Add(data.Clone());
            }

            return table;
        }

        #endregion
        #region URL encoding inner logic

        /// <summary>
        /// Letters, digits and ( ) * - . _ ! ' pass through unescaped. Every other character is
        /// escaped, including bytes 128 and above; the encoder handles space separately.
        /// </summary>
        private static bool IsSafe(char ch)
        {
            if (((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z')) || ((ch >= '0') && (ch <= '9')))
            {
                return true;
            }
            switch(ch)
            {
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                case '!':
                case '\'':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns -1 for a non-hex character, which makes the decoder copy the separator
        /// unchanged.
        /// </summary>
        private static int HexToInt(char h)
        {
            if ((h >= '0') && (h <= '9'))
            {
                return h - '0';
            }
            if ((h >= 'a') && (h <= 'f'))
            {
                return (h - 'a') + 10;
            }
            if ((h >= 'A') && (h <= 'F'))
            {
                return (h - 'A') + 10;
            }
            return -1;
        }

        /// <summary>
        /// Expects 0 to 15 and gives lowercase digits, so 10 becomes 'a'.
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char) (n + '0');
            }
            return (char) ((n - 10) + 'a');
        }

        private static string UrlEncode(byte[] bytes, int offset, int count)
        {
            return Encoding.ASCII.GetString(UrlEncodeToBytes(bytes, offset, count));
        }

        /// <summary>
        /// The first pass counts the bytes that need escaping so the output size is known. Each
        /// unsafe byte grows by two characters, while a space stays one character.
        /// </summary>
        private static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count)
        {
            int spaceCount = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                char ch = (char) bytes[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }
            if ((spaceCount == 0) && (unsafeCount == 0))
            {
                // When nothing needs escaping, the input array itself is returned without copying.
                return bytes;
            }
            byte[] buffer = new byte[count + (unsafeCount*2)];
            int position = 0;
            for (int j = 0; j < count; j++)
            {
                byte value = bytes[offset + j];
                char ch2 = (char) value;
                if (IsSafe(ch2))
                {
                    buffer[position++] = value;
                }
                else if (ch2 == ' ')
                {
                    // A space becomes '+'.
                    buffer[position++] = 0x2b;
                }
                else
                {
                    // Other bytes become ',' plus two lowercase hex digits; for example, byte 10
                    // becomes ',0a' and byte 255 becomes ',ff'.
                    buffer[position++] = 0x2c; //','
                    buffer[position++] = (byte) IntToHex((value >> 4) & 15);
                    buffer[position++] = (byte) IntToHex(value & 15);
                }
            }
            return buffer;
        }

        private static byte[] UrlDecodeToBytes(string str)
        {
            // Tokens are read as UTF-8; the encoder's output is ASCII, which UTF-8 reads the same
            // way.
            return UrlDecodeToBytes(str, Encoding.UTF8);
        }

        private static byte[] UrlDecodeToBytes(string str, Encoding e)
        {
            return UrlDecodeToBytes(e.GetBytes(str));
        }

        private static byte[] UrlDecodeToBytes(byte[] bytes)
        {
            return UrlDecodeToBytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reverses the encoder: '+' becomes a space, and '%' or ',' followed by two hex digits
        /// becomes that byte. A separator without two valid hex digits after it is copied as is, so
        /// the output is never longer than the input.
        /// </summary>
        private static byte[] UrlDecodeToBytes(byte[] bytes, int offset, int count)
        {
            int length = 0;
            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int index = offset + i;
                byte value = bytes[index];
                if (value == 0x2b)
                {
                    value = 0x20;
                }
                else if(value == 0x25 || value== 0x2c)
                {
                    // The check i < count - 2 makes sure both hex digits exist before they are
                    // read.
                    if (i < (count - 2))
                    {
                        int high = HexToInt((char)bytes[index + 1]);
                        int low=HexToInt((char)bytes[index + 2]);
                        if ((high >= 0) && (low >= 0))
                        {
                            byte first = value;
                            value = (byte)((high << 4) | low);
                            // A '%' sequence that decodes to ',' counts as an escaped separator.
                            // If two more hex digits follow, they give the byte instead, so
                            // '%2c41' or '%2C41' becomes the single byte 0x41 and five characters
                            // are consumed.
                            if (value == 0x2c && first == 0x25)
                            {
                                if (i < (count - 4))
                                {
                                    high = HexToInt((char)bytes[index + 3]);
                                    low = HexToInt((char)bytes[index + 4]);
                                    if ((high >= 0) && (low >= 0))
                                    {
                                        value = (byte)((high << 4) | low);
                                        i += 2;
                                    }
                                }
                            }
                            // Skips the two hex digits just consumed; the loop's own increment
                            // steps past the separator.
                            i += 2;
                        }
                    }
                }
                buffer[length++] = value;
            }
            // Escapes shrink the output, so the buffer is trimmed to the bytes actually written.
            if (length < buffer.Length)
            {
                byte[] buffer2 = new byte[length];
                Array.Copy(buffer, buffer2, length);
                buffer = buffer2;
            }
            return buffer;
        }

        #endregion
    }
}
