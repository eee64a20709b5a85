/*
 * Reads and writes Microsoft cabinet files in managed code, with a helper that tells zip from
 * cabinet files by their first bytes. In Create mode, AddFile, AddStream and AddDirectory read
 * each input fully into memory as a pending file. Dispose then calls Write, which joins all
 * pending data into one folder, cuts it into 32 KB blocks each deflated on its own behind a "CK"
 * signature, and writes header, folder record, file entries and data blocks. In Open mode,
 * GetEntries and ExtractEntries load the whole file and parse it with ReadDirectory.
 * ExtractEntries asks EntryExtracting handlers for output streams, decompresses each needed folder
 * once with ReadFolder and copies each entry's slice out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GalreTo.Runtime.Compression
{
    /// <summary>Defines how a cabinet file is opened.</summary>
    public enum CabFileMode
    {
        /// <summary>An existing cabinet is read.</summary>
        Open,
        /// <summary>A new cabinet is written; it is saved when the object is disposed.</summary>
        Create,
    }

    /// <summary>Defines the compressed file formats.</summary>
    public enum CompressionFileFormat
    {
        /// <summary>
        /// Members take implicit values from zero: None is 0, Zip is 1 and Cabinet is 2.
        /// </summary>
        None,
        Zip,
        Cabinet,
        /// <summary>
        /// An alias with the same value as Cabinet, so the two compare equal and parse to the same
        /// member.
        /// </summary>
        Cab = Cabinet,
    }

    /// <summary>
    /// Provides compression helpers.
    /// </summary>
    public static class CompressionUtilities
    {
        /// <summary>
        /// Gets the format of a file from its first bytes ("PK" for zip, "MSCF" for cabinet). A missing or unreadable file gives
        /// <see cref="CompressionFileFormat.None"/>, or throws when <paramref name="throwOnError"/> is set.
        /// </summary>
        public static CompressionFileFormat SniffFileFormat(string filePath, bool throwOnError)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Four bytes are enough for both signatures: zip needs only two, cabinet needs four.
            byte[] header = new byte[4];
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    // A file shorter than four bytes gives None, even if it starts with "PK".
                    if (stream.Read(header, 0, 4) < 4)
                        return CompressionFileFormat.None;
                }
            }
            catch (IOException)
            {
                // A missing file raises FileNotFoundException, which is an IOException, so it is
                // reported as None unless the caller asks for the exception.
                if (throwOnError)
                    throw;

                return CompressionFileFormat.None;
            }

            if (header[0] == 'P' && header[1] == 'K')
                return CompressionFileFormat.Zip;

            if (header[0] == 'M' && header[1] == 'S' && header[2] == 'C' && header[3] == 'F')
                return CompressionFileFormat.Cabinet;

            return CompressionFileFormat.None;
        }
    }

    /// <summary>
    /// Represents an entry of a cabinet file being extracted.
    /// </summary>
    public sealed class CabEntry
    {
        /// <summary>
        /// Index into the folder lists that ReadDirectory fills; ExtractEntries uses it to pick and
        /// cache the decompressed folder.
        /// </summary>
        internal int Folder;
        /// <summary>
        /// Byte offset of the entry inside its folder's uncompressed data, not inside the cabinet
        /// file.
        /// </summary>
        internal long Offset;

        /// <summary>Gets the entry name (a relative path).</summary>
        public string Name { get; internal set; }

        /// <summary>Gets the uncompressed size.</summary>
        public long Size { get; internal set; }

        /// <summary>Gets the last write time.</summary>
        public DateTime LastWriteTime { get; internal set; }

        /// <summary>Gets the file attributes.</summary>
        public FileAttributes Attributes { get; internal set; }

        /// <summary>Gets or sets the stream the entry is extracted to; when left null the entry is skipped.</summary>
        public Stream OutputStream { get; set; }
    }

    /// <summary>
    /// Provides data for the cabinet extraction events.
    /// </summary>
    public class CabEntryExtractEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="CabEntryExtractEventArgs"/> class.</summary>
        public CabEntryExtractEventArgs(CabEntry entry)
        {
            Entry = entry;
        }

        /// <summary>Gets the entry.</summary>
        public CabEntry Entry { get; private set; }
    }

    /// <summary>
    /// Reads and writes Microsoft cabinet files (one folder, MSZIP compression: each 32 KB block is compressed on its own).
    /// </summary>
    public sealed class CabFile : IDisposable
    {
        /// <summary>
        /// The MSZIP block size; 32768 still fits the 16-bit uncompressed-size field of a data
        /// block.
        /// </summary>
        private const int BlockSize = 32768;
        /// <summary>
        /// In the folder's compression type field, 0 means stored and 1 means MSZIP; ReadFolder
        /// accepts only these two.
        /// </summary>
        private const ushort CompressionMsZip = 1;
        /// <summary>
        /// File attribute bit marking a name as UTF-8; Write always sets it, and ReadDirectory uses
        /// it to pick the name decoding.
        /// </summary>
        private const ushort AttributeNameIsUtf = 0x80;

        /// <summary>The error codes of cabinet creation.</summary>
        public enum FCIERROR
        {
            /// <summary>
            /// Values start at 0 and count up by one in this order; AddFile, ReadFolder and Write
            /// pass them to CabException.
            /// </summary>
            FCIERR_NONE,
            FCIERR_OPEN_SRC,
            FCIERR_READ_SRC,
            FCIERR_ALLOC_FAIL,
            FCIERR_TEMP_FILE,
            FCIERR_BAD_COMPR_TYPE,
            FCIERR_CAB_FILE,
            FCIERR_USER_ABORT,
            FCIERR_MCI_FAIL,
        }

        /// <summary>
        /// Holds one added file in memory until Dispose writes the cabinet; the data is read in
        /// full when the file is added.
        /// </summary>
        private sealed class PendingFile
        {
            public string Name;
            public byte[] Data;
            public DateTime DateTime;
            public FileAttributes Attributes;
        }

        private readonly string _filePath;
        private readonly CabFileMode _mode;
        /// <summary>
        /// Kept in add order, which is both the order of file entries and the order of their data
        /// in the single folder.
        /// </summary>
        private readonly List<PendingFile> _pending = new List<PendingFile>();
        private bool _disposed;

        /// <summary>Occurs before a file is added; it can be canceled or renamed.</summary>
        public event EventHandler<CabEntryAddingEventArgs> EntryAdding;

        /// <summary>Occurs before an entry is extracted; set the entry's output stream to extract it.</summary>
        public event EventHandler<CabEntryExtractEventArgs> EntryExtracting;

        /// <summary>Occurs after an entry is extracted; its output stream is closed.</summary>
        public event EventHandler<CabEntryExtractEventArgs> EntryExtracted;

        /// <summary>Initializes a new instance of the <see cref="CabFile"/> class.</summary>
        public CabFile(string filePath, CabFileMode mode)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Only Open needs an existing file; Create replaces or makes the file when it is
            // written on Dispose.
            if (mode == CabFileMode.Open && !File.Exists(filePath))
                throw new FileNotFoundException(null, filePath);

            _filePath = filePath;
            _mode = mode;
        }

        /// <summary>Adds the files of a folder and of its sub folders, named by their path relative to the folder.</summary>
        public void AddDirectory(string directoryPath)
        {
            if (directoryPath == null)
                throw new ArgumentNullException("directoryPath");

            // Normalizing to a full path with exactly one trailing separator makes Substring give
            // a relative name, for example root "C:\data\" and file "C:\data\sub\a.txt" give
            // "sub\a.txt".
            string root = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                // Separators become backslashes for cabinet names, so on Unix "sub/a.txt" is
                // stored as "sub\a.txt". A folder with no files calls AddFile zero times and adds
                // nothing.
                AddFile(file, file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '\\'));
            }
        }

        /// <summary>Adds a file under a name.</summary>
        public void AddFile(string filePath, string name)
        {
            // Checked before the event so handlers never run on a disposed or Open-mode object.
            CheckWrite();
            CabEntryAddingEventArgs e = new CabEntryAddingEventArgs(filePath, name);
            EventHandler<CabEntryAddingEventArgs> handler = EntryAdding;
            if (handler != null)
            {
                handler(this, e);
            }
            // A handler may cancel the file, or change its source, name, time and attributes
            // through the event arguments used below.
            if (e.Cancel)
                return;

            byte[] data;
            try
            {
                // A stream set by a handler takes priority over the file path; either way the data
                // is read completely now, not when the cabinet is written.
                data = e.Stream != null ? ReadAll(e.Stream) : File.ReadAllBytes(e.FilePath);
            }
            catch (IOException)
            {
                // Read failures surface as a cabinet error with the source-open code; only
                // IOException is mapped.
                throw new CabException(FCIERROR.FCIERR_OPEN_SRC);
            }
            _pending.Add(new PendingFile { Name = e.Name, Data = data, DateTime = e.DateTime, Attributes = e.Attributes });
        }

        /// <summary>Adds the content of a stream under a name.</summary>
        public void AddStream(Stream stream, string name, DateTime dateTime, FileAttributes attributes)
        {
            CheckWrite();
            CabEntryAddingEventArgs e = new CabEntryAddingEventArgs(stream, name, dateTime, attributes);
            EventHandler<CabEntryAddingEventArgs> handler = EntryAdding;
            if (handler != null)
            {
                handler(this, e);
            }
            if (e.Cancel)
                return;

            // Copies from the stream's current position to its end; the caller keeps ownership of
            // the stream.
            _pending.Add(new PendingFile { Name = e.Name, Data = ReadAll(e.Stream), DateTime = e.DateTime, Attributes = e.Attributes });
        }

        private void CheckWrite()
        {
            if (_disposed)
                throw new ObjectDisposedException(null);

            // Adding is only allowed in Create mode; Open-mode objects are read-only.
            if (_mode != CabFileMode.Create)
                throw new InvalidOperationException();
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // MemoryStream.ToArray returns an exact-length copy, so the result holds only the
                // bytes read.
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Reads the entries of the cabinet.</summary>
        public IList<CabEntry> GetEntries()
        {
            List<long> folderStarts;
            List<int> folderBlocks;
            List<ushort> folderTypes;
            // The folder lists are filled but not needed here; only the entries are returned.
            return ReadDirectory(File.ReadAllBytes(_filePath), out folderStarts, out folderBlocks, out folderTypes);
        }

        /// <summary>Extracts the entries whose output stream is set by <see cref="EntryExtracting"/>.</summary>
        public void ExtractEntries()
        {
            if (_disposed)
                throw new ObjectDisposedException(null);

            // The whole cabinet is loaded at once; all offsets below index into this array.
            byte[] cab = File.ReadAllBytes(_filePath);
            List<long> folderStarts;
            List<int> folderBlocks;
            List<ushort> folderTypes;
            IList<CabEntry> entries = ReadDirectory(cab, out folderStarts, out folderBlocks, out folderTypes);
            // Caches each decompressed folder by index so entries sharing a folder decompress it
            // only once.
            Dictionary<int, byte[]> folders = new Dictionary<int, byte[]>();
            foreach (CabEntry entry in entries)
            {
                CabEntryExtractEventArgs e = new CabEntryExtractEventArgs(entry);
                EventHandler<CabEntryExtractEventArgs> extracting = EntryExtracting;
                if (extracting != null)
                {
                    extracting(this, e);
                }
                // Entries without an output stream after EntryExtracting are skipped, and
                // EntryExtracted is not raised for them.
                if (entry.OutputStream == null)
                    continue;

                byte[] folder;
                if (!folders.TryGetValue(entry.Folder, out folder))
                {
                    folder = ReadFolder(cab, folderStarts[entry.Folder], folderBlocks[entry.Folder], folderTypes[entry.Folder]);
                    folders.Add(entry.Folder, folder);
                }

                using (Stream output = entry.OutputStream)
                {
                    // Copies the entry's slice of the decompressed folder; Offset and Size come
                    // from the file entry.
                    output.Write(folder, (int)entry.Offset, (int)entry.Size);
                }
                // The stream is disposed by the using block, so the reference is dropped;
                // EntryExtracted handlers see a null OutputStream.
                entry.OutputStream = null;

                EventHandler<CabEntryExtractEventArgs> extracted = EntryExtracted;
                if (extracted != null)
                {
                    extracted(this, e);
                }
            }
        }

        private static IList<CabEntry> ReadDirectory(byte[] cab, out List<long> folderStarts, out List<int> folderBlocks, out List<ushort> folderTypes)
        {
            // 36 bytes is the fixed CFHEADER size, starting with the "MSCF" signature.
            if (cab.Length < 36 || cab[0] != 'M' || cab[1] != 'S' || cab[2] != 'C' || cab[3] != 'F')
                throw new CabException("Not a cabinet file");

            // Fixed CFHEADER fields: coffFiles at offset 16, cFolders at 26, cFiles at 28 and
            // flags at 30.
            uint coffFiles = BitConverter.ToUInt32(cab, 16);
            ushort cFolders = BitConverter.ToUInt16(cab, 26);
            ushort cFiles = BitConverter.ToUInt16(cab, 28);
            ushort flags = BitConverter.ToUInt16(cab, 30);
            int pos = 36;
            int cbCFFolder = 0;
            // Flag 0x4 means reserve fields follow the header: cbCFHeader at 36 and cbCFFolder at
            // 38, so folder records start after 4 more bytes plus the header reserve.
            if ((flags & 0x4) != 0)
            {
                ushort cbCFHeader = BitConverter.ToUInt16(cab, 36);
                cbCFFolder = cab[38];
                pos = 40 + cbCFHeader;
            }

            folderStarts = new List<long>();
            folderBlocks = new List<int>();
            folderTypes = new List<ushort>();
            for (int i = 0; i < cFolders; i++)
            {
                // Each CFFOLDER holds the data start offset, the block count and the compression
                // type, followed by cbCFFolder reserve bytes.
                folderStarts.Add(BitConverter.ToUInt32(cab, pos));
                folderBlocks.Add(BitConverter.ToUInt16(cab, pos + 4));
                // Only the low four bits give the compression method; higher bits hold compression
                // parameters.
                folderTypes.Add((ushort)(BitConverter.ToUInt16(cab, pos + 6) & 0xF));
                pos += 8 + cbCFFolder;
            }

            List<CabEntry> entries = new List<CabEntry>();
            // File entries are located through coffFiles, not by continuing after the folder
            // records.
            pos = (int)coffFiles;
            for (int i = 0; i < cFiles; i++)
            {
                uint size = BitConverter.ToUInt32(cab, pos);
                uint offset = BitConverter.ToUInt32(cab, pos + 4);
                ushort folder = BitConverter.ToUInt16(cab, pos + 8);
                ushort date = BitConverter.ToUInt16(cab, pos + 10);
                ushort time = BitConverter.ToUInt16(cab, pos + 12);
                ushort attribs = BitConverter.ToUInt16(cab, pos + 14);
                // Each CFFILE has a 16-byte fixed part followed by a NUL-terminated name; IndexOf
                // finds the terminator.
                int end = Array.IndexOf(cab, (byte)0, pos + 16);
                // Names without the UTF-8 bit are decoded with the platform default encoding.
                Encoding encoding = (attribs & AttributeNameIsUtf) != 0 ? Encoding.UTF8 : Encoding.Default;
                string name = encoding.GetString(cab, pos + 16, end - pos - 16);
                pos = end + 1;

                entries.Add(new CabEntry
                {
                    Name = name,
                    Size = size,
                    Offset = offset,
                    Folder = folder,
                    Attributes = (FileAttributes)(attribs & 0x37),
                    LastWriteTime = FromDos(date, time),
                });
            }
            return entries;
        }

        private static byte[] ReadFolder(byte[] cab, long start, int blocks, ushort type)
        {
            using (MemoryStream folder = new MemoryStream())
            {
                int pos = (int)start;
                for (int i = 0; i < blocks; i++)
                {
                    // Each CFDATA header is 8 bytes: checksum, compressed size cbData and
                    // uncompressed size cbUncomp; the checksum is not read.
                    ushort cbData = BitConverter.ToUInt16(cab, pos + 4);
                    ushort cbUncomp = BitConverter.ToUInt16(cab, pos + 6);
                    int data = pos + 8;
                    if (type == 0)
                    {
                        folder.Write(cab, data, cbData);
                    }
                    else if (type == CompressionMsZip)
                    {
                        // MSZIP blocks start with the "CK" signature, and the raw Deflate data
                        // follows it, so the signature is skipped below.
                        if (cab[data] != 'C' || cab[data + 1] != 'K')
                            throw new CabException(FCIERROR.FCIERR_MCI_FAIL);

                        // A new DeflateStream per block matches Write, which compresses every
                        // block on its own.
                        using (DeflateStream deflate = new DeflateStream(new MemoryStream(cab, data + 2, cbData - 2), CompressionMode.Decompress))
                        {
                            byte[] buffer = new byte[cbUncomp];
                            int read = 0;
                            int n;
                            // Read may return fewer bytes than asked, so it loops until cbUncomp
                            // bytes arrive or the stream ends; a short block writes only what was
                            // read.
                            while (read < cbUncomp && (n = deflate.Read(buffer, read, cbUncomp - read)) > 0)
                            {
                                read += n;
                            }
                            folder.Write(buffer, 0, read);
                        }
                    }
                    else
                    {
                        throw new CabException(FCIERROR.FCIERR_BAD_COMPR_TYPE);
                    }
                    // The next block follows this block's data, so blocks are walked in order from
                    // the folder's start offset.
                    pos = data + cbData;
                }
                return folder.ToArray();
            }
        }

        private static DateTime FromDos(ushort date, ushort time)
        {
            try
            {
                // DOS packing: date holds year-1980 in bits 9-15, month in 5-8, day in 0-4; time
                // holds hour in 11-15, minute in 5-10, seconds/2 in 0-4. For example time 0x6B2F
                // gives 13:25:30.
                return new DateTime(1980 + (date >> 9), (date >> 5) & 0xF, date & 0x1F, time >> 11, (time >> 5) & 0x3F, (time & 0x1F) * 2);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Zero or invalid fields, such as month 0, make the constructor throw; such
                // entries get DateTime.MinValue instead.
                return DateTime.MinValue;
            }
        }

        private static void ToDos(DateTime dateTime, out ushort date, out ushort time)
        {
            // The year field stores year-1980 and cannot go below zero, so earlier times are
            // clamped to the first day of 1980.
            if (dateTime.Year < 1980)
            {
                dateTime = new DateTime(1980, 1, 1);
            }
            date = (ushort)(((dateTime.Year - 1980) << 9) | (dateTime.Month << 5) | dateTime.Day);
            // Seconds are halved, so odd seconds are lost: 31 seconds is stored as 15 and read
            // back as 30.
            time = (ushort)((dateTime.Hour << 11) | (dateTime.Minute << 5) | (dateTime.Second / 2));
        }

        private void Write()
        {
            // one folder holds every file; its uncompressed stream is cut into 32 KB blocks
            MemoryStream uncompressed = new MemoryStream();
            // Offsets are running totals; pending files of 10 and 5 bytes get offsets 0 and 10.
            List<uint> offsets = new List<uint>();
            foreach (PendingFile file in _pending)
            {
                offsets.Add((uint)uncompressed.Length);
                uncompressed.Write(file.Data, 0, file.Data.Length);
            }

            List<byte[]> blocks = new List<byte[]>();
            List<ushort> blockSizes = new List<ushort>();
            byte[] all = uncompressed.ToArray();
            // Cuts the folder into 32 KB pieces; 40000 bytes give blocks of 32768 and 7232
            // uncompressed bytes. With no data, no blocks are written.
            for (int pos = 0; pos < all.Length; pos += BlockSize)
            {
                int count = Math.Min(BlockSize, all.Length - pos);
                using (MemoryStream block = new MemoryStream())
                {
                    block.WriteByte((byte)'C');
                    block.WriteByte((byte)'K');
                    // leaveOpen keeps the block stream usable after the Deflate stream is
                    // disposed, which flushes the last compressed bytes into it.
                    using (DeflateStream deflate = new DeflateStream(block, CompressionMode.Compress, true))
                    {
                        deflate.Write(all, pos, count);
                    }
                    blocks.Add(block.ToArray());
                    blockSizes.Add((ushort)count);
                }
            }

            MemoryStream files = new MemoryStream();
            BinaryWriter fw = new BinaryWriter(files);
            for (int i = 0; i < _pending.Count; i++)
            {
                PendingFile file = _pending[i];
                ushort date, time;
                ToDos(file.DateTime, out date, out time);
                fw.Write((uint)file.Data.Length);
                fw.Write(offsets[i]);
                // Folder index 0 for every file, since Write makes exactly one folder.
                fw.Write((ushort)0);
                fw.Write(date);
                fw.Write(time);
                // The UTF-8 name bit is always set because names are written as UTF-8 on the next
                // line.
                fw.Write((ushort)(((ushort)file.Attributes & 0x37) | AttributeNameIsUtf));
                fw.Write(Encoding.UTF8.GetBytes(file.Name));
                fw.Write((byte)0);
            }
            fw.Flush();

            const int headerSize = 36;
            const int folderSize = 8;
            // With no reserve area and one 8-byte folder record, file entries start at byte 44.
            uint coffFiles = headerSize + folderSize;
            uint coffData = coffFiles + (uint)files.Length;
            long dataSize = 0;
            foreach (byte[] block in blocks)
            {
                // Each data block adds its 8-byte CFDATA header to its compressed bytes.
                dataSize += 8 + block.Length;
            }

            try
            {
                using (FileStream output = new FileStream(_filePath, FileMode.Create, FileAccess.Write))
                using (BinaryWriter w = new BinaryWriter(output))
                {
                    w.Write(Encoding.ASCII.GetBytes("MSCF"));
                    w.Write(0u);
                    // cbCabinet, the total file size: everything before the data plus all data
                    // blocks.
                    w.Write((uint)(coffData + dataSize));
                    w.Write(0u);
                    w.Write(coffFiles);
                    w.Write(0u);
                    // Version 1.3, then one folder, the file count, flags 0 (no reserve or linked
                    // cabinets), a set ID from the tick count, and cabinet index 0.
                    w.Write((byte)3);
                    w.Write((byte)1);
                    w.Write((ushort)1);
                    w.Write((ushort)_pending.Count);
                    w.Write((ushort)0);
                    w.Write((ushort)(Environment.TickCount & 0xFFFF));
                    w.Write((ushort)0);

                    // The single CFFOLDER: where its data blocks start, how many there are, and
                    // MSZIP compression.
                    w.Write(coffData);
                    w.Write((ushort)blocks.Count);
                    w.Write(CompressionMsZip);

                    w.Write(files.ToArray());

                    for (int i = 0; i < blocks.Count; i++)
                    {
                        // Checksum 0, which the cabinet format allows in place of a computed
                        // checksum.
                        w.Write(0u);
                        w.Write((ushort)blocks[i].Length);
                        w.Write(blockSizes[i]);
                        w.Write(blocks[i]);
                    }
                }
            }
            catch (IOException)
            {
                // Only IOException is mapped to the cabinet-file error code.
                throw new CabException(FCIERROR.FCIERR_CAB_FILE);
            }
        }

        /// <summary>Writes the cabinet (in <see cref="CabFileMode.Create"/> mode) and releases the object.</summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            // Set before writing, so a second Dispose returns at once even if Write threw.
            _disposed = true;
            if (_mode == CabFileMode.Create)
            {
                // Nothing reaches disk in Create mode until this point; added files stay in memory
                // until then.
                Write();
            }
        }
    }
}
