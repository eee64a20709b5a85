using System;
using System.CodeDom;
using System.Resources;
using System.IO;
using System.Collections;
using System.ComponentModel.Design;
using GalreTo.Producers.CodeDom;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Model.Common.Templating;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.UI;

	/// <summary>
	/// Represents a mapping between a code fluent entities ControlDefinition and file containing the presentation (aspx, .ascx, .master, ...)
	/// </summary>
	public class ControlFileMapping
	{
		/// <summary>
		/// Represents the template directive name for mapping. This field is read-only.
		/// </summary>
		public const string MappingDirectiveName = "Mapping";

		private string _key;

		private string _name;

		private string _namespace;

		private string _fileName;

		private string _assemblyName;

		private Template _template;

		private WebSiteProducer _producer;

		private bool _isDefinition;

		private static Hashtable _contextTypes;

		static ControlFileMapping()
		{
			// Names and types of the context values the templates may read; RunControlTemplate
			// fills these same keys.
			_contextTypes = new Hashtable();
			_contextTypes.Add("TargetPath", typeof(string));
			_contextTypes.Add("Control", typeof(Control));
			_contextTypes.Add("ControlDefinition", typeof(ControlDefinition));
		}

		/// <summary>
		/// Initializes a new instance of the ControlFileMapping class.
		/// </summary>
		/// <param name="producer">The producer instance.</param>
		/// <param name="path">The template file path.</param>
		public ControlFileMapping(WebSiteProducer producer, string path)
		{
			if (producer == null) throw new ArgumentNullException("producer");
			if (path == null) throw new ArgumentNullException("path");

			_producer = producer;

			// The key is derived from the file name without extension, with the producer's file
			// action token prefix handled by FileAction.
			FileAction fileActionId = new FileAction(Path.GetFileNameWithoutExtension(path), producer.FileActionTokenPrefix);
			_key = fileActionId.FileName;
			
			_template = BaseProducer.LoadTemplate(producer, path, _contextTypes);

			// Without a Mapping directive every attribute stays null and IsDefinition stays false.
			Directive d = _template.Directives[MappingDirectiveName];

			if (d != null)
			{
				_name = d.GetAttributeValue("Name", (string)null);
				_fileName = d.GetAttributeValue("FileName", (string)null);
				_namespace = d.GetAttributeValue("Namespace", (string)null);
				_assemblyName = d.GetAttributeValue("AssemblyName", (string)null);
				// Definition defaults to false when the attribute is absent.
				_isDefinition = d.GetAttributeValue("Definition", false);
			}
		}

		/// <summary>
		/// Returns true if the specified mapping references a control definition.
		/// </summary>
		public bool IsDefinition
		{
			get
			{
				return _isDefinition;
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
		/// Attribute values may hold templated expressions, so they are evaluated on each read
		/// against the producer, never cached.
		/// </summary>
		private string Evaluate(string text)
		{
			if (text == null) return null;

			return ConvertUtilities.EvaluateTemplatedString(text, _producer);
		}

		/// <summary>
		/// The control definition name matching the template, read-only property.
		/// </summary>
		public string Name
		{
			get
			{
				return Evaluate(_name);
			}
		}

		/// <summary>
		/// The control definition namespacematching the template, read-only property.
		/// </summary>
		public string Namespace
		{
			get
			{
				return Evaluate(_namespace);
			}
		}

		/// <summary>
		/// The control definition assembly name matching the template, read-only property.
		/// </summary>
		public string AssemblyName
		{
			get
			{
				return Evaluate(_assemblyName);
			}
		}

		/// <summary>
		/// The control file name, this is usefull when the presentation does not follow clr standards.
		/// </summary>
		public string FileName
		{
			get
			{
				return Evaluate(_fileName);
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
