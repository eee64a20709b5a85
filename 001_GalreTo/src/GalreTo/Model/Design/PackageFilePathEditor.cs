namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of the path of a model package (.cfx, .zip or .xml file).
    /// </summary>
    public class PackageFilePathEditor : FilePathEditor
    {
        /// <summary>
        /// The open-file filter of the package files.
        /// </summary>
        public const string PackageFilter = "Package Files (*.cfx;*.zip;*.xml)|*.cfx;*.zip;*.xml|All Files (*.*)|*.*";

        public PackageFilePathEditor()
        {
            this.Filter = PackageFilter;
            this.CheckFileExists = true;
        }
    }
}
