using System;
using System.Runtime.Serialization;

namespace GalreTo.Model.Common
{
	/// <summary>
	/// Represents a CodeFluent input/output exception, raised when a file or package cannot be read or written.
	/// </summary>
	[Serializable]
	public class CodeFluentIOException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentIOException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentIOException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentIOException"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentIOException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentIOException"/> class with serialized data.
		/// </summary>
		protected CodeFluentIOException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
