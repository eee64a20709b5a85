namespace GalreTo.Producers.Office
{
	using System;
	using System.Runtime.Serialization;
	
	using GalreTo.Model.Common;

	using GalreTo.Producers.Office.Resources;

	/// <summary>
	/// Represents a CodeFluent Office Producer exception.
	/// </summary>
    [Serializable]
    public class CodeFluentOfficeProducerException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentOfficeProducerException"/> class.
		/// </summary>
		public CodeFluentOfficeProducerException() : base (SR.GetString("codeFluentOfficeProducerException"))
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentOfficeProducerException"/> class.
		/// </summary>
		/// <param name="message">Message of the exception.</param>
		public CodeFluentOfficeProducerException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentOfficeProducerException"/> class.
		/// </summary>
		/// <param name="message">Message of the exception.</param>
		/// <param name="innerException">Inner exception.</param>
		public CodeFluentOfficeProducerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Used by the framework for serialization.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected CodeFluentOfficeProducerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
