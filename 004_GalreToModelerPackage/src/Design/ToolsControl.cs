/*
 * A Windows Forms user control that gathers maintenance tools, with one button click handler per
 * action. The actions are writing the project XML schema into the host IDE's schemas folder,
 * browsing or creating error reports, showing a read-only diagnostics grid, opening or clearing
 * the template cache folder, opening a database explorer and resetting saved form layouts. The
 * handlers share no state beyond the controls themselves. The error-browse button's Enabled flag
 * is recomputed from the reports folder's existence at construction and again after a report is
 * created. The nested Diags class exposes live installation, process, display, regional and system
 * facts as getter-only properties for a property grid, and its nested Asm class captures
 * per-assembly name, location and version so loaded assemblies can be sorted and formatted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Windows;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities.Country;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Most messages go through VsUtilities with this control's Site, while report creation uses a
    /// plain MessageBox and diagnostics uses a modal form, both owned by this control.
    /// </summary>
    public class ToolsControl : UserControl
    {
        /// <summary>
        /// Container released in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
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
            InitializeComponent();

            // The browse button starts disabled when the reports folder is absent, so the user is
            // not offered a folder that cannot be opened; buttonCreateReport_Click re-evaluates
            // this after it may have created the folder.
            this.buttonErrors.Enabled = Directory.Exists(ExceptionHandler.ReportsPath);
        }

        /// <summary>
        /// Resolves the schemas directory, writes the schema file there and reports the outcome.
        /// Any exception, from path lookup, schema retrieval or file writing, is caught and shown
        /// in an error box so it never propagates into the host.
        /// </summary>
        private void buttonInstallSchema_Click(object sender, EventArgs e)
        {
            try
            {
                string path = null;

                // The IDE release checks run in order: 2012, then 2013, then 2015. Any other host
                // falls back to the 2010 directory lookup, and whichever lookup runs may return
                // null.
                if (Project.IsRunningInVisualStudio2012())
                {
                    path = XmlUtilities.GetVs2012SchemasDirectory();
                }
                else if (Project.IsRunningInVisualStudio2013())
                {
                    path = XmlUtilities.GetVs2013SchemasDirectory();
                }
                else if (Project.IsRunningInVisualStudio2015())
                {
                    path = XmlUtilities.GetVs2015SchemasDirectory();
                }
                else
                {
                    path = XmlUtilities.GetVs2010SchemasDirectory();
                }

                // A null directory means the lookup found nothing; returning here keeps
                // Path.Combine from throwing on a null argument.
                if (path == null)
                {
                    VsUtilities.ShowErrorMessageBox(this.Site, "Error", "Visual Studio schema directory was not found.");
                    return;
                }

                // The file name is fixed, so each run targets the same file in the chosen
                // directory.
                path = Path.Combine(path, "CodeFluent.xsd");

                XmlSchema schema = Project.GetSchema();

                // Encoding.Default is the system's default code page. The using block disposes the
                // writer, flushing and closing the file even when Write throws, and an existing
                // file at the path is overwritten.
                using (XmlTextWriter writer = new XmlTextWriter(path, Encoding.Default))
                {
                    schema.Write(writer);
                }

                VsUtilities.ShowInfoMessageBox(this.Site, "CodeFluent Schema Extraction", "CodeFluent.xsd was successfully extracted to '" + path + "'");
            }
            catch (Exception ex)
            {
                VsUtilities.ShowErrorMessageBox(this.Site, "Error", "An error has occured trying to extract schema: " + ex.Message);
            }
        }

        /// <summary>
        /// Existence is checked again because the folder may have been deleted since the control
        /// was constructed or the button last enabled.
        /// </summary>
        private void buttonErrors_Click(object sender, EventArgs e)
        {
            if (Directory.Exists(ExceptionHandler.ReportsPath))
            {
                WindowsUtilities.OpenExplorer(ExceptionHandler.ReportsPath);
            }
        }

        /// <summary>
        /// Wraps a fresh Diags object in the property grid form, which reads its getters when
        /// displaying it. Toolbar and help pane are hidden, OK is hidden and Cancel is relabelled
        /// Close, so the dialog can only be dismissed; it is modal to this control.
        /// </summary>
        private void buttonDiags_Click(object sender, EventArgs e)
        {
            Diags d = new Diags();

            AdvancedPropertyGridEditorForm w = new AdvancedPropertyGridEditorForm(d);
            w.Grid.ToolbarVisible = false;
            w.Grid.HelpVisible = false;
            w.ButtonCancel.Text = "&Close";
            w.ButtonOK.Visible = false;
            w.Text = "Diagnostics";
            w.ShowDialog(this);
        }

        /// <summary>
        /// No try/catch here, so an exception from CreateManual reaches the caller and the success
        /// message is skipped.
        /// </summary>
        private void buttonCreateReport_Click(object sender, EventArgs e)
        {
            ExceptionHandler.CreateManual();

            MessageBox.Show(this, "Error report was created successfully in '" + ExceptionHandler.ReportsPath + "' folder.", this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Creating a report can bring the folder into existence, so the browse button's state
            // is recomputed.
            this.buttonErrors.Enabled = Directory.Exists(ExceptionHandler.ReportsPath);
        }

        private void buttonOpenTemplateCache_Click(object sender, EventArgs e)
        {
            // A new Template is built only to read its TempDirectoryPath.
            Template template = new Template();

            if (!Directory.Exists(template.TempDirectoryPath))
            {
                VsUtilities.ShowInfoMessageBox(this.Site, Application.ProductName, "Template cache does not exist yet.");
                return;
            }

            // UseShellExecute set to true lets the shell open the directory with its default
            // handler instead of trying to run the path as a program.
            Process.Start(new ProcessStartInfo(template.TempDirectoryPath) { WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = true });
        }

        private void buttonClearTemplateCache_Click(object sender, EventArgs e)
        {
            // The Template is created outside the try block, so an exception from its constructor
            // is not caught by the handler below.
            Template template = new Template();
            try
            {
                if (Directory.Exists(template.TempDirectoryPath))
                {
                    // The true argument deletes recursively; without it a non-empty cache folder
                    // would make Delete throw an IOException. Locked files or access errors are
                    // caught and shown below.
                    Directory.Delete(template.TempDirectoryPath, true);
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
            string connectionString = null;
            // The explorer is constructed with a null connection string.
            DbExplorer explorer = new DbExplorer(connectionString);
            explorer.ShowDialog(this);
        }

        private void buttonResetForms_Click(object sender, EventArgs e)
        {
            // Resets layouts held by the shared LayoutOptions.Current instance, then confirms
            // unconditionally.
            LayoutOptions.Current.ResetForms();
            VsUtilities.ShowInfoMessageBox(this.Site, "Saved form layouts have been successfully reset.");
        }

        /// <summary>
        /// Standard dispose pattern: managed components are released only when disposing is true,
        /// and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every child control, places it with fixed pixel positions and sizes, sets tab
        /// order and wires each Click handler. SuspendLayout and ResumeLayout(false) followed by
        /// PerformLayout batch the layout into one pass. Each caption label sits 16 pixels above
        /// its buttons, e.g. label2 at y 54 and buttonErrors at y 70.
        /// </summary>
        private void InitializeComponent()
        {
            buttonInstallSchema = new Button();
            label1 = new Label();
            label2 = new Label();
            buttonErrors = new Button();
            buttonDiags = new Button();
            label3 = new Label();
            buttonCreateReport = new Button();
            buttonOpenTemplateCache = new Button();
            label4 = new Label();
            buttonClearTemplateCache = new Button();
            buttonOpenDbExplorer = new Button();
            label5 = new Label();
            buttonResetForms = new Button();
            label6 = new Label();
            this.SuspendLayout();
            // 
            // buttonInstallSchema
            // 
            buttonInstallSchema.Location = new System.Drawing.Point(0, 16);
            buttonInstallSchema.Name = "buttonInstallSchema";
            buttonInstallSchema.Size = new System.Drawing.Size(192, 23);
            buttonInstallSchema.TabIndex = 1;
            buttonInstallSchema.Text = "Install CodeFluent Schema";
            buttonInstallSchema.UseVisualStyleBackColor = true;
            buttonInstallSchema.Click += new EventHandler(this.buttonInstallSchema_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(-3, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(103, 13);
            label1.TabIndex = 0;
            label1.Text = "Xml Autocompletion:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(-3, 54);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(72, 13);
            label2.TabIndex = 2;
            label2.Text = "Error Reports:";
            // 
            // buttonErrors
            // 
            buttonErrors.Location = new System.Drawing.Point(0, 70);
            buttonErrors.Name = "buttonErrors";
            buttonErrors.Size = new System.Drawing.Size(85, 23);
            buttonErrors.TabIndex = 3;
            buttonErrors.Text = "Browse Files";
            buttonErrors.UseVisualStyleBackColor = true;
            buttonErrors.Click += new EventHandler(this.buttonErrors_Click);
            // 
            // buttonDiags
            // 
            buttonDiags.Location = new System.Drawing.Point(207, 70);
            buttonDiags.Name = "buttonDiags";
            buttonDiags.Size = new System.Drawing.Size(162, 23);
            buttonDiags.TabIndex = 6;
            buttonDiags.Text = "Show CodeFluent Diagnostics";
            buttonDiags.UseVisualStyleBackColor = true;
            buttonDiags.Click += new EventHandler(this.buttonDiags_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(204, 54);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(65, 13);
            label3.TabIndex = 5;
            label3.Text = "Diagnostics:";
            // 
            // buttonCreateReport
            // 
            buttonCreateReport.Location = new System.Drawing.Point(91, 70);
            buttonCreateReport.Name = "buttonCreateReport";
            buttonCreateReport.Size = new System.Drawing.Size(101, 23);
            buttonCreateReport.TabIndex = 4;
            buttonCreateReport.Text = "Create Report File";
            buttonCreateReport.UseVisualStyleBackColor = true;
            buttonCreateReport.Click += new EventHandler(this.buttonCreateReport_Click);
            // 
            // buttonOpenTemplateCache
            // 
            buttonOpenTemplateCache.Location = new System.Drawing.Point(0, 126);
            buttonOpenTemplateCache.Name = "buttonOpenTemplateCache";
            buttonOpenTemplateCache.Size = new System.Drawing.Size(85, 23);
            buttonOpenTemplateCache.TabIndex = 8;
            buttonOpenTemplateCache.Text = "Open";
            buttonOpenTemplateCache.UseVisualStyleBackColor = true;
            buttonOpenTemplateCache.Click += new EventHandler(this.buttonOpenTemplateCache_Click);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(-3, 110);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(88, 13);
            label4.TabIndex = 7;
            label4.Text = "Template Cache:";
            // 
            // buttonClearTemplateCache
            // 
            buttonClearTemplateCache.Location = new System.Drawing.Point(92, 126);
            buttonClearTemplateCache.Name = "buttonClearTemplateCache";
            buttonClearTemplateCache.Size = new System.Drawing.Size(100, 23);
            buttonClearTemplateCache.TabIndex = 9;
            buttonClearTemplateCache.Text = "Clear";
            buttonClearTemplateCache.UseVisualStyleBackColor = true;
            buttonClearTemplateCache.Click += new EventHandler(this.buttonClearTemplateCache_Click);
            // 
            // buttonOpenDbExplorer
            // 
            buttonOpenDbExplorer.Location = new System.Drawing.Point(0, 179);
            buttonOpenDbExplorer.Name = "buttonOpenDbExplorer";
            buttonOpenDbExplorer.Size = new System.Drawing.Size(192, 23);
            buttonOpenDbExplorer.TabIndex = 13;
            buttonOpenDbExplorer.Text = "Open";
            buttonOpenDbExplorer.UseVisualStyleBackColor = true;
            buttonOpenDbExplorer.Click += new EventHandler(this.buttonOpenDbExplorer_Click);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(0, 163);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(150, 13);
            label5.TabIndex = 12;
            label5.Text = "Model and Database Explorer:";
            // 
            // buttonResetForms
            // 
            buttonResetForms.Location = new System.Drawing.Point(207, 126);
            buttonResetForms.Name = "buttonResetForms";
            buttonResetForms.Size = new System.Drawing.Size(162, 23);
            buttonResetForms.TabIndex = 11;
            buttonResetForms.Text = "Reset Forms Layout";
            buttonResetForms.UseVisualStyleBackColor = true;
            buttonResetForms.Click += new EventHandler(this.buttonResetForms_Click);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(204, 110);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(83, 13);
            label6.TabIndex = 10;
            label6.Text = "Modeler Layout:";
            // 
            // ToolsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(buttonResetForms);
            this.Controls.Add(label6);
            this.Controls.Add(buttonOpenDbExplorer);
            this.Controls.Add(label5);
            this.Controls.Add(buttonClearTemplateCache);
            this.Controls.Add(buttonOpenTemplateCache);
            this.Controls.Add(label4);
            this.Controls.Add(buttonCreateReport);
            this.Controls.Add(buttonDiags);
            this.Controls.Add(label3);
            this.Controls.Add(buttonErrors);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(buttonInstallSchema);
            this.Name = "ToolsControl";
            this.Size = new System.Drawing.Size(560, 302);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Class Diags

        /// <summary>
        /// Every property is getter-only and computes its value on each read, so the grid shows
        /// values as of the moment it queries them. Category groups rows in the grid, DisplayName
        /// sets the row label and every property is marked ModelLevel.Advanced.
        /// </summary>
        private class Diags
        {
            [Category("Installation")]
            [ModelLevel(ModelLevel.Advanced)]
            [DisplayName("Installation Path")]
            public string CodeFluentInstallationPath
            {
                get { return Project.CodeFluentInstallationPath; }
            }

            [Category("Installation")]
            [DisplayName("Aspects Path")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CodeFluentPatternsPath
            {
                get { return Project.CodeFluentPatternsPath; }
            }

            [Category("Installation")]
            [DisplayName("Cfql AutoCompletion Available")]
            [ModelLevel(ModelLevel.Advanced)]
            public bool CfqlAutoCompletionAvailable
            {
                get { return CfqlEditorControl.IsActiProAvailable; }
            }

            [Category("Installation")]
            [DisplayName("Templates Path")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CodeFluentTemplatesPath
            {
                get { return Project.CodeFluentTemplatesPath; }
            }

            [Category("Installation")]
            [DisplayName("Reports Path")]
            [ModelLevel(ModelLevel.Advanced)]
            public string ReportsPath
            {
                get { return ModelerReport.ReportsPath; }
            }
            
            [Category("Installation")]
            [DisplayName("Build32 Path")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CodeFluentBuild32BitsPath
            {
                get { return Project.CodeFluentBuild32BitsPath; }
            }

            [Category("Installation")]
            [DisplayName("Build64 Path")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CodeFluentBuild64BitsPath
            {
                get { return Project.CodeFluentBuild64BitsPath; }
            }

            [Category("Installation")]
            [DisplayName("Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string Version
            {
                get { return CodeFluentContext.CodeFluentVersion; }
            }

            [Category("Licensing")]
            [DisplayName("License Usage")]
            [ModelLevel(ModelLevel.Advanced)]
            public string LicenseUsage
            {
                get { return Project.LicenseUsage; }
            }

            [Category("Process")]
            [DisplayName("Bitness")]
            [ModelLevel(ModelLevel.Advanced)]
            public string BitnessDescription
            {
                get { return CodeFluentContext.BitnessDescription; }
            }

            [Category("Process")]
            [DisplayName("Command Line")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CommandLine
            {
                get { return Environment.CommandLine; }
            }

            [Category("Process")]
            [DisplayName("Current Directory")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CurrentDirectory
            {
                get { return Environment.CurrentDirectory; }
            }

            [Category("Process")]
            [DisplayName("File Name")]
            [ModelLevel(ModelLevel.Advanced)]
            public string FileName
            {
                // Each process property calls GetCurrentProcess afresh and reads MainModule at
                // that moment.
                get { return Process.GetCurrentProcess().MainModule.FileName; }
            }

            [Category("Process")]
            [DisplayName("File Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string FileVersion
            {
                get { return Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion; }
            }

            [Category("Process")]
            [DisplayName("Product Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string ProductVersion
            {
                get { return Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion; }
            }

            [Category("Process")]
            [DisplayName("Working Set / Peak")]
            [ModelLevel(ModelLevel.Advanced)]
            public string WorkingSet
            {
                // The current and peak values come from two separate GetCurrentProcess calls, so
                // they are two snapshots; the output looks like "123456 / 234567 bytes".
                get { return Process.GetCurrentProcess().WorkingSet64 + " / " + Process.GetCurrentProcess().PeakWorkingSet64 + " bytes"; }
            }

            [Category("Process")]
            [DisplayName("Virtual Memory Size / Peak")]
            [ModelLevel(ModelLevel.Advanced)]
            public string VirtualMemorySize
            {
                get { return Process.GetCurrentProcess().VirtualMemorySize64 + " / " + Process.GetCurrentProcess().PeakVirtualMemorySize64 + " bytes"; }
            }

            [Category("Process")]
            [DisplayName("Loaded Assemblies")]
            [ModelLevel(ModelLevel.Advanced)]
            public string[] Assemblies
            {
                get
                {
                    List<Asm> list = new List<Asm>();

                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        list.Add(new Asm(asm));
                    }

                    // Sorting uses Asm.CompareTo, ordering by location and then by name.
                    list.Sort();

                    string[] array = new string[list.Count];

                    for (int i = 0; i < array.Length; i++)
                    {
                        array[i] = list[i].Location;

                        // Dynamic assemblies, or those whose location could not be read, have no
                        // location, so their full name stands in.
                        if (string.IsNullOrEmpty(array[i]))
                        {
                            array[i] = list[i].Name;
                        }

                        if (!string.IsNullOrEmpty(list[i].Version))
                        {
                            string ver = list[i].Version;

                            // The informational version is appended only when it adds something;
                            // when Version was itself filled from InformationalVersion the two are
                            // equal and it is not repeated.
                            if (!string.IsNullOrEmpty(list[i].InformationalVersion) && list[i].InformationalVersion != list[i].Version)
                            {
                                ver += " / " + list[i].InformationalVersion;
                            }

                            array[i] = "[" + ver + "] - " + array[i];
                        }
                    }

                    return array;
                }
            }

            [Category("Process")]
            [DisplayName("Environment Variables")]
            [ModelLevel(ModelLevel.Advanced)]
            public string[] EnvironmentVariables
            {
                get
                {
                    List<string> list = new List<string>();

                    // Only process-level variables are read, each formatted as "KEY=value", then
                    // sorted with the default string comparer.
                    foreach (DictionaryEntry var in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process))
                    {
                        list.Add(var.Key + "=" + var.Value);
                    }

                    list.Sort();

                    return list.ToArray();
                }
            }

            [Category("Process")]
            [DisplayName("Token Elevation Type (UAC)")]
            [ModelLevel(ModelLevel.Advanced)]
            public string TokenElevationType
            {
                // The elevation type value is shown through its ToString.
                get { return CodeFluentContext.GetTokenElevationType().ToString(); }
            }

            [Category("Process")]
            [DisplayName("Framework Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string ClrVersion
            {
                get { return Environment.Version.ToString(); }
            }

            [Category("Display")]
            [DisplayName("Screens")]
            [ModelLevel(ModelLevel.Advanced)]
            public Screen[] Screens
            {
                get { return Screen.AllScreens; }
            }

            [Category("Display")]
            [DisplayName("Dpi Settings")]
            [ModelLevel(ModelLevel.Advanced)]
            public SizeF DpiSettings
            {
                get { return FormUtilities.GetDpiSettings(); }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Supported By OS")]
            [ModelLevel(ModelLevel.Advanced)]
            public bool VisualStyleInformationIsSupportedByOS
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.IsSupportedByOS; }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Enabled By User")]
            [ModelLevel(ModelLevel.Advanced)]
            public bool VisualStyleInformationIsEnabledByUser
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser; }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Color Scheme")]
            [ModelLevel(ModelLevel.Advanced)]
            public string VisualStyleInformationColorScheme
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.ColorScheme; }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Display Name")]
            [ModelLevel(ModelLevel.Advanced)]
            public string VisualStyleInformationDisplayName
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.DisplayName; }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Minimum Color Depth")]
            [ModelLevel(ModelLevel.Advanced)]
            public int VisualStyleInformationMinimumColorDepth
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.MinimumColorDepth; }
            }

            [Category("Display")]
            [DisplayName("Visual Styles Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string VisualStyleInformationVersion
            {
                get { return System.Windows.Forms.VisualStyles.VisualStyleInformation.Version; }
            }

            [Category("Display")]
            [DisplayName("Render With Visual Styles")]
            [ModelLevel(ModelLevel.Advanced)]
            public bool RenderWithVisualStyles
            {
                get { return Application.RenderWithVisualStyles; }
            }

            [Category("Display")]
            [DisplayName("Visual Style State")]
            [ModelLevel(ModelLevel.Advanced)]
            public System.Windows.Forms.VisualStyles.VisualStyleState VisualStyleState
            {
                get { return Application.VisualStyleState; }
            }

            [Category("Regional Settings")]
            [DisplayName("Current Culture")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CurrentCulture
            {
                get { return CultureInfo.CurrentCulture.EnglishName; }
            }

            [Category("Regional Settings")]
            [DisplayName("Current UI Culture")]
            [ModelLevel(ModelLevel.Advanced)]
            public string CurrentUICulture
            {
                get { return CultureInfo.CurrentUICulture.EnglishName; }
            }

            [Category("Regional Settings")]
            [DisplayName("Installed UI Culture")]
            [ModelLevel(ModelLevel.Advanced)]
            public string InstalledUICulture
            {
                get { return CultureInfo.InstalledUICulture.EnglishName; }
            }

            [Category("Regional Settings")]
            [DisplayName("Location")]
            [ModelLevel(ModelLevel.Advanced)]
            public string Location
            {
                // The global:: qualifier is needed because this class's own Location property
                // would otherwise shadow the Location type name.
                get { return global::GalreTo.Runtime.Utilities.Country.Location.EnglishName; }
            }

            [Category("System")]
            [DisplayName("Processor")]
            [ModelLevel(ModelLevel.Advanced)]
            public string Processor
            {
                // The cast to the reflection ProcessorArchitecture enum makes the value print as a
                // name, giving text such as "Amd64 * 8" with the logical processor count.
                get { return ((ProcessorArchitecture)CodeFluentContext.SystemProcessorArchitecture) + " * " + Environment.ProcessorCount; }
            }

            [Category("System")]
            [DisplayName("Installed Framework Versions")]
            [ModelLevel(ModelLevel.Advanced)]
            public string FrameworkVersions
            {
                // Installed framework versions joined with ", ".
                get { return ConvertUtilities.Concatenate(ConvertUtilities.FrameworkVersions, ", "); }
            }

            [Category("System")]
            [DisplayName("OS Version")]
            [ModelLevel(ModelLevel.Advanced)]
            public string OSVersion
            {
                get { return Environment.OSVersion.ToString(); }
            }

            /// <summary>
            /// Per-assembly snapshot used only to sort and format the Assemblies list. All fields
            /// are read-only and set once in the constructor.
            /// </summary>
            private class Asm : IComparable, IComparable<Asm>
            {
                public readonly string Name;
                public readonly string Location;
                public readonly string Version;
                public readonly string InformationalVersion;

                public Asm(Assembly asm)
                {
                    // FullName is always captured, so it can serve as the display fallback when
                    // Location stays null.
                    Name = asm.FullName;

                    // Assembly.Location throws NotSupportedException for dynamic assemblies, so
                    // those are skipped. The empty catch swallows any other failure to read the
                    // location, leaving Location null.
                    if (!AssemblyUtilities.IsDynamic(asm))
                    {
                        try
                        {
                            Location = asm.Location;
                        }
                        catch
                        {
                        }
                    }

                    // Version preference order: file version attribute, then assembly version
                    // attribute, then the informational version. For example, an assembly with
                    // neither attribute but informational version 2.1 ends with Version 2.1.
                    AssemblyFileVersionAttribute ad = AssemblyUtilities.GetAttribute<AssemblyFileVersionAttribute>(asm);

                    if (ad != null)
                    {
                        Version = ad.Version;
                    }
                    else
                    {
                        AssemblyVersionAttribute vd = AssemblyUtilities.GetAttribute<AssemblyVersionAttribute>(asm);

                        if (vd != null)
                        {
                            Version = vd.Version;
                        }
                    }

                    InformationalVersion = AssemblyUtilities.GetInformationalVersion(asm);

                    if (string.IsNullOrEmpty(Version))
                    {
                        Version = InformationalVersion;
                    }
                }

                /// <summary>
                /// The non-generic overload delegates to the typed one; a non-Asm argument becomes
                /// null and so throws ArgumentNullException.
                /// </summary>
                int IComparable.CompareTo(object obj)
                {
                    return CompareTo(obj as Asm);
                }

                /// <summary>
                /// Locations are compared first with culture-sensitive string.CompareTo, and an
                /// entry with a location sorts before one without. Equal locations, or a null
                /// Location on this instance, fall through to comparing full names.
                /// </summary>
                public int CompareTo(Asm other)
                {
                    if (other == null)
                    {
                        throw new ArgumentNullException("other");
                    }

                    if (Location != null)
                    {
                        if (other.Location == null)
                        {
                            return -1;
                        }

                        int c = Location.CompareTo(other.Location);

                        if (c != 0)
                        {
                            return c;
                        }
                    }

                    if (Name != null)
                    {
                        if (other.Name == null)
                        {
                            return -1;
                        }

                        return Name.CompareTo(other.Name);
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
