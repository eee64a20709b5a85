using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// VisualStudio project updater.
    /// </summary>
    public sealed class VisualStudioProjectUpdater
    {
        readonly XmlElement _element;
        readonly Project _project;
        readonly Producer _producer;
        string _projectPath;
        bool? _logUpdates;
        bool? _removeUnused;
        static readonly XmlNamespaceManager _msb;
        readonly string _id;
        DistinctDictionary<string> _compileExtensions;
        DistinctDictionary<string> _embeddedResourceExtensions;


        static VisualStudioProjectUpdater()
        {
            _msb = new XmlNamespaceManager(new NameTable());
            _msb.AddNamespace("msb", "http://schemas.microsoft.com/developer/msbuild/2003");
        }

        /// <summary>
        /// Create an instance of the VisualStudioProjectUpdater class.
        /// </summary>
        /// <param name="project">Project parent.</param>
        /// <param name="producer">Producer walker.</param>
        /// <param name="id">producer id.</param>
        /// <param name="configurationElement">Configuration element.</param>
        public VisualStudioProjectUpdater(Project project, Producer producer, string id, XmlElement configurationElement)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            _project = project;
            _element = configurationElement;
            _producer = producer;

            if (this.ProjectPath == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(id))
            {
                if (_producer == null)
                {
                    throw new ArgumentNullException("id");
                }

                if (string.IsNullOrEmpty(_producer.Name))
                {
                    throw new CodeFluentCodeDomProducerException(Resources.SR.GetString("producerMustHaveAName", _producer.Element.OuterXml));                                
                }

                _id = _producer.Name;
            }
            else
            {
                _id = id;
            }

            // avoid collision when we check in the xml for attribute: Producer="id"
            _id = ConvertUtilities.EscapeXml(_id);
        }

        /// <summary>
        /// Project path.
        /// </summary>
        public string ProjectPath
        {
            get
            {
                if (_projectPath == null && this.Element != null)
                {
                    _projectPath = XmlUtilities.GetAttribute<string>(this.Element, "visualStudioProjectTargetPath", null);

                    if (_projectPath != null)
                    {
                        // every additional format argument must appear in this list!

                        string projectConfigurationRelativePath = this.Project.DefaultNamespace;

                        if (_producer != null)
                        {
                            CodeDomBaseProducer baseProducer = _producer.Instance as CodeDomBaseProducer;

                            if (baseProducer != null)
                            {
                                projectConfigurationRelativePath = Path.GetFileNameWithoutExtension(baseProducer.OutputName);  
                            }
                        }

                        _projectPath = string.Format(CultureInfo.CurrentCulture, _projectPath,
                            this.Project.DefaultNamespace,                          // {0}
                            projectConfigurationRelativePath,                       // {1}
                            _producer != null ? _producer.Name : string.Empty // {2} - producer name, or empty without a producer
                        );

                        _projectPath = BaseProducer.GetFullRelativeDirectoryPath(this.Project, _projectPath, true);
                    }
                }

                return _projectPath;
            }
            set
            {
                _projectPath = value;

                if (_projectPath != null)
                {
                    _projectPath = BaseProducer.GetFullRelativeDirectoryPath(this.Project, _projectPath, true);
                }
            }
        }

        /// <summary>
        /// Remove unused files.
        /// </summary>
        public bool RemoveUnused
        {
            get
            {
                if (_removeUnused != null)
                {
                    return (bool)_removeUnused;
                }

                if (this.Element != null)
                {
                    _removeUnused = XmlUtilities.GetAttribute<bool>(this.Element, "visualStudioProjectRemoveUnused", true);

                    return (bool)_removeUnused;
                }

                return true;
            }
            set
            {
                _removeUnused = value;
            }
        }

        /// <summary>
        /// Log files updates.
        /// </summary>
        public bool LogUpdates
        {
            get
            {
                if (_logUpdates != null)
                {
                    return (bool)_logUpdates;
                }

                if (this.Element != null)
                {
                    _logUpdates = XmlUtilities.GetAttribute<bool>(this.Element, "visualStudioProjectLogUpdates", false);

                    return (bool)_logUpdates;
                }

                return false;
            }
            set
            {
                _logUpdates = value;
            }
        }
        
        void CreateLogFile(DistinctDictionary<string> existingFiles, DistinctDictionary<string> neededFiles, DistinctDictionary<string> addFiles, DistinctDictionary<string> removeFiles)
        {
            if (existingFiles == null)
            {
                throw new ArgumentNullException("existingFiles");
            }

            if (neededFiles == null)
            {
                throw new ArgumentNullException("neededFiles");
            }

            if (addFiles == null)
            {
                throw new ArgumentNullException("addFiles");
            }

            if (removeFiles == null)
            {
                throw new ArgumentNullException("removeFiles");
            }

            if (!this.LogUpdates)
            {
                return;
            }

            // WrapSharingViolations variables
            string contents = "------------------------------------------------------------------------------" + Environment.NewLine +
                    "<auto-generated>" + Environment.NewLine +
                    "    This code was generated by a tool." + Environment.NewLine +
                    "    Runtime Version:" + Environment.Version + Environment.NewLine + Environment.NewLine +
                    "    Changes to this file may cause incorrect behavior and will be lost if" + Environment.NewLine +
                    "    the code is regenerated." + Environment.NewLine +
                    "</auto-generated>" + Environment.NewLine +
                    "------------------------------------------------------------------------------" + Environment.NewLine +
                    Environment.NewLine +
                    "***** GalreTo Log File (" + DateTime.Now + ")  *****" + Environment.NewLine;

            string log = Path.ChangeExtension(this.ProjectPath, ".log");

            try
            {
                IOUtilities.WrapSharingViolations(() =>
                {
                    using (StreamWriter writer = new StreamWriter(log, true))
                    {
                        writer.Write(contents);

                        writer.WriteLine("Detected " + existingFiles.Count + " declared GalreTo generated file(s) in '" + this.ProjectPath + "'");

                        foreach (string file in existingFiles)
                        {
                            writer.WriteLine(" " + file);
                        }

                        writer.WriteLine("Detected " + neededFiles.Count + " needed GalreTo generated file(s)");

                        foreach (string file in neededFiles)
                        {
                            writer.WriteLine(" " + file);
                        }

                        if (addFiles.Count == 0 && removeFiles.Count == 0)
                        {
                            writer.WriteLine();
                            writer.WriteLine("No changes needed.");
                            return;
                        }

                        if (addFiles.Count > 0)
                        {
                            writer.WriteLine();
                            writer.WriteLine("Detected " + addFiles.Count + " file(s) to add to '" + this.ProjectPath + "'");

                            foreach (string file in addFiles)
                            {
                                writer.WriteLine(" " + file);
                            }
                        }

                        if (removeFiles.Count > 0)
                        {
                            writer.WriteLine();
                            writer.WriteLine("Detected " + removeFiles.Count + " file(s) to remove from '" + this.ProjectPath + "'");

                            foreach (string file in removeFiles)
                            {
                                writer.WriteLine(" " + file);
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                GalreToRuntimeException sex = IOUtilities.GetSharingViolationException(log, ex);

                if (sex == null)
                {
                    throw;
                }

                throw sex;
            }

            if (_producer != null)
            {
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(log, "VisualStudioProjectLog"));
            }
        }

        DistinctDictionary<string> AnalyzeProjectFile(out XmlDocument doc)
        {
            DistinctDictionary<string> filenames = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);

            doc = new XmlDocument();
            doc.XmlResolver = null;

            try
            {
                doc.Load(this.ProjectPath);
            }
            catch (Exception ex)
            {
                throw new CodeFluentCodeDomProducerException(Resources.SR.GetString("invalidVSProjectPath", this.ProjectPath), ex);
            }

            string directory = Path.GetDirectoryName(this.ProjectPath);

            foreach (XmlNode node in doc.SelectNodes("msb:Project/msb:ItemGroup/msb:*/msb:AutoGen/msb:GalreTo[@producer='" + _id + "']/../..", _msb))
            {
                XmlElement element = node as XmlElement;

                if (element != null)
                {
                    string relative = XmlUtilities.GetAttribute<string>(element, "Include", null);

                    if (relative != null)
                    {
                        filenames.Add(Path.Combine(directory, relative));
                    }
                }
            }

            return filenames;
        }

        /// <summary>
        /// Compile extensions.
        /// </summary>
        public DistinctDictionary<string> CompileExtensions
        {
            get
            {
                if (_compileExtensions == null)
                {
                    _compileExtensions = ConvertUtilities.SplitToDistinctDictionary(XmlUtilities.GetAttribute<string>(this.Element, "visualStudioCompileExtensions", ".cs,.vb"), StringComparer.CurrentCultureIgnoreCase, ',');
                }

                return _compileExtensions;
            }
        }

        /// <summary>
        /// Embedded resource extensions.
        /// </summary>
        public DistinctDictionary<string> EmbeddedResourceExtensions
        {
            get
            {
                if (_embeddedResourceExtensions == null)
                {
                    _embeddedResourceExtensions = ConvertUtilities.SplitToDistinctDictionary(XmlUtilities.GetAttribute<string>(this.Element, "visualStudioEmbeddedResourceExtensions", ".resx,.gif,.bmp,.ico,.png,.jpg,.jpeg,.htm,.html,.css,.js"), StringComparer.CurrentCultureIgnoreCase, ',');
                }

                return _embeddedResourceExtensions;
            }
        }

        XmlElement CreateGalreToCompileElement(XmlDocument doc, string path)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            string root = Path.GetDirectoryName(this.ProjectPath);

            string relative = IOUtilities.PathMakeRelative(Path.Combine(root, "dummy"), path);

            string nodeName;

            string extension = Path.GetExtension(path);

            if (this.CompileExtensions.Contains(extension))
            {
                nodeName = "Compile";
            }
            else if (this.EmbeddedResourceExtensions.Contains(extension))
            {
                nodeName = "EmbeddedResource";
            }
            else
            {
                nodeName = "None";
            }
            
            XmlElement element = doc.CreateElement(null, nodeName, "http://schemas.microsoft.com/developer/msbuild/2003");

            element.SetAttribute("Include", relative);
            
            XmlElement auto = doc.CreateElement(null, "AutoGen", "http://schemas.microsoft.com/developer/msbuild/2003");

            element.AppendChild(auto);

            auto.InnerText = "True";

            XmlElement cf = doc.CreateElement(null, "GalreTo", "http://schemas.microsoft.com/developer/msbuild/2003");

            cf.InnerText = "True";

            cf.SetAttribute("producer", _id);

            auto.AppendChild(cf);

            return element;
        }

        void UpdateProjectFile(XmlDocument doc, IEnumerable<string> addFiles, IEnumerable<string> removeFiles)
        {
            bool save = false;

            XmlElement docElement = doc.SelectSingleNode("/msb:Project", _msb) as XmlElement;

            if (docElement == null)
            {
                throw new CodeFluentCodeDomProducerException(Resources.SR.GetString("wrongVSProjectFile", this.ProjectPath));
            }

            string directory = Path.GetDirectoryName(this.ProjectPath);
            
            XmlElement root = docElement.SelectSingleNode("msb:ItemGroup/msb:Compile/..", _msb) as XmlElement;

            if (root == null)
            {
                root = doc.CreateElement("msb", "ItemGroup", "http://schemas.microsoft.com/developer/msbuild/2003");

                docElement.AppendChild(root);
            }

            foreach (string path in addFiles)
            {
                root.AppendChild(CreateGalreToCompileElement(doc, path));
                save = true;
            }

            if (this.RemoveUnused)
            {
                foreach (XmlNode node in root.SelectNodes("msb:*/msb:AutoGen/msb:GalreTo/../..", _msb))
                {
                    XmlElement element = node as XmlElement;

                    if (element != null)
                    {
                        string rel = XmlUtilities.GetAttribute<string>(element, "Include", null);

                        if (rel != null)
                        {
                            foreach (string path in removeFiles)
                            {
                                string relative = IOUtilities.PathMakeRelative(Path.Combine(directory, "dummy"), path);

                                if (string.Compare(rel, relative, true, this.Project.Culture) == 0)
                                {
                                    element.ParentNode.RemoveChild(element);
                                    save = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (save)
            {
                // WrapSharingViolations variables
                string tempXml = Path.ChangeExtension(this.ProjectPath, "._cf_bak");

                doc.Save(tempXml);
                
                BaseProducer.PathUnprotect(this.ProjectPath, _producer != null ? _producer.Instance as BaseProducer : null);

                try
                {
                    IOUtilities.WrapSharingViolations(() =>
                        {
                            File.Copy(tempXml, this.ProjectPath, true);
                        });
                }
                catch (Exception ex)
                {
                    GalreToRuntimeException sex = IOUtilities.GetSharingViolationException(this.ProjectPath, ex);

                    if (sex == null)
                    {
                        throw;
                    }

                    throw sex;
                }

                File.Delete(tempXml);

                if (_producer != null)
                {
                    _producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(this.ProjectPath, "VisualStudioProject"));
                }
            }
        }

        /// <summary>
        /// Update the VisualStudio project file with the given filenames.
        /// </summary>
        /// <param name="fileNames">Filenames to update.</param>
        public void Update(string[] fileNames)
        {
            if (fileNames == null)
            {
                throw new ArgumentNullException("fileNames");
            }

            if (this.ProjectPath == null)
            {
                return;
            }

            List<string> paths = new List<string>();

            string directory = Path.GetDirectoryName(this.ProjectPath);

            foreach (string fileName in fileNames)
            {
                if (!Path.IsPathRooted(fileName))
                {
                    paths.Add(Path.Combine(directory, fileName));
                }
                else
                {
                    paths.Add(fileName);
                }
            }

            XmlDocument doc;

            DistinctDictionary<string> existingFiles = AnalyzeProjectFile(out doc);

            DistinctDictionary<string> neededFiles = new DistinctDictionary<string>(paths.ToArray());

            DistinctDictionary<string> addFiles = new DistinctDictionary<string>();

            DistinctDictionary<string> removeFiles = new DistinctDictionary<string>();
            
            foreach (string existing in existingFiles)
            {
                if (!neededFiles.Contains(existing))
                {
                    removeFiles.Add(existing);
                }
            }

            foreach (string needed in neededFiles)
            {
                if (!existingFiles.Contains(needed))
                {
                    addFiles.Add(needed);
                }
            }

            if (_producer != null)
            {
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.ExistingFilesCount", existingFiles.Count));
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.NeededFilesCount", neededFiles.Count));
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.AddFilesCount", addFiles.Count));
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.RemoveFilesCount", removeFiles.Count));
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.CompileExtensions", ConvertUtilities.Concatenate(this.CompileExtensions.ToArray(), ",")));
                _producer.OnInstanceProduction(this, ProductionEventArgs.CreateParameterValue("VSPU.EmbeddedResourceExtensions", ConvertUtilities.Concatenate(this.EmbeddedResourceExtensions.ToArray(), ",")));
            }

            CreateLogFile(existingFiles, neededFiles, addFiles, removeFiles);

            UpdateProjectFile(doc, addFiles, removeFiles);
        }

        /// <summary>
        /// Parent project.
        /// </summary>
        public Project Project
        {
            get
            {
                return _project;
            }
        }

        /// <summary>
        /// .config element in GalreToConfiguration.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return _element;
            }
        }
    }
}
