/*
 * Reads an embedded OLE object from a byte array, file or stream and extracts its native content.
 * Load checks a fixed header, then passes the rest of the input to the Windows
 * OleConvertOLESTREAMToIStorageEx function through OleStream. OleStream's callbacks read from the
 * managed stream, and the function writes its output streams into the in-memory Storage, which is
 * made of ComStream wrappers. Load then reads package details or derives an extension from the
 * ProgId. Save later picks one stored stream, a linked file or the tail of the raw input to copy
 * out. Extension lookups from the registry are cached in a static dictionary guarded by a shared
 * lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Resources;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace GalreTo.Runtime.Database.Utilities
{
    /// <summary>
    /// Represents an OLE object.
    /// </summary>
    public sealed class OleObject : IDisposable
    {
        /// <summary>
        /// Expected first UInt16 of the input. ReadHeader and IsOleObject both compare against it,
        /// so Load rejects any input that does not start with it.
        /// </summary>
        private const UInt16 magic = 0x1C15;

        /// <summary>
        /// Windows ole32 conversion that pulls the object's bytes through the Get callback of the
        /// OLESTREAM passed in and writes the resulting streams into the given IStorage. A negative
        /// return is a failing HRESULT, which Load turns into a Win32Exception.
        /// </summary>
        [DllImport("ole32.dll")]
        static extern int OleConvertOLESTREAMToIStorageEx(OleStream oleStream, IStorage storage, out ushort clipFormat, out int width, out int height, out uint size, out STGMEDIUM medium);

        private const string IID_IStorage = "0000000B-0000-0000-C000-000000000046";

        /// <summary>
        /// Managed declaration of the COM IStorage interface. Because it derives from IUnknown,
        /// native calls are dispatched by slot, so the methods must stay in exactly this order;
        /// reordering or removing one would route native calls to the wrong method.
        /// </summary>
        [ComImport]
        [Guid(IID_IStorage)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            IStream CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM grfMode, int reserved1, int reserved2);
            IStream OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, STGM grfMode, int reserved2);
            IStorage CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM grfMode, int reserved1, int reserved2);
            IStorage OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, STGM grfMode, IntPtr snbExclude, int reserved);
            void CopyTo(int ciidExclude, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pIIDExclude, IntPtr snbExclude, IStorage stgDest);
            void MoveElementTo([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage stgDest, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);
            void Commit(int grfCommitFlags);
            void Revert();
            /// <summary>
            /// PreserveSig makes this method return the HRESULT directly instead of throwing on
            /// failure.
            /// </summary>
            [PreserveSig]
            int EnumElements(int reserved1, IntPtr reserved2, int reserved3, [MarshalAs(UnmanagedType.Interface)] out object ppVal);
            void DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
            void RenameElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
            void SetElementTimes([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] FILETIME pctime, [In] FILETIME patime, [In] FILETIME pmtime);
            void SetClass([In] ref Guid clsid);
            void SetStateBits(int grfStateBits, int grfMask);
            void Stat(out STATSTG pStatStg, int grfStatFlag);
        }

        /// <summary>
        /// Cache of ProgId-to-extension lookups filled by GetFileExtension. Keys compare
        /// case-insensitively, only successful lookups are stored, and access goes through the
        /// SyncObject lock.
        /// </summary>
        private static readonly Dictionary<string, string> _extensionsByProgId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Storage mode flags with the Windows STGM values. Storage receives them in CreateStream
        /// and OpenStream but does not act on them.
        /// </summary>
        [Flags]
        private enum STGM
        {
            STGM_DIRECT = 0x00000000,
            STGM_TRANSACTED = 0x00010000,
            STGM_SIMPLE = 0x08000000,

            STGM_READ = 0x00000000,
            STGM_WRITE = 0x00000001,
            STGM_READWRITE = 0x00000002,

            STGM_SHARE_DENY_NONE = 0x00000040,
            STGM_SHARE_DENY_READ = 0x00000030,
            STGM_SHARE_DENY_WRITE = 0x00000020,
            STGM_SHARE_EXCLUSIVE = 0x00000010,

            STGM_PRIORITY = 0x00040000,
            STGM_DELETEONRELEASE = 0x04000000,
            STGM_NOSCRATCH = 0x00100000,

            STGM_CREATE = 0x00001000,
            STGM_CONVERT = 0x00020000,
            STGM_NOSNAPSHOT = 0x00200000,
            STGM_DIRECT_SWMR = 0x00400000,
        }

        /// <summary>
        /// Native OLESTREAM passed to the conversion. With sequential layout, the object is
        /// marshaled as a structure whose first field, VTablePtr, points to an unmanaged table of
        /// Get and Put function pointers. An instance must be disposed after the conversion to
        /// release that memory and the delegate handles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class OleStream : IDisposable
        {
            /// <summary>
            /// Layout copied into unmanaged memory as the OLESTREAM method table. Get must stay
            /// before Put to match the order native code expects.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct OleStreamVTable
            {
                /// <summary>
                /// Signatures of the native callbacks. SizeParamIndex = 2 tells the marshaler that
                /// cb gives the array length, so pv arrives as a buffer of cb bytes.
                /// </summary>
                delegate int GetFn(IntPtr oleStream, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
                byte[] pv, int cb);

                delegate int PutFn(IntPtr oleStream, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
                byte[] pv, int cb);

                IntPtr Get;
                IntPtr Put;

                private readonly OleStream _stream;

                /// <summary>
                /// Builds the table for the given stream. Each delegate is kept alive by a GCHandle
                /// stored in the owner's fields, so the garbage collector cannot reclaim it while
                /// native code still holds its function pointer during the conversion.
                /// </summary>
                public OleStreamVTable(OleStream stream)
                {
                    _stream = stream;
                    Get = IntPtr.Zero;
                    Put = IntPtr.Zero;

                    var getFn = new GetFn(OleStreamGet);
                    var putFn = new PutFn(OleStreamPut);
                    stream._getHandle = GCHandle.Alloc(getFn);
                    stream._putHandle = GCHandle.Alloc(putFn);
                    Get = Marshal.GetFunctionPointerForDelegate(getFn);
                    Put = Marshal.GetFunctionPointerForDelegate(putFn);
                }

                /// <summary>
                /// Get callback: reads up to cb bytes from the managed stream and returns the count
                /// actually read, which may be less than cb near the end. When a chunk starts with
                /// the four bytes tested below, the stream position before that read is kept in
                /// _olePosition. Load later copies it into _docFilePosition for Save's last
                /// fallback.
                /// </summary>
                private int OleStreamGet(IntPtr oleStream, byte[] pb, int cb)
                {
                    var position = _stream._stream.Position;
                    var count = _stream._stream.Read(pb, 0, cb);

                    if (count >= 4 && pb[0] == 0xD0 && pb[1] == 0xCF && pb[2] == 0x11 && pb[3] == 0xE0)
                        _stream._olePosition = position;

                    return count;
                }

                private int OleStreamPut(IntPtr oleStream, byte[] pb, int cb)
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Must remain the first field, since native code reads the table pointer from the
            /// start of the marshaled structure.
            /// </summary>
            private IntPtr VTablePtr;
            /// <summary>
            /// A value of -1 means no chunk read began with the tested signature; Save treats a
            /// negative value as no raw data to copy.
            /// </summary>
            internal long _olePosition = -1;

            internal readonly Stream _stream;
            private GCHandle _getHandle;
            private GCHandle _putHandle;

            /// <summary>
            /// Allocates unmanaged memory sized for the table and copies a newly built table into
            /// it. This memory is released only by Dispose.
            /// </summary>
            public OleStream(Stream stream)
            {
                _stream = stream;

                VTablePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OleStreamVTable)));
                Marshal.StructureToPtr(new OleStreamVTable(this), VTablePtr, false);
            }

            /// <summary>
            /// Frees the unmanaged table and both delegate handles. Load calls this right after the
            /// conversion returns or throws.
            /// </summary>
            public void Dispose()
            {
                if (VTablePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(VTablePtr);
                    VTablePtr = IntPtr.Zero;
                }

                if (_getHandle.IsAllocated)
                    _getHandle.Free();

                if (_putHandle.IsAllocated)
                    _putHandle.Free();
            }
        }

        /// <summary>
        /// In-memory IStorage that receives the converted object's streams, looked up by name
        /// ignoring case. CreateStream and OpenStream are backed by memory, element management
        /// members throw NotImplementedException, and SetClass, SetStateBits and Stat accept the
        /// call without storing anything.
        /// </summary>
        private class Storage : IStorage, IDisposable
        {
            internal List<ComStream> _streams;

            public Storage()
            {
                _streams = new List<ComStream>();
            }

            /// <summary>
            /// Stream whose name is a leading \x0001 character followed by Ole10Native. Load reads
            /// package details from it, and Save prefers it over every other stream.
            /// </summary>
            public ComStream Ole10NativeStream
            {
                get
                {
                    return GetStream("\x0001Ole10Native");
                }
            }

            public ComStream ContentsStream
            {
                get
                {
                    return GetStream("CONTENTS");
                }
            }

            public ComStream PackageStream
            {
                get
                {
                    return GetStream("Package");
                }
            }

            /// <summary>
            /// Returns the first stream whose name matches ignoring case, or null when the name is
            /// null or nothing matches.
            /// </summary>
            public ComStream GetStream(string name)
            {
                if (name == null)
                    return null;

                return _streams.Find(stream => string.Compare(stream.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
            }

            /// <summary>
            /// Rewinds every stream to offset 0. The conversion leaves each memory stream
            /// positioned after its last write, so Load and Save call this first; otherwise their
            /// reads would return nothing.
            /// </summary>
            public void Reset()
            {
                if (_streams == null)
                    return;

                foreach (var stream in _streams)
                {
                    stream.Seek(0, 0, IntPtr.Zero);
                }
            }

            /// <summary>
            /// CreateStream and OpenStream behave the same way. An existing stream of that name is
            /// returned as is; otherwise a new empty memory-backed stream is added. Asking for a
            /// name twice never truncates or duplicates the stream.
            /// </summary>
            public IStream CreateStream(string pwcsName, STGM grfMode, int reserved1, int reserved2)
            {
                var stream = GetStream(pwcsName);

                if (stream == null)
                {
                    stream = new ComStream(pwcsName, new MemoryStream());
                    _streams.Add(stream);
                }

                return stream;
            }

            public IStream OpenStream(string pwcsName, IntPtr reserved1, STGM grfMode, int reserved2)
            {
                var stream = GetStream(pwcsName);

                if (stream == null)
                {
                    stream = new ComStream(pwcsName, new MemoryStream());
                    _streams.Add(stream);
                }

                return stream;
            }

            public IStorage CreateStorage(string pwcsName, STGM grfMode, int reserved1, int reserved2)
            {
                throw new NotImplementedException();
            }

            public IStorage OpenStorage(string pwcsName, IntPtr pstgPriority, STGM grfMode, IntPtr snbExclude, int reserved)
            {
                throw new NotImplementedException();
            }

            public void CopyTo(int ciidExclude, Guid[] pIIDExclude, IntPtr snbExclude, IStorage stgDest)
            {
                throw new NotImplementedException();
            }

            public void MoveElementTo(string pwcsName, IStorage stgDest, string pwcsNewName, int grfFlags)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Flushes the underlying stream of each stored stream.
            /// </summary>
            public void Commit(int grfCommitFlags)
            {
                foreach (var stream in _streams)
                {
                    stream.Commit(grfCommitFlags);
                }
            }

            public void Revert()
            {
                foreach (var stream in _streams)
                {
                    stream.Revert();
                }
            }

            public int EnumElements(int reserved1, IntPtr reserved2, int reserved3, out object ppVal)
            {
                throw new NotImplementedException();
            }

            public void DestroyElement(string pwcsName)
            {
                throw new NotImplementedException();
            }

            public void RenameElement(string pwcsOldName, string pwcsNewName)
            {
                throw new NotImplementedException();
            }

            public void SetElementTimes(string pwcsName, FILETIME pctime, FILETIME patime, FILETIME pmtime)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Accepts the call and discards the class id. SetStateBits does the same, and Stat
            /// returns an empty STATSTG.
            /// </summary>
            public void SetClass(ref Guid clsid)
            {
            }

            public void SetStateBits(int grfStateBits, int grfMask)
            {
            }

            public void Stat(out STATSTG pstatstg, int grfStatFlag)
            {
                pstatstg = new STATSTG();
            }

            /// <summary>
            /// Disposes every stream and drops the list, after which Reset returns early.
            /// OleObject.Dispose also clears its own reference, so Save and GetStream then see no
            /// storage.
            /// </summary>
            public void Dispose()
            {
                if (_streams != null)
                {
                    foreach (var stream in _streams)
                    {
                        stream.Dispose();
                    }

                    _streams = null;
                }
            }
        }

        /// <summary>
        /// COM IStream view over a managed Stream, used for every stream in Storage. Reads, writes,
        /// seeks and size changes go straight to BaseStream.
        /// </summary>
        private class ComStream : IStream, IDisposable
        {
            public ComStream(string name, Stream stream)
            {
                Name = name;
                BaseStream = stream;
            }

            public Stream BaseStream { get; private set; }

            public string Name { get; private set; }

            public void Clone(out IStream ppstm)
            {
                throw new NotImplementedException();
            }

            public void Commit(int grfCommitFlags)
            {
                BaseStream.Flush();
            }

            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
            {
                throw new NotImplementedException();
            }

            public void LockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Reads up to cb bytes into pv starting at index 0 and reports the actual count
            /// through pcbRead when the caller supplied a pointer. A short count at the end of the
            /// stream is not an error.
            /// </summary>
            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                var read = BaseStream.Read(pv, 0, cb);

                if (pcbRead != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcbRead, read);
                }
            }

            public void Revert()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Maps the COM origin values 0, 1 and 2 to Begin, Current and End; any other origin
            /// throws. The new absolute position is written to plibNewPosition when it is not null.
            /// Example: Seek(10, 1, ptr) from position 4 moves to 14 and writes 14.
            /// </summary>
            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                SeekOrigin origin;
                switch (dwOrigin)
                {
                    case 0:
                        origin = SeekOrigin.Begin;
                        break;

                    case 1:
                        origin = SeekOrigin.Current;
                        break;

                    case 2:
                        origin = SeekOrigin.End;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("dwOrigin");
                }

                var position = BaseStream.Seek(dlibMove, origin);

                if (plibNewPosition != IntPtr.Zero)
                {
                    Marshal.WriteInt64(plibNewPosition, position);
                }
            }

            public void SetSize(long libNewSize)
            {
                BaseStream.SetLength(libNewSize);
            }

            /// <summary>
            /// Reports only the type, size and access mode. grfMode is 2 for a stream that can read
            /// and write, 0 for a read-only stream and 1 for a stream that cannot read. The name
            /// and times are left at their defaults.
            /// </summary>
            public void Stat(out STATSTG pstatstg, int grfStatFlag)
            {
                pstatstg = default(STATSTG);
                pstatstg.type = 2; // STGTY_STREAM
                pstatstg.cbSize = BaseStream.Length;

                pstatstg.grfMode = 0;
                if (BaseStream.CanRead && BaseStream.CanWrite)
                {
                    pstatstg.grfMode |= 0x00000002;
                }
                else
                {
                    if (BaseStream.CanRead)
                    {
                    }
                    else
                    {
                        pstatstg.grfMode |= 0x00000001;
                    }
                }
            }

            public void UnlockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Writes all cb bytes from pv and reports cb as the count written, because
            /// Stream.Write either writes everything or throws.
            /// </summary>
            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                BaseStream.Write(pv, 0, cb);

                if (pcbWritten != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcbWritten, cb);
                }
            }

            /// <summary>
            /// Disposes the wrapped stream; in Storage these are the memory streams created by
            /// CreateStream or OpenStream.
            /// </summary>
            public void Dispose()
            {
                BaseStream.Dispose();
            }
        }

        /// <summary>
        /// Input the object was loaded from. Save may read it again from _docFilePosition.
        /// </summary>
        private Stream _stream;
        private Storage _storage;
        /// <summary>
        /// True when a constructor created _stream itself, so Dispose closes it; a stream supplied
        /// by the caller is left open.
        /// </summary>
        private readonly bool _streamOwned;
        private string _contentType;
        private string _extension;
        /// <summary>
        /// Position in the native stream where Save starts copying package contents, recorded after
        /// the embedded file path. A value of 0 means none was recorded.
        /// </summary>
        private long _ole10NativeDataOffset;
        /// <summary>
        /// Input position recorded by the Get callback, or -1 when none was recorded. Save copies
        /// the raw input from here as a last resort.
        /// </summary>
        private long _docFilePosition;

        /// <summary>
        /// Creates the shared lock object on first use. If two threads race, CompareExchange stores
        /// only the first object and both return that stored object, so every caller locks the same
        /// instance.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                if (_syncObject is null)
                {
                    var syncObject = new object();
                    Interlocked.CompareExchange(ref _syncObject, syncObject, null);
                }

                return _syncObject;
            }
        }

        private static object _syncObject = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="OleObject"/> class from the specified byte array.
        /// </summary>
        /// <param name="bytes">The OLE object.</param>
        public OleObject(byte[] bytes)
            : this(bytes, 0, bytes != null ? bytes.Length : 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OleObject"/> class from the specified byte array.
        /// </summary>
        /// <param name="bytes">The OLE object.</param>
        /// <param name="index">First byte of the OLE object.</param>
        /// <param name="count">Number of bytes of the OLE object.</param>
        public OleObject(byte[] bytes, int index, int count)
            : this(bytes is null ? new MemoryStream() : new MemoryStream(bytes, index, count))
        {
            // Set after the chained constructor returns, which means after Load has succeeded. A
            // null array gives an empty memory stream, so Load throws while reading the header.
            _streamOwned = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OleObject"/> class from the specified file.
        /// </summary>
        /// <param name="filePath">Path of the OLE object file.</param>
        public OleObject(string filePath)
            : this(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // The file is opened read-only while still allowing other readers and writers. As with
            // the byte constructors, ownership is marked only after Load has run.
            _streamOwned = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OleObject"/> class from the specified stream.
        /// </summary>
        /// <param name="stream">Input stream containing an OLE object.</param>
        public OleObject(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            _stream = stream;

            // Parsing happens here and starts at the stream's current position, not at its
            // beginning. Header or conversion failures are thrown from this constructor.
            Load();
        }

        /// <summary>
        /// Determines if the given byte array is an OLE object.
        /// </summary>
        /// <param name="bytes">The OLE object.</param>
        /// <returns></returns>
        public static bool IsOleObject(byte[] bytes)
        {
            // A null array reaches the overload below, which throws ArgumentNullException.
            return IsOleObject(bytes, 0, bytes != null ? bytes.Length : 0);
        }

        /// <summary>
        /// Determines if the given byte array is an OLE object.
        /// </summary>
        /// <param name="bytes">The OLE object.</param>
        /// <param name="index">First byte of the OLE object.</param>
        /// <param name="count">Number of bytes of the OLE object.</param>
        /// <returns></returns>
        public static bool IsOleObject(byte[] bytes, int index, int count)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            // Wraps only the given range, so the magic is read starting at index.
            using (var stream = new MemoryStream(bytes, index, count))
            {
                return IsOleObject(stream);
            }
        }

        /// <summary>
        /// Determines if the given stream is an OLE object.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        public static bool IsOleObject(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Reads two bytes at the current position and then restores that position. The stream
            // must therefore be seekable and hold at least two bytes; a shorter stream makes
            // ReadUInt16 throw EndOfStreamException. The reader is not disposed, which leaves the
            // stream open.
            var pos = stream.Position;
            var reader = new BinaryReader(stream);
            var magic = reader.ReadUInt16();
            stream.Position = pos;

            return magic == OleObject.magic;
        }

        /// <summary>
        /// Gets a value that indicates whether the object is a package link.
        /// </summary>
        public bool IsPackageLink
        {
            // Set by Load only for Package objects whose flags have neither of the two low bits
            // set.
            get;
            private set;
        }

        /// <summary>
        /// Gets the OLE object programmatic identifier.
        /// </summary>
        public string ProgId
        {
            // Class name read from the header; it selects the extension rules in Load.
            get;
            private set;
        }

        /// <summary>
        /// Gets the OLE object name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the OLE object path.
        /// </summary>
        public string FilePath
        {
            // Path embedded in a Package object; null for other objects.
            get;
            private set;
        }

        /// <summary>
        /// Gets the display name of the OLE object.
        /// </summary>
        public string DisplayName
        {
            // Read from the package data, or built by Load from Name and Extension or from the
            // file name of FilePath.
            get;
            private set;
        }

        /// <summary>
        /// Gets the native object file extension (BMP, DOC, XLS etc...).
        /// </summary>
        public string Extension
        {
            get
            {
                // May be null when no known ProgId prefix, package path or registry entry gave an
                // extension.
                return _extension;
            }
        }

        /// <summary>
        /// Gets the native object content type (application/msworld etc...).
        /// </summary>
        public string ContentType
        {
            get
            {
                // Set only for Paint.Picture objects, or when the registry maps the package path
                // or the derived extension; otherwise null.
                return _contentType;
            }
        }

        /// <summary>
        /// Converts the object to an array of byte.
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            // Uses Save(Stream). When Save finds nothing to copy it writes nothing, and the result
            // is an empty array. A disposed object throws InvalidOperationException.
            using (var stream = new MemoryStream())
            {
                Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Saves the native object to a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public long Save(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // FileMode.Create truncates an existing file, and the file is created even if Save
            // then writes nothing or throws.
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                return Save(stream);
            }
        }

        /// <summary>
        /// Saves the native object to a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>The number of bytes written.</returns>
        public long Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Storage is null only after Dispose, since every constructor either loads it or
            // throws.
            if (_storage == null)
            {
                throw new InvalidOperationException();
            }

            // Rewinds every stored stream so each copy below starts at offset 0, which also makes
            // repeated Save calls produce the same output.
            _storage.Reset();

            // Sources are tried in a fixed order: the Ole10Native stream, then CONTENTS, then
            // Package, then the raw input from _docFilePosition. The first one present is used.
            if (_storage.Ole10NativeStream != null)
            {
                // A link whose file does not exist falls through to the later sources instead of
                // the native stream.
                if (IsPackageLink && !string.IsNullOrEmpty(FilePath))
                {
                    if (File.Exists(FilePath))
                    {
                        using (var input = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            return BinaryServicesConfiguration.Copy(input, stream, 65536);
                        }
                    }
                }
                else
                {
                    // Skips the 4-byte size prefix of the native stream.
                    var size = new byte[4];
                    _storage.Ole10NativeStream.Read(size, 4, IntPtr.Zero);

                    // The seek is relative to the position after the prefix, so copying starts at
                    // 4 + _ole10NativeDataOffset; for a recorded offset of 60 it starts at byte
                    // 64. With no offset recorded, the copy starts right after the prefix.
                    if (_ole10NativeDataOffset > 0)
                    {
                        _storage.Ole10NativeStream.Seek(_ole10NativeDataOffset, (int)SeekOrigin.Current, IntPtr.Zero);
                    }

                    return BinaryServicesConfiguration.Copy(_storage.Ole10NativeStream.BaseStream, stream, 65536);
                }
            }

            if (_storage.ContentsStream != null)
            {
                return BinaryServicesConfiguration.Copy(_storage.ContentsStream.BaseStream, stream, 65536);
            }

            if (_storage.PackageStream != null)
            {
                return BinaryServicesConfiguration.Copy(_storage.PackageStream.BaseStream, stream, 65536);
            }

            // _docFilePosition is -1 when the Get callback never saw the signature. In that case
            // nothing is written and -1 is returned.
            if (_docFilePosition >= 0)
            {
                _stream.Position = _docFilePosition;
                return BinaryServicesConfiguration.Copy(_stream, stream, 65536);
            }

            return -1;
        }

        /// <summary>
        /// Gets the stream identified by the specified name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Stream GetStream(string name)
        {
            // Returns the live underlying stream, which is shared with Save and disposed with this
            // object. Its position is wherever the last reader left it, so callers need to set
            // Position before reading.
            if (_storage == null)
                return null;

            var stream = _storage.GetStream(name);

            if (stream == null)
                return null;

            return stream.BaseStream;
        }

        /// <summary>
        /// Enumerates streams.
        /// </summary>
        public IEnumerable<KeyValuePair<string, Stream>> Streams
        {
            // Iterator body: _storage is checked when enumeration starts, not when the property is
            // read. Yields each stored stream in the order the conversion created them.
            get
            {
                if (_storage != null)
                {
                    foreach (var stream in _storage._streams)
                    {
                        yield return new KeyValuePair<string, Stream>(stream.Name, stream.BaseStream);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the registry file extension for the specified ProgId.
        /// </summary>
        /// <param name="progid"></param>
        /// <returns></returns>
        public static string GetFileExtension(string progid)
        {
            // Lookups are serialized on SyncObject, so the cache dictionary is never used by two
            // threads at once.
            if (progid == null)
                return null;

            lock (SyncObject)
            {
                string extension;
                if (_extensionsByProgId.TryGetValue(progid, out extension))
                    return extension;

                // Reads the default value of HKEY_CLASSES_ROOT\<progid>\CLSID as a class id, then
                // the default value of that class's DefaultExtension key. A missing key, an empty
                // class id or a value not starting with a dot returns null without caching, so
                // such lookups query the registry again next time.
                using (var key = Registry.ClassesRoot.OpenSubKey(progid + "\\CLSID", false))
                {
                    if (key == null)
                        return null;

                    var clsid = ConvertUtilities.ChangeType<Guid>(key.GetValue(null));
                    if (clsid == Guid.Empty)
                        return null;

                    using (var key2 = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid.ToString("B") + "\\DefaultExtension", false))
                    {
                        if (key2 == null)
                            return null;

                        extension = ConvertUtilities.ChangeType<string>(key2.GetValue(null));
                        if (extension == null)
                            return null;

                        if (!extension.StartsWith("."))
                            return null;

                        // Keeps only the text before the first comma; a value of ".doc, Document"
                        // gives ".doc".
                        var index = extension.IndexOf(',');
                        if (index >= 0)
                        {
                            extension = extension.Substring(0, index);
                        }

                        _extensionsByProgId[progid] = extension;
                        return extension;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the header, runs the conversion into a new Storage, then fills ProgId, Name,
        /// extension, content type and display name. The order matters: the position recorded by
        /// the Get callback is read only after the conversion, and the Package branch rewinds the
        /// converted streams before reading them.
        /// </summary>
        private void Load()
        {
            BinaryReader reader;
            string name;
            string cls;

            reader = new BinaryReader(_stream);
            // ReadHeader consumes the header, leaving the stream at the data the conversion reads
            // next. On a bad magic, the error message includes the position reached.
            if (!ReadHeader(reader, out name, out cls))
                throw new GalreToRuntimeDatabaseException(SR.GetString("invalidAccessOleObjectFormat", reader.BaseStream.Position));

            ProgId = cls;
            Name = name;

            STGMEDIUM medium;
            ushort clipFormat;
            int width;
            int height;
            uint storageSize;

            // The conversion reads from this same stream through the OleStream callbacks and
            // writes its output streams into _storage.
            var oleStream = new OleStream(_stream);
            _storage = new Storage();

            int hr;
            try
            {
                hr = OleConvertOLESTREAMToIStorageEx(oleStream, _storage, out clipFormat, out width, out height, out storageSize, out medium);
            }
            finally
            {
                oleStream.Dispose();
            }

            // A negative HRESULT means the conversion failed; it becomes a Win32Exception thrown
            // from the constructor.
            if (hr < 0)
            {
                throw new Win32Exception(hr);
            }

            // Reading the field after Dispose is fine, because Dispose only releases native
            // resources and leaves the field intact.
            _docFilePosition = oleStream._olePosition;

            // Package objects carry a display name and an embedded file path inside the native
            // stream. They are read below in this order: a 4-byte size, a UInt16, a
            // null-terminated display name, a second null-terminated string that is skipped, then
            // UInt16 type and UInt16 flags.
            if (string.Compare(ProgId, "Package", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _storage.Reset();

                // OLE Object Package!

                if (_storage.Ole10NativeStream != null)
                {
                    var size = new byte[4];
                    _storage.Ole10NativeStream.Read(size, 4, IntPtr.Zero);

                    reader = new BinaryReader(_storage.Ole10NativeStream.BaseStream);

                    var packageSize = reader.ReadUInt16();

                    DisplayName = null;
                    byte b;
                    // Builds the name one byte at a time until a zero byte, decoding each byte on
                    // its own with the system default code page. Appending to the initial null
                    // starts a new string.
                    do
                    {
                        b = reader.ReadByte();
                        if (b != 0)
                        {
                            DisplayName += Encoding.Default.GetChars(new byte[] { b })[0];
                        }
                    }
                    while (b != 0);

                    // Skips the next null-terminated string.
                    do
                    {
                    }
                    while (reader.ReadByte() != 0);

                    var type = reader.ReadUInt16();
                    var flags = reader.ReadUInt16();

                    // When either of the two low flag bits is set, an Int32 and a null-terminated
                    // file path follow, and the path gives the extension and content type.
                    // Otherwise the object is marked as a link.
                    if ((flags & 0x3) != 0)
                    {
                        var value = reader.ReadInt32();

                        FilePath = null;

                        do
                        {
                            b = reader.ReadByte();
                            if (b != 0)
                            {
                                FilePath += Encoding.Default.GetChars(new byte[] { b })[0];
                            }
                        }
                        while (b != 0);

                        if (!string.IsNullOrEmpty(FilePath))
                        {
                            _extension = Path.GetExtension(FilePath);
                            _contentType = GalreTo.Runtime.Utilities.ContentType.GetRegistryContentType(FilePath);
                        }

                        // Records the position just after the path for Save's offset seek.
                        _ole10NativeDataOffset = _storage.Ole10NativeStream.BaseStream.Position;
                    }
                    else
                    {
                        IsPackageLink = true;
                    }
                }
            }
            else if (StartWithProgid("Paint.Picture"))
            {
                // Fixed mappings for a few ProgId families, matched by StartWithProgid. Only
                // Paint.Picture also gets a content type.
                _contentType = "image/bmp";
                _extension = ".bmp";
            }
            else if (StartWithProgid("WordPad.Document"))
            {
                _extension = ".rtf";
            }
            else if (StartWithProgid("MSGraph.Chart"))
            {
                _extension = ".gra";
            }
            else if (StartWithProgid("SoundRec"))
            {
                _extension = ".wav";
            }
            else
            {
                // Any other ProgId goes through the registry lookup, and a content type is derived
                // only when an extension was found.
                _extension = GetFileExtension(ProgId);
                if (_extension != null)
                {
                    _contentType = GalreTo.Runtime.Utilities.ContentType.GetRegistryContentType(_extension);
                }
            }

            // Fallback display name: a non-package object named "Picture" with extension ".bmp"
            // gets "Picture.bmp", and a null extension leaves just the name.
            if (string.IsNullOrEmpty(DisplayName))
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    DisplayName = Name + Extension;
                }
                else
                {
                    DisplayName = Path.GetFileName(FilePath);
                }
            }
        }

        /// <summary>
        /// True when ProgId equals the given prefix or continues it after a dot, ignoring case. For
        /// example, "Paint.Picture" matches "Paint.Picture" and "paint.picture.1" but not
        /// "Paint.PictureX".
        /// </summary>
        private bool StartWithProgid(string progid)
        {
            if (ProgId == null)
                return false;

            if (string.Compare(ProgId, progid, StringComparison.OrdinalIgnoreCase) == 0)
                return true;

            return ProgId.StartsWith(progid + ".", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the fixed header: magic, a UInt16, a UInt32, two lengths and four ignored UInt16
        /// values, 20 bytes in all. Then it reads the name and the class as strings of length minus
        /// one bytes, each followed by a terminator byte that is skipped. For a name length of 8,
        /// seven bytes are decoded and one is skipped. A length of 0 passes -1 to ReadBytes, which
        /// throws. Only a magic mismatch returns false; truncated input throws.
        /// </summary>
        private static bool ReadHeader(BinaryReader reader, out string name, out string cls)
        {
            name = null;
            cls = null;

            var magic = reader.ReadUInt16();
            if (magic != OleObject.magic)
                return false;

            var version = reader.ReadUInt16();
            var deadZone = reader.ReadUInt32();

            var nameLen = reader.ReadUInt16();
            var classLen = reader.ReadUInt16();
            var custom0 = reader.ReadUInt16();
            var custom1 = reader.ReadUInt16();
            var custom2 = reader.ReadUInt16();
            var custom4 = reader.ReadUInt16();

            byte[] mac;
            mac = reader.ReadBytes(nameLen - 1);
            name = Encoding.Default.GetString(mac);

            reader.ReadByte();

            mac = reader.ReadBytes(classLen - 1);
            cls = Encoding.Default.GetString(mac);

            reader.ReadByte();
            return true;
        }
        /// <summary>
        /// Explicit implementation, so callers dispose through IDisposable or a using statement.
        /// Closes the input only when this object created it, ignores exceptions from either
        /// disposal and nulls both fields. Afterwards Save throws and GetStream returns null.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_streamOwned)
            {
                if (_stream != null)
                {
                    try
                    {
                        _stream.Dispose();
                    }
                    catch { }
                    _stream = null;
                }
            }

            if (_storage != null)
            {
                try
                {
                    _storage.Dispose();
                }
                catch { }
                _storage = null;
            }
        }
    }
}
