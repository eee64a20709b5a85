/*
 * Merges imported project files into a project's XML model, and loads pasted or imported XML
 * fragments as entities, enumerations or notification producers. LoadImport resolves an import
 * element to a document, either from a project template named by its generator attribute or from a
 * package part named by its href. It loads that document as a child project and merges its root
 * attributes and child elements into this project's element. It then applies the import element's
 * nested xpath commands to the merged element, and SaveMergedModel writes the whole document when
 * an outdir is given. ImportFragment renames a pasted type or producer whose name is already
 * taken, then loads it through LoadTypeNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Packaging;
using GalreTo.Runtime;
using GalreTo.Model.Common.Packaging;

namespace GalreTo.Model
{
	#region Project

	/// <summary>
	/// Represents a project element and acts as a container for all the other project objects.
    /// This class is used to create a CodeFluent project.
	/// </summary>
    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode
    {
        private void LoadImport(XmlNode importNode, ProjectLoadOptions options, bool importChildren, bool allowGenerator)
        {
            // The outdir value is a format string: {0} is the part's file path, {1} the default
            // namespace and {2} the part's directory. For example, "{2}\merged.xml" for a part at
            // C:\m\p.xml becomes C:\m\merged.xml before it is made a full path.
            string outputPath = XmlUtilities.GetAttribute<string>(importNode, "outdir", null);

            if (outputPath != null)
                outputPath = Path.GetFullPath(string.Format(CultureInfo.CurrentCulture, outputPath, Part.FilePath, DefaultNamespace, Path.GetDirectoryName(Part.FilePath)));

            // This is read here but only used in the href branch, where it suppresses the
            // missing-model error.
            bool ignoreMissingModel = ProjectPart.IsNotModel(importNode as XmlElement);

            Project importedProject;

            string href = XmlUtilities.GetAttribute<string>(importNode, "href", null);
            // The generator branch runs only when allowGenerator is true and there is no href.
            // Otherwise a missing href is reported as an error.
            if (allowGenerator && href == null)
            {
                Type templateType;

                string generatorTypeName = XmlUtilities.GetAttribute<string>((XmlElement)importNode, "generator", null);
                // An element with neither href nor generator is skipped silently.
                if (generatorTypeName == null)
                    return;

                // This tests the project's LoadOptions property rather than the options argument.
                // When errors are ignored the lookup is asked not to throw, and a null type is
                // then reported below.
                if ((LoadOptions & ProjectLoadOptions.IgnoreErrors) == ProjectLoadOptions.IgnoreErrors)
                    templateType = AssemblyUtilities.GetType(generatorTypeName, false);
                else
                    templateType = AssemblyUtilities.GetType(generatorTypeName, true);

                if (templateType == null)
                {
                    Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("Unable to find project template type named '{0}'.", generatorTypeName)));
                    // Each Throw is followed by return or continue, so processing of this import
                    // or parameter stops even if Throw does not raise.
                    return;
                }

                // The "as" cast gives null for a type that does not implement IProjectTemplate,
                // and that case is reported below.
                IProjectTemplate template = Activator.CreateInstance(templateType) as IProjectTemplate;
                if (template == null)
                {
                    Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("The type named '{0}' is not a project template.", templateType.FullName)));
                    return;
                }

                // The template is given this project and the import element, under the keys
                // "Project" and "Element".
                Hashtable parameters = new Hashtable();
                parameters.Add("Project", this);
                parameters.Add("Element", importNode);

                XmlDocument document = template.Run(parameters);

                // The generated document has no file of its own, so the child project reuses this
                // project's Part.
                importedProject = new Project();
                importedProject.document = document;
                importedProject.Part = Part;

                // These values reach LoadDocument below, so a generated document is loaded with
                // importChildren false and no path.
                importChildren = false;
                href = null;
            }
            else if (href == null)
            {
                Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("Missing href attribute.")));
                return;
            }
            else
            {
				// The href is also a format string, with {0} as the default namespace. For
				// example, "{0}.Model.xml" with namespace Sample becomes "Sample.Model.xml".
				href = string.Format(CultureInfo.CurrentCulture, href, DefaultNamespace);

				// The unresolved form is kept because a part may be keyed by it rather than by the
				// full path.
				string originalHref = href;

                // A relative href is resolved against the importing part's directory. The
                // case-insensitive self-import check only runs for such hrefs.
                if (!Path.IsPathRooted(href))
                {
                    href = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Part.FilePath), href));

                    if (string.Compare(href, Part.FilePath, true, CultureInfo.CurrentCulture) == 0)
                    {
                        Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("The project '{0}' cannot import itself.", Part.FilePath)));
                        return;
                    }
                }

                if (!File.Exists(href))
				{
					// A missing file is skipped silently only with AutoDisableImports. Otherwise
					// the code goes on, and the part lookups below can still match it.
					if ( (options & ProjectLoadOptions.AutoDisableImports) == ProjectLoadOptions.AutoDisableImports)
					{
						return;
					}
				}

                importedProject = new Project();

                // The package's parts are first looked up by full path. A part found this way
                // records the import element as its Element.
                ProjectPart part = ((SortableBindingCollection<Part, string>)Part.Package.Parts)[href] as ProjectPart;
                if (part != null)
                    part.Element = importNode as XmlElement;

                importedProject.Part = part;
                
                if (importedProject.Part == null)
                {
                    // As a second try the parts are looked up by the href as written, before it
                    // was resolved.
                    importedProject.Part = (ProjectPart)((SortableBindingCollection<Part, string>)Part.Package.Parts)[originalHref];

                    if (importedProject.Part == null)
                    {
                        if (File.Exists(href))
                        {
                            // A file that exists but is not yet in the package becomes a new part,
                            // stored relative to the package file. It is added to Parts so that
                            // later lookups find it.
                            importedProject.Part = (ProjectPart)Part.Package.CreatePart(IOUtilities.PathMakeRelative(Part.Package.FilePath, href), null, href);
                            Part.Package.Parts.Add(importedProject.Part);
                        }
                        else
                        {
                            Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("Unable to find a project file named '{0}' that is part of the model package '{1}' and hosting the model '{2}'.", originalHref, Part.Package.FilePath, DefaultNamespace)));
                            return;
                        }
                    }
                }

                // The part is enabled unless the import sets enabled to false.
                importedProject.Part.IsEnabled = XmlUtilities.GetAttribute(importNode, "enabled", true);

                // Only a model part supplies a document. For any other part, document stays null
                // and the branch below decides.
                if (importedProject.Part.IsModel)
                    importedProject.document = importedProject.Part.ModelDocument;

                if (importedProject.document == null)
                {
                    // A null document is an error only if the part could be a model and the import
                    // is not marked as not-model. Any recorded ModelDocumentError is attached as
                    // the inner error. In every other case the import is dropped quietly.
                    if (importedProject.Part.CanBeModel && !ignoreMissingModel)
                    {
                        if (importedProject.Part.ModelDocumentError != null)
                        {
                            Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("Unable to find a project file named '{0}' that is part of the model package '{1}' and hosting the model '{2}'.", originalHref, Part.Package.FilePath, DefaultNamespace), importedProject.Part.ModelDocumentError));
                            return;
                        }

                        Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, importNode as IXmlLineInfo), MessageFormatter.Format("Unable to find a project file named '{0}' that is part of the model package '{1}' and hosting the model '{2}'.", originalHref, Part.Package.FilePath, DefaultNamespace)));
                    }

                    return;
                }
            }

            EventsController.Register(importedProject.document);

            // The child project loads with this project as its parent, and after the load it takes
            // this project's DefaultTypeNamespace.
            importedProject.LoadDocument(this, href, options, importChildren, true, importNode as XmlElement);

			importedProject.DefaultTypeNamespace = DefaultTypeNamespace;

            // voa, copyProjectAttributes and copyComments all default to true. voa is only passed
            // on to MergeAttributes.
            bool voa = XmlUtilities.GetAttribute(importNode, "voa", true);
            bool copyProjectAttributes = XmlUtilities.GetAttribute(importNode, "copyProjectAttributes", true);
            bool copyComments = XmlUtilities.GetAttribute(importNode, "copyComments", true);

            if (copyProjectAttributes)
                MergeAttributes(importedProject.Element, this.Element, NodeType.Project, voa);

            // Each child element is imported into this document and appended only if the check
            // accepts it. The comments element is skipped unless copyComments is true.
            foreach (XmlNode child in importedProject.Element.ChildNodes)
            {
                XmlElement e = child as XmlElement;

                if (e != null)
                {
                    if (copyComments || child.LocalName != "comments" || child.NamespaceURI != Constants.CodeFluentNamespaceUri)
                    {
                        // If this element has no owner document, no child is merged.
                        if (this.Element.OwnerDocument != null)
                        {
                            // ImportNode makes a deep copy owned by this document, because a node
                            // from the child project's document cannot be appended here directly.
                            XmlElement importedElement = (XmlElement)this.Element.OwnerDocument.ImportNode(e, true);

                            if (MergeAttributesOfNodesWithoutMatch(importedProject, this.Element, importedElement, false, NodeType.Project))
                            {
                                // Each appended element is tagged with the imported part, so it
                                // stays linked to the file it came from.
                                Node.SetPart(this, importedElement, importedProject.Part);
                                this.Element.AppendChild(importedElement);
                            }
                        }
                    }
                }
            }

            // Nested import elements are run as commands only after the merge, so their xpath can
            // reach imported content. Children that are not import elements in the CodeFluent
            // namespace are ignored.
            foreach (XmlNode parameterNode in importNode.ChildNodes)
            {
                XmlElement parameterElement = parameterNode as XmlElement;

                if (parameterElement != null)
                {
                    if (parameterElement.LocalName != "import" || parameterElement.NamespaceURI != Constants.CodeFluentNamespaceUri)
                        continue;

					string xpath = XmlUtilities.GetAttribute<string>(parameterElement, "xpath", null);
                    if (xpath == null)
                    {
                        Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, parameterElement as IXmlLineInfo), MessageFormatter.Format("Missing value for the 'xpath' attribute.")));
                        continue;
                    }
                             
                    // Without a command attribute, the command is ReplaceValue.
                    ImportParameterCommand command = XmlUtilities.GetAttribute(parameterElement, "command", ImportParameterCommand.ReplaceValue);

					string value = XmlUtilities.GetAttribute<string>(parameterElement, "value", null);

					// The xpath is evaluated against this project's merged element, using the
					// CodeFluent namespace manager for prefixes.
					XmlNodeList nodes = Element.SelectNodes(xpath, GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
					if (nodes != null)
					{
						switch(command)
						{
							case ImportParameterCommand.ReplaceValue:
								
								foreach(XmlNode node in nodes)
								{
                                    // Disabled nodes are left unchanged by every command.
                                    if (Node.IsEnabled(node))
                                        node.Value = value;
								}
						
								break;
							case ImportParameterCommand.SearchAndReplaceValue:

								// The name attribute holds a regular expression, matched without
								// regard to case. For example, name "Old" with value "New" turns
								// "OldCustomer" into "NewCustomer".
								string search = XmlUtilities.GetAttribute<string>(parameterElement, "name", null);
                                if (search == null)
                                {
                                    Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, parameterElement as IXmlLineInfo), MessageFormatter.Format("Missing value for the 'xpath' attribute.")));
                                    // Inside the switch, this continue moves on to the next
                                    // parameter element.
                                    continue;
                                }
                                else
                                {
                                    foreach(XmlNode node in nodes)
                                    {
                                        if (Node.IsEnabled(node))
                                            node.Value = Regex.Replace(node.Value, search, value, RegexOptions.IgnoreCase);
                                    }
						        }

								break;
							case ImportParameterCommand.DeleteNode:

								foreach(XmlNode node in nodes)
								{
                                    // Nodes without a parent are not removed.
                                    if (Node.IsEnabled(node) && node.ParentNode != null)
                                        node.ParentNode.RemoveChild(node);
                                }

								break;
						}
					}
                }
            }

			// The save runs last, so the written file includes the merged children and every
			// command's changes.
			SaveMergedModel(outputPath);
        }

        private void SaveMergedModel(string path)
        {
            // A null path means nothing is saved.
            if (path != null)
            {
                // Saving to the package file's own path, compared without regard to case, is
                // rejected.
                if (string.Compare(path, Part.Package.FilePath, true, CultureInfo.CurrentCulture) == 0)
                {
                    Throw(this, new CodeFluentException(this, MessageFormatter.Format("The project '{0}' cannot import itself.", Part.Package.FilePath)));
                    return;
                }

                try
                {
					// The target directory is created first. Any failure, in either step, is
					// rethrown as a CodeFluentIOException that names the path.
					IOUtilities.PathCreateDirectory(path);
                    document.Save(path);
                }
                catch (Exception e)
                {
                    throw new CodeFluentIOException(MessageFormatter.Format("An error occured while saving the file '{0}'.", path), e);
                }
            }
        }

		/// <summary>
		/// Imports an XML fragment.
		/// </summary>
		/// <param name="element">The XML element to import.</param>
		/// <param name="options">The import fragment options.</param>
		/// <returns>true if the fragment is imported; otherwise, false.</returns>
		public override bool ImportFragment(XmlElement element, ImportFragmentOptions options)
		{
			if (element == null)
				throw new ArgumentNullException("element");

            // The base import runs first for every element, including node types that return false
            // below.
            base.ImportFragment(element, options);

			// An element whose type cannot be told is treated as an entity.
			NodeType nodeType = GetNodeType(element, NodeType.Entity);

			bool isPaste = (options & ImportFragmentOptions.Paste) == ImportFragmentOptions.Paste;

            // One list serves all branches, and at most one branch fills it, so it only ever holds
            // names of one kind.
            List<string> names = new List<string>();

			switch(nodeType)
			{
				case NodeType.Entity:

					if (isPaste)
					{
						string clrTypeName = Entity.GetClrTypeName(this, Package.RootModelPart, element);
						// A pasted entity is renamed only when its CLR type name is already taken.
						// The new name is built from the short name and made unique among all type
						// names, ignoring case.
						if (Entities[clrTypeName] != null)
						{
							clrTypeName = AssemblyUtilities.GetName(clrTypeName);

							string name = GetFormattedCopyName(Project, clrTypeName);

							foreach (BaseType t in Types)
								names.Add(t.Name);

							name = ConvertUtilities.GetUniqueName(names, name, StringComparison.OrdinalIgnoreCase);

							// An element outside the CodeFluent namespace carries the name as its
							// element name, so the element is replaced. Otherwise the name
							// attribute is set.
							if (element.NamespaceURI != Constants.CodeFluentNamespaceUri)
								element = Node.ResetElementName(element, name);
							else
								XmlUtilities.SetAttribute(element, "name", name);
						}
					}

					Entity entity = (Entity)LoadTypeNode(element, null);
					if (entity != null)
					{
						// The loaded entity is attached to Entities and given the default part.
						// True is returned even when loading gave null.
						Entities.AttachToCollection(entity);
                        Entities.SetDefaultPart(entity);
					}

					return true;
				case NodeType.Enumeration:

					if (isPaste)
					{
						string clrTypeName = Enumeration.GetClrTypeName(this, Package.RootModelPart, element);
						// Enumerations go through the same rename-then-load steps as entities,
						// checked against Enumerations.
						if (Enumerations[clrTypeName] != null)
						{
							clrTypeName = AssemblyUtilities.GetName(clrTypeName);

							string name = GetFormattedCopyName(Project, clrTypeName);

							foreach (BaseType t in Types)
								names.Add(t.Name);

							name = ConvertUtilities.GetUniqueName(names, name, StringComparison.OrdinalIgnoreCase);

							if (element.NamespaceURI != Constants.CodeFluentNamespaceUri)
								element = Node.ResetElementName(element, name);
							else
								XmlUtilities.SetAttribute(element, "name", name);
						}
					}

					Enumeration enumeration = (Enumeration)LoadTypeNode(element, null);
					if (enumeration != null)
					{
						Enumerations.AttachToCollection(enumeration);
                        Enumerations.SetDefaultPart(enumeration);
					}

					return true;

				case NodeType.Notification:

					if (isPaste)
					{
                        // Producers are matched by their name attribute. If Nullify yields null
                        // there is no renaming.
                        string producerName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, "name", null), true);

                        if (producerName != null)
                        {
                            if (Producers[producerName] != null)
                            {
                                string name = GetFormattedCopyName(Project, producerName);

                                // Only producers with non-empty names are counted when making the
                                // new name unique.
                                foreach (Producer t in Producers)
                                    if (!string.IsNullOrEmpty(t.Name))
                                        names.Add(t.Name);

                                name = ConvertUtilities.GetUniqueName(names, name, StringComparison.OrdinalIgnoreCase);

                                XmlUtilities.SetAttribute(element, "name", name);
                            }
                        }
					}

					// The loaded producer is not attached here. The result is discarded and true
					// is returned.
					LoadTypeNode(element, null);

					return true;
			}

			// Any other node type is not handled and returns false.
			return false;
		}
    }

	#endregion
}
