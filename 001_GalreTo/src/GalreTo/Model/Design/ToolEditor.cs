using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;
using System.Windows.Forms;
using GalreTo.Runtime.Diagnostics;
using Microsoft.Win32;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents an abstract tool editor.
    /// </summary>
    public abstract class ToolEditor : UITypeEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolEditor"/> class.
        /// </summary>
        protected ToolEditor()
        {
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"/> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"/> value that indicates the style of editor used by <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"/>. If the <see cref="T:System.Drawing.Design.UITypeEditor"/> does not support this method, then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle(System.ComponentModel.ITypeDescriptorContext)"/> will return <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"/>.
        /// </returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // the tool in a modal editor.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Lanches an application.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <returns><c>true</c> if the application was found; otherwise <c>false</c>.</returns>
        public static bool LanchApplication(string name)
        {
            // The application's own registration under Applications\<name> is tried first, then
            // <name> as a class or extension key.
            string app = GetApplicationPath(name);
            if (app == null)
            {
                app = GetShellOpenCommand(name);
                if (app == null)
                {
                    return false;
                }
            }
            // The resolved command is launched only if it names an existing file, so an
            // unresolvable or relative command returns false instead of starting a process.
            if (!IOUtilities.FileExists(app))
            {
                return false;
            }
            // Only the executable is started; arguments and placeholders from the registered
            // command line were stripped earlier.
            ProcessStartInfo pi = new ProcessStartInfo(app);
            Process.Start(pi);

            return true;
        }

        /// <summary>
        /// Extracts the executable from a command line. For "\"C:\\P Q\\a.exe\" \"%1\"" it gives
        /// C:\P Q\a.exe; for "a.exe %1" it gives a.exe. An unmatched opening quote returns the rest
        /// after it.
        /// </summary>
        private static string ConvertCommandLineFileNameToFileName(string commandLine)
        {
            commandLine = ConvertUtilities.Nullify(commandLine, true);
            if (String.IsNullOrEmpty(commandLine))
            {
                return null;
            }
            if (commandLine[0] == '"')
            {
                int pos = commandLine.IndexOf('"', 1);
                if (pos < 0)
                {
                    return commandLine.Substring(1);
                }
                return commandLine.Substring(1, pos - 1);
            }
            // The search starts at index 1; index 0 is non-blank because the line was trimmed.
            int spacePos = commandLine.IndexOf(' ', 1);
            if (spacePos < 0)
            {
                return commandLine;
            }
            return commandLine.Substring(0, spacePos);
        }

        /// <summary>
        /// Gets the application shell command.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <returns>The application shell command if found or <c>null</c>.</returns>
        public static string GetShellOpenCommand(string name)
        {
            try
            {
                // Reads the default value of HKCR\<name>\shell\open\command.
                using (RegistryKey shellKey = Registry.ClassesRoot.OpenSubKey(name + @"\shell\open\command"))
                {
                    if (shellKey == null)
                    {
                        return null;
                    }
                    object value = shellKey.GetValue(null);
                    shellKey.Close();
                    return value != null ? ConvertCommandLineFileNameToFileName(value.ToString()) : null;
                }
            }
            catch (Exception exception)
            {
                // Registry errors are reported and treated as not found, so callers only see null.
                ExceptionHandler.Current.Report(exception);
                return null;
            }
        }

        /// <summary>
        /// Gets the application path.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <returns>The application path if found or <c>null</c>.</returns>
        public static string GetApplicationPath(string name)
        {
            return GetShellOpenCommand("Applications\\" + name);
        }
    }
}
