using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Database.Management;
using Column = GalreTo.Model.Persistence.Column;
using Constraint = GalreTo.Model.Persistence.Constraint;
using Table = GalreTo.Model.Persistence.Table;

namespace GalreTo.Producers.Database
{
    /// <summary>
    /// Writes the relations scripts: the foreign keys of the produced tables, created after the
    /// tables and dropped before them.
    /// </summary>
    public class RelationsProducer : SubDatabaseProducer
    {
        public RelationsProducer(DatabaseProducer producer)
            : base(producer)
        {
        }

        public override ScriptType ScriptType
        {
            get
            {
                return ScriptType.Relations;
            }
        }

        /// <summary>
        /// Tells if a foreign key is produced: both its tables must be produced, and a
        /// cross-store relation only when the producer says so.
        /// </summary>
        public virtual bool MustProduce(Constraint constraint)
        {
            if (constraint == null || constraint.ConstraintType != ConstraintType.ForeignKey)
                return false;

            if (!Producer.TablesProducer.MustProduce(constraint.Table) || !Producer.TablesProducer.MustProduce(constraint.ReferencedTable))
                return false;

            if (constraint.Table.IsCrossStore || constraint.ReferencedTable.IsCrossStore)
                return Producer.MustProduceCrossStoreRelations;

            return true;
        }

        /// <summary>
        /// Writes the check that guards a drop ("if the constraint exists"). The generic producer
        /// writes nothing.
        /// </summary>
        public virtual void WriteConstraintCheck(IndentedTextWriter writer, Constraint constraint)
        {
        }

        /// <summary>
        /// Writes "ALTER TABLE t ADD CONSTRAINT c FOREIGN KEY (columns) REFERENCES r (columns);".
        /// </summary>
        public virtual void WriteCreateForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            writer.Write("ALTER TABLE " + Producer.TablesProducer.GetFullName(constraint.Table) + " ADD CONSTRAINT " + Producer.TablesProducer.GetFullName(constraint) + " FOREIGN KEY (");
            WriteColumns(writer, constraint.Columns);
            writer.WriteLine(")");
            writer.Indent++;
            writer.Write("REFERENCES " + Producer.TablesProducer.GetFullName(constraint.ReferencedTable) + " (");
            WriteColumns(writer, constraint.ReferencedColumns);
            writer.WriteLine(");");
            writer.Indent--;
        }

        private void WriteColumns(IndentedTextWriter writer, ColumnCollection columns)
        {
            int count = 0;
            foreach (Column column in columns)
            {
                if (count > 0)
                    writer.Write(", ");
                count++;
                Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            }
        }

        /// <summary>
        /// Writes "ALTER TABLE t DROP CONSTRAINT c;" for a foreign key of the model.
        /// </summary>
        public virtual void WriteDropForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            WriteConstraintCheck(writer, constraint);
            writer.WriteLine("ALTER TABLE " + Producer.TablesProducer.GetFullName(constraint.Table) + " DROP CONSTRAINT " + Producer.TablesProducer.GetFullName(constraint) + ";");
        }

        /// <summary>
        /// Writes the drop of a foreign key found in the live database.
        /// </summary>
        public virtual void WriteDrop(IndentedTextWriter writer, Key key)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (key == null)
                throw new ArgumentNullException("key");

            writer.WriteLine("ALTER TABLE " + key.Parent.FullName + " DROP CONSTRAINT " + key.Name + ";");
        }

        /// <summary>
        /// Writes the drop script of the produced foreign keys and tells if the drop step is
        /// handled.
        /// </summary>
        public virtual bool WriteDrop(IndentedTextWriter writer)
        {
            return WriteForeignKeys(writer, ScriptSubType.Drop);
        }

        /// <summary>
        /// Writes the create or drop script of the produced foreign keys.
        /// </summary>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (subType == ScriptSubType.Drop)
                return WriteDrop(writer);

            if (subType != ScriptSubType.Create)
                return false;

            return WriteForeignKeys(writer, subType);
        }

        private bool WriteForeignKeys(IndentedTextWriter writer, ScriptSubType subType)
        {
            foreach (Table table in Project.Database.Tables)
            {
                foreach (Constraint constraint in table.Constraints)
                {
                    if (!MustProduce(constraint))
                        continue;

                    if (Producer.RunTemplate(writer, constraint, ScriptType, subType))
                        continue;

                    if (subType == ScriptSubType.Create)
                        WriteCreateForeignKey(writer, constraint);
                    else
                        WriteDropForeignKey(writer, constraint);
                }
            }
            return true;
        }
    }
}
