/*
 * Exposes an Enterprise Architect model file, opened through the Jet OLE DB provider, as a runtime
 * database whose tables and enumerations come from class elements instead of from the file's own
 * schema. The connection string is parsed twice: the base constructor receives a rewritten Jet
 * connection string, and the constructor parses it again to keep the full file path as Name and
 * the optional package selector. Packages, objects and attributes are each loaded once, on demand,
 * from t_package, t_object and t_attribute, and are registered by GUID in one shared map. Objects
 * need packages loaded first, because each object is attached to its package. GetTables and
 * GetEnumerations query the class elements of the selected package, or of every package when none
 * is selected, and split them by the enumeration stereotype.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using GalreTo.Runtime.Database.Resources;
using GalreTo.Runtime.Utilities;
using GalreToRuntimeDatabase = GalreTo.Runtime.Database.Management;

// ReSharper disable once CheckNamespace
namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    public class Database : GalreToRuntimeDatabase.Database
    {
        // ReSharper disable once InconsistentNaming
        internal Dictionary<Guid, IEaEntry> _entries = new Dictionary<Guid, IEaEntry>();

        /// <summary>
        /// A synthetic package with Id 0 and Name "$", created by LoadPackages. Rows whose
        /// Parent_ID is 0 are attached to it, but it is never added to _allPackages.
        /// </summary>
        private EaPackage _rootPackage;
        /// <summary>
        /// Stays null until LoadPackages runs; each Load method tests its collection for null to
        /// decide whether loading has already happened. Items are keyed by the package Id as a
        /// string.
        /// </summary>
        private NamedCollection<EaPackage> _allPackages;
        internal NamedCollection<EaObject> _allObjects;
        private NamedCollection<EaAttribute> _allAttributes;
        // ReSharper disable once InconsistentNaming
        internal Dictionary<int, List<EaAttribute>> _attributesPerObject;
        /// <summary>
        /// Cache for SelectedPackage. The name comes from the connection string and may be null, a
        /// numeric Package_ID or a package name.
        /// </summary>
        private EaPackage _selectedPackage;
        private readonly string _selectedPackageName;

        /// <summary>
        /// The base class gets the rewritten Jet string, while Name gets the full path of the Data
        /// Source value. If neither data source key is present, construction throws.
        /// </summary>
        public Database(string connectionString)
            : base(GetUnderlyingConnectionString(connectionString))
        {
            string filePath;
            GetUnderlyingConnectionString(connectionString, out filePath, out _selectedPackageName);
            Name = Path.GetFullPath(filePath);
        }

        /// <summary>
        /// Lets the base constructor initializer receive the rewritten connection string alone,
        /// discarding the file path and package name.
        /// </summary>
        private static string GetUnderlyingConnectionString(string name)
        {
            string filePath, packageName;
            return GetUnderlyingConnectionString(name, out filePath, out packageName);
        }

        /// <summary>
        /// Example: "Data Source=model.eap;Package=12" gives filePath "model.eap" and packageName
        /// "12", and returns the Jet provider string with the full path of model.eap. The keys are
        /// tried in order: Data Source then DataSource, and PackageName, Package Name, then
        /// Package. A missing package key leaves packageName null.
        /// </summary>
        private static string GetUnderlyingConnectionString(string name, out string filePath, out string packageName)
        {
            IDictionary<string, string> parameters = ParseConnectionString(name);
            filePath = GetConnectionStringValue(parameters, "Data Source", (string)null);
            if (filePath == null)
            {
                filePath = GetConnectionStringValue(parameters, "DataSource", (string)null);
            }
            if (filePath == null)
            {
                throw new GalreToRuntimeDatabaseException(SR.GetString("invalidEaCnx", name));
            }
            packageName = GetConnectionStringValue(parameters, "PackageName", (string)null);
            if (packageName == null)
            {
                packageName = GetConnectionStringValue(parameters, "Package Name", (string)null);
            }
            if (packageName == null)
            {
                packageName = GetConnectionStringValue(parameters, "Package", (string)null);
            }
            // Only the file path is carried into the provider string; every other parameter is
            // dropped.
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.GetFullPath(filePath);
        }

        public override void Create()
        {
            throw new NotImplementedException();
        }

        public override void Remove()
        {
            throw new NotImplementedException();
        }

        public string SelectedPackageName
        {
            get { return _selectedPackageName; }
        }

        /// <summary>
        /// Loads nothing. It only finds entries that earlier loads registered, and it returns
        /// defaultValue when the stored entry is not assignable to T.
        /// </summary>
        public T GetEntry<T>(Guid id, T defaultValue) where T : IEaEntry
        {
            IEaEntry item;
            if (_entries.TryGetValue(id, out item) && typeof(T).IsAssignableFrom(item.GetType()))
            {
                return (T)item;
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads packages and objects but not attributes, so an attribute GUID resolves here only
        /// if LoadAttributes has already run.
        /// </summary>
        public IEaEntry GetEntry(Guid id)
        {
            LoadPackages();
            LoadObjects();
            IEaEntry item;
            if (_entries.TryGetValue(id, out item))
            {
                return item;
            }
            return null;
        }

        public EaPackage SelectedPackage
        {
            get
            {
                // Resolved once and cached. A numeric name is taken as a Package_ID: "12" selects
                // the package whose Id is 12, not one named "12". Any other name is matched
                // case-insensitively by GetPackage(string). If nothing matches, it throws; a null
                // name yields null, which means no package filter.
                if (_selectedPackage == null && _selectedPackageName != null)
                {
                    LoadPackages();
                    int packageId;
                    if (int.TryParse(_selectedPackageName, out packageId))
                    {
                        _selectedPackage = _allPackages.GetItem(packageId.ToString());
                        if (_selectedPackage == null)
                        {
                            throw new GalreToRuntimeDatabaseException(SR.GetString("packageNotFound1", packageId));
                        }
                    }
                    else
                    {
                        _selectedPackage = GetPackage(_selectedPackageName);
                        if (_selectedPackage == null)
                        {
                            throw new GalreToRuntimeDatabaseException(SR.GetString("packageNotFound2", _selectedPackageName));
                        }
                    }
                }
                return _selectedPackage;
            }
        }

        public NamedCollection<EaObject> AllObjects
        {
            get
            {
                LoadObjects();
                return _allObjects;
            }
        }

        public NamedCollection<EaAttribute> AllAttributes
        {
            get
            {
                LoadAttributes();
                return _allAttributes;
            }
        }

        public NamedCollection<EaPackage> AllPackages
        {
            get
            {
                LoadPackages();
                return _allPackages;
            }
        }

        public EaPackage RootPackage
        {
            get
            {
                LoadPackages();
                return _rootPackage;
            }
        }

        /// <summary>
        /// Internal so EaObject.Attributes can trigger it. It does not load packages or objects;
        /// the local objectGuid holds the integer Object_ID that groups attributes per object.
        /// </summary>
        internal void LoadAttributes()
        {
            if (_allAttributes != null)
                return;
            _allAttributes = new NamedCollection<EaAttribute>(this);
            _attributesPerObject = new Dictionary<int, List<EaAttribute>>();
            DataTable attributes = ToDataTable("SELECT * FROM t_attribute");
            foreach (DataRow row in attributes.Rows)
            {
                EaAttribute attribute = new EaAttribute(this, row);
                _allAttributes.Add(attribute);
                _entries[attribute.EaGuid] = attribute;
                int objectGuid = (int)row["Object_ID"];
                List<EaAttribute> attributesForObject;
                if (!_attributesPerObject.TryGetValue(objectGuid, out attributesForObject))
                {
                    attributesForObject = new List<EaAttribute>();
                    _attributesPerObject.Add(objectGuid, attributesForObject);
                }
                attributesForObject.Add(attribute);
            }
        }

        /// <summary>
        /// Objects whose Package_ID matches no loaded package are skipped. Because the root package
        /// is not in _allPackages, objects with Package_ID 0 are dropped as well.
        /// </summary>
        private void LoadObjects()
        {
            if (_allObjects != null)
                return;
            LoadPackages();
            _allObjects = new NamedCollection<EaObject>(null);
            DataTable objects = ToDataTable("SELECT * FROM t_object");
            foreach (DataRow row in objects.Rows)
            {
                int packageId = (int)row["Package_ID"];
                EaPackage package = AllPackages.GetItem(packageId.ToString());
                if (package != null)
                {
                    EaObject obj = new EaObject(package, row);
                    _allObjects.Add(obj);
                    _entries[obj.EaGuid] = obj;
                }
            }
        }

        /// <summary>
        /// Each t_package row is added once by Id. Its parent is then resolved through
        /// GetPackage(DataTable, int), which may build the parent and its ancestors from their rows
        /// ahead of the loop. A package whose parent cannot be found stays in _allPackages with no
        /// ParentPackage.
        /// </summary>
        private void LoadPackages()
        {
            if (_allPackages != null)
                return;
            _rootPackage = new EaPackage(this, null);
            _allPackages = new NamedCollection<EaPackage>(this);
            DataTable packages = ToDataTable("SELECT * FROM t_package");
            foreach (DataRow row in packages.Rows)
            {
                EaPackage package = new EaPackage(this, row);
                if (!_allPackages.Contains(package.Id.ToString()))
                {
                    _allPackages.Add(package);
                    _entries[package.EaGuid] = package;
                }
                else
                {
                    // The EaPackage just built for this row is discarded; the instance already in
                    // the collection is kept.
                    continue;
                }
                // A row already added through recursion was attached to its parent there.
                EaPackage parentPackage = GetPackage(packages, package.ParentId);
                if (parentPackage != null)
                {
                    parentPackage.AddChildPackage(package);
                    package.ParentPackage = parentPackage;
                }
            }
        }

        /// <summary>
        /// Id 0 means the root. Otherwise the method uses the loaded package, or builds it from the
        /// matching row, resolves its parent recursively and attaches it before adding it. If the
        /// row or any ancestor is missing, it returns null and the package is left for the main
        /// loop.
        /// </summary>
        private EaPackage GetPackage(DataTable packages, int id)
        {
            if (id == 0)
            {
                return _rootPackage;
            }
            EaPackage package = _allPackages.GetItem(id.ToString());
            if (package == null)
            {
                DataRow[] rows = packages.Select("Package_ID = " + id);
                if (rows == null || rows.Length == 0)
                {
                    return null;
                }
                package = new EaPackage(this, rows[0]);
                EaPackage parentPackage = GetPackage(packages, package.ParentId);
                if (parentPackage == null)
                {
                    return null;
                }
                parentPackage.AddChildPackage(package);
                package.ParentPackage = parentPackage;
                _allPackages.Add(package);
                _entries[package.EaGuid] = package;
            }
            return package;
        }

        /// <summary>
        /// Searches _allPackages without loading them, so callers must run LoadPackages first. It
        /// returns the first case-insensitive name match. The root is never in the collection, so
        /// "$" does not match.
        /// </summary>
        public EaPackage GetPackage(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            foreach (EaPackage package in _allPackages)
            {
                if (String.Compare(package.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return package;
                }
            }
            return null;
        }

        /// <summary>
        /// A negative Id disables package filtering; an unknown non-negative Id throws.
        /// </summary>
        public NamedCollection<EaObject> GetObjects(string type, int packageId)
        {
            if (packageId < 0)
            {
                return GetObjects(type, (EaPackage)null);
            }
            LoadPackages();
            EaPackage package = _allPackages.GetItem(packageId.ToString());
            if (package == null)
            {
                throw new GalreToRuntimeDatabaseException(SR.GetString("packageNotFound1", packageId));
            }
            return GetObjects(type, package);
        }

        /// <summary>
        /// A null name disables package filtering; an unknown name throws.
        /// </summary>
        public NamedCollection<EaObject> GetObjects(string type, string packageName)
        {
            if (packageName == null)
            {
                return GetObjects(type, (EaPackage)null);
            }
            LoadPackages();
            EaPackage package = GetPackage(packageName);
            if (package == null)
            {
                throw new GalreToRuntimeDatabaseException(SR.GetString("packageNotFound2", packageName));
            }
            return GetObjects(type, package);
        }

        /// <summary>
        /// Each call runs a fresh query and builds new EaObject instances that are not registered
        /// in _entries or _allObjects. Example: type "class" with package Id 5 gives "SELECT * FROM
        /// t_object WHERE 1=1 AND Object_Type = 'class' AND Package_ID = 5". The 1=1 lets each
        /// optional filter start with AND.
        /// </summary>
        public NamedCollection<EaObject> GetObjects(string type, EaPackage package)
        {
            LoadPackages();
            string sql = "SELECT * FROM t_object WHERE 1=1";
            if (type != null)
            {
                // Single quotes in the type are doubled so the value stays inside the SQL string
                // literal.
                sql += " AND Object_Type = '" + type.Replace("'", "''") + "'";
            }
            if (package != null)
            {
                sql += " AND Package_ID = " + package.Id;
            }
            NamedCollection<EaObject> objects = new NamedCollection<EaObject>(this);
            DataTable data = ToDataTable(sql);
            foreach (DataRow row in data.Rows)
            {
                int packageId = (int)row["Package_ID"];
                EaPackage p = _allPackages.GetItem(packageId.ToString());
                if (p != null)
                {
                    EaObject obj = new EaObject(p, row);
                    objects.Add(obj);
                }
            }
            // Sorted by EaObject.CompareTo, that is by type and then by name.
            objects.Sort();
            return objects;
        }

        public override bool Exists
        {
            get
            {
                // True only when Name, the full model file path, is set and the file exists.
                return !String.IsNullOrEmpty(Name) && File.Exists(Name);
            }
        }

        protected override GalreToRuntimeDatabase.Table NewTable(DataRow row)
        {
            throw new NotSupportedException();
        }

        public override IDbConnection NewConnection()
        {
            // A new OleDbConnection is built on the rewritten Jet string at each call.
            return new OleDbConnection(ConnectionString);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            throw new NotSupportedException();
        }

        protected override NamedCollection<GalreToRuntimeDatabase.Table> GetTables()
        {
            NamedCollection<GalreToRuntimeDatabase.Table> tables = new NamedCollection<GalreToRuntimeDatabase.Table>(this);
            // A null SelectedPackage means classes from every loaded package are included.
            NamedCollection<EaObject> objects = GetObjects("class", SelectedPackage);
            foreach (EaObject obj in objects)
            {
                // Enumeration-stereotyped classes are left to GetEnumerations, so each class
                // becomes either a table or an enumeration.
                if (!obj.IsEnumeration)
                {
                    Table table = obj.ToTable();
                    if (!tables.Contains(table))
                        tables.Add(table);
                }
            }
            return tables;
        }

        protected override NamedCollection<Enumeration> GetEnumerations()
        {
            NamedCollection<Enumeration> enumerations = new NamedCollection<Enumeration>(this);
            NamedCollection<EaObject> objects = GetObjects("class", SelectedPackage);
            foreach (EaObject obj in objects)
            {
                if (obj.IsEnumeration)
                {
                    Enumeration enumeration = obj.ToEnumeration();
                    if (!enumerations.Contains(enumeration))
                        enumerations.Add(enumeration);
                }
            }
            return enumerations;
        }

        protected override string GetKey()
        {
            // The key is the rewritten Jet string, which holds only the file path. Connection
            // strings that differ only in their package selector therefore produce the same key.
            return ConnectionString;
        }
    }
}
