/*
 * Holds the persisted display settings for a model tree list: namespace and enumeration flags, the
 * last changed concept name, a selector list and a concept list. Both lists start as copies of the
 * known defaults. XML serialization reads and writes them through array properties that copy into
 * and out of the private lists. Lookups by concept or by node type search whichever concept list
 * is current.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;

namespace GalreTo.Modeler.Design
{
    [XmlType("layout")]
    public class ModelTreeViewListLayout : Serializable<ModelTreeViewListLayout>
    {
        /// <summary>
        /// Concept list that GetConcept searches; replaced whole by the constructor,
        /// ResetToDefaults and the Concepts setter.
        /// </summary>
        private List<ModelConcept> _concepts;
        private List<ModelTreeViewListSelector> _selectors;

        public ModelTreeViewListLayout()
            : base()
        {
            // Copying the known collections gives each layout its own lists, so edits here leave
            // the shared defaults untouched.
            _concepts = new List<ModelConcept>(ModelConcept.KnownConcepts);
            _selectors = new List<ModelTreeViewListSelector>(ModelTreeViewListSelector.KnownSelectors);
        }

        /// <summary>
        /// Only the concepts are restored; any selectors set since construction stay as they are.
        /// </summary>
        internal void ResetToDefaults()
        {
            _concepts = new List<ModelConcept>(ModelConcept.KnownConcepts);
        }

        /// <summary>
        /// Runtime-only state: XmlIgnore keeps it out of the serialized layout.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool SelectionIsNamespace
        {
            get;
            set;
        }

        [Browsable(false)]
        [XmlAttribute("lastChangedConceptName")]
        public string LastChangedConceptName
        {
            get;
            set;
        }

        [Category("Model Grid")]
        [Description("Determines if types in the default namespaces will be fully displayed on only from the default namespace.")]
        [DefaultValue(false)]
        [DisplayName("Dont Show Default Namespace")]
        [XmlAttribute("dontShowDefaultNamespace")]
        [ModelLevel(ModelLevel.Basic)]
        public bool DontShowDefaultNamespace
        {
            get;
            set;
        }

        [XmlAttribute("dontShowNamespace")]
        [DisplayName("Dont Show Namespace")]
        [Description("Determines if an entity is displayed with its namespace or not.")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model Grid")]
        public bool DontShowNamespace
        {
            get;
            set;
        }

        [DisplayName("Dont Show Enumerations")]
        [Description("Determines if the model grid also displays enumeration types or not.")]
        [XmlAttribute("dontShowEnumerations")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model Grid")]
        public bool DontShowEnumerations
        {
            get;
            set;
        }

        [ModelLevel(ModelLevel.Basic)]
        [Category("Model Grid")]
        [Description("Defines a list of M3 XPath expression to select CodeFluent model concepts.")]
        [XmlArray("selectors")]
        [Browsable(false)]
        [DefaultValue((string)null)]
        [DisplayName("Selectors")]
        public ModelTreeViewListSelector[] Selectors
        {
            get
            {
                // ToArray builds a new array, so writing into the returned array does not change
                // the layout; only the setter does.
                return _selectors.ToArray();
            }
            set
            {
                // A null value yields an empty list, not the known selectors, so deserializing
                // with no selectors leaves none.
                if (value != null)
                    _selectors = new List<ModelTreeViewListSelector>(value);
                else
                    _selectors = new List<ModelTreeViewListSelector>();
            }
        }

        public ModelConcept GetConcept(ModelConcept concept)
        {
            // A null argument returns null without searching; otherwise Find returns the first
            // concept the == comparison matches, or null if none does.
            if (!(concept == null))
                return _concepts.Find(c => c == concept);

            return null;
        }

        public ModelConcept GetConcept(NodeType nodeType)
        {
            // Returns the first concept with that node type, so when several share it, list order
            // decides which one comes back.
            return _concepts.Find(c => c.NodeType == nodeType);
        }

        [Browsable(false)]
        [XmlArray("concepts")]
        public ModelConcept[] Concepts
        {
            get
            {
                return _concepts.ToArray();
            }
            set
            {
                // As with Selectors, null clears the list rather than restoring the known
                // concepts; ResetToDefaults is the way back to them.
                if (value != null)
                    _concepts = new List<ModelConcept>(value);
                else
                    _concepts = new List<ModelConcept>();
            }
        }
    }
}
