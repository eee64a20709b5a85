/*
 * Wraps an IEnumerable as an IDataSource with one view, created in the constructor and returned
 * for every view name. Data-bound controls therefore read the enumerable unchanged through
 * EnumerableDataSourceView.ExecuteSelect.
 */
#region Using directives

using System;
using System.Collections;
using System.Security.Permissions;
using System.Web.UI;

#endregion

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// An enumerable data source.
    /// </summary>
    public class EnumerableDataSource : IDataSource
    {
        private EnumerableDataSourceView _view;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerableDataSource"/> class.
        /// </summary>
        /// <param name="enumerable">The enumerable instance.</param>
        public EnumerableDataSource(IEnumerable enumerable)
        {
            _view = new EnumerableDataSourceView(this);
            _view._enumerable = enumerable;
        }

        public EnumerableDataSourceView View
        {
            get
            {
                return _view;
            }
        }

        event EventHandler IDataSource.DataSourceChanged
        {
            // Handlers are discarded, so this event is never raised.
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Ignores the requested name and hands back the single shared view.
        /// </summary>
        DataSourceView IDataSource.GetView(string viewName)
        {
            return _view;
        }

        ICollection IDataSource.GetViewNames()
        {
            // Reports one view named by the empty string, the same name given to the view's base
            // constructor.
            return new string[] { String.Empty };
        }
    }
}
