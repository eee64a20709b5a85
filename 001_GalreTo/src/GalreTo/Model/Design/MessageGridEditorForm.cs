/*
 * A grid editor for messages that adds split and join radio buttons and an other-cultures check
 * box to the base form's layout. In split mode, messages that share a grouping key are merged into
 * one DynamicMessage row. In join mode, each message gets its own row, and the check box is
 * enabled only in this mode. Every option change first passes through Confirm, which can apply or
 * discard pending edits, and only then calls OnValueChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model.Common.View;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model.Design
{
	public class MessageGridEditorForm : ModelGridEditorForm
	{
		private System.ComponentModel.IContainer components = null;
		private FlowLayoutPanel m_optionsPanel = new FlowLayoutPanel();
		private RadioButton m_splitRadioButton = new RadioButton();
		private RadioButton m_joinRadioButton = new RadioButton();
		private CheckBox m_otherCulturesCheckBox = new CheckBox();

		public MessageGridEditorForm()
		{
			InitializeComponent();
			Icon = ImageLibrary.CodeFluentIcon;
			m_optionsPanel.Dock = DockStyle.Fill;
			m_optionsPanel.FlowDirection = FlowDirection.LeftToRight;
			LayoutPanel.Controls.Add(m_optionsPanel, 0, 1);

			m_splitRadioButton.AutoSize = true;
			// AutoCheck is off on all three options, so a click changes state only after Confirm
			// agrees; cancelling leaves the selection untouched.
			m_splitRadioButton.AutoCheck = false;
			m_splitRadioButton.Checked = true;
			m_splitRadioButton.Click += m_splitRadioButton_Click;
			m_splitRadioButton.Text = Handler.GetValue<string>(2309, Assembly.GetExecutingAssembly());

			m_joinRadioButton.AutoSize = true;
			m_joinRadioButton.AutoCheck = false;
			m_joinRadioButton.Checked = false;
			// Both radio buttons share one handler, which keeps them as a mutually exclusive pair.
			m_joinRadioButton.Click += m_splitRadioButton_Click;
			m_joinRadioButton.Text = Handler.GetValue<string>(2987, Assembly.GetExecutingAssembly());

			m_otherCulturesCheckBox.AutoSize = true;
			// Starts disabled because split mode is checked at first.
			m_otherCulturesCheckBox.Enabled = !m_splitRadioButton.Checked;
			m_otherCulturesCheckBox.AutoCheck = false;
			m_otherCulturesCheckBox.Checked = false;
			m_otherCulturesCheckBox.Click += m_otherCulturesCheckBox_Click;
			m_otherCulturesCheckBox.Text = Handler.GetValue<string>(906, Assembly.GetExecutingAssembly());

			m_optionsPanel.Controls.Add(m_splitRadioButton);
			m_optionsPanel.Controls.Add(m_joinRadioButton);
			m_optionsPanel.Controls.Add(m_otherCulturesCheckBox);
		}

		/// <summary>
		/// Returns false when pending changes are invalid (after showing a warning) or when the
		/// user cancels. Yes applies the changes, No discards them, and unchanged data passes
		/// straight through.
		/// </summary>
		private bool Confirm()
		{
			if (DataHasChanged)
			{
				if (!DataIsValid)
				{
					MessageBox.Show(this, Handler.GetValue<string>(3438, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()), MessageBoxButtons.OK, (MessageBoxIcon)Handler.GetValue<int>(1924, Assembly.GetExecutingAssembly()));
					return false;
				}
				DialogResult r = MessageBox.Show(this, Handler.GetValue<string>(282, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()), MessageBoxButtons.YesNoCancel, (MessageBoxIcon)Handler.GetValue<int>(1924, Assembly.GetExecutingAssembly()));
				if (r == DialogResult.Cancel)
					return false;
				if (r == DialogResult.Yes)
					ApplyDataChanges();
				else
					ResetDataChanged();
			}
			return true;
		}

		private void m_otherCulturesCheckBox_Click(object sender, EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			if (Confirm())
			{
				checkBox.Checked = !checkBox.Checked;
				OnValueChanged();
			}
		}

		private void m_splitRadioButton_Click(object sender, EventArgs e)
		{
			RadioButton radioButton = (RadioButton)sender;
			if (Confirm())
			{
				// The clicked button becomes checked and the other unchecked; the culture option
				// is usable only in join mode.
				m_splitRadioButton.Checked = (m_splitRadioButton.Equals(radioButton));
				m_joinRadioButton.Checked = !m_splitRadioButton.Checked;
				m_otherCulturesCheckBox.Enabled = m_joinRadioButton.Checked;
				OnValueChanged();
			}
		}

		/// <summary>
		/// Builds the grouping key. It is the class alone, or, when either flag is set, the class
		/// and name joined by a NUL character; for example, class "Order" and name "Total" give
		/// "Order\0Total", so that different names within one class stay apart.
		/// </summary>
		internal static string GetClass(Message message, bool showMethod, bool showProperty)
		{
			if (!showMethod && !showProperty)
				return message.Class;
			else
				return message.Class + '\0' + message.Name;
		}

		internal override ModelPropertyGrid GetGridView(ITypeDescriptorContext context, IList list)
		{
			Node node = TypeNameEditor.GetNode(context);
			Project project = TypeNameEditor.GetProject(context);
			List<CultureInfo> cultures = new List<CultureInfo>();
			cultures.AddRange(project.AllMessages.Cultures);
			bool isSplit = m_splitRadioButton.Checked;
			bool isProject = node is Project;
			bool isRule = node is Rule;
			// When the project defines no message cultures, the project's own culture is used, so
			// the culture list is never empty.
			if (cultures.Count == 0)
				cultures.Add(project.Culture);
			MessageGridView gridView = new MessageGridView(context, cultures, isProject, isRule, isSplit, m_otherCulturesCheckBox.Checked);

			if (isSplit)
			{
				// One DynamicMessage per key collects all messages that share that key. Each row
				// gets the grid's property descriptors, and EndEdit runs on the rows only after
				// every message has been added.
				Dictionary<string, DynamicMessage> compoundMessages = new Dictionary<string, DynamicMessage>();
				foreach (Message i in list)
				{
					string key = GetClass(i, isProject, isRule);
					DynamicMessage m;
					if (!compoundMessages.TryGetValue(key, out m))
					{
						m = new DynamicMessage(project, true, null, isProject, isRule);
						foreach (DynamicObjectProperty p in gridView.Descriptors)
						{
							m.Properties.Add(p);
						}
						_bindingList.Add(m);
						compoundMessages.Add(key, m);
					}
					m.Messages.Add(i);
				}
				foreach (DynamicMessage i in compoundMessages.Values)
				{
					i.EndEdit();
				}
			}
			else
			{
				foreach (Message i in list)
				{
					// Join mode wraps each message in its own row.
					DynamicMessage compoundMessage = new DynamicMessage(project, false, i, isProject, isRule);
					foreach (DynamicObjectProperty p in gridView.Descriptors)
					{
						compoundMessage.Properties.Add(p);
					}
					compoundMessage.EndEdit();
					_bindingList.Add(compoundMessage);
				}
			}
			return gridView;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
