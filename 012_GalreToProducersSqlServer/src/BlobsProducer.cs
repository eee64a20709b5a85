/*
 * Runs the binary large object script for a project against the database of a linked SQL Server
 * producer. Initialize stores the project and producer and takes the producer's child
 * configuration element, which later supplies the name used to find that SQL Server producer. The
 * SQL Server producer and its blobs path are looked up on first use and cached. Produce reports
 * the blobs path to event listeners, binds a persistence context to the SQL Server producer's
 * connection string, then runs the script. Line and node information is taken from the producer
 * node.
 */
namespace GalreTo.Producers.SqlServer
{
    using System;
    using System.ComponentModel;
    using System.Data.Common;
    using System.Xml;
    using System.Xml.Schema;

    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Persistence;

    using GalreTo.Producers.SqlServer.Resources;

    using GalreTo.Runtime;

    using GalreTo.Runtime.Utilities;

    using GalreTo.Producers.CodeDom;

    public class BlobsProducer : IProducer, IProjectNode, INodeInfo, IXmlLineInfo
    {
        #region Events

        public event Model.Producer.OnProductionEventHandler Production;

        #endregion

        #region IProducer Members

        /// <summary>
        /// Both arguments are required. The configuration element captured here is the only source
        /// for SqlServerProducerName, so Initialize must run before Produce or any configuration
        /// property.
        /// </summary>
        public void Initialize(Project project, Model.Producer producer)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            this.Project = project;
            this.Producer = producer;

            _element = producer.GetChildConfigurationElement();
        }

        [Browsable(false)]
        public Project Project { get; private set; }

        [Browsable(false)]
        public Model.Producer Producer { get; private set; }

        /// <summary>
        /// Does nothing when no handler is attached to Production.
        /// </summary>
        private void RaiseParameterValue(string name, object value)
        {
            if (Production != null)
            {
                Production(this, ProductionEventArgs.CreateParameterValue(name, value));
            }
        }

        #endregion

        #region Configuration

        private XmlElement _element;

        public virtual string SqlServerProducerName
        {
            // A missing attribute yields null before it is passed through Nullify.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(_element, "sqlServerProducerName", (string)null), true); }
        }

        private SqlServerProducer _sqlServerProducer;

        /// <summary>
        /// Resolved once by the configured name and the required type, then cached. Later
        /// configuration changes are not seen.
        /// </summary>
        public virtual SqlServerProducer SqlServerProducer
        {
            get
            {
                if (_sqlServerProducer == null)
                {
                    _sqlServerProducer = (SqlServerProducer)BaseProducer.GetProducer(this.Project, SqlServerProducerName, typeof(SqlServerProducer));
                }

                return _sqlServerProducer;
            }
        }

        private string _blobsPath;

        /// <summary>
        /// Cached after the first read. That first read also forces the SQL Server producer lookup.
        /// </summary>
        public virtual string BlobsPath
        {
            get
            {
                if (_blobsPath == null)
                {
                    _blobsPath = SqlServerProducer.GetBlobsPath();
                }

                return _blobsPath;
            }
        }

        #endregion

        #region Methods

        public virtual void Produce()
        {
            // The path is read here before the script runs, so it is also resolved and cached at
            // this point.
            RaiseParameterValue("BlobsPath", BlobsPath);

            // Uses the SQL Server producer's store name when it has a store, and otherwise the
            // project's default store.
            GalreToContext context = GalreToContext.Get(this.SqlServerProducer.Store != null ? this.SqlServerProducer.Store.Name : this.Project.DefaultStore.Name);
            // The connection string is set before the script runs so that the script targets the
            // SQL Server producer's database.
            context.Persistence.ConnectionString = this.SqlServerProducer.ConnectionString;
            InstanceProducer.RunBinaryLargeObjectScript(this.Project, this.BlobsPath, context);
        }

        /// <summary>
        /// No cleanup is needed.
        /// </summary>
        public virtual void Terminate()
        {
        }

        #endregion

        #region IXmlLineInfo Members

        Guid INodeInfo.Id
        {
            // Before Initialize, Producer is null, so Id is Guid.Empty and FilePath is null.
            get { return this.Producer != null ? ((INodeInfo)this.Producer).Id : Guid.Empty; }
        }

        string INodeInfo.FilePath
        {
            get { return this.Producer != null ? ((INodeInfo)this.Producer).FilePath : null; }
        }

        public bool HasLineInfo()
        {
            // Returns false when the node has no info.
            INodeInfo info = Node.GetNodeInfo(this);
            return info != null && info.HasLineInfo();
        }

        public int LineNumber
        {
            get
            {
                INodeInfo info = Node.GetNodeInfo(this);
                // Returns 0 when there is no line info. LinePosition below does the same.
                return info != null && info.HasLineInfo() ? info.LineNumber : 0;
            }
        }

        public int LinePosition
        {
            get
            {
                INodeInfo info = Node.GetNodeInfo(this);
                return info != null && info.HasLineInfo() ? info.LinePosition : 0;
            }
        }

        #endregion
    }
}
