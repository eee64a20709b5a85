namespace GalreTo.Model.Common
{
	using System;
	using System.Xml;
	using System.Runtime.Serialization;
	using Resources;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Represents a CodeFluent exception.
	/// </summary>
	[Serializable]
	public class CodeFluentException : Exception, INodeInfo, IXmlLineInfo
	{
		/// <summary>
		/// The generic code.
		/// </summary>
		public const int GenericCode = 2;
		/// <summary>
		/// Nullable so that "not known" stays distinct from 0. HasLineInfo, serialization and the
		/// public getters all rely on that difference.
		/// </summary>
		private int? _lineNumber;
		private int? _linePosition;
		private string _filePath;
		private Guid? _id;

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class.
		/// </summary>
		public CodeFluentException() : base(SR.GetString("codeFluentException"))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public CodeFluentException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Copies the location of a model node. A null node leaves every field unset, so the
		/// exception reports no file, an empty id and no line info.
		/// </summary>
		private void SetNodeInfo(INodeInfo nodeInfo)
		{
			if (nodeInfo == null)
				return;

			this._filePath = nodeInfo.FilePath;
			this._id = nodeInfo.Id;

			// Line and position are copied only when the node says it has them. Otherwise
			// HasLineInfo stays false, and a 0 line is not taken as real.
			if (nodeInfo.HasLineInfo())
			{
				this._lineNumber = nodeInfo.LineNumber;
				this._linePosition = nodeInfo.LinePosition;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class with a specified error message.
		/// </summary>
		/// <param name="nodeInfo">The node info.</param>
		/// <param name="message">The error message.</param>
		public CodeFluentException(INodeInfo nodeInfo, string message) : base(message)
		{
			this.SetNodeInfo(nodeInfo);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="nodeInfo">The node info.</param>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CodeFluentException(INodeInfo nodeInfo, string message, Exception innerException) : base(message, innerException)
		{
			this.SetNodeInfo(nodeInfo);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected CodeFluentException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Entries are scanned by name instead of read by key. GetObjectData omits absent
			// values, and SerializationInfo.GetValue throws for a name that is missing.
			foreach (SerializationEntry entry in info)
			{
				switch (entry.Name)
				{
					case "lineNumber":
						// Falls back to 0 if the stored value does not convert. The field still
						// becomes non-null, so HasLineInfo turns true.
						this._lineNumber = ConvertUtilities.ChangeType<int>(entry.Value, 0);
						break;
					case "linePosition":
						this._linePosition = ConvertUtilities.ChangeType<int>(entry.Value, 0);
						break;
					case "id":
						this._id = ConvertUtilities.ChangeType<Guid>(entry.Value);
						break;
					case "filePath":
						this._filePath = ConvertUtilities.Nullify(ConvertUtilities.ChangeType<string>(entry.Value), true);
						break;
				}
			}
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="SerializationInfo"/> 
		/// with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only known values are written, so a round trip keeps unset fields null rather than
			// turning them into 0 or Guid.Empty.
			if (this._lineNumber.HasValue)
				info.AddValue("lineNumber", this._lineNumber.Value);
			if (this._linePosition.HasValue)
				info.AddValue("linePosition", this._linePosition.Value);
			if (this._id.HasValue)
				info.AddValue("id", this._id.Value);
			if (!string.IsNullOrEmpty(this._filePath))
				info.AddValue("filePath", this._filePath);

			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Determines whether the specified exception is generic.
		/// </summary>
		/// <param name="e">The exception.</param>
		/// <returns>
		/// <c>true</c> if the specified exception is generic; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsGeneric(CodeFluentException e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			if (e.Message == null)
				return false;

			// This prefix is the message form of GenericCode, so GetCode returns 2 for any message
			// that passes this test.
			return e.Message.StartsWith("CF0002: ");
		}

		/// <summary>
		/// Creates a generic <see cref="CodeFluentException"/>.
		/// </summary>
		/// <param name="error">The error.</param>
		/// <returns></returns>
		public static CodeFluentException CreateGeneric(string error)
		{
			return new CodeFluentException(SR.GetString("genericException", error));
		}

		/// <summary>
		/// Creates a new <see cref="CodeFluentException"/> from <see cref="Exception"/>.
		/// </summary>
		/// <param name="e">The original exception.</param>
		/// <returns></returns>
		public static CodeFluentException CreateGeneric(Exception e)
		{
			if (e == null)
			{
				return new CodeFluentException(SR.GetString("genericException"));
			}
			return new CodeFluentException(SR.GetString("genericException"), e);
		}

		/// <summary>
		/// Creates an inner <see cref="CodeFluentException"/> exception.
		/// </summary>
		/// <param name="e">The exception.</param>
		/// <returns>An inner <see cref="CodeFluentException"/>.</returns>
		public static CodeFluentException CreateInner(Exception e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			return new CodeFluentException(SR.GetString("innerException"), e);
		}

		/// <summary>
		/// Gets the code of a CodeFluent error message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public static int GetCode(string message)
		{
			if (message == null)
				return GenericCode;
			if (!message.StartsWith("CF"))
				return GenericCode;
			// The search starts at index 2 to skip "CF". For "CF0012: Bad name" the colon is at 6,
			// and the text between parses to 12. Text that is not a number gives GenericCode.
			int i = message.IndexOf(':', 2);
			if (i < 0)
				return GenericCode;
			return ConvertUtilities.ToInt32(message.Substring(2, i - 2), GenericCode);
		}

		/// <summary>
		/// Gets the code of the exception.
		/// </summary>
		/// <value>
		/// The code.
		/// </value>
		public int Code
		{
			get { return GetCode(this.Message); }
		}

		/// <summary> 
		/// Gets the node info corresponding with the specified exception. 
		/// </summary> 
		/// <param name="exception">The exception.</param> 
		/// <returns></returns> 
		public static INodeInfo GetNodeInfo(Exception exception)
		{
			INodeInfo nodeInfo;
			// Never returns null. When nothing is found, the result reports no line info, so
			// callers need no null check.
			if (GetNodeInfo(exception, out nodeInfo))
				return nodeInfo;
			return new NodeInfo(false);
		}

		/// <summary> 
		/// Gets the node info corresponding with the specified exception. 
		/// </summary> 
		/// <param name="exception">The exception.</param> 
		/// <param name="nodeInfo">The node info.</param> 
		/// <returns></returns> 
		public static bool GetNodeInfo(Exception exception, out INodeInfo nodeInfo)
		{
			// Search order: the exception itself as INodeInfo, then an XmlException's position,
			// then the inner exception chain. A null at the end of the chain returns false with
			// nodeInfo null.
			nodeInfo = null;
			if (exception != null)
			{
				nodeInfo = exception as INodeInfo;
				if (nodeInfo != null)
					return true;

				XmlException xmlException = exception as XmlException;
				if (xmlException != null)
				{
					nodeInfo = new NodeInfo(true)
					{
						LineNumber = xmlException.LineNumber,
						LinePosition = xmlException.LinePosition,
						FilePath = xmlException.SourceUri
					};

					return true;
				}

				// The guard stops an exception whose inner exception is itself from recursing
				// forever.
				if (exception.InnerException != exception)
					return GetNodeInfo(exception.InnerException, out nodeInfo);
			}
			return false;
		}

		/// <summary>
		/// Lightweight location holder. HasLineInfo reports the flag given at construction, not
		/// whether LineNumber is non-zero.
		/// </summary>
		private class NodeInfo : INodeInfo, IXmlLineInfo
		{
			private bool _hasInfo;

			public NodeInfo(bool hasInfo)
			{
				this._hasInfo = hasInfo;
			}

			public Guid Id { get; set; }

			public string FilePath { get; set; }

			public int LineNumber { get; set; }

			public int LinePosition { get; set; }

			public bool HasLineInfo()
			{
				return this._hasInfo;
			}
		}

		Guid INodeInfo.Id
		{
			get { return this.NodeId; }
		}

		string INodeInfo.FilePath
		{
			get { return this.NodeFilePath; }
		}

		/// <summary>
		/// Gets the file path of this exception.
		/// </summary>
		/// <value>The file path of this exception.</value>
		public virtual string NodeFilePath
		{
			get { return this._filePath; }
		}

		/// <summary>
		/// Gets the node id of this node info.
		/// </summary>
		/// <value>The node id.</value>
		public virtual Guid NodeId
		{
			// Guid.Empty stands for "no node id" both here and through INodeInfo.Id.
			get { return this._id.HasValue ? this._id.Value : Guid.Empty; }
		}

		/// <summary>
		///  Gets a value that indicates whether the line information of this exception 
		///  is available.
		/// </summary>
		/// <returns>
		/// true if <see cref="LineNumber"/> and <see cref="LinePosition"/> 
		/// are available; otherwise, false.
		/// </returns>
		public virtual bool HasLineInfo()
		{
			// Only the line number decides this. Position may still be 0 when the line is known.
			return this._lineNumber.HasValue;
		}

		/// <summary>
		/// Gets the current line number.
		/// </summary>
		/// <value>
		/// The current line number or 0 if no line number is available.
		/// </value>
		public virtual int LineNumber
		{
			get { return this._lineNumber.HasValue ? this._lineNumber.Value : 0; }
		}

		/// <summary>
		/// Gets a value indicating the current line position.
		/// </summary>
		/// <value>
		/// The current line position or 0 if no line information is available.
		/// </value>
		public virtual int LinePosition
		{
			get { return this._linePosition.HasValue ? this._linePosition.Value : 0; }
		}
	}
}
