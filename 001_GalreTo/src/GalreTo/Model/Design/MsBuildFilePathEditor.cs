/*
 * File path editor whose dialog offers .targets and .msbuild files, or all files.
 */
namespace GalreTo.Model.Design
{
	public class MsBuildFilePathEditor : FilePathEditor
	{
		public MsBuildFilePathEditor()
		{
			this.Filter = "MsBuild Files (*.targets;*.msbuild)|*.targets;*.msbuild|All Files (*.*)|*.*";
		}
	}
}
