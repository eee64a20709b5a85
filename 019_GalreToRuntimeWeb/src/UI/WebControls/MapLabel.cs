using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents an ASP.NET label with internal mapping system (allow labels to be translated, added as span, div, pre, hyperlink, etc.).
    /// </summary>
    public class MapLabel : Label
    {
        private NameValueCollectionCollection _mappings;
        private Type _enumType;
        private bool _isFlagsEnum;
        private bool _loadedEnumType;
        private bool _loadedMappings;

        /// <summary>
        /// Returns the mapping collection (EnumName-Label).
        /// </summary>
        /// <value>The mappings.</value>
        private NameValueCollectionCollection Mappings
        {
            get
            {
                LoadMappings(false);
                return _mappings;
            }
        }

        /// <summary>
        /// Loads the mappings.
        /// </summary>
        /// <param name="reload">if set to <c>true</c> reload if already loaded.</param>
        private void LoadMappings(bool reload)
        {
            // Mappings are parsed once and cached until ValueMappings is set again.
            if (_loadedMappings && !reload)
            {
                               return;
            }
            // The string is split into entries on ';' and into name and label on '=', with '\'' as
            // the quote character, as in "A=First;B=Second".
            _mappings = new NameValueCollectionCollection(this.ValueMappings, ';', '\'', '=', true, false, true, false);
            _loadedMappings = true;
        }

        /// <summary>
        /// Loads the enum type.
        /// </summary>
        /// <param name="reload">if set to <c>true</c> reload if already loaded.</param>
        private void LoadEnumType(bool reload)
        {
            if (_loadedEnumType && !reload)
            {
                return;
            }

            // An empty name leaves the enum type and the flags setting as they were, yet still
            // marks them loaded.
            if (this.EnumTypeName != null && this.EnumTypeName.Length > 0)
            {
                // Type.GetType is called with throwOnError true, so a name that cannot be resolved
                // throws rather than returning null.
                _enumType = Type.GetType(this.EnumTypeName, true, false);
                if (!_enumType.IsEnum)
                {
                    // Any resolved type that is not an enum is rejected at load time.
                    throw new GalreToRuntimeException(Resources.SR.GetString("notAnEnum", this.EnumTypeName));
                }
                _isFlagsEnum = ConvertUtilities.IsFlagsEnum(_enumType);
            }
            _loadedEnumType = true;
        }

        /// <summary>
        /// Gets the enum type.
        /// </summary>
        /// <value>The type of the enum.</value>
        public Type EnumType
        {
            get
            {
                LoadEnumType(false);
                return _enumType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is flags enum.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is flags enum; otherwise, <c>false</c>.
        /// </value>
        public bool IsFlagsEnum
        {
            get
            {
                LoadEnumType(false);
                return _isFlagsEnum;
            }
        }

        /// <summary>
        /// Gets or sets the value mappings (used to map enum value names to label texts).
        /// </summary>
        /// <value>The value mappings.</value>
        /// <example>EnumValueName1=MappedValue1;EnumValueName2=MappedValue2</example>
        [WebCategory("attributeCategoryCodeFluentBinding")]
        [DefaultValue("")]
        [WebDescription("attributeDescriptionValueMappings")]
        public virtual string ValueMappings
        {
            get
            {
                string value = (string)ViewState["ValueMappings"];
                if (value == null)
                {
                    return string.Empty;
                }

                return value;
            }
            set
            {
                // Nullify is applied before storing, and the getter maps a stored null back to an
                // empty string.
                ViewState["ValueMappings"] = ConvertUtilities.Nullify(value, true);
                // Mappings are parsed at once, so a malformed string fails here rather than at
                // render time.
                LoadMappings(true);
            }
        }

        /// <summary>
        /// Gets or sets the assembly qualified name of the enumerator.
        /// </summary>
        /// <value>The name of the enum type.</value>
        /// <example>MyNamespace.MyEnum, MyAssembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f099079e6d2ffe8d</example>
        [WebCategory("attributeCategoryCodeFluentBinding")]
        [WebDescription("attributeDescriptionEnumTypeName")]
        [DefaultValue((string) null)]
        public virtual string EnumTypeName
        {
            get
            {
                string value = (string)ViewState["EnumTypeName"];
                if (value == null)
                {
                    return string.Empty;
                }

                return value;
            }
            set
            {
                ViewState["EnumTypeName"] = ConvertUtilities.Nullify(value, true);
                // Setting the name resolves the type at once, so a bad type name throws when the
                // property is set.
                LoadEnumType(true);
            }
        }

        /// <summary>
        /// Gets or sets the text content of the HTML element.
        /// </summary>
        /// <returns>The text content of the element.</returns>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // With no mappings the value passes through unchanged as the label text.
                if (this.Mappings.Count > 0)
                {
                    if (IsFlagsEnum)
                    {
                        // Flags values are converted and formatted through the mappings, so a
                        // combined value can show several mapped labels.
                        object enumValue = ConvertUtilities.ToEnum(value, this.EnumType, this.Mappings);
                        base.Text = ConvertUtilities.FormatEnum(enumValue, this.Mappings);
                        return;
                    }
                    else
                    {
                        // Outside the flags case the value is looked up as an entry name in the
                        // mappings.
                        NameValueCollection nv = this.Mappings[value];
                        if (nv != null && nv.Count > 0)
                        {
                            // Only the first value of a matching entry is used as the text.
                            base.Text = nv[0].ToString();
                            return;
                        }
                    }
                }

                // A value with no mapping entry is shown as it is.
                base.Text = value;
            }
        }
    }
}
