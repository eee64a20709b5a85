/*
 * Builds a database view for one model view, deriving the view's columns, select statements and
 * constraints from the model view's properties and bodies. Create sets the database and model
 * view, takes a name from the project naming convention, calls InitializeColumns and then
 * InitializeRelationsAndConstraints; that last step maps primary keys, many-to-many constraints
 * and foreign keys onto view columns through GetMatchingColumns. InitializeColumns walks each body
 * and each view property, binding properties to source-table or entity-table columns, relation
 * paths, enumeration values or SQL snippets. Expressions are translated by CreateSelect, which
 * recurses through query trees and hands dotted names to ResolveDottedIdentifier. Columns and the
 * per-language _bodyStatements are the shared state, and both are filled again whenever ModelView
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Instead of SELECT * FROM TABLENAME, queries against the tables are handled through view definitions that specify the exact columns to return when queries are run against those tables. You can also use views for aggregations, definition of Top N data (by using a TOP clause in the view definition: for example, all employees with a salary of $50,000 and above).
    /// </summary>
    [DebuggerDisplay("Name={Name} Entity={Entity.ClrFullTypeName} View={ModelView.Name} Source={SourceTable.Name}")]
    [TypeConverter(typeof(ModelTypeConverter))]
    [ModelPropertyTab]
    public class View : Table, ICompatible
    {
        #region Variables

        /// <summary>
        /// The model view this view is built from. Create assigns this field directly, so the
        /// ModelView setter does not run there: no PersistenceView back-reference is set and the
        /// setter's InitializeColumns call is skipped. Create calls InitializeColumns itself
        /// instead.
        /// </summary>
        private GalreTo.Model.View _modelView;
        
        /// <summary>
        /// One body statement per body language, keyed with a case-insensitive current-culture
        /// comparer, so "SQL" and "sql" share one entry. Bodies with an empty language are stored
        /// under "Default". A later body with the same language replaces the earlier entry. The
        /// dictionary is cleared at the start of every InitializeColumns run.
        /// </summary>
        private readonly Dictionary<string, ProcedureStatement> _bodyStatements = new Dictionary<string, ProcedureStatement>(StringComparer.CurrentCultureIgnoreCase);

        #endregion
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        public View()
        {
        }

        #endregion
        #region ICompatible Members

        /// <summary>
        /// Determines whether a compatibility flag is enabled.
        /// </summary>
        /// <param name="code">The flag code.</param>
        /// <param name="checkAscendency">if set to <c>true</c> [check ascendency].</param>
        /// <returns>
        /// <c>true</c> if the flag is enabled; otherwise, <c>false</c>.
        /// </returns>
        bool ICompatible.IsCompatibilityFlagEnabled(int code, bool checkAscendency)
        {
            // The owner is chosen from a fallback chain. The model view is used if it implements
            // ICompatible. Otherwise the entity is used if it does. Otherwise the database's
            // project is used, or null when there is no database.
            var owner = _modelView as ICompatible ?? Entity as ICompatible ?? (Database != null ? Database.Project : null);
            // With no owner in the chain the flag counts as disabled. For example, a view with no
            // model view, no entity and no database answers false for every code.
            return owner != null && owner.IsCompatibilityFlagEnabled(code, checkAscendency);
        }

        /// <summary>
        /// Sets a compatibility flag.
        /// </summary>
        /// <param name="code">The code flag.</param>
        /// <param name="enabled">if set to <c>true</c> if the flag is enabled.</param>
        void ICompatible.SetCompatibilityFlag(int code, bool enabled)
        {
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Factory for a view bound to a model view. It throws ArgumentNullException for a null
        /// database or model view. It returns null when the model view yields no columns, so
        /// callers must handle a null result.
        /// </summary>
        internal static View Create(Database database, GalreTo.Model.View modelView)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }
            if (modelView == null)
            {
                throw new ArgumentNullException("modelView");
            }

            // Setting _modelView through the object initializer bypasses the ModelView setter, so
            // columns are built once, by the explicit InitializeColumns call below.
            View view = new View {Database = database, _modelView = modelView};
            // The naming context carries the model view under the key "View", which is the key
            // GetName in this class reads from its context.
            Hashtable table = new Hashtable();
            table.Add("View", modelView);
            view.Name = database.Project.NamingConvention.GetName(view, table);

            // Columns must exist before constraints are built, because every constraint is mapped
            // onto view columns through GetMatchingColumns; an empty Columns collection yields no
            // constraints at all.
            view.InitializeColumns();

            // Constraint building dereferences ModelView.Entity.Table, so a model view without an
            // entity fails here rather than returning null.
            view.InitializeRelationsAndConstraints();

            // A view that ended up without columns is discarded even though constraints may
            // already have been attached to it; only a view with at least one column is returned.
            if (view.Columns.Count == 0)
            {
                return null;
            }
            return view;
        }

        /// <summary>
        /// Constraints are added in a fixed order. First come those derived from the entity's
        /// table, then those from the source table, and last copies of the source table's own
        /// foreign keys. Both AddConstraintsFromTable calls pass the same table twice, so the
        /// FromAscendantTable flag appears only on constraints found while recursing into base
        /// tables.
        /// </summary>
        private void InitializeRelationsAndConstraints()
        {
            AddConstraintsFromTable(ModelView.Entity.Table, ModelView.Entity.Table);
            AddConstraintsFromTable(SourceTable, SourceTable);
            // copy source constraints
            if (SourceTable != null)
            {
                // Each source foreign key is copied onto the view only when all of its columns map
                // to view columns. GetMatchingColumns returns an empty collection on a partial
                // match, so a key with only some columns in the view is dropped.
                foreach (Constraint constraint in SourceTable.ForeignKeys)
                {
                    ColumnCollection matchingColumns = GetMatchingColumns(constraint.Columns);
                    if (matchingColumns.Count > 0)
                    {
                        // The copy keeps the referenced table, the referenced columns and the
                        // constraint type, but its own columns are the matching view columns, so
                        // the view becomes the referencing side.
                        Constraint sourceConstraint = new Constraint(this, constraint.ReferencedTable, matchingColumns, constraint.ReferencedColumns, constraint.ConstraintType, null, null, true);
                        // Marks the copy as coming straight from the source table, which sets it
                        // apart from constraints built from primary keys or many-to-many
                        // relations.
                        sourceConstraint.ForeignKeyFlags |= ForeignKeyFlags.FromDirectSource;
                        Constraints.Add(sourceConstraint);
                    }
                }
            }
        }

        /// <summary>
        /// Adds view constraints taken from one table and, recursively, from that table's base
        /// tables. sourceTable stays fixed at the table of the first call, while table moves up the
        /// hierarchy. Whenever the two differ, the added constraints carry FromAscendantTable. A
        /// null table adds nothing.
        /// </summary>
        private void AddConstraintsFromTable(Table sourceTable, Table table)
        {
            if (table == null)
            {
                return;
            }

            ForeignKeyFlags flags = ForeignKeyFlags.None;
            if (sourceTable != table)
            {
                flags |= ForeignKeyFlags.FromAscendantTable;
            }

            // walk up to the base tables first
            Table baseTable = table.BaseTable ?? table;
            // Base tables are handled before the current table, so the constraints of a root table
            // precede those of its derived tables. Recursion stops at a table with no BaseTable,
            // or one whose base is equivalent to itself.
            if (!baseTable.IsEquivalent(table))
            {
                AddConstraintsFromTable(sourceTable, baseTable);
            }

            // If every primary-key column of the table has a view column, the view gets a foreign
            // key to that table's primary key. For example, a view column mapped from Customer.Id
            // gives the constraint View(Id) -> Customer(Id).
            ColumnCollection primaryKeyColumns = GetMatchingColumns(table.PrimaryKey.Columns);
            if (primaryKeyColumns.Count > 0)
            {
                Constraint primaryKeyConstraint = new Constraint(this, table, primaryKeyColumns, table.PrimaryKey.Columns, ConstraintType.ForeignKey, null, null, true);
                // The FromTable flag is combined with the inherited flags, so a key reached
                // through a base table is tagged with both FromTable and FromAscendantTable.
                primaryKeyConstraint.ForeignKeyFlags |= ForeignKeyFlags.FromTable | flags;
                Constraints.Add(primaryKeyConstraint);
            }

            // Only many-to-many relations of the table's entity are used here; every other
            // relation type is skipped.
            if (table.Entity != null)
            {
                foreach (Relation relation in table.Entity.Relations)
                {
                    if (relation.RelationType != RelationType.ManyToMany)
                    {
                        continue;
                    }

                    foreach (Constraint relationConstraint in relation.Constraints)
                    {
                        // Considers only the relation's foreign keys that point at this table,
                        // since those are the ones whose referenced columns can be swapped for
                        // view columns.
                        if (relationConstraint.ConstraintType == ConstraintType.ForeignKey && relationConstraint.ReferencedTable.IsEquivalent(table))
                        {
                            ColumnCollection referencedColumns = GetMatchingColumns(relationConstraint.ReferencedColumns);
                            if (referencedColumns.Count > 0)
                            {
                                // Builds a constraint from the relation's table to the view,
                                // keeping the relation table's columns and using the matched view
                                // columns as referenced columns. Only its symmetric form is stored
                                // on the view.
                                Constraint manyToManyConstraint = new Constraint(relationConstraint.Table, this, relationConstraint.Columns, referencedColumns, ConstraintType.ForeignKey, null, null, true);
                                manyToManyConstraint.ForeignKeyFlags |= ForeignKeyFlags.FromTable | flags;
                                Constraints.Add(manyToManyConstraint.GetSymmetricConstraint());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the matching column.
        /// </summary>
        /// <param name="columnToMatch">The column to match.</param>
        /// <returns>The matching view column, or null if none matches.</returns>
        /// <exception cref="System.ArgumentNullException">columnToMatch is null.</exception>
        public Column GetMatchingColumn(Column columnToMatch)
        {
            // Single-column convenience over GetMatchingColumns. It throws on null input and
            // returns null when no view column corresponds to the column.
            if (columnToMatch == null)
            {
                throw new ArgumentNullException("columnToMatch");
            }

            // Wraps the column in a one-item collection so the all-or-nothing matching below
            // applies unchanged.
            ColumnCollection toMatch = new ColumnCollection();
            toMatch.Add(columnToMatch);
            ColumnCollection matchingColumns = GetMatchingColumns(toMatch);
            if (matchingColumns.Count < 1)
            {
                return null;
            }

            return matchingColumns[0];
        }

        /// <summary>
        /// Gets the matching columns.
        /// </summary>
        /// <param name="columnsToMatch">The columns to match.</param>
        /// <returns>The matching view columns, or an empty collection if not all columns match.</returns>
        public ColumnCollection GetMatchingColumns(ColumnCollection columnsToMatch)
        {
            // Null and empty inputs both produce a new empty collection, which callers read as "no
            // match".
            if (columnsToMatch == null)
            {
                return new ColumnCollection();
            }

            if (columnsToMatch.Count == 0)
            {
                return new ColumnCollection();
            }

            // Each input column is resolved by the first rule that applies. A view column of this
            // view is kept as it is. Otherwise the first view column whose EntityColumn is that
            // very column instance is used. Failing that, the first view column with an equivalent
            // property and an entity column of the same name (ordinal, case-sensitive) is used.
            List<Column> matchingColumns = new List<Column>();
            foreach (Column columnToMatch in columnsToMatch)
            {
                bool found = false;
                ViewColumn viewColumnToMatch = columnToMatch as ViewColumn;
                // A column that already belongs to this view needs no lookup. That lets
                // constraints built on view columns pass through this method again.
                if (viewColumnToMatch != null && viewColumnToMatch.View == this)
                {
                    matchingColumns.Add(columnToMatch);
                    continue;
                }
                foreach (ViewColumn viewColumn in Columns)
                {
                    if (viewColumn.EntityColumn == columnToMatch)
                    {
                        matchingColumns.Add(viewColumn);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    continue;
                }
                // Fallback for columns that are equivalent but not the same instance, matched on
                // property equivalence plus an exact entity-column name.
                foreach (ViewColumn viewColumn in Columns)
                {
                    if (viewColumn.Property != null && viewColumn.Property.IsEquivalent(columnToMatch.Property) && viewColumn.EntityColumn != null && viewColumn.EntityColumn.Name == columnToMatch.Name)
                    {
                        matchingColumns.Add(viewColumn);
                        break;
                    }
                }
            }
            // Matching is all or nothing. For example, with two input columns of which only one is
            // found, an empty collection is returned. Duplicates are not checked, so two inputs
            // resolving to the same view column still count as two matches.
            if (matchingColumns.Count != columnsToMatch.Count)
            {
                return new ColumnCollection();
            }
            // The result keeps the order of the input columns, so it lines up position by position
            // with referenced-column lists such as a primary key's columns.
            ColumnCollection resultColumns = new ColumnCollection();
            foreach (Column column in matchingColumns)
            {
                resultColumns.Add(column);
            }
            return resultColumns;
        }

        #endregion
        #region Views

        /// <summary>
        /// Expands a view property typed as a lightweight entity into one view column per property
        /// of that entity. Each column is looked up first in the source table and then in the
        /// entity table. Properties found in neither table are skipped silently. Select items are
        /// added only when the body has a select statement.
        /// </summary>
        private void AddAllEntityProperty(ViewSelectStatement selectStatement, ViewProperty sourceViewMappingProperty)
        {
            foreach (Property property in sourceViewMappingProperty.ProjectEntity.Properties)
            {
                Column sourceColumn = SourceTable.Columns.GetColumn(property, false);
                if (sourceColumn == null)
                {
                    sourceColumn = ModelView.Entity.Table.Columns.GetColumn(property, false);
                }
                if (sourceColumn != null)
                {
                    ViewColumn viewColumn = new ViewColumn(this, sourceViewMappingProperty, sourceColumn);

                    // The new column is registered both on the view and on the view property,
                    // which is what later lookups and the zero-column checks rely on.
                    Columns.Add(viewColumn);
                    sourceViewMappingProperty.Columns.Add(viewColumn);
                    if (selectStatement != null)
                    {
                        CreateDefaultSelect(selectStatement, viewColumn, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the body statements and view columns from the model view. Bodies and BodyNodes
        /// are read at the same index i, so the two lists are treated as parallel. Only
        /// _bodyStatements is cleared; Columns is appended to, and the whole property loop runs
        /// once per body.
        /// </summary>
        private void InitializeColumns()
        {
            // clean body statements
            _bodyStatements.Clear();
            
            // if model view is not set we have finished
            if (_modelView == null)
            {
                // Without a model view there are no bodies or properties to translate, so the view
                // ends with no body statements.
                return;
            }

            for (int i = 0; i < _modelView.Bodies.Count; i++)
            {
                // An empty body language is stored as "Default", the same key GetBodyStatement
                // falls back to.
                string bodyLanguage = _modelView.Bodies[i].Language;
                if (string.IsNullOrEmpty(bodyLanguage))
                {
                    bodyLanguage = "Default";
                }

                // select
                ViewSelectStatement selectStatement = null;
                // The same select object, seen through its join-capable base type; the expression
                // and join helpers take it in this form.
                ProcedureWithJoinsStatement selectWithJoins = null;
                
                // A snippet body is kept as raw text in a snippet statement under its language; no
                // select is built for it, so selectStatement stays null for that body.
                SnippetBodyNode expressionBlock = _modelView.BodyNodes[i] as SnippetBodyNode;
                if (expressionBlock != null)
                {
                    ProcedureExpressionStatement snippetStatement = ProcedureExpressionStatement.CreateSnippet(this, expressionBlock.Body.RawText, true,  bodyLanguage);
                    _bodyStatements[bodyLanguage] = snippetStatement;
                }

                // A SQL select body gets a view select statement that starts from the source
                // table. The select is wrapped in a block statement registered under the language,
                // and Procedure.InitializeSqlSelectBody then fills the block from the parsed body.
                SqlSelectBody sqlSelectBody = _modelView.BodyNodes[i] as SqlSelectBody;
                if (sqlSelectBody != null)
                {
                    selectStatement = new ViewSelectStatement(this);
                    selectWithJoins = selectStatement;

                    // add source table
                    selectStatement.Tables.Add(SourceTable);

                    ProcedureBlockStatement blockStatement = new ProcedureBlockStatement(this);
                    _bodyStatements[bodyLanguage] = blockStatement;
                    blockStatement.Statements.Add(selectStatement);
                    Procedure.InitializeSqlSelectBody(this, sqlSelectBody, blockStatement, bodyLanguage);
                }
                else
                {
                    // For bodies that are not SQL selects, the model view's persistence options
                    // are reduced to the bits in SnippetBodyOptions. This changes the model view
                    // itself, and later bodies and later runs see the reduced options.
                    _modelView.PersistenceOptions &= PersistenceViewsOptions.SnippetBodyOptions;
                }
                if (selectStatement != null)
                {
                    // DISTINCT is taken from the model view and applied to each select built here.
                    selectStatement.IsDistinct = _modelView.IsDistinct;
                }

                foreach (ViewProperty viewMappingProperty in _modelView.Properties)
                {
                    // Non-persistent properties produce no column, with one exception. A property
                    // typed as a lightweight entity is expanded into that entity's columns, even
                    // though it is itself non-persistent.
                    if (!viewMappingProperty.IsPersistent)
                    {
                        if (viewMappingProperty.ProjectEntity != null && viewMappingProperty.ProjectEntity.IsLightWeight)
                        {
                            AddAllEntityProperty(selectStatement, viewMappingProperty);
                        }
                        continue;
                    }
                    // Set-valued properties are skipped here; in expressions they are resolved as
                    // "Name.*" paths by CreateSelect.
                    if (viewMappingProperty.IsSet)
                    {
                        continue;
                    }

                    // if this property is linked to a property, then create the implicit relations
                    if (viewMappingProperty.ProjectProperty != null)
                    {
                        // first try with the source table
                        bool? result = null;
                        // The source table is tried first unless the property is a key and
                        // AutoBind is off, in which case only the entity table is tried.
                        // useForceColumnUpdate is true only when the source table is not the
                        // entity table, so default-value fallback columns are looked up only in
                        // that case.
                        if ((ModelView.PersistenceOptions & PersistenceViewsOptions.AutoBind) == PersistenceViewsOptions.AutoBind || !viewMappingProperty.ProjectProperty.IsKey)
                        {
                            result = AddPropertyColumns(selectStatement, SourceTable, viewMappingProperty, !SourceTable.IsEquivalent(ModelView.Entity.Table));
                            // null means a binary large object. The property gets no main columns
                            // and no further attempt is made, though metadata columns may already
                            // have been added.
                            if (result == null)   // binary
                            {
                                continue;
                            }
                        }
                        // else try with entity table - may add the constraint
                        if (result == null || (!result.Value && !ModelView.Entity.Table.IsEquivalent(SourceTable)))
                        {
                            // The entity table is tried when the source table was not tried, or
                            // when it yielded no columns and the entity table is a different
                            // table. For example, a key property with AutoBind off goes straight
                            // here.
                            result = AddPropertyColumns(selectStatement, ModelView.Entity.Table, viewMappingProperty, false);
                            if (result == null)   //binary
                            {
                                continue;
                            }
                            // Columns came from the entity table. If the source table is a
                            // different table, the select also needs a join from the source table
                            // to the entity table.
                            if (result == true)
                            {
                                // try adding the constraint only if needed
                                if (SourceTable.IsEquivalent(ModelView.Entity.Table))
                                {
                                    continue;
                                }
                                // The join uses the source table's foreign key to the entity
                                // table; HasConstraint keeps the same join from being added twice
                                // when several properties land here.
                                Constraint constraint = SourceTable.GetForeignKey(ModelView.Entity.Table, null);
                                if (ProcedureJoinStatement.HasConstraint(selectStatement.Joins, constraint))
                                {
                                    continue;
                                }
                                selectStatement.AddConstraint(constraint, null, AddConstraintOptions.None);
                                continue;
                            }
                        }
                    }
                    // Still no columns for this property on a select body, so its persistence
                    // expression, or failing that its expression, is translated instead.
                    if (selectStatement != null && viewMappingProperty.Columns.Count == 0)
                    {
                        // if it is an Expression, double check there is an expression to use
                        string persistenceExpression = viewMappingProperty.PersistenceExpression;
                        if (string.IsNullOrEmpty(persistenceExpression))
                        {
                            persistenceExpression = viewMappingProperty.Expression;
                        }
                        if (string.IsNullOrEmpty(persistenceExpression))
                        {
                            // A property with neither expression is reported through
                            // Project.Throw. If control comes back, the whole method returns,
                            // leaving the remaining properties and bodies untranslated.
                            Project.Throw(ModelView.Project, new CodeFluentException(viewMappingProperty, MessageResource.GetString(MessageResource.PropertyFromViewDefinesNothingPersistOnXImplementedInYZ, viewMappingProperty.Name, ModelView.Name, ModelView.Entity.ClrFullTypeName)));
                            return;
                        }
                        // The expression text is treated as an identifier path such as
                        // "Customer.Name" and resolved starting from the entity table.
                        QueryIdentifierExpression expressionStatement = new QueryIdentifierExpression(persistenceExpression);

                        // A temporary partial body, with an XML element built from the expression,
                        // gives the resolver a body context that points back to this view
                        // property.
                        SqlSelectBody expressionBody = new SqlSelectPartialBody(false, (QueryParser)null, null);
                        expressionBody.ViewProperty = viewMappingProperty;
                        XmlElement expressionElement = GalreTo.Model.Code.Body.CreateElement(viewMappingProperty, persistenceExpression, null, null, viewMappingProperty.Element);
                        expressionBody.Body = new GalreTo.Model.Code.Body(viewMappingProperty, 0, expressionElement);

                        ProcedureExpressionStatement resultStatement = null;
                        try
                        {
                            // CreateRelatedPropertyExpression returns null for names without a dot
                            // and for first segments that are not related properties; in those
                            // cases the code below falls back to source columns or snippets.
                            resultStatement = CreateRelatedPropertyExpression(selectStatement, viewMappingProperty, 0, expressionBody, expressionStatement, ModelView.Entity.Table, selectWithJoins, null, null, bodyLanguage);

                            // The temporary body node is removed from the view property right
                            // after resolution, so it does not stay in the property's children.
                            viewMappingProperty.ChildNodes.RecursiveRemoveNode(expressionBody.Body);
                            if (resultStatement != null && !SourceTable.IsEquivalent(ModelView.Entity.Table))
                            {
                                // A resolved path starts from the entity table, so when the source
                                // table differs a join from source to entity table is added.
                                selectStatement.AddConstraint(SourceTable.GetForeignKey(ModelView.Entity.Table, null), null, AddConstraintOptions.None);
                            }
                        }
                        catch (UnknownElementScriptException)
                        {
                            // With SkipNotPersistentErrors set, a path through a non-persistent
                            // property is ignored. resultStatement stays null, so the code
                            // continues with the source-column and snippet fallback below.
                            // Otherwise the exception propagates.
                            if ((ModelView.PersistenceOptions & PersistenceViewsOptions.SkipNotPersistentErrors) == PersistenceViewsOptions.SkipNotPersistentErrors)
                            {
                                 // skip it...
                            }
                            else
                            {
                                throw;
                            }
                        }
                        catch (CodeFluentSnippetException)
                        {
                            // Same pattern for unresolved names that also failed as snippets: with
                            // SkipSnippetErrors the property falls through to the source-column
                            // and snippet fallback, otherwise the error propagates.
                            if ((ModelView.PersistenceOptions & PersistenceViewsOptions.SkipSnippetErrors) == PersistenceViewsOptions.SkipSnippetErrors)
                            {
                                // skip it...
                            }
                            else
                            {
                                throw;
                            }
                        }
                        if (resultStatement != null)
                        {
                            // A property that resolves to several columns, such as a composite
                            // key, gets one view column per part. Each column is named as the
                            // property's persistence name, then the project separator character,
                            // then the key property's persistence name; with separator S,
                            // "Customer" and "Id" give "Customer" + S + "Id".
                            ProcedureMultipleExpressionStatement multiStatement = resultStatement as ProcedureMultipleExpressionStatement;
                            if (multiStatement != null)
                            {
                                // many columns, generate an alias for each column in the generated name
                                foreach (ProcedureExpressionStatement sub in multiStatement.Expressions)
                                {
                                    string name = viewMappingProperty.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar + sub.RefColumn.Column.KeyProperty.PersistenceName;
                                    ViewColumn tempViewColumnMapping = new ViewColumn(this, viewMappingProperty, sub, name);
                                    Columns.Add(tempViewColumnMapping);
                                    viewMappingProperty.Columns.Add(tempViewColumnMapping);
                                    CreateDefaultSelect(selectStatement, tempViewColumnMapping, sub.RefColumn.TableRef, null);
                                }
                            }
                            else
                            {
                                // A single resolved expression gets one column named by
                                // GetColumnName. It is selected from the table reference of the
                                // resolved column when there is one, and from the default table
                                // otherwise.
                                ViewColumn viewColumnMapping = new ViewColumn(this, viewMappingProperty, resultStatement, GetColumnName(SourceTable, viewMappingProperty));
                                Columns.Add(viewColumnMapping);
                                viewMappingProperty.Columns.Add(viewColumnMapping);
                                TableRef tableRef = null;
                                if (resultStatement.RefColumn != null)
                                {
                                    tableRef = resultStatement.RefColumn.TableRef;
                                }
                                CreateDefaultSelect(selectStatement, viewColumnMapping, tableRef, null);
                            }
                        }
                        else if (SourceTable != null)
                        {
                            // Last resort with a source table: the expression text is taken as the
                            // name of a source column. For example, "LastName" selects that column
                            // directly.
                            Column sourceColumn = SourceTable.Columns[persistenceExpression];
                            if (sourceColumn != null)
                            {
                                ViewColumn tempViewColumnMapping = new ViewColumn(this, viewMappingProperty, sourceColumn);
                                Columns.Add(tempViewColumnMapping);
                                viewMappingProperty.Columns.Add(tempViewColumnMapping);
                                if (selectStatement != null)
                                {
                                    CreateDefaultSelect(selectStatement, tempViewColumnMapping, null, null);
                                }
                            }
                            else
                            {
                                // else check it is a SQL snippet (inside of {})  

                                if ((ModelView.CheckLevel & CheckLevel.TreatPersistenceSnippetsAsError) != CheckLevel.TreatPersistenceSnippetsAsError)
                                {
                                    // default columns --> these are SQL expressions
                                    string expression = persistenceExpression;
                                    // Unless TreatPersistenceSnippetsAsError is set, the text
                                    // becomes a raw SQL snippet. A value wrapped in "<%" and "%>"
                                    // has two characters stripped from each end before raw names
                                    // are transformed: "<%Name%>" (length 8) gives Substring(2, 4)
                                    // = "Name".
                                    if (expression.StartsWith("<%") && expression.EndsWith("%>"))
                                    {
                                        expression = GalreTo.Model.Code.Body.TransformRawNames(viewMappingProperty.Project, ModelView, expression.Substring(2, expression.Length - 4), bodyLanguage);
                                    }

                                    ProcedureExpressionStatement statement = ProcedureExpressionStatement.CreateSnippet(this, expression, false, bodyLanguage);
                                    ViewColumn column = new ViewColumn(this, viewMappingProperty, statement, GetColumnName(SourceTable, viewMappingProperty));

                                    Columns.Add(column);
                                    viewMappingProperty.Columns.Add(column);

                                    CreateDefaultSelect(selectStatement, column, null, null);
                                }
                                else if ((ModelView.PersistenceOptions & PersistenceViewsOptions.ReportNotPersistentErrors) == PersistenceViewsOptions.ReportNotPersistentErrors)
                                {
                                    // When snippets are treated as errors, the property is
                                    // reported only if ReportNotPersistentErrors is set. Otherwise
                                    // it is left without columns and is marked non-persistent just
                                    // below.
                                    Project.Throw(ModelView.Project, new CodeFluentException(viewMappingProperty, MessageResource.GetString(MessageResource.PropertyFromViewXIsNotPersistentOnYImplementedInZ, viewMappingProperty.Name, ModelView.Name, ModelView.Entity.ClrFullTypeName)));
                                }
                            }
                        }
                    }
                    else if (selectStatement == null && viewMappingProperty.ProjectProperty == null)
                    {
                        // On a snippet body there is no select to bind into, so a property not
                        // tied to an entity property still gets a column backed by an empty
                        // expression statement. continue skips the non-persistent marking below.
                        ViewColumn viewColumn = new ViewColumn(this, viewMappingProperty, new ProcedureExpressionStatement(this), GetColumnName(SourceTable, viewMappingProperty));
                        Columns.Add(viewColumn);
                        viewMappingProperty.Columns.Add(viewColumn);
                        continue;
                    }

                    if (selectStatement != null && viewMappingProperty.Columns.Count == 0)
                    {
                        // A property that got no column on a select body is marked non-persistent
                        // with the events controller disabled around the change. This also makes
                        // later bodies skip the property, and it keeps CreateSelect from matching
                        // it in the where clause.
                        ModelView.Project.EventsController.Disable();
                        viewMappingProperty.IsPersistent = false;
                        ModelView.Project.EventsController.Enable();
                    }
                }

                // System columns (type name, row version, tracking) come from the root table of
                // the entity's hierarchy, because that is where these columns are read from.
                Table entityBaseTable = Entity.Table.RootTable;
                if (entityBaseTable != null)
                {
                    // Each system column is added only when its select option is set and, for row
                    // version and tracking, the model view's concurrency or tracking mode asks for
                    // it. CreateViewColumn returns null when the root table lacks the column,
                    // which leaves the property null.
                    if ((_modelView.PersistenceOptions & PersistenceViewsOptions.SelectTypeColumn) == PersistenceViewsOptions.SelectTypeColumn)
                    {
                        TypeNameColumn = CreateViewColumn(selectStatement, entityBaseTable.TypeNameColumn);
                    }
                    if ((_modelView.PersistenceOptions & PersistenceViewsOptions.SelectRowVersionColumn) == PersistenceViewsOptions.SelectRowVersionColumn && _modelView.ConcurrencyMode == ConcurrencyMode.Optimistic)
                    {
                        RowVersionColumn = CreateViewColumn(selectStatement, entityBaseTable.RowVersionColumn);
                    }
                    if ((_modelView.PersistenceOptions & PersistenceViewsOptions.SelectTrackColumn) == PersistenceViewsOptions.SelectTrackColumn && ((_modelView.TrackingModes & EntityTrackingModes.Time) == EntityTrackingModes.Time))
                    {
                        TrackCreationTimeColumn = CreateViewColumn(selectStatement, entityBaseTable.TrackCreationTimeColumn);
                        TrackLastWriteTimeColumn = CreateViewColumn(selectStatement, entityBaseTable.TrackLastWriteTimeColumn);
                    }
                    if ((_modelView.PersistenceOptions & PersistenceViewsOptions.SelectTrackUserColumn) == PersistenceViewsOptions.SelectTrackUserColumn && ((_modelView.TrackingModes & EntityTrackingModes.User) == EntityTrackingModes.User))
                    {
                        TrackCreationUserColumn = CreateViewColumn(selectStatement, entityBaseTable.TrackCreationUserColumn);
                        TrackLastWriteUserColumn = CreateViewColumn(selectStatement, entityBaseTable.TrackLastWriteUserColumn);
                    }


                    // add constraint between entity table and parent table
                    if (!entityBaseTable.IsEquivalent(Entity.Table))
                    {
                        // A derived entity's table must be joined to its root table. The foreign
                        // key is tried as it is and then in symmetric form. Only when both
                        // TryAddConstraint calls return null is AddConstraint called with the
                        // original constraint.
                        if (selectStatement != null)
                        {
                            Constraint constraint = Entity.Table.GetForeignKey(entityBaseTable, null);
                            if (selectStatement.TryAddConstraint(constraint, null, AddConstraintOptions.None) == null && selectStatement.TryAddConstraint(constraint.GetSymmetricConstraint(), null, AddConstraintOptions.None) == null)
                            {
                                selectStatement.AddConstraint(constraint, null, AddConstraintOptions.None);
                            }
                        }
                    }
                }

                // Where and order-by translation and Finish apply only to bodies that produced a
                // select statement.
                if (selectStatement != null)
                {
                    // Sql-Where
                    if (selectStatement != null && sqlSelectBody.Where != null)
                    {
                        // Unless SkipSqlWhere is set, the joins gathered while binding columns are
                        // cleared before the where clause is translated. The where clause is built
                        // in both cases.
                        bool skip = (_modelView.PersistenceOptions & PersistenceViewsOptions.SkipSqlWhere) == PersistenceViewsOptions.SkipSqlWhere;
                        if (!skip)
                        {
                            selectWithJoins.Joins.Clear();
                        }
                        // The where tree is translated against the source table at level 0, so
                        // bare names can first match the view's own properties.
                        selectStatement.Where = CreateSelect(selectStatement, null, 0, sqlSelectBody, sqlSelectBody.Where, SourceTable, selectWithJoins, null, null, bodyLanguage);

                        // Order-by arguments are applied only for partial select bodies, and only
                        // inside this branch, so a body without a where clause gets no ORDER BY
                        // from here.
                        SqlSelectPartialBody sqlSelectPartialBody = sqlSelectBody as SqlSelectPartialBody;
                        if (sqlSelectPartialBody != null)
                        {
                            SetOrderBy(selectStatement, sqlSelectPartialBody, selectWithJoins);
                        }
                    }

                    if (selectStatement != null)
                    {
                        // Finish is the last step for each select, after columns, joins, where and
                        // order-by are all in place.
                        selectStatement.Finish();
                    }
                }
            }
        }

        /// <summary>
        /// Appends one select item for a view column. With no fallback column, or with
        /// ForceColumnUpdate set, this is a plain item reading the column from tableRef. Otherwise
        /// it is a conditional item named after the view column. Its condition tests the view
        /// column for null and is paired with the fallback column's expression, and the view
        /// column's own expression forms the other branch.
        /// </summary>
        private void CreateDefaultSelect(ViewSelectStatement sqlSelectBody, ViewColumn viewColumn, TableRef tableRef, Column defaultFromColumn)
        {
            ProcedureSetStatement columnDefinition;
            if (defaultFromColumn == null || ((ModelView.PersistenceOptions & PersistenceViewsOptions.ForceColumnUpdate) == PersistenceViewsOptions.ForceColumnUpdate))
            {
                columnDefinition = new ProcedureSetStatement(sqlSelectBody, new TableRefColumn(viewColumn, tableRef));
            }
            else
            {
                // The condition and both branch expressions use the same tableRef, so the fallback
                // column is read from the same table reference as the view column.
                ProcedureIfStatement procifStatement = new ProcedureIfStatement(sqlSelectBody, ProcedureConditionStatement.CreateIsNull(sqlSelectBody, new TableRefColumn(viewColumn, tableRef)), new ProcedureExpressionStatement(sqlSelectBody, new TableRefColumn(defaultFromColumn, tableRef)));
                columnDefinition = new ProcedureSetStatement(sqlSelectBody, viewColumn.Name, procifStatement, new ProcedureExpressionStatement(sqlSelectBody, new TableRefColumn(viewColumn, tableRef)));
            }
            sqlSelectBody.Set.Add(columnDefinition);
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <param name="sourceTable">The source table.</param>
        /// <param name="viewMappingProperty">The view property.</param>
        /// <returns>The column name, or null to keep the source column name.</returns>
        private static string GetColumnName(Table sourceTable, ViewProperty viewMappingProperty)
        {
            // An explicit persistence name on the view property always wins.
            if (viewMappingProperty.HasPersistenceName)
            {
                return viewMappingProperty.PersistenceName;
            }

            string columnName;
            // For a property bound to an entity property over a source table, null is returned,
            // which keeps the source column's name. The one exception is a single underlying
            // column with a renamed view property. For example, view property "Label" bound to
            // "Name" gets the PersistenceName of "Label", while "Name" bound to "Name" gets null.
            if (viewMappingProperty.ProjectProperty != null && sourceTable != null)
            {
                columnName = null;
                TableColumnCollection properties = sourceTable.Columns.GetEntityColumns(viewMappingProperty.ProjectProperty);
                if (properties.Count == 1 && viewMappingProperty.ProjectProperty.Name != viewMappingProperty.Name)
                {
                    columnName = viewMappingProperty.PersistenceName;
                }
            }
            else
            {
                // A property with no entity property, or a call with no source table, always uses
                // the view property's persistence name.
                columnName = viewMappingProperty.PersistenceName;
            }
            return columnName;
        }

        /// <summary>
        /// Adds the property columns.
        /// </summary>
        /// <param name="selectStatement">The select statement.</param>
        /// <param name="mappingTable">The mapping table.</param>
        /// <param name="property">The property.</param>
        /// <param name="useForceColumnUpdate">if set to <c>true</c> [use force column update].</param>
        /// <returns>null for binary large objects; otherwise whether columns were added.</returns>
        private bool? AddPropertyColumns(ViewSelectStatement selectStatement, Table mappingTable, ViewProperty property, bool useForceColumnUpdate)
        {
            // Adds view columns for one view property from one table and returns a three-way
            // result. null means a binary large object. true means there is no select statement,
            // or the property now has at least one column. false means nothing was bound. A
            // property without an entity property adds nothing and gets the same true or false
            // test.
            if (property.ProjectProperty != null)
            {
                if (!property.ProjectProperty.IsBinaryLargeObject)
                {
                    TableColumnCollection columns = mappingTable.Columns.GetEntityColumns(property.ProjectProperty);
                    foreach (Column column in columns)
                    {
                        // A single-column property is named through GetColumnName; each part of a
                        // multi-column property keeps its table column name, so the names stay
                        // unique.
                        ViewColumn tempViewColumnMapping = new ViewColumn(this, property, column, (columns.Count == 1 ? GetColumnName(mappingTable, property) : column.Name));
                        Columns.Add(tempViewColumnMapping);
                        property.Columns.Add(tempViewColumnMapping);
                        if (selectStatement != null)
                        {

                            Column defaultFromColumn = null;
                            // When the source table is not the entity table, the fallback column
                            // is looked up by the same name in the entity table and then in each
                            // ascendant entity's table; the first table with that column wins.
                            if (useForceColumnUpdate)
                            {
                                defaultFromColumn = ModelView.Entity.Table.Columns[column.Name];
                                if (defaultFromColumn == null && ModelView.Entity.IsProjectDerived)
                                {
                                    foreach (Entity baseEntity in ModelView.Entity.Ascendants)
                                    {
                                        defaultFromColumn = baseEntity.Table.Columns[column.Name];
                                        if (defaultFromColumn != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            // A found fallback column turns the select item into the null-test
                            // conditional built by CreateDefaultSelect.
                            CreateDefaultSelect(selectStatement, tempViewColumnMapping, null, defaultFromColumn);
                        }
                        // if the column is expected to be returned, then tag it accordingly
                        if (column.IsRowVersion)
                        {
                            tempViewColumnMapping.IsRowVersion = true;
                        }
                        else if (column.IsTypeName)
                        {
                            tempViewColumnMapping.IsTypeName = true;
                        }
                        else if (column.IsTrackCreationTime)
                        {
                            tempViewColumnMapping.IsTrackCreationTime = true;
                        }
                        else if (column.IsTrackCreationUser)
                        {
                            tempViewColumnMapping.IsTrackCreationUser = true;
                        }
                        else if (column.IsTrackLastWriteTime)
                        {
                            tempViewColumnMapping.IsTrackLastWriteTime = true;
                        }
                        else if (column.IsTrackLastWriteUser)
                        {
                            tempViewColumnMapping.IsTrackLastWriteUser = true;
                        }
                    }
                }
                // Persistent metadata properties always add their columns from the view property's
                // entity table, not from mappingTable. This happens even for binary large objects,
                // before the null result is returned.
                foreach (Property metaDataProperty in property.ProjectProperty.MetaDataProperties)
                {
                    if (!metaDataProperty.IsPersistent)
                    {
                        continue;
                    }
                    TableColumnCollection columns2 = property.Entity.Table.Columns.GetEntityColumns(metaDataProperty);
                    foreach (Column column2 in columns2)
                    {
                        // These columns are built without the view property, yet they are still
                        // added to its Columns, so they count toward the result below.
                        ViewColumn viewColumnMapping2 = new ViewColumn(this, column2);
                        Columns.Add(viewColumnMapping2);
                        property.Columns.Add(viewColumnMapping2);
                        if (selectStatement != null)
                        {
                            CreateDefaultSelect(selectStatement, viewColumnMapping2, null, null);
                        }
                    }
                }
                if (property.ProjectProperty.IsBinaryLargeObject)
                {
                    return null;
                }
            }
            // The count includes columns left by earlier attempts and metadata columns. On a
            // snippet body (no select) the result is always true, so the entity table is never
            // tried afterwards.
            return selectStatement == null || property.Columns.Count != 0;
        }

        /// <summary>
        /// Creates a view column from a column and selects it.
        /// </summary>
        /// <param name="select">The select statement.</param>
        /// <param name="column">The column.</param>
        /// <returns>The view column, or null if column is null.</returns>
        private ViewColumn CreateViewColumn(ViewSelectStatement select, Column column)
        {
            // A missing system column on the root table simply yields no view column.
            if (column == null)
            {
                return null;
            }
            ViewColumn result = new ViewColumn(this, column);
            Columns.Add(result);
            // select it
            if (select != null)
            {
                CreateDefaultSelect(select, result, null, null);
            }
            // set options
            result.IsTypeName = column.IsTypeName;
            result.IsRowVersion = column.IsRowVersion;
            result.IsTrackCreationTime = column.IsTrackCreationTime;
            result.IsTrackCreationUser = column.IsTrackCreationUser;
            result.IsTrackLastWriteTime = column.IsTrackLastWriteTime;
            result.IsTrackLastWriteUser = column.IsTrackLastWriteUser;
            return result;
        }

        /// <summary>
        /// Sets the order by.
        /// </summary>
        /// <param name="lSQLSelect">The L SQL select.</param>
        /// <param name="lSQLSelectPartialBodyStatement">The Sql select partial body statement.</param>
        /// <param name="selectWithJoins">The joins.</param>
        private void SetOrderBy(ViewSelectStatement lSQLSelect, SqlSelectPartialBody lSQLSelectPartialBodyStatement, ProcedureWithJoinsStatement selectWithJoins)
        {
            // Resolves each ORDER BY argument against the select's items. An item matches when its
            // column name, or failing that its property name, equals the argument, compared
            // case-insensitively. For each non-matching item the argument is also tried as a
            // dotted path or enumeration value on this view. For "Name" that resolution returns
            // null, since there is no dot, so the scan goes on to later items.
            foreach (OrderByArgument argument in lSQLSelectPartialBodyStatement.OrderByArguments)
            {
                bool found = false;
                foreach (ProcedureSetStatement item in lSQLSelect.Set)
                {
                    if (string.Compare(item.LeftExpression.RefColumn.Column.Name, argument.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        // The order-by column reuses the item's existing column reference, so it
                        // points at the selected column rather than adding a new one.
                        lSQLSelect.OrderByColumns.Add(new OrderByColumn(item.LeftExpression.RefColumn, argument.Direction));
                        found = true;
                        break;
                    }
                    else if (item.LeftExpression.RefColumn.Column.Property != null && string.Compare(item.LeftExpression.RefColumn.Column.Property.Name, argument.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        lSQLSelect.OrderByColumns.Add(new OrderByColumn(item.LeftExpression.RefColumn, argument.Direction));
                        found = true;
                        break;
                    }
                    else if (!found)
                    {
                        // A resolved dotted path such as "Customer.Name" can add joins to the
                        // select and ends the scan for this argument.
                        ProcedureExpressionStatement resultStatement = ResolveDottedIdentifier(lSQLSelect, null, 0, lSQLSelectPartialBodyStatement, argument.Identifier, this, selectWithJoins, null, null, lSQLSelectPartialBodyStatement.Body != null ? lSQLSelectPartialBodyStatement.Body.Language : null);
                        if (resultStatement != null && resultStatement.RefColumn.Column != null)
                        {
                            lSQLSelect.OrderByColumns.Add(new OrderByColumn(resultStatement.RefColumn, argument.Direction));
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    // An argument that matched nothing is reported, and the remaining arguments
                    // are not processed.
                    Project.Throw(ModelView.Project, new CodeFluentException(ModelView, MessageResource.GetString(MessageResource.OrderByReferredInexistantColumnInXColumnXLinkedInstanceClassY, ModelView.Name, ModelView.Entity.ClrFullTypeName, argument.Identifier.Name)));
                    return;
                }
            }
        }

        /// <summary>
        /// Creates the select.
        /// </summary>
        /// <param name="parentSelectParametersStatement">The parent select parameters statement.</param>
        /// <param name="viewProperty">The view property.</param>
        /// <param name="level">The level.</param>
        /// <param name="parentOperatorStatement">The parent body statement.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="table">The table.</param>
        /// <param name="joins">The joins.</param>
        /// <param name="entityRelations">The entity relations.</param>
        /// <param name="constraint">The constraint.</param>
        /// <param name="language">The language.</param>
        /// <returns>The expression statement, or null.</returns>
        /// <exception cref="CodeFluentInternalException">CodeFluentInternalException</exception>
        private ProcedureExpressionStatement CreateSelect(ProcedureStatement parentSelectParametersStatement, ViewProperty viewProperty, int level, SqlSelectBody parentOperatorStatement, QueryExpression statement, Table table, ProcedureWithJoinsStatement joins, RelationCollection entityRelations, ProcedureJoinStatement constraint, string language)
        {
            // Translates a query expression tree into procedure expressions. Both subtrees are
            // translated first, for every node, and then the node itself is handled. Multi-column
            // operands are combined by the CreateFromMultiple helpers. null means "no expression",
            // and the And/Or cases use that to drop parts they cannot translate.
            if (statement == null)
            {
                return null;
            }
            ProcedureExpressionStatement leftStatement = CreateSelect(parentSelectParametersStatement, viewProperty, level, parentOperatorStatement, statement.Left, table, joins, entityRelations, constraint, language);
            ProcedureExpressionStatement rightStatement = CreateSelect(parentSelectParametersStatement, viewProperty, level, parentOperatorStatement, statement.Right, table, joins, entityRelations, constraint, language);

            ProcedureMultipleExpressionStatement multiLeftStatement = leftStatement as ProcedureMultipleExpressionStatement;
            ProcedureMultipleExpressionStatement multiRightStatement = rightStatement as ProcedureMultipleExpressionStatement;
            // If either side stands for several columns, such as a composite key, the operator is
            // applied through the matching CreateFromMultiple helper before the switch is reached.
            if (multiLeftStatement != null)
            {
                return multiRightStatement != null ? ProcedureExpressionStatement.CreateFromMultipleBoth(parentSelectParametersStatement, ProcedureBodyExtensions.ConvertOperatorType(statement.ExpressionType), multiLeftStatement, multiRightStatement, parentOperatorStatement) : ProcedureExpressionStatement.CreateFromMultipleLeft(parentSelectParametersStatement, ProcedureBodyExtensions.ConvertOperatorType(statement.ExpressionType), multiLeftStatement, rightStatement, parentOperatorStatement);
            }
            if (multiRightStatement != null)
            {
                return ProcedureExpressionStatement.CreateFromMultipleRight(parentSelectParametersStatement, ProcedureBodyExtensions.ConvertOperatorType(statement.ExpressionType), leftStatement, multiRightStatement, parentOperatorStatement);
            }
            switch (statement.ExpressionType)
            {
                case ExpressionType.Exists:
                    // EXISTS becomes an IS NOT NULL test on the left operand.
                    return ProcedureConditionStatement.CreateIsNotNull(parentSelectParametersStatement, leftStatement);

                case ExpressionType.In:
                    {
                        // IN gathers its candidates from the right side. A tuple contributes each
                        // of its elements, and any element that translates to null is dropped. Any
                        // other right-hand expression contributes a single candidate.
                        ProcedureInStatement result = new ProcedureInStatement(parentSelectParametersStatement, leftStatement);
                        QueryTupleExpression right = statement.Right as QueryTupleExpression;
                        if (right != null)
                        {
                            foreach (QueryExpression curStatement in right.Expressions)
                            {
                                ProcedureExpressionStatement curResult = CreateSelect(parentSelectParametersStatement, viewProperty, level, parentOperatorStatement, curStatement, table, joins, entityRelations, constraint, language);
                                if (curResult != null)
                                {
                                    result.Expressions.Add(curResult);
                                }
                            }
                        }
                        else
                        {
                            ProcedureExpressionStatement curResult = CreateSelect(parentSelectParametersStatement, viewProperty, level, parentOperatorStatement, statement.Right, table, joins, entityRelations, constraint, language);
                            if (curResult != null)
                            {
                                result.Expressions.Add(curResult);
                            }
                        }
                        return result;
                    }

                case ExpressionType.Value:
                    // The cast assumes that the parser always builds a QueryValueExpression for
                    // this type.
                    return new ProcedureExpressionStatement(parentSelectParametersStatement, ((QueryValueExpression)statement).Value);

                case ExpressionType.ParameterReference:
                    // Parameter references are rejected in persistent views; the error is reported
                    // and, if control comes back, no expression is produced.
                    Project.Throw(ModelView.Project, new CodeFluentException(this, MessageResource.GetString(MessageResource.PersistentViewXContainsParameterReferencesOnYImplementedIZ, Name, this.Entity.ClrFullTypeName)));
                    return null;

                case ExpressionType.Identifier:
                    QueryIdentifierExpression infoStatement = (QueryIdentifierExpression)statement;
                    // A plain name is resolved step by step: the view's own properties (only at
                    // level 0), then the table's entity properties up the inheritance chain, then
                    // the relation table's entities, column relations, column properties, column
                    // names and system parameters. A name that none of these resolve moves on to
                    // dotted-path and snippet handling.
                    if (infoStatement.Name.IndexOf('.') < 0)
                    {
                        if (level == 0)
                        {
                            // match on select properties ?
                            ViewProperty selectProperty = null;
                            // At top level, bare names first match the view's persistent, non-set
                            // properties, compared case-insensitively with the current UI culture.
                            // This lets where clauses refer to view property names.
                            foreach (ViewProperty property in ModelView.Properties)
                            {
                                if (property.IsPersistent && !property.IsSet && string.Compare(property.Name, infoStatement.Name, true, CultureInfo.CurrentUICulture) == 0)
                                {
                                    selectProperty = property;
                                    break;
                                }
                            }
                            if (selectProperty != null)
                            {
                                // InitializeColumns marks properties that got no columns as
                                // non-persistent before the where clause is built, so reaching
                                // zero columns here is treated as an internal error.
                                if (selectProperty.Columns.Count == 0)
                                {
                                    throw new CodeFluentInternalException();
                                }
                                if (selectProperty.Columns.Count == 1)
                                {
                                    return new ProcedureExpressionStatement(parentSelectParametersStatement, new TableRefColumn(selectProperty.Columns[0]));
                                }
                                ProcedureMultipleExpressionStatement multiStatement = new ProcedureMultipleExpressionStatement(parentSelectParametersStatement);
                                foreach (Column column in selectProperty.Columns)
                                {
                                    multiStatement.Expressions.Add(new ProcedureExpressionStatement(multiStatement, new TableRefColumn(column)));
                                }
                                return multiStatement;
                            }
                        }
                        // match on table properties ?
                        if (table.Entity != null)
                        {
                            Entity entity = table.Entity;
                            List<Constraint> entityConstraints = new List<Constraint>();
                            Property property;
                            // Walks up the entity hierarchy until the property is found or a
                            // non-derived entity is reached, recording one ascendant constraint
                            // per step. For example, with Manager deriving from Employee and
                            // "Salary" on Employee, one Manager-to-Employee constraint is recorded
                            // and the loop stops at Employee.
                            do
                            {
                                property = entity.Properties[infoStatement.Name];
                                if (!entity.IsProjectDerived)
                                {
                                    break;
                                }
                                if (property == null)
                                {
                                    entityConstraints.Add(entity.Table.GetAscendantConstraint(entity.BaseEntity.Table));
                                    entity = entity.BaseEntity;
                                }
                            }
                            while (property == null);
                            if (property != null)
                            {
                                if (!property.IsPersistent)
                                {
                                    // Non-persistent properties raise
                                    // UnknownElementScriptException, which InitializeColumns
                                    // swallows when SkipNotPersistentErrors is set.
                                    throw new UnknownElementScriptException(parentSelectParametersStatement, MessageResource.GetString(MessageResource.PropertyXIsNotPersistentInPersistentViewYImplementedInZ, property.DisplayName, ModelView.Name, this.Entity.ClrFullTypeName));
                                }
                                if (property.IsSet)
                                {
                                    // A set property is rewritten as "Name.*" and resolved as a
                                    // related path one level deeper.
                                    QueryIdentifierExpression tempStatement = new QueryIdentifierExpression(property.Name + ".*");
                                    return CreateRelatedPropertyExpression(parentSelectParametersStatement, viewProperty, level + 1, parentOperatorStatement, tempStatement, table, joins, entityRelations, constraint, language);
                                }

                                // Joins to the ascendant tables found during the walk are added
                                // before the property's column is referenced.
                                joins.AddAscendantsConstraints(entityConstraints, constraint);

                                // When no join is in progress and the property's table is not yet
                                // in the join list, a join to that table is created and tagged
                                // with the property.
                                if (constraint == null && joins.Tables[property.Columns[0].Table.Key] == null)
                                {
                                    constraint = joins.GetJoin(property.Columns[0].Table, entityConstraints);
                                    if (constraint != null)
                                    {
                                        constraint.Property = property;
                                    }
                                }
                                return ProcedureBodyExtensions.CreateRecordColumn(parentSelectParametersStatement, table, property, joins, constraint);
                            }
                        }
                        else
                        {
                            // A table without an entity is a relation table; a name equal to
                            // either side's entity name (ordinal, case-insensitive) selects that
                            // side's identifier columns.
                            if (string.Compare(table.Relation.RelatedEntity.Name, infoStatement.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return ProcedureBodyExtensions.CreateColumnIdentifierSelection(parentSelectParametersStatement, joins, table, table.Relation.RelatedEntity, null, constraint);

                            }
                            if (string.Compare(table.Relation.Entity.Name, infoStatement.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return ProcedureBodyExtensions.CreateColumnIdentifierSelection(parentSelectParametersStatement, joins, table, table.Relation.Entity, null, constraint);
                            }
                        }

                        // look for relations declared as property
                        foreach (Column column in table.Columns)
                        {
                            // Columns are scanned in table order. For each column the relation
                            // property names are checked first, then the column's property name,
                            // then the column name, all case-insensitively. The first hit wins.
                            foreach (Relation relation in column.Relations)
                            {
                                if (string.Compare(relation.Property.Name, infoStatement.Name, true, CultureInfo.CurrentCulture) == 0)
                                {
                                    return new ProcedureExpressionStatement(parentSelectParametersStatement, new TableRefColumn(column));
                                }
                            }
                            // else use column.Property ?
                            if (column.Property != null && string.Compare(column.Property.Name, infoStatement.Name, true, CultureInfo.CurrentCulture) == 0)
                            {
                                return new ProcedureExpressionStatement(parentSelectParametersStatement, new TableRefColumn(column));
                            }
                            // or column name
                            if (string.Compare(column.Name, infoStatement.Name, true, CultureInfo.CurrentCulture) == 0)
                            {
                                return new ProcedureExpressionStatement(parentSelectParametersStatement, new TableRefColumn(column));
                            }
                        }
                        // look for system parameters
                        ProcedureExpressionStatement systemResult = joins.GetExpression(parentSelectParametersStatement, infoStatement.Name);
                        if (systemResult != null)
                        {
                            return systemResult;
                        }
                    }
                    // Dotted names, and plain names that nothing above resolved, try
                    // related-property paths and then enumeration values; plain names return null
                    // there at once.
                    ProcedureExpressionStatement metaResult = ResolveDottedIdentifier(parentSelectParametersStatement, viewProperty, level, parentOperatorStatement, infoStatement, table, joins, entityRelations, constraint, language);
                    if (metaResult != null)
                    {
                        return metaResult;
                    }
                    try
                    {
                        // A name that still cannot be resolved is treated as a SQL snippet. If
                        // that also fails, a CodeFluentSnippetException carrying the check level
                        // is raised, which InitializeColumns swallows when SkipSnippetErrors is
                        // set.
                        return ProcedureExpressionStatement.CreateSnippet(parentSelectParametersStatement, infoStatement.Name, false, language);
                    }
                    catch (CodeFluentException)
                    {
                        throw new CodeFluentSnippetException(parentSelectParametersStatement, MessageResource.GetString(MessageResource.PropertyNameIsNotDefinedOnXImplementedInYCheckLevelZInViewW, infoStatement.Name, parentOperatorStatement.Body.DisplayName, parentOperatorStatement.Owner.ClrFullTypeName, ModelView.CheckLevel.ToString(), ModelView.Name));
                    }

                case ExpressionType.Or:
                    // An untranslatable side is dropped: for "A or B" with A unresolved, only B is
                    // kept. When both sides are null the result is null.
                    if (leftStatement == null)
                    {
                        return rightStatement;
                    }
                    return rightStatement == null ? leftStatement : new ProcedureExpressionStatement(parentSelectParametersStatement, ProcedureOperationType.Or, leftStatement, rightStatement);

                case ExpressionType.And:
                    // Same dropping rule as Or, so a partly untranslatable AND keeps its
                    // translatable side.
                    if (leftStatement == null)
                    {
                        return rightStatement;
                    }
                    return rightStatement == null ? leftStatement : new ProcedureExpressionStatement(parentSelectParametersStatement, ProcedureOperationType.And, leftStatement, rightStatement);

                // A tuple yields nothing on its own; its elements are handled by the IN case.
                case ExpressionType.Tuple:
                    return null;

                case ExpressionType.Not:
                case ExpressionType.Negate:

                case ExpressionType.Sum:
                case ExpressionType.Min:
                case ExpressionType.Max:
                case ExpressionType.Count:
                case ExpressionType.Average:
                    // Unary operators and aggregates take their operand from the right side. If it
                    // is missing, the operation is dropped; otherwise the right operand is passed
                    // before the left.
                    if (rightStatement == null)
                    {
                        return null;
                    }
                    return new ProcedureExpressionStatement(parentSelectParametersStatement, ProcedureBodyExtensions.ConvertOperatorType(statement.ExpressionType), rightStatement, leftStatement);

                case ExpressionType.Equals:
                case ExpressionType.NotEquals:
                case ExpressionType.IsGreaterThan:
                case ExpressionType.IsGreaterThanOrEqualTo:
                case ExpressionType.IsLesserThan:
                case ExpressionType.IsLesserThanOrEqualTo:
                case ExpressionType.StartsWith:
                case ExpressionType.BitwiseAnd:
                case ExpressionType.BitwiseOr:
                case ExpressionType.Contains:
                case ExpressionType.FreeText:

                case ExpressionType.Add:
                case ExpressionType.Substract:
                case ExpressionType.Multiply:
                case ExpressionType.Divide:
                    // Binary comparisons and arithmetic need both operands. If either one is
                    // missing, the whole operation is dropped and null is returned, which And/Or
                    // then leave out.
                    if (leftStatement == null || rightStatement == null)
                    {
                        return null;
                    }
                    ProcedureOperationType operationType = ProcedureBodyExtensions.ConvertOperatorType(statement.ExpressionType);
                    return new ProcedureExpressionStatement(parentSelectParametersStatement, operationType, leftStatement, rightStatement);

                default:
                    // Expression types not listed above are treated as internal errors.
                    throw new CodeFluentInternalException("Unknown expression type " + statement.ExpressionType);
            }
        }

        /// <summary>
        /// Resolves a dotted identifier as a related property or an enumeration value.
        /// </summary>
        /// <param name="currentStatement">The current statement.</param>
        /// <param name="viewProperty">The view property.</param>
        /// <param name="level">The level.</param>
        /// <param name="parentStatement">The parent body statement.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="table">The table.</param>
        /// <param name="joins">The joins.</param>
        /// <param name="entityRelations">The entity relations.</param>
        /// <param name="constraint">The constraint.</param>
        /// <param name="language">The language.</param>
        /// <returns>The expression statement, or null.</returns>
        private ProcedureExpressionStatement ResolveDottedIdentifier(ProcedureStatement currentStatement, ViewProperty viewProperty, int level, SqlSelectBody parentStatement, QueryIdentifierExpression statement, Table table, ProcedureWithJoinsStatement joins, RelationCollection entityRelations, ProcedureJoinStatement constraint, string language)
        {
            // A related-property path is tried first and an enumeration value second. For example,
            // "Customer.Name" resolves through the Customer relation, while "Color.Red" reaches
            // the enumeration lookup only if Color is not a related property.
            ProcedureExpressionStatement result = CreateRelatedPropertyExpression(currentStatement, viewProperty, level, parentStatement, statement, table, joins, entityRelations, constraint, language);
            if (result != null)
            {
                return result;
            }
            
            result = ParseEnumerationValue(currentStatement, statement, table);
            if (result != null)
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Parses the enumerations.
        /// </summary>
        /// <param name="selectStatement">The select statement.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="table">The table.</param>
        /// <returns>The expression statement, or null.</returns>
        private static ProcedureExpressionStatement ParseEnumerationValue(ProcedureStatement selectStatement, QueryIdentifierExpression statement, Table table)
        {
            // The name is first split at its first dot, with the type name before it and the value
            // after. If no enumeration is found, it is split at its last dot so that qualified
            // type names work: "Ns.Color.Red" tries type "Ns" and then type "Ns.Color" with value
            // "Red".
            int pos = statement.Name.IndexOf('.');
            if (pos <= 0)
            {
                return null;
            }
            string leftString = statement.Name.Substring(pos + 1);
            string typeName = statement.Name.Substring(0, pos);
            // Types are looked up in the project of the table's entity, so this path needs a table
            // with an entity.
            Enumeration enumeration = table.Entity.Project.Types.Find(typeName) as Enumeration;
            if (enumeration == null)
            {
                pos = statement.Name.LastIndexOf('.');
                if (pos <= 0)
                {
                    return null;
                }
                typeName = statement.Name.Substring(0, pos);
                enumeration = table.Entity.Project.Types.Find(typeName) as Enumeration;
                if (enumeration == null)
                {
                    return null;
                }
                leftString = statement.Name.Substring(pos + 1);
            }
            EnumerationValue value = enumeration.Values[leftString];
            if (value == null)
            {
                // An unknown value of a known enumeration is reported, naming the statement when
                // it has a name. If control comes back, the raw value text is returned as the
                // expression.
                string name = selectStatement.Name;
                if (string.IsNullOrEmpty(name))
                {
                    Project.Throw(table.Entity.Project, new CodeFluentException(table, MessageResource.GetString(MessageResource.EnumerationValueXIsNotDefinedForTypeYImplemented, leftString, enumeration.DisplayName)));
                }
                else
                {
                    Project.Throw(table.Entity.Project, new CodeFluentException(table, MessageResource.GetString(MessageResource.EnumerationValueXIsNotDefinedForTypeYImplementedIZ, leftString, enumeration.DisplayName, name)));
                }
                return new ProcedureExpressionStatement(selectStatement, leftString);
            }
            // A known value is emitted as its typed value rather than its name.
            return new ProcedureExpressionStatement(selectStatement, value.TypedValue);
        }

        /// <summary>
        /// Creates the expression of a property reached through a relation.
        /// </summary>
        /// <param name="currentStatement">The current statement.</param>
        /// <param name="viewProperty">The view property.</param>
        /// <param name="level">The level.</param>
        /// <param name="parentStatement">The parent body statement.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="table">The table.</param>
        /// <param name="joins">The joins.</param>
        /// <param name="entityRelations">The entity relations.</param>
        /// <param name="constraint">The constraint.</param>
        /// <param name="language">The language.</param>
        /// <returns>The expression statement, or null.</returns>
        private ProcedureExpressionStatement CreateRelatedPropertyExpression(ProcedureStatement currentStatement, ViewProperty viewProperty, int level, SqlSelectBody parentStatement, QueryIdentifierExpression statement, Table table, ProcedureWithJoinsStatement joins, RelationCollection entityRelations, ProcedureJoinStatement constraint, string language)
        {
            // Resolves "Property.Rest" by taking the first segment as a property of the table's
            // entity, including inherited properties. The query then follows that property's
            // relation to the related table, adding the needed joins, and resolves the rest of the
            // name there one level deeper. It returns null when there is no dot, when the property
            // is unknown, or when the property has no relations.
            int pos = statement.Name.IndexOf('.');
            if (pos <= 0)
            {
                return null;
            }
            string leftString = statement.Name.Substring(0, pos);
            Property property = table.Entity.AllProperties[leftString];
            if (property == null)
            {
                return null;
            }

            if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
            {
                // Lightweight entity properties have no table to join, so the rest of the path is
                // resolved against the property's lightweight entity directly.
                return ProcedureBodyExtensions.CreateLightWeightPropertyExpression(currentStatement, property, statement.Name.Substring(pos + 1));
            }

            if (!property.IsPersistent)
            {
                throw new UnknownElementScriptException(currentStatement, MessageResource.GetString(MessageResource.PropertyXIsNotPersistentInPersistentViewYImplementedInZ, property.DisplayName, ModelView.Name, this.Entity.ClrFullTypeName));
            }
            if (property.Relations.Count == 0)
            {
                return null;
            }

            // A property declared on an ascendant entity first needs a join from this entity's
            // table to that ascendant's table.
            if (!property.Entity.IsEquivalent(table.Entity))
            {
                Constraint matchingAscendancyConstraint = table.Entity.Table.GetAscendantConstraint(property.Entity.Table);
                joins.AddViewConstraints(matchingAscendancyConstraint, constraint, AddConstraintOptions.None);
                joins.AddConstraint(matchingAscendancyConstraint, constraint, AddConstraintOptions.None);
            }

            QueryIdentifierExpression partialStatement = new QueryIdentifierExpression(statement.Name.Substring(pos + 1));

            Relation foundRelation = property.ProjectRelation;
            Table nextTable = foundRelation.RelatedEntity.Table;
            // Joins are added automatically when there is no view property, or when the view
            // property has the AutoJoins bind option. Otherwise the path is resolved without
            // adding joins and with the incoming constraint unchanged.
            bool useAutoJoins = viewProperty == null || (viewProperty.BindOptions & ViewPropertyBindOptions.AutoJoins) == ViewPropertyBindOptions.AutoJoins;
            bool joined = false;
            if (useAutoJoins)
            {
                // Join search order: a many-to-many relation joins through AddJoin. Otherwise the
                // related table's foreign key for the symmetric relation is used. Failing that,
                // the property's own table's foreign key for this relation is used, with a
                // reference join. If none of these applies, an internal error is raised.
                if (foundRelation.RelationType == RelationType.ManyToMany)
                {
                    constraint = joins.AddJoin(0, foundRelation, constraint, AddConstraintOptions.None, false);
                    joined = true;
                }
                if (!joined)
                {
                    foreach (Constraint foreignKey in nextTable.Constraints)
                    {
                        if (foreignKey.ConstraintType == ConstraintType.ForeignKey && foreignKey.Relation != null && foreignKey.Relation.IsEquivalent(foundRelation.SymmetricRelation))
                        {
                            joins.AddViewConstraints(foreignKey, constraint, AddConstraintOptions.None);
                            constraint = joins.AddConstraint(foreignKey, constraint, AddConstraintOptions.ExcludeSafeRelations | AddConstraintOptions.FromDirectSource);
                            if (constraint != null)
                            {
                                constraint.Property = property;
                            }
                            joined = true;
                            break;
                        }
                    }
                }
                if (!joined)
                {
                    foreach (Constraint foreignKey in property.Entity.Table.Constraints)
                    {
                        if (foreignKey.ConstraintType == ConstraintType.ForeignKey && foundRelation.IsEquivalent(foreignKey.Relation))
                        {
                            joins.AddViewConstraints(foreignKey, constraint, AddConstraintOptions.None);
                            constraint = joins.AddConstraint(foreignKey, constraint, AddConstraintOptions.ExcludeSafeRelations | AddConstraintOptions.FromDirectSource);
                            if (constraint != null)
                            {
                                constraint.Property = property;
                            }
                            ProcedureJoinStatement.CreateReferenceJoin(foreignKey, constraint);
                            joined = true;
                            break;
                        }
                    }
                }
                if (!joined)
                {
                    throw new CodeFluentInternalException();
                }
            }
            // entityRelations records every relation crossed along the path. It is created on the
            // first hop and passed down the recursion.
            if (entityRelations == null)
            {
                entityRelations = new RelationCollection();
            }

            entityRelations.Add(foundRelation);

            ProcedureExpressionStatement result;
            // If nothing follows the dot, the property's own name is resolved against the related
            // table. Otherwise the remainder is resolved there. Either way the level is raised, so
            // the view-property matching done at level 0 no longer applies.
            if (partialStatement.Name.Trim().Length == 0)
            {
                result = CreateSelect(currentStatement, viewProperty, level + 1, parentStatement, new QueryIdentifierExpression(property.Name), nextTable, joins, entityRelations, constraint, language);
            }
            else
            {
                result = CreateSelect(currentStatement, viewProperty, level + 1, parentStatement, partialStatement, nextTable, joins, entityRelations, constraint, language);
            }
            return result;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the model view.
        /// </summary>
        /// <value>The model view.</value>
        [Category("Model")]
        [DisplayName("Model View")]
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        public GalreTo.Model.View ModelView
        {
            get
            {
                return _modelView;
            }
            set
            {
                // Only a real change rebuilds the view. A new model view gets this view as its
                // PersistenceView, and columns and body statements are then recomputed. Setting
                // null clears the body statements but leaves the existing Columns.
                if (_modelView != value)
                {
                    _modelView = value;
                    if (_modelView != null)
                    {
                        _modelView.PersistenceView = this;
                    }
                    InitializeColumns();
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the entity related with this view.
        /// </summary>
        /// <value>The entity.</value>
        public override Entity Entity
        {
            get
            {
                // The entity always comes from the model view, so a view without a model view has
                // no entity.
                return ModelView == null ? null : ModelView.Entity;
            }
        }

        /// <summary>
        /// Gets or sets the source table.
        /// </summary>
        /// <value>The source table.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("Source Table")]
        public Table SourceTable
        {
            get
            {
                // Without a model view the fallback reads Entity, which is also null then, so the
                // source table is null as well.
                if (_modelView != null)
                {
                    return _modelView.SourceTable;
                }
                return Entity == null ? null : Entity.Table;
            }
        }
        
        /// <summary>
        /// Gets the name of the target create user column.
        /// </summary>
        /// <value>The name of the target create user column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("TrackCreationUser Column")]
        public new ViewColumn TrackCreationUserColumn
        {
            get
            {
                // The base class stores a column; casting it to ViewColumn assumes it was set
                // through this view's setter, which only accepts view columns.
                return (ViewColumn)base.TrackCreationUserColumn;
            }
            internal set
            {
                base.TrackCreationUserColumn = value;
            }
        }

        /// <summary>
        /// Gets the name of the target last write user column.
        /// </summary>
        /// <value>The name of the target last write user column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("TrackLastWriteUse Column")]
        public new ViewColumn TrackLastWriteUserColumn
        {
            get
            {
                // Same cast as the other system columns; InitializeColumns sets it only when
                // SelectTrackUserColumn is set and the model view tracks users.
                return (ViewColumn)base.TrackLastWriteUserColumn;
            }
            internal set
            {
                base.TrackLastWriteUserColumn = value;
            }
        }

        /// <summary>
        /// Gets the name of the target last write time column.
        /// </summary>
        /// <value>The name of the target last write time column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("TrackLastWriteTime Column")]
        public new ViewColumn TrackLastWriteTimeColumn
        {
            get
            {
                // Set by InitializeColumns only when SelectTrackColumn is set and time tracking is
                // enabled; otherwise it keeps whatever the base holds.
                return (ViewColumn)base.TrackLastWriteTimeColumn;
            }
            internal set
            {
                base.TrackLastWriteTimeColumn = value;
            }
        }

        /// <summary>
        /// Gets the name of the target create time column.
        /// </summary>
        /// <value>The name of the target create time column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("TrackCreationTime Column")]
        public new ViewColumn TrackCreationTimeColumn
        {
            get
            {
                // Set together with the last write time column, under the same option and
                // tracking-mode check.
                return (ViewColumn)base.TrackCreationTimeColumn;
            }
            internal set
            {
                base.TrackCreationTimeColumn = value;
            }
        }

        /// <summary>
        /// Gets the name of the target row version column.
        /// </summary>
        /// <value>The name of the target row version column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("RowVersion Column")]
        public new ViewColumn RowVersionColumn
        {
            get
            {
                // Set only when SelectRowVersionColumn is set and the model view uses optimistic
                // concurrency.
                return (ViewColumn)base.RowVersionColumn;
            }
            internal set
            {
                base.RowVersionColumn = value;
            }
        }

        /// <summary>
        /// Gets the name of the target type name column.
        /// </summary>
        /// <value>The name of the target type name column.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("TypeName Column")]
        public new ViewColumn TypeNameColumn
        {
            get
            {
                // Set only when SelectTypeColumn is set; it is null when the root table has no
                // type name column.
                return (ViewColumn)base.TypeNameColumn;
            }
            internal set
            {
                base.TypeNameColumn = value;
            }
        }

        /// <summary>
        /// Gets the body statements.
        /// </summary>
        /// <value>The body statements.</value>
        [ModelLevel(ModelLevel.ApplicationAdministrator)]
        [Category("Persistence")]
        [DisplayName("Body Statements")]
        public ProcedureStatement[] BodyStatements
        {
            get
            {
                // Returns a new array of the statements, in the dictionary's enumeration order, so
                // callers cannot change the stored set through it.
                return ConvertUtilities.ToArray<ProcedureStatement>(_bodyStatements.Values);
            }
        }

        /// <summary>
        /// Gets the body statements.
        /// </summary>
        /// <value>The body statements.</value>
        [Browsable(false)]
        public KeyValuePair<string, ProcedureStatement>[] BodyStatementsPairs
        {
            get
            {
                // Same snapshot as BodyStatements, but keeping each language key, such as
                // "Default", next to its statement.
                return ConvertUtilities.ToArray<KeyValuePair<string, ProcedureStatement>>(_bodyStatements);
            }
        }

        /// <summary>
        /// Gets the body statement.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>The body statement for the language, or the default one.</returns>
        public ProcedureStatement GetBodyStatement(string language)
        {
            // An empty language means the "Default" entry.
            if (string.IsNullOrEmpty(language))
            {
                language = "Default";
            }

            ProcedureStatement result;
            if (_bodyStatements.TryGetValue(language, out result))
            {
                return result;
            }

            // A specific language without its own statement falls back to the "Default" statement.
            // Languages that Body classifies as unspecified return null instead.
            if (!GalreTo.Model.Code.Body.IsUnspecifiedLanguage(language))
            {
                return GetBodyStatement("Default");
            }
            return null;
        }

        #endregion
        #region ModelObject Members

        /// <summary>
        /// Naming hook that reads the model view from the "View" entry Create puts into the context
        /// and returns its PersistenceName. A missing or wrongly typed entry is an internal error.
        /// </summary>
        internal override string GetName(IDictionary context)
        {
            GalreTo.Model.View mapping = context["View"] as GalreTo.Model.View;
            if (mapping == null)
            {
                throw new CodeFluentInternalException();
            }
            return mapping.PersistenceName;
        }

        /// <summary>
        /// When overridden in a derived class, gets the pool of additional elements.
        /// </summary>
        protected override XmlElement[] GetElements()
        {
            // The view's XML elements are those of its model view, which this cast requires to
            // implement IXmlElementOwner.
            return ((IXmlElementOwner)ModelView).Elements;
        }
        #endregion

    }
}
