/*
 * Abstract base for a producer that writes one kind of database script for its owning
 * DatabaseProducer; it exposes that producer and its project, defaults to a ".sql" extension, and
 * its Write hook writes nothing and returns false unless a subclass overrides it.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Database;

namespace GalreTo.Producers.Database
{
    public abstract class SubDatabaseProducer
    {
        private DatabaseProducer _producer;
        public abstract ScriptType ScriptType { get; }

        /// <summary>
        /// A null producer is rejected here, so Producer and Project never need their own null
        /// checks.
        /// </summary>
        public SubDatabaseProducer(DatabaseProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            _producer = producer;
        }

        public virtual String FileExtension
        {
            get
            {
                return ".sql";
            }
        }

        public virtual Boolean Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            return false;
        }

        public DatabaseProducer Producer
        {
            get
            {
                return _producer;
            }
        }

        /// <summary>
        /// The project is read from the owning producer on every access and is not cached.
        /// </summary>
        public Project Project
        {
            get
            {
                return _producer.Project;
            }
        }
    }
}
