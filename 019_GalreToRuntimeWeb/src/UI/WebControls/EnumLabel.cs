using System;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using System.Globalization;
using GalreTo.Runtime.Web.Resources;
using System.ComponentModel;
using System.Web;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents a label of a <see cref="Enum"/> value.
    /// </summary>
    public class EnumLabel : WebControl, ITextControl
    {
        private Type _enumType;
        private string _mappedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumLabel"/> class.
        /// </summary>
        public EnumLabel()
            : base()
        {
            // View state is off, so Value must be set again on every request.
            EnableViewState = false;
            Cultures = new EnumCultureCollection();
        }

        /// <summary>
        /// Renders the contents of the <see cref="EnumLabel"/> control to the specified writer. 
        /// This method is used primarily by control developers.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> object that represents the output stream to render HTML content on the client.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Reading MappedValue throws when EnumTypeName is unset or does not name an enum.
            writer.Write(MappedValue);
        }

        /// <summary>
        /// Gets or sets the culture mappings.
        /// </summary>
        /// <value>The culture mappings.</value>
        [Bindable(true, BindingDirection.TwoWay)]
        [DefaultValue("")]
        public string CultureMappings { get; set; }

        /// <summary>
        /// Gets a list of cultures used to determinate properly localized culture to display. If this list is empty or look-up fails, the <see cref="CultureMappings"/> property is used.
        /// </summary>
        /// <value>The culture mappings.</value>
        [MergableProperty(false)]
        [DefaultValue((string)null)]
        [PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
        public EnumCultureCollection Cultures { get; private set; }

        /// <summary>
        /// Gets the <see cref="EnumType"/>.
        /// </summary>
        /// <value>The type of the enum.</value>
        /// <exception cref="GalreToRuntimeWebException">An undefined <see cref="Enum"/> occurs or <see cref="EnumTypeName"/> is empty.</exception>
        public Type EnumType
        {
            get
            {
                // The resolved type is cached for the life of the instance. Setting EnumTypeName
                // afterwards does not reset it.
                if (_enumType == null)
                {
                    if (string.IsNullOrEmpty(EnumTypeName))
                    {
                        throw new GalreToRuntimeWebException(SR.GetString("enumNotSet"));
                    }

                    _enumType = AssemblyUtilities.GetType(EnumTypeName, true);

                    if (!_enumType.IsEnum)
                    {
                        throw new GalreToRuntimeWebException(SR.GetString("notAnEnum", EnumTypeName));
                    }
                }

                return _enumType;
            }
        }

        /// <summary>
        /// Gets or sets the decamelize options.
        /// </summary>
        /// <value>The decamelize options.</value>
        [DefaultValue(ConvertUtilities.DecamelizeOptions.OnlyOneSpaceAllowVerbose | ConvertUtilities.DecamelizeOptions.UnderscoreToSpace | ConvertUtilities.DecamelizeOptions.TrimSpace)]
        public ConvertUtilities.DecamelizeOptions DecamelizeOptions
        {
            get
            {
                object o = ViewState["DecamelizeOptions"];

                if (o == null)
                {
                    return ConvertUtilities.DecamelizeOptions.OnlyOneSpaceAllowVerbose | ConvertUtilities.DecamelizeOptions.UnderscoreToSpace | ConvertUtilities.DecamelizeOptions.TrimSpace;
                }

                return (ConvertUtilities.DecamelizeOptions)o;
            }

            set
            {
                ViewState["DecamelizeOptions"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Enum"/> assembly qualified type name.
        /// </summary>
        /// <value>The enum name.</value>
        [DefaultValue("")]
        public string EnumTypeName
        {
            get
            {
                object o = ViewState["EnumTypeName"];

                if (o != null)
                {
                    return (string)o;
                }

                return null;
            }

            set
            {
                ViewState["EnumTypeName"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of a control.
        /// </summary>
        /// <value>The value of a control.</value>
        [DefaultValue(null)]
        [Bindable(true, BindingDirection.TwoWay)]
        public string Value
        {
            get
            {
                object o = ViewState["Value"];

                if (o != null)
                {
                    return (string)o;
                }

                return null;
            }

            set
            {
                ViewState["Value"] = value;
            }
        }

        /// <summary>
        /// Gets the mapped value.
        /// </summary>
        /// <value>The name of the mapped.</value>
        public string MappedValue
        {
            get
            {
                // Only the flags bit-walk result is stored. The early returns recompute the text
                // on every read.
                if (_mappedValue == null)
                {
                    // Value is converted to the enum, then formatted as its name, which is the key
                    // for culture mapping.
                    object o = ConvertUtilities.ChangeType(Value, EnumType);
                    string s = string.Format("{0}", o);

                    // Mappings from the CultureMappings string are merged into Cultures before the
                    // current UI culture is looked up.
                    Cultures.MergeCurrentCulture(CultureMappings);

                    EnumCulture culture = Cultures.Find(CultureInfo.CurrentUICulture);

                    if (culture == null)
                    {
                        return s; // no culture map rule
                    }

                    string name = culture.MapName(s);

                    // A non-flags enum shows its single mapped name.
                    if (!ConvertUtilities.IsFlagsEnum(EnumType))
                    {
                        return name;
                    }

                    // These are the element names with culture mapping applied; their numeric
                    // values are matched against each set bit below.
                    List<EnumCheckBoxList.EnumName> enumElements = EnumCheckBoxList.GetDataSource(EnumType, null, DecamelizeOptions, Cultures, true); // use actual names, use mapping
                    
                    if (enumElements.Count == 0)
                    {
                        return name; // no actual names
                    }

                    StringBuilder sb = new StringBuilder();
                    ulong enumNumber = ConvertUtilities.EnumToUInt64(o);

                    // Zero has no bits set, so a member valued zero is shown if one exists;
                    // otherwise the mapped name is used.
                    if (enumNumber == 0)
                    {
                        EnumCheckBoxList.EnumName ed = enumElements.Find(delegate(EnumCheckBoxList.EnumName n)
                        {
                            return n.Value == enumNumber;
                        });

                        if (ed != null)
                        {
                            return ed.Text;
                        }

                        return name;
                    }

                    // Bits are tested from 1 upward, with p doubling each pass: 1, 2, 4 and so on.
                    // For example, a value of 5 lists the members for 1 and 4 as "A, C".
                    ulong maxPower = ConvertUtilities.GetEnumMaxPower(EnumType) - 1;
                    ulong p = 1;

                    for (ulong i = 1; i < maxPower; i++) // corresponding to "none" in C#, don't take it, it's always defined as zero
                    {
                        if ((enumNumber & p) == p)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }

                            EnumCheckBoxList.EnumName ed = enumElements.Find(delegate(EnumCheckBoxList.EnumName n)
                            {
                                return n.Value == p;
                            });

                            if (ed != null)
                            {
                                sb.Append(ed.Text);
                            }
                            else
                            {
                                // When no element matches a set bit, the raw member name is used.
                                // If Enum.GetName finds no member, nothing is appended.
                                sb.Append(Enum.GetName(EnumType, p));
                            }
                        }

                        p *= 2;
                    }

                    _mappedValue = sb.ToString();
                }

                return _mappedValue;
            }
        }

        /// <summary>
        /// Text reads and writes the raw Value, not the mapped display text.
        /// </summary>
        string ITextControl.Text
        {
            get
            {
                return Value;
            }

            set
            {
                Value = value;
            }
        }
    }
}
