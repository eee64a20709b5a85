/*
 * Lets the property grid edit a folder path through a modal ProjectFolderBrowserForm listing
 * solution project folders. On OK it returns the chosen path and, when the edited object resolves
 * to a CodeDomBaseProducer, copies the form's language into that producer. With no provider or
 * editor service, on cancel, or on an exception, it returns the base EditValue result, which
 * leaves the value unchanged.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model.Design;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.Design
{
	public class ProjectFolderBrowserEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _editorService;

		public ProjectFolderBrowserEditor()
		{
			// AllowChangeValue keeps the form's Browse button enabled, and
			// IncludeProjectOutputFolder fills the tree with the solution's projects.
			Options = FolderNameEditorOptions.AllowChangeValue | FolderNameEditorOptions.IncludeProjectOutputFolder;
		}

		protected virtual FolderNameEditorOptions Options
		{
			get;
			private set;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null)
				return base.EditValue(context, provider, value);

			_editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (_editorService == null)
				return base.EditValue(context, provider, value);

			try
			{
				IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
				var form = new ProjectFolderBrowserForm(solution, Options);
				// Formatting with "{0}" turns a null value into an empty string.
				form.SelectedPath = string.Format("{0}", value);
				var result = _editorService.ShowDialog(form);
				if (result == DialogResult.OK)
				{
					var producer = TypeNameEditor.GetObject<CodeDomBaseProducer>(context);

					if (producer != null)
						producer.EditorLanguageCode = form.Language;

					return form.SelectedPath;
				}

				return base.EditValue(context, provider, value);
			}
			catch (Exception ex)
			{
				// Errors are reported rather than thrown, so the grid keeps the old value.
				ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}
	}
}
