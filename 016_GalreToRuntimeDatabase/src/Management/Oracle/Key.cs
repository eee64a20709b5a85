using System.Data;

namespace GalreTo.Runtime.Database.Management.Oracle
{
	/// <summary>
	/// Represents an database key.
	/// </summary>
	public class Key : GalreTo.Runtime.Database.Management.Key
	{
		/// <summary>
		/// Initializes a new <see cref="Key"/> instance.
		/// </summary>
		/// <param name="table">The table owning the key.</param>
		public Key(Table table)
			: this(table, null)
		{
		}

		/// <summary>
		/// Initializes a new <see cref="Key"/> instance.
		/// </summary>
		/// <param name="table">The table owning the key.</param>
		/// <param name="row">The row containing information about the key.</param>
		public Key(Table table, DataRow row)
			: base(table, row)
		{
		}

		/// <summary>
		/// Initializes the key information.
		/// </summary>
		/// <param name="row">The row containing key information.</param>
		protected override void Construct(DataRow row)
		{
			// Only the name is taken from the row; column membership is added by the owning table.
			this.Name = (string)row["CONSTRAINT_NAME"];
		}
	}
}
