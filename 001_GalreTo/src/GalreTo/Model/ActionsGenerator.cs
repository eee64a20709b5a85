/*
 * Holds the context an action generator works on (a body, plus a view, a view property or a
 * method) and works out the owning entity from whichever of these is set. The publish flag,
 * description and namespace prefix are fixed at construction, since their setters are private.
 * Body, View, ViewProperty and Method are assigned afterwards by code in the same assembly.
 * Subclasses call AppendDescription to write the description, wrapped in two looked-up strings,
 * into the text they are building.
 */
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Model.Code;

namespace GalreTo.Model
{
    internal abstract class ActionsGenerator : VisualGenerator
    {
        private Body _body;
        private ViewProperty _viewProperty;
        private Method _method;
        private View _view;
        private bool _notPublish;
        private string _description;
        private string _prefixNamespace;

        protected ActionsGenerator(bool notPublish, string description, string prefixNamespace)
        {
            NotPublish = notPublish;
            Description = description;
            PrefixNamespace = prefixNamespace;
        }

        public Body Body
        {
            get { return _body; }
            internal set { _body = value; }
        }

        /// <summary>
        /// Checks View first, then ViewProperty through its owning View, then Method. If none of
        /// the three is set, Method is null and the final line throws NullReferenceException.
        /// </summary>
        public Entity Entity
        {
            get
            {
                if (View != null)
                    return View.Entity;

                if (ViewProperty != null)
                    return ViewProperty.View.Entity;

                return Method.Entity;
            }
        }

        public ViewProperty ViewProperty
        {
            get { return _viewProperty; }
            internal set { _viewProperty = value; }
        }

        public Method Method
        {
            get { return _method; }
            internal set { _method = value; }
        }

        public View View
        {
            get { return _view; }
            internal set { _view = value; }
        }

        public bool NotPublish
        {
            get { return _notPublish; }
            private set { _notPublish = value; }
        }

        public string Description
        {
            get { return _description; }
            private set { _description = value; }
        }

        public string PrefixNamespace
        {
            get { return _prefixNamespace; }
            private set { _prefixNamespace = value; }
        }
        
        /// <summary>
        /// Writes nothing when Description is null or empty, so no empty wrapper pair appears in
        /// the output. Otherwise the description is placed between the strings returned for keys
        /// 2189 and 626.
        /// </summary>
        protected void AppendDescription(StringBuilder builder)
        {
            if (!string.IsNullOrEmpty(Description))
            {
                builder.Append(SytaRa.License.Handler.GetValue<string>(2189, Assembly.GetExecutingAssembly()));
                builder.Append(Description);
                builder.Append(SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly()));
            }
        }
    }
}
