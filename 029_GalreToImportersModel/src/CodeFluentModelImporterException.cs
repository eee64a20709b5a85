#region Using Directives

using System;
using GalreTo.Model.Common;
using GalreTo.Importers.Model.Resources;

#endregion

namespace GalreTo.Importers.Model
{
	/// <summary>
	/// The exception that is thrown when an error occurs during a code import.
	/// </summary>
	[Serializable()]
	public class CodeFluentModelImporterException : CodeFluentException
	{
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentModelImporterException"/> class.
		/// </summary>
		public CodeFluentModelImporterException() : base(SR.GetString("codeFluentModelImporterException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentModelImporterException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that indicates the reason this exception was thrown.</param>
		public CodeFluentModelImporterException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentModelImporterException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception, or a <see langword="null"/> reference (<see langword="Nothing"/> in Visual Basic) if no inner exception is specified.</param>
		public CodeFluentModelImporterException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentModelImporterException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected CodeFluentModelImporterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
