/*
 * Adapts the shared procedure generator for Access by wrapping each column name in square brackets
 * before the base logic writes it.
 */
using System.CodeDom.Compiler;

using GalreTo.Model;
using GalreTo.Model.Persistence;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;

namespace GalreTo.Producers.Database.Access
{
	public class AccessProceduresProducer : ProceduresProducer
	{
        public AccessProceduresProducer(AccessProducer producer)
            : base(producer)
        {
        }

        /// <summary>
        /// Hides the base Producer to give callers the Access-typed producer; the constructor
        /// accepts only an AccessProducer.
        /// </summary>
        public new AccessProducer Producer
        {
            get
            {
                return (AccessProducer)base.Producer;
            }
        }

        public override void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, string columnName, string tableName, string schemaName)
        {
            // A column named Order Date is written as [Order Date]; the table and schema names
            // pass through unchanged.
            base.WriteColumnName(writer, procedureOrView, statement, "[" + columnName + "]", tableName, schemaName);
        }
	}
}
