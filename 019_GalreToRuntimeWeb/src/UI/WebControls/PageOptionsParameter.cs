using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>Provides a parameter that evaluates sorting and paging information from a <see cref="T:System.Web.UI.WebControls.GridView"/> control.</summary>
    public class PageOptionsParameter : Parameter
    {
        /// <summary>The page options.</summary>
        private PageOptions _pageOptions;

        /// <summary>Gets the evaluated contents of the parameter in the specified context.</summary>
        /// <param name="context">The <see cref="T:System.Web.HttpContext"/> for the current HTTP request.</param>
        /// <param name="control">A <see cref="T:System.Web.UI.Control"/> to use for contextual information during evaluation.</param>
        /// <returns>An <see cref="T:System.Object"/> containing the Value of the parameter.</returns>
        protected override object Evaluate(HttpContext context, Control control)
        {
            // Returns the same cached instance until a sort postback or the setter replaces it.
            return this.PageOptions;
        }

        /// <summary>Saves the server control's view state.</summary>
        /// <returns>An <see cref="T:System.Object"/> that represents the server control's saved view state.</returns>
        protected override object SaveViewState()
        {
            // Keys are collected first, because removing them while enumerating ViewState.Keys
            // would invalidate the enumeration.
            ArrayList list = new ArrayList();
            foreach (string key in this.ViewState.Keys)
            {
                // PageOptions entries are removed so they are never written into the page's view
                // state. Only plain values such as sort and page size are kept.
                PageOptions p = this.ViewState[key] as PageOptions;
                if (p != null)
                {
                    list.Add(key);
                }
            }

            foreach (string key in list)
            {
                this.ViewState.Remove(key);
            }

            return base.SaveViewState();
        }

        /// <summary>Gets or sets the options to use when evaluating the parameter.</summary>
        /// <returns>The options to use when evaluating the parameter.</returns>
        public virtual PageOptions PageOptions
        {
            get
            {
                if (this._pageOptions == null)
                {
                    // Built from the current view-state values the first time it is read. Later
                    // changes to these properties do not reach an instance that already exists.
                    this._pageOptions = new PageOptions();
                    this._pageOptions.DefaultPageSize = this.DefaultPageSize;
                    this._pageOptions.IndexParameterIsRowIndex = this.IndexParameterIsRowIndex;
                    if (!string.IsNullOrEmpty(this.SortExpression))
                    {
                        // Only one sort column is ever added, taken from SortExpression and
                        // SortDirection.
                        this._pageOptions.OrderByArguments.Add(this.SortExpression, (this.SortDirection == SortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    }
                }
                return this._pageOptions;
            }
            set
            {
                this._pageOptions = value;
            }
        }

        /// <summary>Gets or sets the sort direction.</summary>
        /// <returns>One of the <see cref="T:System.Web.UI.WebControls.SortDirection"/> values specifying the sort direction. The default is <see cref="F:System.Web.UI.WebControls.SortDirection.Ascending"/>.</returns>
        [DefaultValue(SortDirection.Ascending)]
        public SortDirection SortDirection
        {
            get
            {
                object o = this.ViewState["SortDirection"];
                if (o == null)
                {
                    return SortDirection.Ascending;
                }
                return (SortDirection)o;
            }
            set
            {
                this.ViewState["SortDirection"] = value;
                this.OnParameterChanged();
            }
        }

        /// <summary>Gets or sets the sort column expression.</summary>
        /// <returns>The sort column expression.</returns>
        [DefaultValue("")]
        public string SortExpression
        {
            get
            {
                object o = this.ViewState["SortExpression"];
                if (o == null)
                {
                    return string.Empty;
                }
                return (string)o;
            }
            set
            {
                this.ViewState["SortExpression"] = value;
                this.OnParameterChanged();
            }
        }

        /// <summary>Gets or sets the default page size of paged models, i.e. models based on resultsets.</summary>
        /// <value>The default page size.</value>
        [DefaultValue(int.MaxValue)]
        public int DefaultPageSize
        {
            get
            {
                object o = this.ViewState["DefaultPageSize"];
                if (o == null)
                {
                    // With no value set, the page size is unbounded, so the default is effectively
                    // no paging.
                    return int.MaxValue;
                }
                return (int)o;
            }
            set
            {
                this.ViewState["DefaultPageSize"] = value;
                this.OnParameterChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether the index parameter is a row index.<para>By default, <c>TRUE</c>.</para></summary>
        /// <value>
        /// <para> <c>TRUE</c> if the index parameter is a row index; otherwise, <c>FALSE</c>.</para>
        /// <para>By default, <c>TRUE</c>.</para>
        /// </value>
        [DefaultValue(true)]
        public bool IndexParameterIsRowIndex
        {
            get
            {
                object o = this.ViewState["IndexParameterIsRowIndex"];
                if (o == null)
                {
                    return true;
                }
                return (bool)o;
            }
            set
            {
                this.ViewState["IndexParameterIsRowIndex"] = value;
                this.OnParameterChanged();
            }
        }

        /// <summary>Handles the post back.</summary>
        /// <param name="e">The <see cref="T:System.Web.UI.WebControls.GridViewSortEventArgs"/> instance containing the event data.</param>
        public void HandlePostBackEvent(GridViewSortEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Clears the cache so the next read of PageOptions rebuilds it with the new sort.
            this._pageOptions = null;

            // Clicking the same column again flips the direction. A new column uses the direction
            // the grid requested.
            if (this.SortExpression == e.SortExpression)
            {
                this.SortDirection = ((this.SortDirection != SortDirection.Ascending) ? SortDirection.Ascending : SortDirection.Descending);
            }
            else
            {
                this.SortExpression = e.SortExpression;
                this.SortDirection = e.SortDirection;
            }
            // The grid's own sort handling is cancelled, because sorting is done by the query
            // through PageOptions.
            e.Cancel = true;
        }
    }
}
