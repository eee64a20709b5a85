using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalreTo.Modeler.Resources;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// The ColorToneEffect tones an image into a grayscale with
    /// light and dark colors.
    /// </summary>
    public class ColorToneEffect : ShaderEffect
    {
        /// <summary>
        /// Initialize the static properties.
        /// </summary>
        static ColorToneEffect()
        {
            // Create a shared PixelShader object.
            pixelShader = new PixelShader();
            // The pack URI must resolve to the compiled ColorTone.ps resource.
            pixelShader.UriSource = SR.BuildPackUri("ColorTone.ps");
            // Frozen so the single shader object can be shared by all instances.
            pixelShader.Freeze();
        }

        /// <summary>
        /// Create a new ColorToneEffect object.
        /// </summary>
        public ColorToneEffect()
        {
            // Explicity set the pixel shader.
            this.PixelShader = pixelShader;

            // Update each DependencyProperty that's registered with a shader register.  This
            // is needed to ensure the shader gets sent the proper default value.
            UpdateShaderValue(InputProperty);
            // This pushes the default 0.5 to register c0; without it the shader keeps no value
            // until Desaturation is set.
            UpdateShaderValue(DesaturationProperty);
            // Toned defaults to 1.0 and is written to register c1.
            UpdateShaderValue(TonedProperty);
            // Colours are sent to the shader as four floats, each channel scaled into 0 to 1.
            UpdateShaderValue(LightColorProperty);
            // Every constant registered with a PixelShaderConstantCallback must also be pushed
            // here.
            UpdateShaderValue(DarkColorProperty);
        }

        /// <summary>
        /// Gets or sets the Input shader property.
        /// </summary>
        public Brush Input
        {
            // The sampler is bound to shader register s0.
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Desaturation shader property.
        /// </summary>
        public double Desaturation
        {
            get { return (double)GetValue(DesaturationProperty); }
            set { SetValue(DesaturationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Toned shader property.
        /// </summary>
        public double Toned
        {
            get { return (double)GetValue(TonedProperty); }
            set { SetValue(TonedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the LightColor shader property.
        /// </summary>
        public Color LightColor
        {
            // Written to register c2; the default is opaque FF,E5,80 in R, G, B.
            get { return (Color)GetValue(LightColorProperty); }
            set { SetValue(LightColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DarkColor shader property.
        /// </summary>
        public Color DarkColor
        {
            // Written to register c3; the default is opaque 33,80,00 in R, G, B.
            get { return (Color)GetValue(DarkColorProperty); }
            set { SetValue(DarkColorProperty, value); }
        }

        /// <summary>
        /// Identifies the Input dependency property.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(ColorToneEffect), 0);

        /// <summary>
        /// Identifies the Desaturation dependency property.
        /// </summary>
        public static readonly DependencyProperty DesaturationProperty =
            DependencyProperty.Register("Desaturation", typeof(double), typeof(ColorToneEffect),
                                   new UIPropertyMetadata(.5, PixelShaderConstantCallback(0)));

        /// <summary>
        /// Identifies the Toned dependency property.
        /// </summary>
        public static readonly DependencyProperty TonedProperty =
            DependencyProperty.Register("Toned", typeof(double), typeof(ColorToneEffect),
                                   new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Identifies the LightColor dependency property.
        /// </summary>
        public static readonly DependencyProperty LightColorProperty =
            DependencyProperty.Register("LightColor", typeof(Color), typeof(ColorToneEffect),
                                   new UIPropertyMetadata(Color.FromArgb(0xff, 0xff, 0xe5, 0x80), PixelShaderConstantCallback(2)));


        /// <summary>
        /// Identifies the DarkColor dependency property.
        /// </summary>
        public static readonly DependencyProperty DarkColorProperty =
            DependencyProperty.Register("DarkColor", typeof(Color), typeof(ColorToneEffect),
                                   new UIPropertyMetadata(Color.FromArgb(0xff, 0x33, 0x80, 0x00), PixelShaderConstantCallback(3)));

        /// <summary>
        /// Assigned once in the static constructor and never replaced.
        /// </summary>
        private static PixelShader pixelShader;
    }
}
