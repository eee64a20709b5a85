using System.CodeDom;
using System.Resources;
using System.IO;
using System.Collections;
using System.ComponentModel.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.UI;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Model.Common.Templating;
	using GalreTo.Model.UI;

	/// <summary>
	/// Represents a renderer file mapping
	/// </summary>
	internal class RendererFileMapping
	{
		/// <summary>
		/// Represents the mapping directive name
		/// </summary>
		public const string MappingDirectiveName = "Mapping";

		private string _key;

		private string _name;

		private RendererType _rendererType;

		private Template _template;

		private WebSiteProducer _producer;

		private string _filePath;

		private string _redirect;

		private static Hashtable _contextTypes;

		static RendererFileMapping()
		{
			// Names and types of the context values renderer templates may read.
			_contextTypes = new Hashtable();
			_contextTypes.Add("TargetPath", typeof(string));
			_contextTypes.Add("Renderer", typeof(Renderer));
			_contextTypes.Add("TypedObject", typeof(TypedObject));
		}

		/// <summary>
		/// Initializes a new instance of the RendererFileMapping class.
		/// </summary>
		/// <param name="producer">The producer instance.</param>
		/// <param name="filePath">The template file path.</param>
		public RendererFileMapping(WebSiteProducer producer, string filePath)
		{
			_filePath = filePath;
			_producer = producer;

			// The key comes from the file name without extension, processed by FileAction with the
			// producer token prefix.
			FileAction fileActionId = new FileAction(Path.GetFileNameWithoutExtension(filePath), producer.FileActionTokenPrefix);
			_key = fileActionId.FileName;

			_template = BaseProducer.LoadTemplate(producer, filePath, _contextTypes);

			Directive d = _template.Directives[MappingDirectiveName];

			if (d != null)
			{
				_name = d.GetAttributeValue("Name", (string)null);
				// With a Mapping directive but no RendererType attribute, the type defaults to
				// TypeGrid; with no directive it keeps the enum's default value.
				_rendererType = d.GetAttributeValue("RendererType", RendererType.TypeGrid);
				// Redirect stays null when not given, meaning the renderer has no fallback URL.
				_redirect = d.GetAttributeValue<string>("Redirect", (string)null);
			}
		}

		/// <summary>
		/// The optional redirect URL if this renderer is disabled. read-only property.
		/// </summary>
		public string Redirect
		{
			get { return _redirect; }
		}

		/// <summary>
		/// The file path of the renderer template
		/// </summary>
		public string FilePath
		{
			get
			{
				return _filePath;
			}
		}

		/// <summary>
		/// The template from which this object instance has been built, read-only property.
		/// </summary>
		public Template Template
		{
			get
			{
				return _template;
			}
		}

		/// <summary>
		/// The name of the corresponding renderer's HelpPageRendererReference/@Name element. read-only property.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// The renderer type of the corresponding renderer's RendererType element. read-only property.
		/// </summary>
		public RendererType RendererType
		{
			get
			{
				return _rendererType;
			}
		}

		/// <summary>
		/// Gets the key identifying this control in a dictionary, read-only property.
		/// </summary>
		public string Key
		{
			get
			{
				return _key;
			}
		}
	}
}
