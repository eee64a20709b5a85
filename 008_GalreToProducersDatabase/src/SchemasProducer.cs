/*
 * Base producer for the schema section of a database script. On a Create pass, Write walks the
 * project's stores, either all of them or only the one named by StoreName, and filters each
 * store's schemas through MustProduce. For each schema that passes, it first tries a template and
 * falls back to WriteCreate when no template runs. WriteCreate writes nothing here and is meant to
 * be overridden by subclasses. Every other subtype returns false without writing.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Xml.XPath;
using System.CodeDom.Compiler;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.Database
{
    public class SchemasProducer : SubDatabaseProducer
    {
        public SchemasProducer(DatabaseProducer databaseProducer)
            : base(databaseProducer)
        {
        }

       public override ScriptType ScriptType
        {
            get
            {
                return ScriptType.Schemas;
            }
        }

        /// <summary>
        /// A null schema is never produced. The starting value is MustProduceSchemas, or false when
        /// StoreName is set and the schema belongs to a differently named store. The schema's own
        /// produce attribute overrides either result.
        /// </summary>
        public virtual bool MustProduce(GalreTo.Model.Schema schema)
        {
            if (schema == null)
            {
                return false;
            }

            bool defaultProduce = this.Producer.MustProduceSchemas;

            if (!string.IsNullOrEmpty(this.Producer.StoreName))
            {
                if (schema.Store != null)
                {
                    // for multi store release, only defines schemas for context store
                    if (string.Compare(schema.Store.Name, this.Producer.StoreName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        defaultProduce = false;
                    }
                }
            }

            return this.Producer.GetXmlAttribute<bool>(schema.Element, "produce", defaultProduce);
        }

        public virtual string GetFullName(GalreTo.Model.Schema schema)
        {
            // Returns the bare name; the Oracle override adds double quotes.
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }
            return schema.Name;
        }

        public virtual void WriteCreate(IndentedTextWriter writer, Schema schema)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            // does nothing by default
        }

        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (subType == ScriptSubType.None)
            {
                return false;
            }

            if (subType == ScriptSubType.Create)
            {
                foreach (GalreTo.Model.Store store in this.Project.Stores)
                {
                    // Only a null StoreName selects every store; an empty StoreName matches only
                    // stores whose name is empty.
                    if (this.Producer.StoreName == null || string.Compare(store.Name, this.Producer.StoreName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        foreach (GalreTo.Model.Schema schema in store.Schemas)
                        {
                            if (this.MustProduce(schema))
                            {
                                // WriteCreate runs only when RunTemplate returns false for the
                                // schema.
                                if (!this.Producer.RunTemplate(writer, schema, this.ScriptType, subType))
                                {
                                    this.WriteCreate(writer, schema);
                                }
                            }
                        }
                    }
                }
                // Create returns true even when no schema was written.
                return true;
            }

            if (subType == ScriptSubType.Difference)
            {
                return false;
            }

            return false;
        }
    }
}
