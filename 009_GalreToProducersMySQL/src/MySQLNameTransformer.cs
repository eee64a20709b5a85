using System;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.MySQL
{
    /// <summary>
    /// Represents a MySQL name transformer
    /// </summary>
    public class MySQLNameTransformer : BaseNameTransformer
    {
        /// <summary>
        /// Determines whether the specified body language is MySQL.
        /// </summary>
        /// <param name="language">A body language name (case-insensitive).</param>
        public override bool SupportsLanguage(string language)
        {
            // A null language is reported as unsupported rather than rejected.
            if (language == null)
                return false;
            return (string.Compare(language, BodyLanguage.MySQL.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
        }
        private static string ReplaceQuotes(string name)
        {
            if (name == null)
                return null;
            // Turns bracket quoting into MySQL backticks, so "[a].[b]" becomes "`a`.`b`". Brackets
            // inside a name are replaced too.
            return name.Replace("[", "`").Replace("]", "`");
        }

        /// <summary>
        /// Appends the full persistence name of a <see cref="Property"/> to the current <see cref="BaseNameTransformer.Builder"/> <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="property">A <see cref="Property"/>.</param>
        /// <param name="defaultName">The computed default property full name.</param>
        public override void AppendFullPersistenceName(Property property, string defaultName)
        {
            base.AppendFullPersistenceName(property, ReplaceQuotes(defaultName));
        }

        /// <summary>
        /// Appends the full persistence name of a <see cref="ViewProperty"/> to the current <see cref="BaseNameTransformer.Builder"/> <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="viewProperty">A <see cref="ViewProperty"/>.</param>
        /// <param name="defaultName">The computed default view property full name.</param>
        public override void AppendFullPersistenceName(ViewProperty viewProperty, string defaultName)
        {
            base.AppendFullPersistenceName(viewProperty, ReplaceQuotes(defaultName));
        }

        public override void AppendColumns(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Used only as a first-column flag. The output has commas between columns and no
            // spaces, and an empty table appends nothing.
            Int32 i = 0;
            foreach (Column column in table.Columns)
            {
                if (i > 0)
                    Builder.Append(',');
                else
                    i++;

                Builder.Append(ReplaceQuotes(column.FullName));
            }
        }
    }
}
