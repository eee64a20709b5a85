using System;
using GalreTo.Runtime.UI;

namespace GalreTo.Model
{
    public partial class Property
    {
        /// <summary>
        /// Returns whether the name is this property's name, ignoring case.
        /// </summary>
        /// <summary>
        /// Gets the name the procedures give the parameters that stand for this property.
        /// </summary>
        internal string PersistenceProcedureOrParameterName
        {
            get { return PersistenceName; }
        }

        /// <summary>
        /// Drops the cached type information after the property's project was reloaded, so the
        /// type is resolved again against the reloaded types.
        /// </summary>
        internal void RestorePropertyReference(bool isForRule, bool resetType)
        {
            if (resetType)
                OnTypeInformationReset();
        }

        internal bool IsAnyNameEqual(string name)
        {
            return string.Compare(this.Name, name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Gets whether a property is sortable when it doesn't say: collections and file contents are
        /// not; anything else follows the project default.
        /// </summary>
        internal static bool GetDefaultIsSortable(UIType uiType, Entity entity, Set set)
        {
            if (set != null)
                return false;
            if (uiType == UIType.FileUpload || uiType == UIType.FileLink || uiType == UIType.FileDownload || uiType == UIType.ImageFileUpload)
                return false;
            return entity == null || entity.Project == null || entity.Project.DefaultSortable;
        }
    }
}
