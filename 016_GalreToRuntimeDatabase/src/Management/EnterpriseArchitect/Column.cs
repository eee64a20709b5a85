using System.Data;

namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    /// <summary>
    /// A column made from a class attribute; its type is set by the attribute, not read from a
    /// schema row.
    /// </summary>
    public class Column : Management.Column
    {
        public Column(Management.Table table)
            : base(table)
        {
        }

        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            return GalreToType;
        }
    }
}
