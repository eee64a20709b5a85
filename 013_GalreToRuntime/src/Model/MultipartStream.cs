using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Web;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.BinaryServices;

namespace GalreTo.Runtime.Model
{
    /// <summary>
    /// Parses the content stream when HTTP POST is multipart
    /// </summary>
    /// <remarks>The IIS ASP.NET ISAPI that translates and populates the HttpRequest does not replace the InputStream of HttpRequest.
    /// Nor HttpRequest.Files. Therefore for non file items, the entire multipart content is written by default out to a temp file.</remarks>
    internal class MultipartStream : Stream
    {
        private Stream _baseStream;
        private byte[] _firstChunk;
        private byte[] _endBoundary;

        private int _readFromChunkOff = -1;
        private int _readFromChunkLen;

        private int _readFromEndBoundaryOff = -1;
        private int _readFromEndBoundaryLen;

        private byte[] _boundary;
        private bool _eof;

        #region MultipartStream
        /// <summary>
        /// Initializes a new instance of the MultipartStream class.
        /// </summary>
        /// <param name="baseStream">The stream to be treated as multipart</param>
        /// <param name="boundary">The multipart boundary.</param>
        public MultipartStream(Stream baseStream, byte[] boundary)
        {
            // All header parsing happens within the first 4096 bytes; a part header that lies
            // beyond them is not found.
            _firstChunk = new byte[4096];
            _baseStream = baseStream;
            _boundary = boundary;

            // the boundary can't be bigger than the chunk size otherwise
            // we can't PassEndFileBoundary below
            if (_boundary.Length > _firstChunk.Length)
            {
                throw new InvalidOperationException();
            }

            PassFirstFileBoundary();

            // The look-ahead buffer for the closing boundary is only needed when a file part was
            // found.
            if (FileName != null)
            {
                _endBoundary = new byte[_boundary.Length];
            }
        }
        #endregion

        #region ContainsArray
        /// <summary>
        /// Check if an array is in another. Update offset if found, update offset to -1 if not found.
        /// </summary>
        /// <param name="offset">the base array initial offset AND the offset where the other array is found</param>
        /// <param name="count"></param>
        /// <param name="search">the array to search for</param>
        private void ContainsArray(ref int offset, int count, byte[] search)
        {
            // A search that starts after offset 0 still compares against count, which is the
            // length from the start, so count must cover the space searched.
            if (count < search.Length)
            {
                offset = -1;
                return;
            }

            for (int i = offset; i < offset + count; i++)
            {
                bool ok = true;

                for (int j = 0; j < Math.Min(search.Length, offset + count - i); j++)
                {
                    // Stops a match from reading past the chunk, since offset + count can point
                    // past the valid data.
                    if (i + j >= _firstChunk.Length)
                    {
                        ok = false;
                        break;
                    }

                    if (search[j] != _firstChunk[i + j])
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    offset = i;
                    return;
                }
            }

            offset = -1;
        }

        /// <summary>
        /// Get the next line inside chunk.
        /// </summary>
        /// <param name="bounds">next line search start offset (input), next line end offset (output)</param>
        /// <param name="max">chunk valid length</param>
        /// <returns>next line without the CR/LF</returns>
        private string GetNextLine(ref int bounds, int max)
        {
            int init = bounds;

            while (true)
            {
                if (bounds >= max)
                {
                    return null;
                }

                // Lines end at LF (10); Trim removes the LF and any CR before it.
                if (_firstChunk[bounds] == 10)
                {
                    bounds++;
                    return Encoding.ASCII.GetString(_firstChunk, init, bounds - init).Trim();
                }

                bounds++;
            }
        }

        private string GetNextNonEmptyLine(ref int bounds, int max)
        {
            string next;
            while (true)
            {
                next = GetNextLine(ref bounds, max);

                if (next == null)
                {
                    return null;
                }

                if (next.Length > 0)
                {
                    break;
                }
            }

            return next;
        }

        private void PassFirstFileBoundary()
        {
            int index = 0;
            // assume first chunk is grater than _boundary
            int shoppingCart = _firstChunk.Length;
            int res;

            // read everything in a single chunk
            while (true)
            {
                res = _baseStream.Read(_firstChunk, index, shoppingCart);

                // block read terminated (no more than a chunk, which means that the post is finished)
                if (res == 0)
                {
                    break;
                }

                index += res;

                if (shoppingCart - res == 0)
                {
                    break;
                }

                shoppingCart -= res;
            }

            int readed = 0;
            int validBytes = index;

            while (true)
            {
                // search the chunk for the first boundary and update offset accordingly
                ContainsArray(ref readed, validBytes, _boundary);

                // assume the boundary ALWAYS exists and the first chunk is grater than an header
                if (readed < 0)
                {
                    break;
                }

                // after a file boundary, move next to ignore
                readed += _boundary.Length;

                string last = GetNextNonEmptyLine(ref readed, validBytes);

                if (last == null)
                {
                    break;
                }

                while (true)
                {
                    if (last.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        int p = last.IndexOf(':', "Content-Type".Length);
                        if (p >= 0)
                        {
                            this.ContentType = last.Substring(p + 1).Trim();
                        }
                    }
                    if (last.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    {
                        this.FileName = GetAttributeFromHeader(last, "filename");
                    }

                    last = GetNextLine(ref readed, validBytes);

                    if (string.IsNullOrEmpty(last))
                    {
                        break;
                    }
                }

                // Parts without a filename are skipped; the body of the first file part is what
                // Read returns, beginning with the rest of this chunk.
                if (!string.IsNullOrEmpty(this.FileName))
                {
                    _readFromChunkOff = readed;
                    _readFromChunkLen = validBytes - readed;
                    break;
                }
            }
        }
        #endregion

        #region Stream implementation
        #region FileName
        public string FileName
        {
            get;
            private set;
        }
        #endregion
        #region ContentType
        public string ContentType
        {
            get;
            private set;
        }
        #endregion
        #region CanRead
        public override bool CanRead
        {
            get
            {
                return _baseStream.CanRead;
            }
        }
        #endregion
        #region CanSeek
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region CanWrite
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region Flush
        public override void Flush()
        {
            throw new NotImplementedException();
        }
        #endregion
        #region Length
        public override long Length
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        #endregion
        #region Position
        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }
        #endregion
        #region Read
        /// <summary>
        /// Returns the file part's bytes until the boundary; the CR/LF just before the boundary is
        /// dropped.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_eof)
            {
                return 0;
            }

            int read = InternalReadFromEndBoundary(buffer, offset, count);

            if (read == 0)
            {
                return 0;
            }

            // Looks for the boundary in this block; a partial match at the end of the block means
            // the next bytes are read to finish the check.
            for (int i = offset; i < offset + read; i++)
            {
                bool boundary = true;
                int j;
                // try and match a boundary

                for (j = 0; j < Math.Min(_boundary.Length, offset + read - i); j++)
                {
                    if (i + j >= buffer.Length)
                    {
                        boundary = false;
                        break;
                    }

                    if (buffer[i + j] != _boundary[j])
                    {
                        boundary = false;
                        break;
                    }
                }

                if (boundary)
                {
                    // we matched all boundary, so end of file reached
                    if (j == _boundary.Length)
                    {
                        _eof = true;

                        // remove last CR/LF
                        if (i > offset && buffer[i - 1] == 10)
                        {
                            i--;
                            if (i > offset && buffer[i - 1] == 13)
                            {
                                i--;
                            }
                        }

                        return i - offset;
                    }

                    // try and match boundary with next block

                    // read the last bytes in a buffer to check for multiple boundaries
                    int absoluteReadFromBuffer = this.ReadEndBoundary(_boundary.Length - j);

                    if (absoluteReadFromBuffer > 0)
                    {
                        _readFromEndBoundaryOff = 0;
                        _readFromEndBoundaryLen = absoluteReadFromBuffer;

                        // check if all remaining bytes corresponds to boundary

                        bool absoluteBoundary = true;

                        // walk the remaining boundary bytes we didn't check previously
                        for (int absoluteIndex = 0; absoluteIndex < _boundary.Length - j; absoluteIndex++)
                        {
                            if (_endBoundary[absoluteIndex] != _boundary[j + absoluteIndex])
                            {
                                absoluteBoundary = false;
                                break;
                            }
                        }

                        if (absoluteBoundary)
                        {
                            // we matched all boundary, so end of file reached
                            _eof = true;

                            // remove last CR/LF
                            if (i > offset && buffer[i - 1] == 10)
                            {
                                i--;
                                if (i > offset && buffer[i - 1] == 13)
                                {
                                    i--;
                                }
                            }

                            return i - offset;
                        }
                    }

                    return read;
                }
            }
            return read;
        }

        /// <summary>
        /// Keeps reading until count bytes arrive or the source ends, because one read may return
        /// fewer bytes than asked.
        /// </summary>
        private int ReadEndBoundary(int count)
        {
            int index = 0;
            int shoppingCart = count;

            int res;

            while (true)
            {
                res = this.InternalRead(_endBoundary, index, shoppingCart);

                if (res == 0)
                {
                    break;
                }

                index += res;

                if (index == count)
                {
                    break;
                }

                shoppingCart -= res;
            }

            return index;
        }

        /// <summary>
        /// Bytes held back for the boundary check go out before any new data is read.
        /// </summary>
        private int InternalReadFromEndBoundary(byte[] buffer, int offset, int count)
        {
            if (this.FileName == null)
            {
                return 0;
            }

            if (count == 0)
            {
                return 0;
            }

            if (_readFromEndBoundaryOff < 0)
            {
                return this.InternalRead(buffer, offset, count);
            }

            if (_readFromEndBoundaryLen == 0)
            {
                return 0;
            }

            if (_readFromEndBoundaryLen <= count)
            {
                Array.Copy(_endBoundary, _readFromEndBoundaryOff, buffer, offset, _readFromEndBoundaryLen);
                _readFromEndBoundaryOff = -1;
                return _readFromEndBoundaryLen;
            }
            else
            {
                Array.Copy(_endBoundary, _readFromEndBoundaryOff, buffer, offset, count);
                _readFromEndBoundaryOff += count;
                _readFromEndBoundaryLen -= count;
                return count;
            }
        }

        /// <summary>
        /// Bytes left in the first chunk go out before any more is read from the base stream.
        /// </summary>
        private int InternalRead(byte[] buffer, int offset, int count)
        {
            if (this.FileName == null)
            {
                return 0;
            }

            if (count == 0)
            {
                return 0;
            }

            if (_readFromChunkOff < 0)
            {
                int read = _baseStream.Read(buffer, offset, count);
                return read;
            }

            if (_readFromChunkLen == 0)
            {
                _readFromChunkOff = -1;
                return _baseStream.Read(buffer, offset, count);
            }

            if (_readFromChunkLen <= count)
            {
                Array.Copy(_firstChunk, _readFromChunkOff, buffer, offset, _readFromChunkLen);
                _readFromChunkOff = -1;
                return _readFromChunkLen;
            }
            else
            {
                Array.Copy(_firstChunk, _readFromChunkOff, buffer, offset, count);
                _readFromChunkOff += count;
                _readFromChunkLen -= count;
                return count;
            }
        }
        #endregion
        #region Seek
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region SetLength
        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region Write
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
        #region GetFirstMultipartFile
        /// <summary>
        /// Gets the current stream as a multipart stream (FileName not null) or the first multipart value.
        /// </summary>
        /// <param name="contentType">The current HTTP request content type.</param>
        /// <param name="data">The current HTTP stream.</param>
        /// <returns>If the current HTTP stream is multipart, the multipart file, else the current stream.</returns>
        public static PostedFile GetFirstMultipartFile(string contentType, Stream data)
        {
            // Fails unless the content type carries a boundary, so a request that isn't multipart
            // is rejected.
            string boundary = GetAttributeFromHeader(contentType, "boundary");

            if (string.IsNullOrEmpty(boundary))
            {
                throw new GalreToRuntimeException(SR.GetString("unhandledMultipartCall"));
            }

            // Parts in the body are preceded by "--" and then the boundary.
            byte[] btBoundary = Encoding.ASCII.GetBytes(boundary = "--" + boundary);

            PostedFile postedFile = new PostedFile();

            MultipartStream ms = new MultipartStream(data, btBoundary);

            postedFile.InputStream = ms;

            postedFile.FileName = ms.FileName;
            postedFile.ContentType = ms.ContentType;

            return postedFile;
        }
        #endregion
        #region GetAttributeFromHeader

        /// <summary>
        /// Gets an attribute part in a HTTP header line.
        /// </summary>
        /// <param name="header">The HTTP header.</param>
        /// <param name="name">The atrtibute name to search for.</param>
        public static string GetAttributeFromHeader(string header, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("att");
            }

            if (header == null)
            {
                return null;
            }

            // Starts at 1 so that header[i - 1] can be checked; a name at the very start of the
            // header is never matched.
            int i = 1;
            while (i < header.Length)
            {
                i = CultureInfo.InvariantCulture.CompareInfo.IndexOf(header, name, i, CompareOptions.IgnoreCase);
                if (i < 0 || i + name.Length >= header.Length)
                {
                    break;
                }
                char c1 = header[i - 1];
                char c2 = header[i + name.Length];

                // validate the attribute is a separate item by checking if previous character is an expected
                // separator
                if ((c1 == ';' || c1 == ',' || char.IsWhiteSpace(c1)) && (c2 == '=' || char.IsWhiteSpace(c2)))
                {
                    break;
                }
                i += name.Length;
            }

            // verify valid index and return if not valid
            if (i < 0 || i >= header.Length)
            {
                return null;
            }

            // skip whitespace and verify the next char is = sign
            i += name.Length;
            while (i < header.Length && char.IsWhiteSpace(header[i]))
            {
                ++i;
            }
            if (i >= header.Length || header[i] != '=')
            {
                return null;
            }

            // skip the = sign and any subsequent whitespace.
            ++i;
            while (i < header.Length && char.IsWhiteSpace(header[i]))
            {
                ++i;
            }

            // premature end after the = sign
            if (i >= header.Length)
            {
                return null;
            }

            // value is a quoted string - parse and find the matching quote
            if (i < header.Length && header[i] == '"')
            {
                if (i == header.Length - 1)
                {
                    return null;
                }

                int i2 = header.IndexOf('"', i + 1);
                // An empty or unterminated quoted value gives null.
                if (i2 < 0 || i2 == i + 1)
                {
                    return null;
                }

                return header.Substring(i + 1, i2 - i - 1).Trim();
            }

            // value is an unquoted token - read until any terminating char.
            var i3 = i;
            // An unquoted value ends at a space or comma; a ";" doesn't end it.
            while (i3 < header.Length)
            {
                if (header[i3] == ' ' || header[i3] == ',')
                {
                    break;
                }

                ++i3;
            }

            return i3 == i ? null : header.Substring(i, i3 - i).Trim();
        }
        #endregion
    }
}
