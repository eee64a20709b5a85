using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a GalreTo column.
    /// </summary>
    [XmlType("column")]
    public sealed class GalreToColumn : IComparable, IComparable<GalreToColumn>, IEquatable<GalreToColumn>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToColumn"/> class.
        /// </summary>
        public GalreToColumn()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToColumn"/> class.
        /// </summary>
        public GalreToColumn(int index)
        {
            // The list is created first so Fields and the field methods never see a null list.
            _fields = new List<GalreToField>();
            this.Index = index;
        }

        public GalreToColumn(GalreToColumnDescriptor column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Keeps the descriptor's index instead of renumbering. Each field's Column is set to
            // this column.
            this.Index = column.Index;
            _fields = new List<GalreToField>();
            foreach (GalreToFieldDescriptor field in column.Fields)
            {
                GalreToField fld = new GalreToField(field);
                fld.Column = this;
                _fields.Add(fld);
            }
        }

        /// <summary>
        /// Gets or sets the tab.
        /// </summary>
        /// <value>The tab.</value>
        [XmlIgnore]
        public GalreToTab Tab
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the index of the column.
        /// </summary>
        /// <value>The index of the column.</value>
        [DefaultValue(0)]
        [XmlAttribute("index")]
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        [XmlIgnore]
        public string UniqueId
        {
            get
            {
                // Gives the tab name and the index joined by '\0', which is the key
                // GalreToForm.GetColumn expects. It throws if Tab is null, as it is after
                // deserialization.
                return this.Tab.Name + "\0" + this.Index;
            }
        }

        /// <summary>
        /// Transforms this instance into a column descriptor.
        /// </summary>
        public GalreToColumnDescriptor ToDescriptor(GalreToEntityDescriptor entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            List<GalreToFieldDescriptor> fields = new List<GalreToFieldDescriptor>();
            foreach (var field in this.Fields)
            {
                fields.Add(field.ToDescriptor(entity));
            }
            return new GalreToColumnDescriptor(this.Index, fields.ToArray());
        }

        /// <summary>
        /// Moves the field up.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="field"/> is <strong>null</strong>.</para>
        /// </exception>
        public bool MoveFieldUp(GalreToField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // Relies on field.Index matching the field's position in _fields.
            if (field.Index <= 0)
            {
                return false;
            }

            // The list positions are swapped and both Index values are updated to match.
            GalreToField temp = _fields[field.Index - 1];
            _fields[field.Index - 1] = _fields[field.Index];
            _fields[field.Index] = temp;
            temp.Index = field.Index;
            field.Index = field.Index - 1;

            return true;
        }

        /// <summary>
        /// Moves the field down.
        /// </summary>
        /// <param name="field">The field.</param>
        public bool MoveFieldDown(GalreToField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // The last field cannot move down, and false is returned.
            if (field.Index >= _fields.Count - 1)
            {
                return false;
            }

            // As in MoveFieldUp, the Index values are updated.
            GalreToField temp = _fields[field.Index + 1];
            _fields[field.Index + 1] = _fields[field.Index];
            _fields[field.Index] = temp;
            temp.Index = field.Index;
            field.Index = field.Index + 1;

            return true;
        }

        public bool RemoveField(GalreToField field)
        {
            if (field == null || _fields == null)
            {
                return false;
            }
            bool removed = _fields.Remove(field);
            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].Index = i;
            }
            return removed;
        }

        public GalreToField GetField(string name)
        {
            if (name == null)
            {
                return null;
            }
            // Matching ignores case; the first match is returned.
            foreach (var field in this.Fields)
            {
                if (string.Compare(field.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return field;
                }
            }
            return null;
        }

        private List<GalreToField> _fields;

        /// <summary>
        /// Gets the fields.
        /// </summary>
        [XmlElement("field")]
        public GalreToField[] Fields
        {
            get
            {
                // Returns a copy; use AddField or RemoveField to change the column.
                return _fields.ToArray();
            }
            set
            {
                if (value == null)
                {
                    _fields.Clear();
                    return;
                }

                // Renumbers the indexes from the array position, replacing any index read from
                // XML.
                _fields = new List<GalreToField>(value);
                for (int i = 0; i < _fields.Count; i++)
                {
                    _fields[i].Index = i;
                }
            }
        }

        public void AddField(GalreToField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            field.Index = _fields.Count;
            _fields.Add(field);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GalreToColumn);
        }

        /// <summary>
        /// Compares the column to the current instance.
        /// </summary>
        /// <param name="other">The column to compare to this instance.</param>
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
        public int CompareTo(GalreToColumn other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Columns are ordered and compared by Index alone, so two different columns with the
            // same Index are equal and hash the same.
            return this.Index.CompareTo(other.Index);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Index.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:Object"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:Object"/> to compare with the current <see cref="T:Object"/>.</param>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as GalreToColumn);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GalreToColumn"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="other">The <see cref="GalreToColumn"/> to compare with the current <see cref="T:Object"/>.</param>
        public bool Equals(GalreToColumn other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            return this.Index.Equals(other.Index);
        }
    }
}
