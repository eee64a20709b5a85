/*
 * Holds a font choice for the modeler's design surface: family, size, stretch, style, weight and
 * an optional line spacing and baseline. It can turn that choice into a WPF Typeface or into a
 * compact pipe-delimited string. Every property setter goes through OnPropertyChanged, which first
 * drops the cached Typeface so the next read rebuilds it from the current values. Deserialize
 * writes the fields directly, so it skips the setters' checks and raises no events. IDataErrorInfo
 * reports a single rule: a family name is required.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
	public class FontOptions : INotifyPropertyChanged, IDataErrorInfo
	{
		private double _size;
		private double _lineSpacing;
		private double _baseline;
		private FontStretchEnum _stretch;
		private FontStyleEnum _style;
		private FontWeightEnum _weight;

		private string _familyName;
		/// <summary>
		/// Built lazily by the Typeface getter and reset to null by Refresh; nothing else assigns
		/// it.
		/// </summary>
		private Typeface _typeface;

		public event PropertyChangedEventHandler PropertyChanged;

		public FontOptions()
		{
			_size = 12d;
			_stretch = FontStretchEnum.Normal;
			_weight = FontWeightEnum.Normal;
			_style = FontStyleEnum.Normal;

			// -1 marks "unset". The LineSpacing and Baseline setters accept only -1 or a positive
			// value, and Serialize and Typeface ignore any value not greater than zero.
			_lineSpacing = -1;
			_baseline = -1;
		}

		public void Refresh()
		{
			_typeface = null;
		}

		protected void OnPropertyChanged(string name)
		{
			OnPropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Clears the cache before notifying, so a handler that reads Typeface sees the new
			// values rather than the old face.
			Refresh();

			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		string IDataErrorInfo.Error
		{
			get
			{
				return Validate(null);
			}
		}

		string IDataErrorInfo.this[string columnName]
		{
			get
			{
				return Validate(columnName);
			}
		}

		/// <summary>
		/// columnName is ignored, so the same message is reported for every property and for the
		/// whole object while FamilyName is null or empty.
		/// </summary>
		protected virtual string Validate(string columnName)
		{
			if (string.IsNullOrEmpty(FamilyName))
			{
				return "Family Name must be specified.";
			}

			return null;
		}

		/// <summary>
		/// Looks up a public static property by name, ignoring case, on a WPF holder class such as
		/// FontWeights, so an enum value maps to the property with the same name. A null or empty
		/// name, no matching property, or a value that can't be cast to T all yield defaultValue.
		/// </summary>
		private static T GetField<T>(Type holder, string name, T defaultValue)
		{
			if (string.IsNullOrEmpty(name))
			{
				return defaultValue;
			}

			var property = holder.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (property == null)
			{
				return defaultValue;
			}

			try
			{
				return (T)property.GetValue(null, null);
			}
			catch
			{
				return defaultValue;
			}
		}

		public void Apply(TextBlock text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Typeface is null while FamilyName is null. In that case only the size is applied,
			// and the block keeps its other font settings.
			if (Typeface != null)
			{
				text.FontFamily = Typeface.FontFamily;
			}

			text.FontSize = Size;
			if (Typeface == null)
			{
				return;
			}

			text.FontStretch = Typeface.Stretch;
			text.FontStyle = Typeface.Style;
			text.FontWeight = Typeface.Weight;
		}

		public string Serialize()
		{
			if (string.IsNullOrEmpty(FamilyName))
			{
				return null;
			}

			var builder = new StringBuilder();
			// Family comes first, then only non-default values, with size always last. For
			// example, family Arial at size 12 with everything else default gives
			// "FF=Arial|SI=12".
			builder.Append("FF=" + FamilyName + "|");

			if (Stretch != FontStretchEnum.Normal)
			{
				builder.Append("SR=" + Stretch + "|");
			}
			if (Weight != FontWeightEnum.Normal)
			{
				builder.Append("WE=" + Weight + "|");
			}
			if (Style != FontStyleEnum.Normal)
			{
				builder.Append("ST=" + Style + "|");
			}
			// Only positive spacing and baseline are written; the -1 marker is left out, and
			// Deserialize restores it as the default.
			if (LineSpacing > 0)
			{
				builder.Append("LS=" + LineSpacing + "|");
			}
			if (Baseline > 0)
			{
				builder.Append("BL=" + Baseline + "|");
			}

			builder.Append("SI=" + Size);

			return builder.ToString();
		}

		public static FontOptions Deserialize(string text)
		{
			// Returns null rather than a default instance for empty input or when there is no FF
			// entry, matching Serialize returning null when there is no family.
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			var nvc = BrushEditorForm.Parse(text);
			var familyName = nvc.GetValue<string>("FF", null);
			if (string.IsNullOrEmpty(familyName))
			{
				return null;
			}

			// The fields are set directly, so the range checks in the Size, LineSpacing and
			// Baseline setters don't run and no PropertyChanged is raised. Missing keys take the
			// same defaults as the constructor.
			return new FontOptions
			{
				_familyName = familyName,
				_lineSpacing = nvc.GetValue<double>("LS", -1),
				_baseline = nvc.GetValue<double>("BL", -1),
				_style = nvc.GetValue<FontStyleEnum>("ST", FontStyleEnum.Normal),
				_weight = nvc.GetValue<FontWeightEnum>("WE", FontWeightEnum.Normal),
				_stretch = nvc.GetValue<FontStretchEnum>("SR", FontStretchEnum.Normal),
				_size = nvc.GetValue<double>("SI", 12d),
			};
		}

		[Browsable(false)]
		public Typeface Typeface
		{
			get
			{
				// Rebuilt only when the cache is empty, which is the case at first and again after
				// each property change via Refresh.
				if (_typeface == null && FamilyName != null)
				{
					var family = new FontFamily(FamilyName);
					if (Baseline > 0)
					{
						try
						{
							family.Baseline = Baseline;
						}
						catch
						{
							// read only property
						}
					}
					if (LineSpacing > 0)
					{
						try
						{
							family.LineSpacing = LineSpacing;
						}
						catch
						{
							// read only property
						}
					}
					// Enum names are mapped to members of WPF's FontStyles, FontWeights and
					// FontStretches by GetField, falling back to Normal when no member has that
					// name.
					var style = GetField(typeof(FontStyles), Style.ToString(), FontStyles.Normal);
					var weight = GetField(typeof(FontWeights), Weight.ToString(), FontWeights.Normal);
					var stretch = GetField(typeof(FontStretches), Stretch.ToString(), FontStretches.Normal);
					_typeface = new Typeface(family, style, weight, stretch);
				}

				return _typeface;
			}
		}

		[Editor(typeof(FontFamilyEditor), typeof(UITypeEditor))]
		[DisplayName("Family Name")]
		[DefaultValue(null)]
		public string FamilyName
		{
			get
			{
				return _familyName;
			}
			set
			{
				if (_familyName != value)
				{
					_familyName = value;
					OnPropertyChanged("FamilyName");
				}
			}
		}

		[Editor(typeof(FontSizeEditor), typeof(UITypeEditor))]
		[DefaultValue(12d)]
		public double Size
		{
			get
			{
				return _size;
			}
			set
			{
				// Zero and negative sizes are rejected; there is no upper limit.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException();
				}

				if (_size != value)
				{
					_size = value;
					OnPropertyChanged("Size");
				}
			}
		}

		[DefaultValue(-1d)]
		public double LineSpacing
		{
			get
			{
				return _lineSpacing;
			}
			set
			{
				// Accepts a positive value or exactly -1, the unset marker; 0 and any other
				// negative value throw. For example, 1.2 and -1 pass, while -0.5 throws.
				if (value == 0 || (value < 0 && value != -1))
				{
					throw new ArgumentOutOfRangeException();
				}

				if (_lineSpacing != value)
				{
					_lineSpacing = value;
					OnPropertyChanged("LineSpacing");
				}
			}
		}

		[DefaultValue(-1d)]
		public double Baseline
		{
			get
			{
				return _baseline;
			}
			set
			{
				// Same rule as LineSpacing: a positive value or exactly -1.
				if(value == 0 || (value < 0 && value != -1))
				{
					throw new ArgumentOutOfRangeException();
				}

				if (_baseline != value)
				{
					_baseline = value;
					OnPropertyChanged("Baseline");
				}
			}
		}

		[DefaultValue(FontStretchEnum.Normal)]
		public FontStretchEnum Stretch
		{
			get
			{
				return _stretch;
			}
			set
			{
				if (_stretch != value)
				{
					_stretch = value;
					OnPropertyChanged("Stretch");
				}
			}
		}

		[DefaultValue(FontWeightEnum.Normal)]
		public FontWeightEnum Weight
		{
			get
			{
				return _weight;
			}
			set
			{
				if (_weight != value)
				{
					_weight = value;
					OnPropertyChanged("Weight");
				}
			}
		}

		[DefaultValue(FontStyleEnum.Normal)]
		public FontStyleEnum Style
		{
			get
			{
				return _style;
			}
			set
			{
				if (_style != value)
				{
					_style = value;
					OnPropertyChanged("Style");
				}
			}
		}
	}
}
