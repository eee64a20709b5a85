using System.Collections;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A data source view for an <see cref="EnumerableDataSource"/>.
    /// </summary>
    public class EnumerableDataSourceView : DataSourceView
    {
        /// <summary>
        /// Set only by EnumerableDataSource, right after the view is constructed.
        /// </summary>
        internal IEnumerable _enumerable;
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerableDataSourceView"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="EnumerableDataSource"/> owner.</param>
        public EnumerableDataSourceView(IDataSource owner) : base(owner, "") { }

        /// <summary>
        /// Gets the view data.
        /// </summary>
        /// <value>The data.</value>
        public IEnumerable Enumerable
        {
            get
            {
                return _enumerable;
            }
        }

        /// <summary>
        /// When overridden in a derived class, executes the Select method using the supplied 
        /// select arguments and returns an enumerable list of data.
        /// </summary>
        /// <param name="arguments">Provides additional information used for the select operation.</param>
        /// <returns>An enumerable list of data.</returns>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            // The enumerable is returned as is. Select arguments such as paging or sorting are not
            // applied, and each select enumerates it again.
            return _enumerable;
        }
    }
}
