/*
 * Holds the editable properties of a comment on the modeling surface and pushes each change
 * straight into the visual elements of its CommentShape. The text lives in the shape's _text
 * element, while brush formats, font, border and shadow settings are kept here and applied to the
 * shape's _border and _text when set. Each setter ignores an unchanged value, updates the visuals
 * first, then calls OnLayoutChanged, which notifies the shape unless RaiseLayoutChanged is false.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Effects;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Modeler.Surface
{
	/// <summary>
	/// Defines a comment.
	/// </summary>
	public sealed class Comment : IDisplayable, INamedObject
	{
		private string _font;
		private FontOptions _fontOptions;
		private string _background;
        private string _foreground;
		private string _borderBrush;
		/// <summary>
		/// These three initializers read the current fonts-and-colors set once, when the comment is
		/// created, and later changes to that set do not reach existing comments. The drop-shadow
		/// flag is stored as the bool's string, True or False.
		/// </summary>
		private string _showDropShadow = FontsAndColorsOptions.Current.CurrentSet.ShowCommentsDropShadows.ToString();
        private double _cornerRadius = FontsAndColorsOptions.Current.CurrentSet.CommentCornerRadius;
		private double _borderThickness = FontsAndColorsOptions.Current.CurrentSet.CommentBorderThickness;

		/// <summary>
		/// Starts with the same font string the Font property declares as its default; the brush
		/// format fields stay null until set.
		/// </summary>
		internal Comment(CommentShape shape)
		{
			CommentShape = shape;
			_font = "FF=MS Reference Sans Serif";
			RaiseLayoutChanged = true;
		}

		internal bool RaiseLayoutChanged
		{
			get;
			set;
		}

		private void OnLayoutChanged()
		{
			if (!RaiseLayoutChanged)
				return;

			CommentShape.SurfaceChanged();
            CommentShape.Refresh();
			CommentShape.OnLayoutChanged();
        }

		/// <summary>
		/// Gets the associated comment shape.
		/// </summary>
		[Browsable(false)]
		public CommentShape CommentShape
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the text to display into this shape.
		/// </summary>
		[Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Comment")]
		[ModelLevel(ModelLevel.Application)]
		public string Text
		{
			get
			{
				// The text is not stored in this object but read from and written to the shape's
				// text element, so the two cannot diverge.
				return CommentShape._text.Text;
			}
			set
			{
				if (value == CommentShape._text.Text)
					return;

				CommentShape._text.Text = value;
				OnLayoutChanged();
			}
		}

		/// <summary>
		/// Gets or sets the background brush format to display this shape.
		/// </summary>
		[Category("Surface Rendering")]
		[Editor(typeof(BrushEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ModelLevel(ModelLevel.Application)]
		[Description("Defines the shape background brush.")]
		public string Background
		{
			get
			{
				return _background;
			}
			set
			{
				if (value != _background)
				{
					// The shape's _backgroundBrush is nulled before CommentShape.Background is
					// read, so that read comes after the reset; the text element then takes the
					// border's brush so both show the same one.
					_background = value;
					CommentShape._backgroundBrush = null;
					CommentShape._border.Background = CommentShape.Background;
					CommentShape._text.Background = CommentShape._border.Background;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground brush format to display this shape.
		/// </summary>
		[Category("Surface Rendering")]
		[Description("Defines the shape foreground brush.")]
		[Editor(typeof(BrushEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ModelLevel(ModelLevel.Application)]
		public string Foreground
		{
			get
			{
				return _foreground;
			}
			set
			{
				if (value != _foreground)
				{
					_foreground = value;
					CommentShape._foregroundBrush = null;
					CommentShape._text.Foreground = CommentShape.Foreground;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the border brush format to display this shape.
		/// </summary>
		[DisplayName("Border")]
		[Category("Surface Rendering")]
		[ModelLevel(ModelLevel.Application)]
		[Description("Defines the shape border brush.")]
		[Editor(typeof(BrushEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string BorderBrush
		{
			get
			{
				return _borderBrush;
			}
			set
			{
				if (value != _borderBrush)
				{
					_borderBrush = value;
					CommentShape._borderBrush = null;
					CommentShape._border.BorderBrush = CommentShape.BorderBrush;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the border thickness to display this shape.
		/// </summary>
		[Description("Defines the shape borders thickness.")]
		[DisplayName("Border Thickness")]
		[Category("Surface Rendering")]
		[ModelLevel(ModelLevel.Application)]
		public double BorderThickness
		{
			get
			{
				return _borderThickness;
			}
			set
			{
				if (value != _borderThickness)
				{
					_borderThickness = value;
					// The value becomes a uniform Thickness, so 2 gives 2 on all four sides;
					// CornerRadius below does the same for every corner.
					CommentShape._border.BorderThickness = new System.Windows.Thickness(_borderThickness);
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the corner radius to display this shape.
		/// </summary>
		[Category("Surface Rendering")]
		[DisplayName("Corner Radius")]
		[Description("Defines the shape corder radius.")]
		[ModelLevel(ModelLevel.Application)]
		public double CornerRadius
		{
			get
			{
				return _cornerRadius;
			}
			set
			{
				if (value != _cornerRadius)
				{
					_cornerRadius = value;
					CommentShape._border.CornerRadius = new System.Windows.CornerRadius(_cornerRadius);
					OnLayoutChanged();
				}
			}
		}

		private FontOptions FontOptions
		{
			get
			{
				// Parses Font on first use and keeps the result until the Font setter clears it.
				return _fontOptions ??
					   (_fontOptions = FontOptions.Deserialize(Font));
			}
		}

		/// <summary>
		/// Gets or sets the font format to display this shape.
		/// </summary>
		[Editor(typeof(FontEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ModelLevel(ModelLevel.Application)]
		[DefaultValue("FF=MS Reference Sans Serif")]
		[Category("Surface Rendering")]
		[DisplayName("Font")]
		[Description("Defines the text font.")]
		public string Font
		{
			get
			{
				return _font;
			}
			set
			{
				if (value == _font)
					return;

				_font = value;
				// Clearing the parsed options first makes the FontOptions getter parse the new
				// string; if parsing gives null, the text element's font is left as it was.
				_fontOptions = null;

				if (FontOptions != null)
					FontOptions.Apply(CommentShape._text);

				OnLayoutChanged();
			}
		}

		/// <summary>
		/// Gets or sets if it has drop shadow.
		/// </summary>
		[ModelLevel(ModelLevel.Application)]
		[Editor(typeof(EnumEditor<ShowDropShadowEnum>), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Show Drop Shadow")]
		[Category("Surface Rendering")]
		[Description("Determine if the shape has a drop shadow.")]
		public string ShowDropShadow
		{
			get
			{
				return _showDropShadow;
			}
			set
			{
				if (value == ShowDropShadow)
					return;

				_showDropShadow = value;

				bool show;
				// Default, matched without regard to case, is stored as is and resolved to the
				// current set's setting; any other string is converted to bool and stored
				// normalized, so true becomes True.
				if (string.Compare(_showDropShadow, ShowDropShadowEnum.Default.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
				{
					show = ConvertUtilities.ChangeType<bool>(FontsAndColorsOptions.Current.CurrentSet.ShowCommentsDropShadows.ToString());
				}
				else
				{
					show = ConvertUtilities.ChangeType<bool>(_showDropShadow);
					_showDropShadow = show.ToString();
				}
				if (show)
					CommentShape._border.Effect = new DropShadowEffect();
				else
					CommentShape._border.Effect = null;

				OnLayoutChanged();
			}
		}

		private static string ShortenText(string text, int max)
		{
			// Longer text keeps max - 3 characters and appends the four characters " ...", so a
			// 20-character text with max 15 becomes 16 characters. Null and short text are
			// returned unchanged.
			if (text != null && text.Length > max)
				return text.Substring(0, max - 3) + " ...";

			return text;
		}

		// IDisplayable.

		/// <summary>
		/// Gets the display name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (Text == null)
					return string.Empty;

				// Only the first line is used, cut at the first CR or LF, so a text whose first
				// line is Fix order yields Fix order, which at 9 characters is not shortened.
				int index = Text.IndexOfAny(new[] { '\r', '\n' });
				if (index < 0)
					return ShortenText(Text, 15);

				return ShortenText(Text.Substring(0, index), 15);
			}
		}

		// INamedObject.

		string INamedObject.Name
		{
			get
			{
				// Every comment reports the same fixed name, reachable only through the interface
				// since the member is implemented explicitly.
				return "Comment";
			}
		}
	}
}
