using System.Data;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    /// <summary>
    /// A column made from a UML attribute or an association end.
    /// </summary>
    public class Column : Management.Column
    {
        public Column(Management.Table table)
            : base(table)
        {
        }

        /// <summary>
        /// True for the generated "&lt;Table&gt;_Id" key column, which becomes the primary key.
        /// </summary>
        public bool PrimaryKeyToBeCreated { get; set; }

        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            return GalreToType;
        }
    }
}
