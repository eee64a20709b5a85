/*
 * Reads and writes a package file with two layers of encryption. The plaintext holds a header tied
 * to the file's own path, typed properties, version entries and a list of record keys. Load checks
 * that the file exists and that its lowercased extension matches a string-table value. It removes
 * the outer layer, keyed by the machine GUID and an MD5 of the file name, then the inner layer,
 * and passes the plaintext to ReadPackage, which calls ReadEntries for the trailing values and
 * records. Save builds the same plaintext and applies the layers in reverse order. Errors in Load,
 * ReadPackage and Save are caught and become null, false or no effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Records;
using Licensing;
using Licensing2;

namespace App.Packaging
{
	internal partial class PackageInfo : IComparable, IComparable<PackageInfo>
	{
		internal const string Extension = ".sfl";
		/// <summary>
		/// Written by Save before the record list; ReadEntries treats a kind byte of 6 as the start
		/// of that list.
		/// </summary>
		private const byte RecordsMarker = 6;
		internal object FilePath;
		internal object Signature;
		internal object Salt;
		internal int ValidityDays;
		internal object Publisher;
		internal DateTime LastUpdated;
		internal DateTime IssueDate;
		internal DateTime ExpirationDate;
		/// <summary>
		/// Keys of -3000 and below come from the header triples in ReadPackage, negative keys such
		/// as -1003 and -1006 are set by ReadEntries, and keys 0, 1, 2 and up hold the typed
		/// trailing values in the order read.
		/// </summary>
		internal Dictionary<int, object> Properties;
		/// <summary>
		/// Keys are version strings compared with OrdinalIgnoreCase, so entries whose text differs
		/// only by case replace one another.
		/// </summary>
		internal Dictionary<string, App.Versioning.PackageInfo> Files;
		private object name;
		internal bool IsExpired()
		{
			if (IsNotSet(ExpirationDate, DateTime.MinValue) && IsAfter(GetNow(), ExpirationDate.ToLocalTime()))
			{
				return false;
			}
			return true;
		}
		internal Version GetVersion()
		{
			List<App.Versioning.PackageInfo> list = new List<App.Versioning.PackageInfo>(Files.Values);
			if (CountFiles(list) == 0)
			{
				return new Version(0, 0, 0, 0);
			}
			SortFiles(list);
			return (Version)GetFileVersion(list[0]);
		}
		internal string Name
		{
			// An explicitly set name wins. Otherwise the -3000 header property is used, which is
			// null when absent.
			get
			{
				if (name == null)
				{
					return GetProperty<string>(-3000, null);
				}
				return (string)name;
			}
			set
			{
				name = value;
			}
		}
		/// <summary>
		/// Takes the first ready entry in dictionary enumeration order and returns element 1 of its
		/// mask; ulong.MaxValue means no entry had a parsed mask.
		/// </summary>
		internal ulong GetHashHigh()
		{
			foreach (App.Versioning.PackageInfo item in Files.Values)
			{
				if (item.IsReady)
				{
					return item.Mask.ToUIn64Array()[1];
				}
			}
			return ulong.MaxValue;
		}
		internal ulong GetHashLow()
		{
			foreach (App.Versioning.PackageInfo item in Files.Values)
			{
				if (item.IsReady)
				{
					return item.Mask.ToUIn64Array()[0];
				}
			}
			return ulong.MaxValue;
		}
		internal DateTime GetExpiration()
		{
			// Zero or negative days means no limit. For example, 30 days gives IssueDate plus 30
			// days.
			if (ValidityDays <= 0)
			{
				return DateTime.MaxValue;
			}
			return IssueDate.AddDays(ValidityDays);
		}
		private T GetProperty<T>(int key, T defaultValue)
		{
			object value;
			if (Properties.TryGetValue(key, out value))
			{
				// Throws InvalidCastException if the stored value is not of type T.
				return (T)value;
			}
			return defaultValue;
		}
		internal static PackageInfo Load(object path)
		{
			PackageInfo result;
			try
			{
				if (!FileExists(path))
				{
					result = null;
				}
				else if (IsDifferent(ToLowerText(GetFileExtension(path)), w.StringTable.GetString(9754)))
				{
					result = null;
				}
				else
				{
					PackageInfo package = new PackageInfo();
					package.FilePath = path;
					Guid guid = CreateGuid();
					// The outer key comes from the file name alone, so renaming the file changes
					// the key; the machine GUID makes the file readable only where that GUID
					// matches.
					byte[] key = (byte[])GetKeyBytes(GetFileNameOnly(path));
					// FileShare.None makes the open fail while another handle is open; the catch
					// then turns that into null.
					using (FileStream fileStream = new FileStream((string)path, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							// Despite the helper's name, this calls LicenseClient.DecryptStream to
							// remove the outer layer written by Save.
							EncryptStream(fileStream, memoryStream, guid.ToByteArray(), key);
							SetPosition(memoryStream, 0L);
							using (MemoryStream memoryStream2 = new MemoryStream())
							{
								n.StreamDecryptor decryptor = new n.StreamDecryptor(guid.ToByteArray());
								DecryptStream(decryptor, memoryStream, memoryStream2);
								SetPosition(memoryStream2, 0L);
								using (BinaryReader reader = new BinaryReader(memoryStream2))
								{
									// A header whose first string differs from this path, or any
									// parse error, yields null instead of a half-filled package.
									if (!ReadFileRecord(package, reader))
									{
										return null;
									}
								}
							}
						}
					}
					result = package;
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}
		internal static void ReadEntries(object package, object reader, out List<RecordKey> records)
		{
			PackageInfo info = (PackageInfo)package;
			// When flag 380 is off, nothing after the header triples is read and records stays
			// null, so ReadPackage stores null as the entry's records.
			if (!w.StringTable.GetFlag(380))
			{
				records = null;
				return;
			}
			records = new List<RecordKey>();
			MD5 md5 = (MD5)CreateMd5();
			try
			{
				info.Properties[-1006] = info.Salt;
				// MD5 gives exactly 16 bytes, the size a Guid needs, so the salt always maps to a
				// valid Guid.
				info.Properties[-1003] = new Guid((byte[])ComputeHash3(md5, GetAsciiBytes(GetAsciiEncoding(), info.Salt)));
			}
			finally
			{
				if (md5 != null)
				{
					DisposeObject(md5);
				}
			}
			// Two strings written at this point are consumed and discarded so the reader lands on
			// the first kind byte.
			ReadString2(reader);
			ReadString2(reader);
			int index = 0;
			while (true)
			{
				// ReadByte returns -1 at end of stream, which ends the loop normally.
				int value = ReadByteValue(GetBaseStream(reader));
				if (value < 0)
				{
					return;
				}
				byte kind = (byte)value;
				// Each kind byte selects the type of the next value. For example, kinds 1, 2, 6
				// store a string at index 0 and an int at index 1, then read the records.
				if (kind == 1)
				{
					info.Properties[index] = (string)ReadString2(reader);
				}
				else if (kind == 2)
				{
					info.Properties[index] = ReadInt(reader);
				}
				else if (kind == 3)
				{
					info.Properties[index] = ReadLong(reader);
				}
				else if (kind == 4)
				{
					info.Properties[index] = ReadFloat(reader);
				}
				else if (kind == 5)
				{
					info.Properties[index] = ReadDouble2(reader);
				}
				else if (kind == 6)
				{
					int count = ReadInt(reader);
					for (int itemIndex = 0; itemIndex < count; itemIndex++)
					{
						RecordKey record = new RecordKey();
						record.Shift = ReadInt(reader);
						record.SortKey = ReadString2(reader);
						records.Add(record);
					}
					// The record list ends parsing; any bytes after it are ignored.
					return;
				}
				else
				{
					// An unknown kind stops reading without an error, keeping the values read so
					// far.
					return;
				}
				index++;
			}
		}
		private static bool ReadPackage(object package, object reader)
		{
			PackageInfo info = (PackageInfo)package;
			// The first header string must equal the full path the file was loaded from, because
			// Save writes the path it saves to.
			if (IsDifferent(ReadString2(reader), info.FilePath))
			{
				return false;
			}
			bool result;
			try
			{
				info.Signature = ReadString2(reader);
				info.Salt = ReadString2(reader);
				App.Versioning.PackageInfo entry = null;
				string maskText = null;
				int count = ReadInt(reader);
				for (int index = 0; index < count; index++)
				{
					int key = ReadInt(reader);
					string typeName = (string)ReadString2(reader);
					string valueText = (string)ReadString2(reader);
					// The type is resolved before the key filter, so unknown type names matter
					// only for kept keys. For those, a null type makes ChangeType throw and the
					// read fails.
					Type type = GetTypeByName(typeName);
					// Keys above -3000 are skipped entirely and are not stored in Properties.
					if (key > -3000)
					{
						continue;
					}
					object value = ConvertValue(valueText, type, GetInvariantCulture());
					switch (key)
					{
					case -3001:
						string versionText = (string)value;
						if (versionText != null)
						{
							// Each -3001 value adds an entry, but only the last one created
							// receives the records and mask below.
							entry = new App.Versioning.PackageInfo();
							entry.Context = info.FilePath;
							entry.VersionText = versionText;
							info.Files[versionText] = entry;
						}
						break;
					case -3002:
						info.LastUpdated = (DateTime)value;
						break;
					case -3003:
						info.ExpirationDate = (DateTime)value;
						break;
					case -3004:
						info.IssueDate = (DateTime)value;
						break;
					case -3005:
						info.ValidityDays = (int)value;
						break;
					case -3006:
						maskText = (string)value;
						break;
					case -3007:
						info.Publisher = (string)value;
						break;
					}
					// Every kept key is stored, including those also copied into fields above.
					info.Properties[key] = value;
				}
				List<RecordKey> records;
				ReadEntries(info, reader, out records);
				if (entry != null)
				{
					entry.Records = records;
					// The entry is marked ready only when a mask was present and parsed;
					// GetHashHigh and GetHashLow rely on this flag.
					if (maskText != null && SytaRa.Int128.TryParse(maskText, out entry.Mask))
					{
						entry.IsReady = true;
					}
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
		private void WriteHeader(BinaryWriter writer)
		{
			WriteString(writer, FilePath);
			WriteString(writer, Signature);
			WriteString(writer, Salt);
		}
		internal void Save(string path, byte[] data, List<RecordKey> features)
		{
			// When flag 384 is set, nothing is written and FilePath is left unchanged.
			if (w.StringTable.GetFlag(384))
			{
				return;
			}
			try
			{
				FilePath = path;
				Guid guid = LicenseManager.GetMachineGuid();
				byte[] key = LicenseManager.ComputeMd5(Path.GetFileName(path));
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (BinaryWriter bw = new BinaryWriter(memoryStream))
					{
						WriteHeader(bw);
						// The data bytes are written raw with no length prefix, so they must
						// already hold the triples and typed values in the layout ReadPackage and
						// ReadEntries expect.
						bw.Write(data);
						bw.Write((byte)6);
						bw.Write(features.Count);
						foreach (RecordKey item in features)
						{
							bw.Write(item.Shift);
							bw.Write((string)item.SortKey);
						}
						memoryStream.Position = 0L;
						using (MemoryStream memoryStream2 = new MemoryStream())
						{
							// The inner layer is applied first and the outer layer last, the
							// reverse of Load.
							p.StreamEncryptor encryptor = new p.StreamEncryptor(guid.ToByteArray());
							encryptor.Encrypt(memoryStream, memoryStream2);
							memoryStream2.Position = 0L;
							// FileMode.Create overwrites any existing file; failures are
							// swallowed, and FilePath keeps the new path even then.
							using (FileStream outputStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
							{
								LicenseClient.EncryptStream(memoryStream2, outputStream, guid.ToByteArray(), key);
							}
						}
					}
				}
			}
			catch
			{
			}
		}
		int IComparable.CompareTo(object other)
		{
			// A non-PackageInfo argument becomes null and so throws ArgumentNullException.
			return CompareTo(other as PackageInfo);
		}
		public int CompareTo(PackageInfo other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(w.StringTable.GetString(9766));
			}
			// Uses culture-sensitive string comparison; a null Name on this instance throws
			// NullReferenceException.
			return CompareNames(Name, GetName(other));
		}
		public PackageInfo()
		{
			// Bootstrapper setup runs before the dictionaries are created and the instance is
			// registered.
			Initialize();
			Properties = new Dictionary<int, object>();
			Files = new Dictionary<string, App.Versioning.PackageInfo>((IEqualityComparer<string>)GetNameComparer());
			x.Bootstrapper.RegisterInstance(this);
		}
		internal static bool IsNotSet(DateTime i, DateTime o)
		{
			return i != o;
		}
		internal static DateTime GetNow()
		{
			return DateTime.Now;
		}
		internal static bool IsAfter(DateTime i, DateTime o)
		{
			return i > o;
		}
		internal static int CountFiles(object i)
		{
			return ((List<App.Versioning.PackageInfo>)i).Count;
		}
		internal static void SortFiles(object i)
		{
			((List<App.Versioning.PackageInfo>)i).Sort();
		}
		internal static object GetFileVersion(object i)
		{
			return ((App.Versioning.PackageInfo)i).Version;
		}
		internal static bool FileExists(object i)
		{
			return File.Exists((string)i);
		}
		internal static object GetFileExtension(object i)
		{
			return Path.GetExtension((string)i);
		}
		internal static object ToLowerText(object i)
		{
			return ((string)i).ToLowerInvariant();
		}
		internal static bool IsDifferent(object i, object o)
		{
			return (string)i != (string)o;
		}
		internal static Guid CreateGuid()
		{
			return LicenseManager.GetMachineGuid();
		}
		internal static object GetFileNameOnly(object i)
		{
			return Path.GetFileName((string)i);
		}
		internal static object GetKeyBytes(object i)
		{
			return LicenseManager.ComputeMd5(i);
		}
		internal static void EncryptStream(object i, object o, object iv, object key)
		{
			LicenseClient.DecryptStream((Stream)i, (Stream)o, (byte[])iv, (byte[])key);
		}
		internal static void SetPosition(object i, long o)
		{
			((Stream)i).Position = o;
		}
		internal static void DecryptStream(object i, object o, object output)
		{
			((n.StreamDecryptor)i).Decrypt((Stream)o, (Stream)output);
		}
		internal static bool ReadFileRecord(object i, object o)
		{
			return ReadPackage(i, o);
		}
		internal static void DisposeObject(object i)
		{
			((IDisposable)i).Dispose();
		}
		internal static object CreateMd5()
		{
			return MD5.Create();
		}
		internal static object GetAsciiEncoding()
		{
			return Encoding.ASCII;
		}
		internal static object GetAsciiBytes(object i, object o)
		{
			return ((Encoding)i).GetBytes((string)o);
		}
		internal static object ComputeHash3(object i, object o)
		{
			return ((HashAlgorithm)i).ComputeHash((byte[])o);
		}
		internal static object ReadString2(object i)
		{
			return ((BinaryReader)i).ReadString();
		}
		internal static object GetBaseStream(object i)
		{
			return ((BinaryReader)i).BaseStream;
		}
		internal static int ReadByteValue(object i)
		{
			return ((Stream)i).ReadByte();
		}
		internal static int ReadInt(object i)
		{
			return ((BinaryReader)i).ReadInt32();
		}
		internal static long ReadLong(object i)
		{
			return ((BinaryReader)i).ReadInt64();
		}
		internal static float ReadFloat(object i)
		{
			return ((BinaryReader)i).ReadSingle();
		}
		internal static double ReadDouble2(object i)
		{
			return ((BinaryReader)i).ReadDouble();
		}
		internal static Type GetTypeByName(object i)
		{
			return Type.GetType((string)i);
		}
		internal static object GetInvariantCulture()
		{
			return CultureInfo.InvariantCulture;
		}
		internal static object ConvertValue(object i, Type o, object provider)
		{
			return Convert.ChangeType(i, o, (IFormatProvider)provider);
		}
		internal static void WriteString(object i, object o)
		{
			((BinaryWriter)i).Write((string)o);
		}
		internal static object GetName(object i)
		{
			return ((PackageInfo)i).Name;
		}
		internal static int CompareNames(object i, object o)
		{
			return ((string)i).CompareTo((string)o);
		}
		internal static void Initialize()
		{
			x.Bootstrapper.Execute();
		}
		internal static object GetNameComparer()
		{
			return StringComparer.OrdinalIgnoreCase;
		}
	}
}
