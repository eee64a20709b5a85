using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Office.SharePoint.Lists;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Web.UI;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo view descriptor.
    /// </summary>
    public class GalreToViewDescriptor : IFormattable, IDisplayable, INamed, IComparable, IComparable<GalreToViewDescriptor>
    {
        #region Fields
        
        private GalreToEntityDescriptor _entity;
        private string _textResourceKey;
        private string _defaultText;
        private string _name;
        private string _endUserIconUrl;
        private Dictionary<string, GalreToPropertyDescriptor> _properties;
        private PropertyDescriptorCollection _propertyDescriptors;
        private ViewOptions _options;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToViewDescriptor"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="textResourceKey">Text resource key.</param>
        /// <param name="options">The options.</param>
        /// <param name="properties">The properties.</param>
        public GalreToViewDescriptor(string name, string textResourceKey, ViewOptions options, GalreToPropertyDescriptor[] properties)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (textResourceKey == null)
                throw new ArgumentNullException("textResourceKey");

            if (properties == null)
                throw new ArgumentNullException("properties");

            _name = name;
            _textResourceKey = textResourceKey;
            _defaultText = ConvertUtilities.Decamelize(name);
            _options = options;

            // Property names are unique regardless of case. A duplicate name, including one that
            // differs only in case, makes Add throw ArgumentException. A null property name also
            // throws.
            _properties = new Dictionary<string, GalreToPropertyDescriptor>(StringComparer.OrdinalIgnoreCase);
            foreach (GalreToPropertyDescriptor p in properties)
                _properties.Add(p.Name, p);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the excel URL.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>A <see cref="System.String"/> containing the Excel URL.</returns>
        public string GetExcelUrl(GalreToMethodDescriptor method)
        {
            return GetExcelUrl(method, false);
        }

        /// <summary>
        /// Gets the excel URL.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="secure">if set to <c>true</c> [secure].</param>
        /// <returns>A <see cref="System.String"/> containing the Excel URL.</returns>
        public string GetExcelUrl(GalreToMethodDescriptor method, bool secure)
        {
            // A null method means the entity's LoadAll method is used.
            if (method == null)
                method = this.Entity.LoadAllMethod;

            // Returns null when no office list URL is available for the current UI culture, so
            // callers must handle a missing link.
            string offListUrl = this.Entity.Project.GetOfficeListUrl(CultureInfo.CurrentUICulture);
            if (offListUrl != null)
            {
                // The query file name concatenates the entity type name, the method name and the
                // view name, for example "Customer" + "LoadAll" + "Default" + ".iqy", and is then
                // passed through PathToValidFileName.
                string fileName = IOUtilities.PathToValidFileName(Entity.EntityType.Name + method.Name + Name + ".iqy");
                // The method and view are identified by their permanent model ids in braced GUID
                // form ("B").
                return ListsPage.GetQueryFileUrl(offListUrl, method.PermanentModelId.ToString("B"), this.PermanentModelId.ToString("B"), fileName, "office2003", null, null, secure, new object[0]);
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the permanent model id.
        /// </summary>
        /// <value>The permanent model id.</value>
        public Guid PermanentModelId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public ViewOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the text resource key used to get the display name.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Gets the end user display name.
        /// </summary>
        /// <value>The end user display name.</value>
        public virtual string EndUserDisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(EndUserResourceKey))
                    return DisplayName;

                return Entity.Project.GetResourceString(EndUserResourceKey, DisplayName);
            }
        }

        /// <summary>
        /// Gets or sets the end user sort order.
        /// </summary>
        /// <value>The end user sort order.</value>
        public int EndUserSortOrder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end user resource key.
        /// </summary>
        /// <value>The end user resource key.</value>
        public string EndUserResourceKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end user icon URL.
        /// </summary>
        /// <value>The end user icon URL.</value>
        public string EndUserIconUrl
        {
            get
            {
                // A null or empty icon URL falls back to the generic item image, so this getter
                // never returns null or empty.
                if (string.IsNullOrEmpty(_endUserIconUrl))
                    return "/_layouts/images/ITGEN.GIF";

                return _endUserIconUrl;
            }
            set
            {
                _endUserIconUrl = value;
            }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                return _entity;
            }
            // Assigning the entity also assigns it to every property descriptor and rebuilds the
            // descriptor collection. PropertyDescriptors is null until this setter has run.
            internal set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                _entity = value;

                _propertyDescriptors = new PropertyDescriptorCollection(null);
                foreach (GalreToPropertyDescriptor d in _properties.Values)
                {
                    d.Entity = _entity;
                    _propertyDescriptors.Add(d);
                }
            }
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The property descriptor or null.</returns>
        public virtual GalreToPropertyDescriptor GetProperty(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            GalreToPropertyDescriptor d;
            if (_properties.TryGetValue(name, out d))
                return d;
            return null;
        }

        /// <summary>
        /// Gets the property descriptors.
        /// </summary>
        /// <value>The property descriptors.</value>
        public virtual PropertyDescriptorCollection PropertyDescriptors
        {
            get
            {
                return _propertyDescriptors;
            }
        }

        /// <summary>
        /// Gets the <see cref="GalreToPropertyDescriptor"/> descriptors.
        /// </summary>
        /// <value>The properties.</value>
        public virtual IEnumerable<GalreToPropertyDescriptor> Properties
        {
            get
            {
                return _properties.Values;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public virtual string DisplayName
        {
            get
            {
                return Entity.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Returns the formatted value.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>A <see cref="System.String"/> containing the formatted value.</returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return this.ToString();

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        /// <summary>
        /// Gets the default grid fields.
        /// </summary>
        /// <returns>An array of the default grid fields.</returns>
        public virtual GalreToField[] GetDefaultGridFields()
        {
            List<GalreToField> list = new List<GalreToField>();
            // The Delete and Edit action columns are added only for views that are not read-only.
            // The Select column is always added. Each field's index is list.Count at the moment it
            // is created, so indexes follow column order.
            if ((Options & ViewOptions.ReadOnly) == 0)
            {
                list.Add(new GalreToField(SR.GetString("partActions") + " - " + SR.GetString("partDeleteItem"), list.Count, FieldOptions.ActionDelete));
                list.Add(new GalreToField(SR.GetString("partActions") + " - " + SR.GetString("partEditItem"), list.Count, FieldOptions.ActionEdit));    
            }
            list.Add(new GalreToField(SR.GetString("partActions") + " - " + SR.GetString("partSelectItem"), list.Count, FieldOptions.ActionSelect));

            // The row-version column is hidden but always included, which keeps the value
            // available to grid operations without it being displayed.
            if ((Entity.Options & EntityOptions.RowVersion) != 0)
            {
                GalreToField ff = new GalreToField(FieldOptions.RowVersion.ToString(), list.Count, FieldOptions.Invisible | FieldOptions.AlwaysIncluded | FieldOptions.RowVersion);
                list.Add(ff);
            }

            foreach (GalreToPropertyDescriptor cpd in this.Properties)
            {
                GalreToField c;
                // A lightweight entity property is expanded into one visible column per inner
                // property, named "Outer.Inner", followed by a hidden column for the property
                // itself.
                if (cpd.ProjectEntity != null && (cpd.ProjectEntity.Options & EntityOptions.LightWeight) != 0)
                {
                    foreach (GalreToPropertyDescriptor lp in cpd.ProjectEntity.Properties)
                    {
                        c = new GalreToField(cpd.Name + "." + lp.Name, list.Count);
                        c.AddGridFieldProperties();
                        c.DisplayName = lp.DisplayName;
                        c.Format = lp.Format;
                        c.SetSortable(lp);
                        GalreToRendererDescriptor crd = GalreToRendererDescriptor.GetDefaultRenderer(Entity.Project, RendererType.View, lp.UIType, lp);
                        c.SetRendererXml(RendererType.View, crd.Document.OuterXml, true);
                        list.Add(c);
                    }

                    c = new GalreToField(cpd.Name, list.Count);
                    c.Visible = false;
                    c.AddGridFieldProperties();
                    c.DisplayName = cpd.DisplayName;
                    c.Options |= FieldOptions.LightWeightEntity;
                    c.Format = cpd.Format;
                    c.SetSortable(cpd);
                    GalreToRendererDescriptor crd2 = GalreToRendererDescriptor.GetDefaultRenderer(Entity.Project, RendererType.View, cpd.UIType, cpd);
                    c.SetRendererXml(RendererType.View, crd2.Document.OuterXml, true);
                    list.Add(c);
                }
                else
                {
                    c = new GalreToField(cpd.Name, list.Count);
                    c.AddGridFieldProperties();
                    c.DisplayName = cpd.DisplayName;
                    c.Format = cpd.Format;
                    c.SetSortable(cpd);
                    GalreToRendererDescriptor crd = GalreToRendererDescriptor.GetDefaultRenderer(Entity.Project, RendererType.View, cpd.UIType, cpd);
                    c.SetRendererXml(RendererType.View, crd.Document.OuterXml, true);
                    list.Add(c);
                }
            }

            return list.ToArray();
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // A non-view argument becomes null here, which the typed overload rejects with
            // ArgumentNullException.
            return this.CompareTo(obj as GalreToViewDescriptor);
        }

        #endregion

        #region IComparable<GalreToViewDescriptor> Members

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>A value indicating the relative order of the display names.</returns>
        public int CompareTo(GalreToViewDescriptor other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Views are ordered by localized display name using culture-sensitive comparison, so
            // the order can change with the UI culture.
            return DisplayName.CompareTo(other.DisplayName);
        }

        #endregion

        #endregion
    }
}
