using System.Web.UI;
using System.Collections;
using System.Collections.Specialized;
using GalreTo.Runtime;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a GalreTo data entity source control.
    /// </summary>
    public class EntityDataSourceControl : System.Web.UI.DataSourceControl
    {
        /// <summary>
        /// Sets the view name to DefaultView.
        /// </summary>
        public const string DefaultViewName = "DefaultView";

        /// <summary>
        /// Created once and kept, so IsCollection must be set before the first GetView call.
        /// </summary>
        private DataSourceView _view;

        private IOrderedDictionary _values;

        private GalreToEntityDescriptor _entity;

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        public IOrderedDictionary Values
        {
            get
            {
                return _values;
            }
            set
            {
                if (_values != value)
                {
                    _values = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>The method.</value>
        public GalreToMethodDescriptor Method { get; set; }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public DataSourceView View
        {
            get
            {
                return GetView(DefaultViewName);
            }
        }

        /// <summary>
        /// Gets the GalreTo entity metadata.
        /// </summary>
        /// <value>The GalreTo entity metadata.</value>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                // An explicitly set entity takes priority over the one from EntityPart.
                if (_entity != null)
                    return _entity;

                if (EntityPart != null)
                    return EntityPart.Entity;

                return null;
            }
            set
            {
                _entity = value;
            }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <returns></returns>
        public IDictionary GetKeys()
        {
            byte[] cookie;
            // The cookie that also comes out is thrown away here.
            return EntityDataSourceView.GetKeys(Values, out cookie);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is collection.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is collection; otherwise, <c>false</c>.
        /// </value>
        public bool IsCollection { get; set; }

        /// <summary>
        /// Gets or sets the entity part.
        /// </summary>
        /// <value>The entity part.</value>
        public EntityPart EntityPart { get; set; }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        /// <returns></returns> 
        protected override DataSourceView GetView(string viewName)
        {
            // The requested view name is ignored; there is a single view, named DefaultViewName.
            if (_view == null)
            {
                if (IsCollection)
                {
                    // IsCollection picks between the collection view and the single-entity view.
                    _view = new CollectionDataSourceView(this, DefaultViewName);
                }
                else
                {
                    _view = new EntityDataSourceView(this, DefaultViewName);
                }
            }
            return _view;
        }
	}
}
