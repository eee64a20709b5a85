using System;
using GalreTo.Runtime.UI;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint.WebControls;

using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Describes an entity of the project: its type, key, properties, views, methods and forms. Setting
    /// <see cref="Project"/> links the views, methods and forms back to the entity.
    /// </summary>
    public class GalreToEntityDescriptor : IFormattable, IDisplayable, INamed, IProjectObject
    {
        #region Fields

        private GalreToProjectDescriptor _project;
        private readonly Type _entityType;
        private readonly Type _entityCollectionType;
        private readonly string _textResourceKey;
        private readonly string _defaultText;
        private readonly EntityOptions _options;
        private readonly string[] _dataKeyNames;
        private readonly GalreToPropertyDescriptor[] _properties;
        private readonly GalreToViewDescriptor[] _views;
        private readonly GalreToMethodDescriptor[] _methods;
        private readonly GalreToFormDescriptor[] _forms;

        #endregion

        #region Constructors

        public GalreToEntityDescriptor(Type entityType, Type entityCollectionType, string textResourceKey, EntityOptions options, string[] dataKeyNames, GalreToPropertyDescriptor[] properties, GalreToViewDescriptor[] views, GalreToMethodDescriptor[] methods, GalreToFormDescriptor[] forms)
        {
            if (entityType == null)
                throw new ArgumentNullException("entityType");

            if (textResourceKey == null)
                throw new ArgumentNullException("textResourceKey");

            _entityType = entityType;
            _entityCollectionType = entityCollectionType;
            _textResourceKey = textResourceKey;
            _defaultText = ConvertUtilities.Decamelize(entityType.Name);
            _options = options;
            _dataKeyNames = dataKeyNames ?? new string[0];
            _properties = properties ?? new GalreToPropertyDescriptor[0];
            _views = views ?? new GalreToViewDescriptor[0];
            _methods = methods ?? new GalreToMethodDescriptor[0];
            _forms = forms ?? new GalreToFormDescriptor[0];

            foreach (GalreToPropertyDescriptor property in _properties)
            {
                property.Entity = this;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the project; setting it links the entity's views, methods and forms to the entity.
        /// </summary>
        public GalreToProjectDescriptor Project
        {
            get
            {
                return _project;
            }
            internal set
            {
                _project = value;
                foreach (GalreToViewDescriptor view in _views)
                {
                    view.Entity = this;
                }
                foreach (GalreToMethodDescriptor method in _methods)
                {
                    method.Entity = this;
                }
                foreach (GalreToFormDescriptor form in _forms)
                {
                    form.Entity = this;
                }
            }
        }

        public Type EntityType
        {
            get
            {
                return _entityType;
            }
        }

        public Type EntityCollectionType
        {
            get
            {
                return _entityCollectionType;
            }
        }

        public string Name
        {
            get
            {
                return _entityType.Name;
            }
        }

        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        public EntityOptions Options
        {
            get
            {
                return _options;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                if (_project == null)
                    return _defaultText;

                return _project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets or sets the key of the plural display name's text.
        /// </summary>
        public string PluralResourceKey { get; set; }

        public virtual string PluralDisplayName
        {
            get
            {
                if (_project == null || string.IsNullOrEmpty(PluralResourceKey))
                    return DisplayName;

                return _project.GetResourceString(PluralResourceKey, DisplayName);
            }
        }

        /// <summary>
        /// Gets or sets the expression (a property path) that displays an entity, for instance "Name".
        /// </summary>
        public string DisplayExpression { get; set; }

        /// <summary>
        /// Gets or sets the folder path of the entity's pages, for instance "Sales/Customers".
        /// </summary>
        public string CategoryPath { get; set; }

        public string[] DataKeyNames
        {
            get
            {
                return _dataKeyNames;
            }
        }

        public string ConcatenatedDataKeyNames
        {
            get
            {
                return string.Join(",", _dataKeyNames);
            }
        }

        public GalreToPropertyDescriptor[] Properties
        {
            get
            {
                return _properties;
            }
        }

        public GalreToViewDescriptor[] Views
        {
            get
            {
                return _views;
            }
        }

        public GalreToMethodDescriptor[] Methods
        {
            get
            {
                return _methods;
            }
        }

        public GalreToFormDescriptor[] Forms
        {
            get
            {
                return _forms;
            }
        }

        /// <summary>
        /// Gets the view flagged Default, else the first view; null when there are none.
        /// </summary>
        public virtual GalreToViewDescriptor DefaultView
        {
            get
            {
                foreach (GalreToViewDescriptor view in _views)
                {
                    if ((view.Options & ViewOptions.Default) != 0)
                        return view;
                }
                return _views.Length > 0 ? _views[0] : null;
            }
        }

        /// <summary>
        /// Gets the form flagged Default, else the first form; null when there are none.
        /// </summary>
        public virtual GalreToFormDescriptor DefaultForm
        {
            get
            {
                foreach (GalreToFormDescriptor form in _forms)
                {
                    if ((form.Options & FormOptions.Default) != 0)
                        return form;
                }
                return _forms.Length > 0 ? _forms[0] : null;
            }
        }

        public virtual GalreToMethodDescriptor LoadAllMethod
        {
            get
            {
                return FindMethod(MethodOptions.LoadAll);
            }
        }

        public virtual GalreToMethodDescriptor LoadByKeyMethod
        {
            get
            {
                return FindMethod(MethodOptions.LoadByKey);
            }
        }

        public IEnumerable<GalreToViewDescriptor> EndUserViews
        {
            get
            {
                foreach (GalreToViewDescriptor view in _views)
                {
                    if ((view.Options & ViewOptions.EndUserEnabled) != 0)
                        yield return view;
                }
            }
        }

        public IEnumerable<GalreToMethodDescriptor> EndUserMethods
        {
            get
            {
                foreach (GalreToMethodDescriptor method in _methods)
                {
                    if ((method.Options & MethodOptions.EndUserEnabled) != 0)
                        yield return method;
                }
            }
        }

        #endregion

        #region Methods

        private GalreToMethodDescriptor FindMethod(MethodOptions option)
        {
            foreach (GalreToMethodDescriptor method in _methods)
            {
                if ((method.Options & option) != 0)
                    return method;
            }
            return null;
        }

        /// <summary>
        /// Gets a method by key, else by name, ignoring case; null when there is none.
        /// </summary>
        public virtual GalreToMethodDescriptor GetMethod(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            foreach (GalreToMethodDescriptor method in _methods)
            {
                if (string.Equals(method.Key, name, StringComparison.OrdinalIgnoreCase))
                    return method;
            }
            foreach (GalreToMethodDescriptor method in _methods)
            {
                if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase))
                    return method;
            }
            return null;
        }

        /// <summary>
        /// Gets a view by key, else by name, ignoring case; null when there is none.
        /// </summary>
        public virtual GalreToViewDescriptor GetView(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            foreach (GalreToViewDescriptor view in _views)
            {
                if (string.Equals(view.Key, name, StringComparison.OrdinalIgnoreCase))
                    return view;
            }
            foreach (GalreToViewDescriptor view in _views)
            {
                if (string.Equals(view.Name, name, StringComparison.OrdinalIgnoreCase))
                    return view;
            }
            return null;
        }

        /// <summary>
        /// Gets a property by name, ignoring case; null when there is none.
        /// </summary>
        public virtual GalreToPropertyDescriptor GetProperty(string name)
        {
            if (name == null)
                return null;

            foreach (GalreToPropertyDescriptor property in _properties)
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                    return property;
            }
            return null;
        }

        /// <summary>
        /// Gets the menu of the entity's rows; the grid adds it to its controls.
        /// </summary>
        public virtual MenuTemplate GetMenu()
        {
            MenuTemplate menu = new MenuTemplate();
            menu.ID = "cfm_" + _entityType.Name;
            return menu;
        }

        /// <summary>
        /// Reads the entity key of the request: the "ek" value under EntityKey and each data key name's value.
        /// With no key in the request, an empty dictionary when emptyIfMissing is set, else null.
        /// </summary>
        public virtual IOrderedDictionary ParseEntityKeyFromContext(bool emptyIfMissing)
        {
            OrderedDictionary key = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                string entityKey = context.Request[VirtualPagePath.QueryStringEntityKeyParameter];
                if (!string.IsNullOrEmpty(entityKey))
                {
                    key["EntityKey"] = entityKey;
                }
                foreach (string name in _dataKeyNames)
                {
                    string value = context.Request[name];
                    if (value != null)
                    {
                        key[name] = value;
                    }
                }
            }

            if (key.Count == 0 && !emptyIfMissing)
                return null;

            return key;
        }

        /// <summary>
        /// Splits an entity key into the values of the data key names, typed as their properties.
        /// </summary>
        public virtual IOrderedDictionary ParseEntityKey(string entityKey)
        {
            Type[] types = new Type[_dataKeyNames.Length];
            for (int i = 0; i < types.Length; i++)
            {
                GalreToPropertyDescriptor property = GetProperty(_dataKeyNames[i]);
                types[i] = property != null ? property.PropertyType : typeof(string);
            }

            OrderedDictionary key = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            object[] values = GalreToPersistence.ParseEntityKey(entityKey, types, new object[types.Length]);
            for (int i = 0; i < _dataKeyNames.Length && values != null && i < values.Length; i++)
            {
                key[_dataKeyNames[i]] = values[i];
            }
            return key;
        }

        /// <summary>
        /// Gets the URL of the page showing an entity: the popup page (choice when the renderer writes, else show)
        /// for a modal popup, else the entity's own page "EntityNamePostfix.aspx" next to the current page.
        /// </summary>
        public virtual string GetEntityUrl(string pagePostfix, RendererType rendererType, bool showModalPopup)
        {
            if (showModalPopup || string.IsNullOrEmpty(pagePostfix))
            {
                VirtualPagePath path = new VirtualPagePath();
                path.PageType = GalreToRendererDescriptor.IsWrite(rendererType) ? VirtualPageType.EntityChoice : VirtualPageType.EntityShow;
                return path.BuildVirtualPath(_project);
            }
            return _entityType.Name + pagePostfix + ".aspx";
        }

        /// <summary>
        /// Sets the entity's properties from the values of the same name; other values are skipped.
        /// </summary>
        public virtual void CopyFrom(IGalreToEntity entity, IDictionary values)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (values == null)
                return;

            foreach (DictionaryEntry entry in values)
            {
                GalreToPropertyDescriptor property = GetProperty(entry.Key as string);
                if (property != null && !property.IsReadOnly)
                {
                    property.SetValue(entity, entry.Value);
                }
            }
        }

        /// <summary>
        /// Sets the entity's properties from the request values of the same name.
        /// </summary>
        public virtual void CopyFromContext(IGalreToEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            HttpContext context = HttpContext.Current;
            if (context == null)
                return;

            Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (GalreToPropertyDescriptor property in _properties)
            {
                string value = context.Request[property.Name];
                if (value != null)
                {
                    values[property.Name] = value;
                }
            }
            CopyFrom(entity, values);
        }

        private PropertyInfo RowVersionProperty
        {
            get
            {
                if ((_options & EntityOptions.RowVersion) == 0)
                    return null;

                return _entityType.GetProperty("RowVersion", BindingFlags.Public | BindingFlags.Instance);
            }
        }

        /// <summary>
        /// Sets the row version of an entity; nothing happens for an entity without one.
        /// </summary>
        public virtual void SetRowVersion(IGalreToEntity entity, byte[] rowVersion)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            PropertyInfo pi = RowVersionProperty;
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(entity, rowVersion, null);
            }
        }

        /// <summary>
        /// Gets the row version of an entity in hexadecimal; null for an entity without one.
        /// </summary>
        public virtual string GetRowVersionString(IGalreToEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            PropertyInfo pi = RowVersionProperty;
            byte[] rowVersion = pi != null ? pi.GetValue(entity, null) as byte[] : null;
            if (rowVersion == null)
                return null;

            return ConvertUtilities.ToHexa(rowVersion);
        }

        #region IFormattable Members

        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return this.ToString();

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        public override string ToString()
        {
            return _entityType.FullName;
        }

        #endregion
    }
}
