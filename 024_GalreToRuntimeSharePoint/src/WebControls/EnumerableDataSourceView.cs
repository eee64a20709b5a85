#region Using directives

using System;
using System.Collections;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// An enumerable data source view.
    /// </summary>
    public class EnumerableDataSourceView : DataSourceView
    {
        /// <summary>
        /// Set by the owning data source right after construction; internal so that only this
        /// assembly assigns it.
        /// </summary>
        internal IEnumerable _enumerable;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerableDataSourceView"/> class.
        /// </summary>
        /// <param name="owner">The owner data source.</param>
        public EnumerableDataSourceView(IDataSource owner)
            : base(owner, String.Empty)
        {
        }

        public IEnumerable Enumerable
        {
            get
            {
                return _enumerable;
            }
        }

        /// <summary>
        /// The arguments are ignored: no sorting, paging or row count is done, and the collection
        /// is returned as given, null included.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            return _enumerable;
        }
    }
}
