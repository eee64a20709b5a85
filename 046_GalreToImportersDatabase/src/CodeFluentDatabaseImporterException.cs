using System;
using GalreTo.Model.Common;
using System.Runtime.Serialization;
using GalreTo.Importers.Database.Resources;

namespace GalreTo.Importers.Database
{
	// Summary:
	//     Represents a CodeFluent database importer error.
	[Serializable]
	public class CodeFluentDatabaseImporterException : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentDatabaseImporterException"/> class.
		/// </summary>
		public CodeFluentDatabaseImporterException() :
			base(SR.GetString("codeFluentDatabaseImporterException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentDatabaseImporterException"/> class with a user-supplied error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentDatabaseImporterException(string message) :
			base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentDatabaseImporterException"/> class with a user-supplied error message
		/// and a reference to the inner Exception that is the cause of this Exception.
		/// </summary>
		/// <param name="message">An error message that describes the error that occurred during the database import. The content of the message parameter is intended to be understood by humans.</param>
		/// <param name="innerException">The Exception that is the cause of the current Exception. If the innerException parameter is not a null reference (Nothing in Visual Basic), the current Exception is raised in a catch block that handles the inner Exception.</param>
		public CodeFluentDatabaseImporterException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentDatabaseImporterException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		protected CodeFluentDatabaseImporterException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
