/*
 * Models a named group of stored procedures tied to one database and schema, and exposes them to
 * designer tooling through property attributes. The constructor keeps the raw name as KeyName and
 * derives Name from it through ComputeName, which uses the project's maximum package name length
 * and the names of the database's other packages. The IKeyable key is built from KeyName and
 * Schema, while FullName and sorting use the derived Name. Procedures are added through
 * AddProcedure, and Data holds extra values in a bag created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    [ModelPropertyTab]
    [DebuggerDisplay("{Name}")]
	[TypeConverter(typeof(ModelTypeConverter))]
	public class ProcedurePackage : IFullNamedObject, INamedObject, IKeyable<string>, IComparable<ProcedurePackage>, IComparable, IFormattable
	{
        private readonly string _name;
        private Dictionary<string, object> _data;
        private ProcedureCollection _procedures;
        private Database _database;
        private string _schema;
        private string _keyName;

        internal ProcedurePackage(Database database, string name, string schema)
		{
            this.Procedures = new ProcedureCollection();
            // Database must be assigned before ComputeName runs, because ComputeName reads
            // this.Database.Packages and this.Database.Project.
            this.Database = database;
            this.KeyName = name;
            this._name = this.ComputeName(name);
            this.Schema = schema;
		}

        /// <summary>
        /// Collects the Name of every package in the database except this one and passes them to
        /// ConvertUtilities.TruncateName together with the project's length limit. The comparison
        /// is by reference, so only this exact instance is skipped if it is already in the list.
        /// </summary>
        internal string ComputeName(string name)
        {
            // verify name length
            List<string> names = new List<string>();
            foreach (ProcedurePackage package in this.Database.Packages)
            {
                if (package != this)
                {
                    names.Add(package.Name);
                }
            }

            return ConvertUtilities.TruncateName(name, this.Database.Project.MaxProcedurePackageNameLength, names);
        }

        internal void AddProcedure(Procedure procedure)
        {
            this.Procedures.Add(procedure);
        }

        [Category("Model")]
        [DisplayName("Procedures")]
        [ModelLevel(ModelLevel.Default)]
        public ProcedureCollection Procedures
        {
            get
            {
                return this._procedures;
            }
            private set
            {
                this._procedures = value;
            }
        }

        [Category("Model")]
        [DisplayName("Database")]
        [ModelLevel(ModelLevel.Default)]
        public Database Database
        {
            get
            {
                return this._database;
            }
            private set
            {
                this._database = value;
            }
        }

        [Category("Model")]
        [DisplayName("Schema")]
        [ModelLevel(ModelLevel.Default)]
        public string Schema
        {
            get
            {
                return this._schema;
            }
            private set
            {
                this._schema = value;
            }
        }

        /// <summary>
        /// Gets the full name of the package.
        /// </summary>
        /// <value>The full name.</value>
        [Category("Model")]
        [DisplayName("Full Name")]
        [ModelLevel(ModelLevel.Default)]
        public string FullName
        {
            get
            {
                return GetKey(this.Name, this.Schema);
            }
        }
        
        [DisplayName("Key Name")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Default)]
        public string KeyName
        {
            get
            {
                return _keyName;
            }
            private set
            {
                _keyName = value;
            }
        }

        [DisplayName("Name")]
        [ModelLevel(ModelLevel.Default)]
        [Category("Model")]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
            }
        }

        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // The dictionary is created on first access, and its keys compare
                // case-insensitively under the current culture, so "Key" and "key" find the same
                // entry.
                return this._data ?? (this._data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase));
            }
        }

        internal string GetPackageName(System.Collections.IDictionary dictionary)
        {
            // A null "name" entry throws an internal exception instead of returning null.
            object name = dictionary["name"];
            if (name != null)
            {
                return name.ToString();
            }

            throw new CodeFluentInternalException();
        }

        /// <summary>
        /// Rejects null with ArgumentNullException and a non-package object with ArgumentException,
        /// then orders by Name through the typed overload.
        /// </summary>
        int IComparable.CompareTo(object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				throw new ArgumentNullException(ModelResources.GetResource("ArgumentNull_Obj"));
			}
			ProcedurePackage iObj = obj as ProcedurePackage;
			if (ReferenceEquals(iObj, null))
			{
				throw new ArgumentException(null, ModelResources.GetResource("ArgumentNull_Obj"));
			}
			return this.CompareTo(iObj);
		}

        public int CompareTo(ProcedurePackage package)
		{
			if (package == null)
			{
				throw new ArgumentNullException("package");
			}
			// string.CompareTo compares culture-sensitively, so package order follows the current
			// culture's rules for the derived names.
			return Name.CompareTo(package.Name);
		}

		public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format))
			{
				// With a null or empty format, this falls back to object.ToString, which returns
				// the type name rather than the package name.
				return base.ToString();
			}
			return ConvertUtilities.Format(this, format, formatProvider);
		}

		/// <summary>
		/// The key uses the untruncated KeyName, so it can differ from FullName when ComputeName
		/// shortened the name.
		/// </summary>
		string IKeyable<string>.Key
		{
			get
			{
				return GetKey(this._keyName, this.Schema);
			}
		}

		/// <summary>
		/// KeyName and Schema are assigned only in the constructor, so the key never changes after
		/// creation and handlers are not kept.
		/// </summary>
		event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged
		{
			add { }
			remove { }
		}

        /// <summary>
        /// Example: packageName "Orders" with schema "dbo" gives "[dbo].Orders."; with a null or
        /// empty schema it gives "[Orders.". A null packageName throws.
        /// </summary>
        public static string GetKey(string packageName, string schema)
		{
			if (packageName == null)
			{
				throw new ArgumentNullException(ModelResources.GetResource("ArgumentNull_PackageName"));
			}
			if (string.IsNullOrEmpty(schema))
			{
				return "[" + packageName + ".";
			}
			return "[" + schema + "]." + packageName + ".";
		}
	}
}
