/*
 * Describes one binary large object transfer as a WCF message contract. Every descriptive value
 * travels as a header the receiver must understand, and the content travels as the streamed body.
 * One constructor fills the headers from a blob, taking file metadata only when the blob has it
 * loaded. Another copies the headers of a received request to build a reply, and Dispose releases
 * the body stream.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace GalreTo.Runtime.BinaryServices
{
    [MessageContract]
    public sealed class BinaryLargeObjectMessage : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public BinaryLargeObjectMessageType MessageType;

        [MessageHeader(MustUnderstand = true)]
        public Guid SessionId;

        [MessageHeader(MustUnderstand = true)]
        public string EntityKey;

        [MessageHeader(MustUnderstand = true)]
        public string PropertyName;

        [MessageHeader(MustUnderstand = true)]
        public string EntityClrFullTypeName;

        [MessageHeader(MustUnderstand = true)]
        public string ContextName;
        
        [MessageHeader(MustUnderstand = true)]
        public BinaryLargeObjectMetaDatas MetaDatasMask;

        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastWriteTimeUtc;

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastAccessTimeUtc;

        [MessageHeader(MustUnderstand = true)]
        public DateTime CreationTimeUtc;

        [MessageHeader(MustUnderstand = true)]
        public string ContentType;

        [MessageHeader(MustUnderstand = true)]
        public FileAttributes Attributes;

        [MessageHeader(MustUnderstand = true)]
        public long RangeStart;

        [MessageHeader(MustUnderstand = true)]
        public long RangeEnd;

        [MessageHeader(MustUnderstand = true)]
        public long Size;

        [MessageBodyMember(Order = 1)]
        public Stream Stream = new MemoryStream();

        /// <summary>
        /// Leaves every header at its default value and the body as an empty MemoryStream.
        /// </summary>
        public BinaryLargeObjectMessage() { }

        public BinaryLargeObjectMessage(BinaryLargeObjectMessageType messageType, BaseBinaryLargeObject blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException("blob");
            }

            this.ContextName = blob.ConfigurationContext.SlotName;
            this.EntityClrFullTypeName = blob.EntityClrFullTypeName;

            // Without loaded metadata, the file name, dates, content type, attributes and size
            // keep their defaults (null, DateTime.MinValue, zero), so a receiver sees a Size of 0.
            if (blob.IsMetaDataLoaded)
            {
                this.Attributes = blob.Attributes;
                this.ContentType = blob.ContentType;
                this.CreationTimeUtc = blob.CreationTimeUtc;
                this.FileName = blob.FileName;
                this.LastAccessTimeUtc = blob.LastAccessTimeUtc;
                this.LastWriteTimeUtc = blob.LastWriteTimeUtc;
                this.Size = blob.Size;
            }

            this.MessageType = messageType;
            this.MetaDatasMask = blob.MetaDatasMask;
            // The default range runs from byte 0 to int.MaxValue, so an unchanged request asks for
            // the whole content up to that limit.
            this.RangeEnd = int.MaxValue;
            this.RangeStart = 0;
            // Each message built from a blob gets a fresh session identifier, while replies built
            // with the copy constructor keep the request's identifier.
            this.SessionId = Guid.NewGuid();
        }

        /// <summary>
        /// Copies the header values below from a request; the body stream is not copied, so the new
        /// message starts with its own empty MemoryStream.
        /// </summary>
        public BinaryLargeObjectMessage(BinaryLargeObjectMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            this.Attributes = request.Attributes;
            this.ContentType = request.ContentType;
            this.ContextName = request.ContextName;
            this.CreationTimeUtc = request.CreationTimeUtc;
            this.EntityKey = request.EntityKey;
            this.FileName = request.FileName;
            this.LastAccessTimeUtc = request.LastAccessTimeUtc;
            this.LastWriteTimeUtc = request.LastWriteTimeUtc;
            this.MessageType = request.MessageType;
            this.MetaDatasMask = request.MetaDatasMask;
            this.PropertyName = request.PropertyName;
            this.RangeEnd = request.RangeEnd;
            this.RangeStart = request.RangeStart;
            this.SessionId = request.SessionId;
            this.Size = request.Size;
        }

        public void Dispose()
        {
            // Nulling the field after disposing makes a second Dispose call do nothing.
            if (this.Stream != null)
            {
                this.Stream.Dispose();
                this.Stream = null;
            }
        }
    }
}
