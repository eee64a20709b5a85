using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// One value of a data row: the column it goes in (by name), the value and whether the column
    /// is part of the row's key. The instance producers write rows cell by cell.
    /// </summary>
    public sealed class Cell
    {
        /// <summary>
        /// Initializes a cell.
        /// </summary>
        public Cell(string name, object value, bool isKey)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            Value = value;
            IsKey = isKey;
        }

        /// <summary>
        /// Gets the name of the column the value goes in.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the value (null for a database null).
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether the column is part of the row's key.
        /// </summary>
        public bool IsKey { get; private set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    /// <summary>
    /// The cells of a data row or of an instance value, in the order they were added; a name
    /// appears once.
    /// </summary>
    public sealed class CellCollection : Collection<Cell>
    {
        private readonly object _owner;

        /// <summary>
        /// Initializes the cells of a row (null for a free-standing list, such as a row's key cells).
        /// </summary>
        public CellCollection(Row row)
        {
            _owner = row;
        }

        /// <summary>
        /// Initializes the cells an instance value gives its rows.
        /// </summary>
        public CellCollection(InstanceValue value)
        {
            _owner = value;
        }

        /// <summary>
        /// Gets the row or the instance value the cells belong to, or null.
        /// </summary>
        [Browsable(false)]
        public object Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Gets the cell of a column, or null.
        /// </summary>
        public Cell this[string name]
        {
            get
            {
                if (name == null)
                    return null;

                foreach (Cell cell in this)
                {
                    if (string.Equals(cell.Name, name, StringComparison.OrdinalIgnoreCase))
                        return cell;
                }

                return null;
            }
        }

        /// <summary>
        /// Adds a cell, replacing the cell of the same column.
        /// </summary>
        protected override void InsertItem(int index, Cell item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Cell existing = this[item.Name];
            if (existing != null)
            {
                int at = IndexOf(existing);
                SetItem(at, item);
                return;
            }

            base.InsertItem(index, item);
        }
    }
}
