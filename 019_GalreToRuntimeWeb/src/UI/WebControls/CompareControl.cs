using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Resources;
using GalreTo.Runtime.Web.UI;
using System.Security.Permissions;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Provides a control that display content depending on the given comparison of a series of inputs.
	/// </summary>
	/// <remarks>
	/// <para>You can provide the content to be in the control just using TrueTemplate and FalseTemplate</para>
	/// </remarks>
	[ToolboxData("<{0}:CompareControl runat='server'></{0}:CompareControl>")]
    public class CompareControl : WebControl, INamingContainer, IValueControl
    {
        private bool _trim;
        private object _value;
        private string _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompareControl"/> class.
        /// </summary>
        public CompareControl()
        {
        }

        /// <summary>
        /// This template is instantiated when the comparison operation returns true. This template is specified as either inline template text within the control tag or in a separate file specified using the src attribute.
        /// </summary>
        [Browsable(false)]
        [TemplateContainer(typeof(CompareControl))]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate TrueTemplate
        {
            get
            {
                return _trueTemplate;
            }
            set
            {
                _trueTemplate = value;
                // Resetting the flag makes the next access to Controls rebuild the content with
                // the new template.
                ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// This template is instantiated when the comparison operation returns false. This template is specified as either inline template text within the control tag or in a separate file specified using the src attribute.
        /// </summary>
        [Browsable(false)]
        [TemplateContainer(typeof(CompareControl))]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate FalseTemplate
        {
            get
            {
                return _falseTemplate;
            }
            set
            {
                _falseTemplate = value;
                ChildControlsCreated = false;
            }
        }

        [WebCategory("Behavior")]
        [DefaultValue(true)]
        public bool StoreValueInViewState
        {
            get
            {
                return _storeValueInViewState;
            }
            set
            {
                _storeValueInViewState = value;
            }
        }

        /// <summary>
        /// Binds a data source to the invoked server control and its child controls.
        /// </summary>
        public override void DataBind()
        {
            // Children are rebuilt before binding so that data-binding expressions in the chosen
            // template are evaluated against the current value.
            CreateChildControls();
            base.DataBind();
        }

        private void CreateControlsHierarchy()
        {
            if (ChildControlsCreated)
                return;
            CreateChildControls();
            ChildControlsCreated = true;
        }

		/// <summary>
		/// Evaluates the specified value using the given operator.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="valueToCompare">The value to compare.</param>
		/// <param name="operator">The operator.</param>
		/// <returns><see langword="true"/> if the condition is verified, <see langword="false"/> otherwise.</returns>
        public static bool Evaluate(object value, string valueToCompare, ValidationCompareOperator @operator)
        {
            if (value == null)
                return string.IsNullOrEmpty(valueToCompare);

            if (@operator == ValidationCompareOperator.DataTypeCheck)
                return string.Compare(value.GetType().FullName, valueToCompare, true, CultureInfo.CurrentCulture) == 0;

            // ValueToCompare is converted to the value's runtime type with the current culture, so
            // the same text can compare differently under different cultures.
            object valueToCompareChanged = ConvertUtilities.ChangeType(valueToCompare, value.GetType(), CultureInfo.CurrentCulture);

            switch (@operator)
            {
                case ValidationCompareOperator.Equal:
                    return value.Equals(valueToCompareChanged);
                case ValidationCompareOperator.NotEqual:
                    return !value.Equals(valueToCompareChanged);
            }

            // Ordering operators need both sides comparable; otherwise an exception is thrown
            // rather than returning false.
            IComparable objA = value as IComparable;
            IComparable objB = valueToCompareChanged as IComparable;
            if (objA == null)
                throw new GalreToRuntimeWebException(SR.GetString("valueNotIComparable", value, value.GetType().ToString()));
            if (objB == null)
                throw new GalreToRuntimeWebException(SR.GetString("valueToCompareNotIComparable", value, value.GetType().ToString()));

            switch (@operator)
            {
                case ValidationCompareOperator.GreaterThan:
                    return (objA.CompareTo(objB) > 0);
                case ValidationCompareOperator.GreaterThanEqual:
                    return (objA.CompareTo(objB) >= 0);
                case ValidationCompareOperator.LessThan:
                    return (objA.CompareTo(objB) < 0);
                case ValidationCompareOperator.LessThanEqual:
                    return (objA.CompareTo(objB) <= 0);
                // Any operator not handled above yields false.
                default:
                    return false;
            }
        }
		/// <summary>
		/// Evaluates this instance.
		/// </summary>
		/// <returns></returns>
        protected virtual bool Evaluate()
        {
            return Evaluate(this.Value, this.ValueToCompare, Operator);
        }
        /// <summary>
        /// Called by the ASP.Net page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // clear any existing controls
            Controls.Clear();
            // Exactly one template is instantiated; a missing template leaves the control empty.
            if (Evaluate())
            {
                if (TrueTemplate != null)
                    TrueTemplate.InstantiateIn(this);
            }
            else
            {
                if (FalseTemplate != null)
                    FalseTemplate.InstantiateIn(this);
            }
        }
        /// <summary>
        /// Gets a collection of the server control's child controls.
        /// </summary>
        public override ControlCollection Controls
        {
            get
            {
                // Any read of Controls creates the children first, so child content follows the
                // current value.
                EnsureChildControls();
                return base.Controls;
            }
        }
		/// <summary>
		/// Gets or sets the operator used to compare <see cref="Value"/> against <see cref="ValueToCompare"/>.
		/// </summary>
		/// <value>The operator.</value>
		/// <remarks>Default value is <see cref="ValidationCompareOperator.Equal"/>.</remarks>
		[DefaultValue(ValidationCompareOperator.Equal)]
		public ValidationCompareOperator Operator
		{
			get
			{
				object o = this.ViewState["Operator"];
				return o != null ? (ValidationCompareOperator)o : ValidationCompareOperator.Equal;
			}
			set
			{
				this.ViewState["Operator"] = value;
			}
		}
		/// <summary>
		/// Gets or sets the value to compare.
		/// </summary>
		/// <value>The value to compare.</value>
		[Bindable(true, BindingDirection.TwoWay)]
		[DefaultValue("")]
		[WebCategory("Behavior")]
		public string ValueToCompare
		{
			get
			{
				object o = this.ViewState["ValueToCompare"];
				return o != null ? (string)o : string.Empty;
			}
			set
			{
				this.ViewState["ValueToCompare"] = value;
			}
		}
		/// <summary>
		/// Whether we convert DB NULL values to null CLR values.
		/// </summary>
		/// <value><see langword="true"/> if converting; otherwise, <see langword="false"/>.</value>
		[WebCategory("Behavior")]
		[DefaultValue(true)]
		public bool ConvertDBNullToNull
		{
			get
			{
				object o = this.ViewState["ConvertDBNullToNull"];
				// A missing entry counts as true, matching the declared default.
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["ConvertDBNullToNull"] = value;
			}
		}
        string IValueControl.Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }
        [WebCategory("attributeCategoryGalreToBinding")]
        [DefaultValue(true)]
        [WebDescription("attributeTrimExpression")]
        public bool Trim
        {
            get
            {
                return _trim;
            }
            set
            {
                _trim = value;
            }
        }

        [Bindable(true, BindingDirection.TwoWay)]
        [DefaultValue(null)]
        [WebDescription("attributeValueExpression")]
        [WebCategory("attributeCategoryGalreToBinding")]
        public object Value
        {
            get
            {
                // Switching StoreValueInViewState after setting Value hides the value stored in
                // the other place.
                if (_storeValueInViewState)
                    return ViewState["Value"];
                else
                    return _value;
            }
            set
            {
                // DBNull becomes null so that an empty database field is handled by the null rule
                // in Evaluate.
                if (Convert.IsDBNull(value) && this.ConvertDBNullToNull)
                    value = null;

                if (_storeValueInViewState)
                    ViewState["Value"] = value;
                else
                    _value = value;
                // Setting the value rebuilds the children at once, so the displayed template
                // changes immediately.
                CreateChildControls();
            }
        }
        object IValueControl.Value
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }
        private ITemplate _trueTemplate;
        private ITemplate _falseTemplate;
        private bool _storeValueInViewState = true;
    }
}
