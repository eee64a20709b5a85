/*
 * Remembers window placement for each pair of form type and caller key, and writes every change
 * back through SerializeToConfiguration. SaveForm copies a form's bounds and window state into a
 * matching or new FormSetting. LoadForm applies the stored values to a form before it is shown.
 * ResetForm and ResetForms drop entries. All of these share the one list that Current loads.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using GalreTo.Runtime.Utilities;
using Type = System.Type;
using SytaRa.License;

namespace GalreTo.Model.Design
{
	public class LayoutOptions : Serializable<LayoutOptions>
	{
		private static LayoutOptions _current;

		public LayoutOptions()
		{
		}

		public static LayoutOptions Current
		{
			get
			{
				// Loaded from configuration on first access and cached in the static field after
				// that.
				if (_current == null)
					_current = DeserializeFromConfiguration();
				return _current;
			}
		}

		private List<FormSetting> _forms = new List<FormSetting>();

		/// <summary>
		/// Returns a copy, so editing the array doesn't change the stored settings; assigning null
		/// gives an empty list.
		/// </summary>
		public FormSetting[] Forms
		{
			get { return _forms.ToArray(); }
			set
			{
				if (value != null)
					_forms = new List<FormSetting>(value);
				else
					_forms = new List<FormSetting>();
			}
		}

		public void ResetForms()
		{
			_forms = new List<FormSetting>();
			SerializeToConfiguration();
		}

		/// <summary>
		/// Appends a blank setting when none matches; SaveForm then fills in its type name and key
		/// before saving.
		/// </summary>
		public FormSetting GetSetting(Form form, string key)
		{
			FormSetting formSetting = GetFormSetting(form, key);
			if (formSetting == null)
			{
				formSetting = new FormSetting();
				_forms.Add(formSetting);
			}
			return formSetting;
		}

		private FormSetting GetFormSetting(Form form, string key)
		{
			// An entry matches when both the form's runtime type full name and the key are equal,
			// so a null key matches only entries saved with a null key.
			return _forms.Find(
				delegate(FormSetting formSetting) { return (formSetting.FormTypeName == form.GetType().FullName) && (formSetting.Key == key); });
		}

		public void LoadForm(Form form, string key)
		{
			if (form == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3176, Assembly.GetExecutingAssembly()));

			FormSetting formSetting = GetFormSetting(form, key);
			if (formSetting != null)
			{
				// When the held modifier keys include every bit of the mask from Handler.GetValue,
				// the stored layout is deleted instead of applied, and the form keeps its own
				// placement.
				if (((int)Control.ModifierKeys & Handler.GetValue<int>(142, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(142, Assembly.GetExecutingAssembly()))
				{
					_forms.Remove(formSetting);
					SerializeToConfiguration();
				}
				else
				{
					// Without Manual, Windows Forms would not honour the Left and Top values
					// assigned below.
					form.StartPosition = FormStartPosition.Manual;
					// A minimized state is never restored, so the form is not opened minimized.
					if (formSetting.WindowState != FormWindowState.Minimized)
						form.WindowState = formSetting.WindowState;
					form.Width = formSetting.Width;
					form.Height = formSetting.Height;
					form.Left = formSetting.Left;
					form.Top = formSetting.Top;
				}
			}
		}

		public void ResetForm(Form form, string key)
		{
			if (form == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3176, Assembly.GetExecutingAssembly()));

			FormSetting formSetting = GetFormSetting(form, key);
			if (formSetting != null)
			{
				_forms.Remove(formSetting);
				SerializeToConfiguration();
			}
		}

		public void SaveForm(Form form, string key)
		{
			if (form == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3176, Assembly.GetExecutingAssembly()));
			// Minimized windows are skipped, so the last placement saved while not minimized is
			// kept.
			if (form.WindowState == FormWindowState.Minimized)
				return;

			FormSetting formSetting = GetSetting(form, key);
			formSetting.FormTypeName = form.GetType().FullName;
			formSetting.WindowState = form.WindowState;
			formSetting.Key = key;
			formSetting.Left = form.Left;
			formSetting.Top = form.Top;
			formSetting.Width = form.Width;
			formSetting.Height = form.Height;
			SerializeToConfiguration();
		}
	}
}
