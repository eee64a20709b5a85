/*
 * Supplies the field shown in the property grid from the grid part's Fields, matching FieldName
 * case-insensitively and adding grid-specific properties to the field before returning it. Null is
 * returned when there are no fields or no match.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Generates a name/value table based on the properties of a specified <see cref="GalreToField"/>.
    /// </summary>
    public class GridFieldPropertyGrid : FieldPropertyGrid
    {
        protected override GalreToField LoadField()
        {
            // The cast requires EntityPart to be an EntityGridPart.
            GalreToField[] fields = ((EntityGridPart)EntityPart).Fields;
            if (fields == null)
                return null;

            foreach (GalreToField field in fields)
            {
                if (string.Compare(field.Name, FieldName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    field.AddGridFieldProperties();
                    return field;
                }
            }

            return null;
        }
    }
}
