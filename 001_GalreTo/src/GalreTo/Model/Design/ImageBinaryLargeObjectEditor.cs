namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides an editor for raw data such as images.
    /// </summary>
    public class ImageBinaryLargeObjectEditor : BinaryLargeObjectEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBinaryLargeObjectEditor"/> class.
        /// </summary>
        public ImageBinaryLargeObjectEditor()
        {
            // Each filter is a description and a pattern pair. The second pair lets the user pick
            // any file.
            this.Filter = "Images Files (*.bmp;*.gif;*.jpg;*.jpeg;*.exif;*.png;*.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.exif;*.png;*.tiff|All Files (*.*)|*.*";
        }
    }
}
