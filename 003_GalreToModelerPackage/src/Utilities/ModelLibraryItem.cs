/*
 * Wraps one entry of the model library (a package, a part or a model node) and derives its browser
 * texts, icon, properties object and expandability from whichever of the three is set. Object
 * picks the first non-null of Package, Part and Node, and several other properties branch in that
 * same order. Name, Description, sort prefix, icon index and expandability can be overridden
 * through setters, and a set value wins over the derived one.
 */
using System;

using System.IO;
using System.ComponentModel.Design;

using GalreTo.Modeler.Controls;

using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Utilities
{
    class ModelLibraryItem
    {
        /// <summary>
        /// Override fields: null, or for the icon a negative value, means the derived value is
        /// used.
        /// </summary>
        private string _name;
        private string _description;
        private string _sortPrefix;
        private bool? _isExpandable;
        private int _iconIndex = -1;

        /// <summary>
        /// Leaves Package, Part and Node null, for subclasses such as container items that carry no
        /// object of their own.
        /// </summary>
        protected ModelLibraryItem(CfxProjectNode projectNode)
        {
            ProjectNode = projectNode;
        }

        public ModelLibraryItem(CfxProjectNode projectNode, GalreTo.Model.Common.Packaging.Package package) : this(projectNode)
        {
            this.Package = package;
        }

        public ModelLibraryItem(CfxProjectNode projectNode, Part part) : this(projectNode)
        {
            Part = part;
        }

        public ModelLibraryItem(CfxProjectNode projectNode, Node node) : this(projectNode)
        {
            Node = node;
        }

        public GalreTo.Model.Common.Packaging.Package Package { get; private set; }
        public Part Part { get; private set; }
        public Node Node { get; private set; }
        
        public CfxProjectNode ProjectNode { get; private set; }
        public virtual string TypeName
        {
            get { return Object == null ? null : Object.GetType().Name; }
        }

        private static string ShortenText(string text, int max)
        {
            // Keeps max minus three characters and appends a four-character ellipsis, so a
            // 15-character text with max 10 becomes 7 characters plus " ...", 11 in all.
            if (text != null && text.Length > max)
                return text.Substring(0, max - 3) + " ...";

            return text;
        }

        public virtual string Description
        {
            get
            {
                if (_description != null)
                    return _description;

                if (this.Package != null)
                    return this.Package.FilePath;

                if (Part != null)
                    return Part.FilePath;

                // Nodes describe themselves with the outer XML of their backing element.
                if (Node != null)
                    return Node.Element.OuterXml;

                return String.Empty;
            }
            set { _description = value; }
        }

        public virtual string SortText
        {
            // The prefix 1 for packages, 2 for parts and 3 otherwise puts packages before parts
            // before nodes when entries are sorted by this text.
            get { return GetSortPrefix + DefaultText; }
        }

        public virtual string GetSortPrefix
        {
            get
            {
                if (_sortPrefix != null)
                    return _sortPrefix;

                if (this.Package != null)
                    return "1";

                if (Part != null)
                    return "2";

                return "3";
            }
            set { _sortPrefix = value; }
        }

        public virtual string ParentClassName
        {
            get
            {
                if (Node != null)
                {
                    // Only a node whose model parent is a BaseType has a parent class name; every
                    // other case gives an empty string.
                    BaseType bt = Node.ModelParent as BaseType;
                    if (bt != null)
                        return bt.Name;
                }

                return String.Empty;
            }
        }

        public virtual int IconIndex
        {
            get
            {
                // The default of -1 defers to ImageLibrary for the wrapped object; assigning zero
                // or more fixes the index.
                if (_iconIndex < 0)
                    return GalreTo.Model.Design.ImageLibrary.GetImageIndex(Object);

                return _iconIndex;
            }
            set { _iconIndex = value; }
        }

        public virtual string Namespace
        {
            get
            {
                // Unlike ParentClassName, this tests the node itself, so only type nodes report a
                // namespace.
                BaseType bt = Node as BaseType;
                if (bt != null)
                    return bt.Namespace;

                return String.Empty;
            }
        }

        public virtual string Name
        {
            get
            {
                if (_name != null)
                    return _name;

                // Packages and parts are named after their file path without the extension; nodes
                // take the tree view text.
                if (this.Package != null)
                    return Path.GetFileNameWithoutExtension(this.Package.FilePath);

                if (Part != null)
                    return Path.GetFileNameWithoutExtension(Part.FilePath);

                return ModelTreeViewNode.GetNodeText(Node);
            }
            set { _name = value;  }
        }

        public virtual string DefaultText
        {
            get
            {
                if (Object != null)
                {
                    // The label starts as the wrapped object's type name. It is adjusted by node
                    // kind, then decamelized and joined to Name with a colon.
                    string text = Object.GetType().Name;

                    Method method = Node as Method;
                    if (method != null && method.MethodType != MethodType.Default)
                    {
                        // Methods with a non-default method type get that type prepended to the
                        // type name.
                        text = method.MethodType + text;
                    }
                    else
                    {
                        Message message = Node as Message;
                        if (message != null)
                        {
                            // Messages skip decamelizing and return early. For example, a message
                            // of class C in culture fr reads as its node type, then (C:fr):, then
                            // the name, with Global in front for global messages.
                            text = message.NodeType + " (" + message.Class + ":" + message.CultureName + "): ";
                            if (message.IsGlobal)
                                return "Global " + text + this.Name;

                            return text + this.Name;
                        }
                        else
                        {
                            MethodParameter methodParameter = Node as MethodParameter;
                            if (methodParameter != null)
                            {
                                // Parameters, enumeration values and instance values use a fixed
                                // word instead of their type name.
                                text = "Parameter";
                            }
                            else
                            {
                                EnumerationValue enumerationValue = Node as EnumerationValue;
                                if (enumerationValue != null)
                                {
                                    text = "Value";
                                }
                                else
                                {
                                    InstanceValue instanceValue = Node as InstanceValue;
                                    if (instanceValue != null)
                                    {
                                        text = "Value";
                                    }
                                }
                            }
                        }
                    }

                    return ConvertUtilities.Decamelize(text) + ": " + this.Name;
                }

                // Without a wrapped object the label is just Name.
                return this.Name;
            }
        }

        public virtual object Object
        {
            get
            {
                if (this.Package != null)
                    return this.Package;

                if (Part != null)
                    return Part;

                return Node;
            }
        }

        public virtual object BrowseObject
        {
            get
            {
                if (Object != null)
                {
                    // A fresh filtered type descriptor is built on each read, keyed on the
                    // object's runtime type.
                    return new ModelFilteredTypeDescriptor(Object.GetType()).FromComponent(Object);
                }

                return null;
            }
        }

        public virtual bool IsExpandable
        {
            get
            {
                // An assigned value wins. Otherwise an entry is expandable when its package has
                // parts, its part has child parts, or its node has child nodes.
                if (_isExpandable != null && _isExpandable.HasValue)
                    return _isExpandable.Value;

                if (this.Package != null)
                    return this.Package.Parts.Count > 0;

                if (Part != null)
                    return Part.ChildParts.Count > 0;

                if (Node != null)
                    return Node.ChildNodes.Count > 0;

                return false;
            }
            set { _isExpandable = value; }
        }
    }
}
