/*
 * Gives the modeler a panel of maintenance actions: writing the model XML schema into the Visual
 * Studio schema directory, browsing or creating error reports, opening or deleting the template
 * cache folder, resetting saved form layouts, opening an explorer dialog, and showing a
 * diagnostics property grid. Each button's Click handler is wired in InitializeComponent and does
 * its work at once, reporting results through message boxes. Across clicks, the handlers change
 * only the Browse Files button's Enabled flag, which follows whether the reports folder exists.
 * The diagnostics grid binds to the nested Diags class, whose get-only properties read the
 * process, environment, display and culture each time the grid asks. The nested Asm class turns
 * each loaded assembly into a sortable record for that list.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Design;
using GalreTo.Model.Design;
using System.Xml;
using System.Xml.Schema;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Common;
using GalreTo.Model;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime;
using System.Reflection;
using System.Collections.Generic;
using GalreTo.Runtime.Web;
using GalreTo.Modeler.Utilities;
using System.Drawing;




using System.Windows.Forms.VisualStyles;
using GalreTo.Model.Common.Design;
using System.Globalization;
using System.ComponentModel;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Every path it acts on is read from static members at click time, not cached in fields. So a
    /// change to ExceptionHandler.ReportsPath, Template.TempDirectoryPath or Project settings takes
    /// effect without recreating the control.
    /// </summary>
    public class ToolsControl : UserControl
    {
        private IContainer components;
        private Button buttonInstallSchema;
        private Label label1;
        private Label label2;
        private Button buttonErrors;
        private Button buttonDiags;
        private Label label3;
        private Button buttonCreateReport;
        private Button buttonOpenTemplateCache;
        private Label label4;
        private Button buttonClearTemplateCache;
        private Button buttonOpenDbExplorer;
        private Label label5;
        private Button buttonResetForms;
        private Label label6;

        public ToolsControl()
        {
            this.InitializeComponent();

            // Browse Files starts disabled when the reports folder does not exist yet;
            // buttonCreateReport_Click evaluates this again after writing a report.
            this.buttonErrors.Enabled = Directory.Exists(ExceptionHandler.ReportsPath);
        }

        private void buttonInstallSchema_Click(object sender, EventArgs e)
        {
            try
            {
                // A null result means no schema directory was found; the handler returns before
                // creating any file.
                string schemaPath = XmlUtilities.GetVs2008SchemasDirectory();

                if (schemaPath == null)
                {
                    VsUtilities.ShowErrorMessageBox(this.Site, "Error", "Visual Studio schema directory was not found.");
                    return;
                }

                // The file name is fixed, so every run targets the same file in that directory and
                // replaces the previous copy.
                schemaPath = Path.Combine(schemaPath, "CodeFluent.xsd");

                XmlSchema schema = Project.GetSchema();
                // Constructing XmlTextWriter from a path creates or truncates the file; the using
                // block closes it before the success message, so the file is complete when it is
                // reported.
                using (XmlTextWriter writer = new XmlTextWriter(schemaPath, Encoding.Default))
                {
                    schema.Write(writer);
                }

                VsUtilities.ShowInfoMessageBox(this.Site, "CodeFluent Schema Extraction", "CodeFluent.xsd was successfully extracted to '" + schemaPath + "'");
            }
            catch (Exception ex)
            {
                // Failures from GetSchema, from opening the file (for example, no write access to
                // the directory) or from writing all land here, and only the exception's Message
                // is shown.
                VsUtilities.ShowErrorMessageBox(this.Site, "Error", "An error has occured trying to extract schema: " + ex.Message);
            }
        }

        private void buttonErrors_Click(object sender, EventArgs e)
        {
            // Checked again at click time because the folder may have been removed after the
            // button was enabled; if it is missing, the click does nothing.
            if (Directory.Exists(ExceptionHandler.ReportsPath))
            {
                WindowsUtilities.OpenExplorer(ExceptionHandler.ReportsPath);
            }
        }

        private void buttonDiags_Click(object sender, EventArgs e)
        {
            // A new Diags is built on every click, so each dialog shows values read while it is
            // open rather than values from an earlier run.
            Diags d = new Diags();

            AdvancedPropertyGridEditorForm form = new AdvancedPropertyGridEditorForm(d);
            // The toolbar and help pane are hidden; because every Diags property is get-only, the
            // grid shows them read-only.
            form.Grid.ToolbarVisible = false;
            form.Grid.HelpVisible = false;

            // OK is hidden and Cancel is relabelled, so the dialog offers a single way out; the
            // ampersand makes Alt+C its keyboard shortcut.
            form.ButtonCancel.Text = "&Close";
            form.ButtonOK.Visible = false;
            form.Text = "Diagnostics";

            form.ShowDialog(this);
        }

        private void buttonCreateReport_Click(object sender, EventArgs e)
        {
            // The message names the folder, and the Enabled flag below is refreshed so Browse
            // Files becomes usable once the folder exists.
            ExceptionHandler.CreateManual();
            MessageBox.Show(this, "Error report was created successfully in '" + ExceptionHandler.ReportsPath + "' folder.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

            this.buttonErrors.Enabled = Directory.Exists(ExceptionHandler.ReportsPath);
        }

        private void buttonOpenTemplateCache_Click(object sender, EventArgs e)
        {
            // A Template instance is created only to read TempDirectoryPath.
            Template t = new Template();

            // When the cache folder is absent, nothing is started; passing a missing path to
            // Process.Start would fail instead.
            if (!Directory.Exists(t.TempDirectoryPath))
            {
                VsUtilities.ShowInfoMessageBox(this.Site, Application.ProductName, "Template cache does not exist yet.");
                return;
            }

            // UseShellExecute set to true hands the folder path to the Windows shell, which opens
            // it in a window instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo(t.TempDirectoryPath) { WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = true });
        }

        private void buttonClearTemplateCache_Click(object sender, EventArgs e)
        {
            Template t = new Template();
            try
            {
                // The existence check picks between the two informational messages; only the
                // delete itself can throw in this branch.
                if (Directory.Exists(t.TempDirectoryPath))
                {
                    // The recursive flag removes every file and subfolder. An in-use file makes it
                    // throw, possibly after some entries are already gone, and the catch below
                    // reports it.
                    Directory.Delete(t.TempDirectoryPath, true);
                    VsUtilities.ShowInfoMessageBox(this.Site, "Template cache was deleted.");
                }
                else
                {
                    VsUtilities.ShowInfoMessageBox(this.Site, "Template cache does not exist yet.");
                }
            }
            catch (Exception ex)
            {
                VsUtilities.ShowErrorMessageBox(this.Site, "An Error ocurred trying to delete template cache", ex.Message);
            }
        }

        private void buttonOpenDbExplorer_Click(object sender, EventArgs e)
        {
            // The explorer dialog is given a null constructor argument and shown modally, owned by
            // this control.
            DbExplorer dbex = new DbExplorer(null);
            dbex.ShowDialog(this);
        }

        private void buttonResetForms_Click(object sender, EventArgs e)
        {
            // LayoutOptions.Current.ResetForms clears the saved layouts; the confirmation is shown
            // unconditionally after it returns.
            LayoutOptions.Current.ResetForms();

            VsUtilities.ShowInfoMessageBox(this.Site, "Saved form layouts have been successfully reset.");
        }

        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose (disposing true), not from
            // a finalizer; base.Dispose always runs afterwards.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Layout is in three bands at y 0–93, 110–149 and 163–202, each label placed 16 pixels
        /// above its buttons. TabIndex follows that reading order, and each Click handler is
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonInstallSchema = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.buttonErrors = new Button();
            this.buttonDiags = new Button();
            this.label3 = new Label();
            this.buttonCreateReport = new Button();
            this.buttonOpenTemplateCache = new Button();
            this.label4 = new Label();
            this.buttonClearTemplateCache = new Button();
            this.buttonOpenDbExplorer = new Button();
            this.label5 = new Label();
            this.buttonResetForms = new Button();
            this.label6 = new Label();
            this.SuspendLayout();
            // 
            // buttonInstallSchema
            // 
            this.buttonInstallSchema.Location = new Point(0, 16);
            this.buttonInstallSchema.Name = "buttonInstallSchema";
            this.buttonInstallSchema.Size = new Size(192, 23);
            this.buttonInstallSchema.TabIndex = 1;
            this.buttonInstallSchema.Text = "Install CodeFluent Schema";
            this.buttonInstallSchema.UseVisualStyleBackColor = true;
            this.buttonInstallSchema.Click += new EventHandler(this.buttonInstallSchema_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(-3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(103, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Xml Autocompletion:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(-3, 54);
            this.label2.Name = "label2";
            this.label2.Size = new Size(72, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Error Reports:";
            // 
            // buttonErrors
            // 
            this.buttonErrors.Location = new Point(0, 70);
            this.buttonErrors.Name = "buttonErrors";
            this.buttonErrors.Size = new Size(85, 23);
            this.buttonErrors.TabIndex = 3;
            this.buttonErrors.Text = "Browse Files";
            this.buttonErrors.UseVisualStyleBackColor = true;
            this.buttonErrors.Click += new EventHandler(this.buttonErrors_Click);
            // 
            // buttonDiags
            // 
            this.buttonDiags.Location = new Point(207, 70);
            this.buttonDiags.Name = "buttonDiags";
            this.buttonDiags.Size = new Size(162, 23);
            this.buttonDiags.TabIndex = 6;
            this.buttonDiags.Text = "Show CodeFluent Diagnostics";
            this.buttonDiags.UseVisualStyleBackColor = true;
            this.buttonDiags.Click += new EventHandler(this.buttonDiags_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(204, 54);
            this.label3.Name = "label3";
            this.label3.Size = new Size(65, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Diagnostics:";
            // 
            // buttonCreateReport
            // 
            this.buttonCreateReport.Location = new Point(91, 70);
            this.buttonCreateReport.Name = "buttonCreateReport";
            this.buttonCreateReport.Size = new Size(101, 23);
            this.buttonCreateReport.TabIndex = 4;
            this.buttonCreateReport.Text = "Create Report File";
            this.buttonCreateReport.UseVisualStyleBackColor = true;
            this.buttonCreateReport.Click += new EventHandler(this.buttonCreateReport_Click);
            // 
            // buttonOpenTemplateCache
            // 
            this.buttonOpenTemplateCache.Location = new Point(0, 126);
            this.buttonOpenTemplateCache.Name = "buttonOpenTemplateCache";
            this.buttonOpenTemplateCache.Size = new Size(85, 23);
            this.buttonOpenTemplateCache.TabIndex = 8;
            this.buttonOpenTemplateCache.Text = "Open";
            this.buttonOpenTemplateCache.UseVisualStyleBackColor = true;
            this.buttonOpenTemplateCache.Click += new EventHandler(this.buttonOpenTemplateCache_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(-3, 110);
            this.label4.Name = "label4";
            this.label4.Size = new Size(88, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Template Cache:";
            // 
            // buttonClearTemplateCache
            // 
            this.buttonClearTemplateCache.Location = new Point(92, 126);
            this.buttonClearTemplateCache.Name = "buttonClearTemplateCache";
            this.buttonClearTemplateCache.Size = new Size(100, 23);
            this.buttonClearTemplateCache.TabIndex = 9;
            this.buttonClearTemplateCache.Text = "Clear";
            this.buttonClearTemplateCache.UseVisualStyleBackColor = true;
            this.buttonClearTemplateCache.Click += new EventHandler(this.buttonClearTemplateCache_Click);
            // 
            // buttonOpenDbExplorer
            // 
            this.buttonOpenDbExplorer.Location = new Point(0, 179);
            this.buttonOpenDbExplorer.Name = "buttonOpenDbExplorer";
            this.buttonOpenDbExplorer.Size = new Size(192, 23);
            this.buttonOpenDbExplorer.TabIndex = 13;
            this.buttonOpenDbExplorer.Text = "Open";
            this.buttonOpenDbExplorer.UseVisualStyleBackColor = true;
            this.buttonOpenDbExplorer.Click += new EventHandler(this.buttonOpenDbExplorer_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(0, 163);
            this.label5.Name = "label5";
            this.label5.Size = new Size(150, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Model and Database Explorer:";
            // 
            // buttonResetForms
            // 
            this.buttonResetForms.Location = new Point(207, 126);
            this.buttonResetForms.Name = "buttonResetForms";
            this.buttonResetForms.Size = new Size(162, 23);
            this.buttonResetForms.TabIndex = 11;
            this.buttonResetForms.Text = "Reset Forms Layout";
            this.buttonResetForms.UseVisualStyleBackColor = true;
            this.buttonResetForms.Click += new EventHandler(this.buttonResetForms_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(204, 110);
            this.label6.Name = "label6";
            this.label6.Size = new Size(83, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Modeler Layout:";
            // 
            // ToolsControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonResetForms);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.buttonOpenDbExplorer);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonClearTemplateCache);
            this.Controls.Add(this.buttonOpenTemplateCache);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonCreateReport);
            this.Controls.Add(this.buttonDiags);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonErrors);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonInstallSchema);
            this.Name = "ToolsControl";
            this.Size = new Size(560, 302);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Diags

        /// <summary>
        /// Property bag for the diagnostics grid. The Category attribute groups entries under
        /// Installation, Licensing, Process, Display, Regional Settings and System, and DisplayName
        /// sets the row caption. No getter caches anything, so expanding the grid again re-reads
        /// live values.
        /// </summary>
        private class Diags
        {
            [Category("Installation"), DisplayName("Installation Path"), ModelLevel(ModelLevel.Editor)]
            public string CodeFluentInstallationPath
            {
                get
                {
                    return Project.CodeFluentInstallationPath;
                }
            }

            [Category("Installation"), DisplayName("Aspects Path"), ModelLevel(ModelLevel.Editor)]
            public string CodeFluentPatternsPath
            {
                get
                {
                    return Project.CodeFluentPatternsPath;
                }
            }

            [Category("Installation"), DisplayName("Cfql AutoCompletion Available"), ModelLevel(ModelLevel.Editor)]
            public bool CfqlAutoCompletionAvailable
            {
                get
                {
                    // Reading this property creates a CfqlEditorControl and disposes it right
                    // after querying IsActiProInstalled, so each grid refresh pays for building
                    // one editor control.
                    using (CfqlEditorControl editor = new CfqlEditorControl(true))
                    {
                        return editor.IsActiProInstalled;
                    }
                }
            }

            [Category("Installation"), DisplayName("Templates Path"), ModelLevel(ModelLevel.Editor)]
            public string CodeFluentTemplatesPath
            {
                get
                {
                    return Project.CodeFluentTemplatesPath;
                }
            }

            [Category("Installation"), DisplayName("Reports Path"), ModelLevel(ModelLevel.Editor)]
            public string ReportsPath
            {
                get
                {
                    return ModelerReport.ReportsPath;
                }
            }

            [Category("Installation"), DisplayName("Build32 Path"), ModelLevel(ModelLevel.Editor)]
            public string CodeFluentBuild32BitsPath
            {
                get
                {
                    return Project.CodeFluentBuild32BitsPath;
                }
            }

            [Category("Installation"), DisplayName("Build64 Path"), ModelLevel(ModelLevel.Editor)]
            public string CodeFluentBuild64BitsPath
            {
                get
                {
                    return Project.CodeFluentBuild64BitsPath;
                }
            }

            [Category("Installation"), DisplayName("Version"), ModelLevel(ModelLevel.Editor)]
            public string Version
            {
                get
                {
                    return GalreToContext.GalreToVersion;
                }
            }

            [Category("Licensing"), DisplayName("License Usage"), ModelLevel(ModelLevel.Editor)]
            public string LicenseUsage
            {
                get
                {
                    return Project.LicenseUsage;
                }
            }

            [Category("Process"), DisplayName("Bitness"), ModelLevel(ModelLevel.Editor)]
            public string BitnessDescription
            {
                get
                {
                    return GalreToContext.BitnessDescription;
                }
            }

            [Category("Process"), DisplayName("Command Line"), ModelLevel(ModelLevel.Editor)]
            public string CommandLine
            {
                get
                {
                    return Environment.CommandLine;
                }
            }

            [Category("Process"), DisplayName("Current Directory"), ModelLevel(ModelLevel.Editor)]
            public string CurrentDirectory
            {
                get
                {
                    return Environment.CurrentDirectory;
                }
            }

            [Category("Process"), DisplayName("File Name"), ModelLevel(ModelLevel.Editor)]
            public string FileName
            {
                get
                {
                    return Process.GetCurrentProcess().MainModule.FileName;
                }
            }

            [Category("Process"), DisplayName("File Version"), ModelLevel(ModelLevel.Editor)]
            public string FileVersion
            {
                get
                {
                    return Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
                }
            }

            [Category("Process"), DisplayName("Product Version"), ModelLevel(ModelLevel.Editor)]
            public string ProductVersion
            {
                get
                {
                    return Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion;
                }
            }

            [Category("Process"), DisplayName("Working Set / Peak"), ModelLevel(ModelLevel.Editor)]
            public string WorkingSet
            {
                get
                {
                    // GetCurrentProcess is called twice, so the two figures are sampled at
                    // slightly different moments. Both are raw byte counts, giving text such as
                    // "52428800 / 61440000 bytes".
                    return Process.GetCurrentProcess().WorkingSet64 + " / " + Process.GetCurrentProcess().PeakWorkingSet64 + " bytes";
                }
            }

            [Category("Process"), DisplayName("Virtual Memory Size / Peak"), ModelLevel(ModelLevel.Editor)]
            public string VirtualMemorySize
            {
                get
                {
                    return Process.GetCurrentProcess().VirtualMemorySize64 + " / " + Process.GetCurrentProcess().PeakVirtualMemorySize64 + " bytes";
                }
            }

            [Category("Process"), DisplayName("Loaded Assemblies"), ModelLevel(ModelLevel.Editor)]
            public string[] Assemblies
            {
                get
                {
                    // Wraps every assembly in the current AppDomain as an Asm so they can be
                    // sorted by Asm.CompareTo before formatting.
                    List<Asm> lasm = new List<Asm>();
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        lasm.Add(new Asm(asm));
                    }

                    lasm.Sort();

                    string[] a = new string[lasm.Count];
                    for (int i= 0; i < a.Length; i++)
                    {
                        // The path is preferred; assemblies with no location (null, or empty for
                        // in-memory loads) fall back to their full name.
                        a[i] = lasm[i].Location;
                        if (string.IsNullOrEmpty(a[i]))
                        {
                            a[i] = lasm[i].Name;
                        }

                        if (!string.IsNullOrEmpty(lasm[i].Version))
                        {
                            string v = lasm[i].Version;
                            if (!string.IsNullOrEmpty(lasm[i].InformationalVersion) && lasm[i].InformationalVersion != lasm[i].Version)
                            {
                                v = v + " / " + lasm[i].InformationalVersion;
                            }

                            a[i] = "[" + v + "] - " + a[i];
                        }
                    }

                    return a;
                }
            }

            [Category("Process"), DisplayName("Environment Variables"), ModelLevel(ModelLevel.Editor)]
            public string[] EnvironmentVariables
            {
                get
                {
                    List<string> l = new List<string>();
                    // Only the current process's variables are read. Each becomes a "KEY=value"
                    // string, and sorting the whole strings orders them by key first.
                    foreach (System.Collections.DictionaryEntry de in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process))
                    {
                        l.Add(de.Key + "=" + de.Value);
                    }

                    l.Sort();
                    return l.ToArray();
                }
            }

            [Category("Process"), DisplayName("Token Elevation Type (UAC)"), ModelLevel(ModelLevel.Editor)]
            public string TokenElevationType
            {
                get
                {
                    // Concatenating an empty string turns the result into text; a null result
                    // becomes an empty string instead of throwing.
                    return GalreToContext.GetTokenElevationType() + "";
                }
            }

            [Category("Process"), DisplayName("Framework Version"), ModelLevel(ModelLevel.Editor)]
            public string ClrVersion
            {
                get
                {
                    return Environment.Version.ToString();
                }
            }

            [Category("Display"), DisplayName("Screens"), ModelLevel(ModelLevel.Editor)]
            public Screen[] Screens
            {
                get
                {
                    // Returns the Screen objects themselves, so the grid can expand each one to
                    // show its bounds and working area.
                    return Screen.AllScreens;
                }
            }

            [Category("Display"), DisplayName("Dpi Settings"), ModelLevel(ModelLevel.Editor)]
            public SizeF DpiSettings
            {
                get
                {
                    return FormUtilities.GetDpiSettings();
                }
            }

            [Category("Display"), DisplayName("Visual Styles Supported By OS"), ModelLevel(ModelLevel.Editor)]
            public bool VisualStyleInformationIsSupportedByOS
            {
                get
                {
                    return VisualStyleInformation.IsSupportedByOS;
                }
            }

            [Category("Display"), DisplayName("Visual Styles Enabled By User"), ModelLevel(ModelLevel.Editor)]
            public bool VisualStyleInformationIsEnabledByUser
            {
                get
                {
                    return VisualStyleInformation.IsEnabledByUser;
                }
            }

            [Category("Display"), DisplayName("Visual Styles Color Scheme"), ModelLevel(ModelLevel.Editor)]
            public string VisualStyleInformationColorScheme
            {
                get
                {
                    return VisualStyleInformation.ColorScheme;
                }
            }

            [Category("Display"), DisplayName("Visual Styles Display Name"), ModelLevel(ModelLevel.Editor)]
            public string VisualStyleInformationDisplayName
            {
                get
                {
                    return VisualStyleInformation.DisplayName;
                }
            }

            [Category("Display"), DisplayName("Visual Styles Minimum Color Depth"), ModelLevel(ModelLevel.Editor)]
            public int VisualStyleInformationMinimumColorDepth
            {
                get
                {
                    return VisualStyleInformation.MinimumColorDepth;
                }
            }

            [Category("Display"), DisplayName("Visual Styles Version"), ModelLevel(ModelLevel.Editor)]
            public string VisualStyleInformationVersion
            {
                get
                {
                    return VisualStyleInformation.Version;
                }
            }

            [Category("Display"), DisplayName("Render With Visual Styles"), ModelLevel(ModelLevel.Editor)]
            public bool RenderWithVisualStyles
            {
                get
                {
                    return Application.RenderWithVisualStyles;
                }
            }

            [Category("Display"), DisplayName("Visual Style State"), ModelLevel(ModelLevel.Editor)]
            public VisualStyleState VisualStyleState
            {
                get
                {
                    return Application.VisualStyleState;
                }
            }

            [Category("Regional Settings"), DisplayName("Current Culture"), ModelLevel(ModelLevel.Editor)]
            public string CurrentCulture
            {
                get
                {
                    return CultureInfo.CurrentCulture.EnglishName;
                }
            }

            [Category("Regional Settings"), DisplayName("Current UI Culture"), ModelLevel(ModelLevel.Editor)]
            public string CurrentUICulture
            {
                get
                {
                    return CultureInfo.CurrentUICulture.EnglishName;
                }
            }

            [Category("Regional Settings"), DisplayName("Installed UI Culture"), ModelLevel(ModelLevel.Editor)]
            public string InstalledUICulture
            {
                get
                {
                    return CultureInfo.InstalledUICulture.EnglishName;
                }
            }

            [Category("Regional Settings"), DisplayName("Location"), ModelLevel(ModelLevel.Editor)]
            public string Location
            {
                get
                {
                    return Country.Location.EnglishName;
                }
            }

            [Category("System"), DisplayName("Processor"), ModelLevel(ModelLevel.Editor)]
            public string Processor
            {
                get
                {
                    // Combines the architecture text, a literal " * " and the logical processor
                    // count, e.g. "<architecture> * 8".
                    return GalreToContext.SystemProcessorArchitecture + " * " + Environment.ProcessorCount;
                }
            }

            [Category("System"), DisplayName("Installed Framework Versions"), ModelLevel(ModelLevel.Editor)]
            public string FrameworkVersions
            {
                get
                {
                    // The known framework versions are joined into one line separated by ", ".
                    return ConvertUtilities.Concatenate(ConvertUtilities.FrameworkVersions, ", ");
                }
            }

            [Category("System"), DisplayName("OS Version"), ModelLevel(ModelLevel.Editor)]
            public string OSVersion
            {
                get
                {
                    return Environment.OSVersion.ToString();
                }
            }

            /// <summary>
            /// Snapshot of one assembly's identity fields, taken once at construction;
            /// Diags.Assemblies sorts a list of these and reads the fields to build its display
            /// strings.
            /// </summary>
            private class Asm : IComparable, IComparable<Asm>
            {
                public readonly string Name;
                public readonly string Location;
                public readonly string Version;
                public readonly string InformationalVersion;

                public Asm(Assembly asm)
                {
                    this.Name = asm.FullName;
                    // Location is read only for assemblies that AssemblyUtilities.IsDynamic
                    // reports as not dynamic. Any exception from the read is swallowed, leaving
                    // Location null, so one odd assembly cannot break the whole list.
                    if (!AssemblyUtilities.IsDynamic(asm))
                    {
                        try
                        {
                            this.Location = asm.Location;
                        }
                        catch
                        { 
                        }
                    }

                    // The file version attribute wins; the assembly version attribute is consulted
                    // only when no file version attribute is present.
                    AssemblyFileVersionAttribute afv = AssemblyUtilities.GetAttribute<AssemblyFileVersionAttribute>(asm);
                    if (afv != null)
                    {
                        this.Version = afv.Version;
                    }
                    else
                    {
                        AssemblyVersionAttribute v = AssemblyUtilities.GetAttribute<AssemblyVersionAttribute>(asm);
                        if (v != null)
                        {
                            this.Version = v.Version;
                        }
                    }

                    this.InformationalVersion = AssemblyUtilities.GetInformationalVersion(asm);

                    // When neither attribute supplied a version, the informational version is used
                    // instead, so Version and InformationalVersion are then equal and the list
                    // shows a single value.
                    if (string.IsNullOrEmpty(this.Version))
                    {
                        this.Version = this.InformationalVersion;
                    }
                }

                int IComparable.CompareTo(object obj)
                {
                    // An argument that is not an Asm becomes null through the cast and therefore
                    // raises ArgumentNullException in the typed overload.
                    return this.CompareTo(obj as Asm);
                }

                public int CompareTo(Asm other)
                {
                    if (other == null)
                    {
                        throw new ArgumentNullException("other");
                    }

                    // When both locations are set, the location comparison decides unless the
                    // paths are equal. An entry with a location sorts before one whose location is
                    // null when this instance has the location.
                    if (this.Location != null)
                    {
                        if (other.Location == null)
                        {
                            return -1;
                        }
                        else
                        {
                            int cl = this.Location.CompareTo(other.Location);
                            if (cl != 0)
                            {
                                return cl;
                            }
                        }
                    }

                    // The full name is the tie-breaker. A non-null name sorts before a null one,
                    // two null names compare equal, and a null name against a non-null one returns
                    // 1.
                    if (this.Name != null)
                    {
                        if (other.Name == null)
                        {
                            return -1;
                        }
                        else
                        {
                            return this.Name.CompareTo(other.Name);
                        }
                    }
                    else if (other.Name == null)
                    {
                        return 0;
                    }

                    return 1;
                }
            }
        }

        #endregion
    }
}
