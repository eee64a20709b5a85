/*
 * A collection editor for items of type T. During EditValue it remembers the provider, the owning
 * Entity and its own form, so that CreateInstance can ask the user for a new Instance through a
 * NewInstance dialog instead of constructing one directly. ShowDialog uses the host's dialog
 * services when they are available.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Diagnostics;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
	public class ModelCollectionEditor<T> : CollectionEditor
	{
		private Entity _entity;
		private IServiceProvider _provider;
		private CollectionForm _collectionForm;

		public ModelCollectionEditor()
			: base(typeof(T))
		{
		}

		/// <summary>Creates a new form to display and edit the current collection.</summary>
		/// <returns>A <see cref="T:System.Windows.Forms.Design.CollectionEditor.CollectionForm"></see> to provide as the user interface for editing the collection.</returns>
		protected override CollectionForm CreateCollectionForm()
		{
			// Kept so that the new-instance dialog can be owned by the collection window.
			_collectionForm = base.CreateCollectionForm();
			return _collectionForm;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			try
			{
				_provider = provider;
				if (context!=null)
				{
					// When context is null, _entity keeps whatever an earlier call stored.
					_entity = TypeNameEditor.GetObject<Entity>(context);
				}
				return base.EditValue(context, provider, value);
			}
			catch (Exception ex)
			{
				ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}

		/// <summary>
		/// Tries IUIService first, then IWindowsFormsEditorService, then a plain ShowDialog that
		/// uses the owner when one is given. A null form throws.
		/// </summary>
		public static DialogResult ShowDialog(IWin32Window owner, Form form, IServiceProvider provider)
		{
			if (form == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3176, Assembly.GetExecutingAssembly()));

			if (provider != null)
			{
				IUIService service = (IUIService)provider.GetService(typeof(IUIService));
				if (service != null)
					return service.ShowDialog(form);

				IWindowsFormsEditorService service2 = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (service2 != null)
					return service2.ShowDialog(form);
			}
			if (owner == null)
			{
				return form.ShowDialog();
			}
			return form.ShowDialog(owner);
		}

		protected override object CreateInstance(Type itemType)
		{
			// Applies only when an Entity was found and the item type derives from Instance;
			// cancelling the dialog returns null instead of an item.
			if (_entity != null && typeof(Instance).IsAssignableFrom(itemType))
			{
				NewInstance _newInstance = new NewInstance(_entity, null);
				if (ShowDialog(_collectionForm, _newInstance, _provider) == DialogResult.OK)
				{
					return _newInstance.Instance;
				}
				return null;
			}
			return base.CreateInstance(itemType);
		}

		protected override IList GetObjectsFromInstance(object instance)
		{
			// A null instance yields null instead of reaching the base method.
			if (instance == null)
			{
				return null;
			}
			return base.GetObjectsFromInstance(instance);
		}
	}
}
