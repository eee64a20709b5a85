using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.SharePoint.Resources;

namespace GalreTo.Producers.SharePoint
{
	/// <summary>
	/// This <see cref="Exception"/> type is thrown by the CodeFluent SharePoint producers.
	/// </summary>
	[Serializable]
	public class CodeFluentSharePointProducerException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentSharePointProducerException"/> class.
		/// </summary>
		public CodeFluentSharePointProducerException() : base(SR.GetString("codeFluentSharePointProducerException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentSharePointProducerException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public CodeFluentSharePointProducerException(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentSharePointProducerException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public CodeFluentSharePointProducerException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentSharePointProducerException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected CodeFluentSharePointProducerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
