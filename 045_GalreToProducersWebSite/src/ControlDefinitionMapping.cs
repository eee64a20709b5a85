using System;
using System.Data;
using System.Web;
using System.CodeDom;
using System.Resources;
using System.Security;
using System.IO;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Security.Permissions;
using System.ComponentModel.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.UI;
using GalreTo.Model.Design;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Runtime;
	using GalreTo.Model.Common.Templating;
	using GalreTo.Model.UI;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model;
	using GalreTo.Model.Common;

	/// <summary>
	/// Represents a mapping between a code fluent entities ControlDefinition and file containing the presentation (aspx, .ascx, .master, ...)
	/// </summary>
	public class ControlDefinitionMapping
	{
		/// <summary>
		/// Represents the control definition mapping stack dictionary key name. This field is read-only.
		/// </summary>
		public const string ControlDefinitionMappingStackDictionaryKeyName = "ControlDefinitionMappingStack";

		private WebSiteProducer _producer;

		private ControlDefinition _controlDefinition;

		private ControlFileMapping _controlFileMapping;

		private string _fileName;

		/// <summary>
		/// Initializes a new instance of the ControlDefinitionMapping class.
		/// </summary>
		/// <param name="producer">The producer instance.</param>
		/// <param name="controlDefinition">The associated control definition.</param>
		public ControlDefinitionMapping(WebSiteProducer producer, ControlDefinition controlDefinition)
		{
			// The lookup below reads the producer's file mappings, so the producer must be set
			// before it runs.
			_producer = producer;
			_controlDefinition = controlDefinition;

			GetControlDefinitionMapping();
		}

		/// <summary>
		/// Finds the first control definition mapping from the specified dictionary.
		/// </summary>
		public static ControlDefinitionMapping GetFirstControlDefinitionMapping(IDictionary dictionary)
		{
			// Returns null when the dictionary is null or holds no stack, so callers need no key
			// checks.
			ControlDefinitionMappingStack stack = GetStack(dictionary);

			if (stack == null) return null;

			return stack.First;
		}

		/// <summary>
		/// Finds the last (most inner) control definition mapping from the specified dictionary.
		/// </summary>
		public static ControlDefinitionMapping GetLastControlDefinitionMapping(IDictionary dictionary)
		{
			// Last is the most recently pushed mapping, meaning the innermost template currently
			// running.
			ControlDefinitionMappingStack stack = GetStack(dictionary);

			if (stack == null) return null;

			return stack.Last;
		}

		/// <summary>
		/// Gets the control definition stack from the specified dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary.</param>
		/// <returns>The stack or null if not introuvable information.</returns>
		public static ControlDefinitionMappingStack GetStack(IDictionary dictionary)
		{
			if (dictionary == null) return null;

			ControlDefinitionMappingStack stack = dictionary[ControlDefinitionMappingStackDictionaryKeyName] as ControlDefinitionMappingStack;

			if (stack == null) return null;

			return stack;
		}

		/// <summary>
		/// Pushes the stack info in the dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary.</param>
		private void Push(IDictionary dictionary)
		{
			if (dictionary == null) return;

			// The stack is created lazily on first push and then shared by every template run with
			// the same context.
			ControlDefinitionMappingStack stack = dictionary[ControlDefinitionMappingStackDictionaryKeyName]as ControlDefinitionMappingStack;

			if (stack == null)
			{
				stack = new ControlDefinitionMappingStack();
				dictionary[ControlDefinitionMappingStackDictionaryKeyName] = stack;
			}

			// Entries are popped when the template run ends, so Last is the innermost template
			// currently running.
			stack.Add(this);
		}

		private static void Pop(IDictionary dictionary)
		{
			// Removed from the shared stack itself, which a copied context dictionary still holds.
			ControlDefinitionMappingStack stack = GetStack(dictionary);
			if (stack == null || stack.Count == 0) return;

			stack.RemoveLast();
		}

		/// <summary>
		/// Gets a control definition mapping using the control definition fully qualified name and build it if necessary.
		/// </summary>
		public static ControlDefinitionMapping Get(WebSiteProducer producer, ControlDefinition controlDefinition)
		{
			// Mappings are cached by full CLR type name, so each definition is resolved and built
			// only once per producer.
			ControlDefinitionMapping controlDefinitionMapping = (ControlDefinitionMapping)producer.ControlDefinitionMappings[controlDefinition.ClrFullTypeName];

			if (controlDefinitionMapping != null) return controlDefinitionMapping;

			controlDefinitionMapping = new ControlDefinitionMapping(producer, controlDefinition);
			// Add throws if the key already exists; the lookup above ensures it is absent.
			producer.ControlDefinitionMappings.Add(controlDefinition.ClrFullTypeName, controlDefinitionMapping);

			return controlDefinitionMapping;
		}

		/// <summary>
		/// Runs the control file template.
		/// </summary>
		public void RunControlTemplate(TextWriter writer, Control control, IDictionary context, string targetPath)
		{
			// A definition with no matching template file cannot be rendered, so this fails before
			// touching the context.
			if (_controlFileMapping == null) throw new InvalidOperationException();
			if (_controlFileMapping.Template == null) throw new InvalidOperationException();

			// These keys match the context types declared in ControlFileMapping, which the
			// template reads by name.
			context["TargetPath"] = targetPath;
			context["Control"] = control;
			context["ControlDefinition"] = control.Definition;
			// Pushing before running lets nested templates find this mapping as the innermost one
			// when resolving prefixes.
			this.Push(context);

			try
			{
				BaseProducer.RunTemplate(_producer, _controlFileMapping.Template, writer, BaseProducer.GetCultureFromContext(context), control.ProductionFlags, context);
			}
			finally
			{
				Pop(context);
			}
		}

		/// <summary>
		/// Runs the control definition file template.
		/// </summary>
		public void RunControlDefinitionTemplate(ControlDefinition controlDefinition, IDictionary context, string targetPath)
		{
			if (_controlFileMapping == null) throw new InvalidOperationException();
			if (_controlFileMapping.Template == null) throw new InvalidOperationException();

			context["TargetPath"] = targetPath;
			// Control is set to null so a value left by an earlier control run does not leak into
			// a definition template.
			context["Control"] = null;
			context["ControlDefinition"] = controlDefinition;
			this.Push(context);

			try
			{
			using(GeneratedFile f = new GeneratedFile(_producer.Project, targetPath))
			{
				// A file edited since it was generated is kept unless the definition asks to
				// overwrite it.
				if (f.HasBeenChanged && (controlDefinition.ProductionFlags & ProductionFlags.Overwrite) == 0)
				{
					_producer.RaiseProduction(_producer, f.CreateFileSkipEvent("WebSite.RunControlDefinitionTemplate"));
				}
				else
				{
					_producer.RaiseProduction(_producer, ProductionEventArgs.CreateFileTemplateGenerateEvent(targetPath, _controlFileMapping.Template.FilePath));

					f.Open(_producer, _producer.OutputEncoding);

					BaseProducer.RunTemplate(_producer, _controlFileMapping.Template, f.Writer, BaseProducer.GetCultureFromContext(context), controlDefinition.ProductionFlags, context);
				}
			}
			}
			finally
			{
				Pop(context);
			}
		}

		/// <summary>
		/// Gets or replaces the control file mapping, using the control definition fully qualified name, it's namespace or it's name.
		/// </summary>
		private void GetControlDefinitionMapping()
		{
			// Lookup order: full type name, then name plus namespace, then plain name, then base
			// name; the first hit wins.
			_controlFileMapping = (ControlFileMapping)_producer.ControlFileMappings[_controlDefinition.ClrFullTypeName];

			if (_controlFileMapping != null) return;

			if (_controlDefinition.Namespace != null && _controlDefinition.Namespace.Length > 0)
			{
				// The key is name followed by namespace, for example "Grid.MyLib", not the CLR
				// order.
				_controlFileMapping = (ControlFileMapping)_producer.ControlFileMappings[_controlDefinition.Name + "." + _controlDefinition.Namespace];

				if (_controlFileMapping != null) return;
			}

			_controlFileMapping = (ControlFileMapping)_producer.ControlFileMappings[_controlDefinition.Name];

			if (_controlFileMapping != null) return;

			// If no key matches, the mapping stays null and callers treat the control as having no
			// template file.
			if (_controlDefinition.BaseName != null)
			{
				_controlFileMapping = (ControlFileMapping)_producer.ControlFileMappings[_controlDefinition.BaseName];
				if (_controlFileMapping != null) return;
			}
		}

		/// <summary>
		/// The control file mapping. read-only property.
		/// </summary>
		public ControlFileMapping ControlFileMapping
		{
			get
			{
				return _controlFileMapping;
			}
		}

		/// <summary>
		/// Writes the page register statement.
		/// </summary>
		public void Register(TextWriter writer, Culture culture, string targetPath)
		{
			// Only mappings flagged as definitions write a register statement; a null mapping
			// still falls through and registers.
			if (_controlFileMapping != null)
			{
				if (!_controlFileMapping.IsDefinition) return;
			}

			string prefix;
			PrefixInformation pi = _producer.GetPrefixInformation(targetPath);

			// Without an assembly name the control is a user control registered by Src path;
			// otherwise by namespace and assembly.
			if (this.AssemblyName == null)
			{
				// The resolved file name is cached, which also makes GetPrefix take the user
				// control branch afterwards.
				if (_fileName == null)
				{
					string s = _producer.GetCommonDirectoryPath(culture);

					if (this.FileName != null)
					{
						// A relative file name is taken relative to the common directory for the
						// culture, for example "Grid.ascx" becomes "<common>/Grid.ascx".
						if (!System.IO.Path.IsPathRooted(this.FileName)) _fileName = System.IO.Path.Combine(s, this.FileName);
						else _fileName = this.FileName;
					}
					else
					{
						_fileName = System.IO.Path.Combine(s, this.Name + ".ascx");
					}
				}

				// Src is written relative to the page being generated so the register works
				// wherever the page sits.
				string relatifFileName = IOUtilities.PathMakeRelative(targetPath, _fileName);

				prefix = pi.GetUserControlPrefix(this.Name, _fileName, this.Namespace);

				// A register statement is written only the first time a prefix is allocated for
				// this page, so repeats produce no duplicates.
				if (prefix == null)
				{
					prefix = pi.AddUserControlPrefix(this.Name, _fileName);
					writer.WriteLine("<%@ Register TagPrefix=\"" + prefix + "\" TagName=\"" + System.IO.Path.GetFileName(this.Name) + "\" Src=\"" + relatifFileName + "\"%>");
				}
			}
			else
			{
				prefix = pi.GetNamespacePrefix(this.Namespace, this.AssemblyName);

				if (prefix == null)
				{
					prefix = pi.AddNamespacePrefix(this.Namespace, this.AssemblyName);
					writer.WriteLine("<%@ Register TagPrefix=\"" + prefix + "\" Namespace=\"" + this.Namespace + "\" Assembly=\"" + this.AssemblyName + "\"%>");
				}
			}
		}

		/// <summary>
		/// Determines whether while run at server the page should receive instance of the control mapped.
		/// </summary>
		public bool IsRunAtServer(IDictionary context, string targetPath)
		{
			// Controls in the "asp" namespace always run at server; "html" controls never do.
			if (PrefixInformation.IsAsp(this.Namespace))
				return true;

			if (PrefixInformation.IsHtml(this.Namespace))
				return false;

			string prefix = this.GetPrefix(context, targetPath);

			// Any other control runs at server only if a non-empty prefix is registered for it on
			// this page.
			if (prefix == null || prefix.Length == 0)
				return false;

			return true;

		}

		/// <summary>
		/// Gets the prefix used to write a control definition.
		/// </summary>
		public string GetPrefix(IDictionary context, string targetPath)
		{
			PrefixInformation pi = _producer.GetPrefixInformation(targetPath);

			string prefix;

			// _fileName is only set once Register has run, so that call decides which kind of
			// prefix is looked up.
			if (_fileName != null)
			{
				prefix = pi.GetUserControlPrefix(Name, _fileName, this.Namespace);
			}
			else
			{
				prefix = pi.GetNamespacePrefix(this.Namespace, this.AssemblyName);
			}

			// When the page has no registration, the Register directives of the innermost wrapping
			// template are searched instead.
			if (prefix == null && !PrefixInformation.IsHtml(this.Namespace) && this.AssemblyName != null && context != null)
			{
				// Let's attempt to find the namespace type registration in wrapping template(s)
				ControlDefinitionMappingStack stack = ControlDefinitionMapping.GetStack(context);

				if (stack != null && stack.Last != null && stack.Last.ControlFileMapping != null)
				{
					prefix = ControlDefinitionMapping.FindPrefix(stack.Last.ControlFileMapping.Template.FilePath, this.Namespace, this.AssemblyName);

					// A wrapping template that exists but lacks a matching directive is an error
					// rather than a fallback.
					if (prefix == null) throw new CodeFluentWebSiteProducerException(SR.GetString("cannotGetPrefix3", this.Name, this.AssemblyName, this.Namespace, stack.Last.ControlFileMapping.Template.FilePath));
				}
			}

			// Only html controls may end up without a prefix; any other unresolved control throws.
			if (prefix == null && !PrefixInformation.IsHtml(this.Namespace))
			{
				if (_fileName == null) throw new CodeFluentWebSiteProducerException(SR.GetString("cannotGetPrefix1", this.Name, this.AssemblyName, this.Namespace));
				throw new CodeFluentWebSiteProducerException(SR.GetString("cannotGetPrefix2", this.Name, this.Namespace, this.FileName));
			}

			return prefix;
		}

		/// <summary>
		/// Finds the prefix of the specified file.
		/// </summary>
		/// <param name="filePath">The file path to search.</param>
		/// <param name="namespace">The namespace.</param>
		/// <param name="assemblyName">The assembly name.</param>
		/// <returns>The registered tag prefix, or null if none matches.</returns>
		public static string FindPrefix(string filePath, string @namespace, string assemblyName)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			if (@namespace == null) throw new ArgumentNullException("namespace");
			if (assemblyName == null) throw new ArgumentNullException("assemblyName");

			Template t = new Template();

			t.TypeCreate += new TypeCreateHandler(OnTemplateTypeCreate);

			// Only the directives are read here: loading parses the text without compiling it, so
			// no include or assembly reference is resolved.
			t.Load(filePath, TemplateOptions.None);

			foreach (Directive d in t.Directives)
			{
				if (String.Compare(d.Name, "Register", true, CultureInfo.CurrentCulture) == 0)
				{
					string tagPrefix = d.GetAttributeValue("TagPrefix", (string)null);

					if (tagPrefix != null)
					{
						string @ns = d.GetAttributeValue("Namespace", (string)null);

						if (@ns != null)
						{
							// The namespace must match exactly, while the directive name and
							// assembly name ignore case.
							if (@ns == @namespace)
							{
								string asm = d.GetAttributeValue("Assembly", (string)null);

								if (asm != null && String.Compare(asm, assemblyName, true, CultureInfo.CurrentCulture) == 0)
								{
									return tagPrefix;
								}
							}
						}
					}
				}
			}

			return null;
		}

		private static void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
		{
			Template template = (Template)sender;

			// Tags the generated type with its source path so compile errors can be traced back to
			// the template.
			e.Type.Comments.Add(new CodeCommentStatement("FilePath:" + template.FilePath));
		}

		/// <summary>
		/// The control definition name. read-only property.
		/// </summary>
		public string Name
		{
			get
			{
				// Values from the template's Mapping directive override those of the control
				// definition when present.
				if (_controlFileMapping != null && _controlFileMapping.Name != null)
					return _controlFileMapping.Name;
				else
					return _controlDefinition.Name;
			}
		}

		/// <summary>
		/// The control definition namespace. read-only property.
		/// </summary>
		public string Namespace
		{
			get
			{
				if (_controlFileMapping != null && _controlFileMapping.Namespace != null)
					return _controlFileMapping.Namespace;
				else
					return _controlDefinition.Namespace;
			}
		}

		/// <summary>
		/// The control definition assembly name. read-only property.
		/// </summary>
		public string AssemblyName
		{
			get
			{
				if (_controlFileMapping != null && _controlFileMapping.AssemblyName != null)
					return _controlFileMapping.AssemblyName;
				else
					return _controlDefinition.AssemblyName;
			}
		}

		/// <summary>
		/// The control file name. read-only property.
		/// </summary>
		public string FileName
		{
			get
			{
				// The resolved path set by Register takes precedence over the raw file name from
				// the mapping.
				if (_fileName != null) return _fileName;

				if (_controlFileMapping != null && _controlFileMapping.FileName != null)
					return _controlFileMapping.FileName;

				return null;
			}
		}
	}

	/// <summary>
	/// Represents a stack of control definition mapping.
	/// </summary>
    public class ControlDefinitionMappingStack : IEnumerable
    {
		private ArrayList _list;

		/// <summary>
		/// Initializes a new instance of the <see cref="ControlDefinitionMappingStack"/> class.
		/// </summary>
		public ControlDefinitionMappingStack()
		{
			_list = new ArrayList();
		}

		/// <summary>
		/// Gets the count of the stack. read-only property.
		/// </summary>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		/// <summary>
		/// Internal so only ControlDefinitionMapping.Push can add entries.
		/// </summary>
		internal void Add(ControlDefinitionMapping controlDefinitionMapping)
		{
			_list.Add(controlDefinitionMapping);
		}

		/// <summary>
		/// Internal so only ControlDefinitionMapping.Pop can remove entries.
		/// </summary>
		internal void RemoveLast()
		{
			_list.RemoveAt(_list.Count - 1);
		}

		/// <summary>
		/// Gets the first control definition mapping from the stack. read-only property.
		/// </summary>
		public ControlDefinitionMapping First
		{
			get
			{
				if (_list.Count > 0)
					return this[0];

				return null;
			}
		}

		/// <summary>
		/// Gets the last control definition mapping from the stack. read-only property.
		/// </summary>
		public ControlDefinitionMapping Last
		{
			get
			{
				if (_list.Count > 0)
					return this[_list.Count - 1];

				return null;
			}
		}

		/// <summary>
		/// Gets the control definition mapping at the specified index.
		/// </summary>
		public ControlDefinitionMapping this[int index]
		{
			get
			{
				return (ControlDefinitionMapping)_list[index];
			}
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the collection.
		/// </summary>
		/// <returns>An enumerator over the stack.</returns>
		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}
	}
}
