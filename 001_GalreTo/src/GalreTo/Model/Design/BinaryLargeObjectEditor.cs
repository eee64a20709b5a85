using System;
using GalreTo.Runtime.UI;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of a binary large object property: picks the file that holds the value. The subclasses
    /// narrow the file filter to images, sounds or videos.
    /// </summary>
    public class BinaryLargeObjectEditor : FilePathEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryLargeObjectEditor"/> class.
        /// </summary>
        public BinaryLargeObjectEditor()
            : base()
        {
        }

        /// <summary>
        /// Gets the editor type that fits a property's user interface type.
        /// </summary>
        public static Type GetBinaryLargeObjectEditorType(UIType uiType)
        {
            switch (uiType)
            {
                case UIType.Image:
                case UIType.Photo:
                    return typeof(ImageBinaryLargeObjectEditor);

                case UIType.Audio:
                case UIType.Sound:
                    return typeof(AudioBinaryLargeObjectEditor);

                case UIType.Video:
                    return typeof(VideoBinaryLargeObjectEditor);

                default:
                    return typeof(BinaryLargeObjectEditor);
            }
        }
    }
}
