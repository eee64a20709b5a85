using System.IO;
using System.Text;
using GalreTo.Runtime.Database.Management;
using Xunit;

namespace GalreTo.Tests.Database
{
    // The script reading RunScript rests on: statements end at token lines, comment and empty lines go.
    public class StatementReaderTests
    {
        [Fact]
        public void SplitsAtTokenLinesAndDropsCommentAndEmptyLines()
        {
            const string script = "-- header\nCREATE TABLE a (id int)\n\n  // \nSELECT 1\n//\n";
            using (var reader = new StatementReader("//", "\n", new MemoryStream(Encoding.UTF8.GetBytes(script))))
            {
                Statement first = reader.Read(StatementReaderOptions.RemoveCommentsOnlyLines | StatementReaderOptions.RemoveEmptyLines);
                Assert.Equal("CREATE TABLE a (id int)", first.Command);
                Statement second = reader.Read(StatementReaderOptions.RemoveCommentsOnlyLines | StatementReaderOptions.RemoveEmptyLines);
                Assert.Equal("SELECT 1", second.Command);
                Assert.Equal(3, second.Line);
                Assert.Null(reader.Read(StatementReaderOptions.None));
            }
        }
    }
}
