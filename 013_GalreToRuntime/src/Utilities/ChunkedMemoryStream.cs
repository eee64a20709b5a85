/*
 * Keeps the bytes in a list of equal-size arrays, where a byte at position p lives in chunk p /
 * chunkSize at offset p % chunkSize. Write adds chunks before copying and zero-fills any gap left
 * by seeking past the end. Read stops at the length, while Seek and Position may move beyond it
 * without allocating anything. Dispose marks the stream closed and drops the chunks, after which
 * the members that call CheckClosed throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents an in-memory stream kept in fixed-size chunks, so large contents never need one large buffer.
    /// </summary>
    public class ChunkedMemoryStream : Stream
    {
        /// <summary>The default chunk size: under the large object heap threshold.</summary>
        public const int DefaultChunkSize = 65536 - 64;

        /// <summary>
        /// Capacity is Count * _chunkSize and may exceed _length, because shrinking through
        /// SetLength keeps the chunks; chunks are added only by EnsureCapacity.
        /// </summary>
        private readonly List<byte[]> _chunks = new List<byte[]>();
        private readonly int _chunkSize;
        private long _length;
        /// <summary>
        /// May be greater than _length after Seek or a Position set; the stream only grows at the
        /// next Write or SetLength.
        /// </summary>
        private long _position;
        private bool _closed;

        /// <summary>Initializes an empty stream.</summary>
        public ChunkedMemoryStream()
            : this(DefaultChunkSize)
        {
        }

        /// <summary>Initializes an empty stream with a chunk size.</summary>
        public ChunkedMemoryStream(int chunkSize)
        {
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException("chunkSize");

            _chunkSize = chunkSize;
        }

        /// <summary>Initializes a stream holding a copy of bytes, positioned at the start.</summary>
        public ChunkedMemoryStream(byte[] bytes)
            : this()
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            Write(bytes, 0, bytes.Length);
            // Write left the position at the end, so it is reset to let the first Read start at
            // byte 0.
            _position = 0;
        }

        /// <inheritdoc/>
        public override bool CanRead
        {
            get { return !_closed; }
        }

        /// <inheritdoc/>
        public override bool CanSeek
        {
            get { return !_closed; }
        }

        /// <inheritdoc/>
        public override bool CanWrite
        {
            get { return !_closed; }
        }

        /// <inheritdoc/>
        public override long Length
        {
            get
            {
                CheckClosed();
                return _length;
            }
        }

        /// <inheritdoc/>
        public override long Position
        {
            get
            {
                CheckClosed();
                return _position;
            }
            set
            {
                CheckClosed();
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");

                _position = value;
            }
        }

        private void CheckClosed()
        {
            if (_closed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckClosed();
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            int read = 0;
            while (count > 0 && _position < _length)
            {
                int chunk = (int)(_position / _chunkSize);
                int chunkOffset = (int)(_position % _chunkSize);
                // The copy is bounded by the request, by the room left in the current chunk and by
                // the data left, so it never crosses a chunk boundary; with 65472-byte chunks,
                // position 65470, count 10 and length 100000, n is 2 and the next pass starts at
                // chunk 1, offset 0.
                int n = (int)Math.Min(Math.Min(count, _chunkSize - chunkOffset), _length - _position);
                Buffer.BlockCopy(_chunks[chunk], chunkOffset, buffer, offset, n);
                offset += n;
                count -= n;
                read += n;
                _position += n;
            }
            return read;
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckClosed();
            long position;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    position = offset;
                    break;
                case SeekOrigin.Current:
                    position = _position + offset;
                    break;
                default:
                    position = _length + offset;
                    break;
            }
            // A negative target throws and leaves the position unchanged, but a target past the
            // end is accepted.
            if (position < 0)
                throw new IOException();

            _position = position;
            return _position;
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            CheckClosed();
            if (value < 0)
                throw new ArgumentOutOfRangeException("value");

            // Chunks must exist up to the new length before ClearRange indexes them.
            EnsureCapacity(value);
            if (value > _length)
            {
                // Bytes between the old and new length may hold data left by an earlier shrink, so
                // they are zeroed to make the grown region read as zeros.
                ClearRange(_length, value);
            }
            _length = value;
        }

        private void EnsureCapacity(long size)
        {
            // The count is widened to long so the capacity product cannot overflow int.
            while ((long)_chunks.Count * _chunkSize < size)
            {
                _chunks.Add(new byte[_chunkSize]);
            }
        }

        private void ClearRange(long from, long to)
        {
            for (long p = from; p < to;)
            {
                int chunkOffset = (int)(p % _chunkSize);
                // Clears up to the end of the current chunk each pass; clearing from 65000 to
                // 70000 with 65472-byte chunks takes 472 bytes from chunk 0, then 4528 from chunk
                // 1.
                int n = (int)Math.Min(_chunkSize - chunkOffset, to - p);
                Array.Clear(_chunks[(int)(p / _chunkSize)], chunkOffset, n);
                p += n;
            }
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckClosed();
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            // Allocating first guarantees that every chunk the gap fill and the copy loop index
            // already exists.
            EnsureCapacity(_position + count);
            // After a seek past the end, the gap would otherwise expose stale bytes from a
            // previous shrink.
            if (_position > _length)
            {
                ClearRange(_length, _position);
            }
            while (count > 0)
            {
                int chunk = (int)(_position / _chunkSize);
                int chunkOffset = (int)(_position % _chunkSize);
                int n = Math.Min(count, _chunkSize - chunkOffset);
                Buffer.BlockCopy(buffer, offset, _chunks[chunk], chunkOffset, n);
                offset += n;
                count -= n;
                _position += n;
            }
            if (_position > _length)
            {
                _length = _position;
            }
        }

        /// <summary>Copies the content into a new array.</summary>
        public byte[] ToArray()
        {
            CheckClosed();
            byte[] bytes = new byte[_length];
            // The caller's position is saved and restored, so ToArray does not move the stream.
            long position = _position;
            _position = 0;
            Read(bytes, 0, bytes.Length);
            _position = position;
            return bytes;
        }

        /// <summary>Writes the whole content to another stream.</summary>
        public void WriteTo(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Writes from byte 0 no matter where the position is, and leaves the position as it
            // was; the last chunk is cut to the remaining length.
            long left = Length;
            foreach (byte[] chunk in _chunks)
            {
                if (left <= 0)
                    break;

                int n = (int)Math.Min(left, chunk.Length);
                stream.Write(chunk, 0, n);
                left -= n;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Setting the flag first makes CanRead, CanSeek and CanWrite report false from then
            // on.
            _closed = true;
            _chunks.Clear();
            base.Dispose(disposing);
        }
    }
}
