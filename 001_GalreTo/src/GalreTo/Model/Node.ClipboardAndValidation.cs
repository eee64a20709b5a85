/*
 * Part of the abstract model node class that finds ancestors, copies and pastes nodes through the
 * Windows clipboard as XML, exposes validation entry points and reports source positions. Paste
 * wraps the clipboard text in a root element and sorts each child element by node type. For each
 * kind it climbs ModelParent with GetParentNode to find the ancestor that may own it, imports the
 * element into the node's own XmlDocument and passes it to ImportFragment. Copy serializes nodes
 * through Write into a DataObject whose formats depend on ClipboardOptions. The Validate overloads
 * all end in the virtual list-based Validate, and line number, position and node info climb the
 * ModelParent chain until an element carrying IXmlLineInfo is found.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using GalreTo.Model.Common.Naming;
using System.IO;

using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using System.Collections;

namespace GalreTo.Model
{
	/// <summary>
	/// Represents a node in the CodeFluent document object model.
	/// </summary>
	public abstract partial class Node : INodeInfo, IClassNameObject, ITraceable, IEquivalent<Node>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, ICompatible, IProjectNode, IXmlElementOwner, IFormattable, IXmlLineInfo
	{
        /// <summary>
        /// Builds a new element with the same prefix and namespace but a different local name, then
        /// deep-clones the old element's children into it. XmlElement.ChildNodes excludes
        /// attributes, so only child content is copied. The new element is created by the owner
        /// document but not inserted anywhere, so the caller has to place it.
        /// </summary>
        internal static XmlElement ResetElementName(XmlElement element, string name)
        {
            XmlElement newNode = element.OwnerDocument.CreateElement(element.Prefix, name, element.NamespaceURI);
            foreach (XmlNode child in element.ChildNodes)
            {
                newNode.AppendChild(child.CloneNode(true));
            }

            return newNode;
        } 
  
		/// <summary>
		/// Gets the parent node from a given node (child, system and so forth).
		/// </summary>
		/// <typeparam name="T">Node type, such as the <see cref="CodeFluent.Model.Entity"/> or <see cref="CodeFluent.Model.Property"/> type.</typeparam>
		/// <param name="node">The node.</param>
		/// <returns>The node parent.</returns>
		public static T GetParentNode<T>(Node node) where T : Node
        {
            // The walk stops at a Project, even when T is Project itself.
            // GetParentNode<Project>(someProject) therefore returns null, and a node whose chain
            // reaches the Project without a T match also yields null.
            if ((node == null) || (node is Project))
            {
                return null;
            }

            // The `as` test matches T and any subclass, so the node itself is returned when it
            // already is a T.
            T pe = node as T;
            if (pe != null)
            {
                return pe;
            }

			// Recurses up the model tree one parent at a time; a node with no ModelParent ends the
			// search with null.
			if (node.ModelParent != null) 
			{
				return GetParentNode<T>(node.ModelParent);	
			}

            return null;
        }

		/// <summary>
		/// Returns the nearest node, this one included, whose runtime type is assignable to any of
		/// the listed types, checked in the order given at each level.
		/// </summary>
		private Node GetParentNode(params Type[] types)
		{
			bool alsoTestProject = false;

			foreach (Type type in types)
			{
				// The flag is overwritten on every pass, so after the loop it holds whether the
				// last listed type is Project. In the Rule lookup, Project is listed last, so a
				// node directly under the Project resolves to the Project.
				alsoTestProject = type == typeof(Project);

				// IsAssignableFrom accepts derived node types too, so listing Property also
				// matches any subclass of Property.
				if (type.IsAssignableFrom(this.GetType()))
				{
					return this;
				}
			}

			if (alsoTestProject && this.ModelParent is Project)
			{
				return this.ModelParent;
			}

			// Each ancestor repeats the whole list test, so the first matching ancestor wins, not
			// the first matching type.
			return this.ModelParent != null ? this.ModelParent.GetParentNode(types) : null;
		}

		/// <summary>
		/// Unlike the public static version, this lookup is stopped by the Project boundary. When
		/// the parent is the Project, it yields the Project only if T is Project (or a Project
		/// type); otherwise it returns null without looking further.
		/// </summary>
		private T GetParentNode<T>() where T : Node
		{
			if (typeof(T).IsAssignableFrom(this.GetType()))
			{
				// The double cast through object is needed because C# cannot cast directly from
				// Node to an unconstrained-at-compile-time T here.
				return (T)(object)this;
			}

			if (this.ModelParent is Project)
			{
				if (typeof(Project).IsAssignableFrom(typeof(T)))
				{
					return (T)(object)this.ModelParent;
				}

				return null;
			}

			return this.ModelParent != null ? this.ModelParent.GetParentNode<T>() : null;
		}

		/// <summary>
		/// Pastes from the clipboard.
		/// </summary>
		/// <returns><c>true</c> if the element has been pasted; otherwise, <c>false</c>.</returns>
		public virtual bool PasteFromClipboard()
		{
			// Pasted elements are routed to ancestors up to the project, so a node detached from
			// any project cannot accept a paste.
			if (this.Project == null)
			{
				return false;
			}

            // Formats are tried in priority order: the native format first, then the XML format,
            // and plain clipboard text only when neither yields a non-empty string. Windows Forms
            // clipboard calls require an STA thread.
            string data = null;
            if (ClipboardUtilities.HasClipboardFormat(ClipboardUtilities.CodeFluentClipboardFormat.Name))
            {
                data = Clipboard.GetData(ClipboardUtilities.CodeFluentClipboardFormat.Name) as string;
            }
            else if (ClipboardUtilities.HasClipboardFormat(ClipboardUtilities.CodeFluentXmlClipboardFormat.Name))
            {
                data = Clipboard.GetData(ClipboardUtilities.CodeFluentXmlClipboardFormat.Name) as string;
            }

			if (string.IsNullOrEmpty(data))
			{
                data = Clipboard.GetText();
			}

            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

			XmlDocument source;

			try
			{
				// The clipboard text is wrapped in a synthetic root that declares the three
				// namespace prefixes. Fragments that use those prefixes without declaring them
				// then parse, and several sibling top-level elements form one valid document.
				source = new XmlLineInfoDocument();
                source.LoadXml("<cfg:en xmlns:cfg='http://www.sytara.com/codefluent/2005/1' xmlns:cfr='http://www.sytara.com/codefluent/renderers/2007/1' xmlns:cfs='http://www.sytara.com/codefluent/surfaces/2007/1'>" + data + "</cfg:en>");
			}
			catch
			{
				// Any parse failure, such as plain text that is not XML, is treated as nothing to
				// paste rather than an error.
				return false;
			}

			if (source.DocumentElement.ChildNodes.Count == 0)
			{
				return false;
			}

			XmlElement sourceElement = source.DocumentElement;
            // When the clipboard holds a whole project element, its children are pasted instead of
            // the project element itself.
            XmlElement project = sourceElement.SelectSingleNode("cfg:project", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager) as XmlElement;

			if (project != null)
			{
				sourceElement = project;
			}

			bool imported = false;

			// Non-element children such as whitespace, text or comments are skipped, so each
			// element is routed independently and one failure does not stop the rest.
			foreach (XmlNode sourceElementItem in sourceElement.ChildNodes)
			{
				XmlElement sourceElementChildElement = sourceElementItem as XmlElement;

				if (sourceElementChildElement == null)
				{
					continue;
				}

                // Node types not listed in the switch keep the current node as their target
                // parent.
                Node parent = this;

                NodeType nt = GetNodeType(sourceElementChildElement, NodeType.Undefined);

                switch (nt)
                {
                    case NodeType.Project:
                    case NodeType.Store:
                    case NodeType.Schema:
                    case NodeType.Entity:
                    case NodeType.Set:
                    case NodeType.Enumeration:
                    case NodeType.UserType:
                    case NodeType.Category:
                    case NodeType.Hint:
                    case NodeType.Producer:
                    case NodeType.Import:
                    case NodeType.Application:
                    case NodeType.Surface:
                    case NodeType.Pattern:
                    case NodeType.Reference:
                        // The method has already returned when Project is null, so this condition
                        // always holds here and top-level kinds always go to the project root.
                        if (!(this is Project) || this.Project != null)
                        {
                            parent = this.Project;
                        }
                        break;

                    case NodeType.Column:
                        // Each private GetParentNode<T> lookup yields null when no suitable
                        // ancestor exists below the project. The element is then silently skipped
                        // by the null check that follows.
                        parent = this.GetParentNode<Tab>();
                        break;
                    
                    case NodeType.Configuration:
                        parent = this.GetParentNode<Producer>();
                        break;
              
                    case NodeType.Culture:
                    case NodeType.Stylesheet:
                        parent = this.GetParentNode<GalreTo.Model.UI.Application>();
                        break;

                    case NodeType.Property:
                    case NodeType.View:
                    case NodeType.Interface:
                    case NodeType.Instance:
                    case NodeType.Method:
                    case NodeType.SetSnippet:
                    case NodeType.Form:
                    case NodeType.DerivedProperty:
                        parent = this.GetParentNode<Entity>();
                        break;

                    case NodeType.Descriptor:
                    case NodeType.RendererDescriptor:
                        parent = this.GetParentNode<GalreTo.Model.Design.Pattern>();
                        break;

                    case NodeType.EnumerationValue:
                        parent = this.GetParentNode<Enumeration>();
                        break;

                    case NodeType.Field:
                        parent = this.GetParentNode<GalreTo.Model.UI.Column>();
                        break;

                    case NodeType.InstanceValue:
                        parent = this.GetParentNode<Instance>();
                        break;

                    case NodeType.Setting:
                    case NodeType.Parameter:
                    case NodeType.Body:
                    case NodeType.Snippet:
                        parent = this.GetParentNode<GalreTo.Model.Code.Method>();
                        break;

                    case NodeType.Renderer:
                        // A renderer may attach to any of several owner kinds, and the nearest
                        // ancestor of any listed type is used.
                        parent = this.GetParentNode(typeof(Property), typeof(Entity), typeof(Enumeration), typeof(GalreTo.Model.Code.MethodParameter), typeof(GalreTo.Model.UI.Field), typeof(UserType), typeof(ViewProperty));
                        break;

                    case NodeType.Rule:
                        // Project is listed last on purpose, so a rule pasted on a node directly
                        // under the project falls back to the project itself.
                        parent = this.GetParentNode(typeof(Property), typeof(Entity), typeof(GalreTo.Model.Code.Method), typeof(UserType), typeof(Project));
                        break;

                    case NodeType.RuleParameter:
                        parent = this.GetParentNode<Rule>();
                        break;

                    case NodeType.SetRenderer:
                        parent = this.GetParentNode<Set>();
                        break;

                    case NodeType.SurfaceSelector:
                        parent = this.GetParentNode<GalreTo.Model.Design.Surface>();
                        break;

                    case NodeType.Tab:
                        parent = this.GetParentNode<GalreTo.Model.UI.Form>();
                        break;

                    case NodeType.ViewProperty:
                        parent = this.GetParentNode<View>();
                        break;

                    case NodeType.Message:
                    case NodeType.Attribute:
                        // Messages and attributes attach to whatever node the paste was invoked
                        // on.
                        parent = this;
                        break;
                }

				// The source element belongs to the temporary clipboard document, so it must be
				// imported into this node's own document before ImportFragment can attach it.
				if (parent != null) 
				{
					// ReSharper disable AssignNullToNotNullAttribute
					XmlElement targetElement = (XmlElement)this.Element.OwnerDocument.ImportNode(sourceElementChildElement, true);
					// ReSharper restore AssignNullToNotNullAttribute

					if (parent.ImportFragment(targetElement, ImportFragmentOptions.Paste))
					{
						// The result is true when at least one fragment was accepted; the others
						// may have been rejected without affecting it.
						imported = true;
					}
				}
			}

			return imported;
		}

        /// <summary>
        /// Copies to clipboard.
        /// </summary>
        /// <param name="obj">The node(s) to copy in the clipboard.</param>
        public static void CopyToClipboard(object obj)
        {
            // Uses ClipboardOptions.Default with save options that keep the original format and
            // dirty state, omit shapes and add imports.
            CopyToClipboard(obj, ClipboardOptions.Default, ProjectSaveOptions.OriginalFormat | ProjectSaveOptions.KeepDirty | ProjectSaveOptions.DontSaveShapes | ProjectSaveOptions.AddImportsFromFile | ProjectSaveOptions.AddImportsFromModelDocument);
        }

        /// <summary>
        /// Copies to clipboard.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="options">The options.</param>
        /// <param name="saveOptions">The save options.</param>
        public static void CopyToClipboard(object obj, ClipboardOptions options, ProjectSaveOptions saveOptions)
        {
            // A null object leaves the clipboard untouched.
            if (obj == null)
            {
                return;
            }

            // The DataObject is created lazily by whichever format is produced first. When no
            // format is produced, the clipboard is not replaced.
            DataObject dataObject = null;
            string text;

            if ((options & ClipboardOptions.TextFormat) == ClipboardOptions.TextFormat)
            {
                // Plain text comes from the static ToString helper; a null result adds no text
                // format.
                text = ToString(obj);
                if (text != null)
                {
                    dataObject = new DataObject();
                    dataObject.SetText(text);
                }
            }

            Node node = obj as Node;
            if (node != null)
            {
                // The XML format is indented and honours the caller's saveOptions.
                if ((options & ClipboardOptions.XmlFormat) == ClipboardOptions.XmlFormat)
                {
                    string w;

                    using (StringWriter sw = new StringWriter())
                    {
                        using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                        {
                            textWriter.Formatting = System.Xml.Formatting.Indented;
                            node.Write(textWriter, saveOptions);
                        }
                        w = sw.ToString();
                    }

                    if ((options & ClipboardOptions.XmlFormat) == ClipboardOptions.XmlFormat)
                    {
                        if (dataObject == null)
                        {
                            dataObject = new DataObject();
                        }

                        dataObject.SetData(ClipboardUtilities.CodeFluentXmlClipboardFormat.Name, w);

                        // With XmlAsText set, the XML replaces any plain text set above, because
                        // SetText overwrites the text format.
                        if ((options & ClipboardOptions.XmlAsText) == ClipboardOptions.XmlAsText)
                        {
                            dataObject.SetText(w);
                        }
                    }
                }

                if ((options & ClipboardOptions.CodeFluentFormat) == ClipboardOptions.CodeFluentFormat)
                {
                    string w;

                    using (StringWriter sw = new StringWriter())
                    {
                        using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                        {
                            // The native format is always written unindented with OriginalFormat
                            // only, regardless of the saveOptions passed in, so paste can rely on
                            // a fixed shape.
                            node.Write(textWriter, ProjectSaveOptions.OriginalFormat);
                        }
                        w = sw.ToString();
                    }

                    if (dataObject == null)
                    {
                        dataObject = new DataObject();
                    }

                    dataObject.SetData(ClipboardUtilities.CodeFluentClipboardFormat.Name, w);
                }
            }
            else if (IsEnumerableOf(obj, typeof(Node)))
            {
                System.Text.StringBuilder textBuilder = new StringBuilder();

                using (StringWriter sw = new StringWriter())
                {
                    using (StringWriter sw2 = new StringWriter())
                    {
                        using (XmlTextWriter textWriter2 = new XmlTextWriter(sw2))
                        {
                            using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                            {
                                textWriter.Formatting = System.Xml.Formatting.Indented;

                                // Each node is written twice: once to the indented XML writer with
                                // saveOptions and once to the native writer with OriginalFormat.
                                // Its display text is also collected.
                                foreach (Node n in (IEnumerable)obj)
                                {
                                    n.Write(textWriter, saveOptions);
                                    n.Write(textWriter2, ProjectSaveOptions.OriginalFormat);

                                    // Display texts are separated by newlines; for three nodes the
                                    // result is "a", newline, "b", newline, "c".
                                    if (textBuilder.Length > 0)
                                    {
                                        textBuilder.Append(System.Environment.NewLine);
                                    }

                                    textBuilder.Append(ToString(n));
                                }
                            }
                        }

                        if ((options & ClipboardOptions.CodeFluentFormat) == ClipboardOptions.CodeFluentFormat)
                        {
                            if (dataObject == null)
                            {
                                dataObject = new DataObject();
                            }

                            dataObject.SetData(ClipboardUtilities.CodeFluentClipboardFormat.Name, sw2.ToString());
                        }
                    }

                    // Text is set before the XML format here as well, so XmlAsText again takes
                    // priority over the joined display text.
                    if ((options & ClipboardOptions.TextFormat) == ClipboardOptions.TextFormat)
                    {
                        if (dataObject == null)
                        {
                            dataObject = new DataObject();
                        }

                        dataObject.SetText(textBuilder.ToString());
                    }

                    if ((options & ClipboardOptions.XmlFormat) == ClipboardOptions.XmlFormat)
                    {
                        if (dataObject == null)
                        {
                            dataObject = new DataObject();
                        }

                        dataObject.SetData(ClipboardUtilities.CodeFluentXmlClipboardFormat.Name, sw.ToString());

                        if ((options & ClipboardOptions.XmlAsText) == ClipboardOptions.XmlAsText)
                        {
                            dataObject.SetText(sw.ToString());
                        }
                    }
                }
            }

            if (dataObject != null)
            {
                // Passing true asks the clipboard to keep the data after the application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
        }

		#region  Validation ...

        /// <summary>
        /// Gets a value indicating whether the current node is valid.
        /// </summary>
		[Category("Document Object Model")]
		public bool IsValid
		{
			get
			{
                // Valid means the combined message is null or empty, so a node that reports no
                // errors is valid.
                return string.IsNullOrEmpty(Validate((System.Globalization.CultureInfo)null));
			}
		}

        /// <summary>
        /// Checks if the current object is valid according to its settings.
        /// </summary>
        /// <exception cref="GalreToValidationException">Validation exception</exception>
        public void Validate()
        {
            // Throws a single exception carrying every error message joined together.
            string result = Validate((System.Globalization.CultureInfo)null);
            if (result != null)
                throw new GalreToValidationException(result);
        }

        /// <summary>
        /// Validates the current instance and returns the validation message.
        /// </summary>
        /// <param name="culture">Culture to use if the data validation message is based on CodeFluent&#39;s database.</param>
        /// <returns>The validation message.</returns>
        public string Validate(System.Globalization.CultureInfo culture)
        {
            return Validate(culture, null);
        }

        /// <summary>
        /// Validates the current instance and returns the validation message.
        /// </summary>
        /// <param name="culture">Culture to use if the data validation message is based on CodeFluent&#39;s database.</param>
        /// <param name="memberName">Name of the member to validate.</param>
        /// <returns>The validation message.</returns>
        public string Validate(System.Globalization.CultureInfo culture, string memberName)
        {
            // Collects errors for one member, or for all when memberName is null. It returns null
            // when there are none, otherwise the messages joined by line breaks. For two errors
            // "A" and "B" the result is "A", a newline, then "B".
            var errors = new System.Collections.Generic.List<GalreToValidationException>();
            Validate(culture, memberName, errors);
            if (errors.Count == 0)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (GalreToValidationException e in errors)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Validates the current instance.
        /// </summary>
        /// <param name="culture">Culture to use if the data validation message is based on CodeFluent&#39;s database.</param>
        /// <param name="memberName">Name of the member to validate.</param>
        /// <param name="results">The validation results.</param>
        /// <exception cref="ArgumentNullException"><paramref name="results"/> is <c>null</c>.</exception>
		public virtual void Validate(System.Globalization.CultureInfo culture, string memberName, IList<GalreToValidationException> results)
		{
			// The base implementation adds no errors. Derived nodes override it to append their
			// errors to results, and this null check makes the list a precondition for them.
			if (results == null)
			{
				throw new ArgumentNullException("results");
			}
        }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current object.
        /// </summary>
        /// <param name="format">A specified format.</param>
        /// <param name="formatProvider">The culture used to format this node.</param>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current object.
        /// </returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			// Object.ToString is used for a null or empty format, which yields the type name.
			if (string.IsNullOrEmpty(format))
			{
				return base.ToString(); // base (not virtual) !
			}

			// A format shaped as "#foreach:" + xpath + "#foreach" selects a value from this node's
			// XML element.
			if (format.StartsWith("#foreach:") && format.EndsWith("#foreach") && this.Element != null)
			{
				// Strips the 9-character "#foreach:" prefix and the 8-character "#foreach" suffix;
				// "#foreach:@name#foreach" gives the XPath "@name".
				string xpath = format.Substring(9, format.Length - 9 - 8);

				try
				{
					XmlNode node = this.Element.SelectSingleNode(xpath);

					if (node == null)
					{
						return string.Empty;
					}

					// Node.Value holds content for attributes and text nodes but is null for
					// elements, so an XPath that selects an element returns null.
					return node.Value;
				}
				catch
				{
					// An invalid XPath makes the format text come back unchanged instead of
					// throwing.
					return "#foreach:" + xpath + "#foreach";
				}
			}

			// Any other format is handed to the general formatting helper with this node as the
			// source.
			return ConvertUtilities.Format(this, format, formatProvider);
		}
		#endregion

        string IClassNameObject.ClassName
        {
            get
            {
                // Nodes with an Undefined type report the literal name "Undefined"; every other
                // node reports its NodeType enum name.
                if (this.NodeType == NodeType.Undefined)
                {
                    return "Undefined";
                }

                return this.NodeType.ToString();
            }
        }

		XmlElement[] IXmlElementOwner.Elements
		{
			// Always a one-element array; when Element is null the array holds a null entry, which
			// GetNodeInfo's `as` test skips.
			get { return new XmlElement[] { Element }; }
		}

        Node IChildNode.Parent
        {
            get { return ModelParent; }
        }

        /// <summary>
        /// Produces a copy that keeps the file path and id from nodeInfo but takes its position
        /// from lineInfo. Without usable line info, or when nodeInfo is null, the original nodeInfo
        /// is returned as-is.
        /// </summary>
        internal static INodeInfo CreateNodeInfo(INodeInfo nodeInfo, IXmlLineInfo lineInfo)
        {
            if (lineInfo == null || !lineInfo.HasLineInfo() || nodeInfo == null)
            {
                return nodeInfo;
            }

            NodeInfo info = new NodeInfo(true);
            info.FilePath = nodeInfo.FilePath;
            info.Id = nodeInfo.Id;
            info.LineNumber = lineInfo.LineNumber;
            info.LinePosition = lineInfo.LinePosition;
            return info;
        }

        /// <summary>
        /// Gets the node information (file path and line information) of a given object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The node information or <c>null</c> if no line information is available.</returns>
        public static INodeInfo GetNodeInfo(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            IXmlElementOwner owner = obj as IXmlElementOwner;
            if (owner != null)
            {
                XmlElement[] elements = owner.Elements;
                if (elements == null)
                {
                    return null;
                }

                foreach (XmlElement element in elements)
                {
                    IXmlLineInfo lineInfo = element as IXmlLineInfo;
                    if (lineInfo != null && lineInfo.HasLineInfo())
                    {
                        NodeInfo info = new NodeInfo(true);
                        info.LineNumber = lineInfo.LineNumber;
                        info.LinePosition = lineInfo.LinePosition;
                        info.FilePath = XmlLineInfoDocument.GetFilePath(element);
                        return info;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The finally block clears the guard even when PermanentModelId throws, so later calls are
        /// not stuck returning Guid.Empty.
        /// </summary>
        Guid INodeInfo.Id
        {
            get
            {
                // _computingPermanentModelId guards against re-entering this getter while PermanentModelId is being
                // computed. A nested call returns Guid.Empty instead of recursing.
                if (_computingPermanentModelId)
                {
                    return Guid.Empty;
                }

                _computingPermanentModelId = true;
                try
                {
                    return this.PermanentModelId;
                }
                finally
                {
                    _computingPermanentModelId = false;
                }
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                // A node not attached to a part has no file path.
                if (this.Part == null)
                {
                    return null;
                }

                return this.Part.AbsoluteFilePath;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the node or one of its parents has line information.
        /// </summary>
        /// <returns><c>true</c> if line information is available; otherwise, <c>false</c>.</returns>
        public bool HasLineInfo()
        {
            IXmlLineInfo lineInfo = this.Element as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                return true;
            }

            if (this.ModelParent == null || ReferenceEquals(this.ModelParent, this))
            {
                return false;
            }

            return this.ModelParent.HasLineInfo();
        }

        /// <summary>
        /// Gets the line number.
        /// </summary>
        [Category("Document Object Model")]
        public int LineNumber
        {
            // Falls back to the nearest ancestor's position and returns 0 when no element up the
            // chain has line info; LinePosition follows the same rule.
            get
            {
                IXmlLineInfo lineInfo = this.Element as IXmlLineInfo;
                if (lineInfo != null && lineInfo.HasLineInfo())
                {
                    return lineInfo.LineNumber;
                }

                if (this.ModelParent == null || ReferenceEquals(this.ModelParent, this))
                {
                    return 0;
                }

                return this.ModelParent.LineNumber;
            }
        }

        /// <summary>
        /// Gets the line position.
        /// </summary>
        [Category("Document Object Model")]
        public int LinePosition
        {
            get
            {
                IXmlLineInfo lineInfo = this.Element as IXmlLineInfo;
                if (lineInfo != null && lineInfo.HasLineInfo())
                {
                    return lineInfo.LinePosition;
                }

                if (this.ModelParent == null || ReferenceEquals(this.ModelParent, this))
                {
                    return 0;
                }

                return this.ModelParent.LinePosition;
            }
        }

        /// <summary>
        /// Text longer than maxLength keeps its first maxLength - 3 characters, followed by a
        /// suffix string from the license handler. A 30-character text with maxLength 20 keeps 17
        /// characters plus that suffix. Null or short text is returned unchanged.
        /// </summary>
        internal static string Truncate(string text, int maxLength)
        {
            if (text != null && text.Length > maxLength)
            {
                return text.Substring(0, maxLength - 3) + SytaRa.License.Handler.GetValue<string>(1873, Assembly.GetExecutingAssembly());
            }

            return text;
        }

        /// <summary>
        /// Gets a short display text for a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The display text.</returns>
        public static string GetNodeText(Node node)
        {
            // Uses 20 as the default length limit for texts and values.
            return GetNodeText(node, 20);
        }

        /// <summary>
        /// Gets a short display text for a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="maxLength">The maximum length of the texts and values included.</param>
        /// <returns>The display text.</returns>
        public static string GetNodeText(Node node, int maxLength)
        {
            // Raises maxLength to a lower bound obtained from the license handler, so callers
            // cannot request a smaller limit than that.
            if (maxLength < SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()))
            {
                maxLength = SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly());
            }

            // The type checks run in a fixed order, and the specific node types are tested before
            // the general INamedObject fallback. An Instance, for example, is itself used as an
            // INamedObject, so moving that fallback earlier would bypass its truncation.
            GalreTo.Model.Code.Body body = node as GalreTo.Model.Code.Body;
            if (body != null)
            {
                // Falls back to RawText when Text is empty. The language is prepended only when it
                // is specified.
                string text = body.Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = body.RawText;
                }

                text = Truncate(text, maxLength);
                if (GalreTo.Model.Code.Body.IsUnspecifiedLanguage(body.Language))
                {
                    return text;
                }

                return SytaRa.License.Handler.GetValue<string>(3104, Assembly.GetExecutingAssembly()) + body.Language + SytaRa.License.Handler.GetValue<string>(1146, Assembly.GetExecutingAssembly()) + text;
            }

            Message message = node as Message;
            if (message != null)
            {
                string text;
                // Global and non-global messages use different separators, and both truncate Value
                // to maxLength - 5 characters before the trailing suffix.
                if (message.IsGlobal)
                {
                    text = message.Culture.Name
                        + SytaRa.License.Handler.GetValue<string>(2639, Assembly.GetExecutingAssembly())
                        + message.Name
                        + SytaRa.License.Handler.GetValue<string>(3161, Assembly.GetExecutingAssembly())
                        + Truncate(message.Value, maxLength - 5)
                        + SytaRa.License.Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly());
                }
                else
                {
                    text = message.Culture.Name + SytaRa.License.Handler.GetValue<string>(2746, Assembly.GetExecutingAssembly()) + Truncate(message.Value, maxLength - 5) + SytaRa.License.Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly());
                }

                // The class is appended only when present and different from one value given by
                // the license handler.
                if (!string.IsNullOrEmpty(message.Class) && message.Class != SytaRa.License.Handler.GetValue<string>(2023, Assembly.GetExecutingAssembly()))
                {
                    text = text + SytaRa.License.Handler.GetValue<string>(2189, Assembly.GetExecutingAssembly()) + message.Class + SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                }

                return text;
            }

            Rule rule = node as Rule;
            if (rule != null)
            {
                return rule.GetDisplayText();
            }

            GalreTo.Model.Code.MethodParameter parameter = node as GalreTo.Model.Code.MethodParameter;
            if (parameter != null)
            {
                // Reads an attribute straight from the parameter's XML element; when it is missing
                // or empty, only the parameter name is shown.
                string value = XmlUtilities.GetAttribute<string>(parameter.Element, SytaRa.License.Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), null);
                if (string.IsNullOrEmpty(value))
                {
                    return parameter.Name;
                }

                return parameter.Name + SytaRa.License.Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()) + value + SytaRa.License.Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
            }

            EnumerationValue enumerationValue = node as EnumerationValue;
            if (enumerationValue != null)
            {
                return enumerationValue.Name + SytaRa.License.Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()) + enumerationValue.TypedValue + SytaRa.License.Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
            }

            Instance instance = node as Instance;
            if (instance != null)
            {
                // A null name, whether missing or passed through Truncate, becomes an empty string
                // so the display text is never null.
                string name = Truncate(((INamedObject)instance).Name, maxLength);
                if (name == null)
                {
                    return string.Empty;
                }

                return name;
            }

            InstanceValue instanceValue = node as InstanceValue;
            if (instanceValue != null)
            {
                // The value text is truncated to maxLength - 3 characters before Truncate's own
                // shortening, leaving room for the surrounding strings.
                return instanceValue.Name + SytaRa.License.Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()) + Truncate(instanceValue.TypedValueText, maxLength - 3) + SytaRa.License.Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
            }

            Attribute attribute = node as Attribute;
            if (attribute != null)
            {
                // Only CLR custom attributes get their type name shortened. A name that ends with
                // the handler-supplied suffix and is longer than suffixLength loses its last
                // suffixLength characters, while other attributes show their raw Name.
                if (attribute.IsClrCustomAttribute)
                {
                    string typeName = AssemblyUtilities.GetName(attribute.Name);
                    if (typeName != null)
                    {
                        int suffixLength = SytaRa.License.Handler.GetValue<int>(749, Assembly.GetExecutingAssembly());
                        if (typeName.EndsWith(SytaRa.License.Handler.GetValue<string>(1634, Assembly.GetExecutingAssembly())) && typeName.Length > suffixLength)
                        {
                            return typeName.Substring(0, typeName.Length - suffixLength);
                        }

                        return typeName;
                    }
                }

                return attribute.Name;
            }

            INamedObject named = node as INamedObject;
            if (named != null)
            {
                return named.Name;
            }

            // Nodes matching none of the cases use their display name; a null node gives an empty
            // string.
            if (node != null)
            {
                return node.GetDisplayName();
            }

            return string.Empty;
        }

        /// <summary>
        /// A mutable holder for a path, id and position, detached from any XML. HasLineInfo is
        /// fixed at construction, and both creators in this class pass true.
        /// </summary>
        private class NodeInfo : INodeInfo, IXmlLineInfo
        {
            private bool _hasLineInfo;
            private Guid _id;
            private string _filePath;
            private int _lineNumber;
            private int _linePosition;

            public NodeInfo(bool hasLineInfo)
            {
                _hasLineInfo = hasLineInfo;
            }

            public Guid Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public string FilePath
            {
                get { return _filePath; }
                set { _filePath = value; }
            }

            public int LineNumber
            {
                get { return _lineNumber; }
                set { _lineNumber = value; }
            }

            public int LinePosition
            {
                get { return _linePosition; }
                set { _linePosition = value; }
            }

            public bool HasLineInfo()
            {
                return _hasLineInfo;
            }
        }

        private partial class TrackingXmlWriter : XmlWriter
        {
            private readonly XmlWriter _writer;
            /// <summary>
            /// Keys are stored as "prefix:localName" strings, matching the key built by Contains.
            /// </summary>
            private readonly DistinctDictionary<string> _names = new DistinctDictionary<string>();

            public TrackingXmlWriter(XmlWriter writer)
            {
                _writer = writer;
            }

            /// <summary>
            /// Contains("a", "b") looks up "a:b"; a null prefix gives ":b" because string
            /// concatenation treats null as empty.
            /// </summary>
            public bool Contains(string prefix, string localName)
            {
                return _names.Contains(prefix + ":" + localName);
            }

            public override void Close()
            {
                // Closing the wrapper also closes the inner writer, so the inner writer cannot be
                // reused afterwards.
                _writer.Close();
            }

            public override void Flush()
            {
                _writer.Flush();
            }

            public override string LookupPrefix(string ns)
            {
                return _writer.LookupPrefix(ns);
            }

            public override void WriteBase64(byte[] buffer, int index, int count)
            {
                _writer.WriteBase64(buffer, index, count);
            }

            public override void WriteCData(string text)
            {
                _writer.WriteCData(text);
            }

            public override void WriteCharEntity(char ch)
            {
                _writer.WriteCharEntity(ch);
            }

            public override void WriteChars(char[] buffer, int index, int count)
            {
                _writer.WriteChars(buffer, index, count);
            }

            public override void WriteComment(string text)
            {
                _writer.WriteComment(text);
            }

            public override void WriteDocType(string name, string pubid, string sysid, string subset)
            {
                _writer.WriteDocType(name, pubid, sysid, subset);
            }

            public override void WriteEndAttribute()
            {
                _writer.WriteEndAttribute();
            }

            public override void WriteEndDocument()
            {
                _writer.WriteEndDocument();
            }

            public override void WriteEndElement()
            {
                _writer.WriteEndElement();
            }

            public override void WriteEntityRef(string name)
            {
                _writer.WriteEntityRef(name);
            }

            public override void WriteFullEndElement()
            {
                _writer.WriteFullEndElement();
            }

            public override void WriteProcessingInstruction(string name, string text)
            {
                _writer.WriteProcessingInstruction(name, text);
            }

            public override void WriteRaw(string data)
            {
                _writer.WriteRaw(data);
            }

            public override void WriteRaw(char[] buffer, int index, int count)
            {
                _writer.WriteRaw(buffer, index, count);
            }

            public override void WriteQualifiedName(string localName, string ns)
            {
                _writer.WriteQualifiedName(localName, ns);
            }
        }
    }
}
