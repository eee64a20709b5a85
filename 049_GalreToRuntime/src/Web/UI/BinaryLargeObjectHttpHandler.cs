/*
 * Builds relative URLs for the binary large object HTTP handler, encoding each request as short
 * query parameters named by the constants below. The BuildUrl overloads fill in defaults and
 * funnel into the full overload, which adds only the parameters that carry a value.
 * BuildNotFoundUrl builds a URL that marks only the not-found case.
 */
using System;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Web.UI
{
    public class BinaryLargeObjectHttpHandler
    {
        /// <summary>
        /// Used whenever a caller passes a null or empty path; BinaryServicesConfiguration also
        /// uses it as its default BlobHandlerPath.
        /// </summary>
        public const string HandlerPath = "blobhandler.ashx";
        public const string ThumbnailFix = "th";

        public const string ContentDispositionParameterName = "d";
        public const string ContentTypeParameterName = "t";
        public const string EntityNameParameterName = "e";
        public const string FileExtensionParameterName = "x";
        public const string FileNameParameterName = "f";
        public const string IdentifiersParameterName = "i";
        public const string ImageHeightParameterName = "h";
        public const string ImageWidthParameterName = "w";
        public const string NoCacheParameterName = "a";
        public const string NoIfModifiedSinceParameterName = "s";
        public const string NotFoundParameterName = "nf";
        public const string NotFoundUrlParameterName = "n";
        public const string OptionsNameParameterName = "o";
        public const string PropertyNameParameterName = "p";
        public const string UrlTypeParameterName = "u";

        public static string BuildUrl(string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, bool fileExtensionSmall, int thumbNailSize, params object[] identifiersValues)
        {
            return BuildUrl(entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, null, fileExtensionSmall, thumbNailSize, identifiersValues);
        }

        public static string BuildUrl(string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, bool fileExtensionSmall, int thumbNailSize, params object[] identifiersValues)
        {
            // Thumbnail URLs use the size for both width and height and pass no options, so a size
            // of 120 sets both w and h to 120.
            return BuildUrl(BinaryLargeObjectUrlType.Thumbnail, entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, contentDisposition, thumbNailSize, thumbNailSize, 0, identifiersValues);
        }

        public static string BuildUrl(BinaryLargeObjectUrlType urlType, string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, int imageWidth, int imageHeight, int options, params object[] identifiersValues)
        {
            return BuildUrl(null, urlType, entityName, propertyName, fileName, fileExtension, notFoundUrl, contentType, contentDisposition, imageWidth, imageHeight, options, identifiersValues);
        }

        public static string BuildUrl(string handlerPath, string entityName, string propertyName, params object[] identifiersValues)
        {
            // Raw URLs pass -1 for width and height so neither parameter is added, leaving only
            // the type, entity, property and identifiers.
            return BuildUrl(handlerPath, BinaryLargeObjectUrlType.Raw, entityName, propertyName, null, null, null, null, null, -1, -1, 0, identifiersValues);
        }

        public static string BuildNotFoundUrl(string handlerPath)
        {
            if (string.IsNullOrEmpty(handlerPath))
            {
                handlerPath = HandlerPath;
            }

            EditableUri uri = new EditableUri(handlerPath, UriKind.Relative);
            // The value 1 flags the not-found case, and no other parameter is set.
            uri.Parameters[NotFoundParameterName] = 1;
            return uri.ToString();
        }

        public static string BuildUrl(string handlerPath, BinaryLargeObjectUrlType urlType, string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, int imageWidth, int imageHeight, int options, params object[] identifiersValues)
        {
            // Identifiers are always written, so null is rejected; a params call with no values
            // passes an empty array, which is accepted.
            if (identifiersValues == null)
            {
                throw new ArgumentNullException("identifiersValues");
            }

            if (string.IsNullOrEmpty(handlerPath))
            {
                handlerPath = HandlerPath;
            }

            // For example, a Raw request for entity Customer, property Photo and identifier 5 ends
            // up with only the u, e, p and i parameters.
            EditableUri uri = new EditableUri(handlerPath, UriKind.Relative);

            uri.Parameters[UrlTypeParameterName] = urlType;
            // Captcha URLs leave out entity and property names even when they are given.
            if (urlType != BinaryLargeObjectUrlType.Captcha)
            {
                if (entityName != null)
                {
                    uri.Parameters[EntityNameParameterName] = entityName;
                }

                if (propertyName != null)
                {
                    uri.Parameters[PropertyNameParameterName] = propertyName;
                }
            }

            if (contentType != null)
            {
                uri.Parameters[ContentTypeParameterName] = contentType;
            }

            // The value inline is never written, so omitting the disposition and passing inline
            // give the same URL.
            if (contentDisposition != null && contentDisposition != "inline")
            {
                uri.Parameters[ContentDispositionParameterName] = contentDisposition;
            }

            if (fileName != null)
            {
                uri.Parameters[FileNameParameterName] = fileName;
            }

            if (fileExtension != null)
            {
                uri.Parameters[FileExtensionParameterName] = fileExtension;
            }

            // Zero is a real size and is written; only negative values such as -1 mean no size.
            if (imageWidth >= 0)
            {
                uri.Parameters[ImageWidthParameterName] = imageWidth;
            }

            if (imageHeight >= 0)
            {
                uri.Parameters[ImageHeightParameterName] = imageHeight;
            }

            if (notFoundUrl != null)
            {
                uri.Parameters[NotFoundUrlParameterName] = notFoundUrl;
            }
            
            // An options value of zero is left out of the URL.
            if (options != 0)
            {
                uri.Parameters[OptionsNameParameterName] = options;
            }

            // Set last and unconditionally; how the array is formatted into the query string is up
            // to EditableUri.
            uri.Parameters[IdentifiersParameterName] = identifiersValues;

            return uri.ToString();
        }
    }
}
