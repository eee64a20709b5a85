/*
 * Wraps one controlProducer XML element of the web controls producer and derives from it what one
 * control producer needs: name mappings, an optional condition and the producer type to
 * instantiate. GetProducersConfiguration creates one instance per enabled element. The web
 * controls producer then calls Evaluate for each base type and, on true, uses WebControlProducer,
 * which is created by reflection on first use and reused for every later type. Mappings, the
 * parsed condition and the producer instance are each cached on first access.
 */
#region using directives

using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

using GalreTo.Model;
using GalreTo.Model.UI;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Evaluator;

using GalreTo.Producers.CodeDom.Resources;

#endregion

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public sealed class WebControlProducerConfiguration
    {
        #region Fields

        private XmlElement _element;
        private WebControlProducer _webControlProducer;
        private WebControlsProducer _webControlsProducer;

        #region Internals

        private ExpressionNode _expressionNode;
        private Hashtable _mappings;

        #endregion

        #endregion

        #region Constructors

        #region Private

        private WebControlProducerConfiguration(WebControlsProducer webControlsProducer, XmlElement element)
        {
            this._webControlsProducer = webControlsProducer;
            this._element = element;
        }

        #endregion

        #endregion

        #region Methods

        #region Internal

        /// <summary>
        /// Returns the configurations in document order, skipping nodes that Node.IsEnabled rejects
        /// and nodes that are not elements.
        /// </summary>
        internal static ArrayList GetProducersConfiguration(WebControlsProducer webControlsProducer)
        {
            if (webControlsProducer == null)
                throw new ArgumentNullException("webControlsProducer");

            ArrayList l = new ArrayList();

            foreach (XmlNode node in webControlsProducer.Element.SelectNodes("./controlProducers/controlProducer"))
            {
                if (!Node.IsEnabled(node))
                    continue;

                XmlElement element = node as XmlElement;

                if (element == null) 
                    continue;

                WebControlProducerConfiguration configuration = new WebControlProducerConfiguration(webControlsProducer, element);
                l.Add(configuration);
            }
            return l;
        }

        #endregion

        #region Public

        /// <summary>
        /// Falls back to the requested name when no mapping exists. With old="PageSize"
        /// new="ItemsPerPage", GetMapping("pagesize") returns "ItemsPerPage" because the table
        /// ignores case, while GetMapping("AllowPaging") returns "AllowPaging".
        /// </summary>
        public string GetMapping(string name)
        {
            object o = this.Mappings[name];
            return o == null ? name : o.ToString();
        }

        #endregion

        #endregion

        #region Properties

        #region Public

        #region WebControlsProducer

        public WebControlsProducer WebControlsProducer
        {
            get { return this._webControlsProducer; }
        }

        #endregion

        #region Mappings

        public IDictionary Mappings
        {
            get
            {
                if (this._mappings == null)
                {
                    this._mappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

                    // Disabled mapping elements, and those whose old or new attribute is missing
                    // or nullified, are ignored; when two elements share an old value, the later
                    // one in the document wins because the indexer overwrites.
                    foreach (XmlNode mappingNode in this._element.SelectNodes("./mapping"))
                    {
                        if (!Node.IsEnabled(mappingNode))
                            continue;

                        string oldValue = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(mappingNode, "old", (string)null), true);

                        if (oldValue == null)
                            continue;

                        string newValue = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(mappingNode, "new", (string)null), true);

                        if (newValue == null)
                            continue;

                        this._mappings[oldValue] = newValue;
                    }
                }
                return this._mappings;
            }
        }

        #endregion

        #region IsTypePartial

        public bool IsTypePartial
        {
            // Defaults to true when the typePartial attribute is absent.
            get { return XmlUtilities.GetAttribute(this._element, "typePartial", true); }
        }

        #endregion

        #region Condition

        public string Condition
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this._element, "condition", (string)null), true); }
        }

        #endregion

        #region ExpressionNode

        public ExpressionNode ExpressionNode
        {
            get
            {
                // Only a non-null condition is parsed; with no condition the node stays null and
                // is re-checked on each read, and Evaluate then accepts every type.
                if (this._expressionNode == null && this.Condition != null)
                {
                    this._expressionNode = Parser.Parse(this.Condition);
                }
                return this._expressionNode;
            }
        }

        #endregion

        #region Settings

        public bool Evaluate(BaseType baseType)
        {
            if (baseType == null)
                throw new ArgumentNullException("baseType");

            if (this.ExpressionNode == null)
                return true;

            // The condition refers to the type under test through the variable name BaseType,
            // matched case-insensitively.
            Hashtable table = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            table.Add("BaseType", baseType);

            return this.ExpressionNode.Evaluate<Boolean>(table, false);
        }
        #endregion

        #region TypeName

        public string TypeName
        {
            get
            {
                string typeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this._element, "typeName", (string)null), true);

                if (typeName == null)
                    throw new CodeFluentCodeDomProducerException(SR.GetString("missingWebControlProducerTypeName", this._element.OuterXml));

                // A name without a dot is expanded by convention: "Repeater" becomes the namespace
                // of FormProducer followed by ".RepeaterProducer"; a name containing a dot is used
                // unchanged.
                if (typeName.IndexOf('.') < 0)
                    typeName = typeof(FormProducer).Namespace + "." + typeName + "Producer";

                return typeName;
            }
        }

        #endregion

        #region WebControlProducer

        public WebControlProducer WebControlProducer
        {
            get
            {
                if (this._webControlProducer == null)
                {
                    // Type.GetType throws when the type cannot be found and matches the name
                    // case-sensitively.
                    Type type = Type.GetType(this.TypeName, true, false);

                    // The producer is built through a public instance constructor taking this
                    // configuration; a type that is not a WebControlProducer gives null here and
                    // leads to the exception below.
                    this._webControlProducer = type.Assembly.CreateInstance(type.FullName, false, BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, new object[] { this }, null, null) as WebControlProducer;

                    if (this._webControlProducer == null)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("invalidWebControlProducerTypeName", type.FullName));
                    }
                }
                return this._webControlProducer;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
