using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common.Resources;

namespace GalreTo.Model.Common
{
	/// <summary>
	/// Represents a CodeFluent warning.
	/// </summary>
	[Serializable]
	public class CodeFluentWarning : CodeFluentException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class.
		/// </summary>
		public CodeFluentWarning()
			: base(SR.GetString("codeFluentWarning"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentWarning(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentWarning(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected CodeFluentWarning(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class with a specified error message.
		/// </summary>
		/// <param name="nodeInfo">The node info.</param>
		/// <param name="message">The error message.</param>
		public CodeFluentWarning(INodeInfo nodeInfo, string message)
			: base(nodeInfo, message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentWarning"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="nodeInfo">The node info.</param>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentWarning(INodeInfo nodeInfo, string message, Exception innerException)
			: base(nodeInfo, message, innerException)
		{
		}
	}
}
