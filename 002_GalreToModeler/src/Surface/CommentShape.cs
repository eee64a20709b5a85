/*
 * A free-standing note drawn as wrapped text inside a border. Its text and looks live as strings
 * and numbers on its Comment object. Write saves them as XML attributes, and ReadAttribute
 * restores them one attribute at a time, applying the looks again after each. The brushes are
 * parsed lazily from Comment's strings and cached in fields, and Refresh copies the cached brushes
 * and the numeric looks onto the visuals. Measuring uses unbounded space, so the note's size comes
 * from its text, which wraps at 300 units, plus padding and border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using GalreTo.Model;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A free text note on the surface. It belongs to no model node: it keeps its own key, is
    /// saved with the surface's shapes (text and looks as attributes) and survives layout changes.
    /// Its properties are edited through its Comment object.
    /// </summary>
    public class CommentShape : Shape
    {
        /// <summary>
        /// The same name is used by Write and ReadAttribute, so the text round-trips.
        /// </summary>
        private const string TextAttributeName = "Text";
        /// <summary>
        /// The key is fixed at construction. A new note gets a GUID in "N" format (32 hex digits,
        /// no hyphens); a caller can pass an existing key instead.
        /// </summary>
        private string _key;
        internal readonly Border _border;
        internal readonly TextBlock _text;
        /// <summary>
        /// Each cache stays null until its getter first parses it. After that, Refresh keeps
        /// reusing the cached brush until the field is set back to null.
        /// </summary>
        internal Brush _backgroundBrush;
        internal Brush _borderBrush;
        internal Brush _foregroundBrush;

        public CommentShape(ModelerSurface surface)
            : this(surface, Guid.NewGuid().ToString("N"))
        {
        }

        public CommentShape(ModelerSurface surface, string key)
            : base(surface)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            _key = key;
            _text = new TextBlock();
            _text.TextWrapping = TextWrapping.Wrap;
            // Since MeasureOverride gives unlimited room, this cap is the only thing that makes
            // long text wrap.
            _text.MaxWidth = 300;
            _text.Padding = new Thickness(6);

            _border = new Border();
            _border.Child = _text;
            // Together with VisualChildrenCount and GetVisualChild, this makes the border the
            // shape's single visual child.
            AddVisualChild(_border);

            Comment = new Comment(this);
            // The default text is assigned while RaiseLayoutChanged is false. The flag is set back
            // to true straight after.
            Comment.RaiseLayoutChanged = false;
            Comment.Text = "Comment";
            Comment.RaiseLayoutChanged = true;
            Refresh();
            // The note is registered as its own model node, which matches ModelNode returning
            // this.
            ModelerSurface.SetModelNode(this, this);
        }

        public Comment Comment { get; private set; }

        public override string Key
        {
            get { return _key; }
        }

        public override object ModelNode
        {
            get { return this; }
        }

        public override object PropertyGridObject
        {
            get { return Comment; }
        }

        public Brush Background
        {
            get
            {
                if (_backgroundBrush == null)
                {
                    // If Deserialize yields null, the LightYellow default is cached instead. The
                    // same pattern is used for the border and foreground brushes below.
                    _backgroundBrush = BrushEditorForm.Deserialize(Comment.Background) ?? Brushes.LightYellow;
                }
                return _backgroundBrush;
            }
        }

        public Brush BorderBrush
        {
            get
            {
                if (_borderBrush == null)
                {
                    _borderBrush = BrushEditorForm.Deserialize(Comment.BorderBrush) ?? Brushes.DarkGoldenrod;
                }
                return _borderBrush;
            }
        }

        public Brush Foreground
        {
            get
            {
                if (_foregroundBrush == null)
                {
                    _foregroundBrush = BrushEditorForm.Deserialize(Comment.Foreground) ?? Brushes.Black;
                }
                return _foregroundBrush;
            }
        }

        /// <summary>
        /// Applies every look of the comment to its visuals again.
        /// </summary>
        public void Refresh()
        {
            // The text block gets the same background as the border, so the padded area and the
            // text area look the same.
            _border.Background = Background;
            _text.Background = Background;
            _border.BorderBrush = BorderBrush;
            _border.BorderThickness = new Thickness(Comment.BorderThickness);
            _border.CornerRadius = new CornerRadius(Comment.CornerRadius);
            _text.Foreground = Foreground;
            // Border thickness and corner radius can change the desired size, so measuring is
            // requested again.
            InvalidateMeasure();
        }

        /// <summary>
        /// Marks the model surface changed (the comment is saved with it).
        /// </summary>
        public void SurfaceChanged()
        {
            Surface.Surface.ShapesChanged();
        }

        protected override void Write(GalreTo.Model.Design.Surface surface, XmlWriter writer, ProjectSaveOptions options)
        {
            base.Write(surface, writer, options);
            // The text is always written, even when empty. The brush, font and shadow strings are
            // written only when non-empty, so they stay unset on reload.
            writer.WriteAttributeString(TextAttributeName, Comment.Text);
            WriteIfSet(writer, "Background", Comment.Background);
            WriteIfSet(writer, "Foreground", Comment.Foreground);
            WriteIfSet(writer, "BorderBrush", Comment.BorderBrush);
            WriteIfSet(writer, "Font", Comment.Font);
            WriteIfSet(writer, "ShowDropShadow", Comment.ShowDropShadow);
            // The invariant culture keeps the number format independent of the machine's locale,
            // and ReadAttribute parses with the same culture.
            writer.WriteAttributeString("BorderThickness", Comment.BorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("CornerRadius", Comment.CornerRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void WriteIfSet(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }

        protected override bool ReadAttribute(GalreTo.Model.Design.Surface surface, XmlAttribute attribute)
        {
            // The previous flag value is saved and restored in the finally block. The flag
            // therefore comes back even if a setter throws.
            bool raise = Comment.RaiseLayoutChanged;
            Comment.RaiseLayoutChanged = false;
            try
            {
                switch (attribute.Name)
                {
                    case TextAttributeName:
                        Comment.Text = attribute.Value;
                        return true;
                    case "Background":
                        Comment.Background = attribute.Value;
                        return true;
                    case "Foreground":
                        Comment.Foreground = attribute.Value;
                        return true;
                    case "BorderBrush":
                        Comment.BorderBrush = attribute.Value;
                        return true;
                    case "Font":
                        Comment.Font = attribute.Value;
                        return true;
                    case "ShowDropShadow":
                        Comment.ShowDropShadow = attribute.Value;
                        return true;
                    case "BorderThickness":
                        Comment.BorderThickness = ConvertUtilities.ChangeType(attribute.Value, Comment.BorderThickness, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    case "CornerRadius":
                        Comment.CornerRadius = ConvertUtilities.ChangeType(attribute.Value, Comment.CornerRadius, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    default:
                        // Any other attribute name is reported as not handled.
                        return false;
                }
            }
            finally
            {
                Comment.RaiseLayoutChanged = raise;
                // This runs after every attribute, whether or not it was recognized, and also when
                // a setter throws.
                Refresh();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            return _border;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size is ignored. For example, a short text measures to its own width
            // plus 12 units of padding, while a long one stops at 300 units and wraps.
            _border.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return _border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The border fills whatever final size the surface gives the shape.
            _border.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override string ToString()
        {
            return "Comment: " + Comment.Text;
        }
    }
}
