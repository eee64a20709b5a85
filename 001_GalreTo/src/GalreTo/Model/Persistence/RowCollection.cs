/*
 * Keeps rows in a sortable binding list owned by either a Table or an Instance, chosen by
 * constructor. Inserting stamps that owner onto the row, which for a table validates the row's
 * cells against its columns; removing clears the link again.
 */
using System.ComponentModel;
using GalreTo.Runtime.Design;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a collection of rows with convenient methods and properties.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class RowCollection : SortableBindingList<Row>
    {
        private Instance m_instance;
        private Table m_table;

        internal RowCollection(Table table)
        {
            Table = table;
        }

        internal RowCollection(Instance table)
        {
            Instance = table;
        }

        public Instance Instance
        {
            get
            {
                return m_instance;
            }
            private set
            {
                m_instance = value;
            }
        }

        public Table Table
        {
            get
            {
                return m_table;
            }
            private set
            {
                m_table = value;
            }
        }

        protected override void InsertItem(int index, Row item)
        {
            // The row's table is set before the row is inserted. If the table check throws, the
            // row is not added to the list.
            if (Table != null)
            {
                // Assigning Table runs the row's column check, so a row with a cell unknown to
                // this table throws here.
                item.Table = Table;
            }
            if (Instance != null)
            {
                item.Instance = Instance;
            }
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // Captured first because after base.RemoveItem the index points at another row or is
            // out of range.
            Row datarow = this[index];
            base.RemoveItem(index);
            if (Table != null)
            {
                // Only the link this collection set is cleared; a table-owned collection leaves
                // Instance untouched, and vice versa.
                datarow.Table = null;
            }
            if (Instance != null)
            {
                datarow.Instance = null;
            }
        }
    }
}
