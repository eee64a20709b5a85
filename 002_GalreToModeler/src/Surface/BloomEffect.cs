using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalreTo.Modeler.Resources;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// The BloomEffect allows to adjust some parameters on an image,
    /// namely its intensity and saturation.
    /// </summary>
    public class BloomEffect : ShaderEffect
    {
        /// <summary>
        /// Initialize the static properties.
        /// </summary>
        static BloomEffect()
        {
            // Create a shared PixelShader object.
            pixelShader = new PixelShader();
            // The pack URI must resolve to a compiled shader resource in this assembly, or loading
            // the shader fails.
            pixelShader.UriSource = SR.BuildPackUri("Bloom.ps");
            // Freezing makes the one shader shareable by every BloomEffect instance and
            // unchangeable after this point.
            pixelShader.Freeze();
        }

        /// <summary>
        /// Create a new BloomEffect object.
        /// </summary>
        public BloomEffect()
        {
            // Explicity set the pixel shader.
            this.PixelShader = pixelShader;

            // Update each DependencyProperty that's registered with a shader register.  This
            // is needed to ensure the shader gets sent the proper default value.
            this.UpdateShaderValue(BloomEffect.InputProperty);
            // Without these calls the shader registers keep no value until a property is first
            // set, so the default 1.0 values would never reach the GPU.
            this.UpdateShaderValue(BloomEffect.BloomIntensityProperty);
            // Every constant registered with PixelShaderConstantCallback needs a matching
            // UpdateShaderValue here.
            this.UpdateShaderValue(BloomEffect.BaseIntensityProperty);
            // The order of these calls does not matter; each one writes its own register.
            this.UpdateShaderValue(BloomEffect.BloomSaturationProperty);
            // A new shader constant added below must also be pushed here.
            this.UpdateShaderValue(BloomEffect.BaseSaturationProperty);
        }

        /// <summary>
        /// Gets or sets the Input shader property.
        /// </summary>
        public Brush Input
        {
            // The sampler is bound to shader register s0, from index 0 in
            // RegisterPixelShaderSamplerProperty.
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the BloomIntensity shader property.
        /// </summary>
        public double BloomIntensity
        {
            // Written to register c0; the index in each PixelShaderConstantCallback must match the
            // register the compiled Bloom.ps reads.
            get { return (double)this.GetValue(BloomIntensityProperty); }
            set { this.SetValue(BloomIntensityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the BaseIntensity shader property.
        /// </summary>
        public double BaseIntensity
        {
            // Written to register c1.
            get { return (double)this.GetValue(BaseIntensityProperty); }
            set { this.SetValue(BaseIntensityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the BloomSaturation shader property.
        /// </summary>
        public double BloomSaturation
        {
            // Written to register c2.
            get { return (double)this.GetValue(BloomSaturationProperty); }
            set { this.SetValue(BloomSaturationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the BaseSaturation shader property.
        /// </summary>
        public double BaseSaturation
        {
            get { return (double)this.GetValue(BaseSaturationProperty); }
            // Written to register c3; all four values default to 1.0.
            set { this.SetValue(BaseSaturationProperty, value); }
        }

        /// <summary>
        /// Identifies the BloomEffect's Input dependency property.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BloomEffect), 0);

        /// <summary>
        /// Identifies the BloomEffect's BloomIntensity dependency property.
        /// </summary>
        public static readonly DependencyProperty BloomIntensityProperty =
            DependencyProperty.Register("BloomIntensity", typeof(double), typeof(BloomEffect),
                                   new UIPropertyMetadata(1.0, PixelShaderConstantCallback(0)));

        /// <summary>
        /// Identifies the BloomEffect's BaseIntensity dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseIntensityProperty =
            DependencyProperty.Register("BaseIntensity", typeof(double), typeof(BloomEffect),
                                   new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Identifies the BloomEffect's BloomSaturation dependency property.
        /// </summary>
        public static readonly DependencyProperty BloomSaturationProperty =
            DependencyProperty.Register("BloomSaturation", typeof(double), typeof(BloomEffect),
                                   new UIPropertyMetadata(1.0, PixelShaderConstantCallback(2)));

        /// <summary>
        /// Identifies the BloomEffect's BaseSaturation dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseSaturationProperty =
            DependencyProperty.Register("BaseSaturation", typeof(double), typeof(BloomEffect),
                                   new UIPropertyMetadata(1.0, PixelShaderConstantCallback(3)));

        /// <summary>
        /// The static constructor assigns this after the static DependencyProperty fields are
        /// initialized, and before any instance constructor reads it.
        /// </summary>
        private static PixelShader pixelShader;
    }
}
