/*
 * Resolves which renderer file mapping, and so which template, renders a field, a named renderer,
 * or a renderer applied to a typed object. Each static Get builds a cache key and looks in the
 * producer's RendererMappings table; on a miss a constructor runs a fallback search over
 * producer.RendererFileMappings, trying more generic names in turn, and the result is cached even
 * when nothing matched. Every search step can be logged as a "frame" element under an optional XML
 * resolve stack. RunRendererTemplate stores its inputs in the shared context dictionary and pushes
 * the mapping onto a RendererMappingStack kept in that context before running the template.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Caching;
using GalreTo.Model;
using GalreTo.Model.UI;
using GalreTo.Model.Common.Templating;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.WebSite.Resources;
using GalreTo.Producers.Office;
using RD = GalreTo.Runtime.UI.RendererType;


namespace GalreTo.Producers.WebSite
{
	internal class RendererMapping
	{
		/// <summary>
		/// Context dictionary key holding the RendererMappingStack; Push writes it and GetStack,
		/// GetFirstRendererMapping and GetLastRendererMapping read it.
		/// </summary>
		public const string RendererMappingStackDictionaryKeyName = "RendererMappingStack";
		private WebSiteProducer _producer = null;
		private Renderer _renderer = null;
		private Field _field = null;
		private string _name = null;
		/// <summary>
		/// Set only by the named constructor, where it is combined with _name into lookup names
		/// such as "grid.Create".
		/// </summary>
		private RD _namedRendererType;
		private TypedObject _typedObject = null;
		/// <summary>
		/// Filled lazily by the Redirect getter from the name in _rendererFileMapping.Redirect.
		/// </summary>
		private RendererFileMapping _redirect = null;
		/// <summary>
		/// Result of the constructor's search; it stays null when no candidate name matched, which
		/// the Get methods log as "no file mapping".
		/// </summary>
		private RendererFileMapping _rendererFileMapping = null;

		#region Constructors

		/// <summary>
		/// _renderer is assigned before the first AddResolveStep because the message reads
		/// _renderer.IsDefault; _typedObject must be set before GetRendererMapping, since
		/// AutoRedirect reads its flags.
		/// </summary>
		public RendererMapping(WebSiteProducer producer, Renderer renderer, TypedObject typedObject, RD rendererType, XmlElement resolveStack)
		{
			_renderer = renderer;
			AddResolveStep(resolveStack, "Creating a new typedObject " + (_renderer.IsDefault ? "default " : null) + "renderer mapping");
			_producer = producer;
			_typedObject = typedObject;
			GetRendererMapping(rendererType, resolveStack);
		}

		/// <summary>
		/// Leaves _renderer null; Name still works for this kind of mapping because _field is set.
		/// </summary>
		public RendererMapping(WebSiteProducer producer, Field field, XmlElement resolveStack)
		{
			AddResolveStep(resolveStack, "Creating a new field renderer mapping");
			_producer = producer;
			_field = field;
			GetFieldRendererMapping(resolveStack);
		}

		/// <summary>
		/// The search in GetNamedRendererMapping reads both _name and _namedRendererType, so both
		/// are assigned first.
		/// </summary>
		public RendererMapping(WebSiteProducer producer, String name, RD rendererType, XmlElement resolveStack)
		{
			AddResolveStep(resolveStack, "Creating a new named renderer mapping");
			_producer = producer;
			_name = name;
			_namedRendererType = rendererType;
			GetNamedRendererMapping(resolveStack);
		}

		#endregion


		#region Static Get

		/// <summary>
		/// Example: RendererName "combo", type Write, ModelUniqueId "X" gives key "combo/Write/X";
		/// an empty RendererName gives "/Write/X". A miss is cached too, so a failed search is not
		/// repeated for the same key. The field search itself does not read rendererType; the type
		/// only separates cache entries.
		/// </summary>
		public static RendererMapping Get(WebSiteProducer producer, Field field, RD rendererType, XmlElement resolveStack)
		{
			string key = field.RendererName + "/" + rendererType + "/" + field.ModelUniqueId;
			AddResolveStep(resolveStack, "Looking for a field renderer mapping for field '" + field.ModelUniqueId + "' and type " + rendererType + ", key='" + key + "'");
			RendererMapping rendererMapping = (RendererMapping) (producer.RendererMappings[key]);
			if (rendererMapping != null)
			{
				if (rendererMapping.RendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found in cache: " + rendererMapping.RendererFileMapping.FilePath);
				}
				else
				{
					AddResolveStep(resolveStack, "Found in cache with no file mapping");
				}
				if (rendererMapping.Redirect != null)
				{
					AddResolveStep(resolveStack, "Redirect detected: " + rendererMapping.Redirect.FilePath);
				}
				return rendererMapping;
			}
			else
			{
				rendererMapping = new RendererMapping(producer, field, resolveStack);
				producer.RendererMappings.Add(key, rendererMapping);
				return rendererMapping;
			}
		}

		/// <summary>
		/// Named mappings are not tied to an object, so the key ends in an empty segment, e.g.
		/// "grid/Read/".
		/// </summary>
		public static RendererMapping Get(WebSiteProducer producer, RD rendererType, string rendererName, XmlElement resolveStack)
		{
			string key = rendererName + "/" + rendererType + "/";
			AddResolveStep(resolveStack, "Looking for a renderer mapping with name '" + rendererName + "' and type " + rendererType + " w/o typedObject, key='" + key + "'");
			RendererMapping rendererMapping = (RendererMapping) (producer.RendererMappings[key]);
			if (rendererMapping != null)
			{
				if (rendererMapping.RendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found in cache: " + rendererMapping.RendererFileMapping.FilePath);
				}
				else
				{
					AddResolveStep(resolveStack, "Found in cache with no file mapping");
				}
				if (rendererMapping.Redirect != null)
				{
					AddResolveStep(resolveStack, "Redirect detected: " + rendererMapping.Redirect.FilePath);
				}
				return rendererMapping;
			}
			else
			{
				rendererMapping = new RendererMapping(producer, rendererName, rendererType, resolveStack);
				producer.RendererMappings.Add(key, rendererMapping);
				return rendererMapping;
			}
		}

		/// <summary>
		/// The key combines the renderer name, the requested type and typedObject.UniqueName, e.g.
		/// "edit/Write/Customer"; the renderer's own RendererType is not part of it.
		/// </summary>
		public static RendererMapping Get(WebSiteProducer producer, Renderer renderer, TypedObject typedObject, RD rendererType, XmlElement resolveStack)
		{
			string key = renderer.Name + "/" + rendererType + "/" + typedObject.UniqueName;
			AddResolveStep(resolveStack, "Looking for a renderer mapping with name '" + renderer.Name +
				"' and type " + rendererType + " for typedObject '" + typedObject.DisplayName + "', key='" + key + "'");
			RendererMapping rendererMapping = (RendererMapping) (producer.RendererMappings[key]);
			if (rendererMapping != null)
			{
				if (rendererMapping.RendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found in cache: " + rendererMapping.RendererFileMapping.FilePath);
				}
				else
				{
					AddResolveStep(resolveStack, "Found in cache with no file mapping");
				}
				if (rendererMapping.Redirect != null)
				{
					AddResolveStep(resolveStack, "Redirect detected: " + rendererMapping.Redirect.FilePath);
				}
				return rendererMapping;
			}
			else
			{
				rendererMapping = new RendererMapping(producer, renderer, typedObject, rendererType, resolveStack);
				producer.RendererMappings.Add(key, rendererMapping);
				return rendererMapping;
			}
		}

		#endregion


		#region Static Get
		/// <summary>
		/// Returns the earliest mapping pushed into this context, or null when the context has no
		/// stack or the stack is empty.
		/// </summary>
		public static RendererMapping GetFirstRendererMapping(IDictionary dictionary)
		{
			RendererMappingStack stack = GetStack(dictionary);
			if (stack == null)
			{
				return null;
			}
			return stack.First;
		}

		/// <summary>
		/// Returns the most recently pushed mapping, which is the one whose template is running
		/// while that template executes.
		/// </summary>
		public static RendererMapping GetLastRendererMapping(IDictionary dictionary)
		{
			RendererMappingStack stack = GetStack(dictionary);
			if (stack == null)
			{
				return null;
			}
			return stack.Last;
		}

		/// <summary>
		/// The "as" cast makes a value of any other type under the key count as no stack, so null
		/// comes back rather than an exception.
		/// </summary>
		public static RendererMappingStack GetStack(IDictionary dictionary)
		{
			if (dictionary == null)
			{
				return null;
			}

			RendererMappingStack stack = dictionary[RendererMappingStackDictionaryKeyName] as RendererMappingStack;
			if (stack == null)
			{
				return null;
			}

			return stack;
		}

		/// <summary>
		/// Creates the stack on first use; RendererMappingStack has no removal, so every template
		/// run sharing this context adds one more entry.
		/// </summary>
		private void Push(IDictionary dictionary)
		{
			if (dictionary == null)
			{
				return;
			}

			RendererMappingStack stack = dictionary[RendererMappingStackDictionaryKeyName] as RendererMappingStack;
			if (stack == null)
			{
				stack = new RendererMappingStack();
				dictionary[RendererMappingStackDictionaryKeyName] = stack;
			}
			stack.Add(this);
		}
		#endregion		


		/// <summary>
		/// Looks up the redirect target by name; an unknown name throws. A target without a
		/// Template yields null, and because _redirect then stays null the lookup runs again on
		/// every read.
		/// </summary>
		public RendererFileMapping Redirect
		{
			get
			{
				if (_redirect == null && _rendererFileMapping != null && _rendererFileMapping.Redirect != null)
				{
					_redirect = (RendererFileMapping)_producer.RendererFileMappings[_rendererFileMapping.Redirect];
					if (_redirect == null)
					{
						throw new CodeFluentCodeDomProducerException(SR.GetString("unknownRendererRedirect", _rendererFileMapping.Redirect, this.Name, _rendererFileMapping.FilePath));
					}

					if (_redirect.Template == null)
					{
						_redirect = null;
					}
				}

				return _redirect;
			}
		}

		/// <summary>
		/// Requires Redirect or _rendererFileMapping to be non-null, otherwise reading
		/// _rendererFileMapping.Template throws. TargetPath and Field overwrite any values an
		/// enclosing run left in the same context, and Push precedes RunTemplate so the template
		/// sees this mapping as Last.
		/// </summary>
		public void RunRendererTemplate(TextWriter writer, Field field, IDictionary context, String targetPath)
		{
			Template template;
			if (Redirect != null)
			{
				template = Redirect.Template;
			}
			else
			{
				template = _rendererFileMapping.Template;
			}

			context["TargetPath"] = targetPath;

			context["Field"] = field;
			Push(context);
			BaseProducer.RunTemplate
				(_producer, template, writer, WebSiteProducer.GetCultureFromContext(context), field.ProductionFlags, context);
		}

		/// <summary>
		/// Same flow as the field overload, but the context receives Renderer and TypedObject and
		/// production flags come from the renderer.
		/// </summary>
		public void RunRendererTemplate(TextWriter writer, Renderer renderer, TypedObject typedObject, IDictionary context, String targetPath)
		{
			Template template;
			if (Redirect != null)
			{
				template = Redirect.Template;
			}
			else
			{
				template = _rendererFileMapping.Template;
			}

			context["TargetPath"] = targetPath;

			context["Renderer"] = renderer;
			context["TypedObject"] = typedObject;
			Push(context);
			BaseProducer.RunTemplate(
				_producer, template, writer, WebSiteProducer.GetCultureFromContext(context), renderer.ProductionFlags, context);
		}

		/// <summary>
		/// No-op without a stack; otherwise each call appends one frame, so frame order mirrors the
		/// order of search steps.
		/// </summary>
		private static void AddResolveStep(XmlElement resolveStack, string description)
		{
			if (resolveStack == null)
			{
				return;
			}
			XmlElement frame = resolveStack.OwnerDocument.CreateElement("frame");
			resolveStack.AppendChild(frame);
			XmlUtilities.SetAttribute(frame, "description", description);
		}

		/// <summary>
		/// Search order for a non-empty name: "name.Type", then "name.Write" for Create or
		/// Parameter, then bare "name", then "default.Type". Example: "grid" with Create tries
		/// "grid.Create", "grid.Write", "grid", "default.Create". An empty name tries only
		/// "default.Type"; a miss leaves the mapping null.
		/// </summary>
		private void GetNamedRendererMapping(XmlElement resolveStack)
		{
			AddResolveStep(resolveStack, "Looking for named '" + _name + "' renderer file mapping with '" + _namedRendererType + "' type ");
			if (String.IsNullOrEmpty(_name))
			{
				string defaultName = "default." + _namedRendererType;
				_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[defaultName];
				AddResolveStep(resolveStack, "Looking for renderer file mapping named '" + defaultName + "'");
				if (_rendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found default " + _rendererFileMapping.FilePath);
					return;
				}
			}
			else
			{
				string completeName = _name + "." + _namedRendererType;
				_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
				AddResolveStep(resolveStack, "Looking for renderer file mapping named '" + completeName + "'");
				if (_rendererFileMapping == null)
				{
					if (_namedRendererType == RD.Create || _namedRendererType == RD.Parameter)
					{
						AddResolveStep(resolveStack, "Create or Parameter: " + _namedRendererType + " -> " + RD.Write);
						completeName = _name + "." + RD.Write;
						_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
						AddResolveStep(resolveStack, "Looking for renderer file mapping named '" + completeName + "'");
						if (_rendererFileMapping != null)
						{
							AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
							return;
						}
					}

					completeName = _name;
					_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[_name];
					AddResolveStep(resolveStack, "Looking for renderer file mapping named '" + _name + "'");
					if (_rendererFileMapping != null)
					{
						AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
						return;
					}

					completeName = "default." + _namedRendererType;
					_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
					AddResolveStep(resolveStack, "Looking for renderer file mapping named '" + completeName + "'");
					if (_rendererFileMapping != null)
					{
						AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
						return;
					}
				}


				// Every fallback hit returns early, so this line is reached with the first
				// lookup's hit or with null after all fallbacks failed.
				if (_rendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
				}
			}
		}

		/// <summary>
		/// Search order: "&lt;field&gt;.&lt;renderer&gt;.Field", "&lt;renderer&gt;.Field", then
		/// "default.Field". Example: field "Price" with no RendererName tries
		/// "Price.default.Field", then "default.Field" twice, since the renderer name itself became
		/// "default". The requested renderer type plays no part.
		/// </summary>
		private void GetFieldRendererMapping(XmlElement resolveStack)
		{
			AddResolveStep(resolveStack, "Looking for field '" + _field.Name + "' renderer file mapping. rendererName='" + _field.RendererName + "'");
			string rendererName = _field.RendererName;
			if (String.IsNullOrEmpty(rendererName))
			{
				rendererName = "default";
			}

			string completeName;

			// look for "column" specific renderer
			completeName = _field.Name + "." + rendererName + ".Field";
			_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
			if (_rendererFileMapping == null)
			{
				// look for renderer name
				completeName = rendererName + ".Field";
				_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
				if (_rendererFileMapping == null)
				{
					// look for generic default
					completeName = "default.Field";
					_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[completeName];
					if (_rendererFileMapping != null)
					{
						AddResolveStep(resolveStack, "Found default " + _rendererFileMapping.FilePath);
						return;
					}
				}
				else
				{
					AddResolveStep(resolveStack, "Found rendererName default " + _rendererFileMapping.FilePath);
					return;
				}
			}
			else
			{
				AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
			}
		}

		/// <summary>
		/// Generated or read-only objects turn Write and Create into Read; key objects turn only
		/// Write into Read, so Create survives on a writable key. Print, Parameter and Unspecified
		/// pass through unchanged.
		/// </summary>
		private RD AutoRedirect(RD rendererType, XmlElement resolveStack)
		{
			if (_typedObject.IsGenerated)
			{
				if (rendererType == RD.Write || rendererType == RD.Create)
				{
					rendererType = RD.Read;
					AddResolveStep(resolveStack, "Generated and Write/Create -> " + rendererType);
				}
			}
			else if (_typedObject.IsReadOnly)
			{
				if (rendererType == RD.Write || rendererType == RD.Create)
				{
					rendererType = RD.Read;
					AddResolveStep(resolveStack, "ReadOnly and Write -> " + rendererType);
				}
			}

			if (_typedObject.IsKey)
			{
				if (rendererType == RD.Write)
				{
					rendererType = RD.Read;
					AddResolveStep(resolveStack, "Key and Write -> " + rendererType);
				}
			}
			return rendererType;
		}

		/// <summary>
		/// An Unspecified request takes the renderer's own type. Default or untyped renderers pass
		/// through AutoRedirect before the first lookup; typed non-default renderers only after
		/// "&lt;name&gt;.&lt;type&gt;" misses. Example: non-default "edit" of type Write on a key
		/// object tries "edit.Write", then AutoRedirect gives Read, and the search goes on to bare
		/// "edit".
		/// </summary>
		private void GetRendererMapping(RD rendererType, XmlElement resolveStack)
		{
			AddResolveStep(resolveStack, "Looking for a renderer file mapping type " + rendererType + ", renderer type is " + _renderer.RendererType);

			if (rendererType == RD.Unspecified && _renderer.RendererType != RD.Unspecified)
			{
				rendererType = _renderer.RendererType;
				AddResolveStep(resolveStack, "Unspecified -> " + rendererType);
			}

			if (_renderer.IsDefault || _renderer.RendererType == RD.Unspecified)
			{
				// gestion des default en fonction du type d'objet
				AddResolveStep(resolveStack, "Trying auto redirect");
				rendererType = AutoRedirect(rendererType, resolveStack);
			}
			else
			{
				AddResolveStep(resolveStack, "Renderer has type specified or is not default");
			}

			_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[_renderer.Name + "." + rendererType];
			AddResolveStep(resolveStack, "Looking for renderer file mapping named " + _renderer.Name + "." + rendererType);

			// trouvé avec type
			if (_rendererFileMapping != null)
			{
				AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
				return;
			}

			// comme on ne l'a pas trouve, on essaie d'autres auto descendants
			if (!_renderer.IsDefault && _renderer.RendererType != RD.Unspecified)
			{
				AddResolveStep(resolveStack, "Specified renderer was not found, trying auto redirect");
				rendererType = AutoRedirect(rendererType, resolveStack);
			}

			// Print requests stop here with the mapping still null and never fall back to the bare
			// renderer name.
			if (rendererType == RD.Print)
			{
				return;
			}

			if (rendererType == RD.Create || rendererType == RD.Parameter)
			{
				// la demande n'est pas satisfaite
				// on essaye de trouver la règle générique correspondante
				AddResolveStep(resolveStack, "Create or Parameter: " + rendererType + " -> " + RD.Write);
				_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[_renderer.Name + "." + RD.Write];
				AddResolveStep(resolveStack, "Looking for renderer file mapping named " + _renderer.Name + "." + RD.Write);
				if (_rendererFileMapping != null)
				{
					AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
					return;
				}
			}

			// Last resort is the bare renderer name; a miss leaves the mapping null for the caller
			// to handle.
			_rendererFileMapping = (RendererFileMapping)_producer.RendererFileMappings[_renderer.Name];
			AddResolveStep(resolveStack, "Looking for renderer file mapping named " + _renderer.Name);
			if (_rendererFileMapping != null)
			{
				AddResolveStep(resolveStack, "Found " + _rendererFileMapping.FilePath);
				return;
			}
		}

		public RendererFileMapping RendererFileMapping
		{
			get
			{
				return _rendererFileMapping;
			}
		}

		/// <summary>
		/// Precedence: explicit name, then the resolved file mapping's name, then the field name,
		/// then the renderer name.
		/// </summary>
		public String Name
		{
			get
			{
				if (_name != null)
				{
					return _name;
				}
				if (_rendererFileMapping != null && _rendererFileMapping.Name != null)
				{
					return _rendererFileMapping.Name;
				}
				if (_field != null)
				{
					return _field.Name;
				}
				return _renderer.Name;
			}
		}

		/// <summary>
		/// Writes the field's message text in the context culture; only when the field has a
		/// TypedObject does it append ": " and hand over to the producer, wrapping that object in a
		/// new TypedObject for the culture.
		/// </summary>
		public void WriteDefaultRenderer(TextWriter writer, Field field, IDictionary context, ControlDefinition controlDefinition, String targetPath, RD rendererType, XmlElement resolveStack)
		{
			Culture culture = WebSiteProducer.GetCultureFromContext(context);
			writer.Write(field.GetMessageValue(culture.CultureInfo));

			if (field.TypedObject == null)
			{
				return;
			}
			writer.Write(": ");
			TypedObject typedObject = new TypedObject(culture, field.TypedObject);
			_producer.WriteControlRenderer(writer, context, controlDefinition, typedObject, targetPath , rendererType);
		}

		/// <summary>
		/// Set objects produce no output. Otherwise a "default" renderer for the base object is
		/// resolved through the cached Get, so its key is
		/// "default/&lt;type&gt;/&lt;UniqueName&gt;"; the template runs with the caller's renderer
		/// placed in the context, and if no template exists an inline "Missing" message is written
		/// instead.
		/// </summary>
		public void WriteDefaultRenderer(TextWriter writer, Renderer renderer, TypedObject typedObject, IDictionary context, String targetPath, RD rendererType, XmlElement resolveStack)
		{
			if (typedObject.IsSet)
			{
				return;
			}

			RendererMapping rendererMapping = Get(_producer, Renderer.CreateRenderer(typedObject.BaseObject, "default", rendererType, true), typedObject, rendererType, resolveStack);
			if (rendererMapping.RendererFileMapping != null && rendererMapping.RendererFileMapping.Template != null)
			{
				rendererMapping.RunRendererTemplate(writer, renderer, typedObject, context, targetPath);
			}
			else
			{
				writer.Write("Missing " + rendererType + " renderer '" + renderer.Name + "' mapping or template mapping for object '" + typedObject.DisplayName + "'");
			}
		}
	}

	/// <summary>
	/// Keeps mappings in push order: First is the outermost template run, Last the most recent, and
	/// enumeration walks them oldest first.
	/// </summary>
	internal class RendererMappingStack : IEnumerable
	{
		private ArrayList _list;

		internal RendererMappingStack()
		{
			_list = new ArrayList();
		}

		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		internal void Add(RendererMapping rendererMapping)
		{
			_list.Add(rendererMapping);
		}

		public RendererMapping First
		{
			get
			{
				if (_list.Count > 0)
				{
					return this[0];
				}
				return null;
			}
		}

		public RendererMapping Last
		{
			get
			{
				if (_list.Count > 0)
				{
					return this[_list.Count - 1];
				}
				return null;
			}
		}


		/// <summary>
		/// An index outside 0 to Count - 1 throws from the underlying ArrayList; First and Last
		/// avoid this by checking Count.
		/// </summary>
		public RendererMapping this[int index]
		{
			get
			{
				return (RendererMapping)_list[index];
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}
	}
}
