/*
 * Presents an XMI model file as a read-only database whose tables and enumerations come from UML
 * classes and enumerations. The first request for tables or enumerations parses the file once,
 * narrows it to the selected model and package, and caches the class and enumeration objects.
 * Associations are then applied to the cached classes, each of which later becomes a table.
 * Creating, removing, connecting and building tables from rows are refused, and views and
 * procedures are always empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    /// <summary>
    /// An XMI 2.1 model file read as a database: UML classes become tables, enumerations become
    /// enumerations and associations become key columns. Connection string: "Data Source=file",
    /// optionally "Model=name" and "Package=name" to keep only that part of the model.
    /// </summary>
    public class Database : Management.Database
    {
        public const string XmiNamespaceUri = "http://schema.omg.org/spec/XMI/2.1";
        public const string UmlNamespaceUri = "http://schema.omg.org/spec/UML/2.1";

        private Dictionary<string, XmiObject> _classes;
        private List<XmiObject> _enumerations;

        public Database(string connectionString)
            : base(connectionString)
        {
            FilePath = GetConnectionStringValueOfAny<string>(null, "data source", "datasource");
            // If the connection string gives no data source, FilePath is null and construction
            // stops with the resource message naming the connection string.
            if (FilePath == null)
                throw new GalreToRuntimeDatabaseException(Resources.SR.GetString("invalidXmiCnx", connectionString));

            // Resolved against the current directory, so a relative path fixes the file at
            // construction time. The full path is also the database name.
            FilePath = Path.GetFullPath(FilePath);
            Name = FilePath;
            SelectedModelName = GetConnectionStringValueOfAny<string>(null, "model", "model name", "modelname");
            SelectedPackageName = GetConnectionStringValueOfAny<string>(null, "package", "package name", "packagename");
        }

        public string FilePath { get; private set; }

        public string SelectedModelName { get; private set; }

        public string SelectedPackageName { get; private set; }

        public override bool Exists
        {
            get { return File.Exists(FilePath); }
        }

        public override void Create()
        {
            throw new NotSupportedException();
        }

        public override void Remove()
        {
            throw new NotSupportedException();
        }

        public override IDbConnection NewConnection()
        {
            throw new NotSupportedException();
        }

        protected override Management.Table NewTable(DataRow row)
        {
            throw new NotSupportedException();
        }

        private void Load()
        {
            // _classes doubles as the loaded flag, so Load does nothing once it is set.
            if (_classes != null)
                return;

            XmlDocument document = new XmlDocument();
            document.Load(FilePath);
            XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
            manager.AddNamespace("xmi", XmiNamespaceUri);
            manager.AddNamespace("uml", UmlNamespaceUri);

            XmlNode scope = document.DocumentElement;
            if (!string.IsNullOrEmpty(SelectedModelName))
            {
                // When no model or package of that name exists, the scope stays at the previous
                // level instead of failing. The package search runs only inside the chosen model.
                scope = document.SelectSingleNode("//uml:Model[@name=" + XPathLiteral(SelectedModelName) + "]", manager) ?? scope;
            }

            if (!string.IsNullOrEmpty(SelectedPackageName))
            {
                scope = scope.SelectSingleNode(".//packagedElement[@xmi:type='uml:Package' and @name=" + XPathLiteral(SelectedPackageName) + "]", manager) ?? scope;
            }

            _classes = new Dictionary<string, XmiObject>();
            _enumerations = new List<XmiObject>();
            foreach (XmlElement element in scope.SelectNodes(".//packagedElement[@xmi:type='uml:Class']", manager))
            {
                XmiObject xmiObject = new XmiObject(this, element, manager);
                // Classes without an id are skipped, and a repeated id keeps the last class read.
                if (xmiObject.Id != null)
                    _classes[xmiObject.Id] = xmiObject;
            }

            foreach (XmlElement element in scope.SelectNodes(".//packagedElement[@xmi:type='uml:Enumeration']", manager))
            {
                _enumerations.Add(new XmiObject(this, element, manager));
            }

            // Associations are searched in the whole document, not only in the selected scope.
            // Each one gets the selected model and package names before it changes the classes it
            // links.
            foreach (XmlElement element in document.SelectNodes("//packagedElement[@xmi:type='uml:Association']", manager))
            {
                XmiAssociation association = new XmiAssociation(this, element, manager);
                association.SelectedModelName = SelectedModelName;
                association.SelectedPackageName = SelectedPackageName;
                association.ApplyAssociation(_classes);
            }
        }

        private static string XPathLiteral(string value)
        {
            // Wraps the value in single quotes. If the value contains a quote, it is split into a
            // concat: a'b gives concat('a', "'", 'b').
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";

            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        protected override NamedCollection<Management.Table> GetTables()
        {
            Load();
            NamedCollection<Management.Table> tables = new NamedCollection<Management.Table>(this);
            foreach (XmiObject xmiObject in _classes.Values)
            {
                Table table = xmiObject.ToTable();
                // A class whose table key is already present is skipped, so the first one wins;
                // the same holds for enumerations below.
                if (MustInclude(table) && !tables.Contains(((IKeyable)table).Key))
                    tables.Add(table);
            }

            return tables;
        }

        protected override NamedCollection<Enumeration> GetEnumerations()
        {
            Load();
            NamedCollection<Enumeration> enumerations = new NamedCollection<Enumeration>(this);
            foreach (XmiObject xmiObject in _enumerations)
            {
                Enumeration enumeration = xmiObject.ToEnumeration();
                if (MustInclude(enumeration) && !enumerations.Contains(((IKeyable)enumeration).Key))
                    enumerations.Add(enumeration);
            }

            return enumerations;
        }

        protected override NamedCollection<Management.View> GetViews()
        {
            return new NamedCollection<Management.View>(this);
        }

        protected override NamedCollection<Management.Procedure> GetProcedures()
        {
            return new NamedCollection<Management.Procedure>(this);
        }
    }
}
