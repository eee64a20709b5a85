/*
 * Importer with no behaviour of its own; the chooser page disables Next when a descriptor's
 * importer has this type.
 */
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Importers.Database;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design.Importers
{
	[Category("Unresolved")]
	public class UnresolvedImporter : DatabaseImporter
	{
		public UnresolvedImporter()
		{
		}
	}
}
