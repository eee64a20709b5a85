/*
 * Provides a BinaryField variant for row-version columns. Create binds a new field to the given
 * property, defaulting to "RowVersion" when the name is null, and uses that property name as the
 * header text.
 */
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class RowVersionField : BinaryField
    {
        protected override DataControlField CreateField()
        {
            return new RowVersionField();
        }

        public static RowVersionField Create(string propertyName)
        {
            if (propertyName == null)
            {
                propertyName = "RowVersion";
            }

            RowVersionField newField = new RowVersionField();
            newField.DataField = propertyName;
            newField.HeaderText = newField.DataField;
            return newField;
        }
    }
}
