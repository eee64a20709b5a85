/*
 * Serves entity collections to ASP.NET data-bound controls. ExecuteSelect turns the select
 * arguments' start row and maximum rows into a page index and size, then passes them with the
 * owner's method and values to GetDataSource. GetDataSource builds the reflected method's argument
 * array and invokes the method statically. For paged methods it places page index, page size and
 * normalized page options first, and it converts the remaining parameters from the values
 * dictionary by name through ConvertParameter. It also works out a pager count, whose meaning
 * depends on the branch taken, and can replace a null or empty result with a single fake entity.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a view on an <see cref="EntityDataSourceControl"/>.
    /// </summary>
    public class CollectionDataSourceView : BaseDataSourceView
    {
        internal CollectionDataSourceView(EntityDataSourceControl owner, string viewName)
            : base(owner, viewName)
        {
        }

        /// <summary>
        /// The four capability flags report delete, paging, total row count and sorting support as
        /// fixed true values.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public override bool CanPage
        {
            get
            {
                return true;
            }
        }

        public override bool CanRetrieveTotalRowCount
        {
            get
            {
                return true;
            }
        }

        public override bool CanSort
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Selects the owner's method (its entity's LoadAll method when none is set) with the owner's values, one page of
        /// the arguments' maximum rows at a time.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            // Without an owner or an entity there is nothing to query, so null is returned instead
            // of a set.
            if (Owner == null || Owner.Entity == null)
                return null;

            // An explicitly configured method takes precedence; otherwise the entity's LoadAll
            // method is used.
            GalreToMethodDescriptor method = Owner.Method ?? Owner.Entity.LoadAllMethod;
            int pageIndex = 0;
            // Page 0 with size int.MaxValue means a single unbounded page when the caller sets no
            // maximum row count.
            int pageSize = int.MaxValue;
            if (arguments != null && arguments.MaximumRows > 0)
            {
                pageSize = arguments.MaximumRows;
                // Integer division maps a start row to the page that contains it. Start row 25
                // with 10 rows per page gives page 2 (rows 20 to 29), so a start row that is not a
                // multiple of the page size is rounded down to its page start.
                pageIndex = arguments.StartRowIndex / pageSize;
            }

            int count;
            // No page options are passed and no fake row is requested. The count receives
            // GetDataSource's pager count, which is -1 when the following page is known to hold
            // rows, so TotalRowCount can then be -1.
            IGalreToSet set = GetDataSource(Owner, Owner.Entity, method, Owner.Values, pageIndex, pageSize, null, false, out count);
            if (arguments != null && arguments.RetrieveTotalRowCount)
            {
                arguments.TotalRowCount = count;
            }
            return set;
        }

        /// <summary>
        /// Works on the clone returned by options.Clone() and qualifies each sort name that does
        /// not start with a bracket. For entity type Customer, Name becomes [Customer].[Name],
        /// while an already bracketed name is left as is. Null options stay null.
        /// </summary>
        private static PageOptions Normalize(GalreToEntityDescriptor entity, PageOptions options)
        {
            if (options == null)
                return null;

            PageOptions newOptions = options.Clone();

            foreach (OrderByArgument orderByArgument in newOptions.OrderByArguments)
            {
                if (!orderByArgument.Name.StartsWith("["))
                    orderByArgument.Name = "[" + entity.EntityType.Name + "].[" + orderByArgument.Name + "]";
            }

            return newOptions;
        }

        /// <summary>
        /// Overload with no prefix to strip, used by GetDataSource for each parameter after the
        /// paging slots.
        /// </summary>
        internal static object ConvertParameter(Control caller, GalreToProjectDescriptor project, GalreToMethodDescriptor method, IOrderedDictionary values, ParameterInfo parameter)
        {
            return ConvertParameter(caller, project, method, values, parameter, null);
        }

        /// <summary>
        /// Reads the value under the reflected parameter's name after removing an optional prefix,
        /// compared case-insensitively. With prefix "new", parameter newName reads values["Name"],
        /// and the trimmed name is also the one looked up on the method descriptor.
        /// </summary>
        internal static object ConvertParameter(Control caller, GalreToProjectDescriptor project, GalreToMethodDescriptor method, IOrderedDictionary values, ParameterInfo parameter, string parameterPrefixToRemove)
        {
            string parameterName = parameter.Name;
            if (parameterPrefixToRemove != null && parameterName.StartsWith(parameterPrefixToRemove, StringComparison.OrdinalIgnoreCase))
            {
                parameterName = parameterName.Substring(parameterPrefixToRemove.Length);
            }

            object value = values[parameterName];

            // A parameter whose type is a project entity is resolved to an entity instance. A
            // value that already is an IGalreToEntity is passed through, and anything else is
            // treated as a key string and loaded by EntityDataSourceView.LoadByEntityKey. A null
            // value skips this branch and goes to type conversion.
            GalreToEntityDescriptor entity = project.GetEntity(parameter.ParameterType.FullName);
            if (entity != null && value != null)
            {
                IGalreToEntity entity2 = value as IGalreToEntity;
                if (entity2 == null)
                    entity2 = EntityDataSourceView.LoadByEntityKey(caller, entity, value.ToString());

                return entity2;
            }

            // When the method describes the parameter, its declared default value is handed to the
            // conversion; otherwise the plain conversion is used. Both use the current UI culture.
            GalreToParameterDescriptor p = method.GetParameter(parameterName);
            if (p != null)
            {
                return ConvertUtilities.ChangeType(value, parameter.ParameterType, p.DefaultValue, CultureInfo.CurrentUICulture);
            }

            return ConvertUtilities.ChangeType(value, parameter.ParameterType, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets <see cref="EnumerableDataSource"/> for the collection returned by the associated method.
        /// </summary>
        /// <exception cref="ArgumentNullException">The <paramref name="entity"/>is a null reference.</exception>
        /// <exception cref="ArgumentNullException">The <paramref name="method"/>is a null reference.</exception>
        public static EnumerableDataSource GetDataSource(Control caller, GalreToEntityDescriptor entity, GalreToMethodDescriptor method, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (method == null)
                throw new ArgumentNullException("method");

            int pagerCount;
            // Wraps the set in an EnumerableDataSource, discarding the pager count and never
            // adding a fake row.
            return new EnumerableDataSource(GetDataSource(caller, entity, method, values, pageIndex, pageSize, pageOptions, false, out pagerCount));
        }

        internal static IGalreToSet GetDataSource(Control caller, GalreToEntityDescriptor entity, GalreToMethodDescriptor method, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions, bool addFakeRowIfEmpty, out int pagerCount)
        {
            // The array is sized to the reflected method's full parameter list. Any slot not
            // filled, for example every converted slot when values is null, stays null.
            object[] parameters = new object[method.MethodInfoParameters.Length];
            int index = 0;
            // Paged methods take page index, page size and normalized options as their first three
            // parameters, so converted parameters start at index 3 for them and at 0 otherwise.
            if ((method.Options & MethodOptions.Paged) == MethodOptions.Paged)
            {
                parameters[index++] = pageIndex;
                parameters[index++] = pageSize;
                parameters[index++] = Normalize(entity, pageOptions);

                if (values != null)
                {
                    for (int i = index; i < parameters.Length; i++)
                    {
                        parameters[index++] = ConvertParameter(caller, entity.Project, method, values, method.MethodInfoParameters[i]);
                    }
                }
            }
            else
            {
                if (values != null)
                {
                    for (int i = index; i < parameters.Length; i++)
                    {
                        parameters[index++] = ConvertParameter(caller, entity.Project, method, values, method.MethodInfoParameters[i]);
                    }
                }
            }

            IGalreToSet o = null;
            // Collection results get their pager count by one of three strategies; single-entity
            // results are wrapped in a one-item set.
            if ((method.Options & MethodOptions.ReturnsCollection) == MethodOptions.ReturnsCollection)
            {
                // A pageIndex of int.MaxValue requests the last page: pages are fetched from 0
                // until one returns fewer than pageSize items, and an empty final page falls back
                // to the previous one. With pageSize 10 and 25 rows, pages of 10, 10 and 5 stop at
                // page 2, giving 10*2+5 = 25. With exactly 20 rows, page 2 is empty, so page 1 is
                // kept and the count is 10*1+10 = 20.
                if ((method.Options & MethodOptions.Paged) == MethodOptions.Paged && pageIndex == int.MaxValue)
                {
                    int currentPageIndex = -1;
                    IGalreToSet lastValid = null;

                    do
                    {
                        currentPageIndex++;
                        parameters[0] = currentPageIndex;
                        lastValid = o;
                        o = (IGalreToSet)method.Invoke(null, parameters);
                    }
                    while (o.Count == pageSize);

                    if (o.Count == 0 && lastValid != null)
                    {
                        o = lastValid;
                        currentPageIndex--;
                    }

                    pagerCount = (pageSize * currentPageIndex) + o.Count;
                }
                else if ((method.Options & MethodOptions.Paged) == MethodOptions.Paged && (pageSize != int.MaxValue) && pageSize > 0)
                {
                    // The following page is probed only when the current page is full; if it has
                    // rows the total is unknown and pagerCount becomes -1. For example, page 3 of
                    // size 10 with 10 rows and a non-empty page 4 yields -1.
                    o = (IGalreToSet)method.Invoke(null, parameters);
                    parameters[0] = pageIndex + 1;
                    IGalreToSet next = null;

                    if (o.Count >= pageSize)
                        next = (IGalreToSet)method.Invoke(null, parameters);

                    if (next != null && next.Count > 0)
                    {
                        pagerCount = -1;
                    }
                    else
                    {
                        // An empty requested page, such as one past the end, walks back page by
                        // page until one has rows or page 0 is reached, and that page is returned
                        // instead.
                        if (o.Count == 0)
                        {
                            int realIndex = pageIndex;
                            if (realIndex > 0)
                            {
                                do
                                {
                                    realIndex--;
                                    parameters[0] = realIndex;
                                    o = (IGalreToSet)method.Invoke(null, parameters);
                                }
                                while (o.Count == 0 && realIndex > 0);
                            }

                            // The count is the full pages before the returned page plus that
                            // page's rows. If page 4 is empty and page 3 has 7 rows of size 10,
                            // the count is 10*3+7 = 37.
                            pagerCount = (pageSize * realIndex) + o.Count;
                        }
                        else
                            pagerCount = (pageSize * pageIndex) + o.Count;
                    }
                }
                else
                {
                    // An unbounded request to a paged method asks for page 0 of size int.MaxValue,
                    // so the whole collection comes back and its count becomes the pager count.
                    if ((method.Options & MethodOptions.Paged) == MethodOptions.Paged)
                    {
                        parameters[0] = 0;
                        parameters[1] = int.MaxValue;
                        o = (IGalreToSet)method.Invoke(null, parameters);
                    }
                    else
                        o = (IGalreToSet)method.Invoke(null, parameters);

                    if (o != null)
                        pagerCount = o.Count;
                    else
                        pagerCount = 0;
                }
            }
            else
            {
                // A single-entity result is coerced and placed in a set so callers always receive
                // a set. pagerCount is 1 even when the coerced entity is null and the set is
                // empty.
                IGalreToEntity temp = EntityDataSourceView.CoerceEntity(method.Invoke(null, parameters));

                // we cannot return null

                GalreToSet set = new GalreToSet();
                o = set;

                if (temp != null)
                    set.Add(temp);

                pagerCount = 1;
            }

            // A null result, or an empty one when addFakeRowIfEmpty is set, is replaced by a
            // one-item set holding a new blank entity. pagerCount is set to 0 so the count reports
            // no real rows.
            if (o == null || (o.Count == 0 && addFakeRowIfEmpty != false))
            {
                GalreToSet set = new GalreToSet();
                o = set;
                set.Add(CreateFake(entity));
                pagerCount = 0;
            }

            return o;
        }

        /// <summary>
        /// Creates a new fake entity to fix issue with the data grid.
        /// </summary>
        /// <returns>Instance of <see cref="IGalreToEntity"/>.</returns>
        public static IGalreToEntity CreateFake(GalreToEntityDescriptor entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Activator.CreateInstance needs a public parameterless constructor on the entity
            // type.
            return (IGalreToEntity)Activator.CreateInstance(entity.EntityType);
        }
    }
}
