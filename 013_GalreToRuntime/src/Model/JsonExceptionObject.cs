using System;
using System.Text;
using System.IO;
using System.Web;
using System.Runtime.Serialization.Json;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Model
{
	/// <summary>
	/// Wraps a .Net exception so that it could be serialized as a JSON object and
	/// returned to a caller as a response.
	/// </summary>
	public sealed class JsonExceptionObject
	{
		/// <summary>
		/// Converts an exception to its JSON representation.
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		public static Stream GetReturnStream(Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}

			// The stream is returned at position 0 so the caller reads the JSON from its start;
			// the writer isn't disposed because that would close the stream.
			ChunkedMemoryStream inputStream = new ChunkedMemoryStream();
			// UTF-8 without a byte order mark, so the response body begins straight with the JSON.
			StreamWriter writer = new StreamWriter(inputStream, new UTF8Encoding(false));
			JsonExceptionObject jso = new JsonExceptionObject(exception);
			JsonUtilities.Serialize(writer, jso);
			writer.Flush();

			inputStream.Position = 0;
			return inputStream;
		}
		/// <summary>
		/// Gets the IsJsonExceptionObject property for the data template 
		/// <Accessor TemplateName="ExceptionHandlerReturnStream|ExceptionHandlerStatusCode|ExceptionHandlerMimeType" Property="IsJsonExceptionObject" />
		/// </summary>
		public bool IsJsonExceptionObject
		{
			// Always true; response templates check it to find out which object they got.
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Initialized a new instance of the <see cref="JsonExceptionObject"/> class.
		/// </summary>
		/// <param name="exception"></param>
		public JsonExceptionObject(Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}

			this.Exception = exception;
		}

		/// <summary>
		/// Exception wrapped in this object.
		/// </summary>
		public Exception Exception
		{
			get;
			private set;
		}
		/// <summary>
		/// Gets the error code.
		/// </summary>
		public int Code
		{
			get
			{
				// search for an GalreToRuntimeException or a HttpException.
				Exception exception = GalreToRuntimeException.GetInterestingException(Exception);

				// 0 means no runtime or HTTP exception was found, so the message has no code
				// prefix.
				if (exception == null)
				{
					return 0;
				}

				// message starts with an error code.
				return GalreToRuntimeException.GetCode(exception.Message);
			}
		}

		#region Message
		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message
		{
			get
			{
				// get full message.
				string message = this.FullMessage;

				// no message at all (no exception).
				if (this.FullMessage == null)
				{
					return null;
				}

				// remove the error code for a user friendly message.
				if (this.Code != 0)
				{
					// Drops a 7-character code prefix, e.g. "CF12345 Not found" gives "Not found",
					// or a 5-character "HTxxx" prefix for HTTP codes.
					// Assumes any message with a non-zero code begins with such a prefix.
					int prefixLength = message.StartsWith("HT", StringComparison.Ordinal) ? 5 : 7;
					return message.Substring(prefixLength).Trim();
				}
				return message;
			}
		}
		/// <summary>
		/// Gets the full message (with code on the form "CFxxxxx" or "HTxxx").
		/// </summary>
		public string FullMessage
		{
			get
			{
				// search for an GalreToRuntimeException/HttpException and rebuild HRESULT message with nested exception messages
				return GalreToRuntimeException.GetAllMessages(Exception, "<br/>");
			}
		}
		#endregion
	}
}
