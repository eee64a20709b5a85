/*
 * WPF shader effect that runs a compiled pixel shader, loaded once from a pack resource, over the
 * element it is applied to. Each tunable value is a dependency property whose change callback
 * copies it into a numbered shader constant register. As a result, setting, binding or animating a
 * property updates the shader. Input is the brush the shader samples through sampler register 0.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalreTo.Modeler.Resources;

namespace GalreTo.Modeler.Surface
{
    public class ToneMappingEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler registers and constant registers are separate sets, so sampler 0 here and
        /// constant 0 for Exposure do not clash.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ToneMappingEffect), 0);
        /// <summary>
        /// PixelShaderConstantCallback(0) writes each new Exposure to constant register 0. The
        /// numbers 0 to 6 used below must match the register layout compiled into the shader.
        /// </summary>
        public static readonly DependencyProperty ExposureProperty = DependencyProperty.Register("Exposure", typeof(double), typeof(ToneMappingEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));
        public static readonly DependencyProperty DefogProperty = DependencyProperty.Register("Defog", typeof(double), typeof(ToneMappingEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));
        public static readonly DependencyProperty GammaProperty = DependencyProperty.Register("Gamma", typeof(double), typeof(ToneMappingEffect), new UIPropertyMetadata(0.454545, PixelShaderConstantCallback(2)));
        /// <summary>
        /// A Color reaches its register as four float components.
        /// </summary>
        public static readonly DependencyProperty FogColorProperty = DependencyProperty.Register("FogColor", typeof(Color), typeof(ToneMappingEffect), new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(3)));
        public static readonly DependencyProperty VignetteRadiusProperty = DependencyProperty.Register("VignetteRadius", typeof(double), typeof(ToneMappingEffect), new UIPropertyMetadata(0.35, PixelShaderConstantCallback(4)));
        /// <summary>
        /// A Point fills two components of register 5.
        /// </summary>
        public static readonly DependencyProperty VignetteCenterProperty = DependencyProperty.Register("VignetteCenter", typeof(Point), typeof(ToneMappingEffect), new UIPropertyMetadata(new Point(0.5, 0.5), PixelShaderConstantCallback(5)));
        public static readonly DependencyProperty BlueShiftProperty = DependencyProperty.Register("BlueShift", typeof(double), typeof(ToneMappingEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(6)));

        /// <summary>
        /// Shared by every instance; it is frozen in the static constructor, so it cannot change
        /// afterwards.
        /// </summary>
        private static PixelShader pixelShader = new PixelShader();

        static ToneMappingEffect()
        {
            // The source must be set before Freeze, because a frozen object rejects further
            // changes.
            pixelShader.UriSource = SR.BuildPackUri("ToneMapping.ps");
            pixelShader.Freeze();
        }

        public ToneMappingEffect()
        {
            PixelShader = pixelShader;

            // Change callbacks fire only when a value changes, so each register is pushed once
            // here. Without these calls the metadata defaults, such as Gamma 0.454545, would not
            // reach the shader until a property was set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ExposureProperty);
            UpdateShaderValue(DefogProperty);
            UpdateShaderValue(GammaProperty);
            UpdateShaderValue(FogColorProperty);
            UpdateShaderValue(VignetteRadiusProperty);
            UpdateShaderValue(VignetteCenterProperty);
            UpdateShaderValue(BlueShiftProperty);
        }

        /// <summary>
        /// Each wrapper reads and writes only through GetValue and SetValue, so code and bindings
        /// take the same path and trigger the register update.
        /// </summary>
        public System.Windows.Media.Brush Input
        {
            get { return ((System.Windows.Media.Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }

        public double Exposure
        {
            get { return ((double)(GetValue(ExposureProperty))); }
            set { SetValue(ExposureProperty, value); }
        }

        public double Defog
        {
            get { return ((double)(GetValue(DefogProperty))); }
            set { SetValue(DefogProperty, value); }
        }

        public double Gamma
        {
            get { return ((double)(GetValue(GammaProperty))); }
            set { SetValue(GammaProperty, value); }
        }

        public System.Windows.Media.Color FogColor
        {
            get { return ((System.Windows.Media.Color)(GetValue(FogColorProperty))); }
            set { SetValue(FogColorProperty, value); }
        }

        public double VignetteRadius
        {
            get { return ((double)(GetValue(VignetteRadiusProperty))); }
            set { SetValue(VignetteRadiusProperty, value); }
        }

        public Point VignetteCenter
        {
            get { return ((Point)(GetValue(VignetteCenterProperty))); }
            set { SetValue(VignetteCenterProperty, value); }
        }

        public double BlueShift
        {
            get { return ((double)(GetValue(BlueShiftProperty))); }
            set { SetValue(BlueShiftProperty, value); }
        }
    }
}
