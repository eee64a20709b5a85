/*
 * Wraps the elements of a pivot XML document as read-only objects for PivotRunner: tables with
 * their columns, table types, views, procedures, functions and constraints. Each property reads
 * its XML attribute on every access and falls back to a fixed default when the attribute is
 * missing. Column lists are the exception: they are gathered on first use and cached. Full names
 * are built and compared through the runner, so case rules follow Runner.StringComparison. Column
 * wrappers check themselves against existing database columns: IsEquivalent tells whether anything
 * differs, NeedsToBeRecreated whether ALTER COLUMN is enough, and BuildFullTypeName spells out the
 * SQL type text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// Kind of a constraint of a pivot document ("type" attribute). The producer writes unique
    /// keys as UniqueKey, the runner reads them as Unique: the same value.
    /// </summary>
    public enum PivotRunnerConstraintType
    {
        Unknown = 0,
        PrimaryKey = 1,
        ForeignKey = 2,
        Unique = 3,
        /// <summary>
        /// An alias of Unique, so both names read from a document give the value 3 and compare
        /// equal.
        /// </summary>
        UniqueKey = Unique,
    }

    /// <summary>
    /// Base of the objects read from one element of a pivot document: name, schema, optional
    /// schema owner and, for code objects, the definition held as element text.
    /// </summary>
    public abstract class PivotRunnerObject
    {
        protected PivotRunnerObject(PivotRunner runner, XmlElement element)
        {
            // Both arguments are required, because every property reads from the element and
            // FullName needs the runner.
            if (runner == null)
                throw new ArgumentNullException("runner");

            if (element == null)
                throw new ArgumentNullException("element");

            Runner = runner;
            Element = element;
        }

        public PivotRunner Runner { get; private set; }

        public XmlElement Element { get; private set; }

        public virtual string Name
        {
            // Read on every access; the object caches no value.
            get { return Element.GetAttribute<string>("name", null); }
        }

        public virtual string Schema
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("schema", null), true); }
        }

        public virtual string SchemaOwner
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("schemaOwner", null), true); }
        }

        public virtual string FullName
        {
            // The runner combines schema and name, so every object's full name follows the same
            // format and schema handling.
            get { return Runner.GetFullName(Schema, Name); }
        }

        public virtual string Definition
        {
            // InnerText joins all descendant text, so a definition split across child nodes or
            // CDATA sections comes back as one string.
            get { return ConvertUtilities.Nullify(Element.InnerText, true); }
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    public class PivotRunnerView : PivotRunnerObject
    {
        public PivotRunnerView(PivotRunner runner, XmlElement element)
            : base(runner, element)
        {
        }
    }

    public class PivotRunnerProcedure : PivotRunnerObject
    {
        public PivotRunnerProcedure(PivotRunner runner, XmlElement element)
            : base(runner, element)
        {
        }
    }

    public class PivotRunnerFunction : PivotRunnerObject
    {
        public PivotRunnerFunction(PivotRunner runner, XmlElement element)
            : base(runner, element)
        {
        }
    }

    /// <summary>
    /// A table of a pivot document with its column elements.
    /// </summary>
    public class PivotRunnerTable : PivotRunnerObject
    {
        /// <summary>
        /// Null until Columns first runs; after that the list reflects the element as it was at
        /// that moment.
        /// </summary>
        private List<PivotRunnerColumn> _columns;

        public PivotRunnerTable(PivotRunner runner, XmlElement element)
            : base(runner, element)
        {
        }

        public virtual IList<PivotRunnerColumn> Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new List<PivotRunnerColumn>();
                    // Only direct child column elements with a name attribute count, taken in
                    // document order; unnamed ones are skipped.
                    foreach (XmlElement element in Element.SelectNodes("column[@name]"))
                    {
                        _columns.Add(new PivotRunnerColumn(this, element));
                    }
                }
                return _columns;
            }
        }

        public virtual PivotRunnerColumn GetColumn(string name)
        {
            foreach (PivotRunnerColumn column in Columns)
            {
                // A linear search that returns the first match, or null when there is none. The
                // runner's comparison decides whether case matters.
                if (string.Compare(column.Name, name, Runner.StringComparison) == 0)
                    return column;
            }
            return null;
        }
    }

    /// <summary>
    /// A user-defined table type of a pivot document.
    /// </summary>
    public class PivotRunnerTableType : PivotRunnerObject
    {
        private List<PivotRunnerTableTypeColumn> _columns;

        public PivotRunnerTableType(PivotRunner runner, XmlElement element)
            : base(runner, element)
        {
        }

        public virtual IList<PivotRunnerTableTypeColumn> Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new List<PivotRunnerTableTypeColumn>();
                    // Same selection rule as for table columns: named direct children, in document
                    // order.
                    foreach (XmlElement element in Element.SelectNodes("column[@name]"))
                    {
                        _columns.Add(new PivotRunnerTableTypeColumn(this, element));
                    }
                }
                return _columns;
            }
        }

        public virtual PivotRunnerTableTypeColumn GetColumn(string name)
        {
            foreach (PivotRunnerTableTypeColumn column in Columns)
            {
                if (string.Compare(column.Name, name, Runner.StringComparison) == 0)
                    return column;
            }
            return null;
        }
    }

    /// <summary>
    /// Column of a table type: name, SQL type and nullability.
    /// </summary>
    public class PivotRunnerTableTypeColumn
    {
        public PivotRunnerTableTypeColumn(PivotRunnerTableType type, XmlElement element)
        {
            Type = type;
            Element = element;
        }

        public PivotRunnerTableType Type { get; private set; }

        public XmlElement Element { get; private set; }

        public virtual string Name
        {
            get { return Element.GetAttribute<string>("name", null); }
        }

        public virtual string TypeName
        {
            get { return Element.GetAttribute<string>("type", null); }
        }

        public virtual int Size
        {
            // 0 stands for no size given, which makes IsSameType skip the length check.
            get { return Element.GetAttribute("size", 0); }
        }

        public virtual int Precision
        {
            // -1 marks a missing precision or scale, which keeps it distinct from a real scale of
            // 0.
            get { return Element.GetAttribute("precision", -1); }
        }

        public virtual int Scale
        {
            get { return Element.GetAttribute("scale", -1); }
        }

        public virtual bool IsNullable
        {
            // A missing nullable attribute means NOT NULL.
            get { return Element.GetAttribute("nullable", false); }
        }

        /// <summary>
        /// The explicit "sqlType", else the type with its size or precision and scale, for
        /// example "nvarchar(50)", "nvarchar(max)" or "decimal(18, 2)".
        /// </summary>
        public virtual string FullTypeName
        {
            // Uses the table column's helper, so both kinds of column spell types the same way.
            get { return PivotRunnerColumn.BuildFullTypeName(Element.GetAttribute<string>("sqlType", null), TypeName, Size, Precision, Scale); }
        }

        public virtual bool IsEquivalent(SqlTableTypeColumn column)
        {
            if (column == null)
                return false;

            // Uses the same type test as table columns, plus nullability; identity and computed
            // text are not checked for table types.
            return PivotRunnerColumn.IsSameType(TypeName, Size, Precision, Scale, column.GalreToType, column.MaxLength) && IsNullable == column.IsNullable;
        }
    }

    /// <summary>
    /// Column of a pivot table, as the pivot script producer wrote it.
    /// </summary>
    public class PivotRunnerColumn
    {
        public PivotRunnerColumn(PivotRunnerTable table, XmlElement element)
        {
            Table = table;
            Element = element;
        }

        public PivotRunnerTable Table { get; private set; }

        public XmlElement Element { get; private set; }

        public virtual string Name
        {
            get { return Element.GetAttribute<string>("name", null); }
        }

        public virtual string TypeName
        {
            get { return Element.GetAttribute<string>("type", null); }
        }

        public virtual int Size
        {
            get { return Element.GetAttribute("size", 0); }
        }

        public virtual int Precision
        {
            get { return Element.GetAttribute("precision", -1); }
        }

        public virtual int Scale
        {
            get { return Element.GetAttribute("scale", -1); }
        }

        public virtual bool IsNullable
        {
            get { return Element.GetAttribute("nullable", false); }
        }

        public virtual bool IsIdentity
        {
            get { return Element.GetAttribute("identity", false); }
        }

        public virtual bool IsRowGuid
        {
            get { return Element.GetAttribute("rowguid", false); }
        }

        public virtual bool IsRowVersion
        {
            get
            {
                // timestamp and rowversion are synonyms in SQL Server, so either name marks the
                // column.
                return string.Compare(TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(TypeName, "rowversion", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public virtual string ComputedText
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("computedText", null), true); }
        }

        public virtual string DefaultName
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("defaultName", null), true); }
        }

        public virtual string DefaultValue
        {
            // Read as written, without the Nullify step that DefaultName gets.
            get { return Element.GetAttribute<string>("defaultValue", null); }
        }

        public virtual bool IsDefaultValueFormula
        {
            get { return Element.GetAttribute("defaultValueIsFormula", false); }
        }

        public virtual string FullTypeName
        {
            get { return BuildFullTypeName(Element.GetAttribute<string>("sqlType", null), TypeName, Size, Precision, Scale); }
        }

        internal static string BuildFullTypeName(string sqlType, string typeName, int size, int precision, int scale)
        {
            // An explicit sqlType takes precedence and is returned unchanged.
            if (!string.IsNullOrEmpty(sqlType))
                return sqlType;

            // The name is lower-cased only for matching, so the returned text keeps the caller's
            // casing. A null name falls through and returns null.
            switch (typeName == null ? null : typeName.ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "nchar":
                case "nvarchar":
                case "binary":
                case "varbinary":
                    // For example, nvarchar with size 50 gives nvarchar(50), while a size of 0, -1
                    // or int.MaxValue gives nvarchar(max).
                    return typeName + "(" + (size <= 0 || size == int.MaxValue ? "max" : size.ToString()) + ")";

                case "decimal":
                case "numeric":
                    // The precision form applies only when precision is positive. A missing scale
                    // of -1 becomes 0, so precision 18 without a scale gives decimal(18, 0); with
                    // no precision the result is plain decimal.
                    if (precision > 0)
                        return typeName + "(" + precision + ", " + Math.Max(scale, 0) + ")";
                    break;
            }
            return typeName;
        }

        internal static bool IsSameType(string typeName, int size, int precision, int scale, GalreToMapType type, int maxLength)
        {
            // Type names match case-insensitively, and a missing mapped type never matches.
            if (type == null || string.Compare(typeName, type.DataType, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // Size 0 means unspecified and accepts any length. Otherwise the size must equal the
            // existing max length exactly, so 50 against 100 fails.
            if (size > 0 && size != maxLength)
                return false;

            // Precision and scale are compared only when both sides have a value.
            if (precision >= 0 && type.Precision.HasValue && precision != type.Precision.Value)
                return false;

            if (scale >= 0 && type.Scale.HasValue && scale != type.Scale.Value)
                return false;

            return true;
        }

        /// <summary>
        /// True when the existing column has the same type, size, nullability, identity and
        /// computed text.
        /// </summary>
        public virtual bool IsEquivalent(Column column)
        {
            if (column == null)
                return false;

            // Two null computed texts compare equal, so plain columns pass the last test.
            return IsSameType(TypeName, Size, Precision, Scale, column.GalreToType, column.MaxLength) &&
                IsNullable == column.IsNullable &&
                IsIdentity == column.IsIdentity &&
                string.Equals(ComputedText, column.ComputedText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ALTER COLUMN cannot add or remove an identity, a computation or a rowversion, nor
        /// change to or from the text, ntext and image types; such a column is rebuilt.
        /// </summary>
        public virtual bool NeedsToBeRecreated(SqlServerVersion serverVersion, Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // A difference in identity or in being computed forces a rebuild whatever the types
            // are.
            if (IsIdentity != column.IsIdentity || (ComputedText != null) != column.IsComputed)
                return true;

            string existingType = column.GalreToType != null ? column.GalreToType.DataType : null;
            // A matching type name lets ALTER COLUMN change size, precision or nullability without
            // a rebuild, for example nvarchar(50) to nvarchar(100).
            if (string.Compare(TypeName, existingType, StringComparison.OrdinalIgnoreCase) == 0)
                return false;

            // When the names differ, a rebuild is needed only if the new type is rowversion or
            // timestamp, or the existing type is timestamp, or either side is text, ntext or
            // image. So int to bigint returns false and ntext to nvarchar returns true.
            return IsRowVersion || IsLegacyLargeType(TypeName) || IsLegacyLargeType(existingType) ||
                string.Compare(existingType, "timestamp", StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsLegacyLargeType(string typeName)
        {
            return string.Compare(typeName, "text", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(typeName, "ntext", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(typeName, "image", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A primary, unique or foreign key of a pivot document.
    /// </summary>
    public class PivotRunnerConstraint
    {
        public PivotRunnerConstraint(PivotRunner runner, XmlElement element)
        {
            if (runner == null)
                throw new ArgumentNullException("runner");

            if (element == null)
                throw new ArgumentNullException("element");

            Runner = runner;
            Element = element;
        }

        public PivotRunner Runner { get; private set; }

        public XmlElement Element { get; private set; }

        public virtual string Name
        {
            get { return Element.GetAttribute<string>("name", null); }
        }

        public virtual string ParentName
        {
            get { return Element.GetAttribute<string>("parentName", null); }
        }

        public virtual string ParentSchema
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("parentSchema", null), true); }
        }

        public virtual string ParentFullName
        {
            get { return Runner.GetFullName(ParentSchema, ParentName); }
        }

        public virtual PivotRunnerConstraintType ConstraintType
        {
            // A missing or unrecognized type attribute gives Unknown.
            get { return Element.GetAttribute("type", PivotRunnerConstraintType.Unknown); }
        }

        public virtual bool IsClustered
        {
            get { return Element.GetAttribute("clustered", false); }
        }

        public virtual bool IsCascadeDelete
        {
            get { return Element.GetAttribute("cascadeDelete", false); }
        }

        /// <summary>
        /// Whether a foreign key is checked; true unless the document says otherwise.
        /// </summary>
        public virtual bool Check
        {
            // A missing attribute means the foreign key is checked.
            get { return Element.GetAttribute("check", true); }
        }

        public virtual string RefName
        {
            get { return Element.GetAttribute<string>("refName", null); }
        }

        public virtual string RefSchema
        {
            get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("refSchema", null), true); }
        }

        public virtual string RefFullName
        {
            get { return Runner.GetFullName(RefSchema, RefName); }
        }

        public virtual IEnumerable<string> ColumnsNames
        {
            get
            {
                foreach (XmlElement element in Element.SelectNodes("column[@name]"))
                {
                    // The XML is re-read on each enumeration; names come in document order, and
                    // only named column children count.
                    yield return element.GetAttribute("name");
                }
            }
        }

        /// <summary>
        /// A foreign key references the columns of the primary key of the referenced table.
        /// </summary>
        public virtual IEnumerable<string> RefColumnsNames
        {
            get
            {
                PivotRunnerConstraint primaryKey = null;
                // Scans the runner's constraints for the first primary key on the referenced
                // table, matched by full name under the runner's comparison.
                foreach (PivotRunnerConstraint constraint in Runner.Constraints)
                {
                    if (constraint.ConstraintType == PivotRunnerConstraintType.PrimaryKey && string.Compare(constraint.ParentFullName, RefFullName, Runner.StringComparison) == 0)
                    {
                        primaryKey = constraint;
                        break;
                    }
                }

                // When the document has no such primary key, the result is an empty list rather
                // than null.
                return primaryKey != null ? primaryKey.ColumnsNames : new string[0];
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
