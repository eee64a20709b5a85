using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Pictures of the design-time forms and trees, by <see cref="ImageLibraryIndex"/>. The product's pictures are
    /// not in the tree: every picture is a blank placeholder of the right size.
    /// </summary>
    public static class ImageLibrary
    {
        private static ImageList _images;
        private static ImageList _clrTypeImages;
        private static Icon _icon;

        /// <summary>
        /// Gets the pictures of the model concepts, indexed by <see cref="ImageLibraryIndex"/>.
        /// </summary>
        public static ImageList Images
        {
            get
            {
                if (_images == null)
                {
                    int max = 0;
                    foreach (int value in Enum.GetValues(typeof(ImageLibraryIndex)))
                    {
                        max = Math.Max(max, value);
                    }
                    _images = CreateImageList(max + 1);
                }
                return _images;
            }
        }

        /// <summary>
        /// Gets the pictures of the type name picker, indexed by <see cref="CodeDomImageType"/>.
        /// </summary>
        public static ImageList ImageList
        {
            get { return Images; }
        }

        /// <summary>
        /// Gets the pictures of the CLR type tree (assemblies, namespaces, types).
        /// </summary>
        public static ImageList ClrTypeImages
        {
            get
            {
                if (_clrTypeImages == null)
                {
                    _clrTypeImages = CreateImageList(16);
                }
                return _clrTypeImages;
            }
        }

        /// <summary>
        /// Gets the icon of the forms.
        /// </summary>
        public static Icon GalreToIcon
        {
            get
            {
                if (_icon == null)
                {
                    _icon = CreateBlankIcon();
                }
                return _icon;
            }
        }

        /// <summary>
        /// Gets the icon of the forms (former name).
        /// </summary>
        public static Icon CodeFluentIcon
        {
            get { return GalreToIcon; }
        }

        /// <summary>
        /// Gets the picture at an index.
        /// </summary>
        public static Image GetImage(ImageLibraryIndex index)
        {
            int i = (int)index;
            if (i < 0 || i >= Images.Images.Count)
                return null;

            return Images.Images[i];
        }

        /// <summary>
        /// Gets the picture index of a node type: the index named after it, else the one of a plain node.
        /// </summary>
        public static int GetImageIndex(NodeType nodeType)
        {
            ImageLibraryIndex index;
            if (Enum.TryParse("CodeFluent" + nodeType.ToString(), false, out index))
                return (int)index;

            return (int)ImageLibraryIndex.CodeFluentModel;
        }

        /// <summary>
        /// Gets the picture index of a model object: a culture, a node by its node type, else the index named
        /// after its class.
        /// </summary>
        public static int GetImageIndex(object value)
        {
            if (value == null)
                return (int)ImageLibraryIndex.CodeFluentModel;

            if (value is CultureInfo)
                return (int)ImageLibraryIndex.CodeFluentCulture;

            ImageLibraryIndex index;
            if (Enum.TryParse("CodeFluent" + value.GetType().Name, false, out index))
                return (int)index;

            Node node = value as Node;
            if (node != null)
                return GetImageIndex(node.NodeType);

            return (int)ImageLibraryIndex.CodeFluentModel;
        }

        private static ImageList CreateImageList(int count)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new Size(16, 16);
            for (int i = 0; i < count; i++)
            {
                list.Images.Add(new Bitmap(16, 16));
            }
            return list;
        }

        // a 16x16 32-bit icon, fully transparent: header, one directory entry, the bitmap header, the pixels and the mask
        private static Icon CreateBlankIcon()
        {
            const int pixels = 16 * 16 * 4;
            const int mask = 16 * 4;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write((byte)16);
                writer.Write((byte)16);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(40 + pixels + mask);
                writer.Write(6 + 16);
                writer.Write(40);
                writer.Write(16);
                writer.Write(32);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(pixels + mask);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(new byte[pixels + mask]);
                writer.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }
    }
}
