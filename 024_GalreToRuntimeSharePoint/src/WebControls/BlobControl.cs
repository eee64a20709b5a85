/*
 * Image control that shows a binary object stored on an entity property, either as an image or as
 * an embedded media player, and renders file inputs for uploading a replacement when the renderer
 * type allows writing. Assigning UrlProperties drives everything: the setter parses a serialized
 * name/value string, keeps the entity type, property, file name, size and key values in fields,
 * and builds NavigateUrl (the full content) and ImageUrl (thumbnail, icon or another view) through
 * BinaryLargeObjectHttpHandler.BuildUrl. Those URLs are computed once inside that setter, so
 * UrlType, HandlerPath, ImageWidth, ImageHeight, NotFoundImageUrl, ContentType, ContentDisposition
 * and FileExtension only take effect if they are set before UrlProperties. Render wraps the image
 * or player in an anchor to NavigateUrl and places upload inputs around it according to
 * UploadPosition.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Web;
using System.Web.UI.Design;
using System.Globalization;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class BlobControl : Image
	{
		#region Constructors and Destructors

		/// <summary>
		///   Initializes a new instance of the <see cref="BlobControl" /> class.
		/// </summary>
		public BlobControl()
		{
			// Placeholder image shown until UrlProperties resolves a stored object; the setter
			// switches to NotFoundImageUrl when the stored size is zero or missing.
			ImageUrl = "/_layouts/images/lg_ICJFIF.gif";
			NotFoundImageUrl = "/_layouts/images/blank.gif";
		}

		#endregion

		#region Public Constants and Fields

		/// <summary>
		///   The default size.
		/// </summary>
		public const int DefaultSize = 120;

		/// <summary>
		///   The default icon size.
		/// </summary>
		public const int DefaultIconSize = 32;

		/// <summary>
		///   The _url properties.
		/// </summary>
		private string _urlProperties;

		/// <summary>
		///   The _size.
		/// </summary>
		private long _size;

		/// <summary>
		///   The _identifiers values.
		/// </summary>
		private object[] _identifiersValues;

		/// <summary>
		///   The _file name.
		/// </summary>
		private string _fileName;

		/// <summary>
		///   The _entity CLR full type name.
		/// </summary>
		private string _entityClrFullTypeName;

		/// <summary>
		///   The _property name.
		/// </summary>
		private string _propertyName;

		#endregion

		#region Properties

		/// <summary>
		///   Gets or sets the URL type.
		/// </summary>
		/// <value>The URL type.</value>
		[DefaultValue(BinaryLargeObjectUrlType.Thumbnail)]
		public BinaryLargeObjectUrlType UrlType
		{
			get
			{
				// ViewState holds only explicitly assigned values, so a missing entry falls back
				// to the same default named in the DefaultValue attribute; the other
				// ViewState-backed properties below follow this pattern.
				object urlType = ViewState["UrlType"];
				if (urlType != null)
				{
					return (BinaryLargeObjectUrlType)urlType;
				}

				// default value
				return BinaryLargeObjectUrlType.Thumbnail;
			}
			set
			{
				ViewState["UrlType"] = value;
			}
		}

		/// <summary>
		///   Gets or sets the image url.
		/// </summary>
		/// <value>The image url.</value>
		[DefaultValue("")]
		[Editor(typeof(ImageUrlEditor), typeof(UITypeEditor))]
		public string NotFoundImageUrl
		{
			get
			{
				object imageUrl = ViewState["NotFoundImageUrl"];
				if (imageUrl != null)
				{
					return (string)imageUrl;
				}

				return null;
			}
			set
			{
				// The stored value is the normalized form of the assigned URL, so reading it back
				// may not return the exact string that was assigned.
				ViewState["NotFoundImageUrl"] = WebUtilities.NormalizeUrl(Page, value);
			}
		}

		/// <summary>
		///   Gets or sets the UI type.
		/// </summary>
		/// <value>The UI type.</value>
		[DefaultValue(UIType.FileLink)]
		public UIType UIType
		{
			get
			{
                object uiType = ViewState["UIType"];
                if (uiType != null)
                {
                    return (UIType)uiType;
                }

                return UIType.FileLink;
			}
			set
			{
                ViewState["UIType"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the image.
		/// </summary>
		/// <value>The width of the image.</value>
		[DefaultValue(DefaultSize)]
		public int ImageWidth
		{
			get
			{
				// ImageWidth and ImageHeight are pixel sizes passed into the handler URL for the
				// image view; they are separate from the control's Width and Height, which only
				// size the embedded players.
				object imageWidth = ViewState["ImageWidth"];
				if (imageWidth != null)
				{
					return (int)imageWidth;
				}

				return DefaultSize;
			}
			set
			{
				ViewState["ImageWidth"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the height of the image.
		/// </summary>
		/// <value>The height of the image.</value>
		[DefaultValue(DefaultSize)]
		public int ImageHeight
		{
			get
			{
				object imageHeight = ViewState["ImageHeight"];
				if (imageHeight != null)
				{
					return (int)imageHeight;
				}

				return DefaultSize;
			}
			set
			{
				ViewState["ImageHeight"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the content.
		/// </summary>
		/// <value>The type of the content.</value>
		[DefaultValue("")]
		public string ContentType
		{
			get
			{
				object contentType = ViewState["ContentType"];
				if (contentType != null)
				{
					return (string)contentType;
				}

				return null;
			}
			set
			{
				ViewState["ContentType"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the content disposition.
		/// </summary>
		/// <value>The type of the content disposition.</value>
		[DefaultValue("")]
		public string ContentDisposition
		{
			get
			{
				object contentDisposition = ViewState["ContentDisposition"];
				if (contentDisposition != null)
				{
					return (string)contentDisposition;
				}

				return null;
			}
			set
			{
				// Normalized before storing, so the getter returns the normalized disposition, and
				// that is the value both built URLs receive.
				ViewState["ContentDisposition"] = BinaryServicesConfiguration.NormalizeContentDisposition(value);
			}
		}

		/// <summary>
		/// Gets or sets the file extension.
		/// </summary>
		/// <value>The file extension.</value>
		[DefaultValue("")]
		public string FileExtension
		{
			get
			{
				object fileExtension = ViewState["FileExtension"];
				if (fileExtension != null)
				{
					return (string)fileExtension;
				}

				return null;
			}
			set
			{
				ViewState["FileExtension"] = value;
			}
		}

		/// <summary>
		/// Gets the handler path.
		/// </summary>
		/// <returns></returns>
		protected virtual string GetHandlerPath()
		{
			// A null HandlerPath passes through unchanged; otherwise the path is made
			// root-relative, e.g. 'blob.ashx' becomes '/blob.ashx' while '/blob.ashx' is returned
			// as is.
			if (HandlerPath == null)
			{
				return HandlerPath;
			}

			if (HandlerPath.StartsWith("/", StringComparison.OrdinalIgnoreCase))
			{
				return HandlerPath;
			}

			return "/" + HandlerPath;
		}

		/// <summary>
		/// Gets or sets the handler path.
		/// </summary>
		/// <value>The handler path.</value>
		/// <remarks>Handler path is only used for the HTTP handler.</remarks>
		[DefaultValue("")]
		public string HandlerPath
		{
			get
			{
				object handlerPath = ViewState["HandlerPath"];
				if (handlerPath != null)
				{
					return (string)handlerPath;
				}

				return null;
			}
			set
			{
				ViewState["HandlerPath"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the context name.
		/// </summary>
		/// <value>The context name.</value>
		/// <remarks>Context name is only used for the HTTP handler and is optional.</remarks>
		[DefaultValue("")]
		public string ContextName
		{
			get
			{
				object contextName = ViewState["ContextName"];
				if (contextName != null)
				{
					return (string)contextName;
				}

				return null;
			}
			set
			{
				ViewState["ContextName"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the upload position.
		/// </summary>
		/// <value>The upload position.</value>
		[DefaultValue(BlobUploadPosition.Bottom)]
		public BlobUploadPosition UploadPosition
		{
			get
			{
				object uploadPosition = ViewState["UploadPosition"];
				if (uploadPosition != null)
				{
					return (BlobUploadPosition)uploadPosition;
				}

				return BlobUploadPosition.Bottom;
			}
			set
			{
				ViewState["UploadPosition"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the renderer.
		/// </summary>
		/// <value>The type of the renderer.</value>
		[DefaultValue(RendererType.ReadWrite)]
		public RendererType RendererType
		{
			get
			{
				object rendererType = ViewState["RendererType"];
				if (rendererType != null)
				{
					return (RendererType)rendererType;
				}

				return RendererType.ReadWrite;
			}
			set
			{
				ViewState["RendererType"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the navigate URL.
		/// </summary>
		/// <value>The navigate URL.</value>
		[DefaultValue("")]
		public string NavigateUrl
		{
			get
			{
				object navigateUrl = ViewState["NavigateUrl"];
				if (navigateUrl != null)
				{
					return (string)navigateUrl;
				}

				return null;
			}
			set
			{
				ViewState["NavigateUrl"] = value;
			}
		}

		/// <summary>
		/// Gets the file name of the HTTP.
		/// </summary>
		/// <value>The file name of the HTTP.</value>
		[Browsable(false)]
		public string HttpFileName
		{
			get
			{
				// Combines a fixed prefix with the upload input's id, e.g. ClientID 'ctl00_Blob1'
				// gives 'http-post:ctl00_Blob1u', which names the file posted by the input that
				// RenderUpload writes.
				return "http-post:" + GetUploadId();
			}
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName
		{
			get
			{
				// Set only by the UrlProperties setter; it is a plain field rather than ViewState,
				// so after a postback it is null until UrlProperties is assigned again.
				return _fileName;
			}
		}

		/// <summary>
		///   Gets or sets the URL properties.
		/// </summary>
		/// <value> The URL properties. </value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string UrlProperties
		{
			get
			{
				return _urlProperties;
			}
			set
			{
				// Assigning the same string again skips parsing, so URLs built earlier are not
				// rebuilt even if UrlType, sizes or HandlerPath changed in the meantime.
				if (value == _urlProperties)
				{
					return;
				}

				_urlProperties = value;

				NameValueCollectionCollection nvcc = new NameValueCollectionCollection(value);

				// IdentifiersValues carries the serialized entity key; the deserialized values are
				// passed to every URL built below so the handler can locate the stored row.
				string rawIdentifiersValues = nvcc.GetValue("IdentifiersValues", (string)null);
				_identifiersValues = GalreToPersistence.DeserializeEntityKey(rawIdentifiersValues);

				_fileName = nvcc.GetValue("FileName", (string)null);
				_entityClrFullTypeName = nvcc.GetValue("EntityClrFullTypeName", (string)null);
				_propertyName = nvcc.GetValue("PropertyName", (string)null);

				// A ContentType that was set explicitly takes precedence over the one carried in
				// the properties.
				if (string.IsNullOrEmpty(ContentType))
				{
					ContentType = nvcc.GetValue("ContentType", (string)null);
				}

				// A missing Size reads as -1, which the size check further down treats the same as
				// an empty object.
				_size = nvcc.GetValue("Size", -1L);

				if (_fileName != null)
				{
					// The file name doubles as the image's alternate text.
					AlternateText = _fileName;

					if (String.IsNullOrEmpty(FileExtension))
					{
						// Derived only when no extension was set, e.g. 'Report.PDF' gives '.pdf';
						// a name without an extension yields an empty string.
						FileExtension = System.IO.Path.GetExtension(_fileName).ToLower(CultureInfo.CurrentCulture);
					}
				}

                // Without both the entity type name and the property name no URL can be built, so
                // ImageUrl and NavigateUrl keep whatever values they already had.
                if (_entityClrFullTypeName != null && _propertyName != null)
                {
                    // A size of zero or below, including the -1 default, means nothing is stored:
                    // the link is cleared, the not-found image is shown, and URL building is
                    // skipped.
                    if (_size <= 0)
                    {
                        NavigateUrl = null;

                        ImageUrl = NotFoundImageUrl;
                        return;
                    }


                    // The link always targets the full content, with -1 for width and height and
                    // no not-found image, whatever UrlType the image itself uses.
                    NavigateUrl = BinaryLargeObjectHttpHandler.BuildUrl(GetHandlerPath(), BinaryLargeObjectUrlType.Content, _entityClrFullTypeName, _propertyName, _fileName, null, null, ContentType,
                                                                      ContentDisposition, -1, -1, 0, _identifiersValues);

                    // The image URL uses the configured UrlType with ImageWidth and ImageHeight
                    // (120 by default); the icon types also pass FileExtension, while the other
                    // types pass null in that position.
                    switch (UrlType)
                    {
                        case BinaryLargeObjectUrlType.IconRaw:
                        case BinaryLargeObjectUrlType.IconContent:

                            ImageUrl = BinaryLargeObjectHttpHandler.BuildUrl(GetHandlerPath(), UrlType, _entityClrFullTypeName, _propertyName, _fileName, FileExtension, NotFoundImageUrl,
                                                                             ContentType, ContentDisposition, ImageWidth, ImageHeight, 0, _identifiersValues);

                            break;

                        case BinaryLargeObjectUrlType.Thumbnail:
                        case BinaryLargeObjectUrlType.Raw:
                        case BinaryLargeObjectUrlType.Content:
                        case BinaryLargeObjectUrlType.Session:

                            ImageUrl = BinaryLargeObjectHttpHandler.BuildUrl(GetHandlerPath(), UrlType, _entityClrFullTypeName, _propertyName, _fileName, null, NotFoundImageUrl,
                                                                             ContentType, ContentDisposition, ImageWidth, ImageHeight, 0, _identifiersValues);
                            break;

                        default:

                            // Any UrlType value not listed in these cases raises an internal
                            // exception, so adding an enum member requires a matching case here.
                            throw new GalreToRuntimeInternalException();
                    }
                }
			}
		}

		#endregion

		protected virtual void RenderUpload(HtmlTextWriter writer)
		{
			// The input's id and name are both GetUploadId(), so the posted file arrives under
			// that name in the request's file collection, matching HttpFileName.
			writer.Write(@"<input id=""");
			writer.Write(GetUploadId());
			writer.Write(@""" name=""");
			writer.Write(GetUploadId());
			writer.Write(@""" class=""ms-fileinput"" type=""file"" ></input>");
		}

		protected string GetUploadId()
		{
			// Appending 'u' to ClientID gives the input an id distinct from the control's own
			// ClientID.
			return this.ClientID + "u";
		}


        protected virtual void RenderSilverlight(HtmlTextWriter writer)
        {
            // Width and Height here are the control's Unit sizes and are written only when set;
            // the object's source parameter is NavigateUrl, the full-content link.
            writer.Write(@"<object");

            if (!Width.IsEmpty)
            {
                writer.Write(" width=\"");
                writer.Write(Width);
                writer.Write('"');
            }

            if(!Height.IsEmpty)
            {
                writer.Write(" height=\"");
                writer.Write(Height);
                writer.Write('"');
            }

            writer.Write(@" data=""data:application/x-silverlight-2,"" type=""application/x-silverlight-2""><param name=""source"" value=""");
            writer.Write(NavigateUrl);         
            writer.Write(@""" />");

            // The inner anchor is fallback content for the object element, which the browser
            // displays when the plugin cannot load.
            writer.Write(@"<a href=""http://www.microsoft.com/getsilverlight/get-started/install/default.aspx"" style=""text-decoration: none;""><img src=""http://www.microsoft.com/getsilverlight/get-started/install/default.aspx"" alt=""Get Microsoft Silverlight"" style=""border-style: none"" ></a></object>");
        }

        protected virtual void RenderFlash(HtmlTextWriter writer)
        {
            // The object and the nested embed element both point at NavigateUrl, so browsers that
            // honor either element receive the same content.
            writer.Write(@"<object");

            if (!Width.IsEmpty)
            {
                writer.Write(" width=\"");
                writer.Write(Width);
                writer.Write('"');
            }

            if (!Height.IsEmpty)
            {
                writer.Write(" height=\"");
                writer.Write(Height);
                writer.Write('"');
            }

            writer.Write(@"classid=""CLSID:D27CDB6E-AE6D-11cf-96B8-444553540000""><param name=""autoStart"" value=""True"" /><param name=""uiMode"" value=""none"" /><param name=""movie"" value=""");
            writer.Write(NavigateUrl);
            writer.Write(@""" />");

            writer.Write(@"<embed type=""application/x-shockwave-flash"" pluginspage=""http://get.adobe.com/flashplayer/""");

            if (!Width.IsEmpty)
            {
                writer.Write(" width=\"");
                writer.Write(Width);
                writer.Write('"');
            }

            if (!Height.IsEmpty)
            {
                writer.Write(" height=\"");
                writer.Write(Height);
                writer.Write('"');
            }

            writer.Write(@" src=""");
            writer.Write(NavigateUrl);
            writer.Write(@"""></embed></object>");
        }

        protected virtual bool IsSilverlight
        {
            get
            {
                // Three independent checks, all case-insensitive, and the first match wins:
                // FileExtension equal to '.xap', a ContentType containing 'silverlight' at an
                // index above zero (e.g. 'application/x-silverlight-2' matches at 14), or a
                // FileName ending in '.xap'.
                if (!string.IsNullOrEmpty(FileExtension) && string.Compare(FileExtension, ".xap", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(ContentType) && ContentType.IndexOf("silverlight", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(FileName) && string.Compare(System.IO.Path.GetExtension(FileName), ".xap", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
                return false;
            }
        }

        protected virtual bool IsFlash
        {
            get
            {
                // Uses the same three checks as IsSilverlight, but with '.swf' and an exact
                // case-insensitive comparison on the content type.
                if (!string.IsNullOrEmpty(FileExtension) && string.Compare(FileExtension, ".swf", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(ContentType) && string.Compare(ContentType, "application/x-shockwave-flash", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(FileName) && string.Compare(System.IO.Path.GetExtension(FileName), ".swf", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
                return false;
            }
        }

        protected virtual void RenderVideo(HtmlTextWriter writer)
		{
			// Without a content link nothing is written, which leaves the surrounding anchor
			// empty.
			if (string.IsNullOrEmpty(NavigateUrl))
				return;

            // IsFlash is tested before IsSilverlight, so RenderFlash wins when both match; when
            // neither matches, the generic media object below is written.
            if (IsFlash)
            {
                RenderFlash(writer);
                return;
            }

            if (IsSilverlight)
            {
                RenderSilverlight(writer);
                return;
            }

            writer.Write(@"<object");

            if (!Width.IsEmpty)
            {
                writer.Write(" width=\"");
                writer.Write(Width);
                writer.Write('"');
            }

            if (!Height.IsEmpty)
            {
                writer.Write(" height=\"");
                writer.Write(Height);
                writer.Write('"');
            }

            writer.Write(@" type=""application/x-oleobject"" classid=""CLSID:22D6F312-B0F6-11D0-94AB-0080C74C7E95""><param name=""autoStart"" value=""True"" /><param name=""uiMode"" value=""none"" /><param name=""src"" value=""");
			writer.Write(NavigateUrl);         
			writer.Write(@""" />");

			writer.Write(@"<embed type=""application/x-mplayer2"" pluginspage=""http://microsoft.com/windows/mediaplayer/en/download/""");

            if (!Width.IsEmpty)
            {
                writer.Write(" width=\"");
                writer.Write(Width);
                writer.Write('"');
            }

            if (!Height.IsEmpty)
            {
                writer.Write(" height=\"");
                writer.Write(Height);
                writer.Write('"');
            }

			writer.Write(@" src=""");
			writer.Write(NavigateUrl);         
			writer.Write(@"""></embed></object>");
		}

		/// <summary>
		/// Renders the control to the specified HTML writer.
		/// </summary>
		/// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
		protected override void Render(HtmlTextWriter writer)
		{	
			// Upload inputs appear only for writable renderer types. Each position is tested by
			// masking UploadPosition, so a value carrying several position bits, such as Top
			// combined with Right, writes one input before the link and another after it.
			bool editable = GalreToRendererDescriptor.IsWrite(RendererType);

			// Top and Bottom put a line break between the input and the link; Left and Right keep
			// the input on the same line.
			if (editable && (UploadPosition & BlobUploadPosition.Top) == BlobUploadPosition.Top)
			{
				RenderUpload(writer);
				writer.Write("<br />");
			}

            if (editable && (UploadPosition & BlobUploadPosition.Left) == BlobUploadPosition.Left)
			{
				RenderUpload(writer);
			}

			writer.WriteBeginTag("a");

			// The link falls back to '#' when no content URL exists (empty size or unset
			// properties); a real URL is HTML-encoded as it is written.
			if (!String.IsNullOrEmpty(NavigateUrl))
			{
				writer.WriteAttribute("href", NavigateUrl, true);
			}
			else
			{
				writer.WriteAttribute("href", "#");
			}

			writer.Write(">");

			// A Video UI type replaces the img tag with a player; every other UIType renders the
			// Image base output inside the link.
			if (UIType == UIType.Video)
			{
				RenderVideo(writer);
			}
			else
			{
				base.Render(writer);
			}

			writer.WriteEndTag("a");

			if (editable && (UploadPosition & BlobUploadPosition.Right) == BlobUploadPosition.Right)
			{
				RenderUpload(writer);
			}

			if (editable && (UploadPosition & BlobUploadPosition.Bottom) == BlobUploadPosition.Bottom)
			{
				writer.Write("<br />");
				RenderUpload(writer);
			}
        }
	}
}
