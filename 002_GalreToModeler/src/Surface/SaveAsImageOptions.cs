namespace GalreTo.Modeler.Surface
{
    using GalreTo.Modeler.Controls;

    /// <summary>
    /// How ModelerSurface.SaveAsImage draws one image per type: the member line format, the
    /// members shown, and the fonts and colors set (null keeps the current one).
    /// </summary>
    public class SaveAsImageOptions
    {
        public SaveAsImageOptions()
        {
            TreeViewRenderOptions = ModelTreeViewRenderOptions.Default;
        }

        public string PropertyNameFormat { get; set; }

        public ModelTreeViewRenderOptions TreeViewRenderOptions { get; set; }

        public string FontsAndColorsSetName { get; set; }
    }
}
