using System.CodeDom.Compiler;

using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Runtime.Database.Management;

namespace GalreTo.Producers.SqlServerCe
{
    /// <summary>
    /// Represents a relations producer.
    /// </summary>
    public class SqlServerCeRelationsProducer : RelationsProducer
    {
        /// <summary>
        /// Initializes a new instance of the SqlServerCeRelationsProducer class.
        /// </summary>
        public SqlServerCeRelationsProducer(SqlServerCeProducer producer)
            : base(producer)
        {
        }

        /// <summary>
        /// Gets the parent SqlServerCe producer.
        /// </summary>
        public SqlServerCeProducer Producer => (SqlServerCeProducer)base.Producer;

        /// <summary>
        /// Writes the code to check a constraint. "If exists ....".
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        /// <param name="constraint">Represents the constraint.</param>
        public override void WriteConstraintCheck(IndentedTextWriter writer, Constraint constraint)
        {
        }

        /// <summary>
        /// Writes the script to create a foreign key.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        /// <param name="constraint">Represents the reference constraint.</param>
        public override void WriteCreateForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            // Each foreign-key creation is closed as its own batch, right after the statement.
            base.WriteCreateForeignKey(writer, constraint);
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes the script to drop a foreign key.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        /// <param name="constraint">Represents the reference constraint.</param>
        public override void WriteDropForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            // Each foreign-key drop is also closed as its own batch.
            base.WriteDropForeignKey(writer, constraint);
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Write the DROP statement.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        /// <param name="key">The key that must be dropped.</param>
        public override void WriteDrop(IndentedTextWriter writer, Key key)
        {
            // Key drops are likewise ended as a separate batch, so each statement is kept apart
            // from the next.
            base.WriteDrop(writer, key);
            Producer.WriteBatchEnd(writer);
        }
    }
}
