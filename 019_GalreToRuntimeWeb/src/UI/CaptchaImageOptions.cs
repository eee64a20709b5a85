/*
 * Bit flags that pack three separate settings into one value: font warp in bits 0–3, background
 * noise in bits 4–7 and line noise in bits 8–11. Each group's Mask ORs its bits (0xF, 0xF0,
 * 0xF00), so one group can be read with a bitwise AND. For example, (LineNoiseLevelMedium |
 * FontWarpFactorLow) & LineNoiseLevelMask gives 0x200.
 */
namespace GalreTo.Runtime.Web.UI
{
   using System;
   using System.ComponentModel;
   using System.Web;
   using System.Security.Cryptography;

   using GalreTo.Runtime.Design;

   [Flags]
   [Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
   public enum CaptchaImageOptions
   {
      FontWarpFactorNone = 0,

      FontWarpFactorLow = 1,

      FontWarpFactorMedium = 1 << 1,

      FontWarpFactorHigh = 1 << 2,

      FontWarpFactorExtreme = 1 << 3,

      FontWarpFactorMask = FontWarpFactorNone | FontWarpFactorLow | FontWarpFactorMedium | FontWarpFactorHigh | FontWarpFactorExtreme,

      /// <summary>
      /// All three None members equal zero, so they add no bit and share one value.
      /// </summary>
      BackgroundNoiseLevelNone = 0x00,

      BackgroundNoiseLevelLow = 1 << 4,

      BackgroundNoiseLevelMedium = 1 << 5,

      BackgroundNoiseLevelHigh = 1 << 6,

      BackgroundNoiseLevelExtreme = 1 << 7,

      BackgroundNoiseLevelMask = BackgroundNoiseLevelNone | BackgroundNoiseLevelLow | BackgroundNoiseLevelMedium | BackgroundNoiseLevelHigh | BackgroundNoiseLevelExtreme,

      LineNoiseLevelNone = 0x00,

      LineNoiseLevelLow = 1 << 8,

      LineNoiseLevelMedium = 1 << 9,

      LineNoiseLevelHigh = 1 << 10,

      LineNoiseLevelExtreme = 1 << 11,

      LineNoiseLevelMask = LineNoiseLevelNone | LineNoiseLevelLow | LineNoiseLevelMedium | LineNoiseLevelHigh | LineNoiseLevelExtreme,
   }
}
