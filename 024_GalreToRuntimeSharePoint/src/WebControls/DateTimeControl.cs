/*
 * Wraps the SharePoint date picker with a nullable Value: an empty date reads as null, and
 * assigning null blanks the text of the first child control instead of setting SelectedDate.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class DateTimeControl : Microsoft.SharePoint.WebControls.DateTimeControl
    {
        public DateTimeControl()
        {
        }

        public Nullable<DateTime> Value
        {
            get
            {
                if (this.IsDateEmpty)
                    return null;

                return new Nullable<DateTime>(this.SelectedDate);
            }
            set
            {
                if (!value.HasValue)
                {
                    // Before child controls exist there is nothing to clear, so a null assignment
                    // then has no effect.
                    if (this.Controls.Count > 0)
                    {
                        ITextControl control = this.Controls[0] as ITextControl;
                        control.Text = null;
                    }
                }
                else
                    this.SelectedDate = value.Value;
            }
        }
    }
}
