using System;
using System.Collections;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A data source able to get data from an <see cref="IEnumerable"/>.
    /// </summary>
    public class EnumerableDataSource : IDataSource
    {
        EnumerableDataSourceView _view;
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerableDataSource"/> class.
        /// </summary>
        /// <param name="enumerable">The enumerable.</param>
        public EnumerableDataSource(IEnumerable enumerable)
        {
            // A single view wraps the enumerable exactly as given; null is not rejected.
            _view = new EnumerableDataSourceView(this);
            _view._enumerable = enumerable;
        }

        /// <summary>
        /// Gets the <see cref="EnumerableDataSourceView"/>.
        /// </summary>
        /// <value>The <see cref="EnumerableDataSourceView"/>.</value>
        public EnumerableDataSourceView View
        {
            get
            {
                return _view;
            }
        }

        event EventHandler IDataSource.DataSourceChanged
        {
            // Change notification is never raised, because the data is fixed at construction.
            add { }
            remove { }
        }

        DataSourceView IDataSource.GetView(string viewName)
        {
            return _view;
        }

        ICollection IDataSource.GetViewNames()
        {
            // There is one unnamed view, and GetView returns it whatever name is asked for.
            return new string[] { "" };
        }
    }
}
