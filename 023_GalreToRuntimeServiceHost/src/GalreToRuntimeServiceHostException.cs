#region

using System;
using System.Runtime.Serialization;
using GalreTo.Runtime.ServiceHost.Resources;

#endregion

namespace GalreTo.Runtime.ServiceHost
{
	/// <summary>
	/// Represents a service host exceptions.
	/// </summary>
	[Serializable]
	public class GalreToRuntimeServiceHostException : GalreToRuntimeException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeServiceHostException"/> class.
		/// </summary>
		public GalreToRuntimeServiceHostException() : base(SR.GetString("galreToRuntimeServiceHostException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeServiceHostException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public GalreToRuntimeServiceHostException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeServiceHostException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public GalreToRuntimeServiceHostException(string message, Exception innerException) : base(message,
			innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeServiceHostException"/> class.
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		public GalreToRuntimeServiceHostException(Exception innerException) : base(null, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeServiceHostException"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected GalreToRuntimeServiceHostException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
