using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using System.Globalization;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Represents a description of a <see cref="GalreTo.Runtime.GalreToMethodAttribute"/>.
    /// </summary>
    public class GalreToMethodDescriptor : IFormattable, Design.IDisplayable, INamed, IComparable, IComparable<GalreToMethodDescriptor>
    {
        /// <summary>
        /// The entity.
        /// </summary>
        private GalreToEntityDescriptor _entity;

        /// <summary>
        /// The dictionary of parameters (key is name).
        /// </summary>
        private Dictionary<string, GalreToParameterDescriptor> _dictParameters;
        
        /// <summary>
        /// The text resource key.
        /// </summary>
        private string _textResourceKey;

        /// <summary>
        /// The default text.
        /// </summary>
        private string _defaultText;
        
        /// <summary>
        /// The name.
        /// </summary>
        private string _name;

        /// <summary>
        /// The end-user icon URL.
        /// </summary>
        private string _endUserIconUrl;

        /// <summary>
        /// The method options.
        /// </summary>
        private MethodOptions _options;

        /// <summary>
        /// The CLR method info.
        /// </summary>
        private MethodInfo _methodInfo;

        /// <summary>
        /// The CLR method info's parameters.
        /// </summary>

        private ParameterInfo[] _methodInfoParameters;

        /// <summary>
        /// The default form.
        /// </summary>
        private GalreToFormDescriptor _defaultForm;

        /// <summary>
        /// The forms.
        /// </summary>
        private GalreToFormDescriptor[] _forms;

        /// <summary>
        /// The parameters.
        /// </summary>
        private GalreToParameterDescriptor[] _parameters;

        /// <summary>
        /// The property descriptor collection.
        /// </summary>
        private PropertyDescriptorCollection _parameterDescriptors;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToMethodDescriptor"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="textResourceKey">The resource key.</param>
        /// <param name="options">The options.</param>
        /// <param name="forms">The forms.</param>
        /// <param name="parameters">The parameters.</param>
        public GalreToMethodDescriptor(string name, string textResourceKey, MethodOptions options, GalreToFormDescriptor[] forms, GalreToParameterDescriptor[] parameters)
        {
            // Name, resource key and forms are required; parameters may be null here, but the
            // Entity setter enumerates them, so a null parameter array fails only when the entity
            // is attached.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (textResourceKey == null)
            {
                throw new ArgumentNullException("textResourceKey");
            }

            if (forms == null)
            {
                throw new ArgumentNullException("forms");
            }

            _textResourceKey = textResourceKey;
            _name = name;
            _options = options;
            // The fallback display text is derived from the method name and is used whenever the
            // project has no resource for the text key.
            _defaultText = ConvertUtilities.Decamelize(name);
            _forms = forms;
            _parameters = parameters;
            // The collection starts empty and is filled only by the Entity setter, so
            // ParameterDescriptors stays empty until the method is attached to an entity.
            _parameterDescriptors = new PropertyDescriptorCollection(null);
        }

        /// <summary>
        /// Gets or sets the permanent model identifier.
        /// </summary>
        /// <value>The permanent model id.</value>
        public Guid PermanentModelId { get; set; }

        /// <summary>
        /// Gets the CLR method's info parameters.
        /// </summary>
        /// <value>The CLR method's info parameters.</value>
        public ParameterInfo[] MethodInfoParameters
        {
            get
            {
                // The CLR parameters are read once and cached. While MethodInfo resolves to null,
                // this stays null and callers must handle that.
                if ((_methodInfoParameters == null) && (MethodInfo != null))
                {
                    _methodInfoParameters = _methodInfo.GetParameters();
                }

                return _methodInfoParameters;
            }
        }

        /// <summary>
        /// Invokes this method on a specified object.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>An object which represents the return value of the underlying method.</returns>
        public virtual object Invoke(object obj, object[] parameters)
        {
            if (MethodInfo == null)
            {
                throw new InvalidOperationException();
            }

            // Elevation applies when either the method's own option or the project-wide
            // configuration asks for it, so the configuration can elevate every method regardless
            // of its options.
            if (((Options & MethodOptions.RunWithElevatedPrivileges) == MethodOptions.RunWithElevatedPrivileges) ||
                Entity.Project.Configuration.RunWithElevatedPrivileges)
            {
                // The delegate runs synchronously inside RunWithElevatedPrivileges, so the result
                // is captured in a local and returned after the call completes.
                object ret = null;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    ret = MethodInfo.Invoke(obj, parameters);
                });
                return ret;
            }

            return MethodInfo.Invoke(obj, parameters);
        }

        /// <summary>
        /// Invokes this method on a specified object.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="invokeAttr">The invocation attributes.</param>
        /// <param name="binder">The binder.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>An object which represents the return value of the underlying method.</returns>
        public virtual object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            // This overload follows the same elevation rule as the simpler one; the binding flags,
            // binder and culture are passed straight to reflection.
            if (MethodInfo == null)
            {
                throw new InvalidOperationException();
            }

            if (((Options & MethodOptions.RunWithElevatedPrivileges) == MethodOptions.RunWithElevatedPrivileges) ||
                Entity.Project.Configuration.RunWithElevatedPrivileges)
            {
                object ret = null;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    ret = MethodInfo.Invoke(obj, invokeAttr, binder, parameters, culture);
                });
                return ret;
            }

            return MethodInfo.Invoke(obj, invokeAttr, binder, parameters, culture);
        }

        /// <summary>
        /// Gets the type of the method's return.
        /// </summary>
        /// <value>The type of the return.</value>
        public Type ReturnType
        {
            get
            {
                if (MethodInfo == null)
                {
                    throw new InvalidOperationException();
                }

                return MethodInfo.ReturnType;
            }
        }

        /// <summary>
        /// Gets the paged method.
        /// </summary>
        /// <param name="mis">The mis.</param>
        /// <param name="prefix">The prefix.</param>
        private MethodInfo GetPagedMethod(MethodInfo[] mis, string prefix)
        {
            // This returns the first overload named prefix plus Name whose first three parameters
            // are int, int and PageOptions. An overload carrying GalreToMethodAttribute takes
            // precedence and stops the search.
            MethodInfo backup = null;
            foreach (MethodInfo mi in mis)
            {
                // A null prefix concatenates as empty, so a call with null matches the bare method
                // name.
                if (mi.Name != prefix + Name)
                {
                    continue;
                }

                ParameterInfo[] pis = mi.GetParameters();
                // The signature test matches HasPagingParameters, so a method chosen here always
                // reports paging parameters.
                if ((pis.Length >= 3) && (pis[0].ParameterType == typeof(int)) && (pis[1].ParameterType == typeof(int)) && (pis[2].ParameterType == typeof(PageOptions)))
                {
                    if (backup == null)
                    {
                        backup = mi;
                    }

                    GalreToMethodAttribute att = AssemblyUtilities.GetAttribute<GalreToMethodAttribute>(mi);
                    if (att != null)
                    {
                        backup = mi;
                        break;
                    }
                }
            }

            return backup;
        }

        /// <summary>
        /// Gets the parameters count, excluded paging parameters (if any).
        /// </summary>
        /// <value>The non-paging parameters count.</value>
        public int NonPagingParametersCount
        {
            get
            {
                System.Reflection.ParameterInfo[] pis = MethodInfoParameters;
                if (pis == null)
                {
                    return 0;
                }

                // Example: a paged method with signature (int, int, PageOptions, string) has four
                // CLR parameters, which gives a count of 1.
                return HasPagingParameters ? (pis.Length - 3) : pis.Length;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has paging method signature.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has paging method signature; otherwise, <c>false</c>.
        /// </value>
        public bool HasPagingParameters
        {
            get
            {
                System.Reflection.ParameterInfo[] pis = MethodInfoParameters;
                if (pis == null)
                {
                    return false;
                }

                if (pis.Length < 3)
                {
                    return false;
                }

                // Only the first three positions are checked; any further parameters are the
                // business parameters.
                return (pis[0].ParameterType == typeof(int)) && (pis[1].ParameterType == typeof(int)) && (pis[2].ParameterType == typeof(PageOptions));
            }
        }

        /// <summary>
        /// Gets the CLR method info, if any (constructors have no methodinfo).
        /// </summary>
        protected virtual MethodInfo MethodInfo
        {
            get
            {
                // Resolution happens lazily and is cached. The static methods searched are public
                // only, on the collection type when OnCollection is set, otherwise on the entity
                // type when OnEntity is set. With neither flag set, nothing is searched and null
                // is returned without throwing.
                if (_methodInfo == null)
                {
                    MethodInfo[] mis = null;
                    if ((Options & MethodOptions.OnCollection) == MethodOptions.OnCollection)
                    {
                        mis = Entity.EntityCollectionType.GetMethods(BindingFlags.Public | BindingFlags.Static);
                    }
                    else if ((Options & MethodOptions.OnEntity) == MethodOptions.OnEntity)
                    {
                        mis = Entity.EntityType.GetMethods(BindingFlags.Public | BindingFlags.Static);
                    }

                    if (mis != null)
                    {
                        if ((Options & MethodOptions.Paged) == MethodOptions.Paged)
                        {
                            // The search tries the project's page prefix first and falls back to
                            // the unprefixed name. It needs Entity to be set and uses
                            // Entity.Project.
                            _methodInfo = GetPagedMethod(mis, Entity.Project.MethodsPagePrefix);

                            if (_methodInfo == null)
                            {
                                _methodInfo = GetPagedMethod(mis, null);
                            }
                        }
                        else
                        {
                            foreach (MethodInfo mi in mis)
                            {
                                if (mi.Name != Name)
                                {
                                    continue;
                                }

                                // The first method with the matching name is kept as a fallback.
                                // An overload marked with GalreToMethodAttribute replaces it and
                                // ends the loop.
                                if (_methodInfo == null)
                                {
                                    _methodInfo = mi;
                                }

                                GalreToMethodAttribute att = AssemblyUtilities.GetAttribute<GalreToMethodAttribute>(mi);
                                if (att != null)
                                {
                                    _methodInfo = mi;
                                    break;
                                }
                            }
                        }

                        // Once a type has been searched, failing to find a match is an error
                        // rather than a null result. The message names the type that was searched.
                        if (_methodInfo == null)
                        {
                            if ((Options & MethodOptions.OnCollection) == MethodOptions.OnCollection)
                            {
                                throw new GalreToRuntimeSharePointException(Resources.SR.GetString("methodNotFound", Name, Entity.EntityCollectionType.FullName, Options));
                            }
                            else
                            {
                                throw new GalreToRuntimeSharePointException(Resources.SR.GetString("methodNotFound", Name, Entity.EntityType.FullName, Options));
                            }
                        }
                    }
                }

                return _methodInfo;
            }
        }

        /// <summary>
        /// Gets the method's default form, if any.
        /// </summary>
        /// <value>The default form.</value>
        public virtual GalreToFormDescriptor DefaultForm
        {
            get
            {
                return _defaultForm;
            }
        }

        /// <summary>
        /// Gets the method's options.
        /// </summary>
        /// <value>The method's options.</value>
        public virtual MethodOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Gets the resource key.
        /// </summary>
        /// <value>The resource key.</value>
        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Gets or sets the entity on which this method belongs to.
        /// </summary>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                return _entity;
            }
            // This setter must run only once. Each run adds the parameters to the descriptor
            // collection again, and it is also where forms and parameters are linked back to this
            // method.
            internal set
            {
                _entity = value;
                foreach (GalreToFormDescriptor form in _forms)
                {
                    form.Method = this;

                    // If several forms carry the Default flag, the last one in the array becomes
                    // the default form.
                    if ((form.Options & FormOptions.Default) != 0)
                    {
                        _defaultForm = form;
                    }
                }

                // Parameter lookup ignores case. A later parameter with the same name replaces an
                // earlier one in the dictionary but still appears in both the array and the
                // descriptor collection.
                _dictParameters = new Dictionary<string, GalreToParameterDescriptor>(StringComparer.OrdinalIgnoreCase);
                foreach (GalreToParameterDescriptor parameter in _parameters)
                {
                    parameter.Method = this;
                    _parameterDescriptors.Add(parameter);
                    _dictParameters[parameter.Name] = parameter;
                }
            }
        }

        /// <summary>
        /// Gets the GalreTo parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        public virtual GalreToParameterDescriptor GetParameter(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            GalreToParameterDescriptor result;
            // This throws NullReferenceException if called before Entity has been set, because the
            // dictionary is created only there.
            if (_dictParameters.TryGetValue(name, out result))
            {
                return result;
            }
            
            return null;
        }

        /// <summary>
        /// Gets a collection of descriptors.
        /// </summary>
        /// <value>The parameter descriptors.</value>
        public PropertyDescriptorCollection ParameterDescriptors
        {
            get
            {
                return _parameterDescriptors;
            }
        }

        /// <summary>
        /// Gets an array of GalreTo parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public virtual GalreToParameterDescriptor[] Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Gets an array of forms.
        /// </summary>
        /// <value>The forms.</value>
        public virtual GalreToFormDescriptor[] Forms
        {
            get
            {
                return _forms;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public virtual string EndUserDisplayName
        {
            get
            {
                // Without an end-user key, the end user sees the regular display name; with a key,
                // that display name becomes the fallback text.
                if (string.IsNullOrEmpty(EndUserResourceKey))
                {
                    return DisplayName;
                }

                return Entity.Project.GetResourceString(EndUserResourceKey, DisplayName);
            }
        }

        /// <summary>
        /// Gets or sets SortOrder that is used within a navigation.
        /// </summary>
        /// <value>The end-user sort order.</value>
        public int EndUserSortOrder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end-user resource key.
        /// </summary>
        /// <value>The end user resource key.</value>
        public string EndUserResourceKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the end-user icon URL.
        /// </summary>
        public string EndUserIconUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_endUserIconUrl))
                {
                    return "/_layouts/images/ITDATASH.GIF";
                }

                return _endUserIconUrl;
            }
            set
            {
                _endUserIconUrl = value;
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
                // This requires Entity and its Project; the decamelized method name is used when
                // the resource is missing.
                return Entity.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets the signature.
        /// </summary>
        /// <value>
        /// The signature.
        /// </value>
        public string Signature
        {
            get
            {
                if (MethodInfo == null)
                {
                    return null;
                }

                // Nullable types are written in C# style: a Nullable<int> parameter named count
                // becomes "System.Int32? count".
                Type nat;

                StringBuilder sb = new StringBuilder();
                if (!AssemblyUtilities.IsVoidType(MethodInfo.ReturnType.FullName))
                {
                    nat = ConvertUtilities.GetNullableArgument(MethodInfo.ReturnType);
                    if (nat != null)
                    {
                        sb.Append(nat.FullName);
                        sb.Append('?');
                    }
                    else
                    {
                        sb.Append(MethodInfo.ReturnType.FullName);
                    }
                }
                else
                {
                    sb.Append("void");
                }
                sb.Append(" ");
                sb.Append(MethodInfo.Name);
                sb.Append('(');
                // The signature uses the full CLR parameter list, including any paging parameters.
                for (int i = 0; i < MethodInfoParameters.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    ParameterInfo pi = MethodInfoParameters[i];

                    nat = ConvertUtilities.GetNullableArgument(pi.ParameterType);
                    if (nat != null)
                    {
                        sb.Append(nat.FullName);
                        sb.Append('?');
                    }
                    else
                    {
                        sb.Append(pi.ParameterType.FullName);
                    }

                    sb.Append(' ');
                    sb.Append(pi.Name);
                }
                sb.Append(')');

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">The <see cref="T:System.String"/> specifying the format to use.<br/>-or-<br/>Null to use the default format defined for the type of the <see cref="T:System.IFormattable"/> implementation.</param>
        /// <param name="formatProvider"><c>Not Used</c></param>
        /// <returns>
        /// A <see cref="T:System.String"/> containing the value of the current instance in the specified format.
        /// </returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format yields the default object ToString, which is the type name.
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #region IComparable Members

        int IComparable.CompareTo(Object obj)
        {
            // A non-descriptor argument becomes null, so comparing against another type throws
            // ArgumentNullException.
            return CompareTo(obj as GalreToMethodDescriptor);
        }

        #endregion

        #region IComparable<GalreToMethodDescriptor> Members

        public int CompareTo(GalreToMethodDescriptor other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Sorting follows the localized display name using culture-sensitive comparison, so
            // the order can change with the current UI culture.
            return DisplayName.CompareTo(other.DisplayName);
        }

        #endregion
    }
}
