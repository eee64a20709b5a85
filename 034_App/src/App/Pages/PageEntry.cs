/*
 * Five untyped fields describing one entry; PackageInfo partitions lists of these by Path.
 */
namespace App.Pages
{
    internal class PageEntry
    {
        internal object Title;
        internal object Description;
        internal object Location;
        internal object Path;
        internal object Tag;
    }
}
