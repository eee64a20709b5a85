/*
 * Writes HTML diagnostic reports for exceptions into a timestamped file under a per-user folder,
 * and shows the standard thread exception dialog. The shared instance from Current owns an
 * auto-flushed writer, opened in the constructor, which writes the page head and an outer table.
 * Each Report call appends one row to that table, and Dispose closes the table and the page. The
 * first report on an instance writes a full machine, process and environment snapshot and starts a
 * stopwatch; later reports write only values that change, plus the elapsed time. Each loaded
 * assembly is listed once per instance, because listed assemblies are remembered and skipped
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Security.Principal;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Web;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Drawing;

namespace GalreTo.Runtime.Diagnostics
{
    /// <summary>
    /// Exception handler.
    /// </summary>
    public sealed class ExceptionHandler : IDisposable
    {
        /// <summary>
        /// Cached on the first read of ReportsPath from ReportsSpecialFolder and ReportsPathSuffix;
        /// changing either property after that does not move the folder.
        /// </summary>
        private static string _reportsPath;
        /// <summary>
        /// Auto-flushed, so each write reaches the file at once and a crash keeps what was written;
        /// set to null by Dispose, after which Report cannot write.
        /// </summary>
        private StreamWriter _writer;
        /// <summary>
        /// Created and started by the first Report call only; later calls read its elapsed
        /// milliseconds.
        /// </summary>
        private Stopwatch _watch;
        /// <summary>
        /// Shared instance returned by Current, created on its first access and kept for the life
        /// of the process.
        /// </summary>
        private static ExceptionHandler _current;

        // http://msdn.microsoft.com/en-us/library/system.windows.forms.systeminformation.aspx

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Picks the full context block for the first Report call; it is cleared only at the end of
        /// that block.
        /// </summary>
        private bool _firstReport = true;
        /// <summary>
        /// Assemblies already written to this report, filled as NonReportedAssemblies is
        /// enumerated.
        /// </summary>
        private readonly DistinctDictionary<Assembly> _reported = new DistinctDictionary<Assembly>();

        /// <summary>
        /// Used by Current; a null name gives a file named by the timestamp alone.
        /// </summary>
        private ExceptionHandler()
            : this(null)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionHandler"/> class.
        /// </summary>
        private ExceptionHandler(string name)
        {
            // Files are named name_yyyyMMdd_HHmmss.htm, or yyyyMMdd_HHmmss.htm without a name,
            // from local time to the second. Two handlers created in the same second with the same
            // name therefore get the same path.
            if (name != null)
            {
                ReportPath = Path.Combine(ReportsPath, string.Format("{1}_{0:yyyyMMdd_HHmmss}.htm", DateTime.Now, name));
            }
            else
            {
                ReportPath = Path.Combine(ReportsPath, string.Format("{0:yyyyMMdd_HHmmss}.htm", DateTime.Now));
            }
            // Runs before the writer is created, because opening the file needs its folder to
            // exist.
            IOUtilities.PathCreateDirectory(ReportPath);
            // append is false, so an existing file at this path is replaced rather than extended.
            _writer = new StreamWriter(ReportPath, false);
            _writer.AutoFlush = true;
            // Opens the page and the outer table that every Report row goes into. Only Dispose
            // writes the closing tags, so a file from a handler that is never disposed ends
            // without them.
            _writer.WriteLine("<html><head><style>\r\n" +
                              "body{font-family:verdana;font-size:11px}\r\n" +
                              "td{padding:5px;font-size:11px;border-bottom:1px solid black}\r\n" +
                              "a:link, a:visited, a:active{text-decoration:none;color:black;}\r\n" +
                              "a:hover{text-decoration:underlined;color:black;}\r\n" +
                              "</style></head><body><table cellpadding=0 cellspacing=0>");
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns></returns>
        public static DialogResult HandleException(Exception exception, params KeyValuePair<string, object>[] context)
        {
            // A null owner shows the dialog without an owner window.
            return HandleException(exception, null, context);
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="owner">An <see cref="IWin32Window"/> that will own the modal dialog box.</param>
        /// <returns></returns>
        public static DialogResult HandleException(Exception exception, IWin32Window owner, params KeyValuePair<string, object>[] context)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // The report goes to the shared handler's file, so every exception passed here in the
            // process lands in one report.
            ExceptionHandler handler = Current;
            handler.Report(exception, context);

            // Shown only after the report is written; the modal result is returned to the caller,
            // titled with the product name.
            ThreadExceptionDialog dialog = new ThreadExceptionDialog(exception);
            dialog.Text = Application.ProductName;

            return dialog.ShowDialog(owner);
        }

        /// <summary>
        /// Work run by the instance HandleException overloads; it takes no arguments and returns
        /// nothing.
        /// </summary>
        public delegate void ExceptionHandledCallback();

        /// <summary>
        /// Executes operations and handle any exception.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="reThrow">Rethrow the exception if it's not handled.</param>
        /// <param name="context"></param>
        public bool HandleException(ExceptionHandledCallback callback, bool reThrow, params KeyValuePair<string, object>[] context)
        {
            // The result is true when the callback threw and the exception was reported and not
            // rethrown, false when it finished normally.
            return HandleException(callback, (IWin32Window)null, reThrow, context);
        }

        /// <summary>
        /// Executes operations and handle any exception.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="reThrow">Rethrow the exception if it's not handled.</param>
        /// <param name="owner"></param>
        /// <param name="context"></param>
        public bool HandleException(ExceptionHandledCallback callback, IWin32Window owner, bool reThrow, params KeyValuePair<string, object>[] context)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            try
            {
                // Reaching here means the callback did not throw, so nothing is reported.
                callback();
                return false;
            }
            catch (Exception e)
            {
                // Reports to the shared handler's file, not this instance's, and shows the dialog;
                // the dialog result is discarded.
                HandleException(e, owner, context);

                if (reThrow)
                {
                    // The bare rethrow keeps the original stack trace; the report and the dialog
                    // have already happened by then.
                    throw;
                }

                return true;
            }
        }

        /// <summary>
        /// Builds a separate handler with a file prefixed Manual instead of using Current. The
        /// caller owns it and must dispose it through IDisposable to close the page. With a null
        /// exception, the first Report call writes the full context block and the second writes the
        /// shorter block with elapsed time; neither writes exception details.
        /// </summary>
        public static ExceptionHandler CreateManual()
        {
            ExceptionHandler handler = new ExceptionHandler("Manual");
            handler.Report(null);
            handler.Report(null);
            return handler;
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static ExceptionHandler Current
        {
            get
            {
                // Lazy creation: the file is opened on the first access, not when the class loads.
                if (_current == null)
                {
                    _current = new ExceptionHandler();
                }
                return _current;
            }
        }

        public static string ReportsPathSuffix { get; set; }

        public static Environment.SpecialFolder ReportsSpecialFolder { get;set; }

        /// <summary>
        /// Defaults set before any member runs. They must be changed before ReportsPath is first
        /// read to have any effect.
        /// </summary>
        static ExceptionHandler()
        {
            ReportsPathSuffix = @"SytaRa\CodeFluent\ErrorReports\Model";
            ReportsSpecialFolder = Environment.SpecialFolder.LocalApplicationData;
        }

        /// <summary>
        /// The path to the generated report.
        /// </summary>
        public string ReportPath { get; private set; }

        /// <summary>
        /// Gets where the reports are generated.
        /// </summary>
        public static string ReportsPath
        {
            get
            {
                if (_reportsPath == null)
                {
                    // Joins the resolved special folder with the suffix, so the default is a
                    // folder under the user's local application data.
                    _reportsPath = Path.Combine(Environment.GetFolderPath(ReportsSpecialFolder), ReportsPathSuffix);
                }
                return _reportsPath;
            }
        }

        /// <summary>
        /// Creates a <see cref="ThreadExceptionDialog"/> with a supplied message.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message. Can be <c>null</c>.</param>
        /// <returns></returns>
        public static ThreadExceptionDialog CreateThreadExceptionDialog(Exception exception, string message)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            ThreadExceptionDialog dialog = new ThreadExceptionDialog(exception);

            // With no message the dialog keeps its own default text, and no reflection is
            // attempted.
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    // Reaches the dialog's private label field by reflection. If the field is
                    // missing, of another type or unreadable, the exception is swallowed and the
                    // dialog keeps its default text.
                    FieldInfo f = dialog.GetType().GetField("message", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (f != null)
                    {
                        Label l = (Label)f.GetValue(dialog);
                        string exceptionMessages = GalreToRuntimeException.GetAllMessages(exception);
                        if (!string.IsNullOrEmpty(exceptionMessages))
                        {
                            // Shows the caller's message, a blank line, then all exception
                            // messages; with no exception messages only the caller's text is
                            // shown.
                            l.Text = message + Environment.NewLine + Environment.NewLine + exceptionMessages;
                        }
                        else
                        {
                            l.Text = message;
                        }
                    }
                }
                catch
                {
                    // NOP
                }
            }

            return dialog;
        }

        /// <summary>
        /// Snapshot of one assembly's name, location and version strings taken for the report. It
        /// is sortable, so rows come out grouped by file location and then by name.
        /// </summary>
        private class Asm : IComparable, IComparable<Asm>
        {
            public readonly string Name;
            public readonly string Location;
            public readonly string Version;
            public readonly string InformationalVersion;

            public Asm(Assembly asm)
            {
                // could break using the Location property
                Name = asm.FullName;

                // Dynamic assemblies have no file, so their location is never read; errors while
                // reading it are ignored as well.
                if (!asm.IsDynamic)
                {
                    try
                    {
                        Location = asm.Location;
                    }
                    catch
                    {
                        // NOP
                    }
                }

                if (string.IsNullOrEmpty(Location))
                {
                    // A non-breaking space keeps the table cell from collapsing. It also makes
                    // every assembly without a location share one sort key, so they group
                    // together.
                    Location = "&nbsp;";
                }

                // Version fallback order: file version attribute, then assembly version attribute,
                // then the informational version when both are absent or empty.
                AssemblyFileVersionAttribute fv = asm.GetAttribute<AssemblyFileVersionAttribute>();
                if (fv != null)
                {
                    Version = fv.Version;
                }
                else
                {
                    AssemblyVersionAttribute av = asm.GetAttribute<AssemblyVersionAttribute>();
                    if (av != null)
                    {
                        Version = av.Version;
                    }
                }

                InformationalVersion = asm.GetInformationalVersion();
                
                if (string.IsNullOrEmpty(Version))
                {
                    Version = InformationalVersion;
                }
            }

            int IComparable.CompareTo(object obj)
            {
                // Objects that are not Asm become null here and so reach the ArgumentNullException
                // below.
                return CompareTo(obj as Asm);
            }

            public int CompareTo(Asm other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException("other");
                }

                // Culture-sensitive string order. For example, two assemblies with the same
                // location (both the non-breaking-space marker) are ordered by full name;
                // otherwise the location path alone decides.
                int d = Location.CompareTo(other.Location);
                if (d != 0)
                {
                    return d;
                }

                return Name.CompareTo(other.Name);
            }
        }

        /// <summary>
        /// Orders environment variable entries by the text of their keys, using culture-sensitive
        /// string comparison.
        /// </summary>
        private class DictionaryEntryComparer : IComparer<DictionaryEntry>
        {
            int IComparer<DictionaryEntry>.Compare(DictionaryEntry x, DictionaryEntry y)
            {
                // assume non null
                return x.Key.ToString().CompareTo(y.Key.ToString());
            }
        }

        /// <summary>
        /// Gets the non reported assemblies.
        /// </summary>
        /// <value>The non reported assemblies.</value>
        private IEnumerable<Assembly> NonReportedAssemblies
        {
            // Lazy iterator: each assembly is marked as reported only when the caller asks for the
            // next item after it. The foreach in Report consumes it fully, so every yielded
            // assembly is marked.
            get
            {
                // Snapshot of the assemblies loaded at this moment; ones loaded later appear in a
                // later report.
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblies)
                {
                    if (_reported.Contains(assembly))
                    {
                        continue;
                    }
                    yield return assembly;
                    _reported.Add(assembly);
                }
            }
        }

        private static SizeF GetDpiSettings()
        {
            try
            {
                // Measures the desktop's DPI through a screen graphics context. A failure returns
                // an empty size, which the report shows as 0 for both axes.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return new SizeF(g.DpiX, g.DpiY);
                }
            }
            catch
            {
                return new SizeF();
            }
        }

        /// <summary>
        /// Tests whether the ASCII text appears anywhere in the bytes, comparing each byte as a
        /// character after lowercasing. For example, bytes "xABcDy" and pattern "abcd": starts 0 to
        /// 2 are tried, and start 1 matches, so the result is true. Null or empty data and patterns
        /// longer than the data give false.
        /// </summary>
        private static bool SearchCaseInsensitive(byte[] bytes, string asciiString)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return false;
            }
            byte[] pattern = Encoding.ASCII.GetBytes(asciiString);
            if (pattern.Length > bytes.Length)
            {
                return false;
            }
            // The bound includes the last start at which the whole pattern still fits: 6 − 4 = 2
            // in the example.
            for (int i = 0; i <= bytes.Length - pattern.Length; i++)
            {
                bool ok = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    char c = (char)bytes[i + j];
                    char d = (char)pattern[j];
                    if (char.ToLowerInvariant(c) != char.ToLowerInvariant(d))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the raw SMBIOS data registry value for a fixed list of vendor markers, in order,
        /// and returns the label of the first match. Empty is returned when the key is missing, no
        /// marker matches or anything throws. The most generic marker is checked last, so the
        /// specific vendors win.
        /// </summary>
        private static string GetGenericVirtualMachineInformation()
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\mssmbios\Data"))
                {
                    if (rk != null)
                    {
                        // A missing value gives null, which the search treats as no match; a value
                        // that is not binary makes the cast throw, and the catch below handles
                        // that.
                        byte[] bytes = (byte[])rk.GetValue("SMBiosData");

                        if (SearchCaseInsensitive(bytes, "Bochs"))
                        {
                            return "Bochs";
                        }
                        if (SearchCaseInsensitive(bytes, "QEMU"))
                        {
                            return "QEMU";
                        }
                        if (SearchCaseInsensitive(bytes, "Plex86"))
                        {
                            return "Plex86";
                        }
                        if (SearchCaseInsensitive(bytes, "VMWare"))
                        {
                            return "VMWare";
                        }
                        if (SearchCaseInsensitive(bytes, "VBox"))
                        {
                            return "Sun VBox";
                        }
                        if (SearchCaseInsensitive(bytes, "Microsoft"))
                        {
                            return "Microsoft VM";
                        }
                        if (SearchCaseInsensitive(bytes, "Virtual"))
                        {
                            return "Generic Virtual Machine";
                        }
                    }
                }
            }
            catch
            {
                // NOP
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the native metric as decimal text, or "?" if the call throws. What each index
        /// means is given only by the labels that Report writes beside it.
        /// </summary>
        private static string GetSystemParameter(int index)
        {
            string rtn;
            try
            {
                rtn = GetSystemMetrics(index).ToString();
            }
            catch
            {
                rtn = "?";
            }
            return rtn;
        }

        /// <summary>
        /// Reports the exception in a html page.
        /// </summary>
        /// <param name="exception"></param>
        public void Report(Exception exception)
        {
            // Passes a null context array, which Report accepts because it checks for null before
            // listing the context.
            Report(exception, null);
        }

        /// <summary>
        /// Reports the exception in a html page.
        /// </summary>
        /// <param name="exception"></param>
        public void Report(Exception exception, params KeyValuePair<string, object>[] context)
        {
            // Traced before any HTML is written; a null exception gives just the "Exception:"
            // prefix.
            TraceRangeCollection.Current.Trace(TraceLevel.UnhandledException, "Exception:" + exception);

            // Each report is one outer row that holds a nested table; both are closed at the end
            // of this method.
            _writer.Write("<tr>");
            _writer.Write("<td style='border:0px;'><table cellpadding=0 cellspacing=0>");

            if (_firstReport)
            {
                // Started on the first report, so later reports show the time since then.
                _watch = new Stopwatch();
                _watch.Start();

                // Exception Context

                _writer.Write("<tr><td colspan=2><b>Context</b></td></tr>");

                _writer.Write("<tr><td>Timestamp</td><td>");
                _writer.Write(DateTime.Now.ToString("o"));
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>OS Version</td><td>");
                _writer.Write(Environment.OSVersion);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>CodeFluent Version</td><td>");
                _writer.Write(GalreToContext.GalreToVersion);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>.NET Framework Current Version</td><td>");
                _writer.Write(Environment.Version);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>.NET Framework Versions</td><td>");
                _writer.Write(ConvertUtilities.Concatenate(ConvertUtilities.FrameworkVersions, ", "));
                _writer.Write("</td></tr>");


                _writer.Write("<tr><td>Command Line</td><td>");
                _writer.Write(Environment.CommandLine);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>Current Directory</td><td>");
                _writer.Write(Environment.CurrentDirectory);
                _writer.Write("</td></tr>");

                if (Environment.HasShutdownStarted)
                {
                    _writer.Write("<tr><td>Has Shutdown Started</td><td>");
                    _writer.Write(Environment.HasShutdownStarted);
                    _writer.Write("</td></tr>");
                }

                _writer.Write("<tr><td>Current Culture / UI Culture / Installed Culture / Location</td><td>");
                _writer.Write(CultureInfo.CurrentCulture.Name + " / " + CultureInfo.CurrentUICulture.Name + " / " + CultureInfo.InstalledUICulture.Name + " / " + Country.Location.EnglishName);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>Processor</td><td>");
                _writer.Write(SystemUtilities.ProcessorArchitecture + " * " + Environment.ProcessorCount);
                _writer.Write("</td></tr>");

                string vmInformation = GetGenericVirtualMachineInformation();
                if (!string.IsNullOrEmpty(vmInformation))
                {
                    _writer.Write("<tr><td>Virtual Machine</td><td>");
                    _writer.Write(vmInformation);
                    _writer.Write("</td></tr>");
                }

                // screens

                StringBuilder screens = new StringBuilder();

                // Each screen becomes a bracketed entry, joined by line breaks in one cell.
                foreach (Screen screen in Screen.AllScreens)
                {
                    if (screens.Length > 0)
                    {
                        screens.Append("<br/>");
                    }

                    screens.Append("[Bounds=" + screen.Bounds + " WorkingArea=" + screen.WorkingArea + " Primary=" + screen.Primary + "]");
                }

                _writer.Write("<tr><td>Screens</td><td>");
                _writer.Write(screens.ToString());
                _writer.Write("</td></tr>");

                // various system settings/parameters...

                SizeF dpi = GetDpiSettings();
                _writer.Write("<tr><td>DPI settings</td><td>");
                _writer.Write("horizontal:" + dpi.Width + ", vertical:" + dpi.Height);
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>Visual Styles</td><td>");
                _writer.Write(
                    "IsSupportedByOS:" + VisualStyleInformation.IsSupportedByOS + // (Windows 98, Windows Me, Windows 2000, or Windows 2000 Server.) 
                    ", IsEnabledByUser:" + VisualStyleInformation.IsEnabledByUser +
                    ", VisualStyleState:" + Application.VisualStyleState +
                    ", RenderWithVisualStyles:" + Application.RenderWithVisualStyles +
                    ", DisplayName:" + VisualStyleInformation.DisplayName +
                    ", MinimumColorDepth:" + VisualStyleInformation.MinimumColorDepth +
                    ", Version:" + VisualStyleInformation.Version +
                    ", ColorScheme:" + VisualStyleInformation.ColorScheme);
                _writer.Write("</td></tr>");


                _writer.Write("<tr><td>System Parameters</td><td>");
                // Each label is paired with one metric index; any failing call shows "?" in place
                // of its number.
                _writer.Write("Slow Machine:" + GetSystemParameter(73) +
                    ", Boot:" + GetSystemParameter(67) +
                    ", IME/ME:" + GetSystemParameter(82) + "/" + GetSystemParameter(74) +
                    ", Mouse Wheel:" + GetSystemParameter(75) +
                    ", Network:" + GetSystemParameter(63) +
                    ", Remote Session:" + GetSystemParameter(0x1000) +
                    ", Remote Control:" + GetSystemParameter(0x2001));
                _writer.Write("</td></tr>");

                // If the current process cannot be read, every process row is skipped.
                Process process = null;
                try
                {
                    process = Process.GetCurrentProcess();
                }
                catch
                {
                    /*NOP*/
                }

                if (process != null)
                {
                    _writer.Write("<tr><td>Process Id</td><td>");
                    _writer.Write(process.Id);
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process Bitness</td><td>");
                    _writer.Write(SystemUtilities.BitnessDescription);
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process File</td><td>");
                    _writer.Write(process.MainModule.FileName);
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process File Version</td><td>");
                    _writer.Write(process.MainModule.FileVersionInfo.FileVersion);
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process Product Version</td><td>");
                    _writer.Write(process.MainModule.FileVersionInfo.ProductVersion);
                    _writer.Write("</td></tr>");

                    if (!string.IsNullOrEmpty(process.MainModule.FileVersionInfo.SpecialBuild))
                    {
                        _writer.Write("<tr><td>Process Special Build</td><td>");
                        _writer.Write(process.MainModule.FileVersionInfo.SpecialBuild);
                        _writer.Write("</td></tr>");
                    }

                    if (!string.IsNullOrEmpty(process.MainModule.FileVersionInfo.PrivateBuild))
                    {
                        _writer.Write("<tr><td>Process Private Build</td><td>");
                        _writer.Write(process.MainModule.FileVersionInfo.PrivateBuild);
                        _writer.Write("</td></tr>");
                    }

                    _writer.Write("<tr><td>Process Working Set / Peak</td><td>");
                    _writer.Write(process.WorkingSet64 + " / " + process.PeakWorkingSet64 + " bytes");
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process VM Size / Peak</td><td>");
                    _writer.Write(process.VirtualMemorySize64 + " / " + process.PeakVirtualMemorySize64 + " bytes");
                    _writer.Write("</td></tr>");

                    // Written only when the elevation type differs from Default.
                    var elevationType = SystemUtilities.GetTokenElevationType();
                    if (elevationType != TokenElevationType.Default)
                    {
                        _writer.Write("<tr><td>Process Token Elevation Type (UAC)</td><td>");
                        _writer.Write(elevationType);
                        _writer.Write("</td></tr>");
                    }
                }

                // Environment variables

                List<DictionaryEntry> list = new List<DictionaryEntry>();
                foreach (DictionaryEntry de in Environment.GetEnvironmentVariables())
                {
                    // Lists only variables whose key starts with CF_ or equals one of three fixed
                    // names; the section is omitted when none match.
                    if (de.Key.ToString().StartsWith("CF_") ||
                        de.Key.ToString() == "SFSRC" ||
                        de.Key.ToString() == "CFSRC" ||
                        de.Key.ToString() == "DXROOT")
                    {
                        list.Add(de);
                    }
                }

                if (list.Count > 0)
                {
                    // Sorted by key, so the listing has the same order from one run to the next.
                    list.Sort(new DictionaryEntryComparer());

                    StringBuilder variables = new StringBuilder();

                    foreach (DictionaryEntry de in list)
                    {
                        if (variables.Length > 0)
                        {
                            variables.Append("<br/>");
                        }

                        variables.Append("[" + de.Key + "=" + de.Value + "]");
                    }

                    _writer.Write("<tr><td>Variables</td><td>");
                    _writer.Write(variables.ToString());
                    _writer.Write("</td></tr>");
                }

                // Cleared only after the whole block is written. If anything above throws, the
                // next report writes the full block again and replaces the stopwatch.
                _firstReport = false;
            }
            else
            {
                _writer.Write("<tr><td>Timestamp</td><td>");
                // Elapsed time is measured from the first report on this instance.
                _writer.Write(DateTime.Now.ToString("o") + ", elapsed:" + _watch.ElapsedMilliseconds + " ms");
                _writer.Write("</td></tr>");

                if (Environment.HasShutdownStarted)
                {
                    _writer.Write("<tr><td>Has Shutdown Started</td><td>");
                    _writer.Write(Environment.HasShutdownStarted);
                    _writer.Write("</td></tr>");
                }

                _writer.Write("<tr><td>Network Available</td><td>");
                _writer.Write(NetworkInterface.GetIsNetworkAvailable());
                _writer.Write("</td></tr>");

                _writer.Write("<tr><td>Current Culture / UI Culture / Installed Culture / Location</td><td>");
                _writer.Write(CultureInfo.CurrentCulture.Name + " / " + CultureInfo.CurrentUICulture.Name + " / " + CultureInfo.InstalledUICulture.Name + " / " + Country.Location.EnglishName);
                _writer.Write("</td></tr>");

                Process process = null;
                try
                {
                    process = Process.GetCurrentProcess();
                }
                catch
                {
                    /*NOP*/
                }

                if (process != null)
                {
                    _writer.Write("<tr><td>Process Working Set / Peak</td><td>");
                    _writer.Write(process.WorkingSet64 + " / " + process.PeakWorkingSet64 + " bytes");
                    _writer.Write("</td></tr>");

                    _writer.Write("<tr><td>Process VM Size / Peak</td><td>");
                    _writer.Write(process.VirtualMemorySize64 + " / " + process.PeakVirtualMemorySize64 + " bytes");
                    _writer.Write("</td></tr>");

                    var elevationType = SystemUtilities.GetTokenElevationType();
                    if (elevationType != TokenElevationType.Default)
                    {
                        _writer.Write("<tr><td>Process Token Elevation Type (UAC)</td><td>");
                        _writer.Write(elevationType);
                        _writer.Write("</td></tr>");
                    }
                }
            }

            // Assemblies

            List<Asm> assemblies = new List<Asm>();
            // The first report lists every loaded assembly; each later one lists only assemblies
            // loaded since the previous report.
            foreach (Assembly asm in NonReportedAssemblies)
            {
                assemblies.Add(new Asm(asm));
            }

            if (assemblies.Count > 0)
            {
                _writer.Write("<tr><td colspan=2><b>Assemblies</b></td></tr>");
                // Uses the IComparable implementation of Asm: location first, then full name.
                assemblies.Sort();
                {
                    foreach (Asm asm in assemblies)
                    {
                        _writer.Write("<tr><td>");
                        _writer.Write(asm.Name);
                        _writer.Write("</td><td>");

                        if (!string.IsNullOrEmpty(asm.Version))
                        {
                            string version = asm.Version;
                            // The informational version is appended only when it is present and
                            // differs, giving "[A / B] - " before the location.
                            if (!string.IsNullOrEmpty(asm.InformationalVersion) && asm.InformationalVersion != asm.Version)
                            {
                                version = version + " / " + asm.InformationalVersion;
                            }
                            _writer.Write("[" + version + "] - ");
                        }

                        try
                        {
                            _writer.Write(asm.Location);
                        }
                        catch
                        {
                            // NOP
                        }

                        _writer.Write("</td></tr>");
                    }
                }
                _writer.Write("</tr>");
            }

            // Spacer row between the assemblies and the exception context.
            _writer.Write("<tr><td colspan=10>&nbsp;</td></tr>");

            // Exception Context

            if (context != null && context.Length > 0)
            {
                _writer.Write("<tr><td colspan=2><b>Exception Context</b></td></tr>");

                foreach (KeyValuePair<string, object> v in context)
                {
                    _writer.Write("<tr><td>");
                    // Keys and values from the context are HTML-encoded, unlike the system text
                    // above.
                    _writer.Write(HttpUtility.HtmlEncode(v.Key));
                    _writer.Write("</td><td>");

                    // Each value is rendered through the trace formatter and then HTML-encoded. A
                    // value that is not a string gets its type's full name appended, for example
                    // an integer gets "(System.Int32)" after its text.
                    string vs = HttpUtility.HtmlEncode(TraceRangeCollection.Trace(v.Value));
                    if (v.Value != null && v.Value.GetType() != typeof(string))
                    {
                        vs += " (" + v.Value.GetType().FullName + ")";
                    }

                    // An empty result becomes a non-breaking space, so the cell keeps its border.
                    if (string.IsNullOrEmpty(vs))
                    {
                        vs = "&nbsp;";
                    }

                    _writer.Write(vs);
                    _writer.Write("</td></tr>");
                }
            }
            
            // Exception Details

            if (exception != null)
            {
                // Skipped for a null exception, as in the manual reports, which then hold only
                // context and assemblies.
                _writer.Write("<tr><td colspan=2><b>Exception Details</b></td></tr>");
                _writer.Write("<tr><td colspan=2><pre>");
                // Exception text is HTML-encoded inside pre, so markup characters in messages are
                // shown as text.
                _writer.Write(HttpUtility.HtmlEncode(exception.ToString()));
                _writer.Write("</pre></td></tr>");
            }

            _writer.Write("</table></td>");
            _writer.Write("</tr>");
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // Writes the closing tags and releases the file. Any error is ignored, and the writer
            // is set to null in every case, so a second Dispose does nothing.
            if (_writer != null)
            {
                try
                {
                    _writer.WriteLine("</table></body></html>");
                    _writer.Flush();
                    _writer.Dispose();
                }
                catch { }
                finally
                {
                    _writer = null;
                }
            }
        }

        #endregion
    }
}
