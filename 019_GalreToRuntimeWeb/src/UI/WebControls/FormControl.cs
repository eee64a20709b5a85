/*
 * Implements an ASP.NET form control that shows one case template chosen by a command name. It
 * fills the template's child controls from an entity or set, reads their values back, and turns
 * button clicks into new, update, delete, cancel or plain command handling. At parse time, case
 * and redirect children are sorted into tables keyed by command name. OnLoad rebuilds the active
 * case on postback, hooks its action buttons and subscribes to the Command events of the source
 * controls. OnSourceCommand then loads data and calls DataBind, which pushes values into children
 * by matching control IDs to property expressions. CommandName is the shared state: it picks the
 * case and the redirect, and it yields UICommandType, which OnCommand switches on before
 * redirecting after a success.
 */
using System;
using System.Web;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GalreTo.Runtime.UI;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Web.Resources;
using GalreTo.Runtime.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// This class is a form control that binds its child controls to an entity or a set and handles their commands.
	/// </summary>
	[ParseChildren(false), ControlBuilder(typeof(FormControlBuilder))]
	[DefaultProperty("Text"), ToolboxData("<{0}:FormControl runat='server'></{0}:FormControl>")]
	public class FormControl : WebControl, IDictionaryValuesControl, ICommandControl, GalreTo.Runtime.IGalreToSetSource, GalreTo.Runtime.IGalreToEntitySource
	{
		/// <summary>
		/// Control IDs that start with this prefix follow IdFormat. Everything up to and including
		/// the first underscore after the prefix is dropped to get the expression name, so
		/// "_cf1_Name" maps to "Name".
		/// </summary>
		private const string _idPrefix = "_cf";

		/// <summary>
		/// For {1} to be recovered intact, {0} must not contain an underscore, because GetControlId
		/// cuts at the first one. Formatting 2 and "Customer_x_Name" gives "_cf2_Customer_x_Name",
		/// which GetExpressionFromControlId turns back into "Customer.Name".
		/// </summary>
		public const string IdFormat = _idPrefix + "{0}_{1}";

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionCommand")]
		public event CommandEventHandler Command;
		/// <summary>
		/// Raised by SetEntity with the Defined action before the new entity is stored, so handlers
		/// still see the previous Entity on this control.
		/// </summary>
		public event GalreToEntityActionEventHandler EntityAction;

		#region Constructors
		/// <summary>
		/// Case templates keyed by their CommandName. The table is filled by AddParsedSubObject and
		/// read by CurrentCaseControl.
		/// </summary>
		private Hashtable _cases;
		/// <summary>
		/// Redirect definitions keyed by CommandName, looked up by CurrentRedirectControl after a
		/// successful command.
		/// </summary>
		private Hashtable _redirects;
		/// <summary>
		/// None doubles as the "not yet resolved" state; the LoadType getter replaces it with the
		/// inherited attribute value.
		/// </summary>
		private LoadType _loadType;
		private IGalreToSet _set;
		private IGalreToEntity _entity;

		/// <summary>
		/// The case child with no CommandName, used whenever the current command has no matching
		/// case.
		/// </summary>
		private FormCaseControl _defaultCaseControl;
		/// <summary>
		/// Caches the named case found for the current CommandName; the CommandName setter resets
		/// it to null.
		/// </summary>
		private FormCaseControl _currentCaseControl;
		private FormRedirectControl _defaultRedirectControl;
		/// <summary>
		/// Once a named redirect is found it stays cached for the life of this control instance.
		/// </summary>
		private FormRedirectControl _currentRedirectControl;
		private object _dataSource;
		private string _sourceIdList;
		private ArrayList _sourceIds;
		private string _commandParameterName;
		private string _commandName;
		private string _commandType;
		private CommandType _uiCommandType;
		/// <summary>
		/// Built on the first read of Values and then reused, so later edits to child controls are
		/// not reflected in it.
		/// </summary>
		private IDictionary _values;
		private string _pageOptions;
		private bool _autoHide;
		private bool _bindToAction;

		/// <summary>
		/// Create a new instance of the <see cref="FormControl"/> control.
		/// </summary>
		public FormControl()
		{
			// Case-insensitive keys let a button whose command is "edit" select a case declared as
			// "Edit".
			this._cases = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
			this._redirects = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

			// The design-time size is applied only when a design-mode site already exists at
			// construction.
			if (this.Site != null && this.Site.DesignMode)
			{
				this.Width = new Unit(120);
				this.Height = new Unit(120);
			}
		}

		/// <summary>
		/// Because of ParseChildren(false), each parsed markup child arrives here. Only
		/// FormCaseControl and FormRedirectControl children are kept, and base is never called, so
		/// any other markup (including literal text) is dropped. A child with a null CommandName
		/// becomes the default. A second child with the same command name replaces the first, and
		/// the same goes for a second default.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			FormCaseControl c = (obj as FormCaseControl);

			if (c != null)
			{
				if ((c.CommandName == null))
				{
					this._defaultCaseControl = c;
				}
				else
				{
					this._cases[c.CommandName] = c;
				}

				return;
			}

			FormRedirectControl r = (obj as FormRedirectControl);

			if (r != null)
			{
				if ((r.CommandName == null))
				{
					this._defaultRedirectControl = r;
				}
				else
				{
					this._redirects[r.CommandName] = r;
				}

				return;
			}
		}

		/// <summary>
		/// Runs on demand (EnsureChildControls) and from DataBind. Every call clears the tree
		/// first, so repeated calls never stack several case templates.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			// On postback, the command saved by OnSourceCommand is restored only when it resolves
			// to Update. That keeps an edit case showing across the round trip; other commands
			// fall back to the attribute-derived CommandName.
			object cmd = (string)this.ViewState["CommandName"];

			if (((cmd != null)
						&& (ToCommandType(cmd.ToString()) == GalreTo.Runtime.UI.CommandType.Update)))
			{
				this.CommandName = cmd.ToString();
			}

			CreateControlHierarchy();
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not a problem.")]
		public virtual void CreateControlHierarchy()
		{
			if ((this.CurrentCaseControl == null))
			{
				if ((this._defaultCaseControl == null))
				{
					return;
				}

				this.Controls.Add(this._defaultCaseControl);
			}
			else
			{
				this.Controls.Add(this.CurrentCaseControl);
			}

			this.ChildControlsCreated = true;
		}

		/// <summary>
		/// The IDs of the buttons that trigger the action, as declared on the active case. It is
		/// null when no case exists, which makes FindActionControl search the whole tree.
		/// </summary>
		private IList ActionIds
		{
			get
			{
				if ((this.CurrentCaseControl == null))
				{
					return null;
				}

				return this.CurrentCaseControl.ActionIds;
			}
		}

		/// <summary>
		/// Looks up the case for CommandName and caches it. If nothing matches, the default is
		/// returned without being cached, so a later CommandName change can still find a named
		/// case.
		/// </summary>
		private FormCaseControl CurrentCaseControl
		{
			get
			{
				if ((this._currentCaseControl == null))
				{
					if ((this.CommandName != null))
					{
						this._currentCaseControl = ((FormCaseControl)(this._cases[this.CommandName]));
					}

					if ((this._currentCaseControl == null))
					{
						return this._defaultCaseControl;
					}
				}

				return this._currentCaseControl;
			}
		}

		/// <summary>
		/// Same lookup as CurrentCaseControl but over the redirect table. A miss falls back to the
		/// default redirect without caching.
		/// </summary>
		private FormRedirectControl CurrentRedirectControl
		{
			get
			{
				if ((this._currentRedirectControl == null))
				{
					if ((this.CommandName != null))
					{
						this._currentRedirectControl = ((FormRedirectControl)(this._redirects[this.CommandName]));
					}

					if ((this._currentRedirectControl == null))
					{
						return this._defaultRedirectControl;
					}
				}

				return this._currentRedirectControl;
			}
		}

		/// <summary>
		/// First tries to parse the text as an enum name, with Undefined as the fallback. An
		/// unrecognised name is then matched by substring: "EditCustomer" contains "edit" and
		/// becomes Update, while "Save" becomes None. Null gives None.
		/// </summary>
		public static CommandType ToCommandType(string commandType)
		{
			if (commandType == null)
			{
				return GalreTo.Runtime.UI.CommandType.None;
			}

			CommandType type = ConvertUtilities.ToEnum<CommandType>(commandType, GalreTo.Runtime.UI.CommandType.Undefined);

			if ((type == GalreTo.Runtime.UI.CommandType.Undefined))
			{
				string t = commandType.ToLower(CultureInfo.CurrentCulture);

				if (((t.IndexOf("update") >= 0)
							|| (t.IndexOf("edit") >= 0)))
				{
					type = GalreTo.Runtime.UI.CommandType.Update;
				}
				else
				{
					type = GalreTo.Runtime.UI.CommandType.None;
				}
			}

			return type;
		}

		/// <summary>
		/// With no control, the literal "ErrorId" is returned. Otherwise the inherited "ErrorId"
		/// attribute is read, falling back to "Error". The result is the target that the static
		/// load/save wrappers pass to ReportError.
		/// </summary>
		public static string GetErrorId(Control control)
		{
			if ((control == null))
			{
				return "ErrorId";
			}

			return WebUtilities.GetInheritedAttribute(control, "ErrorId", "Error");
		}

		/// <summary>
		/// Same as the two-argument overload with cf-data expansion turned on.
		/// </summary>
		public static void GetCurrentUrlValues(IDictionary values)
		{
			GetCurrentUrlValues(values, true);
		}

		/// <summary>
		/// Copy the URL query string parameters in the given values dictionary.
		/// </summary>
		/// <param name="values"></param>
		/// <param name="deserializeWebData"></param>
		/// <remarks>
		/// You can use this method to pass a set of values to the <see cref="FormControl"/> .
		/// You can choose yo include or not the <see cref="WebData"/> to use. The default
		/// is true.
		/// </remarks>
		public static void GetCurrentUrlValues(IDictionary values, bool deserializeWebData)
		{
			if ((values == null))
			{
				throw new ArgumentNullException("values");
			}

			// With no current HttpContext there is nothing to read, and the dictionary is left as
			// it was.
			HttpContext context = HttpContext.Current;

			if ((context == null))
			{
				return;
			}

			// Form values are copied first and query string values second, so a query string key
			// overwrites a form field with the same name.
			GetValues(values, context.Request.Form, deserializeWebData);
			GetValues(values, context.Request.QueryString, deserializeWebData);
		}

		/// <summary>
		/// Null keys are skipped. A "cf-data" key (matched case-insensitively) is expanded into one
		/// entry per serialized item. Every other key has its "_cf..._" prefix removed but is not
		/// unescaped, so "_cf1_Addr_x_City" is stored as "Addr_x_City".
		/// </summary>
		private static void GetValues(IDictionary values, System.Collections.Specialized.NameValueCollection collection, bool deserializeWebData)
		{
			foreach (string key in collection)
			{
				if ((key == null))
				{
					continue;
				}

				if (((deserializeWebData)
							&& (string.Compare(key, "cf-data", true, CultureInfo.CurrentCulture) == 0)))
				{
					WebDataCollection cfData = WebDataCollection.Deserialize(collection[key]);

					foreach (WebData data in cfData)
					{
						values[data.Name] = data.Value;
					}

					continue;
				}

				values[FormControl.GetControlId(key)] = collection[key];
			}
		}

		/// <summary>
		/// On postback the case template must exist before its buttons can have click handlers
		/// attached, so EnsureChildControls comes before FindActionControl. Source subscription
		/// runs on every request, because event handlers do not survive between requests.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (this.Page.IsPostBack)
			{
				this.EnsureChildControls();
				FindActionControl();
			}

			SubscribeToCommandEvent(this, this.SourceIds, new CommandEventHandler(OnSourceCommand));
		}

		/// <summary>
		/// On the first, non-postback request with AutoBind on, OnCommand runs as though an action
		/// had fired. With UICommandType None it only raises Command; New, Update, Delete and
		/// Cancel would carry out their own operations and redirect.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if ((this.AutoBind
						&& !this.Page.IsPostBack))
			{
				this.OnCommand(this, new EventArgs());
			}
		}

		/// <summary>
		/// Receives Command events from the controls listed in SourceIdList. An entity exposed by
		/// the sender is used directly. Otherwise, if the sender exposes a value dictionary, those
		/// values drive a load of an entity or a set, depending on LoadType.
		/// </summary>
		protected virtual void OnSourceCommand(object sender, CommandEventArgs e)
		{
			this.DataSource = FormControl.GetEntity(sender, e);

			if (this.DataSource == null)
			{
				IDictionaryValuesControl c = (sender as IDictionaryValuesControl);

				if (c != null)
				{
					switch (this.LoadType)
					{
						case LoadType.None:
							break;

						case LoadType.Entity:
							// The static wrapper calls the virtual LoadEntity and reports any
							// exception to the page instead of throwing. The base LoadEntity is
							// empty, so Entity stays null unless a derived class calls SetEntity.
							FormControl.LoadEntity(this.Page, this, c.Values);
							this.DataSource = this.Entity;
							break;

						case LoadType.Set:
							// The virtual LoadSet is called directly here, so exceptions from an
							// override propagate rather than being reported to the page.
							this.LoadSet(c.Values, this.PageIndex, this.PageSize, FormControl.GetPageOptions(this.PageOptions));
							this.DataSource = this.Set;
							break;

						default:
							// Reached only for a LoadType value outside the three cases handled
							// above.
							throw new GalreToRuntimeInternalException();
					}
				}
			}

			// With AutoHide on, a source that produced no data hides this control and skips
			// binding altogether.
			if (this.AutoHide
						&& (this.DataSource == null))
			{
				this.Visible = false;
				return;
			}

			// The normalised command is stored in view state so that CreateChildControls can bring
			// back an Update case on the next postback.
			if ((e.CommandName != null))
			{
				this.CommandName = e.CommandName;
				this.ViewState["CommandName"] = this._commandName;
			}

			this.DataBind();
		}

		// Summary:
		//     When overridden in a derived class, binds a data source to the invoked server
		//     control and all its child controls.
		public override void DataBind()
		{
			// Rebuilds from scratch. Old children and their saved view state are discarded so
			// stale state is not replayed into the new case template. View state tracking is
			// started so values set during binding persist.
			OnDataBinding(EventArgs.Empty);
			Controls.Clear();

			if (HasChildViewState)
			{
				ClearChildViewState();
			}

			if (!IsTrackingViewState)
			{
				TrackViewState();
			}

			CreateChildControls();

			if (((this.DataSource != null)))
			{
				// Values are copied only when a data source exists; with null, the freshly created
				// children keep their markup defaults.
				SetValues(this.DataSource, this, true);
			}
		}

		public static void SetValues(object dataSource, Control control, bool recursive)
		{
			// Default overload: recursive walk, no enum type, not a flags enum, and an empty
			// mapping collection.
			SetValues(dataSource, control, recursive, null, false, new NameValueCollectionCollection());
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not a problem.")]
		public static void SetValues(object dataSource, Control control, bool recursive, Type enumType, bool isFlagsEnum, NameValueCollectionCollection valueMappings)
		{
			if ((control == null))
			{
				throw new ArgumentNullException("control");
			}

			if ((dataSource == null))
			{
				// no source, no copy
				return;
			}

			// The items of a list control are options, not fields, so its children are never
			// bound.
			if ((control as ListControl) != null)
			{
				return;
			}

			foreach (Control c in control.Controls)
			{
				// Type.Missing marks "no control type handled this child", which is different from
				// a handled null value.
				object result = Type.Missing;

				string id = null;

				if (((c.ID != null)
							&& (c.ID.Length > 0)))
				{
					id = GetExpressionFromControlId(c);
					result = SetValue(c, dataSource, id, enumType, isFlagsEnum, valueMappings);

					if (((result != Type.Missing)
								&& !recursive))
					{
						return;
					}
				}

				if (((recursive)
							&& !(c is FormControl)
							&& !(c is ListControl)))
				{
					object newSource = dataSource;

					SetValues(newSource, c, recursive, enumType, isFlagsEnum, valueMappings);
				}
			}
		}

		/// <summary>
		/// Removes the "_cf&lt;n&gt;_" prefix. An ID without an underscore after the prefix, or one
		/// ending in that underscore, comes back unchanged: "_cfName" and "_cf1_" are both returned
		/// as given, while "_cf1_Name" gives "Name".
		/// </summary>
		public static string GetControlId(string id)
		{
			if (id == null)
			{
				return null;
			}

			if (id.StartsWith(_idPrefix))
			{
				int i = id.IndexOf('_', _idPrefix.Length);

				if (i >= 0)
				{
					if (i < id.Length - 1)
					{
						id = id.Substring(i + 1);
					}
				}
			}

			return id;
		}

		public static string GetControlId(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			return GetControlId(control.ID);
		}

		/// <summary>
		/// Combines prefix removal with unescaping, giving the property path that is passed to
		/// ConvertUtilities.Evaluate.
		/// </summary>
		public static string GetExpressionFromControlId(string id)
		{
			if (id == null)
			{
				return null;
			}

			return UnescapeId(GetControlId(id));
		}

		public static string GetExpressionFromControlId(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			return UnescapeId(GetControlId(control));
		}

		/// <summary>
		/// Control IDs cannot hold dots, so each "." in a property path becomes "_x_". For example,
		/// "Address.City" becomes "Address_x_City", and UnescapeId reverses it. Any literal "_x_"
		/// in a name will also read back as a dot.
		/// </summary>
		public static string EscapeId(string id)
		{
			if (id == null)
			{
				return null;
			}

			return id.Replace(".", "_x_");
		}

		public static string UnescapeId(string id)
		{
			if (id == null)
			{
				return null;
			}

			return id.Replace("_x_", ".");
		}

		/// <summary>
		/// A set selects items by EntityKey value, falling back to display-name text. Any other
		/// enumerable matches each non-null item's ToString against value, then text. The existing
		/// selection is cleared only in these two cases, so a non-enumerable value leaves it
		/// untouched, and items with no match are silently ignored.
		/// </summary>
		public static void SetMultipleValues(ListBox control, object value)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			IGalreToSet set = (value as IGalreToSet);

			if (set != null)
			{
				control.ClearSelection();

				foreach (IGalreToEntity item in set)
				{
					ListItem li = control.Items.FindByValue(item.EntityKey);

					if ((li == null))
					{
						li = control.Items.FindByText(item.EntityDisplayName);
					}

					if (li != null)
					{
						li.Selected = true;
					}
				}
			}
			else
			{
				IEnumerable enumeration = (value as IEnumerable);

				if (enumeration != null)
				{
					control.ClearSelection();

					foreach (object item in enumeration)
					{
						if (item != null)
						{
							ListItem li = control.Items.FindByValue(item.ToString());

							if ((li == null))
							{
								li = control.Items.FindByText(item.ToString());
							}

							if (li != null)
							{
								li.Selected = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Tries the control types in a fixed order, and the first match wins. For example, a
		/// control implementing IValueControl is never treated as a TextBox. The return value is
		/// the value applied, or Type.Missing if no branch handled the control, which SetValues
		/// uses to decide whether to stop.
		/// </summary>
		private static object SetValue(Control control, object dataSource, string expression, Type enumType, bool isFlagsEnum, NameValueCollectionCollection valueMappings)
		{
			object value;

			IValueControl vc = (control as IValueControl);

			if (vc != null)
			{
				if (isFlagsEnum)
				{
					// Flags enums are evaluated with 0 as the third argument; other values use
					// null.
					value = ConvertUtilities.Evaluate(dataSource, expression, 0);
				}
				else
				{
					value = ConvertUtilities.Evaluate(dataSource, expression, null);

					// When an enum type and mappings are supplied, a string value is replaced by
					// the first entry mapped to it. With a mapping "Red" → ["R"], the control
					// receives "R".
					if (((value != null)
								&& (value is string)
								&& (enumType != null)
								&& (valueMappings != null)))
					{
						NameValueCollection values = valueMappings[((string)(value))];

						if (((values != null)
									&& (values.Count > 0)))
						{
							value = values[0].ToString();
						}
					}
				}

				vc.Value = value;
				return value;
			}

			FormControl fc = (control as FormControl);

			// A nested form receives the evaluated object as its DataSource but is not rebound
			// here. A null result leaves its existing DataSource in place.
			if (fc != null)
			{
				value = ConvertUtilities.Evaluate(dataSource, expression, null);

				if ((value != null))
				{
					fc.DataSource = value;
				}

				return value;
			}

			TextBox tb = (control as TextBox);

			if (tb != null)
			{
				if (isFlagsEnum)
				{
					value = ConvertUtilities.FormatEnum(ConvertUtilities.Evaluate(dataSource, expression, 0), valueMappings);
				}
				else
				{
					// Evaluated as a string so that Text can be assigned directly; with the null
					// default, a missing value clears the box.
					value = ConvertUtilities.Evaluate(dataSource, expression, typeof(string), null, null);

					if (((value != null)
								&& (enumType != null)
								&& (valueMappings != null)))
					{
						NameValueCollection values = valueMappings[((string)(value))];

						if (((values != null)
									&& (values.Count > 0)))
						{
							value = values[0].ToString();
						}
					}
				}

				tb.Text = ((string)(value));
				return value;
			}

			CheckBox cb = (control as CheckBox);

			if (cb != null)
			{
				// Evaluated to bool with false as the default, so a missing value leaves the box
				// unchecked instead of failing the cast.
				value = ConvertUtilities.Evaluate(dataSource, expression, typeof(bool), false, null);
				cb.Checked = ((bool)(value));
				return value;
			}

			ListControl l = (control as ListControl);

			if (l != null)
			{
				ListBox lb = (l as ListBox);

				// A multi-select list takes an enumerable value as a list of selections. Any other
				// value is handed to SetFlagsEnumValue, so each enum flag can select an item.
				if (((lb != null)
							&& (lb.SelectionMode == ListSelectionMode.Multiple)))
				{
					value = ConvertUtilities.Evaluate(dataSource, expression, 0);

					IEnumerable enumeration = (value as IEnumerable);

					if (enumeration != null)
					{
						SetMultipleValues(lb, enumeration);
					}
					else
					{
						WebUtilities.SetFlagsEnumValue(l, enumType, value);
					}

					return value;
				}

				CheckBoxList cbl = (l as CheckBoxList);

				if (cbl != null)
				{
					value = ConvertUtilities.Evaluate(dataSource, expression, 0);

					WebUtilities.SetFlagsEnumValue(l, enumType, value);
					return value;
				}

				value = ConvertUtilities.Evaluate(dataSource, expression, typeof(string), null, null);

				if ((value != null))
				{
					// Tries the exact value first and then a lowercased copy. If neither matches
					// an item, the exception is swallowed and the current selection stays as it
					// was.
					try
					{
						l.SelectedValue = ((string)(value));
					}
					catch (ArgumentOutOfRangeException)
					{
						try
						{
							l.SelectedValue = ((string)(value)).ToLower(CultureInfo.CurrentCulture);
						}
						catch (ArgumentOutOfRangeException)
						{
							string values = null;

							foreach (ListItem li in l.Items)
							{
								if ((values != null))
								{
									values += ",";
								}

								values = (values + (li.Value + ("(" + (li.Text + ")"))));
							}
						}
					}
				}
				else
				{
					// A null value clears the selection rather than leaving an earlier choice
					// selected.
					l.SelectedIndex = -1;
				}

				return value;
			}

			System.Web.UI.WebControls.Calendar c = (control as System.Web.UI.WebControls.Calendar);

			if (c != null)
			{
				// A missing date becomes DateTime.MinValue, so the unboxing cast below cannot fail
				// on null.
				value = ConvertUtilities.Evaluate(dataSource, expression, typeof(DateTime), DateTime.MinValue, null);
				c.SelectedDate = ((DateTime)(value));
				return value;
			}

			if (isFlagsEnum)
			{
				// Wraps formatting failures in a new exception whose message names the data source
				// and expression, keeping the original as the inner exception.
				try
				{
					value = ConvertUtilities.FormatEnum(ConvertUtilities.Evaluate(dataSource, expression, 0), valueMappings);
				}
				catch (Exception ex)
				{
					throw new Exception(("dataSource=" + (dataSource + (", expr=" + expression))), ex);
				}
			}
			else
			{
				value = ConvertUtilities.Evaluate(dataSource, expression, typeof(string), null, null);

				if (((value != null)
							&& (enumType != null)
							&& (valueMappings != null)))
				{
					NameValueCollection values = valueMappings[((string)(value))];

					if (((values != null)
								&& (values.Count > 0)))
					{
						value = values[0].ToString();
					}
				}
			}

			// Generic fallback: SetText reports whether it could place text on this control type.
			// If it succeeds, the child counts as handled.
			if (((value != null)
						&& WebUtilities.SetText(control, ((string)(value)), false)))
			{
				return value;
			}

			// Data lists and repeaters receive their DataSource but are not bound here. The method
			// still returns Type.Missing, so in non-recursive mode the walk carries on past them.
			BaseDataList l2 = (control as BaseDataList);

			if (l2 != null)
			{
				object valu = ConvertUtilities.Evaluate(dataSource, expression, null);

				if ((valu != null))
				{
					l2.DataSource = valu;
				}
			}

			Repeater r = (control as Repeater);

			if (r != null)
			{
				object valu = ConvertUtilities.Evaluate(dataSource, expression, null);

				if ((valu != null))
				{
					r.DataSource = valu;
				}
			}

			return Type.Missing;
		}

		/// <summary>
		/// Runs only when BindToAction is on. With no ActionIds, the first button-like control
		/// anywhere under this form gets the handler. Otherwise each listed ID must name a child
		/// that contains one. A missing ID or a child with no action throws a design exception.
		/// </summary>
		private void FindActionControl()
		{
			if (!this.BindToAction)
			{
				return;
			}

			if (((this.ActionIds == null)
						|| (this.ActionIds.Count == 0)))
			{
				if (BindAction(this))
				{
					return;
				}

				throw new GalreToDesignException(SR.GetString("noActionFound", this.ID));
			}

			foreach (string id in this.ActionIds)
			{
				Control c = WebUtilities.FindChildControl(this, id);

				if ((c == null))
				{
					throw new GalreToDesignException(SR.GetString("controlNotFound", id));
				}

				if ((!this.BindAction(c)))
				{
					throw new GalreToDesignException(SR.GetString("noActionFound", this.ID));
				}
			}
		}

		/// <summary>
		/// Depth-first search that attaches the matching click handler to the first button, link,
		/// image or HTML button found and returns true. Only one control is wired per call, and
		/// false means the subtree has none.
		/// </summary>
		private bool BindAction(Control control)
		{
			Button button = (control as Button);

			if (button != null)
			{
				button.Click += new EventHandler(this.button_Click);
				return true;
			}

			LinkButton link = (control as LinkButton);

			if (link != null)
			{
				link.Click += new EventHandler(this.linkButton_Click);
				return true;
			}

			ImageButton image = (control as ImageButton);

			if (image != null)
			{
				image.Click += new ImageClickEventHandler(this.image_Click);
				return true;
			}

			HtmlButton htmlButton = (control as HtmlButton);

			if (htmlButton != null)
			{
				htmlButton.ServerClick += new EventHandler(this.htmlButton_ServerClick);
				return true;
			}

			HtmlInputButton htmlInput = (control as HtmlInputButton);

			if (htmlInput != null)
			{
				htmlInput.ServerClick += new EventHandler(this.htmlInputButton_ServerClick);
				return true;
			}

			HtmlInputImage htmlImage = (control as HtmlInputImage);

			if (htmlImage != null)
			{
				htmlImage.ServerClick += new ImageClickEventHandler(this.htmlInputImage_ServerClick);
				return true;
			}

			foreach (Control c in control.Controls)
			{
				if (this.BindAction(c))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A non-empty CommandName on the button replaces the form's command before OnCommand runs.
		/// Because the setter resets the cached command type and case, the button's command decides
		/// which operation runs.
		/// </summary>
		private void button_Click(object sender, EventArgs e)
		{
			Button button = ((Button)(sender));

			if (((button.CommandName != null)
						&& (button.CommandName.Length > 0)))
			{
				this.CommandName = button.CommandName;
			}

			this.OnCommand(sender, e);
		}

		private void linkButton_Click(object sender, EventArgs e)
		{
			LinkButton link = ((LinkButton)(sender));

			if (((link.CommandName != null)
						&& (link.CommandName.Length > 0)))
			{
				this.CommandName = link.CommandName;
			}

			this.OnCommand(sender, e);
		}

		/// <summary>
		/// Image and HTML buttons carry no command name, so the form's current CommandName decides
		/// the operation.
		/// </summary>
		private void image_Click(object sender, ImageClickEventArgs e)
		{
			this.OnCommand(sender, e);
		}

		private void htmlButton_ServerClick(object sender, EventArgs e)
		{
			this.OnCommand(sender, e);
		}

		private void htmlInputButton_ServerClick(object sender, EventArgs e)
		{
			this.OnCommand(sender, e);
		}

		private void htmlInputImage_ServerClick(object sender, ImageClickEventArgs e)
		{
			this.OnCommand(sender, e);
		}

		/// <summary>
		/// Copy the entity keys in the values.
		/// </summary>
		/// <param name="values"></param>
		/// <param name="entityKeyValueName"></param>
		/// <param name="keyValuesNames"></param>
		/// <param name="keysTypes"></param>
		/// <param name="keysDefaultValues"></param>
		/// <remarks>
		/// This method is used to copy entity key values stored as a string. It share the same
		/// API that <see cref="GalreToEntity.EntityKeyName"/> but is slightly more generic.
		/// </remarks>
		public static void CopyKeyValues(IDictionary values, string entityKeyValueName, string[] keyValuesNames, Type[] keysTypes, object[] keysDefaultValues)
		{
			if ((values == null))
			{
				throw new ArgumentNullException("values");
			}

			if ((entityKeyValueName == null))
			{
				throw new ArgumentNullException("entityKeyValueName");
			}

			object entityKeyValue = values[entityKeyValueName];

			if ((entityKeyValue == null))
			{
				return;
			}

			if ((keyValuesNames == null))
			{
				throw new ArgumentNullException("keyValuesNames");
			}

			if ((keysTypes == null))
			{
				throw new ArgumentNullException("keysTypes");
			}

			if ((keysDefaultValues == null))
			{
				throw new ArgumentNullException("keysDefaultValues");
			}

			if ((keyValuesNames.Length != keysTypes.Length))
			{
				throw new ArgumentException(null, "keyValuesNames");
			}

			if ((keysTypes.Length != keysDefaultValues.Length))
			{
				throw new ArgumentException(null, "keysDefaultValues");
			}

			object[] keyValue = ((GalreToPersistence.ParseEntityKey(entityKeyValue.ToString(), keysTypes, keysDefaultValues)));

			for (int i = 0; (i < keyValue.Length); i++)
			{
				values[keyValuesNames[i]] = keyValue[i];
			}
		}

		/// <summary>
		/// Maps each selected item's Value to the ListItem itself, not to its text. Keys are
		/// case-insensitive, so two selected items whose values differ only by case collapse into
		/// one entry.
		/// </summary>
		public static IDictionary GetValues(ListControl listControl)
		{
			if ((listControl == null))
			{
				throw new ArgumentNullException("listControl");
			}

			Hashtable values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

			foreach (ListItem item in listControl.Items)
			{
				if (item.Selected)
				{
					values[item.Value] = item;
				}
			}

			return values;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not a problem.")]
		internal static bool GetValues(int indent, Hashtable values, Control control, bool recursive, bool onlyOne)
		{
			if ((control as ListControl) != null)
			{
				return false;
			}

			foreach (Control c in control.Controls)
			{
				if ((c.ID != null))
				{
					object val = FormControl.GetValue(c);

					if ((val != Type.Missing))
					{
						if (c.ID.StartsWith(_idPrefix))
						{
							int i = ((c.ID.IndexOf('_', _idPrefix.Length)));

							if (((i >= 0)
										&& (i < (c.ID.Length - 1))))
							{
								string id = FormControl.UnescapeId(c.ID.Substring(i + 1));

								values[id] = val;

								if (!onlyOne)
								{
									// When collecting everything, a prefixed control that produced
									// a value is not descended into. Controls with other IDs are
									// still descended into, even when they produced a value
									// themselves.
									continue;
								}

								return true;
							}
						}

						values[FormControl.UnescapeId(c.ID)] = val;

						if (onlyOne)
						{
							return true;
						}
					}
				}

				if ((recursive
							&& FormControl.GetValues((indent + 1), values, c, recursive, onlyOne)))
				{
					if (onlyOne)
					{
						return true;
					}
				}
			}

			if (onlyOne)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads a control's value in a fixed order, so the first matching type decides.
		/// Multi-select ListBoxes and CheckBoxLists return a dictionary of selected items. Other
		/// lists return SelectedValue. Controls exposing ITextControl, such as labels, return their
		/// text. Type.Missing means the control carries no readable value.
		/// </summary>
		private static object GetValue(Control control)
		{
			IValueControl vc = (control as IValueControl);

			if (vc != null)
			{
				return vc.Value;
			}

			TextBox tb = (control as TextBox);

			if (tb != null)
			{
				return tb.Text;
			}

			CheckBox cb = (control as CheckBox);

			if (cb != null)
			{
				return cb.Checked;
			}

			BoolControl bc = (control as BoolControl);

			if (bc != null)
			{
				return bc.Value;
			}

			IDictionaryValuesControl fc = (control as IDictionaryValuesControl);

			if (fc != null)
			{
				return fc.Values;
			}

			ListControl l = (control as ListControl);

			if (l != null)
			{
				object o = l.SelectedValue;

				ListBox lb = (l as ListBox);

				if (lb != null)
				{
					if ((lb.SelectionMode == ListSelectionMode.Multiple))
					{
						o = FormControl.GetValues(l);
					}
				}
				else
				{
					CheckBoxList cbl = (l as CheckBoxList);

					if (cbl != null)
					{
						o = GetValues(l);
					}
				}

				return o;
			}

			System.Web.UI.WebControls.Calendar c = (control as System.Web.UI.WebControls.Calendar);

			if (c != null)
			{
				return c.SelectedDate;
			}

			ITextControl itc = (control as ITextControl);

			if (itc != null)
			{
				return itc.Text;
			}

			string text = WebUtilities.GetText(control);

			if (text != null)
			{
				return text;
			}

			return Type.Missing;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not a problem.")]
		protected virtual void OnCommand(object sender, EventArgs e)
		{
			bool save = false;

			switch (this.UICommandType)
			{
				case GalreTo.Runtime.UI.CommandType.New:

					save = FormControl.NewEntity(this.Page, this);

					if (save
								&& (this.Command != null))
					{
						this.Command(this, new CommandEventArgs(this.CommandName, sender));
					}

					break;

				case GalreTo.Runtime.UI.CommandType.Update:
					save = FormControl.SaveEntity(this.Page, this);

					if (save
								&& (this.Command != null))
					{
						this.Command(null, new CommandEventArgs(this.CommandName, sender));
					}

					break;

				case GalreTo.Runtime.UI.CommandType.Delete:

					save = FormControl.DeleteEntity(this.Page, this);

					if (save
								&& (this.Command != null))
					{
						this.Command(null, new CommandEventArgs(this.CommandName, sender));
					}

					break;

				case GalreTo.Runtime.UI.CommandType.None:

					if ((this.Command != null))
					{
						this.Command(this, new CommandEventArgs(this.CommandName, sender));
					}

					break;

				case GalreTo.Runtime.UI.CommandType.Cancel:
					// Cancel discards the case template without running any operation, then is
					// treated as successful so that a configured redirect still happens.
					this.Controls.Clear();
					save = true;

					if ((this.Command != null))
					{
						this.Command(this, new CommandEventArgs(this.CommandName, sender));
					}

					break;

				default:
					throw new GalreToRuntimeInternalException(("UICommandType=" + this.UICommandType));
			}

			if (save)
			{
				this.Redirect();
			}
		}

		/// <summary>
		/// Does nothing without a redirect definition or URL. Redirect mode calls
		/// Response.Redirect, honouring EndResponse. Any other mode transfers on the server,
		/// keeping the posted form only when PreserveForm is True; False and every other value
		/// transfer without it.
		/// </summary>
		protected virtual void Redirect()
		{
			if ((this.CurrentRedirectControl == null))
			{
				return;
			}

			if ((this.CurrentRedirectControl.Url == null))
			{
				return;
			}

			if ((this.CurrentRedirectControl.Mode == RedirectMode.Redirect))
			{
				this.Page.Response.Redirect(this.CurrentRedirectControl.Url, this.CurrentRedirectControl.EndResponse);
			}
			else if ((this.CurrentRedirectControl.PreserveForm == PreserveFormType.False))
			{
				this.Page.Server.Transfer(this.CurrentRedirectControl.Url, false);
			}
			else
			{
				this.Page.Server.Transfer(this.CurrentRedirectControl.Url, (this.CurrentRedirectControl.PreserveForm == PreserveFormType.True));
			}
		}

		protected void SetSet(IGalreToSet set)
		{
			this._set = set;
		}

		protected void SetEntity(IGalreToEntity entity)
		{
			this.SetEntity(entity, false);
		}

		/// <summary>
		/// The EntityAction event fires before the fields change. With setSet, Set is replaced by a
		/// new one-item set holding the entity, or by an empty set when the entity is null.
		/// </summary>
		protected void SetEntity(IGalreToEntity entity, bool setSet)
		{
			if ((this.EntityAction != null))
			{
				this.EntityAction(this, new GalreToEntityActionEventArgs(entity, GalreToEntityAction.Defined));
			}

			if (setSet)
			{
				GalreToSet set = new GalreToSet();
				this._set = set;

				if ((entity != null))
				{
					set.Add(entity);
				}
			}

			this._entity = entity;
		}

		public virtual void LoadSet(IDictionary values, int index, int size, PageOptions options)
		{
		}

		/// <summary>
		/// Runs the source's LoadSet and returns true on success. Concurrency, validation and
		/// duplicate errors are reported with a short prefixed message, and any other exception is
		/// reported with its full ToString text. The error target comes from GetErrorId, which
		/// yields "ErrorId" when the source is not a Control.
		/// </summary>
		public static bool LoadSet(System.Web.UI.Page page, GalreTo.Runtime.IGalreToSetSource source, IDictionary values, int index, int size, PageOptions options)
		{
			if ((page == null))
			{
				throw new ArgumentNullException("page");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			try
			{
				source.LoadSet(values, index, size, options);
				return true;
			}
			catch (GalreToConcurrencyException ex1)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Concurrency error: " + ex1.Message));
			}
			catch (GalreToValidationException ex2)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Validation error: " + ex2.Message));
			}
			catch (GalreToDuplicateException ex3)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Duplicate error: " + ex3.Message));
			}
			catch (Exception ex)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ex.ToString());
			}

			return false;
		}

		public virtual void NewEntity()
		{
		}

		/// <summary>
		/// Same reporting pattern as the LoadSet wrapper, around NewEntity. OnCommand only raises
		/// Command when this returns true.
		/// </summary>
		public static bool NewEntity(System.Web.UI.Page page, GalreTo.Runtime.IGalreToEntitySource source)
		{
			if ((page == null))
			{
				throw new ArgumentNullException("page");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			try
			{
				source.NewEntity();
				return true;
			}
			catch (GalreToConcurrencyException ex1)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Concurrency error: " + ex1.Message));
			}
			catch (GalreToValidationException ex2)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Validation error: " + ex2.Message));
			}
			catch (GalreToDuplicateException ex3)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Duplicate error: " + ex3.Message));
			}
			catch (Exception ex)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ex.ToString());
			}

			return false;
		}

		public virtual void LoadEntity(IDictionary values)
		{
		}

		/// <summary>
		/// Same reporting pattern as the LoadSet wrapper, around LoadEntity with the given values.
		/// </summary>
		public static bool LoadEntity(System.Web.UI.Page page, GalreTo.Runtime.IGalreToEntitySource source, IDictionary values)
		{
			if ((page == null))
			{
				throw new ArgumentNullException("page");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			try
			{
				source.LoadEntity(values);
				return true;
			}
			catch (GalreToConcurrencyException ex1)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Concurrency error: " + ex1.Message));
			}
			catch (GalreToValidationException ex2)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Validation error: " + ex2.Message));
			}
			catch (GalreToDuplicateException ex3)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Duplicate error: " + ex3.Message));
			}
			catch (Exception ex)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ex.ToString());
			}

			return false;
		}

		public virtual void DeleteEntity()
		{
		}

		/// <summary>
		/// Same reporting pattern as the LoadSet wrapper, around DeleteEntity.
		/// </summary>
		public static bool DeleteEntity(System.Web.UI.Page page, GalreTo.Runtime.IGalreToEntitySource source)
		{
			if ((page == null))
			{
				throw new ArgumentNullException("page");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			try
			{
				source.DeleteEntity();
				return true;
			}
			catch (GalreToConcurrencyException ex1)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Concurrency error: " + ex1.Message));
			}
			catch (GalreToValidationException ex2)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Validation error: " + ex2.Message));
			}
			catch (GalreToDuplicateException ex3)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Duplicate error: " + ex3.Message));
			}
			catch (Exception ex)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ex.ToString());
			}

			return false;
		}

		public virtual void SaveEntity()
		{
		}

		/// <summary>
		/// Same reporting pattern as the LoadSet wrapper, around SaveEntity; this is the path for
		/// Update commands.
		/// </summary>
		public static bool SaveEntity(System.Web.UI.Page page, GalreTo.Runtime.IGalreToEntitySource source)
		{
			if ((page == null))
			{
				throw new ArgumentNullException("page");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			try
			{
				source.SaveEntity();
				return true;
			}
			catch (GalreToConcurrencyException ex1)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Concurrency error: " + ex1.Message));
			}
			catch (GalreToValidationException ex2)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Validation error: " + ex2.Message));
			}
			catch (GalreToDuplicateException ex3)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ("Duplicate error: " + ex3.Message));
			}
			catch (Exception ex)
			{
				WebUtilities.ReportError(page, FormControl.GetErrorId(source as Control), ex.ToString());
			}

			return false;
		}

		/// <summary>
		/// Each non-empty ID is searched for from the page. A control that is not itself a command
		/// control is replaced by the first command-capable descendant. An ID that cannot be
		/// resolved throws a design exception. The return value counts subscriptions; a null list
		/// gives 0.
		/// </summary>
		public static int SubscribeToCommandEvent(Control subscriber, IList sourceIds, CommandEventHandler handler)
		{
			if ((subscriber == null))
			{
				throw new ArgumentNullException("subscriber");
			}

			if ((sourceIds == null))
			{
				return 0;
			}

			int count = 0;

			foreach (string id in sourceIds)
			{
				if (((id != null)
							&& (id.Length != 0)))
				{
					Control control = WebUtilities.FindChildControl(subscriber.Page, id);

					if ((control == null))
					{
						throw new GalreToDesignException(SR.GetString("controlNotFound", id));
					}

					ICommandControl c = (control as ICommandControl);

					if ((c == null))
					{
						c = ((FormControl.GetChildCommandControl(control)));

						if ((c == null))
						{
							throw new GalreToDesignException(SR.GetString("notACommandControl", id, control.GetType().FullName));
						}
					}

					c.Command += handler;
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Checks all direct children before recursing, so a command control one level down beats a
		/// deeper one under an earlier sibling.
		/// </summary>
		private static ICommandControl GetChildCommandControl(Control control)
		{
			foreach (Control c in control.Controls)
			{
				ICommandControl cc = (c as ICommandControl);

				if ((cc != null))
				{
					return cc;
				}
			}

			foreach (Control c in control.Controls)
			{
				ICommandControl cc = FormControl.GetChildCommandControl(c);

				if ((cc != null))
				{
					return cc;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the first non-empty ID is used. Its set source is loaded with the given paging
		/// values and its Set is returned; if the control holds no set source, the result is null.
		/// Exceptions from LoadSet are not caught here.
		/// </summary>
		public static IGalreToSet GetSet(Control subscriber, IList sourceIds, IDictionary values, int index, int size, PageOptions options)
		{
			if ((subscriber == null))
			{
				throw new ArgumentNullException("subscriber");
			}

			if ((sourceIds == null))
			{
				return null;
			}

			foreach (string id in sourceIds)
			{
				if (((id != null)
							&& (id.Length != 0)))
				{
					Control control = WebUtilities.FindChildControl(subscriber.Page, id);

					if ((control == null))
					{
						throw new GalreToDesignException(SR.GetString("controlNotFound", id));
					}

					GalreTo.Runtime.IGalreToSetSource source = FormControl.GetSetSource(control);

					if ((source == null))
					{
						return null;
					}

					source.LoadSet(values, index, size, options);
					return source.Set;
				}
			}

			return null;
		}

		private static GalreTo.Runtime.IGalreToSetSource GetSetSource(Control control)
		{
			GalreTo.Runtime.IGalreToSetSource source = (control as GalreTo.Runtime.IGalreToSetSource);

			if ((source != null))
			{
				return source;
			}

			foreach (Control c in control.Controls)
			{
				source = FormControl.GetSetSource(c);

				if ((source != null))
				{
					return source;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the sender's current Set without loading it; the result is null when the sender
		/// is not a set source.
		/// </summary>
		public static IGalreToSet GetSet(object sender, EventArgs e, int index, int size, PageOptions options)
		{
			if ((e == null))
			{
				throw new ArgumentNullException("e");
			}

			GalreTo.Runtime.IGalreToSetSource setSource = (sender as GalreTo.Runtime.IGalreToSetSource);

			if ((setSource == null))
			{
				return null;
			}

			return setSource.Set;
		}

		/// <summary>
		/// Returns the sender's current Entity, or null when the sender does not expose one.
		/// OnSourceCommand uses this to take data straight from the source.
		/// </summary>
		internal static IGalreToEntity GetEntity(object sender, EventArgs e)
		{
			if ((e == null))
			{
				throw new ArgumentNullException("e");
			}

			GalreTo.Runtime.IGalreToEntitySource entitySource = (sender as GalreTo.Runtime.IGalreToEntitySource);

			if ((entitySource != null))
			{
				return entitySource.Entity;
			}

			return null;
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="CommandType"/>.
		/// </summary>
		/// <value>
		/// The value of the <see cref="CommandType"/>.
		/// </value>
		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionCommandType"), DefaultValue(null)]
		public string CommandType
		{
			get
			{
				if ((this._commandType == null))
				{
					return _commandName;
				}

				return this._commandType;
			}
			set
			{
				this._commandType = value;
				this._uiCommandType = GalreTo.Runtime.UI.CommandType.Undefined;
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionUICommandType"), DefaultValue(typeof(CommandType), "Undefined")]
		public CommandType UICommandType
		{
			// Undefined means "not yet computed", so the value is derived from CommandType on
			// first read and again after each CommandType or CommandName change.
			get
			{
				if ((this._uiCommandType == GalreTo.Runtime.UI.CommandType.Undefined))
				{
					this._uiCommandType = ToCommandType(this.CommandType);
				}

				return this._uiCommandType;
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionCommandParameterName"), DefaultValue("commandName")]
		public string CommandParameterName
		{
			// Names the inherited attribute from which CommandName is read when no command has
			// been set, with "commandName" as the default attribute name.
			get
			{
				if ((this._commandParameterName == null))
				{
					this._commandParameterName = WebUtilities.GetInheritedAttribute(this, "CommandParameterName", "commandName");
				}

				return this._commandParameterName;
			}
			set
			{
				this._commandParameterName = value.Nullify(true);
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionCommandName"), DefaultValue(null)]
		public string CommandName
		{
			// A null or blank command is looked up again on every read, using the attribute named
			// by CommandParameterName, and the result is cached. The setter also clears the cached
			// command type and case so both follow the new value.
			get
			{
				if (((this._commandName == null)
							|| (this._commandName.Trim().Length == 0)))
				{
					if ((this.CommandParameterName != null))
					{
						this._commandName = WebUtilities.GetInheritedAttribute(this, this.CommandParameterName, (string)null);
					}
				}

				return this._commandName;
			}
			set
			{
				this._commandName = value.Nullify(true);
				this._uiCommandType = GalreTo.Runtime.UI.CommandType.Undefined;
				this._currentCaseControl = null;
			}
		}

		private bool _getValuesIsRecursive = true;

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionGetValuesIsrecursive"), DefaultValue(true)]
		public bool GetValuesIsRecursive
		{
			get
			{
				return this._getValuesIsRecursive;
			}
			set
			{
				this._getValuesIsRecursive = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IList SourceIds
		{
			// Split lazily from SourceIdList. The setter splits again straight away, so the list
			// and the string stay in step.
			get
			{
				if ((this._sourceIds == null))
				{
					this._sourceIds = ConvertUtilities.SplitToList(this.SourceIdList, ',');
				}

				return this._sourceIds;
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionSourceIdList"), DefaultValue(null)]
		public string SourceIdList
		{
			get
			{
				if ((this._sourceIdList == null))
				{
					this._sourceIdList = WebUtilities.GetInheritedAttribute(this, "SourceIdList", (string)null);
				}

				return this._sourceIdList;
			}
			set
			{
				this._sourceIdList = value.Nullify(true);
				this._sourceIds = ConvertUtilities.SplitToList(this._sourceIdList, ',');
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionCommandParameterName"), DefaultValue("commandName")]
		public LoadType LoadType
		{
			// Because None is also the unset state, after LoadType is set to None the next read
			// replaces it with the inherited value, and Entity when no attribute is found.
			get
			{
				if ((this._loadType == LoadType.None))
				{
					this._loadType = ((LoadType)(WebUtilities.GetInheritedAttribute(this, "LoadType", LoadType.Entity)));
				}

				return this._loadType;
			}
			set
			{
				this._loadType = value;
			}
		}

		/// <summary>
		/// These paging defaults are passed unchanged to LoadSet unless PageIndex or PageSize is
		/// set.
		/// </summary>
		private int _index = int.MinValue;

		private int _size = int.MaxValue;

		private bool _autoBind = true;

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionAutoBind"), DefaultValue(true)]
		public bool AutoBind
		{
			// Whenever a case template is active, its AutoBind setting overrides this control's;
			// the setter only changes the fallback used when no case exists.
			get
			{
				if ((this.CurrentCaseControl == null))
				{
					return this._autoBind;
				}

				return this.CurrentCaseControl.AutoBind;
			}
			set
			{
				this._autoBind = value;
			}
		}

		[WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionAutoHide"), DefaultValue(true)]
		public bool AutoHide
		{
			// Same override rule as AutoBind: the active case decides, and this control's own
			// field is only the fallback.
			get
			{
				if ((this.CurrentCaseControl == null))
				{
					return this._autoHide;
				}

				return this.CurrentCaseControl.AutoHide;
			}
			set
			{
				this._autoHide = value;
			}
		}

		[DefaultValue(false), WebCategory("attributeCategoryCodeFluentBinding"), WebDescription("attributeDescriptionBindToAction")]
		public bool BindToAction
		{
			// Same override rule as AutoBind, and FindActionControl checks it before wiring any
			// buttons.
			get
			{
				if ((this.CurrentCaseControl == null))
				{
					return this._bindToAction;
				}

				return this.CurrentCaseControl.BindToAction;
			}
			set
			{
				this._bindToAction = value;
			}
		}

		#endregion Constructors

		#region Public Properties
		[Bindable(true), WebCategory("attributeCategoryCodeFluentBinding"), DefaultValue(null), WebDescription("attributeDescriptionDataSource")]
		public object DataSource
		{
			get
			{
				return this._dataSource;
			}
			set
			{
				this._dataSource = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IDictionary Values
		{
			// Collected on the first read, after the children exist, and reused from then on.
			get
			{
				if ((this._values == null))
				{
					this._values = this.GetValues(this.GetValuesIsRecursive);
				}

				return this._values;
			}
		}

		/// <summary>
		/// Gathers every child value into a case-insensitive table. CopyKeyValues then gives
		/// derived classes a hook to add parsed entity key parts; the base hook does nothing.
		/// </summary>
		private IDictionary GetValues(bool recursive)
		{
			Hashtable values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

			FormControl.GetValues(0, values, this, recursive, false);

			this.CopyKeyValues(values);

			return values;
		}

		protected virtual void CopyKeyValues(IDictionary values)
		{
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IGalreToEntity Entity
		{
			get
			{
				return this._entity;
			}
		}

		[Bindable(true), WebCategory("attributeCategoryCodeFluentBinding"), DefaultValue(int.MinValue), WebDescription("attributeDescriptionPageIndex")]
		public int PageIndex
		{
			get
			{
				return this._index;
			}
			set
			{
				this._index = value;
			}
		}

		[Bindable(true), WebCategory("attributeCategoryCodeFluentBinding"), DefaultValue(int.MaxValue), WebDescription("attributeDescriptionPageSize")]
		public int PageSize
		{
			get
			{
				return this._size;
			}
			set
			{
				this._size = value;
			}
		}

		[Bindable(true), WebCategory("attributeCategoryCodeFluentBinding"), DefaultValue(null), WebDescription("attributeDescriptionPageOptions")]
		public string PageOptions
		{
			get
			{
				return this._pageOptions;
			}
			set
			{
				this._pageOptions = value;
			}
		}

		/// <summary>
		/// Splits a comma list into a PageOptions instance. Null input, or a list with no entries,
		/// gives null.
		/// </summary>
		internal static PageOptions GetPageOptions(string pageOptions)
		{
			if ((pageOptions != null))
			{
				ArrayList list = ConvertUtilities.SplitToList(pageOptions, ',');

				if ((list.Count > 0
					   == true))
				{
					string[] result = new string[list.Count];
					list.CopyTo(result);
					return new PageOptions(result);
				}
			}

			return null;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IGalreToSet Set
		{
			// Lazily loads through the reporting wrapper using Values and the paging settings. The
			// base LoadSet is empty, so _set stays null unless an override calls SetSet, and every
			// read then attempts the load again.
			get
			{
				if ((this._set == null))
				{
					FormControl.LoadSet(this.Page, this, this.Values, this.PageIndex, this.PageSize, FormControl.GetPageOptions(this.PageOptions));
				}

				return this._set;
			}
		}
		#endregion
	}
}
