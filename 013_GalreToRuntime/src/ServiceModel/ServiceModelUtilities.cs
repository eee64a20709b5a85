/*
 * Reads and writes web request and response data through the WCF WebOperationContext, which is
 * looked up by name at runtime and reached only through reflection. Every context-based method
 * walks the same chain, the static Current property, then IncomingRequest or OutgoingResponse,
 * then Headers. Each one returns null or does nothing as soon as a link in that chain is missing.
 * The cached context type and its resolved flag are the only shared state. Separately, the class
 * decodes URL-encoded form bodies and closes WCF clients, aborting them when Close fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.ServiceModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.BinaryServices;
using System.ServiceModel.Channels;
using System.Reflection;
using System.Collections.Specialized;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using System.Web.Compilation;
using System.Web;

namespace GalreTo.Runtime.ServiceModel
{
	public sealed class ServiceModelUtilities
	{
		/// <summary>
		/// Cached result of the by-name lookup. It stays null when the type cannot be found.
		/// </summary>
		private static Type _webOperationContextType;
		/// <summary>
		/// Separates "not looked up yet" from "looked up and not found", so a missing type is not
		/// searched for on every call.
		/// </summary>
		private static bool _webOperationContextTypeResolved = false;

		private ServiceModelUtilities()
		{
		}

		#region WebOperationContext

		/// <summary>
		/// Copies the request's Content-Type, the file name from Content-Location, and
		/// Last-Modified onto the blob. Each header is handled on its own, and a header that is
		/// absent or unusable leaves that blob property unchanged.
		/// </summary>
		public static void AddWebOperationMetadata(BaseBinaryLargeObject blob)
		{
			if (blob == null)
				return;

			// do nothing if not relevant / in the proper version of the framework
			if (WebOperationContextType == null)
				return;

			// Reading the field directly is valid only because the WebOperationContextType check
			// above has just filled the cache.
			object woc = _webOperationContextType.GetProperty("Current").GetValue(null, null);

			if (woc == null)
				return; // not in a WebOperationContext

			object request = woc.GetType().GetProperty("IncomingRequest").GetValue(woc, null);
			if (request == null)
				return; // no request

			WebHeaderCollection headers = request.GetType().GetProperty("Headers").GetValue(request, null) as WebHeaderCollection;
			if (headers == null)
				return; // no headers

			// initialize attributes from woc

			string contentType = ConvertUtilities.Nullify(headers[HttpRequestHeader.ContentType], true);
			if (contentType != null)
				blob.ContentType = contentType;

			string contentLocation = ConvertUtilities.Nullify(headers[HttpRequestHeader.ContentLocation], true);
			if (contentLocation != null)
			{
				try
				{
					Uri uri;

					if (Uri.TryCreate(contentLocation, UriKind.RelativeOrAbsolute, out uri))
					{
						if (uri.IsAbsoluteUri && uri.Segments.Length > 0)
							blob.FileName = uri.Segments[uri.Segments.Length - 1];
						else if (!uri.IsAbsoluteUri)
							blob.FileName = Path.GetFileName(contentLocation);
					}
				}
				catch
				{
				}
			}

			string lastModified = ConvertUtilities.Nullify(headers[HttpRequestHeader.LastModified], true);
			if (lastModified != null)
			{
				try
				{
					// Parsed with the invariant culture. A value that cannot be parsed throws, the
					// exception is swallowed, and the blob keeps its last write time.
					DateTime dt = DateTime.Parse(lastModified, System.Globalization.DateTimeFormatInfo.InvariantInfo);
					blob.InternalSetLastWriteTimeUtc(dt);
				}
				catch
				{
				}
			}
		}

		private static Type WebOperationContextType
		{
			get
			{
				if (!_webOperationContextTypeResolved)
				{
					// Passing false means a type that cannot be found yields null instead of
					// throwing, and callers treat null as "no web context available".
					_webOperationContextType = BuildManager.GetType("System.ServiceModel.Web.WebOperationContext", false);
					_webOperationContextTypeResolved = true;
				}

				return _webOperationContextType;
			}
		}

		public static void SetWebOperationStatus(HttpStatusCode statusCode)
		{
			SetWebOperationStatus(statusCode, null);
		}

		public static void SetWebOperationStatus(HttpStatusCode statusCode, string statusDescription)
		{
			// do nothing if not relevant / in the proper version of the framework
			if (WebOperationContextType == null)
				return;

			object woc = _webOperationContextType.GetProperty("Current").GetValue(null, null);

			if (woc == null)
				return; // not in a WebOperationContext

			object response = woc.GetType().GetProperty("OutgoingResponse").GetValue(woc, null);
			if (response == null)
				return; // no response

			// Set by reflection, so the HttpStatusCode value is boxed and assigned to the
			// response's StatusCode property.
			response.GetType().GetProperty("StatusCode").SetValue(response, statusCode, null);

			if (statusDescription != null)
				response.GetType().GetProperty("StatusDescription").SetValue(response, statusDescription, null);
		}

		/// <summary>
		/// Writes Content-Disposition, Content-Type and Last-Modified on the outgoing response from
		/// the blob's metadata.
		/// </summary>
		public static void AddWebOperationContextHeader(BaseBinaryLargeObject blob)
		{
			if (blob == null)
				return;

			// do nothing if not relevant / in the proper version of the framework
			if (WebOperationContextType == null)
				return;

			object woc = _webOperationContextType.GetProperty("Current").GetValue(null, null);

			if (woc == null)
				return; // not in a WebOperationContext

			object response = woc.GetType().GetProperty("OutgoingResponse").GetValue(woc, null);
			if (response == null)
				return; // no response

			WebHeaderCollection headers = response.GetType().GetProperty("Headers").GetValue(response, null) as WebHeaderCollection;
			if (headers == null)
				return; // no headers

			string fileName = blob.FileName;

			// Falls back to the property name. If both names are empty, no Content-Disposition is
			// added, but Content-Type and Last-Modified still are.
			if (string.IsNullOrEmpty(fileName))
				fileName = blob.PropertyName;

			if (!string.IsNullOrEmpty(fileName))
			{
				string contentDisposition = blob.ConfigurationContext.Configuration.BinaryServices.ContentDisposition;

				// For a configured disposition of "attachment" and the file "a b.txt", the header
				// becomes: attachment; filename="a b.txt". For an MSIE user agent it becomes
				// filename="a%20b.txt" after UrlPathEncode.
				StringBuilder cd = new StringBuilder(contentDisposition + "; filename=\"");

				bool isMSIE = false;

				object request = woc.GetType().GetProperty("IncomingRequest").GetValue(woc, null);

				if (request != null)
				{
					string userAgent = request.GetType().GetProperty("UserAgent").GetValue(request, null) as string;

					if (userAgent != null && userAgent.IndexOf("MSIE", StringComparison.OrdinalIgnoreCase) >= 0)
						isMSIE = true;
				}

				string fileNameSafe;

				if (isMSIE)
				{
					// utf8 is broke in IE
					fileNameSafe = HttpUtility.UrlPathEncode(fileName);
				}
				else
				{
					fileNameSafe = fileName;
				}

				cd.Append(fileNameSafe);
				cd.Append("\"");

				headers.Add("Content-Disposition", cd.ToString());
			}

			// content-type
			if (!string.IsNullOrEmpty(blob.ContentType))
				headers.Add(HttpResponseHeader.ContentType, blob.ContentType);

			// http-date
			headers.Add(HttpResponseHeader.LastModified, blob.LastWriteTimeUtc.ToString("r", System.Globalization.DateTimeFormatInfo.InvariantInfo));
		}

		#endregion

		public static Message GetMessageFromStream(Stream stream)
		{
			if (stream == null)
				return null;

			// Type.GetField with these flags searches only the stream's runtime type, so a private
			// "message" field declared on a base class is not found and the method returns null.
			FieldInfo fi = stream.GetType().GetField("message", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			if (fi == null)
				return null;

			return fi.GetValue(stream) as Message;
		}

		/// <summary>
		/// Buffers the whole stream, decodes it with the given encoding (UTF-8 when null), then
		/// splits on '&amp;'. For example, "a=1&amp;b&amp;&amp;c=x%20y" yields a="1", b=null and
		/// c="x y", and the empty entry is dropped. Repeated keys accumulate in the
		/// NameValueCollection rather than overwrite.
		/// </summary>
		public static NameValueCollection GetFormVariables(Stream stream, Encoding encoding)
		{
			if (encoding == null)
				encoding = Encoding.UTF8;

			NameValueCollection variables = new NameValueCollection();

			if (stream != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					BinaryServicesConfiguration.Copy(stream, ms, 4096);
					// The length bound is required because GetBuffer returns the whole internal
					// array, which can be longer than the data written.
					string formData = encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);

					foreach (string entry in formData.Split(new char[] {'&'}, StringSplitOptions.RemoveEmptyEntries))
					{
						string key, value;

						// a=b or a (when =b is absent)
						int eq = entry.IndexOf('=');

						if (eq < 0)
						{
							key = HttpUtility.UrlDecode(entry, encoding);
							value = null;
						}
						else
						{
							key = HttpUtility.UrlDecode(entry.Substring(0, eq), encoding);
							value = HttpUtility.UrlDecode(entry.Substring(eq + 1), encoding);
						}

						variables.Add(key, value);
					}
				}
			}

			return variables;
		}

		public static Encoding GetRequestContentEncoding()
		{
			WebHeaderCollection headers = GetRequestHeaders();

			if (headers == null)
				return null; // no headers

			string contentType = headers[HttpRequestHeader.ContentType];

			if (contentType == null)
				return null;// no type

			// For "text/plain; charset=utf-8", the text after the last "charset" is "=utf-8". The
			// text after '=' is then "utf-8", and that name is passed to Encoding.GetEncoding.
			int index = contentType.LastIndexOf("charset", StringComparison.OrdinalIgnoreCase);

			if (index < 0)
				return null;

			// multiple charsets, take the last one
			contentType = contentType.Substring(index + "charset".Length);

			index = contentType.IndexOf('=');

			if (index < 0)
				return null;

			contentType = contentType.Substring(index + 1).Trim();

			if (contentType.Length == 0)
				return null;

			// try to respect headers as much as possible

			try
			{
				// An encoding name that is not recognized throws. The catch turns that into null,
				// just like a missing charset.
				return Encoding.GetEncoding(contentType);
			}
			catch
			{
				return null;
			}
		}

		public static string GetRequestContentType()
		{
			WebHeaderCollection headers = GetRequestHeaders();

			if (headers == null)
				return null;

			return headers[HttpRequestHeader.ContentType];
		}

		/// <summary>
		/// Returns null when there is no web context or request. GetRequestContentEncoding and
		/// GetRequestContentType depend on this.
		/// </summary>
		public static WebHeaderCollection GetRequestHeaders()
		{
			// do nothing if not relevant / in the proper version of the framework
			if (WebOperationContextType == null)
				return null;

			object woc = _webOperationContextType.GetProperty("Current").GetValue(null, null);

			if (woc == null)
				return null; // not in a WebOperationContext

			object request = woc.GetType().GetProperty("IncomingRequest").GetValue(woc, null);
			if (request == null)
				return null; // no request

			WebHeaderCollection headers = request.GetType().GetProperty("Headers").GetValue(request, null) as WebHeaderCollection;
			if (headers == null)
				return null; // no headers

			return headers;
		}

		public static Uri GetRequestUri()
		{
			// do nothing if not relevant / in the proper version of the framework
			if (WebOperationContextType == null)
				return null;

			object woc = _webOperationContextType.GetProperty("Current").GetValue(null, null);

			if (woc == null)
				return null; // not in a WebOperationContext

			object request = woc.GetType().GetProperty("IncomingRequest").GetValue(woc, null);
			if (request == null)
				return null; // no request

			// UriTemplateMatch is null when the request was not matched against a URI template,
			// and then no URI is returned.
			object utm = request.GetType().GetProperty("UriTemplateMatch").GetValue(request, null);
			if (utm == null)
				return null; // no UriTemplateMatch

			return utm.GetType().GetProperty("RequestUri").GetValue(utm, null) as Uri;
		}
 		
		/// <summary>
		/// Closes the items in enumeration order. A null collection is rejected up front.
		/// </summary>
		public static void SafeClose(ISafeClosable[] closables)
		{
			if (closables == null)
				throw new ArgumentNullException("closables");

			foreach (ISafeClosable closable in closables)
				closable.SafeClose();
		}

		public static void SafeClose(IEnumerable<ISafeClosable> closables)
		{
			if (closables == null)
				throw new ArgumentNullException("closables");

			foreach (ISafeClosable closable in closables)
				closable.SafeClose();
		}

		public static Exception SafeClose<T>(ClientBase<T> client) where T : class
		{
			return SafeClose<T>(client, false);
		}

		/// <summary>
		/// Tries Close, and on any exception calls Abort so the channel is still torn down. The
		/// exception is rethrown when throwOnException is set; otherwise it is returned, and null
		/// means the close succeeded.
		/// </summary>
		public static Exception SafeClose<T>(ClientBase<T> client, bool throwOnException) where T : class
		{
			if (client == null)
				throw new ArgumentNullException("client");

			Exception saved = null;

			try
			{
				client.Close();
			}
			catch (CommunicationException cex)
			{
				saved = cex;
				client.Abort();
				if (throwOnException) throw;
			}
			catch (TimeoutException tex)
			{
				saved = tex;
				client.Abort();
				if (throwOnException) throw;
			}
			catch (Exception ex)
			{
				saved = ex;
				client.Abort();
				if (throwOnException) throw;
			}

			return saved;
		}
	}
}
