using System.Reflection;
using System.Xml;
using GalreTo.Model.Common;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Load steps the project calls whose bodies are not in the tree. Each does what can be told
    /// from its callers; where nothing is left to do in this build, the doc says so.
    /// </summary>
    public sealed partial class Project
    {
        /// <summary>
        /// This build defines no automatic complex types: nothing to load.
        /// </summary>
        private void LoadAutoComplexTypes()
        {
        }

        /// <summary>
        /// This build defines no automatic complex types: nothing to create.
        /// </summary>
        private void CreateAutoComplexTypes()
        {
        }

        /// <summary>
        /// Directory entities get their methods from AddDirectoryMethods; they have no values to
        /// create.
        /// </summary>
        private void CreateDirectoryValues()
        {
        }

        /// <summary>
        /// Rules are instances of their configured type (Rule.Instance); no rule class is created.
        /// </summary>
        private void CreateRuleClasses()
        {
        }

        /// <summary>
        /// Project rules are created from their elements later in the load (CreateRule); nothing
        /// is loaded here.
        /// </summary>
        private void LoadRules()
        {
        }

        /// <summary>
        /// Class and management elements have no node in this build: they are reported like any
        /// other element the project can't load.
        /// </summary>
        private void CreateClass(XmlElement element)
        {
            ReportUnsupportedElement(element);
        }

        private void CreateManagement(XmlElement element)
        {
            ReportUnsupportedElement(element);
        }

        private void ReportUnsupportedElement(XmlElement element)
        {
            Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(Handler.GetValue<string>(1968, Assembly.GetExecutingAssembly()), element.Name, element.CloneNode(false).OuterXml)));
        }

        /// <summary>
        /// Builds the relations of every entity's properties, then checks and resolves them.
        /// </summary>
        private void LoadEntityRelations()
        {
            PrepareEntities();
            RelateEntities();
        }
    }
}
