using GalreTo.Model.Design;

namespace GalreTo.Producers.SharePoint
{
    /// <summary>
    /// Picks a web.config or trust .config file from the producer's property grid.
    /// </summary>
    public class ConfigFilePathEditor : FilePathEditor
    {
        public ConfigFilePathEditor()
        {
            // Open-file filter offers .config files, with all files as a fallback.
            this.Filter = "Config Files (*.config)|*.config|All Files (*.*)|*.*";
        }
    }
}
