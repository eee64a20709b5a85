/*
 * Exception for PostgreSQL producer errors. The parameterless constructor takes its message from
 * the "postgreSQLProducerException" resource, and the protected constructor supports
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.PostgreSQL.Resources;

namespace GalreTo.Producers.PostgreSQL
{
	/// <summary>
	/// This Exception is throwed when Producer mwet a problem.
	/// </summary>
	[Serializable]
	public class PostgreSQLProducerException : CodeFluentException
	{
		public PostgreSQLProducerException() : base(SR.GetString("postgreSQLProducerException"))
		{
		}

		public PostgreSQLProducerException(string message) : base(message)
		{
		}

		public PostgreSQLProducerException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected PostgreSQLProducerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
