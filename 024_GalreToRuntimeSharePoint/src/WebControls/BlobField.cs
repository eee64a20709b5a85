/*
 * Defines a grid column that puts one BlobControl in each data cell and, when the row binds, gives
 * it the URL properties read from the row's DataField. The display and upload settings on the
 * field are copied onto each new control when a data cell is built. CopyProperties carries the
 * same settings into copies made through CreateField. Width and Height use -1 to mean unset, so
 * the control keeps its own size unless a value of zero or more is given. Only DataField is kept
 * in view state; the other settings are plain auto-properties.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class BlobField : DataControlField
    {
        /// <summary>
        /// The value -1 marks width and height as unset, because InitializeCell only applies values
        /// of zero or more.
        /// </summary>
        public BlobField()
        {
            this.Width = -1;
            this.Height = -1;
        }

        protected override DataControlField CreateField()
        {
            return new BlobField();
        }

        /// <summary>
        /// Every setting declared on this class has to be copied here, or copies built through
        /// CreateField lose it. The base call then copies the inherited settings.
        /// </summary>
        protected override void CopyProperties(DataControlField newField)
        {
            BlobField field = (BlobField)newField;
            field.DataField = this.DataField;
            field.HandlerPath = this.HandlerPath;
            field.ContentDisposition = this.ContentDisposition;
            field.FileExtension = this.FileExtension;
            field.ContextName = this.ContextName;
            field.UrlType = this.UrlType;
            field.UploadPosition = this.UploadPosition;
            field.RendererType = this.RendererType;
            field.UIType = this.UIType;
            field.Height = this.Height;
            field.Width = this.Width;
            field.ImageWidth = this.ImageWidth;
            field.ImageHeight = this.ImageHeight;

            base.CopyProperties(newField);
        }

        /// <summary>
        /// With no DataField the method returns before the base call, so the cell gets neither a
        /// control nor base initialization.
        /// </summary>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (string.IsNullOrEmpty(this.DataField))
            {
                return;
            }

            // Only data cells get a control and the binding handler; header and footer cells go
            // straight to the base call.
            if (cellType == DataControlCellType.DataCell)
            {
                BlobControl control = new BlobControl();
                control.HandlerPath = this.HandlerPath;
                control.ContentDisposition = this.ContentDisposition;
                control.FileExtension = this.FileExtension;
                control.ContextName = this.ContextName;
                control.UrlType = this.UrlType;
                control.RendererType = this.RendererType;
                control.UploadPosition = this.UploadPosition;

                // A Width of 5 becomes a 5-pixel Unit, while the default -1 skips the assignment.
                if (this.Width >= 0)
                {
                    control.Width = new Unit(this.Width);
                }

                if (this.Height >= 0)
                {
                    control.Height = new Unit(this.Height);
                }

                control.ImageWidth = this.ImageWidth;
                control.ImageHeight = this.ImageHeight;

                control.UIType = this.UIType;

                cell.Controls.Add(control);
                // The handler runs when the cell binds, and it expects the control added above to
                // be the cell's first child.
                cell.DataBinding += this.OnDataBindField;
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        /// <summary>
        /// Finds the BlobControl at position 0 of the bound cell and the data item of the cell's
        /// naming container, then sets the control's UrlProperties. It returns without change if
        /// the cell, the control or the data item is missing.
        /// </summary>
        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;

            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            BlobControl blobControl = cell.Controls[0] as BlobControl;

            if (blobControl == null)
            {
                return;
            }

            // The naming container of the cell is its row, whose data item holds the value named
            // by DataField.
            object dataItem = DataBinder.GetDataItem(((Control)sender).NamingContainer);

            if (dataItem == null)
            {
                return;
            }

            // The DataField value is formatted with the format string {0:UrlProperties}, and the
            // result is converted to a string before it goes to the control.
            blobControl.UrlProperties = ConvertUtilities.ChangeType<string>(DataBinder.Eval(dataItem, DataField, "{0:UrlProperties}"));
        }

        /// <summary>
        /// The base path to a handler that handles generation and rendering of <see cref="BlobControl"/>.
        /// </summary>
        public string HandlerPath { get; set; }

        /// <summary>
        /// The Content-Disposition response header field of the control.
        /// </summary>
        public string ContentDisposition { get; set; }

        /// <summary>
        /// The extension of the control.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// The context name of the control.
        /// </summary>
        public string ContextName { get; set; }

        /// <summary>
        /// The width of the control.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The height of the control.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The width of the image of the control.
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// The height of the image of the control.
        /// </summary>
        public int ImageHeight { get; set; }

        /// <summary>
        /// Passed unchanged to each BlobControl in InitializeCell and copied in CopyProperties,
        /// like the other settings.
        /// </summary>
        public GalreTo.Runtime.UI.UIType UIType { get; set; }

        /// <summary>
        /// Specifies how the server handles HTTP post values.
        /// </summary>
        public BlobUploadPosition UploadPosition { get; set; }

        /// <summary>
        /// Specifies how the control will be rendered.
        /// </summary>
        public GalreTo.Runtime.UI.RendererType RendererType { get; set; }

        /// <summary>
        /// Specifies the <see cref="BinaryLargeObjectUrlType"/> of the control.
        /// </summary>
        public BinaryLargeObjectUrlType UrlType { get; set; }

        /// <summary>
        /// DataField is kept in view state so it survives postbacks. Reading it when it was never
        /// set gives an empty string, and setting a different value calls OnFieldChanged so the
        /// owning control is notified.
        /// </summary>
        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object value = this.ViewState["DataField"];
                if (value != null)
                {
                    return (string)value;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DataField"]))
                {
                    this.ViewState["DataField"] = value;
                    this.OnFieldChanged();
                }
            }
        }
    }
}
