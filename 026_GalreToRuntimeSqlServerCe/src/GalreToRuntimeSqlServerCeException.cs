#region Using directives

using System;
using System.Runtime.Serialization;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.SqlServerCe.Resources;

#endregion

namespace GalreTo.Runtime.SqlServerCe
{
	/// <summary>
	/// A GalreTo SQL Server CE database engine exception.
	/// </summary>
	[Serializable()]
    public class GalreToRuntimeSqlServerCeException : GalreToRuntimeDatabaseException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeSqlServerCeException"/> class.
		/// </summary>
		public GalreToRuntimeSqlServerCeException() : base(SR.GetString("galreToRuntimeDatabaseException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeSqlServerCeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public GalreToRuntimeSqlServerCeException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeSqlServerCeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public GalreToRuntimeSqlServerCeException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeSqlServerCeException"/> class.
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		public GalreToRuntimeSqlServerCeException(Exception innerException) : base(innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GalreToRuntimeSqlServerCeException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected GalreToRuntimeSqlServerCeException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
