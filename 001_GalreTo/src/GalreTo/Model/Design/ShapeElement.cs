/*
 * Wraps one "shape" XML element of a design surface and records its _key and _type attribute
 * values, which together identify the shape. Create and GetShapes build wrappers only for elements
 * that carry both attributes. InnerEquals edits a target surface until its shapes match a source
 * surface: it adds, updates and removes shapes and attributes and reports whether anything
 * changed. OverwriteShapes loads a file's same-named surface and copies its shapes into a surface
 * in memory, and SaveNShapeSurface copies them the other way and saves the file. WriteShape
 * serializes a design shape with the same element and attribute names that the readers look for.
 */
namespace GalreTo.Model.Design
{
	using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
	using GalreTo.Runtime;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;

    /// <summary>
	/// Describes a shape element embedded in the CodeFluent Modeler configuration file as a CDATA portion.
	/// </summary>
	public class ShapeElement
	{
#region Constructors

		/// <summary>
		/// Instances come only from Create, which sets Key and Type to non-null values.
		/// </summary>
		private ShapeElement()
		{

		}

#endregion

#region Methods

        /// <summary>
        /// Returns the <see cref="String"/> representation of the shape element.
        /// </summary>
        /// <returns>A <see cref="String"/> representation of the shape element.</returns>
        public override string ToString()
        {
            return this.Type + " - " + this.Key;
        }

        /// <summary>
        /// Edits target so that its shapes match source, pairing shapes by both Key and Type, and
        /// returns true if target was changed. For example, if source holds (a,T1),(b,T1) and
        /// target holds (b,T1),(c,T2), then a is imported, b's attributes are synced and c is
        /// deleted.
        /// </summary>
        internal static bool InnerEquals(Surface source, Surface target)
        {
            // GetShapes is lazy, so both sets are copied into lists before any edit; elements
            // imported into target in the first loop are therefore not in list2.
            List<ShapeElement> list1 = new List<ShapeElement>(GetShapes(source));
            List<ShapeElement> list2 = new List<ShapeElement>(GetShapes(target));
            bool change = false;

            foreach (ShapeElement se1 in list1)
            {
                ShapeElement se2 = list2.Find(
                    delegate(ShapeElement se)
                    {
                        return ((se.Key == se1.Key) && (se.Type == se1.Type));
                    });

                if (se2 != null)
                {
                    // A matched pair marks a change only when CompareAttributes actually edited
                    // se2.
                    if (CompareAttributes(se1, se2))
                    {
                        change = true;
                    }
                }
                else
                {
                    // The source element may belong to another document, so it is deep-copied into
                    // target's document before being appended.
                    XmlElement import = (XmlElement)target.Element.OwnerDocument.ImportNode(se1.Element, true);
                    target.Element.AppendChild(import);
                    change = true;
                }
            }

            // delete

            foreach (ShapeElement se2 in list2)
            {
                ShapeElement se1 = list1.Find(
                    delegate(ShapeElement se)
                    {
                        return ((se.Key == se2.Key) && (se.Type == se2.Type));
                    });

                // A target shape with no source counterpart is removed.
                if (se1 == null)
                {
                    // DeleteShapes removes every child with this key and type, so duplicates in
                    // target are removed together.
                    DeleteShapes(se2, target);
                    change = true;
                }
            }

            return change;
        }

        /// <summary>
        /// Copies se1's attributes onto se2, matching them by local name and namespace, and removes
        /// any attribute se2 has that se1 lacks. It returns true only if a value, addition or
        /// removal actually happened; equal values count as no change.
        /// </summary>
        private static bool CompareAttributes(ShapeElement se1, ShapeElement se2)
        {
            bool change = false;

            foreach (XmlAttribute a1 in se1.Element.Attributes)
            {
                XmlAttribute a2 = se2.Element.Attributes[a1.LocalName, a1.NamespaceURI];

                if (a2 != null)
                {
                    if (a1.Value != a2.Value)
                    {
                        a2.Value = a1.Value;
                        change = true;
                    }
                }
                else
                {
                    se2.Element.SetAttribute(a1.LocalName, a1.NamespaceURI, a1.Value);
                    change = true;
                }
            }

            // delete

            foreach (XmlAttribute a2 in new ArrayList(se2.Element.Attributes))
            {
                // The loop runs over an ArrayList copy, so removing attributes does not alter the
                // collection being enumerated.
                if (se1.Element.Attributes[a2.LocalName, a2.NamespaceURI] == null)
                {
                    se2.Element.RemoveAttribute(a2.LocalName, a2.NamespaceURI);
                    change = true;
                }
            }

            return change;
        }

        private static void DeleteShapes(ShapeElement source, Surface target)
        {
            XmlElement element = target.Element;
            // Builds a relative XPath over direct children, for example shape[@_key='k1' and
            // @_type='T'].
            XmlNodeList nl = element.SelectNodes(ShapeElementName + "[@" + ShapeElementKeyAttributeName + "='" + source.Key + "' and @" + ShapeElementTypeAttributeName + "='" + source.Type + "']");

            foreach (XmlNode n in nl)
            {
                n.ParentNode.RemoveChild(n);
            }
        }

		/// <summary>
		/// Replaces every shape in the surface with the shapes of the surface that has the same
		/// Name in the file. It returns quietly if the surface, its element or its owner document
		/// is missing.
		/// </summary>
		internal static void OverwriteShapes(Surface overwrittenSurface, string overwriteFile, bool wrapSharingViolations)
		{
            if (overwrittenSurface == null)
                return;
            if (overwrittenSurface.Element == null)
                return;
            if (overwrittenSurface.Element.OwnerDocument == null)
                return;

            // Stays null when there is no project, so the finally block restores only a state this
            // method changed.
            Nullable<bool> eventsOn = null;

			try
			{
                if (overwrittenSurface.Project != null)
                {
                    eventsOn = overwrittenSurface.Project.EventsOn;
                    // Project events are turned off while shapes are rewritten and are restored in
                    // finally, even if loading fails.
                    overwrittenSurface.Project.EventsOn = false;
                }

                XmlLineInfoDocument xml = new XmlLineInfoDocument();

                if (wrapSharingViolations)
                {
                    IOUtilities.WrapSharingViolations(delegate() { xml.Load(overwriteFile); });
                }
                else
                {
                    xml.Load(overwriteFile);
                }

                // Shapes are removed only after the file has loaded, so a load failure leaves them
                // in place. If the file has no matching surface, the surface is left with no
                // shapes.
                foreach (XmlNode n in overwrittenSurface.Element.SelectNodes(ShapeElementName))
                {
                    if (n != null)
                    {
                        if (n.ParentNode != null)
                        {
                            n.ParentNode.RemoveChild(n);
                        }
                    }
                }

                // Finds the surface by its Name attribute under the surfaces root, resolving names
                // through the CodeFluent namespace manager.
                XmlElement e = xml.SelectSingleNode(Surface.SurfacesElementName + "/" + Surface.SurfaceElementName + "[@Name='" + overwrittenSurface.Name + "']", Constants.CodeFluentNamespaceManager) as XmlElement;

                if (e != null)
                {
                    foreach (XmlNode n in e.SelectNodes(ShapeElementName))
                    {
                        overwrittenSurface.Element.AppendChild(overwrittenSurface.Element.OwnerDocument.ImportNode(n, true));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a load error, goes to ExceptionHandler with the file path
                // as context.
                ExceptionHandler.HandleException(e, new KeyValuePair<string, object>("file", overwriteFile));
            }
            finally
            {
                if (eventsOn.HasValue)
                    overwrittenSurface.Project.EventsOn = eventsOn.Value;
            }
		}

        /// <summary>
        /// Yields only shape nodes that carry both a key and a type. Others are skipped silently. A
        /// null surface or element yields nothing.
        /// </summary>
        /// <summary>
        /// Writes the shapes of the surface into the same-named surface of a saved file, replacing the shapes it held
        /// (the reverse of <see cref="OverwriteShapes"/>). A file without that surface is left as it is.
        /// </summary>
        internal static void SaveNShapeSurface(Surface surface, string filePath, bool wrapSharingViolations)
        {
            // With a null surface, element or path, the method returns without reading or writing
            // the file.
            if (surface == null || surface.Element == null || filePath == null)
                return;

            XmlDocument xml = new XmlDocument();
            if (wrapSharingViolations)
            {
                IOUtilities.WrapSharingViolations(delegate() { xml.Load(filePath); });
            }
            else
            {
                xml.Load(filePath);
            }

            XmlElement e = xml.SelectSingleNode(Surface.SurfacesElementName + "/" + Surface.SurfaceElementName + "[@Name='" + surface.Name + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            if (e == null)
                return;

            // The matches are copied into a list first, so removing them does not disturb the node
            // list being iterated.
            foreach (XmlNode n in new List<XmlNode>(e.SelectNodes(ShapeElementName).Cast<XmlNode>()))
            {
                e.RemoveChild(n);
            }
            foreach (XmlNode n in surface.Element.SelectNodes(ShapeElementName))
            {
                // Nodes are imported into the file's document because they belong to the surface's
                // document.
                e.AppendChild(xml.ImportNode(n, true));
            }

            // Saving uses the same sharing-violation wrapping choice as loading.
            if (wrapSharingViolations)
            {
                IOUtilities.WrapSharingViolations(delegate() { xml.Save(filePath); });
            }
            else
            {
                xml.Save(filePath);
            }
        }

        /// <summary>
        /// Runs lazily: the XML is read only as the caller enumerates, and it reflects the element
        /// at that moment.
        /// </summary>
        internal static IEnumerable<ShapeElement> GetShapes(Surface surface)
        {
            if (surface != null)
            {
                if (surface.Element != null)
                {
                    foreach (XmlNode n in surface.Element.SelectNodes(ShapeElementName))
                    {
                        // The "as" cast turns non-element nodes into null, and Create then returns
                        // null for them.
                        ShapeElement se = Create(n as XmlElement);

                        if (se != null)
                        {
                            yield return se;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null element or when either attribute is absent, because null is the
        /// default passed to GetAttribute.
        /// </summary>
        internal static ShapeElement Create(XmlElement element)
        {
            if (element == null)
                return null;

            string key = XmlUtilities.GetAttribute<string>(element, ShapeElementKeyAttributeName, null);

            if (key == null)
                return null;

            string type = XmlUtilities.GetAttribute<string>(element, ShapeElementTypeAttributeName, null);

            if (type == null)
                return null;

            ShapeElement se = new ShapeElement();
            se.Element = element;
            se.Key = key;
            se.Type = type;

            return se;
        }

        internal static void WriteShape(Surface surface, XmlWriter writer, ProjectSaveOptions options, IDesignShape shape)
        {
            writer.WriteStartElement(ShapeElementName);
            // Attributes must be written before shape.Write adds any child content, because
            // XmlWriter accepts attributes only ahead of element content.
            writer.WriteAttributeString(ShapeElementTypeAttributeName, shape.Type);
            writer.WriteAttributeString(ShapeElementKeyAttributeName, shape.Key);
            shape.Write(surface, writer, options);
            writer.WriteEndElement();
        }

#endregion

#region Properties

        /// <summary>
        /// Gets the <see cref="XmlElement"/> that embeds the shape element.
        /// </summary>
		public XmlElement Element
		{
            get
            {
                return _Element;
            }
            private set
            {
                _Element = value;
            }
        }

        /// <summary>
        /// Gets the <b>type</b> of the shape element.
        /// </summary>
        public string Type
		{
            get
            {
                return _Type;
            }
            private set
            {
                _Type = value;
            }
        }

        /// <summary>
        /// Gets the <b>key</b> of the shape element.
        /// </summary>
        public string Key
		{
            get
            {
                return _Key;
            }
            private set
            {
                _Key = value;
            }
        }
#endregion

        /// <summary>
        /// These names are shared by the XPath queries, Create and WriteShape, so changing one
        /// changes what every reader and writer matches.
        /// </summary>
        internal const string ShapeElementName = "shape";
        internal const string ShapeElementKeyAttributeName = "_key";
        internal const string ShapeElementTypeAttributeName = "_type";

        private XmlElement _Element;
        private string _Type;
        private string _Key;
    }
}
