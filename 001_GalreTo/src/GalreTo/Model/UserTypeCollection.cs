/*
 * Keeps the user types of a parent node and refuses, at insert time, any user type whose name is
 * null, reporting the missing name attribute through a CodeFluentException. An empty clone is
 * created with no parent.
 */
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a collection of <see cref="GalreTo.Model.UserType"/>.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class UserTypeCollection : ChildNodeCollection<UserType>
    {
        internal UserTypeCollection(Node parentNode): base(parentNode)
        {
        }

        protected override SortableBindingCollection<UserType, string> CloneEmptyCollection()
        {
            return new UserTypeCollection(null);
        }

        protected override void InsertItem(int index, UserType item)
        {
            if (item != null && item.Name == null)
            {
                throw new Common.CodeFluentException(item, ExceptionResources.AttributeCanNotBeEmpty("name", Node.GetName(item.Element)));
            }

            base.InsertItem(index, item);
        }
    }
}
