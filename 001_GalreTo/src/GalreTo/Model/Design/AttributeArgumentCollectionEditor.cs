/*
 * Opens the standard CollectionEditor on the Arguments of an Attribute, supplying a small context
 * object that serves as descriptor context, service provider and editor service at once. Through
 * that object the collection editor's dialog is shown with the given owner window, and the
 * dialog's result is captured so Show can return it after EditValue finishes. EditComponent is the
 * component-editor entry point and resolves the component to an Attribute first.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// AttributeArgumentCollectionEditor class.
	/// </summary>
	public class AttributeArgumentCollectionEditor : WindowsFormsComponentEditor
	{
		/// <summary>
		/// Initializes a new instance of the AttributeArgumentCollectionEditor class.
		/// </summary>
		public AttributeArgumentCollectionEditor()
		{
		}

		public static DialogResult Show(IWin32Window owner, Attribute attribute)
		{
			if(attribute == null)
			{
				// A null attribute is rejected up front because its Arguments are passed straight
				// to the editor.
				throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3204, System.Reflection.Assembly.GetExecutingAssembly()));
			}

			CollectionEditor editor = new CollectionEditor(typeof(AttributeArgumentCollection));
			ProvideContext context = new ProvideContext(owner, attribute);
			// The same context object is passed as both the descriptor context and the service
			// provider.
			editor.EditValue(context, context, attribute.Arguments);
			// This holds whatever the editor's ShowDialog call produced; if no dialog was shown it
			// is still the default DialogResult value.
			return context.DialogResult;
		}

        /// <summary>
        /// Called when the user activates the editor.
        /// </summary>
		/// <returns/>
		/// <param name="context">The <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that indicates when the editor signals that the value has changed.</param>
		/// <param name="component">The component logic to edit.</param>
		/// <param name="owner">The <see cref="T:System.Windows.Forms.IWin32Window"/> that will own any dialog box the editor displays.</param>
        public override bool EditComponent(ITypeDescriptorContext context, object component, IWin32Window owner)
        {
			// Components that do not resolve to an Attribute are not edited and yield false.
			Attribute attribute = TypeNameEditor.GetNode(component) as Attribute;

			if(attribute != null)
			{
				Show(owner, attribute);
				// True is returned whether the user confirmed or cancelled.
				return true;
			}
			return false;
		}

		class ProvideContext : ITypeDescriptorContext, IServiceProvider, IWindowsFormsEditorService
		{
			private Attribute _Attribute;
			private IWin32Window _Owner;
			internal System.Windows.Forms.DialogResult DialogResult;

			public ProvideContext(IWin32Window owner, Attribute attribute)
			{
				this._Owner = owner;
				this._Attribute = attribute;
			}

			#region ITypeDescriptorContext Members

			public IContainer Container
			{
				get
				{
					throw new NotImplementedException();
				}
			}

			public object Instance
			{
				get
				{
					return this._Attribute;
				}
			}

			public void OnComponentChanged()
			{
				// void
			}

			public bool OnComponentChanging()
			{
				return true;
			}

			public PropertyDescriptor PropertyDescriptor
			{
				get
				{
					throw new NotImplementedException();
				}
			}

			#endregion

			#region IServiceProvider Members

			public object GetService(Type serviceType)
			{
				// Only the editor service is provided, and it is this same object; every other
				// request gets null.
				if(serviceType == typeof(IWindowsFormsEditorService))
				{
					return this;
				}
				return null;
			}

			#endregion

			#region IWindowsFormsEditorService members

			void IWindowsFormsEditorService.CloseDropDown()
			{
				throw new NotImplementedException();
			}

			void IWindowsFormsEditorService.DropDownControl(Control control)
			{
				throw new NotImplementedException();
			}

			DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
			{
				// The result is stored on the field so Show can read it after the collection
				// editor returns.
				DialogResult = dialog.ShowDialog(this._Owner);
				return DialogResult;
			}

			#endregion

		}
	}
}
