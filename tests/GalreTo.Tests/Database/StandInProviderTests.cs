using System;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using Xunit;

namespace GalreTo.Tests.Database
{
    // SQL Server CE and Oracle run up to the engine, which only their stand-ins provide here;
    // Azure blobs go to the storage client's local-folder stand-in.
    public class StandInProviderTests
    {
        [Fact]
        public void SqlServerCeAndOracleStopAtTheEngine()
        {
            string file = Path.Combine(Path.GetTempPath(), "galreto-" + Guid.NewGuid().ToString("N") + ".sdf");
            var compact = GalreTo.Runtime.Database.Management.Database.Get("sqlce", "Data Source=" + file);
            Assert.False(compact.Exists);
            Assert.Equal("System.Data.SqlServerCe.SqlCeException", Assert.ThrowsAny<Exception>(() => compact.Create()).GetType().FullName);

            // "DBA Privilege" selects ODP.NET, whose stand-in has no client to open a session with.
            var oracle = GalreTo.Runtime.Database.Management.Database.Get("oracle", "Data Source=orcl;User Id=scott;Password=tiger;DBA Privilege=SYSDBA");
            Assert.Equal("Oracle.DataAccess.Client.OracleConnection", oracle.ConnectionTypeName.Split(',')[0]);
            Assert.Equal("Oracle.DataAccess.Client.OracleException", Assert.ThrowsAny<Exception>(() => oracle.Exists).GetType().FullName);

            // The Oracle hook names the package procedure and adds its output cursor; the call stops at the connection.
            GalreToContext context = GalreToContext.Get("oracle" + Guid.NewGuid().ToString("N"));
            context.Configuration.Element.SetAttribute("connectionString", "Data Source=orcl;User Id=scott;Password=tiger");
            context.Configuration.Element.SetAttribute("persistenceTypeName", "Oracle.DataAccess.Client.OracleConnection, Oracle.DataAccess");
            context.Configuration.Element.SetAttribute("persistenceHookTypeName", "GalreTo.Runtime.Oracle.GalreToOraclePersistenceHook, GalreTo.Runtime.Oracle");
            GalreToPersistence persistence = context.Persistence;
            persistence.CreateStoredProcedureCommand("SALES", "Customer", "Load", null);
            Assert.Equal("\"SALES\".\"CF_Customer\".Load", persistence.BaseCommand.CommandText);
            Assert.Equal(System.Data.ParameterDirection.Output, ((System.Data.IDataParameter)persistence.BaseCommand.Parameters[0]).Direction);
            Assert.Equal("Oracle.DataAccess.Client.OracleException", Assert.ThrowsAny<Exception>(() => persistence.ExecuteReader()).GetType().FullName);
        }

        [Fact]
        public void AzureBlobIsSavedAndLoadedThroughTheStorageClient()
        {
            string root = Path.Combine(Path.GetTempPath(), "galreto-blobs-" + Guid.NewGuid().ToString("N"));
            GalreToContext context = GalreToContext.Get("azure" + Guid.NewGuid().ToString("N"));
            XmlElement services = context.Configuration.BinaryServices.Element;
            services.SetAttribute("binaryServicesTypeName", "GalreTo.Runtime.Azure.AzureBinaryLargeObject, GalreTo.Runtime.Azure");
            services.SetAttribute("binaryServicesEntityConfigurationTypeName", "GalreTo.Runtime.Azure.AzureBinaryServicesEntityConfiguration, GalreTo.Runtime.Azure");
            services.SetAttribute("cloudStorageAccountConnectionString", "BlobEndpoint=" + new Uri(root + "/").AbsoluteUri);
            services.SetAttribute("cacheEnabled", "false");

            // Entity configurations are cached per process by entity type name: a name of its own
            // keeps this one apart from the default ("*") that other tests configure.
            BinaryLargeObject blob = new GalreTo.Runtime.Azure.AzureBinaryLargeObject(context, null) { EntityClrFullTypeName = "Tests.AzureEntity" };
            blob.AddIdentifierValue(42);
            blob.Save(context, new MemoryStream(Encoding.UTF8.GetBytes("hello blob")));
            BinaryLargeObject loaded = new GalreTo.Runtime.Azure.AzureBinaryLargeObject(context, null) { EntityClrFullTypeName = "Tests.AzureEntity" };
            loaded.AddIdentifierValue(42);
            var output = new MemoryStream();
            loaded.Load(context, output);
            Assert.Equal("hello blob", Encoding.UTF8.GetString(output.ToArray()));
            Assert.Single(Directory.GetFiles(root, "*.metadata", SearchOption.AllDirectories));
            Directory.Delete(root, true);
        }
    }
}
