using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;
using System.IO;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// A field's display settings for a list or form column, serialized as an XML "field" element;
    /// the name and index identify it, and everything else lives in Properties as typed named
    /// values.
    /// </summary>
    [XmlType("field")]
    public sealed class GalreToField : IComparable, IComparable<GalreToField>
    {
        /// <summary>
        /// Created on first access to Properties, so a field that never touches its settings
        /// carries no property bag.
        /// </summary>
        private GalreToFieldProperties _properties;

        /// <summary>
        /// Needed by XmlSerializer, which builds the field before it fills in the attributes and
        /// the properties element.
        /// </summary>
        public GalreToField()
        {
        }

        public GalreToField(string name, int index)
            : this(name, index, FieldOptions.None)
        {
        }

        public GalreToField(string name, int index, FieldOptions options)
        {
            this.Name = name;
            this.Index = index;
            this.Options = options;
        }

        /// <summary>
        /// Copies only the name, display name and format; index and options stay at their defaults.
        /// </summary>
        public GalreToField(GalreToFieldDescriptor field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            this.Name = field.Name;
            this.DisplayName = field.DisplayName;
            this.Format = field.Format;
        }

        public GalreToField(GalreToPropertyDescriptor property, string name)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            this.Name = name;
            this.Format = property.Format;
            this.DisplayName = property.DisplayName;
        }

        public GalreToFieldDescriptor ToDescriptor(GalreToEntityDescriptor entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Name is passed for both constructor arguments.
            GalreToFieldDescriptor descriptor = new GalreToFieldDescriptor(this.Name, Name);
            // The entity must be set before the format, label and renderers are applied below.
            descriptor.SetEntity(entity, true);
            descriptor.Format = this.Format;
            // The label overrides the display name only when it is non-empty; an empty label keeps
            // the descriptor's own name.
            string label = this.Properties.GetPropertyValue<string>("Label", null);
            if (!string.IsNullOrEmpty(label))
                descriptor.DisplayName = label;

            descriptor.Options = this.Options;
            // Each setting falls back to the default given here when the property is missing, so a
            // grid field converts as shown, not a label.
            descriptor.ShowLabel = Properties.GetPropertyValue<bool>("Show Label", true);
            descriptor.IsLabel = Properties.GetPropertyValue<bool>("Is a Label", false);
            // A renderer is added only for a non-null value; an empty string still adds one with
            // empty XML.
            string xml = Properties.GetPropertyValue<string>("Create Renderer Xml", null);
            if (xml != null)
            {
                descriptor.AddCustomRenderer(new GalreToRendererDescriptor(RendererType.FormFieldCreate, xml));
            }
            xml = Properties.GetPropertyValue<string>("Parameter Renderer Xml", null);
            if (xml != null)
            {
                descriptor.AddCustomRenderer(new GalreToRendererDescriptor(RendererType.FormFieldParameter, xml));
            }
            xml = Properties.GetPropertyValue<string>("Read Renderer Xml", null);
            if (xml != null)
            {
                descriptor.AddCustomRenderer(new GalreToRendererDescriptor(RendererType.FormFieldRead, xml));
            }
            xml = Properties.GetPropertyValue<string>("Write Renderer Xml", null);
            if (xml != null)
            {
                descriptor.AddCustomRenderer(new GalreToRendererDescriptor(RendererType.FormFieldWrite, xml));
            }

            return descriptor;
        }

        [XmlIgnore]
        public GalreToColumn Column { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Stored in the property bag rather than a field, so it serializes through Values and not
        /// as its own attribute.
        /// </summary>
        [XmlIgnore]
        public string Format
        {
            get
            {
                // AddProperty with a value re-registers "Format" as a string in the Appearance
                // category, so calling the setter also declares the property.
                return this.Properties.GetPropertyValue<string>("Format", null);
            }
            set
            {
                this.Properties.AddProperty("Format", typeof(string), null, "Appearance", false, value);
            }
        }

        [DefaultValue(0)]
        [XmlAttribute("index")]
        public int Index { get; set; }

        [DefaultValue(FieldOptions.None)]
        [XmlAttribute("options")]
        public FieldOptions Options { get; set; }

        /// <summary>
        /// Also written as an attribute, so on deserialization it is set before Values and a later
        /// "Label" entry in properties overrides it.
        /// </summary>
        [XmlAttribute("displayName")]
        public string DisplayName
        {
            get
            {
                // Without a Label the name is decamelized, so a name such as "FirstName" shows as
                // its split-word form; a null Name throws here.
                return this.Properties.GetPropertyValue<string>("Label", Name.Decamelize());
            }
            set
            {
                this.Properties.AddProperty("Label", typeof(string), null, "Appearance", false, value);
            }
        }

        /// <summary>
        /// A null character separates the column id from the name, so no ordinary name can make two
        /// fields collide; Column must be set or this throws.
        /// </summary>
        [XmlIgnore]
        public string UniqueId
        {
            get
            {
                return this.Column.UniqueId + '\0' + this.Name;
            }
        }

        [XmlIgnore]
        public GalreToFieldProperties Properties
        {
            get
            {
                if (_properties == null)
                    _properties = new GalreToFieldProperties();

                return _properties;
            }
        }

        /// <summary>
        /// Set only writes to properties that already exist, so AddFormFieldProperties or
        /// AddGridFieldProperties must have run or the value is dropped silently.
        /// </summary>
        public void SetRendererXml(RendererType rendererType, string value, bool isDefault)
        {
            // The prefix "Default " selects the "Default Behavior" entries; a null prefix
            // concatenates to nothing.
            string prefix = isDefault ? "Default " : null;

            switch (rendererType)
            {
                case RendererType.FormFieldCreate:
                case RendererType.FormFieldWrite:
                case RendererType.FormFieldRead:
                case RendererType.FormFieldParameter:
                    // The enum name without its "FormField" part forms the key, so
                    // RendererType.FormFieldRead writes "Read Renderer Xml".
                    this.Properties.SetPropertyValue(prefix + rendererType.ToString().Substring("FormField".Length) + " Renderer Xml", value);
                    break;
                default:
                    this.Properties.SetPropertyValue(prefix + "Renderer Xml", value);
                    break;
            }
        }

        /// <summary>
        /// Reads only the non-default renderer keys; the "Default ..." values are never returned
        /// here.
        /// </summary>
        public string GetCustomRendererXml(RendererType rendererType)
        {
            switch (rendererType)
            {
                case RendererType.FormFieldCreate:
                case RendererType.FormFieldWrite:
                case RendererType.FormFieldRead:
                case RendererType.FormFieldParameter:
                    // The key here is built from the enum name without its "FormField" part, so
                    // it matches the fixed keys such as "Read Renderer Xml" that ToDescriptor reads.
                    return this.Properties.GetPropertyValue<string>(rendererType.ToString().Substring("FormField".Length) + " Renderer Xml", null);
                case RendererType.Grid:
                default:
                    return this.Properties.GetPropertyValue<string>("Renderer Xml", null);
            }
        }

        public void SetSortable(GalreToPropertyDescriptor property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            // Sortable is tri-state, but this only ever sets True or False from the property's
            // option flag.
            if ((property.Options & PropertyOptions.Sortable) != 0)
                this.Properties.SetPropertyValue("Sortable", UnknownBoolean.True);
            else
                this.Properties.SetPropertyValue("Sortable", UnknownBoolean.False);
        }

        /// <summary>
        /// Registers every form setting with its type and category; existing values survive because
        /// AddProperty keeps the current value when it re-registers.
        /// </summary>
        public void AddFormFieldProperties()
        {
            Properties.AddProperty("Show Label", typeof(bool), "true", "Appearance", false);
            Properties.AddProperty("Is a Label", typeof(bool), "false", "Appearance", false);
            Properties.AddProperty("Label", typeof(string), null, "Appearance", false);
            Properties.AddProperty("Format", typeof(string), null, "Appearance", false);
            Properties.AddProperty("Create Renderer Xml", typeof(string), null, "Behavior", false);
            Properties.AddProperty("Read Renderer Xml", typeof(string), null, "Behavior", false);
            Properties.AddProperty("Write Renderer Xml", typeof(string), null, "Behavior", false);
            Properties.AddProperty("Parameter Renderer Xml", typeof(string), null, "Behavior", false);

            
            Properties.AddProperty("Default Create Renderer Xml", typeof(string), null, "Default Behavior", false);
            Properties.AddProperty("Default Read Renderer Xml", typeof(string), null, "Default Behavior", false);
            Properties.AddProperty("Default Write Renderer Xml", typeof(string), null, "Default Behavior", false);
            Properties.AddProperty("Default Parameter Renderer Xml", typeof(string), null, "Default Behavior", false);

        }

        /// <summary>
        /// Grid fields have a single renderer slot, read through the Grid and default cases of
        /// GetCustomRendererXml.
        /// </summary>
        public void AddGridFieldProperties()
        {
            Properties.AddProperty("Label", typeof(string), null, "Appearance", false);            
            Properties.AddProperty("Format", typeof(string), null, "Appearance", false);
            Properties.AddProperty("Sortable", typeof(UnknownBoolean), UnknownBoolean.True.ToString(), "Behavior", false);
            Properties.AddProperty("Renderer Xml", typeof(string), null, "Behavior", false);

            Properties.AddProperty("Default Renderer Xml", typeof(string), null, "Default Behavior", false);
        }

        /// <summary>
        /// Returns null for null or empty text but an empty array for malformed XML, so callers can
        /// tell "nothing stored" apart from "unreadable".
        /// </summary>
        public static GalreToField[] DeserializeArray(string text)
        {
            return DeserializeArray(text, false);
        }

        /// <summary>
        /// Pass true for throwIfError to get the serializer exception instead of the empty
        /// fallback.
        /// </summary>
        public static GalreToField[] DeserializeArray(string text, bool throwIfError)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GalreToField[]));
                using (StringReader reader = new StringReader(text))
                {
                    return (GalreToField[])serializer.Deserialize(reader);
                }
            }
            catch
            {
                if (throwIfError)
                    throw;

                return new GalreToField[0];
            }
        }

        public static GalreToField Deserialize(string text)
        {
            return Deserialize(text, false);
        }

        /// <summary>
        /// Malformed XML yields a blank field with no name rather than null unless throwIfError is
        /// true.
        /// </summary>
        public static GalreToField Deserialize(string text, bool throwIfError)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GalreToField));
                using (StringReader reader = new StringReader(text))
                {
                    return (GalreToField)serializer.Deserialize(reader);
                }
            }
            catch
            {
                if (throwIfError)
                    throw;

                return new GalreToField();
            }
        }

        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GalreToField));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                // Removes the UTF-16 declaration that StringWriter produces so the fragment can be
                // embedded; it matches only that exact header followed by the platform newline.
                return writer.ToString().Replace(@"<?xml version=""1.0"" encoding=""utf-16""?>" + Environment.NewLine, null);
            }
        }

        public static string SerializeArray(GalreToField[] fields)
        {
            if (fields == null)
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(GalreToField[]));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, fields);
                return writer.ToString().Replace(@"<?xml version=""1.0"" encoding=""utf-16""?>" + Environment.NewLine, null);
            }
        }

        /// <summary>
        /// Finds the lowest free "CustomN" starting from 1, restarting the scan after every hit, so
        /// with Custom1 and Custom2 taken it returns "Custom3"; names are matched
        /// case-insensitively.
        /// </summary>
        public static string GetNewCustomFieldName(IEnumerable<GalreToField> fields)
        {
            if (fields == null)
                throw new ArgumentNullException("fields");

            bool found = false;
            int i = 1;
            do
            {
                found = false;
                foreach (GalreToField field in fields)
                {
                    if (string.Compare(field.Name, "custom" + i, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = true;
                        i++;
                        break;
                    }
                }
            } while (found);

            return "Custom" + i;
        }

        /// <summary>
        /// Stored inverted as the Invisible flag, so the default options of None mean visible.
        /// </summary>
        [XmlIgnore]
        public bool Visible
        {
            get
            {
                return (this.Options & FieldOptions.Invisible) == 0;
            }
            set
            {
                if (!value)
                {
                    this.Options |= FieldOptions.Invisible;
                }
                else
                {
                    this.Options &= ~FieldOptions.Invisible;
                }
            }
        }

        /// <summary>
        /// Order 100 puts properties after any other elements; the getter builds a fresh array on
        /// every read, so changing its items does nothing.
        /// </summary>
        [XmlElement("properties", Order = 100)]
        public GalreToFieldProperty[] Values
        {
            get
            {
                List<GalreToFieldProperty> fields = new List<GalreToFieldProperty>();

                foreach (PropertyDescriptor descriptor in ((ICustomTypeDescriptor)this.Properties).GetProperties())
                {
                    GalreToFieldProperty @field = new GalreToFieldProperty();
                    @field.Name = descriptor.Name;
                    // The descriptor ignores the component argument, so null is enough.
                    @field.Value = descriptor.GetValue(null);

                    fields.Add(@field);
                }

                return fields.ToArray();
            }
            set
            {
                if (value != null)
                {
                    PropertyDescriptor descriptor;
                    foreach (GalreToFieldProperty @field in value)
                    {
                        // Known properties are converted to their registered type on set; unknown
                        // names are added typed by the incoming value, or as string when the value
                        // is null.
                        descriptor = this.Properties.GetProperty(@field.Name);
                        if (descriptor != null)
                        {
                            descriptor.SetValue(null, @field.Value);
                        }
                        else
                        {

                            this.Properties.AddProperty(@field.Name, @field.Value != null ? @field.Value.GetType() : typeof(string), null, null, false, @field.Value);
                        }
                    }
                }
            }
        }

        #region IComparable

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GalreToField);
        }

        /// <summary>
        /// Orders by Index only; a null, or a non-field passed through the object overload, throws
        /// instead of sorting first.
        /// </summary>
        public int CompareTo(GalreToField other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            return this.Index.CompareTo(other.Index);
        }

        #endregion
    }
}
