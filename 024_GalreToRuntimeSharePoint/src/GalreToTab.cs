using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using GalreTo.Runtime.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a GalreTo tab.
    /// </summary>
    [XmlType("tab")]
    public sealed class GalreToTab : IProjectObject, IComparable, IComparable<GalreToTab>, IEquatable<GalreToTab>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToTab"/> class.
        /// </summary>
        public GalreToTab()
            : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToTab"/> class.
        /// </summary>
        public GalreToTab(string name)
        {
            // The list is created before anything else so Columns and the column methods never see
            // a null list after deserialization.
            _columns = new List<GalreToColumn>();
            this.Name = name;
        }

        /// <summary>
        /// Builds a tab from a descriptor, using its display name as Name. Each new column's Tab is
        /// set so that UniqueId works.
        /// </summary>
        public GalreToTab(GalreToTabDescriptor tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            // Index and Form are not set here.
            this.Name = tab.DisplayName;
            _columns = new List<GalreToColumn>();
            foreach (GalreToColumnDescriptor column in tab.Columns)
            {
                GalreToColumn col = new GalreToColumn(column);
                col.Tab = this;
                _columns.Add(col);
            }
        }

        // the project
        private GalreToProjectDescriptor _project;

        /// <summary>
        /// Gets the project.
        /// </summary>
        [XmlIgnore]
        public GalreToProjectDescriptor Project
        {
            get
            {
                return _project;
            }
            internal set
            {
                _project = value;
            }
        }

        /// <summary>
        /// Gets or sets the form.
        /// </summary>
        /// <value>The form.</value>
        [XmlIgnore]
        public GalreToForm Form
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the tab.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the index of the tab.
        /// </summary>
        [XmlElement("index")]
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of tab in the form.
        /// </summary>
        [XmlIgnore]
        public int FormTabsCount
        {
            get;
            set;
        }

        private List<GalreToColumn> _columns;

        /// <summary>
        /// Gets the columns.
        /// </summary>
        [XmlElement("column")]
        public GalreToColumn[] Columns
        {
            get
            {
                // Returns a copy, so changing the array does not change the tab.
                return _columns.ToArray();
            }
            set
            {
                // A null array clears the list in place so _columns is never null.
                if (value == null)
                {
                    _columns.Clear();
                    return;
                }

                // Indexes are renumbered from the array position, so column indexes from XML are
                // replaced by 0, 1, 2 and so on.
                _columns = new List<GalreToColumn>(value);
                for (int i = 0; i < _columns.Count; i++)
                {
                    _columns[i].Index = i;
                }
            }
        }

        /// <summary>
        /// Transforms this instance into a tab descriptor.
        /// </summary>
        public GalreToTabDescriptor ToDescriptor(GalreToEntityDescriptor entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            List<GalreToColumnDescriptor> columns = new List<GalreToColumnDescriptor>();
            foreach (GalreToColumn column in this.Columns)
            {
                columns.Add(column.ToDescriptor(entity));
            }

            // The tab name is used for both of the descriptor's name arguments.
            var result = new GalreToTabDescriptor(Name, Name, columns.ToArray());
            return result;
        }

        public GalreToColumn AddNewColumn()
        {
            // The new index is the current count, so it is correct only if existing indexes run
            // from 0 with no gaps. The new column's Tab is set so that UniqueId works.
            GalreToColumn newColumn = new GalreToColumn(this.Columns.Length);
            newColumn.Tab = this;
            _columns.Add(newColumn);
            return newColumn;
        }

        public bool MoveColumnLeft(GalreToColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Relies on column.Index matching the column's position in _columns.
            if (column.Index <= 0)
            {
                return false;
            }

            // The list positions are swapped and both Index values are updated, since UniqueId and
            // GetColumn use Index.
            GalreToColumn temp = _columns[column.Index - 1];
            _columns[column.Index - 1] = _columns[column.Index];
            _columns[column.Index] = temp;
            temp.Index = column.Index;
            _columns[temp.Index - 1].Index = temp.Index - 1;

            return true;
        }

        public bool MoveColumnRight(GalreToColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // The last column cannot move right, and false is returned.
            if (column.Index >= _columns.Count - 1)
            {
                return false;
            }

            // The list positions are swapped and both Index values are updated.
            GalreToColumn temp = _columns[column.Index + 1];
            _columns[column.Index + 1] = _columns[column.Index];
            _columns[column.Index] = temp;
            temp.Index = column.Index;
            _columns[temp.Index + 1].Index = temp.Index + 1;

            return true;
        }

        public bool RemoveColumn(GalreToColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Remove matches by Equals, which for columns compares Index, so the first column with
            // the same Index is removed, which may not be the column passed in. The remaining
            // indexes are renumbered.
            bool removed = _columns.Remove(column);
            for (int i = 0; i < _columns.Count; i++)
            {
                _columns[i].Index = i;
            }
            return removed;
        }

        public void AddColumn(GalreToColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            _columns.Add(column);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GalreToTab);
        }

        /// <summary>
        /// Compares the tab to the current instance.
        /// </summary>
        /// <param name="other">The tab to compare to this instance.</param>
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
        public int CompareTo(GalreToTab other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // A tab with a null name sorts first. Otherwise tabs are ordered by Index, not by
            // name.
            if (this.Name == null)
            {
                return -1;
            }
            return this.Index.CompareTo(other.Index);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Name == null)
            {
                return base.GetHashCode();
            }
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:Object"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:Object"/> to compare with the current <see cref="T:Object"/>.</param>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as GalreToTab);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GalreToTab"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="other">The <see cref="GalreToTab"/> to compare with the current <see cref="T:Object"/>.</param>
        public bool Equals(GalreToTab other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            
            // A tab with a null name is equal to nothing. Equality uses the name with case, while
            // sorting uses Index, so the two can disagree.
            if (this.Name == null)
            {
                return false;
            }
            return this.Name.Equals(other.Name);
        }
    }
}
