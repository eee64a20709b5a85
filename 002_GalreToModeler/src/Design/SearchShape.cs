/*
 * Provides a small search dialog for picking an entity, enumeration or note from the surface's
 * project by typing its label. The constructor fills an autocomplete list and, in parallel, maps
 * each entry's list position to its model object. When the typed text equals an entry, the
 * text-changed handler sets Node and raises NodeChanged. Escape closes the dialog with Cancel, and
 * Return closes it with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Modeler.Surface;

namespace GalreTo.Modeler.Design
{
	public partial class SearchShape : Form
	{
		public event EventHandler NodeChanged;

		/// <summary>
		/// Keys are the indexes returned by collection.Add, so each key matches the entry's
		/// position in the autocomplete source.
		/// </summary>
		private readonly Dictionary<int, object> _nodes = new Dictionary<int, object>();
		private object _node;

		public SearchShape(ModelerSurface surface)
		{
			if(surface == null)
                throw new ArgumentNullException("surface");

			InitializeComponent();

			Icon = ImageLibrary.CodeFluentIcon;

			AutoCompleteStringCollection collection = new AutoCompleteStringCollection();

			foreach (GalreTo.Model.Entity entity in surface.Project.Entities)
			{
				Shape shape = surface.GetShape(entity);
				string n = entity.Name + " (Entity " + entity.ClrFullTypeName + ")";
				// Items that have no shape on this surface are still listed, with a suffix marking
				// them as elsewhere.
				if(shape == null)
					n += " - Other Surface";
				int i = collection.Add(n);
				this._nodes.Add(i, entity);
			}

			foreach (GalreTo.Model.Enumeration enumeration in surface.Project.Enumerations)
			{
				Shape shape = surface.GetShape(enumeration);
				string n = enumeration.Name + " (Enumeration " + enumeration.ClrFullTypeName + ")";
				if(shape == null)
					n += " - Other Surface";
				int i = collection.Add(n);
				this._nodes.Add(i, enumeration);
			}

			foreach (CommentShape shape in surface.CommentShapes)
			{
				string n = shape.Comment.DisplayName + " (Note)";
				int i = collection.Add(n);
				this._nodes.Add(i, shape.Comment);
			}

			this.textBoxEntityName.AutoCompleteCustomSource = collection;
		}

		public object Node
		{
			get
			{
				return this._node;
			}
		}

		private void TextBoxEntityNameTextChanged(object sender, EventArgs e)
		{
			// Returns -1 while the text is only partly typed, so Node keeps its earlier value.
			int index = this.textBoxEntityName.AutoCompleteCustomSource.IndexOf(this.textBoxEntityName.Text);

			if(index < 0)
				return;

			this._nodes.TryGetValue(index, out this._node);

            if (this.NodeChanged != null)
                this.NodeChanged(this, EventArgs.Empty);
		}

		private void SearchShapeKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            this.CloseByKeys(e);
		}

		/// <summary>
		/// Both the form and the text box route KeyDown here, so the keys act whichever control
		/// receives them.
		/// </summary>
		private void CloseByKeys(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.DialogResult = DialogResult.Cancel;
				this.Close();
			}
            else if (e.KeyCode == Keys.Return)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
		}

		private void TextBoxEntityNameKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            this.CloseByKeys(e);
		}
	}
}
