using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo parameter descriptor.
    /// </summary>
    public class GalreToParameterDescriptor : PropertyDescriptor, IFormattable, IDisplayable, INamed
    {
        #region Fields

        /// <summary>
        /// Set only through the Method setter, which also fills _parameters; DisplayName
        /// dereferences it, so reading DisplayName before the setter has run throws a
        /// NullReferenceException.
        /// </summary>
        private GalreToMethodDescriptor _method;
        private UIType _uiType;
        private string _textResourceKey;
        private string _defaultText;
        private string _name;
        /// <summary>
        /// Holds the parameters of the resolved method that belong to this descriptor. With an
        /// entity type it may hold several whose names start with Name; without one it holds
        /// exactly one. GetValue and PropertyType read index 0, so they depend on the setter having
        /// run.
        /// </summary>
        private List<ParameterInfo> _parameters;
        private ParameterOptions _options;
        private Type _entityType;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToParameterDescriptor"/> class.
        /// </summary>
        /// <param name="uiType">Type of the UI.</param>
        /// <param name="name">The name.</param>
        /// <param name="textResourceKey">The text resource key.</param>
        /// <param name="options">The options.</param>
        public GalreToParameterDescriptor(UIType uiType, string name, string textResourceKey, ParameterOptions options) : this(uiType, name, textResourceKey, options, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToParameterDescriptor"/> class.
        /// </summary>
        /// <param name="uiType">Type of the UI.</param>
        /// <param name="name">The name.</param>
        /// <param name="textResourceKey">The text resource key.</param>
        /// <param name="options">The options.</param>
        /// <param name="entityType">The entity type or null.</param>
        public GalreToParameterDescriptor(UIType uiType, string name, string textResourceKey, ParameterOptions options, Type entityType)
            : base(name, new Attribute[0])
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (textResourceKey == null)
                throw new ArgumentNullException("textResourceKey");

            _uiType = uiType;
            _name = name;
            _textResourceKey = textResourceKey;
            _defaultText = ConvertUtilities.Decamelize(name);
            _options = options;
            _entityType = entityType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the entity type.
        /// </summary>
        /// <value>The entity type.</value>
        public virtual Type EntityType
        {
            get
            {
                return _entityType;
            }
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public virtual ParameterOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Gets the type of the UI.
        /// </summary>
        /// <value>The type of the UI.</value>
        public virtual UIType UIType
        {
            get
            {
                return _uiType;
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Mirrors the matching rule of the Method setter so overloads can be screened before one
        /// is chosen. With an entity type every parameter whose name starts with Name counts, for
        /// example Name "customer" matches "customerId" and "customerName" for a count of 2.
        /// Without one, only an exact case-insensitive name match counts, and the count is at most
        /// 1.
        /// </summary>
        private int CountValidParameters(MethodInfo mi)
        {
            ParameterInfo[] pis = mi.GetParameters();
            int count = 0;
            if (_entityType != null)
            {
                for (int j = 0; j < pis.Length; j++)
                    if (pis[j].Name.StartsWith(Name, StringComparison.OrdinalIgnoreCase))
                        count++;
            }
            else
            {
                for (int j = 0; j < pis.Length; j++)
                    if (string.Compare(pis[j].Name, Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        count++;
                        break;
                    }
            }
            return count;
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public GalreToMethodDescriptor Method
        {
            get
            {
                return _method;
            }
            internal set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // The list is rebuilt on each assignment, so setting Method again drops the
                // parameters matched for the previous method.
                _parameters = new List<ParameterInfo>(1);
                _method = value;

                Type et;
                // Methods flagged OnCollection are looked up on the entity's collection type, not
                // on the entity type.
                if ((_method.Options & MethodOptions.OnCollection) != 0)
                    et = _method.Entity.EntityCollectionType;
                else
                    et = _method.Entity.EntityType;

                MethodInfo mi = null;
                try
                {
                    // Only public static methods are searched. More than one overload with this
                    // name makes GetMethod throw AmbiguousMatchException, which the catch below
                    // handles.
                    mi = et.GetMethod(_method.Name, BindingFlags.Public | BindingFlags.Static);
                    if (mi == null)
                        throw new GalreToRuntimeSharePointException(SR.GetString("methodNotFound", _method.Name, et.FullName, _method.Options));
                }
                catch (AmbiguousMatchException)
                {
                    MethodInfo[] mis = et.GetMethods(BindingFlags.Public | BindingFlags.Static);
                    // The first overload that has a matching parameter is kept as a fallback. An
                    // overload carrying GalreToMethodAttribute replaces it and ends the search.
                    // Overloads with no matching parameter are skipped entirely.
                    foreach (MethodInfo mi2 in mis)
                    {
                        if (mi2.Name != _method.Name)
                            continue;

                        if (CountValidParameters(mi2) == 0)
                            continue;

                        if (mi == null)
                            mi = mi2;

                        GalreToMethodAttribute cemattr = AssemblyUtilities.GetAttribute<GalreToMethodAttribute>(mi2);
                        if (cemattr != null)
                        {
                            mi = mi2;
                            break;
                        }
                    }
                }

                // If no overload matched in the catch branch, mi is still null here and this line
                // throws a NullReferenceException, not the descriptive exception.
                ParameterInfo[] pis = mi.GetParameters();

                if (_entityType != null)
                {
                    for (int j = 0; j < pis.Length; j++)
                        if (pis[j].Name.StartsWith(Name, StringComparison.OrdinalIgnoreCase))
                            _parameters.Add(pis[j]);
                }
                else
                {
                    for (int j = 0; j < pis.Length; j++)
                        if (string.Compare(pis[j].Name, Name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _parameters.Add(pis[j]);
                            break;
                        }
                }

                // When nothing matched, the message includes the method's full signature. For
                // example, a method Load(Guid? id, int count) returning void is rendered as "void
                // Load(System.Guid? id, System.Int32 count)", with nullable types shown as "T?".
                if (_parameters.Count == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    if (mi.ReturnType != null && !AssemblyUtilities.IsVoidType(mi.ReturnType.FullName))
                    {
                        sb.Append(mi.ReturnType.FullName);
                        sb.Append(' ');
                    }
                    else
                    {
                        sb.Append("void ");
                    }

                    sb.Append(mi.Name);
                    sb.Append('(');
                    int j = 0;
                    foreach (ParameterInfo pi in pis)
                    {
                        if (j > 0)
                            sb.Append(", ");

                        Type nt = ConvertUtilities.GetNullableArgument(pi.ParameterType);
                        if (nt != null)
                        {
                            sb.Append(nt.FullName);
                            sb.Append('?');
                        }
                        else
                        {
                            sb.Append(pi.ParameterType.FullName);
                        }

                        sb.Append(' ');
                        sb.Append(pi.Name);
                        j++;
                    }
                    sb.Append(')');

                    throw new GalreToRuntimeSharePointException(SR.GetString("cannotFindParameter", Name, sb.ToString(), et.FullName));
                }
            }
        }

        /// <summary>
        /// Gets the display name for the property.
        /// </summary>
        /// <returns>An <see cref="T:System.String"/> containing the display name.</returns>
        public override string DisplayName
        {
            get
            {
                return Method.Entity.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets the text resource key used for single UI language.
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
        /// Returns whether resetting an object changes its value.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        /// <returns>
        /// true if resetting the component changes its value; otherwise, false.
        /// </returns>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// When overridden in a derived class, gets the type of the component this property is bound to.
        /// </summary>
        /// <returns>A <see cref="T:System.Type"/> that represents the type of component this property is bound to. When the <see cref="M:System.ComponentModel.PropertyDescriptor.GetValue(System.Object)"/> or <see cref="M:System.ComponentModel.PropertyDescriptor.SetValue(System.Object,System.Object)"/> methods are invoked, the object specified might be an instance of this type.</returns>
        public override Type ComponentType
        {
            get
            {
                return typeof(Delegate);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the current value of the property on a component.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the value.</param>
        /// <returns>
        /// The value of a property for a given component.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="component"/> is null.</exception>
        /// <exception cref="T:System.ArgumentException">The <paramref name="component"/> is not the right type.</exception>
        public override object GetValue(object component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // Entity-typed parameters span several method parameters, so there is no single
            // default value to return.
            if (_entityType != null)
                return null;

            // This returns the reflected default value of the method parameter. It is unrelated to
            // the DefaultValue property declared below.
            return _parameters[0].DefaultValue;
        }

        /// <summary>
        /// Gets a value indicating whether this property is read-only.
        /// </summary>
        /// <returns>true if the property is read-only; otherwise, false.</returns>
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        public virtual object DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// When overridden in a derived class, gets the type of the property.
        /// </summary>
        /// <returns>A <see cref="T:System.Type"/> that represents the type of the property.</returns>
        public override Type PropertyType
        {
            get
            {
                // An entity-typed parameter reports the entity type, not the type of any one
                // method parameter.
                if (_entityType != null)
                    return _entityType;

                return _parameters[0].ParameterType;
            }
        }

        /// <summary>
        /// When overridden in a derived class, resets the value for this property of the component to the default value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be reset to the default value.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="component"/> is null.</exception>
        /// <exception cref="T:System.ArgumentException">The <paramref name="component"/> is not the right type</exception>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// When overridden in a derived class, sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be set.</param>
        /// <param name="value">The new value.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="component"/> is null.</exception>
        /// <exception cref="T:System.ArgumentException">The <paramref name="component"/> is not the right type</exception>
        public override void SetValue(object component, object value)
        {
        }

        /// <summary>
        /// When overridden in a derived class, determines a value indicating whether the value of this property needs to be persisted.
        /// </summary>
        /// <param name="component">The component with the property to be examined for persistence.</param>
        /// <returns>
        /// true if the property should be persisted; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="component"/> is null.</exception>
        /// <exception cref="T:System.ArgumentException">The <paramref name="component"/> is not the right type</exception>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        #region IFormattable Members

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

        #endregion

        #endregion
    }
}
