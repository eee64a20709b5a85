using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// A <see cref="BoolField"/> control.
	/// </summary>
	public class BoolControl : WebControl, INamingContainer, ICheckBoxControl
	{
		/// <summary>
		/// The default value for <see cref="TrueText"/>.
		/// </summary>
		public const string DefaultTrueText = "True";

		/// <summary>
		/// The default value for <see cref="FalseText"/>.
		/// </summary>
		public const string DefaultFalseText = "False";

		/// <summary>
		/// The default value for <see cref="UnspecifiedText"/>.
		/// </summary>
		public const string DefaultUnspecifiedText = "Unspecified";

		/// <summary>
		/// Occurs when value changed.
		/// </summary>
		public event EventHandler<ControlEventArgs> ValueChanged;

		/// <summary>
		/// Occurs when the checked state changed.
		/// </summary>
		public event EventHandler CheckedChanged;

		/// <summary>
		/// At most one of these two fields is ever set, and it decides how Value is read and
		/// written. When both are null, Value throws.
		/// </summary>
		private CheckBox _checkBox;
		private ListControl _list;

		/// <summary>
		/// Called when value changed.
		/// </summary>
		/// <param name="sender">The sender object (most likely <see cref="ValueChanged"/> event caller).</param>
		/// <param name="e">The <see cref="ControlEventArgs"/> that instantiated the <see cref="ValueChanged"/> that is calling this method.</param>
		protected virtual void OnValueChanged(object sender, ControlEventArgs e)
		{
			// Both events are raised with the same arguments, so CheckedChanged handlers also
			// receive a ControlEventArgs.
			if (ValueChanged != null)
				ValueChanged(sender, e);

			if (CheckedChanged != null)
				CheckedChanged(sender, e);
		}

		/// <summary>
		/// Binds a data source to the invoked server control and all its child controls.
		/// </summary>
		public override void DataBind()
		{
			// The children must exist before binding, so the inner control is in place when
			// bindings are evaluated.
			EnsureChildControls();
			base.DataBind();
		}

		/// <summary>
		/// Gets a <see cref="ControlCollection"/> object that represents the child controls for a specified server control in the UI hierarchy.
		/// </summary>
		public override ControlCollection Controls
		{
			get
			{
				// Any access to Controls builds the child tree first, so callers never see it
				// empty before creation.
				EnsureChildControls();
				return base.Controls;
			}
		}

		/// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();
			Controls.Add(CreateControl(false));
			// This runs after the inner control has been added, so the Value setter finds it. For
			// a non-Nullable list the true item is already selected, so this matters for a
			// CheckBox or a Nullable list.
			if (InitiallyTrue)
				Value = true;
		}

		/// <summary>
		/// Builds the control tree for a <see cref="BoolField"/>.
		/// </summary>
		/// <returns>The inner control.</returns>
		public virtual Control CreateControl(bool dataBinding)
		{
			// The inner control is built once and cached. Later calls, including the one made
			// during data binding, return the same instance, so it is added to Controls without
			// being rebuilt.
			if (_list != null)
				return _list;

			if (_checkBox != null)
				return _checkBox;

			var boolControlType = BoolControlType;

			// A CheckBox cannot show a null state, so a Nullable control always gets a vertical
			// radio button list instead, whatever BoolControlType says.
			if (boolControlType == BoolControlType.CheckBox && Nullable)
				boolControlType = BoolControlType.VerticalRadioButtonList;
			
			switch (boolControlType)
			{
				case BoolControlType.CheckBox:
					_checkBox = new CheckBox();
					// ReadOnly disables the control instead of hiding it. The browser does not
					// submit values from disabled inputs.
					_checkBox.Enabled = !ReadOnly;
					_checkBox.AutoPostBack = AutoPostBack;
					_checkBox.CausesValidation = CausesValidation;
					_checkBox.CheckedChanged += OnSelectedIndexChanged;
					_checkBox.ValidationGroup = ValidationGroup;
					break;
				case BoolControlType.DropDownList:
					{
						var dropDownList = new DropDownList();
						dropDownList.SelectedIndexChanged += OnSelectedIndexChanged;
						dropDownList.AutoPostBack = AutoPostBack;
						dropDownList.CausesValidation = CausesValidation;
						dropDownList.ValidationGroup = ValidationGroup;
						_list = dropDownList;
					}
					break;
				case BoolControlType.ListBox:
					{
						var listBox = new ListBox();
						listBox.SelectedIndexChanged += OnSelectedIndexChanged;
						listBox.AutoPostBack = AutoPostBack;
						listBox.CausesValidation = CausesValidation;
						listBox.ValidationGroup = ValidationGroup;
						_list = listBox;
					}
					break;
				case BoolControlType.VerticalRadioButtonList:
					{
						var radioButtonList = new RadioButtonList();
						radioButtonList.RepeatDirection = RepeatDirection.Vertical;
						radioButtonList.SelectedIndexChanged += OnSelectedIndexChanged;
						radioButtonList.AutoPostBack = AutoPostBack;
						radioButtonList.CausesValidation = CausesValidation;
						radioButtonList.ValidationGroup = ValidationGroup;
						_list = radioButtonList;
					}
					break;
				// Any other BoolControlType value gets a horizontal radio button list.
				default:
					{
						var radioButtonList = new RadioButtonList();
						radioButtonList.RepeatDirection = RepeatDirection.Horizontal;
						radioButtonList.SelectedIndexChanged += OnSelectedIndexChanged;
						radioButtonList.AutoPostBack = AutoPostBack;
						radioButtonList.CausesValidation = CausesValidation;
						radioButtonList.ValidationGroup = ValidationGroup;
						_list = radioButtonList;
					}
					break;
			}

			// The item values form a fixed contract with Value: "" means unspecified (null), "1"
			// means true and "0" means false. Changing them breaks both the getter and the setter.
			if (_list != null)
			{
				ListItem unspecifiedItem = null;

				if (Nullable)
				{
					unspecifiedItem = new ListItem(UnspecifiedText, "");
					// Keeps each label on a single line when the list repeats its items.
					unspecifiedItem.Attributes["style"] = "white-space:nowrap;";
					_list.Items.Add(unspecifiedItem);

					// A Nullable list always starts on the unspecified item. InitiallyTrue is
					// applied afterwards by CreateChildControls through Value, which then selects
					// "1".
					unspecifiedItem.Selected = true;
				}

				var trueItem = new ListItem(TrueText, "1");
				trueItem.Attributes["style"] = "white-space:nowrap;";
				_list.Items.Add(trueItem);
				
				if (!Nullable && InitiallyTrue)
					trueItem.Selected = true;

				var falseItem = new ListItem(FalseText, "0");
				falseItem.Attributes["style"] = "white-space:nowrap;";
				_list.Items.Add(falseItem);

				if (!Nullable && !InitiallyTrue)
					falseItem.Selected = true;

				_list.Enabled = !ReadOnly;

				return _list;
			}

			return _checkBox;
		}


		/// <summary>
		/// Called when selected index changed (for <see cref="ListControl"/>), or when checked changed (for <see cref="CheckBox"/>).
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			// The sender seen by handlers is this BoolControl. The inner CheckBox or ListControl
			// travels inside the ControlEventArgs.
			OnValueChanged(this, new ControlEventArgs(sender as Control, null));
		}

		/// <summary>
		/// Gets or sets the type of this <see cref="BoolControl"/>.
		/// </summary>
		[DefaultValue(BoolControlType.CheckBox)]
		public virtual BoolControlType BoolControlType
		{
			get
			{
				// Every setting is read only once, when CreateControl builds the inner control.
				// Values assigned after that do not reach the inner control.
				object value = ViewState["BoolControlType"];
				if (value != null)
					return (BoolControlType)value;

				return Web.UI.WebControls.BoolControlType.CheckBox;
			}
			set
			{
				ViewState["BoolControlType"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a postback to the server automatically occurs when the user changes the value.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool AutoPostBack
		{
			get
			{
				object value = ViewState["AutoPostBack"];
				return (value != null && (bool)value);
			}
			set
			{
				ViewState["AutoPostBack"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether validation is performed when a control is clicked.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool CausesValidation
		{
			get
			{
				object value = ViewState["CausesValidation"];
				return (value != null && (bool)value);
			}
			set
			{
				ViewState["CausesValidation"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the group of controls for which this control causes validation when it posts back to the server.
		/// </summary>
		[DefaultValue("")]
		public virtual string ValidationGroup
		{
			get
			{
				string value = (string)ViewState["ValidationGroup"];
				if (value != null)
					return value;

				return String.Empty;
			}
			set
			{
				ViewState["ValidationGroup"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control is initially True.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool InitiallyTrue
		{
			get
			{
				object value = ViewState["InitiallyTrue"];
				return (value != null && (bool)value);
			}
			set
			{
				ViewState["InitiallyTrue"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control accept null values.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool Nullable
		{
			get
			{
				object value = ViewState["Nullable"];
				return (value != null && (bool)value);
			}
			set
			{
				ViewState["Nullable"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control is readonly.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool ReadOnly
		{
			get
			{
				object value = ViewState["ReadOnly"];
				return (value != null && (bool)value);
			}
			set
			{
				ViewState["ReadOnly"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the display value for a True value.
		/// </summary>
		[DefaultValue(DefaultTrueText)]
		public virtual string TrueText
		{
			get
			{
				object value = ViewState["TrueText"];
				if (value != null)
					return (string)value;

				return DefaultTrueText;
			}
			set
			{
				ViewState["TrueText"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the display value for a False value.
		/// </summary>
		[DefaultValue(DefaultFalseText)]
		public virtual string FalseText
		{
			get
			{
				object value = ViewState["FalseText"];
				if (value != null)
					return (string)value;

				return DefaultFalseText;
			}
			set
			{
				ViewState["FalseText"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the display value for a null value.
		/// </summary>
		[DefaultValue(DefaultUnspecifiedText)]
		public virtual string UnspecifiedText
		{
			get
			{
				object value = ViewState["UnspecifiedText"];
				if (value != null)
					return (string)value;

				return DefaultUnspecifiedText;
			}
			set
			{
				ViewState["UnspecifiedText"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public virtual bool? Value
		{
			get
			{
				// Value does not call EnsureChildControls, so reading it before the inner control
				// exists throws. A CheckBox never yields null.
				if (_checkBox != null)
					return _checkBox.Checked;

				if (_list != null)
				{
					string selectedValue = _list.SelectedValue;

					if (String.IsNullOrEmpty(selectedValue))
						return null;

					// Any non-empty selected value other than "1" is read as false.
					return selectedValue == "1";
				}

				throw new GalreToRuntimeException();
			}
			set
			{
				EnsureChildControls();

				if (_checkBox != null)
				{
					// A null value is ignored for a CheckBox, which keeps its current checked
					// state.
					if (value.HasValue)
						_checkBox.Checked = value.Value;

					return;
				}

				if (_list != null)
				{
					if (!value.HasValue)
					{
						// Only a Nullable list has an item whose value is the empty string.
						_list.SelectedValue = "";
						return;
					}

					_list.SelectedValue = value.Value ? "1" : "0";
					return;
				}

				throw new GalreToRuntimeException();
			}
		}

		bool ICheckBoxControl.Checked
		{
			get
			{
				// An unspecified (null) value is reported as InitiallyTrue, because this interface
				// has no null state.
				bool? value = Value;
				if (value.HasValue)
					return Value.Value;

				return InitiallyTrue;
			}
			set
			{
				Value = value;
			}
		}
	}
}
