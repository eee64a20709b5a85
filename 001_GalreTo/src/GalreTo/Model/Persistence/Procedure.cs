/*
 * Builds the in-memory model of generated stored procedures: static factories turn entity tables,
 * relation tables, constraints, blob columns and entity method bodies into procedures that hold
 * typed parameters and a statement tree under Body. Each procedure is built in one order: set
 * Database, Table or Method and ProcedureType, compute Name from a hashtable of naming inputs, add
 * parameters, build the body, then place it in a package through InitializeDatabaseProcedure.
 * Parameter names are made unique against those already added, and the nullable and non-null lists
 * are cached on first read, so every parameter must exist first. The other members search the body
 * for expressions and forward identity and line queries to the method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Xml;
using SytaRa.License;


namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Instances can only come from this class's static factories, because the constructor is
    /// private. DebuggerDisplay shows the Name. The interface implementations near the end mostly
    /// forward to Method, Table or Database instead of holding state of their own.
    /// </summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [ModelPropertyTab]
    [DebuggerDisplay("{Name}")]
    public class Procedure : INodeInfo, IEditableNamedObject, IFullNamedObject, INamedObject, IKeyable<string>, IComparable<Procedure>, ICompatible, IXmlElementOwner, IComparable, IFormattable, IXmlLineInfo
    {
        /// <summary>
        /// Every procedure starts with empty parameter collections and an empty body, so the
        /// factories can append to them directly without null checks.
        /// </summary>
        private Procedure()
        {
            // These role collections get a null owner, unlike Parameters. Each parameter this
            // class adds to one of them is also added to Parameters, so they work as filtered
            // views over the same Parameter objects.
            this.RelationRelatedKeyParameters = new ParameterCollection(null);
            this.RelationKeyParameters = new ParameterCollection(null);
            this.AmbientParameters = new ParameterCollection(null);
            this.EntityPrimaryKeyParameters = new ParameterCollection(null);
            this.FixedParameters = new ParameterCollection(null);
            // Parameters is owned by this procedure, and GetParameterName checks new names against
            // it. A parameter must therefore be added here before the next name is computed.
            this.Parameters = new ParameterCollection(this);
            // The body block is owned by this procedure; every AddBody helper and statement
            // builder in this class appends to its Statements.
            this.Body = new ProcedureBlockStatement(this);
        }

        private string _name;
        private Dictionary<string, object> _data;
        /// <summary>
        /// NonNullParameters fills this cache on its first read and never rebuilds it, so
        /// parameters added afterwards are not reflected.
        /// </summary>
        private ParameterCollection _nonNullParameters;
        /// <summary>
        /// NullableParameters fills this cache on its first read and leaves out paging and sorting
        /// parameters; like the non-null cache, it is never rebuilt.
        /// </summary>
        private ParameterCollection _nullableParameters;
        private ParameterCollection _orderByDirectionParameters;
        private ParameterCollection _orderByParameters;
        /// <summary>
        /// The target table or view. It stays null for explicit method bodies, and
        /// InitializeDatabaseProcedure then takes the schema from the method's entity instead.
        /// </summary>
        private Table _table;
        private Parameter _pageSizeParameter;
        private Parameter _pageIndexParameter;
        private Parameter _trackLastWriteUserParameter;
        private Parameter _rowVersionParameter;
        private Parameter _typeNameParameter;
        private ParameterCollection _relationRelatedKeyParameters;
        private ParameterCollection _relationKeyParameters;
        private ParameterCollection _fixedParameters;
        private ParameterCollection _entityPrimaryKeyParameters;
        private ParameterCollection _ambientParameters;
        private ParameterCollection _parameters;
        private Constraint _saveByConstraint;
        private ProcedureBlockStatement _body;
        private ProcedureType _procedureType;
        private Database _database;
        /// <summary>
        /// InitializeDatabaseProcedure sets this. The table lookups that the method-body factories
        /// make before that call therefore run with a null package.
        /// </summary>
        private ProcedurePackage _package;
        /// <summary>
        /// The procedure name with its schema prefix and separator removed, as
        /// GetProcedureShortName returns it through GetDefaultName.
        /// </summary>
        private string _intraPackageName;
        private Method _method;
        private Body _methodBody;
        /// <summary>
        /// Passed by reference to Table.GetUniqueName on every GetParameterName call, so any change
        /// that method makes carries over to the next parameter name of this procedure.
        /// </summary>
        private int _blobIndex = 2;

        /// <summary>
        /// Builds the entity-table procedures that are keyed by method body or by column: one load
        /// procedure for each body of each Load or SetLoad method, and three blob procedures for
        /// each blob column. CreateTableProcedures handles raw, count, delete and search bodies
        /// instead. The returned collection holds only what this call created, and a table without
        /// an entity yields an empty collection.
        /// </summary>
        internal static ProcedureCollection CreateEntityProcedures(Database database, Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (database == null)
                throw new ArgumentNullException("database");

            ProcedureCollection procedures = new ProcedureCollection();

            // A relation table has no entity, so nothing is generated for it and the empty
            // collection is returned.
            if (table.Entity != null)
            {
                Procedure procedure;

                foreach (Method method in table.Entity.Methods)
                {
                    switch (method.MethodType)
                    {
                        case MethodType.Load:
                        case MethodType.SetLoad:
                            // A method can carry several bodies, and each body becomes its own
                            // procedure. The duplicate check below includes the body language, so
                            // two bodies that get the same name only clash when they also share a
                            // language.
                            foreach (MethodMultistoreableBody item in method.MethodBodies)
                            {
                                procedure = CreateBodyForLoadMethod(database, table, item);
                                // CreateBodyForLoadMethod returns null after it reports a
                                // parameter-count mismatch, and that body is then skipped.
                                if (procedure != null)
                                {
                                    // The lookup covers only the procedures collected in this
                                    // call, not the ones already registered on the table.
                                    // InitializeDatabaseProcedure has already set Package by now,
                                    // so the package is part of the key.
                                    Procedure existingProcedure = procedures.Get(procedure.Package, procedure.Name, item.Body.Language, false, false);
                                    if (existingProcedure != null)
                                    {
                                        // Rebuilds the method signature for the error message.
                                        // Each entry is the full CLR type name, a space and the
                                        // parameter name, so two parameters give "System.Int32 id,
                                        // System.String name".
                                        StringBuilder methodParameters = new StringBuilder();
                                        foreach (MethodParameter param in method.Parameters)
                                        {
                                            if (methodParameters.Length > 0)
                                                methodParameters.Append(", ");
                                            methodParameters.Append(param.ClrFullTypeName);
                                            methodParameters.Append(' ');
                                            methodParameters.Append(param.Name);
                                        }

                                        // The colliding procedure is reported with its name, the
                                        // method name, the body text and the signature. It is not
                                        // added to any collection, whether or not Project.Throw
                                        // actually throws.
                                        Project.Throw(database.Project, new CodeFluentException(method, Localization.GetString("ProcedureOverloadingFailedInBothStoreExceptionMessage", procedure.Name, method.Name, item.Body.Text, methodParameters.ToString())));
                                    }
                                    else
                                    {
                                        // A new procedure is recorded in three places: the result,
                                        // the method's own list, and the table's list. The table
                                        // gets it only if it does not already hold one with the
                                        // same package, name and language.
                                        procedures.Add(procedure);
                                        method.Procedures.Add(procedure);
                                        if (table.Procedures.Get(procedure.Package, procedure.Name, item.Body.Language, false) == null)
                                            table.Procedures.Add(procedure);
                                    }
                                }
                            }
                            break;
                    }
                }

                // Each column whose property is a binary large object gets its load, save and
                // chunked-save procedures, in that order. Each factory registers its procedure on
                // the column's table before the column is given a reference to it.
                foreach (Column column in table.Columns)
                {
                    if (column.Property != null && column.Property.IsBinaryLargeObject)
                    {
                        procedure = CreateBinaryLargeObjectLoadProcedure(database, column);
                        column.BinaryLargeObjectLoadProcedure = procedure;
                        procedures.Add(procedure);

                        procedure = CreateBinaryLargeObjectSaveProcedure(database, column);
                        column.BinaryLargeObjectSaveProcedure = procedure;
                        procedures.Add(procedure);

                        procedure = CreateBinaryLargeObjectSaveChunkProcedure(database, column);
                        column.BinaryLargeObjectSaveChunkProcedure = procedure;
                        procedures.Add(procedure);

                        // This method produces no chunked-load procedure, so the column's slot for
                        // one is cleared each time its blob procedures are rebuilt.
                        column.BinaryLargeObjectLoadChunkProcedure = null;
                    }
                }
            }

            return procedures;
        }

        /// <summary>
        /// Creates a procedure that selects one blob column for the row matching the primary key.
        /// Its only parameters are the primary-key columns, also listed in
        /// EntityPrimaryKeyParameters in key-column order. Each key parameter takes its default
        /// from the blob column's property load value, or from the blob column's DefaultValue when
        /// the column has no property.
        /// </summary>
        internal static Procedure CreateBinaryLargeObjectLoadProcedure(Database database, Column column)
        {
            if (database == null)
                throw new ArgumentNullException("database");
            if (column == null)
                throw new ArgumentNullException("column");

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Table = column.Table;
            procedure.ProcedureType = ProcedureType.LoadBinaryLargeObject;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Column", column);
            // Naming must come after the Database, Table and ProcedureType assignments. GetName
            // reads Database.Project, and the Name setter may shorten the name against those
            // already in Database.Procedures.
            procedure.Name = procedure.GetName(hashtable);
            // The procedure is registered on the table before any parameters or body exist, so the
            // table holds it while it is still being filled.
            column.Table.Procedures.Add(procedure);

            string defaultValue;
            Parameter parameter;
            foreach (Column key in column.Table.PrimaryKey.Columns)
            {
                if (column.Property != null)
                    defaultValue = column.Property.PersistenceDefaultLoadValue;
                else
                    defaultValue = column.DefaultValue;

                // The key column name is passed without a prefix. GetParameterName returns a name
                // that is unique among the parameters added so far, which is why each parameter is
                // added before the next one is named.
                parameter = new Parameter(procedure, key, procedure.GetParameterName(key.Name, null), defaultValue);
                procedure.Parameters.Add(parameter);
                procedure.EntityPrimaryKeyParameters.Add(parameter);
            }

            // The body is a single select statement whose WHERE clause is built from the table's
            // primary key and this procedure's key parameters.
            procedure.AddBodyForBinaryLargeObjectLoadProcedure(procedure.Body, column);
            // Package placement comes last, because it needs Table for the schema and
            // GetDefaultName for the package and intra-package names.
            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Creates a procedure that writes a whole blob value. Its parameters are the primary-key
        /// columns followed by one parameter for the blob column itself. Its body updates that
        /// column inside a transaction.
        /// </summary>
        internal static Procedure CreateBinaryLargeObjectSaveProcedure(Database database, Column column)
        {
            if (database == null)
                throw new ArgumentNullException("database");
            if (column == null)
                throw new ArgumentNullException("column");

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Table = column.Table;
            procedure.ProcedureType = ProcedureType.SaveBinaryLargeObject;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Column", column);
            procedure.Name = procedure.GetName(hashtable);
            column.Table.Procedures.Add(procedure);

            string defaultValue;
            Parameter parameter;
            foreach (Column key in column.Table.PrimaryKey.Columns)
            {
                // Here each key parameter takes its default from the key column's own property
                // save value, falling back to the column's DefaultValue.
                if (key.Property != null)
                    defaultValue = key.Property.PersistenceDefaultSaveValue;
                else
                    defaultValue = key.DefaultValue;

                parameter = new Parameter(procedure, key, procedure.GetParameterName(key.Name, null), defaultValue);
                procedure.Parameters.Add(parameter);
                procedure.EntityPrimaryKeyParameters.Add(parameter);
            }

            // The parameter for the blob value takes the property's load default, or the column's
            // DefaultValue when there is no property.
            if (column.Property != null)
                defaultValue = column.Property.PersistenceDefaultLoadValue;
            else
                defaultValue = column.DefaultValue;

            // The value parameter is added to Parameters only. EntityPrimaryKeyParameters
            // therefore keeps exactly the key parameters that the update's WHERE clause is built
            // from.
            parameter = new Parameter(procedure, column, procedure.GetParameterName(column.Name, null), defaultValue);
            procedure.Parameters.Add(parameter);

            // The value parameter is handed over directly, so the update can set the column from
            // it without looking it up again.
            procedure.AddBodyForBinaryLargeObjectSaveProcedure(column, parameter);
            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Creates the chunked-save procedure for a blob column. Its parameters are the key
        /// parameters, then an output parameter flagged IsBlobKey, then a non-nullable input
        /// flagged IsBlobChunk that carries the piece of data to write.
        /// </summary>
        internal static Procedure CreateBinaryLargeObjectSaveChunkProcedure(Database database, Column column)
        {
            if (database == null)
                throw new ArgumentNullException("database");
            if (column == null)
                throw new ArgumentNullException("column");

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Table = column.Table;
            procedure.ProcedureType = ProcedureType.SaveBinaryLargeObjectChunk;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Column", column);
            procedure.Name = procedure.GetName(hashtable);
            column.Table.Procedures.Add(procedure);

            string defaultValue;
            Parameter parameter;
            foreach (Column key in column.Table.PrimaryKey.Columns)
            {
                if (key.Property != null)
                    defaultValue = key.Property.PersistenceDefaultSaveValue;
                else
                    defaultValue = key.DefaultValue;

                parameter = new Parameter(procedure, key, procedure.GetParameterName(key.Name, null), defaultValue);
                procedure.Parameters.Add(parameter);
                procedure.EntityPrimaryKeyParameters.Add(parameter);
            }

            // The chunk parameter's default comes from the blob property's save value, or from the
            // column's DefaultValue when there is no property.
            if (column.Property != null)
                defaultValue = column.Property.PersistenceDefaultSaveValue;
            else
                defaultValue = column.DefaultValue;

            // This parameter has no column, Binary type, size -1 and IsNullable set. It is built
            // as Input and switched to Output on the following lines. Its name comes from a
            // localized identifier that GetParameterName makes unique.
            Parameter binaryLargeObjectKeyParameter = new Parameter(procedure, null, procedure.GetParameterName(Localization.GetIdentifier("BinaryLargeObjectIdentifierParameterName"), null), DbType.Binary, -1, true, null, null, ParameterDirection.Input, false);
            binaryLargeObjectKeyParameter.IsBlobKey = true;
            binaryLargeObjectKeyParameter.Direction = ParameterDirection.Output;

            procedure.Parameters.Add(binaryLargeObjectKeyParameter);

            // The chunk parameter is bound to the blob column itself. IsNullable is forced to
            // false after construction, so it lands in NonNullParameters whatever the column
            // allows.
            Parameter binaryLargeObjectChunkParameter = new Parameter(procedure, column, procedure.GetParameterName(Localization.GetIdentifier("BinaryLargeObjectChunkParameterName"), null), defaultValue);
            binaryLargeObjectChunkParameter.IsBlobChunk = true;
            binaryLargeObjectChunkParameter.IsNullable = false;

            procedure.Parameters.Add(binaryLargeObjectChunkParameter);

            // The body builder receives both special parameters explicitly: the key parameter
            // drives its IS NULL test, and the chunk parameter feeds its final update.
            procedure.AddBodyForBinaryLargeObjectSaveChunkProcedure(column, binaryLargeObjectKeyParameter, binaryLargeObjectChunkParameter);
            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Builds procedures for the bodies of one method without any table, choosing the factory
        /// by method type; WellKnown and unlisted types create nothing. Each created procedure is
        /// added to method.Procedures, and the variable holding the last one is returned. A body
        /// whose concrete type does not match the method type makes its cast throw
        /// InvalidCastException.
        /// </summary>
        internal static Procedure CreateBodyForEntity(Database database, Method method)
        {
            Procedure procedure = null;

            foreach (object item in method.MethodBodies)
            {
                // Items that are not IMethodBody are skipped silently.
                IMethodBody methodBodyImpl = item as IMethodBody;
                if (methodBodyImpl != null)
                {
                    switch (method.MethodType)
                    {
                        case MethodType.Raw:
                            // With a null table, none of the procedures created on this path is
                            // tied to a table, and SetLimitParameters adds no paging or sorting
                            // parameters.
                            procedure = Procedure.CreateBodyForRawMethod(database, null, (MethodExplicitBody)methodBodyImpl);
                            break;
                        case MethodType.Count:
                            procedure = Procedure.CreateBodyForCountMethod(database, null, (MethodCountableBody)methodBodyImpl);
                            break;
                        case MethodType.Delete:
                            procedure = Procedure.CreateBodyForDeleteMethod(database, null, (MethodDeletableBody)methodBodyImpl);
                            break;
                        case MethodType.Search:
                            procedure = Procedure.CreateBodyForSearchMethod(database, null, (MethodSearchableBody)methodBodyImpl);
                            break;
                        case MethodType.Load:
                        case MethodType.SetLoad:
                            procedure = Procedure.CreateBodyForLoadMethod(database, null, (MethodMultistoreableBody)methodBodyImpl);
                            break;
                        case MethodType.WellKnown:
                            break;
                    }

                    if (procedure != null)
                    {
                        method.Procedures.Add(procedure);
                    }
                }
            }

            return procedure;
        }

        /// <summary>
        /// Reads the flag from the nearest owner: the method if it is set, otherwise the table,
        /// otherwise the database's project. With none of them the flag counts as disabled.
        /// </summary>
        bool ICompatible.IsCompatibilityFlagEnabled(int code, bool checkAscendency)
        {
            ICompatible parent = this.Method;
            if (parent == null)
            {
                parent = this.Table;
                if (parent == null && this.Database != null)
                    parent = this.Database.Project;
            }
            if (parent == null)
                return false;

            return parent.IsCompatibilityFlagEnabled(code, checkAscendency);
        }

        /// <summary>
        /// Writes are ignored: a procedure stores no flags of its own and answers reads from its
        /// owners.
        /// </summary>
        void ICompatible.SetCompatibilityFlag(int code, bool enabled)
        {
        }

        /// <summary>
        /// Builds raw, count, delete and search procedures for every body of every method of the
        /// table's entity, then one save procedure for each constraint that asks for one. Load and
        /// SetLoad bodies are left to CreateEntityProcedures. Method-body procedures that repeat a
        /// package, name and language within this call are reported and dropped; the constraint
        /// save procedures are added without that check.
        /// </summary>
        internal static ProcedureCollection CreateTableProcedures(Database database, Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (database == null)
                throw new ArgumentNullException("database");

            ProcedureCollection procedures = new ProcedureCollection();

            if (table.Entity != null)
            {
                Procedure procedure;
                foreach (Method method in table.Entity.Methods)
                {
                    foreach (object body in method.MethodBodies)
                    {
                        IMethodBody item = body as IMethodBody;
                        if (item == null)
                            continue;

                        // The language is read from the body before the switch, because both the
                        // duplicate lookup and the table lookup are keyed by it.
                        string language = item.Body.Language;
                        // Reset for each body, so that method types not listed below, including
                        // Load and SetLoad, produce nothing for it.
                        procedure = null;
                        switch (method.MethodType)
                        {
                            case MethodType.Raw:
                                procedure = CreateBodyForRawMethod(database, table, (MethodExplicitBody)item);
                                break;
                            case MethodType.Count:
                                procedure = CreateBodyForCountMethod(database, table, (MethodCountableBody)item);
                                break;
                            case MethodType.Delete:
                                procedure = CreateBodyForDeleteMethod(database, table, (MethodDeletableBody)item);
                                break;
                            case MethodType.Search:
                                procedure = CreateBodyForSearchMethod(database, table, (MethodSearchableBody)item);
                                break;
                        }

                        if (procedure != null)
                        {
                            // Same duplicate rule as in CreateEntityProcedures, limited to the
                            // procedures collected in this call.
                            Procedure existingProcedure = procedures.Get(procedure.Package, procedure.Name, language, false, false);
                            if (existingProcedure != null)
                            {
                                StringBuilder methodParameters = new StringBuilder();
                                foreach (MethodParameter param in method.Parameters)
                                {
                                    if (methodParameters.Length > 0)
                                        methodParameters.Append(", ");
                                    methodParameters.Append(param.ClrFullTypeName);
                                    methodParameters.Append(' ');
                                    methodParameters.Append(param.Name);
                                }

                                Project.Throw(database.Project, new CodeFluentException(method, Localization.GetString("ProcedureOverloadingFailedInTableExceptionMessage", procedure.Name, method.Name, item.Body.Text, methodParameters.ToString())));
                            }
                            else
                            {
                                procedures.Add(procedure);
                                method.Procedures.Add(procedure);
                                if (table.Procedures.Get(procedure.Package, procedure.Name, language, false) == null)
                                    table.Procedures.Add(procedure);
                            }
                        }
                    }
                }

                foreach (Constraint constraint in table.Constraints)
                {
                    // Only constraints flagged MustCreateSaveProcedure get a save procedure. The
                    // constraint's own table is passed, and the factory registers the procedure on
                    // that table itself.
                    if (constraint.MustCreateSaveProcedure)
                    {
                        procedure = CreateSaveByConstraintProcedure(database, constraint.Table, constraint);
                        procedures.Add(procedure);
                    }
                }
            }
            return procedures;
        }

        /// <summary>
        /// Creates a raw procedure. An explicit body becomes one snippet holding its raw text, and
        /// the procedure keeps no table. A body that is not explicit gets no statements here, only
        /// the link to the table and registration on it.
        /// </summary>
        private static Procedure CreateBodyForRawMethod(Database database, Table table, MethodExplicitBody mnb)
        {
            // Both names refer to the same table; the split matches the other method-body
            // factories.
            Table entityTable = table;
            Table targetTable = table;

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Method = mnb.Method;
            procedure.MethodBody = mnb.Body;
            procedure.ProcedureType = ProcedureType.Raw;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Method", mnb.Method);
            procedure.Name = procedure.GetName(hashtable);

            SetProcedureParameters(procedure, table, entityTable, mnb);

            // Explicit bodies return before Table is set, so GetTargetTable later falls back to
            // the method's entity table for them.
            if (mnb.IsExplicit)
            {
                AddExplicitBody(mnb, procedure, mnb.Body != null ? mnb.Body.Language : null);
                procedure.InitializeDatabaseProcedure(hashtable);
                return procedure;
            }

            procedure.Table = targetTable;

            // Registration is skipped when the table already holds a procedure with the same
            // package, name and language. Package is still null here, because
            // InitializeDatabaseProcedure has not run yet.
            if (procedure.Table != null && procedure.Table.Procedures.Get(procedure.Package, procedure.Name, mnb.Body.Language, false) == null)
                procedure.Table.Procedures.Add(procedure);

            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Creates the procedure that counts the rows of an entity or relation table.
        /// </summary>
        internal static Procedure CreateCountProcedure(Database database, Table table)
        {
            // Builds a count procedure for a table. Its name comes from the procedure type plus
            // the table's entity and relation, when present, and its body is one count statement
            // over the table. No parameters are added.
            if (table == null)
                throw new ArgumentNullException("table");
            if (database == null)
                throw new ArgumentNullException("database");

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Table = table;
            procedure.ProcedureType = ProcedureType.Count;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            if (table.Entity != null)
                hashtable.Add("Entity", table.Entity);
            if (table.Relation != null)
                hashtable.Add("Relation", table.Relation);
            procedure.Name = procedure.GetName(hashtable);

            // The count statement belongs to the body and lists only this table.
            ProcedureCountStatement count = new ProcedureCountStatement(procedure.Body);
            count.Tables.Add(table);
            procedure.Body.Statements.Add(count);

            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Chooses by what the table maps, checking the entity first: entity tables get an entity
        /// delete procedure, relation tables a relation delete procedure, and a table with neither
        /// yields null.
        /// </summary>
        internal static Procedure CreateDeleteProcedure(Database database, Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (database == null)
                throw new ArgumentNullException("database");

            if (table.Entity != null)
            {
                return CreateDeleteEntityProcedure(database, table);
            }
            else if (table.Relation != null)
            {
                return CreateDeleteRelationProcedure(database, table);
            }

            return null;
        }

        /// <summary>
        /// Gets the expression that compares the specified parameter to the database column.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// The expression that compares the specified parameter to the database column.
        /// </returns>
        public ProcedureExpressionStatement GetExpression(Parameter parameter)
        {
            // Walks the body in visit order and keeps the first expression whose
            // GetExpressionParameter is this parameter. It then climbs the parent chain while each
            // parent expression reports the same parameter, so the outermost such expression is
            // returned. Returns null when nothing matches.
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (this.Body == null)
                return null;

            ProcedureExpressionStatement selected = null;

            this.Body.Visit<ProcedureStatement>(delegate(ProcedureStatement statement)
            {
                // The visitor cannot stop early, so once a match exists this guard turns every
                // later call into a no-op.
                if (selected != null)
                    return;

                ProcedureExpressionStatement expression = statement as ProcedureExpressionStatement;
                if (expression != null && expression.GetExpressionParameter() == parameter)
                    selected = expression;
            });

            if (selected == null)
                return selected;

            // If the matched expression's parent is also an expression that reports this
            // parameter, the parent replaces it. Climbing stops at the first parent that is not an
            // expression or that reports another parameter.
            ProcedureExpressionStatement parent = selected.Parent as ProcedureExpressionStatement;
            while (parent != null && parent.GetExpressionParameter() == parameter)
            {
                selected = parent;
                parent = selected.Parent as ProcedureExpressionStatement;
            }

            return selected;
        }

        /// <summary>
        /// Gets the search expressions that compares the specified parameter to the database column.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// The search expressions that compares the specified parameter to the database column.
        /// </returns>
        public IList<ProcedureExpressionStatement> GetSearchExpressions(Parameter parameter)
        {
            // Collects every expression flagged IsSearchExpression whose search parameter is the
            // given one, then replaces each with its outermost ancestor that has the same search
            // parameter. Returns null when there is no body, otherwise a list that may be empty.
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (this.Body == null)
                return null;

            List<ProcedureExpressionStatement> selected = new List<ProcedureExpressionStatement>();

            this.Body.Visit<ProcedureStatement>(delegate(ProcedureStatement statement)
            {
                ProcedureExpressionStatement expression = statement as ProcedureExpressionStatement;
                // The IndexOf test keeps an expression out if the visitor reaches it a second
                // time.
                if (expression != null && expression.IsSearchExpression && expression.GetSearchExpressionParameter() == parameter && selected.IndexOf(expression) < 0)
                    selected.Add(expression);
            });

            List<ProcedureExpressionStatement> results = new List<ProcedureExpressionStatement>();

            // For example, leaves A and B under a parent C that reports the same parameter yield
            // [C] only once: the second climb also ends at C, and the IndexOf test drops the
            // repeat.
            foreach (ProcedureExpressionStatement child in selected)
            {
                ProcedureExpressionStatement result = child;
                ProcedureExpressionStatement parent = result.Parent as ProcedureExpressionStatement;
                while (parent != null && parent.GetSearchExpressionParameter() == parameter)
                {
                    result = parent;
                    parent = result.Parent as ProcedureExpressionStatement;
                }
                if (results.IndexOf(result) < 0)
                    results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Gets the search expression that compares the specified parameter to the database column.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// The search expression that compares the specified parameter to the database column.
        /// </returns>
        public ProcedureExpressionStatement GetSearchExpression(Parameter parameter)
        {
            // Returns the first outermost search expression in visit order, or null when there is
            // none.
            IList<ProcedureExpressionStatement> list = GetSearchExpressions(parameter);
            if (list.Count > 0)
                return list[0];
            return null;
        }

        /// <summary>
        /// Creates a search procedure. Method parameters come first, then paging and sorting
        /// parameters. The body is either the explicit snippet, or generated statements followed by
        /// any raw text of the body.
        /// </summary>
        private static Procedure CreateBodyForSearchMethod(Database database, Table table, MethodSearchableBody mnb)
        {
            Table entityTable = table;
            Table targetTable = table;

            Procedure procedure;

            procedure = new Procedure();
            procedure.Database = database;
            procedure.Method = mnb.Method;
            procedure.MethodBody = mnb.Body;
            procedure.ProcedureType = ProcedureType.Search;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Method", mnb.Method);
            procedure.Name = procedure.GetName(hashtable);

            // Method parameters are added first, so the paging and sorting parameters end up last
            // in Parameters.
            SetProcedureParameters(procedure, table, entityTable, mnb);
            SetLimitParameters(procedure, table, mnb);

            // Explicit bodies carry their own SQL, so no statements are generated and Table is not
            // set.
            if (mnb.IsExplicit)
            {
                AddExplicitBody(mnb, procedure, mnb.Body != null ? mnb.Body.Language : null);
                procedure.InitializeDatabaseProcedure(hashtable);
                return procedure;
            }

            // Generating the statements sets Table, to a view when one applies, and registers the
            // procedure. The body's raw text is then appended after them as a snippet.
            CreateSqlDatabaseProcedureStatements(procedure, targetTable, entityTable, mnb);
            CreateBodyForExpression(procedure, mnb);

            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Creates a delete procedure for a method body. An explicit body gets its snippet.
        /// Otherwise the statement builder generates the delete from the nullable, non-null and
        /// fixed parameter lists, Table is set, and the body's raw text is appended.
        /// </summary>
        private static Procedure CreateBodyForDeleteMethod(Database database, Table table, MethodDeletableBody mnb)
        {
            Table entityTable = table;
            Table targetTable = table;

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Method = mnb.Method;
            procedure.MethodBody = mnb.Body;
            procedure.ProcedureType = ProcedureType.Delete;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Method", mnb.Method);
            procedure.Name = procedure.GetName(hashtable);

            SetProcedureParameters(procedure, table, entityTable, mnb);

            if (mnb.IsExplicit)
            {
                AddExplicitBody(mnb, procedure, mnb.Body != null ? mnb.Body.Language : null);
                procedure.InitializeDatabaseProcedure(hashtable);
                return procedure;
            }

            // Reading NullableParameters and NonNullParameters here builds their caches, so
            // SetProcedureParameters must already have added every parameter. Unlike search and
            // load, no entity view is tried; the table is used directly.
            ProcedureStatementBuilder.CreateSqlDatabaseProcedureStatements(procedure.Body, procedure, procedure.ProcedureType, procedure.NullableParameters, procedure.NonNullParameters, procedure.FixedParameters, mnb, entityTable, targetTable, false);
            // Table is set only after generation; the builder gets the table through its own
            // arguments.
            procedure.Table = targetTable;

            if (procedure.Table != null && procedure.Table.Procedures.Get(procedure.Package, procedure.Name, mnb.Body.Language, false) == null)
                procedure.Table.Procedures.Add(procedure);

            // Any extra raw text goes after the generated statements.
            CreateBodyForExpression(procedure, mnb);
            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Appends the body's raw text to the procedure body as one snippet, in the language of the
        /// procedure's method body. Nothing is added when ConvertUtilities.Nullify returns null for
        /// the raw text. A missing trailing Environment.NewLine is added, so "x" gains a line break
        /// while text that already ends with one is left unchanged.
        /// </summary>
        private static void CreateBodyForExpression(Procedure procedure, IMethodBody methodBody)
        {
            string i = ConvertUtilities.Nullify(methodBody.RawText, true);
            if (i == null)
                return;

            if (!i.EndsWith(Environment.NewLine))
                i += Environment.NewLine;

            string language2 = procedure.MethodBody != null ? procedure.MethodBody.Language : null;
            // The false flag here differs from AddExplicitBody, which creates its snippet with
            // true.
            ProcedureExpressionStatement expStatement = ProcedureExpressionStatement.CreateSnippet(procedure.Body, i, false, language2);
            procedure.Body.Statements.Add(expStatement);
        }


        /// <summary>
        /// Adds to a view's block the raw text that comes with its select body, if any.
        /// </summary>
        internal static void InitializeSqlSelectBody(View view, SqlSelectBody selectBody, ProcedureBlockStatement block, string language)
        {
            // Nothing is added when there is no select body, or when it has no body text.
            if (selectBody == null || selectBody.Body == null)
                return;

            // The select body is wrapped in a MethodExplicitBody with no method, so it can go
            // through the IMethodBody overload below, which reads only RawText.
            CreateBodyForExpression(view, new MethodExplicitBody(null, selectBody.Body, selectBody), block, language);
        }

        /// <summary>
        /// Works like the procedure overload, except that the snippet is owned by the view, goes
        /// into the block the caller supplies, and uses the language the caller passes instead of
        /// one read from a method body.
        /// </summary>
        internal static void CreateBodyForExpression(View view, IMethodBody methodBody, ProcedureBlockStatement block, string language)
        {
            string i = ConvertUtilities.Nullify(methodBody.RawText, true);
            if (i == null)
                return;

            if (!i.EndsWith(Environment.NewLine))
                i += Environment.NewLine;

            ProcedureExpressionStatement expStatement = ProcedureExpressionStatement.CreateSnippet(view, i, false, language);
            block.Statements.Add(expStatement);
        }

        /// <summary>
        /// Creates a count procedure for a method body; it follows the search factory except that
        /// no paging or sorting parameters are added.
        /// </summary>
        private static Procedure CreateBodyForCountMethod(Database database, Table table, MethodCountableBody mnb)
        {
            Table entityTable = table;
            Table targetTable = table;

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Method = mnb.Method;
            procedure.MethodBody = mnb.Body;
            procedure.ProcedureType = ProcedureType.Count;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Method", mnb.Method);
            procedure.Name = procedure.GetName(hashtable);

            SetProcedureParameters(procedure, table, entityTable, mnb);

            if (mnb.IsExplicit)
            {
                AddExplicitBody(mnb, procedure, mnb.Body != null ? mnb.Body.Language : null);
                procedure.InitializeDatabaseProcedure(hashtable);
                return procedure;
            }

            CreateSqlDatabaseProcedureStatements(procedure, targetTable, entityTable, mnb);
            CreateBodyForExpression(procedure, mnb);

            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Turns the method's declared and ambient parameters into procedure parameters. Return
        /// values only get a type check and produce no parameter. Entity-typed parameters whose
        /// entity is not lightweight expand into one parameter per key property through
        /// BuildProcedureRelationParameters. Every other parameter becomes a single parameter,
        /// bound to a column when one can be found.
        /// </summary>
        private static void SetProcedureParameters(Procedure procedure, Table table, Table entityTable, IMethodBody mnb)
        {
            Parameter parameter;

            foreach (MethodParameter methodParameter in GetImplicitBodyParameters(mnb.Method, procedure.ProcedureType))
            {
                // Return values, and output or input-output parameters, of DbType.Object are
                // reported as errors. For non-return parameters the remaining steps still run
                // after the report.
                if (methodParameter.Direction == ParameterDirection.ReturnValue)
                {
                    if (methodParameter.DbType == DbType.Object)
                    {
                        Project.Throw(procedure.Database.Project, new CodeFluentException(methodParameter, Localization.GetString("ProcedureMethodParameterOutputCannotBeSerialized", methodParameter.DisplayName, mnb.DisplayName, methodParameter.Direction, methodParameter.DbType)));
                    }
                }
                else
                {
                    if (methodParameter.Direction == ParameterDirection.InputOutput || methodParameter.Direction == ParameterDirection.Output)
                    {
                        if (methodParameter.DbType == DbType.Object)
                        {
                            Project.Throw(procedure.Database.Project, new CodeFluentException(methodParameter, Localization.GetString("ProcedureMethodParameterOutputCannotBeSerialized", methodParameter.DisplayName, mnb.DisplayName, methodParameter.Direction, methodParameter.DbType)));
                        }
                    }

                    // The relation collection starts empty; BuildProcedureRelationParameters uses
                    // it as a stack while it walks nested keys.
                    if (methodParameter.ProjectEntity != null && !methodParameter.ProjectEntity.IsLightWeight)
                    {
                        RelationCollection relationsclause = new RelationCollection();
                        BuildProcedureRelationParameters(procedure, methodParameter, relationsclause, methodParameter.ProjectEntity, methodParameter.Name, entityTable);
                    }
                    else
                    {
                        Column column = null;
                        // Columns are looked up in this order: the table column mapped to the
                        // parameter's property, then the view column for its view property, then
                        // its explicit PersistenceColumn. The first hit wins; with none, the
                        // parameter stays unbound.
                        if (methodParameter.ProjectProperty != null)
                        {
                            if (!methodParameter.ProjectProperty.IsPersistent)
                            {
                                Project.Throw(procedure.Database.Project, new CodeFluentException(methodParameter, Localization.GetString("ProjectExceptionPropertyMethodParameterNotPersistent", methodParameter.DisplayName, mnb.DisplayName)));
                                // A non-persistent or set-valued property is reported and its
                                // parameter is skipped entirely. The procedure can then have fewer
                                // parameters than the method, which CreateBodyForLoadMethod checks
                                // for.
                                continue;
                            }
                            else if (methodParameter.ProjectProperty.IsSet)
                            {
                                Project.Throw(procedure.Database.Project, new CodeFluentException(methodParameter, Localization.GetString("ProjectExceptionPropertyMethodParameterSet", methodParameter.DisplayName, mnb.DisplayName, methodParameter.ProjectProperty.DisplayName, procedure.Name)));
                                continue;
                            }
                            else if (table != null)
                            {
                                // With a null table this lookup is skipped, so only a view column
                                // or an explicit column can be bound.
                                column = table.Columns.GetColumn(methodParameter.ProjectProperty);
                            }
                        }

                        if (column == null && methodParameter.ViewProjectProperty != null)
                        {
                            View view = methodParameter.ViewProjectProperty.View.PersistenceView;
                            if (view != null)
                                column = view.Columns.GetColumn(methodParameter.ViewProjectProperty);
                        }

                        if (column == null && methodParameter.PersistenceColumn != null)
                            column = methodParameter.PersistenceColumn;

                        // Type, size, nullability, direction and read-only state come from the
                        // method parameter, not from the column; IsNullable is called with false
                        // as its argument.
                        parameter = new Parameter(procedure, column, procedure.GetParameterName(methodParameter.Name, null), methodParameter.DbType, methodParameter.MaxLength, methodParameter.IsNullable(false), null, null, methodParameter.Direction, methodParameter.IsReadOnly);
                        parameter.MethodParameter = methodParameter;
                        procedure.Parameters.Add(parameter);

                        // Ambient parameters get their typed default formatted with the project's
                        // culture, replacing the default the constructor set, and are also listed
                        // in AmbientParameters.
                        if ((methodParameter.Options & MethodParameterOptions.Ambient) == MethodParameterOptions.Ambient)
                        {
                            parameter.DefaultValue = string.Format(procedure.Database.Project.Culture, "{0}", methodParameter.TypedDefaultValue);
                            procedure.AmbientParameters.Add(parameter);
                        }

                        // Array parameters are only flagged here; nothing in this class decides
                        // how they are passed.
                        if (methodParameter.IsArray)
                        {
                            parameter.IsArray = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses like CreateDeleteProcedure: entity tables get the entity save procedure, which
        /// is a save by constraint with no constraint, relation tables get the relation save
        /// procedure, and any other table yields null.
        /// </summary>
        internal static Procedure CreateSaveProcedure(Database database, Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (database == null)
                throw new ArgumentNullException("database");

            if (table.Entity != null)
            {
                return CreateSaveByConstraintProcedure(database, table, null);
            }
            else if (table.Relation != null)
            {
                return CreateSaveRelationProcedure(database, table);
            }

            return null;
        }

        /// <summary>
        /// Marks the specified expression as a search expression if the parameter is a nullable parameter of a search procedure.
        /// </summary>
        /// <param name="expr">The expression.</param>
        /// <param name="parameter">The parameter.</param>
        public void MarkSearchExpression(ProcedureExpressionStatement expr, Parameter parameter)
        {
            // Nothing is marked unless this is a search procedure and a nullable parameter has the
            // same name. Reading NullableParameters builds its cache if it does not exist yet, so
            // calling this before all parameters are added fixes that list early.
            if (expr == null)
                throw new ArgumentNullException("expr");
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (this.ProcedureType != ProcedureType.Search)
                return;

            if (this.NullableParameters[parameter.Name] != null)
                expr.IsSearchExpression = true;
        }

        /// <summary>
        /// Maps a procedure type to the ambient-parameter usage that GetImplicitBodyParameters asks
        /// for. LoadMethod and Search both map to UsedForLoad, DeleteEntity and Delete to
        /// UsedForDelete, SaveEntity to UsedForSave, Count to UsedForCount and Raw to Raw.
        /// Relation, blob and save-by-constraint types map to None. Any other value throws an
        /// internal exception, so a new ProcedureType needs a case here.
        /// </summary>
        internal static MethodParameterOptions GetMethodParameterUsage(ProcedureType pt)
        {
            MethodParameterOptions parameterUsage = MethodParameterOptions.None;

            switch (pt)
            {
                case ProcedureType.DeleteEntity:
                    parameterUsage = MethodParameterOptions.UsedForDelete;
                    break;
                case ProcedureType.LoadMethod:
                    parameterUsage = MethodParameterOptions.UsedForLoad;
                    break;
                case ProcedureType.SaveEntity:
                    parameterUsage = MethodParameterOptions.UsedForSave;
                    break;
                case ProcedureType.Delete:
                    parameterUsage = MethodParameterOptions.UsedForDelete;
                    break;
                case ProcedureType.Count:
                    parameterUsage = MethodParameterOptions.UsedForCount;
                    break;
                case ProcedureType.Raw:
                    parameterUsage = MethodParameterOptions.Raw;
                    break;
                case ProcedureType.Search:
                    parameterUsage = MethodParameterOptions.UsedForLoad;
                    break;
                case ProcedureType.DeleteRelation:
                case ProcedureType.SaveRelation:
                case ProcedureType.LoadBinaryLargeObject:
                case ProcedureType.SaveBinaryLargeObject:
                case ProcedureType.SaveBinaryLargeObjectChunk:
                case ProcedureType.SaveByUniqueConstraint:
                    break;
                default:
                    throw new CodeFluentInternalException();
            }
            return parameterUsage;
        }

        /// <summary>
        /// An iterator: the declared method parameters come first, then the ambient parameters for
        /// the usage that matches the procedure type. The ambient lookup runs only once the
        /// declared parameters have been consumed.
        /// </summary>
        private static IEnumerable<MethodParameter> GetImplicitBodyParameters(Method method, ProcedureType procedureType)
        {
            foreach (MethodParameter methodParameter in method.Parameters)
            {
                yield return methodParameter;
            }

            foreach (MethodParameter methodParameter in method.GetAmbientParameters(GetMethodParameterUsage(procedureType)))
            {
                yield return methodParameter;
            }
        }

        /// <summary>
        /// Adds the whole body text as one snippet in the language the caller chooses. The body's
        /// Body must not be null, since its RawText is read directly.
        /// </summary>
        private static void AddExplicitBody(IMethodBody methodBody, Procedure procedure, string language)
        {
            procedure.Body.Statements.Add(ProcedureExpressionStatement.CreateSnippet(procedure.Body, methodBody.Body.RawText, true, language));
        }

        /// <summary>
        /// Creates a load procedure for a Load or SetLoad body. After the method and limit
        /// parameters are added, every parameter bound to a primary-key column is also listed in
        /// EntityPrimaryKeyParameters. A count check then rejects procedures that lost a method
        /// parameter. Explicit bodies get their snippet; the others get generated statements plus
        /// any raw text.
        /// </summary>
        private static Procedure CreateBodyForLoadMethod(Database database, Table table, MethodMultistoreableBody mnb)
        {
            Table entityTable = table;
            Table targetTable = table;

            Procedure procedure = new Procedure();
            procedure.Database = database;
            procedure.Method = mnb.Method;
            procedure.MethodBody = mnb.Body;
            procedure.ProcedureType = ProcedureType.LoadMethod;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Method", mnb.Method);
            procedure.Name = procedure.GetName(hashtable);

            SetProcedureParameters(procedure, table, entityTable, mnb);
            int limitParametersCount = SetLimitParameters(procedure, table, mnb);

            // The key list follows the order of Parameters, so keys appear in the order their
            // parameters were added.
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (parameter.Column != null && parameter.Column.IsPrimaryKey)
                    procedure.EntityPrimaryKeyParameters.Add(parameter);
            }

            // The limit parameters are subtracted before comparing with the method's non-return
            // parameters. Two declared parameters plus page index and page size give 4 - 2 = 2,
            // which passes. If one declared parameter was skipped as non-persistent, 3 - 2 = 1 < 2
            // reports the error and returns null. Entity parameters that expand into several keys
            // only raise the count.
            if (procedure.Parameters.Count - limitParametersCount < mnb.Method.Parameters.CountWithoutReturnValue)
            {
                Project.Throw(procedure.Database.Project, new CodeFluentException(procedure, Localization.GetString("ProcedureParameterCountExceptionMessage", procedure.Name)));
                return null;
            }

            if (mnb.IsExplicit)
            {
                AddExplicitBody(mnb, procedure, mnb.Body != null ? mnb.Body.Language : null);
                procedure.InitializeDatabaseProcedure(hashtable);
                return procedure;
            }

            CreateSqlDatabaseProcedureStatements(procedure, targetTable, entityTable, mnb);
            CreateBodyForExpression(procedure, mnb);

            procedure.InitializeDatabaseProcedure(hashtable);
            return procedure;
        }

        /// <summary>
        /// Adds store-side paging and sorting parameters for SetLoad and Search methods, and
        /// returns how many it added. Nothing is added without a table; with a table, its Entity is
        /// read directly for PagingMode and SortingMode.
        /// </summary>
        private static int SetLimitParameters(Procedure procedure, Table table, MethodNamedBody mnb)
        {
            int count = 0;
            Parameter parameter;

            if (table != null && table.Entity.PagingMode == PagingMode.Store)
            {
                if (mnb.Method.MethodType == MethodType.SetLoad || mnb.Method.MethodType == MethodType.Search)
                {
                    // The page index is added before the page size. Both are nullable Int32
                    // parameters with no column and size -1; each is flagged and also stored in
                    // PageIndexParameter or PageSizeParameter.
                    parameter = new Parameter(procedure, null, procedure.GetParameterName(table.Entity.PersistencePageIndexParameterName, null), DbType.Int32, -1, true, null, null, ParameterDirection.Input, false);
                    parameter.IsPageIndex = true;
                    procedure.Parameters.Add(parameter);
                    procedure.PageIndexParameter = parameter;
                    count++;

                    parameter = new Parameter(procedure, null, procedure.GetParameterName(table.Entity.PersistencePageSizeParameterName, null), DbType.Int32, -1, true, null, null, ParameterDirection.Input, false);
                    parameter.IsPageSize = true;
                    procedure.Parameters.Add(parameter);
                    procedure.PageSizeParameter = parameter;
                    count++;
                }
            }

            if (table != null && table.Entity.SortingMode == SortingMode.Store)
            {
                if (mnb.Method.MethodType == MethodType.SetLoad || mnb.Method.MethodType == MethodType.Search)
                {
                    // Sorting parameters come in pairs, one pair per slot up to
                    // PersistenceOrderByParametersCount. Their names come from the entity's name
                    // formats with the slot index 0, 1 and so on. Paging plus two sorting slots
                    // returns 2 + 4 = 6.
                    if (mnb.Method.AllowDynamicSort)
                    {
                        for (int i = 0; i < mnb.Method.PersistenceOrderByParametersCount; i++)
                        {
                            // The column-name parameter is a nullable string with the entity's
                            // configured length, listed in OrderByParameters.
                            parameter = new Parameter(procedure, null, procedure.GetParameterName(string.Format(CultureInfo.CurrentCulture, table.Entity.PersistenceOrderByParameterNameFormat, i), null), DbType.String, table.Entity.PersistenceOrderByParameterLength, true, null, null, ParameterDirection.Input, false);
                            parameter.IsSortBy = true;
                            procedure.Parameters.Add(parameter);
                            procedure.OrderByParameters.Add(parameter);
                            count++;

                            // The direction parameter is a nullable Boolean with default "0",
                            // listed in OrderByDirectionParameters.
                            parameter = new Parameter(procedure, null, procedure.GetParameterName(string.Format(CultureInfo.CurrentCulture, table.Entity.PersistenceOrderByDirectionParameterNameFormat, i), null), DbType.Boolean, -1, true, "0", null, ParameterDirection.Input, false);
                            parameter.IsSortDirection = true;
                            procedure.Parameters.Add(parameter);
                            procedure.OrderByDirectionParameters.Add(parameter);
                            count++;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Generates the statements for a load, search or count body. It first tries each of the
        /// entity's views that can serve the method, then falls back to the plain table. Afterwards
        /// it sets Table to the view or table used, links search bodies to the entity mapping, and
        /// registers the procedure on that table.
        /// </summary>
        private static void CreateSqlDatabaseProcedureStatements(Procedure procedure, Table entityTable, Table targetTable, MethodNamedBody mnb)
        {
            ParameterCollection localNullableParameters, localNonNullParameters, localFixedParameters;
            MethodUsages methodUsage = MethodUsages.None;
            // The procedure type selects the default usage a view must support. The method's own
            // Usages replaces it when it is not None.
            switch (procedure.ProcedureType)
            {
                case ProcedureType.SaveEntity:
                    methodUsage = MethodUsages.Save;
                    break;
                case ProcedureType.LoadMethod:
                    methodUsage = MethodUsages.Load;
                    break;
                case ProcedureType.Delete:
                    methodUsage = MethodUsages.Delete;
                    break;
                case ProcedureType.Count:
                    methodUsage = MethodUsages.Count;
                    break;
                case ProcedureType.Raw:
                    methodUsage = MethodUsages.Raw;
                    break;
                case ProcedureType.Search:
                    methodUsage = MethodUsages.Search;
                    break;
            }

            if (procedure.Method != null && procedure.Method.Usages != MethodUsages.None)
                methodUsage = procedure.Method.Usages;

            // For search procedures, every parameter goes to the builder as non-null and none as
            // nullable or fixed. This works on a clone, so the procedure's own collections and
            // caches stay untouched. Other types pass the cached collections themselves.
            if (procedure.ProcedureType == ProcedureType.Search)
            {
                localNullableParameters = new ParameterCollection(null);
                localNonNullParameters = procedure.Parameters.Clone();
                localFixedParameters = new ParameterCollection(null);
            }
            else
            {
                localNullableParameters = procedure.NullableParameters;
                localNonNullParameters = procedure.NonNullParameters;
                localFixedParameters = procedure.FixedParameters;
            }

            ProcedureType localProcedureType;
            // Search bodies are generated with the load logic; LinkToEntityMapping adds the search
            // filtering afterwards.
            if (procedure.ProcedureType == ProcedureType.LoadMethod || procedure.ProcedureType == ProcedureType.Search)
                localProcedureType = ProcedureType.LoadMethod;
            else
                localProcedureType = procedure.ProcedureType;

            Table lastView = null;

            // Views are considered only when there is a usage and an entity table, and the entity
            // has a table of its own.
            if (methodUsage != MethodUsages.None && entityTable != null && entityTable.Entity != null && entityTable.Entity.Table != null)
            {
                foreach (GalreTo.Model.View view in entityTable.Entity.Views)
                {
                    if (view.PersistenceView != null)
                    {
                        // A view is chosen when its usages contain every bit of the needed usage.
                        // A view with Load|Search serves Search, since (Load|Search) & Search
                        // equals Search. It does not serve Load|Count, because the AND leaves only
                        // Load.
                        if ((view.MethodUsages & methodUsage) == methodUsage)
                            lastView = view.PersistenceView;

                        bool managedbyper = false;
                        ColumnPersistenceOptionsCollection pc = null;

                        // The persistence columns are read from whichever of the four body types
                        // carries them; any other body type leaves pc null.
                        if (mnb is MethodMultistoreableBody)
                            pc = ((MethodMultistoreableBody)mnb).PersistenceColumns;
                        else if (mnb is MethodSearchableBody)
                            pc = ((MethodSearchableBody)mnb).PersistenceColumns;
                        else if (mnb is MethodCountableBody)
                            pc = ((MethodCountableBody)mnb).PersistenceColumns;
                        else if (mnb is MethodDeletableBody)
                            pc = ((MethodDeletableBody)mnb).PersistenceColumns;

                        // When the body lists persistence columns, a table built from them
                        // replaces any view, and the attempt counts as managed by those columns.
                        // This happens only inside the view loop, so it applies only when the
                        // entity has at least one view with a PersistenceView.
                        if (pc != null && pc.Count > 0)
                        {
                            lastView = GalreTo.Model.Persistence.Table.CreateTable(pc, entityTable.Entity, mnb.Method);
                            managedbyper = true;
                        }

                        if (lastView != null)
                        {
                            try
                            {
                                // The builder gets clones of the parameter lists, so a failed
                                // attempt leaves the originals unchanged.
                                ProcedureStatementBuilder.CreateSqlDatabaseProcedureStatements(procedure.Body, procedure, localProcedureType, localNullableParameters.Clone(), localNonNullParameters.Clone(), localFixedParameters.Clone(), mnb, lastView, lastView, managedbyper);
                            }
                            catch (EntityColumnMappingException)
                            {
                                // For a plain view, a mapping or snippet failure clears the
                                // partial statements and moves on to the next view. For the table
                                // built from persistence columns, the exception is rethrown.
                                if (managedbyper)
                                    throw;
                                procedure.Body.Statements.Clear();
                                lastView = null;
                            }
                            catch (EntityMappingException)
                            {
                                if (managedbyper)
                                    throw;
                                procedure.Body.Statements.Clear();
                                lastView = null;
                            }
                            catch (CodeFluentSnippetException)
                            {
                                if (managedbyper)
                                    throw;
                                procedure.Body.Statements.Clear();
                                lastView = null;
                            }
                        }

                        // The first view that generates without an error ends the search.
                        if (lastView != null)
                            break;
                    }
                }
            }

            // With no usable view, the statements are generated against the table. Table becomes
            // the entity table even when no statements were made because targetTable was null.
            if (lastView == null)
            {
                if (targetTable != null)
                    ProcedureStatementBuilder.CreateSqlDatabaseProcedureStatements(procedure.Body, procedure, localProcedureType, localNullableParameters, localNonNullParameters, localFixedParameters, mnb, targetTable, entityTable, false);

                procedure.Table = entityTable;
            }
            else
            {
                procedure.Table = lastView;
            }

            // The 'as' cast gives null for every body that is not searchable, and
            // LinkToEntityMapping then returns at once.
            procedure.LinkToEntityMapping((object)mnb as MethodSearchableBody);

            // As in the other factories, table registration runs before
            // InitializeDatabaseProcedure, so the package in this key is still null.
            if (procedure.Table != null && procedure.Table.Procedures.Get(procedure.Package, procedure.Name, mnb.Body.Language, false) == null)
                procedure.Table.Procedures.Add(procedure);
        }

        /// <summary>
        /// Adds a WHERE filter to each join statement of a search body that uses entity mapping. It
        /// runs only when the body has exactly one persistence and that persistence uses entity
        /// mapping. Each nullable parameter with a column adds one comparison against the matching
        /// column of the statement's tables. The comparisons are joined with AND in parameter
        /// order, so p1, p2 and p3 give ((p1 AND p2) AND p3).
        /// </summary>
        void LinkToEntityMapping(MethodSearchableBody methodBody)
        {
            if (methodBody == null)
                return;

            if (methodBody.Persistences == null || methodBody.Persistences.Count != 1)
                return;

            if (methodBody.Persistences[0].UsesEntityMapping == false)
                return;

            this.Body.Visit<ProcedureStatement>(delegate(ProcedureStatement innerStatement)
            {
                ProcedureWithJoinsStatement joinsStatement = innerStatement as ProcedureWithJoinsStatement;
                if (joinsStatement != null)
                {
                    // The join's tables and table references are read once per statement and
                    // reused for every parameter.
                    DistinctDictionary<Table> tableDictionary = joinsStatement.GetTables();
                    DistinctDictionary<TableRef> tableRefDictionary = joinsStatement.GetTableRefs();
                    ProcedureExpressionStatement whereExpression = null;
                    TableRefColumn tableRefColumn = null;

                    // Reading NullableParameters here may build its cache. Paging and sorting
                    // parameters are never in it, so they never become filters.
                    foreach (Parameter parameter in NullableParameters)
                    {
                        if (parameter.Column != null)
                        {
                            // Reset for each parameter, so a match found for one parameter cannot
                            // carry over to the next.
                            tableRefColumn = null;

                            foreach (Table parameterTable in tableDictionary)
                            {
                                View viewTable = parameterTable as View;
                                if (viewTable != null)
                                {
                                    Column matchingColumn = viewTable.GetMatchingColumn(parameter.Column);
                                    // Only a view that has a matching column ends this search.
                                    if (matchingColumn != null)
                                    {
                                        tableRefColumn = new TableRefColumn(matchingColumn);
                                        break;
                                    }
                                }

                                // A view without a matching column still reaches this equivalence
                                // test, so the same view can also match as a table.
                                if (parameterTable.IsEquivalent(parameter.Column.Table))
                                {
                                    tableRefColumn = new TableRefColumn(parameter.Column);
                                    break;
                                }
                            }

                            // The table references are searched only when no table in the join
                            // matched, and a column found there carries its reference. A parameter
                            // with no match in either place is left out of the filter.
                            if (tableRefColumn == null)
                            {
                                foreach (TableRef tableRef in tableRefDictionary)
                                {

                                    if (tableRef.Table.IsEquivalent(parameter.Column.Table))
                                    {
                                        tableRefColumn = new TableRefColumn(parameter.Column, tableRef);
                                        break;
                                    }
                                }

                                if (tableRefColumn == null)
                                    continue;
                            }


                            ProcedureExpressionStatement expression;

                            // For the four string DbTypes, when the method has IsAutoStartsWith,
                            // the column is compared with LIKE against the parameter followed by
                            // "%", so a value "Jo" matches "John" and "Joe". Every other parameter
                            // is compared with equality.
                            if (methodBody.Method.IsAutoStartsWith == true && (parameter.DbType == DbType.String || parameter.DbType == DbType.StringFixedLength || parameter.DbType == DbType.AnsiString || parameter.DbType == DbType.AnsiStringFixedLength))
                            {
                                ProcedureExpressionStatement startsWithParameter = new ProcedureExpressionStatement(joinsStatement, parameter);
                                startsWithParameter.IsSearchExpression = true;
                                ProcedureExpressionStatement percentStatement = new ProcedureExpressionStatement(joinsStatement, "%");
                                percentStatement.IsSearchExpression = true;
                                ProcedureExpressionStatement concatenateStatement = new ProcedureExpressionStatement(joinsStatement, ProcedureOperationType.Concatenate, startsWithParameter, percentStatement);
                                concatenateStatement.IsSearchExpression = true;

                                ProcedureExpressionStatement columnExpression = new ProcedureExpressionStatement(joinsStatement, tableRefColumn);
                                columnExpression.IsSearchExpression = true;

                                expression = new ProcedureExpressionStatement(joinsStatement, ProcedureOperationType.Like, columnExpression, concatenateStatement);
                            }
                            else
                            {
                                ProcedureExpressionStatement parameterExpression = new ProcedureExpressionStatement(joinsStatement, parameter);
                                parameterExpression.IsSearchExpression = true;

                                ProcedureExpressionStatement columnExpression = new ProcedureExpressionStatement(joinsStatement, tableRefColumn);
                                columnExpression.IsSearchExpression = true;

                                expression = new ProcedureExpressionStatement(joinsStatement, ProcedureOperationType.Equals, columnExpression, parameterExpression);
                            }
                            
                            // The first comparison becomes the filter, and each later one is ANDed
                            // after it.
                            if (whereExpression == null)
                                whereExpression = expression;
                            else
                                whereExpression = new ProcedureExpressionStatement(joinsStatement, ProcedureOperationType.And, whereExpression, expression);

                            // The combined filter is also flagged as a search expression, so
                            // GetSearchExpressions can find it.
                            whereExpression.IsSearchExpression = true;
                        }
                    }

                    // An existing WHERE stays first, with the new filter ANDed after it. When no
                    // parameter produced a comparison, an existing WHERE is left as it was.
                    if (joinsStatement.Where == null)
                        joinsStatement.Where = whereExpression;
                    else if (whereExpression != null)
                        joinsStatement.Where = new ProcedureExpressionStatement(joinsStatement, ProcedureOperationType.And, joinsStatement.Where, whereExpression);
                }
            });
        }

        /// <summary>
        /// Expands an entity-typed method parameter into one procedure parameter per key property,
        /// recursing into key properties that are themselves non-lightweight entities. The
        /// relations list is a stack of the relations followed to reach the current entity, and it
        /// is restored before returning. Each name is the prefix plus the property name: prefix
        /// "customer" with key "Id" gives "customerId", and a nested key "Address" keyed by "Code"
        /// gives "customerAddressCode".
        /// </summary>
        private static void BuildProcedureRelationParameters(Procedure procedure, MethodParameter methodParameter, RelationCollection relations, Entity entity, string prefix, Table table)
        {
            string defaultValue;
            string name;
            Column column;
            Parameter parameter;

            foreach (Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null && !property.ProjectEntity.IsLightWeight)
                {
                    // The relation is pushed before recursing and removed afterwards, so sibling
                    // keys see the same stack.
                    relations.Add(property.ProjectRelation);
                    BuildProcedureRelationParameters(procedure, methodParameter, relations, property.ProjectEntity, prefix + property.Name, table);
                    relations.Remove(property.ProjectRelation);
                }
                else
                {
                    defaultValue = property.PersistenceDefaultLoadValue;

                    // Without a prefix the entity's name is used instead, so entity "Customer"
                    // with key "Id" gives "CustomerId".
                    if (prefix != null)
                        name = prefix + property.Name;
                    else
                        name = entity.Name + property.Name;

                    // A key of a non-persistent entity is reported and produces no parameter,
                    // which CreateBodyForLoadMethod's count check may then catch.
                    if (!property.Entity.IsPersistent)
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, Localization.GetString("ProcedureRelationParameterEntityNotPersistentExceptionMessage", property.Entity.Name, methodParameter.Method.Name, methodParameter.Entity.Name)));
                    }
                    else
                    {
                        column = property.Entity.Table.Columns.GetColumn(property);
                        // Nullability combines the method parameter and the key property through
                        // IsNullable(property.IsNullable). The default is the property's load
                        // value, and the entity is passed on to the parameter.
                        parameter = new Parameter(procedure, column, procedure.GetParameterName(name, null), property.DbType, property.MaxLength, methodParameter.IsNullable(property.IsNullable), defaultValue, entity, ParameterDirection.Input, false);
                        parameter.MethodParameter = methodParameter;
                        procedure.Parameters.Add(parameter);

                        // For nullable search parameters, the column is rebound to the column of
                        // the searched table whose KeyProperty matches the property. When several
                        // columns match, the last one in column order wins.
                        if (procedure.ProcedureType == ProcedureType.Search && parameter.IsNullable)
                        {
                            foreach (Column tableColumn in table.Columns)
                            {
                                if (property.IsEquivalent(tableColumn.KeyProperty))
                                    parameter.Column = tableColumn;
                            }
                        }

                        // Ambient handling is the same as in SetProcedureParameters: a
                        // culture-formatted typed default and a place in AmbientParameters.
                        if ((methodParameter.Options & MethodParameterOptions.Ambient) == MethodParameterOptions.Ambient)
                        {
                            parameter.DefaultValue = string.Format(procedure.Database.Project.Culture, "{0}", methodParameter.TypedDefaultValue);
                            procedure.AmbientParameters.Add(parameter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This also sets the entity's save procedure when no constraint is given.
        /// </summary>
        private static Procedure CreateSaveByConstraintProcedure(Database database, Table table, Constraint constraint)
        {
            // With no constraint, this builds the entity's main save procedure and records it on
            // the entity before anything else. With a constraint, it builds a save keyed on that
            // constraint's columns. Parameters are added in this order: key parameters, columns of
            // project-derived base tables, the table's own columns, then ambient save parameters.
            Procedure procedure = new Procedure();
            if (constraint == null)
                table.Entity.SaveProcedure = procedure;
            procedure.Database = database;
            procedure.Table = table;
            procedure.SaveByConstraint = constraint;
            if (constraint != null)
                procedure.ProcedureType = ProcedureType.SaveByUniqueConstraint;
            else
                procedure.ProcedureType = ProcedureType.SaveEntity;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Entity", table.Entity);
            // The constraint entry is added even when it is null; Hashtable accepts null values,
            // and GetDefaultName reads it only for SaveByUniqueConstraint.
            hashtable.Add("Constraint", constraint);
            procedure.Name = procedure.GetName(hashtable);

            table.Procedures.Add(procedure);

            // Records the constraint columns so that the column loop below does not add them a
            // second time; it stays empty for the entity save.
            DistinctDictionary<Column> keys = new DistinctDictionary<Column>();

            Parameter parameter;

            if (constraint != null)
            {
                string defaultValue;

                // Constraint columns become the key parameters. Their default is the property's
                // save value, with no fallback to the column's DefaultValue.
                foreach (Column n in constraint.Columns)
                {
                    defaultValue = null;

                    if (n.Property != null)
                        defaultValue = n.Property.PersistenceDefaultSaveValue;

                    parameter = new Parameter(procedure, n, procedure.GetParameterName(n.Name, null), defaultValue);
                    SetProcedureSaveParameterProperties(parameter);
                    procedure.Parameters.Add(parameter);
                    procedure.EntityPrimaryKeyParameters.Add(parameter);
                    keys.Add(n);
                }
            }
            else
            {
                string defaultValue;

                // The entity save takes its keys from the primary-key columns of the root table,
                // which is not the same table when the entity is derived.
                foreach (Column n in table.RootTable.Columns)
                {
                    if (n.IsPrimaryKey)
                    {
                        defaultValue = null;

                        if (n.Property != null)
                            defaultValue = n.Property.PersistenceDefaultSaveValue;

                        parameter = new Parameter(procedure, n, procedure.GetParameterName(n.Name, null), defaultValue);
                        SetProcedureSaveParameterProperties(parameter);
                        procedure.Parameters.Add(parameter);
                        procedure.EntityPrimaryKeyParameters.Add(parameter);
                    }
                }
            }

            // Base-table parameters are added before the table's own columns, so when a later
            // column name clashes, that later name is the one GetParameterName has to make unique.
            procedure.SetAscendantParameters(table);

            foreach (Column n in table.Columns)
            {
                // Primary-key columns are skipped only for the entity save, where the root table
                // already supplied them. In a constraint save they become parameters unless they
                // are constraint columns.
                if (n.IsPrimaryKey && constraint == null)
                    continue;

                if (keys.Contains(n))
                    continue;

                // Creation-tracking and last-write-time columns never become save parameters;
                // CreateUpdateStatement sets the last-write time itself.
                if (n.IsTrackCreationUser || n.IsTrackCreationTime || n.IsTrackLastWriteTime)
                    continue;

                string defaultValue = null;

                if (n.Property != null)
                {
                    // Blob columns are written by their own procedures, and columns whose property
                    // has MustSave false are left out of the save.
                    if (n.Property.IsBinaryLargeObject)
                        continue;

                    if (!n.Property.MustSave)
                        continue;

                    defaultValue = n.Property.PersistenceDefaultSaveValue;
                }

                parameter = new Parameter(procedure, n, procedure.GetParameterName(n.Name, null), defaultValue);
                SetProcedureSaveParameterProperties(parameter);
                procedure.Parameters.Add(parameter);
            }

            // Ambient save parameters have no column. Each one gets the save nullability rules and
            // goes into both Parameters and AmbientParameters, and its default is replaced by the
            // culture-formatted typed default after creation.
            foreach (MethodParameter m in Method.GetAmbientParameters(table.Entity, (XmlElement)null, MethodParameterOptions.UsedForSave))
            {
                parameter = new Parameter(procedure, null, procedure.GetParameterName(m.Name, null), m.DbType, m.MaxLength, m.IsNullable(true), m.DefaultValue, m.ProjectEntity, m.Direction, m.IsReadOnly);
                SetProcedureSaveParameterProperties(parameter);
                procedure.Parameters.Add(parameter);
                procedure.AmbientParameters.Add(parameter);
                parameter.MethodParameter = m;
                parameter.DefaultValue = string.Format(procedure.Database.Project.Culture, "{0}", m.TypedDefaultValue);
            }

            // The body is built from the finished parameter list, and AddBodyForSaveProcedure adds
            // nothing when there is no key parameter.
            procedure.AddBodyForSaveProcedure();
            procedure.InitializeDatabaseProcedure(hashtable);

            return procedure;
        }

        /// <summary>
        /// Adjusts nullability by the parameter's role, and the first matching role wins.
        /// Row-version, last-write-user and identity-column parameters become nullable, and
        /// type-name parameters non-nullable; the rest keep what the constructor gave them.
        /// </summary>
        private static void SetProcedureSaveParameterProperties(Parameter sqlParameter)
        {
            if (sqlParameter.IsRowVersion)
            {
                sqlParameter.IsNullable = true;
            }
            else if (sqlParameter.IsTrackLastWriteUser)
            {
                sqlParameter.IsNullable = true;
            }
            else if (sqlParameter.IsTypeName)
            {
                sqlParameter.IsNullable = false;
            }
            else if (sqlParameter.Column != null && sqlParameter.Column.IsIdentity)
            {
                sqlParameter.IsNullable = true;
            }
        }

        /// <summary>
        /// Names the relation save procedure. The schema part is the related entity's persistence
        /// name, and the short name is "Save" followed by the entity's and the property's
        /// persistence names. With Order, Customer and Orders and a separator of '_', the result
        /// would be "Order_SaveCustomerOrders".
        /// </summary>
        private static string GetRelationSharedName(Relation relation, out string schema, out string overrideName)
        {
            if (relation == null) throw new ArgumentNullException("relation");

            schema = relation.RelatedEntity.PersistenceName;
            overrideName = "Save" + relation.Entity.PersistenceName + relation.Property.PersistenceName;
            return schema + relation.Entity.Project.PersistenceProcedureIdentifierSeparatorChar + overrideName;
        }

        /// <summary>
        /// Built the same way as GetRelationSharedName, with "Delete" in place of "Save".
        /// </summary>
        private static string GetRelationSharedNameforDelete(Relation relation, out string schema, out string overrideName)
        {
            if (relation == null) throw new ArgumentNullException("relation");

            schema = relation.RelatedEntity.PersistenceName;
            overrideName = "Delete" + relation.Entity.PersistenceName + relation.Property.PersistenceName;

            return schema + relation.Entity.Project.PersistenceProcedureIdentifierSeparatorChar + overrideName;
        }

        /// <summary>
        /// Removes a leading schema plus separator, compared case-insensitively under the current
        /// culture. With schema "Customer" and '_', "customer_Load" becomes "Load", while
        /// "Cust_Load" comes back unchanged.
        /// </summary>
        private static string GetProcedureShortName(string finalName, string schema, char separator)
        {
            string schemaSeparator = schema + separator;
            if (finalName.StartsWith(schemaSeparator, StringComparison.CurrentCultureIgnoreCase))
            {
                return finalName.Substring(schemaSeparator.Length);
            }
            return finalName;
        }

        /// <summary>
        /// When the method has a PersistenceName, it is used as a format with {0} the entity
        /// persistence name, {1} the method name, {2} all parameter names run together, {3} the
        /// method and {4} this procedure. The project's raw format instead receives {0} entity
        /// name, {1} method name, {2} method and {3} procedure, so the indexes differ.
        /// "{0}_{1}By{2}" with parameters id and name gives "Customer_LoadByidname".
        /// </summary>
        private string GetRawMemberName(Method method, out string schema, out string overrideName)
        {
            schema = method.Entity.PersistenceName;

            string finalName;
            if (method.PersistenceName != null)
            {
                StringBuilder argValues = new StringBuilder();
                foreach (MethodParameter parameter in method.Parameters)
                {
                    argValues.Append(parameter.Name);
                }

                finalName = string.Format(CultureInfo.CurrentCulture, method.PersistenceName, new object[] { method.Entity.PersistenceName, method.Name, argValues, method, this });
            }
            else
            {
                finalName = string.Format(CultureInfo.CurrentCulture, method.Entity.Project.PersistenceRawProcedureFormat, new object[] { method.Entity.PersistenceName, method.Name, method, this });
            }

            overrideName = GetProcedureShortName(finalName, schema, method.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Built the same way as GetRawMemberName. Without a PersistenceName it uses the project's
        /// load format, so search and load procedures share their default naming.
        /// </summary>
        private string GetSearchMemberName(Method method, out string schema, out string overrideName)
        {
            schema = method.Entity.PersistenceName;

            string finalName;
            if (method.PersistenceName != null)
            {
                StringBuilder argValues = new StringBuilder();
                foreach (MethodParameter parameter in method.Parameters)
                {
                    argValues.Append(parameter.Name);
                }

                finalName = string.Format(CultureInfo.CurrentCulture, method.PersistenceName, new object[] { method.Entity.PersistenceName, method.Name, argValues, method, this });
            }
            else
            {
                finalName = string.Format(CultureInfo.CurrentCulture, method.Entity.Project.PersistenceLoadProcedureFormat, new object[] { method.Entity.PersistenceName, method.Name, method, this });
            }

            overrideName = GetProcedureShortName(finalName, schema, method.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Built the same way as GetRawMemberName, with the project's count format as the default.
        /// </summary>
        private string GetCountMemberName(Method method, out string schema, out string overrideName)
        {
            schema = method.Entity.PersistenceName;

            string finalName;
            if (method.PersistenceName != null)
            {
                StringBuilder argValues = new StringBuilder();
                foreach (MethodParameter parameter in method.Parameters)
                {
                    argValues.Append(parameter.Name);
                }

                finalName = string.Format(CultureInfo.CurrentCulture, method.PersistenceName, new object[] { method.Entity.PersistenceName, method.Name, argValues, method, this });
            }
            else
            {
                finalName = string.Format(CultureInfo.CurrentCulture, method.Entity.Project.PersistenceCountProcedureFormat, new object[] { method.Entity.PersistenceName, method.Name, method, this });
            }

            overrideName = GetProcedureShortName(finalName, schema, method.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// The project's delete format receives {0} the entity persistence name, {1} the literal
        /// "Delete", {2} the entity and {3} this procedure.
        /// </summary>
        private string GetDeleteEntityMemberName(Entity entity, out string schema, out string overrideName)
        {
            schema = entity.PersistenceName;
            string finalName = string.Format(CultureInfo.CurrentCulture, entity.Project.PersistenceDeleteProcedureFormat, new object[] { entity.PersistenceName, "Delete", entity, this });
            overrideName = GetProcedureShortName(finalName, schema, entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// For constraint saves, {1} is the run-together constraint column names that
        /// GetDefaultName builds, followed by the entity and this procedure.
        /// </summary>
        private string GetSaveEntityName(Entity entity, string constraintName, out string schema, out string overrideName)
        {
            schema = entity.PersistenceName;
            string finalName = string.Format(CultureInfo.CurrentCulture, entity.Project.PersistenceSaveByProcedureFormat, new object[] { entity.PersistenceName, constraintName, entity, this });
            overrideName = GetProcedureShortName(finalName, schema, entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// The plain save format has no name slot: {0} is the entity persistence name, {1} the
        /// entity and {2} this procedure.
        /// </summary>
        private string GetSaveEntityName(Entity entity, out string schema, out string overrideName)
        {
            schema = entity.PersistenceName;
            string finalName = string.Format(CultureInfo.CurrentCulture, entity.Project.PersistenceSaveProcedureFormat, new object[] { entity.PersistenceName, entity, this });
            overrideName = GetProcedureShortName(finalName, schema, entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Built the same way as GetRawMemberName, with the project's load format as the default.
        /// </summary>
        private string GetLoadMemberName(Method method, out string schema, out string overrideName)
        {
            schema = method.Entity.PersistenceName;

            string finalName;
            if (method.PersistenceName != null)
            {
                StringBuilder argValues = new StringBuilder();
                foreach (MethodParameter parameter in method.Parameters)
                {
                    argValues.Append(parameter.Name);
                }

                finalName = string.Format(CultureInfo.CurrentCulture, method.PersistenceName, new object[] { method.Entity.PersistenceName, method.Name, argValues, method, this });
            }
            else
            {
                finalName = string.Format(CultureInfo.CurrentCulture, method.Entity.Project.PersistenceLoadProcedureFormat, new object[] { method.Entity.PersistenceName, method.Name, method, this });
            }

            overrideName = GetProcedureShortName(finalName, schema, method.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Blob load names put the entity's persistence name in {0} and the column name in {1}. The
        /// schema comes from column.Table.Entity, so the column's table must belong to an entity.
        /// </summary>
        private string GetLoadMemberName(Column column, out string schema, out string overrideName)
        {
            schema = column.Table.Entity.PersistenceName;

            string finalName = string.Format(CultureInfo.CurrentCulture, column.Table.Entity.Project.PersistenceLoadBlobProcedureFormat, new object[] { column.Table.Entity.PersistenceName, column.Name, column, this});
            overrideName = GetProcedureShortName(finalName, schema, column.Table.Entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Built like the blob load name, but with the project's save-blob format.
        /// </summary>
        private string GetSaveMemberName(Column column, out string schema, out string overrideName)
        {
            schema = column.Table.Entity.PersistenceName;

            string finalName = string.Format(CultureInfo.CurrentCulture, column.Table.Entity.Project.PersistenceSaveBlobProcedureFormat, new object[] { column.Table.Entity.PersistenceName, column.Name, column, this });
            overrideName = GetProcedureShortName(finalName, schema, column.Table.Entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Also uses the save-blob format, with the localized chunk identifier put in front of the
        /// column name. The chunk procedure's name therefore differs from the plain save name only
        /// in that part.
        /// </summary>
        private string GetSaveMemberChunkName(Column column, out string schema, out string overrideName)
        {
            schema = column.Table.Entity.PersistenceName;

            string finalName = string.Format(CultureInfo.CurrentCulture, column.Table.Entity.Project.PersistenceSaveBlobProcedureFormat, new object[] { column.Table.Entity.PersistenceName, Localization.GetIdentifier("BinaryLargeObjectChunkParameterName") + column.Name, column, this });
            overrideName = GetProcedureShortName(finalName, schema, column.Table.Entity.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Builds the save procedure of a relation table and records it on the relation. Its
        /// parameters are the relation key columns, then the related key columns, all non-nullable
        /// inputs with the column's type and size. Each name is made unique with the property's
        /// PersistenceProcedureOrParameterName as prefix, so both sides can use the same column
        /// name without clashing.
        /// </summary>
        private static Procedure CreateSaveRelationProcedure(Database database, Table table)
        {
            Procedure procedure = new Procedure();
            table.Relation.SaveProcedure = procedure;
            procedure.Database = database;
            procedure.Table = table;
            procedure.ProcedureType = ProcedureType.SaveRelation;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Relation", table.Relation);
            procedure.Name = procedure.GetName(hashtable);

            table.Procedures.Add(procedure);

            Parameter parameter;
            foreach (Column n in table.RelationKeyColumns)
            {
                parameter = new Parameter(procedure, n, procedure.GetParameterName(n.Name, table.Relation.Property.PersistenceProcedureOrParameterName), n.DbType, n.Size, false, null, null, ParameterDirection.Input, false);
                procedure.RelationKeyParameters.Add(parameter);
                procedure.Parameters.Add(parameter);
            }

            foreach (Column n in table.RelationRelatedKeyColumns)
            {
                parameter = new Parameter(procedure, n, procedure.GetParameterName(n.Name, table.Relation.RelatedProperty.PersistenceProcedureOrParameterName), n.DbType, n.Size, false, null, null, ParameterDirection.Input, false);
                procedure.RelationRelatedKeyParameters.Add(parameter);
                procedure.Parameters.Add(parameter);
            }

            procedure.AddBodyForSaveRelationProcedure();
            procedure.InitializeDatabaseProcedure(hashtable);

            return procedure;
        }

        /// <summary>
        /// Places the procedure in its package. The schema is the table's schema, or the method's
        /// entity schema when there is no table. GetDefaultName runs again here: its first output,
        /// the prefix of the default name, becomes the package name, and its short name becomes
        /// IntraPackageName. This holds even when the project's naming convention chose Name.
        /// </summary>
        private void InitializeDatabaseProcedure(IDictionary parameters)
        {
            string schema;
            if (this.Table != null)
                schema = this.Table.Schema;
            else
                schema = this.Method.Entity.Schema;

            string packageName, overrideName;
            GetDefaultName(parameters, out packageName, out overrideName);

            // The package is found by name and schema, and it is created and registered on the
            // database the first time that pair appears. Procedures with the same prefix and
            // schema therefore share one package.
            string packageKey = ProcedurePackage.GetKey(packageName, schema);

            ProcedurePackage package = this.Database.Packages[packageKey];
            if (package == null)
            {
                package = new ProcedurePackage(this.Database, packageName, schema);
                this.Database.Packages.Add(package);
            }

            package.AddProcedure(this);
            this.Package = package;
            this.IntraPackageName = overrideName;
        }

        /// <summary>
        /// Gets the table the procedure targets.
        /// </summary>
        /// <returns>The target table.</returns>
        public Table GetTargetTable()
        {
            // Explicit method bodies leave Table null, so their target is the method's entity
            // table.
            if (this.Table != null)
                return this.Table;

            return this.Method.Entity.Table;
        }

        private string GetName(IDictionary parameters)
        {
            // The project's naming convention decides first. Only when it returns null is the
            // built-in default name used, and that path discards the schema and short-name
            // outputs.
            string name = this.Database.Project.NamingConvention.GetName(this, parameters);
            if (name != null)
                return name;

            string schema;
            string overrideName;
            return GetDefaultName(parameters, out schema, out overrideName);
        }

        internal string GetDefaultName(IDictionary parameters, out string schema, out string overrideName)
        {
            // The procedure type is read from the "ProcedureType" entry, with LoadMethod as
            // ConvertUtilities.ToEnum's fallback. Each type then reads its own entry: "Method",
            // "Entity", "Relation", "Constraint" or "Column". When that entry is missing or of
            // another type, or the type has no case, an internal exception is thrown, so each
            // naming hashtable must carry the entries its type reads.
            ProcedureType procedureType = (ProcedureType)ConvertUtilities.ToEnum(parameters["ProcedureType"], ProcedureType.LoadMethod);

            Column column;
            Method method;
            Entity entity;
            Relation relation;
            Constraint constraint;
            switch (procedureType)
            {
                case ProcedureType.LoadMethod:
                    method = parameters["Method"] as Method;
                    if (method != null)
                        return GetLoadMemberName(method, out schema, out overrideName);
                    break;
                case ProcedureType.Search:
                    method = parameters["Method"] as Method;
                    if (method != null)
                        return GetSearchMemberName(method, out schema, out overrideName);
                    break;
                case ProcedureType.DeleteEntity:
                    entity = parameters["Entity"] as Entity;
                    if (entity != null)
                        return GetDeleteEntityMemberName(entity, out schema, out overrideName);
                    break;
                case ProcedureType.DeleteRelation:
                    relation = parameters["Relation"] as Relation;
                    if (relation != null)
                        return GetRelationSharedNameforDelete(relation, out schema, out overrideName);
                    break;
                case ProcedureType.SaveEntity:
                    entity = parameters["Entity"] as Entity;
                    if (entity != null)
                        return GetSaveEntityName(entity, out schema, out overrideName);
                    break;
                case ProcedureType.SaveByUniqueConstraint:
                    entity = parameters["Entity"] as Entity;
                    if (entity != null)
                    {
                        constraint = parameters["Constraint"] as Constraint;
                        if (constraint != null)
                        {
                            // Constraint names join each column's property name, or the column
                            // name when there is no property, without a separator; properties
                            // Email and TenantId give "EmailTenantId".
                            StringBuilder sb = new StringBuilder();
                            foreach (Column n in constraint.Columns)
                            {
                                if (n.Property != null)
                                    sb.Append(n.Property.Name);
                                else
                                    sb.Append(n.Name);
                            }
                            return GetSaveEntityName(entity, sb.ToString(), out schema, out overrideName);
                        }
                    }
                    break;
                case ProcedureType.SaveRelation:
                    relation = parameters["Relation"] as Relation;
                    if (relation != null)
                        return GetRelationSharedName(relation, out schema, out overrideName);
                    break;
                case ProcedureType.LoadBinaryLargeObject:
                    column = parameters["Column"] as Column;
                    if (column != null)
                        return GetLoadMemberName(column, out schema, out overrideName);
                    break;
                case ProcedureType.SaveBinaryLargeObject:
                    column = parameters["Column"] as Column;
                    if (column != null)
                        return GetSaveMemberName(column, out schema, out overrideName);
                    break;
                case ProcedureType.SaveBinaryLargeObjectChunk:
                    column = parameters["Column"] as Column;
                    if (column != null)
                        return GetSaveMemberChunkName(column, out schema, out overrideName);
                    break;
                case ProcedureType.Delete:
                    method = parameters["Method"] as Method;
                    if (method != null)
                        return GetDeleteMemberName(method, out schema, out overrideName);
                    break;
                case ProcedureType.Count:
                    method = parameters["Method"] as Method;
                    if (method != null)
                        return GetCountMemberName(method, out schema, out overrideName);
                    break;
                case ProcedureType.Raw:
                    method = parameters["Method"] as Method;
                    if (method != null)
                        return GetRawMemberName(method, out schema, out overrideName);
                    break;
            }

            throw new CodeFluentInternalException();
        }

        /// <summary>
        /// Wraps the statements produced by RelationDeleteStatementBuilder between a begin
        /// statement and a commit statement.
        /// </summary>
        private void AddBodyForDeleteRelationProcedure()
        {
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));
            RelationDeleteStatementBuilder.AddDeleteStatements(this.Body, this, null);
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Builds the delete procedure of a relation table and records it on the relation. Relation
        /// key parameters are created nullable and related key parameters are not, so the first
        /// group lands in NullableParameters and the second in NonNullParameters. The body and
        /// package follow once all parameters exist.
        /// </summary>
        private static Procedure CreateDeleteRelationProcedure(Database database, Table table)
        {
            Procedure procedure = new Procedure();
            table.Relation.DeleteProcedure = procedure;
            procedure.Database = database;
            procedure.Table = table;
            procedure.ProcedureType = ProcedureType.DeleteRelation;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Relation", table.Relation);
            procedure.Name = procedure.GetName(hashtable);
            table.Procedures.Add(procedure);
            Parameter relation;
            foreach (Column n in table.RelationKeyColumns)
            {
                relation = new Parameter(procedure, n, procedure.GetParameterName(n.Name, table.Relation.Property.PersistenceProcedureOrParameterName), n.DbType, n.Size, true, null, null, ParameterDirection.Input, false);
                procedure.RelationKeyParameters.Add(relation);
                procedure.Parameters.Add(relation);
            }

            foreach (Column n in table.RelationRelatedKeyColumns)
            {
                relation = new Parameter(procedure, n, procedure.GetParameterName(n.Name, table.Relation.RelatedProperty.PersistenceProcedureOrParameterName), n.DbType, n.Size, false, null, null, ParameterDirection.Input, false);
                procedure.RelationRelatedKeyParameters.Add(relation);
                procedure.Parameters.Add(relation);
            }

            procedure.AddBodyForDeleteRelationProcedure();
            procedure.InitializeDatabaseProcedure(hashtable);

            return procedure;
        }

        /// <summary>
        /// Gets or sets the table.
        /// </summary>
        /// <value>The table.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Table")]
        [Category("Persistence")]
        public Table Table
        {
            get
            {
                return this._table;
            }
            set
            {
                this._table = value;
            }
        }


        /// <summary>
        /// Gets or sets the database procedure name.
        /// </summary>
        [DisplayName("Name")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Assigning Name can shorten the value: GetProcedureName truncates names longer
                // than the project's maximum, so the stored name may differ from the one assigned.
                this._name = GetProcedureName(value);
            }
        }

        /// <summary>
        /// Gets the procedure name prefixed with "[" and suffixed with "]".
        /// </summary>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Full Name")]
        public string FullName
        {
            get
            {
                // Builds the bracketed form of Name; a null Name gives "[]".
                return "[" + this.Name + "]";
            }
        }

        /// <summary>
        /// Returns the value unchanged when there is no database or project, when the value is
        /// null, or when it fits MaxProcedureNameLength. A longer name goes to
        /// ConvertUtilities.TruncateName together with the names of every other procedure in
        /// Database.Procedures, skipping this one, as the existing names.
        /// </summary>
        internal string GetProcedureName(string value)
        {
            if (this.Database == null || this.Database.Project == null || value == null || value.Length <= this.Database.Project.MaxProcedureNameLength)
                return value;

            List<string> existingNames = new List<string>();

            foreach (Procedure procedure in this.Database.Procedures)
            {
                if (procedure == this)
                    continue;

                existingNames.Add(procedure.Name);
            }

            return ConvertUtilities.TruncateName(value, this.Database.Project.MaxProcedureNameLength, existingNames);
        }

        /// <summary>
        /// Gets the order by direction parameters.
        /// </summary>
        /// <value>The order by direction parameters.</value>
        [DisplayName("Order By Direction Parameters")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public ParameterCollection OrderByDirectionParameters
        {
            get
            {
                // Created on first read. SetLimitParameters fills it with one direction parameter
                // per sorting slot.
                return _orderByDirectionParameters ?? (_orderByDirectionParameters = new ParameterCollection(null));
            }
        }

        /// <summary>
        /// Gets the order by parameters.
        /// </summary>
        /// <value>The order by parameters.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Order By Parameters")]
        public ParameterCollection OrderByParameters
        {
            get
            {
                // Created on first read. It holds the column-name parameters of store-side sorting
                // in slot order.
                return _orderByParameters ?? (_orderByParameters = new ParameterCollection(null));
            }
        }

        /// <summary>
        /// Gets or sets the page size parameter.
        /// </summary>
        /// <value>The page size parameter.</value>
        [DisplayName("Page Size Parameter")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public Parameter PageSizeParameter
        {
            get
            {
                return this._pageSizeParameter;
            }
            // Set only by SetLimitParameters, to the parameter it also flags IsPageSize.
            private set
            {
                this._pageSizeParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the page index parameter.
        /// </summary>
        /// <value>The page index parameter.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Page Index Parameter")]
        public Parameter PageIndexParameter
        {
            get
            {
                return this._pageIndexParameter;
            }
            // Set only by SetLimitParameters, to the parameter it also flags IsPageIndex.
            private set
            {
                this._pageIndexParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the track last write user parameter.
        /// </summary>
        /// <value>The track last write user parameter.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("TrackLastWriteUser Parameter")]
        public Parameter TrackLastWriteUserParameter
        {
            get
            {
                return this._trackLastWriteUserParameter;
            }
            // Nothing in this class assigns it; AddBodyForSaveProcedure only reads it to decide
            // whether to add the last-write-user check.
            internal set
            {
                this._trackLastWriteUserParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the row version parameter.
        /// </summary>
        /// <value>The row version parameter.</value>
        [DisplayName("RowVersion Parameter")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public Parameter RowVersionParameter
        {
            get
            {
                return this._rowVersionParameter;
            }
            // Nothing in this class assigns it. When it is set, save and delete bodies add
            // row-version checks, and AddBodyForSaveProcedure splits into update and insert
            // branches.
            internal set
            {
                this._rowVersionParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the type name parameter.
        /// </summary>
        /// <value>The type name parameter.</value>
        [DisplayName("TypeName Parameter")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public Parameter TypeNameParameter
        {
            get
            {
                return this._typeNameParameter;
            }
            // Nothing in this class assigns or reads it apart from this property.
            internal set
            {
                this._typeNameParameter = value;
            }
        }

        /// <summary>
        /// Gets the relation related key parameters.
        /// </summary>
        /// <value>The relation related key parameters.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Relation Related Key Parameters")]
        public ParameterCollection RelationRelatedKeyParameters
        {
            get
            {
                return this._relationRelatedKeyParameters;
            }
            private set
            {
                this._relationRelatedKeyParameters = value;
            }
        }

        /// <summary>
        /// Gets the relation key parameters.
        /// </summary>
        /// <value>The relation key parameters.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Relation Key Parameters")]
        public ParameterCollection RelationKeyParameters
        {
            get
            {
                return this._relationKeyParameters;
            }
            private set
            {
                this._relationKeyParameters = value;
            }
        }

        /// <summary>
        /// Gets the nullable parameters.
        /// </summary>
        /// <value>The nullable parameters.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Nullable Parameters")]
        public ParameterCollection NullableParameters
        {
            get
            {
                // Built on first read from Parameters, skipping page-size, page-index, sort-by and
                // sort-direction parameters, and then cached for good. Parameters id (non-null),
                // name (nullable) and a page index give [name].
                if (this._nullableParameters == null)
                {
                    this._nullableParameters = new ParameterCollection(null);

                    foreach (Parameter parameter in this.Parameters)
                    {
                        if (parameter.IsPageSize || parameter.IsSortBy || parameter.IsSortDirection || parameter.IsPageIndex)
                            continue;

                        if (parameter.IsNullable)
                            this._nullableParameters.Add(parameter);
                    }
                }
                return this._nullableParameters;
            }
        }

        /// <summary>
        /// Gets the non null parameters.
        /// </summary>
        /// <value>The non null parameters.</value>
        [ModelLevel(ModelLevel.Level1)]
        [Category("Persistence")]
        [DisplayName("Non Null Parameters")]
        public ParameterCollection NonNullParameters
        {
            get
            {
                // Unlike the nullable list, no role is filtered out here. The paging and sorting
                // parameters are created nullable, so they do not appear anyway. Parameters id
                // (non-null) and name (nullable) give [id].
                if (this._nonNullParameters == null)
                {
                    this._nonNullParameters = new ParameterCollection(null);

                    foreach (Parameter parameter in this.Parameters)
                    {
                        if (!parameter.IsNullable)
                            this._nonNullParameters.Add(parameter);
                    }
                }
                return this._nonNullParameters;
            }
        }

        /// <summary>
        /// Gets the fixed parameters.
        /// </summary>
        /// <value>The fixed parameters.</value>
        [Category("Persistence")]
        [DisplayName("Fixed Parameters")]
        [ModelLevel(ModelLevel.Level1)]
        public ParameterCollection FixedParameters
        {
            get
            {
                // Nothing in this class adds to this collection, so the factories here pass it on
                // empty.
                return this._fixedParameters;
            }
            private set
            {
                this._fixedParameters = value;
            }
        }

        /// <summary>
        /// Gets the entity primary key parameters.
        /// </summary>
        /// <value>The entity primary key parameters.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Entity Primary Key Parameters")]
        [Category("Persistence")]
        public ParameterCollection EntityPrimaryKeyParameters
        {
            get
            {
                return this._entityPrimaryKeyParameters;
            }
            private set
            {
                this._entityPrimaryKeyParameters = value;
            }
        }

        /// <summary>
        /// Gets the ambient parameters.
        /// </summary>
        /// <value>The ambient parameters.</value>
        [ModelLevel(ModelLevel.Level1)]
        [Category("Persistence")]
        [DisplayName("Ambient Parameters")]
        public ParameterCollection AmbientParameters
        {
            get
            {
                return this._ambientParameters;
            }
            private set
            {
                this._ambientParameters = value;
            }
        }

        /// <summary>
        /// Gets the sql database procedure parameters.
        /// </summary>
        /// <value>The sql database procedure parameters.</value>
        [ModelLevel(ModelLevel.Level1)]
        [Category("Persistence")]
        [DisplayName("Parameters")]
        public ParameterCollection Parameters
        {
            get
            {
                return this._parameters;
            }
            private set
            {
                this._parameters = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cross store.
        /// </summary>
        /// <value><c>true</c> if this instance is cross store; otherwise, <c>false</c>.</value>
        [DisplayName("Is Cross Store")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Level1)]
        public bool IsCrossStore
        {
            get
            {
                // A method on a cross-store relation makes the procedure cross-store whatever its
                // body holds; otherwise the body decides.
                if (this.Method != null && this.Method.Relation != null && this.Method.Relation.IsCrossStore)
                    return true;

                if (this.Body == null)
                    return false;

                return this.Body.IsCrossStore;
            }
        }

        /// <summary>
        /// Gets or sets the save by constraint.
        /// </summary>
        /// <value>The save by constraint.</value>
        [ModelLevel(ModelLevel.Level2)]
        [DisplayName("Save By Constraint")]
        [Category("Persistence")]
        public Constraint SaveByConstraint
        {
            get
            {
                return this._saveByConstraint;
            }
            private set
            {
                this._saveByConstraint = value;
            }
        }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Body")]
        [Category("Persistence")]
        public ProcedureBlockStatement Body
        {
            get
            {
                return this._body;
            }
            private set
            {
                this._body = value;
            }
        }

        /// <summary>
        /// For each nullable parameter whose column's property has a non-empty
        /// PersistenceDefaultValue, appends an IF parameter IS NULL test. Inside it, a select
        /// assigns that default, written as a snippet in the given language, to the parameter.
        /// Parameters without a column or property are left alone.
        /// </summary>
        private void SetProcedureNullableParameters(ProcedureBlockStatement block, string language)
        {
            foreach (Parameter parameter in this.Parameters)
            {
                if (parameter.IsNullable)
                {
                    if (parameter.Column != null && parameter.Column.Property != null && !string.IsNullOrEmpty(parameter.Column.Property.PersistenceDefaultValue))
                    {
                        ProcedureSelectStatement set = new ProcedureSelectStatement(block);
                        set.Set.Add(new ProcedureSetStatement(block, new ProcedureExpressionStatement(block, parameter), ProcedureExpressionStatement.CreateSnippet(block, parameter.Column.Property.PersistenceDefaultValue, true, language)));
                        ProcedureIfStatement ifStatement = new ProcedureIfStatement(block, ProcedureConditionStatement.CreateIsNull(block, parameter), set);
                        block.Statements.Add(ifStatement);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the body of an entity or constraint save. Without key parameters it adds nothing.
        /// Otherwise, inside a transaction, it checks the last-write user and fills nullable
        /// defaults. It then branches on the row-version parameter or, without one, updates and
        /// falls back to inserts behind row-count-is-zero tests. Finally it keeps one-to-one
        /// related tables in step and commits.
        /// </summary>
        private void AddBodyForSaveProcedure()
        {
            if (this.EntityPrimaryKeyParameters.Count == 0)
                return;

            // The root table is looked up by the entity's root entity. When the database has none,
            // the error is reported and no statements are added at all.
            Table rootTable = this.Table.Database.Tables[this.Table.Entity.RootEntity];
            if (rootTable == null)
            {
                Project.Throw(this.Table.Database.Project, new CodeFluentException(this, Localization.GetString("UnexpectedClassMissingExceptionMessage", this.Table.Entity.RootEntity.DisplayName)));
                return;
            }

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));

            // The last-write-user check is added first, before any write statement.
            if (this.TrackLastWriteUserParameter != null)
                this.Body.Statements.Add(ProcedureIfStatement.CreateLastWriteUserCheck(this.Body, this.TrackLastWriteUserParameter));

            this.SetProcedureNullableParameters(this.Body, (MethodBody != null) ? this.MethodBody.Language : null);

            // With a row-version parameter, the body becomes IF row version IS NOT NULL then the
            // update path, ELSE the insert path; both blocks are owned by this procedure and
            // filled below.
            if (RowVersionParameter != null)
            {
                ProcedureBlockStatement updateRowVersionIsNotNull = new ProcedureBlockStatement(this);
                ProcedureBlockStatement updateRowVersionIsNull = new ProcedureBlockStatement(this);
                this.Body.Statements.Add(new ProcedureIfStatement(this.Body, ProcedureConditionStatement.CreateIsNotNull(this.Body, RowVersionParameter), updateRowVersionIsNotNull, updateRowVersionIsNull));

                // The root update is wrapped in a rollback block. It is followed by a
                // row-count-is-zero test that rolls back and raises a concurrency error.
                ProcedureStatement rootTableUpdateStatement = CreateUpdateStatement(updateRowVersionIsNotNull, rootTable);
                ProcedureBlockStatement rootTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNotNull, rootTableUpdateStatement);
                updateRowVersionIsNotNull.Statements.Add(rootTableUpdateBlock);

                updateRowVersionIsNotNull.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(updateRowVersionIsNotNull, ProcedureRaiseStatement.CreateRollbackAndRaise(updateRowVersionIsNotNull, ProcedureRaiseType.ConcurrencyError)));

                // On the update path, the row version, read-on-save columns and identity
                // parameters are then selected back from the root table.
                updateRowVersionIsNotNull.Statements.Add(ProcedureSelectStatement.CreateSelectRowVersionAndReadOnSaveColumnsAndIdentityParameters(updateRowVersionIsNotNull, rootTable, null, this));

                // Each project-derived ascendant's table gets an update, plus an insert behind a
                // row-count-is-zero test. The entity's own table gets the same pair when its
                // entity is project-derived.
                foreach (Entity baseEntity in this.Table.Entity.Ascendants)
                {
                    if (!baseEntity.IsProjectDerived)
                        continue;

                    Table ascendantTable = this.Database.Tables[baseEntity];

                    ProcedureStatement baseTableUpdateStatement = CreateUpdateStatement(updateRowVersionIsNotNull, ascendantTable);
                    ProcedureBlockStatement baseTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNotNull, baseTableUpdateStatement);
                    updateRowVersionIsNotNull.Statements.Add(baseTableUpdateBlock);

                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(updateRowVersionIsNotNull, ascendantTable);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNotNull, baseTableInsertStatement);
                        updateRowVersionIsNotNull.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(updateRowVersionIsNotNull, baseTableInsertBlock));
                    }
                }

                if (this.Table.Entity.IsProjectDerived == true)
                {
                    ProcedureStatement baseTableUpdateStatement = CreateUpdateStatement(updateRowVersionIsNotNull, this.Table);
                    ProcedureBlockStatement baseTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNotNull, baseTableUpdateStatement);
                    updateRowVersionIsNotNull.Statements.Add(baseTableUpdateBlock);

                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(updateRowVersionIsNotNull, this.Table);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNotNull, baseTableInsertStatement);
                        updateRowVersionIsNotNull.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(updateRowVersionIsNotNull, baseTableInsertBlock));
                    }
                }

                // On the insert path, the root row is inserted, identity values are selected into
                // parameters, and row version, identities and read-on-save columns are selected
                // back. The project-derived ascendant tables and the entity's own table then get
                // their inserts.
                ProcedureInsertStatement rootTableInsertStatement = CreateInsertStatement(updateRowVersionIsNull, rootTable);
                if (rootTableInsertStatement != null)
                {
                    ProcedureBlockStatement rootTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNull, rootTableInsertStatement);
                    updateRowVersionIsNull.Statements.Add(rootTableInsertBlock);
                }

                ProcedureSelectStatement identityInsertSelectStatement = ProcedureSelectStatement.CreateSelectIdentitiesFromParameters(updateRowVersionIsNull, this);
                if (identityInsertSelectStatement != null)
                    updateRowVersionIsNull.Statements.Add(identityInsertSelectStatement);

                updateRowVersionIsNull.Statements.Add(ProcedureSelectStatement.CreateSelectRowVersionAndIdentitiesAndReadOnSave(updateRowVersionIsNull, rootTable, null, this));

                foreach (Entity baseEntity in this.Table.Entity.Ascendants)
                {
                    if (!baseEntity.IsProjectDerived)
                        continue;

                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(updateRowVersionIsNull, this.Database.Tables[baseEntity]);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNull, baseTableInsertStatement);
                        updateRowVersionIsNull.Statements.Add(baseTableInsertBlock);
                    }
                }

                if (this.Table.Entity.IsProjectDerived == true)
                {
                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(updateRowVersionIsNull, this.Table);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(updateRowVersionIsNull, baseTableInsertStatement);
                        updateRowVersionIsNull.Statements.Add(baseTableInsertBlock);
                    }
                }
            }
            else
            {
                // Without a row-version parameter, the root table is updated first, and the insert
                // block built below runs only behind a row-count-is-zero test.
                ProcedureStatement rootTableUpdateStatement = CreateUpdateStatement(this.Body, rootTable);
                ProcedureBlockStatement rootTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(this.Body, rootTableUpdateStatement);
                this.Body.Statements.Add(rootTableUpdateBlock);

                // The insert block is a separate block owned by this procedure. It is attached to
                // the body only at the end, as the target of the row-count test.
                ProcedureBlockStatement rootTableInsertStatements = new ProcedureBlockStatement(this);
                ProcedureInsertStatement rootTableInsertStatement = CreateInsertStatement(rootTableInsertStatements, rootTable);
                if (rootTableInsertStatement != null)
                {
                    ProcedureBlockStatement rootTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, rootTableInsertStatement);
                    rootTableInsertStatements.Statements.Add(rootTableInsertBlock);
                    ProcedureSelectStatement identityInsertSelectStatement = ProcedureSelectStatement.CreateSelectIdentitiesFromParameters(rootTableInsertStatements, this);
                    if (identityInsertSelectStatement != null)
                        rootTableInsertStatements.Statements.Add(identityInsertSelectStatement);
                    identityInsertSelectStatement = ProcedureSelectStatement.CreateSelectRowVersionAndIdentitiesAndReadOnSave(rootTableInsertStatements, rootTable, null, this);
                    if (identityInsertSelectStatement != null)
                        rootTableInsertStatements.Statements.Add(identityInsertSelectStatement);
                }

                // Inside the insert block, the project-derived ascendant tables, and the entity's
                // own table when it is project-derived, get their inserts after the root insert.
                foreach (Entity baseEntity in this.Table.Entity.Ascendants)
                {
                    if (!baseEntity.IsProjectDerived)
                        continue;

                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(rootTableInsertStatements, this.Database.Tables[baseEntity]);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, baseTableInsertStatement);
                        rootTableInsertStatements.Statements.Add(baseTableInsertBlock);
                    }
                }

                if (this.Table.Entity.IsProjectDerived == true)
                {
                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(rootTableInsertStatements, this.Table);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, baseTableInsertStatement);
                        rootTableInsertStatements.Statements.Add(baseTableInsertBlock);
                    }
                }

                // For each project-derived ascendant an update is built. Its rollback block is
                // appended to the body itself, while the insert behind a row-count-is-zero test
                // goes into the insert block.
                foreach (Entity baseEntity in this.Table.Entity.Ascendants)
                {
                    if (!baseEntity.IsProjectDerived)
                        continue;

                    Table ascendantTable = this.Database.Tables[baseEntity];

                    ProcedureStatement baseTableUpdateStatement = CreateUpdateStatement(rootTableInsertStatements, ascendantTable);
                    ProcedureBlockStatement baseTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, baseTableUpdateStatement);
                    this.Body.Statements.Add(baseTableUpdateBlock);

                    ProcedureInsertStatement baseTableInsertStatement = CreateInsertStatement(rootTableInsertStatements, ascendantTable);
                    if (baseTableInsertStatement != null)
                    {
                        ProcedureBlockStatement baseTableInsertBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, baseTableInsertStatement);
                        rootTableInsertStatements.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(rootTableInsertStatements, baseTableInsertBlock));
                    }
                }

                // When the entity is project-derived, an update of its own table is also appended
                // to the body itself.
                if (this.Table.Entity.IsProjectDerived == true)
                {
                    ProcedureStatement baseTableUpdateStatement = CreateUpdateStatement(rootTableInsertStatements, this.Table);
                    ProcedureBlockStatement baseTableUpdateBlock = ProcedureBlockStatement.CreateRollbackBlock(rootTableInsertStatements, baseTableUpdateStatement);
                    this.Body.Statements.Add(baseTableUpdateBlock);
                }

                // The insert block is attached last, wrapped in a row-count-is-zero test.
                this.Body.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(this.Body, rootTableInsertStatements));
            }

            // For each one-to-one relation that must be synchronized, the parameters bound to
            // columns taking part in that relation are collected; a relation with no such
            // parameter is skipped.
            foreach (Relation relation in this.Table.Entity.Relations)
            {
                if (relation.RelationType == RelationType.OneToOne && relation.MustSynchronize)
                {
                    ParameterCollection columns = new ParameterCollection(null);

                    foreach (Parameter parameter in this.Parameters)
                    {
                        if (parameter.Column != null)
                        {
                            foreach (Relation rel in parameter.Column.Relations)
                            {
                                if (rel.IsEquivalent(relation))
                                    columns.Add(parameter);
                            }
                        }
                    }

                    if (columns.Count == 0)
                        continue;

                    ProcedureUpdateStatement updateStatement;

                    // The related table is updated where its entity key matches the collected
                    // parameters.
                    updateStatement = new ProcedureUpdateStatement(Body, relation.RelatedEntity.Table, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(Body, relation.RelatedEntity.Table, null, columns, false));

                    ProcedureBlockStatement block = ProcedureBlockStatement.CreateRollbackBlock(Body, updateStatement);

                    // Only the related table's constraints that belong to the symmetric relation
                    // drive the update. Without any, nothing is added for this relation.
                    ConstraintCollection constraints = relation.RelatedEntity.Table.Constraints.SearchConstraints(relation.SymmetricRelation);
                    if (constraints.Count > 0)
                    {
                        foreach (Constraint cons in constraints)
                        {
                            foreach (Column column in cons.Columns)
                            {
                                // Each constraint column must map to a parameter of this
                                // procedure; a missing one throws an internal exception.
                                Parameter parameter = this.Parameters.GetParameter(column, true);

                                if (parameter == null)
                                    throw new CodeFluentInternalException();

                                updateStatement.Set.Add(new ProcedureSetStatement(updateStatement, new TableRefColumn(column), parameter));
                            }
                        }
                        updateStatement.Validate();

                        // The update runs only when the first collected parameter is not null.
                        ProcedureIfStatement ifStatement = new ProcedureIfStatement(Body, ProcedureConditionStatement.CreateIsNotNull(Body, columns[0]), block);
                        this.Body.Statements.Add(ifStatement);
                    }
                }
            }

            // A single commit closes the transaction opened at the start of the body.
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Builds an insert into the given table with one assignment per column that has a matching
        /// parameter. Identity columns, columns whose property must not be saved, and row-version
        /// parameters are left out, and a column with a RootColumn is matched through that root
        /// column. A last-write-user parameter is also assigned to the table's creation-user
        /// column. The statement is returned even when it has no assignments.
        /// </summary>
        private ProcedureInsertStatement CreateInsertStatement(ProcedureStatement statement, Table table)
        {
            ProcedureInsertStatement insert = new ProcedureInsertStatement(statement, table);

            Parameter parameter;

            foreach (Column n in table.Columns)
            {
                if (n.IsIdentity)
                    continue;

                if (n.Property != null && !n.Property.MustSave)
                    continue;

                if (n.RootColumn != null)
                    parameter = this.Parameters.GetParameter(n.RootColumn);
                else
                    parameter = this.Parameters.GetParameter(n);

                if (parameter != null)
                {
                    if (parameter.IsRowVersion)
                        continue;
                }

                if (parameter != null)
                {
                    if (parameter.IsTrackLastWriteUser)
                    {
                        insert.Set.Add(new ProcedureSetStatement(insert, new TableRefColumn(table.TrackCreationUserColumn), parameter));
                    }

                    insert.Set.Add(new ProcedureSetStatement(insert, new TableRefColumn(n), parameter));
                }

            }
            return insert;
        }

        /// <summary>
        /// Builds an update of the given table with the given WHERE. It assigns every column that
        /// has a parameter, except key columns when not saving by constraint, columns whose
        /// property must not be saved, and row-version parameters. The last-write-time column, when
        /// present, is set to the current UTC or local time according to
        /// PersistenceTrackingColumnsAreUtc.
        /// </summary>
        private ProcedureStatement CreateUpdateStatement(ProcedureStatement statement, Table table, ProcedureExpressionStatement procedureExpressionStatement)
        {
            ProcedureUpdateStatement update = new ProcedureUpdateStatement(statement, table, procedureExpressionStatement);

            Parameter parameter;

            foreach (Column n in table.Columns)
            {
                if (n.IsPrimaryKey && this.SaveByConstraint == null)
                    continue;

                if (n.Property != null && !n.Property.MustSave)
                    continue;

                if (n.RootColumn != null)
                    parameter = this.Parameters.GetParameter(n.RootColumn);
                else
                    parameter = this.Parameters.GetParameter(n);

                if (parameter != null)
                {
                    if (parameter.IsRowVersion)
                        continue;
                }

                if (parameter != null)
                    update.Set.Add(new ProcedureSetStatement(update, new TableRefColumn(n), parameter));
            }

            if (table.TrackLastWriteTimeColumn != null)
            {
                if (this.Database.Project.PersistenceTrackingColumnsAreUtc == true)
                    update.Set.Add(new ProcedureSetStatement(update, new TableRefColumn(table.TrackLastWriteTimeColumn), ProcedureFunctionType.DateTimeUtcNow));
                else
                    update.Set.Add(new ProcedureSetStatement(update, new TableRefColumn(table.TrackLastWriteTimeColumn), ProcedureFunctionType.GetDate));
            }

            // With nothing to assign, the update is replaced by a one-row select of the table's
            // first column over the same WHERE, flagged IsRowCountSetter, so the callers'
            // row-count tests still have a statement over those rows to test.
            if (update.Set.Count == 0)
            {
                ProcedureSelectStatement statementOnly = new ProcedureSelectStatement(statement, procedureExpressionStatement);
                if (table.Columns.Count > 0)
                    statementOnly.Set.Add(new ProcedureSetStatement(statementOnly, new TableRefColumn(table.Columns[0])));
                statementOnly.MaxRows = 1;
                statementOnly.Tables.Add(table);
                statementOnly.IsRowCountSetter = true;
                return statementOnly;
            }
            else
            {
                // Validate runs only for a real update; the select that replaces it is returned
                // without validation.
                update.Validate();
            }
            return update;
        }

        private ProcedureStatement CreateUpdateStatement(ProcedureStatement statement, Table table)
        {
            ProcedureExpressionStatement procedureExpressionStatement;

            // The WHERE is the primary-key match when CreatePrimaryKeyWhere can build one, and
            // otherwise the constraint match for SaveByConstraint. It is ANDed with a row-version
            // equality only when the table has a row-version column and the procedure has a
            // row-version parameter.
            if (table.RowVersionColumn != null && RowVersionParameter != null)
            {
                ProcedureExpressionStatement baseExpression = ProcedureExpressionStatement.CreatePrimaryKeyWhere(statement, table, null, this, false);
                if (baseExpression == null)
                    baseExpression = ProcedureExpressionStatement.CreateConstraintWhere(statement, table, null, this.Parameters, this.SaveByConstraint, false);
                procedureExpressionStatement = new ProcedureExpressionStatement(statement, ProcedureOperationType.And, baseExpression, ProcedureConditionStatement.CreateEquals(statement, new TableRefColumn(table.RowVersionColumn), RowVersionParameter));
            }
            else
            {
                procedureExpressionStatement = ProcedureExpressionStatement.CreatePrimaryKeyWhere(statement, table, null, this, false);
                if (procedureExpressionStatement == null)
                    procedureExpressionStatement = ProcedureExpressionStatement.CreateConstraintWhere(statement, table, null, this.Parameters, this.SaveByConstraint, false);
            }

            return CreateUpdateStatement(statement, table, procedureExpressionStatement);
        }

        /// <summary>
        /// Builds the entity delete body inside a transaction. It removes rows of tables
        /// referencing this table, descendant and related rows, and cascade deletions, and then the
        /// entity's own row, guarded by the row version when there is one. Without key parameters
        /// nothing is added.
        /// </summary>
        private void AddBodyForDeleteEntityProcedure()
        {
            if (this.EntityPrimaryKeyParameters.Count == 0)
                return;

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));

            ProcedureExpressionStatement expression;
            ProcedureDeleteStatement deleteStatement;

            // Referencing tables are cleared first, each by a delete matched on this entity's
            // primary key.
            foreach (Table table in this.Table.ReferencingTables)
            {
                expression = ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(Body, table, null, this, false);
                deleteStatement = new ProcedureDeleteStatement(this.Body, table, expression);
                this.Body.Statements.Add(deleteStatement);
            }

            // Descendant tables and relation-linked rows come next, both starting at recursion
            // level 0.
            AddChildrenDeletion(0, Body, Body.Statements, this.Table, this);
            AddAscendantDeletion(0, Body, Body.Statements, this.Table.Entity, this);

            // The walk's history starts with an entry for this table alone. Its index 0 places it
            // first when GetCircularExceptionParameters sorts the history for a message.
            DistinctDictionary<Procedure.ProcedureDeleteEntityParameters> list = new DistinctDictionary<Procedure.ProcedureDeleteEntityParameters>();

            Procedure.ProcedureDeleteEntityParameters param = new Procedure.ProcedureDeleteEntityParameters();
            param.Index = list.Count;
            param.StartTable = this.Table;
            list.Add(param);

            AddChildrenDeletions(0, this, Body, list, this.Table, this.Table, new List<Relation>());

            // Several paths above can produce the same delete. Statements with the same
            // DisplayName are reduced to the first one.
            RemoveDuplicates(Body.Statements);

            // The final delete matches the entity key, ANDed with a row-version equality when
            // there is a row-version parameter. It is then followed by a row-count-is-zero test
            // that rolls back and raises a concurrency error.
            expression = ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(Body, this.Table, null, this, false);
            if (this.RowVersionParameter != null)
                expression = new ProcedureExpressionStatement(Body, ProcedureOperationType.And, expression, ProcedureConditionStatement.CreateEquals(Body, new TableRefColumn(this.Table.RowVersionColumn), RowVersionParameter));

            deleteStatement = new ProcedureDeleteStatement(Body, this.Table, expression);

            this.Body.Statements.Add(deleteStatement);

            if (this.RowVersionParameter != null)
                this.Body.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(this.Body, ProcedureRaiseStatement.CreateRollbackAndRaise(Body, ProcedureRaiseType.ConcurrencyError)));

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Keeps the first statement for each DisplayName and removes later ones. They are
        /// collected first, so the collection is not changed while it is being enumerated. A, B,
        /// A2, where A2 displays like A, leaves A, B.
        /// </summary>
        private static void RemoveDuplicates(ProcedureStatementCollection statements)
        {
            ArrayList duplicates = new ArrayList();
            Hashtable hashtable = new Hashtable();

            foreach (ProcedureStatement statement in statements)
            {
                if (hashtable.ContainsKey(statement.DisplayName))
                {
                    duplicates.Add(statement);
                }
                else
                {
                    hashtable.Add(statement.DisplayName, null);
                }
            }

            foreach (ProcedureStatement statement in duplicates)
            {
                statements.Remove(statement);
            }
        }

        /// <summary>
        /// Records one step of the cascade-deletion walk: the table the deletion started from, the
        /// table reached, and the relation path taken. AddChildrenDeletions keeps these in a
        /// DistinctDictionary and treats an equal entry as a circular cascade. Index keeps the
        /// creation order for the error message.
        /// </summary>
        [DebuggerDisplay("Index={Index} StartTable={StartTable.Name} RelatedTable={RelatedTable.Name} Relations={RelationsDisplayName}")]
        private class ProcedureDeleteEntityParameters : IEquatable<ProcedureDeleteEntityParameters>, IComparable<ProcedureDeleteEntityParameters>, IComparable
        {
            public Table RelatedTable, StartTable;
            public int Index;
            public List<Relation> Relations = new List<Relation>();

            /// <summary>
            /// Lists the display names of the relations on the path, quoted and comma-separated,
            /// skipping empty ones, for example 'A', 'B'.
            /// </summary>
            public string RelationsDisplayName
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Relation relation in Relations)
                    {
                        if (string.IsNullOrEmpty(relation.DisplayName))
                            continue;

                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append("'");
                        sb.Append(relation.DisplayName);
                        sb.Append("'");
                    }
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Tests whether list1 extends list2 by repeating part of it. list1 must be at least as
            /// long and must start with list2's items, compared by FullName. Each extra item must
            /// occur in list2, and the positions found must be consecutive and increasing. With
            /// list2 [A,B], [A,B,A,B] gives positions 0,1 and true; [A,B,C] fails because C is
            /// absent; [A,B,B,A] gives 1,0 and false.
            /// </summary>
            private static bool AreParentRelations(List<Relation> list1, List<Relation> list2)
            {
                if (list1.Count < list2.Count)
                    return false;

                for (int i = 0; i < list2.Count; i++)
                {
                    if (list2[i].FullName != list1[i].FullName)
                        return false;
                }

                List<int> valid = new List<int>();

                for (int i = list2.Count; i < list1.Count; i++)
                {
                    // FindIndex runs inside the same iteration, so the predicate reads the current
                    // list1[i].
                    Predicate<Relation> predicate = delegate(Relation r)
                    {
                        return r.FullName == list1[i].FullName;
                    };

                    int index = list2.FindIndex(predicate);
                    if (index < 0)
                        return false;

                    valid.Add(index);
                }

                if (valid.Count > 1)
                {
                    int j = valid[0];
                    for (int i = 1; i < valid.Count; i++)
                    {
                        if (valid[i] != j + 1)
                            return false;

                        j++;
                    }
                }

                return true;
            }

            /// <summary>
            /// The hash uses only the start table; Equals compares the remaining fields.
            /// </summary>
            public override int GetHashCode()
            {
                return StartTable.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as Procedure.ProcedureDeleteEntityParameters);
            }

            /// <summary>
            /// Two entries are equal when their start tables are equivalent, their related tables
            /// are both null or equivalent, and the other entry's path extends this one's as
            /// AreParentRelations defines. Because of that last test, the check is not symmetric.
            /// </summary>
            public bool Equals(Procedure.ProcedureDeleteEntityParameters other)
            {
                if (object.ReferenceEquals(other, null))
                    return false;
                if (object.ReferenceEquals(other, this))
                    return true;
                if (this.StartTable.IsEquivalent(other.StartTable) == false)
                    return false;

                if (RelatedTable == null)
                {
                    if (other.RelatedTable != null)
                        return false;
                }
                else if (this.RelatedTable.IsEquivalent(other.RelatedTable) == false)
                {
                    return false;
                }
                return AreParentRelations(other.Relations, this.Relations);
            }

            int IComparable.CompareTo(object obj)
            {
                return CompareTo(obj as Procedure.ProcedureDeleteEntityParameters);
            }

            /// <summary>
            /// Orders by Index only, which is the creation order; a null argument throws.
            /// </summary>
            public int CompareTo(ProcedureDeleteEntityParameters other)
            {
                if (other == null)
                    throw new ArgumentNullException("other");

                return Index.CompareTo(other.Index);
            }

            /// <summary>
            /// Builds the circular-cascade message from the existing entries plus the new one,
            /// sorted by Index. Each entry shows the start table's display name, then " (Entity
            /// Start Deletion " and the related table when there is one, then its relation list.
            /// Entries are separated by ", " and a line break.
            /// </summary>
            public static string GetCircularExceptionParameters(string methodName, IEnumerable<Procedure.ProcedureDeleteEntityParameters> items, Procedure.ProcedureDeleteEntityParameters parameters)
            {
                StringBuilder sb = new StringBuilder();

                List<Procedure.ProcedureDeleteEntityParameters> list = new List<ProcedureDeleteEntityParameters>(items);
                list.Add(parameters);
                list.Sort();

                Table t;
                foreach (Procedure.ProcedureDeleteEntityParameters p in list)
                {
                    if (sb.Length > 0)
                        sb.AppendLine(", ");

                    t = p.StartTable;
                    sb.Append(t.DisplayName);

                    t = p.RelatedTable;
                    if (t != null)
                    {
                        sb.Append(" (Entity Start Deletion ");
                        sb.Append(t.DisplayName);
                    }

                    if (p.Relations.Count > 0)
                    {
                        if (p.Relations.Count == 1)
                            sb.Append(" Relation: ");
                        else
                            sb.Append(" Relations: ");
                        sb.Append(p.RelationsDisplayName);
                    }
                }

                return Localization.GetString("ExceptionDeletionEntityCircularParameters", methodName, sb.ToString());
            }
        }

        /// <summary>
        /// Looks through the owner's XML elements in order and converts the first attribute with
        /// the given name with ConvertUtilities.ChangeType, passing the same default. With no owner
        /// or no such attribute, the default is returned.
        /// </summary>
        internal static T GetAnnotationValueFromElements<T>(IXmlElementOwner element, string annotationName, T defaultValue)
        {
            if (element == null)
                return defaultValue;

            foreach (XmlElement e in element.Elements)
            {
                XmlAttribute attribute = e.Attributes[annotationName];

                if (attribute != null)
                    return ConvertUtilities.ChangeType<T>(attribute.Value, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Walks cascading relations from a table and appends delete statements for everything
        /// reachable through relations whose CascadeDelete is set. practStart stays the table the
        /// walk began from, so every WHERE matches its key parameters, while table is the one being
        /// expanded now. The relations list is the path from practStart to table, restored after
        /// each relation.
        /// </summary>
        private static void AddChildrenDeletions(int recursiveLevel, Procedure procedure, ProcedureBlockStatement statement, DistinctDictionary<Procedure.ProcedureDeleteEntityParameters> procedureDeleteParameters, Table practStart, Table table, List<Relation> relations)
        {
            Procedure.ProcedureDeleteEntityParameters param;

            Relation associationRelation;
            ProcedureDeleteStatement deleteStatement;
            ProcedureDeleteStatement referencingDeleteStatement;
            Table currentSourceTable;
            ProcedureDeleteStatement d1, d2;

            // Rows of each table referencing the current one are deleted through the foreign key
            // to it, matched on the start table's key. When the current table is not the start
            // table, the foreign key from it to the start table is added as well.
            foreach (Table referencingTable in table.ReferencingTables)
            {
                referencingDeleteStatement = new ProcedureDeleteStatement(statement);
                referencingDeleteStatement.Tables.Add(referencingTable);
                referencingDeleteStatement.AddConstraint(recursiveLevel, referencingTable.GetForeignKey(table, (Relation)null), null, AddConstraintOptions.None);

                if (!table.IsEquivalent(practStart))
                    referencingDeleteStatement.AddConstraint(recursiveLevel, table.GetForeignKey(practStart, (Relation)null), null, AddConstraintOptions.None);

                referencingDeleteStatement.Where = ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(referencingDeleteStatement, practStart, null, procedure, true);
                referencingDeleteStatement.Finish(recursiveLevel);
                statement.Statements.Add(referencingDeleteStatement);
            }

            foreach (Relation relation in table.Entity.AllDescendantsRelations)
            {

                // Only one-to-many and one-to-one relations that have a cascade setting are
                // followed.
                if (relation.RelationType == RelationType.OneToMany || relation.RelationType == RelationType.OneToOne)
                {
                    if (relation.Property.CascadeDelete != CascadeType.None)
                    {
                        // The relation is pushed onto the path before the history entry is built,
                        // so the entry's path includes it.
                        relations.Add(relation);

                        param = new ProcedureDeleteEntityParameters();
                        param.Index = procedureDeleteParameters.Count;
                        param.StartTable = practStart;
                        param.RelatedTable = relation.RelatedEntity.Table;
                        param.Relations.AddRange(relations);

                        // An entry equal to one already recorded means the walk has come back
                        // along a repeating path. The cycle is reported, and the remaining
                        // relations of this table are not visited.
                        if (procedureDeleteParameters.Contains(param))
                        {
                            Project.Throw(table.Database.Project, new CodeFluentException(table, ProcedureDeleteEntityParameters.GetCircularExceptionParameters(procedure.Name, procedureDeleteParameters, param)));
                            break;
                        }

                        procedureDeleteParameters.Add(param);

                        // Self relations are not recursed into, so a table does not expand into
                        // itself. Other related tables are walked two levels deeper before this
                        // relation's own delete is built, so their statements come earlier in the
                        // list.
                        if (!relation.IsSelf)
                            AddChildrenDeletions(recursiveLevel + 2, procedure, statement, procedureDeleteParameters, practStart, relation.RelatedEntity.Table, relations);

                        deleteStatement = new ProcedureDeleteStatement(statement);

                        // For a self relation, the delete targets the related table through its
                        // foreign key and matches on the related property. Otherwise it targets
                        // the related table, matched on the start table's key and joined through
                        // the foreign key when there is one.
                        if (relations.Count > 0)
                        {
                            currentSourceTable = relations[relations.Count - 1].RelatedEntity.Table;

                            if (relations[relations.Count - 1].IsSelf)
                            {
                                deleteStatement.Tables.Add(relations[relations.Count - 1].RelatedEntity.Table);

                                Constraint consparent = currentSourceTable.GetForeignKey(table, relations[relations.Count - 1]);
                                if (consparent != null)
                                    deleteStatement.AddConstraint(recursiveLevel, consparent, null, AddConstraintOptions.None);

                                deleteStatement.Where = ProcedureExpressionStatement.CreateRelatedPropertyWhere(deleteStatement, relations[relations.Count - 1], procedure);
                            }
                            else
                            {
                                deleteStatement.Where = ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(deleteStatement, practStart, null, procedure, true);
                                deleteStatement.Tables.Add(relations[relations.Count - 1].RelatedEntity.Table);
                                Constraint cons = currentSourceTable.GetForeignKey(table, relations[relations.Count - 1]);
                                if (cons != null)
                                    deleteStatement.AddConstraint(recursiveLevel, cons, null, AddConstraintOptions.None);
                            }

                        }

                        // Each relation on the path, deepest first, adds its symmetric constraints
                        // as deep, reversible joins. When a relation has no constraints, its
                        // symmetric relation's constraints are used, and if that has none either,
                        // an internal exception is thrown.
                        for (int i = relations.Count - 1; i >= 0; i--)
                        {
                            associationRelation = relations[i];

                            ConstraintCollection cs = associationRelation.Constraints;

                            if (cs.Count == 0)
                            {
                                cs = associationRelation.SymmetricRelation.Constraints;

                                if (cs.Count == 0)
                                    throw new CodeFluentInternalException();
                            }

                            foreach (Constraint c in cs)
                            {
                                deleteStatement.AddConstraint(recursiveLevel, c.GetSymmetricConstraint(), null, AddConstraintOptions.Deep | AddConstraintOptions.AllowReverse);
                            }
                        }

                        // The position of the main delete is remembered, so the ascendant and
                        // descendant deletes can be inserted in front of it.
                        int index = statement.Statements.Count;
                        statement.Statements.Add(deleteStatement);

                        // Ascendant tables of the deleted entity are cleared with the same WHERE,
                        // joined through the ascendant constraint and then the path constraints in
                        // path order.
                        foreach (Entity ascendant in deleteStatement.Tables[0].Entity.Ascendants)
                        {
                            Table ascendantTable = table.Database.Tables[ascendant];

                            d1 = new ProcedureDeleteStatement(statement, ascendantTable, deleteStatement.Where);

                            d1.AddConstraint(recursiveLevel, deleteStatement.Tables[0].GetAscendantConstraint(ascendantTable), null, AddConstraintOptions.None);

                            for (int i = 0; i < relations.Count; i++)
                            {
                                associationRelation = relations[i];

                                ConstraintCollection cs = associationRelation.Constraints;

                                if (cs.Count == 0)
                                {
                                    cs = associationRelation.SymmetricRelation.Constraints;

                                    if (cs.Count == 0)
                                        throw new CodeFluentInternalException();
                                }

                                foreach (Constraint c in cs)
                                {
                                    d1.AddConstraint(recursiveLevel, c, null, AddConstraintOptions.AllowReverse);
                                }
                            }

                            d1.Finish(recursiveLevel);

                            // Each insert at the same index lands ahead of those inserted before
                            // it. The final order is the descendant deletes in reverse, then the
                            // ascendant deletes in reverse, then the main delete.
                            statement.Statements.Insert(index, d1);
                        }

                        // Descendant tables are cleared the same way, joined through their own
                        // ascendant constraint and then the path constraints, deepest first.
                        foreach (Entity ascendant in deleteStatement.Tables[0].Entity.AllDescendants)
                        {
                            Table ascendantTable = table.Database.Tables[ascendant];

                            d2 = new ProcedureDeleteStatement(statement, ascendantTable, deleteStatement.Where);

                            d2.AddConstraint(recursiveLevel, ascendantTable.GetAscendantConstraint(deleteStatement.Tables[0]), null, AddConstraintOptions.None);

                            for (int i = relations.Count - 1; i >= 0; i--)
                            {
                                associationRelation = relations[i];

                                ConstraintCollection cs = associationRelation.Constraints;

                                if (cs.Count == 0)
                                {
                                    cs = associationRelation.SymmetricRelation.Constraints;

                                    if (cs.Count == 0)
                                        throw new CodeFluentInternalException();
                                }

                                foreach (Constraint c in cs)
                                {
                                    d2.AddConstraint(recursiveLevel, c, null, AddConstraintOptions.Deep | AddConstraintOptions.AllowReverse);
                                }
                            }

                            d2.Finish(recursiveLevel);

                            statement.Statements.Insert(index, d2);
                        }

                        // The main delete is finished only after the statements in front of it
                        // exist.
                        deleteStatement.Finish(recursiveLevel);

                        // Popping the relation restores the path for the next sibling relation.
                        relations.Remove(relation);
                    }
                }
            }
        }

        /// <summary>
        /// For each descendant of the table's entity, first clears the rows linked to that
        /// descendant through its relations, then deletes the descendant's own rows matched on the
        /// entity key. It calls AddAscendantDeletion, which calls back here, so the two walk the
        /// entity hierarchy together. Tables without an entity are ignored.
        /// </summary>
        private static void AddChildrenDeletion(int recursiveLevel, ProcedureStatement statement, ProcedureStatementCollection collection, Table table, Procedure procedure)
        {
            if (table.Entity == null)
                return;

            Table descendantTable;
            foreach (Entity descendant in table.Entity.AllDescendants)
            {
                descendantTable = table.Database.Tables[descendant];
                AddAscendantDeletion(recursiveLevel + 1, statement, collection, descendant, procedure);
                collection.Add(new ProcedureDeleteStatement(statement, descendantTable, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(statement, descendantTable, null, procedure, true)));
            }
        }

        /// <summary>
        /// Clears rows linked to an entity through its persistent relations: many-to-many relation
        /// tables on both sides, and one-to-many related rows when the relation has no cascade
        /// setting. It then handles the entity's own descendants through AddChildrenDeletion.
        /// </summary>
        private static void AddAscendantDeletion(int recursiveLevel, ProcedureStatement statement, ProcedureStatementCollection collection, Entity entity, Procedure procedure)
        {
            Table table;

            foreach (Relation relation in entity.Relations)
            {
                if (!relation.IsPersistent)
                    continue;

                if (relation.RelationType == RelationType.ManyToMany)
                {
                    table = procedure.Database.Tables[relation];

                    if (table != null)
                    {
                        collection.Add(new ProcedureDeleteStatement(statement, table, ProcedureExpressionStatement.CreateRelationKeyWhere(recursiveLevel, statement, table, null, procedure)));
                        AddChildrenDeletion(recursiveLevel + 2, statement, collection, table, procedure);
                    }

                    // The symmetric relation's table is cleared separately only when its
                    // persistence name differs; with the same name, it is the table already
                    // handled above.
                    if (relation.PersistenceName != relation.SymmetricRelation.PersistenceName)
                    {
                        table = procedure.Database.Tables[relation.SymmetricRelation];

                        if (table != null)
                        {
                            collection.Add(new ProcedureDeleteStatement(statement, table, ProcedureExpressionStatement.CreateRelatedEntityRelationPrimaryKeyWhere(statement, table, null, procedure)));
                            AddChildrenDeletion(recursiveLevel + 2, statement, collection, table, procedure);
                        }
                    }
                }
                else if (relation.RelationType == RelationType.OneToMany)
                {
                    // Relations with a cascade setting are left to AddChildrenDeletions. When the
                    // related property is part of the related entity's key, the related rows are
                    // deleted; otherwise ProcedureDeleteForConstraintProcedure clears their
                    // foreign key.
                    if (relation.Property.CascadeDelete == CascadeType.None || relation.Property.CascadeDelete == default(CascadeType))
                    {
                        if (relation.RelatedProperty.IsKey)
                        {
                            table = relation.RelatedEntity.Table;

                            collection.Add(new ProcedureDeleteStatement(statement, table, ProcedureExpressionStatement.CreateEntityRelationPrimaryKeyWhere(recursiveLevel + 1, statement, relation, entity, null, procedure)));

                            AddChildrenDeletion(recursiveLevel + 2, statement, collection, table, procedure);
                        }
                        else
                        {
                            ProcedureDeleteForConstraintProcedure(recursiveLevel + 2, statement, collection, relation, procedure);
                        }
                    }
                }
            }

            // The entity's descendants are handled last, one level deeper.
            AddChildrenDeletion(recursiveLevel + 1, statement, collection, entity.Table, procedure);
        }

        /// <summary>
        /// Finds the foreign key of the related table that backs the relation. When its
        /// MustNotCheck setting is true, adds an update that sets every column of that key to NULL
        /// for rows matching the entity key parameters, wrapped in a rollback block.
        /// </summary>
        private static void ProcedureDeleteForConstraintProcedure(int recursiveLevel, ProcedureStatement statement, ProcedureStatementCollection collection, Relation relation, Procedure procedure)
        {
            Table table = relation.RelatedEntity.Table;

            Constraint constraint = null;

            // A foreign key matches when its relation is this relation, its parent relation, or
            // the symmetric relation's parent, in either direction through SymmetricRelation. The
            // first match wins, and finding none throws an internal exception.
            foreach (Constraint cn in table.ForeignKeys)
            {
                if (relation.IsEquivalent(cn.Relation) || (cn.Relation != null && cn.Relation.IsEquivalent(relation.SymmetricRelation)))
                {
                    constraint = cn;
                    break;
                }

                if (relation.ParentRelation != null)
                {
                    if (relation.ParentRelation.IsEquivalent(cn.Relation) || (cn.Relation != null && cn.Relation.IsEquivalent(relation.ParentRelation.SymmetricRelation)))
                    {
                        constraint = cn;
                        break;
                    }
                }

                if (relation.SymmetricRelation.ParentRelation != null)
                {

                    if (relation.SymmetricRelation.ParentRelation.IsEquivalent(cn.Relation) || (cn.Relation != null && cn.Relation.IsEquivalent(relation.SymmetricRelation.ParentRelation.SymmetricRelation)))
                    {
                        constraint = cn;
                        break;
                    }
                }
            }

            if (constraint == null)
                throw new CodeFluentInternalException();

            // MustNotCheck is read from an XML attribute on the constraint when one is present,
            // and otherwise from the constraint's property. When it is false, the method adds
            // nothing.
            bool mustNotCheck = GetAnnotationValueFromElements<bool>(constraint, Constraint.MustNotCheckAnnotationName, constraint.MustNotCheck);

            if (!mustNotCheck)
                return;

            ProcedureStatement blockStatement;

            ProcedureExpressionStatement where = ProcedureExpressionStatement.CreateColumnEquals(statement, constraint.Columns, procedure.EntityPrimaryKeyParameters);

            ProcedureUpdateStatement deleteStatement = new ProcedureUpdateStatement(statement, table, where);

            blockStatement = statement;
            ProcedureBlockStatement block = ProcedureBlockStatement.CreateRollbackBlock(blockStatement, deleteStatement);

            foreach (Column column in constraint.Columns)
            {
                deleteStatement.Set.Add(new ProcedureSetStatement(deleteStatement, new TableRefColumn(column), ProcedureFunctionType.Null));
            }

            // Validate is called once all NULL assignments are in place.
            deleteStatement.Validate();

            collection.Add(block);
        }

        /// <summary>
        /// Builds the entity delete procedure and records it on the entity. Its parameters are the
        /// primary-key columns with no default (also listed in EntityPrimaryKeyParameters), an
        /// optional row-version parameter, and the ambient delete parameters with their
        /// culture-formatted typed defaults.
        /// </summary>
        private static Procedure CreateDeleteEntityProcedure(Database database, Table table)
        {
            Procedure procedure = new Procedure();
            table.Entity.DeleteProcedure = procedure;
            procedure.Database = database;
            procedure.Table = table;
            procedure.ProcedureType = ProcedureType.DeleteEntity;

            Hashtable hashtable = new Hashtable();
            hashtable.Add("ProcedureType", procedure.ProcedureType);
            hashtable.Add("Entity", table.Entity);
            procedure.Name = procedure.GetName(hashtable);
            table.Procedures.Add(procedure);

            Parameter parameter;

            foreach (Column column in table.PrimaryKey.Columns)
            {
                parameter = new Parameter(procedure, column, procedure.GetParameterName(column.Name, null), (string)null);
                procedure.Parameters.Add(parameter);
                procedure.EntityPrimaryKeyParameters.Add(parameter);
            }

            if (table.RowVersionColumn != null)
            {
                // The row-version parameter is created non-nullable with the column's type and
                // size, so it belongs to NonNullParameters.
                parameter = new Parameter(procedure, table.RowVersionColumn, procedure.GetParameterName(table.RowVersionColumn.Name, null), table.RowVersionColumn.DbType, table.RowVersionColumn.Size, false, null, null, ParameterDirection.Input, false);
                procedure.Parameters.Add(parameter);
            }

            foreach (MethodParameter methodParameter in Method.GetAmbientParameters(table.Entity, (XmlElement)null, MethodParameterOptions.UsedForDelete))
            {
                parameter = new Parameter(procedure, null, procedure.GetParameterName(methodParameter.Name, null), methodParameter.DbType, methodParameter.MaxLength, methodParameter.IsNullable(true), methodParameter.DefaultValue, methodParameter.ProjectEntity, methodParameter.Direction, methodParameter.IsReadOnly);
                SetProcedureSaveParameterProperties(parameter);
                procedure.Parameters.Add(parameter);
                procedure.AmbientParameters.Add(parameter);
                parameter.MethodParameter = methodParameter;
                parameter.DefaultValue = string.Format(procedure.Database.Project.Culture, "{0}", methodParameter.TypedDefaultValue);
            }

            // The body is built from the finished parameter list before the procedure is placed in
            // its package.
            procedure.AddBodyForDeleteEntityProcedure();
            procedure.InitializeDatabaseProcedure(hashtable);

            return procedure;
        }

        /// <summary>
        /// Built the same way as GetRawMemberName, with the project's delete format as the default.
        /// That format also names entity delete procedures, which pass "Delete" as {1}.
        /// </summary>
        private string GetDeleteMemberName(Method method, out string schema, out string overrideName)
        {
            schema = method.Entity.PersistenceName;

            string finalName;
            if (method.PersistenceName != null)
            {
                StringBuilder argValues = new StringBuilder();
                foreach (MethodParameter parameter in method.Parameters)
                {
                    argValues.Append(parameter.Name);
                }

                finalName = string.Format(CultureInfo.CurrentCulture, method.PersistenceName, new object[] { method.Entity.PersistenceName, method.Name, argValues, method, this });
            }
            else
            {
                finalName = string.Format(CultureInfo.CurrentCulture, method.Entity.Project.PersistenceDeleteProcedureFormat, new object[] { method.Entity.PersistenceName, method.Name, method, this });
            }

            overrideName = GetProcedureShortName(finalName, schema, method.Project.PersistenceProcedureIdentifierSeparatorChar);
            return finalName;
        }

        /// <summary>
        /// Uniqueness is checked against the parameters added so far, using the optional prefix;
        /// the shared _blobIndex value is passed by reference.
        /// </summary>
        private string GetParameterName(string parameterName, string prefix)
        {
            return GalreTo.Model.Persistence.Table.GetUniqueName(this.Database.Project, Parameters, parameterName, prefix, ref _blobIndex);
        }

        /// <summary>
        /// For each project-derived level, adds one save parameter per base-table column, walking
        /// up BaseTable recursively. Key, creation-tracking, last-write-time and blob columns are
        /// skipped, and defaults come from the property's save value.
        /// </summary>
        private void SetAscendantParameters(Table table)
        {
            if (!table.Entity.IsProjectDerived)
                return;

            Parameter parameter;
            foreach (Column column in table.BaseTable.Columns)
            {
                if (column.IsPrimaryKey)
                    continue;

                if (column.IsTrackCreationUser || column.IsTrackCreationTime || column.IsTrackLastWriteTime)
                    continue;


                string defaultValue = null;

                if (column.Property != null)
                {
                    if (column.Property.IsBinaryLargeObject)
                        continue;

                    defaultValue = column.Property.PersistenceDefaultSaveValue;
                }

                parameter = new Parameter(this, column, GetParameterName(column.Name, null), defaultValue);
                SetProcedureSaveParameterProperties(parameter);
                Parameters.Add(parameter);
            }

            // The recursion stops at the first level whose entity is not project-derived.
            SetAscendantParameters(table.BaseTable);
        }

        /// <summary>
        /// Inside a transaction, the relation save body runs the update first, then the insert
        /// behind a row-count-is-zero test. The insert is built before the update but appended
        /// after it.
        /// </summary>
        private void AddBodyForSaveRelationProcedure()
        {
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));

            ProcedureInsertStatement insertStatement = CreateInsertStatement(this.Body, this.Table);
            ProcedureStatement updateStatement = CreateUpdateStatement(this.Body, this.Table);

            ProcedureBlockStatement updateBlock = ProcedureBlockStatement.CreateRollbackBlock(this.Body, updateStatement);
            this.Body.Statements.Add(updateBlock);

            if (insertStatement != null)
            {
                ProcedureBlockStatement insertBlock = ProcedureBlockStatement.CreateRollbackBlock(this.Body, insertStatement);
                this.Body.Statements.Add(ProcedureIfStatement.CreateRowCountIfZero(this.Body, insertBlock));
            }

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Updates the blob column from the value parameter for the row matching the key. It then
        /// selects back the row version, identity and read-on-save columns, when the table has any
        /// to return.
        /// </summary>
        private void AddBodyForBinaryLargeObjectSaveProcedure(Column column, Parameter parameter)
        {
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));

            ProcedureUpdateStatement updateStatement = new ProcedureUpdateStatement(this.Body, column.Table, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(this.Body, column.Table, null, this, false));

            ProcedureBlockStatement block = ProcedureBlockStatement.CreateRollbackBlock(this.Body, updateStatement);

            // The single assignment sets the blob column from the value parameter; Validate runs
            // after the rollback block is in the body.
            updateStatement.Set.Add(new ProcedureSetStatement(updateStatement, new TableRefColumn(column), parameter));

            this.Body.Statements.Add(block);

            updateStatement.Validate();

            ProcedureSelectStatement rowVersionStatement = ProcedureSelectStatement.CreateSelectRowVersionAndIdentityAndReadOnSaveColumns(this.Body, column.Table, null, this);

            if (rowVersionStatement != null)
                this.Body.Statements.Add(rowVersionStatement);

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Builds the chunk save body inside a transaction. When the key output parameter is null,
        /// the column is set to a new one-byte array, a row with that value is inserted behind a
        /// row-count-is-zero test, and the column is selected into the key parameter. An update
        /// that writes the chunk parameter then runs in every case, followed by the select of row
        /// version, identity and read-on-save columns.
        /// </summary>
        private void AddBodyForBinaryLargeObjectSaveChunkProcedure(Column column, Parameter keyParameter, Parameter chunkParameter)
        {
            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Begin));

            ProcedureBlockStatement rollBackConcatenateStatements = new ProcedureBlockStatement(this);

            ProcedureUpdateStatement updateStatement = new ProcedureUpdateStatement(rollBackConcatenateStatements, column.Table, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(rollBackConcatenateStatements, column.Table, null, this, false));

            ProcedureBlockStatement block = ProcedureBlockStatement.CreateRollbackBlock(rollBackConcatenateStatements, updateStatement);

            updateStatement.Set.Add(new ProcedureSetStatement(updateStatement, new TableRefColumn(column), (object)new byte[1]));

            rollBackConcatenateStatements.Statements.Add(block);

            updateStatement.Validate();

            ProcedureInsertStatement insertStatement = new ProcedureInsertStatement(this.Body, column.Table);

            // Key columns and EntityPrimaryKeyParameters are paired by position. This works
            // because the factory added one key parameter per primary-key column, in the same
            // order. Identity columns are skipped because the database supplies their values.
            for (int i = 0; i < column.Table.PrimaryKey.Columns.Count; i++)
            {
                if (!column.Table.PrimaryKey.Columns[i].IsIdentity)
                    insertStatement.Set.Add(new ProcedureSetStatement(insertStatement, new TableRefColumn(column.Table.PrimaryKey.Columns[i]), this.EntityPrimaryKeyParameters[i]));
            }

            insertStatement.Set.Add(new ProcedureSetStatement(insertStatement, new TableRefColumn(column), (object)new byte[1]));

            ProcedureBlockStatement rollBackInsertStatements = ProcedureBlockStatement.CreateRollbackBlock(this.Body, insertStatement);

            ProcedureIfStatement insertIfStatement = ProcedureIfStatement.CreateRowCountIfZero(rollBackConcatenateStatements, rollBackInsertStatements);

            rollBackConcatenateStatements.Statements.Add(insertIfStatement);

            ProcedureSelectStatement selectStatement = new ProcedureSelectStatement(rollBackConcatenateStatements, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(rollBackConcatenateStatements, column.Table, null, this, false));
            selectStatement.Tables.Add(column.Table);

            selectStatement.Set.Add(new ProcedureSetStatement(selectStatement, keyParameter, new TableRefColumn(column)));
            rollBackConcatenateStatements.Statements.Add(selectStatement);

            // Everything in the reset block runs only when the key parameter is null.
            ProcedureIfStatement ifStatement = new ProcedureIfStatement(this.Body, ProcedureConditionStatement.CreateIsNull(this.Body, keyParameter), rollBackConcatenateStatements);

            this.Body.Statements.Add(ifStatement);

            ProcedureUpdateStatement updatePiecesStatement = new ProcedureUpdateStatement(this.Body, column.Table, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(rollBackConcatenateStatements, column.Table, null, this, false));

            ProcedureBlockStatement rollBackUpdatePiece = ProcedureBlockStatement.CreateRollbackBlock(this.Body, updatePiecesStatement);

            updatePiecesStatement.Set.Add(new ProcedureSetStatement(updatePiecesStatement, new TableRefColumn(column), chunkParameter));

            this.Body.Statements.Add(rollBackUpdatePiece);

            updatePiecesStatement.Validate();

            ProcedureSelectStatement rowVersionStatement = ProcedureSelectStatement.CreateSelectRowVersionAndIdentityAndReadOnSaveColumns(this.Body, column.Table, null, this);

            if (rowVersionStatement != null)
                this.Body.Statements.Add(rowVersionStatement);

            this.Body.Statements.Add(new ProcedureTransactionStatement(this.Body, ProcedureTransactionOperationType.Commit));
        }

        /// <summary>
        /// Adds a select of the blob column for the row matching the key parameters. The
        /// statement's parent is the argument but it is appended to Body, and the only caller
        /// passes Body.
        /// </summary>
        private void AddBodyForBinaryLargeObjectLoadProcedure(ProcedureStatement statement, Column column)
        {
            ProcedureSelectStatement selectStatement = new ProcedureSelectStatement(statement, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(statement, column.Table, null, this, false));
            selectStatement.Tables.Add(column.Table);
            selectStatement.Set.Add(new ProcedureSetStatement(selectStatement, new TableRefColumn(column)));
            Body.Statements.Add(selectStatement);
        }

        /// <summary>
        /// Gets the type of the procedure.
        /// </summary>
        /// <value>The type of the procedure.</value>
        [DisplayName("Procedure Type")]
        [ModelLevel(ModelLevel.Level1)]
        [Category("Persistence")]
        public ProcedureType ProcedureType
        {
            get
            {
                return this._procedureType;
            }
            set
            {
                this._procedureType = value;
            }
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        [Category("Persistence")]
        [DisplayName("Database")]
        [ModelLevel(ModelLevel.Level1)]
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

        /// <summary>
        /// Gets check level.
        /// </summary>
        /// <value>The check level.</value>
        [ModelLevel(ModelLevel.Level2)]
        [DefaultValue(CheckLevel.Default)]
        [Category("Production")]
        [DisplayName("Check Level")]
        public CheckLevel CheckLevel
        {
            // The method body's check level comes first, then the method's, then the project's
            // default.
            get
            {
                if (MethodBody != null)
                    return MethodBody.CheckLevel;
                if (Method != null)
                    return Method.CheckLevel;
                return this.Database.Project.DefaultCheckLevel;
            }
        }

        /// <summary>
        /// Gets or sets the package.
        /// </summary>
        /// <value>The package.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Package")]
        [Category("Model")]
        public ProcedurePackage Package
        {
            get
            {
                return this._package;
            }
            set
            {
                this._package = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the procedure inside its package.
        /// </summary>
        /// <value>The name of the procedure inside its package.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Intra Package Name")]
        [Category("Model")]
        public string IntraPackageName
        {
            get
            {
                return this._intraPackageName;
            }
            set
            {
                this._intraPackageName = value;
            }
        }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>The method.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Method")]
        [Category("Model")]
        public Method Method
        {
            get
            {
                return this._method;
            }
            set
            {
                this._method = value;
            }
        }

        /// <summary>
        /// Gets or sets the method body.
        /// </summary>
        /// <value>The method body.</value>
        [ModelLevel(ModelLevel.Level1)]
        [DisplayName("Method Body")]
        [Category("Model")]
        public Body MethodBody
        {
            get
            {
                return this._methodBody;
            }
            set
            {
                this._methodBody = value;
            }
        }

        /// <summary>
        /// Gets the attached data.
        /// </summary>
        /// <value>The data.</value>
        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // Created on first read, with keys compared case-insensitively under the current
                // culture.
                return this._data ?? (this._data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase));
            }
        }

        internal string Key
        {
            get
            {
                // The key combines package, name and the method body's language, with a null
                // language when there is no method body. The factories' duplicate lookups use the
                // same three parts.
                if (this.MethodBody != null)
                    return ProcedureCollection.GetKey(this.Package, this.Name, this.MethodBody.Language);

                return ProcedureCollection.GetKey(this.Package, this.Name, null);
            }
        }

        #region IKeyable methods

        /// <summary>
        /// Gets a value used to identify the object.
        /// </summary>
        /// <value>The key.</value>
        string IKeyable<string>.Key
        {
            get
            {
                return Key;
            }
        }

        /// <summary>
        /// Occurs when a key changes.
        /// </summary>
        event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged
        {
            // Subscriptions are ignored and the event is never raised, even when Name or Package
            // changes the key.
            add { ; }
            remove { ; }
        }

        #endregion

        #region INodeInfo Members

        /// <summary>
        /// Gets the id if one has been specified in the project file, otherwise gets Guid.Empty.
        /// </summary>
        /// <value>The id.</value>
        Guid INodeInfo.Id
        {
            get
            {
                // A procedure without a method has no id and reports Guid.Empty.
                if (this.Method != null)
                    return ((INodeInfo)this.Method).Id;

                return Guid.Empty;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                // The file path is the method's, or null when there is no method.
                if (this.Method != null)
                    return ((INodeInfo)this.Method).FilePath;

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has line info.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance has line info; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLineInfo()
        {
            // Line information on the procedure's own node is preferred; otherwise the method's is
            // used, and with no method there is none.
            INodeInfo info = Node.GetNodeInfo(this);

            if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                return true;

            return (this.Method != null && ((IXmlLineInfo)this.Method).HasLineInfo());
        }

        /// <summary>
        /// Gets the line number indicating where the parser currently is or zero if there is no line info.
        /// </summary>
        /// <returns>The line number indicating where the parser currently is.</returns>
        public int LineNumber
        {
            get
            {
                // Uses the same lookup order as HasLineInfo and returns 0 when neither source has
                // line information.
                INodeInfo info = Node.GetNodeInfo(this);

                if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                    return ((IXmlLineInfo)info).LineNumber;

                if (this.Method != null)
                    return ((IXmlLineInfo)this.Method).LineNumber;

                return 0;
            }
        }

        /// <summary>
        /// Gets the line position indicating where the parser currently is or zero if there is no line info.
        /// </summary>
        /// <returns>The line position indicating where the parser currently is.</returns>
        public int LinePosition
        {
            get
            {
                // Uses the same lookup order as LineNumber and returns 0 when neither source has
                // line information.
                INodeInfo info = Node.GetNodeInfo(this);

                if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                    return ((IXmlLineInfo)info).LinePosition;

                if (this.Method != null)
                    return ((IXmlLineInfo)this.Method).LinePosition;

                return 0;
            }
        }

        #endregion

        int IComparable.CompareTo(object obj)
        {
            // A null argument throws ArgumentNullException and an argument that is not a Procedure
            // throws ArgumentException, so neither case gets an ordering.
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException("obj");
            Procedure procedure = obj as Procedure;
            if (object.ReferenceEquals(procedure, null))
                throw new ArgumentException(null, "obj");
            return CompareTo(procedure);
        }


        /// <summary>
        /// Compares this procedure to another.
        /// </summary>
        /// <param name="p">The <see cref="CodeFluent.Model.Persistence.Procedure"/> instance to compare to.</param>
        /// <returns>A signed number indicating the relative values of this procedure and the specified argument.</returns>
        public int CompareTo(Procedure p)
        {
            // Compares keys built from name and language with no package, using string.CompareTo,
            // which is culture-sensitive. Procedures in different packages with the same name and
            // language therefore compare as 0.
            if (p == null) throw new ArgumentNullException("p");

            return ProcedureCollection.GetKey(null, Name, this.MethodBody != null ? this.MethodBody.Language : null).CompareTo(ProcedureCollection.GetKey(null, p.Name, p.MethodBody != null ? p.MethodBody.Language : null));
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string representation.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="formatProvider">The provider to use when formatting the return value.</param>
        /// <returns>The string representation of the value of this instance.</returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // With no format, this falls back to object.ToString, which this class does not
            // override, so it returns the type name. Any other format goes to
            // ConvertUtilities.Format.
            if (string.IsNullOrEmpty(format))
                return base.ToString();

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                // Returns the method's XML element as the only element, or an empty array when
                // there is no method.
                if (this.Method != null)
                    return new XmlElement[] { this.Method.Element };
                else
                    return new XmlElement[0];
            }
        }
    }
}
