/*
 * Resolves and builds category trees addressed by path strings. FindByPath searches the whole tree
 * depth-first. CreateCategory walks a path one segment at a time from a parent, creating and
 * adding any missing category as an XML-backed node. It then binds an optional element, and the
 * messages loaded from it, to the final category.
 */
using System;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using System.Reflection;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Collection of category objects.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class CategoryCollection : ChildNodeCollection<Category>
    {
        internal CategoryCollection(Category parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The search is depth-first: each category's Path is compared ordinally and
        /// case-insensitively before its subcategories are searched, so the first match in that
        /// pre-order wins. A null path returns null.
        /// </summary>
        internal Category FindByPath(string path)
        {
            if (path == null)
            {
                return null;
            }

            foreach (Category category in this)
            {
                if (string.Compare(category.Path, path, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return category;
                }
                Category child = category.SubCategories.FindByPath(path);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        protected override SortableBindingCollection<Category, string> CloneEmptyCollection()
        {
            return new CategoryCollection(null);
        }

        /// <summary>
        /// For segments "A" then "B", A is looked up under parent and created if missing, then B is
        /// looked up under A, and B is returned. A path equal to the string from Handler.GetValue
        /// returns null instead.
        /// </summary>
        internal static Category CreateCategory(Category parent, string path, XmlElement element)
        {
            if (path == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(685, Assembly.GetExecutingAssembly()));
            }
            if (path == Handler.GetValue<string>(398, Assembly.GetExecutingAssembly()))
            {
                return null;
            }

            // The path splits on either of two separator characters. Segments are trimmed, and
            // only an empty first segment is skipped, so an empty later segment is looked up and
            // created under an empty name.
            string[] splitted = path.Split((char)Handler.GetValue<int>(3439, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(1455, Assembly.GetExecutingAssembly()));
            Category category = parent;

            for (int index = 0; index < splitted.Length; ++index)
            {
                string sub = splitted[index].Trim();

                if (index == 0 && sub.Length == 0)
                {
                    continue; // accept '\folder'
                }

                Category child = category.SubCategories[sub];
                if (child == null)
                {
                    XmlElement categoryElement = parent.Project.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3247, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
                    XmlUtilities.SetAttribute(categoryElement, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), sub);

                    child = new Category(category, category.ChildNodes.Count, categoryElement);
                    category.SubCategories.Add(child);
                }

                category = child;
            }

            // Only the last category of the path receives the given element and loads its
            // messages; categories created along the way keep their new elements.
            if (element != null)
            {
                category.Element = element;
                MessageCollection.LoadCollection(element, category, category.Messages);
            }

            return category;
        }
    }
}
