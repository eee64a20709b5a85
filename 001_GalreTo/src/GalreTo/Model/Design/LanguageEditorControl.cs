/*
 * Hosts a text editor that fills the whole control. It prefers a syntax-aware auto-completion
 * editor for the given language, and falls back to a plain multiline TextBox when that editor
 * can't be built because of a licensing failure or a missing file. Whichever editor is chosen, its
 * text and its TextChanged events are exposed as this control's own, so callers never need to know
 * which editor is in use.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using System.IO;

namespace GalreTo.Model.Design
{
	public class LanguageEditorControl : Control
	{
		private readonly TextBox _textBox;
		private readonly LanguageAutoCompletionEditor _activeEditor;
		private readonly Control _editor;

		private IContainer _components;

		private SyntaxLanguage _language;

		public LanguageEditorControl(bool enableActiPro, SyntaxLanguage language)
		{
			InitializeComponent();
			// Keeps the host out of the tab order, so tabbing lands on the inner editor rather
			// than on this container.
			TabStop = false;
			Language = language;
			// Either catch clears the flag, so the block below builds the TextBox instead; _editor
			// is therefore assigned on every path before it is docked and wired.
			if (enableActiPro)
			{
				try
				{
					_activeEditor = new LanguageAutoCompletionEditor(language);
					_editor = _activeEditor;
				}
				catch (LicenseException)
				{
					enableActiPro = false;
				}
				catch (FileNotFoundException)
				{
					enableActiPro = false;
				}
			}
			if (!enableActiPro)
			{
				_textBox = new TextBox();
				_textBox.Multiline = true;
				_editor = _textBox;
			}

			_editor.Dock = DockStyle.Fill;
			_editor.TextChanged += EditorTextChanged;
			Controls.Add(_editor);
		}

		public SyntaxLanguage Language
		{
			get { return _language; }
			private set { _language = value; }
		}

		private void EditorTextChanged(object sender, EventArgs e)
		{
			OnTextChanged(e);
		}

		public override string Text
		{
			get { return _editor.Text; }
			set { _editor.Text = value; }
		}

		public bool IsActiProInstalled
		{
			// True only when the auto-completion editor was built, and false after the TextBox
			// fallback.
			get { return _activeEditor != null; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_components != null)
				{
					_components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			_components = new Container();
		}

		#endregion
	}
}
