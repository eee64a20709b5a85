using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// A field of a list, written as a SharePoint Field element. Name is the field's name in the list,
    /// ColName the entity property it reads and writes. The flags are the texts "TRUE"/"true" or absent.
    /// </summary>
    public class Field
    {
        private readonly List<Choice> _choices = new List<Choice>();

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ColName { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the field's <see cref="FieldType"/>.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string ReadOnly { get; set; }

        [XmlAttribute]
        public string Required { get; set; }

        [XmlAttribute]
        public string PrimaryKey { get; set; }

        [XmlAttribute]
        public string RichText { get; set; }

        [XmlAttribute]
        public string Format { get; set; }

        [XmlAttribute]
        public string Percentage { get; set; }

        [XmlAttribute]
        public string Decimals { get; set; }

        [XmlAttribute]
        public string StorageTZ { get; set; }

        [XmlAttribute]
        public string Min { get; set; }

        [XmlAttribute]
        public string Max { get; set; }

        /// <summary>
        /// Gets or sets the name of the list a lookup field reads from.
        /// </summary>
        [XmlAttribute]
        public string List { get; set; }

        /// <summary>
        /// Gets or sets the field of the lookup list that is shown.
        /// </summary>
        [XmlAttribute]
        public string ShowField { get; set; }

        [XmlElement]
        public string Default { get; set; }

        [XmlArray("CHOICES")]
        [XmlArrayItem("CHOICE")]
        public Choice[] Choices
        {
            get
            {
                return _choices.Count == 0 ? null : _choices.ToArray();
            }
            set
            {
                _choices.Clear();
                if (value != null)
                {
                    _choices.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Adds a choice of an enumeration field.
        /// </summary>
        /// <param name="enumValue">The name of the enumeration value, as the entity stores it.</param>
        /// <param name="numericValue">The numeric value of the enumeration value.</param>
        /// <param name="value">The text shown for the choice.</param>
        public void AddChoice(string enumValue, object numericValue, string value)
        {
            Choice choice = new Choice();
            choice.EnumValue = enumValue;
            choice.NumericValue = numericValue == null ? null : numericValue.ToString();
            choice.Value = value;
            _choices.Add(choice);
        }

        internal bool IsTrue(string flag)
        {
            return string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A choice of a choice field: the text shown (<see cref="Value"/>) for an enumeration value (<see cref="EnumValue"/>).
    /// </summary>
    public class Choice
    {
        [XmlText]
        public string Value { get; set; }

        [XmlIgnore]
        public string EnumValue { get; set; }

        [XmlIgnore]
        public string NumericValue { get; set; }
    }

    /// <summary>
    /// A reference from a view to a list field, written as a FieldRef element.
    /// </summary>
    public class FieldRef
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
