/*
 * A shader effect that draws its element through the Grayscale.ps pixel shader. One frozen
 * PixelShader, loaded once in the static constructor, is shared by every instance.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalreTo.Modeler.Resources;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Renders its element in shades of grey (a disabled entity), through the Grayscale.ps pixel
    /// shader.
    /// </summary>
    public class GrayscaleEffect : ShaderEffect
    {
        private static readonly PixelShader pixelShader;

        /// <summary>
        /// This registers Input as sampler register 0 of the shader. By default it samples the
        /// rendered element itself.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        static GrayscaleEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = SR.BuildPackUri("Grayscale.ps");
            // Freezing makes the shared shader read-only, so every instance can use it.
            pixelShader.Freeze();
        }

        public GrayscaleEffect()
        {
            this.PixelShader = pixelShader;
            // This pushes the current Input value to the shader so the sampler is bound from the
            // start.
            this.UpdateShaderValue(GrayscaleEffect.InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
    }
}
