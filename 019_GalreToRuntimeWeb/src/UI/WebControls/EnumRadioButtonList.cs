using System;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Resources;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents a <see cref="RadioButtonList"/> of a <see cref="Enum"/> type.
    /// </summary>
    public class EnumRadioButtonList : RadioButtonList
    {
        private Type _enumType;
        private EnumCultureCollection _cultures;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumRadioButtonList"/> class.
        /// </summary>
        public EnumRadioButtonList()
        {
            // View state is off, so the items and Value must be rebuilt on each request; OnInit
            // rebuilds the items.
            EnableViewState = false;
            _cultures = new EnumCultureCollection();
        }

        /// <summary>
        /// Gets or sets the culture mappings.
        /// </summary>
        /// <value>The culture mappings.</value>
        [DefaultValue("")]
        [Bindable(true, BindingDirection.TwoWay)]
        public string CultureMappings { get; set; }

        /// <summary>
        /// Gets a list of cultures used to determinate properly localized culture to display. If this list is empty or look-up fails, the <see cref="CultureMappings"/> property is used.
        /// </summary>
        /// <value>The culture mappings.</value>
        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        public EnumCultureCollection Cultures
        {
            get { return _cultures; }
        }

        /// <summary>
        /// Gets or sets the field on the data source that provides the value content of each list item.
        /// </summary>
        /// <value></value>
        /// <returns>Always "Value"; setting it is ignored.</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string DataValueField
        {
            // Fixed to match the Value property of EnumCheckBoxList.EnumName items; assignments
            // are ignored.
            get { return "Value"; }
            set { }
        }

        /// <summary>
        /// Gets the data member; setting it is ignored.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override string DataMember
        {
            get
            {
                return base.DataMember;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the field of the data source that provides the text content of the list items.
        /// </summary>
        /// <value></value>
        /// <returns>Always "Text"; setting it is ignored.</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string DataTextField
        {
            // Fixed to the Text property of the EnumName items.
            get { return "Text"; }
            set { }
        }

        /// <summary>
        /// Gets the ID from which the selection list gets its data; setting it is ignored.
        /// </summary>
        /// <value></value>
        /// <returns>The ID of the <see cref="T:System.Web.UI.DataSourceControl"></see> object from which the selection list gets its data source information. The default is <see cref="F:System.String.Empty"></see>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override string DataSourceID
        {
            get { return base.DataSourceID; }
            // Ignored, so no external data source can replace the enum items.
            set { }
        }

        /// <summary>
        /// Gets the object from which the data-bound control retrieves its list of data items; setting it is ignored.
        /// </summary>
        /// <value></value>
        /// <returns>An object that represents the data source from which the data-bound control retrieves
        /// its data. The default is <c>null</c>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override object DataSource
        {
            get
            {
                return base.DataSource;
            }
            // Ignored; the items always come from the enum in OnInit.
            set
            {
            }
        }

        /// <summary>
        /// Binds a data source to the displayed data of the list control.
        /// </summary>
        /// <param name="dataSource">An item from which to retrieve the list values.</param>
        /// <remarks><paramref name="dataSource"/> has to be <see cref="EnumCheckBoxList.EnumName"/> list.</remarks>
        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            // The items are bound before the selection is applied, so FindByValue can see them.
            base.PerformDataBinding(dataSource);

            // Value is reduced to its numeric form, because item values are numbers rather than
            // names.
            ulong value = ConvertUtilities.EnumToUInt64(Value, EnumType);

            // clear selection
            ClearSelection();
            // Values are formatted with the invariant culture, for example "4", to match the item
            // value strings.
            ListItem li = Items.FindByValue(value.ToString(CultureInfo.InvariantCulture));

            if (li != null)
            {
                li.Selected = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.WebControls.ListControl.SelectedIndexChanged"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"></see> that contains the event data.</param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // SelectedValue is a numeric string; it is stored as the enum member name, for example
            // "4" becomes "Blue".
            Value = ConvertUtilities.ChangeType(SelectedValue, EnumType).ToString();
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"></see> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Items are bound in OnInit, before postback data is loaded, so the posted selection
            // can be matched.
            Cultures.MergeCurrentCulture(CultureMappings);

            // The final true argument is the same one EnumLabel passes, commented there as "use
            // actual names, use mapping"; SortExpression sets the item order.
            List<EnumCheckBoxList.EnumName> h = EnumCheckBoxList.GetDataSource(EnumType, SortExpression, DecamelizeOptions, Cultures, true);
            PerformDataBinding(h);
        }

        /// <summary>
        /// Selected value.
        /// </summary>
        /// <value>The value.</value>
        public object TypedValue
        {
            get
            {
                // Converts the stored string to a typed enum value.
                return ConvertUtilities.ChangeType(Value, EnumType);
            }
        }

        /// <summary>
        /// Gets or sets the value of a control.
        /// </summary>
        /// <value>The value of a control.</value>
        [Bindable(true, BindingDirection.TwoWay)]
        [DefaultValue("")]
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
        /// Gets the <see cref="EnumType"/>.
        /// </summary>
        /// <value>The type of the enum.</value>
        /// <exception cref="GalreToRuntimeWebException">An undefined <see cref="Enum"/> occurs or <see cref="EnumTypeName"/> is empty.</exception>
        public Type EnumType
        {
            get
            {
                // The resolved type is cached, so changing EnumTypeName later does not reset it.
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
        /// Gets or sets the sort expression.
        /// </summary>
        /// <value>The sort expression.</value>
        [DefaultValue("")]
        public string SortExpression
        {
            get
            {
                object o = ViewState["SortExpression"];

                if (o != null)
                {
                    return (string)o;
                }

                // Null when unset, which passes no sort to GetDataSource.
                return null;
            }

            set
            {
                ViewState["SortExpression"] = value;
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
    }
}
