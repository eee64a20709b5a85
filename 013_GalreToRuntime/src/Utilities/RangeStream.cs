using System;
using System.IO;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides helpers for serving byte ranges.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// Determines whether a start and an end (inclusive, -1 when absent) denote a byte range.
        /// </summary>
        public static bool IsRange(long rangeStart, long rangeEnd)
        {
            if (rangeStart < 0)
                return rangeEnd > 0;

            return rangeEnd < 0 || rangeEnd >= rangeStart;
        }

        /// <summary>
        /// Gets the default folder of server temporary files: a folder of the temporary path; the format (with its "{0}" placeholder) is kept as the last part.
        /// </summary>
        public static string GetDefaultTempDirectoryPath(string format)
        {
            return Path.Combine(Path.GetTempPath(), "GTServer", format ?? string.Empty);
        }
    }

    /// <summary>
    /// Represents a read-only view over a byte range of another stream. The end is inclusive; a negative end means the end of the stream,
    /// a negative start means the last <c>end</c> bytes.
    /// </summary>
    public class RangeStream : Stream
    {
        private readonly Stream _stream;
        private readonly bool _closeStream;
        private readonly long _start;
        private readonly long _length;
        private long _position;

        /// <summary>Initializes a new instance; the inner stream is closed with this one.</summary>
        public RangeStream(Stream stream, long rangeStart, long rangeEnd)
            : this(stream, rangeStart, rangeEnd, true)
        {
        }

        /// <summary>Initializes a new instance.</summary>
        public RangeStream(Stream stream, long rangeStart, long rangeEnd, bool closeStream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            _stream = stream;
            _closeStream = closeStream;
            long total = stream.CanSeek ? stream.Length : long.MaxValue;
            if (rangeStart < 0)
            {
                _start = Math.Max(0, total - rangeEnd);
                _length = total - _start;
            }
            else
            {
                _start = rangeStart;
                long end = rangeEnd < 0 || rangeEnd >= total ? total - 1 : rangeEnd;
                _length = Math.Max(0, end - rangeStart + 1);
            }

            if (stream.CanSeek)
            {
                stream.Seek(_start, SeekOrigin.Begin);
            }
            else
            {
                byte[] skip = new byte[4096];
                long left = _start;
                while (left > 0)
                {
                    int read = stream.Read(skip, 0, (int)Math.Min(skip.Length, left));
                    if (read <= 0)
                        break;
                    left -= read;
                }
            }
        }

        /// <summary>Gets the start of the range in the inner stream.</summary>
        public long RangeStart
        {
            get { return _start; }
        }

        /// <inheritdoc/>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        /// <inheritdoc/>
        public override bool CanWrite
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override long Length
        {
            get { return _length; }
        }

        /// <inheritdoc/>
        public override long Position
        {
            get { return _position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            long left = _length - _position;
            if (left <= 0)
                return 0;

            int read = _stream.Read(buffer, offset, (int)Math.Min(count, left));
            _position += read;
            return read;
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            long position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            if (position < 0)
                throw new IOException();

            _stream.Seek(_start + position, SeekOrigin.Begin);
            _position = position;
            return position;
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _closeStream)
            {
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
