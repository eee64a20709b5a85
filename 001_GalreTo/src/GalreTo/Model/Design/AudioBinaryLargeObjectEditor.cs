/*
 * A binary large object editor whose file filter lists common audio file extensions, with an
 * all-files choice as a fallback.
 */
using System.Windows.Forms;
using System.Drawing.Design;

namespace GalreTo.Model.Design
{
	public class AudioBinaryLargeObjectEditor : BinaryLargeObjectEditor
	{
		public AudioBinaryLargeObjectEditor()
		: base()
		{
			this.Filter = "Audios Files (*.mid;*.rmi;*.midi;*.wav;*.snd;*.au;*.aif;*.aifc;*.aiff;*.wma;*.mp3)|*.mid;*.rmi;*.midi;*.wav;*.snd;*.au;*.aif;*.aifc;*.aiff;*.wma;*.mp3|All Files (*.*)|*.*";
		}
	}
}
