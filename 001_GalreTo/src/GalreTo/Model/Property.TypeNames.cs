/*
 * Part of the model's property class that holds the display settings and the type-name handling.
 * Reads of Format and other attributes go through private GetAttribute overloads, which prefer a
 * deep copy of the assigned user type's element over the property's own element. SetUserType
 * installs that copy and then re-runs LoadTypeName on it, so a user type can override both the
 * declared type name and the attributes. The two resolver methods turn CLR full type names into
 * short runtime names, and the second one also looks at the property's UIType.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Model.Common.Design;
using GalreTo.Model.UI;
using GalreTo.Model.Common.Naming;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalreTo.Runtime.UI;

namespace GalreTo.Model
{
	/// <summary>
	/// Represents a CodeFluent Entities property.
	/// </summary>
	public partial class Property : KeyNode<string>, IMessageValue
    {
        #region Properties

        /// <summary>
        /// Gets or sets the format string used when rendering this property.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("UI")]
        [Description("The format string used when rendering this property.")]
        [DisplayName("Format")]
        public string Format
        {
            get
            {
                // The default depends only on UIType. Values read from the element override it
                // later, so a UI type without a branch leaves the default null.
                string defaultFormat = null;
                if (UIType == UIType.AdvancedWebDateTime)
                {
                    defaultFormat = "";
                }
                else if (UIType == UIType.DateTimePicker || UIType == UIType.Calendar)
                {
                    defaultFormat = "";
                }
                else if (UIType == UIType.MaskedEditDecimalNumber)
                {
                    defaultFormat = "";
                }
                else if (UIType == UIType.Currency)
                {
                    defaultFormat = "";
                }
                // Lookup order: an attribute on the user-type copy first, then the property's own
                // "format" attribute, then the UI-type default. Because the inner call's result is
                // passed as the fallback, the own attribute still wins over the default when the
                // user type has no "format".
                return GetAttribute("format", XmlUtilities.GetAttribute(Element, "format", defaultFormat));
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "format", value);
            }
        }

        /// <summary>
        /// Determines if a property is supposed to be in read only without any UI available to change the value.
        /// </summary>
        /// <returns>True if the property is supposed to be read only.</returns>
        private bool IsReadOnlyCalculated()
        {
			// Read-only when nothing can assign the value: no setter flag, not a large binary
			// object, and not a set. A Guid key and a persistence identity are also treated as
			// read-only, because their values do not come from user input.
			if (!HasSet && !IsBinaryLargeObject && !IsSet)
			{
				return true;
			}
			if (ClrFullTypeName == typeof(Guid).FullName && IsKey)
				return true;

			if (IsPersistenceIdentity)
				return true;

			return false;
        }

        /// <summary>
        /// Determines whether this property is suppose to be read only (without any UI to change the value).
        /// </summary>
        /// <value><c>true</c> if this property is read only; otherwise,
        /// <c>false</c>.</value>
        [DisplayName("Is Read Only")]
        [DefaultValue(false)]
        [Category("UI")]
        [Description("Determines if the property is read only when displayed in UI screens.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool IsReadOnly
        {
            get
            {
				// _isReadOnlyValue is a tri-state cache: a negative value means not yet computed,
				// 1 means true and 0 means false. The element attribute is read only once, with
				// the calculated value as its fallback.
				if (_isReadOnlyValue < 0)
				{
					_isReadOnlyValue = XmlUtilities.GetAttribute(Element, ModelAttributeNames.IsReadOnly, IsReadOnlyCalculated()) ? 1 : 0;
				}
				return _isReadOnlyValue == 1;
            }
            set
            {
				// The setter writes into the same cache, so later reads return this value and do
				// not consult the element or recompute.
				_isReadOnlyValue = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets the user type that own this property.
        /// </summary>
        /// <value>The type of the user.</value>
        [DisplayName("User Type")]
        [Description("The user type if this property is defined using a custom type.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Advanced)]
        public UserType UserType
        {
            get
            {
                return this._userType;
            }
        }

        /// <summary>
        /// Gets the <see cref="UIType"/> of this property.
        /// </summary>
        /// <value>A <see cref="UIType"/> value specified in the model.</value>
        [DisplayName("UI Type")]
        [Category("UI")]
        [Description("The CodeFluent User Interface type.")]
        [ModelLevel(ModelLevel.Basic)]
        public UIType UIType
        {
            get
            {
                // UserDefined acts as "infer from the property kind". The checks run in this
                // order: enumeration (flags enumerations get check boxes), then entity, then set.
                // A many-to-many relation gets a dual list box. A property that matches none of
                // these returns UserDefined unchanged.
                if (_uiType == UIType.UserDefined)
                {
                    if (ProjectEnumeration != null)
                    {
                        if (ProjectEnumeration.IsFlags)
                            return UIType.CheckBoxes;
                        return UIType.DropDownListStatic_StaticItems;
                    }
                    if (IsEntity)
                        return UIType.DropDownList_StaticItemsFromEntityCollection;
                    if (IsSet)
                    {
                        if (ProjectRelation != null && ProjectRelation.RelationType == RelationType.ManyToMany)
                        {
                            return UIType.DualListBox;
                        }
                        return UIType.DropDownList_StaticItemsFromEntityCollection;
                    }
                }
                return _uiType;
            }
            set
            {
                // The attribute is written only when the value actually changes, so assigning the
                // current value leaves the XML alone.
                if (_uiType != value)
                {
                    XmlUtilities.SetAttribute(Element, ModelAttributeNames.UIType, value.ToString());
                    this._uiType = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps well-known CLR full names to short runtime names. For example, "System.Int32"
        /// becomes "Int32" and "System.Byte[]" becomes "Binary". A name that matches nothing,
        /// including null, is returned unchanged.
        /// </summary>
        internal static string GetResolvedTypeName(string typeName)
        {
            if (typeName == typeof(object).FullName)
            {
                return "Object";
            }
            else if (typeName == typeof(byte[]).FullName)
            {
                return "Binary";
            }
            else if (typeName == typeof(byte).FullName)
            {
                return "Byte";
            }
            else if (typeName == typeof(bool).FullName)
            {
                return "Boolean";
            }
            else if (typeName == typeof(char).FullName)
            {
                return "Char";
            }
            else if (typeName == typeof(Guid).FullName)
            {
                return "Guid";
            }
            else if (typeName == typeof(int).FullName)
            {
                return "Int32";
            }
            else if (typeName == typeof(short).FullName)
            {
                return "Int16";
            }
            else if (typeName == typeof(long).FullName)
            {
                return "Int64";
            }
            else if (typeName == typeof(uint).FullName)
            {
                return "UInt32";
            }
            else if (typeName == typeof(ushort).FullName)
            {
                return "UInt16";
            }
            else if (typeName == typeof(ulong).FullName)
            {
                return "UInt64";
            }
            else if (typeName == typeof(float).FullName)
            {
                return "Single";
            }
            else if (typeName == typeof(double).FullName)
            {
                return "Double";
            }
            else if (typeName == typeof(DateTime).FullName)
            {
                return "DateTime";
            }
            else if (typeName == typeof(TimeSpan).FullName)
            {
                return "TimeSpan";
            }
            else if (typeName == typeof(decimal).FullName)
            {
                return "Decimal";
            }
            else if (typeName == typeof(string).FullName)
            {
                return "String";
            }
            return typeName;
        }

		/// <summary>
		/// Gets the name of the CodeFluent runtime type for a property with a specified UIType. 
		/// </summary>
		/// <param name="p">The property.</param>
		/// <returns>The name of the resolved CodeFluent type.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetResolvedClrFullTypeName(IPartTypedObject p)
        {
            // The first part repeats the mapping in GetResolvedTypeName. DateTime, decimal, large
            // binary object and string are the exceptions: for these, the property's UIType can
            // pick a component type name instead of the plain name. A UIType with no matching
            // branch falls back to the plain name.
            if (p.ClrFullTypeName == typeof(object).FullName)
            {
                return "Object";
            }
            else if (p.ClrFullTypeName == typeof(byte[]).FullName)
            {
                return "Binary";
            }
            else if (p.ClrFullTypeName == typeof(byte).FullName)
            {
                return "Byte";
            }
            else if (p.ClrFullTypeName == typeof(bool).FullName)
            {
                return "Boolean";
            }
            else if (p.ClrFullTypeName == typeof(char).FullName)
            {
                return "Char";
            }
            else if (p.ClrFullTypeName == typeof(Guid).FullName)
            {
                return "Guid";
            }
            else if (p.ClrFullTypeName == typeof(int).FullName)
            {
                return "Int32";
            }
            else if (p.ClrFullTypeName == typeof(short).FullName)
            {
                return "Int16";
            }
            else if (p.ClrFullTypeName == typeof(long).FullName)
            {
                return "Int64";
            }
            else if (p.ClrFullTypeName == typeof(uint).FullName)
            {
                return "UInt32";
            }
            else if (p.ClrFullTypeName == typeof(ushort).FullName)
            {
                return "UInt16";
            }
            else if (p.ClrFullTypeName == typeof(ulong).FullName)
            {
                return "UInt64";
            }
            else if (p.ClrFullTypeName == typeof(float).FullName)
            {
                return "Single";
            }
            else if (p.ClrFullTypeName == typeof(double).FullName)
            {
                return "Double";
            }
            else if (p.ClrFullTypeName == typeof(DateTime).FullName)
            {
                // The date-only UI type maps to a date component, and the picker maps to a
                // date-time component. A Calendar UI type still resolves to plain "DateTime".
                if (p.UIType == UIType.AdvancedWebDateTime)
                    return "SytaRa.Client.Web.Components.WebDate";

                if (p.UIType == UIType.DateTimePicker)
                    return "SytaRa.Client.Web.Components.WebDateTime";

                return "DateTime";
            }
            else if (p.ClrFullTypeName == typeof(TimeSpan).FullName)
            {
                return "TimeSpan";
            }
            else if (p.ClrFullTypeName == typeof(decimal).FullName)
            {
                if (p.UIType == UIType.MaskedEditDecimalNumber)
                    return "SytaRa.Client.Web.Components.MaskedEdit.DecimalNumber";

                return "Decimal";
            }
            else if (p.ClrFullTypeName == typeof(GalreTo.Runtime.BinaryServices.BinaryLargeObject).FullName)
            {
                // The four upload and editor UI types each pick their own upload model. Any other
                // UIType keeps the runtime binary object type.
                if (p.UIType == UIType.AdministrationImageFile)
                    return "CodeFluent.Client.File.Components.UploadFileModel";

                if (p.UIType == UIType.TelerikRadEditor)
                    return "CodeFluent.Client.File.Components.UploadHtmlEditorModel";

                if (p.UIType == UIType.AdministrationUpload)
                    return "CodeFluent.Client.File.Components.UploadFileExModel";

                if (p.UIType == UIType.TelerikUpload)
                    return "CodeFluent.Client.File.Components.UploadButtonModel";

                return "GalreTo.Runtime.BinaryServices.BinaryLargeObject";
            }
            else if (p.ClrFullTypeName == typeof(string).FullName)
            {
                // The string UI types map to the password, e-mail, HTML, captcha and short-text
                // types. Any other UIType yields "String".
                if (p.UIType == UIType.PasswordTextBox)
                    return "SytaRa.Client.Web.Components.PasswordText";

                if (p.UIType == UIType.MC5TextBox)
                    return "SytaRa.Client.Web.Components.Email";

                if (p.UIType == UIType.WebRichTextEditor)
                    return "SytaRa.Client.Web.Components.Html";

                if (p.UIType == UIType.CaptchaAdministration)
                    return "SytaRa.Client.Web.Components.Captcha";

                if (p.UIType == UIType.MultiLineTextBox)
                    return "CodeFluent.Runtime.ShortText";

                return "String";
            }

            Entity e;
            // Only runs for types outside the simple list, and only when a project exists.
            // Entities are searched first, then sets only if no entity matched, then enumerations
            // only if no set matched. Each search is keyed by the project-aware overload's result.
            if (((IProjectNode)p).Project != null)
            {
                e = ((IProjectNode)p).Project.Entities[GetResolvedClrFullTypeName(((IProjectNode)p).Project, p)];
                if (e == null)
                {
                    Set s = ((IProjectNode)p).Project.Sets[GetResolvedClrFullTypeName(((IProjectNode)p).Project, p)];
                    if (s == null)
                    {
                        Enumeration n = ((IProjectNode)p).Project.Enumerations[GetResolvedClrFullTypeName(((IProjectNode)p).Project, p)];
                    }
                }
            }

            // An empty or null resolved name falls back to "String" when there is no project.
            // Otherwise it falls back to the project's default namespace, which the next step
            // turns into "[Namespace]".
            string ftn = GetResolvedClrFullTypeName(((IProjectNode)p).Project, p);
            if (string.IsNullOrEmpty(ftn))
            {
                if (((IProjectNode)p).Project == null)
                    ftn = "String";
                else
                    ftn = ((IProjectNode)p).Project.DefaultNamespace;
            }

            // Every occurrence of the default namespace is replaced with a placeholder. For
            // example, with default namespace "Sample.App", the name "Sample.App.Order" becomes
            // "[Namespace].Order".
            if (((IProjectNode)p).Project != null)
                return ftn.Replace(((IProjectNode)p).Project.DefaultNamespace, "[Namespace]");

            return ftn;
        }

        /// <summary>
        /// Sets the user type.
        /// </summary>
        /// <param name="nameUserType">Name of the user type.</param>
        private void SetUserType(string nameUserType)
        {
            // Without a project there is no user-type table, so the call does nothing and any
            // earlier user type stays in place.
            if (this.Project == null)
            {
                return;
            }

            // The indexer's result decides everything that follows. When it finds nothing,
            // _userType becomes null and _sourceElement keeps its previous value.
            this._userType = this.Project.UserTypes[nameUserType];

            if (this._userType != null)
            {
                // The property registers itself with the user type, so the user type can reach the
                // properties that use it.
                this._userType.TypedObjects.Add(this);
                // The deep clone lets the GetAttribute overloads read the user type's attributes
                // without working on its live element. Re-running LoadTypeName then lets the user
                // type's type name replace the one read earlier.
                this._sourceElement = (XmlElement)this._userType.Element.CloneNode(true);
                this.LoadTypeName(this._sourceElement);
            }
        }

		/// <summary>
		/// Each GetAttribute overload gives a user-type attribute that is present priority over the
		/// property's own element. Only when that attribute is missing does the call fall through
		/// to Element, with the given default.
		/// </summary>
		private string GetAttribute(string name, string defaultValue)
		{
			if (_sourceElement != null)
			{
				XmlAttribute a = _sourceElement.Attributes[name];
				if (a != null)
					return a.Value;
			}
			return XmlUtilities.GetAttribute(Element, name, defaultValue);
		}

		private bool GetAttribute(string name, bool defaultValue)
		{
			if (_sourceElement != null)
			{
				XmlAttribute a = _sourceElement.Attributes[name];
				// The raw text is converted with the same default, so text that cannot be
				// converted does not fall through to the property's own element.
				if (a != null)
					return ConvertUtilities.ToBoolean(a.Value, defaultValue);
			}
			return XmlUtilities.GetAttribute(Element, name, defaultValue);
		}

		private int GetAttribute(string name, int defaultValue, IFormatProvider provider)
		{
			if (_sourceElement != null)
			{
				XmlAttribute a = _sourceElement.Attributes[name];
				if (a != null)
					return ConvertUtilities.ToInt32(a.Value, defaultValue, provider);
			}
			return XmlUtilities.GetAttribute(Element, name, defaultValue, provider);
		}

		private Enum GetAttribute(string name, Enum defaultValue)
		{
			if (_sourceElement != null)
			{
				XmlAttribute a = _sourceElement.Attributes[name];
				if (a != null)
				{
					// A present attribute with a null value yields the default, and otherwise the
					// text is converted to the enum.
					if (a.Value == null)
						return defaultValue;
					return ConvertUtilities.ToEnum(a.Value, defaultValue);
				}
			}
			return XmlUtilities.GetAttribute(Element, name, defaultValue);
		}

        private void LoadTypeName(XmlElement element)
        {
            // After Nullify, a null result means no usable type name was given, and the hint and
            // default rules below apply instead.
            string typeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, ModelAttributeNames.TypeName, (string)null), true);
            if (typeName != null)
            {
                // A comma after the first character marks an assembly-qualified name. The assembly
                // part is recorded, and the name is reduced by the parser before the dotted-name
                // step below.
                if (typeName.IndexOf(',') > 0)
                {
                    AssemblyUtilities.ParsedType p = AssemblyUtilities.ParsedType.Parse(typeName);
                    this._clrAssemblyName = p.AssemblyName;
                    typeName = p.ToString(AssemblyUtilities.ParsedType.OutputOptions.FullNameNoGeneric);
                }

                // A dotted name reassigns _clrAssemblyName through the helper, replacing any value
                // set by the comma branch. A leading dot at index 0 does not count.
                if (typeName.IndexOf('.') > 0)
                {
                    this._clrAssemblyName = AssemblyUtilities.GetAssemblyName(typeName);
                    typeName = AssemblyUtilities.GetFullName(typeName);
                }

                // Both "T?" and a one-argument generic named Nullable or NullableOf mark the
                // property as an explicit nullable value type and keep only the inner type. For
                // example, "int?" becomes "int". NullableOf is matched case-insensitively and
                // Nullable case-sensitively.
                if (typeName.EndsWith("?"))
                {
                    this._isValueTypeSpecified = true;
                    typeName = typeName.Substring(0, typeName.Length - 1);
                }
                else
                {
                    AssemblyUtilities.ParsedType p = AssemblyUtilities.ParsedType.Parse(typeName);
                    if (p.Arguments.Length == 1)
                    {
                        if (string.Compare(p.TypeName, "NullableOf", StringComparison.OrdinalIgnoreCase) == 0 || p.TypeName == "Nullable")
                        {
                            this._isValueTypeSpecified = true;
                            typeName = p.Arguments[0].TypeName;
                        }
                    }
                }
            }

            if (this.Project == null)
            {
                // With no project there is no namespace or hint to apply, so a missing name
                // defaults to "String".
                this._typeName = (typeName == null) ? "String" : typeName;
                return;
            }

            if (typeName != null)
            {
                // The type name is used as a composite format string with the default namespace as
                // {0}. For example, "{0}.Customer" becomes "Sample.App.Customer". Any other braces
                // in the name are parsed as format items as well.
                this._typeName = string.Format(CultureInfo.CurrentCulture, typeName, Project.DefaultNamespace);
                return;
            }

            // Hints are tried in project order. The first AutoPropertyTypeNameHint that returns a
            // non-null name for this property's Name wins, and later hints are skipped.
            foreach (Hint h in Project.Hints)
            {
                AutoPropertyTypeNameHint apth = h as AutoPropertyTypeNameHint;
                if (apth != null)
                {
                    this._typeName = apth.GetAutoTypeName(Name);
                    if (this._typeName != null)
                    {
                        break;
                    }
                }
            }

            // default value
            if (this._typeName == null)
            {
                // When no hint supplies a name, key properties get the project's key default and
                // all other properties get the general default.
                if (this.IsKey)
                {
                    this._typeName = Project.DefaultKeyPropertyTypeName;
                }
                else
                {
                    this._typeName = Project.DefaultPropertyTypeName;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property collection contains a well known type name.
        /// </summary>
        /// <param name="typeName">The type name to search for.</param>
        /// <returns>True if the property collection contains the specified property type name, false otherwise.</returns>
        public static bool IsWellKnownTypeName(string typeName)
        {
            // Null is rejected up front, and every other value is passed straight to
            // IsClrSimpleTypeName.
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            return IsClrSimpleTypeName(typeName);
        }
    }
}
