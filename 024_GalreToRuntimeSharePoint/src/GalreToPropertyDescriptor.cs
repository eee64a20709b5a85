using System;
using GalreTo.Runtime.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Describes a property of an entity or a view: how it is shown (UIType, renderers) and, for a relation, which methods
    /// and views choose and manage the related entities.
    /// </summary>
    public class GalreToPropertyDescriptor : PropertyDescriptor, IFormattable, IDisplayable, INamed
    {
        #region Fields

        private GalreToEntityDescriptor _entity;
        private readonly UIType _uiType;
        private readonly string _textResourceKey;
        private readonly string _defaultText;
        private readonly PropertyOptions _options;
        private readonly Type _propertyType;
        private readonly Dictionary<RendererType, RelationRendererModes> _relationRendererModes = new Dictionary<RendererType, RelationRendererModes>();

        #endregion

        #region Constructors

        public GalreToPropertyDescriptor(UIType uiType, string name, string textResourceKey, PropertyOptions options, Type propertyType, params string[] rendererKeys)
            : base(name, new Attribute[0])
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (textResourceKey == null)
                throw new ArgumentNullException("textResourceKey");

            if (propertyType == null)
                throw new ArgumentNullException("propertyType");

            _uiType = uiType;
            _textResourceKey = textResourceKey;
            _defaultText = ConvertUtilities.Decamelize(name);
            _options = options;
            _propertyType = propertyType;
            RendererKeys = rendererKeys ?? new string[0];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the entity this property belongs to.
        /// </summary>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                return _entity;
            }
            internal set
            {
                _entity = value;
            }
        }

        /// <summary>
        /// Gets the entity descriptor of the property's type, or null when the property holds no project entity.
        /// </summary>
        public virtual GalreToEntityDescriptor ProjectEntity
        {
            get
            {
                if (_entity == null || _entity.Project == null || (_options & PropertyOptions.IsEntity) == 0)
                    return null;

                return _entity.Project.GetEntity(_propertyType.FullName);
            }
        }

        public virtual PropertyOptions Options
        {
            get
            {
                return _options;
            }
        }

        public virtual UIType UIType
        {
            get
            {
                return _uiType;
            }
        }

        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        public string Format { get; set; }

        /// <summary>
        /// Gets or sets the keys of the renderers of the property.
        /// </summary>
        public string[] RendererKeys { get; set; }

        /// <summary>
        /// Gets or sets the key of the method that loads the entities to choose from.
        /// </summary>
        public string ChoiceMethodKey { get; set; }

        /// <summary>
        /// Gets or sets the key of the view the choice shows.
        /// </summary>
        public string ChoiceViewKey { get; set; }

        /// <summary>
        /// Gets or sets the key of the method that loads the related entities.
        /// </summary>
        public string RelationLoadMethodKey { get; set; }

        /// <summary>
        /// Gets or sets the key of the method that adds and removes related entities.
        /// </summary>
        public string ManageMethodKey { get; set; }

        /// <summary>
        /// Gets or sets the modes used for a renderer type that has none of its own.
        /// </summary>
        public RelationRendererModes DefaultRelationRendererModes { get; set; }

        public override string DisplayName
        {
            get
            {
                if (_entity == null || _entity.Project == null)
                    return _defaultText;

                return _entity.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        public override Type ComponentType
        {
            get
            {
                return _entity != null ? _entity.EntityType : typeof(object);
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return (_options & PropertyOptions.ReadOnly) != 0;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return _propertyType;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets how a relation is rendered for a renderer type.
        /// </summary>
        public virtual RelationRendererModes GetRelationRendererModes(RendererType rendererType)
        {
            RelationRendererModes modes;
            if (_relationRendererModes.TryGetValue(rendererType, out modes))
                return modes;

            return DefaultRelationRendererModes;
        }

        public virtual void SetRelationRendererModes(RendererType rendererType, RelationRendererModes modes)
        {
            _relationRendererModes[rendererType] = modes;
        }

        /// <summary>
        /// Gets the name a form binds the related entity's key to, for instance "CustomerEntityKey".
        /// </summary>
        public virtual string GetEntityKeyBindName()
        {
            return Name + "EntityKey";
        }

        private PropertyInfo GetPropertyInfo(object component)
        {
            return component.GetType().GetProperty(Name, BindingFlags.Public | BindingFlags.Instance);
        }

        public override object GetValue(object component)
        {
            if (component == null)
                return null;

            PropertyInfo pi = GetPropertyInfo(component);
            return pi != null ? pi.GetValue(component, null) : null;
        }

        public override void SetValue(object component, object value)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            PropertyInfo pi = GetPropertyInfo(component);
            if (pi == null || !pi.CanWrite)
                return;

            pi.SetValue(component, ConvertUtilities.ChangeType(value, pi.PropertyType, CultureInfo.CurrentCulture), null);
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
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
            return Name;
        }

        #endregion
    }
}
