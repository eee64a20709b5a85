/*
 * Turns a provider-style connection string into a SqlClient connection string, and reads the
 * database name back out of one. The constructor narrows the base editor's provider choice through
 * ProvidersFilter. The OleDbToConnectionString override parses its input into named value
 * collections, copies each recognised keyword onto a SqlConnectionStringBuilder and returns the
 * builder's text. Keyword names and some numeric arguments are fetched from Handler by number for
 * the executing assembly rather than written inline. GetDatabaseName is static and does not depend
 * on editor state.
 */
using System;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System.Data.SqlClient;
using System.Reflection;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a UI Type Editor that specializes in editing SqlConnection string values.
    /// </summary>
    public class SqlConnectionStringEditor : ConnectionStringEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlConnectionStringEditor"/> class.
        /// </summary>
        public SqlConnectionStringEditor()
        {
            // The filter names a single provider and ends in two NUL characters; setting it in the
            // constructor means it is in place before any editing happens.
            this.ProvidersFilter = "SQLOLEDB\0\0";
        }

        /// <summary>
        /// Converts a given string to a connection string format.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns>A string containing the new connection string.</returns>
        protected override string OleDbToConnectionString(string str)
        {
            // Each step below treats a null lookup result as an absent keyword and leaves the
            // matching builder property untouched.
            NameValueCollectionCollection coll = new NameValueCollectionCollection(str);
            // Only properties assigned below appear in the builder's output, so absent keywords
            // keep SqlClient's defaults instead of being written out.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

            // Only the first value of a keyword's collection, nv[0], is used; any further values
            // for that keyword are ignored.
            NameValueCollection nv = coll[Handler.GetValue<string>(2569, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.ApplicationName = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            // A second keyword maps to the same ApplicationName property; because it is applied
            // after the first, its value wins when both are present.
            nv = coll[Handler.GetValue<string>(629, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.ApplicationName = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(3360, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.AttachDBFilename = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(1683, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                // The int conversions pass a second argument alongside the raw text: a Handler
                // value here and for MaxPoolSize and PacketSize, and the literal 0 for
                // MinPoolSize.
                builder.ConnectTimeout = ConvertUtilities.ChangeType<int>(nv[0], Handler.GetValue<int>(1689, Assembly.GetExecutingAssembly()));
            }

            nv = coll[Handler.GetValue<string>(1788, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.DataSource = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            // DataSource can come from four keywords, and later assignments overwrite earlier
            // ones, so the last present keyword in this sequence decides the server; if the first
            // and fourth are both given, the fourth's value ends up in the output.
            nv = coll[Handler.GetValue<string>(463, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.DataSource = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            nv = coll[Handler.GetValue<string>(2066, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.DataSource = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            nv = coll[Handler.GetValue<string>(130, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.DataSource = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(2406, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.CurrentLanguage = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(2831, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.Encrypt = ConvertUtilities.ChangeType<bool>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(2837, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.Enlist = ConvertUtilities.ChangeType<bool>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(828, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.InitialCatalog = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            // As with DataSource, the later keyword takes precedence for InitialCatalog when both
            // are present.
            nv = coll[Handler.GetValue<string>(640, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.InitialCatalog = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(3070, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                // Integrated security becomes true only when the value equals a Handler string,
                // ignoring case; any other value sets it false, and the keyword is then written
                // out explicitly as false.
                builder.IntegratedSecurity = string.Compare(ConvertUtilities.ChangeType<string>(nv[0]), Handler.GetValue<string>(841, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0;
            }

            nv = coll[Handler.GetValue<string>(1164, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.MaxPoolSize = ConvertUtilities.ChangeType<int>(nv[0], Handler.GetValue<int>(1612, Assembly.GetExecutingAssembly()));
            }

            nv = coll[Handler.GetValue<string>(1659, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.MinPoolSize = ConvertUtilities.ChangeType<int>(nv[0], 0);
            }

            nv = coll[Handler.GetValue<string>(310, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.NetworkLibrary = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(932, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.PacketSize = ConvertUtilities.ChangeType<int>(nv[0], Handler.GetValue<int>(1419, Assembly.GetExecutingAssembly()));
            }

            nv = coll[Handler.GetValue<string>(2354, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.Password = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            // Password has two source keywords, and this later one overrides the earlier one when
            // both are present.
            nv = coll[Handler.GetValue<string>(706, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.Password = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(813, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.PersistSecurityInfo = ConvertUtilities.ChangeType<bool>(nv[0]);
            }
            // PersistSecurityInfo also has two source keywords, with the second overriding the
            // first.
            nv = coll[Handler.GetValue<string>(1575, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.PersistSecurityInfo = ConvertUtilities.ChangeType<bool>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(2854, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.Pooling = ConvertUtilities.ChangeType<bool>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(3316, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.UserID = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            // UserID has three source keywords; the last one present in this sequence decides the
            // user.
            nv = coll[Handler.GetValue<string>(306, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.UserID = ConvertUtilities.ChangeType<string>(nv[0]);
            }
            nv = coll[Handler.GetValue<string>(3059, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.UserID = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            nv = coll[Handler.GetValue<string>(2439, Assembly.GetExecutingAssembly())];
            if (nv != null)
            {
                builder.WorkstationID = ConvertUtilities.ChangeType<string>(nv[0]);
            }

            // ToString on the builder yields its ConnectionString, with values quoted or escaped
            // as SqlClient's keyword syntax requires.
            return builder.ToString();
        }

        /// <summary>
        /// Gets the name of the database from the given SQL connection string.
        /// </summary>
        /// <param name="connectionString">The SQL connection string.</param>
        /// <returns>The database name or null if the name is not specified.</returns>
        public static string GetDatabaseName(string connectionString)
        {
            // A null string returns null at once, so no builder is created for it.
            if (connectionString == null)
            {
                return null;
            }

            // A malformed connection string makes the builder constructor throw ArgumentException,
            // which propagates to the caller; only InitialCatalog is read from the parsed result.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            return builder.InitialCatalog;
        }
    }
}
