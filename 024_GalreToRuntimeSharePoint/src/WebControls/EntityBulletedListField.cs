namespace GalreTo.Runtime.SharePoint.WebControls
{
	using System.Web.UI.WebControls;

    using GalreTo.Runtime.Web.UI.WebControls;

	/// <summary>
	/// Displays a list of strings in a bulleted format as part of a <see cref="GridView"/> control.
	/// </summary>
	public abstract class EntityBulletedListField : EntityListControlField
	{
        /// <summary>
        /// Returns a project-created instance so cloning keeps the concrete type that the project
        /// supplies.
        /// </summary>
        protected override DataControlField CreateField()
		{
            return this.Project.CreateProjectObject<EntityBulletedListField>();
		}

        protected override ListControl CreateListControl()
        {
            // The list is created through the project, so its Project property is set and its data
            // can be loaded.
            return this.Project.CreateProjectObject<EntityBulletedList>();
        }
	}
}
