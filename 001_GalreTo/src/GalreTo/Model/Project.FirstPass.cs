using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Xml;
using SytaRa.License;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Kinds of entries of the project's load log (the first argument of the load events).
    /// </summary>
    internal static class ProjectLogEntryKind
    {
        /// <summary>A trace entry: a node was read.</summary>
        public const int Trace = 0;
    }

    /// <summary>
    /// Nodes of the project element read by the first pass of the load.
    /// </summary>
    public sealed partial class Project
    {
        private int messageIndex;

        /// <summary>
        /// Reads a project-level message and adds it to the project's messages.
        /// </summary>
        void CreateMessage(XmlElement element)
        {
            Message message = new Message(this, messageIndex++, element);
            AllMessages.Add(message);
        }

        /// <summary>
        /// Reads a project-level culture element: the first one with a known name gives the
        /// project's culture when the project element sets none.
        /// </summary>
        void CreateCulture(XmlElement element)
        {
            if (culture != null)
                return;

            string name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "name", (string)null), true);
            if (name == null)
                return;

            try
            {
                culture = CultureInfo.GetCultureInfo(name);
            }
            catch (ArgumentException)
            {
                Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(Strings.GetString("Project_UnknownCulture"), name)));
            }
        }

        /// <summary>
        /// Gets a path under the program files folder (the 32-bit one when asked), or null when
        /// that folder is unknown.
        /// </summary>
        private static string GetBuildPath(bool programFilesX86, string relativePath)
        {
            if (relativePath == null)
                return null;

            string root = Environment.GetFolderPath(programFilesX86 ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
            if (string.IsNullOrEmpty(root))
                return null;

            return Path.Combine(root, relativePath);
        }

        /// <summary>
        /// Gets the signature of the editor that last saved the project (model attribute written by
        /// WriteAttributes), or null.
        /// </summary>
        /// <summary>
        /// Gets the nodes of the project by permanent model id (nodes register when attached).
        /// </summary>
        internal Dictionary<Guid, Node> PermanentNodes
        {
            get
            {
                if (_permanentNodes == null)
                    _permanentNodes = new Dictionary<Guid, Node>();
                return _permanentNodes;
            }
        }

        private Dictionary<Guid, Node> _permanentNodes;

        /// <summary>
        /// Gets the display name of the project: its default namespace.
        /// </summary>
        public string DisplayName
        {
            get { return this.DefaultNamespace; }
        }

        /// <summary>
        /// The project computes no dynamic defaults: every setting has its declared default.
        /// </summary>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// The nodes a multiple selection on the project offers: its entities.
        /// </summary>
        System.Collections.ICollection IMultiNodeSelector.GetSelectableNodes(object node)
        {
            return this.Entities;
        }

        public string EditorSignature
        {
            get { return XmlUtilities.GetAttribute(this.Element, Handler.GetValue<string>(2385, Assembly.GetExecutingAssembly()), (string)null); }
            set { XmlUtilities.SetAttribute(this.Element, Handler.GetValue<string>(2385, Assembly.GetExecutingAssembly()), value); }
        }

    }
}
