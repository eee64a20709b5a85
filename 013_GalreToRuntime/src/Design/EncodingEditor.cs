/*
 * Lists the encodings whose IsBrowserDisplay is true, shows them by HeaderName, sorts them with a
 * comparer given that member name, and preselects the entry equal to the current value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
	public class EncodingEditor : DropDownListEditor
	{
		protected override void FillListBoxItems(ListBox listBox, object value)
		{
			listBox.DisplayMember = "HeaderName";

			List<Encoding> list = new List<Encoding>();

			foreach(EncodingInfo ei in Encoding.GetEncodings())
			{
				Encoding e = ei.GetEncoding();
				if (e.IsBrowserDisplay)
					list.Add(e);
			}

			list.Sort(new DataBinderComparer<Encoding>(listBox.DisplayMember));

			foreach (Encoding cr in list)
			{
				int i = listBox.Items.Add(cr);

				// Every match sets SelectedIndex, so the last equal entry stays selected.
				if (value != null)
				{
					if (value.Equals(cr))
						listBox.SelectedIndex = i;
				}
			}
		}
	}
}
