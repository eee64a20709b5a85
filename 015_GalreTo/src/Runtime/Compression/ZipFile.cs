/*
 * Wraps a native zip library in a managed archive object that opens one archive file and can add
 * files, folders or streamed entries to it, list its entries and extract them. Each native
 * function is declared three times, once per library file. A private static dispatcher picks the
 * declaration that matches the process-wide state recorded by LoadNativeRuntime, and the
 * constructor sets that state up before its first native call. All instance work goes through the
 * one native handle the archive holds, and ZipStream objects borrow that handle. Most native
 * results are HRESULT-style ints passed to ZipException.Check, which throws on negative values.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Compression
{
	public sealed class ZipFile : IDisposable
	{
		/// <summary>
		/// Records which native library the dispatchers call. Unloaded is zero, so the static int
		/// that holds this value starts out in that state. The dispatchers send both Unloaded and
		/// Legacy to the library without an architecture suffix.
		/// </summary>
		private enum NrName
		{
			Unloaded = 0,
			Legacy = 1,
			X86 = 2,
			X64 = 3,
		}

		/// <summary>
		/// Each native function is declared once per library file, all with the same entry point,
		/// and only the dispatcher below chooses among them. Adding a native function therefore
		/// takes three declarations plus a dispatcher with a case for X86 and X64.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipOpenW")]
		private static extern int xZipOpenW([MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, ref IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipOpenW")]
		private static extern int x86ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, ref IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipOpenW")]
		private static extern int x64ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, ref IntPtr handle);

		/// <summary>
		/// Reads LoadedState on every call, so the choice always follows whatever LoadNativeRuntime
		/// stored. The constructor passes Mode values here unchanged, because Mode uses the same
		/// bit values as the ZIP_FLAGS constants.
		/// </summary>
		private static int ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, ref IntPtr handle)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipOpenW(filePath, flags, ref handle);
				case NrName.X64:
					return x64ZipOpenW(filePath, flags, ref handle);
				default:
					return xZipOpenW(filePath, flags, ref handle);
			}
		}

		/// <summary>
		/// The entry name travels as a byte array so AddFile can pass UTF-8 bytes. The source file
		/// path goes as UTF-16. The password has no MarshalAs, so it marshals under the default
		/// ANSI character set.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipAddFileW")]
		private static extern int xZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string filePath, byte[] path, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipAddFileW")]
		private static extern int x86ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string filePath, byte[] path, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipAddFileW")]
		private static extern int x64ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string filePath, byte[] path, int flags, int bufferSize, string password);

		private static int ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string filePath, byte[] path, int flags, int bufferSize, string password)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipAddFileW(handle, filePath, path, flags, bufferSize, password);
				case NrName.X64:
					return x64ZipAddFileW(handle, filePath, path, flags, bufferSize, password);
				default:
					return xZipAddFileW(handle, filePath, path, flags, bufferSize, password);
			}
		}

		/// <summary>
		/// This overload sends the entry name as an ANSI string. GetFiles uses it with the name it
		/// read back from the archive.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetFileW")]
		private static extern int xZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetFileW")]
		private static extern int x86ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetFileW")]
		private static extern int x64ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		private static int ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetFileW(handle, path, filePath, flags, bufferSize, password);
				case NrName.X64:
					return x64ZipGetFileW(handle, path, filePath, flags, bufferSize, password);
				default:
					return xZipGetFileW(handle, path, filePath, flags, bufferSize, password);
			}
		}

		/// <summary>
		/// This overload sends the entry name as raw bytes, which GetFile fills with UTF-8 text and
		/// a trailing zero.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetFileW")]
		private static extern int xZipGetFileW(IntPtr handle, byte[] path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetFileW")]
		private static extern int x86ZipGetFileW(IntPtr handle, byte[] path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetFileW")]
		private static extern int x64ZipGetFileW(IntPtr handle, byte[] path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password);

		private static int ZipGetFileW(IntPtr handle, byte[] path, [MarshalAs(UnmanagedType.LPWStr)] string filePath, int flags, int bufferSize, string password)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetFileW(handle, path, filePath, flags, bufferSize, password);
				case NrName.X64:
					return x64ZipGetFileW(handle, path, filePath, flags, bufferSize, password);
				default:
					return xZipGetFileW(handle, path, filePath, flags, bufferSize, password);
			}
		}

		/// <summary>
		/// Reports the flags of the entry opened last. GetFiles reads bit 11 from them to choose
		/// how to decode the entry name.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetFileFlags")]
		private static extern int xZipGetFileFlags(IntPtr handle, out int flags);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetFileFlags")]
		private static extern int x86ZipGetFileFlags(IntPtr handle, out int flags);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetFileFlags")]
		private static extern int x64ZipGetFileFlags(IntPtr handle, out int flags);

		private static int ZipGetFileFlags(IntPtr handle, out int flags)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetFileFlags(handle, out flags);
				case NrName.X64:
					return x64ZipGetFileFlags(handle, out flags);
				default:
					return xZipGetFileFlags(handle, out flags);
			}
		}

		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipClose")]
		private static extern int xZipClose(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipClose")]
		private static extern int x86ZipClose(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipClose")]
		private static extern int x64ZipClose(IntPtr handle);

		private static int ZipClose(IntPtr handle)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipClose(handle);
				case NrName.X64:
					return x64ZipClose(handle);
				default:
					return xZipClose(handle);
			}
		}

		/// <summary>
		/// Serves two purposes: it opens an entry behind a stream, and with ZIP_FLAGS_DONT_LOCATE
		/// it reads the current entry's name into path. pathBufferSize goes in as the byte count of
		/// path, and GetFiles uses the value it holds afterwards as the name length. fileTime is
		/// passed in for new entries and read back for existing ones.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipOpenFile", CharSet = CharSet.Ansi)]
		private static extern int xZipOpenFile(IntPtr handle, byte[] path, ref int pathBufferSize, int flags, string password, int bufferSize, int crc, ref long fileTime);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipOpenFile", CharSet = CharSet.Ansi)]
		private static extern int x86ZipOpenFile(IntPtr handle, byte[] path, ref int pathBufferSize, int flags, string password, int bufferSize, int crc, ref long fileTime);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipOpenFile", CharSet = CharSet.Ansi)]
		private static extern int x64ZipOpenFile(IntPtr handle, byte[] path, ref int pathBufferSize, int flags, string password, int bufferSize, int crc, ref long fileTime);

		private static int ZipOpenFile(IntPtr handle, byte[] path, ref int pathBufferSize, int flags, string password, int bufferSize, int crc, ref long fileTime)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipOpenFile(handle, path, ref pathBufferSize, flags, password, bufferSize, crc, ref fileTime);
				case NrName.X64:
					return x64ZipOpenFile(handle, path, ref pathBufferSize, flags, password, bufferSize, crc, ref fileTime);
				default:
					return xZipOpenFile(handle, path, ref pathBufferSize, flags, password, bufferSize, crc, ref fileTime);
			}
		}

		/// <summary>
		/// GetFiles calls this 32-bit count only for archives without the Zip64 bit, and the 64-bit
		/// count below for the rest.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetFilesCount")]
		private static extern int xZipGetFilesCount(IntPtr handle, out int count);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetFilesCount")]
		private static extern int x86ZipGetFilesCount(IntPtr handle, out int count);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetFilesCount")]
		private static extern int x64ZipGetFilesCount(IntPtr handle, out int count);

		private static int ZipGetFilesCount(IntPtr handle, out int count)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetFilesCount(handle, out count);
				case NrName.X64:
					return x64ZipGetFilesCount(handle, out count);
				default:
					return xZipGetFilesCount(handle, out count);
			}
		}

		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetFilesCount64")]
		private static extern int xZipGetFilesCount64(IntPtr handle, out long count);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetFilesCount64")]
		private static extern int x86ZipGetFilesCount64(IntPtr handle, out long count);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetFilesCount64")]
		private static extern int x64ZipGetFilesCount64(IntPtr handle, out long count);

		private static int ZipGetFilesCount64(IntPtr handle, out long count)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetFilesCount64(handle, out count);
				case NrName.X64:
					return x64ZipGetFilesCount64(handle, out count);
				default:
					return xZipGetFilesCount64(handle, out count);
			}
		}

		/// <summary>
		/// Moves the native cursor forward by one entry. GetFiles calls it before every entry
		/// except the first.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGoToNextFile")]
		private static extern int xZipGoToNextFile(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGoToNextFile")]
		private static extern int x86ZipGoToNextFile(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGoToNextFile")]
		private static extern int x64ZipGoToNextFile(IntPtr handle);

		private static int ZipGoToNextFile(IntPtr handle)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGoToNextFile(handle);
				case NrName.X64:
					return x64ZipGoToNextFile(handle);
				default:
					return xZipGoToNextFile(handle);
			}
		}

		/// <summary>
		/// Called twice. The first call passes a zero buffer so the required byte count comes back
		/// in bufferSize. The second passes a buffer of that size to receive the packed entry
		/// records.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetEntries")]
		private static extern int xZipGetEntries(IntPtr handle, IntPtr entries, ref int bufferSize);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetEntries")]
		private static extern int x86ZipGetEntries(IntPtr handle, IntPtr entries, ref int bufferSize);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetEntries")]
		private static extern int x64ZipGetEntries(IntPtr handle, IntPtr entries, ref int bufferSize);

		private static int ZipGetEntries(IntPtr handle, IntPtr entries, ref int bufferSize)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetEntries(handle, entries, ref bufferSize);
				case NrName.X64:
					return x64ZipGetEntries(handle, entries, ref bufferSize);
				default:
					return xZipGetEntries(handle, entries, ref bufferSize);
			}
		}

		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipGetEntries64")]
		private static extern int xZipGetEntries64(IntPtr handle, IntPtr entries, ref long bufferSize);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipGetEntries64")]
		private static extern int x86ZipGetEntries64(IntPtr handle, IntPtr entries, ref long bufferSize);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipGetEntries64")]
		private static extern int x64ZipGetEntries64(IntPtr handle, IntPtr entries, ref long bufferSize);

		private static int ZipGetEntries64(IntPtr handle, IntPtr entries, ref long bufferSize)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipGetEntries64(handle, entries, ref bufferSize);
				case NrName.X64:
					return x64ZipGetEntries64(handle, entries, ref bufferSize);
				default:
					return xZipGetEntries64(handle, entries, ref bufferSize);
			}
		}

		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipWriteFile")]
		private static extern int xZipWriteFile(IntPtr handle, byte[] buffer, int bufferSize);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipWriteFile")]
		private static extern int x86ZipWriteFile(IntPtr handle, byte[] buffer, int bufferSize);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipWriteFile")]
		private static extern int x64ZipWriteFile(IntPtr handle, byte[] buffer, int bufferSize);

		private static int ZipWriteFile(IntPtr handle, byte[] buffer, int bufferSize)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipWriteFile(handle, buffer, bufferSize);
				case NrName.X64:
					return x64ZipWriteFile(handle, buffer, bufferSize);
				default:
					return xZipWriteFile(handle, buffer, bufferSize);
			}
		}

		/// <summary>
		/// read returns how many bytes were actually produced, which can be fewer than bufferSize.
		/// ZipStream.Read passes that count on to its caller.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipReadFile")]
		private static extern int xZipReadFile(IntPtr handle, byte[] buffer, int bufferSize, out int read);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipReadFile")]
		private static extern int x86ZipReadFile(IntPtr handle, byte[] buffer, int bufferSize, out int read);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipReadFile")]
		private static extern int x64ZipReadFile(IntPtr handle, byte[] buffer, int bufferSize, out int read);

		private static int ZipReadFile(IntPtr handle, byte[] buffer, int bufferSize, out int read)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipReadFile(handle, buffer, bufferSize, out read);
				case NrName.X64:
					return x64ZipReadFile(handle, buffer, bufferSize, out read);
				default:
					return xZipReadFile(handle, buffer, bufferSize, out read);
			}
		}

		/// <summary>
		/// Closes the entry opened by ZipOpenFile, not the archive. ZipStream.Dispose calls it.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "ZipCloseFile")]
		private static extern int xZipCloseFile(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "ZipCloseFile")]
		private static extern int x86ZipCloseFile(IntPtr handle);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "ZipCloseFile")]
		private static extern int x64ZipCloseFile(IntPtr handle);

		private static int ZipCloseFile(IntPtr handle)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86ZipCloseFile(handle);
				case NrName.X64:
					return x64ZipCloseFile(handle);
				default:
					return xZipCloseFile(handle);
			}
		}

		/// <summary>
		/// zip64 is a bool out parameter, which P/Invoke marshals by default as a four-byte Win32
		/// BOOL.
		/// </summary>
		[DllImport(ZipFile.NativeRuntimeLegacy, EntryPoint = "IsZip64")]
		private static extern int xIsZip64(IntPtr handle, out bool zip64);

		[DllImport(ZipFile.NativeRuntimeX86, EntryPoint = "IsZip64")]
		private static extern int x86IsZip64(IntPtr handle, out bool zip64);

		[DllImport(ZipFile.NativeRuntimeX64, EntryPoint = "IsZip64")]
		private static extern int x64IsZip64(IntPtr handle, out bool zip64);

		private static int IsZip64(IntPtr handle, out bool zip64)
		{
			switch (LoadedState)
			{
				case NrName.X86:
					return x86IsZip64(handle, out zip64);
				case NrName.X64:
					return x64IsZip64(handle, out zip64);
				default:
					return xIsZip64(handle, out zip64);
			}
		}

		/// <summary>
		/// Forward-only stream over the entry last opened on the archive's native handle. It owns
		/// no handle: every read and write goes through _file._handle. Its direction is fixed by
		/// the archive's mode, so a stream from a read-mode archive only reads, and one from an
		/// Overwrite or Append archive only writes.
		/// </summary>
		internal class ZipStream : Stream
		{
			/// <summary>
			/// Set to null on dispose, so a second Dispose skips the native entry close.
			/// </summary>
			private ZipFile _file;

			public ZipStream(ZipFile file)
			{
				_file = file;
			}

			/// <summary>
			/// Closes the native entry before the base disposal. The null check makes repeated
			/// disposal close the entry only once.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (_file != null)
				{
					ZipCloseFile(_file._handle);
					_file = null;
				}
				base.Dispose(disposing);
			}

			public override bool CanRead
			{
				get { return ZipFile.IsReadMode(_file.ZipMode); }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			/// <summary>
			/// Exactly one of CanRead and CanWrite is true, because both come from the same mode
			/// test.
			/// </summary>
			public override bool CanWrite
			{
				get { return !CanRead; }
			}

			/// <summary>
			/// Nothing is buffered on the managed side, so there is nothing to flush.
			/// </summary>
			public override void Flush()
			{
			}

			/// <summary>
			/// The stream exposes neither a length nor a position. These members, Seek and
			/// SetLength all throw NotSupportedException.
			/// </summary>
			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// With offset zero, the native call writes straight into the caller's array. Otherwise
			/// it reads into a temporary array of count bytes and copies only the bytes actually
			/// read into buffer starting at offset. Example: offset 10, count 100 and 40 bytes read
			/// fill buffer[10] through buffer[49]. The copy is skipped on failure, and the check
			/// comes after it, so a failing read throws without changing buffer.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				if (!CanRead)
					throw new NotSupportedException();
				int read;
				int hr;
				if (offset == 0)
				{
					hr = ZipFile.ZipReadFile(_file._handle, buffer, count, out read);
				}
				else
				{
					byte[] dest = new byte[count];
					hr = ZipFile.ZipReadFile(_file._handle, dest, count, out read);
					if (hr >= 0)
					{
						for (int i = 0; i < read; i++)
							buffer[offset + i] = dest[i];
					}
				}
				ZipFile.ZipException.Check(hr);
				return read;
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// The native write takes only an array and a length, with no offset. So for a nonzero
			/// offset, the slice of count bytes starting at buffer[offset] is first copied into a
			/// new array.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count)
			{
				if (!CanWrite)
					throw new NotSupportedException();
				int hr;

				if (offset == 0)
				{
					hr = ZipFile.ZipWriteFile(_file._handle, buffer, count);
				}
				else
				{
					byte[] dest = new byte[count];
					for (int i = 0; i < count; i++)
						dest[i] = buffer[offset + i];
					hr = ZipFile.ZipWriteFile(_file._handle, dest, count);
				}
				ZipFile.ZipException.Check(hr);
			}
		}

		/// <summary>
		/// Carries one entry to the add and extract events. OnAddFile and OnGetFile handlers may
		/// change Path, FilePath, BufferSize or Password, and the operation then uses the changed
		/// values. Setting Skip drops the entry, and when set in OnGotFile it deletes the file just
		/// extracted.
		/// </summary>
		public class ZipFileEventArgs : EventArgs
		{
			public ZipFileEventArgs(string path, string filePath, int bufferSize, string password)
			{
				Path = path;
				FilePath = filePath;
				BufferSize = bufferSize;
				Password = password;
			}

			public string Path
			{
				get;
				set;
			}

			public string FilePath
			{
				get;
				set;
			}

			public int BufferSize
			{
				get;
				set;
			}

			public string Password
			{
				get;
				set;
			}

			public bool Skip
			{
				get;
				set;
			}
		}

		public delegate void ZipFileEventHandler(object sender, ZipFileEventArgs e);

		/// <summary>
		/// OnAddFile and OnGetFile fire before the native work, and OnAddedFile and OnGotFile fire
		/// after it succeeds. Each handler is copied to a local before the null test and the call.
		/// </summary>
		public event ZipFileEventHandler OnGetFile;
		public event ZipFileEventHandler OnGotFile;
		public event ZipFileEventHandler OnAddFile;
		public event ZipFileEventHandler OnAddedFile;

		/// <summary>
		/// Metadata for one archive entry, parsed from a packed record in the unmanaged buffer
		/// filled by the ZipGetEntries functions. Only this class creates instances, and callers
		/// get read-only properties. CompareTo defines the order of the Entries array.
		/// </summary>
		public sealed class ZipEntry : IComparable, IComparable<ZipEntry>
		{
			internal int _version;
			internal int _versionNeeded;
			internal int _dosDate;
			internal int _sizeFileName;
			internal int _sizeFileExtra;
			internal int _sizeFileComment;
			internal int _diskNumStart;
			internal int _internalFa;
			internal int _externalFa;
			/// <summary>
			/// _tmSec through _tmYear hold the parts of the entry time. LastWriteTime adds one to
			/// the month, so _tmMon counts from zero.
			/// </summary>
			internal int _tmSec;
			internal int _tmMin;
			internal int _tmHour;
			internal int _tmDay;
			internal int _tmMon;
			internal int _tmYear;
			private string _method;

			/// <summary>
			/// Reads the fixed fields in order. Each is four bytes except the two sizes, which are
			/// eight bytes in Zip64 records. That gives 24 bytes before the sizes and 48 after, so
			/// the header is 80 bytes, or 88 with z64. offset ends at the start of the name, which
			/// is read but not stepped over; the caller adds 256 to reach the next record.
			/// </summary>
			internal ZipEntry(IntPtr buffer, bool z64, ref long offset)
			{
				_version = ReadInt32(buffer, ref offset);
				_versionNeeded = ReadInt32(buffer, ref offset);
				Flags = ReadInt32(buffer, ref offset);
				CompressionMethod = ReadInt32(buffer, ref offset);
				_dosDate = ReadInt32(buffer, ref offset);
				Crc = ReadInt32(buffer, ref offset);
				CompressedSize = z64 ? ReadInt64(buffer, ref offset) : ReadInt32(buffer, ref offset);
				UncompressedSize = z64 ? ReadInt64(buffer, ref offset) : ReadInt32(buffer, ref offset);
				_sizeFileName = ReadInt32(buffer, ref offset);
				_sizeFileExtra = ReadInt32(buffer, ref offset);
				_sizeFileComment = ReadInt32(buffer, ref offset);
				_diskNumStart = ReadInt32(buffer, ref offset);
				_internalFa = ReadInt32(buffer, ref offset);
				_externalFa = ReadInt32(buffer, ref offset);
				_tmSec = ReadInt32(buffer, ref offset);
				_tmMin = ReadInt32(buffer, ref offset);
				_tmHour = ReadInt32(buffer, ref offset);
				_tmDay = ReadInt32(buffer, ref offset);
				_tmMon = ReadInt32(buffer, ref offset);
				_tmYear = ReadInt32(buffer, ref offset);

				if ((Flags & 0x00000800) == 0x00000800) // UTF-8 file names
				{
					// The name is exactly _sizeFileName bytes, so no terminator is needed; the
					// length bounds the copy.
					byte[] fileNameBytes = new byte[_sizeFileName];
					Marshal.Copy(ZipFile.Add(buffer, offset), fileNameBytes, 0, fileNameBytes.Length);
					Path = Encoding.UTF8.GetString(fileNameBytes);
				}
				else
				{
					// Without the UTF-8 flag, the same _sizeFileName bytes are decoded with the
					// system ANSI code page.
					Path = Marshal.PtrToStringAnsi(ZipFile.Add(buffer, offset), _sizeFileName);
				}
			}

			public override string ToString()
			{
				return Path;
			}

			public int Flags
			{
				get;
				private set;
			}

			public int Crc
			{
				get;
				private set;
			}

			public string Path
			{
				get;
				private set;
			}

			/// <summary>
			/// Maps ZIP compression method 0 to Stored and 8 to Deflated; any other method reads as
			/// Unknown. The text is computed on first use and cached in _method.
			/// </summary>
			public string Method
			{
				get
				{
					if (_method == null)
					{
						if (CompressionMethod == 0)
							_method = "Stored";
						else
							_method = (CompressionMethod == 8) ? "Deflated" : "Unknown";
					}
					return _method;
				}
			}

			public int CompressionMethod
			{
				get;
				private set;
			}

			public long CompressedSize
			{
				get;
				private set;
			}

			public long UncompressedSize
			{
				get;
				private set;
			}

			/// <summary>
			/// Built from the separate time fields rather than _dosDate. The month is zero-based,
			/// so _tmMon 0 becomes January, and the year is used as stored. DateTime throws
			/// ArgumentOutOfRangeException if any part is out of range.
			/// </summary>
			public DateTime LastWriteTime
			{
				get
				{
					return new DateTime(_tmYear, _tmMon + 1, _tmDay, _tmHour, _tmMin, _tmSec);
				}
			}

			/// <summary>
			/// Throws on null. When LongPath returns a directory name for both paths, the result is
			/// a case-insensitive ordinal comparison of those directories alone. Only when either
			/// directory name is null does it compare the bare file names, using culture-sensitive
			/// string.CompareTo.
			/// </summary>
			public int CompareTo(ZipEntry other)
			{
				if (other == null)
					throw new ArgumentNullException("other");
				string otherPath = LongPath.GetDirectoryName(other.Path);
				string path = LongPath.GetDirectoryName(Path);
				if (otherPath != null && path != null)
					return String.Compare(path, otherPath, StringComparison.OrdinalIgnoreCase);
				string otherName = LongPath.GetName(other.Path);
				string name = LongPath.GetName(Path);
				return name.CompareTo(otherName);
			}

			/// <summary>
			/// An object that is not a ZipEntry becomes null through the as cast, so it throws
			/// ArgumentNullException.
			/// </summary>
			int IComparable.CompareTo(object obj)
			{
				return CompareTo(obj as ZipEntry);
			}
		}

		/// <summary>
		/// These library file names appear in the DllImport attributes and are searched for by
		/// GetNativeFilePath. LoadNativeRuntime recognises the two architecture-specific files by
		/// their suffix.
		/// </summary>
		public const string NativeRuntimeLegacy = "GalreTo.Runtime.Compression.dll";
		public const string NativeRuntimeX86 = "GalreTo.Runtime.Compression.x86.dll";
		public const string NativeRuntimeX64 = "GalreTo.Runtime.Compression.x64.dll";
		/// <summary>
		/// Holds an NrName as an int so Interlocked can read and set it. The value is process-wide,
		/// and only LoadNativeRuntime writes it, moving it away from Unloaded at most once.
		/// </summary>
		private static int _nativeRuntimeLoaded;

		private static NrName LoadedState
		{
			get
			{
				// CompareExchange with an equal comparand and value never changes the field. Here
				// it serves only as an atomic read of the current state.
				return (NrName)Interlocked.CompareExchange(ref _nativeRuntimeLoaded, 0, 0);
			}
		}

		/// <summary>
		/// Returns false without doing anything once a state has been recorded. With a null path it
		/// searches for a library. A found or given path is loaded with LoadLibrary, so the
		/// DllImport declarations, which name only a file, bind to that module. A .x86.dll or
		/// .x64.dll suffix selects the dispatcher state. If nothing is found, it still records
		/// Legacy and returns true.
		/// </summary>
		public static bool LoadNativeRuntime(string filePath)
		{
			if (Interlocked.CompareExchange(ref _nativeRuntimeLoaded, 0, 0) != 0)
				return false;
			var nrName = NrName.Legacy;
			if (filePath == null)
				filePath = GetNativeFilePath(out nrName);
			if (filePath != null)
			{
				// A failed load throws, wrapping the Win32 error captured through SetLastError as
				// the inner exception.
				if (LoadLibrary(filePath) == IntPtr.Zero)
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing3", filePath), new Win32Exception(Marshal.GetLastWin32Error()));
				if (filePath.EndsWith(".x86.dll", StringComparison.OrdinalIgnoreCase))
					nrName = NrName.X86;
				else if (filePath.EndsWith(".x64.dll", StringComparison.OrdinalIgnoreCase))
					nrName = NrName.X64;
			}
			// Stores the state only if it is still Unloaded. If two threads both pass the first
			// check, the first store wins and the later one is discarded, although both calls
			// return true.
			Interlocked.CompareExchange(ref _nativeRuntimeLoaded, (int)nrName, (int)NrName.Unloaded);
			return true;
		}

		/// <summary>
		/// Looks in the process, then the user, then the machine environment. It returns the first
		/// value that Nullify does not turn into null, and returns null if any lookup throws.
		/// </summary>
		private static string GetEnvironmentVariable(string name)
		{
			try
			{
				string value = ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process), true);
				if (value != null)
					return value;
				value = ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User), true);
				if (value != null)
					return value;
				return ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine), true);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a path only when the library for the current pointer size exists in the
		/// directory: the x64 file when IntPtr.Size is 8, the x86 file otherwise. name is set to
		/// match. Every other case returns null and leaves name at Legacy.
		/// </summary>
		private static string GetNativeFilePath(string directoryPath, out NrName name)
		{
			name = NrName.Legacy;
			if (directoryPath == null)
				return null;
			string filePath = LongPath.Combine(directoryPath, ZipFile.NativeRuntimeLegacy);
			if (LongPath.FileExists(filePath))
				return null;
			if (IntPtr.Size == 8)
				filePath = LongPath.Combine(directoryPath, ZipFile.NativeRuntimeX64);
			else
				filePath = LongPath.Combine(directoryPath, ZipFile.NativeRuntimeX86);
			if (LongPath.FileExists(filePath))
			{
				name = IntPtr.Size == 8 ? NrName.X64 : NrName.X86;
				return filePath;
			}
			return null;
		}

		/// <summary>
		/// Search order: the application base directory, then the private bin path when it differs,
		/// then the CF_CRCX64 or CF_CRCX86 environment variable for the current pointer size, and
		/// last the legacy library under an 'x64' or 'Modeler' subfolder of a fixed folder in
		/// 32-bit Program Files. Only the first three steps set name to an architecture; the last
		/// one keeps Legacy.
		/// </summary>
		private static string GetNativeFilePath(out NrName name)
		{
			name = NrName.Legacy;
			string path = GetNativeFilePath(AppDomain.CurrentDomain.BaseDirectory, out name);
			if (path != null)
				return path;
			if (AppDomain.CurrentDomain.BaseDirectory != AppDomain.CurrentDomain.SetupInformation.PrivateBinPath)
			{
				path = GetNativeFilePath(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath, out name);
				if (path != null)
					return path;
			}
			string filePath = GetEnvironmentVariable(IntPtr.Size == 8 ? "CF_CRCX64" : "CF_CRCX86");
			if (filePath != null)
			{
				name = IntPtr.Size == 8 ? NrName.X64 : NrName.X86;
				return filePath;
			}
			string platform = (IntPtr.Size == 8) ? "x64" : "Modeler";
			filePath = SystemUtilities.X86ProgramFiles;
			filePath = LongPath.Combine(filePath, "SytaRa\\GalreTo\\" + platform);
			filePath = LongPath.Combine(filePath, ZipFile.NativeRuntimeLegacy);
			if (LongPath.FileExists(filePath))
				return filePath;
			return null;
		}

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		private static bool IsReadMode(Mode mode)
		{
			return !IsWriteMode(mode);
		}

		/// <summary>
		/// Read is zero, so a mode is a write mode only when Overwrite or Append is set. Zip64 on
		/// its own counts as a read mode.
		/// </summary>
		private static bool IsWriteMode(Mode mode)
		{
			return ((mode & Mode.Overwrite) == Mode.Overwrite) || ((mode & Mode.Append) == Mode.Append);
		}

		/// <summary>
		/// Requires an existing file for read modes, loads the native runtime if no state is
		/// recorded yet, then opens the archive using the mode bits as native flags. If the native
		/// library cannot be found or bound, the constructor throws a GalreToRuntimeException
		/// wrapping the original exception. A BadImageFormatException, raised for a library built
		/// for the other architecture, gets a message chosen by the current pointer size.
		/// </summary>
		public ZipFile(string filePath, Mode mode)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			if (IsReadMode(mode) && !LongPath.FileExists(filePath))
				throw new IOException("Zip archive '" + filePath + "' was not found");

			ZipFile.LoadNativeRuntime(null);
			ZipMode = mode;
			FilePath = filePath;

			int hr;
			try
			{
				hr = ZipOpenW(filePath, (int)mode, ref _handle);
			}
			catch (EntryPointNotFoundException x)
			{
				try
				{
					string appName = Process.GetCurrentProcess().MainModule.ModuleName;
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyWrongVersion2", appName), x);
				}
				catch
				{
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyWrongVersion"), x);
				}
			}
			catch (DllNotFoundException x)
			{
				try
				{
					string appName = Process.GetCurrentProcess().MainModule.ModuleName;
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing2", appName), x);
				}
				catch
				{
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing"), x);
				}
			}
			catch (BadImageFormatException x)
			{
				if (IntPtr.Size == 8)
					throw new GalreToRuntimeException(SR.GetString("compressionAssembly64Needed"), x);
				else
					throw new GalreToRuntimeException(SR.GetString("compressionAssembly32Needed"), x);
			}

			ZipException.Check(hr);

			// In read modes, the Zip64 bit in ZipMode is replaced by what the archive itself
			// reports, so IsZip64Format reflects the file. If IsZip64 fails, the caller's bit
			// stays. Write modes keep the caller's choice.
			bool zip64;
			if (IsReadMode(mode) && IsZip64(_handle, out zip64) == 0)
			{
				if (zip64)
					ZipMode |= Mode.Zip64;
				else
					ZipMode &= ~Mode.Zip64;
			}
		}

		/// <summary>
		/// Decides the Zip64 flag for adds and extraction, and whether the 64-bit count and entry
		/// functions are used.
		/// </summary>
		public bool IsZip64Format
		{
			get
			{
				return (ZipMode & Mode.Zip64) == Mode.Zip64;
			}
		}

		public Mode ZipMode
		{
			get;
			private set;
		}

		public string FilePath
		{
			get;
			private set;
		}

		/// <summary>
		/// The entry timestamp defaults to the current local time.
		/// </summary>
		public Stream AddStream(string path)
		{
			return AddStream(path, DateTime.Now);
		}

		public Stream AddStream(string path, DateTime lastWriteTime)
		{
			return AddStream(path, null, 0, DefaultBufferSize, lastWriteTime);
		}

		/// <summary>
		/// Opens a new entry for writing and returns a stream over it. The name goes as UTF-8 bytes
		/// with their count, the time as a Windows file time, and the Zip64 flag follows the
		/// archive format. The shorter overloads pass a null password and crc 0. Disposing the
		/// returned stream closes the entry through ZipCloseFile.
		/// </summary>
		public Stream AddStream(string path, string password, int crc, int bufferSize, DateTime lastWriteTime)
		{
			if (_handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);
			// ToFileTime treats the local time as local and converts it to a UTC file time.
			// GetStream converts back with FromFileTime.
			long fileTime = lastWriteTime.ToFileTime();
			int flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
			var bytes = Encoding.UTF8.GetBytes(path);
			var size = bytes.Length;
			int hr = ZipOpenFile(_handle, bytes, ref size, flags, password, bufferSize, crc, ref fileTime);
			ZipException.Check(hr);
			return new ZipStream(this);
		}

		public Stream GetStream(string path)
		{
			return GetStream(path, (string)null);
		}

		public Stream GetStream(string path, string password)
		{
			DateTime now;
			return GetStream(path, password, DefaultBufferSize, out now);
		}

		/// <summary>
		/// Opens an existing entry for reading with flags 0. The native side fills fileTime, which
		/// reaches the caller as local time. A failing open throws through ZipException.Check
		/// before any stream is created.
		/// </summary>
		public Stream GetStream(string path, string password, int bufferSize, out DateTime lastWriteTime)
		{
			if (_handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);
			long fileTime = 0;
			var bytes = Encoding.UTF8.GetBytes(path);
			var size = bytes.Length;
			int hr = ZipOpenFile(_handle, bytes, ref size, 0, password, bufferSize, 0, ref fileTime);
			ZipException.Check(hr);
			lastWriteTime = DateTime.FromFileTime(fileTime);
			return new ZipStream(this);
		}

		/// <summary>
		/// Rejects entry names that contain a backslash parent reference, for example a\..\b or
		/// ..\b.
		/// </summary>
		private static void CheckPath(string path)
		{
			if (path.IndexOf("..\\") >= 0 || path.IndexOf("\\..") >= 0)
				throw new GalreToRuntimeException(SR.GetString("invalidZipPath", path));
		}

		public void AddFile(string filePath)
		{
			AddFile(filePath, string.Empty);
		}

		public void AddFile(string filePath, string path)
		{
			AddFile(filePath, path, (string)null);
		}

		public void AddFile(string filePath, string path, string password)
		{
			AddFile(filePath, path, password, DefaultBufferSize);
		}

		/// <summary>
		/// Normalises the password, and if no entry name is given, uses the source file's name. It
		/// then validates that name before the disposal and existence checks. OnAddFile handlers
		/// see every argument and may change any of them or set Skip; the native add then uses the
		/// handler's values, with the name encoded as UTF-8. OnAddedFile gets a new argument object
		/// built from the original values.
		/// </summary>
		public void AddFile(string filePath, string path, string password, int bufferSize)
		{
			password = ConvertUtilities.Nullify(password, true);
			// by default we keep the name of the file
			if (string.IsNullOrEmpty(path))
				path = LongPath.GetName(filePath);
			CheckPath(path);
			if (_handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			if (!LongPath.FileExists(filePath))
				throw new FileNotFoundException(null, filePath);

			var args = new ZipFileEventArgs(path, filePath, bufferSize, password);
			var onAddFile = OnAddFile;
			if (onAddFile != null)
				onAddFile(this, args);
			if (args.Skip)
				return;

			// Entries are written in Zip64 form only when the archive's mode carries the Zip64
			// bit.
			int flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
			var bytes = Encoding.UTF8.GetBytes(args.Path);
			int hr = ZipAddFileW(_handle, args.FilePath, bytes, flags, args.BufferSize, args.Password);

			ZipException.Check(hr);

			args = new ZipFileEventArgs(path, filePath, bufferSize, password);
			onAddFile = OnAddedFile;
			if (onAddFile != null)
				onAddFile(this, args);
		}
		
		public void AddDirectory(string directoryPath)
		{
			AddDirectory(directoryPath, string.Empty);
		}

		public void AddDirectory(string directoryPath, string rootPath)
		{
			AddDirectory(directoryPath, rootPath, true, true);
		}

		public void AddDirectory(string directoryPath, string rootPath, bool recursive, bool keepPaths)
		{
			AddDirectory(directoryPath, rootPath, recursive, keepPaths, (string)null, DefaultBufferSize);
		}

		/// <summary>
		/// Checks the arguments and disposal once, then calls the static recursive helper. The
		/// helper adds each file through AddFile, so the add events fire once per file.
		/// </summary>
		public void AddDirectory(string directoryPath, string rootPath, bool recursive, bool keepPaths, string password, int bufferSize)
		{
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");
			if (_handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			AddDirectory(this, directoryPath, rootPath, recursive, keepPaths, password, bufferSize);
		}

		public static void Create(string zipFilePath, string directoryPath)
		{
			Create(zipFilePath, directoryPath, string.Empty);
		}

		public static void Create(string zipFilePath, string directoryPath, string rootPath)
		{
			if (zipFilePath == null)
				throw new ArgumentNullException("zipFilePath");
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");
			Create(zipFilePath, directoryPath, rootPath, true, true);
		}

		/// <summary>
		/// Opens the target in Overwrite mode. The using block closes the archive even when adding
		/// the directory throws.
		/// </summary>
		public static void Create(string zipFilePath, string directoryPath, string rootPath, bool recursive, bool keepPaths)
		{
			if (zipFilePath == null)
				throw new ArgumentNullException("zipFilePath");
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");
			using (var file = new ZipFile(zipFilePath, ZipFile.Mode.Overwrite))
			{
				file.AddDirectory(directoryPath, rootPath, recursive, keepPaths);
			}
		}

		/// <summary>
		/// Adds the files of one directory first, then, if recursive, each subdirectory. With
		/// keepPaths and a non-null path, each level appends its own folder name, so with root 'r'
		/// the file sub\b.txt is stored under 'r', 'sub' and 'b.txt' combined. A null path means
		/// bare names at every depth, because the else branches pass null down.
		/// </summary>
		private static void AddDirectory(ZipFile file, string directoryPath, string path, bool recursive, bool keepPaths, string password, int bufferSize)
		{
			foreach (string f in LongPath.GetFiles(directoryPath))
			{
				// Without keepPaths, every file is stored under its bare name, so files with the
				// same name in different subfolders end up with the same entry path. The password
				// and buffer size are forwarded on both branches.
				if (keepPaths && path != null)
					file.AddFile(f, LongPath.Combine(path, LongPath.GetName(f)), password, bufferSize);
				else
					file.AddFile(f, LongPath.GetName(f), password, bufferSize);
			}

			if (recursive)
			{
				foreach (string d in LongPath.GetDirectories(directoryPath))
				{
					// The recursive call always passes true for recursive, since reaching this
					// loop already requires it.
					if (keepPaths && path != null)
						AddDirectory(file, d, LongPath.Combine(path, LongPath.GetName(d)), true, true, password, bufferSize);
					else
						AddDirectory(file, d, path, true, keepPaths, password, bufferSize);
				}
			}
		}

		public void GetFile(string path, string filePath)
		{
			GetFile(path, filePath, DefaultBufferSize, (string)null);
		}

		/// <summary>
		/// Extracts one entry by name to filePath. It creates the target's directory first and
		/// turns #uXXXX sequences in the target into characters. The name is sent as UTF-8 with an
		/// explicit terminating zero, because the byte-array overload passes only the array
		/// contents.
		/// </summary>
		public void GetFile(string path, string filePath, int bufferSize, string password)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (filePath == null)
				throw new ArgumentNullException("filePath");
			LongPath.FileCreateDirectory(filePath);
			filePath = DecodeUnicodeName(filePath);

			var bytes = Encoding.UTF8.GetBytes(path + '\0');
			int hr = ZipGetFileW(_handle, bytes, filePath, 0, bufferSize, password);
			
			ZipException.Check(hr);
		}

		/// <summary>
		/// Replaces each '#u' or '#U' followed by four hex digits with that UTF-16 code unit and
		/// leaves everything else alone. Example: in 'a#u0041b', '#' sits at index 1 and '0041'
		/// parses to 0x41, so 'A' is appended and i skips the sequence, giving 'aAb'. The original
		/// string comes back unchanged when nothing was decoded.
		/// </summary>
		private static string DecodeUnicodeName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			var sb = new StringBuilder();
			bool f = false;
			// #uABCD
			for (int i = 0; i < name.Length; i++)
			{
				// The test i < Length - 5 guarantees that the '#', the 'u' and the four characters
				// after them all exist.
				if (name[i] == '#' && i < name.Length - 5)
				{
					if (name[i + 1] == 'u' || name[i + 1] == 'U')
					{
						ushort v;
						if (ushort.TryParse(name.Substring(i + 2, 4), NumberStyles.HexNumber, null, out v))
						{
							sb.Append((char)v);
							// Together with the loop's own increment, this moves i six places,
							// past the whole sequence.
							i += 5;
							f = true;
							continue;
						}
					}
				}
				sb.Append(name[i]);
			}
			if (!f)
				return name;
			return sb.ToString();
		}

		public void GetFiles(string directoryPath)
		{
			GetFiles(directoryPath, null, DefaultBufferSize, true);
		}

		/// <summary>
		/// Walks every entry in archive order. For each one it reads the name without extracting,
		/// builds a target path under directoryPath and raises OnGetFile. It then creates folders
		/// and, unless the target is a folder entry, extracts the file and sets its time. keepPaths
		/// false flattens entries to their file names.
		/// </summary>
		public void GetFiles(string directoryPath, string password, int bufferSize, bool keepPaths)
		{
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");
			long filesCount;
			int hr;
			// The int count is widened to long, so one loop serves both archive formats.
			if (IsZip64Format)
			{
				hr = ZipGetFilesCount64(_handle, out filesCount);
			}
			else
			{
				int nfc;
				hr = ZipGetFilesCount(_handle, out nfc);
				filesCount = nfc;
			}
			
			ZipException.Check(hr);

			string lastPath = null;
			for (long i = 0; i < filesCount; i++)
			{
				// goes to the next file in the zip
				if (i != 0)
				{
					hr = ZipGoToNextFile(_handle);
					ZipException.Check(hr);
				}

				// then unzip it
				long fileTime = 0;
				int flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
				// WE GET THE PATH
				flags |= ZIP_FLAGS_DONT_LOCATE; // we just need the name
				// The name is read into a fixed 256-byte buffer. pathSize is passed as the
				// buffer's capacity, and the decoding below uses the value it holds after the
				// call.
				var buffer = new byte[256];
				var pathSize = buffer.Length;
				hr = ZipOpenFile(_handle, buffer, ref pathSize, flags, password, bufferSize, 0, ref fileTime);
				ZipException.Check(hr);
				int flagsOutput;
				ZipGetFileFlags(_handle, out flagsOutput);
				// Bit 11 is the same UTF-8 name flag that ZipEntry tests as 0x800. Without it, the
				// name is decoded with Encoding.Default.
				bool utf8 = (flagsOutput & (1 << 11)) == (1 << 11);

				var name = (utf8) ? Encoding.UTF8.GetString(buffer, 0, pathSize) : Encoding.Default.GetString(buffer, 0, pathSize);
				string decodedName = DecodeUnicodeName(name);
				// Example: the name 'docs/a:b.txt' with keepPaths becomes 'docs/a_b.txt' under
				// directoryPath. The combined path then goes through LongPath.ToValidFilePath.
				string filePath = LongPath.ToValidFilePath(LongPath.Combine(DecodeUnicodeName(directoryPath), keepPaths ? NormalizePath(decodedName) : NormalizePath(LongPath.GetName(decodedName))));

				// The event's Path is the raw archive name before #u decoding. It is also the name
				// the extraction call sends back to the native side.
				var args = new ZipFileEventArgs(name, filePath, bufferSize, password);
				var onGetFile = OnGetFile;
				if (onGetFile != null)
					onGetFile(this, args);
				if (args.Skip)
					continue;

				// small optim, avoid to call the directory creation for all entries
				var directoryPath2 = LongPath.GetDirectoryName(args.FilePath);
				if (directoryPath2 != lastPath)
				{
					LongPath.FileCreateDirectory(args.FilePath);
					lastPath = directoryPath2;
				}
				// A target ending in '/' marks a folder entry: its directories are created, but
				// nothing is extracted. NormalizePath keeps that trailing slash.
				if (!args.FilePath.EndsWith("/"))
				{
					// WE UNZIP THE FILE
					flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
					flags |= ZIP_FLAGS_DONT_OPEN;
					hr = ZipGetFileW(_handle, args.Path, args.FilePath, flags, args.BufferSize, args.Password);
					ZipException.Check(hr);
					LongPath.SetLastWriteTime(args.FilePath, DateTime.FromFileTime(fileTime));

					var args2 = new ZipFileEventArgs(args.Path, args.FilePath, args.BufferSize, args.Password);
					var onGotFile = OnGotFile;
					if (onGotFile != null)
						onGotFile(this, args2);
					// Setting Skip in OnGotFile deletes only the file just written; the
					// directories created for it remain.
					if (args2.Skip)
						LongPath.FileDelete(args2.FilePath);
				}
			}
		}

		/// <summary>
		/// Splits on both separators and drops segments made only of dots and spaces, including
		/// empty ones. It joins the rest with '/' and replaces ':' with '_'. Example: 'a/../b:c/'
		/// splits into 'a', '..', 'b:c' and '' and becomes 'a/b_c/'; the trailing slash returns
		/// because the input ended with one. No segment of the result can name a parent folder.
		/// </summary>
		private static string NormalizePath(string path)
		{
			if (path == null)
				return null;
			var sb = new StringBuilder();
			foreach (string segment in path.Split('/', '\\'))
			{
				if (segment.TrimEnd('.', ' ').Length == 0)
					continue;
				if (sb.Length > 0)
					sb.Append('/');
				sb.Append(segment.Replace(':', '_'));
			}
			if (path.EndsWith("/") && sb.Length > 0)
				sb.Append('/');
			return sb.ToString();
		}

		/// <summary>
		/// Reads a value at buffer plus offset, then advances offset by the value's marshalled
		/// size: four bytes here, eight in ReadInt64. Successive calls therefore walk a packed
		/// record field by field.
		/// </summary>
		private static int ReadInt32(IntPtr buffer, ref long offset)
		{
			var result = (int)Marshal.PtrToStructure(Add(buffer, offset), typeof(int));
			offset += Marshal.SizeOf(typeof(int));
			return result;
		}

		private static long ReadInt64(IntPtr buffer, ref long offset)
		{
			var result = (long)Marshal.PtrToStructure(Add(buffer, offset), typeof(long));
			offset += Marshal.SizeOf(typeof(long));
			return result;
		}

		/// <summary>
		/// Pointer arithmetic sized to the process: the sum is built from ToInt32 on 32-bit and
		/// from ToInt64 on 64-bit.
		/// </summary>
		private static IntPtr Add(IntPtr p, long offset)
		{
			if (IntPtr.Size == 4)
				return new IntPtr(p.ToInt32() + offset);
			return new IntPtr(p.ToInt64() + offset);
		}

		/// <summary>
		/// Uses two calls. The first, with no buffer, asks for the byte count, and any negative
		/// result other than E_MOREDATA (the HRESULT for ERROR_MORE_DATA) throws. The second fills
		/// unmanaged memory with records. Each record is an 88-byte Zip64 header followed by a
		/// 256-byte name area, so records are 344 bytes apart. The buffer is freed in finally even
		/// if parsing throws.
		/// </summary>
		private ZipEntry[] GetEntries64(bool sort)
		{
			var list = new List<ZipEntry>();

			long size = 0;
			int hr = ZipGetEntries64(_handle, IntPtr.Zero, ref size);
			const int E_MOREDATA = unchecked((int)0x800700EA);
			if (hr < 0 && hr != E_MOREDATA)
				ZipException.Check(hr);
			var buffer = Marshal.AllocHGlobal(new IntPtr(size));
			try
			{
				hr = ZipGetEntries64(_handle, buffer, ref size);
				ZipException.Check(hr);
				long i = 0;
				// No record is read when the returned size is zero.
				if (size > 0)
				do
				{
					var entry = new ZipEntry(buffer, true, ref i);
					// ZipEntry leaves i at the start of the name, so this steps over the name area
					// to the next record's header.
					i += 256;
					list.Add(entry);
				}
				while (i < size);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			if (sort)
				list.Sort();
			return list.ToArray();
		}

		/// <summary>
		/// Works like GetEntries64 but with an int size and 32-bit entry sizes, so records are 80 +
		/// 256 = 336 bytes apart. Example: a returned size of 672 gives two entries. The first is
		/// read at 0, i then becomes 336 and the second is read, and i reaches 672, which ends the
		/// loop.
		/// </summary>
		private ZipEntry[] GetEntries(bool sort)
		{
			var list = new List<ZipEntry>();

			int size = 0;
			int hr = ZipGetEntries(_handle, IntPtr.Zero, ref size);
			const int E_MOREDATA = unchecked((int)0x800700EA);
			if (hr < 0 && hr != E_MOREDATA)
				ZipException.Check(hr);
			var buffer = Marshal.AllocHGlobal(size);
			try
			{
				hr = ZipGetEntries(_handle, buffer, ref size);
				ZipException.Check(hr);
				long i = 0;
				if (size > 0)
				do
				{
					var entry = new ZipEntry(buffer, false, ref i);
					i += 256;
					list.Add(entry);
				}
				while (i < size);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			if (sort)
				list.Sort();
			return list.ToArray();
		}

		/// <summary>
		/// Built on first access, sorted with ZipEntry.CompareTo, and cached in _entries for the
		/// life of this object. Entries added later through the same instance do not appear in it.
		/// </summary>
		public ZipEntry[] Entries
		{
			get
			{
				return _entries ?? (_entries = (IsZip64Format) ? GetEntries64(true) : GetEntries(true));
			}
		}

		#region IDisposable implementation

		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Closes the archive once and zeroes _handle. Repeated calls then do nothing, and methods
		/// that test for a zero handle throw ObjectDisposedException.
		/// </summary>
		public void Dispose()
		{
			if (_handle != IntPtr.Zero)
				ZipClose(_handle);
			_handle = IntPtr.Zero;
		}

		#endregion IDisposable implementation

		public const int DefaultBufferSize = 16 * 1024; // 16k

		/// <summary>
		/// Native archive handle written by ZipOpenW in the constructor; it is IntPtr.Zero after
		/// Dispose.
		/// </summary>
		private IntPtr _handle;
		private ZipEntry[] _entries;

		/// <summary>
		/// Bit values shared by the native flag arguments and the Mode enum. DONT_LOCATE is used
		/// only for the name-only open in GetFiles, and DONT_OPEN only for its extraction call.
		/// </summary>
		private const int ZIP_FLAGS_READ = 0x00000000;
		private const int ZIP_FLAGS_OVERWRITE = 0x00000001;
		private const int ZIP_FLAGS_APPEND = 0x00000002;
		private const int ZIP_FLAGS_DONT_OPEN = 0x00000004;
		private const int ZIP_FLAGS_DONT_LOCATE = 0x00000008;
		private const int ZIP_FLAGS_ZIP64 = 0x00000010;

		/// <summary>
		/// Represents failures reported under the native library's own facility. Check turns each
		/// failing native result into either this exception or a Win32Exception.
		/// </summary>
		[Serializable]
		public class ZipException : Exception
		{
			/// <summary>
			/// Compared with the whole upper 16 bits of an HRESULT, so it includes the failure bit:
			/// 0x8088 is facility 0x088 with the severity bit set.
			/// </summary>
			private const int FACILITY = 0x8088;

			public ZipException()
				: base("ZipException")
			{
			}

			/// <summary>
			/// Adds text only for codes 5 and 257. Any other code yields just 'ZipException code
			/// N', because appending a null string adds nothing.
			/// </summary>
			public static string GetMessage(int code)
			{
				string text = null;
				switch (code)
				{
					case 5:
						text = "File was not found.";
						break;
					case 257:
						text = "Wrong access mode.";
						break;
				}
				if (text != null)
					text = ": " + text;
				return "ZipException code " + code + text;
			}

			public ZipException(int hr)
				: base(GetMessage(hr))
			{
			}

			public ZipException(string message)
				: base(message)
			{
			}

			public ZipException(string message, Exception innerException)
				: base(message, innerException)
			{
			}

			protected ZipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// Non-negative results pass. A failure whose upper 16 bits are 0x8088 becomes a
			/// ZipException carrying the low 16 bits; for example, 0x80880101 gives code 257 and
			/// the text 'Wrong access mode.'. Any other failure, such as 0x80070002, becomes a
			/// Win32Exception built from the HRESULT.
			/// </summary>
			internal static void Check(int hr)
			{
				if (hr < 0)
				{
					var facility = (int)((uint)hr >> 16);
					if (facility != FACILITY)
						throw new Win32Exception(hr);
					throw new ZipException(hr & 0xffff);
				}
			}
		}

		/// <summary>
		/// Flags that callers combine and that are passed unchanged to ZipOpenW. Zip64 may be added
		/// to any mode. For read modes, the constructor replaces the Zip64 bit with what the
		/// archive reports.
		/// </summary>
		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		[Flags]
		public enum Mode : int
		{
			Read = 0,
			Overwrite = ZIP_FLAGS_OVERWRITE,
			Append = ZIP_FLAGS_APPEND,
			Zip64 = ZIP_FLAGS_ZIP64,
		}
	}
}
