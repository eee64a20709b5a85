using System.Windows.Forms;

using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// AdvancedPropertyTab class.
	/// </summary>
	public class AdvancedPropertyTab : LevelPropertyTab
	{
		/// <summary>
		/// Initializes a new instance of the AdvancedPropertyTab class.
		/// </summary>
		public AdvancedPropertyTab() : base(ModelLevel.Advanced)
		{
		}
	}
}
