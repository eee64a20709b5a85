using System;
using System.Diagnostics;
using System.Windows.Media;

namespace GalreTo.Modeler.Utilities
{
	/// <summary>
	/// The Hsb class represents colours in the HSB colour space.
	/// </summary>
	[DebuggerDisplay("H:{Hue} S:{Saturation} B:{Brightness}")]
	public sealed class Hsb : IEquatable<Hsb>, IComparable<Hsb>, IComparable
	{
		private float _hue;
		private float _saturation;
		private float _brightness;
		private Hsb _complementary;

		/// <summary>
		/// Initilizes a new instance of the Hsb color with float values in the 0-1.0 range.
		/// </summary>
		/// <param name="hue">The hue.</param>
		/// <param name="saturation">The saturation.</param>
		/// <param name="brightness">The brightness.</param>
		public Hsb(float hue, float saturation, float brightness)
		{
			Hue = hue;
			Saturation = saturation;
			Brightness = brightness;
		}

		/// <summary>
		/// Gets the hue.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The hue.</returns>
		public static float GetHue(Color color)
		{
			// The WPF colour is copied into System.Drawing.Color to reuse its conversion. The
			// result is in degrees, not the 0 to 1 range of Hue.
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetHue();
		}

		/// <summary>
		/// Gets the saturation.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The saturation.</returns>
		public static float GetSaturation(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetSaturation();
		}

		/// <summary>
		/// Gets the brightness.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The brightness.</returns>
		public static float GetBrightness(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness();
		}

		/// <summary>
		/// Converts an rgb color value to an Hsb color.
		/// </summary>
		/// <param name="color">A <see cref="Color" />.</param>
		/// <returns>The new Hsb color value.</returns>
		public static Hsb FromColor(Color color)
		{
			return FromColor(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
		}

		/// <summary>
		/// Converts an rgb color value to an Hsb color.
		/// </summary>
		/// <param name="color">A <see cref="System.Drawing.Color" />.</param>
		/// <returns>The new Hsb color value.</returns>
		public static Hsb FromColor(System.Drawing.Color color)
		{
			// System.Drawing reports hue in degrees from 0 to 360, while this class keeps hue in 0
			// to 1. Example: cyan at 180 degrees becomes 0.5. Brightness here is the HSL
			// lightness, (max + min) / 2, which ToColor inverts.
			return new Hsb(color.GetHue() / 360F, color.GetSaturation(), color.GetBrightness());
		}

		/// <summary>
		/// Converts an rgb color value to an Hsb color.
		/// </summary>
		/// <param name="color">A <see cref="Color"/>.</param>
		/// <returns>The new Hsb color value.</returns>
		public static Color ToComplementaryColor(Color color)
		{
			Hsb hsbColor = FromColor(color);
			return hsbColor.Complementary.ToColor();
		}

		#region IEquatable<Hsb> Membres

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return _hue.GetHashCode() ^ _saturation.GetHashCode() ^ _brightness.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			Hsb hsb = obj as Hsb;

			if (ReferenceEquals(hsb, null))
				return false;

			return Equals(hsb);
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns>true if x equals y; false otherwise.</returns>
		public static bool operator ==(Hsb x, Hsb y)
		{
			if (ReferenceEquals(x, null))
				return ReferenceEquals(y, null);

			return x.Equals(y);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns>true if x does not equal y; false otherwise.</returns>
		public static bool operator !=(Hsb x, Hsb y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Determines whether the specified Hsb is equal to this instance.
		/// </summary>
		/// <param name="obj">The Hsb to compare with this instance.</param>
		/// <returns><c>true</c> if the specified Hsb is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(Hsb obj)
		{
			if (ReferenceEquals(obj, null))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Floats are compared exactly, and GetHashCode hashes the same three fields, so equal
			// instances share a hash.
			return _brightness == obj._brightness && _hue == obj._hue && _saturation == obj._saturation;
		}

		#endregion

		/// <summary>
		/// Gets the complementary color.
		/// </summary>
		public Hsb Complementary
		{
			get
			{
				if (_complementary == null)
				{
					// The complement turns hue by half a circle. Example: 0.75 becomes 0.25. The
					// result is cached on first use.
					float hue = _hue + 0.5f;

					if (hue > 1)
						hue--;

					_complementary = new Hsb(hue, _saturation, _brightness);
				}

				return _complementary;
			}
		}

		/// <summary>
		/// Converts the current Hsb color value to a 32 bit rgb color value.
		/// </summary>
		/// <returns>The converted <see cref="Color" />.</returns>
		public Color ToColor()
		{
			return ToColor(255);
		}

		/// <summary>
		/// Converts the current Hsb color value to a 32 bit rgb color value.
		/// </summary>
		/// <param name="a">Value of the alpha channel.</param>
		/// <returns>The converted <see cref="Color" />.</returns>
		public Color ToColor(byte a)
		{
			float rn;
			float gn;
			float bn;

			// Zero brightness is black whatever the hue, and zero saturation gives a grey of the
			// brightness value.
			if (_brightness == 0)
			{
				rn = 0;
				gn = 0;
				bn = 0;
			}
			else if (_saturation == 0)
			{
				rn = _brightness;
				gn = _brightness;
				bn = _brightness;
			}
			else
			{
				float temp2;
#pragma warning disable 1718
				// Below half brightness, temp2 is B × (1 + S). Example: B 0.25 and S 0.5 give
				// temp2 0.375 and temp1 0.125.
				if (_brightness < 0.5f)
#pragma warning restore 1718
					temp2 = _brightness * (1f + _saturation);
				else
					temp2 = (_brightness + _saturation) - (_brightness * _saturation);

				float temp1 = 2f * _brightness - temp2;
				// HSL inversion. Example: pure red (H 0, S 1, B 0.5) gives temp2 = 1 and temp1 =
				// 0. Red samples hue 0.333 and gets 1, green samples 0 and gets 0, blue wraps
				// -0.333 to 0.667 and gets 0, so the result is (255, 0, 0).
				rn = RgbFromHue(_hue + 0.33333334f, temp1, temp2);
				gn = RgbFromHue(_hue, temp1, temp2);
				bn = RgbFromHue(_hue - 0.33333334f, temp1, temp2);
			}
			
			// Casting to byte truncates rather than rounds. Example: 0.5 becomes 127, not 128.
			return Color.FromArgb(a, (byte)(255 * (rn)), (byte)(255 * (gn)), (byte)(255 * (bn)));
		}

		private static float RgbFromHue(float h, float v1, float v2)
		{
			// Inputs lie between -1/3 and 4/3, so a single wrap by one turn brings them into 0 to
			// 1.
			if (h < 0f)
				h += 1f;
			else if (h > 1f)
				h -= 1f;

			float result;

                if (6f * h < 1f)
				result = v1 + (v2 - v1) * h * 6f;
			else if (2f * h < 1f)
				result = v2;
			else if (3f * h < 2f)
				result = v1 + (v2 - v1) * (0.6666667f - h) * 6f;
			else
				result = v1;

			return result;
		}

		/// <summary>
		/// Sets the color brightness.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="brightness">The brightness delta.</param>
		/// <returns>A new <see cref="Color"/>.</returns>
		public static Color SetBrightness(Color color, float brightness)
		{
			Hsb hsb = Hsb.FromColor(color);
			// The given value replaces the brightness, after clamping to 0 to 1; it is not added
			// to it.
			hsb.Brightness = brightness;
			return hsb.ToColor();
		}

		/// <summary>
		/// Sets the color saturation.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="saturation">The saturation delta.</param>
		/// <returns>A new <see cref="Color"/>.</returns>
		public static Color SetSaturation(Color color, float saturation)
		{
			Hsb hsb = Hsb.FromColor(color);
			hsb.Saturation = saturation;
			return hsb.ToColor();
		}

		/// <summary>
		/// Sets the color hue.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="hue">The hue delta.</param>
		/// <returns>A new <see cref="Color"/>.</returns>
		public static Color SetHue(Color color, float hue)
		{
			Hsb hsb = Hsb.FromColor(color);
			hsb.Hue = hue;
			return hsb.ToColor();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return "H:" + _hue + " S:" + _saturation + " B:" + _brightness;
		}

		/// <summary>
		/// Gets the hue value.
		/// </summary>
		public float Hue
		{
			get
			{
				return _hue;
			}
			set
			{
				// Out-of-range values are clamped, not wrapped: a hue of 1.2 becomes 1, not 0.2.
				// All three components stay within 0 to 1.
				_hue = (value > 1F ? 1F : (value < 0F ? 0F : value));
			}
		}

		/// <summary>
		/// Gets the saturation value.
		/// </summary>
		public float Saturation
		{
			get
			{
				return _saturation;
			}
			set
			{
				_saturation = (value > 1F ? 1F : (value < 0F ? 0F : value));
			}
		}

		/// <summary>
		/// Gets the brightness value.
		/// </summary>
		public float Brightness
		{
			get
			{
				return _brightness;
			}
			set
			{
				_brightness = (value > 1F ? 1F : (value < 0F ? 0F : value));
			}
		}

		int IComparable.CompareTo(object obj)
		{
			// Any object that is not an Hsb becomes null and so compares as greater.
			return CompareTo(obj as Hsb);
		}

		/// <summary>
		/// Compares the current instance with another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This instance precedes <paramref name="other"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other"/>. Greater than zero This instance follows <paramref name="other"/> in the sort order.
		/// </returns>
		public int CompareTo(Hsb other)
		{
			if (other == null)
				return 1;

			// Ordering uses hue only, so two different colours with equal hue compare as 0 even
			// though Equals is false. Null sorts before any instance.
			return _hue.CompareTo(other._hue);
		}
	}
}
