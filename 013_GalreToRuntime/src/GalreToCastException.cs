using System;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Represents a <see cref="GalreToRuntimeException" /> exception that occurs upon a cast failure
    /// </summary>
    [Serializable()]
    public class GalreToCastException : GalreToRuntimeException
    {
        /// <summary>
        /// Instanciates a new <see cref="GalreToCastException" /> instance
        /// </summary>
        public GalreToCastException()
            : base(SR.GetString("galreToCastException")) { }

        /// <summary>
        /// Instanciates a new <see cref="GalreToCastException" /> instance for an entity object specified
        /// </summary>
        public GalreToCastException(IGalreToEntity entity, string targetTypeName)
            : base(SR.GetString("galreToEntityCastException", entity != null ? entity.GetType().FullName : "null", targetTypeName)) { }

        /// <summary>
        /// Instanciates a new <see cref="GalreToCastException" /> instance with a specified error message
        /// </summary>
        public GalreToCastException(string message)
            : base(message)
        { }

        /// <summary>
        /// Instanciates a new <see cref="GalreToCastException" /> instance with a specified error message and a reference to the inner exception that is
        /// the cause of this exception
        /// </summary>
        public GalreToCastException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
