/*
 * Checks the database producers without a database. One theory loads each producer type from its
 * assembly-qualified name and creates it. Other tests cover how Oracle and PostgreSQL shorten and
 * quote identifiers, how SQL Server writes decimal literals, IF statements and snippet values, and
 * how the current-user function is taken from configuration. Two tests call private members of
 * ProcedureProducer by name through reflection, so renaming either method, or changing its
 * parameters, breaks them only at run time. The culture test sets the thread culture and restores
 * it in finally, so later tests on the same thread keep the old culture.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database.Oracle;
using GalreTo.Producers.PostgreSQL;
using GalreTo.Producers.SqlServer;
using Xunit;

namespace GalreTo.Tests.DbProducers
{
    public class DbProducerTests
    {
        // Each database producer is created from its typeName as Producer.GetNewInstance does (AssemblyUtilities.GetType + Activator).
        [Theory]
        [InlineData("GalreTo.Producers.SqlServer.SqlServerProducer, GalreTo.Producers.SqlServer")]
        [InlineData("GalreTo.Producers.SqlServer.SqlAzureProducer, GalreTo.Producers.SqlServer")]
        [InlineData("GalreTo.Producers.SqlServer.SqlPivotScriptProducer, GalreTo.Producers.SqlServer")]
        [InlineData("GalreTo.Producers.SqlServer.BlobsProducer, GalreTo.Producers.SqlServer")]
        [InlineData("GalreTo.Producers.MySQL.MySQLProducer, GalreTo.Producers.MySQL")]
        [InlineData("GalreTo.Producers.PostgreSQL.PostgreSQLProducer, GalreTo.Producers.PostgreSQL")]
        [InlineData("GalreTo.Producers.Database.Oracle.OracleProducer, GalreTo.Producers.Database")]
        [InlineData("GalreTo.Producers.Database.Access.AccessProducer, GalreTo.Producers.Database")]
        [InlineData("GalreTo.Producers.SqlServerCe.SqlServerCeProducer, GalreTo.Producers.SqlServerCe")]
        [InlineData("GalreTo.Producers.Office.ListProducer, GalreTo.Producers.Office")]
        [InlineData("GalreTo.Producers.SharePoint.WebPartsProducer, GalreTo.Producers.SharePoint")]
        public void ProducerIsCreatedFromItsTypeName(string typeName)
        {
            // Activator.CreateInstance(Type) needs a public parameterless constructor, so each
            // listed producer has to keep one.
            Type type = GalreTo.Runtime.Utilities.AssemblyUtilities.GetType(typeName, true);
            Assert.IsAssignableFrom<IProducer>(Activator.CreateInstance(type));
        }

        // Oracle's 30-character limit: long names are cut to 26 characters plus a CRC, so close names stay apart.
        [Fact]
        public void OracleNamesAreCutTo30WithACrc()
        {
            string longName = new string('a', 40);
            // Forty characters is over the limit, so the result is 26 kept characters plus 4 for
            // the CRC. Thirty-nine 'a's followed by 'b' differ only after position 26, so only the
            // CRC keeps the two names apart.
            string cut = OracleProducer.NormalizeProcedureName(longName);
            Assert.Equal(30, cut.Length);
            Assert.StartsWith(new string('a', 26), cut);
            Assert.NotEqual(cut, OracleProducer.NormalizeProcedureName(new string('a', 39) + "b"));
            // A name within the limit comes back unchanged.
            Assert.Equal("Short", OracleProducer.NormalizeProcedureName("Short"));
            // The tables producer gives the same result, so table and procedure names are
            // shortened by the same rule.
            Assert.Equal(cut, new OracleTablesProducer(new OracleProducer()).NormalizeIdentifier(longName));
        }

        // PostgreSQL quotes once, turns inner quotes into '_' and shortens to its 63-character limit.
        [Fact]
        public void PostgreSQLIdentifiersAreQuotedOnceAndShortened()
        {
            PostgreSQLProducer producer = new PostgreSQLProducer();
            Assert.Equal("\"Customer\"", producer.EscapeIdentifier("Customer"));
            // A name that is already quoted is not quoted again.
            Assert.Equal("\"Customer\"", producer.EscapeIdentifier("\"Customer\""));
            // With false no outer quotes are added, and the inner quote becomes '_'.
            Assert.Equal("a_b", producer.EscapeIdentifier("a\"b", false));
            // A hundred characters are cut to MaxObjectLength exactly, and with no quotes every
            // character belongs to the name.
            Assert.Equal(PostgreSQLProducer.MaxObjectLength, producer.EscapeIdentifier(new string('x', 100), false).Length);
        }

        // Scripts written under a culture with a comma decimal separator still use a point in number literals.
        [Fact]
        public void SqlServerDecimalValueIsWrittenWithAPoint()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // fr-FR uses a comma as its decimal separator, so formatting with the current culture
            // would write 1,5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                StringWriter writer = new StringWriter();
                InstanceProducer.ProduceValue(new SqlServerProducer(), writer, null, 1.5m, null);
                Assert.Equal("1.5", writer.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // An if whose false branch is one statement runs it only under ELSE, in its own BEGIN ... END.
        [Fact]
        public void SqlServerIfWritesASingleFalseStatementUnderElse()
        {
            // The cast picks the constructor overload that takes a parent ProcedureStatement, here
            // none, so this block is the root that the statements below hang from.
            ProcedureBlockStatement body = new ProcedureBlockStatement((ProcedureStatement)null);
            ProcedureConditionStatement condition = new ProcedureConditionStatement(body, ProcedureOperationType.Equals, new ProcedureExpressionStatement(body, 1), new ProcedureExpressionStatement(body, 1));
            ProcedureIfStatement ifStatement = new ProcedureIfStatement(body, condition, new ProcedureCommentStatement(body, "yes"), new ProcedureCommentStatement(body, "no"));
            StringWriter text = new StringWriter();
            // The private method is called by name. The indent is one space, so the nested lines
            // in the expected text start with a single space.
            typeof(ProcedureProducer).GetMethod("ProduceIfStatement", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new ProcedureProducer(new SqlServerProducer()), new object[] { new IndentedTextWriter(text, " "), ifStatement, null, false });
            // Line endings are turned into \n so that the expected text matches on Windows and
            // Unix alike.
            Assert.Equal("IF(1 = 1)\nBEGIN\n /* yes */\nEND\nELSE\nBEGIN\n /* no */\nEND\n", text.ToString().Replace(Environment.NewLine, "\n"));
        }

        // A current-user function is written as the producer's configured getUserFunction.
        [Fact]
        public void CurrentUserIsWrittenAsTheConfiguredFunction()
        {
            XmlDocument configuration = new XmlDocument();
            configuration.LoadXml("<configuration getUserFunction=\"SESSION_USER\" />");
            // Element holds the producer's configuration, and its getUserFunction attribute sets
            // the text written for ProcedureFunctionType.User.
            OracleProducer producer = new OracleProducer { Element = configuration.DocumentElement };
            StringWriter text = new StringWriter();
            producer.WriteFunction(new IndentedTextWriter(text), ProcedureFunctionType.User);
            Assert.Equal("SESSION_USER", text.ToString());
        }

        // In loose snippet mode, a snippet compared to a datetimeoffset value keeps its date, time and offset.
        [Fact]
        public void SqlServerLooseSnippetKeepsTheDateAndOffsetOfADateTimeOffset()
        {
            // The static private method is given the column type and a literal, and it returns the
            // SQL literal text.
            object value = typeof(ProcedureProducer).GetMethod("SafeGetSnippetValue", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { "datetimeoffset", "2020-03-05T14:03:07.5+02:00" });
            // The fraction .5 is padded to seven digits, and the +02:00 offset is kept, not
            // converted.
            Assert.Equal("'2020-03-05T14:03:07.5000000+02:00'", value);
        }
    }
}
