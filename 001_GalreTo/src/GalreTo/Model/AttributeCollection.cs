/*
 * Builds a parent node's list of attributes from its XML. When asked to initialize, it walks the
 * parent element's child elements and wraps each one whose node type is Attribute.
 */
using System;
using System.Xml;
using GalreTo.Runtime.Design;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using SytaRa.License;

namespace GalreTo.Model
{
	[TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
    public sealed class AttributeCollection : ChildNodeList<Attribute>
	{
        #region Constructors

        internal AttributeCollection(Node parent, bool initialize)
			: base(parent)
		{
			if (initialize)
			{
                Initialize();
            }
		}

        #endregion

		/// <summary>
		/// Text, comment and other non-element children are skipped. The index i counts only
		/// attribute elements, so the first attribute gets 0.
		/// </summary>
		private void Initialize()
		{
			int i = 0;

			foreach (XmlNode node in this.Parent.Element.ChildNodes)
			{
				XmlElement element = node as XmlElement;

                if (element != null)
				{
					NodeType nodeType = Node.GetNodeType(element, NodeType.Undefined);

                    if (nodeType == NodeType.Attribute)
						this.Add(new Attribute(Parent, i++, element));
				}
			}
		}
    }
}
