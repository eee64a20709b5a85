using System.ComponentModel;
using System.Reflection;
using GalreTo.Model.Import;
using Xunit;

namespace GalreTo.Tests.Importers
{
    // No licence file exists for the test assembly: creating an importer ends in the licence refusal.
    public class ImporterTests
    {
        [Theory]
        [InlineData("GalreTo.Importers.Database.SqlServerImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Database.OracleImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Database.AccessImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Database.OleDbImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Database.XmiImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Database.EnterpriseArchitectImporter, GalreTo.Importers.Database")]
        [InlineData("GalreTo.Importers.Model.EntityFramework.EntityFrameworkImporter, GalreTo.Importers.Model")]
        [InlineData("GalreTo.Importers.PostgreSQLImporter, GalreTo.Importers.PostgreSQL")]
        [InlineData("GalreTo.Importers.SqlServerCeImporter, GalreTo.Importers.SqlServerCe")]
        [InlineData("GalreTo.Importers.SQLiteImporter, GalreTo.Importers.SQLite")]
        [InlineData("GalreTo.Importers.MySQLImporter, GalreTo.Importers.MySQL")]
        public void ImporterCreatedByTypeNameEndsInLicenceRefusal(string typeName)
        {
            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => Importer.GetImporter(typeName));
            Assert.IsType<LicenseException>(e.InnerException);
        }
    }
}
