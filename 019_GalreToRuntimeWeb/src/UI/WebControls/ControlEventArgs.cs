using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Groups data used to manage <see cref="E:CommandField.CellControlDataBinding"/> events.
	/// </summary>
	public class ControlEventArgs : EventArgs
	{
		private Control _control;
		private object _dataItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="ControlEventArgs"/> class.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="dataItem">The data item.</param>
		public ControlEventArgs(Control control, object dataItem)
		{
			_control = control;
			_dataItem = dataItem;
		}
		/// <summary>
		/// Gets the data item.
		/// </summary>
		/// <value>The data item.</value>
		public object DataItem
		{
			get
			{
				return _dataItem;
			}
		}
		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <value>The control.</value>
		public Control Control
		{
			get
			{
				return _control;
			}
		}
	}
}
