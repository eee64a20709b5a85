/*
 * Runs a configured command line as an external process during production and reports each start
 * setting, the captured output and the exit code through the Production event. All settings live
 * as attributes on a configuration XML element that Initialize or the IConfigurable.Element setter
 * supplies, so the properties read and write that element directly. The command line and working
 * directory are expanded with string.Format and split into file name and arguments once, then
 * cached until Reconfigure clears the cache. Produce reports every parameter first, then starts
 * the process, optionally collects standard output, and compares the exit code with
 * ExpectedExitCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    [Category("Utility Producers")]
    [DisplayName("Command Line Execution")]
    public class ExecProducer : IProducer, IProjectNode, IDataErrorInfo, IConfigurable, IFormattable, IDesignProducer,
                                    IHelpProvider, INodeInfo, IXmlLineInfo
    {
        /// <summary>
        /// Raised once for each reported parameter inside Produce, and again for the output and
        /// exit code after the process runs.
        /// </summary>
        public event Producer.OnProductionEventHandler Production;

        #region Configurable

        public void Initialize(Project project, Producer producer)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            Project = project;
            Producer = producer;
            // Every property accessor reads or writes this element, so Initialize must run before
            // any setting is used.
            _element = producer.GetChildConfigurationElement();
        }

        /// <summary>
        /// Clears the cached file name, arguments and working directory so that the next read of
        /// FileName, Arguments or WorkDir parses the current settings again.
        /// </summary>
        protected virtual void Reconfigure()
        {
            _fileName = null;
            _arguments = null;
            _workDir = null;
        }

        public virtual void Terminate()
        {
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public Project Project { get; private set; }

        [Browsable(false)]
        public Producer Producer { get; private set; }

        [DisplayName("Domain")]
        [ModelLevel(ModelLevel.ApplicationSettings)]
        [DefaultValue(null)]
        [Description("The domain to use when starting the process")]
        [Category("Identity")]
        public virtual string Domain
        {
            get { return XmlUtilities.GetAttribute(_element, "domain", null as string); }
            set { XmlUtilities.SetAttribute(_element, "domain", value); }
        }

        [ModelLevel(ModelLevel.ApplicationSettings)]
        [DefaultValue(null)]
        [Category("Identity")]
        [DisplayName("User Name")]
        [Description("The user name to use when starting the process")]
        public virtual string UserName
        {
            get { return XmlUtilities.GetAttribute(_element, "userName", null as string); }
            set { XmlUtilities.SetAttribute(_element, "userName", value); }
        }

        [Category("Identity")]
        [DefaultValue(null)]
        [DisplayName("Password")]
        [Description("The user password to use when starting the process")]
        [ModelLevel(ModelLevel.ApplicationSettings)]
        public virtual string Password
        {
            get { return XmlUtilities.GetAttribute(_element, "password", null as string); }
            set { XmlUtilities.SetAttribute(_element, "password", value); }
        }


        [DisplayName("Command Line")]
        [DefaultValue(null)]
        [Category("Production")]
        [Description("The command line to execute.")]
        [ModelLevel(ModelLevel.ProjectSettings)]
        public virtual string CommandLine
        {
            // The stored text is a composite format string: {0} becomes Project.DefaultNamespace,
            // {1} the Project and {2} this producer, expanded in LoadArgs.
            get { return XmlUtilities.GetAttribute(_element, "commandLine", null as string); }
            set
            {
                XmlUtilities.SetAttribute(_element, "commandLine", value);
                // The parsed file name and arguments are cached, so a new command line must drop
                // that cache; setters for settings that Produce reads directly do not need this.
                Reconfigure();
            }
        }

        [DefaultValue(null)]
        [Category("Production")]
        [DisplayName("Working Directory")]
        [Description("The initial directory for the process to be started.")]
        [ModelLevel(ModelLevel.ProjectSettings)]
        public virtual string WorkingDirectory
        {
            get { return XmlUtilities.GetAttribute(_element, "workingDirectory", null as string); }
            set
            {
                XmlUtilities.SetAttribute(_element, "workingDirectory", value);
                Reconfigure();
            }
        }

        [DisplayName("Redirect Output")]
        [Category("Production")]
        [DefaultValue(true)]
        [Description("Determines if process output must be redirected.")]
        [ModelLevel(ModelLevel.ApplicationSettings)]
        public virtual bool RedirectOutput
        {
            get { return XmlUtilities.GetAttribute(_element, "redirectOutput", true); }
            // Booleans are stored as lowercase "true" or "false" text in the attribute.
            set { XmlUtilities.SetAttribute(_element, "redirectOutput", value.ToString().ToLowerInvariant()); }
        }

        [Category("Production")]
        [DefaultValue(false)]
        [DisplayName("Use Shell Execute")]
        [Description("Determines whether to use the operating system shell to start the process.")]
        [ModelLevel(ModelLevel.ApplicationSettings)]
        public virtual bool UseShellExecute
        {
            get { return XmlUtilities.GetAttribute(_element, "useShellExecute", false); }
            set { XmlUtilities.SetAttribute(_element, "useShellExecute", value.ToString().ToLowerInvariant()); }
        }

        [ModelLevel(ModelLevel.ApplicationSettings)]
        [Category("Production")]
        [DisplayName("Create No Window")]
        [Description("Determines whether to start the process in a new window.")]
        [DefaultValue(false)]
        public virtual bool CreateNoWindow
        {
            get { return XmlUtilities.GetAttribute(_element, "createNoWindow", false); }
            set { XmlUtilities.SetAttribute(_element, "createNoWindow", value.ToString().ToLowerInvariant()); }
        }

        [Category("Production")]
        [DisplayName("Expected Exit Code")]
        [Description("Defines the expected process exit code. If the process exit code is not equals to this value, " +
                     "the producer will throw an error. If the expected exit code is set to -1, the process exit code will not be computed.")]
        [ModelLevel(ModelLevel.ApplicationSettings)]
        [DefaultValue(0)]
        public virtual int ExpectedExitCode
        {
            // A negative value turns off the exit-code check: Produce then neither waits for the
            // process nor compares its code.
            get { return XmlUtilities.GetAttribute(_element, "expectedExitCode", 0); }
            set { XmlUtilities.SetAttribute(_element, "expectedExitCode", value.ToString()); }
        }

        [ModelLevel(ModelLevel.ApplicationSettings)]
        [Category("Production")]
        [DisplayName("Load User Profile")]
        [Description("Determines whether the Windows user profile is to be loaded from the registry.")]
        [DefaultValue(false)]
        public virtual bool LoadUserProfile
        {
            get { return XmlUtilities.GetAttribute(_element, "loadUserProfile", false); }
            set { XmlUtilities.SetAttribute(_element, "loadUserProfile", value.ToString().ToLowerInvariant()); }
        }

        [ModelLevel(ModelLevel.ApplicationSettings)]
        [Category("Production")]
        [DisplayName("Window Style")]
        [Description("Determines the window state to use when the process is started.")]
        [DefaultValue(ProcessWindowStyle.Normal)]
        public virtual ProcessWindowStyle WindowStyle
        {
            get { return XmlUtilities.GetAttribute(_element, "windowStyle", ProcessWindowStyle.Normal); }
            set { XmlUtilities.SetAttribute(_element, "windowStyle", value.ToString()); }
        }

        #endregion

        #region Args

        private void LoadArgs()
        {
            // A non-null file name marks the cache as filled. If the command line is empty, the
            // method returns before setting anything, so the fields stay null.
            if (_fileName != null)
            {
                return;
            }

            string commandLine = ConvertUtilities.Nullify(CommandLine, true);
            if (commandLine == null)
            {
                return;
            }

            // Because this producer implements IFormattable, a placeholder such as
            // {2:Element[@domain]} is passed to ToString(format, provider) and pulls an attribute
            // of the configuration element into the command line.
            commandLine = string.Format(commandLine, Project.DefaultNamespace, Project, this);

            int i;
            // A leading quote marks a quoted file name, so paths containing spaces can be given.
            // For "C:\tools\gen.exe" -x the file name is C:\tools\gen.exe and the arguments are
            // -x.
            if (commandLine[0] == '"')
            {
                i = commandLine.IndexOf('"', 1);
                if (i < 0)
                {
                    // With no closing quote, the opening quote is dropped and the rest is split at
                    // the first whitespace below.
                    commandLine = commandLine.Substring(1);
                }
                else
                {
                    _fileName = ConvertUtilities.Nullify(commandLine.Substring(1, i - 1), true);
                    if (_fileName != null)
                    {
                        // If the quoted part is blank, _fileName stays null and the whole string
                        // falls through to the whitespace split.
                        _arguments = ConvertUtilities.Nullify(commandLine.Substring(i + 1), true);
                    }
                }
            }

            if (_fileName == null)
            {
                // The split happens at the first space, tab or line break. The search starts at
                // index 1, so the first character never counts as a separator. For cmd /c
                // build.bat the file name is cmd and the arguments are /c build.bat; a command
                // with no whitespace becomes the file name with no arguments.
                i = commandLine.IndexOfAny(new char[] {' ', '\t', '\n', '\r'}, 1);
                if (i < 0)
                {
                    _fileName = commandLine;
                }
                else
                {
                    _fileName = ConvertUtilities.Nullify(commandLine.Substring(0, i), true);
                    _arguments = ConvertUtilities.Nullify(commandLine.Substring(i + 1), true);
                }
            }

            _workDir = WorkingDirectory;
            if (_workDir != null)
            {
                // The working directory takes the same placeholders as the command line.
                _workDir = string.Format(_workDir, Project.DefaultNamespace, Project, this);
            }
        }

        private string _fileName;
        private string _arguments;
        private string _workDir;

        /// <summary>
        /// FileName, Arguments and WorkDir each run LoadArgs first, so whichever is read first
        /// fills all three cached values.
        /// </summary>
        private string FileName
        {
            get
            {
                LoadArgs();
                return _fileName;
            }
        }

        private string Arguments
        {
            get
            {
                LoadArgs();
                return _arguments;
            }
        }

        private string WorkDir
        {
            get
            {
                LoadArgs();
                return _workDir;
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Collects messages from the overridable Validate. It returns null when none are found, or
        /// the messages joined by new lines otherwise, which is the IDataErrorInfo convention for
        /// "no error".
        /// </summary>
        private string Validate(string memberName)
        {
            List<string> errors = new List<string>();
            Validate(errors, memberName);
            if (errors.Count == 0)
            {
                return null;
            }

            return ConvertUtilities.Concatenate(errors, Environment.NewLine);
        }

        string IDataErrorInfo.Error
        {
            // A null member name asks for validation of the whole object.
            get { return Validate(null); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return Validate(columnName); }
        }

        /// <summary>
        /// Only CommandLine is checked. A member name that is empty or equals "CommandLine"
        /// triggers the check, and any other name yields no errors.
        /// </summary>
        protected virtual void Validate(IList<string> errors, string memberName)
        {
            if (string.IsNullOrEmpty(memberName) || memberName == "CommandLine")
            {
                if (string.IsNullOrEmpty(CommandLine))
                {
                    errors.Add(Resources.SR.GetString("validationMandatoryPropertyValue", "Command Line"));
                }
            }
        }

        #endregion

        #region Producers

        protected virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            // The null check lets Produce run with no subscribers.
            if (Production != null)
            {
                Production(sender, e);
            }
        }

        public virtual void Produce()
        {
            // All parameters are reported before the command line is checked, so even a failing
            // run logs its settings. Optional identity values are reported only when set.
            OnProduction(this, ProductionEventArgs.CreateParameterValue("Arguments", Arguments));
            OnProduction(this, ProductionEventArgs.CreateParameterValue("CreateNoWindow", CreateNoWindow));
            if (Domain != null)
            {
                OnProduction(this, ProductionEventArgs.CreateParameterValue("Domain", Domain));
            }

            OnProduction(this, ProductionEventArgs.CreateParameterValue("ExpectedExitCode", ExpectedExitCode));
            OnProduction(this, ProductionEventArgs.CreateParameterValue("FileName", FileName));
            OnProduction(this, ProductionEventArgs.CreateParameterValue("LoadUserProfile", LoadUserProfile));
            if (Password != null)
            {
                // The password is reported as a fixed mask, never as its real value.
                OnProduction(this, ProductionEventArgs.CreateParameterValue("Password", "********"));
            }

            OnProduction(this, ProductionEventArgs.CreateParameterValue("RedirectOutput", RedirectOutput));
            if (UserName != null)
            {
                OnProduction(this, ProductionEventArgs.CreateParameterValue("UserName", UserName));
            }

            OnProduction(this, ProductionEventArgs.CreateParameterValue("UseShellExecute", UseShellExecute));
            OnProduction(this, ProductionEventArgs.CreateParameterValue("WindowStyle", WindowStyle));
            if (WorkDir != null)
            {
                OnProduction(this, ProductionEventArgs.CreateParameterValue("WorkingDirectory", WorkDir));
            }

            // A missing command line is a hard failure here, whereas Validate only reports it as a
            // message.
            if (string.IsNullOrEmpty(CommandLine))
            {
                throw new CodeFluentException(Resources.SR.GetString("execProducerCommandLine"));
            }

            System.Diagnostics.Process process = new Process();
            process.StartInfo.FileName = FileName;
            process.StartInfo.UseShellExecute = UseShellExecute;
            process.StartInfo.CreateNoWindow = CreateNoWindow;
            process.StartInfo.Arguments = Arguments;
            if (WorkDir != null)
            {
                process.StartInfo.WorkingDirectory = WorkDir;
            }
            // Domain is copied even when null, while UserName is assigned only when present.
            process.StartInfo.Domain = Domain;
            if (UserName != null)
            {
                process.StartInfo.UserName = UserName;
            }
            process.StartInfo.LoadUserProfile = LoadUserProfile;
            process.StartInfo.WindowStyle = WindowStyle;
            if (Password != null)
            {
                // ProcessStartInfo.Password takes a SecureString, so the stored text is copied
                // into one character by character.
                process.StartInfo.Password = new SecureString();
                foreach (char c in Password)
                {
                    process.StartInfo.Password.AppendChar(c);
                }
            }

            // Output is redirected only on request; otherwise StandardOutput must not be read,
            // which the matching check after Start keeps in step.
            if (RedirectOutput)
            {
                process.StartInfo.RedirectStandardOutput = true;
            }

            process.Start();

            if (RedirectOutput)
            {
                StringBuilder sb = new StringBuilder();
                // ReadLine returns null only at end of stream, so the loop reads all output until
                // the process closes its standard output. Reading it in full before WaitForExit
                // keeps the child from blocking on a full pipe. The text is then reported as one
                // "Output" parameter.
                while (true)
                {
                    string line = process.StandardOutput.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    sb.AppendLine(line);
                }
                OnProduction(this, ProductionEventArgs.CreateParameterValue("Output", sb.ToString()));
            }

            if (ExpectedExitCode >= 0)
            {
                int exitCode;
                try
                {
                    // The wait ensures the process has finished before ExitCode is read. If no
                    // process is associated, these calls throw, and that case is then reported
                    // as "Undetermined" instead of as a failure.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                catch
                {
                    exitCode = -1;
                }

                // A negative code, whether from the catch or from the process itself, is reported
                // as "Undetermined" and ends Produce without raising an error.
                if (exitCode < 0)
                {
                    OnProduction(this, ProductionEventArgs.CreateParameterValue("ProcessExitCode", "Undetermined"));
                    return;
                }

                OnProduction(this, ProductionEventArgs.CreateParameterValue("ProcessExitCode", exitCode));

                // For example, with ExpectedExitCode 0 and an exit code of 2, the code 2 is
                // reported and then an exception carrying 2 and 0 is thrown.
                if (exitCode != ExpectedExitCode)
                {
                    throw new CodeFluentException(Resources.SR.GetString("execProducerFailed", exitCode, ExpectedExitCode));
                }
            }
            else
            {
                // This branch runs when ExpectedExitCode is negative; the process is left running
                // without being waited on.
                OnProduction(this, ProductionEventArgs.CreateParameterValue("ProcessExitCode", "Undefined"));
            }
        }

        #endregion

        #region Xml

        private System.Xml.XmlElement _element;

        System.Xml.XmlElement IConfigurable.Element
        {
            get { return _element; }
            set
            {
                // Assigning the same element again is ignored, so the cached command-line parse
                // survives. A different element clears that cache through Reconfigure.
                if (_element == value)
                {
                    return;
                }

                _element = value;

                Reconfigure();
            }
        }

        #endregion

        #region IFormattable Membres

        /// <summary>
        /// Supports the {2:...} placeholders used in the command line and working directory. An
        /// empty format falls back to object.ToString, an Element[...] format reads from the
        /// configuration element, and any other format goes to ConvertUtilities.Format.
        /// </summary>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            if (format.StartsWith("Element[") && format.EndsWith("]") && _element != null)
            {
                // The text between "Element[" and the closing bracket is used as an XPath
                // expression. For Element[@domain], 8 characters are cut from the front and 1 from
                // the end, leaving @domain.
                string attributeName = format.Substring(8, format.Length - 8 - 1);

                try
                {
                    XmlNode val = _element.SelectSingleNode(attributeName);
                    if (val == null)
                    {
                        // A path that matches nothing expands to an empty string, so an unset
                        // attribute vanishes from the command line.
                        return string.Empty;
                    }

                    return val.Value;
                }
                catch
                {
                    // If the XPath evaluation throws, the placeholder text is returned unchanged,
                    // which leaves it visible in the produced command line.
                    return "Element[" + attributeName + "]";
                }
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        #region IHelpProvider Membres

        string IHelpProvider.GetHelpUrl(object node)
        {
            return "StandardProducers_ExecProducer.html";
        }

        #endregion

        #region IDesignProducer Members

        IEnumerable<string> IDesignProducer.GetReferences(IDictionary<string, object> context)
        {
            yield break;
        }

        Version IDesignProducer.TargetFrameworkVersion
        {
            // This producer emits no code, so it reports version 0.0 and, below, no references and
            // no design menus.
            get { return new Version(0, 0); }
        }

        IEnumerable<IDesignProducerMenu> IDesignProducer.EnumerateMenus(IServiceProvider serviceProvider,
                                                                        IDictionary<string, object> context)
        {
            yield break;
        }


        bool IDesignProducer.ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context,
                                         int index)
        {
            return false;
        }

        #endregion

        #region INodeInfo Membres

        System.Guid INodeInfo.Id
        {
            get
            {
                // Identity and file path come from the owning Producer. Before Initialize they are
                // Guid.Empty and null.
                if (Producer != null)
                {
                    return ((INodeInfo) Producer).Id;
                }

                return Guid.Empty;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                if (Producer != null)
                {
                    return ((INodeInfo) Producer).FilePath;
                }
                return null;
            }
        }

        public bool HasLineInfo()
        {
            // Line information is looked up through Node.GetNodeInfo rather than the local
            // element. Both LineNumber and LinePosition return 0 when no node info exists or it
            // carries no line data.
            INodeInfo nodeInfo = Node.GetNodeInfo(this);
            return nodeInfo != null && ((IXmlLineInfo) nodeInfo).HasLineInfo();
        }

        public int LineNumber
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                if (nodeInfo == null || !((IXmlLineInfo) nodeInfo).HasLineInfo())
                {
                    return 0;
                }

                return ((IXmlLineInfo) nodeInfo).LineNumber;
            }
        }

        public int LinePosition
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                if (nodeInfo == null || !((IXmlLineInfo) nodeInfo).HasLineInfo())
                {
                    return 0;
                }

                return ((IXmlLineInfo) nodeInfo).LinePosition;
            }
        }

        #endregion
    }
}
