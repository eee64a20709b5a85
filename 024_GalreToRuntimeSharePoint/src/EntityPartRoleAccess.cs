/*
 * Holds one role's delete, read, write and create access levels, each an EntityPartAccess value,
 * together with the role's name. Instances are ordered by RoleName alone, so sorting a list of
 * them arranges the entries by role name. IsUnset reports whether none of the four levels has been
 * set.
 */
using System;

namespace GalreTo.Runtime.SharePoint
{
    [Serializable()]
    public class EntityPartRoleAccess : IComparable, IComparable<EntityPartRoleAccess>
    {
        public EntityPartRoleAccess()
            : base()
        {
        }

        public EntityPartAccess Delete
        {
            get;
            set;
        }

        public EntityPartAccess Read
        {
            get;
            set;
        }

        public EntityPartAccess Write
        {
            get;
            set;
        }

        public EntityPartAccess Create
        {
            get;
            set;
        }

        public string RoleName
        {
            get;
            set;
        }

        public bool IsUnset
        {
            get
            {
                // This is true only when all four levels equal Unset; a Read of any other value is
                // enough to make it false.
                return Read == EntityPartAccess.Unset &&
                    Write == EntityPartAccess.Unset &&
                    Create == EntityPartAccess.Unset &&
                    Delete == EntityPartAccess.Unset;
            }
        }

        public override string ToString()
        {
            return "'" + RoleName + "' D:" + Delete + " R:" + Read + " W:" + Write + " C:" + Create;
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // An argument of any other type becomes null through the as cast, so the call throws
            // ArgumentNullException instead of returning an order.
            return CompareTo(obj as EntityPartRoleAccess);
        }

        #endregion

        #region IComparable<EntityPartRoleAccess> Members

        public int CompareTo(EntityPartRoleAccess other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Only the names are compared, so two entries with the same name but different access
            // levels compare as equal (0).
            return RoleName.CompareTo(other.RoleName);
        }

        #endregion
    }
}
