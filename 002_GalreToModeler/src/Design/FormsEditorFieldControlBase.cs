/*
 * Base for field controls in the forms editor: an ImageLabel that shows an ITypedObject with its
 * library image, its name and a tool tip listing its type and renderers. The constructor taking a
 * FormsEditorFieldControl chains to the typed-object constructor, then copies the field's origin
 * and, for unbound fields, its field name. Painting draws a double dotted outline for drop
 * targets, or otherwise a rounded box whose border marks the hot, unbound-docked or normal state.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Modeler.Utilities;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;

namespace GalreTo.Modeler.Design
{
    public class FormsEditorFieldControlBase : ImageLabel
    {
        /// <summary>
        /// Hatched 40% black-on-white pen shared by every instance, created once in the static
        /// constructor.
        /// </summary>
        private static Pen _unboundPen;

        static FormsEditorFieldControlBase()
        {
            _unboundPen = new Pen(new HatchBrush(HatchStyle.Percent40, Color.Black, Color.White));
        }

        /// <summary>
        /// The chained constructor runs first, so Text holds the typed object's name until an
        /// unbound field replaces it with FieldName.
        /// </summary>
        public FormsEditorFieldControlBase(FormsEditorFieldControl fieldControl)
            : this(fieldControl.TypedObject)
        {
            FieldControl = fieldControl;
            TypedObjectOrigin = fieldControl.TypedObjectOrigin;

            if (fieldControl.IsUnbound)
            {
                Text = fieldControl.FieldName;
            }
        }

        /// <summary>
        /// typedObject may be null; in that case Text is left unset and the tool tip carries no
        /// name.
        /// </summary>
        public FormsEditorFieldControlBase(ITypedObject typedObject)
        {
            TypedObject = typedObject;

            if (!IsDropTarget)
                Image = ImageLibrary.GetImage((ImageLibraryIndex)ImageLibrary.GetImageIndex(typedObject));

            if (typedObject != null)
            {
                Text = typedObject.Name;
            }

            UpdateToolTip();
        }

        /// <summary>
        /// Builds the tool tip text. It starts with a fixed note for unbound fields or the quoted
        /// name otherwise, adds " (type)" when ClrFullTypeName is set, then a line break and one
        /// line per renderer. Example: an object named Amount of type System.Decimal with one
        /// renderer R yields "'Amount' (System.Decimal)" followed by a line naming the object's CLR
        /// class, R and R's RendererType.
        /// </summary>
        public virtual void UpdateToolTip()
        {
            StringBuilder stringBuilder;

            if (IsUnbound)
            {
                stringBuilder =
                    new StringBuilder("Unbound Field" + Environment.NewLine + "You will have to define its name once placed in a column.");
            }
            else if (TypedObject != null)
            {
                stringBuilder = new StringBuilder("'" + TypedObject.Name + "'");
            }
            else
            {
                stringBuilder = new StringBuilder();
            }

            if (TypedObject != null)
            {
                if (!string.IsNullOrEmpty(TypedObject.ClrFullTypeName))
                {
                    stringBuilder.Append(" (" + TypedObject.ClrFullTypeName + ")");
                }

                stringBuilder.AppendLine();

                if (TypedObject.Renderers != null && TypedObject.Renderers.Count > 0)
                {
                    foreach (Renderer renderer in TypedObject.Renderers)
                    {
                        stringBuilder.AppendLine(TypedObject.GetType().Name + " renderer '" + renderer.Name + "' Type: " + renderer.RendererType);
                    }
                }
            }

            ToolTipText = stringBuilder.ToString();
        }

        /// <summary>
        /// Drives the renderer badge that ImageLabel draws; zero when there is no typed object or
        /// no renderer list.
        /// </summary>
        public override int NumberOfRenderers
        {
            get
            {
                if (TypedObject != null && TypedObject.Renderers != null)
                    return TypedObject.Renderers.Count;

                return 0;
            }
        }

        public virtual bool IsUnboundDockedField
        {
            get;
            set;
        }

        public virtual bool IsUnbound
        {
            get;
            set;
        }

        public virtual bool IsDropTarget
        {
            get;
            set;
        }

        public FormsEditorFieldControl FieldControl
        {
            get;
            private set;
        }

        public string TypedObjectOrigin
        {
            get;
            set;
        }

        public ITypedObject TypedObject
        {
            get;
            private set;
        }

        /// <summary>
        /// The rectangle is shrunk by one pixel in width and height so the right and bottom border
        /// lines fall inside the client area. A drop target gets two nested dotted rectangles and
        /// no fill. Otherwise the hot pen wins over the unbound-docked pen, which wins over the
        /// normal border.
        /// </summary>
        protected override void OnPaintRoundBorder(PaintEventArgs e)
        {
            Rectangle clientRectangle = ClientRectangle;
            clientRectangle = new Rectangle(clientRectangle.Location, new Size(clientRectangle.Size.Width - 1, clientRectangle.Size.Height - 1));

            if (IsDropTarget)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, clientRectangle, Color.White, Color.Black);
                clientRectangle.Inflate(-1, -1);
                ControlPaint.DrawFocusRectangle(e.Graphics, clientRectangle, Color.White, Color.Black);
                return;
            }

            Pen pen;

            if (Hot)
            {
                pen = HotBorderPen;
            }
            else if (IsUnboundDockedField)
            {
                pen = _unboundPen;
            }
            else
            {
                pen = BorderPen;
            }

            FormUtilities.FillRoundedRectangle(e.Graphics, clientRectangle, FrontBrush, 5, pen);
        }
    }
}
