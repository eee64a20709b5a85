using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>Defines the options of SkyDrive binary large objects.</summary>
    [Flags]
    public enum SkyDriveBinaryLargeObjectOptions
    {
        None = 0x0,
        CheckQuotaBeforeUpload = 0x1,
        LoadMetaDataOnReadRecord = 0x2,
        ThrowOnNullAccessToken = 0x4,
    }

    /// <summary>
    /// Defines an object that gives an OAuth access token.
    /// </summary>
    public interface IAccessTokenProvider
    {
        /// <summary>Gets the access token.</summary>
        string Token { get; }
    }

    /// <summary>
    /// Represents the storage quota of a SkyDrive account.
    /// </summary>
    public class SkyDriveQuota
    {
        /// <summary>Gets or sets the total quota, in bytes.</summary>
        public long Quota { get; set; }

        /// <summary>Gets or sets the available space, in bytes.</summary>
        public long Available { get; set; }
    }

    /// <summary>
    /// Represents a SkyDrive error.
    /// </summary>
    [Serializable]
    public class SkyDriveException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance with a message.</summary>
        public SkyDriveException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with a message and an inner exception.</summary>
        public SkyDriveException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance with the error code and message the service returned.</summary>
        public SkyDriveException(string code, string message, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
        }

        /// <summary>Gets the error code the service returned, or null.</summary>
        public string Code { get; private set; }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected SkyDriveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
