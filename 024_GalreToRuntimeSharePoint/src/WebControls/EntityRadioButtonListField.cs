/*
 * A grid field that puts an EntityRadioButtonList into edit and insert cells. CreateField returns
 * a new field of the same type, made through the project, which the grid then fills through the
 * inherited CopyProperties when it clones the field.
 */
#region GalreTo Runtime

using System.Web.UI.WebControls;
using System.Security.Permissions;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// This field adapts EntityKey based fields to list controls.
    /// </summary>
    public abstract class EntityRadioButtonListField : EntityListControlField
    {
        protected override DataControlField CreateField()
        {
            return Project.CreateProjectObject<EntityRadioButtonListField>();
        }

        protected override ListControl CreateListControl()
        {
            return Project.CreateProjectObject<EntityRadioButtonList>();
        }
    }
}
