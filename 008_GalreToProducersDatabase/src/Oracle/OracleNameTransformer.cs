using System;
using GalreTo.Model;
using GalreTo.Model.Code;

namespace GalreTo.Producers.Database.Oracle
{
    /// <summary>
    /// Represents the Oracle name transformer: model names quoted with brackets are written with
    /// Oracle double quotes.
    /// </summary>
    public class OracleNameTransformer : BaseNameTransformer
    {
        /// <summary>
        /// Determines whether the specified body language is PL/SQL.
        /// </summary>
        public override bool SupportsLanguage(string language)
        {
            if (language == null)
                return false;
            return string.Compare(language, BodyLanguage.PSql.ToString(), StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(language, OracleProducer.PsqlLanguage, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static string ReplaceQuotes(string name)
        {
            if (name == null)
                return null;
            return name.Replace("[", "\"").Replace("]", "\"");
        }

        public override void AppendFullPersistenceName(Property property, string defaultName)
        {
            base.AppendFullPersistenceName(property, ReplaceQuotes(defaultName));
        }

        public override void AppendFullPersistenceName(ViewProperty viewProperty, string defaultName)
        {
            base.AppendFullPersistenceName(viewProperty, ReplaceQuotes(defaultName));
        }
    }
}
