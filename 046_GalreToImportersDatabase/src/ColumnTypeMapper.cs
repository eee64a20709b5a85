using System;
using GalreTo.Model.Common.Design;
using System.Text.RegularExpressions;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a column type mapper.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ColumnTypeMapper
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnTypeMapper"/> class.
		/// </summary>
		public ColumnTypeMapper()
		{
			// This matches the IgnoreCase DefaultValue, so a new mapper shows as unchanged in the
			// designer.
			this.RegexOptions = RegexOptions.IgnoreCase;
		}

		/// <summary>
		/// Returns a string that represents the class.
		/// </summary>
		/// <returns>A string that represents the class.</returns>
		public override string ToString()
		{
			// A null member shows as empty text, for example "[ColumnName:
			// ID;TypeName:guid;TableName:;RunBeforeTypeMappers:False;RegexOptions:IgnoreCase]".
			return "[ColumnName: " + this.ColumnName +
				";TypeName:" + this.TypeName +
				";TableName:" + this.TableName +
				";RunBeforeTypeMappers:" + this.RunBeforeTypeMappers +
				";RegexOptions:" + this.RegexOptions +
				"]";
		}

		/// <summary>
		/// Gets or sets a value that determines if this column type mappers should be ran before common type mappers.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the type mappers should be ran before common mpa type mappers; otherwise, <c>false</c>.
		/// </value>
		[Category("Input")]
		[ModelLevel(ModelLevel.Advanced)]
		[Description("Determines if this column type mappers should be ran before common type mappers.")]
		[DefaultValue(false)]
		[DisplayName("Run Before Type Mappers")]
		public bool RunBeforeTypeMappers { get; set; }

		/// <summary>
		/// Gets or sets the column name.
		/// </summary>
		/// <value>The column name.</value>
		[DisplayName("Column Name")]
		[Category("Input")]
		[Description("Defines the column name.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string ColumnName { get; set; }

		/// <summary>
		/// Gets or sets the type name.
		/// </summary>
		/// <value>The type name.</value>
		[DisplayName("Type Name")]
		[Category("Input")]
		[Description("Defines the mappped type name.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string TypeName { get; set; }

		/// <summary>
		/// Gets or sets the target table name.
		/// </summary>
		/// <value>The target table name.</value>
		[DisplayName("Table Name")]
		[Category("Input")]
		[Description("Defines the table name.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string TableName
		{
			get
			{
				return this._tableName;
			}
			set
			{
				// The name is normalized on assignment, so reading it back can differ from the
				// text that was set. Any comparison sees only the normalized form.
				this._tableName = DatabaseImporter.NormalizeTableName(value);
			}
		}
		private string _tableName;

		/// <summary>
		/// Gets or sets a value that determines the regular expression behavior.
		/// </summary>
		/// <value>The regular expression options/</value>
		[DisplayName("Regex Options")]
		[Category("Input")]
		[Description("Defines options for the regular expression.")]
		[ModelLevel(ModelLevel.Advanced)]
		[Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue(RegexOptions.IgnoreCase)]
		public RegexOptions RegexOptions { get; set; }
	}
}
