/*
 * Writes the Oracle part of the schema creation script, where each schema is created as an Oracle
 * user through an execute-immediate statement. Write with Create first clears
 * _defaultSchemaCreated and then runs the base loop, which calls WriteCreate(writer, schema) for
 * each schema that no template handles. WriteCreate(writer, user, password) sets the flag when the
 * user it writes is the producer's default schema. If the flag is still clear after the loop,
 * Write creates the default schema user itself, so the script gets exactly one CREATE USER for it.
 */
using System;
using System.Data.Common;
using System.CodeDom.Compiler;

using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Oracle;

namespace GalreTo.Producers.Database.Oracle
{
    public class OracleSchemasProducer : SchemasProducer
    {
        /// <summary>
        /// Set during a Create pass once a CREATE USER for the quoted default schema has been
        /// written. It is cleared at the start of every pass.
        /// </summary>
        private bool _defaultSchemaCreated;

        public OracleSchemasProducer(OracleProducer producer)
            : base(producer)
        {
        }

        public OracleProducer Producer
        {
            get { return (OracleProducer)base.Producer; }
        }

        public override string GetFullName(GalreTo.Model.Schema schema)
        {
            // For a schema named Sales the result is "Sales" with the quotes. WriteCreate uses
            // this text as both the user and the password.
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }
            // double quote to preserve case
            return "\"" + schema.Name + "\"";
        }

        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // None and Difference write nothing and return false; only Create produces output.
            if (subType == ScriptSubType.None)
            {
                return false;
            }

            if (subType == ScriptSubType.Create)
            {
                // Must be cleared before base.Write, because base.Write calls WriteCreate, which
                // may set it during the loop.
                this._defaultSchemaCreated = false;
                bool result = base.Write(writer, subType);
                if (!this._defaultSchemaCreated)
                {
                    // The default schema is quoted the same way GetFullName quotes schema names,
                    // so the flag check in WriteCreate can match it.
                    this.WriteCreate(writer, "\"" + this.Producer.DefaultSchema + "\"", "\"" + this.Producer.DefaultSchema + "\"");
                }
                return result;
            }

            if (subType == ScriptSubType.Difference)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Both user and password are expected to arrive already quoted. For user and password
        /// "Sales" the statement is CREATE USER "Sales" IDENTIFIED BY "Sales" QUOTA UNLIMITED ON
        /// SYSTEM.
        /// </summary>
        public virtual void WriteCreate(IndentedTextWriter writer, string user, string password)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            string sql = "CREATE USER " + user + " IDENTIFIED BY " + password + " QUOTA UNLIMITED ON SYSTEM";
            // The comparison ignores case under the current culture and includes the quotes, so
            // only the quoted default schema name matches.
            if (!this._defaultSchemaCreated && string.Compare(user, "\"" + this.Producer.DefaultSchema + "\"", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                this._defaultSchemaCreated = true;
            }
            // Passes false as the flag, where the table drop and sequence statements in
            // OracleTablesProducer pass true.
            this.Producer.WriteExecuteImmediate(writer, false, sql);
            this.Producer.WriteBatchEnd(writer);
        }

        public override void WriteCreate(IndentedTextWriter writer, Schema schema)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            this.WriteCreate(writer, this.GetFullName(schema), this.GetFullName(schema));
        }
    }
}
