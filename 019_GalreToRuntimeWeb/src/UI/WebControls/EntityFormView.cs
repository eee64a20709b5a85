/*
 * FormView for entities, keyed by EntityKey and RowVersion. In Insert mode with BindOnInsert on,
 * DataItem returns a new instance of the data source's entity type, so templates bind against it.
 * With AutoChangeMode on, the mode is picked from a query parameter on a first request and from
 * the postback argument on later requests. AutoBind binds at render time if nothing has bound yet,
 * and ExtractRowValues walks the control tree, collecting values from bindable controls and
 * bindable templates and dropping null or DBNull entries. Template properties are found by
 * reflection under a shared lock.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EntityFormView : System.Web.UI.WebControls.FormView
	{
		private static object _syncObject;

		internal static object SyncObject
		{
			get
			{
				// Created lazily; CompareExchange stores the new object only if the field is still
				// null, so when two threads race, both return the object that won.
				if (_syncObject == null)
				{
					object o = new object();

					Interlocked.CompareExchange(ref _syncObject, o, null);
				}

				return _syncObject;
			}
		}

		public EntityFormView()
		{
			// FormView keeps these key values across postbacks so that update and delete
			// operations can pass them back.
			DataKeyNames = new string[] { "EntityKey", "RowVersion" };
		}

		[Browsable(true)]
		[DefaultValue(true)]
		public bool RemoveEmptyValues
		{
			get
			{
				var value = ViewState["RemoveEmptyValues"];

				if (value == null)
				{
					return true;
				}

				return (bool)value;
			}
			set
			{
				ViewState["RemoveEmptyValues"] = value;
			}
		}

		[DefaultValue(false)]
		[Browsable(true)]
		public bool AutoBind
		{
			get
			{
				var value = ViewState["AutoBind"];

				if (value == null)
				{
					return false;
				}

				return (bool)value;
			}
			set
			{
				ViewState["AutoBind"] = value;
			}
		}

		[DefaultValue(true)]
		[Browsable(true)]
		public bool BindOnInsert
		{
			get
			{
				var value = ViewState["BindOnInsert"];

				if (value == null)
				{
					return true;
				}

				return (bool)value;
			}
			set
			{
				ViewState["BindOnInsert"] = value;
			}
		}

		[Browsable(true)]
		[DefaultValue(false)]
		public bool AutoChangeMode
		{
			get
			{
				var value = ViewState["AutoChangeMode"];

				if (value == null)
				{
					return false;
				}

				return (bool)value;
			}
			set
			{
				ViewState["AutoChangeMode"] = value;
			}
		}

		[DefaultValue("mode")]
		[Browsable(true)]
		public string AutoChangeModeParameter
		{
			get
			{
				var value = ViewState["AutoChangeModeParameter"];

				if (value == null)
				{
					return "mode";
				}

				return (string)value;
			}
			set
			{
				ViewState["AutoChangeModeParameter"] = value;
			}
		}

		[DefaultValue(true)]
		[Browsable(true)]
		public bool RecursiveBind
		{
			get
			{
				var value = ViewState["RecursiveBind"];

				if (value == null)
				{
					return true;
				}

				return (bool)value;
			}
			set
			{
				ViewState["RecursiveBind"] = value;
			}
		}

		[DefaultValue(false)]
		[Browsable(true)]
		public bool BindTables
		{
			get
			{
				var value = ViewState["BindTables"];

				if (value == null)
				{
					return false;
				}

				return (bool)value;
			}
			set
			{
				ViewState["BindTables"] = value;
			}
		}

		[DefaultValue(false)]
		[Browsable(true)]
		public bool BindOnlyNamingContainers
		{
			get
			{
				var value = ViewState["BindOnlyNamingContainers"];

				if (value == null)
				{
					return false;
				}

				return (bool)value;
			}
			set
			{
				ViewState["BindOnlyNamingContainers"] = value;
			}
		}

		private IGalreToEntity _newInstance;

		public override object DataItem
		{
			get
			{
				// In Insert mode with BindOnInsert on, templates bind against a fresh entity
				// instead of the base data item.
				if (BindOnInsert && CurrentMode == FormViewMode.Insert)
				{
					if (_newInstance == null && DataSourceObject != null)
					{
						Type type = EntityDataSource.GetEntityType(DataSourceObject);

						if (type != null)
						{
							// The instance is created once per control and then reused. Activator
							// needs a public parameterless constructor, and the result is null
							// when the created object is not an IGalreToEntity.
							_newInstance = Activator.CreateInstance(type) as IGalreToEntity;
						}
					}

					return _newInstance;
				}

				return base.DataItem;
			}
		}

		public static FormViewMode? ModeFromArg(string eventArgument)
		{
			if (eventArgument == null)
				return null;

			string action = eventArgument;

			// Only the part before the first '$' counts, compared without regard to case. For
			// example, "Update$3" gives Edit, "insert" gives Insert, and anything else, including
			// "", gives ReadOnly; only a null input gives null.
			int separator = eventArgument.IndexOf('$');

			if (separator >= 0)
				action = eventArgument.Substring(0, separator);

			if (String.Compare(action, "Update", StringComparison.OrdinalIgnoreCase) == 0)
				return FormViewMode.Edit;

			if (String.Compare(action, "Insert", StringComparison.OrdinalIgnoreCase) == 0)
				return FormViewMode.Insert;

			return FormViewMode.ReadOnly;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (AutoChangeMode)
			{
				// The mode is read from the request only on a first request; for example,
				// ?mode=update opens the form in Edit. On postbacks the mode comes from
				// RaisePostBackEvent instead.
				if (!Page.IsPostBack && !String.IsNullOrEmpty(AutoChangeModeParameter))
				{
					string mode = Page.Request[AutoChangeModeParameter];

					if (mode != null)
					{
						FormViewMode? value = ModeFromArg(mode);

						if (value != null)
						{
							if (value.Value != CurrentMode)
							{
								ChangeMode(value.Value);
							}
						}
					}
				}
			}
		}

		protected override void RaisePostBackEvent(string eventArgument)
		{
			if (AutoChangeMode)
			{
				FormViewMode? mode = ModeFromArg(eventArgument);

				if (mode != null)
				{
					// The mode is changed before the base handles the same argument.
					if (mode.Value != CurrentMode)
					{
						ChangeMode(mode.Value);
					}
				}
			}

			base.RaisePostBackEvent(eventArgument);
		}

		private bool _bound = false;

		protected override void DataBind(bool raiseOnDataBinding)
		{
			// Any bind marks the control, so Render does not bind it a second time.
			_bound = true;

			base.DataBind(raiseOnDataBinding);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (AutoBind)
			{
				// Binds late only on a first request that has not yet been bound; on postbacks the
				// content is rebuilt from view state.
				if (!_bound && !Page.IsPostBack)
				{
					DataBind();
				}
			}

			base.Render(writer);
		}

		protected override void ExtractRowValues(IOrderedDictionary fieldValues, bool includeKeys)
		{
			// Walks the whole tree from this control into fieldValues using the current flags,
			// then runs the instance-level pass.
			ExtractValuesRecursive(this, fieldValues, BindOnlyNamingContainers, BindTables);
			ExtractValuesRecursive();

			if (RemoveEmptyValues)
			{
				// Keys are gathered first and removed after the loop, because removing entries
				// from the dictionary while enumerating it would invalidate the enumerator.
				var empty = new List<object>();

				foreach (DictionaryEntry de in fieldValues)
				{
					if (de.Value == null || Convert.IsDBNull(de.Value))
					{
						empty.Add(de.Key);
					}
				}

				foreach (object key in empty)
				{
					fieldValues.Remove(key);
				}
			}
		}

		protected virtual void ExtractValuesRecursive()
		{
			// Child controls are ensured first so that template-created controls exist before they
			// are scanned.
			EnsureChildControls();

			// Keys compare without regard to case, so "Name" and "name" share one entry.
			_values = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

			if (RecursiveBind && Controls.Count > 0)
			{
				foreach (Control c in Controls)
				{
					ExtractValuesRecursive(c, _values, BindOnlyNamingContainers, BindTables);
				}
			}

			if (RemoveEmptyValues)
			{
				var toRemove = new List<object>();

				foreach (DictionaryEntry de in _values)
				{
					var key = de.Key;

					if (key == null)
					{
						continue;
					}

					if (RemoveEmptyValues)
					{
						if (de.Value == null || Convert.IsDBNull(de.Value))
						{
							toRemove.Add(key);
						}
					}
				}

				foreach (object key in toRemove)
				{
					_values.Remove(key);
				}
			}
		}

		private OrderedDictionary _values = null;

		public static void ExtractValuesRecursive(Control control, IOrderedDictionary values, bool scanOnlyNamingContainers)
		{
			ExtractValuesRecursive(control, values, scanOnlyNamingContainers, false);
		}

		public static void ExtractValuesRecursive(Control control, IOrderedDictionary values, bool scanOnlyNamingContainers, bool bindTables)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			// A Table and all of its children are skipped unless bindTables is set.
			if (!bindTables && control is Table)
			{
				return;
			}

			var bindable = control as IBindableControl;

			if (bindable != null)
				bindable.ExtractValues(values);

			// With scanOnlyNamingContainers set, template values come only from naming containers,
			// but recursion into the children still happens for every control.
			if (!scanOnlyNamingContainers || control is INamingContainer)
			{
				foreach (var t in GetBindableTemplates(control))
				{
					var v = t.ExtractValues(control);

					// Values are assigned by key, so a later write, such as one from a child
					// control, replaces an earlier one.
					foreach (DictionaryEntry de in v)
						values[de.Key] = de.Value;
				}
			}

			// Recurse over child controls.
			foreach (Control child in control.Controls)
			{
				ExtractValuesRecursive(child, values, scanOnlyNamingContainers, bindTables);
			}
		}

		/// <summary>
		/// Keyed by the control's full type name, and accessed only under SyncObject.
		/// </summary>
		private static Dictionary<string, List<PropertyInfo>> _bindableTemplateProperties = new Dictionary<string, List<PropertyInfo>>();

		private static List<PropertyInfo> GetBindableTemplateProperties(Control control)
		{
			lock (SyncObject)
			{
				List<PropertyInfo> result;

				if (!_bindableTemplateProperties.TryGetValue(control.GetType().FullName, out result))
				{
					result = new List<PropertyInfo>();

					foreach (var pi in control.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
					{
						// Only public instance properties of an ITemplate type that also carry
						// TemplateContainerAttribute are picked.
						if (typeof(ITemplate).IsAssignableFrom(pi.PropertyType))
						{
							if (System.Attribute.IsDefined(pi, typeof(TemplateContainerAttribute)))
							{
								result.Add(pi);
							}
						}
					}
				}

				return result;
			}
		}

		private static IEnumerable<IBindableTemplate> GetBindableTemplates(Control control)
		{
			// The lock is held only while the property list is built, not while the getters run
			// here; the method runs lazily, so nothing happens until the caller iterates.
			foreach (var pi in GetBindableTemplateProperties(control))
			{
				IBindableTemplate template;

				try
				{
					var property = (ITemplate)pi.GetValue(control, null);

					template = property as IBindableTemplate;
				}
				catch
				{
					// A getter that throws is skipped rather than stopping the scan.
					continue;
				}

				// Templates that are null or only plain ITemplate cannot extract values and are
				// skipped.
				if (template == null)
				{
					continue;
				}

				yield return template;
			}
		}
	}
}
