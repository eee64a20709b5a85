using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common.Resources;

namespace GalreTo.Model.Common
{
	/// <summary>
	/// Represents a CodeFluent internal exception.
	/// </summary>
	[Serializable]
	public class CodeFluentInternalException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentInternalException"/> class.
		/// </summary>
		public CodeFluentInternalException()
			: base(SR.GetString("codeFluentInternalException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentInternalException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentInternalException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentInternalException"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentInternalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentInternalException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected CodeFluentInternalException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
