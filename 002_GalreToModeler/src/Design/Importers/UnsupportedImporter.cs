/*
 * Importer with no behaviour of its own; selecting one on the chooser shows a "Not yet available"
 * footer and disables Next.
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
	[Category("Unsupported")]
	public class UnsupportedImporter : DatabaseImporter
	{
		public UnsupportedImporter()
		{
		}
	}
}
