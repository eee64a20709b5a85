using System.IO;
using System.Linq;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Picks a template category: a folder path under the templates directory (e.g. "UI\AspNetAjax").
    /// </summary>
    public class CategoryPathEditor : ListDropDownEditor
    {
        protected override object[] GetItems()
        {
            string root = Project.CodeFluentTemplatesPath;
            if (root == null || !Directory.Exists(root))
                return new object[0];

            return Directory.GetDirectories(root, "*", SearchOption.AllDirectories).Select(d => (object)d.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).ToArray();
        }
    }
}
