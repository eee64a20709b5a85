using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// A view of a list: the fields it shows and how an entity fills a row. Generated views override <see cref="SetRowValues"/>.
    /// </summary>
    [XmlType("View")]
    public class View
    {
        private readonly List<FieldRef> _viewFields = new List<FieldRef>();

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlArray("ViewFields")]
        [XmlArrayItem("FieldRef")]
        public FieldRef[] ViewFields
        {
            get
            {
                return _viewFields.ToArray();
            }
            set
            {
                _viewFields.Clear();
                if (value != null)
                {
                    _viewFields.AddRange(value);
                }
            }
        }

        public void AddFieldRef(FieldRef fieldRef)
        {
            if (fieldRef == null)
                throw new ArgumentNullException("fieldRef");

            _viewFields.Add(fieldRef);
        }

        /// <summary>
        /// Fills a row with the values of an entity. The base view sets nothing.
        /// </summary>
        public virtual void SetRowValues(IGalreToEntity entity, Row row)
        {
        }

        /// <summary>
        /// Adds one row per entity of a collection to the data.
        /// </summary>
        public virtual void AddRows(Data data, IEnumerable collection)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (collection == null)
                return;

            foreach (object item in collection)
            {
                IGalreToEntity entity = item as IGalreToEntity;
                if (entity == null)
                    continue;

                Row row = new Row();
                SetRowValues(entity, row);
                data.Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes a flags value as a multi-choice value: the shown text of each set flag, as ";#A;#B;#".
        /// </summary>
        /// <param name="value">The flags enumeration value.</param>
        /// <param name="mappings">The enumeration value names to their shown texts.</param>
        public static object GetFlags(object value, IDictionary mappings)
        {
            if (value == null)
                return null;

            Enum e = value as Enum;
            if (e == null)
                return value;

            long bits = Convert.ToInt64(value);
            StringBuilder sb = new StringBuilder();
            foreach (object flag in Enum.GetValues(value.GetType()))
            {
                long flagBits = Convert.ToInt64(flag);
                if (flagBits == 0 || (bits & flagBits) != flagBits)
                    continue;

                string name = flag.ToString();
                object text = mappings != null ? mappings[name] : null;
                sb.Append(";#");
                sb.Append(text != null ? text.ToString() : name);
            }

            if (sb.Length == 0)
                return string.Empty;

            sb.Append(";#");
            return sb.ToString();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
