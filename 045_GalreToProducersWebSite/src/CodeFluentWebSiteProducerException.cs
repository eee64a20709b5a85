using System;
using System.Text;
using System.Runtime.Serialization;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Model.Common;

	/// <summary>
	/// Represents an exception raised by the CodeFluent Entities web site producer.
	/// </summary>
	[Serializable]
	public class CodeFluentWebSiteProducerException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWebSiteProducerException"/> class.
		/// </summary>
		public CodeFluentWebSiteProducerException() : base(SR.GetString("codeFluentWebSiteProducerException")) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWebSiteProducerException"/> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentWebSiteProducerException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWebSiteProducerException"/> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The inner exception.</param>
		public CodeFluentWebSiteProducerException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		/// <param name="info">The stream containing the serialized data.</param>
		/// <param name="context">The origin and destination of the stream.</param>
		protected CodeFluentWebSiteProducerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
