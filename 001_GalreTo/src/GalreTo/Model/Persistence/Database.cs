/*
 * Derives and holds the persistence model of a project: tables, views, constraints, stored
 * procedures and procedure packages. BuildModel turns persistent entities into tables, adds
 * ascendency foreign keys, unique constraints and indexes, creates tables for relations, assigns
 * table short names, then resolves queued foreign keys in rounds until none remain.
 * BuildProcedures and BuildViews then read the resulting tables and the project's entities to add
 * procedures and views; each of these loops over Tables, so each yields table-based output only
 * for tables already built. UpdateWrapper repeats the table part of BuildModel for one entity, and
 * GetProcedures selects the procedures that match a body language.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// This class represents a CodeFluent database model.
    /// </summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [ModelPropertyTab]
    [DebuggerDisplay("{DisplayName}")]
    public class Database : INodeInfo, IDisplayNamedObject, IXmlElementOwner, IXmlLineInfo
	{
        #region Fields
        /// <summary>
        /// Each collection field is assigned once in the constructor and only through a private
        /// setter, so the references stay fixed for the life of the database.
        /// </summary>
        private ProcedurePackageCollection packages;
        private ProcedureCollection procedures;
        private TableCollection tables;
        private ViewCollection views;
        private ConstraintCollection constraints;
        private Project project;
		#endregion

        #region Constructors
        /// <summary>
        /// Constraints gets a null owner, so inserting into this database-wide collection neither
        /// sets a constraint's Table nor adds the constraint again; Project is assigned before the
        /// table and view collections receive this database.
        /// </summary>
        internal Database(Project project)
		{
            this.Packages = new ProcedurePackageCollection();
            this.Procedures = new ProcedureCollection();
            this.Constraints = new ConstraintCollection(null);
            this.Project = project;
            this.Tables = new TableCollection(this);
            this.Views = new ViewCollection(this);
        }
        #endregion

        #region Methods (public)


        /// <summary>
        /// Gets store procedures matching the specified language.
        /// </summary>
        public ProcedureCollection GetProcedures(string language)
        {
            // An unspecified language falls back to "C#", so the comparisons below run against
            // that value.
            if (Body.IsUnspecifiedLanguage(language)) language = "C#";

            ProcedureCollection procedures = new ProcedureCollection();
            Dictionary<Method, Procedure> bodies = new Dictionary<Method, Procedure>();

            foreach (Procedure procedure in Procedures)
            {
                // Procedures without a method or a method body are kept whatever language was
                // asked for.
                if (procedure.Method == null || procedure.MethodBody == null)
                {
                    procedures.Add(procedure);
                    continue;
                }

                // Skips bodies that name a language when the requested language is unspecified.
                if (Body.IsUnspecifiedLanguage(language) && !Body.IsUnspecifiedLanguage(procedure.MethodBody.Language))
                {
                    continue;
                }

                // Languages are compared case-insensitively with the current culture; a body is
                // skipped only when both languages are specified and differ, so bodies with an
                // unspecified language pass on to the conflict check.
                if (String.Compare(language, procedure.MethodBody.Language, true, CultureInfo.CurrentCulture) != 0 && !Body.IsUnspecifiedLanguage(language) && !Body.IsUnspecifiedLanguage(procedure.MethodBody.Language))
                {
                    continue;
                }

                // we do not need more validation since method interface is already validated.

                Procedure toConflict;

                // Only one procedure per method is kept. The first one seen wins unless a later
                // one matches the requested language exactly; for example, with "C#" requested, a
                // language-neutral body followed by a "c#" body ends with the "c#" body kept,
                // while the reverse order keeps the first one.
                if (bodies.TryGetValue(procedure.Method, out toConflict))
                {
                    if (String.Compare(language, procedure.MethodBody.Language, true, CultureInfo.CurrentCulture) == 0)
                    {
                        // use this one instead, since choosen language is stronger.
                        bodies[procedure.Method] = procedure;
                    }
                }
                else
                {
                    bodies.Add(procedure.Method, procedure);
                }
            }
            // Chosen method bodies are appended after the method-less procedures, in the
            // dictionary's enumeration order.
            foreach (Procedure body in bodies.Values)
            {
                procedures.Add(body);
            }
            return procedures;
        }
		#endregion

        #region Methods (internal)

        internal void UpdateWrapper(Entity entity)
        {
            // A non-persistent entity gets no table but is still advanced to the Tables inference
            // step.
            if (entity.IsPersistent == false)
            {
                entity.InferenceStep = ImportStep.Tables;
                return;
            }
            
            entity.ManageWrapper();
            
            List<PendingForeignKey> foreignKeyConstraints = new List<PendingForeignKey>();
            
            // Each call builds its name table in a fresh case-insensitive Hashtable and collects
            // foreign keys it cannot yet create into foreignKeyConstraints.
            Table table = Table.CreateFromEntity(this, 0, new Hashtable(StringComparer.CurrentCultureIgnoreCase), foreignKeyConstraints, entity);
            // Ascendency foreign keys, unique constraints and indexes are built right after the
            // table exists, before its columns are sorted and before relation tables are added.
            table.CreateAscendencyForeignKeys(0);
            
            // build MUST called for tables who have no columns and have been directly added trough API,
            // since if upper level does not call build method, table columns and constraints are not valid
            table.CreateUniqueConstraints();

            // rebuild indexes.
            table.CreateIndexes();

            table.Columns.Sort();

            foreach (Relation relation in entity.Relations)
            {
                // Reversed relations are skipped, so each relation pair is processed from its
                // non-reversed side only.
                if (relation.RelationOrigin == RelationOrigin.Reversed) continue;
                if (relation.IsPersistent == false) continue;

                // we do not create database structures for many to many relations
                if (relation.RelationType == RelationType.ManyToMany && relation.SymmetricRelation.PersistenceNameSpecified)
                {
                    // A many-to-many relation is skipped when its symmetric relation has a
                    // persistence name specified.
                    continue;
                }

                // Only relations without a table yet get one, which keeps a repeated call from
                // creating the same relation table twice.
                if (relation.Table == null)
                {
                    Table.CreateFromRelation(this, 0, new Hashtable(StringComparer.CurrentCultureIgnoreCase), foreignKeyConstraints, relation);
                }
            }

            // Pending foreign keys are created in rounds: each Create may queue further pending
            // keys into the next round's list, and the loop stops at the first round that queues
            // none.
            while (foreignKeyConstraints.Count > 0)
            {
                List<PendingForeignKey> newOneToManyConstraints = new List<PendingForeignKey>();

                foreach (PendingForeignKey constraint in foreignKeyConstraints)
                {
                    constraint.Create(this, 0, newOneToManyConstraints);
                }
                foreignKeyConstraints = newOneToManyConstraints;
            }

            // The database-wide constraint list is sorted once all foreign keys of this pass have
            // been added.
            Constraints.Sort();

            // Columns of foreign keys backed by a relation are added to the table's columns after
            // the sort above.
            foreach (Constraint constraint in table.ForeignKeys)
            {
                if (constraint.Relation != null)
                {
                    foreach (Column column in constraint.Columns)
                    {
                        table.Columns.Add(column);
                    }
                }
            }
            // The entity is marked at the Tables step only after its table, relations and foreign
            // keys are done.
            entity.InferenceStep = ImportStep.Tables;
        }
        
        internal void BuildModel()
        {
            // One list of pending foreign keys is shared by the entity pass and the relation pass,
            // so keys queued by either are resolved together below.
            List<PendingForeignKey> foreignKeyConstraints = new List<PendingForeignKey>();

            // Progress is reported to the project with a percentage and a label.
            this.Project.OnLoadingEvent(20, "Initializing the table(s)");
            foreach (Entity entity in Project.Entities)
            {
                if (entity.IsPersistent)
                {
                    // The wrapper is repaired from configuration before ManageWrapper runs and
                    // before the table is created from the entity.
                    entity.RepairWrapperFromConfiguration(ImportStep.ProjectTypes);
                    entity.ManageWrapper();
                    Table.CreateFromEntity(this, 0, new Hashtable(StringComparer.CurrentCultureIgnoreCase), foreignKeyConstraints, entity);
                }
            }

            // build schema relative constraints 
            foreach (Table table in Tables)
            {
                // Runs on every table in Tables, including any added before BuildModel, and sorts
                // each table's columns after its constraints and indexes are built.
                table.CreateAscendencyForeignKeys(0);

                // build method MUST be called when tables has no columns and constraints have been directly added since
                // we are building our primary model for non generated code based on classes directly rather than tables stored on cfg file.
                table.CreateUniqueConstraints();

                // rebuild indexes.
                table.CreateIndexes();

                table.Columns.Sort();
            }

            this.Project.OnLoadingEvent(40, "Initializing the relations");

            foreach (Entity entity in Project.Entities)
            {
                // Relations of non-persistent entities get no tables.
                if (entity.IsPersistent == false) continue;

                foreach (Relation relation in entity.Relations)
                {
                    if (relation.RelationOrigin == RelationOrigin.Reversed) continue;
                    if (relation.IsPersistent == false) continue;

                    // we do not create database structures for many to many relations
                    if (relation.RelationType == RelationType.ManyToMany && relation.SymmetricRelation.PersistenceNameSpecified)
                    {
                        continue;
                    }

                    // Relation tables are created only after all entity tables exist and have
                    // their constraints and indexes.
                    if (relation.Table == null)
                    {
                        Table.CreateFromRelation(this, 0, new Hashtable(StringComparer.CurrentCultureIgnoreCase), foreignKeyConstraints, relation);
                    }
                }
            }
            
            // build short names using tables placed in their schemas.
            BuildTableShortNames();

            // Short names are assigned before the pending foreign keys are created.
            this.Project.OnLoadingEvent(60, "Initializing the table(s) keys");
            // Same round-based resolution as in UpdateWrapper: new pending keys queued by Create
            // are processed in the next round until a round queues none.
            while (foreignKeyConstraints.Count > 0)
            {
                List<PendingForeignKey> newOneToManyConstraints = new List<PendingForeignKey>();

                foreach (PendingForeignKey constraint in foreignKeyConstraints)
                {
                    constraint.Create(this, 0, newOneToManyConstraints);
                }
                foreignKeyConstraints = newOneToManyConstraints;
            }

            // Sorted after every foreign key has been created and before relation columns are
            // merged into tables.
            Constraints.Sort();

            // for foreign keys constraints, build related columns collection, very
            // important for programmatic manipulation, thoug not mandatory for a .cfg file
            this.Project.OnLoadingEvent(46, "Updating model");
            foreach (Table table in Tables)
            {
                // for foreign keys constraints, build related columns collection, very
                // important for programmatic manipulation, thoug not mandatory for a .cfg file
                foreach (Constraint constraint in table.ForeignKeys)
                {
                    if (constraint.Relation != null)
                    {
                        foreach (Column column in constraint.Columns)
                        {
                            table.Columns.Add(column);
                        }
                    }
                }
            }

            // Every entity, persistent or not, is advanced to the Tables inference step.
            foreach (Entity entity in Project.Entities)
            {
                entity.InferenceStep = ImportStep.Tables;
            }
        }

        /// <summary>
        /// Computes short names for all tables in one batch; a table's schema is appended to its
        /// name after ".t", so a table named Order in schema Sales is passed in as "Order.tSales".
        /// </summary>
        private void BuildTableShortNames()
        {
            List<string> tableNames = new List<string>();

            // escape schema to short names.
            foreach (Table table in Tables)
            {
                string tableName = table.Name;

                if (string.IsNullOrEmpty(table.Schema) == false)
                {
                    tableName = tableName + ".t" + table.Schema;
                }
                tableNames.Add(tableName);
            }
            {
                IDictionary<string, string> dic = new Dictionary<string, string>();

                // The ".t" separator is mapped to "_dot_" in the replacement dictionary handed to
                // BuildShortNames.
                dic.Add(".t", "_dot_");

                // The maximum short-name length comes from the project's
                // PersistenceShortNameLength setting.
                IDictionary<string, string> shortNames = ShortNameUtilities.BuildShortNames(tableNames, this.Project.PersistenceShortNameLength, dic);

                foreach (KeyValuePair<string, string> shortName in shortNames)
                {
                    string tableName = shortName.Key;
                    string shortTableName = shortName.Value;

                    // A dot at position zero is ignored; only a dot after at least one character
                    // triggers the reordering.
                    int index = shortTableName.IndexOf('.');
                    if (index > 0)
                    {
                        // The text after the dot is moved in front of the text before it, joined
                        // by an underscore; for example a value "A.B" becomes "B_A".
                        string schemaName = shortTableName.Substring(index + 1) + "_" + shortTableName.Substring(0, index);
                        shortTableName = schemaName;
                    }
                    // The table is looked up by the computed short value and its ShortName
                    // receives the dictionary key.
                    this.Tables[shortTableName].ShortName = tableName;
                }
            }
        }

        
        internal void BuildProcedures()
        {
            // Procedures are built after the tables, foreign keys and constraints, since every
            // table in Tables is read here.
            Project.OnLoadingEvent(80, "Updating table(s) procedures");

            // BuiltIn procedures first.
            foreach (Table table in Tables)
            {
                // Built-in procedures are created per table in a fixed order: table procedures,
                // save procedure, count procedure, then entity procedures.
                foreach (Procedure procedure in Procedure.CreateTableProcedures(this, table))
                {
                    Procedures.Add(procedure);
                }
                Procedure procedure2 = Procedure.CreateSaveProcedure(this, table);

                // CreateSaveProcedure may return null, in which case the table gets no save
                // procedure.
                if (procedure2 != null)
                {
                    this.Procedures.Add(procedure2);
                }

                // Count procedures are built for relation tables and for entity tables whose
                // entity is not project-derived.
                if (table.Relation != null || (table.Entity != null && table.Entity.IsProjectDerived == false))
                {
                    // Count not supported for entity tables derived from project
                    procedure2 = Procedure.CreateCountProcedure(this, table);
                    if (procedure2 != null)
                    {
                        Procedures.Add(procedure2);
                    }
                }

                foreach (Procedure procedure in Procedure.CreateEntityProcedures(this, table))
                {
                    Procedures.Add(procedure);
                }
            }

            // user-defined methods
            foreach (Entity entity in this.Project.Entities)
            {
                // Only lightweight entities get procedures from their user-defined methods.
                if (entity.IsLightWeight)
                {
                    // create SQL procedure for each method
                    foreach (Method method in entity.Methods)
                    {
                        // Any method type outside WellKnown, Rule, SetSnippet, SetBodySnippet and
                        // Snippet must have a first body with text; otherwise building stops with
                        // an exception naming the entity type and method.
                        if (method.MethodType != MethodType.WellKnown && method.MethodType != MethodType.Rule && method.MethodType != MethodType.SetSnippet && method.MethodType != MethodType.SetBodySnippet && method.MethodType != MethodType.Snippet)
                        {
                            if (method.Bodies.Count == 0 || string.IsNullOrEmpty(method.Bodies[0].RawText))
                            {
                                throw new CodeFluentException(method, Strings.GetString("MethodHasEmptyBody", entity.ClrFullTypeName, method.Name));
                            }
                        }
                        // Only Load, SetLoad, Delete, Count, Raw and Search methods produce a
                        // procedure here; any other method type adds nothing.
                        switch (method.MethodType)
                        {
                            case MethodType.Load:
                            case MethodType.SetLoad:
                            case MethodType.Delete:
                            case MethodType.Count:
                            case MethodType.Raw:
                            case MethodType.Search:
                                {
                                    // CreateBodyForEntity may return null, and then no procedure
                                    // is added for that method.
                                    Procedure proc = Procedure.CreateBodyForEntity(this, method);
                                    if (proc != null)
                                    {
                                        this.Procedures.Add(proc);
                                    }
                                    break;
                                }
                            case MethodType.WellKnown:
                                break;
                        }
                    }
                }
            }
            // All procedures, built-in and user-defined, are sorted together at the end.
            Procedures.Sort();
        }

        internal void BuildViews()
        {
            Project.OnLoadingEvent(82, "Updating table(s) views");

            // Views are built only when the CreateStrict bit is set in PersistenceViewsOptions;
            // otherwise the view collection is left as it is.
            if ((Project.PersistenceViewsOptions & PersistenceViewsOptions.CreateStrict) != 0)
            {
                // build persistence views for entities
                foreach (Entity entity in Project.Entities)
                {
                    // Views are taken only from persistent entities, and only views that are
                    // themselves persistent.
                    if (entity.IsPersistent == false)
                    {
                        continue;
                    }

                    foreach (GalreTo.Model.View entityView in entity.Views)
                    {
                        if (entityView.IsPersistent == false)
                        {
                            continue;
                        }
                        // View.Create may return null, and such views are not added.
                        View view = View.Create(this, entityView);
                        if (view != null)
                        {
                            Views.Add(view);
                        }
                    }
                }
                // Views are sorted before short names are computed, matching the order used for
                // tables.
                Views.Sort();
                BuildViewShortNames();
            }
        }

        /// <summary>
        /// Works like BuildTableShortNames, with the schema appended after ".t", but passes no
        /// replacement dictionary to BuildShortNames.
        /// </summary>
        private void BuildViewShortNames()
        {
            List<string> viewNames = new List<string>();

            // escape schema to short names.
            foreach (View view in Views)
            {
                string viewName = view.Name;

                if (string.IsNullOrEmpty(view.Schema) == false)
                {
                    viewName = viewName + ".t" + view.Schema;
                }
                viewNames.Add(viewName);
            }

            IDictionary<string, string> shortNames = ShortNameUtilities.BuildShortNames(viewNames, this.Project.PersistenceShortNameLength);

            foreach (KeyValuePair<string, string> shortName in shortNames)
            {
                string viewName = shortName.Key;
                string shortViewName = shortName.Value;

                int index = shortViewName.IndexOf('.');
                if (index > 0)
                {
                    string schemaName = shortViewName.Substring(index + 1) + "_" + shortViewName.Substring(0, index);
                    shortViewName = schemaName;
                    // When the short value holds a dot, dots in the view's full name are replaced
                    // by underscores, so "Order.tSales" is stored as "Order_tSales".
                    viewName = viewName.Replace('.', '_');
                }

                // The view is looked up by the computed short value and its ShortName receives the
                // full view name.
                this.Views[shortViewName].ShortName = viewName;
            }
        }


        #endregion

        #region Properties (public)
        /// <summary>
        /// Gets or sets stored procedure packages of this <see cref="T:Database"/> instance.
        /// </summary>
        /// <value></value>
        [DisplayName("Packages")]
        [ModelLevel(ModelLevel.CodeFluent | ModelLevel.Helpers)]
        [Category("Persistence")]
        public ProcedurePackageCollection Packages
        {
            get { return this.packages; }
            private set { this.packages = value; }
        }

        /// <summary>
        /// Gets or sets stored procedures of this <see cref="T:Database"/> instance.
        /// </summary>
        /// <value></value>
        [DisplayName("Procedures")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CodeFluent | ModelLevel.Helpers)]
        public ProcedureCollection Procedures
        {
            get { return this.procedures; }
            private set { this.procedures = value; }
        }

        /// <summary>
        /// Gets or sets tables of this <see cref="T:Database"/> instance.
        /// </summary>
        /// <value></value>
        [ModelLevel(ModelLevel.CodeFluent | ModelLevel.Helpers)]
        [Category("Persistence")]
        [DisplayName("Tables")]
        public TableCollection Tables
        {
            get { return tables; }
            private set { tables = value; }
        }

        /// <summary>
        /// Gets or sets views of this <see cref="T:Database"/> instance.
        /// </summary>
        /// <value></value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CodeFluent | ModelLevel.Helpers)]
        [DisplayName("Views")]
        public ViewCollection Views
        {
            get { return views; }
            private set { views = value; }
        }
        #endregion

        #region Properties (internal)
        /// <summary>
        /// Gets or sets constraints of this <see cref="T:Database"/> instance. Internal use only.
        /// </summary>
        /// <value></value>
        [DisplayName("Constraints")]
        [ModelLevel(ModelLevel.CodeFluent | ModelLevel.Helpers)]
        [Category("Persistence")]
        public ConstraintCollection Constraints
        {
            get { return constraints; }
            private set { constraints = value; }
        }
        #endregion

        #region Properties (DOM)

        /// <summary>
        /// Gets the display name for this <see cref="T:Database"/> instance.
        /// </summary>
        [Category("Document Object Model")]
        public string DisplayName
        {
            // The database has no name of its own and shows its project's display name.
            get { return this.Project.DisplayName; }
        }


        /// <summary>
        /// Gets or sets the parent <see cref="Project"/> of this instance.
        /// </summary>
        [Category("Document Object Model")]
        public Project Project
        {
            get { return project; }
            private set { project = value; }
        }
        #endregion

        #region IXmlElementOwner Membres

        XmlElement[] IXmlElementOwner.Elements
        {
            // The database has no XML element of its own and reports its project's element as its
            // only one.
            get { return new XmlElement[] { this.Project.Element }; }
        }
        #endregion

        #region INodeInfo Membres

        Guid INodeInfo.Id
        {
            get
            {
                // The node id is the project's permanent model id, so the database shares its
                // project's identity.
                return this.Project.PermanentModelId;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                // The file path is that of the root model part in the project's package.
                return this.Project.Package.RootModelPart.AbsoluteFilePath;
            }
        }
        #endregion

        #region IXmlLineInfo Membres

        /// <summary>
        /// Returns a value indicating if <see cref="LineNumber"/> and <see cref="LinePosition"/> information are available.
        /// </summary>
        /// <returns></returns>
        public bool HasLineInfo()
        {
            // Line information is looked up through Node.GetNodeInfo for this database.
            INodeInfo nodeInfo = Node.GetNodeInfo(this);

            return nodeInfo != null && nodeInfo.HasLineInfo();
        }

        /// <summary>
        /// Gets the line number assigned to the current position.
        /// </summary>
        /// <value></value>
        public int LineNumber
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);

                // Both LineNumber and LinePosition return 0 when no node info exists or it carries
                // no line information.
                if (nodeInfo == null || nodeInfo.HasLineInfo() == false)
                {
                    return 0;
                }
                return nodeInfo.LineNumber;
            }
        }

        /// <summary>
        /// Gets the line position assigned to the current position.
        /// </summary>
        /// <value></value>
        public int LinePosition
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);

                if (nodeInfo == null || nodeInfo.HasLineInfo() == false)
                {
                    return 0;
                }
                return nodeInfo.LinePosition;
            }
        }
        #endregion

	}
}
