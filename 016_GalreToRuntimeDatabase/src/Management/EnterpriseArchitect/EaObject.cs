/*
 * Represents a t_object row owned by an EaPackage and turns a class element into a runtime Table
 * or Enumeration definition. Its attributes come lazily from the database-wide grouping by
 * Object_ID, reached through Parent.Parent, which is the EA Database of the owning package.
 * Sorting orders by Type and then by Name, with null types and null names placed after non-null
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalreTo.Runtime.Utilities;

// ReSharper disable once CheckNamespace
namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    [System.Diagnostics.DebuggerDisplay("Name={Name} Id={Id}")]
    public class EaObject : DataObject, IEaEntry, IComparable, IComparable<EaObject>
    {
        private NamedCollection<EaAttribute> _attributes;

        /// <summary>
        /// Object_ID is cast directly, so a DBNull there throws InvalidCastException; the other
        /// columns go through ChangeType.
        /// </summary>
        internal EaObject(EaPackage package, DataRow row)
            : base(package)
        {
            Id = (int)row["Object_ID"];
            Name = ConvertUtilities.ChangeType<string>(row["Name"]);
            Author = ConvertUtilities.ChangeType<string>(row["Author"]);
            EaGuid = ConvertUtilities.ChangeType<Guid>(row["ea_guid"]);
            Type = ConvertUtilities.ChangeType<string>(row["Object_Type"]);
            Stereotype = ConvertUtilities.ChangeType<string>(row["Stereotype"]);
        }

        public Guid EaGuid { get; private set; }

        public int Id { get; private set; }

        public string Stereotype { get; private set; }

        public string Author { get; private set; }

        public string Type { get; private set; }

        /// <summary>
        /// Compared case-insensitively with "enumeration"; a null Stereotype gives false.
        /// </summary>
        public bool IsEnumeration
        {
            get
            {
                return String.Compare(Stereotype, "enumeration", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Built once from the shared EaAttribute instances recorded for this object's Id and
        /// sorted by Position. An object with no attribute rows gets an empty collection.
        /// </summary>
        public NamedCollection<EaAttribute> Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    _attributes = new NamedCollection<EaAttribute>(null);
                    Parent.Parent.LoadAttributes();
                    List<EaAttribute> attributesForObject;
                    if (Parent.Parent._attributesPerObject.TryGetValue(Id, out attributesForObject))
                    {
                        foreach (EaAttribute attribute in attributesForObject)
                        {
                            _attributes.Add(attribute);
                        }
                    }
                    _attributes.Sort();
                }
                return _attributes;
            }
        }

        public new EaPackage Parent
        {
            get
            {
                return (EaPackage)base.Parent;
            }
        }

        /// <summary>
        /// The schema is the package FullName: a package "Domain" under "Model" under the root
        /// gives "$/Model/Domain". Only public-scope attributes become columns, in Position order.
        /// </summary>
        internal Table ToTable()
        {
            Table table = new Table(Parent.Parent);
            table.Name = Name;
            table.TableType = TableType.Table;
            table.Schema = Parent.FullName;
            foreach (EaAttribute attr in Attributes)
            {
                if (attr.IsPublicScope)
                {
                    table.Columns.Add(attr.ToColumn(table));
                }
            }
            return table;
        }

        /// <summary>
        /// Unlike ToTable, every attribute becomes a value whatever its scope, in Position order.
        /// </summary>
        internal Enumeration ToEnumeration()
        {
            Enumeration enu = new Enumeration(Parent.Parent);
            enu.Name = Name;
            foreach (EaAttribute attr in Attributes)
            {
                enu.Values.Add(attr.ToEnumerationValue(enu));
            }
            return enu;
        }

        protected override string GetKey()
        {
            return Id.ToString();
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-EaObject argument becomes null and so throws ArgumentNullException.
            return CompareTo(obj as EaObject);
        }

        /// <summary>
        /// Types that are equal ignoring case are ordered by Name, so ("Class","B") sorts after
        /// ("class","A"). Types that differ are ordered with String.CompareTo. A null Type or null
        /// Name sorts after a non-null one.
        /// </summary>
        public int CompareTo(EaObject other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            if (Type == null)
            {
                if (other.Type != null)
                {
                    return 1;
                }
                if (Name == null)
                {
                    if (other.Name != null)
                    {
                        return 1;
                    }
                    return 0;
                }
                if (other.Name == null)
                {
                    return -1;
                }
                return Name.CompareTo(other.Name);
            }
            if (other.Type == null)
            {
                return -1;
            }
            if (String.Compare(Type, other.Type, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (Name == null)
                {
                    if (other.Name != null)
                    {
                        return 1;
                    }
                    return 0;
                }
                if (other.Name == null)
                {
                    return -1;
                }
                return Name.CompareTo(other.Name);
            }
            return Type.CompareTo(other.Type);
        }
    }
}
