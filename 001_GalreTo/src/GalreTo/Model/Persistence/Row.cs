/*
 * Models one row of table data as a collection of named cells, linked to a Table and an Instance
 * by the owning RowCollection through the internal setters. Assigning a table checks every cell
 * name against that table's columns. DisplayName and KeyCells are rebuilt from the cells on each
 * read, and the project is reached through the instance.
 */
using System;
using System.Runtime.CompilerServices;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Naming;
using System.Diagnostics;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using CollectionEditor = GalreTo.Runtime.Design.ReadOnlyCollectionEditor;
using System.Drawing.Design;
using GalreTo.Model.Common.Design;
using System.Text;
using GalreTo.Model.Resources;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a row in tables manipulated by the holding instance.
    /// </summary>
    /// <example>A <b>row</b> that contains all the <b>cell</b> values of a table named <i>CustomerAddress</i>.<br/>
    /// <img src="../images/databaserow.gif" alt="A database row example"/></example>
    [ModelPropertyTab]
    [DebuggerDisplay("{DisplayName}")]
    [TypeConverter(typeof(ModelTypeConverter))]
    public class Row : IDisplayNamedObject, IProjectNode, IFormattable
    {
        private EventHandler<KeyChangedEventArgs<string>> m_keyChanged;
        private Table m_table;
        private Instance m_instance;
        private CellCollection m_cells;

        public Row()
        {
            // The collection is created with this row as owner, so Cells is never null on a
            // constructed row.
            Cells = new CellCollection(this);
        }

        /// <summary>
        /// Occurs when the key has changed.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs<string>> KeyChanged
        {
            // Synchronized locks on this row instance, so concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_keyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_keyChanged -= value;
            }
        }

        [DisplayName("Table")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Referenced)]
        public Table Table
        {
            get
            {
                return m_table;
            }
            internal set
            {
                // The field is stored before validation, so if the check below throws the row
                // still refers to the new table. Null skips validation, which is how removal from
                // a collection detaches the row.
                m_table = value;
                if (m_table != null)
                {
                    foreach (Cell cell in Cells)
                    {
                        // A null column lookup means the table has no column with the cell's name;
                        // the first such cell throws an exception naming both.
                        if (m_table.Columns[cell.Name] == null)
                        {
                            throw new CodeFluentException(m_table, SR.DataRowTableDoesntContainCell(m_table.Name, cell.Name));
                        }
                    }
                }
            }
        }

        [Description("Defines this row display name. Used mostly for debugging purposes.")]
        [ModelLevel(ModelLevel.Serializable)]
        [Category("Document Object Model")]
        [DisplayName("Display Name")]
        public string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Separators go only between name/value pairs, never before the first one.
                foreach (Cell cell in Cells)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Strings.SPACESEPARATOR);
                    }
                    sb.Append(cell.Name);
                    sb.Append(Strings.EQUALITY);
                    sb.Append(cell.Value);
                }
                // Example: table Address with cells Id 1 and City Paris gives Address, the
                // separators, Id, equality, 1, space, City, equality, Paris, then the closing
                // parenthesis; with no table the prefix is "null".
                return (Table == null ? "null" : Table.Name) + Strings.SPACESEPARATOR + Strings.SEPARATOR + sb.ToString() + Strings.CLOSEPARENTHESIS;
            }
            set
            {
                // The value is computed from the cells, so assignment is rejected.
                throw new NotSupportedException();
            }
        }

        [Category("Model")]
        [ModelLevel(ModelLevel.Referenced)]
        [DisplayName("Instance")]
        public Instance Instance
        {
            get
            {
                return m_instance;
            }
            internal set
            {
                m_instance = value;
            }
        }

        [Editor(typeof(CollectionEditor), typeof(UITypeEditor))]
        [DisplayName("Cells")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Referenced)]
        public CellCollection Cells
        {
            get
            {
                return m_cells;
            }
            private set
            {
                m_cells = value;
            }
        }

        [DisplayName("Key Cells")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Referenced)]
        public CellCollection KeyCells
        {
            get
            {
                // A new collection owned by no row is built on each read, so changing the result
                // leaves this row's Cells unchanged.
                CellCollection keyCells = new CellCollection((Row)null);

                foreach (Cell cell in Cells)
                {
                    if (cell.IsKey)
                    {
                        keyCells.Add(cell);
                    }
                }
                return keyCells;
            }
        }

        protected void OnKeyChanged(string oldKey)
        {
            // The local copy keeps a handler removed on another thread between the check and the
            // call from causing a null invocation.
            EventHandler<KeyChangedEventArgs<string>> h = m_keyChanged;
            if (h != null)
            {
                h(this, new KeyChangedEventArgs<string>(oldKey));
            }
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to object's default type name; any other format
            // goes to ConvertUtilities.Format.
            if (string.IsNullOrEmpty(format))
                return base.ToString();
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #region IProjectNode Members

        Project IProjectNode.Project
        {
            get
            {
                // A row not attached to an instance has no project.
                if (Instance != null)
                    return Instance.Project;
                return null;
            }
        }

        #endregion

    }
}
