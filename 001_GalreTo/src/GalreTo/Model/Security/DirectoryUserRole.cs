/*
 * Connects a directory user entity to a directory role entity through two properties. Once both
 * are set, it adds a load method that finds rows by user name and role name. Check reports each
 * missing property through Project.Throw. AddMethods returns without adding anything when either
 * property is missing, so the method property stays null in that case.
 */
using System.Xml.Schema;
using GalreTo.Model.Common;

namespace GalreTo.Model.Security
{
	public class DirectoryUserRole : DirectoryEntity
	{
        internal DirectoryUserRole(Entity entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Set only by AddMethods, which leaves it null until both link properties exist.
        /// </summary>
        private Code.Method m_loadMethodByNames;

        public Code.Method LoadByUserNameAndRoleNameMethod
        {
            get { return m_loadMethodByNames; }
            private set { m_loadMethodByNames = value; }
        }

        private Property m_roleProperty;

        public Property RoleProperty
        {
            get { return m_roleProperty; }
            internal set { m_roleProperty = value; }
        }

        private Property m_userProperty;

        public Property UserProperty
        {
            get { return m_userProperty; }
            internal set { m_userProperty = value; }
        }

        internal void Check()
        {
            if (RoleProperty is null)
            {
                Project.Throw(Entity.Project, new CodeFluentException(Entity, GalreTo.Model.UI.UIResources.DirectoryUserRoleMissingRolePropertyErrorText));
            }
            if (UserProperty is null)
            {
                Project.Throw(Entity.Project, new CodeFluentException(Entity, GalreTo.Model.UI.UIResources.DirectoryUserRoleMissingUserPropertyErrorText));
            }
        }

        internal void AddMethods()
        {
            // The load text refers to both properties by name, so without them there is nothing to
            // build.
            if (UserProperty is null || RoleProperty is null)
            {
                return;
            }

            // Each parameter is the camel-cased entity name followed by the name of that entity's
            // name property.
            string userParameter = GalreTo.Runtime.Utilities.ConvertUtilities.Camel(Entity.Project.DirectoryUser.Name) + Entity.Project.DirectoryUser.UserNameProperty.Name;
            string roleParameter = GalreTo.Runtime.Utilities.ConvertUtilities.Camel(Entity.Project.DirectoryRole.Name) + Entity.Project.DirectoryRole.RoleNameProperty.Name;

            // For a user entity User with UserName and a role entity Role with RoleName, this
            // gives "LoadUserUserNameAndRoleRoleName".
            string loadMethodByNamesMethodPrefix = "Load" + Entity.Project.DirectoryUser.Name + Entity.Project.DirectoryUser.UserNameProperty.Name + "And" + Entity.Project.DirectoryRole.Name + Entity.Project.DirectoryRole.RoleNameProperty.Name;
            // Builds a declarative load with two parameters, each compared through this entity's
            // link property to the target entity's name property.
            string loadMethodByNamesMethodBody = string.Concat(new string[]
            {
                "load(", userParameter, ", ", roleParameter, ") where ",
                UserProperty.Name, ".", Entity.Project.DirectoryUser.UserNameProperty.Name, " = @", userParameter, " and ",
                RoleProperty.Name, ".", Entity.Project.DirectoryRole.RoleNameProperty.Name, " = @", roleParameter
            });

            LoadByUserNameAndRoleNameMethod = AddMethod(loadMethodByNamesMethodPrefix, loadMethodByNamesMethodBody);
        }
    }
}
