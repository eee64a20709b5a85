using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of a type name: a <see cref="TypeNameControl"/> dropped down under the grid row. Its
    /// static helpers find the model node, project or object behind a grid context or a selected component.
    /// </summary>
    public class TypeNameEditor : UITypeEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeNameEditor"/> class.
        /// </summary>
        public TypeNameEditor()
        {
        }

        /// <summary>
        /// Gets the object behind a selected component: the wrapped component of a wrapper, the first item of a
        /// multiple selection.
        /// </summary>
        public static object GetComponent(object component)
        {
            object[] array = component as object[];
            if (array != null)
            {
                component = array.Length > 0 ? array[0] : null;
            }

            IComponentWrapper wrapper = component as IComponentWrapper;
            if (wrapper != null)
                return wrapper.Component;

            return component;
        }

        /// <summary>
        /// Gets the model node behind a selected component.
        /// </summary>
        public static Node GetNode(object component)
        {
            return GetComponent(component) as Node;
        }

        /// <summary>
        /// Gets the model node edited in a grid context.
        /// </summary>
        public static Node GetNode(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;

            return GetNode(context.Instance);
        }

        /// <summary>
        /// Gets the project of a selected component.
        /// </summary>
        public static Project GetProject(object component)
        {
            object o = GetComponent(component);
            Project project = o as Project;
            if (project != null)
                return project;

            Node node = o as Node;
            if (node != null)
                return node.Project;

            IProjectNode projectNode = o as IProjectNode;
            if (projectNode != null)
                return projectNode.Project;

            return null;
        }

        /// <summary>
        /// Gets the project of the object edited in a grid context.
        /// </summary>
        public static Project GetProject(ITypeDescriptorContext context)
        {
            if (context == null)
                return null;

            return GetProject(context.Instance);
        }

        /// <summary>
        /// Gets the object of a given type edited in a grid context: the edited object itself, else its nearest
        /// model parent of that type.
        /// </summary>
        public static T GetObject<T>(ITypeDescriptorContext context) where T : class
        {
            if (context == null)
                return null;

            object o = GetComponent(context.Instance);
            T t = o as T;
            if (t != null)
                return t;

            Node node = o as Node;
            while (node != null)
            {
                t = node as T;
                if (t != null)
                    return t;

                node = node.ModelParent;
            }
            return null;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return value;

            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
                return value;

            Project project = GetProject(context);
            IPartTypedObject obj = context != null ? GetComponent(context.Instance) as IPartTypedObject : null;
            using (TypeNameControl control = this.CreateControl(project, obj, context, provider, value))
            {
                if (control == null)
                    return value;

                control.TypedObject = obj;
                control.TypeName = value as string;
                control.SelectTypeName();
                control.TypeDoubleClick += delegate { editorService.CloseDropDown(); };
                editorService.DropDownControl(control);
                return control.TypeName;
            }
        }

        /// <summary>
        /// Creates the picker shown under the grid row.
        /// </summary>
        protected virtual TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return new TypeNameControl(project, context != null ? context.Instance : null, TypeNameControlOptions.None);
        }
    }
}
