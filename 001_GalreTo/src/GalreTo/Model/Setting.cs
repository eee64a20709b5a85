using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;


namespace GalreTo.Model
{
    /// <summary>
    /// Represents a setting.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Setting : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject
    {
        internal const string ElementTypeName = "setting";

        private object m_typedValue;
        private string m_value;
        private string m_cultureName;
        private System.Globalization.CultureInfo m_culture;
        private string m_name;
        private string m_typeName;
        /// <summary>
        /// Set once the type name has been resolved, so EnsureType does the work only once until
        /// TypeName is assigned again.
        /// </summary>
        private bool m_broke;
        private int m_cptSetting;

		internal Setting(Node parentNode, int ownerIndex, XmlElement nodeElement)
            : base(parentNode, ownerIndex, nodeElement)
        {
            m_value = null;
        }

        public Setting()
        {
            // A detached setting starts with the placeholder name instead of reading one from an
            // element.
            m_name = Node.UndefinedName;

            RecomputeUniqueIds();
        }

        public override string Key
        {
            // Settings are keyed by name, so renaming one changes its key.
            get { return Name; }
        }

        internal override int GetNextIndex(Node child)
        {
			return m_cptSetting++;
        }

        protected internal override bool CanHaveMessages
        {
            get { return false; }
        }

        public override string ElementName
        {
            get { return ElementTypeName; }
        }

		#region IDisplayNamedObject Members
        /// <summary>
        /// Gets the parameter display name.
        /// </summary>
        [Category("Document Object Model")]
		public string DisplayName
		{
			get { return Name; }
		}
        #endregion

        /// <summary>
        /// Gets the model identifier, a object unique identifier, which can be used to identifier any model object.
        /// </summary>
        public override string ModelId
        {
            get { return Name; }
        }

        #region Child Update Members

        public override NodeType NodeType
        {
            get { return NodeType.Setting; }
        }

        #endregion

        #region Name

        /// <summary>
        /// Gets or sets the setting name.
        /// </summary>
        [Description("Defines the setting name.")]
		[DisplayName("Name")]
        [Category("Model")]
        [ModelValue(AlwaysWrite = true)]
        [ModelLevel(ModelLevel.Important)]
        public string Name
        {
			get
			{
                // The first read takes the name attribute and refreshes the unique ids. A missing
                // attribute is then reported through Project.Throw.
                if (m_name is null)
                {
                    m_name = XmlUtilities.GetAttribute(Element, "name");
                    RecomputeUniqueIds();

                    if (m_name is null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, string.Format(CultureInfo.CurrentCulture, Strings.NullElementErrorText, Node.GetElementTrace(Element))));
                    }
                }

				return m_name;
			}
            set
            {
			    // Compares against the getter, which may first load the name from the element.
			    // Assigning the current name changes nothing.
			    if (this.Name == value)
			    {
				    return;
			    }

			    if (string.IsNullOrEmpty(value))
			    {
                    // Null or empty names are rejected, but only after the equality check, so
                    // clearing an already-empty name does not throw.
                    throw new ArgumentNullException("name", Strings.EmptyStringErrorText);
			    }

                m_name = value;

                // The attribute is updated along with the field so a saved project keeps the new
                // name.
                XmlUtilities.SetAttribute(Element, "name", value);

                RecomputeUniqueIds();
            }
        }
        #endregion

        private void EnsureType()
        {
            if (m_broke)
            {
                return;
            }

            if (Project is null)
            {
                // Without a project the type cannot be resolved. The method returns without
                // setting the flag, so m_typeName stays as it was and the next call tries again.
                return;
            }

            m_typeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "typeName"), true);
            
            if (m_typeName is null)
            {
                // A missing or blank typeName attribute means the value is treated as a plain
                // string.
                m_typeName = typeof(string).FullName;
            }
            else
            {
                UIType type;
                bool? isNullable;
                m_typeName = Project.ResolveClrFullTypeName(m_typeName);
            }

            m_broke = true;
        }

        /// <summary>
        /// Gets or sets the setting type name.
        /// </summary>
        [Category("Model")]
        [DisplayName("Type Name")]
        [Description("Defines the setting type name.")]
        [ModelValue((object) null)]
        [ModelLevel(ModelLevel.Important)]
        public string TypeName
        {
            get
            {
                EnsureType();
                return m_typeName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "typeName", value);
                // Clearing the cache and flag makes the next TypeName read resolve the new
                // attribute.
                m_typeName = null;
                m_broke = false;
            }
        }

        /// <summary>
        /// Gets or sets the setting culture name.
        /// </summary>
        [DisplayName("Culture Name")]
        [Description("Defines the setting culture name.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Important)]
        [ModelValue((object)null)]
        public string CultureName
        {
            get
            {
                if (m_cultureName is null) 
                {
                    LoadCulture();
                }

                return m_cultureName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "cultureName", value);
                m_culture = null;
                m_cultureName = null;
            }
        }

        [Category("Model")]
        public System.Globalization.CultureInfo Culture
        {
            get
            {
                // Detached settings do not load a culture and return null here.
                if (m_culture is null && !IsDetached)
                {
                    LoadCulture();
                }

                return m_culture;
            }
            set
            {
                if (value != null)
                {
                    XmlUtilities.SetAttribute(Element, "cultureName", value.Name);
                }
                else
                {
                    XmlUtilities.SetAttribute(Element, "cultureName", null);
                }

                m_culture = null;
                m_cultureName = null;
            }
        }

        private void LoadCulture()
        {
            m_cultureName = XmlUtilities.GetAttribute(Element, "cultureName");

            if (m_cultureName is null)
            {
                // With no cultureName attribute the project culture is used, and its name is
                // cached too, so CultureName is never null after loading.
                m_culture = Project.Culture;
                m_cultureName = m_culture.Name;
            }
            else
            {
                // An unknown culture name makes the CultureInfo constructor throw.
                m_culture = new System.Globalization.CultureInfo(m_cultureName);
            }
        }

        [Category("Model")]
        public object TypedValue
        {
            get
            {
                if (m_typedValue is null)
                {
                    // m_typeName is only filled once TypeName has been read. Until then this
                    // comparison fails and the value goes through ChangeType, whose TypeName
                    // argument resolves the type.
                    if (m_typeName == typeof(string).FullName)
                    {
                        m_typedValue = Value;
                    }
                    else
                    {
                        // Conversion uses the setting's culture, so a value like "1,5" is read
                        // according to that culture's number format.
                        m_typedValue = ConvertUtilities.ChangeType(Value, TypeName, Culture);
                    }
                }

                return m_typedValue;
            }
        }

        /// <summary>
        /// Gets or sets the setting value.
        /// </summary>
		[DisplayName("Value")]
        [ModelValue((object) null)]
        [Category("Model")]
        [Description("Defines the setting value.")]
        [ModelLevel(ModelLevel.Important)]
        public string Value
        {
            get
            {
                if (m_value is null)
                {
                    // The value attribute wins. If it is missing or blank, the element's inner
                    // text is used instead.
                    m_value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "value"), true);

                    if (m_value is null)
                    {
                        m_value = ConvertUtilities.Nullify(Element.InnerText, true);
                    }
                }
                return m_value;
            }
            set
            {
                // Only the attribute is written; any inner-text value already in the element
                // stays.
                XmlUtilities.SetAttribute(Element, "value", value);
                m_value = value;
            }
        }

        internal static Setting CreateSetting(GalreTo.Model.Project parentNode, Node ownerNode, int ownerIndex, string settingName, string value)
        {
            if (parentNode is null)
            {
                throw new ArgumentNullException("parentNode");
            }

			if (ownerNode is null)
			{
				throw new ArgumentNullException("ownerNode");
			}

            if (settingName is null)
            {
                throw new ArgumentNullException("name");
            }

            // Creates an element with local name setting in the project namespace, in the same
            // document as the project element.
            XmlElement element = parentNode.Element.OwnerDocument.CreateElement("Setting", "setting", Constants.CodeFluentNamespaceUri);

            XmlUtilities.SetAttribute(element, "name", settingName);
            XmlUtilities.SetAttribute(element, "value", value);

			Setting setting = new Setting(ownerNode, ownerIndex, element);
			// Marks the setting as generated by the model, not written by the user.
			setting.IsAutoGenerated = true;
			return setting;
        }
    }
}
