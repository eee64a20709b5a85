/*
 * Adapts the base name transformer to PostgreSQL. It claims only languages whose name matches
 * `BodyLanguage.PostgreSQL`, ignoring case. Before names are appended to Builder, square-bracket
 * quoting is turned into double-quote quoting.
 */
using System;
using System.CodeDom.Compiler;
using GalreTo.Model.Code;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.PostgreSQL
{
	public class PostgreSQLNameTransformer : BaseNameTransformer
	{
		public override bool SupportsLanguage(string language)
		{
			if (language == null)
			{
				return false;
			}

			return string.Compare(language, BodyLanguage.PostgreSQL.ToString(), StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static string ReplaceQuotes(string name)
		{
			if (name == null)
			{
				return null;
			}

			// For example, "[s].[Order]" becomes "\"s\".\"Order\"".
			return name.Replace("[", "\"").Replace("]", "\"");
		}

		public override void AppendColumns(Table table)
		{
			if (table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}

			int i = 0;
			// Full column names are joined by commas without spaces; a comma is added before every
			// column but the first.
			foreach (Column column in table.Columns)
			{
				if (i > 0)
				{
					Builder.Append(',');
				}
				else
				{
					i ++;
				}

				Builder.Append(ReplaceQuotes(column.FullName));
			}
		}

		public override void AppendFullPersistenceName(Model.Property property, string defaultName)
		{
			base.AppendFullPersistenceName(property, ReplaceQuotes(defaultName));
		}

		public override void AppendFullPersistenceName(Model.ViewProperty viewProperty, string defaultName)
		{
			base.AppendFullPersistenceName(viewProperty, ReplaceQuotes(defaultName));
		}
	}
}
