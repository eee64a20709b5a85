/*
 * Runs the client executable from the test output folder under mono as a child process and checks
 * what it writes to standard output. Run reads only standard output, so anything sent to standard
 * error is not seen by these assertions. The pivot tests write a temporary XML document whose name
 * holds a fresh GUID so runs do not clash, and pass a SQL Server connection string pointing at
 * port 1 with a three-second timeout. The run thus gets as far as reading the document and its
 * versions, then ends in a SqlException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace GalreTo.Tests.Database
{
    // The database client exe, run as its user runs it: help, argument errors, and a pivot run that stops at the connection.
    public class DatabaseClientTests
    {
        private static string Run(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalreTo.Runtime.Database.Client.exe");
            // UseShellExecute must be false for the output to be redirected; the exe path is
            // quoted so spaces in the folder name survive.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void HelpPivotFileAndUnknownCommand()
        {
            // With no arguments the help text is printed, and it lists runpivot.
            Assert.Contains("runpivot", Run(""));
            Assert.Contains("Pivot file must be specified.", Run("runpivot"));
            // An unknown command prints its error and then the help text.
            string unknown = Run("frobnicate");
            Assert.Contains("Unknown command.", unknown);
            Assert.Contains("runpivot", unknown);

            string pivot = Path.Combine(Path.GetTempPath(), "pivot-" + Guid.NewGuid().ToString("N") + ".xml");
            const string document = "<pivot version=\"1.0\" productVersion=\"12.0.2000.8\"><tables /></pivot>";
            const string connection = " \"Data Source=127.0.0.1,1;Initial Catalog=PivotTest;User ID=sa;Password=x;Connect Timeout=3\"";
            File.WriteAllText(pivot, document);
            string run = Run("runpivot \"" + pivot + "\"" + connection);
            // Both version lines are printed before any connection is tried.
            Assert.Contains("Pivot Runner Version: 1.0", run);
            Assert.Contains("Pivot Runner Document Version: 1.0", run);
            Assert.Contains("SqlException", run);
            File.Delete(pivot);

            // The same document packed in a .parc archive is extracted and reaches the connection too.
            string package = Path.ChangeExtension(pivot, ".parc");
            using (var archive = new ZipArchive(File.Create(package), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(Path.GetFileName(pivot)).Open()))
            {
                writer.Write(document);
            }
            run = Run("runpivot \"" + package + "\"" + connection);
            Assert.Contains("Pivot Runner Document Version: 1.0", run);
            Assert.Contains("SqlException", run);
            File.Delete(package);
            // The runner extracts the package into a folder named after it under CFPivot in the
            // temp folder; Directory.Delete throws if that folder is missing, so this line also
            // checks that the extraction happened.
            Directory.Delete(Path.Combine(Path.GetTempPath(), "CFPivot", Path.GetFileNameWithoutExtension(package)), true);
        }

        // A schema that only a table type uses is created with the others, before the type.
        [Fact]
        public void TableTypeSchemaIsCreated()
        {
            string pivot = Path.Combine(Path.GetTempPath(), "pivot-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(pivot, "<pivot version=\"1.0\"><tables><table name=\"T\" schema=\"dbo\" /></tables><types><type name=\"TT\" schema=\"tt\" /></types></pivot>");
            // No connection is needed: building the runner from the file fills Schemas, where tt
            // comes only from the type TT.
            var runner = new GalreTo.Runtime.Database.Management.SqlServer.PivotRunner(pivot);
            Assert.Contains(runner.Schemas, schema => schema.Name == "tt");
            File.Delete(pivot);
        }
    }
}
