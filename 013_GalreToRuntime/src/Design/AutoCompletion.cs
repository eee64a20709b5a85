using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
	/// <summary>
	/// This class provides a pop out list window intended to be used with a TextBox,
	/// </summary>
	/// <remarks>
	/// <p>
	/// The popup menu has the following key behaviors:
	/// </p>
	/// <list type="bullet">
	///   <item>
	///     <description>
	///     ENTER: selects the selected item and places the value in the TextBox
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///     TAB: places the selected item value in the TextBox
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///     ESCAPE: dismisses the selection
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///     VALUE KEYS (other than Period): sends the value to the TextBox (so the TextBox may capture as well)
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///     PERIOD: 
	///     <list type="bullet">
	///       <item><description>if an item is highlighted: the item takes the value and PLUS the keyed value (so if 'foo' is highlighted 'foo.' is put into the textbox)</description></item>
	///       <item><description>if no item is highlighted: sends the value to the TextBox (so the TextBox may capture as well)</description></item>
	///     </list>
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///     UP/DOWN/PAGE UP/PAGE DOWN: updates the selection
	///     </description>
	///   </item>
	/// </list>
	/// </remarks>
	public sealed class AutoCompletion : IDisposable
	{
		#region Private Implementation

		/// <summary>
		/// Caller-owned list of items. It is only copied into the list box when ShowList finds a
		/// difference.
		/// </summary>
		private readonly List<AutoCompletionItem> _items = new List<AutoCompletionItem>();
        private AutoCompleteForm _form;
        /// <summary>
        /// Only used to preselect a matching item, by reference, when ShowList rebuilds the list
        /// box.
        /// </summary>
        private AutoCompletionItem _selectedItem;

		/// <summary>
		/// Describes an item shown in the completion list.
		/// </summary>
		public class AutoCompletionItem
		{
			/// <summary>Public Constructor</summary>
			public AutoCompletionItem() : this(null)
			{
			}

			/// <summary>
			/// Creates a item descriptor given the string text, no image, and no help text.
			/// </summary>
			/// <param name="text">The text.</param>
			public AutoCompletionItem(string text) : this(text, -1)
			{
			}

			/// <summary>
			/// Creates a item descriptor given the string text, the specified image in the AutoCompleteForm's Images collection,
			/// and no help text.
			/// </summary>
			/// <param name="text">The text.</param>
			public AutoCompletionItem(string text, int imageIndex) : this(text, null, imageIndex)
			{
			}

			/// <summary>
			/// Creates a item descriptor given the string text, the specified image in the AutoCompleteForm's Images collection,
			/// and help text in form of a tab (it may be a \CR, they need not be a single line, they word wrap).  
			/// A NULL or empty string can be used when no help text is required.
			/// </summary>
			/// <param name="text">The text.</param>
			/// <param name="toolTip">The tool tip.</param>
			public AutoCompletionItem(string text, string toolTip, int imageIndex) : this(text, toolTip, null, imageIndex)
			{
			}

            /// <summary>
            /// Creates a item descriptor given the string text, the specified image in the AutoCompleteForm's Images collection,
            /// and help text in form of a tab (it may be a \CR, they need not be a single line, they word wrap).  
            /// A NULL or empty string can be used when no help text is required.
            /// </summary>
            /// <param name="text">The text.</param>
            /// <param name="toolTip">The tool tip.</param>
            public AutoCompletionItem(string text, string toolTip, string toolTipTitle, int imageIndex)
            {
                if (text == null)
                {
                    // A null text is stored as empty so that Text comparisons and measuring always
                    // have a string to work with.
                    text = string.Empty;
                }
                Text = text;
                ToolTip = toolTip;
                ImageIndex = imageIndex;
                ToolTipTitle = toolTipTitle;
            }

			/// <summary>
			/// Gets or sets the text the item displays in the list.
			/// </summary>
			/// <value>The text.</value>
            public virtual string Text { get; set; }

			/// <summary>
			/// Gets or sets the tool tip which is displayed as a popup associated with the text.
			/// </summary>
			/// <value>The tool tip.</value>
            public virtual string ToolTip { get; set; }

            /// <summary>
            /// Gets or sets the tool tip title.
            /// </summary>
            /// <value>The tool tip title.</value>
            public virtual string ToolTipTitle { get; set; }

            /// <summary>
            /// Gets or sets the index of the image, in the AutoCompleteForm's Images collection, that's used to
            /// display an image in the list box.
            /// </summary>
            /// <value>The index of the image in the AutoCompleteForm's Images collection.</value>
            public virtual int ImageIndex { get; set; }

            /// <summary>
            /// Determines whether the supplied AutoCompletionItem is the same as this one.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns>
            ///     <c>true</c> if the item is the same; otherwise, <c>false</c>.
            /// </returns>
            public virtual bool IsEquivalent(AutoCompletionItem other)
            {
                if (other == null)
                {
                    return false;
                }
                // Items compare by value, field by field, so a list rebuilt with equal new
                // instances does not force the popup to resize.
                if (Text != other.Text)
                {
                    return false;
                }
                if (ToolTip != other.ToolTip)
                {
                    return false;
                }
                if (ToolTipTitle != other.ToolTipTitle)
                {
                    return false;
                }
                if (ImageIndex != other.ImageIndex)
                {
                    return false;
                }
                return true;
            }
		}

        /// <summary>
		/// Gets or sets a value indicating whether this <see cref="AutoCompletion"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
			// Every wrapper property falls back to a default once the form is disposed, and
			// setters are then ignored.
			get
			{
				if (_form == null)
				{
					return false;
				}
				return _form.IsEnabled;
			}
			set
			{
				if (_form != null)
				{
					_form.IsEnabled = value;
				}
			}
        }

        /// <summary>
		/// Gets or sets a value indicating whether the user dismissed the UI.
		/// </summary>
		/// <value><c>true</c> if user dismissed  this UI; otherwise, <c>false</c>.</value>
        public bool UserDismissed
        {
            get
            {
                if (_form == null)
                {
                    return false;
                }

                return _form.UserDismissed;
            }
            set
            {
                if (_form != null)
                {
                    _form.UserDismissed = value;
                }
            }
        }

		/// <summary>
		/// Gets the currently selected item.
		/// </summary>
		/// <value>The selected item.</value>
        public AutoCompletionItem SelectedItem 
        {
            get
            {
				return _selectedItem;
            }
            set
            {
                if (ReferenceEquals(_selectedItem, value))
                {
					return;
				}
				_selectedItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the font used by the list.
        /// </summary>
        public Font Font
        {
            get
            {
                if (_form == null)
                {
                    return null;
                }
                return _form.ListBoxFont;
            }
            set
            {
                if (_form != null)
                {
                    _form.ListBoxFont = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of items, in lines, that must be shown in the popup at once.
        /// </summary>
        public int MinimumLines
        {
            get
            {
                if (_form == null)
                {
                    return 1;
                }
                return _form.MinimumLines;
            }
            set
            {
                if (_form != null)
                {
                    _form.MinimumLines = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of items, in lines, that's allowed to be shown in the popup at once.
        /// </summary>
        public int MaximumLines
        {
            get
            {
                if (_form == null)
                {
                    return 100;
                }
                return _form.MaximumLines;
            }
            set
            {
                if (_form != null)
                {
                    _form.MaximumLines = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance, in pixels, between an item's image and its text.
        /// </summary>
        public int ImageMargin
        {
            get
            {
                if (_form == null)
                {
                    return 2;
                }
                return _form.ImageMargin;
            }
            set
            {
                if (_form != null)
                {
                    _form.ImageMargin = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the margin of the list.
        /// </summary>
        public Padding Margin
        {
            get
            {
                if (_form == null)
                {
                    return new Padding(2, 0, 30, 0);
                }
                return _form.ListBoxMargin;
            }
            set
            {
                if (_form != null)
                {
                    _form.ListBoxMargin = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the border style of the popup.
        /// </summary>
        public FormBorderStyle BorderStyle
        {
            get
            {
                if (_form == null)
                {
                    return FormBorderStyle.SizableToolWindow;
                }
                return _form.FormBorderStyle;
            }
            set
            {
                if (_form != null)
                {
                    _form.FormBorderStyle = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the images used to decorate the items.
        /// </summary>
        public ImageList Images
        {
            get
            {
                if (_form == null)
                {
                    return null;
                }
                return _form.Images;
            }
            set
            {
                if (_form != null)
                {
                    _form.Images = value;
                }
            }
        }

        /// <summary>
        /// Gets the items shown in the list.
        /// </summary>
        public IList<AutoCompletionItem> Items
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Occurs when [text changed].
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// The sender is the text box rather than this object, because the form calls this with
        /// _textBox.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            var eventHandler = TextChanged;
            if (eventHandler != null)
            {
                eventHandler.Invoke(sender, e);
            }
        }
        #endregion

        #region Constructor

		/// <summary>
		/// Creates an autocompletion item list that is bound to the associated control.
		/// </summary>
		/// <param name="textBox">The text box.</param>
        public AutoCompletion(TextBoxBase textBox)
        {
			if (textBox == null)
			{
				throw new ArgumentNullException("textBox");
			}
			// The form is created before the defaults below are set, because each property setter
			// writes straight through to it.
			_form = new AutoCompleteForm(this);
			_form.SetOwner(textBox);

			Margin = new Padding(2, 0, 30, 0);
			ImageMargin = 2;
			BorderStyle = FormBorderStyle.SizableToolWindow;
			MinimumLines = 1;
			MaximumLines = 100;
			IsEnabled = true;
        }
        #endregion

        #region Public Methods

		/// <summary>
		/// Hides the list.
		/// </summary>
        public void Hide()
        {
			if (_form != null)
			{
				_form.HideList();
			}
        }

		/// <summary>
		/// Shows the list.
		/// </summary>
        public void Show()
        {
            if (_form != null)
            {
                _form.ShowList();
            }
        }

		/// <summary>
		/// Disposes of the AutoCompletion object and releases the underlying winform and associated resources.
		/// </summary>
        public void Dispose()
        {
            // Calling Dispose again does nothing, because _form is null after the first call.
            if (_form != null)
            {
                _form.Dispose();
                _form = null;
                return;
            }
        }
        #endregion

        private class AutoCompleteForm : Form
        {
            #region Private Member Declarations

            /// <summary>
            /// Window-long index used to make the text box the owner of the popup, so the popup
            /// stays above the text box's window.
            /// </summary>
            private const int GWL_HWNDPARENT = -8;
            private const int WM_KEYDOWN = 0x100;
            private const int WM_KEYUP = 0x101;
            private const int WM_SIZING = 0x214;
            private const int WM_NCHITTEST = 0x84;
            private const int HTNOWHERE = 0;
            private const int HTLEFT = 10;
            private const int HTTOP = 12;
            private const int HTTOPLEFT = 13;
            private const int HTTOPRIGHT = 14;
            private const int HTBOTTOMLEFT = 16;
            private const int MWMO_INPUTAVAILABLE = 0x0004;

            private readonly ImageListBox _listBox;

            [DllImport("user32.dll")]
            private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
            [DllImport("user32.dll")]
            static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
            [DllImport("user32.dll", SetLastError = true)]
            private static extern int MsgWaitForMultipleObjectsEx(int nCount, IntPtr pHandles, int dwMilliseconds, int dwWakeMask, int dwFlags);

            private TextBoxBase _textBox;
            private bool _isEnabled;
            private readonly AutoCompletion _autoCompletion;

            // these values capture the values before we started an autocompletion session
            private string _originalText;
            /// <summary>
            /// A snapshot of the text box taken while the popup is hidden. Commit uses it to work
            /// out which word to replace.
            /// </summary>
            private int _originalSelectionStart;
            private int _originalSelectionLength;
            /// <summary>
            /// Cleared while Commit writes the text box, so the completion's own edit does not
            /// raise TextChanged and start a new lookup.
            /// </summary>
            private bool _raiseTextChanged = true;
            #endregion

            #region constructor
            public AutoCompleteForm(AutoCompletion autoCompletion)
            {
                _autoCompletion = autoCompletion;

                ShowInTaskbar = false;
                ControlBox = false;
                MinimizeBox = false;
                MaximizeBox = false;
                Text = string.Empty;
                AutoScaleMode = AutoScaleMode.None;

                // The list box handles all keyboard input while the popup is open, and anything
                // not used for navigation is forwarded to the text box.
                _listBox = new ImageListBox(this);
                _listBox.KeyDown += OnListBoxKeyDown;
                Controls.Add(_listBox);

                DockPadding.All = 0;
            }
            #endregion

            #region properties

            /// <summary>
            /// Gets or sets a value indicating whether the user dismissed the UI.
            /// </summary>
            /// <value><c>true</c> if user dismissed this UI; otherwise, <c>false</c>.</value>
            public bool UserDismissed { get; set; }

            /// <summary>
            /// Gets or sets the maximum number of items, in lines, that's allowed to be shown in the popup at once.
            /// </summary>
            /// <value>The maximum number of lines to be shown in the popup.</value>
            public int MaximumLines { get; set; }

            /// <summary>
            /// Gets or sets the minimum number of items, in lines, that must be shown in the popup at once.
            /// </summary>
            /// <value>The minimum number of lines to be shown in the popup.</value>
            public int MinimumLines { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="AutoCompletion"/> is enabled.
            /// </summary>
            /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    // Disabling the completion hides the popup straight away.
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        if (!_isEnabled)
                        {
                            HideList();
                        }
                    }
                }
            }

            public Font ListBoxFont
            {
                 get { return _listBox.Font;  }
                 set { _listBox.Font = value; }
            }

            public Padding ListBoxMargin
            {
                get { return _listBox.Margin; }
                set { _listBox.Margin = value; }
            }

            public int ImageMargin
            {
                get { return _listBox.ImageMargin; }
                set { _listBox.ImageMargin = value; }
            }

            public ImageList Images
            {
                get { return _listBox.Images; }
                set { _listBox.Images = value; }
            }
            #endregion

            #region helpers

            private Size BorderSize
            {
                get
                {
                    // Half of the total frame size is taken as the border on one side. For
                    // example, a 6-pixel width difference between Size and ClientSize gives a
                    // 3-pixel border.
                    var size = Size - ClientSize;
                    return new Size(size.Width / 2, size.Height / 2);
                }
            }

            /// <summary>
            /// This is called by the listbox control when some kind of 'tab' navigation is performed (like an
            /// up or a down) and when the WParam == 9 (which is the 'tab' character); since the listbox 
            /// doesn't nicely call the OnKeyDown and give us access to the e.Handled flag, this is the next 
            /// best way of letting the user press tab and still perform our own replacement behaviors.
            /// </summary>
            private void OnTabPressed()
            {
                // Tab gives the same result as Enter: the selected text is placed in the text box
                // with nothing added.
                Commit(null);
            }

            /// <summary>
            /// This method determines whether the text box should receive the given key that has been captured.
            /// </summary>
            /// <param name="e">The key arguments.</param>
            /// <returns><c>true</c> if the key should go on to the text box; else <c>false</c></returns>
			private static bool PassToTextBox(KeyEventArgs e)
			{
				// these are the keys we use for moving the selection in the list and should not be passed
				// off to the underlying textbox.
				if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
				{
					// Only these four navigation keys stay in the list; every other key is
					// forwarded.
					return false;
				}
				return true;
			}

            #endregion

            #region key handling

            /// <summary>
            /// This method handles the scenario of being passed the KeyDown event and performs a post of the
            /// key to the text box.
            /// </summary>
            /// <param name="e">The key that was passed to the Form/Control parent.</param>
			private void PostToTextBox(KeyEventArgs e)
			{
				// Marking the key handled stops the list box from acting on it. The key is then
				// posted to the text box so it is typed there asynchronously.
				e.Handled = true;
				// capture the key after the DOWN and post it to ourselves 
				PostMessage(_autoCompletion._form._textBox.Handle, WM_KEYDOWN, new IntPtr((int) e.KeyCode), IntPtr.Zero);
			}

            private void OnListBoxKeyDown(object sender, KeyEventArgs e)
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        // Escape leaves the text box unchanged and records that the user closed
                        // the popup.
                        UserDismissed = true;
                        HideList();
                        break;
                    case Keys.Enter:
                        Commit(null);
                        break;
                    case Keys.OemPeriod:
                    case Keys.Decimal:
                        UserDismissed = false;
                        // With no highlighted item, the period is typed into the text box as it
                        // is.
                        if (_listBox.SelectedItem == null)
                        {
                            PostToTextBox(e);
                        }
                        else
                        {
                            // by placing the period here we block unwanted keyboard 
                            // input into the textbox
                            Commit(".");
                        }
                        break;
                    default:
                        if (e.KeyCode == Keys.Back)
                        {
                            // Backspace refreshes the snapshot, so a later Commit replaces a word
                            // based on the text as it was before the deletion.
                            CaptureOriginalText();
                        }
                        if (PassToTextBox(e))
                        {
                            PostToTextBox(e);
                        }
                        break;
                }
            }

			/// <summary>
			/// Gets the coordinates for where the MS would naturally go after the last character in a textbox
			/// </summary>
			/// <param name="textBox">The textbox to compute the point for.</param>
			/// <returns>Point where the textbox would naturally flow the '_' marker.</returns>
			private static Point GetSelectionPoint(TextBoxBase textBox)
			{
				string text;
				using (var g = Graphics.FromHwnd(textBox.Handle))
				{
					// this is kind of horrendous logic, but by measuring the string, we get an
					// 'approximate width' which doesn't quite reflect the last padding (margin?) of
					// the .NET default textbox control, so we kind of adjust to try to make it look as natural 
					// as possible.
					text = textBox.Text.Length == 0 ? "I" : textBox.Text.Substring(0, textBox.SelectionStart);
					var size = g.MeasureString(text, textBox.Font);
					// The width is capped at the box's own width, so the popup never starts past
					// the text box's right edge.
					if (size.Width > textBox.Width)
					{
						size.Width = textBox.Width;
					}
					// The point is converted from the parent's coordinates, so the text box must
					// have a parent.
					var point = textBox.Parent.PointToScreen(new Point((int)(size.Width + textBox.Location.X), (int)(size.Height + textBox.Location.Y)));
					return point;
				}
			}

            /// <summary>
            /// Places the selected item's text, followed by the given extra text, in the text box.
            /// </summary>
            /// <param name="extra">The text to append to the selected item's text, or null.</param>
            private void Commit(string extra)
			{
                UserDismissed = false;
                if (_listBox.SelectedItem == null)
                {
                    return;
                }

                // Must come before the text box is written to, otherwise OnTextBoxTextChanged
                // would report the change.
                _raiseTextChanged = false;

                // figure out what the new string should look like...
	            var text = ((AutoCompletionItem) _listBox.SelectedItem).Text;
                if (extra != null)
                {
					text += extra;
				}

                // strip back off the word that was currently there...
                string workingText;
                // Everything after the last period before the old caret is replaced. For example,
                // "a.b.fo" with the caret at 6 keeps "a.b", and choosing "foo" then gives
                // "a.b.foo".
                if (_originalSelectionStart > 0)
                {
					// trim the rest string to just before previous assignment or namespace
                    workingText = _originalText.Substring(0, _originalSelectionStart);
                    int lastPeriod = workingText.LastIndexOf('.');
                    if (lastPeriod >= 0)
                    {
                        workingText = workingText.Substring(0, lastPeriod);
                    }
                    else
                    {
                        workingText = string.Empty;
                    }
                }
                else
                {
                    workingText = string.Empty;
                }

				// A joining period is only added when both sides are non-empty and neither already
				// supplies one.
				if (!workingText.EndsWith(".") && !text.EndsWith(@".") && workingText.Length > 0)
                {
                    workingText += ".";
                }

                // update the textbox with the combined info...
                _textBox.Text = workingText + text;
                _textBox.SelectionLength = 0;
                // The caret goes to the end, and any text that was after the old caret is dropped.
                _textBox.SelectionStart = _textBox.Text.Length;

                _raiseTextChanged = true;

                // A new snapshot is taken after the commit, so the next completion works on the
                // text just inserted.
                CaptureOriginalText();
                HideList();
            }
            #endregion

            #region public methods

            /// <summary>
            /// Sets the owner.
            /// </summary>
            /// <param name="textBox">The text box.</param>
            public void SetOwner(TextBoxBase textBox)
            {
				if (textBox == null)
				{
					throw new ArgumentNullException("textBox");
				}

				_textBox = textBox;
                // Handlers are added here and never removed, so the text box keeps a reference to
                // this form.
                _textBox.KeyDown += OnTextBoxKeyDown;
                _textBox.TextChanged += OnTextBoxTextChanged;
            }

            private void OnTextBoxTextChanged(object sender, EventArgs e)
            {
                if (!IsEnabled)
                {
                    return;
                }

                if (!_raiseTextChanged)
                {
					return;
                }

            	_autoCompletion.OnTextChanged(_textBox, e);
            }

            /// <summary>
            /// Captures the original text and selection start/length.
            /// </summary>
            private void CaptureOriginalText()
            {
                _originalText = _textBox.Text;
                _originalSelectionStart = _textBox.SelectionStart;
                _originalSelectionLength = _textBox.SelectionLength;
            }

            private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
            {
                if (!IsEnabled)
                {
                    return;
                }

                // The snapshot is only taken while the popup is hidden, so keys typed during
                // completion leave it unchanged.
                if (Visible)
                {
                    return;
                }

                // capture the text at the time that the form is not showing... this is the orignal text that will get restored if 
                // the user tries to get out of autocompletion without making a selection.
                CaptureOriginalText();
            }

            // hides the popup
            public void HideList()
            {
                Visible = false;
            }


            private bool ItemsHaveChanged()
            {
                if (_autoCompletion.Items.Count != _listBox.Items.Count)
                {
                    return true;
                }
                for (int i = 0; i < _autoCompletion.Items.Count; i++)
                {
                    if (!_autoCompletion.Items[i].IsEquivalent(_listBox.Items[i] as AutoCompletionItem))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Shows the list.
            /// </summary>
            public void ShowList()
            {
				if (_autoCompletion.Items.Count == 0)
                {
                    return;
                }

                // If a period was typed after the snapshot was taken, it is added to the snapshot
                // so Commit keeps the word before that period. This assumes a snapshot has already
                // been taken, and takes one first if none exists yet.
                if (_originalText == null)
                {
                    CaptureOriginalText();
                }
                if (_textBox.Text.EndsWith(".") && !_originalText.EndsWith("."))
                {
                    _originalText += ".";
                    _originalSelectionStart++;
                }

                var border = BorderSize;
                
                // Measuring and resizing are skipped when the items are unchanged, so the user's
                // own resize of the popup is kept.
                if (ItemsHaveChanged())
                {
                    // must hide and then as the last order of business, add extra decorating info,
                    // resize the window, etc...  this will prevent textbox flicker...
                    Visible = false;

                    _listBox.Items.Clear();
                    float width = 0;
                    // The full height needed for every item, limited below to maxCount lines.
                    var extra = (_autoCompletion.Items.Count) * _listBox.ItemHeight;

                    using (var g = Graphics.FromHwnd(_listBox.Handle))
                    {
                        foreach(AutoCompletionItem item in _autoCompletion.Items)
                        {
                            var i = _listBox.Items.Add(item);
                            if (ReferenceEquals(item, _autoCompletion.SelectedItem))
                            {
                                _listBox.SelectedIndex = i;
                            }

                            if (item.Text == null)
                            {
								continue;
                            }

							var size1 = g.MeasureString(item.Text, _listBox.Font);
							if (size1.Width > width)
							{
								width = size1.Width;	
							}
                        }
                    }

                    // The owner is set on every rebuild through SetWindowLong with GWL_HWNDPARENT.
                    SetWindowLong(Handle, GWL_HWNDPARENT, _textBox.Handle);
                    // add a little extra margin space to the width computation because MeasureString isn't exact
                    int popupWidth = (int) (width + ListBoxMargin.Right);
                    
                    int minimumLines = MinimumLines;
                    // At least one line is always allowed, and the maximum is raised to the
                    // minimum when it is lower.
                    if (minimumLines < 1)
                    {
                        minimumLines = 1;
                    }

                    // cap it at the maximum number of lines (then they'll have to scroll to see more items...)
                    int maxCount = MaximumLines;
                    if (maxCount < minimumLines)
                    {
                        maxCount = minimumLines;
                    }

                    extra = Math.Min(extra, maxCount * _listBox.ItemHeight);
                    ClientSize = new Size(popupWidth, extra);
                    // The minimum size includes the border, but the maximum size does not.
                    MinimumSize = new Size(popupWidth, minimumLines * _listBox.ItemHeight) + border;
                    MaximumSize = new Size(popupWidth * 2, maxCount * _listBox.ItemHeight);
                }

                var point = GetSelectionPoint(_textBox);
                if (Images != null)
                {
                    // The popup is moved left by the image width, margins and border, so the item
                    // text starts under the caret rather than the icon.
                    point.X -= Images.ImageSize.Width;
                }

                point.X -= border.Width + ListBoxMargin.Left + ImageMargin;
                point.Y += 4;

                // hide the tool tip if we are going to a different window position
                if (Location != point)
                    _listBox._toolTip.Hide(_listBox);

                Location = point;
                Visible = true;
                // Focus moves to the list, so keys go to OnListBoxKeyDown until the popup closes.
                _listBox.Focus();
            }
            #endregion

            #region overrides


            /// <summary>
            /// The window has been deactivated; since the window is a popup, it will disappear after someone 
            /// clicks away from it...
            /// </summary>
            /// <param name="e">The args</param>
            protected override void OnDeactivate (EventArgs e)
            {
		        base.OnDeactivate (e);
                // Clicking anywhere else hides the popup and its tooltip, which has ShowAlways set
                // and would otherwise stay on screen.
                _listBox._toolTip.Hide(_listBox);

                // hide ourselves when we are deactivated...
                HideList();
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_NCHITTEST)
                {
                    base.WndProc(ref m);

                    // only allow resizing from the right and bottom edges
                    int hitTest = m.Result.ToInt32();
                    // Hits on the left and top edges report nowhere, which leaves only the right
                    // and bottom edges for resizing.
                    if (hitTest == HTLEFT || hitTest == HTBOTTOMLEFT || hitTest == HTTOP || hitTest == HTTOPLEFT || hitTest == HTTOPRIGHT)
                    {
                        m.Result = new IntPtr(HTNOWHERE);
                    }
                    return;
                }

                if (m.Msg == WM_SIZING)
                {
                    var rect = (RECT) Marshal.PtrToStructure(m.LParam, typeof(RECT));
                    int height = rect.Bottom - rect.Top;
                    int newHeight = height;

                    // snap the height to a whole number of items
                    if (height % _listBox.ItemHeight != 0)
                    {
                        // Rounds up to the next whole item. For example, with ItemHeight 16, a
                        // height of 40 becomes (40 + 16) / 16 * 16 = 48.
                        newHeight = (height + _listBox.ItemHeight) / _listBox.ItemHeight * _listBox.ItemHeight;
                    }
                    // The height is limited to the item count plus one line. For example, 5 items
                    // at 16 pixels cap the height at 96.
                    if (newHeight > _listBox.ItemHeight * _listBox.Items.Count)
                    {
                        newHeight = _listBox.ItemHeight * (_listBox.Items.Count + 1);
                    }

                    rect.Bottom = rect.Top + newHeight;
                    Marshal.StructureToPtr(rect, m.LParam, false);
                    // A nonzero result tells Windows the sizing rectangle was changed.
                    m.Result = new IntPtr(1);
                    return;
                }

                base.WndProc(ref m);
            }

            [StructLayout(LayoutKind.Sequential)]
                private struct RECT
                {
					public int Left;
					public int Top;
					public int Right;
					public int Bottom;
                }

            private class ImageListBox : ListBox
            {
                private ImageList _images;
                private int _imageMargin;
                private readonly AutoCompleteForm _form;

                public readonly ToolTip _toolTip;
                private Point _lastToolTipPoint;

                public ImageListBox(AutoCompleteForm form)
                {
                    _form = form;

                    BorderStyle = BorderStyle.None;
                    SelectionMode = SelectionMode.One;
                    DisplayMember = "Text";
                    Dock = DockStyle.Fill;
                    DrawMode = DrawMode.OwnerDrawFixed;
                    _toolTip = new ToolTip();
                }

                protected override void OnSelectedIndexChanged(EventArgs e)
                {
                    base.OnSelectedIndexChanged(e);

                    // if nothing is selected we can safely exit...
                    if (SelectedIndices.Count == 0)
                    {
                        return;
                    }

                    var rectangle = GetItemRectangle(SelectedIndices[0]);

                    var item = (AutoCompletionItem)Items[SelectedIndices[0]];
                    // The tip is shown just right of the popup, beside the selected row, including
                    // for items with no tooltip text.
                    _toolTip.Show(item.ToolTip, this, Width + 2*_form.BorderSize.Width, rectangle.Top);
                    // The title is only set when the item has one, so an earlier item's title can
                    // still be shown with this one.
                    if (!string.IsNullOrEmpty(item.ToolTipTitle))
                    {
                        _toolTip.ToolTipTitle = item.ToolTipTitle;
                    }
                    _toolTip.ShowAlways = true;
                }

                protected override void OnDoubleClick(EventArgs e)
                {
                    _form.Commit(null);
                }

                protected override void OnMouseMove(MouseEventArgs e)
                {
                    base.OnMouseMove(e);

                    int index = IndexFromPoint(e.Location);
                    if (index < 0 || index >= Items.Count)
                    {
                        return;
                    }

                    var item = (AutoCompletionItem)Items[index];
                    if (string.IsNullOrEmpty(item.ToolTip))
                    {
                        return;
                    }

                    // The tip is only reset when both the text and the mouse position change,
                    // which avoids resetting it on every mouse move.
                    if (_toolTip.GetToolTip(this) != item.ToolTip && _lastToolTipPoint != e.Location)
                    {
                        _toolTip.SetToolTip(this, item.ToolTip);
                        if (!string.IsNullOrEmpty(item.ToolTipTitle))
                        {
                            _toolTip.ToolTipTitle = item.ToolTipTitle;
                        }
                        _lastToolTipPoint = e.Location;
                    }
                }


                protected override void WndProc(ref Message m)
                {
                    // when we are done processing, the listbox will issue a TAB-Key-Up
                    if (m.Msg == WM_KEYUP)
                    {
                        // the parameter will be the keycode...
                        var key = m.WParam.ToInt32();

                        // Tab is handled on key-up, because the list box never reports a Tab
                        // key-down to OnKeyDown.
                        if (key == 9 /* TAB Key */)
                        {
                            _form.OnTabPressed();
                            m.Result = new IntPtr(1);
                            return;
                        }
                    }

                    base.WndProc(ref m);
                }

                /// <summary>
                /// Gets or sets the distance, in pixels, between an item's image and its text.
                /// </summary>
                /// <value>The distance in pixels between the image and the text of an item</value>
                public int ImageMargin
                {
                    get { return _imageMargin; }
                    set
                    {
                        if (_imageMargin == value)
                        {
                            return;
                        }
                        _imageMargin = value;
                        Invalidate();
                    }
                }

                public ImageList Images
                {
                    get { return _images; }
                    set
                    {
                        if (ReferenceEquals(_images, value))
                        {
                            return;
                        }
                        _images = value;
                        if (_images != null)
                        {
                            // Rows are sized to the images plus the vertical margin, and the
                            // height is left unchanged when the images are cleared.
                            ItemHeight = _images.ImageSize.Height + Margin.Vertical;
                        }
                        Invalidate();
                    }
                }

                /// <summary>
                /// This overriden method owner draws the items in the control.
                /// </summary>
                /// <param name="e">System.Windows.Forms.DrawItemEventArgs</param>
                protected override void OnDrawItem(DrawItemEventArgs e)
                {
                    if (e.Index < 0)
                    {
                        return;
                    }

                    var item = (AutoCompletionItem) Items[e.Index];
                    if (_images == null)
                    {
                        // just do the simple style (for now anyway)
                        e.DrawBackground();
                        e.DrawFocusRectangle();
                        using (Brush brush = new SolidBrush(e.ForeColor))
                        {
                            e.Graphics.DrawString(item.Text, e.Font, brush, e.Bounds);
                        }
                        return;
                    }

                    var rect = e.Bounds;
                    rect.X += Margin.Left;
                    // An index below zero means the row has no image, and its text starts where
                    // the image would be.
                    if (item.ImageIndex >= 0)
                    {
                        _images.Draw(e.Graphics, rect.Left, rect.Top, item.ImageIndex);
                        rect.X += _images.ImageSize.Width + _imageMargin;
                    }
                    // Only the area right of the image is filled, so the selection colour never
                    // covers the icon.
                    using (Brush brush = new SolidBrush(e.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, rect);
                    }
                    if ((e.State & DrawItemState.Focus) == DrawItemState.Focus && (e.State & DrawItemState.NoFocusRect) != DrawItemState.NoFocusRect)
                    {
                        ControlPaint.DrawFocusRectangle(e.Graphics, rect, ForeColor, BackColor);
                    }

                    rect.Y += Margin.Top;
                    using (Brush brush = new SolidBrush(e.ForeColor))
                    {
                        e.Graphics.DrawString(item.Text, e.Font, brush, rect);
                    }
                }
            }
            #endregion
        }
    }
}
