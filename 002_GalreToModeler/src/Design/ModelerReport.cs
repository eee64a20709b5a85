#region Imports

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;

using GalreTo.Model;
using GalreTo.Model.Common.Templating;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Utilities;


#endregion

namespace GalreTo.Modeler.Design

{
    /// <summary>
    /// Represents a report
    /// </summary>
    public sealed class ModelerReport
    {
        /// <summary>
        /// Shared by every report and filled on first read of ReportsPath. A null value means "not
        /// found yet", so a failed lookup is retried on the next read.
        /// </summary>
        private static string _reportsPath = null;

        private Template _template = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelerReport"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private ModelerReport(string filePath)
        {
            FilePath = filePath;
            // The report name is the file name with no folder and no extension. For example,
            // ".../Reports/Summary.htm" gives "Summary".
            Name = Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <value>The template.</value>
        public Template Template
        {
            get
            {
                // The template is loaded and compiled once per report object and then reused by
                // every Build call. This object has no locking.
                if (_template == null)
                {
                    _template = new Template();
                    // The handler must be attached before Build, because Build raises TypeCreate
                    // while the type is being generated.
                    _template.TypeCreate += OnTemplateTypeCreate;
                    // The parameter name "Project" must match the key that Build puts in the
                    // argument table.
                    _template.AddParameterDirective("Project", typeof(Project).FullName, false);
                    // Each reference lets the template code compile against that type's assembly.
                    // Taking one out breaks any report that uses types from that assembly.
                    _template.AddReferenceDirective(typeof(Entity));
                    _template.AddReferenceDirective(typeof(System.Diagnostics.Trace));
                    _template.AddReferenceDirective(typeof(GalreTo.Runtime.GalreToContext));
                    _template.AddReferenceDirective(typeof(BinaryLargeObjectHttpHandler));
                    _template.AddReferenceDirective(typeof(System.Xml.XmlDocument));
                    _template.AddReferenceDirective(typeof(System.Collections.Specialized.INotifyCollectionChanged));
                    _template.AddReferenceDirective(GetType());
                    _template.AddNamespaceDirective(typeof(Entity).Namespace);
                    _template.AddNamespaceDirective(typeof(GalreTo.Model.Code.Method).Namespace);
                    _template.Load(FilePath, TemplateOptions.Default);
                    // FilePath is set before Build so that OnTemplateTypeCreate can write the
                    // source path into the generated type.
                    _template.FilePath = FilePath;
                    _template.Build();
                }

                return _template;
            }
        }

        /// <summary>
        /// Called when template type create.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeFluent.Model.Common.Templating.TypeCreateEventArgs"/> instance containing the event data.</param>
        private static void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
        {
            Template template = (Template)sender;
            // The comment ties the generated type back to its report file, which helps when a
            // template fails to compile.
            e.Type.Comments.Add(new CodeCommentStatement("FilePath:" + template.FilePath));
        }

        /// <summary>
        /// Builds the report.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>Returns a file name for the report.</returns>
        public string Build(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            Hashtable ht = new Hashtable();
            ht.Add("Project", project);

            // Adding ".htm" gives a new path next to the temp file. The StreamWriter creates it or
            // overwrites it. The caller owns the returned file.
            string fileName = Path.GetTempFileName() + ".htm";
            using (StreamWriter streamWriter = new StreamWriter(fileName))
            {
                // The Template getter may compile the template here on first use, so template
                // errors show up during Build.
                this.Template.Run(streamWriter, ht);
            }

            return fileName;
        }

        /// <summary>
        /// Gets the reports path.
        /// </summary>
        /// <value>The reports path.</value>
        public static string ReportsPath
        {
            get
            {
                if (_reportsPath == null)
                {
                    // The environment variable wins when it names an existing folder. An empty
                    // value or a missing folder falls back to the templates path.
                    _reportsPath = ConvertUtilities.Nullify(Environment.GetEnvironmentVariable("CF_REPORTS_PATH"), true);
                    if ((_reportsPath != null) && !Directory.Exists(_reportsPath))
                        _reportsPath = null;

                    if (_reportsPath == null)
                    {
                        string path = Project.CodeFluentTemplatesPath;
                        // This returns without caching, so later reads try again once a templates
                        // path exists.
                        if (path == null)
                            return null;

                        _reportsPath = Path.Combine(path, "Reports");
                        // A missing Reports folder leaves the cache null, so every read repeats
                        // the whole lookup.
                        if (!Directory.Exists(_reportsPath))
                            _reportsPath = null;
                    }
                }

                return _reportsPath;
            }
        }

        /// <summary>
        /// Adds all the reports from the specified path.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="extension">The extension.</param>
        private static void AddReports(List<ModelerReport> list, string dir, string extension)
        {
            // Directory.GetFiles matches the pattern against short 8.3 names too, so "*.htm" can
            // also list ".html" files. Together with the "html" pass, that file can then appear
            // twice.
            foreach (string fileName in Directory.GetFiles(dir, "*." + extension))
            {
                ModelerReport r = new ModelerReport(fileName);
                list.Add(r);
            }
        }

        /// <summary>
        /// Gets the local reports available.
        /// </summary>
        /// <returns>A list of <see cref="ModelerReport"/> items.</returns>
        public static IList<ModelerReport> GetReports()
        {
            List<ModelerReport> reports = new List<ModelerReport>();
            string path = ReportsPath;
            // Reports with no usable folder give an empty list, never null.
            if (path != null)
            {
                AddReports(reports, path, "htm");
                AddReports(reports, path, "html");
                AddReports(reports, path, "txt");
            }

            return reports;
        }
    }
}
