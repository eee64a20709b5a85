using System;
using System.Collections.Generic;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;
using System.Windows.Forms.Design;
using GalreTo.Runtime;
using System.ComponentModel;
using System.Windows.Forms;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Provides a collection of <see cref="Column"/>s.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class TableColumnCollection : ColumnCollection, INameSet
    {
        Table m_table;
        /// <summary>
        /// Name lookup ignores case under the current culture, so "Id" and "ID" count as the same
        /// column and the second is not added.
        /// </summary>
        Dictionary<string, Column> m_columnMap = new Dictionary<string, Column>(StringComparer.CurrentCultureIgnoreCase);
        internal TableColumnCollection(Table table)
        : base(null)
        {
            if (table == null) throw new ArgumentNullException("table");
            m_table = table;
        }

        /// <summary>
        /// Returns the columns mapped to the property, either directly or through the first
        /// relation of a column. Only columns of this table or one of its ascendant tables are
        /// considered.
        /// </summary>
        public TableColumnCollection GetEntityColumns(Property property)
        {
            if (property == null) throw new ArgumentNullException("property");

            TableColumnCollection columns = new TableColumnCollection(m_table);
            foreach (Column column in this)
            {
                // Columns inherited from an ascendant table count as this table's columns.
                if (column.Table.IsEquivalent(m_table) || (m_table.AscendantTables[column.Table.Key] != null))
                {
                    // A direct property match is tried first. Otherwise a column whose first
                    // relation targets the property is also taken, so foreign-key columns are
                    // found by the related property.
                    if (property.IsEquivalent(column.Property))
                    {
                        columns.Add(column);
                    }
                    else if ((column.Relations.Count > 0) && property.IsEquivalent(column.Relations[0].Property))
                    {
                        columns.Add(column);
                    }
                }
            }

            // If nothing matches here, the search repeats on the base table, recursively up the
            // hierarchy. The equivalence check stops a table that is its own base from looping
            // forever.
            if ((columns.Count == 0) && (m_table.BaseTable != null) && (!m_table.BaseTable.IsEquivalent(m_table)))
            {
                columns = m_table.BaseTable.Columns.GetEntityColumns(property);
            }

            return columns;
        }

        /// <summary>
        /// The property must belong to a lightweight entity, otherwise an ArgumentException is
        /// thrown. Returns the first column matching both properties, or null if none does.
        /// </summary>
        public Column GetLightWeightColumn(Property lightweightProperty, Property property)
        {
            if (lightweightProperty == null)
            {
                throw new ArgumentNullException("lightweightProperty");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (!property.Entity.IsLightWeight)
            {
                throw new ArgumentException(null, "property");
            }

            foreach (Column column in this)
            {
                if (lightweightProperty.IsEquivalent(column.LightWeightProperty) && Property.IsEquivalent(column.Property, property))
                {
                    return column;
                }
            }

            return null;
        }
        /// <summary>
        /// Matches a view property by reference equality only. Non-view columns are skipped, and a
        /// null property matches nothing.
        /// </summary>
        public ViewColumn GetColumn(ViewProperty property)
        {
            foreach (Column column in this)
            {
                ViewColumn viewColumn = column as ViewColumn;
                if (viewColumn != null && viewColumn.ViewProperty == property)
                {
                    return viewColumn;
                }
            }

            return null;
        }
        /// <summary>
        /// Gets a column by its <paramref name="property"/> value.
        /// </summary>
        /// <param name="property">The <see cref="Property"/>.</param>
        /// <returns>A <see cref="Column"/>.</returns>
        public Column GetColumn(Property property)
        {
            // The single-argument overload reports an error through Project.Throw when zero or
            // several columns match.
            return GetColumn(property, true);
        }
        /// <summary>
        /// Gets a column by its <paramref name="property"/> value.
        /// </summary>
        /// <param name="property">The <see cref="Property"/>.</param>
        /// <param name="throwOnError">Throws an exception if no column matches the property.</param>
        /// <returns>A <see cref="Column"/>.</returns>
        public Column GetColumn(Property property, bool throwOnError)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // Exactly one match is required. Zero matches and several matches are reported with
            // different messages, and in both cases the result is null when throwOnError is false
            // or Project.Throw returns.
            ColumnCollection columns = GetEntityColumns(property);

            if (columns == null || columns.Count != 1)
            {
                if (columns == null || columns.Count == 0)
                {
                    if (throwOnError)
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, Strings.GetString("Resource_13135", property.DisplayName)));
                    }
                    return null;
                }
                if (throwOnError)
                {
                    Project.Throw(property.Project, new CodeFluentException(property, Strings.GetString("Resource_118", property.DisplayName, columns.Count)));
                }
                return null;

            }

            return columns[0];
        }
        /// <summary>
        /// Gets all the columns from the same table and based on the specified <paramref name="relation"/>.
        /// </summary>
        /// <param name="relation">The <see cref="Relation"/>.</param>
        /// <returns>A collection of columns.</returns>
        public TableColumnCollection GetRelatedEntityColumns(Relation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            // Works like GetEntityColumns, but only by relation, comparing each column's first
            // relation by reference.
            TableColumnCollection columns = new TableColumnCollection(m_table);
            foreach (Column column in this)
            {
                // Columns with no relation are skipped before Relations[0] is read.
                if (column.Relations.Count == 0)
                {
                    continue;
                }

                if (column.Table.IsEquivalent(m_table) || (m_table.AscendantTables[column.Table.Key] != null))
                {
                    if (column.Relations[0] == relation)
                    {
                        columns.Add(column);
                    }
                }
            }

            // Falls back to the base table in the same way as GetEntityColumns.
            if ((columns.Count == 0) && (m_table.BaseTable != null) && (!m_table.BaseTable.IsEquivalent(m_table)))
            {
                columns = m_table.BaseTable.Columns.GetRelatedEntityColumns(relation);
            }

            return columns;
        }
        /// <summary>
        /// Inserts an element into the <see cref="SortableBindingCollection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which column should be inserted.</param>
        /// <param name="column">The <see cref="Column"/> to insert.</param>
        protected override void InsertItem(int index, Column column)
        {
            // A column with no table is adopted by this table. A column owned by another table is
            // accepted only if that table is one of this table's ascendants.
            if (column.Table == null)
            {
                column.Table = m_table;
            }
            else
            {
                if (!column.Table.IsEquivalent(m_table) && (m_table.AscendantTables[column.Table.Key] == null))
                {
                    throw new CodeFluentInternalException("Column '" + column.DisplayName + "' in this table '" + m_table.DisplayName + "' has not the same table as his parent.");
                }
            }
            // A name is required because it is the key in the case-insensitive name map.
            if (column.Name == null)
            {
                throw new ArgumentException(Strings.GetString("Resource_129", column.GetType().FullName), "column");
            }
            Column column2;
            // A column whose name is already present is silently ignored. It is added neither to
            // the map nor to the list, so the list and the map always hold the same set of names.
            if (!m_columnMap.TryGetValue(column.Name, out column2))
            {
                m_columnMap.Add(column.Name, column);
                base.InsertItem(index, column);
            }
        }

        #region INameSet Membres

        /// <summary>
        /// Lets the code generator test whether a column name is already taken, using the same
        /// case-insensitive rule.
        /// </summary>
        bool INameSet.Contains(string name)
        {
            return this[name] != null;
        }

        #endregion
        /// <summary>
        /// Gets a column by its <paramref name="property"/> value.
        /// </summary>
        /// <param name="property">The <see cref="Property"/>.</param>
        /// <returns>A <see cref="Column"/>.</returns>
        public Column this[Property property]
        {
            get
            {
                if (property == null)
                {
                    throw new ArgumentNullException("property");
                }

                // Indexing by property throws when no single column matches, unlike
                // GetColumn(property, false).
                return GetColumn(property);
            }
        }
        /// <summary>
        /// Gets the column with the specified name.
        /// </summary>
        /// <param name="name">The name of column to find (case insensitive).</param>
        /// <returns>A <see cref="Column"/>.</returns>
        public Column this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                Column column;
                // An unknown name returns null. Only a null name throws.
                if (m_columnMap.TryGetValue(name, out column))
                {
                    return column;
                }

                return null;
            }
        }
    }
    /// <summary>
    /// Provides a unique constraint definition.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public sealed class UniqueConstraint : INamedObject, IFormattable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueConstraint"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="name">The name containing a valid table unique constraint.</param>
        public UniqueConstraint(int position, string name)
        {
            // A name wrapped in brackets, for example "[UK_Name]", has the brackets stripped to
            // give "UK_Name" and is also recorded as the PersistenceName. An unbracketed name
            // leaves PersistenceName null.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.Position = position;
            this.Name = name;
            if (Name.StartsWith("[") && Name.EndsWith("]"))
            {
                Name = Name.Substring(1, Name.Length - 2);
                PersistenceName = Name;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="UniqueConstraint"/> is a true unique constraint in physical table or not.
        /// </summary>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Minimum)]
        [DisplayName("Is True")]
        public bool IsTrue { get; internal set; }
        /// <summary>
        /// Gets the persistence name.
        /// </summary>
        /// <value>The persistence name.</value>
        [DisplayName("Persistence Name")]
        [ModelLevel(ModelLevel.Minimum)]
        [Category("Persistence")]
        public string PersistenceName { get; private set; }
        /// <summary>
        /// Gets the name of this <see cref="UniqueConstraint"/>.
        /// </summary>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Minimum)]
        [DisplayName("Name")]
        public string Name { get; private set; }
        /// <summary>
        /// Gets the position of this <see cref="UniqueConstraint"/>.
        /// </summary>
        [Category("Persistence")]
        [DisplayName("Position")]
        [ModelLevel(ModelLevel.Minimum)]
        public int Position { get; private set; }

        /// <summary>
        /// Gets the number that names the property's "uniqueConstraint_n" attribute (the position,
        /// counted from zero).
        /// </summary>
        [Browsable(false)]
        public int ZeroBasedIndex
        {
            get { return Position; }
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name + "=" + Position;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                // With no format, the object's default representation is returned, not the
                // "Name=Position" text of the override.
                return base.ToString();
            }
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
    /// <summary>
    /// Provides a reference to a table.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(GalreTo.Model.Common.Design.ModelTypeConverter))]
    [Model.Design.ModelPropertyTab]
    [DebuggerDisplay("Table={Table.FullName} Index={Index}")]
    public sealed class TableRef
    {
        /// <summary>
        /// The table reference separator.
        /// </summary>
        public const string TableRefSeparator = "$";

        private ProcedureJoinStatement m_statement;
        private int m_index;
        private Table m_table;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableRef"/> class.
        /// </summary>
        /// <param name="statement">The statement that will own this table ref.</param>
        /// <param name="table">A table.</param>
        public TableRef(ProcedureJoinStatement statement, Table table)
        {
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            OwnerStatement = statement;
            Table = table;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return TableFullName;
        }
        /// <summary>
        /// Gets the full name of this table reference (i.e. will be same as <c>Table.FullName</c> with hash reference mechanism).
        /// </summary>
        [Category("Persistence")]
        [DisplayName("Table Full Name")]
        [ModelLevel(ModelLevel.Minimum)]
        public string TableFullName
        {
            get
            {
                // Index distinguishes several references to one table within the same join. Index
                // 0 gives "[Customer]"; index 2 gives "[Customer$2]".
                if (this.Index == 0)
                {
                    return "[" + this.Table.Name + "]";
                }
                else
                {
                    return "[" + this.Table.Name + TableRefSeparator + this.Index + "]";
                }
            }
        }
        /// <summary>
        /// Gets the statement.
        /// </summary>
        /// <value>The statement.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Minimum)]
        [DisplayName("Owner Statement")]
        public ProcedureJoinStatement OwnerStatement
        {
            get
            {
                return m_statement;
            }
            internal set
            {
                m_statement = value;
            }
        }
        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        [ModelLevel(ModelLevel.Minimum)]
        [Category("Persistence")]
        public int Index
        {
            get
            {
                return m_index;
            }
            internal set
            {
                m_index = value;
            }
        }
        /// <summary>
        /// Gets the referenced table.
        /// </summary>
        [ModelLevel(ModelLevel.Minimum)]
        [Category("Persistence")]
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
    }
    /// <summary>
    /// Provides an instance of a <see cref="Column"/>.
    /// </summary>
    [DebuggerDisplay("Column={Column.FullName} TableRef={TableRef}")]
    [System.ComponentModel.TypeConverter(typeof(GalreTo.Model.Common.Design.ModelTypeConverter))]
    [Model.Design.ModelPropertyTab]
    public sealed class TableRefColumn : IFullNamedObject, GalreTo.Runtime.Design.IDisplayable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TableRefColumn"/> class.
        /// </summary>
        /// <param name="column">The referenced column.</param>
        public TableRefColumn(Column column)
            : this(column, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableRefColumn"/> class.
        /// </summary>
        /// <param name="column">The referenced column.</param>
        /// <param name="tableRef">The table reference.</param>
        public TableRefColumn(Column column, TableRef tableRef)
        {
            // The table reference is optional. Without it, FullName falls back to the column's own
            // full name.
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            this.Column = column;
            this.TableRef = tableRef;
            if (TableRef != null)
            {
                ViewColumn columnView = column as ViewColumn;
                // A view column that simply re-exposes a column already bound to the same table is
                // accepted even though its own Table differs.
                if (columnView != null     // is a view column
                    && columnView.Expression != null // expression defined
                    && columnView.Expression.RefColumn != null  // expression is a simple column
                    && columnView.Expression.RefColumn.TableRef != null // table ref column
                    && columnView.Expression.RefColumn.TableRef.Table == TableRef.Table) // same table of course
                {
                    return;
                }

                // Otherwise the column must belong to exactly the referenced table, compared by
                // reference.
                if (this.TableRef.Table != column.Table)
                {
                    throw new ArgumentException(Strings.GetString("Resource_146", tableRef.TableFullName, column.FullName), "column");
                }
            }
        }
        /// <summary>
        /// Gets the referenced table reference.
        /// </summary>
        [Category("Persistence")]
        [Description("Defines this table reference. Used mostly for debugging purposes.")]
        [DisplayName("Table Reference")]
        [ModelLevel(ModelLevel.Minimum)]
        public TableRef TableRef { get; internal set; }
        /// <summary>
        /// Gets the referenced column.
        /// </summary>
        /// <value>The column.</value>
        [Category("Persistence")]
        [Description("Defines the column referenced. Used mostly for debugging purposes.")]
        [DisplayName("Column")]
        [ModelLevel(ModelLevel.Minimum)]
        public Column Column { get; private set; }
        /// <summary>
        /// Gets this table reference display name.
        /// </summary>
        [DisplayName("Display Name")]
        [Category("Persistence")]
        [Description("Defines this table reference display name. Used mostly for debugging purposes.")]
        [ModelLevel(ModelLevel.Hidden)]
        public string DisplayName { get { return FullName; } }
        /// <summary>
        /// Gets this table reference full name.
        /// </summary>
        [Description("Defines this table reference full name. Used mostly for debugging purposes.")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Minimum)]
        [DisplayName("Full Name")]
        public string FullName
        {
            get
            {
                if (TableRef == null)
                {
                    return Column.FullName;
                }
                return TableRef + "." + Column.Name + "]";
            }
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return FullName;
        }
    }
}
