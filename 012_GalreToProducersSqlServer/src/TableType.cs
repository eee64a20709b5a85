using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Design;
using GalreTo.Model.Design;
using System.Drawing.Design;
using Column = GalreTo.Model.Persistence.Column;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Define a database table type.
    /// </summary>
    public sealed class TableType : IXmlElementOwner
    {
        /// <summary>
        /// The <see cref="Node" /> associated to this instance.
        /// </summary>
        /// <value>The <see cref="Node" /> associated to this instance.</value>
        public Node Node { get; private set; }

        /// <summary>
        /// Gets or sets the name of the table type.
        /// </summary>
        /// <value>
        /// The name of the table type.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the owner of the table type.
        /// </summary>
        /// <value>
        /// The owner of the table type.
        /// </value>
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the parameter of the table type.
        /// </summary>
        /// <value>
        /// The parameter of the table type.
        /// </value>
        public Parameter Parameter { get; set; }

        /// <summary>
        /// Gets or sets the column of the table type.
        /// </summary>
        /// <value>
        /// The column of the table type.
        /// </value>
        public IEnumerable<Column> Columns { get; set; }

        /// <summary>
        /// Looks up a column by name, ignoring case with an ordinal comparison, so "ID" and "Id"
        /// match. Returns null when no columns are set, the name is null or nothing matches.
        /// </summary>
        public Column GetColumn(string name)
        {
            if (this.Columns == null || name == null)
            {
                return null;
            }
            foreach (Column column in this.Columns)
            {
                // The first match wins, so if two columns differ only by case the later one can
                // never be returned.
                if (string.Compare(column.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return column;
                }
            }
            return null;
        }

        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                // When the parameter is bound to a column that has a property, only that
                // property's elements are exposed and the Columns list is ignored entirely.
                if (this.Parameter != null && this.Parameter.Column != null && this.Parameter.Column.Property != null)
                {
                    return ((IXmlElementOwner)this.Parameter.Column.Property).Elements;
                }
                else
                {
                    if (this.Columns == null)
                    {
                        // With no parameter property and no columns, callers get an empty array
                        // rather than null, so lookups over the elements can iterate without a
                        // null check.
                        return new XmlElement[0];
                    }
                    // Elements are gathered in column order, so attribute lookups that stop at the
                    // first non-default value favour earlier columns.
                    List<XmlElement> elements = new List<XmlElement>();
                    foreach (Column column in this.Columns)
                    {
                        IXmlElementOwner owner = column.Property;
                        // Columns without a property contribute nothing instead of failing.
                        if (owner != null)
                        {
                            elements.AddRange(owner.Elements);
                        }
                    }
                    return elements.ToArray();
                }
            }
        }
    }
}
