using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web.UI.WebControls.WebParts;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Defines the arguments to the various event related to generic data source controls.
    /// </summary>
    public class EntityDataSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the EntityDataSourceEventArgs class.
        /// </summary>
        /// <param name="operation">The actual operation have to be performed.</param>
        public EntityDataSourceEventArgs(DataSourceOperation operation)
        {
            this.Operation = operation;
        }

        /// <summary>
        /// Gets the actual operation have to be performed.
        /// </summary>
        public DataSourceOperation Operation { get; private set; }

        /// <summary>
        /// Gets or sets the entity instance.
        /// </summary>
        public IGalreToEntity EntityInstance { get; set; }

        /// <summary>
        /// Gets or sets the actual entity instance keys values to used while searching or updating.
        /// </summary>
        public IDictionary Keys { get; set; }

        /// <summary>
        /// Gets or sets the actual entity instance row version.
        /// </summary>
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of field values.
        /// </summary>
        public IDictionary Values { get; set; }

        /// <summary>
        /// Gets or sets the old values dictionary.
        /// </summary>
        public IDictionary OldValues { get; set; }
	}
}
