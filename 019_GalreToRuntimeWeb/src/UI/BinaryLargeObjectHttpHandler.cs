using System;
using System.Net;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Globalization;
using System.Configuration;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;

using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Web.Resources;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI
{
    /// <summary>
    /// Defines an HTTP Handler to get a <see cref="BinaryLargeObject"/> as an <see cref="System.IO.Stream"/> from its <see cref="GalreToPersistence"/> location.
    /// </summary>
    /// <remarks>The query string is constructed as follow: ?p=[xxx]&amp;i=[xxx]&amp;n=[xxx]</remarks>
    public class BinaryLargeObjectHttpHandler : IHttpHandler
    {
        /// <summary>
        /// The default path of the handler.
        /// </summary>
        public const string HandlerPath = "blobhandler.ashx";

        /// <summary>
        /// The path of the hack to get a thumbnail file that is not an image (forcing the blobhandler to delegate to the icon associated to the file extension).
        /// </summary>
        public const string ThumbnailFix = "th"; // *.th.* ie. sample.th.exe

        /// <summary>
        /// The content disposition parameter name.
        /// </summary>
        public const string ContentDispositionParameterName = "d";

        /// <summary>
        /// The content type parameter name.
        /// </summary>
        public const string ContentTypeParameterName = "t";

        /// <summary>
        /// The entity name parameter name.
        /// </summary>
        public const string EntityNameParameterName = "e";

        /// <summary>
        /// The file extension parameter name.
        /// </summary>
        public const string FileExtensionParameterName = "x";

        /// <summary>
        /// The file name parameter name.
        /// </summary>
        public const string FileNameParameterName = "f";

        /// <summary>
        /// The identifiers parameter name.
        /// </summary>
        public const string IdentifiersParameterName = "i";

        /// <summary>
        /// The image height parameter name.
        /// </summary>
        public const string ImageHeightParameterName = "h";

        /// <summary>
        /// The image width parameter name.
        /// </summary>
        public const string ImageWidthParameterName = "w";

        /// <summary>
        /// The no cache parameter name.
        /// </summary>
        public const string NoCacheParameterName = "a";

        /// <summary>
        /// No if modified since.
        /// </summary>
        public const string NoIfModifiedSinceParameterName = "s";

        /// <summary>
        /// The no found parameter name.
        /// </summary>
        public const string NotFoundParameterName = "nf";

        /// <summary>
        /// The not found url parameter name.
        /// </summary>
        public const string NotFoundUrlParameterName = "n";

        /// <summary>
        /// The options name parameter name.
        /// </summary>
        public const string OptionsNameParameterName = "o";

        /// <summary>
        /// The property name parameter name.
        /// </summary>
        public const string PropertyNameParameterName = "p";

        /// <summary>
        /// The URL type parameter name.
        /// </summary>
        public const string UrlTypeParameterName = "u";

        #region Trace

        private const int _level = 0x5208;

        /// <summary>
        /// Gets the full name of the CLR type of the Blob's property (in a blob cache-directory hierarchy, this is used as the directory name).
        /// </summary>
        /// <value>The full name of the CLR type of the Blob's property..</value>
        private string _entityClrFullTypeName;
        #endregion

        private static int _logContextError = -1;
        private static CaptchaImageGenerator _captchaGenerator;

        [DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetProfilesDirectoryW(string lpProfilesDir, ref int lpcchSize);

        /// <summary>
        /// Returns the ASPNET temporary cache directory root path.
        /// </summary>
        /// <returns>The ASPNET temporary cache directory root path.</returns>
        public static string GetAspNetDefaultIconsCache()
        {
            return Path.Combine(GetAspNetTempPath(), "CFIcons");
        }

        /// <summary>
        /// Returns the ASPNET temporary cache directory root path.
        /// </summary>
        /// <returns>The ASPNET temporary cache directory root path.</returns>
        public static string GetAspNetDefaultBlobsCache()
        {
            return Path.Combine(GetAspNetTempPath(), "CFBlobs");
        }

        public static string GetAspNetTempPath()
        {
            int length = 256;
            string path = new string('\0', length);

            if (GetProfilesDirectoryW(path, ref length) == false)
            {
                // use this utility class to throw an exception.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            path = path.Substring(0, length - 1);
            string aspNetDirectory = Path.Combine(Path.Combine(path, Environment.MachineName), "ASPNET");
            string tempPath = Path.GetTempPath();
            string pathRooted = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(tempPath)));
            tempPath = tempPath.Substring(pathRooted.Length + 1);
            return Path.Combine(aspNetDirectory, tempPath);
        }

        #region Properties

        /// <summary>
        /// Gets the GalreTo context.
        /// </summary>
        /// <value>The GalreTo context.</value>
        public virtual GalreToContext GalreToContext
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the binary large object from its <see cref="GalreToPersistence"/> location using the specified <paramref name="context"/> and <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        /// <param name="propertyName">The name of the <see cref="BinaryLargeObject"/> property to load.</param>
        /// <param name="identifiersValues">The identifiers of <see cref="BinaryLargeObject"/> in persistence layer. Allows to identify the <see cref="GalreToEntity"/> containing the <see cref="BinaryLargeObject"/> to load.</param>
        /// <returns>A <see cref="BinaryLargeObject"/> loaded from its persistence location.</returns>
        public virtual BinaryLargeObject LoadBinaryLargeObject(HttpContext context, string propertyName, object[] identifiersValues)
        {
            return null;
        }

        /// <summary>
        /// Gets the CLR type name of the Blob's property.
        /// </summary>
        /// <value>The full name of the CLR type of the Blob's property.</value>
        public string EntityClrFullTypeName
        {
            get
            {
                return this._entityClrFullTypeName;
            }
            protected set
            {
                this._entityClrFullTypeName = value;
            }
        }

        #endregion

        private static void GetCurrentMethodName(int skipFrames, out string name)
        {
            name = null;
            StackFrame frame = new StackFrame(skipFrames, true);
            name += frame.GetMethod().Name;
        }

        [Conditional("TRACE")]
        internal static void DebugTrace(object value)
        {
            if (!TraceRangeCollection.Current.MustTrace(_level))
                return;

            string message;
            GetCurrentMethodName(2, out message);
        }

        /// <summary>
        /// Indicates if internal error during blob processing must be logged in the Windows event log.
        /// </summary>
        /// <remarks>This property can be set using the <c>GalreTo.Runtime.Web.UI.BinaryLargeObjectHttpHandler.LogContextError</c> key in the appSettings of the config file.</remarks>
        public static bool LogContextError
        {
            get 
            {
                if (_logContextError < 0)
                {
                    _logContextError = ConvertUtilities.ToInt32(ConfigurationManager.AppSettings[typeof(BinaryLargeObjectHttpHandler).FullName + ".LogContextError"], 1, CultureInfo.CurrentCulture);
                }
                return _logContextError == 1; 
            }
            set
            {
                _logContextError = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Enables processing of HTTP Web requests by a custom HttpHandler that implements the <see cref="IHttpHandler"/> interface.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        public virtual void ProcessRequest(HttpContext context)
        {
            try
            {
                this.SafeProcessRequest(context);
            }
            catch (Exception e)
            {
                if (e is System.Threading.ThreadAbortException)
                    return;

                if (LogContextError)
                {
                    string message = "An error occurred trying to process request for a Binary Large Object: " + e;
                    EventLogEntryType entryType = EventLogEntryType.Error;
                    if (!string.IsNullOrEmpty(e.Message))
                    {
                        if (e.Message.StartsWith("CF2028:") ||
                            e.Message.StartsWith("CF2029:"))
                        {
                            // This message means The location of a blob was deleted from the database but the site still
                            // contain a reference to the blob. Thus there is no need to log an error for this situation.
                            entryType = EventLogEntryType.Warning;
                        }
                    }
                    EventLog.WriteEntry("Application", message, entryType, 1967, 0);
                }
                try
                {
                    this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Error");
                }
                catch (Exception)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Writes the error (for example 403 - Forbidden, 404 - File not found).
        /// </summary>
        /// <param name="httpContext">The HTTPContext? the HttpContext is stored in the <see cref="HttpContext"/> class (not to be confused with an <see cref="HttpContext"/> object).</param>
        /// <param name="useHttpErrors">if set to <c>true</c> use custom HTTP error pages, otherwise, use default error page from IIS.</param>
        /// <param name="code">The error code.</param>
        protected void OnWriteError(HttpContext httpContext, bool useHttpErrors, HttpStatusCode code)
        {
            this.OnWriteError(httpContext, useHttpErrors, code, null);
        }

        /// <summary>
        /// Writes the error (for example 403 - Forbidden, 404 - File not found).
        /// </summary>
        /// <param name="httpContext">The HTTPContext? the HttpContext is stored in the <see cref="HttpContext"/> class (not to be confused with an <see cref="HttpContext"/> object).</param>
        /// <param name="useHttpErrors">if set to <c>true</c> use custom HTTP error pages, otherwise, use default error page from IIS.</param>
        /// <param name="code">The error code.</param>
        /// <param name="message">The message.</param>
        protected virtual void OnWriteError(HttpContext httpContext, bool useHttpErrors, HttpStatusCode code, string message)
        {
            HttpErrors.ResponseWrite(httpContext, useHttpErrors, code, message);
        }

        /// <summary>
        /// Writes the file extension image.
        /// </summary>
        /// <param name="context">The <see cref="GalreToContext"/>.</param>
        /// <param name="httpContext">The HTTP context.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="small">if set to <c>true</c> the icon used is 16x16, otherwise it is 32x32.</param>
        /// <param name="noCache">if set to <c>true</c> the blob is not cached.</param>
        protected virtual void OnWriteFileExtensionImage(GalreToContext context, HttpContext httpContext, string contentDisposition, string fileExtension, bool small, bool noCache)
        {
            ResponseWriteFileExtensionImage(context, httpContext, contentDisposition, fileExtension, small, noCache);
        }

        /// <summary>
        /// Redirects to the specified URL.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="url">The URL.</param>
        /// <param name="endResponse">if set to <c>true</c> [end response].</param>
        protected virtual void OnRedirect(HttpContext context, string url, bool endResponse)
        {
            context.Response.Redirect(url, endResponse);
        }

        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        /// <param name="url">The context.</param>
        /// <returns>The size of the image as a int[2] array.</returns>
        protected virtual int[] GetImageSize(EditableUri url)
        {
            int[] imageSize = new int[2];
            imageSize[0] = url.Parameters.GetValue(ImageWidthParameterName, this.GalreToContext.Configuration.BinaryServices.NotFoundImageDefaultWidth);
            imageSize[1] = url.Parameters.GetValue(ImageHeightParameterName, this.GalreToContext.Configuration.BinaryServices.NotFoundImageDefaultHeight);
            if (imageSize[0] < 0)
            {
                if (imageSize[1] >= 0)
                {
                    imageSize[0] = imageSize[1];
                }
            }
            else if (imageSize[1] < 0)
            {
                imageSize[1] = imageSize[0];
            }
            return imageSize;
        }

        protected virtual EditableUri GetUrl(HttpContext context)
        {
            return new EditableUri(context.Request.RawUrl, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Process the request.
        /// </summary>
        /// <param name="context">The context.</param>
        protected virtual void SafeProcessRequest(HttpContext context)
        {
            bool useHttpErrors = this.GalreToContext != null ? this.GalreToContext.Configuration.BinaryServices.UseHttpErrors : true;
            EditableUri url = GetUrl(context);

            BinaryLargeObjectUrlType urlType = url.Parameters.GetValue<BinaryLargeObjectUrlType>(UrlTypeParameterName, BinaryLargeObjectUrlType.Inline);
            if (urlType == BinaryLargeObjectUrlType.Captcha)
            {
                HandleCaptchaRequest(context, url);
                return;
            }

            if (this.GalreToContext == null)
            {
                throw new GalreToRuntimeWebException(GalreTo.Runtime.Web.Resources.SR.GetString("blobHandlerMissingGalreToContext"));
            }

            bool noCache = url.Parameters.GetValue<bool>(NoCacheParameterName, false);
            string notFoundUrl = url.Parameters.GetValue<string>(NotFoundUrlParameterName, null);
            if (notFoundUrl == null || !IsLocalUrl(context, notFoundUrl))
            {
                notFoundUrl = this.GalreToContext.Configuration.BinaryServices.NotFoundDefaultUrl;
            }
            string contentDisposition = url.Parameters.GetValue<string>(ContentDispositionParameterName, this.GalreToContext.Configuration.BinaryServices.ContentDisposition);
            string fileExtension = url.Parameters.GetValue<string>(FileExtensionParameterName, null);
            if (fileExtension != null)
            {
                this.OnWriteFileExtensionImage(this.GalreToContext, context, contentDisposition, fileExtension, urlType == BinaryLargeObjectUrlType.InlineSmallImage, noCache);
                return;
            }

            int[] imageSize = this.GetImageSize(url);
            if (url.Parameters.GetValue<bool>(BinaryLargeObjectHttpHandler.NotFoundParameterName, false))
            {
                if (!this.WriteNotFound(context, imageSize[0], imageSize[1]))
                {
                    this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not found", imageSize[0], imageSize[1]);
                }
                return;
            }

            _entityClrFullTypeName = url.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.EntityNameParameterName, null);
            if (_entityClrFullTypeName == null)
            {
                WriteNotFound(context, urlType, notFoundUrl, imageSize);
                return;
            }

            string propertyName = url.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.PropertyNameParameterName, null);
            if (propertyName == null)
            {
                WriteNotFound(context, urlType, notFoundUrl, imageSize);
                return;
            }

            string fileName = url.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.FileNameParameterName, null);

            object[] identifiersValues = url.Parameters.GetValue<object[]>(BinaryLargeObjectHttpHandler.IdentifiersParameterName, null);
            if (identifiersValues == null || identifiersValues.Length == 0)
            {
                WriteNotFound(context, urlType, notFoundUrl, imageSize);
                return;
            }

            // Get the cache infos for the blob
            BinaryLargeObject blob;
            if (this.GalreToContext.Configuration.BinaryServices.IsCacheEnabled)
            {
                blob = this.GalreToContext.Configuration.BinaryServices.CreateObject(null);
            }
            else
            {
                blob = LoadBinaryLargeObject(context, propertyName, identifiersValues);
                if (!string.IsNullOrEmpty(blob.FileName))
                    fileName = blob.FileName;
            }

            // If not ContentType, use the raw url one.
            string contentType = url.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.ContentTypeParameterName, null);
            if (contentType != null && !IsActiveContentType(contentType))
                blob.ContentType = contentType;
            else if (blob.ContentType == null)
                blob.ContentType = "application/octet-stream";

            if (noCache)
            {
                blob.IsCacheEnabled = false;
            }
            blob.PropertyName = propertyName;
            blob.EntityClrFullTypeName = _entityClrFullTypeName;

            if (this.GalreToContext.Configuration.BinaryServices.IsCacheEnabled)
            {
                foreach (object o in identifiersValues)
                {
                    blob.AddIdentifierValue(o);
                }
            }

            if (!this.ResponseWriteBlob(blob))
            {
                return;
            }

            // The following should always be done outside the read lock
            // because this can lead to a ReaderWriterLock to bock...
            if (this.GalreToContext.Configuration.BinaryServices.IsCacheEnabled && blob.CacheFilePath != null)
            {
                // The cache info is not null, this mean that its file is there.
                // Fix may occurs where the file entry is there but the file is not...
                if (!File.Exists(blob.CacheFilePath))
                {
                    // Perhaps this is due to the service shutdown or file removed by error
                    blob = LoadBinaryLargeObject(context, propertyName, identifiersValues);
                    if (blob == null)
                    {
                        this.WriteNotFound(context, urlType, notFoundUrl, imageSize);
                        return;
                    }
                    if (!string.IsNullOrEmpty(blob.FileName))
                        fileName = blob.FileName;

                    blob.LoadCache(this.GalreToContext, false, true);
                }
                else
                {
                    // Get the fileinfo and remove the file if it is size 0 and was not properly tagged for remove
                    FileInfo file = new FileInfo(blob.CacheFilePath);
                    if (file.Exists)
                    {
                        if (file.Length == 0)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                if (!File.Exists(blob.CacheFilePath))
                {
                    this.WriteNotFound(context, urlType, notFoundUrl, imageSize);
                    return;
                }

                if (urlType == BinaryLargeObjectUrlType.Inline && imageSize[0] > 0 && imageSize[1] > 0 && !File.Exists(GetThumbnailCachePath(blob)))
                {
                    try
                    {
                        if (!IsPerceivedAsImage(fileName))
                        {
                            if (fileExtension == null && fileName != null)
                            {
                                fileExtension = Path.GetExtension(fileName);
                            }
                            if (fileExtension != null)
                            {
                                this.OnWriteFileExtensionImage(this.GalreToContext, context, contentDisposition, fileExtension, urlType == BinaryLargeObjectUrlType.InlineSmallImage, noCache);
                            }
                            else
                            {
                                this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not an image");
                                context.Response.End();
                            }
                            return;
                        }
                        int width;
                        int height;
                        using (Image img = Image.FromFile(blob.CacheFilePath))
                        {
                            // Calculate the safe image size, keeping ratio.
                            if (img.Width == 0 || img.Height == 0)
                            {
                                width = 0;
                                height = 0;
                            }
                            else if (img.Width > img.Height)
                            {
                                width = imageSize[0];
                                height = (int)(((long)(imageSize[0] * img.Height)) / img.Width);
                            }
                            else
                            {
                                height = imageSize[1];
                                width = (int)(((long)(imageSize[1] * img.Width)) / img.Height);
                            }

                            // Save the thumbnail. This method preserves the source image format (parameter 2 of Save).
                            using (Image thumb = img.GetThumbnailImage(width, height, new Image.GetThumbnailImageAbort(OnThumbnailImageAbort), IntPtr.Zero))
                            {
                                thumb.Save(GetThumbnailCachePath(blob), this.GalreToContext.Configuration.BinaryServices.IconFormat);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not an image");
                        context.Response.End();
                        return;
                    }
                }

                if (urlType == BinaryLargeObjectUrlType.Inline && imageSize[0] > 0 && imageSize[1] > 0 && File.Exists(GetThumbnailCachePath(blob)))
                {
                    this.ResponseWriteCacheFile(context, GetThumbnailCachePath(blob), "th_" + fileName, useHttpErrors, this.GalreToContext.Configuration.BinaryServices.GetContentType(this.GalreToContext.Configuration.BinaryServices.IconFormat), contentDisposition, "th_" + blob.PropertyName);
                    return;
                }
                else
                {
                    this.ResponseWriteCacheFile(context, blob.CacheFilePath, fileName, useHttpErrors, blob.ContentType, contentDisposition, blob.PropertyName);
                    return;
                }                
            }

            context.Response.ContentType = blob.ContentType;
            blob = LoadBinaryLargeObject(context, propertyName, identifiersValues);
            if (!string.IsNullOrEmpty(blob.FileName))
                fileName = blob.FileName;

            if (urlType == BinaryLargeObjectUrlType.Inline)
            {
                using (ChunkedMemoryStream ms = new ChunkedMemoryStream())
                {
                    blob.Load(this.GalreToContext, ms);
                    ms.Position = 0;

                    if (ms.Length == 0)
                    {
                        this.WriteNotFound(context, urlType, notFoundUrl, imageSize);
                        return;
                    } 
                    
                    if (!IsPerceivedAsImage(fileName))
                    {
                        if (fileExtension == null && fileName != null)
                        {
                            fileExtension = Path.GetExtension(fileName);
                        }
                        if (fileExtension != null)
                        {
                            this.OnWriteFileExtensionImage(this.GalreToContext, context, contentDisposition, fileExtension, urlType == BinaryLargeObjectUrlType.InlineSmallImage, noCache);
                        }
                        else
                        {
                            this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not an image");
                            context.Response.End();
                        }
                        return;
                    }

                    WebUtilities.AddContentDispositionHeader(context, contentDisposition, fileName ?? blob.PropertyName);                    

                    try
                    {
                        using (Image img = Image.FromStream(ms))
                        {
                            int width;
                            int height;

                            // Calculate the safe image size, keeping ratio.
                            if (imageSize[0] == 0 || imageSize[1] == 0 || img.Width == 0 || img.Height == 0)
                            {                                
                                width = 0;
                                height = 0;
                            }
                            else if (img.Width > img.Height)
                            {
                                width = imageSize[0];
                                height = (int)(((long)(imageSize[0] * img.Height)) / img.Width);
                            }
                            else
                            {
                                height = imageSize[1];
                                width = (int)(((long)(imageSize[1] * img.Width)) / img.Height);
                            }

                            // Save the thumbnail. This method preserves the source image format (parameter 2 of Save).
                            using (Image thumb = img.GetThumbnailImage(width, height, new Image.GetThumbnailImageAbort(OnThumbnailImageAbort), IntPtr.Zero))
                            {
                                using (MemoryStream thumbStream = new MemoryStream())
                                {
                                    thumb.Save(thumbStream, img.RawFormat);
                                    thumbStream.WriteTo(context.Response.OutputStream);
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        throw new GalreToRuntimeWebException(GalreTo.Runtime.Web.Resources.SR.GetString("imageStreamError", GalreToPersistence.BuildEntityKey(blob.IdentifiersValues)), e);
                    }
                }
            }
            else
            {
                // Set the file name
                WebUtilities.AddContentDispositionHeader(context, contentDisposition, fileName ?? blob.PropertyName);

                blob.Load(this.GalreToContext, context.Response.OutputStream);
                if (blob.Size == 0)
                {
                    if (notFoundUrl != null)
                    {
                        this.OnRedirect(context, notFoundUrl, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the not found.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns><c>true</c> if the not found was an image, otherwises, <c>false</c>.</returns>
        protected virtual bool WriteNotFound(HttpContext context, int width, int height)
        {
            this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not found", width, height);
            return true;
        }

        /// <summary>
        /// Responses the blob download.
        /// </summary>
        /// <param name="blob">The blob.</param>
        protected virtual bool ResponseWriteBlob(BinaryLargeObject blob)
        {
            return true;
        }

        /// <summary>
        /// Determines whether the specified file name is perceived as an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name is perceived as an image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPerceivedAsImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            Perceived perceived = ContentType.GetPerceivedType(fileName);
            if (perceived == null)
                return false;

            return perceived.PerceivedType == PerceivedType.Image;
        }

        /// <summary>
        /// Responses the cached.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="blob">The blob.</param>
        public static void ResponseWriteCached(HttpContext context, BinaryLargeObject blob)
        {
            ResponseWriteCached(context, blob, null);
        }

        /// <summary>
        /// Responses the cached.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="blob">The blob.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        public static void ResponseWriteCached(HttpContext context, BinaryLargeObject blob, string contentDisposition)
        {
            ResponseWriteCached(context, blob, contentDisposition, null);
        }

        /// <summary>
        /// Responses the cached.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="blob">The blob.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        public static void ResponseWriteCached(HttpContext context, BinaryLargeObject blob, string contentDisposition, string fileName)
        {
            ResponseWriteCached(context, blob, contentDisposition, fileName, null);
        }

        /// <summary>
        /// Responses the cached.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="blob">The blob.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="contentType">Type of the content.</param>
        public static void ResponseWriteCached(HttpContext context, BinaryLargeObject blob, string contentDisposition, string fileName, string contentType)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (blob == null)
                throw new ArgumentNullException("blob");

            if (blob.CacheFilePath == null)
                throw new ArgumentException(null, "blob");

            if (contentDisposition == null)
                contentDisposition = blob.ConfigurationContext.Configuration.BinaryServices.ContentDisposition;

            if (!File.Exists(blob.CacheFilePath))
            {
                blob.LoadCache(blob.ConfigurationContext, false, true);
            }
            else if (blob.IsCacheInvalid)
            {
                blob.LoadCache(blob.ConfigurationContext, true, true);
            }

            if (!File.Exists(blob.CacheFilePath))
            {
                HttpErrors.ResponseWrite(context, blob.ConfigurationContext.Configuration.BinaryServices.UseHttpErrors, HttpStatusCode.NotFound);
                return;
            }

            // Cache Control
            if (blob.ConfigurationContext.Configuration.BinaryServices.IsClientCacheEnabled)
            {
                DateTime dt = DateTime.MaxValue;
                string ifModifiedSinceHeader = GetIfModifiedSince(context);
                if (!string.IsNullOrEmpty(ifModifiedSinceHeader))
                {
                    try
                    {
                        dt = DateTime.Parse(ifModifiedSinceHeader, DateTimeFormatInfo.InvariantInfo);
                    }
                    catch
                    {
                    }

                    if (dt == ConvertUtilities.TruncateMilliseconds(File.GetLastWriteTime(blob.CacheFilePath)))
                    {
                        HttpErrors.ResponseWrite(context, blob.ConfigurationContext.Configuration.BinaryServices.UseHttpErrors, HttpStatusCode.NotModified);
                        return;
                    }
                }
            }

            // Set the file name
            if (fileName == null)
                fileName = blob.FileName;
            WebUtilities.AddContentDispositionHeader(context, contentDisposition, fileName ?? blob.PropertyName);

            // Set the content type
            if (contentType == null)
            {
                contentType = blob.ContentType;
                if (contentType == null && fileName != null)
                    contentType = BinaryServicesConfiguration.GetContentType(fileName, false);
            }
            context.Response.ContentType = contentType ?? "application/octet-stream";

            // Set the date when the blob was last modified to allow for HTTP pre-conditional:
            // If-Modified-Since, If-Unmodified-Since
            context.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(blob.CacheFilePath).ToString("r", DateTimeFormatInfo.InvariantInfo));
            context.Response.CacheControl = "no-cache";

            // Write the file and handle potential TempFileCollection.SharingViolation exceptions
            IOUtilities.WrapSharingViolations(delegate() { context.Response.TransmitFile(blob.CacheFilePath); }, blob.ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, blob.ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
        }

        protected virtual void ResponseWriteCacheFile(HttpContext context, string cacheFilePath, string fileName, bool useHttpErrors, string contentType, string contentDisposition, string propertyName)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Cache Control
            if (this.GalreToContext.Configuration.BinaryServices.IsClientCacheEnabled)
            {
                DateTime dt = DateTime.MaxValue;
                string ifModifiedSinceHeader = GetIfModifiedSince(context);
                if (!string.IsNullOrEmpty(ifModifiedSinceHeader))
                {
                    try
                    {
                        dt = DateTime.Parse(ifModifiedSinceHeader, DateTimeFormatInfo.InvariantInfo);
                    }
                    catch
                    {
                    }

                    if (dt == ConvertUtilities.TruncateMilliseconds(File.GetLastWriteTime(cacheFilePath)))
                    {
                        HttpErrors.ResponseWrite(context, useHttpErrors, HttpStatusCode.NotModified);
                        return;
                    }
                }
            }

            // Set the file name
            WebUtilities.AddContentDispositionHeader(context, contentDisposition, fileName ?? propertyName);

            // Set the content type
            context.Response.ContentType = contentType;

            // Set the date when the blob was last modified to allow for HTTP pre-conditional:
            // If-Modified-Since, If-Unmodified-Since
            context.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(cacheFilePath).ToString("r", DateTimeFormatInfo.InvariantInfo));

            // Write the file and handle potential TempFileCollection.SharingViolation exceptions
            IOUtilities.WrapSharingViolations(delegate() { context.Response.TransmitFile(cacheFilePath); }, this.GalreToContext.Configuration.BinaryServices.RetryCountOnSharingViolation, this.GalreToContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
        }

        /// <summary>
        /// Writes the not found.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="urlType">The URL type.</param>
        /// <param name="url">The URL.</param>
        /// <param name="imageSize">Size of the image.</param>
        protected virtual void WriteNotFound(HttpContext context, BinaryLargeObjectUrlType urlType, string url, int[] imageSize)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (url != null)
            {
                this.OnRedirect(context, url, true);
                return;
            }

            if (urlType != BinaryLargeObjectUrlType.File && urlType != BinaryLargeObjectUrlType.FileSmallImage)
            {
                if (imageSize == null)
                    throw new ArgumentNullException("imageSize");
                if (imageSize.Length < 2)
                    throw new ArgumentException(null, "imageSize");

                this.GalreToContext.Configuration.BinaryServices.WriteBitmap(context, "Not found", imageSize[0], imageSize[1]);
            }
            else
            {
                this.OnWriteError(context, this.GalreToContext.Configuration.BinaryServices.UseHttpErrors, HttpStatusCode.NotFound);
            }
            context.Response.End();
        }

        /// <summary>
        /// Callback to determine if the retrieval of a thumbnail image should be terminated.
        /// </summary>
        /// <returns><c>true</c> if the blob should terminated.</returns>
        private static bool OnThumbnailImageAbort()
        {
            return true;
        }

        /// <summary>
        /// Gets the thumbnail cache path.
        /// </summary>
        /// <param name="blob">The blob.</param>
        /// <returns>The cache <see cref="string"/> path of the thumbnail.</returns>
        public static string GetThumbnailCachePath(BinaryLargeObject blob)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");

            return Path.ChangeExtension(blob.CacheFilePath, ThumbnailFix + Path.GetExtension(blob.CacheFilePath));
        }

        #region IHttpHandler Members

        public bool IsReusable
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Builds the url.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="notFoundUrl">The not found url.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="fileExtensionSmall">if set to <c>true</c> [file extension small].</param>
        /// <param name="thumbNailSize">Size of the thumb nail.</param>
        /// <param name="identifiersValues">The identifiers values.</param>
        /// <returns></returns>
        public static string BuildUrl(string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, bool fileExtensionSmall, int thumbNailSize, params object[] identifiersValues)
        {
            return BuildUrl(entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, (string)null, fileExtensionSmall, thumbNailSize, identifiersValues);
        }

        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="notFoundUrl">The not found url.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="fileExtensionSmall">if set to <c>true</c> [file extension small].</param>
        /// <param name="thumbNailSize">Size of the thumb nail.</param>
        /// <param name="identifiersValues">The identifiers values.</param>
        /// <returns></returns>
        public static string BuildUrl(string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, bool fileExtensionSmall, int thumbNailSize, params object[] identifiersValues)
        {
            return BuildUrl(BinaryLargeObjectUrlType.Inline, entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, contentDisposition, thumbNailSize, thumbNailSize, 0, identifiersValues);
        }

        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <param name="urlType">Type of the URL.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="notFoundUrl">The not found url.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="identifiersValues">The identifiers values.</param>
        /// <returns></returns>
        /// <remarks>The url can contains arguments which are not currently used: '?n=0&amp;i=2'</remarks>
        public static string BuildUrl(BinaryLargeObjectUrlType urlType, string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, int imageWidth, int imageHeight, int options, params object[] identifiersValues)
        {
            return BuildUrl(null, urlType, entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, contentDisposition, imageWidth, imageHeight, options, identifiersValues);
        }

        public static string BuildNotFoundUrl(string handlerPath)
        {
            if (string.IsNullOrEmpty(handlerPath))
                handlerPath = BinaryLargeObjectHttpHandler.HandlerPath;

            EditableUri url = new EditableUri(handlerPath, UriKind.Relative);
            url.Parameters[BinaryLargeObjectHttpHandler.NotFoundParameterName] = 1;
            return url.ToString();
        }

        /// <summary>
        /// Builds the url.
        /// </summary>
        /// <param name="handlerPath">The handler path. If null, use the default handlerPath.</param>
        /// <param name="urlType">Type of the URL.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="notFoundUrl">The not found url.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="identifiersValues">The identifiers values.</param>
        /// <returns></returns>
        /// <remarks>The url can contains arguments which are not currently used: '?n=0&amp;i=2'</remarks>
        public static string BuildUrl(string handlerPath, BinaryLargeObjectUrlType urlType, string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, int imageWidth, int imageHeight, int options, params object[] identifiersValues)
        {
            if (identifiersValues == null)
                throw new ArgumentNullException("identifiersValues");

            if (string.IsNullOrEmpty(handlerPath))
                handlerPath = BinaryLargeObjectHttpHandler.HandlerPath;

            EditableUri url = new EditableUri(handlerPath, UriKind.Relative);
            url.Parameters[BinaryLargeObjectHttpHandler.UrlTypeParameterName] = urlType;

            if (urlType != BinaryLargeObjectUrlType.Captcha)
            {
                if (entityName != null)
                    url.Parameters[BinaryLargeObjectHttpHandler.EntityNameParameterName] = entityName;
                if (propertyName != null)
                    url.Parameters[BinaryLargeObjectHttpHandler.PropertyNameParameterName] = propertyName;
            }
            if (contentType != null)                
                url.Parameters[BinaryLargeObjectHttpHandler.ContentTypeParameterName] = contentType;
            if (!(contentDisposition == null || contentDisposition == "inline"))
                url.Parameters[BinaryLargeObjectHttpHandler.ContentDispositionParameterName] = contentDisposition;
            if (fileName != null)
                url.Parameters[BinaryLargeObjectHttpHandler.FileNameParameterName] = fileName;
            if (fileExtension != null)
                url.Parameters[BinaryLargeObjectHttpHandler.FileExtensionParameterName] = fileExtension;
            if (imageWidth >= 0)
                url.Parameters[BinaryLargeObjectHttpHandler.ImageWidthParameterName] = imageWidth;
            if (imageHeight >= 0)
                url.Parameters[BinaryLargeObjectHttpHandler.ImageHeightParameterName] = imageHeight;
            if (notFoundUrl != null)
                url.Parameters[BinaryLargeObjectHttpHandler.NotFoundUrlParameterName] = notFoundUrl;

            if (options != 0)
                url.Parameters[BinaryLargeObjectHttpHandler.OptionsNameParameterName] = options;

            url.Parameters[BinaryLargeObjectHttpHandler.IdentifiersParameterName] = identifiersValues;
            return url.ToString();
        }

        private static bool IsActiveContentType(string contentType)
        {
            string t = contentType.Split(';')[0].Trim().ToLowerInvariant();
            return t.Contains("html") || t.Contains("javascript") || t.Contains("ecmascript") || t.EndsWith("/xml") || t.EndsWith("+xml");
        }

        private static bool IsLocalUrl(HttpContext httpContext, string url)
        {
            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }

            string trimmed = url.Trim();
            if (trimmed.StartsWith("//", StringComparison.Ordinal) || trimmed.StartsWith("/\\", StringComparison.Ordinal) || trimmed.StartsWith("\\", StringComparison.Ordinal))
                return false;

            Uri uri;
            if (!Uri.TryCreate(trimmed, UriKind.RelativeOrAbsolute, out uri))
                return false;

            if (!uri.IsAbsoluteUri)
                return true;

            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                string.Equals(uri.Host, httpContext.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetIfModifiedSince(HttpContext httpContext)
        {
            if (!string.IsNullOrEmpty(httpContext.Request[BinaryLargeObjectHttpHandler.NoIfModifiedSinceParameterName]))
            {
                return null;
            }
            return httpContext.Request.Headers["If-Modified-Since"];
        }

        public static void ResponseWriteFileExtensionImage(GalreToContext context, HttpContext httpContext, string contentDisposition, string fileExtension, bool small, bool noCache)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (httpContext == null)
                throw new ArgumentNullException("httpContext");

            if (fileExtension == null)
                throw new ArgumentNullException("fileExtension");

            if (!context.Configuration.BinaryServices.IsIconCacheEnabled)
            {
                using (Icon i = FileExtensionIcon.GetFromExtension(fileExtension, small))
                {
                    using (Bitmap b = i.ToBitmap())
                    {
                        b.Save(httpContext.Response.OutputStream, context.Configuration.BinaryServices.IconFormat);
                    }
                }
                return;
            }

            string filePath = FileExtensionIcon.GetFilePath(context, fileExtension, ConvertUtilities.FromImageFormat(context.Configuration.BinaryServices.IconFormat), small);

            bool writeFile = true;
            if (File.Exists(filePath))
            {
                if (context.Configuration.BinaryServices.IsClientCacheEnabled)
                {
                    DateTime dt = DateTime.MaxValue;
                    string ifModifiedSinceHeader = GetIfModifiedSince(httpContext);
                    if (!string.IsNullOrEmpty(ifModifiedSinceHeader))
                    {
                        try
                        {
                            dt = DateTime.Parse(ifModifiedSinceHeader, DateTimeFormatInfo.InvariantInfo);
                        }
                        catch
                        {
                        }

                        if (dt == ConvertUtilities.TruncateMilliseconds(File.GetLastWriteTime(filePath)))
                        {
                            HttpErrors.ResponseWrite(httpContext, true, HttpStatusCode.NotModified);
                            return;
                        }
                    }
                }
                writeFile = false;
            }

            if (writeFile)
            {
                using (Icon i = FileExtensionIcon.GetFromExtension(fileExtension, small))
                {
                    using (Bitmap b = i.ToBitmap())
                    {
                        IOUtilities.PathCreateDirectory(filePath);
                        b.Save(filePath, context.Configuration.BinaryServices.IconFormat);
                    }
                }
            }

            WebUtilities.AddContentDispositionHeader(httpContext, contentDisposition, Path.GetFileName(filePath));
            httpContext.Response.ContentType = context.Configuration.BinaryServices.GetContentType(filePath);
            httpContext.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(filePath).ToString("r", DateTimeFormatInfo.InvariantInfo));
            httpContext.Response.TransmitFile(filePath);
        }

        private static void HandleCaptchaRequest(HttpContext context, EditableUri url)
        {
            int width = url.Parameters.GetValue<int>(BinaryLargeObjectHttpHandler.ImageWidthParameterName, 120);
            int height = url.Parameters.GetValue<int>(BinaryLargeObjectHttpHandler.ImageHeightParameterName, 120);

            HttpResponse response = context.Response;
            response.Clear();
            response.ContentType = "image/jpeg";

            if (_captchaGenerator == null)
            {
                CaptchaImageOptions options = url.Parameters.GetValue<CaptchaImageOptions>(BinaryLargeObjectHttpHandler.OptionsNameParameterName, CaptchaImageOptions.FontWarpFactorNone);

                _captchaGenerator = new CaptchaImageGenerator();
                _captchaGenerator.Options = options;
            }
            using (Bitmap bmp = _captchaGenerator.GenerateImage(CaptchaControl.Decrypt(url), width, height))
            {
                bmp.Save(response.OutputStream, ImageFormat.Jpeg);
            }
        }
    }
}
