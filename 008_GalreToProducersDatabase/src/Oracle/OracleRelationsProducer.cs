/*
 * Adapts foreign-key scripts to the Oracle producer. Creates are written by the base class and
 * then closed with a batch terminator. Drops are sent as ALTER TABLE ... DROP CONSTRAINT through
 * the producer's execute-immediate helper. Both the table name and the constraint name come from
 * the tables sub-producer's GetFullName.
 */
using System;
using System.CodeDom.Compiler;
using GalreTo.Model.Persistence;
using Constraint = GalreTo.Model.Persistence.Constraint;

namespace GalreTo.Producers.Database.Oracle
{
    /// <summary>
    /// Writes the Oracle foreign keys. Drops run through EXECUTE IMMEDIATE with errors ignored,
    /// so a missing constraint does not stop the script.
    /// </summary>
    public class OracleRelationsProducer : RelationsProducer
    {
        public OracleRelationsProducer(OracleProducer producer)
            : base(producer)
        {
        }

        public new OracleProducer Producer
        {
            get
            {
                // The cast holds because the only constructor accepts an OracleProducer.
                return (OracleProducer)base.Producer;
            }
        }

        public override void WriteCreateForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            base.WriteCreateForeignKey(writer, constraint);
            // Ends the batch after each foreign key, so every constraint gets a batch of its own.
            Producer.WriteBatchEnd(writer);
        }

        public override void WriteDropForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            // The drop is passed as one string to the execute-immediate helper with its flag set
            // to true, then the batch is ended just as after a create.
            Producer.WriteExecuteImmediate(writer, true, "ALTER TABLE " + Producer.TablesProducer.GetFullName(constraint.Table) + " DROP CONSTRAINT " + Producer.TablesProducer.GetFullName(constraint));
            Producer.WriteBatchEnd(writer);
        }
    }
}
