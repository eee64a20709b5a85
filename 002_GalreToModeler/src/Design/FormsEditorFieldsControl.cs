/*
 * Shows a headed, scrollable list of field controls, one per typed object handed in through
 * AddTypedObject. Objects are only collected until the control loads; OnLoad then sorts them and
 * builds a FormsEditorFieldControl for each in the flow panel, stamping each with the header text
 * current at that moment. The header is a gradient label placed in the table layout's fixed
 * 20-pixel top row, and the flow panel fills the second row. FieldControls reads back whatever
 * field controls the flow panel holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Control = System.Windows.Forms.Control;
using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Design
{

    public class FormsEditorFieldsControl : UserControl
    {

        /// <summary>
        /// Pending objects; it is read only once, in OnLoad, so later additions are never turned
        /// into controls.
        /// </summary>
        private List<ITypedObject> _objects = new List<ITypedObject>();
        private Label _header;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel;

        public FormsEditorFieldsControl(FormsEditorControl formControl)
        {

            if (formControl == null)
            {
                throw new ArgumentNullException("formControl");
            }

            this.FormControl = formControl;

            this.InitializeComponent();

            this._header = new GradientLabel();
            this._header.Text = "Available Fields";

            // The header goes into row 0; InitializeComponent has already put the flow panel into
            // row 1.
            this.tableLayoutPanel1.Controls.Add(this._header, 0, 0);

            this.flowLayoutPanel.Height = 50;
        }

        internal static void OnPaintBackground(PaintEventArgs e, Rectangle clientRectangle)
        {
            // The gradient runs vertically from the top edge to the bottom of the given rectangle,
            // between two fixed colours. It is shared with GradientLabel.
            using (Brush b = new LinearGradientBrush(new PointF(), new PointF(0, clientRectangle.Height), Color.FromArgb(193, 208, 222), Color.FromArgb(215, 228, 242)))
            {
                Rectangle r = clientRectangle;
                // Width and height are each cut by one pixel, so the fill leaves the last column
                // and row unpainted.
                r = new Rectangle(r.Location, new Size(r.Size.Width - 1, r.Size.Height - 1));

                e.Graphics.FillRectangle(b, r);
            }
        }

        public void ScrollTo(Control activeControl)
        {
            this.flowLayoutPanel.ScrollControlIntoView(activeControl);
        }

        public IEnumerable<FormsEditorFieldControl> FieldControls
        {
            get
            {
                foreach (FormsEditorFieldControl fieldControl in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(this.flowLayoutPanel))
                {
                    yield return fieldControl;
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Sorting happens here rather than in AddTypedObject, so the order is fixed once,
            // after all objects are in.
            this._objects.Sort(new TypedObjectComparable());

            foreach (ITypedObject obj in this._objects)
            {
                FormsEditorFieldControl fc = new FormsEditorFieldControl(this, obj);
                // Title is read at load time, so a header text set later does not reach controls
                // already created.
                fc.TypedObjectOrigin = this.Title;

                this.flowLayoutPanel.Controls.Add(fc);
            }
        }

        internal int TypedObjectsCount
        {
            get
            {
                return this._objects.Count;
            }
        }

        internal void AddTypedObject(ITypedObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            this._objects.Add(obj);
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string Title
        {
            get
            {
                // The guard covers any call made before the constructor assigns the header: get
                // yields null and set is ignored.
                if (this._header == null)
                {
                    return null;
                }

                return this._header.Text;
            }
            set
            {
                if (this._header == null)
                {
                    return;
                }

                this._header.Text = value;
            }
        }

        public FormsEditorControl FormControl
        {
            get;
            private set;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel = new FlowLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = SystemColors.Control;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(345, 275);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoScroll = true;
            this.flowLayoutPanel.Dock = DockStyle.Fill;
            this.flowLayoutPanel.Location = new Point(3, 23);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new Size(339, 249);
            this.flowLayoutPanel.TabIndex = 1;
            // 
            // FormsEditorFieldsControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonShadow;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FormsEditorFieldsControl";
            this.Padding = new Padding(1);
            this.Size = new Size(347, 277);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Utilities

        private class TypedObjectComparable : IComparer<ITypedObject>
        {
            int IComparer<ITypedObject>.Compare(ITypedObject x, ITypedObject y)
            {
                // Comparing an object with itself must give 0 before the unbound check, or an
                // unbound object would sort before itself.
                if (x == y)
                {
                    return 0;
                }

                // Unbound objects go ahead of all others. Any object that is not unbound must
                // implement INamedObject, or the cast below throws.
                if (x is FormsEditorFieldControl.UnboundTypedObject)
                {
                    return -1;
                }

                if (y is FormsEditorFieldControl.UnboundTypedObject)
                {
                    return 1;
                }

                // Named objects are ordered by string comparison of their names, so two objects
                // named "Amount" and "Date" sort in that order.
                return ((INamedObject)x).Name.CompareTo(((INamedObject)y).Name);
            }
        }

        internal class GradientLabel : Label
        {

            public GradientLabel()
            {
                this.BackColor = SystemColors.ControlLight;
                this.Dock = DockStyle.Fill;
                this.Font = new Font("Microsoft Sans Serif", 8.25F, ((FontStyle)(FontStyle.Bold)), GraphicsUnit.Point, ((byte)(0)));
                this.Location = new Point(3, 3);
                this.Margin = new Padding(3, 3, 3, 0);
            }

            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // The base background is painted first and the shared gradient is then drawn over
                // it.
                base.OnPaintBackground(e);

                FormsEditorFieldsControl.OnPaintBackground(e, this.ClientRectangle);
            }

        }

        #endregion
    }
}
