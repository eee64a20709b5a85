using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;

using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    ///<summary>
    ///Describes a data parameter in a persistence <see cref="T:Procedure"></see> object model.
    ///</summary>
    #region Attributes
    [DebuggerDisplay("{DisplayName}")]
    [ModelPropertyTab]
    [TypeConverter(typeof(ModelTypeConverter))]
    #endregion
    public class Parameter : IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IKeyable<string>, IFormattable
    {
        ///<summary>
        ///Defines a size equals to unspecified.
        ///</summary>
        public const int UnspecifiedSize = int.MaxValue;
        Dictionary<string, object> _data;
        string _name;
        bool? _isModelNullable;
        bool? _mustUsePersistenceDefaultValue;
        bool? _isAmbient;
        DbType _dbType;
        internal bool _functionParameter;
        MethodParameter _methodParameter;
        Column _column;
        Procedure _procedure;
        bool _isTypeName;
        bool _isSortBy;
        bool _isSortDirection;
        bool _isPageSize;
        bool _isPageIndex;
        bool _isRowVersion;
        bool _isTrackLastWriteUser;
        bool _isArray;
        bool _isSnippetFunction;
        string _functionName;
        bool _isReadOnly;
        bool _isNullable;
        string _defaultValue;
        int _size;
        Entity _entity;
        ParameterDirection _direction;
        bool _isBlobKey;
        bool _isBlobChunk;

        /// <summary>
        /// Takes type, size, nullability and default value from the column and builds an input,
        /// writable parameter with no entity.
        /// </summary>
        internal Parameter(Procedure procedure, Column column, string propertyName)
            : this(procedure, column, propertyName, column.DbType, column.Size, column.IsNullable, column.DefaultValue, null, System.Data.ParameterDirection.Input, false)
        {
        }

        /// <summary>
        /// Same as the column constructor, but the given default value replaces the column's own.
        /// </summary>
        internal Parameter(Procedure procedure, Column column, string propertyName, string defaultValue)
            : this(procedure, column, propertyName, column.DbType, column.Size, column.IsNullable, defaultValue, null, System.Data.ParameterDirection.Input, false)
        {
        }

        /// <summary>
        /// Fields are assigned before Name is set so the naming convention and the Name setter can
        /// read this instance's procedure, type and size.
        /// </summary>
        internal Parameter(Procedure procedure, Column column, string name, DbType dbType, int size, bool isNullable, string defaultValue, Entity entity, ParameterDirection direction, bool isReadOnly)
        {
            _direction = direction;
            _isReadOnly = isReadOnly;
            _procedure = procedure;
            _column = column;
            _dbType = dbType;
            _size = size;
            _entity = entity;
            _isNullable = isNullable;
            _defaultValue = defaultValue;

            Hashtable parameters = new Hashtable();
            parameters.Add("propertyName", name);
            parameters.Add("name", name);
            parameters.Add("procedure", procedure);
            parameters.Add("column", column);
            parameters.Add("type", dbType);
            parameters.Add("isNullable", isNullable);
            parameters.Add("size", size);
            parameters.Add("entity", entity);
            parameters.Add("defaultValue", defaultValue);

            // Naming falls to the project convention only when no column property carries its own
            // persistence name; otherwise Name stays unset here and the fallback below supplies
            // it.
            if (column == null || column.Property == null || !column.Property.HasPersistenceName)
            {
                // The Name setter truncates to the project's maximum length, but only if the
                // procedure already links to a database and project.
                Name = procedure.Database.Project.NamingConvention.GetName(this, parameters);
            }
            // Name is checked after the convention runs because a convention may return null, and
            // the fallback reads the "name" entry of the same table the convention received.
            if (Name == null)
            {
                // if the the convention does not specify a name.
                Name = GetName(parameters);
            }

            // The role flags are exclusive: a column is taken as row version first, then
            // last-write user, then type name, so a column flagged for several roles fills only
            // the first matching slot on the procedure.
            if (column != null)
            {
                if (column.IsRowVersion)
                {
                    // Registering on the procedure replaces any parameter already held in that
                    // slot, so the last one built for a row version column wins.
                    procedure.RowVersionParameter = this;
                    IsRowVersion = true;
                }
                else if (column.IsTrackLastWriteUser)
                {
                    procedure.TrackLastWriteUserParameter = this;
                    IsTrackLastWriteUser = true;
                }
                else if (column.IsTypeName)
                {
                    procedure.TypeNameParameter = this;
                    IsTypeName = true;
                }
            }
        }

        ///<summary>
        ///Initializes a new instance of the <see cref="T:Parameter"></see> class.
        ///</summary>
        public Parameter()
        {
            // A parameterless instance starts as input with the undefined node name, and has no
            // procedure until one is assigned.
            _direction = System.Data.ParameterDirection.Input;
            _name = Node.UndefinedName;
        }

        /// <summary>
        /// Reads only the "name" entry; a missing or null entry throws an internal exception
        /// instead of returning null.
        /// </summary>
        internal string GetName(IDictionary parameters)
        {
            object o = parameters["name"];
            if (o != null)
            {
                return o.ToString();
            }

            throw new CodeFluentInternalException();
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        #region Attributes
        [DisplayName("Column")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public Column Column
        {
            get
            {
                return _column;
            }
            internal set
            {
                _column = value;
            }
        }

        /// <summary>
        /// The internal data used for runtime persistence.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // Created on first access; keys are compared ignoring case under the current
                // culture, so "Key" and "key" share one entry.
                if (_data == null)
                {
                    _data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                }
                return _data;
            }
        }


        /// <summary>
        /// Gets the procedure.
        /// </summary>
        #region Attributes
        [DisplayName("Procedure")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public Procedure Procedure
        {
            get
            {
                return _procedure;
            }
            internal set
            {
                _procedure = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        #region Attributes
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Document Object Model")]
        [DisplayName("Name")]
        #endregion
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Truncation applies only when a length limit can be reached through the procedure
                // chain; a detached parameter keeps the full name, however long.
                if (Procedure != null && Procedure.Database != null && Procedure.Database.Project != null && value != null && value.Length > Procedure.Database.Project.MaxParameterNameLength)
                {
                    // Sibling names are gathered, excluding this parameter, so the truncated name
                    // can be made distinct from the others in the same procedure.
                    List<string> names = new List<string>();
                    foreach (Parameter parameter in Procedure.Parameters)
                    {
                        if (parameter != this)
                        {
                            names.Add(parameter.Name);
                        }
                    }

                    _name = ConvertUtilities.TruncateName(value, Procedure.Database.Project.MaxParameterNameLength, names);
                }
                else
                {
                    _name = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is a type name.
        /// </summary>
        #region Attributes
        [DisplayName("Is TypeName")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public bool IsTypeName
        {
            get { return _isTypeName; }
            private set { _isTypeName = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the persistence default value should be used. 
        /// Useful for binding a procedure with default values without having them in the object model.
        /// </summary>
        #region Attributes
        [DisplayName("Use Persistence Default Value")]
        [ModelLevel(ModelLevel.Expert)]
        [Category("Persistence")]
        #endregion
        public bool MustUsePersistenceDefaultValue
        {
            // The value resolves in order: an explicit setting, then the linked method parameter,
            // then the data type. An unset Boolean parameter does not use the persistence default;
            // every other unset type does.
            get
            {
                if (_mustUsePersistenceDefaultValue.HasValue)
                {
                    return _mustUsePersistenceDefaultValue.Value;
                }
                if (this._methodParameter != null)
                {
                    return this._methodParameter.MustUsePersistenceDefaultValue;
                }
                if (this._dbType == DbType.Boolean)
                {
                    return false;
                }
                return true;
            }
            set
            {
                _mustUsePersistenceDefaultValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicated that the model is nullable (if false, the model will use default values).
        /// </summary>
        #region Attributes
        [DisplayName("Is Model Nullable")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Expert)]
        #endregion
        public bool IsModelNullable
        {
            // The value resolves in order: an explicit setting, then the linked method parameter,
            // then the column's property. It is false when none of these exist.
            get
            {
                if (_isModelNullable.HasValue)
                {
                    return _isModelNullable.Value;
                }
                if (this._methodParameter != null)
                {
                    return ((ITypedObject)this._methodParameter).IsModelNullable;
                }
                return (Column != null && Column.Property != null && Column.Property.IsModelNullable);
            }

            set
            {
                _isModelNullable = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is a track last write user.
        /// </summary>
        #region Attributes
        [DisplayName("Is TrackLastWriteUser")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public bool IsTrackLastWriteUser
        {
            get { return _isTrackLastWriteUser; }
            private set { _isTrackLastWriteUser = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicated if this parameter is sorted by.
        /// </summary>
        #region Attributes
        [DisplayName("Is Sort By")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsSortBy
        {
            get { return _isSortBy; }
            internal set { _isSortBy = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicated if this parameter is the sort direction.
        /// </summary>
        #region Attributes
        [DisplayName("Is Sort Direction")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsSortDirection
        {
            get { return _isSortDirection; }
            internal set { _isSortDirection = value; }
        }

        /// <summary>
        /// Gets a boolean indicating if this parameter is the page size.
        /// </summary>
        #region Attributes
        [DisplayName("Is Page Size")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsPageSize
        {
            get { return _isPageSize; }
            internal set { _isPageSize = value; }
        }

        /// <summary>
        /// Gets a boolean indicating if this parameter is the page index.
        /// </summary>
        #region Attributes
        [DisplayName("Is Page Index")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsPageIndex
        {
            get { return _isPageIndex; }
            internal set { _isPageIndex = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is the rowversion related to the procedure.
        /// </summary>
        #region Attributes
        [DisplayName("Is RowVersion")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsRowVersion
        {
            get { return _isRowVersion; }
            private set { _isRowVersion = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is a function parameter.
        /// </summary>
        #region Attributes
        [DisplayName("Is Ambient Parameter")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsFunctionParameter
        {
            // Any ambient parameter counts as a function parameter, whatever was assigned, so
            // setting this to false has no effect while IsAmbient is true.
            get
            {
                if (IsAmbient)
                {
                    return true;
                }
                return _functionParameter;
            }
            set
            {
                this._functionParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is an array.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Advanced)]
        [DefaultValue(false)]
        [DisplayName("Is Array")]
        [Category("Persistence")]
        #endregion
        public bool IsArray
        {
            get
            {
                return _isArray;
            }
            set
            {
                _isArray = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is an Ambient method parameter.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Expert)]
        [DefaultValue(false)]
        [DisplayName("Is Ambient")]
        [Category("Persistence")]
        #endregion
        public bool IsAmbient
        {
            // An explicit value wins; otherwise the Ambient flag is read from the linked method
            // parameter's options, and no method parameter means false.
            get
            {
                if (_isAmbient.HasValue)
                {
                    return _isAmbient.Value;
                }
                if (this.MethodParameter == null)
                {
                    return false;
                }
                return (this.MethodParameter.Options & Code.MethodParameterOptions.Ambient) == Code.MethodParameterOptions.Ambient;
            }
            set
            {
                this._isAmbient = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is a Snippet function.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Expert)]
        [DefaultValue(false)]
        [DisplayName("Is Snippet Function")]
        [Category("Persistence")]
        #endregion
        public bool IsSnippetFunction
        {
            get
            {
                return this._isSnippetFunction;
            }
            set
            {
                this._isSnippetFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets the function name.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Expert)]
        [DefaultValue(null)]
        [DisplayName("Function Name")]
        [Category("Persistence")]
        #endregion
        public string FunctionName
        {
            get
            {
                return this._functionName;
            }
            set
            {
                this._functionName = value;
            }
        }

        /// <summary>
        /// Only names of at least three characters wrapped in square brackets lose their outer
        /// brackets; for example "[dbo.f]" becomes "dbo.f", while "[]" and "x" are kept as given.
        /// </summary>
        internal void EvalFunctionName(string functionName, bool isSnippetFunction)
        {
            this.IsSnippetFunction = isSnippetFunction;
            // The snippet flag is stored as passed and is not derived from the brackets here, so a
            // caller can mark a non-bracketed name as a snippet.
            if (functionName != null && functionName.Length > 2 && functionName.StartsWith("[") && functionName.EndsWith("]"))
            {
                this.FunctionName = functionName.Substring(1, functionName.Length - 2);
            }
            else
            {
                this.FunctionName = functionName;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is read only.
        /// </summary>
        #region Attributes
        [DisplayName("Is Read Only")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this parameter is nullable.
        /// </summary>
        #region Attributes
        [DisplayName("Is Nullable")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsNullable
        {
            get
            {
                return _isNullable;
            }
            set
            {
                _isNullable = value;
            }
        }

        /// <summary>
        /// Gets or sets the default value for this parameter.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Advanced)]
        [DefaultValue(null)]
        [DisplayName("Default Value")]
        [Category("Persistence")]
        #endregion
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of this parameter.
        /// </summary>
        /// <remarks>
        /// This value is ignored if the data type is not a variable length data type.
        /// </remarks>
        #region Attributes
        [DisplayName("Size")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        #region Attributes
        [ModelLevel(ModelLevel.Expert)]
        [DisplayName("DbType")]
        [Category("Persistence")]
        #endregion
        public DbType DbType
        {
            get
            {
                return _dbType;
            }
            // Setting a fixed-length type resets Size to UnspecifiedSize, so set DbType before
            // Size; the reverse order loses the size.
            set
            {
                _dbType = value;
                if (!Property.HasTypeVariableLength(this._dbType))
                {
                    this.Size = UnspecifiedSize;
                }
            }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>The full name.</value>
        #region Attributes
        [DisplayName("Full Name")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public string FullName
        {
            // Always prefixed with "@", whatever the project load options, unlike DisplayName.
            get
            {
                return "@" + this.Name;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        #region Attributes
        [DisplayName("Display Name")]
        [Description("Defines this parameter display name. Used mostly for debugging purposes.")]
        [ModelLevel(ModelLevel.Expert)]
        [Category("Document Object Model")]
        #endregion
        public string DisplayName
        {
            // Requires a procedure linked to a database and project. UserVisible takes precedence
            // over CompactFormat; for example with UserVisible set: "[Proc].[Id] (Int32)";
            // compact: "[Proc][Id]"; otherwise "@Id".
            get
            {
                if ((this.Procedure.Database.Project.LoadOptions & ProjectLoadOptions.UserVisible) != 0)
                {
                    return "[" + this.Procedure.Name + "].[" + this.Name + "] (" + this._dbType + ")";
                }
                else if ((this.Procedure.Database.Project.LoadOptions & ProjectLoadOptions.CompactFormat) != 0)
                {
                    return "[" + this.Procedure.Name + "][" + this.Name + "]";
                }
                return "@" + this.Name;
            }
        }

        /// <summary>
        /// Gets the project entity.
        /// </summary>
        #region Attributes
        [DisplayName("Project Entity")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Model")]
        #endregion
        public Entity ProjectEntity
        {
            get { return _entity; }
            private set { _entity = value; }
        }

        /// <summary>
        /// Gets the method parameter.
        /// </summary>
        #region Attributes
        [DisplayName("Method Parameter")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        #endregion
        public MethodParameter MethodParameter
        {
            get { return this._methodParameter; }
            // Assigning a method parameter also recomputes the function name and snippet flag, so
            // an earlier FunctionName set by hand is overwritten. Assigning null leaves both as
            // they were.
            internal set
            {
                this._methodParameter = value;
                if (this._methodParameter != null)
                {
                    string functionName = this._methodParameter.ModelName;
                    // The model name is preferred; the plain method parameter name is used only
                    // when the model name is null or empty.
                    if (string.IsNullOrEmpty(functionName))
                    {
                        functionName = this._methodParameter.Name;
                    }

                    // A snippet is recognised by the same bracket rule EvalFunctionName uses to
                    // strip, so the flag and the stripping always agree here.
                    bool isSnippetFunction = (functionName.Length > 2 && functionName.StartsWith("[") && functionName.EndsWith("]"));

                    this.EvalFunctionName(functionName, isSnippetFunction);
                }
            }
        }

        /// <summary>
        /// Gets the direction of this parameter.
        /// </summary>
        #region Attributes
        [DisplayName("Direction")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public ParameterDirection Direction
        {
            get
            {
                return this._direction;
            }
            set
            {
                this._direction = value;
            }
        }

        ///<summary>
        ///Gets or sets a boolean indicating if this parameter is the blob key related to the procedure.
        ///</summary>
        #region Attributes
        [DisplayName("Is Blob Key")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsBlobKey
        {
            get { return _isBlobKey; }
            internal set { _isBlobKey = value; }
        }

        ///<summary>
        ///Gets or sets a boolean indicating if this parameter is the blob chunk related to the procedure.
        ///</summary>
        #region Attributes
        [DisplayName("Is Blob Chunk")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        #endregion
        public bool IsBlobChunk
        {
            get { return _isBlobChunk; }
            internal set { _isBlobChunk = value; }
        }

        /// <summary>
        /// Gets the position of this parameter if attached to a <see cref="Procedure"/>.
        /// </summary>
        #region Attributes
        [Browsable(false)]
        #endregion
        public int Index
        {
            // Position is found by reference in the procedure's list; -1 means no procedure or not
            // in its list. The scan is linear on every read.
            get
            {
                if (this.Procedure != null)
                {
                    for (int i = 0; i < this.Procedure.Parameters.Count; i++)
                    {
                        if (this.Procedure.Parameters[i] == this)
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">The format to use, or null to use the default format for this type.</param>
        /// <param name="formatProvider">The provider to use to format the value, or null to obtain the numeric format information from the current locale setting of the operating system.</param>
        /// <returns>The value of the current instance in the specified format.</returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // An empty or null format gives the default object text, not the name; any other
            // format is passed to the shared formatter.
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }
            
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #region IKeyable<string> Membres

        /// <summary>
        /// The key is the current name, so renaming changes the key under which this parameter is
        /// looked up.
        /// </summary>
        string IKeyable<string>.Key
        {
            get { return this.Name; }
        }

        event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged
        {
            add { }
            remove { }
        }

        #endregion
    }
}
