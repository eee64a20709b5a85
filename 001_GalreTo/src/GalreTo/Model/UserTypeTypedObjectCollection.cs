using System.Collections.ObjectModel;

namespace GalreTo.Model
{
    /// <summary>
    /// The properties and view properties whose type is a given user type.
    /// </summary>
    public class UserTypeTypedObjectCollection : Collection<Node>
    {
        private readonly UserType _userType;

        internal UserTypeTypedObjectCollection(UserType userType)
        {
            _userType = userType;
        }

        /// <summary>
        /// Gets the user type the collected nodes are typed with.
        /// </summary>
        public UserType UserType
        {
            get { return _userType; }
        }

        /// <summary>
        /// Adds a node once; a node already in the collection is not added again.
        /// </summary>
        public new void Add(Node node)
        {
            if (node != null && !Contains(node))
                base.Add(node);
        }
    }
}
