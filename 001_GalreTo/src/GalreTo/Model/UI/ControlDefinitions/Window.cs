/*
 * Control definition for a titled window, built by ControlDefinition.Create through reflection.
 * Its title comes from the title attribute, or from Name when that attribute is absent. The title
 * feeds both the Key and the ordering between windows.
 */
namespace GalreTo.Model.UI.ControlDefinitions
{
    using System.Xml;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;
    using System.ComponentModel;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Naming;

    public class Window : ControlDefinition
    {
        #region Constructors

        protected Window(Application application, int index, XmlElement element)
            : base(application, index, element)
        {
        }

        #endregion

        #region Properties

        public override string Key
        {
            // Appending the title gives windows of one type distinct keys: ClrFullTypeName
            // "A.Page" with title "Home" gives "A.Page.Home".
            get { return base.Key + "." + this.Title; }
        }
        
        public bool IsMaster
        {
            get { return this is MasterWindow; }
        }

        public bool IsContent
        {
            get { return this is ContentWindow; }
        }

        [Category("UI")]
        public string Title
        {
            get
            {                
                // Name is the default when there is no title attribute. If Nullify with true
                // returns null, the missing title is reported through Project.Throw.
                string title = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "title", this.Name), true);

                if (title == null)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, UIResources.Format("MissingWindowAttribute", Node.GetElementTrace(Element))));
                }

                return title;
            }
        }

        #endregion

        /// <summary>
        /// Two windows compare by title alone; against any other object the base
        /// namespace-then-name order applies.
        /// </summary>
        public override int CompareTo(object obj)
        {
            Window definition = obj as Window;

            if (definition == null)
            {
                return base.CompareTo(obj);
            }
            
            return this.Title.CompareTo(definition.Title);
        }
    }
}
