using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
	/// <summary>
	/// A culture combo box control which provides the ability to owner 
    /// draw the culture DisplayName while also filtering out certain 
    /// types of cultures.
	/// </summary>
    public class CultureComboBox : ComboBox
    {
        #region Fields

        /// <summary>
        /// Column widths are static, so they are measured once per process by the first instance
        /// and shared by all later instances, whatever font those instances use.
        /// </summary>
        private static bool _widthComputed;
        private static int _nameWidth;
        private static int _englishNameWidth;
        private static int _nativeNameNameWidth;
        private CultureInfo _originalCultureInfo;
        #endregion

		/// <summary>Constructor for the CultureComboBox class</summary>
		/// <remarks>
        /// Since the CultureTypes are being used as flags, they will need to 
        /// use the bitwise operators (&amp;, |) to compute an action on the flag.
		/// </remarks>
        public CultureComboBox()
        {
			// OwnerDrawFixed routes all painting through OnDrawItem, which lays out the three name
			// columns itself.
			DropDownStyle = ComboBoxStyle.DropDownList;
			FormattingEnabled = true;
			DrawMode = DrawMode.OwnerDrawFixed;
			IntegralHeight = true;
			CultureTypes = System.Globalization.CultureTypes.AllCultures;
			SeparatorWidth = 5;
			RememberChosenCultures = true;
			Options = CultureEditorOptions.Default;
			// The culture list is read here, in the constructor, so any later change to
			// CultureTypes has no effect on the items already added.
			var cultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes));
			
			cultures.Sort(new CultureEditor.CultureComparer());

			// create our graphics class in case the column widths have not been computed yet
			Graphics g = null;
			// A Graphics object is only created while the widths are still unmeasured; AddCulture
			// takes a null Graphics to mean "add without measuring".
			if (!_widthComputed)
			{
				g = CreateGraphics();
			}
			
			// sort the chosen cultures
			CultureEditor._chosenCultures.Sort(new CultureEditor.CultureComparer());

			// show the chosen cultures as a group at the top of the list
			if (RememberChosenCultures && CultureEditor._chosenCultures.Count > 0)
			{
				// The header strings are plain strings rather than CultureInfo items, so
				// OnDrawItem draws them as shaded group rows and SelectedCulture returns null for
				// them.
				Items.Add("Recently Used Cultures");
				foreach (CultureInfo culture in CultureEditor._chosenCultures)
				{
					// Recently chosen cultures are added here and again in the full list below, so
					// one culture can appear twice in Items.
					AddCulture(g, culture);
				}
				Items.Add("All Cultures");
			}

			foreach (var ci in cultures)
			{
				AddCulture(g, ci);
			}
			
			// if we measured the column widths then we want to release our graphics resource
			if (g != null)
			{
				g.Dispose();
				// The flag is only set after every item has been measured, so all later instances
				// skip measuring entirely.
				_widthComputed = true;
			}

			// now determine our UI width (note, sometimes a given set of options may not allow for any of the options to show)
			CultureEditorOptions options = Options;
			// If no name column is enabled, the Default flags are OR'd in, so the drop-down width
			// is never just the scroll bar.
			if ((options & CultureEditorOptions.ShowName) != CultureEditorOptions.ShowName
				&& (options & CultureEditorOptions.ShowEnglishName) != CultureEditorOptions.ShowEnglishName
				&& (options & CultureEditorOptions.ShowNativeName) != CultureEditorOptions.ShowNativeName)
			{
				options |= CultureEditorOptions.Default;
			}

			// add some additional space so a vertical scroll bar doesn't 
			// obscure the possibility of seeing the text in the items.
			int width = 0;
			int optionsCount = 0; // this count of the number of options turned on so we can compute the separator widths
			if ((options & CultureEditorOptions.ShowName) == CultureEditorOptions.ShowName)
			{
			    width += _nameWidth;
				optionsCount++;
			}
			if ((options & CultureEditorOptions.ShowEnglishName) == CultureEditorOptions.ShowEnglishName)
			{
				width += _englishNameWidth;
				optionsCount++;
			}
			if ((options & CultureEditorOptions.ShowNativeName) == CultureEditorOptions.ShowNativeName)
			{
				width += _nativeNameNameWidth;
				optionsCount++;
			}

			// Separators only go between columns. For example, with all three columns shown and
			// SeparatorWidth 5, this adds 5 * 2 = 10 pixels plus the scroll bar width.
			width += SeparatorWidth*(optionsCount - 1) + SystemInformation.VerticalScrollBarWidth;
			DropDownWidth = width;
        }

		/// <summary>
		/// Adds a culture and, when g is not null, widens each static column width to fit this
		/// culture's text. Widths only ever grow.
		/// </summary>
		private void AddCulture(Graphics g, CultureInfo culture)
		{
			Items.Add(culture);
			if (g != null)
			{
				var size = g.MeasureString(culture.Name, Font);
				if (size.Width > _nameWidth)
				{
					// The width is truncated to an int, so a column can come out up to one pixel
					// narrower than the measured text.
					_nameWidth = (int) size.Width;
				}
				size = g.MeasureString(culture.EnglishName, Font);
				if (size.Width > _englishNameWidth)
				{
					_englishNameWidth = (int) size.Width;
				}
				size = g.MeasureString(culture.NativeName, Font);
				if (size.Width > _nativeNameNameWidth)
				{
					_nativeNameNameWidth = (int) size.Width;
				}
			}
		}

        /// <summary>
        /// The SelectedIndexChanged event.
        /// </summary>
        /// <param name="e">The Event Args.</param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
			// if someone somewhere accidentally set the SelectedItem to something other than 
			// a CultureInfo then revert back to the original CultureInfo
			if (SelectedItem != null && !(SelectedItem is CultureInfo))
			{
				// Selecting a group header puts the culture last assigned through SelectedCulture
				// back, which raises this event again with a CultureInfo selected.
				SelectedItem = _originalCultureInfo;
			}
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Gets the selected culture info.
        /// </summary>
        /// <value>The selected culture info.</value>
        public CultureInfo SelectedCulture
        {
            get
            {
                if (SelectedItem == null)
                {
					return null;	
                }

				// Gives null both when nothing is selected and when a header string is selected.
				return SelectedItem as CultureInfo;
            }

            set
            {
                if (value == null)
                {
					SelectedItem = null;
                }
                else
                {
					// The first matching item is selected, so a culture that also appears in the
					// recent group is selected there, at the top.
					foreach (object item in Items)
					{
						if (value.Equals(item))
						{
							SelectedItem = item;
							break;
						}
					}
                }
				// The value is recorded even when no item matched, so a culture missing from the
				// list still becomes the fallback for header clicks.
				_originalCultureInfo = value;
			}
        }

        /// <summary>
        /// Gets or sets a value indicating whether to remember chosen cultures.
        /// </summary>
        /// <value>
        ///     <c>true</c> if remember chosen cultures; otherwise, <c>false</c>.
        /// </value>
        public bool RememberChosenCultures { get; set; }

		/// <summary>
		/// Gets or sets what the options for the culture control should be.
		/// </summary>
		public CultureEditorOptions Options { get; set; }

		/// <summary>
		/// Gets or sets the culture types to select from (default AllCultures).
		/// </summary>
        public CultureTypes CultureTypes { get; set; }

        /// <summary>
        /// Gets or sets the separator width, in pixels, to use between the 
        /// name, english name, and native name.
        /// </summary>
        /// <value>The width of the separator.</value>
        public int SeparatorWidth { get; set; }

        /// <summary>
        /// Owner draws the ComboBox item based on whether it is a CultureInfo
        /// type or a marker for one of our sublists.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An index of -1 is passed when there is nothing to draw.
            if (e.Index < 0)
            {
				// don't do anything since there are no items in the list
				return;
            }
            
            CultureInfo ci = Items[e.Index] as CultureInfo;
            using (Brush brush = new SolidBrush(e.ForeColor))
            {
                Rectangle bounds = e.Bounds;
                // The name is misleading: true means no column has been drawn yet, so the next
                // column needs no separator before it.
                bool needSeparator = true;			// a flag which indicates that no string has been drawn yet
                if (ci != null)
                {
                    // draw the default background (current culture vs not current culture)
                    e.DrawBackground();

                    if ((Options & CultureEditorOptions.ShowName) == CultureEditorOptions.ShowName)
                    {
                        e.Graphics.DrawString(ci.Name, e.Font, brush, bounds);
                        // Columns advance by the shared maximum widths, so the names line up
                        // across every row.
                        bounds.X += _nameWidth;
						needSeparator = false;
					}
					if ((Options & CultureEditorOptions.ShowEnglishName) == CultureEditorOptions.ShowEnglishName)
					{
						if (!needSeparator)
						{
							bounds.X += SeparatorWidth;
						}
						e.Graphics.DrawString(ci.EnglishName, e.Font, brush, bounds);
                        bounds.X += _englishNameWidth;
						needSeparator = false;
					}
					if ((Options & CultureEditorOptions.ShowNativeName) == CultureEditorOptions.ShowNativeName)
					{
                        if (!needSeparator)
						{
							bounds.X += SeparatorWidth;
						}
						e.Graphics.DrawString(ci.NativeName, e.Font, brush, bounds);
					}
                }
                else
                {
                    // fill the background re: indicate that this is a separator line
                    e.Graphics.FillRectangle(SystemBrushes.ControlLight, bounds);
                    // Any non-culture item is drawn as a header row on a ControlLight background.
                    string s = Items[e.Index] as String;
                    if (!string.IsNullOrEmpty(s))
                    {
                        e.Graphics.DrawString(s, e.Font, brush, bounds);
                    }
                }
            }

            // draw the focus rectangle even when the item asks for no focus rectangle
            DrawItemEventArgs e2 = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State & ~DrawItemState.NoFocusRect, e.ForeColor, e.BackColor);
            // The NoFocusRect flag is cleared so the focus rectangle is always drawn for the
            // focused item.
            e2.DrawFocusRectangle();
        }
    }
}
