/*
 * Represents one t_package row, or the synthetic root when built with no row, and holds the parent
 * and child links that Database.LoadPackages wires up. FullName walks the parent chain up to the
 * root "$". Objects come either from the database-wide loaded list, cached per package, or, when
 * filtered by type, from a fresh query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalreTo.Runtime.Utilities;

// ReSharper disable once CheckNamespace
namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    [System.Diagnostics.DebuggerDisplay("Name={Name} Id={Id} ParentId={ParentId}")]
    public class EaPackage : DataObject, IEaEntry
    {
        private NamedCollection<EaObject> _objects;
        private EaPackage _parentPackage;
        private readonly List<EaPackage> _childPackages = new List<EaPackage>();

        /// <summary>
        /// With no row this is the root: Id stays 0, Name is "$" and EaGuid stays empty. Name and
        /// the Ids are cast directly, so a DBNull in them throws.
        /// </summary>
        internal EaPackage(Database database, DataRow row)
            : base(database)
        {
            if (row != null)
            {
                Id = (int)row["Package_ID"];
                ParentId = (int)row["Parent_ID"];
                Name = (string)row["Name"];
                Author = ConvertUtilities.ChangeType<string>(row["PkgOwner"]);
                EaGuid = ConvertUtilities.ChangeType<Guid>(row["ea_guid"]);
                Row = row;
            }
            else
            {
                Name = "$";
            }
        }

        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        public DataRow Row { get; private set; }

        public Guid EaGuid { get; private set; }

        public int Id { get; private set; }

        public int ParentId { get; private set; }

        public string Author { get; private set; }

        public bool IsRoot
        {
            get
            {
                // Depends only on Id, so any package with Id 0 counts as the root.
                return Id == 0;
            }
        }

        /// <summary>
        /// A "/" inside a name becomes "\" so that "/" only separates levels: "A/B" under the root
        /// gives "$/A\B". Every non-root package needs ParentPackage set before this is read.
        /// </summary>
        public override string FullName
        {
            get
            {
                if (IsRoot)
                    return Name;
                return _parentPackage.FullName + "/" + Name.Replace("/", "\\");
            }
        }

        public EaPackage ParentPackage
        {
            get { return _parentPackage; }
            internal set { _parentPackage = value; }
        }

        /// <summary>
        /// A null type returns the cached Objects. Otherwise each call queries again and builds new
        /// EaObject instances that are not shared with Objects. Double quotes in the type are
        /// doubled to stay inside the literal.
        /// </summary>
        public NamedCollection<EaObject> GetObjects(string type)
        {
            if (type == null)
            {
                return Objects;
            }
            NamedCollection<EaObject> objects = new NamedCollection<EaObject>(this);
            DataTable data = Parent.ToDataTable("SELECT * FROM t_object WHERE Package_ID = " + Id + " AND Object_Type = \"" + type.Replace("\"", "\"\"") + "\"");
            foreach (DataRow row in data.Rows)
            {
                EaObject obj = new EaObject(this, row);
                objects.Add(obj);
            }
            objects.Sort();
            return objects;
        }

        /// <summary>
        /// Filters the database-wide AllObjects by this package's Id once, then caches the sorted
        /// result.
        /// </summary>
        public NamedCollection<EaObject> Objects
        {
            get
            {
                if (_objects == null)
                {
                    _objects = new NamedCollection<EaObject>(null);
                    foreach (EaObject obj in Parent.AllObjects)
                    {
                        if (obj.Parent.Id == Id)
                        {
                            _objects.Add(obj);
                        }
                    }
                    _objects.Sort();
                }
                return _objects;
            }
        }

        internal void AddChildPackage(EaPackage package)
        {
            _childPackages.Add(package);
        }

        public IEnumerable<EaPackage> ChildPackages
        {
            get
            {
                return _childPackages;
            }
        }

        protected override string GetKey()
        {
            return Id.ToString();
        }
    }
}
