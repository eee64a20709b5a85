/*
 * A file path editor whose dialog filter lists .log files first, then all files.
 */
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
	public class LogFilePathEditor : FilePathEditor
	{
		public LogFilePathEditor()
		{
			Filter = "Log Files (*.log)|*.log|All Files (*.*)|*.*";
		}
	}
}
