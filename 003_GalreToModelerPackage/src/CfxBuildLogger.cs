/*
 * Forwards MSBuild build events to the Visual Studio General output pane and to tracing, and
 * reports build errors to the project's task list. The constructor finds or creates the General
 * pane and reads the logger verbosity from the IDE's per-user registry settings, so it needs a
 * sited project. Initialize must then be called with the event source to subscribe the handlers;
 * until then nothing is written. Each handler traces the event's details at Verbose level and
 * writes the message through Output. A static helper reads the IDE's on-run setting from the same
 * registry key.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime.Utilities;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IServiceProvider = System.IServiceProvider;

namespace GalreTo.Modeler.Package
{
	// Not exactly as in SDK (IDE bug. see http://social.msdn.microsoft.com/Forums/en-US/vsx/thread/17ef5168-f6d4-441c-a109-c35bd87740cc/)
	internal sealed class CfxBuildLogger : Logger
	{
		#region Fields

		private readonly CfxProjectNode _project;
		private readonly IVsOutputWindow _outputWindow;
		/// <summary>
		/// This stays null when the output window service is missing or the pane could not be found
		/// or created. Output checks it before every write and drops the text when it is null.
		/// </summary>
		private readonly IVsOutputWindowPane _outputWindowPane;

		#endregion

		public CfxBuildLogger(CfxProjectNode project)
		{
			_project = project;
			_outputWindow = (IVsOutputWindow)_project.Site.GetService(typeof(SVsOutputWindow));

			if (_outputWindow != null)
			{
				var guid = VSConstants.GUID_OutWindowGeneralPane;
				// The result code of GetPane is ignored here; a null pane is what triggers the
				// creation attempt below.
				_outputWindow.GetPane(ref guid, out _outputWindowPane);

				if (_outputWindowPane == null)
				{
					// The general pane is not created by default so we create it here.
					int hr = _outputWindow.CreatePane(ref guid, "General", 0/*false*/, 0/*false*/);

					// The pane is fetched and activated only if creation succeeded; otherwise it
					// stays null.
					if (ErrorHandler.Succeeded(hr))
					{
						hr = _outputWindow.GetPane(ref guid, out _outputWindowPane);
						if (ErrorHandler.Succeeded(hr))
						{
							_outputWindowPane.Activate();
						}
					}
				}
			}

			// The registry root comes from the IDE, so the IDE's own General settings key is
			// opened under HKEY_CURRENT_USER.
			var lr = _project.Site.GetService(typeof(SLocalRegistry)) as ILocalRegistry2;
			if (lr != null)
			{
				string root;
				lr.GetLocalRegistryRoot(out root);

				if (!string.IsNullOrEmpty(root))
				{
					root += @"\General";

					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(root))
					{
						if (key != null)
						{
							// Normal is passed as the default to ConvertUtilities.ToEnum. When the
							// key does not exist, Verbosity keeps its base value.
							Verbosity = ConvertUtilities.ToEnum(key.GetValue("MSBuildLoggerVerbosity"), LoggerVerbosity.Normal);
						}
					}
				}
			}

            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Verbosity=" + Verbosity);

			// Only a verbosity other than Normal is announced in the pane, so a Normal build
			// starts without this line.
			if (Verbosity != LoggerVerbosity.Normal)
			{
				Output("Build verbosity has been set to " + Verbosity);
			}
		}

		public static Utilities.VsOnRunAction GetOnRunAction(IServiceProvider provider)
		{
			// Uses the same registry lookup as the constructor, but reads the OnRun value. Every
			// path where the service, the root or the key is missing falls back to SaveAllChanges.
			var lr = provider.GetService(typeof(SLocalRegistry)) as ILocalRegistry2;
			if (lr != null)
			{
				string root;
				lr.GetLocalRegistryRoot(out root);

				if (!string.IsNullOrEmpty(root))
				{
					root += @"\General";

					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(root))
					{
						if (key != null)
						{
							return ConvertUtilities.ToEnum(key.GetValue("OnRun"), Utilities.VsOnRunAction.SaveAllChanges);
						}
					}
				}
			}

			return Utilities.VsOnRunAction.SaveAllChanges; // attempt to perform the same as VS
		}

		public override void Initialize(IEventSource eventSource)
		{
			// A null source is accepted, and the logger then writes nothing for the whole build.
			if (eventSource == null)
				return;

			// Handlers are attached for 14 events. The AnyEventRaised and StatusEventRaised
			// handlers are empty, so only the specific handlers write output.
			eventSource.AnyEventRaised += OnAnyEventRaised;
			eventSource.BuildFinished += OnBuildFinished;
			eventSource.BuildStarted += OnBuildStarted;
			eventSource.CustomEventRaised += OnCustomEventRaised;
			eventSource.ErrorRaised += OnErrorRaised;
			eventSource.MessageRaised += OnMessageRaised;
			eventSource.ProjectFinished += OnProjectFinished;
			eventSource.ProjectStarted += OnProjectStarted;
			eventSource.StatusEventRaised += OnStatusEventRaised;
			eventSource.TargetFinished += OnTargetFinished;
			eventSource.TargetStarted += OnTargetStarted;
			eventSource.TaskFinished += OnTaskFinished;
			eventSource.TaskStarted += OnTaskStarted;
			eventSource.WarningRaised += OnWarningRaised;
		}

		#region Overrides of Logger

		private void Output(string text)
		{
			if (_outputWindowPane == null)
				return;

			_outputWindowPane.OutputString(text + Environment.NewLine);
			// DoEvents processes pending window messages so the pane can repaint as each line is
			// written.
			Application.DoEvents();
		}

		private void OnWarningRaised(object sender, BuildWarningEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " code=" + e.Code + " lin=" + e.LineNumber + " elin=" + e.EndLineNumber + " col=" + e.ColumnNumber + " ecol=" + e.EndColumnNumber + " file=" + e.File + " subcat=" + e.Subcategory);
			// Warnings go only to the pane and the trace; unlike errors, they are not added to the
			// task list.
			Output(e.Message);
		}

		private void OnTaskStarted(object sender, TaskStartedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " taskfile=" + e.TaskFile + " task=" + e.TaskName);
			Output(e.Message);
		}

		private void OnTaskFinished(object sender, TaskFinishedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " success=" + e.Succeeded + " taskfile=" + e.TaskFile + " task=" + e.TaskName);
			Output(e.Message);
		}

		private void OnTargetFinished(object sender, TargetFinishedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " success=" + e.Succeeded + " targetfile=" + e.TargetFile + " target=" + e.TargetName);
			Output(e.Message);
		}

		private void OnStatusEventRaised(object sender, BuildStatusEventArgs e)
		{
		}

		private void OnTargetStarted(object sender, TargetStartedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " targetfile=" + e.TargetFile + " target=" + e.TargetName);
			Output(e.Message);
		}

        private static string GetItems(IEnumerable en)
        {
            // Null input gives null. So does an enumerable with no non-null items, which then
            // shows as an empty value in the trace text.
            if (en == null)
                return null;

            string list = null;

            foreach (object o in en)
            {
                if (list != null)
                    list += ",";

                // Dictionary entries, such as MSBuild properties, are rendered as key=value
                // followed by the value's type name from Tracer.GetTypeName in parentheses. Other
                // items use ToString, and a comma separates each item from the one before it.
                if (o is DictionaryEntry)
                {
                    DictionaryEntry en1 = (DictionaryEntry)o;
                    list += en1.Key + "=" + en1.Value + " (" + Diagnostics.Tracer.GetTypeName(en1.Value) + ")";
                }
                else if (o != null)
                {
                    list += o.ToString();
                }
            }

            return list;
        }

		private void OnProjectStarted(object sender, ProjectStartedEventArgs e)
		{
			// Properties and items are flattened with GetItems for the trace only; the pane
			// receives just the message.
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " properties=" + GetItems(e.Properties) + " targets=" + e.TargetNames + " item=" + GetItems(e.Items));
			Output(e.Message);
		}

		private void OnProjectFinished(object sender, ProjectFinishedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " project=" + e.ProjectFile + " success=" + e.Succeeded);
			Output(e.Message);
		}

        private void OnMessageRaised(object sender, BuildMessageEventArgs e)
		{
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " importance=" + e.Importance);
			Output(e.Message);
		}

		private void OnErrorRaised(object sender, BuildErrorEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " code=" + e.Code + " lin=" + e.LineNumber + " elin=" + e.EndLineNumber + " col=" + e.ColumnNumber + " ecol=" + e.EndColumnNumber + " file=" + e.File + " subcat=" + e.Subcategory);

			Output(e.Message);
			// Errors are also sent to the task list, attributed to the root model part's file at
			// line and column 0 instead of to e.File.
			_project.OutputTask(true, e.Message, _project.Package.RootModelPart.FilePath, 0, 0);
		}

		private void OnCustomEventRaised(object sender, CustomBuildEventArgs e)
		{
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message);
			Output(e.Message);
		}

		private void OnBuildStarted(object sender, BuildStartedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message);
			Output(e.Message);
		}

		private void OnBuildFinished(object sender, BuildFinishedEventArgs e)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Verbose, "sender=" + sender + " message=" + e.Message + " succes=" + e.Succeeded);
			Output(e.Message);
		}

		private void OnAnyEventRaised(object sender, BuildEventArgs e)
		{
		}

        #endregion

    }
}
