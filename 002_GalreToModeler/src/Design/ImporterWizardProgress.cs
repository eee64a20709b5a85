/*
 * Runs an import as the wizard's progress page and copies settings between importer descriptors
 * and importer objects. When the page is activated, DoImport calls SetupImporter to push
 * descriptor values onto the importer and serialize it to an XML file. It then rebuilds the
 * importer from that file, hooks its progress events, and starts the background worker. The worker
 * thread runs the import, stores the importer back on the wizard, and asks the wizard to refresh
 * surface shapes. Errors from setup, from the worker, or reported when the run completes all go
 * through HandleException, which cancels the worker, posts the message, and adds a report entry.
 */
using GalreTo.Runtime.Design;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Modeler.Configuration;
using System.IO;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using GalreTo.Model.Import;
using System.Diagnostics;
using System.Xml.Serialization;
using GalreTo.Importers.Database;
using GalreTo.Model.Common;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Design.Importers;

namespace GalreTo.Modeler.Design
{
    public class ImporterWizardProgress : ProgressPage
    {
        private IContainer components;

        public ImporterWizardProgress()
        {
            InitializeComponent();

            HeaderLabel = "Import Progress";
        }

        /// <summary>
        /// Hides the base Form with a typed cast, so this page throws InvalidCastException if it is
        /// hosted by any wizard other than ImporterWizard.
        /// </summary>
        public new ImporterWizard Form
        {
            get { return (ImporterWizard) base.Form; }
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            try
            {
                DoImport();
            }
            catch (Exception e)
            {
                // A synchronous failure, usually in setup or serialization, never starts the
                // worker, so the page reports the error and moves straight to the next page.
                HandleException(Form, Worker, e);

                Form.SetCurrentPage(NextPage);
            }
        }

        /// <summary>
        /// Copies values from an importer onto a descriptor, the reverse of SetImporterProperties.
        /// Each writable target property is matched to a source property by name, and an
        /// XmlAttribute or XmlElement name on the target property overrides that name. Target
        /// properties marked XmlIgnore are skipped. Non-string enumerables replace writable arrays
        /// or are cleared into existing IList instances, with each item converted. Any other value
        /// is converted to the target property type and, unless it maps to an XML attribute, copied
        /// recursively into.
        /// </summary>
        internal static void SetDescriptorProperties(object sourceImporter, object targetDescriptor)
        {
            foreach (PropertyDescriptor item in System.ComponentModel.TypeDescriptor.GetProperties(targetDescriptor))
            {
                bool recursion = true;

                XmlIgnoreAttribute ignore = AssemblyUtilities.GetAttribute<XmlIgnoreAttribute>(item.Attributes);
                if (ignore == null)
                {
                    string name = item.Name;

                    XmlAttributeAttribute attribute = AssemblyUtilities.GetAttribute<XmlAttributeAttribute>(item.Attributes);

                    if (attribute != null)
                    {
                        recursion = false;

                        if (!string.IsNullOrEmpty(attribute.AttributeName))
                            name = attribute.AttributeName;
                    }
                    else
                    {
                        XmlElementAttribute element = AssemblyUtilities.GetAttribute<XmlElementAttribute>(item.Attributes);
                        if (element != null)
                        {
                            if (!string.IsNullOrEmpty(element.ElementName))
                                name = element.ElementName;
                        }
                    }

                    PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(sourceImporter)[name];
                    if (p != null)
                    {
                        object value = p.GetValue(sourceImporter);
                        // Strings are excluded because they are enumerable, and they must be
                        // copied as scalars, not item by item.
                        if (value != null && value.GetType() != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(value.GetType()))
                        {
                            if (item.PropertyType.IsArray)
                            {
                                if (!item.IsReadOnly)
                                {
                                    Type t = item.PropertyType.GetElementType();
                                    List<object> list = new List<object>();
                                    foreach (object o in (System.Collections.IEnumerable)value)
                                        list.Add(ConvertUtilities.ChangeType(o, t));
                                    System.Array array = System.Array.CreateInstance(t, list.Count);
                                    for (int i = 0; i < list.Count; ++i)
                                        array.SetValue(list[i], i);
                                    item.SetValue(targetDescriptor, array);
                                }
                            }
                            else
                            {
                                // Non-array collections are filled in place, so a target list
                                // property that returns null is left unchanged.
                                System.Collections.IList instance = item.GetValue(targetDescriptor) as System.Collections.IList;
                                if (instance != null)
                                {
                                    instance.Clear();
                                    Type t = GalreToPersistence.GetItemType(item.PropertyType);
                                    foreach (object o in (System.Collections.IEnumerable)value)
                                        instance.Add(ConvertUtilities.ChangeType(o, t));
                                }
                            }
                        }
                        else
                        {
                            object result;
                            if (ConvertUtilities.TryChangeType(value, item.PropertyType, null, out result))
                            {
                                item.SetValue(targetDescriptor, result);

                                if (recursion && Type.GetTypeCode(item.PropertyType) == TypeCode.Object)
                                    SetDescriptorProperties(value, result);
                            }
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Copies descriptor values onto the importer. The graph set stops revisiting a descriptor
        /// object already seen, which ends reference cycles. The path argument builds dotted
        /// display names for report entries, for example "Connection" under a parent "Options"
        /// becomes "Options.Connection".
        /// </summary>
        private static void SetImporterProperties(WizardForm form, object sourceDescriptor, object targetImporter, string path, DistinctDictionary<object> graph)
        {
            if (graph.Contains(sourceDescriptor))
                return;
            graph.Add(sourceDescriptor);

            foreach (PropertyDescriptor item in System.ComponentModel.TypeDescriptor.GetProperties(sourceDescriptor))
            {
                bool recursion = true;

                XmlIgnoreAttribute ignore = AssemblyUtilities.GetAttribute<XmlIgnoreAttribute>(item.Attributes);
                if (ignore == null)
                {
                    string name = item.Name;

                    XmlAttributeAttribute attribute = AssemblyUtilities.GetAttribute<XmlAttributeAttribute>(item.Attributes);

                    if (attribute != null)
                    {
                        recursion = false;

                        if (!string.IsNullOrEmpty(attribute.AttributeName))
                            name = attribute.AttributeName;
                    }
                    else
                    {
                        XmlElementAttribute element = AssemblyUtilities.GetAttribute<XmlElementAttribute>(item.Attributes);
                        if (element != null)
                        {
                            if (!string.IsNullOrEmpty(element.ElementName))
                                name = element.ElementName;
                        }
                    }

                    PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(targetImporter)[name];
                    if (p != null)
                    {
                        object value = item.GetValue(sourceDescriptor);
                        string pathName = item.DisplayName;
                        if (path != null)
                            pathName = path + "." + pathName;

                        // Collection values are converted item by item into the importer property
                        // and add no report entry. Only values set through TryChangeType are
                        // reported.
                        if (value != null && value.GetType() != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(value.GetType()))
                        {
                            if (p.PropertyType.IsArray)
                            {
                                if (!p.IsReadOnly)
                                {
                                    Type t = p.PropertyType.GetElementType();
                                    List<object> list = new List<object>();
                                    foreach (object o in (System.Collections.IEnumerable) value)
                                        list.Add(ConvertUtilities.ChangeType(o, t));
                                    System.Array array = System.Array.CreateInstance(t, list.Count);
                                    for (int i = 0; i < list.Count; ++i)
                                        array.SetValue(list[i], i);
                                    p.SetValue(targetImporter, array);
                                }
                            }
                            else
                            {
                                System.Collections.IList instance = p.GetValue(targetImporter) as System.Collections.IList;
                                if (instance != null)
                                {
                                    instance.Clear();
                                    Type t = GalreToPersistence.GetItemType(p.PropertyType);
                                    foreach (object o in (System.Collections.IEnumerable)value)
                                        instance.Add(ConvertUtilities.ChangeType(o, t));
                                }
                            }
                        }
                        else
                        {
                            object result;
                            if (ConvertUtilities.TryChangeType(value, p.PropertyType, null, out result))
                            {
                                p.SetValue(targetImporter, result);

                                if (form != null)
                                {
                                    BrowsableAttribute browsable = AssemblyUtilities.GetAttribute<BrowsableAttribute>(item.Attributes);
                                    // A property with no Browsable attribute counts as visible, so
                                    // only properties explicitly marked non-browsable are left out
                                    // of the configuration report.
                                    if (browsable == null || browsable.Browsable)
                                        form.AddReport(new WizardAction("RID" + pathName, "Configuration", pathName + ": " + result));
                                }

                                // Recursion is decided by the source property's type code, so any
                                // property of type Object (not a primitive, string, DateTime or
                                // decimal) is walked, and the converted value becomes the next
                                // target.
                                if (recursion && Type.GetTypeCode(item.PropertyType) == TypeCode.Object)
                                    SetImporterProperties(form, value, result, pathName, graph);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void DoImport()
        {
            ImporterDescriptorElement element = Form.ImporterDescriptorElement;

            // Setup writes the configured importer to a temp XML file. A fresh importer of the
            // same type is then loaded from that file and replaces element.Importer, so the run
            // uses the serialized configuration rather than the live object.
            string configurationFile = SetupImporter(Form, element, null);

            element.Importer = Importer.GetImporter(element.Importer.GetType().AssemblyQualifiedName, configurationFile);
            // Runs for each import step. Setting e.Cancel once cancellation is pending lets the
            // importer stop between steps. Each message is also sent to the progress display at
            // percent 1 and added as a wizard report entry.
            element.Importer.Importing += delegate(object sender, ImportEventArgs e)
            {
                if (Worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Worker.ReportProgress(1, e.Message);
                if (Form != null)
                {
                    Form.AddReport(new WizardAction("Importing", e.Message));
                }
            };
            // The target parts come from the descriptor and are applied after loading, directly on
            // the new importer.
            element.Importer.TargetPart = element.Descriptor.TargetPart;
            element.Importer.InstancesTargetPart = element.Descriptor.InstancesTargetPart;

            // The importer is the worker argument that OnWorkerDoWork reads back from
            // DoWorkEventArgs.
            Worker.RunWorkerAsync(element.Importer);
        }

        public static string SetupImporter(WizardForm form, ImporterDescriptorElement element, string targetPath)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // The default namespace is set before the generic property copy, so a descriptor
            // property mapped to the same name can still overwrite it.
            element.Importer.DefaultNamespace = element.Descriptor.DefaultNamespace;
            SetImporterProperties(form, element.Descriptor, element.Importer, null, new DistinctDictionary<object>());

            DatabaseImporter databaseImporter = element.Importer as DatabaseImporter;
            if (databaseImporter != null)
            {
                DatabaseImporterDescriptor databaseImporterDescriptor = (DatabaseImporterDescriptor)element.Descriptor;
                if (databaseImporterDescriptor.ConnectionString != null)
                {
                    // When the connection string contains this text, ignoring case, one extra key
                    // chooser is appended, or created as a one-element array when none exist.
                    // Existing choosers are kept.
                    if (databaseImporterDescriptor.ConnectionString.IndexOf("adventureworks", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        KeyChooser keyChooser = new KeyChooser();
                        keyChooser.EntityClrFullTypeName = "{0}.Production.Document";
                        keyChooser.PropertyName = "Title";
                        if (databaseImporter.KeyChoosers == null)
                            databaseImporter.KeyChoosers = new KeyChooser[] { keyChooser };
                        else
                        {
                            List<KeyChooser> keyChoosers = new List<KeyChooser>(databaseImporter.KeyChoosers);
                            keyChoosers.Add(keyChooser);
                            databaseImporter.KeyChoosers = keyChoosers.ToArray();
                        }
                    }
                }
                // Database importers always leave here with a project whose namespace and save
                // options come from the descriptor.
                if (databaseImporter.Project == null)
                    databaseImporter.Project = new Project();
                databaseImporter.Project.DefaultNamespace = element.Descriptor.DefaultNamespace;
                databaseImporter.Project.SaveOptions = element.Descriptor.ProjectSaveOptions;
            }

            if (targetPath == null)
                targetPath = Path.GetTempFileName() + ".xml";
            IOUtilities.PathCreateDirectory(targetPath);
            // The directory is ensured first and any existing file at the target is deleted, so
            // Serialize writes a new file.
            IOUtilities.PathDelete(targetPath);
            
            element.Importer.Serialize(targetPath);
            
            return targetPath;
        }

        /// <summary>
        /// Reports an exception, pushes its text to the worker's progress display at percent 100,
        /// cancels the worker if it is still running, and adds the exception to the form's report.
        /// Null input does nothing.
        /// </summary>
        public static void HandleException(WizardForm form, BackgroundWorker worker, Exception e)
        {
            if (e == null)
                return;

            // reflection
            if (e is TargetInvocationException && e.InnerException != null)
            {
                HandleException(form, worker, e.InnerException);
                return;
            }

            ExceptionHandler.Current.Report(e);

            string text;
            // For these three exception types the text is the combined chain of messages. Every
            // other type uses its full ToString output, including the stack trace.
            if (e is OleDbException || e is GalreToRuntimeException || e is CodeFluentException)
                text = GalreToRuntimeException.GetAllMessages(e);
            else
                text = e.ToString();

            if (worker != null)
            {
                if (worker.IsBusy)
                    worker.CancelAsync();

                // ReportProgress can throw, for example when the worker does not report progress.
                // The exception is swallowed so the form report below is still added.
                try
                {
                    worker.ReportProgress(100, text);
                }
                catch
                {
                }
            }

            if (form != null)
                form.AddReport(e);
        }

        /// <summary>
        /// Runs on the worker thread. ImportProject returning false means the import was cancelled
        /// through the Importing handler.
        /// </summary>
        private void WorkerDoWork(Importer importer)
        {
            if (!importer.ImportProject())
            {
                Worker.ReportProgress(100, "Operation was canceled by user.");

                Form.AddReport(new WizardAction("Importing", "Operation was canceled by user."));

                return;
            }

            Form.ImporterDescriptorElement.Importer = importer;
            // The wizard only queues the shape refresh onto a surface's dispatcher, so calling it
            // from this thread is allowed.
            Form.RefreshShapesState();
        }

        protected override void OnWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors that escaped DoWork, for example those raised while a debugger is attached,
            // are reported here before the base completion logic runs.
            if (e.Error != null)
                HandleException(Form, Worker, e.Error);

            base.OnWorkerRunWorkerCompleted(sender, e);
        }

        protected override void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Importer importer = (Importer)e.Argument;

            // With a debugger attached, exceptions are not caught here, so they break in the
            // debugger. They then reach the completion handler through e.Error.
            if (Debugger.IsAttached)
            {
                WorkerDoWork(importer);
                return;
            }

            try
            {
                WorkerDoWork(importer);
            }
            catch (Exception e2)
            {
                HandleException(Form, Worker, e2);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "ImportProgress";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
