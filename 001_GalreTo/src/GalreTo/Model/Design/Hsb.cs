using System;
using System.Diagnostics;
using System.Drawing;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides <b>H</b>ue, <b>S</b>aturation and <b>B</b>rightness functions.
    /// </summary>
    [DebuggerDisplay("H:{Hue} S:{Saturation} B:{Brightness}")]
    public sealed class Hsb : IEquatable<Hsb>, IComparable<Hsb>, IComparable
    {
        /// <summary>
        /// Initialize a new instance of <see cref="Hsb"/> class.
        /// </summary>
        /// <param name="hue">Hue part.</param>
        /// <param name="saturation">Saturation part.</param>
        /// <param name="brightness">Brightness part.</param>
        public Hsb(float hue, float saturation, float brightness)
        {
            // The values go through the property setters, so a new instance starts with each part
            // clamped to the setters' range.
            this.Hue = hue;
            this.Saturation = saturation;
            this.Brightness = brightness;
        }

        /// <summary>
        /// Gets a new instance of <see cref="Hsb"/> class from a color.
        /// </summary>
        /// <param name="color">Color to use.</param>
        /// <returns>A new instance of <see cref="Hsb"/> class.</returns>
        public static Hsb FromColor(Color color)
        {
            // Only the hue is rescaled. Saturation and brightness from Color are passed through as
            // they are, and all three are then clamped by the constructor.
            return new Hsb(color.GetHue() / Handler.GetValue<float>(2548, Assembly.GetExecutingAssembly()), color.GetSaturation(), color.GetBrightness());
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Hsb"/>.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal instances always hash alike.
            // XOR is symmetric, so swapping two equal-valued parts gives the same hash.
            return this.hue.GetHashCode() ^ this.saturation.GetHashCode() ^ this.brightness.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Hsb"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="Hsb"/>.</param>
        /// <returns>true if the specified <see cref="Object"/> is equal to the current <see cref="Hsb"/>; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The as-cast turns any non-Hsb argument into null, so this returns false instead of
            // throwing.
            Hsb p = obj as Hsb;
            if (object.ReferenceEquals(p, null))
            {
                return false;
            }

            return Equals(p);
        }

        /// <summary>
        /// Determines if the left object is equal to the right object.
        /// </summary>
        /// <param name="x">Left object.</param>
        /// <param name="y">Right object.</param>
        /// <returns>A boolean indicating if the left object is equal to the right object.</returns>
        public static bool operator ==(Hsb x, Hsb y)
        {
            // Two null operands are equal. A null left operand never calls Equals, so it cannot
            // throw.
            if (object.ReferenceEquals(x, null))
            {
                return object.ReferenceEquals(y, null);
            }

            // Equals handles a null right operand by returning false.
            return x.Equals(y);
        }

        /// <summary>
        /// Determines if the left object is different to the right object.
        /// </summary>
        /// <param name="x">Left object.</param>
        /// <param name="y">Right object.</param>
        /// <returns>A boolean indicating if the left object is different to the right object.</returns>
        public static bool operator !=(Hsb x, Hsb y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Hsb"/> is equal to the current <see cref="Hsb"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Hsb"/> to compare with the current <see cref="Hsb"/>.</param>
        /// <returns>true if the specified <see cref="Hsb"/> is equal to the current <see cref="Hsb"/>; otherwise, false.</returns>
        public bool Equals(Hsb obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // This is an exact float comparison, so values that differ only by rounding error
            // count as different.
            return ((this.brightness == obj.brightness) && (this.hue == obj.hue) && (this.saturation == obj.saturation));
        }

        /// <summary>
        /// Returns an <see cref="Hsb"/> class that has the brightness of the existing color
        /// and the hue and saturation of the new mix.
        /// </summary>
        public Hsb Complementary
        {
            get
            {
                // The result is computed on first read and cached. Setting Hue, Saturation or
                // Brightness clears the cache, so the next read computes it again.
                if (this.complementary == null)
                {
                    float hue = this.hue + Handler.GetValue<float>(1106, Assembly.GetExecutingAssembly());

                    // The shifted hue is wrapped by subtracting the same upper bound the Hue
                    // setter clamps to. It is kept in a local, so this instance's own hue stays
                    // as it was.
                    if (hue > Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()))
                    {
                        hue -= Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly());
                    }

                    this.complementary = new Hsb(hue, this.saturation, this.brightness);
                }

                return this.complementary;
            }
        }

        /// <summary>
        /// Returns an sRGB hex-triple that has the complementary brightness of the existing color.
        /// </summary>
        /// <param name="color">Color to convert.</param>
        /// <returns>The sRGB hex-triple that has the complementary brightness of the existing color.</returns>
        public static Color ToComplementaryColor(Color color)
        {
            // A fresh instance is built for each call, so the cached complementary value never
            // carries over between colours.
            Hsb hsb = Hsb.FromColor(color);
            return hsb.Complementary.ToColor();
        }

        /// <summary>
        /// Returns an sRGB hex-triple that has the same characteristic as the current <see cref="Hsb"/>.
        /// </summary>
        /// <returns>The sRGB hex-triple that has the same characteristic as the current <see cref="Hsb"/>.</returns>
        public Color ToColor()
        {
            float tr, tg, tb;

            // When brightness sits at the lower clamp bound, all three channels take that bound,
            // whatever the hue and saturation.
            if (brightness == Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()))
            {
                tr = Handler.GetValue<float>(180, Assembly.GetExecutingAssembly());
                tg = Handler.GetValue<float>(180, Assembly.GetExecutingAssembly());
                tb = Handler.GetValue<float>(180, Assembly.GetExecutingAssembly());
            }
            else if (saturation == Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()))
            {
                tr = brightness;
                tg = brightness;
                tb = brightness;
            }
            else
            {

                float t2;

                // The upper interpolation limit t2 is chosen by which side of a brightness
                // threshold the colour falls on. t1 is then derived from it and is the lower
                // limit.
                if (brightness < Handler.GetValue<double>(2441, Assembly.GetExecutingAssembly()))
                {
                    t2 = brightness * (Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()) + saturation);
                }
                else
                {
                    t2 = (brightness + saturation) - (saturation * brightness);
                }

                float t1 = Handler.GetValue<float>(3263, Assembly.GetExecutingAssembly()) * brightness - t2;

                // Red and blue are sampled at the hue shifted by the same offset in opposite
                // directions, and green at the hue itself.
                tr = CalculateColorComponent(hue + Handler.GetValue<float>(3246, Assembly.GetExecutingAssembly()), t1, t2);
                tg = CalculateColorComponent(hue, t1, t2);
                tb = CalculateColorComponent(hue - Handler.GetValue<float>(3246, Assembly.GetExecutingAssembly()), t1, t2);
            }

            // Each channel is scaled by one factor and truncated by the int cast, not rounded.
            // Color.FromArgb throws ArgumentException for a channel outside 0 to 255.
            return Color.FromArgb((int)(Handler.GetValue<float>(569, Assembly.GetExecutingAssembly()) * tr), (int)(Handler.GetValue<float>(569, Assembly.GetExecutingAssembly()) * tg), (int)(Handler.GetValue<float>(569, Assembly.GetExecutingAssembly()) * tb));
        }

        /// <summary>
        /// Computes the color component.
        /// </summary>
        /// <param name="hue">The hue.</param>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>The color component.</returns>
        private static float CalculateColorComponent(float hue, float t1, float t2)
        {
            // Only one shift is applied, so a hue more than one period outside the range is not
            // fully wrapped.
            if (hue < Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()))
            {
                hue += Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly());
            }
            else if (hue > Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()))
            {
                hue -= Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly());
            }

            float c;

            // The branches are tested in order, giving a rising ramp from t1, a plateau at t2, a
            // falling ramp, and t1 for the rest.
            if ((Handler.GetValue<float>(3405, Assembly.GetExecutingAssembly()) * hue) < Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()))
            {
                c = t1 + (t2 - t1) * hue * Handler.GetValue<float>(3405, Assembly.GetExecutingAssembly());
            }
            else if ((Handler.GetValue<float>(3263, Assembly.GetExecutingAssembly()) * hue) < Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()))
            {
                c = t2;
            }
            else if ((Handler.GetValue<float>(845, Assembly.GetExecutingAssembly()) * hue) < Handler.GetValue<float>(3263, Assembly.GetExecutingAssembly()))
            {
                c = t1 + (t2 - t1) * (Handler.GetValue<float>(1192, Assembly.GetExecutingAssembly()) - hue) * Handler.GetValue<float>(3405, Assembly.GetExecutingAssembly());
            }
            else
            {
                c = t1;
            }

            return c;
        }

        /// <summary>
        /// Gets an sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified brightness.
        /// </summary>
        /// <param name="color">Colors to use.</param>
        /// <param name="brightness">Brightness.</param>
        /// <returns>An sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified brightness.</returns>
        public static Color SetBrightness(Color color, float brightness)
        {
            Hsb hsb = Hsb.FromColor(color);
            // The setter clamps the new brightness, so out-of-range input is held at the bound.
            hsb.Brightness = brightness;
            return hsb.ToColor();
        }

        /// <summary>
        /// Gets an sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified saturation.
        /// </summary>
        /// <param name="color">Colors to use.</param>
        /// <param name="saturation">Saturation.</param>
        /// <returns>An sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified saturation.</returns>
        public static Color SetSaturation(Color color, float saturation)
        {
            Hsb hsb = Hsb.FromColor(color);
            hsb.Saturation = saturation;
            return hsb.ToColor();
        }

        /// <summary>
        /// Gets an sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified hue.
        /// </summary>
        /// <param name="color">Colors to use.</param>
        /// <param name="hue">hue.</param>
        /// <returns>An sRGB hex-triple that has the same characteristic as the color parameter 
        /// but with a modified hue.</returns>
        public static Color SetHue(Color color, float hue)
        {
            Hsb hsb = Hsb.FromColor(color);
            // The hue is clamped, not wrapped. A value past the upper bound is held there.
            hsb.Hue = hue;
            return hsb.ToColor();
        }

        /// <summary>
        /// Gets the string representation of the current object.
        /// </summary>
        /// <returns>The string representation of the current object.</returns>
        public override string ToString()
        {
            // The float parts are concatenated with the current culture's formatting, so the
            // decimal separator can vary.
            return Handler.GetValue<string>(633, Assembly.GetExecutingAssembly()) + this.hue + Handler.GetValue<string>(1113, Assembly.GetExecutingAssembly()) + this.saturation + Handler.GetValue<string>(331, Assembly.GetExecutingAssembly()) + this.brightness;
        }

        /// <summary>
        /// Gets or sets the hue part of this <see cref="Hsb"/>.
        /// </summary>
        /// <value>The hue part.</value>
        public float Hue
        {
            get
            {
                return this.hue;
            }
            set
            {
                // Values are clamped to the lower and upper bounds. NaN fails both comparisons, so
                // it is stored unchanged. The same applies to the other two setters.
                this.hue = (value > Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()) : ((value < Handler.GetValue<float>(180, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()) : value);
                this.complementary = null;
            }
        }

        /// <summary>
        /// Gets or sets the saturation part of this <see cref="Hsb"/>.
        /// </summary>
        /// <value>The saturation part.</value>
        public float Saturation
        {
            get
            {
                return this.saturation;
            }
            set
            {
                this.saturation = (value > Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()) : ((value < Handler.GetValue<float>(180, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()) : value);
                this.complementary = null;
            }
        }

        /// <summary>
        /// Gets or sets the brightness part of this <see cref="Hsb"/>.
        /// </summary>
        /// <value>The brightness part.</value>
        public float Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = (value > Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()) : ((value < Handler.GetValue<float>(180, Assembly.GetExecutingAssembly())) ? Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()) : value);
                this.complementary = null;
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-Hsb argument becomes null and so compares as smaller than this instance.
            return this.CompareTo(obj as Hsb);
        }

        /// <summary>
        /// Compares to <see cref="Hsb"/> parameter.
        /// </summary>
        /// <param name="other">Other <see cref="Hsb"/>.</param>
        /// <returns>A signed number indicating the relative values of this instance and the other parameter.</returns>
        public int CompareTo(Hsb other)
        {
            if (other == null)
            {
                return 1;
            }

            // Only the hue is compared, so instances that differ only in saturation or brightness
            // compare as 0 even though Equals returns false.
            return this.hue.CompareTo(other.hue);
        }
        
        /// <summary>
        /// This stays null until Complementary is read, and again after a part is set.
        /// </summary>
        Hsb complementary;
        float hue;
        float saturation;
        float brightness;
    }
}
