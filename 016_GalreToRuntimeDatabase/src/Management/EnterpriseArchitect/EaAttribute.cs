/*
 * Wraps a t_attribute row. It copies the row's columns into properties at construction and maps
 * the attribute to a Column or an EnumerationValue when its owning class becomes a table or an
 * enumeration. Instances are created by Database.LoadAttributes and are ordered by the Pos column
 * through the IComparable implementations. The owning EaObject and the SourceClass setting from
 * GenOption are resolved lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalreTo.Runtime.Utilities;

// ReSharper disable once CheckNamespace
namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    [System.Diagnostics.DebuggerDisplay("Name={Name} Id={Id}")]
    public class EaAttribute : DataObject, IEaEntry, IComparable<EaAttribute>, IComparable
    {
        private EaObject _object;
        private string _sourceClass;
        private IDictionary<string, string> _genOptions;

        /// <summary>
        /// ID, Object_ID, Name and Pos are cast directly, so a DBNull in any of them throws
        /// InvalidCastException. The other columns go through ConvertUtilities.ChangeType.
        /// </summary>
        internal EaAttribute(Database database, DataRow row)
            : base(database)
        {
            Id = (int)row["ID"];
            ObjectId = (int)row["Object_ID"];
            Name = (string)row["Name"];
            EaGuid = ConvertUtilities.ChangeType<Guid>(row["ea_guid"]);
            Row = row;
            Position = (int)row["Pos"];
            Type = ConvertUtilities.ChangeType<string>(row["Type"]);
            Stereotype = ConvertUtilities.ChangeType<string>(row["Stereotype"]);
            Scope = ConvertUtilities.ChangeType<string>(row["Scope"]);
            GenOption = ConvertUtilities.ChangeType<string>(row["GenOption"]);
            Default = ConvertUtilities.ChangeType<string>(row["Default"]);
        }

        protected override string GetKey()
        {
            return Id.ToString();
        }

        public int Position { get; private set; }

        /// <summary>
        /// Attribute rows carry no author, so this explicit implementation returns null.
        /// </summary>
        string IEaEntry.Author
        {
            get
            {
                return null;
            }
        }

        public string Default { get; private set; }

        /// <summary>
        /// An empty or missing Scope counts as public; otherwise only "public", compared
        /// case-insensitively, does. A "Private" attribute returns false, so EaObject.ToTable
        /// leaves it out of the columns.
        /// </summary>
        public bool IsPublicScope
        {
            get
            {
                if (string.IsNullOrEmpty(Scope))
                {
                    return true;
                }
                return string.Compare(Scope, "public", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        internal Column ToColumn(Table table)
        {
            return new Column(table)
            {
                Name = Name,
                DefaultValue = Default,
                GalreToType = GetGalreToType()
            };
        }

        internal EnumerationValue ToEnumerationValue(Enumeration enumeration)
        {
            return new EnumerationValue(enumeration)
            {
                Name = Name
            };
        }

        /// <summary>
        /// Each attribute starts as an unmapped string edited in a TextBox, with the raw Type kept
        /// as DataType. Known type names, lower-cased first, override the CLR type, DbType and UI
        /// type. Example: "Integer" maps to int, Int32 and NumericUpDown, while "long" keeps the
        /// string defaults. IsUnmapped stays true in every case.
        /// </summary>
        private GalreToMapType GetGalreToType()
        {
            GalreToMapType galreToType = new GalreToMapType();
            galreToType.ClrType = typeof(string);
            galreToType.DataType = Type;
            galreToType.DbType = System.Data.DbType.String;
            galreToType.IsUnmapped = true;
            galreToType.UIType = UI.UIType.TextBox;
            switch (Type != null ? Type.ToLowerInvariant() : null)
            {
                case "byte":
                    galreToType.ClrType = typeof(byte);
                    galreToType.DbType = System.Data.DbType.Byte;
                    galreToType.UIType = UI.UIType.NumericUpDown;
                    break;
                case "bool":
                case "boolean":
                    galreToType.ClrType = typeof(bool);
                    galreToType.DbType = System.Data.DbType.Boolean;
                    galreToType.UIType = UI.UIType.CheckBox;
                    break;
                case "date":
                    galreToType.ClrType = typeof(DateTime);
                    galreToType.DbType = System.Data.DbType.DateTime;
                    galreToType.UIType = UI.UIType.DateTimePicker;
                    break;
                case "number":
                    galreToType.ClrType = typeof(decimal);
                    galreToType.DbType = System.Data.DbType.Decimal;
                    galreToType.UIType = UI.UIType.CurrencyTextBox;
                    break;
                case "double":
                    galreToType.ClrType = typeof(double);
                    galreToType.DbType = System.Data.DbType.Double;
                    galreToType.UIType = UI.UIType.CurrencyTextBox;
                    break;
                case "integer":
                case "int":
                    galreToType.ClrType = typeof(int);
                    galreToType.DbType = System.Data.DbType.Int32;
                    galreToType.UIType = UI.UIType.NumericUpDown;
                    break;
            }
            return galreToType;
        }

        public EaObject Object
        {
            get
            {
                if (_object == null)
                {
                    // Looked up by ObjectId in AllObjects, which loads objects if needed. A null
                    // result is not cached, so the lookup runs again on the next access.
                    _object = Parent.AllObjects.GetItem(ObjectId.ToString());
                }
                return _object;
            }
        }

        /// <summary>
        /// Parses GenOption once. _sourceClass stays null when the parsed options have no
        /// SourceClass key.
        /// </summary>
        private void ParseGenOption()
        {
            if (_genOptions != null)
            {
                return;
            }
            NameValueCollectionCollection ncc = new NameValueCollectionCollection(GenOption);
            _genOptions = ncc.ToDictionary<string>();
            _genOptions.TryGetValue("SourceClass", out _sourceClass);
        }

        public string SourceClass
        {
            get
            {
                ParseGenOption();
                return _sourceClass;
            }
        }

        public int ObjectId { get; private set; }

        public string GenOption { get; private set; }

        public string Type { get; private set; }

        public string Scope { get; private set; }

        public string Stereotype { get; private set; }

        public DataRow Row { get; private set; }

        public Guid EaGuid { get; private set; }

        public int Id { get; private set; }

        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-EaAttribute argument becomes null and so throws ArgumentNullException.
            return ((IComparable<EaAttribute>)this).CompareTo(obj as EaAttribute);
        }

        /// <summary>
        /// Orders attributes by their Pos column.
        /// </summary>
        int IComparable<EaAttribute>.CompareTo(EaAttribute other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            return Position.CompareTo(other.Position);
        }
    }
}
