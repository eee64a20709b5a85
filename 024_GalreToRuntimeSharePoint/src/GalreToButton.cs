using System;
using GalreTo.Runtime.Utilities;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.ComponentModel;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a GalreTo button.
    /// </summary>
    [XmlType("button")]
    public sealed class GalreToButton : IComparable, IComparable<GalreToButton>
    {
        private GalreToFieldProperties _properties;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToButton"/> class.
        /// </summary>
        public GalreToButton()
        {
            // Buttons are visible unless told otherwise, which matches DefaultValue(true), so XML
            // with no visible attribute reads back as visible.
            this.Visible = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToButton"/> class.
        /// </summary>
        public GalreToButton(string name, int index)
            : this()
        {
            this.Name = name;
            this.Index = index;
        }

        /// <summary>
        /// Gets or sets the name of the button.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the index of the button.
        /// </summary>
        [XmlAttribute("index")]
        [DefaultValue(0)]
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button is visible.
        /// </summary>
        [XmlAttribute("visible")]
        [DefaultValue(true)]
        public bool Visible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable view state].
        /// </summary>
        [XmlIgnore]
        public bool EnableViewState
        {
            get
            {
                // Reads from the property bag under the key "Enable View State", with true when
                // the key is missing. The key must match the one used in
                // AddToolbarButtonProperties.
                return this.Properties.GetPropertyValue<bool>("Enable View State", true);
            }
            set
            {
                this.Properties.AddProperty("Enable View State", typeof(bool), "true", "Behavior", false, value);
            }
        }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        [XmlIgnore]
        public string ImageUrl
        {
            get
            {
                return Properties.GetPropertyValue<string>("Image Url", null);
            }
            set
            {
                this.Properties.AddProperty("Image Url", typeof(string), null, "Appearance", false, value);
            }
        }

        /// <summary>
        /// Gets or sets the on client click.
        /// </summary>
        /// <value>The on client click.</value>
        [XmlIgnore]
        public string OnClientClick
        {
            get
            {
                return Properties.GetPropertyValue<string>("On Client Click", null);
            }
            set
            {
                this.Properties.AddProperty("On Client Click", typeof(string), null, "Behavior", false, value);
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                // When no label has been set, the decamelized Name is shown.
                return Properties.GetPropertyValue<string>("Label", ConvertUtilities.Decamelize(Name));
            }
            set
            {
                this.Properties.AddProperty("Label", typeof(string), null, "Appearance", false, value);
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        [XmlIgnore]
        public GalreToFieldProperties Properties
        {
            get
            {
                if (_properties == null)
                {
                    // The bag is created on first use; the Values setter relies on this during
                    // deserialization.
                    _properties = new GalreToFieldProperties();
                }
                return _properties;
            }
        }

        /// <summary>
        /// Adds the toolbar button properties.
        /// </summary>
        public void AddToolbarButtonProperties()
        {
            // Registers the four standard properties with no value set. The keys must match those
            // used by the getters above.
            this.Properties.AddProperty("Enable View State", typeof(bool), "true", "Behavior", false);
            this.Properties.AddProperty("Label", typeof(string), null, "Appearance", false);
            this.Properties.AddProperty("On Client Click", typeof(string), null, "Behavior", false);
            this.Properties.AddProperty("Image Url", typeof(string), null, "Appearance", false);
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToButton"/> array.
        /// </summary>
        public static GalreToButton[] DeserializeArray(string text)
        {
            return DeserializeArray(text, false);
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToButton"/> array.
        /// </summary>
        public static GalreToButton[] DeserializeArray(string text, bool throwIfError)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                var ser = new XmlSerializer(typeof(GalreToButton[]));
                using (var reader = new StringReader(text))
                {
                    return (GalreToButton[])ser.Deserialize(reader);
                }
            }
            catch
            {
                if (throwIfError)
                {
                    throw;
                }
                return new GalreToButton[0];
            }
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToButton"/>.
        /// </summary>
        public static GalreToButton Deserialize(string text)
        {
            return Deserialize(text, false);
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToButton"/>.
        /// </summary>
        public static GalreToButton Deserialize(string text, bool throwIfError)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                var ser = new XmlSerializer(typeof(GalreToButton));
                using (var reader = new StringReader(text))
                {
                    return (GalreToButton)ser.Deserialize(reader);
                }
            }
            catch
            {
                if (throwIfError)
                {
                    throw;
                }
                return new GalreToButton();
            }
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        public string Serialize()
        {
            var ser = new XmlSerializer(typeof(GalreToButton));
            using (var writer = new StringWriter())
            {
                ser.Serialize(writer, this);
                // Removes the UTF-16 declaration that StringWriter adds; the match needs the exact
                // text and Environment.NewLine.
                return writer.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, null);
            }
        }

        /// <summary>
        /// Serializes a button array.
        /// </summary>
        public static string SerializeArray(GalreToButton[] fields)
        {
            if (fields == null)
            {
                return null;
            }

            var ser = new XmlSerializer(typeof(GalreToButton[]));
            using (var writer = new StringWriter())
            {
                ser.Serialize(writer, fields);
                return writer.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, null);
            }
        }

        public static string GetNewCustomButtondName(IEnumerable<GalreToButton> buttons)
        {
            if (buttons == null)
            {
                throw new ArgumentNullException("buttons");
            }

            // Finds the first free "customN", ignoring case; with "Custom1" taken, the result is
            // "Custom2".
            bool test = false;
            int number = 1;
            do
            {
                test = false;
                foreach (var button in buttons)
                {
                    if (string.Compare(button.Name, "custom" + number, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        test = true;
                        number++;
                        break;
                    }
                }
            }
            while (test);

            return "Custom" + number;
        }

        /// <summary>
        /// Order = 100 writes the properties element after the other elements. Every entry in the
        /// bag is written, including ones never set.
        /// </summary>
        [XmlElement("properties", Order = 100)]
        public GalreToFieldProperty[] Values
        {
            get
            {
                List<GalreToFieldProperty> values = new List<GalreToFieldProperty>();
                // Values are read with a null component, so the bag's property descriptors hold
                // values without an owning object.
                foreach (PropertyDescriptor pd in ((ICustomTypeDescriptor)Properties).GetProperties())
                {
                    GalreToFieldProperty p = new GalreToFieldProperty();
                    p.Name = pd.Name;
                    p.Value = pd.GetValue(null);
                    values.Add(p);
                }
                return values.ToArray();
            }
            set
            {
                if (value != null)
                {
                    foreach (var property in value)
                    {
                        // Known names get their value set. Unknown names are added, typed by the
                        // value's runtime type, or string when the value is null.
                        PropertyDescriptor pd = Properties.GetProperty(property.Name);
                        if (pd != null)
                        {
                            pd.SetValue(null, property.Value);
                        }
                        else
                        {
                            Properties.AddProperty(property.Name, property.Value != null ? property.Value.GetType() : typeof(string), null, null, false, property.Value);
                        }
                    }
                }
            }
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GalreToButton);
        }

        /// <summary>
        /// Compares the button to the current instance.
        /// </summary>
        /// <param name="other">The button to compare to this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order
        /// of the objects being compared. The return value has the following
        /// meanings:
        ///
        /// Value Meaning Less than zero This instance is less than
        /// <paramref name="other"/>.
        ///
        /// Zero This instance is equal to <paramref name="other"/>.
        ///
        /// Greater than zero This instance is greater than <paramref name="other"/>.
        /// </returns>
        public int CompareTo(GalreToButton other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Buttons are ordered by Index only; Name and Visible do not affect the order.
            return this.Index.CompareTo(other.Index);
        }
    }
}
