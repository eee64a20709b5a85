/*
 * Generates SQL script files from a project's persistence model and can then run them against a
 * live database. It is the common base that each concrete database producer specializes through
 * abstract members such as GetDataType, HasWidth and NamespaceUri. All configuration is stored as
 * attributes on one XML element: properties read and write that element directly, and a few
 * derived values (encoding, directories, connection string, database, templates and sub-producers)
 * are cached in fields that Reconfigure clears whenever the element is replaced. Initialize must
 * run before production so that Project, Producer and the element are in place. Produce then
 * reports its parameters and writes every script type and subtype, either through a custom
 * template or through the per-type sub-producer, recording each written path in ScriptFiles. It
 * then replays those files against the database in a fixed order and finishes with instance data,
 * blobs and the optional procedure emulator.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Design;
using GalreTo.Runtime.Database.Management;
using GalreTo.Producers.Database.Resources;
using Column = GalreTo.Model.Persistence.Column;
using Table = GalreTo.Model.Persistence.Table;
using Procedure = GalreTo.Model.Persistence.Procedure;

namespace GalreTo.Producers.Database
{
    using Database = GalreTo.Runtime.Database.Management.Database;

    /// <summary>
    /// Defines the base class for all database producers.
    /// </summary>
    [DefaultProperty("EditorTargetDirectory")]
    [TargetProperty("EditorTargetDirectory")]
    public abstract class DatabaseProducer : IProducer, INameTransformerOwner, IDataErrorInfo, IXmlElementOwner, INodeInfo, IXmlLineInfo, IProjectNode, IConfigurable, IFormattable, IDesignProducer, IHelpProvider, IConnectionStringsHolder, IConnectionStringContext, IConfigurableProducer
    {
        /// <summary>
        /// Occurs when production raises an event.
        /// </summary>
        public event Producer.OnProductionEventHandler Production
        {
            // The add and remove accessors are synchronized on this instance. Concurrent subscribe
            // and unsubscribe calls therefore cannot lose a delegate while the multicast field is
            // being recombined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _production += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _production -= value;
            }
        }
        /// <summary>
        /// Backing delegate for the Production event. OnProduction, ProduceFrom and RunScript read
        /// it directly instead of going through the event accessors.
        /// </summary>
        private Producer.OnProductionEventHandler _production;

        /// <summary>
        /// Holds one sub-producer per script type, filled lazily by GetProducer. Reconfigure
        /// replaces the whole dictionary, so sub-producers built under a previous configuration
        /// element are created again on next use.
        /// </summary>
        private Dictionary<ScriptType, SubDatabaseProducer> _subProducers = new Dictionary<ScriptType, SubDatabaseProducer>();

        ///<summary>
        /// Initializes a new instance of <see cref="DatabaseProducer"/>.
        ///</summary>
        protected DatabaseProducer()
        {
            // Maps each written script to its path. ProduceScript adds or overwrites entries, and
            // GetScriptFile and the run phase of Produce look paths up here. A script type and
            // subtype that was never written has no entry, so later steps see null for it.
            ScriptFiles = new Dictionary<ScriptDescriptor, string>();
        }

        /// <summary>
        /// Gets the namespace URI used for producer specific XML attributes.
        /// </summary>
        public abstract string NamespaceUri { get; }

        /// <summary>
        /// Gets the database type name.
        /// </summary>
        public abstract string DatabaseTypeName { get; }

        /// <summary>
        /// Gets the language name.
        /// </summary>
        public abstract string LanguageName { get; }

        /// <summary>
        /// Gets the maximum length of an identifier.
        /// </summary>
        public abstract int MaxIdentifierLength { get; }

        /// <summary>
        /// Raises the production event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected internal virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            // The delegate is copied to a local before the null check. A handler removed on
            // another thread between the check and the call then cannot turn the invocation into a
            // null reference.
            var handler = _production;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Raises the parameter value production event.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        protected internal void RaiseParameterValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            // Every parameter, information and warning event passes through OnProduction. A
            // subclass that overrides OnProduction therefore sees all of them, not only the file
            // events.
            OnProduction(this, ProductionEventArgs.CreateParameterValue(name, value));
        }

        /// <summary>
        /// Raises a development information event.
        /// </summary>
        /// <param name="information"></param>
        protected internal void RaiseInformation(string information)
        {
            // Unlike warnings, the information text is not checked for null;
            // OnDatabaseStatementRan passes null for every executed statement.
            OnProduction(this, ProductionEventArgs.CreateInformationEvent(information));
        }

        /// <summary>
        /// Raises a warning event.
        /// </summary>
        /// <param name="message"></param>
        protected internal void RaiseWarning(string message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            // The warning carries the owning producer's Name as its source, so Initialize must
            // have set Producer before any warning is raised.
            OnProduction(this, ProductionEventArgs.CreateWarningEvent(message, Producer.Name));
        }

        /// <summary>
        /// Determines if specified colum is an identity.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual bool IsIdentity(Column column)
        {
            // Returns true only when the column is flagged as identity and CanBeIdentity accepts
            // its resolved SQL type. A flagged column whose type the provider rejects is produced
            // as an ordinary column. A null column counts as not identity instead of throwing.
            if (column == null)
                return false;

            if (!column.IsIdentity)
                return false;

            return CanBeIdentity(GetDataType(column));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public virtual bool CanBeIdentity(string dataType)
        {
            // true by default
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="typedObject"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <param name="isArray"></param>
        /// <returns></returns>
        public abstract string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray);

        /// <summary>
        /// Gets the specified data type for this user type.
        /// </summary>
        /// <param name="userType">A user type for which to determine the specified type.</param>
        /// <returns>The data type as specified for this user type; or <b>null</b> if the user type does not specify a data type.</returns>
        public virtual string GetSpecifiedSize(UserType userType)
        {
            if (userType == null)
                throw new ArgumentNullException("userType");
            // Only the user type's own element is consulted; unlike the ITypedObject overload,
            // there is no further fallback beyond it.
            return GetSpecifiedSize(userType.Element);
        }

        /// <summary>
        /// Gets the specified data type for this object.
        /// </summary>
        /// <param name="o">An object for which to determine the specified type.</param>
        /// <returns>The data type as specified for this object; or <b>null</b> if the property does not specify a data type.</returns>
        public virtual string GetSpecifiedSize(ITypedObject o)
        {
            // A null typed object yields null rather than throwing, so callers can pass a column's
            // optional Property without checking it first.
            if (o == null)
                return null;
            // The object's own element is checked before its user type's element, and the first
            // explicit size wins. Example: a property with no size attribute whose user type
            // declares size 50 returns "50", while a size on the property itself overrides the
            // user type.
            string size = GetSpecifiedSize(o.Element);
            if (size != null)
                return size;
            if (o.UserType == null)
                return null;
            return GetSpecifiedSize(o.UserType);
        }

        /// <summary>
        /// Gets the specified size for this element.
        /// </summary>
        /// <param name="element">An element for which to determine the specified type.</param>
        /// <returns>The size as specified for this element or <b>null</b> if nothing is specified.</returns>
        public virtual string GetSpecifiedSize(XmlElement element)
        {
            if (element == null)
                return null;
            // The size attribute is read through GetXmlAttribute, which looks it up with the
            // producer's NamespaceUri, and the text then passes through ConvertUtilities.Nullify
            // before being returned.
            return ConvertUtilities.Nullify(GetXmlAttribute<string>(element, "size", null), true);
        }

        /// <summary>
        /// Gets the specified data type for this user type.
        /// </summary>
        /// <param name="userType">A user type for which to determine the specified type.</param>
        /// <returns>The data type as specified for this user type; or <b>null</b> if the user type does not specify a data type.</returns>
        public virtual string GetSpecifiedDataType(UserType userType)
        {
            if (userType == null)
                throw new ArgumentNullException("userType");
            // As with sizes, only the user type's own element is read here.
            return GetSpecifiedDataType(userType.Element);
        }

        /// <summary>
        /// Gets the specified data type for this object.
        /// </summary>
        /// <param name="o">An object for which to determine the specified type.</param>
        /// <returns>The data type as specified for this object; or <b>null</b> if the property does not specify a data type.</returns>
        public virtual string GetSpecifiedDataType(ITypedObject o)
        {
            if (o == null)
                return null;
            // Same precedence as for sizes: a dataType attribute on the object's element beats one
            // on its user type's element.
            string dataType = GetSpecifiedDataType(o.Element);
            if (dataType != null)
                return dataType;
            if (o.UserType == null)
                return null;
            return GetSpecifiedDataType(o.UserType);
        }

        /// <summary>
        /// Gets the specified data type for this element.
        /// </summary>
        /// <param name="element">An element for which to determine the specified type.</param>
        /// <returns>The data type as specified for this element or <b>null</b> if nothing is specified.</returns>
        public virtual string GetSpecifiedDataType(XmlElement element)
        {
            if (element == null)
                return null;
            // Read with the producer's NamespaceUri through GetXmlAttribute, so only the
            // provider-specific dataType attribute applies and each provider can declare its own
            // type for the same model element.
            return ConvertUtilities.Nullify(GetXmlAttribute<string>(element, "dataType", null), true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual string GetDataType(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            string dataType;

            // Precedence: an explicit dataType on the method parameter, then one on the mapped
            // column's property, then the provider's row version type, and only then the provider
            // mapping from DbType, size and array flag. The first branch that yields a value
            // decides the type.
            if (parameter.MethodParameter != null)
            {
                dataType = GetSpecifiedDataType(parameter.MethodParameter);
                if (dataType != null)
                    return dataType;
            }

            if (parameter.Column != null)
            {
                dataType = GetSpecifiedDataType(parameter.Column.Property);
                if (dataType != null)
                    return dataType;
            }

            // RowVersionDataType is null in this base class, so this branch only takes effect for
            // providers that override it with a concrete type.
            if (parameter.IsRowVersion && !string.IsNullOrEmpty(RowVersionDataType))
                return RowVersionDataType;

            // The mapping receives the method parameter when there is one, otherwise the column's
            // property. It receives null when the parameter has neither, and then has only DbType,
            // size and the array flag to work from.
            ITypedObject typedObject = parameter.MethodParameter;
            if (typedObject == null && parameter.Column != null)
                typedObject = parameter.Column.Property;
            return GetDataType(typedObject, parameter.DbType, parameter.Size, parameter.IsArray);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual string GetDataType(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // View columns are resolved before anything else because they may stand for an entity
            // column defined elsewhere.
            ViewColumn viewColumn = (column as ViewColumn);
            if (viewColumn != null)
            {
                // A view column backed by an entity column takes that column's full resolution,
                // including explicit types and row version handling. Otherwise the view property
                // is mapped directly from the view column's own DbType and size, never as an
                // array.
                if (viewColumn.EntityColumn != null)
                    return GetDataType(viewColumn.EntityColumn);

                return GetDataType(viewColumn.ViewProperty, viewColumn.DbType, viewColumn.Size, false);
            }

            if (column.Property != null)
            {
                // An explicit dataType on the property, or on its user type, overrides every
                // computed type.
                string dataType = GetSpecifiedDataType(column.Property);
                if (dataType != null)
                    return dataType;
            }

            // Row version columns take the provider's row version type when one is defined; in
            // this base class that type is null, so they fall through to the mapping.
            if (column.IsRowVersion && !string.IsNullOrEmpty(RowVersionDataType))
                return RowVersionDataType;

            // Column types are never mapped as arrays; only parameters pass an array flag.
            return GetDataType(column.Property, column.DbType, column.Size, false);
        }

        /// <summary>
        /// Gets the GalreTo property behind an ITypedObject, among Property, MethodParameter and ViewProperty.
        /// </summary>
        /// <param name="typedObject">The typed object for which to get the property.</param>
        /// <returns>GalreTo Property or <b>null</b> if the type is not supported.</returns>
        public static Property GetPropertyFromTypedObject(ITypedObject typedObject)
        {
            // The three supported shapes are checked in turn. Method parameters and view
            // properties contribute the project property they are bound to, which may itself be
            // null, and any other ITypedObject returns null.
            Property property = typedObject as Property;
            if (property != null)
                return property;

            var methodParameter = typedObject as MethodParameter;
            if (methodParameter != null)
                return methodParameter.ProjectProperty;

            var viewProperty = typedObject as ViewProperty;
            if (viewProperty != null)
                return viewProperty.ProjectProperty;

            return null;
        }

        /// <summary>
        /// Determines if this particular object is a Xml type (BLOB with large XML serialization mode or FTS Document).
        /// </summary>
        /// <param name="typedObject">An object for which to determine the Xml type.</param>
        /// <returns><b>true</b> for Xml type, <b>false</b> otherwise.</returns>
        public virtual bool IsXmlType(ITypedObject typedObject)
        {
            // IsXmlType asks about the underlying project property, so a method parameter or view
            // property bound to an XML-serialized property counts as XML too. When no property can
            // be found, the answer is false.
            Property property = GetPropertyFromTypedObject(typedObject);

            if (property == null)
                return false;
            // Xml-serialized properties and Document UI types count as XML, and GetSize
            // returns no size for them.
            return property.PersistenceSerializationMode == PersistenceSerializationMode.Xml || property.UIType == UIType.Document;
        }

        /// <summary>
        /// Determines if sort for this table is supported.
        /// </summary>
        /// <param name="column">The table ref column.</param>
        /// <returns><b>true</b> if the column can be sorted, <b>false</b> otherwise.</returns>
        public virtual bool CanSortBy(TableRefColumn column)
        {
            // A missing table ref, or one without an underlying column, counts as sortable.
            // Otherwise the column overload decides, and in this base class that always allows
            // sorting.
            return column == null || column.Column == null || CanSortBy(column.Column);
        }

        /// <summary>
        /// Determines if sort for this column is supported.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns><b>true</b> if the column can be sorted, <b>false</b> otherwise.</returns>
        public virtual bool CanSortBy(Column column)
        {
            // Base providers allow sorting on every column; a dialect that cannot sort certain
            // column types can override this.
            return true;
        }

        /// <summary>
        /// Determines if the specified column prevents using DISTINCT.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns><b>true</b> if the column prevents using DISTINCT, <b>false</b> otherwise.</returns>
        public virtual bool PreventsDistinct(Column column)
        {
            // BLOB, CLOB, XML cannot use DISTINCT
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual string GetSize(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            string size;

            // Parameter size precedence mirrors GetDataType: an explicit size on the method
            // parameter, then one on the mapped column's property, then the numeric size.
            if (parameter.MethodParameter != null)
            {
                size = GetSpecifiedSize(parameter.MethodParameter);
                if (size != null)
                    return size;
            }

            if (parameter.Column != null)
            {
                size = GetSpecifiedSize(parameter.Column.Property);
                if (size != null)
                    return size;
            }

            // The data type is resolved first because a size is only written for types that take a
            // width.
            string dataType = GetDataType(parameter);
            // Example: a parameter of size 50 whose data type reports a width yields "50". A size
            // of int.MaxValue is treated as unbounded and yields null, as does any size on a type
            // without a width.
            if (parameter.Size != int.MaxValue && HasWidth(dataType))
                return parameter.Size.ToString();
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual string GetSize(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // XML types never carry a size, even when the column or property declares one, because
            // this check runs before the explicit size lookup.
            if (IsXmlType(column.Property))
                return null;

            if (column.Property != null)
            {
                // An explicit size on the property or its user type wins over the column's numeric
                // size.
                string size = GetSpecifiedSize(column.Property);
                if (size != null)
                    return size;
            }

            // RowVersionSize is null in this base class, so row version columns fall through to
            // the numeric size unless a provider defines one.
            if (column.IsRowVersion && !string.IsNullOrEmpty(RowVersionSize))
                return RowVersionSize;

            // int.MaxValue marks an unbounded column and produces no size. Other sizes are
            // formatted with the invariant culture, so 255 becomes "255" whatever the current
            // culture is.
            return (column.Size == int.MaxValue) ? null : column.Size.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public abstract bool HasWidth(string dataType);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual string GetFormula(string text)
        {
            if (text == null)
                return null;
            // Surrounding whitespace is trimmed before the parentheses test, so " (x) " still
            // counts as a formula.
            text = text.Trim();
            // A value wrapped in parentheses is treated as a SQL expression and returned without
            // the outer pair: "(CURRENT_TIMESTAMP)" gives "CURRENT_TIMESTAMP", and "()" gives an
            // empty string. Anything else, including an empty string, returns null so that callers
            // fall back to a literal.
            if (text.StartsWith("(") && text.EndsWith(")"))
                return text.Substring(1, text.Length - 2);
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual string ChangeType(string dataType, string value)
        {
            // The base conversion returns the value untouched; a provider can override it to quote
            // or convert a literal for the given SQL type. The data type must still be non-null
            // here even though it is not used.
            if (dataType == null)
                throw new ArgumentNullException("dataType");
            return value;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public virtual string EscapeIdentifier(string identifier)
        {
            // The base producer leaves identifiers as they are; a provider that needs quoting
            // overrides this.
            return identifier;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual string EscapeSql(string text)
        {
            if (text == null)
                return null;
            // Doubling single quotes keeps text inside a SQL string literal: "it's" becomes
            // "it''s". Null passes through as null.
            return text.Replace("'", "''");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual string GetDefaultValue(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // A parenthesized default is emitted as a formula and skips literal conversion
            // entirely.
            string defaultValue = GetFormula(column.DefaultValue);
            if (defaultValue != null)
                return defaultValue;

            // Otherwise the raw default is handed to ChangeType together with the column's
            // resolved data type. A null DefaultValue makes GetFormula return null and ChangeType
            // receive null.
            return ChangeType(GetDataType(column), column.DefaultValue);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual string GetDefaultValue(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // Same two-step rule as for columns: a parenthesized formula first, then a literal
            // converted for the parameter's resolved data type.
            string defaultValue = GetFormula(parameter.DefaultValue);
            if (defaultValue != null)
                return defaultValue;

            return ChangeType(GetDataType(parameter), parameter.DefaultValue);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected virtual bool IsValidIdentifierPart(char c)
        {
            // per default all parts are valid
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected virtual bool IsValidIdentifierStart(char c)
        {
            // per default all starts are valid
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual string GetValidIdentifier(string text)
        {
            // A null name returns null instead of throwing.
            if (text == null)
                return null;
            StringBuilder builder = new StringBuilder(text.Length);
            // The first character is kept if the provider accepts it as a start; otherwise it is
            // replaced by an underscore, so the result has the same first position filled either
            // way.
            if (IsValidIdentifierStart(text[0]))
                builder.Append(text[0]);
            else
                builder.Append('_');
            // upNext records that a space was dropped, so the next accepted character is
            // upper-cased in the current culture. With the base hooks every character is accepted
            // and the text comes back unchanged. A provider that rejects spaces turns "order date"
            // into "orderDate".
            bool upNext = false;
            for (int i = 1; i < text.Length; i++)
            {
                // Rejected characters other than a space become underscores without clearing
                // upNext. With spaces and dashes rejected, "a -b" becomes "a_B", and consecutive
                // spaces collapse, so "a  b" becomes "aB".
                if (IsValidIdentifierPart(text[i]))
                {
                    if (upNext)
                    {
                        builder.Append(char.ToUpper(text[i], CultureInfo.CurrentCulture));
                        upNext = false;
                    }
                    else
                        builder.Append(text[i]);
                }
                else if (text[i] == ' ')
                    upNext = true;
                else
                    builder.Append('_');
            }
            return builder.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void AddSignature(IndentedTextWriter writer)
        {
            // s is either null or a leading space followed by the full date and time pattern in
            // the invariant culture; concatenating a null adds nothing to the header.
            string s;

            // RemoveDates keeps the header identical across runs, so regenerated scripts differ
            // only when their content does.
            if ((ProductionFlags & ProductionFlags.RemoveDates) == ProductionFlags.RemoveDates)
                s = null;
            else
                s = " " + DateTime.Now.ToString("f", CultureInfo.InvariantCulture);

            // The header is written as a single SQL block comment. It records the concrete
            // producer type, the current culture, the UI culture and the output encoding, so
            // scripts generated under different settings show it at the top.
            writer.WriteLine("/* GalreTo Generated" + s + ". Producer:" + GetType().FullName + ". Culture:" + CultureInfo.CurrentCulture + ". UiCulture:" + CultureInfo.CurrentUICulture + ". Encoding:" + OutputEncoding.HeaderName + " (http://www.sytara.com) */");

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IEnumerable<ScriptFile> GetScriptFiles(ScriptType type)
        {
            // Yields lazily, in ScriptSubType enum order, only the subtypes already written for
            // this type. Before ProduceScript has run for the type, nothing is yielded.
            foreach (ScriptSubType subType in Enum.GetValues(typeof(ScriptSubType)))
            {
                ScriptFile file = GetScriptFile(type, subType);
                if (file != null)
                    yield return file;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        public ScriptFile GetScriptFile(ScriptType type, ScriptSubType subType)
        {
            // A fresh descriptor serves as the lookup key, so the match depends on
            // ScriptDescriptor comparing by type and subtype. When nothing was recorded the result
            // is null, which RunScript treats as nothing to run.
            ScriptDescriptor descriptor = new ScriptDescriptor(type, subType);
            string fileName;
            if (ScriptFiles.TryGetValue(descriptor, out fileName))
                return new ScriptFile(type, subType, fileName);
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        public Dictionary<ScriptDescriptor, string> ScriptFiles
        {
            // Only this class can replace the dictionary; callers can still read and change its
            // entries.
            get; private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string FileExtension
        {
            get
            {
                // Used both for script file names and for template paths that have no extension of
                // their own.
                return ".sql";
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public TablesProducer TablesProducer
        {
            get
            {
                // Each typed accessor goes through GetProducer, so the first access creates and
                // caches the sub-producer. The cast throws InvalidCastException if an overriding
                // CreateProducerInstance returns an unrelated type for that script type.
                return (TablesProducer)GetProducer(ScriptType.Tables);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ProceduresProducer ProceduresProducer
        {
            get
            {
                return (ProceduresProducer)GetProducer(ScriptType.Procedures);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public InstancesProducer InstancesProducer
        {
            get
            {
                return (InstancesProducer)GetProducer(ScriptType.Instances);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public RuntimeSupportProducer RuntimeSupportProducer
        {
            get
            {
                return (RuntimeSupportProducer)GetProducer(ScriptType.RuntimeSupport);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public SchemasProducer SchemasProducer
        {
            get
            {
                return (SchemasProducer)GetProducer(ScriptType.Schemas);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ViewsProducer ViewsProducer
        {
            get
            {
                return (ViewsProducer)GetProducer(ScriptType.Views);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public RelationsProducer RelationsProducer
        {
            get
            {
                return (RelationsProducer)GetProducer(ScriptType.Relations);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scriptType"></param>
        /// <returns></returns>
        public SubDatabaseProducer GetProducer(ScriptType scriptType)
        {
            SubDatabaseProducer producer;
            // The sub-producer is created on first request through the overridable
            // CreateProducerInstance and kept until Reconfigure replaces the dictionary. An
            // unsupported script type surfaces as the NotSupportedException thrown there, and
            // nothing is cached for it.
            if (!_subProducers.TryGetValue(scriptType, out producer))
            {
                producer = CreateProducerInstance(scriptType);
                _subProducers.Add(scriptType, producer);
            }
            return producer;
        }

        /// <summary>
        /// Gets the name of the database [owner] object (dotless.entityname.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual string GetOwner(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            // The owner attribute is a composite format where {0} is the entity's schema and {1}
            // the entity itself. Without the attribute, the owner is just the schema.
            string value = GetXmlAttribute<string>(entity.Element, "owner", null);
            if (value == null)
                value = "{0}";
            // Example: owner "{0}_ext" for schema "sales" gives "sales_ext". Formatting uses the
            // project's culture, so Project must be set by then.
            return string.Format(Project.Culture, value, entity.Schema, entity);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual bool MustProduce(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The checks run in order, and any refusal stops the entity from being produced: the
            // Skip production flag, then an implemented or produce attribute set to false in the
            // producer's namespace, then the store filter.
            if ((entity.ProductionFlags & ProductionFlags.Skip) == ProductionFlags.Skip)
                return false;

            if (!GetXmlAttribute<bool>(entity.Element, "implemented", true))
                return false;

            if (!GetXmlAttribute<bool>(entity.Element, "produce", true))
                return false;

            // With no StoreName, entities of every store pass. Otherwise the entity's store name
            // must equal StoreName ignoring case.
            if (string.IsNullOrEmpty(StoreName))
                return true;
            return (string.Compare(StoreName, entity.Store.Name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Gets the GalreTo production signature.
        /// </summary>
        /// <returns>The GalreTo production signature.</returns>
        public virtual string GetSignature()
        {
            // The signature is built from the owning Producer's flags, not from this producer's
            // own ProductionFlags property.
            return BaseProducer.GetSignature(_producer.ProductionFlags);
        }

        /// <summary>
        /// Gets the procedure emulator producer.
        /// </summary>
        protected virtual ProcedureEmulatorProducer ProcedureEmulatorProducer
        {
            get
            {
                // The emulator is created lazily and only when EmulatorName is non-null. The base
                // EmulatorName is null, so the emulator steps in Initialize, Produce and Terminate
                // do nothing unless a subclass names one. Reconfigure clears the cached instance.
                if (_procedureEmulatorProducer == null && EmulatorName != null)
                    _procedureEmulatorProducer = CreateProcedureEmulatorProducer();
                return _procedureEmulatorProducer;
            }
        }

        /// <summary>
        /// Gets the name of the emulator producer.
        /// </summary>
        public virtual string EmulatorName
        {
            get
            {
                // Null disables the procedure emulator entirely.
                return null;
            }
        }

        /// <summary>
        /// Creates a producer which will be in charge of emulator file generation.
        /// </summary>
        /// <returns>A procedure emulator producer instance.</returns>
        protected virtual ProcedureEmulatorProducer CreateProcedureEmulatorProducer()
        {
            // The emulator receives this producer so that it can read the same configuration and
            // project.
            return new ProcedureEmulatorProducer(this);
        }

        /// <summary>
        /// Creates the appropriate sub-database producer for the specified script type.
        /// </summary>
        /// <param name="scriptType"></param>
        /// <returns></returns>
        protected virtual SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
        {
            // Each supported script type maps to its standard sub-producer bound to this producer,
            // and a subclass can override this to substitute its own. Any other value throws
            // NotSupportedException, which propagates out of GetProducer.
            switch (scriptType)
            {
                case ScriptType.RuntimeSupport:
                    return new RuntimeSupportProducer(this);
                case ScriptType.Tables:
                    return new TablesProducer(this);
                case ScriptType.Instances:
                    return new InstancesProducer(this);
                case ScriptType.Procedures:
                    return new ProceduresProducer(this);
                case ScriptType.Views:
                    return new ViewsProducer(this);
                case ScriptType.Schemas:
                    return new SchemasProducer(this);
                case ScriptType.Relations:
                    return new RelationsProducer(this);
                default:
                    throw new NotSupportedException();
            }
        }

        #region IProducer Membres

        /// <summary>
        /// Gets the <see cref="Project"/> owning this producer.
        /// </summary>
        public Project Project
        {
            // Null until Initialize runs; several getters, such as GetOwner and
            // ConcurrencyErrorNumber, dereference it without checking.
            get { return _project; }
        }

        /// <summary>
        /// Gets the associated producer.
        /// </summary>
        public Producer Producer
        {
            // Null until Initialize runs; ProductionFlags and RaiseWarning read it without
            // checking.
            get { return _producer; }
        }

        /// <summary>
        /// Gets the producer configuration element.
        /// </summary>
        public virtual XmlElement Element
        {
            get
            {
                // Before Initialize, or when no element was assigned, a detached empty
                // configuration element is created. Property getters and setters always have
                // somewhere to read and write, but values set on it live only in that private
                // document.
                if (_element == null)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<configuration />");
                    _element = (XmlElement)document.FirstChild;
                }
                return _element;
            }
            set
            {
                // Assigning the same instance does nothing. Any other value, including null,
                // replaces the element and drops every cached derived value through Reconfigure.
                if (_element == value)
                    return;
                _element = value;
                Reconfigure();
            }
        }

        /// <summary>
        /// Reconfigures this producer by clearing caches.
        /// </summary>
        protected virtual void Reconfigure()
        {
            // Clears each cached value that was derived from configuration, so the next access
            // recomputes it from the new element. The project, owning producer, production options
            // and already recorded ScriptFiles are kept.
            _outputEncoding = null;
            _fullTargetDirectory = null;
            _fullTemplatesDirectory = null;
            _templates = null;
            _subProducers = new Dictionary<ScriptType, SubDatabaseProducer>();
            _connectionString = null;
            _database = null;
            _procedureEmulatorProducer = null;
        }

        #region Codegeneration

        /// <summary>
        /// Gets or sets the required production flags for this producer.
        /// </summary>
        [Description("Defines options for the production phase.")]
        [Category("Production")]
        [ModelValue(ProductionFlags.None)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual ProductionFlags ProductionFlags
        {
            get
            {
                // When the attribute is absent, the owning Producer's flags apply, so Producer
                // must be set before this is read. The setter stores the enum's name text.
                return XmlUtilities.GetAttribute(Element, "productionFlags", Producer.ProductionFlags);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "productionFlags", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Byte Order Mark (BOM) will be emitted for encodings that support it.
        /// </summary>
        /// <value><c>true</c> to indicate that the byte order mark will be emitted; otherwise, <c>false</c>.</value>
        [Description("Determines if the Byte Order Mark (BOM) will be emitted for encodings that support it.")]
        [Category("Production")]
        [DefaultValue(true)]
        [DisplayName("Output Encoding Emit Identifier")]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool OutputEncodingEmitIdentifier
        {
            get
            {
                // Without the attribute, the project's setting applies, or true when no project is
                // attached.
                return XmlUtilities.GetAttribute(Element, "outputEncodingEmitIdentifier", Project != null ? Project.OutputEncodingEmitIdentifier : true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "outputEncodingEmitIdentifier", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual StatementReaderOptions StatementReaderOptions
        {
            get
            {
                // Defaults to TrimColumnNames when the attribute is absent; the value is passed to
                // every Database.RunScript call.
                return XmlUtilities.GetAttribute(Element, "statementReaderOptions", StatementReaderOptions.TrimColumnNames);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "statementReaderOptions", value.ToString());
            }
        }

        /// <summary>
        /// Gets the unicode prefix.
        /// </summary>
        public virtual string DefaultUnicodeInstancePrefix
        {
            get
            {
                // Defaults to "N" when the attribute is absent, and the text then passes through
                // ConvertUtilities.Nullify.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultUnicodeInstancePrefix", "N"), true);
            }
        }

        /// <summary>
        /// Gets or sets the output encoding.
        /// </summary>
        [Description("Defines the character encoding for scripts. If nothing is specified, the producer will use encoding defined at project level.")]
        [Category("Production")]
        [DisplayName("Output Encoding")]
        [DefaultValue(null)]
        [Editor(typeof(EncodingEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(EncodingConverter))]
        [ModelLevel(ModelLevel.Layer)]
        public virtual Encoding EditorOutputEncoding
        {
            get
            {
                // Only the outputEncoding attribute is shown here; the scriptsEncoding override
                // and the project fallback are applied by OutputEncoding. An encoding name the
                // platform does not know makes Encoding.GetEncoding throw.
                string value = XmlUtilities.GetAttribute(Element, "outputEncoding", (string)null);
                if (string.IsNullOrEmpty(value))
                    return null;
                return Encoding.GetEncoding(value);
            }
            set
            {
                // The encoding is stored by its HeaderName, and the cached effective encoding is
                // cleared so that the next OutputEncoding read recomputes it.
                if (value != null)
                    XmlUtilities.SetAttribute(Element, "outputEncoding", value.HeaderName);
                else
                    XmlUtilities.SetAttribute(Element, "outputEncoding", null);
                _outputEncoding = null;
            }
        }

        ///<summary>
        /// Gets the output encoding.
        ///</summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Encoding OutputEncoding
        {
            get
            {
                // Only values resolved from this element, or the default, are cached in
                // _outputEncoding. The project fallback is returned without caching, so changes at
                // project level are picked up on every read.
                if (_outputEncoding == null)
                {
                    // check for override at this level
                    string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "scriptsEncoding", (string)null), true);
                    // if not overridden, check the output encoding
                    if (value == null)
                    {
                        value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "outputEncoding", (string)null), true);
                        // if not found, use project encoding
                        if (value == null && Project != null)
                            return Project.OutputEncoding;
                    }
                    // if not found at all, get default
                    if (value == null)
                        value = OutputEncodingEmitIdentifier ? Encoding.UTF8.EncodingName : new UTF8Encoding(false).EncodingName;
                    _outputEncoding = Encoding.GetEncoding(value);
                    // special case for UTF-8, fix the codepage identifier to avoid fake UTF-8s.
                    if (string.Compare(_outputEncoding.HeaderName, "utf-8", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // UTF-8 is adjusted to match OutputEncodingEmitIdentifier. When a byte
                        // order mark is wanted, an encoding without a preamble is replaced by one
                        // that emits it; when it is not wanted, a preamble-emitting encoding is
                        // replaced by one that omits it. Other encodings are used exactly as
                        // resolved.
                        if (OutputEncodingEmitIdentifier)
                        {
                            if (_outputEncoding.GetPreamble().Length == 0)
                                _outputEncoding = new UTF8Encoding(true);
                        }
                        else
                        {
                            if (_outputEncoding.GetPreamble().Length > 0)
                                _outputEncoding = new UTF8Encoding(false);
                        }
                    }
                }
                return _outputEncoding;
            }
            set
            {
                if (value != null)
                    XmlUtilities.SetAttribute(Element, "outputEncoding", value.HeaderName);
                else
                    XmlUtilities.SetAttribute(Element, "outputEncoding", null);
            }
        }

        /// <summary>
        /// Gets or sets the target directory.
        /// </summary>
        [Description("Defines the directory path where scripts will be generated.")]
        [Category("Production")]
        [DisplayName("Target Directory")]
        [ModelLevel(ModelLevel.Product)]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [VisualStudioTargetProject(null)]
        public virtual string EditorTargetDirectory
        {
            get
            {
                // Returns the configured text resolved for display. Rooted paths, and any path
                // when targets are not model-relative, come back as written; relative ones are
                // made absolute against the package directory. Unlike FullTargetDirectory, format
                // placeholders are not expanded here.
                string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "targetDirectory", (string)null), true);

                if (value == null)
                    return null;

                if (Path.IsPathRooted(value) || !IsTargetRelativeToModelDirectory)     
                    return value;
                return Path.GetFullPath(Path.Combine(Project.Package.DirectoryPath, value));
            }
            set
            {
                // When targets are model-relative, an absolute path is stored in portable relative
                // form so the attribute stays valid when the model moves. Comparing against the
                // getter's resolved value skips writes that would not change the effective
                // directory.
                if (IsTargetRelativeToModelDirectory && value != null && Path.IsPathRooted(value))
                    value = Project.Package.GetPortableRelativeDirectoryPath(value);

                if (value == EditorTargetDirectory)
                    return;

                XmlUtilities.SetAttribute(Element, "targetDirectory", value);
                // Dropping the cached full path makes FullTargetDirectory recompute it from the
                // new attribute.
                _fullTargetDirectory = null;
            }
        }

        /// <summary>
        /// Gets or sets the target directory.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string FullTargetDirectory
        {
            get
            {
                // Outside a web request, the attribute (default ".") is formatted with {0} as the
                // project default namespace and {1} as the store name. A relative result is
                // anchored to the model file's directory when targets are model-relative, then
                // made absolute. Example: "Out\{0}" with namespace "Sales" becomes Out\Sales
                // beside the model file.
                if (_fullTargetDirectory == null)
                {
                    // Inside a web request, the attribute is resolved against the application's
                    // physical root instead, without placeholder expansion or the model-relative
                    // rule.
                    if (HttpContext.Current == null)
                    {
                        string value = XmlUtilities.GetAttribute(Element, "targetDirectory", ".");
                        value = string.Format(CultureInfo.CurrentCulture, value, Project != null ? Project.DefaultNamespace : null, StoreName);

                        if (!Path.IsPathRooted(value) && IsTargetRelativeToModelDirectory && Project != null && Project.Part != null && Project.Part.Package != null && Project.Part.Package.FilePath != null)
                            value = Path.Combine(Path.GetDirectoryName(Project.Part.Package.FilePath), value);

                        _fullTargetDirectory = Path.GetFullPath(value);
                    }
                    else
                        _fullTargetDirectory = Path.GetFullPath(Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, XmlUtilities.GetAttribute(Element, "targetDirectory", ".")));
                }
                return _fullTargetDirectory;
            }
            set
            {
                // Stores the value as given, without the portable-relative conversion that
                // EditorTargetDirectory applies, and drops the cached full path.
                XmlUtilities.SetAttribute(Element, "targetDirectory", value);
                _fullTargetDirectory = null;
            }
        }

        /// <summary>
        /// Determines whether target path is relative to the model directory.
        /// </summary>
        /// <value><c>true</c> relative to the model directory (the default behavior) ; otherwise, <c>false</c>.</value>
        public virtual bool IsTargetRelativeToModelDirectory
        {
            // True when the attribute is absent; it controls both target and template directory
            // resolution.
            get { return XmlUtilities.GetAttribute(Element, "targetRelativeToModelDirectory", true); }
        }

        #endregion

        /// <summary>
        /// Gets the related <see cref="Store"/>.
        /// </summary>
        public virtual Store Store
        {
            get
            {
                // Null when no store name is configured or no project is attached. Otherwise the
                // project's store collection resolves the name.
                if (string.IsNullOrEmpty(StoreName))
                    return null;

                if (Project == null)
                    return null;

                return Project.Stores[StoreName];
            }
        }

        /// <summary>
        /// Gets the data type for a RowVersion column.
        /// </summary>
        public virtual string RowVersionDataType
        {
            get
            {
                // Null means row version columns get no special type; GetDataType then uses the
                // normal mapping.
                return null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string RowVersionSize
        {
            get
            {
                // Null means row version columns use their numeric size in GetSize.
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the concurrency error number.
        /// </summary>
        public virtual int ConcurrencyErrorNumber
        {
            get
            {
                // Defaults to the project's persistence concurrency error number, so Project must
                // be set before reading.
                return XmlUtilities.GetAttribute(Element, "concurrencyErrorNumber", Project.PersistenceConcurrencyErrorNumber);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "concurrencyErrorNumber", value.ToString());
            }
        }

        /// <summary>
        /// Determines if the DISTINCT keyword should be used in Query Impl methods when the passed PageSetting's AllowDuplicateRows is set to false.
        /// </summary>
        public virtual bool AllowSelectDistinct
        {
            get
            {
                // True when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "allowSelectDistinct", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "allowSelectDistinct", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the <see cref="Transaction"/> will use the <see cref="TransactionScope"/> or <see cref="IDbTransaction"/> behavior.
        /// </summary>
        /// <value><c>true</c> to explicitely use local transactions, <c>false</c> to let the actual transaction determine the behavior.</value>
        [Description("Determines if local transactions must be used.")]
        [Category("Production")]
        [DisplayName("Use Local Transactions")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustUseLocalTransactions
        {
            get
            {
                // The attribute name is useLocalTransactions, not the property name; true when it
                // is absent.
                return XmlUtilities.GetAttribute(Element, "useLocalTransactions", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "useLocalTransactions", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the identifier for current date.
        /// </summary>
        public virtual string GetDateFunction
        {
            get
            {
                // Written by WriteFunction for GetDate; the default is the standard
                // CURRENT_TIMESTAMP keyword.
                return XmlUtilities.GetAttribute(Element, "getDateFunction", "CURRENT_TIMESTAMP");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "getDateFunction", value);
            }
        }

        /// <summary>
        /// Gets or sets the identifier for current UTC date.
        /// </summary>
        public virtual string GetUtcDateFunction
        {
            get
            {
                // Written by WriteFunction for GetUtcDate; the default is the same keyword as the
                // local date, so dialects with a distinct UTC function must configure or override
                // it.
                return XmlUtilities.GetAttribute(Element, "getUtcDateFunction", "CURRENT_TIMESTAMP");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "getUtcDateFunction", value);
            }
        }

        /// <summary>
        /// Gets or sets the identifier for current user.
        /// </summary>
        public virtual string GetUserFunction
        {
            get
            {
                // Written by WriteFunction for the User function; defaults to USER.
                return XmlUtilities.GetAttribute(Element, "getUserFunction", "USER");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "getUserFunction", value);
            }
        }

        /// <summary>
        /// Default sum character for TableRef identifiers.
        /// </summary>
        protected virtual string DefaultTableRefSeparator
        {
            get
            {
                // A subclass can change this default, while a tableRefSeparator attribute still
                // overrides either one.
                return "$";
            }
        }

        /// <summary>
        /// Gets or sets the sum character for TableRef identifiers.
        /// </summary>
        public virtual string TableRefSeparator
        {
            get
            {
                // The attribute wins; otherwise the provider's default separator, "$" in this base
                // class, is used.
                return XmlUtilities.GetAttribute(Element, "tableRefSeparator", DefaultTableRefSeparator);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "tableRefSeparator", value);
            }
        }

        /// <summary>
        /// Gets or sets the store name.
        /// </summary>
        [DisplayName("Store")]
        [DefaultValue(null)]
        [Editor(typeof(StoreEditor), typeof(UITypeEditor))]
        [Category("Production")]
        [Description("Defines the target store. If nothing is specified, the producer will generate for all stores.")]
        [ModelLevel(ModelLevel.Layer)]
        public virtual string StoreName
        {
            get
            {
                // Feeds the entity filter in MustProduce, the Store lookup and the {1} placeholder
                // in directory and connection string formats.
                return XmlUtilities.GetAttribute(Element, "storeName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "storeName", value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool UseCustomTemplates
        {
            get
            {
                // When false, RunTemplate returns false at once and every script comes from its
                // sub-producer.
                return XmlUtilities.GetAttribute(Element, "useCustomTemplates", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "useCustomTemplates", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool StopOnMissingTemplate
        {
            get
            {
                // When false, GetTemplate ignores template paths whose file does not exist. When
                // true, loading such a path fails with a producer exception.
                return XmlUtilities.GetAttribute(Element, "stopOnMissingTemplate", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "stopOnMissingTemplate", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [ModelLevel(ModelLevel.Layer)]
        [Category("Production")]
        [Description("Defines the default directory path for template scripts.")]
        [DisplayName("Templates Directory")]
        public virtual string TemplatesDirectory
        {
            get
            {
                // Raw attribute text; FullTemplatesDirectory expands and resolves it.
                return XmlUtilities.GetAttribute(Element, "templatesDirectory", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "templatesDirectory", value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string FullTemplatesDirectory
        {
            get
            {
                // Resolved with the same placeholders and model-relative rule as
                // FullTargetDirectory, then cached, but without a web-request branch.
                if (_fullTemplatesDirectory == null)
                {
                    string value = XmlUtilities.GetAttribute(Element, "templatesDirectory", ".");
                    value = string.Format(CultureInfo.CurrentCulture, value, Project != null ? Project.DefaultNamespace : null, StoreName);
                    if (!Path.IsPathRooted(value) && IsTargetRelativeToModelDirectory && Project != null && Project.Part != null && Project.Part.Package != null && Project.Part.Package.FilePath != null)
                        value = Path.Combine(Path.GetDirectoryName(Project.Part.Package.FilePath), value);
                    _fullTemplatesDirectory = Path.GetFullPath(value);
                }
                return _fullTemplatesDirectory;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "templatesDirectory", value);
            }
        }

        string Validate(string memberName)
        {
            // A null or empty member name validates everything, which is how IDataErrorInfo.Error
            // calls it. A specific name checks only the rules for that member, and TargetDirectory
            // is accepted as an alias of EditorTargetDirectory.
            List<string> errors = new List<string>();

            if (string.IsNullOrEmpty(memberName) || memberName == "TargetDirectory" || memberName == "EditorTargetDirectory")
            {
                if (string.IsNullOrEmpty(EditorTargetDirectory))
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "TargetDirectory"));
            }

            // Null means valid; several messages would be joined with line breaks.
            if (errors.Count == 0)
                return null;
            return ConvertUtilities.Concatenate(errors, Environment.NewLine);
        }

        string IDataErrorInfo.Error
        {
            get
            {
                // Object-level validation runs every rule.
                return Validate(null);
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Per-property validation; properties without a rule always report null.
                return Validate(columnName);
            }
        }

        #endregion

        #region IProducer Initialization

        /// <summary>
        /// Initializes this producer.
        /// </summary>
        /// <param name="project">The <see cref="Project"/> this producer belongs to.</param>
        /// <param name="producer">The producer.</param>
        public virtual void Initialize(Project project, Producer producer)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (producer == null)
                throw new ArgumentNullException("producer");
            // Project and owning producer must be non-null, and both are stored before the element
            // so that later getters can rely on them.
            _project = project;
            _producer = producer;
            // Setting the field directly bypasses the Element setter, so Reconfigure does not run
            // here.
            _element = producer.GetChildConfigurationElement();
            // The emulator is resolved only after project, producer and element are in place, and
            // it is initialized with the same project and producer.
            if (ProcedureEmulatorProducer != null)
                ProcedureEmulatorProducer.Initialize(project, producer);
        }

        #endregion

        #region IProducer Production

        /// <summary>
        /// Represents the maximum time in seconds before to cancel any query. Only strictly positive numbers are used. Null will use default command timeout.
        /// </summary>
        [Description("Defines the timeout for production operations. Only strictly positive numbers are used. Leave 0 to use the default command timeout.")]
        [Category("Production")]
        [DisplayName("Command Timeout")]
        [DefaultValue(0)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual int CommandTimeout
        {
            get
            {
                // Zero by default; the Database getter applies only strictly positive values.
                return XmlUtilities.GetAttribute(Element, "commandTimeout", 0);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "commandTimeout", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the database connection string.
        /// </summary>
        /// <value>The database connection string.</value>
        [Description("Defines the connection string. If nothing is specified, the producer will use the connection string defined at project or store level.")]
        [Category("Production")]
        [DisplayName("Connection String")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Product)]
        public virtual string EditorConnectionString
        {
            get
            {
                // Raw attribute, passed through ConvertUtilities.Nullify; ConnectionString expands
                // it.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "connectionString", (string)null), true);
            }
            set
            {
                // The value passes through Nullify before it is stored, and the cached resolved
                // string is cleared so ConnectionString re-expands it.
                XmlUtilities.SetAttribute(Element, "connectionString", ConvertUtilities.Nullify(value, true));
                _connectionString = null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string ConnectionString
        {
            get
            {
                if (_connectionString == null)
                {
                    // The attribute defaults to "{2}". With no configuration, the result is
                    // therefore the store's default connection string, or the project's when the
                    // store has none.
                    _connectionString = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "connectionString", "{2}"), true);
                    if (_connectionString != null)
                    {
                        // Placeholders are {0} for the escaped project namespace, {1} for the
                        // store name, {2} for the store-or-project connection string and {3} for
                        // the project connection string. Example: "{2};Pooling=false" appends an
                        // option to the inherited string.
                        if (Store != null)
                        {
                            string connectionString = Store.DefaultConnectionString;
                            if (string.IsNullOrEmpty(connectionString) && Project != null)
                                connectionString = Project.DefaultConnectionString;
                            // The store's connection string is preferred for {2}, with the
                            // project's default as a fallback when it is empty.
                            _connectionString = string.Format(CultureInfo.CurrentCulture, _connectionString, Project != null ? GalreToConfiguration.EscapeDatabaseName(Project.DefaultNamespace) : null, StoreName, connectionString, Project != null ? Project.DefaultConnectionString : null);
                        }
                        else
                            _connectionString = string.Format(CultureInfo.CurrentCulture, _connectionString, Project != null ? GalreToConfiguration.EscapeDatabaseName(Project.DefaultNamespace) : null, StoreName, Project != null ? Project.DefaultConnectionString : null, Project != null ? Project.DefaultConnectionString : null);
                    }
                }
                return _connectionString;
            }
            set
            {
                // Goes through EditorConnectionString so that the cached value is cleared too.
                EditorConnectionString = value;
            }
        }

        /// <summary>
        /// Gets the full path of a given file.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <returns></returns>
        public string GetPath(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            // Path.Combine returns fileName itself when it is rooted; otherwise the name is placed
            // in the resolved target directory.
            return Path.Combine(FullTargetDirectory, fileName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual string GetBlobsPath()
        {
            // Example: with default namespace "Sales", this gives Sales_Instances_Create_blobs.xml
            // in the target directory.
            return Path.ChangeExtension(GetScriptPath(ScriptType.Instances, ScriptSubType.Create, "blobs"), ".xml");
        }

        /// <summary>
        /// Gets the full path of a given script.
        /// </summary>
        /// <param name="scriptType">The type of the script.</param>
        /// <param name="subType">The subtype of script.</param>
        /// <returns></returns>
        public virtual string GetScriptPath(ScriptType scriptType, ScriptSubType subType)
        {
            return GetScriptPath(scriptType, subType, null);
        }

        /// <summary>
        /// Gets the full path of a given script.
        /// </summary>
        /// <param name="scriptType">The type of the script.</param>
        /// <param name="subType">The subtype of script.</param>
        /// <param name="postfix">The postfix to use.</param>
        /// <returns></returns>
        public virtual string GetScriptPath(ScriptType scriptType, ScriptSubType subType, string postfix)
        {
            // Script paths depend on the project's default namespace, so without a project there
            // is no path.
            if (Project == null)
                return null;

            // A postfix always gets exactly one leading underscore: "blobs" becomes "_blobs",
            // while "_blobs" is kept as it is.
            if (postfix != null && !postfix.StartsWith("_"))
                postfix = '_' + postfix;

            // Example: namespace "Sales", type Tables, subtype Create and no postfix give
            // Sales_Tables_Create.sql in FullTargetDirectory.
            return GetPath(Project.DefaultNamespace + '_' + scriptType + '_' + subType + postfix + FileExtension);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directoryPath"></param>
        public void CreateDirectory(string directoryPath)
        {
            if (directoryPath == null)
                throw new ArgumentNullException("directoryPath");
            // The directory event is raised through the owning Producer before the directory is
            // created, and nothing happens when the directory already exists.
            if (!Directory.Exists(directoryPath))
            {
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateDirectoryCreateEvent(directoryPath));
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath"></param>
        public void CreateFileDirectory(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            // Only the parent directory of the file is created.
            CreateDirectory(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        public void PathDelete(string target)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            // ProduceScript uses this to remove the temporary file and, after a refused write, the
            // target script.
            IOUtilities.PathDelete(target, true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        public void PathUnprotect(string target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            // Read-only protection is removed before overwriting unless DontUnprotect
            // is set.
            if ((ProductionFlags & ProductionFlags.DontUnprotect) == ProductionFlags.None)
                IOUtilities.PathUnprotect(target);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="target"></param>
        public void FileOverwrite(FileInfo fileInfo, string target)
        {
            if (fileInfo == null)
                throw new ArgumentNullException("fileInfo");
            // Always raises the copy event.
            FileOverwrite(fileInfo, target, true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="target"></param>
        /// <param name="raiseEvent"></param>
        public void FileOverwrite(FileInfo fileInfo, string target, bool raiseEvent)
        {
            if (fileInfo == null)
                throw new ArgumentNullException("fileInfo");
            if (target == null)
                throw new ArgumentNullException("target");
            // Prepares the target like the string overload, with an absolute path, its parent
            // directory and read-only removal, then copies over any existing file. Sharing
            // violations are not translated in this overload.
            target = Path.GetFullPath(target);
            CreateFileDirectory(target);
            PathUnprotect(target);
            if (raiseEvent)
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileCopyEvent(fileInfo.FullName, target));
            fileInfo.CopyTo(target, true);
        }

        /// <summary>
        /// Creates a file from the specified source file.
        /// </summary>
        /// <param name="source">The source file path.</param>
        /// <param name="target">The target file path.</param>
        public void FileOverwrite(string source, string target)
        {
            // Always raises the copy event.
            FileOverwrite(source, target, true);
        }

        /// <summary>
        /// Creates a file from the specified source file.
        /// </summary>
        /// <param name="source">The source file path.</param>
        /// <param name="target">The target file path.</param>
        /// <param name="raiseEvent">Indicates whether to raise an event.</param>
        public void FileOverwrite(string source, string target, bool raiseEvent)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            // Both paths are made absolute first, so the copy event and any error name full paths.
            source = Path.GetFullPath(source);
            target = Path.GetFullPath(target);
            CreateFileDirectory(target);
            PathUnprotect(target);
            if (raiseEvent)
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileCopyEvent(source, target));
            try
            {
                // The copy runs inside the sharing-violation wrapper. If it still fails, a sharing
                // violation becomes a runtime exception naming the target, while any other failure
                // is rethrown unchanged with its original stack.
                IOUtilities.WrapSharingViolations(
                () =>
                {
                    File.Copy(source, target, true);
                });
            }
            catch (Exception e)
            {
                GalreToRuntimeException exception = IOUtilities.GetSharingViolationException(target, e);
                if (exception == null)
                    throw;
                throw exception;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="owner"></param>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        public virtual bool RunTemplate(IndentedTextWriter writer, IXmlElementOwner owner, ScriptType type, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Returns false so the caller falls back to the sub-producer when custom templates are
            // off, there is no owner, or no template resolves for the owner. Errors from loading
            // or building a template propagate instead of becoming false.
            if (!UseCustomTemplates)
                return false;

            if (owner == null)
                return false;

            Template template = GetTemplate(owner, type, subType);
            if (template == null)
                return false;

            // The variable names must match the parameter directives declared by
            // AddTemplateDirectives: Project, Producer, ScriptType, ScriptSubType and the owner's
            // runtime type name.
            Dictionary<string, object> variables = new Dictionary<string, object>();
            variables.Add("Project", Project);
            variables.Add("Producer", this);
            variables.Add("ScriptType", type);
            variables.Add("ScriptSubType", subType);
            variables.Add(owner.GetType().Name, owner);
            template.Run(writer, variables);
            // The trailing line break makes the next output start on a fresh line after the
            // template's text.
            writer.WriteLine();
            return true;
        }

        ///<summary>
        /// Gets the value of the specified attribute, using default namespace.
        ///</summary>
        ///<param name="element">The element from which to get the attribute.</param>
        ///<param name="name">The name of the attribute.</param>
        ///<param name="defaultValue">The default value if nothing found.</param>
        ///<returns></returns>
        public T GetXmlAttribute<T>(XmlElement element, string name, T defaultValue)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            // The element is wrapped in a one-element array so the array overload does the lookup.
            return GetXmlAttribute(new XmlElement[] { element }, name, defaultValue);
        }

        ///<summary>
        /// Gets the value of the specified attribute, using default namespace.
        ///</summary>
        ///<param name="owner">The element owner.</param>
        ///<param name="name">The name of the attribute.</param>
        ///<param name="defaultValue">The default value if nothing found.</param>
        ///<returns></returns>
        public T GetXmlAttribute<T>(IXmlElementOwner owner, string name, T defaultValue)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            // All of the owner's elements are searched in the order the owner returns them.
            return GetXmlAttribute(owner.Elements, name, defaultValue);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public virtual T GetXmlAttribute<T>(XmlElement[] elements, string name, T defaultValue)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");
            if (name == null)
                throw new ArgumentNullException("name");
            // Elements are scanned in order, and the first value that differs from defaultValue
            // wins, using a comparer built for T with CurrentCultureIgnoreCase. An attribute set
            // equal to the default, such as produce="true" with a default of true, is treated like
            // an absent one and later elements are consulted.
            var comparer = ConvertUtilities.GetDefaultEqualityComparer(typeof(T), StringComparison.CurrentCultureIgnoreCase);
            foreach (XmlElement element in elements)
            {
                T value = XmlUtilities.GetAttribute(element, name, NamespaceUri, defaultValue, (IFormatProvider)null);
                if (!comparer.Equals(value, defaultValue))
                    return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        protected virtual bool RunTemplate(IXmlElementOwner owner)
        {
            // GetTemplateFilePath consults this; returning false suppresses templates for an
            // owner. The base class allows every owner.
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        public string GetTemplateFilePath(IXmlElementOwner owner, ScriptType type, ScriptSubType subType)
        {
            if (owner == null)
                return null;

            // Only tables and procedures contribute a name for the {2} placeholder; other owners
            // leave it null.
            string name = null;
            var table = owner as Table;
            if (table != null)
                name = table.Name;
            else
            {
                var procedure = owner as Procedure;
                if (procedure != null)
                    name = procedure.Name;
            }

            if (!RunTemplate(owner))
                return null;

            // The owner's elements are checked in order, and the first templatePath attribute
            // found decides; later ones are ignored.
            foreach (XmlElement element in owner.Elements)
            {
                string templatePath = GetXmlAttribute(element, "templatePath", (string)null);
                if (templatePath != null)
                {
                    // Placeholders are {0} for the project default namespace, {1} for an
                    // underscore plus the owner's type name, and {2} for the table or procedure
                    // name.
                    templatePath = string.Format(Project != null ? Project.Culture : CultureInfo.CurrentCulture, templatePath, Project != null ? Project.DefaultNamespace : null, "_" + owner.GetType().Name, name);
                    // Example: templatePath "{2}" on a table named Customer gives Customer. This
                    // is anchored under FullTemplatesDirectory, gains .sql, and ends as
                    // Customer.Tables.Create.sql for the Tables/Create script.
                    if (!Path.IsPathRooted(templatePath))
                        templatePath = Path.Combine(FullTemplatesDirectory, templatePath);
                    if (string.IsNullOrEmpty(Path.GetExtension(templatePath)))
                        templatePath += FileExtension;
                    templatePath = Path.Combine(Path.GetDirectoryName(templatePath), Path.GetFileNameWithoutExtension(templatePath) + "." + type + "." + subType + Path.GetExtension(templatePath));
                    return templatePath;
                }
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="template"></param>
        /// <param name="owner"></param>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        protected virtual void AddTemplateDirectives(Template template, IXmlElementOwner owner, ScriptType type, ScriptSubType subType)
        {
            // Declares one parameter per variable that RunTemplate supplies, each typed by its
            // full name. The owner parameter is named and typed after the owner's runtime class.
            template.AddParameterDirective("Project", typeof(Project).FullName);
            template.AddParameterDirective("Producer", GetType().FullName);
            template.AddParameterDirective("ScriptType", typeof(ScriptType).FullName);
            template.AddParameterDirective("ScriptSubType", typeof(ScriptSubType).FullName);
            template.AddParameterDirective(owner.GetType().Name, owner.GetType().FullName);

            // Namespace imports make the model, runtime, concrete producer, data and XML types
            // usable by simple name inside templates.
            template.AddNamespaceDirective(typeof(Entity));
            template.AddNamespaceDirective(typeof(Table));
            template.AddNamespaceDirective(typeof(GalreToContext));
            template.AddNamespaceDirective(GetType());
            template.AddNamespaceDirective(typeof(DbType));
            template.AddNamespaceDirective(typeof(XmlDocument));

            // Assembly references are given by a type defined in each assembly, so the template
            // compiles against the same assemblies that this producer is loaded from.
            template.AddReferenceDirective(typeof(Entity));
            template.AddReferenceDirective(typeof(IDataErrorInfo));
            template.AddReferenceDirective(GetType());
            template.AddReferenceDirective(typeof(GalreToContext));
            template.AddReferenceDirective(typeof(DbType));
            template.AddReferenceDirective(typeof(XmlDocument));
            template.AddReferenceDirective(typeof(GalreToRuntimeDatabaseException));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        public virtual Template GetTemplate(IXmlElementOwner owner, ScriptType type, ScriptSubType subType)
        {
            if (owner == null)
                return null;

            // Without a template path for the owner, no template applies.
            string templatePath = GetTemplateFilePath(owner, type, subType);
            if (templatePath == null)
                return null;

            // With StopOnMissingTemplate off, a missing file simply means no template. With it on,
            // the load below is attempted and its IOException becomes a producer exception naming
            // the path and the owner type.
            if (!StopOnMissingTemplate && !File.Exists(templatePath))
                return null;

            Template template;
            // Templates are cached by path ignoring case, so owners that point at the same file
            // share one built template. The cache is created on first use and dropped by
            // Reconfigure.
            if (_templates == null)
                _templates = new Dictionary<string, Template>(StringComparer.CurrentCultureIgnoreCase);
            else if (_templates.TryGetValue(templatePath, out template))
                return template;
            template = new Template();
            // add known directives
            AddTemplateDirectives(template, owner, type, subType);
            // reload the script
            try
            {
                // The template file is read with the same encoding the scripts are written in.
                template.Load(templatePath, TemplateOptions.Fix | TemplateOptions.Order | TemplateOptions.Line | TemplateOptions.Directives, OutputEncoding);
            }
            catch (IOException e)
            {
                throw new GalreToDatabaseProducerException(SR.GetString("invalidTemplatePath", templatePath, owner.GetType().FullName), e);
            }
            // build, because we care about the errors
            template.Build();
            return template;
        }

        private bool Produce(IndentedTextWriter writer, IXmlElementOwner owner, ScriptType type, ScriptSubType subType)
        {
            // A template, when one applies, replaces the sub-producer's output for that script
            // entirely.
            if (RunTemplate(writer, owner, type, subType))
                return true;

            // Otherwise the sub-producer for the type writes the subtype, and a false return marks
            // the script as not produced.
            return GetProducer(type).Write(writer, subType);
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string WriterNewLine
        {
            get
            {
                // ProduceScript applies this to every script writer.
                return Environment.NewLine;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string WriterTab
        {
            get
            {
                // Null makes ProduceScript indent with four spaces.
                return null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual string ProduceScript(ScriptType scriptType, ScriptSubType subType)
        {
            // Production requires an initialized project.
            if (Project == null)
                throw new InvalidOperationException();

            switch (scriptType)
            {
                case ScriptType.Instances:
                    // Instance scripts are skipped when produceInstances is off or when the
                    // configured production options carry DontProduceInstances.
                    bool instanceProductionEnabled = MustProduceInstances;
                    if (_productionOptions != null && (_productionOptions.Flags & ProductionOptionsFlags.DontProduceInstances) == ProductionOptionsFlags.DontProduceInstances)
                        instanceProductionEnabled = false;
                    if (!instanceProductionEnabled)
                        return null;
                    break;
            }

            // The relations create script is written only when the database will be updated.
            if (scriptType == ScriptType.Relations && subType == ScriptSubType.Create && !MustUpdateDatabase)
                return null;

            // Output goes to a .tmp sibling first, and only a finished write is copied over the
            // real script. An exception while writing therefore leaves the existing script as it
            // was.
            string path = GetScriptPath(scriptType, subType);
            string temporaryPath = path + ".tmp";
            bool failed = false;
            try
            {
                CreateFileDirectory(temporaryPath);
                using (StreamWriter sw = new StreamWriter(temporaryPath, false, OutputEncoding))
                {
                    using (IndentedTextWriter writer = new IndentedTextWriter(sw, WriterTab == null ? "    " : WriterTab))
                    {
                        writer.NewLine = WriterNewLine;
                        AddSignature(writer);
                        // The script's owner is always the project's database model. When
                        // production reports false, the return inside the using block still runs
                        // the finally block, which deletes the temporary file and any earlier
                        // script at the real path, and null is returned.
                        if (!Produce(writer, Project.Database, scriptType, subType))
                        {
                            failed = true;
                            return null;
                        }
                        // The writer is flushed before copying because the copy reads the
                        // temporary file from disk while the writer is still open.
                        sw.Flush();
                        FileOverwrite(temporaryPath, path, false);
                        OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, scriptType.ToString()));
                        Producer.AddToGeneratedFiles(path);
                        // Recording the path in ScriptFiles is what lets GetScriptFile and the run
                        // phase of Produce find this script later.
                        ScriptFiles[new ScriptDescriptor(scriptType, subType)] = path;
                    }
                }
            }
            finally
            {
                // The temporary file is removed on every exit path, whether the write succeeded,
                // was refused or threw.
                PathDelete(temporaryPath);
                if (failed)
                    PathDelete(path);
            }
            // The final path, or null when the script type was skipped.
            return path;
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void ProduceParameters()
        {
            // Each effective setting is reported as a parameter event, in this order, before any
            // script is written. Reading them evaluates the derived getters, so
            // FullTargetDirectory is resolved and cached here.
            RaiseParameterValue("CommandTimeout", CommandTimeout);
            RaiseParameterValue("DatabaseTypeName", DatabaseTypeName);
            RaiseParameterValue("FullTargetDirectory", FullTargetDirectory);
            RaiseParameterValue("MustCreateDatabase", MustCreateDatabase);
            RaiseParameterValue("MustUpdateDatabase", MustUpdateDatabase);
            RaiseParameterValue("MustUpdateRuntime", MustUpdateRuntime);
            RaiseParameterValue("MustUpdateSchema", MustUpdateSchema);
            RaiseParameterValue("MustUpdateUsers", MustUpdateUsers);
            RaiseParameterValue("MustForceUpdateViews", MustForceUpdateViews);
            RaiseParameterValue("NamespaceUri", NamespaceUri);
            RaiseParameterValue("OutputEncoding", OutputEncoding.HeaderName);
            RaiseParameterValue("OutputEncodingEmitIdentifier", OutputEncodingEmitIdentifier);
            RaiseParameterValue("ProductionFlags", ProductionFlags);
            // Production options are reported only when Configure supplied them.
            if (_productionOptions != null)
                RaiseParameterValue("ProductionOptionsFlags", _productionOptions.Flags);
            RaiseParameterValue("StatementReaderOptions", StatementReaderOptions);
            RaiseParameterValue("StopOnMissingTemplate", StopOnMissingTemplate);
            RaiseParameterValue("StoreName", StoreName);
            RaiseParameterValue("TemplatesDirectory", TemplatesDirectory);
            RaiseParameterValue("UseCustomTemplates", UseCustomTemplates);
            RaiseParameterValue("MustProduceInstances", MustProduceInstances);
            RaiseParameterValue("MustProduceViews", MustProduceViews);
            RaiseParameterValue("MustProduceSchemas", MustProduceSchemas);
            RaiseParameterValue("MustSaveInstances", MustSaveInstances);
            RaiseParameterValue("MustSaveBlobInstances", MustSaveBlobInstances);
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        public Database Database
        {
            get
            {
                // The database is created on first access, and only when a connection string
                // resolves; otherwise it stays null.
                if (_database == null && ConnectionString != null)
                {
                    try
                    {
                        _database = Database.Get(DatabaseTypeName, ConnectionString);
                        // A non-positive timeout leaves the provider's default command timeout in
                        // place.
                        if (CommandTimeout > 0)
                            _database.CommandTimeout = CommandTimeout;
                        // Every executed statement is then echoed through OnDatabaseStatementRan.
                        _database.StatementRan += OnDatabaseStatementRan;
                    }
                    catch (Exception e)
                    {
                        // Failures from obtaining the provider or setting it up are wrapped in a
                        // producer exception naming the database type.
                        throw new GalreToDatabaseProducerException(SR.GetString("cannotLoadDatabaseType", DatabaseTypeName), e);
                    }
                    // EnsureDatabase runs outside the try block, so its failures are not wrapped.
                    // It may create the database as a side effect of this first access.
                    EnsureDatabase();
                }
                return _database;
            }
        }

        /// <summary>
        /// Occurs when a statement has been ran.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GalreTo.Runtime.Database.Management.StatementEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDatabaseStatementRan(object sender, StatementEventArgs e)
        {
            // Each executed statement becomes an information event without text.
            RaiseInformation(null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected virtual bool EnsureDatabase()
        {
            // Returns true only when it actually created the database. Creation must be allowed,
            // which also needs updateDatabase, and the database must not exist yet.
            if (!MustCreateDatabase)
                return false;

            if (_database.Exists)
                return false;

            _database.Create();
            return true;
        }

        /// <summary>
        /// Produces this object.
        /// </summary>
        public virtual void Produce()
        {
            ProduceParameters();
            // Database details are reported only when the database will be updated. Reading
            // Database here opens the lazy connection and may create the database.
            if (MustUpdateDatabase)
            {
                RaiseParameterValue("Database.ConnectionTypeName", Database.ConnectionTypeName);
                RaiseParameterValue("Database.IsConnected", Database.IsConnected);
                // Product details and existence are reported only for a connected database.
                if (Database.IsConnected)
                {
                    RaiseParameterValue("Database.ProductName", Database.ProductName);
                    RaiseParameterValue("Database.ProductVersion", Database.ProductVersion);
                    RaiseParameterValue("Database.ProductInformation", Database.ProductInformation);
                    RaiseParameterValue("Database.Exists", Database.Exists);
                }
            }

            // Every ScriptType and ScriptSubType pair is attempted in enum order, so all scripts
            // are written before any of them runs. Pairs for which production returns false leave
            // no script and are skipped later.
            foreach (ScriptType scriptType in Enum.GetValues(typeof(ScriptType)))
            {
                foreach (ScriptSubType subType in Enum.GetValues(typeof(ScriptSubType)))
                {
                    ProduceScript(scriptType, subType);
                }
            }

            // if we most sync, sync
            if (MustUpdateDatabase)
            {
                // Schemas
                if (MustUpdateUsers)
                    RunScriptTypeDiffOrDropCreate(ScriptType.Schemas);

                // RuntimeSupport
                if (MustUpdateRuntime)
                    RunScriptTypeDiffOrDropCreate(ScriptType.RuntimeSupport);

                // Tables
                bool viewsUpdated = false;
                // With schema updates on, relations are dropped first, then tables and, when
                // produced, views are brought up to date, and relations are created last. The
                // table scripts therefore run without the relation constraints in place.
                if (MustUpdateSchema)
                {
                    RunScript(GetScriptFile(ScriptType.Relations, ScriptSubType.Drop));
                    RunScriptTypeDiffOrDropCreate(ScriptType.Tables);
                    if (MustProduceViews)
                    {
                        RunScriptTypeDiffOrDropCreate(ScriptType.Views);
                        viewsUpdated = true;
                    }
                    RunScript(GetScriptFile(ScriptType.Relations, ScriptSubType.Create));
                }

                // Views are forced through on their own only when the schema step did not already
                // update them.
                if (!viewsUpdated && MustForceUpdateViews)
                    RunScriptTypeDiffOrDropCreate(ScriptType.Views);

                // Procedures
                if (MustUpdateProcedures)
                    RunScriptTypeDiffOrDropCreate(ScriptType.Procedures);
            }

            // instances
            bool mustSaveInstances = MustSaveInstances;
            // DontSaveInstances in the production options overrides the saveInstances setting.
            if (_productionOptions != null && (_productionOptions.Flags & ProductionOptionsFlags.DontSaveInstances) == ProductionOptionsFlags.DontSaveInstances)
                mustSaveInstances = false;

            if (mustSaveInstances)
            {
                RunScriptTypeDiffOrDropCreate(ScriptType.Instances);
                // Blob saving is considered only after instance scripts have run, and
                // DontSaveBlobInstances overrides it the same way.
                bool mustSaveBlobInstances = MustSaveBlobInstances;
                if (_productionOptions != null && (_productionOptions.Flags & ProductionOptionsFlags.DontSaveBlobInstances) == ProductionOptionsFlags.DontSaveBlobInstances)
                    mustSaveBlobInstances = false;
                if (mustSaveBlobInstances)
                    SaveBlobInstances();
            }

            // emulator
            if (ProcedureEmulatorProducer != null)
                ProcedureEmulatorProducer.Produce();
        }

        /// <summary>
        /// Gets all production options in charge.
        /// </summary>
        protected ProductionOptions ProductionOptions
        {
            get
            {
                // Null until IConfigurableProducer.Configure supplies options.
                return _productionOptions;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual GalreToContext GetInstancesContext()
        {
            // Uses the configured store, or the project's default store when none resolves, and
            // points its persistence at this producer's connection string so saved instances reach
            // the target database.
            GalreToContext context = GalreToContext.Get(Store != null ? Store.Name : Project.DefaultStore.Name);
            context.Persistence.ConnectionString = ConnectionString;
            return context;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void SaveBlobInstances()
        {
            // Requires the instances sub-producer to have built its blobs document during script
            // production; otherwise it throws InvalidProgramException.
            if (InstancesProducer == null)
                throw new InvalidProgramException();

            if (InstancesProducer.BlobsDocument == null)
                throw new InvalidProgramException();

            InstancesProducer.RunBinaryLargeObjectScript(Project, InstancesProducer.BlobsDocument, GetInstancesContext());
        }

        /// <summary>
        /// Runs the specified script if synchronization, else run drop/create scripts.
        /// </summary>
        /// <param name="type"></param>
        protected void RunScriptTypeDiffOrDropCreate(ScriptType type)
        {
            // A difference script, when one was produced, replaces drop-and-create. Otherwise drop
            // and then create run in that order, and a missing script of either kind is skipped
            // because RunScript ignores null.
            ScriptFile file = GetScriptFile(type, ScriptSubType.Difference);
            if (file == null)
            {
                RunScript(GetScriptFile(type, ScriptSubType.Drop));
                RunScript(GetScriptFile(type, ScriptSubType.Create));
                return;
            }
            RunScript(file);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="file"></param>
        /// <param name="prefix"></param>
        protected virtual void ProduceFrom(ScriptFile file, string prefix)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            // The hook file sits beside the script with the prefix added to its name: for
            // Sales_Tables_Create.sql the before hook is before_Sales_Tables_Create.sql. When it
            // is absent, nothing happens.
            string fileName = Path.Combine(Path.GetDirectoryName(file.FilePath), prefix + '_' + Path.GetFileName(file.FilePath));
            if (!File.Exists(fileName))
                return;

            // The execute event names the hook kind, for example PrefixScript(before).
            if (_production != null)
                _production(this, ProductionEventArgs.CreateFileExecuteEvent(fileName, "PrefixScript(" + prefix + ")"));

            // The hook runs with prefixed set to true, so it does not look for hooks of its own.
            RunScript(new ScriptFile(file.Descriptor, fileName), true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath"></param>
        public virtual void RunScript(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            // Runs directly with the configured reader options and output encoding, without
            // before/after hooks or an execute event.
            Database.RunScript(filePath, StatementReaderOptions, OutputEncoding);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stream"></param>
        public virtual void RunScript(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            // Stream scripts take the same reader options and encoding, and likewise have no hooks
            // or events.
            Database.RunScript(stream, StatementReaderOptions, OutputEncoding);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="file"></param>
        public virtual void RunScript(ScriptFile file)
        {
            // Null means the script was not produced, and it is ignored.
            if (file == null)
                return;
            RunScript(file, false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="file"></param>
        /// <param name="prefixed"></param>
        protected virtual void RunScript(ScriptFile file, bool prefixed)
        {
            if (file == null)
                return;
            // For an unprefixed script the order is: before hook, execute event, the script
            // itself, after hook. An exception from any step stops the rest.
            if (!prefixed)
                ProduceFrom(file, "before");

            if (_production != null)
                _production(this, ProductionEventArgs.CreateFileExecuteEvent(file.FilePath, "Script(" + file.Descriptor + ")"));

            // The file is decoded with OutputEncoding, the same encoding ProduceScript wrote it
            // in.
            Database.RunScript(file.FilePath, StatementReaderOptions, OutputEncoding);
            if (!prefixed)
                ProduceFrom(file, "after");
        }

        /// <summary>
        /// Gets or sets a value whether to update the database.
        /// </summary>
        [Description("Determines if the GalreTo Diff Engine will be used.")]
        [ModelLevel(ModelLevel.Product)]
        [Category("Diff Engine")]
        [DisplayName("Update Database")]
        [DefaultValue(true)]
        public virtual bool MustUpdateDatabase
        {
            get
            {
                // Master switch. When false, the runtime, procedure, user, schema and
                // database-creation settings all read false whatever their own attributes say, and
                // the relations create script is not written.
                return XmlUtilities.GetAttribute(Element, "updateDatabase", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "updateDatabase", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value whether to update the runtime support.
        /// </summary>
        [Description("Determines if runtime support must be updated.")]
        [Category("Production")]
        [DisplayName("Update Runtime Support")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustUpdateRuntime
        {
            get
            {
                // The runtime support update is forced off whenever the database is not updated.
                if (!MustUpdateDatabase)
                    return false;
                return XmlUtilities.GetAttribute(Element, "updateRuntime", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "updateRuntime", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value whether to update the procedures.
        /// </summary>
        [Description("Determines if procedures must be updated.")]
        [Category("Production")]
        [DisplayName("Update Procedures")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustUpdateProcedures
        {
            get
            {
                // The procedure update is forced off whenever the database is not updated.
                if (!MustUpdateDatabase)
                    return false;
                return XmlUtilities.GetAttribute(Element, "updateProcedures", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "updateProcedures", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value whether to update the users.
        /// </summary>
        [Description("Determines if users (or schemas depending on terminology) must be updated.")]
        [Category("Production")]
        [DisplayName("Update Users")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustUpdateUsers
        {
            get
            {
                // Controls the Schemas script run, and is forced off whenever the database is not
                // updated.
                if (!MustUpdateDatabase)
                    return false;
                return XmlUtilities.GetAttribute(Element, "updateUsers", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "updateUsers", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value whether to update the schema.
        /// </summary>
        [Description("Determines if the database structure (tables, view, constraints, ...) must be updated.")]
        [Category("Production")]
        [DisplayName("Update Schema")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustUpdateSchema
        {
            get
            {
                // Controls the relations, tables and views sequence in Produce, and is forced off
                // whenever the database is not updated.
                if (!MustUpdateDatabase)
                    return false;
                return XmlUtilities.GetAttribute(Element, "updateSchema", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "updateSchema", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if views must be forced to update event if the schema (tables, constraints, ...) is not updated. By default views are only updated when the schema is updated.
        /// </summary>
        [Description("Determines if views must be updated even if the schema (tables, constraints, ...) is not updated. By default views are only updated when the schema is updated.")]
        [Category("Production")]
        [DisplayName("Force Update Views")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustForceUpdateViews
        {
            get
            {
                // A forced view update is impossible when views are not produced.
                if (!MustProduceViews)
                    return false;
                return XmlUtilities.GetAttribute(Element, "forceUpdateViews", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "forceUpdateViews", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value whether to produce views.
        /// </summary>
        [Description("Determines if persistent views will be produced.")]
        [Category("Production")]
        [DisplayName("Produce Views")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustProduceViews
        {
            get
            {
                // Also gates the view step inside the schema update.
                return XmlUtilities.GetAttribute(Element, "produceViews", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceViews", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines if instances will be produced.")]
        [Category("Production")]
        [DisplayName("Produce Instances")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustProduceInstances
        {
            get
            {
                // Gates instance script production and, through MustSaveInstances, instance
                // saving.
                return XmlUtilities.GetAttribute(Element, "produceInstances", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceInstances", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines the number of instances to save per batch.")]
        [Category("Production")]
        [DisplayName("Save Instances Batch Size")]
        [ModelLevel(ModelLevel.Product)]
        [DefaultValue(int.MaxValue)]
        public virtual int SaveInstancesBatchSize
        {
            get
            {
                // int.MaxValue when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "saveInstancesBatchSize", int.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "saveInstancesBatchSize", value.ToString());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines if instances will be saved.")]
        [Category("Production")]
        [DisplayName("Save Instances")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustSaveInstances
        {
            get
            {
                // Saving is always false when instances are not produced.
                if (!MustProduceInstances)
                    return false;
                // When instances are produced, the attribute decides, and its absence means true.
                return XmlUtilities.GetAttribute(Element, "saveInstances", MustProduceInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "saveInstances", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the culture used to write instance values; en-US if nothing is specified.
        /// </summary>
        public virtual CultureInfo InstanceProductionCulture
        {
            get
            {
                // A new CultureInfo is created on each read; en-US applies when the attribute is
                // absent, and an unknown name throws from the CultureInfo constructor.
                string value = XmlUtilities.GetAttribute(Element, "instanceProductionCulture", (string)null);
                if (value == null)
                    return new CultureInfo("en-US");

                return new CultureInfo(value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines if blob instances will be saved.")]
        [Category("Production")]
        [DisplayName("Save Blob Instances")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustSaveBlobInstances
        {
            get
            {
                // Blob saving is always false when instances are not produced.
                if (!MustProduceInstances)
                    return false;
                // When the attribute is absent, blob saving follows MustSaveInstances.
                return XmlUtilities.GetAttribute(Element, "saveBlobInstances", MustSaveInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "saveBlobInstances", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines if security schemas will be produced.")]
        [Category("Production")]

        [DisplayName("Produce Schemas")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Layer)]
        public virtual bool MustProduceSchemas
        {
            get
            {
                // True when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "produceSchemas", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceSchemas", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Description("Determines if database must be created if it does not exists.")]
        [Category("Diff Engine")]
        [DisplayName("Create Database")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Product)]
        public virtual bool MustCreateDatabase
        {
            get
            {
                // Database creation is never attempted unless the database is being updated.
                if (!MustUpdateDatabase)
                    return false;
                return XmlUtilities.GetAttribute(Element, "createDatabase", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDatabase", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// True to produce cross-store relations explicitely and skip
        /// automatic cross-store relation produced by some producers
        /// (ex: SQL of INgres).
        /// </summary>
        public virtual bool MustSkipCrossStoreRelations
        {
            get
            {
                // False when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "skipCrossStoreRelations", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "skipCrossStoreRelations", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool MustProduceCrossStoreRelations
        {
            get
            {
                // False when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "produceCrossStoreRelations", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceCrossStoreRelations", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Called when producer terminates its production.
        /// </summary>
        public virtual void Terminate()
        {
            // Only the emulator has anything to finish here.
            if (ProcedureEmulatorProducer != null)
                ProcedureEmulatorProducer.Terminate();
        }

        /// <summary>
        /// Writes some emulation code.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="obj">The object for which to write emulation code.</param>
        public virtual void WriteObjectCheck(IndentedTextWriter writer, object obj)
        {
            // The base class writes no emulation code; it only checks the writer.
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

        /// <summary>
        /// Writes the start delimiter of a statement block.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteBegin(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Each WriteBegin raises the writer's indent by one and WriteEnd lowers it, so the
            // calls must be paired for later lines to indent correctly.
            writer.WriteLine("BEGIN");
            writer.Indent++;
        }

        /// <summary>
        /// WRites the end delimiter of a statement block.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteEnd(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The indent drops before the blank line and END, so the closing keyword lines up with
            // BEGIN.
            writer.Indent--;

            writer.WriteLine();
            writer.WriteLine("END;");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteBatchStart(IndentedTextWriter writer)
        {
            // The base class writes nothing at a batch start.
            if (writer == null)
                throw new ArgumentNullException("writer");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteBatchEnd(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Reading Database here opens the lazy connection, so writing a batch end needs a
            // resolvable connection string. The token is written without indentation, and an
            // engine without one gets nothing.
            if (!string.IsNullOrEmpty(Database.EndOfStatementToken))
                writer.WriteLineNoTabs(Database.EndOfStatementToken);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="function"></param>
        public virtual void WriteFunction(IndentedTextWriter writer, ProcedureFunctionType function)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Date and user functions come from configuration, with CURRENT_TIMESTAMP and USER as
            // defaults. The rest are fixed keywords that a subclass can override, and any unlisted
            // value throws a producer exception naming the function.
            switch (function)
            {
                case ProcedureFunctionType.GetDate:
                    writer.Write(GetDateFunction);
                    break;
                case ProcedureFunctionType.GetUtcDate:
                    writer.Write(GetUtcDateFunction);
                    break;
                case ProcedureFunctionType.Null:
                    writer.Write("NULL");
                    break;
                case ProcedureFunctionType.RowCount:
                    writer.Write("ROWCOUNT");
                    break;
                case ProcedureFunctionType.Error:
                    writer.Write("ERROR");
                    break;
                case ProcedureFunctionType.User:
                    writer.Write(GetUserFunction);
                    break;
                case ProcedureFunctionType.Identity:
                    writer.Write("IDENTITY");
                    break;
                default:
                    throw new GalreToDatabaseProducerException(SR.GetString("unhandledProcedureFunction", function));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="operation"></param>
        public virtual void WriteOperation(IndentedTextWriter writer, ProcedureOperationType operation)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Set and Equals both render as =, and Substract and Negate both render as -. Any
            // unlisted operation throws a producer exception naming it.
            switch (operation)
            {
                case ProcedureOperationType.Add:
                    writer.Write("+");
                    break;
                case ProcedureOperationType.And:
                    writer.Write("AND");
                    break;
                case ProcedureOperationType.BitwiseAnd:
                    writer.Write("&");
                    break;
                case ProcedureOperationType.BitwiseOr:
                    writer.Write("|");
                    break;
                case ProcedureOperationType.Divide:
                    writer.Write("/");
                    break;
                case ProcedureOperationType.Equals:
                    writer.Write("=");
                    break;
                case ProcedureOperationType.Is:
                    writer.Write("IS");
                    break;
                case ProcedureOperationType.IsNot:
                    writer.Write("IS NOT");
                    break;
                case ProcedureOperationType.Like:
                    writer.Write("LIKE");
                    break;
                case ProcedureOperationType.Or:
                    writer.Write("OR");
                    break;
                case ProcedureOperationType.Set:
                    writer.Write("=");
                    break;
                case ProcedureOperationType.IsGreaterThan:
                    writer.Write(">");
                    break;
                case ProcedureOperationType.IsGreaterThanOrEqualTo:
                    writer.Write(">=");
                    break;
                case ProcedureOperationType.IsLesserThan:
                    writer.Write("<");
                    break;
                case ProcedureOperationType.IsLesserThanOrEqualTo:
                    writer.Write("<=");
                    break;
                case ProcedureOperationType.Multiply:
                    writer.Write("*");
                    break;
                case ProcedureOperationType.Substract:
                    writer.Write("-");
                    break;
                case ProcedureOperationType.Not:
                    writer.Write("NOT");
                    break;
                case ProcedureOperationType.NotEquals:
                    writer.Write("!=");
                    break;
                case ProcedureOperationType.Negate:
                    writer.Write("-");
                    break;
                case ProcedureOperationType.Sum:
                    writer.Write("SUM");
                    break;
                case ProcedureOperationType.Max:
                    writer.Write("MAX");
                    break;
                case ProcedureOperationType.Min:
                    writer.Write("MIN");
                    break;
                case ProcedureOperationType.Count:
                    writer.Write("COUNT");
                    break;
                case ProcedureOperationType.Average:
                    writer.Write("AVG");
                    break;
                default:
                    throw new GalreToDatabaseProducerException(SR.GetString("unhandledProcedureOperation", operation));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="comment"></param>
        public void WriteComment(IndentedTextWriter writer, string comment)
        {
            // Plain comments never raise a warning.
            WriteComment(writer, comment, false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="comment"></param>
        /// <param name="warning"></param>
        public virtual void WriteComment(IndentedTextWriter writer, string comment, bool warning)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // A warning comment is also raised as a warning event, which throws for a null
            // comment. A plain comment accepts null and writes an empty block comment.
            if (warning)
                RaiseWarning(comment);
            writer.Write("/* ");
            if (comment != null)
                writer.Write(comment);
            writer.Write(" */");
        }
        
        #endregion

        #region IXmlElementOwner Membres

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                // The configuration element is this producer's only XML element, so attribute
                // lookups through IXmlElementOwner see just that one.
                return new XmlElement[] { Element };
            }
        }

        #endregion

        #region IFormattable Membres

        /// <summary>
        /// Converts this instance to a friendly presentation. It uses an XPath on its configuration element when a format is specified using 'Element[XPath expression]'.
        /// </summary>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // Without a format, the default object text is returned.
            if (string.IsNullOrEmpty(format))
                return base.ToString();
            if (format.StartsWith("Element[") && format.EndsWith("]"))
            {
                if (_element != null)
                {
                    // The 8 characters of "Element[" and the closing bracket are stripped, so
                    // "Element[@targetDirectory]" selects that attribute on the configuration
                    // element and returns its value. A missing node gives an empty string.
                    string path = format.Substring(8, format.Length - 8 - 1);
                    try
                    {
                        XmlNode node = _element.SelectSingleNode(path);
                        if (node == null)
                            return string.Empty;
                        return node.Value;
                    }
                    catch
                    {
                        // An XPath that fails to evaluate echoes the format back instead of
                        // throwing.
                        return "Element[" + path + ']';
                    }
                }
            }
            // Every other format, and Element formats when no element was ever assigned, go to
            // ConvertUtilities.Format.
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        #region IHelpProvider Membres

        /// <summary>
        /// Gets the URL to a help page.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public virtual string GetHelpUrl(object node)
        {
            // The same help page is returned for every node.
            return "StandardProducers_Section.html";
        }

        string IHelpProvider.GetHelpUrl(object node)
        {
            return GetHelpUrl(node);
        }

        #endregion

        #region IDesignProducer Membres

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        IEnumerable<string> IDesignProducer.GetReferences(IDictionary<string, object> context)
        {
            // Database producers add no references.
            yield break;
        }

        /// <summary>
        /// Gets the target framework.
        /// </summary>
        Version IDesignProducer.TargetFrameworkVersion
        {
            // Version 0.0 means no target framework applies to these producers.
            get { return new Version(0, 0); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        IEnumerable<IDesignProducerMenu> IDesignProducer.EnumerateMenus(IServiceProvider serviceProvider, IDictionary<string, object> context)
        {
            // No design-time menus are offered.
            yield break;
        }

        /// <summary>
        /// Executes the specified menu item.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="context"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        bool IDesignProducer.ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context, int index)
        {
            // With no menus there is nothing to execute, so every index reports false.
            return false;
        }

        #endregion

        #region IConnectionStringsHolder Membres

        /// <summary>
        /// Gets the connection strings.
        /// </summary>
        /// <value>The connection strings.</value>
        protected virtual IEnumerable<string> ConnectionStrings
        {
            get
            {
                // A single entry, which is null when no connection string resolves.
                return new string[] { ConnectionString };
            }
        }

        IEnumerable<string> IConnectionStringsHolder.ConnectionStrings
        {
            get
            {
                return ConnectionStrings;
            }
        }

        #endregion

        #region IConnectionStringContext Membres

        string IConnectionStringContext.DefaultNamespace
        {
            get
            {
                // Null without a project.
                if (Project == null)
                    return null;
                return Project.DefaultNamespace;
            }
        }

        #endregion

        #region INodeInfo Membres

        Guid INodeInfo.Id
        {
            get
            {
                // Identity comes from the owning producer, with Guid.Empty before Initialize.
                if (Producer != null)
                    return ((INodeInfo)Producer).Id;
                return Guid.Empty;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                // The file path also comes from the owning producer, and is null before
                // Initialize.
                if (Producer != null)
                    return ((INodeInfo)Producer).FilePath;
                return null;
            }
        }

        #endregion

        #region IXmlLineInfo Membres

        /// <summary>
        /// Gets a value indicating whether this instance has line info.
        /// </summary>
        public bool HasLineInfo()
        {
            // Line information comes from the node info registered for this instance; without any,
            // HasLineInfo is false.
            INodeInfo nodeInfo = Node.GetNodeInfo(this);
            return nodeInfo != null && nodeInfo.HasLineInfo();
        }

        /// <summary>
        /// Gets the line number.
        /// </summary>
        public int LineNumber
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                // Zero when no line information is available.
                if (nodeInfo == null || !nodeInfo.HasLineInfo())
                    return 0;
                return nodeInfo.LineNumber;
            }
        }

        /// <summary>
        /// Gets the line position.
        /// </summary>
        public int LinePosition
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                // Zero when no line information is available.
                if (nodeInfo == null || !nodeInfo.HasLineInfo())
                    return 0;
                return nodeInfo.LinePosition;
            }
        }

        #endregion

        #region IConfigurableProducer Membres

        void IConfigurableProducer.Configure(ProductionOptions options)
        {
            // The options are stored as given; ProduceScript, ProduceParameters and Produce
            // consult their flags.
            _productionOptions = options;
        }

        #endregion

        #region INameTransformerOwner Membres

        /// <summary>
        /// 
        /// </summary>
        public virtual INameTransformer NameTransformer
        {
            get
            {
                // The base class supplies no name transformer.
                return null;
            }
        }

        /// <summary>
        /// Created lazily by the ProcedureEmulatorProducer getter and reset by Reconfigure.
        /// </summary>
        private ProcedureEmulatorProducer _procedureEmulatorProducer;

        /// <summary>
        /// Set once by Initialize, together with _producer and _element.
        /// </summary>
        private Project _project;
        private Producer _producer;
        private XmlElement _element;
        /// <summary>
        /// Cached resolved values: each is filled on first read and cleared by Reconfigure or by
        /// the setter that changes its source attribute.
        /// </summary>
        private Encoding _outputEncoding;
        private string _fullTargetDirectory;
        private string _fullTemplatesDirectory;

        /// <summary>
        /// Built templates keyed by path ignoring case; created on first use and dropped by
        /// Reconfigure.
        /// </summary>
        private Dictionary<string, Template> _templates;
        private string _connectionString;
        /// <summary>
        /// The lazily opened target database, subscribed to its statement event on creation and
        /// dropped by Reconfigure.
        /// </summary>
        private Database _database;
        /// <summary>
        /// Options from IConfigurableProducer.Configure; null means no production options overrides
        /// apply.
        /// </summary>
        private ProductionOptions _productionOptions;

        #endregion
    }
}
