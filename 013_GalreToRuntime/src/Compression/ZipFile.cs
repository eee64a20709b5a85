using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using GalreTo.Runtime.Design;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Globalization;
using System.Data.SqlTypes;
using System.Security.Permissions;
using System.Security;
using GalreTo.Runtime.Resources;
using System.Xml.Schema;

namespace GalreTo.Runtime.Compression
{
	/// <summary>
	/// Represents a compression zip file.
	/// </summary>
	public sealed class ZipFile : IDisposable
	{
		#region Constants

		/// <summary>
		/// The legacy native runtime name.
		/// </summary>
		public const String NativeRuntimeLegacy = "GalreTo.Runtime.Compression.dll";

		/// <summary>
		/// The native runtime name for x86 architecture.
		/// </summary>
		public const String NativeRuntimeX86 = "GalreTo.Runtime.Compression.x86.dll";

		/// <summary>
		/// The native runtime name for x64 architecture.
		/// </summary>
		public const String NativeRuntimeX64 = "GalreTo.Runtime.Compression.x64.dll";

		// Holds 1 when loaded with NativeRuntimeLegacy, 2 when loaded with native x86 runtime, and 3 when loaded with x64 native runtime.
		private static int _nativeRuntimeLoaded;

		private const Int32 ZIP_FLAGS_READ = 0;
		private const Int32 ZIP_FLAGS_OVERWRITE = 1;
		private const Int32 ZIP_FLAGS_APPEND = 2;
		private const Int32 ZIP_FLAGS_DONT_OPEN = 4;
		private const Int32 ZIP_FLAGS_DONT_LOCATE = 8;
		private const Int32 ZIP_FLAGS_ZIP64 = 0x00000010;

		/// <summary>
		/// This is compared against the whole upper 16 bits of a failing HRESULT, severity bit
		/// included, which is 0x8088. It is not the bare facility number.
		/// </summary>
		private const Int32 FACILITY = 32904;

		/// <summary>
		/// The default buffer size.
		/// </summary>
		public const Int32 DefaultBufferSize = 16 * 1024;

		#endregion

		#region Fields

		private IntPtr _handle;

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipOpenW")]
		private static extern Int32 xZipOpenW([MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, ref IntPtr handle);

		[DllImport(NativeRuntimeX86, EntryPoint = "ZipOpenW")]
		private static extern Int32 x86ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, ref IntPtr handle);

		[DllImport(NativeRuntimeX64, EntryPoint = "ZipOpenW")]
		private static extern Int32 x64ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, ref IntPtr handle);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipAddFileW")]
		private static extern Int32 xZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Byte[] path, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipAddFileW")]
		private static extern Int32 x86ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Byte[] path, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipAddFileW")]
		private static extern Int32 x64ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Byte[] path, Int32 flags, Int32 bufferSize, String password);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetFileW")]
		private static extern Int32 xZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] String path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetFileW")]
		private static extern Int32 x86ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] String path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetFileW")]
		private static extern Int32 x64ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] String path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetFileW")]
		private static extern Int32 xZipGetFileW(IntPtr handle, Byte[] path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetFileW")]
		private static extern Int32 x86ZipGetFileW(IntPtr handle, Byte[] path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetFileW")]
		private static extern Int32 x64ZipGetFileW(IntPtr handle, Byte[] path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetFileFlags")]
		private static extern Int32 xZipGetFileFlags(IntPtr handle, out Int32 flags);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetFileFlags")]
		private static extern Int32 x86ZipGetFileFlags(IntPtr handle, out Int32 flags);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetFileFlags")]
		private static extern Int32 x64ZipGetFileFlags(IntPtr handle, out Int32 flags);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipClose")]
		private static extern Int32 xZipClose(IntPtr handle);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipClose")]
		private static extern Int32 x86ZipClose(IntPtr handle);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipClose")]
		private static extern Int32 x64ZipClose(IntPtr handle);

		[DllImport(NativeRuntimeLegacy, EntryPoint="ZipOpenFile", CharSet=CharSet.Ansi)]
		private static extern Int32 xZipOpenFile(IntPtr handle, Byte[] path, ref Int32 pathBufferSize, Int32 flags, String password, Int32 bufferSize, Int32 crc, ref Int64 fileTime);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipOpenFile", CharSet = CharSet.Ansi)]
		private static extern Int32 x86ZipOpenFile(IntPtr handle, Byte[] path, ref Int32 pathBufferSize, Int32 flags, String password, Int32 bufferSize, Int32 crc, ref Int64 fileTime);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipOpenFile", CharSet = CharSet.Ansi)]
		private static extern Int32 x64ZipOpenFile(IntPtr handle, Byte[] path, ref Int32 pathBufferSize, Int32 flags, String password, Int32 bufferSize, Int32 crc, ref Int64 fileTime);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetFilesCount")]
		private static extern Int32 xZipGetFilesCount(IntPtr handle, out Int32 count);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetFilesCount")]
		private static extern Int32 x86ZipGetFilesCount(IntPtr handle, out Int32 count);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetFilesCount")]
		private static extern Int32 x64ZipGetFilesCount(IntPtr handle, out Int32 count);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetFilesCount64")]
		private static extern Int32 xZipGetFilesCount64(IntPtr handle, out Int64 count);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetFilesCount64")]
		private static extern Int32 x86ZipGetFilesCount64(IntPtr handle, out Int64 count);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetFilesCount64")]
		private static extern Int32 x64ZipGetFilesCount64(IntPtr handle, out Int64 count);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGoToNextFile")]
		private static extern Int32 xZipGoToNextFile(IntPtr handle);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGoToNextFile")]
		private static extern Int32 x86ZipGoToNextFile(IntPtr handle);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGoToNextFile")]
		private static extern Int32 x64ZipGoToNextFile(IntPtr handle);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetEntries")]
		private static extern Int32 xZipGetEntries(IntPtr handle, IntPtr entries, ref Int32 bufferSize);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetEntries")]
		private static extern Int32 x86ZipGetEntries(IntPtr handle, IntPtr entries, ref Int32 bufferSize);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetEntries")]
		private static extern Int32 x64ZipGetEntries(IntPtr handle, IntPtr entries, ref Int32 bufferSize);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipGetEntries64")]
		private static extern Int32 xZipGetEntries64(IntPtr handle, IntPtr entries, ref Int64 bufferSize);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipGetEntries64")]
		private static extern Int32 x86ZipGetEntries64(IntPtr handle, IntPtr entries, ref Int64 bufferSize);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipGetEntries64")]
		private static extern Int32 x64ZipGetEntries64(IntPtr handle, IntPtr entries, ref Int64 bufferSize);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipWriteFile")]
		private static extern Int32 xZipWriteFile(IntPtr handle, Byte[] buffer, Int32 bufferSize);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipWriteFile")]
		private static extern Int32 x86ZipWriteFile(IntPtr handle, Byte[] buffer, Int32 bufferSize);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipWriteFile")]
		private static extern Int32 x64ZipWriteFile(IntPtr handle, Byte[] buffer, Int32 bufferSize);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipReadFile")]
		private static extern Int32 xZipReadFile(IntPtr handle, Byte[] buffer, Int32 bufferSize, out Int32 read);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipReadFile")]
		private static extern Int32 x86ZipReadFile(IntPtr handle, Byte[] buffer, Int32 bufferSize, out Int32 read);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipReadFile")]
		private static extern Int32 x64ZipReadFile(IntPtr handle, Byte[] buffer, Int32 bufferSize, out Int32 read);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "ZipCloseFile")]
		private static extern Int32 xZipCloseFile(IntPtr handle);
		[DllImport(NativeRuntimeX86, EntryPoint = "ZipCloseFile")]
		private static extern Int32 x86ZipCloseFile(IntPtr handle);
		[DllImport(NativeRuntimeX64, EntryPoint = "ZipCloseFile")]
		private static extern Int32 x64ZipCloseFile(IntPtr handle);

		[DllImport(NativeRuntimeLegacy, EntryPoint = "IsZip64")]
		private static extern Int32 xIsZip64(IntPtr handle, out Boolean zip64);
		[DllImport(NativeRuntimeX86, EntryPoint = "IsZip64")]
		private static extern Int32 x86IsZip64(IntPtr handle, out Boolean zip64);
		[DllImport(NativeRuntimeX64, EntryPoint = "IsZip64")]
		private static extern Int32 x64IsZip64(IntPtr handle, out Boolean zip64);

		[DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, ExactSpelling = false, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>
		/// Each wrapper routes to the import bound to the DLL that was loaded. Any state other than
		/// X86 or X64 uses the legacy name.
		/// </summary>
		private static Int32 ZipOpenW([MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, ref IntPtr handle)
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

		private static Int32 ZipAddFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Byte[] path, Int32 flags, Int32 bufferSize, String password)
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

		private static Int32 ZipGetFileW(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] String path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password)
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

		private static Int32 ZipGetFileW(IntPtr handle, Byte[] path, [MarshalAs(UnmanagedType.LPWStr)] String filePath, Int32 flags, Int32 bufferSize, String password)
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

		private static Int32 ZipGetFileFlags(IntPtr handle, out Int32 flags)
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

		private static Int32 ZipClose(IntPtr handle)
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

		private static Int32 ZipOpenFile(IntPtr handle, Byte[] path, ref Int32 pathBufferSize, Int32 flags, String password, Int32 bufferSize, Int32 crc, ref Int64 fileTime)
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

		private static Int32 ZipGetFilesCount(IntPtr handle, out Int32 count)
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

		private static Int32 ZipGetFilesCount64(IntPtr handle, out Int64 count)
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

		private static Int32 ZipGoToNextFile(IntPtr handle)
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

		private static Int32 ZipGetEntries(IntPtr handle, IntPtr entries, ref Int32 bufferSize)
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

		private static Int32 ZipGetEntries64(IntPtr handle, IntPtr entries, ref Int64 bufferSize)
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

		private static Int32 ZipWriteFile(IntPtr handle, Byte[] buffer, Int32 bufferSize)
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

		private static Int32 ZipReadFile(IntPtr handle, Byte[] buffer, Int32 bufferSize, out Int32 read)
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

		private static Int32 ZipCloseFile(IntPtr handle)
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

		private static Int32 IsZip64(IntPtr handle, out Boolean zip64)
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

		#endregion

		private static NrName LoadedState
		{
			get
			{
				// Comparing with 0 and exchanging with 0 never changes the value. It acts as an
				// atomic read of the loaded state.
				return (NrName)Interlocked.CompareExchange(ref _nativeRuntimeLoaded, 0, 0);
			}
		}

		/// <summary>
		/// Loads the native runtime from <see cref="NativeRuntimeX86"/> or <see cref="NativeRuntimeX64"/> or <see cref="NativeRuntimeLegacy"/> if none..
		/// </summary>
		/// <param name="filePath">The file path to the library. If set to a non-null value, legacy program files path and environment variables won't be checked.</param>
		/// <returns><b>true</b> if the native runtime was actually loaded, <b>false</b> otherwise.</returns>
		public static Boolean LoadNativeRuntime(String filePath)
		{
			// if runtime already loaded, do nothing.
			if (Interlocked.CompareExchange(ref _nativeRuntimeLoaded, 0, 0) != 0)
				return false;

			NrName name = NrName.Legacy;

			// Without an explicit path, the search order is: application base directory, then
			// private bin path, then environment variable, then the legacy install folder.
			if (filePath == null)
				filePath = GetNativeFilePath(out name);

			// When no path is found, the state is still set to Legacy. The DllImports for the
			// legacy name are then resolved by the normal DLL search.
			if (filePath != null)
			{
				// Loading the library by full path up front lets the later DllImport calls, which
				// use only the file name, bind to this already loaded module.
				if (LoadLibrary(filePath) == IntPtr.Zero)
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing3", filePath), new Win32Exception(Marshal.GetLastWin32Error()));

				// The architecture is inferred only from the file suffix. A custom path with any
				// other suffix is dispatched through the legacy imports.
				if (filePath.EndsWith(".x86.dll", StringComparison.OrdinalIgnoreCase))
					name = NrName.X86;
				else if (filePath.EndsWith(".x64.dll", StringComparison.OrdinalIgnoreCase))
					name = NrName.X64;
			}

			// The exchange only succeeds from 0, so when threads race the first one to set a state
			// keeps it. True is returned even if another thread won.
			Interlocked.CompareExchange(ref _nativeRuntimeLoaded, (int)name, 0);
			return true;
		}

		private static String GetEnvironmentVariable(String name)
		{
			try
			{
				// Empty or whitespace values are treated as unset. Process scope is checked first,
				// then user, then machine, so a narrower scope overrides a wider one.
				String variable = ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process), true);
				if (variable != null)
					return variable;
				variable = ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User), true);
				if (variable != null)
					return variable;
				return ConvertUtilities.Nullify(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine), true);
			}
			catch
			{
			}
			return null;
		}

		private static String GetNativeFilePath(String directoryPath, out NrName name)
		{
			name = NrName.Legacy;

			if (directoryPath == null)
				return null;

			// Try NativeRuntimeLegacy first.
			String filePath = Path.Combine(directoryPath, ZipFile.NativeRuntimeLegacy);

			// When the legacy DLL sits in the directory, null is returned with name left as
			// Legacy. The caller then relies on the default DLL search, which finds it next to the
			// application.
			if (IOUtilities.FileExists(filePath))
				return null;

			// Otherwise, native runtime by architecture.

			if (IntPtr.Size == 8)
				filePath = Path.Combine(directoryPath, ZipFile.NativeRuntimeX64);
			else
				filePath = Path.Combine(directoryPath, ZipFile.NativeRuntimeX86);

			if (IOUtilities.FileExists(filePath))
			{
				name = IntPtr.Size == 8 ? NrName.X64 : NrName.X86;
				return filePath;
			}

			return null;
		}

		private static String GetNativeFilePath(out NrName name)
		{
			name = NrName.Legacy;

			// look into application domain directory first.
			String filePath = GetNativeFilePath(AppDomain.CurrentDomain.BaseDirectory, out name);
			if (filePath != null)
				return filePath;

			// The private bin path is only searched when it differs from the base directory, so
			// the same folder is not probed twice.
			if (AppDomain.CurrentDomain.BaseDirectory != AppDomain.CurrentDomain.SetupInformation.PrivateBinPath)
			{
				// look into application domain private bin path then.
				filePath = GetNativeFilePath(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath, out name);

				if (filePath != null)
					return filePath;
			}

			// x86 or x64.
			String variable = GetEnvironmentVariable(IntPtr.Size == 8 ? "CF_CRCX64" : "CF_CRCX86");
			if (variable != null)
			{
				name = IntPtr.Size == 8 ? NrName.X64 : NrName.X86;
				return variable;
			}

			// legacy.
			String arch = IntPtr.Size == 8 ? "x64" : "Modeler";
			if (SystemUtilities.X86ProgramFiles == null)
				return null;

			String path = Path.Combine(SystemUtilities.X86ProgramFiles, "SytaRa\\CodeFluent\\" + arch);
			path = Path.Combine(path, ZipFile.NativeRuntimeLegacy);
			if (IOUtilities.FileExists(path))
				return path;

			return null;
		}

		/// <summary>
		/// The event of <see cref="ZipFile.GetFiles(String,String,Int32,Boolean)"/> method that is about to get the file.
		/// </summary>
		public event ZipFileEventHandler OnGetFile;

		/// <summary>
		/// The event of <see cref="ZipFile.GetFiles(String,String,Int32,Boolean)"/> method that has just got the file.
		/// </summary>
		public event ZipFileEventHandler OnGotFile;

		/// <summary>
		/// The event of <see cref="ZipFile.AddDirectory(String,String,Boolean,Boolean,String,Int32)"/> method
		/// or <see cref="ZipFile.AddFile(String,String,String,Int32)"/> that is about to add the file.
		/// </summary>
		public event ZipFileEventHandler OnAddFile;

		/// <summary>
		/// The event of <see cref="ZipFile.AddDirectory(String,String,Boolean,Boolean,String,Int32)"/> method
		/// or <see cref="ZipFile.AddFile(String,String,String,Int32)"/> that has just added the file.
		/// </summary>
		public event ZipFileEventHandler OnAddedFile;

		private static Boolean IsReadMode(Mode mode)
		{
			return !IsWriteMode(mode);
		}

		private static Boolean IsWriteMode(Mode mode)
		{
			// Read is value 0, so it cannot be tested as a bit. Every mode without Overwrite or
			// Append counts as read, including Zip64 on its own.
			return ((mode & Mode.Overwrite) == Mode.Overwrite || (mode & Mode.Append) == Mode.Append);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipFile"/> class.
		/// </summary>
		/// <param name="filePath">The zip file path.</param>
		/// <param name="mode">The opening mode.</param>
		public ZipFile(String filePath, Mode mode)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			// Only read mode requires the archive to already exist. Overwrite creates it, and
			// Append leaves the check to the native open.
			if (IsReadMode(mode))
			{
				if (!IOUtilities.FileExists(filePath))
					throw new IOException("Zip archive '" + filePath + "' was not found");
			}

			// The runtime must be loaded before the first native call, because every wrapper
			// dispatches on the loaded state.
			LoadNativeRuntime(null);

			ZipMode = mode;

			this.FilePath = filePath;

			Int32 hr;

			try
			{
				// The Mode values are passed straight through as native flags, so they must keep
				// matching the ZIP_FLAGS_* constants.
				hr = ZipOpenW(filePath, (Int32)mode, ref _handle);
			}
			catch (EntryPointNotFoundException ex)
			{
				String name = null;
				try // try to show the exe name.
				{
					name = Process.GetCurrentProcess().MainModule.ModuleName;
				}
				catch
				{
				}

				if (name != null)
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyWrongVersion2", name), ex);

				throw new GalreToRuntimeException(SR.GetString("compressionAssemblyWrongVersion"), ex);
			}
			catch (DllNotFoundException ex)
			{
				String name = null;
				try // try to show the exe name.
				{
					name = Process.GetCurrentProcess().MainModule.ModuleName;
				}
				catch
				{
				}

				if (name != null)
					throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing2", name), ex);

				throw new GalreToRuntimeException(SR.GetString("compressionAssemblyMissing"), ex);
			}
			catch (BadImageFormatException ex)
			{
				if (IntPtr.Size == 8)
					throw new GalreToRuntimeException(SR.GetString("compressionAssembly64Needed"), ex);

				throw new GalreToRuntimeException(SR.GetString("compressionAssembly32Needed"), ex);
			}

			ZipException.Check(hr);

			Boolean zip64;
			// In read mode the Zip64 bit comes from the archive itself and replaces whatever the
			// caller passed. The bit is left as given when the native query fails.
			if (IsReadMode(mode) && IsZip64(_handle, out zip64) == 0)
			{
				if (zip64)
					ZipMode |= Mode.Zip64;
				else
					ZipMode &= ~Mode.Zip64;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this zip entry is compressed with ZIP64 support.
		/// </summary>
		/// <value><b>true</b> when this zip instance opens a ZIP64 file, <b>false</b> otherwise.</value>
		public Boolean IsZip64Format
		{
			get
			{
				return ((ZipMode & Mode.Zip64) == Mode.Zip64);
			}
		}

		/// <summary>
		/// Gets the file zip mode.
		/// </summary>
		public Mode ZipMode { get; private set; }

		/// <summary>
		/// Gets the file path.
		/// </summary>
		/// <value>The zip file path.</value>
		public String FilePath { get; private set; }

		/// <summary>
		/// Adds a file entry to this zip.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <returns>A write-only stream.</returns>
		public Stream AddStream(String path)
		{
			return AddStream(path, DateTime.Now);
		}

		/// <summary>
		/// Adds a file entry to this zip.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <param name="lastWriteTime">Last write time of file.</param>
		/// <returns>A write-only stream.</returns>
		public Stream AddStream(String path, DateTime lastWriteTime)
		{
			return AddStream(path, null, 0, DefaultBufferSize, lastWriteTime);
		}

		/// <summary>
		/// Adds a file entry to this zip.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <param name="password">The file password.</param>
		/// <param name="crc">CRC</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		/// <param name="lastWriteTime">Last write time of file.</param>
		/// <returns>A write-only stream.</returns>
		public Stream AddStream(String path, String password, int crc, int bufferSize, DateTime lastWriteTime)
		{
			if (this._handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			Int64 fileTime = lastWriteTime.ToFileTime();
			// The Zip64 flag is carried into every entry operation so that entries match the
			// archive format.
			Int32 flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;

			Byte[] bytes = Encoding.UTF8.GetBytes(path);
			Int32 length = bytes.Length;
			// length is passed by reference because the native call can rewrite it. For writes,
			// only the name length given here is used.
			Int32 hr = ZipOpenFile(_handle, bytes, ref length, flags, password, bufferSize, crc, ref fileTime);

			ZipException.Check(hr);

			return new ZipStream(this);
		}

		/// <summary>
		/// Gets a stream from an existing zip entry.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <returns>A read-only stream to the file.</returns>
		public Stream GetStream(String path)
		{
			return GetStream(path, null);
		}

		/// <summary>
		/// Gets a stream from an existing zip entry.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <param name="password">The file password.</param>
		/// <returns>A read-only stream to the file.</returns>
		public Stream GetStream(String path, String password)
		{
			DateTime lastWriteTime;
			return GetStream(path, password, DefaultBufferSize, out lastWriteTime);
		}

		/// <summary>
		/// Gets a stream from an existing zip entry.
		/// </summary>
		/// <param name="path">The entry path.</param>
		/// <param name="password">The file password.</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		/// <param name="lastWriteTime">Last write time of file.</param>
		/// <returns>A read-only stream to the file.</returns>
		public Stream GetStream(String path, String password, int bufferSize, out DateTime lastWriteTime)
		{
			if (this._handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			Int64 fileTime = 0;
			Byte[] bytes = Encoding.UTF8.GetBytes(path);
			Int32 length = bytes.Length;
			Int32 hr = ZipOpenFile(_handle, bytes, ref length, 0, password, bufferSize, 0, ref fileTime);

			ZipException.Check(hr);
			// The native call fills fileTime in Windows FILETIME format, which FromFileTime
			// converts to local time.
			lastWriteTime = DateTime.FromFileTime(fileTime);

			return new ZipStream(this);
		}

		private static void CheckPath(String path)
		{
			// This rejects names that climb out of the archive root with backslash-style "..".
			// Forward-slash forms are not matched here.
			if (path.IndexOf("..\\") >= 0 || path.IndexOf("\\..") >= 0)
				throw new GalreToRuntimeException(SR.GetString("invalidZipPath", path));
		}

		/// <summary>
		/// Adds a file to this zip.
		/// </summary>
		/// <param name="filePath">The file path. Must exist.</param>
		public void AddFile(String filePath)
		{
			AddFile(filePath, String.Empty);
		}

		/// <summary>
		/// Adds a file to this zip.
		/// </summary>
		/// <param name="filePath">The file path. Must exist.</param>
		/// <param name="path">The path in the zip where to set the file. If set to <b>null</b>, the file name will be used.</param>
		public void AddFile(String filePath, String path)
		{
			AddFile(filePath, path, null);
		}

		/// <summary>
		/// Adds a file to this zip.
		/// </summary>
		/// <param name="filePath">The file path. Must exist.</param>
		/// <param name="path">The path in the zip where to set the file. If set to <b>null</b>, the file name will be used.</param>
		/// <param name="password">The file password.</param>
		public void AddFile(String filePath, String path, String password)
		{
			AddFile(filePath, path, password, DefaultBufferSize);
		}

		/// <summary>
		/// Adds a file to this zip.
		/// </summary>
		/// <param name="filePath">The file path. Must exist.</param>
		/// <param name="path">The path in the zip where to set the file. If set to <b>null</b>, the file name will be used.</param>
		/// <param name="password">The file password.</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		public void AddFile(String filePath, String path, String password, Int32 bufferSize)
		{
			password = ConvertUtilities.Nullify(password, true);

			// A null or empty entry path falls back to the bare file name, which puts the file at
			// the archive root.
			if (String.IsNullOrEmpty(path))
				path = Path.GetFileName(filePath);

			CheckPath(path);

			if (this._handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			if (!IOUtilities.FileExists(filePath))
				throw new FileNotFoundException(null, filePath);

			ZipFileEventArgs e = new ZipFileEventArgs(path, filePath, bufferSize, password);
			ZipFileEventHandler handler = OnAddFile;
			if (handler != null)
				handler(this, e);
			if (e.Skip)
				return;

			// The event handler may have changed the path, file path, buffer size or password, and
			// the values from e are the ones used.
			Int32 flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
			Byte[] bytes = Encoding.UTF8.GetBytes(e.Path + '\0');
			Int32 hr = ZipAddFileW(this._handle, e.FilePath, bytes, flags, e.BufferSize, e.Password);

			ZipException.Check(hr);

			// OnAddedFile receives the original arguments, not any values the OnAddFile handler
			// changed.
			e = new ZipFileEventArgs(path, filePath, bufferSize, password);
			handler = OnAddedFile;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Adds a directory and all items inside to this zip.
		/// </summary>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		public void AddDirectory(String directoryPath)
		{
			this.AddDirectory(directoryPath, String.Empty);
		}

		/// <summary>
		/// Adds a directory and all items inside to this zip.
		/// </summary>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		/// <param name="rootPath">The path in the zip where to set the files. If set to <b>null</b>, the directory name will be used.</param>
		public void AddDirectory(String directoryPath, String rootPath)
		{
			this.AddDirectory(directoryPath, rootPath, true, true);
		}

		/// <summary>
		/// Adds a directory and all items inside to this zip.
		/// </summary>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		/// <param name="rootPath">The path in the zip where to set the files. If set to <b>null</b>, the directory name will be used.</param>
		/// <param name="recursive">Whether to add directories recursively.</param>
		/// <param name="keepPaths">Whether to keep files and directory hierarchy.</param>
		public void AddDirectory(String directoryPath, String rootPath, Boolean recursive, Boolean keepPaths)
		{
			this.AddDirectory(directoryPath, rootPath, recursive, keepPaths, null, DefaultBufferSize);
		}

		/// <summary>
		/// Adds a directory and all items inside to this zip.
		/// </summary>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		/// <param name="rootPath">The path in the zip where to set the files. If set to <b>null</b>, the directory name will be used.</param>
		/// <param name="recursive">Whether to add directories recursively.</param>
		/// <param name="keepPaths">Whether to keep files and directory hierarchy.</param>
		/// <param name="password">The file password.</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		public void AddDirectory(String directoryPath, String rootPath, Boolean recursive, Boolean keepPaths, String password, Int32 bufferSize)
		{
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");

			if (this._handle == IntPtr.Zero)
				throw new ObjectDisposedException(null);

			AddDirectory(this, directoryPath, rootPath, recursive, keepPaths, password, bufferSize);
		}

		/// <summary>
		/// Creates a new zip archive with the content of the directory.
		/// </summary>
		/// <param name="zipFilePath">The zip file path to create.</param>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		public static void Create(String zipFilePath, String directoryPath)
		{
			Create(zipFilePath, directoryPath, String.Empty);
		}

		/// <summary>
		/// Creates a new zip archive with the content of the directory.
		/// </summary>
		/// <param name="zipFilePath">The zip file path to create.</param>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		/// <param name="rootPath">The path in the zip where to set the files. If set to <b>null</b>, the directory name will be used.</param>
		public static void Create(String zipFilePath, String directoryPath, String rootPath)
		{
			if (zipFilePath == null)
				throw new ArgumentNullException("zipFilePath");

			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");

			Create(zipFilePath, directoryPath, rootPath, true, true);
		}

		/// <summary>
		/// Creates a new zip archive with the content of the directory.
		/// </summary>
		/// <param name="directoryPath">The path of the directory to add. Must exist.</param>
		/// <param name="zipFilePath">The zip file path to create.</param>
		/// <param name="rootPath">The path in the zip where to set the files. If set to <b>null</b>, the directory name will be used.</param>
		/// <param name="recursive">Whether to add directories recursively.</param>
		/// <param name="keepPaths">Whether to keep files and directory hierarchy.</param>
		public static void Create(String zipFilePath, String directoryPath, String rootPath, Boolean recursive, Boolean keepPaths)
		{
			if (zipFilePath == null)
				throw new ArgumentNullException("zipFilePath");

			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");

			using (ZipFile zip = new ZipFile(zipFilePath, Mode.Overwrite))
				zip.AddDirectory(directoryPath, rootPath, recursive, keepPaths);
		}

		private static void AddDirectory(ZipFile file, String directoryPath, String path, Boolean recursive, Boolean keepPaths, String password, Int32 bufferSize)
		{
			String[] files = Directory.GetFiles(directoryPath);
			foreach (String fileName in files)
			{
				// Without keepPaths, or with a null root, every file goes to the archive root by
				// bare name. Same-named files from subfolders then collide there.
				if (keepPaths && path != null)
					file.AddFile(fileName, Path.Combine(path, Path.GetFileName(fileName)), password, bufferSize);
				else
					file.AddFile(fileName, Path.GetFileName(fileName), password, bufferSize);
			}

			if (recursive)
			{
				String[] directories = Directory.GetDirectories(directoryPath);
				foreach (String directory in directories)
				{
					if (keepPaths && path != null)
						AddDirectory(file, directory, Path.Combine(path, Path.GetFileName(directory)), true, true, password, bufferSize);
					else
						AddDirectory(file, directory, path, true, keepPaths, password, bufferSize);
				}
			}
		}

		/// <summary>
		/// Gets a file from this zip to a file.
		/// </summary>
		/// <param name="path">The path in this zip of the entry to extract.</param>
		/// <param name="filePath">The file path to create.</param>
		public void GetFile(String path, String filePath)
		{
			GetFile(path, filePath, DefaultBufferSize, null);
		}

		/// <summary>
		/// Gets a file from this zip to a file.
		/// </summary>
		/// <param name="path">The path in this zip of the entry to extract.</param>
		/// <param name="filePath">The file path to create.</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		/// <param name="password">The file password.</param>
		public void GetFile(String path, String filePath, Int32 bufferSize, String password)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			if (filePath == null)
				throw new ArgumentNullException("filePath");

			IOUtilities.PathCreateDirectory(filePath);

			// The name is decoded after the directory has been created, so only the final file
			// name carries the restored characters.
			filePath = DecodeUnicodeName(filePath);

			// The entry name is passed to the native side as null-terminated UTF-8 bytes, so the
			// terminator is appended before encoding.
			Byte[] bytes = Encoding.UTF8.GetBytes(path + '\0');
			Int32 hr = ZipGetFileW(this._handle, bytes, filePath, 0, bufferSize, password);
			ZipException.Check(hr);
		}

		// not proper entry path is something like U+FADF: "أأأد.gsa"
		// we store such characters as U+#uFADF: "#uFADFأأد.gsa"
		// so when we unzip, we can recover the U+FADF.
		private static String DecodeUnicodeName(String name)
		{
			if (String.IsNullOrEmpty(name))
				return name;

			StringBuilder builder = new StringBuilder();
			Boolean decoded = false;

			for (Int32 i = 0; i < name.Length; i++)
			{
				// Five characters must follow '#': the letter 'u' or 'U', then 4 hex digits. For
				// example, "#u0041b" decodes to "Ab". A '#' without valid hex after it is kept
				// literally.
				if (name[i] == '#' && i < name.Length - 5)
				{
					if (name[i + 1] == 'u' || name[i + 1] == 'U')
					{
						UInt16 value;
						if (UInt16.TryParse(name.Substring(i + 2, 4), NumberStyles.HexNumber, null, out value))
						{
							builder.Append((char)value);
							i += 5;
							decoded = true;
							continue;
						}
					}
				}
				builder.Append(name[i]);
			}

			// When nothing was decoded, the original string instance is returned unchanged.
			if (!decoded)
				return name;

			return builder.ToString();
		}

		/// <summary>
		/// Gets all files from this zip to the specified directory.
		/// </summary>
		/// <param name="directoryPath">The directory path to create.</param>
		public void GetFiles(String directoryPath)
		{
			GetFiles(directoryPath, null, DefaultBufferSize, true);
		}

		/// <summary>
		/// Gets all files from this zip to the specified directory.
		/// </summary>
		/// <param name="directoryPath">The directory path to create.</param>
		/// <param name="password">The file password.</param>
		/// <param name="bufferSize">The read/write buffer size.</param>
		/// <param name="keepPaths">Whether to keep files and directory hierarchy.</param>
		public void GetFiles(String directoryPath, String password, Int32 bufferSize, Boolean keepPaths)
		{
			if (directoryPath == null)
				throw new ArgumentNullException("directoryPath");

			Int64 count;
			Int32 hr;

			// ZIP64 archives can hold more entries than fit in Int32, so the 64-bit count is used
			// for them.
			if (IsZip64Format)
				hr = ZipGetFilesCount64(_handle, out count);
			else
			{
				Int32 ct;
				hr = ZipGetFilesCount(_handle, out ct);
				count = ct;
			}

			ZipException.Check(hr);
			String lastDirectory = null;

			for (Int64 i = 0; i < count; i++)
			{
				// Entry 0 is the current one right after opening. Every later index first advances
				// the cursor, so the loop must not reorder these steps.
				if (i != 0)
				{
					hr = ZipGoToNextFile(_handle);
					ZipException.Check(hr);
				}

				Int64 fileTime = 0;
				Int32 flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
				// The archive cursor already sits on the current entry after ZipGoToNextFile.
				// DONT_LOCATE opens that entry instead of searching for a name, and the native
				// call fills the path buffer with its name.
				flags |= ZIP_FLAGS_DONT_LOCATE;
				// The native side writes at most 256 name bytes and then sets length to the actual
				// count. Only that many bytes are decoded.
				Byte[] path = new Byte[256];
				Int32 length = path.Length;
				hr = ZipOpenFile(_handle, path, ref length, flags, password, bufferSize, 0, ref fileTime);
				ZipException.Check(hr);

				Int32 fileFlags;
				ZipGetFileFlags(_handle, out fileFlags);
				// General purpose bit 11 (0x0800) marks a UTF-8 entry name. Without it, the raw
				// name bytes are decoded with the system default code page.
				Boolean isUnicode = (fileFlags & 0x0800) == 0x0800;

				String entryPath = isUnicode ? Encoding.UTF8.GetString(path, 0, length) : Encoding.Default.GetString(path, 0, length);
				// The steps run in this order: the entry name is normalized, joined to the target
				// directory, and has its #uXXXX escapes decoded. Only then is it checked against
				// the directory.
				String fileName = ConvertUtilities.ToFilePath(DecodeUnicodeName(Path.Combine(directoryPath, keepPaths ? NormalizePath(entryPath) : Path.GetFileName(entryPath))));
				// Entry names come from the archive. The resolved target must stay under
				// directoryPath, otherwise the whole extraction stops with invalidZipPath.
				if (!IsInDirectory(directoryPath, fileName))
					throw new GalreToRuntimeException(SR.GetString("invalidZipPath", entryPath));

				ZipFileEventArgs e = new ZipFileEventArgs(entryPath, fileName, bufferSize, password);
				ZipFileEventHandler handler = OnGetFile;
				if (handler != null)
					handler(this, e);
				// Skip set in OnGetFile leaves the entry untouched. No directory is created and no
				// file is written.
				if (e.Skip)
					continue;

				String directory = Path.GetDirectoryName(e.FilePath);
				// Consecutive entries often share a folder. Creating the directory only when it
				// changes avoids repeated calls for each file.
				if (directory != lastDirectory)
				{
					IOUtilities.PathCreateDirectory(e.FilePath);
					lastDirectory = directory;
				}

				// Names ending in "/" are directory entries. Only their folder is created, and
				// nothing is extracted.
				if (!e.FilePath.EndsWith("/"))
				{
					flags = IsZip64Format ? ZIP_FLAGS_ZIP64 : 0;
					// The entry was already opened by ZipOpenFile above, and DONT_OPEN tells the
					// native side to extract it as it stands.
					flags |= ZIP_FLAGS_DONT_OPEN;
					hr = ZipGetFileW(this._handle, e.Path, e.FilePath, flags, e.BufferSize, e.Password);
					ZipException.Check(hr);

					// The extracted file gets the entry's stored time instead of the extraction
					// time.
					File.SetLastWriteTime(e.FilePath, DateTime.FromFileTime(fileTime));

					ZipFileEventArgs e2 = new ZipFileEventArgs(e.Path, e.FilePath, e.BufferSize, e.Password);
					handler = OnGotFile;
					if (handler != null)
						handler(this, e2);

					// Skip set in OnGotFile means the file was already written, so the only way to
					// honour it is to delete the file.
					if (e2.Skip)
						IOUtilities.PathDelete(e2.FilePath);
				}
			}
		}

		private static String NormalizePath(String path)
		{
			if (path == null)
				return null;

			String previous;
			do
			{
				previous = path;
				// Removal repeats until the string stops changing, because one pass can expose a
				// new "../". For example, "..././a" becomes "../a" and then "a". Leading
				// separators are then trimmed so that Path.Combine cannot treat the result as
				// rooted.
				path = path.Replace("..\\", "").Replace("../", "");
			}
			while (path != previous);

			return path.TrimStart('\\', '/');
		}

		private static Boolean IsInDirectory(String directoryPath, String filePath)
		{
			String root = Path.GetFullPath(directoryPath);
			// A trailing separator is added to the root so that a sibling such as "C:\out2" does
			// not pass as a file under "C:\out".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;

			String full = Path.GetFullPath(filePath);
			// This case covers a path that resolves to the root directory itself, which counts as
			// inside.
			if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && !full.EndsWith(Path.AltDirectorySeparatorChar.ToString()) && String.Equals(full + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase))
				return true;

			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		private static Int32 ReadInt32(IntPtr buffer, ref Int64 offset)
		{
			Int32 value = (Int32)Marshal.PtrToStructure(Add(buffer, offset), typeof(Int32));
			// The offset advances by the size of the value just read, so consecutive calls walk
			// the record field by field.
			offset += Marshal.SizeOf(typeof(Int32));
			return value;
		}

		private static Int64 ReadInt64(IntPtr buffer, ref Int64 offset)
		{
			Int64 value = (Int64)Marshal.PtrToStructure(Add(buffer, offset), typeof(Int64));
			offset += Marshal.SizeOf(typeof(Int64));
			return value;
		}

		private static IntPtr Add(IntPtr p, Int64 offset)
		{
			// The pointer arithmetic width follows the process bitness. On 32-bit, ToInt32 keeps
			// the address in range.
			if (IntPtr.Size != 4)
				return new IntPtr(p.ToInt64() + offset);
			return new IntPtr(p.ToInt32() + offset);
		}

		private ZipEntry[] GetEntries64(Boolean sort)
		{
			List<ZipEntry> list = new List<ZipEntry>();

			Int64 size = 0;
			Int32 hr = ZipGetEntries64(_handle, IntPtr.Zero, ref size);

			// The first call passes no buffer, so that it only returns the required size.
			// ERROR_MORE_DATA is the expected answer to that call, and only other failures throw.
			if (hr < 0 && hr != unchecked((Int32)0x800700EA)) // ERROR_MORE_DATA
				ZipException.Check(hr);

			// The buffer is sized by the native count from the probe call. It must be freed in the
			// finally block below, because ZipEntry reads straight out of unmanaged memory.
			IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(size));
			try
			{
				hr = ZipGetEntries64(_handle, buffer, ref size);
				ZipException.Check(hr);

				Int64 offset = 0;
				if (size > 0)
				do
				{
					ZipEntry entry = new ZipEntry(buffer, true, ref offset);
					// Each native record is the fixed numeric header read by ZipEntry, followed by
					// a 256-byte name area. Skipping 256 bytes moves the offset to the next
					// record.
					offset += 256;
					list.Add(entry);
				} while (offset < size);

			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}

			if (sort)
				list.Sort();

			return list.ToArray();
		}

		private ZipEntry[] GetEntries(Boolean sort)
		{
			List<ZipEntry> list = new List<ZipEntry>();

			Int32 size = 0;
			Int32 hr = ZipGetEntries(_handle, IntPtr.Zero, ref size);

			// The first call passes no buffer, so that it only returns the required size.
			// ERROR_MORE_DATA is the expected answer to that call, and only other failures throw.
			if (hr < 0 && hr != unchecked((Int32)0x800700EA)) // ERROR_MORE_DATA
				ZipException.Check(hr);

			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				hr = ZipGetEntries(_handle, buffer, ref size);
				ZipException.Check(hr);

				Int64 offset = 0;
				if (size > 0)
				do
				{
					ZipEntry entry = new ZipEntry(buffer, false, ref offset);
					// Each native record is the fixed numeric header read by ZipEntry, followed by
					// a 256-byte name area. Skipping 256 bytes moves the offset to the next
					// record.
					offset += 256;
					list.Add(entry);
				} while (offset < size);

			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}

			if (sort)
				list.Sort();

			return list.ToArray();
		}

		private ZipEntry[] _entries;

		/// <summary>
		/// Gets the entries.
		/// </summary>
		public ZipEntry[] Entries
		{
			get
			{
				if (_entries != null)
					return _entries;

				// The entry list is read once and cached. Entries added after the first access are
				// not reflected.
				return _entries = IsZip64Format ? GetEntries64(true) : GetEntries(true);
			}
		}

		#region inner classes

		/// <summary>
		/// Represents a <see cref="ZipFile.OnAddFile"/>, <see cref="ZipFile.OnAddedFile"/>, <see cref="ZipFile.OnGetFile"/> or <see cref="ZipFile.OnGotFile"/> event.
		/// </summary>
		public class ZipFileEventArgs : EventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ZipFileEventArgs"/> class.
			/// </summary>
			public ZipFileEventArgs(String path, String filePath, Int32 bufferSize, String password)
			{
				this.Path = path;
				this.FilePath = filePath;
				this.BufferSize = bufferSize;
				this.Password = password;
			}

			/// <summary>
			/// Gets or sets a value specifying whether to skip the file operation.
			/// </summary>
			public Boolean Skip { get; set; }

			/// <summary>
			/// Gets or sets the path.
			/// </summary>
			public String Path { get; set; }

			/// <summary>
			/// Gets or sets the file path.
			/// </summary>
			public String FilePath { get; set; }

			/// <summary>
			/// Gets or sets the buffer size.
			/// </summary>
			public Int32 BufferSize { get; set; }

			/// <summary>
			/// Gets or sets the password.
			/// </summary>
			public String Password { get; set; }
		}

		/// <summary>
		/// Represents a method that handles a <see cref="ZipFile.OnAddFile"/>, <see cref="ZipFile.OnAddedFile"/>, <see cref="ZipFile.OnGetFile"/> or <see cref="ZipFile.OnGotFile"/> event. If <see cref="ZipFile.ZipFileEventArgs.Skip"/> is true, file is not processed (entirely).
		/// </summary>
		public delegate void ZipFileEventHandler(Object sender, ZipFileEventArgs e);

		/// <summary>
		/// Represents an entry in a zip file.
		/// </summary>
		public sealed class ZipEntry : IComparable, IComparable<ZipEntry>
		{
			internal ZipEntry(IntPtr buffer, Boolean z64, ref Int64 offset)
			{
				// The field order must match the native record layout exactly. Every field is read
				// as 4 bytes here, apart from the two sizes, which are 8 bytes in ZIP64 mode. Any
				// change shifts all later fields and the name offset.
				this._version = ReadInt32(buffer, ref offset);
				this._versionNeeded = ReadInt32(buffer, ref offset);

				this.Flags = ReadInt32(buffer, ref offset);
				this.CompressionMethod = ReadInt32(buffer, ref offset);
				this._dosDate = ReadInt32(buffer, ref offset);

				this.Crc = ReadInt32(buffer, ref offset);

				// In ZIP64 archives the sizes are 64-bit, so the record is 8 bytes longer than in
				// the 32-bit layout.
				this.CompressedSize = z64 ? ReadInt64(buffer, ref offset) : ReadInt32(buffer, ref offset);
				this.UncompressedSize = z64 ? ReadInt64(buffer, ref offset) : ReadInt32(buffer, ref offset);
				this._sizeFileName = ReadInt32(buffer, ref offset);    /* file name length                2 bytes */
				this._sizeFileExtra = ReadInt32(buffer, ref offset);   /* extra field length              2 bytes */
				this._sizeFileComment = ReadInt32(buffer, ref offset); /* file comment length             2 bytes */

				this._diskNumStart = ReadInt32(buffer, ref offset);    /* disk number start               2 bytes */
				this._internalFa = ReadInt32(buffer, ref offset);      /* internal file attributes        2 bytes */
				this._externalFa = ReadInt32(buffer, ref offset);      /* external file attributes        4 bytes */

				this._tmSec = ReadInt32(buffer, ref offset);
				this._tmMin = ReadInt32(buffer, ref offset);
				this._tmHour = ReadInt32(buffer, ref offset);
				this._tmDay = ReadInt32(buffer, ref offset);
				this._tmMon = ReadInt32(buffer, ref offset);
				this._tmYear = ReadInt32(buffer, ref offset);

				// General purpose bit 11 (0x0800) marks a UTF-8 entry name. Without it, the name
				// is decoded with the system ANSI code page.
				if ((Flags & 0x0800) == 0x0800)
				{
					Byte[] bytes = new Byte[_sizeFileName];
					Marshal.Copy(Add(buffer, offset), bytes, 0, bytes.Length);
					this.Path = Encoding.UTF8.GetString(bytes);
				}
				else
					this.Path = Marshal.PtrToStringAnsi(Add(buffer, offset), _sizeFileName);
			}

			internal Int32 _version;
			internal Int32 _versionNeeded;
			internal Int32 _dosDate;
			internal Int32 _sizeFileName;
			internal Int32 _sizeFileExtra;
			internal Int32 _sizeFileComment;
			internal Int32 _diskNumStart;
			internal Int32 _internalFa;
			internal Int32 _externalFa;
			internal Int32 _tmSec;
			internal Int32 _tmMin;
			internal Int32 _tmHour;
			internal Int32 _tmDay;
			internal Int32 _tmMon;
			internal Int32 _tmYear;

			/// <summary>
			/// Returns the entry path.
			/// </summary>
			public override String ToString()
			{
				return this.Path;
			}

			/// <summary>
			/// The flags.
			/// </summary>
			public Int32 Flags { get; private set; }

			/// <summary>
			/// The entry crc.
			/// </summary>
			public Int32 Crc { get; private set; }

			/// <summary>
			/// The zip entry path.
			/// </summary>
			public String Path { get; private set; }

			private String _method;

			/// <summary>
			/// The compression method.
			/// </summary>
			public String Method
			{
				get
				{
					if (_method == null)
					{
						// The known values are method 0, stored, and method 8, deflate, from the
						// zip format. All other methods show as Unknown.
						if (CompressionMethod == 0)
							_method = "Stored";
						else if (CompressionMethod == 8)
							_method = "Deflated";
						else
							_method = "Unknown";
					}

					return _method;
				}
			}

			/// <summary>
			/// The compression method.
			/// </summary>
			public Int32 CompressionMethod { get; private set; }

			/// <summary>
			/// The compressed size.
			/// </summary>
			public Int64 CompressedSize { get; private set; }

			/// <summary>
			/// The size.
			/// </summary>
			public Int64 UncompressedSize { get; private set; }

			/// <summary>
			/// The last write time.
			/// </summary>
			public DateTime LastWriteTime
			{
				get
				{
					// The native month is zero-based, so 1 is added. For example, _tmMon 0 with
					// _tmDay 15 becomes January 15. The year is taken as a full year.
					return new DateTime(_tmYear, _tmMon + 1, _tmDay, _tmHour, _tmMin, _tmSec);
				}
			}

			/// <summary>
			/// Compares to another entry.
			/// </summary>
			/// <returns>Number indicating the result.</returns>
			public Int32 CompareTo(ZipEntry other)
			{
				if (other == null)
					throw new ArgumentNullException("other");

				String otherDirectoryName = System.IO.Path.GetDirectoryName(other.Path);
				String directoryName = System.IO.Path.GetDirectoryName(this.Path);

				// Directories are compared only when both paths have one, ignoring case. Otherwise
				// the order falls to the file name, which is compared case-sensitively.
				if ((otherDirectoryName != null) && (directoryName != null))
				{
					Int32 result = String.Compare(directoryName, otherDirectoryName, StringComparison.CurrentCultureIgnoreCase);
					if (result != 0)
						return result;
				}

				String fileName = System.IO.Path.GetFileName(other.Path);
				return System.IO.Path.GetFileName(this.Path).CompareTo(fileName);
			}

			#region IComparable Members

			Int32 IComparable.CompareTo(Object obj)
			{
				return CompareTo(obj as ZipEntry);
			}

			#endregion
		}

		/// <summary>
		/// Zip file opening mode.
		/// </summary>
		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		[Flags]
		public enum Mode
		{
			/// <summary>
			/// Read only.
			/// </summary>
			Read = 0,
			/// <summary>
			/// Overwrite file.
			/// </summary>
			Overwrite = 1,
			/// <summary>
			/// Append to file (must exist).
			/// </summary>
			Append = 2,
			/// <summary>
			/// Zip 64 support.
			/// </summary>
			Zip64 = 0x00000010
		}

		/// <summary>
		/// The values are stored as ints in _nativeRuntimeLoaded, so they must stay aligned with
		/// that field's documented meaning. Zero means nothing is loaded.
		/// </summary>
		private enum NrName
		{
			Unloaded = 0,
			Legacy = 1,
			X86 = 2,
			X64 = 3
		}

		/// <summary>
		/// Represents <see cref="ZipFile"/> exception.
		/// </summary>
		[Serializable]
		public class ZipException : Exception
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ZipException"/> class.
			/// </summary>
			public ZipException() : base("ZipException")
			{
			}

			/// <summary>
			/// Gets the message for the given code.
			/// </summary>
			/// <param name="code">The error code.</param>
			/// <returns>The message.</returns>
			public static String GetMessage(Int32 code)
			{
				String text = null;
				switch (code)
				{
					case 5:
						text = "File was not found.";
						break;

					case 0x101:
						text = "Wrong access mode.";
						break;
				}

				if (text != null)
					text = ": " + text;

				// When the code has no known text, text stays null, and the message is just the
				// code.
				return "ZipException code " + code + text;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ZipException"/> class.
			/// </summary>
			/// <param name="hr">An HRESULT code.</param>
			public ZipException(Int32 hr) : base(GetMessage(hr))
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ZipException"/> class.
			/// </summary>
			/// <param name="message">The message.</param>
			public ZipException(String message) : base(message)
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ZipException"/> class.
			/// </summary>
			/// <param name="message">The message.</param>
			/// <param name="innerException">The inner exception.</param>
			public ZipException(String message, Exception innerException) : base(message, innerException)
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ZipException"/> class.
			/// </summary>
			/// <param name="info"></param>
			/// <param name="context"></param>
			protected ZipException(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}

			/// <summary>
			/// Checks the given hr value. If not zero, throws the appropriate exception.
			/// </summary>
			/// <param name="hr">HRESULT value to check.</param>
			/// <exception cref="ZipException">HRESULT is a custom error.</exception>
			/// <exception cref="Win32Exception">HRESULT is a Win32 error.</exception>
			internal static void Check(Int32 hr)
			{
				// Zero and positive values are success codes. Only negative HRESULTs throw.
				if (hr >= 0)
					return;

				// get error code.
				Int32 value = (Int32)(((UInt32)hr) >> 16);

				// see windows error.h
				if (value == FACILITY)
					throw new ZipException(hr & 0xFFFF);
				else
					throw new Win32Exception(hr);
			}
		}

		#region class ZipStream

		internal class ZipStream : Stream
		{
			private ZipFile _file;

			public ZipStream(ZipFile file)
			{
				this._file = file;
			}

			protected override void Dispose(Boolean disposing)
			{
				if (this._file != null)
				{
					// Closing the stream closes the open entry on the shared archive handle. The
					// archive itself stays open until ZipFile.Dispose.
					ZipFile.ZipCloseFile(this._file._handle);
					this._file = null;
				}

				base.Dispose(disposing);
			}

			#region Stream Members

			public override Boolean CanRead
			{
				// The stream has no mode of its own and follows the mode of the owning archive.
				get { return ZipFile.IsReadMode(this._file.ZipMode); }
			}

			public override Boolean CanSeek
			{
				get { return false; }
			}

			public override Boolean CanWrite
			{
				// A stream is writable exactly when the archive was opened with Overwrite or
				// Append, because the two properties are complementary.
				get { return !CanRead; }
			}

			public override void Flush()
			{
			}

			public override Int64 Length
			{
				get { throw new NotSupportedException(); }
			}

			public override Int64 Position
			{
				get
				{
					throw new NotSupportedException();
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
			{
				if (!CanRead)
					throw new NotSupportedException();

				Int32 read;
				Int32 hr;

				// The native call always writes from the start of the array it is given. For a
				// nonzero offset, the data is read into a temporary array and then copied to the
				// requested position.
				if (offset == 0)
					hr = ZipFile.ZipReadFile(_file._handle, buffer, count, out read);
				else
				{
					Byte[] buf = new Byte[count];
					hr = ZipFile.ZipReadFile(_file._handle, buf, count, out read);

					if (hr >= 0)
					{
						for (Int32 i = 0; i < read; i++)
							buffer[offset + i] = buf[i];
					}
				}

				ZipException.Check(hr);

				return read;
			}

			public override Int64 Seek(Int64 offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(Int64 value)
			{
				throw new NotSupportedException();
			}

			public override void Write(Byte[] buffer, Int32 offset, Int32 count)
			{
				if (!CanWrite)
					throw new NotSupportedException();

				Int32 hr;
				// The native call always reads from the start of the array it is given. For a
				// nonzero offset, the requested slice is first copied into a temporary array.
				if (offset == 0)
					hr = ZipFile.ZipWriteFile(_file._handle, buffer, count);
				else
				{
					Byte[] buf = new Byte[count];
					for (Int32 i = 0; i < count; i++)
						buf[i] = buffer[offset + i];

					hr = ZipFile.ZipWriteFile(_file._handle, buf, count);
				}

				ZipException.Check(hr);
			}

			#endregion
		}

		#endregion

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
			this.Dispose();
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			// After disposal the handle is zero. The public methods check for a zero handle and
			// throw ObjectDisposedException, and a second Dispose does nothing.
			if (_handle != IntPtr.Zero)
				ZipClose(_handle);

			_handle = IntPtr.Zero;
		}

		#endregion
	}
}
