/*
 * Builds the modeler configuration section once and caches it in a static field. It tries the
 * application configuration first, then a custom configuration file, then an XML copy embedded in
 * the assembly. When the custom file's root does not set override, the embedded configuration is
 * loaded and the custom file's descriptor entries are appended to it, except those whose names it
 * already holds. The merged XML is deserialized through Get, and the section exposes producer,
 * rule, importer and starter-model descriptor collections. GetProducers and GetRules load an
 * instance for each enabled descriptor and return the list sorted by category and display name;
 * producers whose license check fails are moved to a separate category.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.IO;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Design.Producers;
using GalreTo.Modeler.Design;
using GalreTo.Model.Import;
using GalreTo.Runtime.Diagnostics;
using SytaRa.License;
using System.Reflection;
using System.ComponentModel;
using GalreTo.Runtime;

namespace GalreTo.Modeler.Configuration
{
	public class ModelerSection : ConfigurationSection
	{
		/// <summary>
		/// Shared by every caller of Current and filled on first access; nothing in this class
		/// resets it, so later changes to the files are not seen.
		/// </summary>
		static ModelerSection _current;

		internal ModelerSection()
		{
		}

		public static ModelerSection Current
		{
			get
			{
				if (_current == null)
				{
					// The as cast yields null both when the section is absent and when it is
					// registered with another type, and either case falls through to the
					// file-based loading.
					_current = ConfigurationManager.GetSection(SectionName) as ModelerSection;

					if (_current == null)
					{
						if (File.Exists(Options.Current.CustomConfigurationPath))
						{
							XmlDocument customDocument = new XmlDocument();
							// With no resolver, DTDs and external entities referenced by the
							// custom file are not fetched while it loads.
							customDocument.XmlResolver = null;

							try
							{
								customDocument.Load(Options.Current.CustomConfigurationPath);
							}
							catch (Exception ex)
							{
								// A load failure is reported but not rethrown: customDocument
								// stays empty, the root lookup returns null, ovr stays false, and
								// the embedded configuration is used with nothing imported.
								ExceptionHandler.Current.Report(ex);
							}

							XmlDocument document;

							bool ovr = false;

							// The custom file's root element must be named SectionName; otherwise
							// override is never read.
							XmlNode section = customDocument.SelectSingleNode("/" + SectionName);

							if (section != null)
								ovr = XmlUtilities.GetAttribute(section, "override", false);

							if (ovr)
							{
								document = customDocument;
								// Passes null for override on the custom root before it is
								// deserialized, because the section declares no property by that
								// name.
								XmlUtilities.SetAttribute(section, "override", null);
							}
							else
							{
								document = new XmlDocument();

								// The resource name is the namespace of SR followed by
								// ".App.config".
								using (Stream stream = typeof(GalreTo.Modeler.Resources.SR).Assembly.GetManifestResourceStream(typeof(GalreTo.Modeler.Resources.SR).Namespace + ".App.config"))
								{
									document.Load(stream);	
								}
								// custom nodes

								ImportNodesWithNameAndTypeName(customDocument, document, "producerDescriptor");
								ImportNodesWithNameAndTypeName(customDocument, document, "ruleDescriptor");
								ImportNodesWithNameAndTypeName(customDocument, document, "importerDescriptor");
								ImportNodesWithNameAndFileName(customDocument, document, "starterWizardModelDescriptor");
							}

							using (XmlNodeReader reader = new XmlNodeReader(document))
							{
								// XmlNodeReader feeds the in-memory document, custom or merged, to
								// Get without writing it to disk.
								_current = Get(reader);
							}
						}
						else
						{
							// loads the embedded ressource

							using (Stream stream = typeof(GalreTo.Modeler.Resources.SR).Assembly.GetManifestResourceStream(typeof(GalreTo.Modeler.Resources.SR).Namespace + ".App.config"))
							{
								using (XmlTextReader reader = new XmlTextReader(stream))
								{
									_current = Get(reader);
								}
							}
						}
					}
				}

				return _current;
			}
		}

		static XmlElement FindDescriptor(XmlDocument target, string xmlName, string name)
		{
			foreach (XmlNode node in target.SelectNodes("/" + SectionName + "/" + xmlName + "s/" + xmlName + "[@name]"))
			{
				XmlElement element = node as XmlElement;

				if (element != null && element.GetAttribute("name") == name)
					return element;
			}

			return null;
		}

		/// <summary>
		/// Copies each custom element that has a non-empty name and typeName into the target's
		/// matching container. A name the target already holds is skipped, so built-in entries are
		/// never replaced. A repeated name within the custom file is added only once, because the
		/// first copy is found on the next pass. Nothing is added if the target has no container.
		/// </summary>
		static void ImportNodesWithNameAndTypeName(XmlDocument source, XmlDocument target, string xmlName)
		{
			foreach (XmlNode customNode in source.SelectNodes("/" + SectionName + "/" + xmlName + "s/" + xmlName + "[@name and @typeName]"))
			{
				XmlElement customElement = customNode as XmlElement;

				if (customElement != null)
				{
					string name = XmlUtilities.GetAttribute<string>(customElement, "name");

					if (!String.IsNullOrEmpty(name))
					{
						string typeName = XmlUtilities.GetAttribute<string>(customElement, "typeName");

						if (!String.IsNullOrEmpty(typeName))
						{
							XmlElement descriptor = FindDescriptor(target, xmlName, name);

							// add only if it doesn't exists

							if (descriptor == null)
							{
								XmlElement descriptors = target.SelectSingleNode("/" + SectionName + "/" + xmlName + "s") as XmlElement;

								if (descriptors != null)
								{
									// ImportNode is required because the element belongs to the
									// custom document; appending it directly to another document
									// would throw.
									descriptor = (XmlElement)target.ImportNode(customElement, true);
									descriptors.AppendChild(descriptor);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like ImportNodesWithNameAndTypeName, but requires a non-empty fileName instead of
		/// typeName.
		/// </summary>
		static void ImportNodesWithNameAndFileName(XmlDocument source, XmlDocument target, string xmlName)
		{
			foreach (XmlNode customNode in source.SelectNodes("/" + SectionName + "/" + xmlName + "s/" + xmlName + "[@name and @fileName]"))
			{
				XmlElement customElement = customNode as XmlElement;

				if (customElement != null)
				{
					string name = XmlUtilities.GetAttribute<string>(customElement, "name");

					if (!String.IsNullOrEmpty(name))
					{
						string fileName = XmlUtilities.GetAttribute<string>(customElement, "fileName");

						if (!String.IsNullOrEmpty(fileName))
						{
							XmlElement descriptor = FindDescriptor(target, xmlName, name);

							// add only if it doesn't exists

							if (descriptor == null)
							{
								XmlElement descriptors = target.SelectSingleNode("/" + SectionName + "/" + xmlName + "s") as XmlElement;

								if (descriptors != null)
								{
									descriptor = (XmlElement)target.ImportNode(customElement, true);
									descriptors.AppendChild(descriptor);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Deserialization errors go to ExceptionHandler.HandleException and are then rethrown with
		/// their original stack, so callers of Current see the failure.
		/// </summary>
		public static ModelerSection Get(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			ModelerSection section = new ModelerSection();

			try
			{
				section.DeserializeSection(reader);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
				throw;
			}

			return section;
		}

		[ConfigurationProperty("producerDescriptors", IsDefaultCollection = false, IsRequired = false)]
		public ProducerDescriptorElementCollection ProducerDescriptors
		{
			get
			{
				return (ProducerDescriptorElementCollection)this["producerDescriptors"];
			}
		}

		/// <summary>
		/// Matches the full name that AssemblyUtilities.GetFullName returns for each configured
		/// typeName against the importer's runtime type. The first match also copies the
		/// descriptor's properties onto the importer before it is returned; null means no entry
		/// matched.
		/// </summary>
		public ImporterDescriptorElement GetImporterDescriptor(Importer importer)
		{
			if (importer == null)
				throw new ArgumentNullException("importer");

			foreach(ImporterDescriptorElement element in this.ImporterDescriptors)
			{
				if (!String.IsNullOrEmpty(element.TypeName))
				{
					string typeName = AssemblyUtilities.GetFullName(element.TypeName);

					if (!String.IsNullOrEmpty(typeName) &&  typeName == importer.GetType().FullName)
					{
						ImporterWizardProgress.SetDescriptorProperties(importer, element.Descriptor);
						return element;
					}
				}
			}

			return null;
		}

		[ConfigurationProperty("importerDescriptors", IsDefaultCollection = false, IsRequired = false)]
		public ImporterDescriptorElementCollection ImporterDescriptors
		{
			get
			{
				return (ImporterDescriptorElementCollection)this["importerDescriptors"];
			}
		}

		[ConfigurationProperty("ruleDescriptors", IsDefaultCollection = false, IsRequired = false)]
		public RuleDescriptorElementCollection RuleDescriptors
		{
			get
			{
				return (RuleDescriptorElementCollection)this["ruleDescriptors"];
			}
		}

		[ConfigurationProperty("starterWizardModelDescriptors", IsDefaultCollection = false, IsRequired = false)]
		public StarterWizardModelDescriptorElementCollection StarterWizardModelDescriptors
		{
			get
			{
				return (StarterWizardModelDescriptorElementCollection)this["starterWizardModelDescriptors"];
			}
		}

		/// <summary>
		/// Matches the name "blank" ignoring case and throws rather than returning null when no
		/// such starter model is configured.
		/// </summary>
		public StarterWizardModelDescriptorElement BlankModelDescriptor
		{
			get
			{
				foreach (StarterWizardModelDescriptorElement element in this.StarterWizardModelDescriptors)
				{
					if (String.Compare(element.Name, "blank", StringComparison.OrdinalIgnoreCase) == 0)
						return element;
				}

				throw new GalreToModelerException("Missing blank model");
			}
		}

		/// <summary>
		/// The category assigned to producers whose instantiation failed a license check;
		/// ProducerDescriptorElementComparer tests for it.
		/// </summary>
		const string UnlicensedProducers = "Unlicensed Producers";

		public ProducerDescriptorElement[] GetProducers(GalreTo.Model.Project project, out Exception exception)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			exception = null;

			List<ProducerDescriptorElement> producerInstances = new List<ProducerDescriptorElement>();

			foreach (ProducerDescriptorElement descriptor in this.ProducerDescriptors)
			{
				if (descriptor.Enabled)
				{
					bool licenseException = false;

					// The license handler flags are static, so they are saved here, changed so
					// that loading neither warns nor auto-activates, and restored in finally on
					// every exit, including continue and rethrow.
					bool na = Handler.NoAutoActivation;
					bool wl = Handler.WarnOnInvalidLicense;

					Handler.WarnOnInvalidLicense = false;
					Handler.NoAutoActivation = true;

					try
					{
						// must instantiate a producer to check for its license type. 
						descriptor.LoadInstance(project);
					}
					catch (TargetInvocationException ex)
					{
						// Failures raised inside the loaded type arrive wrapped by reflection.
						// When unwrapped they mark the producer unlicensed only for license
						// exceptions; anything else is rethrown and aborts the whole call.
						Exception e = GalreToRuntimeException.GetInterestingException(ex);

						if (e is GalreToLicenseException || e is LicenseException)
							licenseException = true;
						else
							throw;
					}
					catch (LicenseException)
					{
						licenseException = true;
					}
					catch (GalreToLicenseException)
					{
						licenseException = true;
					}
					catch (Exception ex)
					{
						// Any other failure drops this descriptor only: it is reported, only the
						// first such exception is returned through the out parameter, and the loop
						// moves on.
						ExceptionHandler.Current.Report(ex);

						if (exception == null)
							exception = ex;

						continue;
					}
					finally
					{
						Handler.WarnOnInvalidLicense = wl;
						Handler.NoAutoActivation = na;
					}

					// Unlicensed producers stay in the result, relabelled rather than removed.
					producerInstances.Add(descriptor);

					if (licenseException)
						descriptor.Category = UnlicensedProducers;
				}
			}

			producerInstances.Sort(new ProducerDescriptorElementComparer());
			return producerInstances.ToArray();
		}

		public RuleDescriptorElement[] GetRules(GalreTo.Model.Project project)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			List<RuleDescriptorElement> instances = new List<RuleDescriptorElement>();

			foreach (RuleDescriptorElement descriptor in this.RuleDescriptors)
			{
				if (descriptor.Enabled)
				{
					// Unlike GetProducers, no exception is caught here, so one failing rule stops
					// the whole list.
					descriptor.LoadInstance(project);
					instances.Add(descriptor);
				}
			}

			instances.Sort(new DescriptorElementComparer<RuleDescriptorElement>());

			return instances.ToArray();
		}

		/// <summary>
		/// Uses the cached Current section and a case-sensitive ordinal match on Name, returning
		/// the first match or null.
		/// </summary>
		public static ImporterDescriptorElement ResolveImporterDescriptorElement(string providerName)
		{
			if (providerName == null)
				throw new ArgumentNullException("providerName");

			foreach (ImporterDescriptorElement element in Current.ImporterDescriptors)
			{
				if (String.CompareOrdinal(element.Name, providerName) == 0)
					return element;
			}

			return null;
		}

		/// <summary>
		/// The name of the CodeFluent Modeler Section. This field is constant.
		/// </summary>
		public static readonly string SectionName = "codeFluent.Modeler";

		/// <summary>
		/// An unlicensed x sorts after a licensed y, and two unlicensed producers order by display
		/// name. Unresolved producers sort after resolved ones. All others order by category and
		/// then display name, and a null category on x puts x first.
		/// </summary>
		class ProducerDescriptorElementComparer : IComparer<ProducerDescriptorElement>
		{
			int IComparer<ProducerDescriptorElement>.Compare(ProducerDescriptorElement x, ProducerDescriptorElement y)
			{
				if (x == y)
					return 0;

				if (x.Category == UnlicensedProducers)
				{
					if (y.Category == UnlicensedProducers)
						return x.DisplayName.CompareTo(y.DisplayName);
					else
						return 1;
				}
				else if ((x.Producer is UnresolvedProducer))
				{
					if ((y.Producer is UnresolvedProducer))
					{
						if (x.DisplayName == null)
							return 1;
						return x.DisplayName.CompareTo(y.DisplayName);
					}
					return 1;
				}
				else if (y.Producer is UnresolvedProducer)
					return -1;

				if (x.Category == null)
					return -1;

				if (x.Category == y.Category)
				{
					if (x.DisplayName == null)
						return x.Category.CompareTo(y.Category);
					return x.DisplayName.CompareTo(y.DisplayName);
				}

				return x.Category.CompareTo(y.Category);
			}
		}

		/// <summary>
		/// Applies the same category-then-display-name ordering as
		/// ProducerDescriptorElementComparer, without the license and unresolved-producer rules.
		/// </summary>
		class DescriptorElementComparer<T> : IComparer<T> where T : IDescriptor
        {
			int IComparer<T>.Compare(T x, T y)
			{
				if (ReferenceEquals(x, y))
					return 0;

                if (x.Category == null)
					return -1;

                if (x.Category == y.Category)
                {
                    if (x.DisplayName == null)
                        return x.Category.CompareTo(y.Category);
                    return x.DisplayName.CompareTo(y.DisplayName);
                }

                return x.Category.CompareTo(y.Category);
            }
        }
	}
}
