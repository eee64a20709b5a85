/*
 * Supplies a property-grid drop-down for picking a culture. EditValue converts the current value
 * to a CultureInfo and builds an owner-drawn list. The list has a "Recently Used Cultures" section
 * from the shared static list, followed by every culture of CultureTypes, and is sized from column
 * widths measured once per process. Key and mouse handlers close the drop-down and may mark it
 * cancelled. Otherwise the chosen culture is remembered and converted back to the edited
 * property's type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using System.Globalization;
using System.Drawing;
using System.Drawing.Design;

namespace GalreTo.Runtime.Design
{
    public class CultureEditor : UITypeEditor
    {
        /// <summary>
        /// Orders cultures by Name with string.CompareTo, which follows the current culture's
        /// rules; used for both the full list and the recent list.
        /// </summary>
        public sealed class CultureComparer : IComparer<CultureInfo>
        {
            int IComparer<CultureInfo>.Compare(CultureInfo x, CultureInfo y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        /// <summary>
        /// Shared by every editor instance for the life of the process; holds at most one entry per
        /// culture Name and is sorted again on each EditValue call.
        /// </summary>
        internal static List<CultureInfo> _chosenCultures = new List<CultureInfo>();

        /// <summary>
        /// Seeds the recent list once per process with the current culture and a fixed LCID; if
        /// both have the same Name, the duplicate check keeps only one.
        /// </summary>
        static CultureEditor()
        {
            AddChosenCulture(CultureInfo.CurrentCulture);
            AddChosenCulture(CultureInfo.GetCultureInfo(1033)); // English = 1033
        }

        public CultureEditor()
        {
            Options = CultureEditorOptions.Default;
        }

        /// <summary>
        /// Adds a culture unless one with the same Name is already present, so adding "fr-FR" twice
        /// leaves one entry. Throws on null.
        /// </summary>
        public static void AddChosenCulture(CultureInfo culture)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            if (_chosenCultures.Find(delegate(CultureInfo c) { return c.Name == culture.Name; }) != null)
                return;

            _chosenCultures.Add(culture);
        }

        /// <summary>
        /// Empties the recent list; the static constructor does not run again, so the two seeded
        /// cultures are not restored.
        /// </summary>
        public static void ResetChosenCultures()
        {
            _chosenCultures.Clear();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// When false, neither the current nor the chosen value is added, and the recent section
        /// and its headers are not shown.
        /// </summary>
        protected virtual bool RememberChosenCultures
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Visible rows in the drop-down; values below 1 are treated as 1.
        /// </summary>
        protected virtual int ItemsCount
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// Pixels left between drawn columns, both in the width calculation and when drawing.
        /// </summary>
        protected virtual int SeparatorWidth
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Set to Default by the constructor; read by both the width calculation and
        /// OnListBoxDrawItem.
        /// </summary>
        protected virtual CultureEditorOptions Options
        {
            get;
            set;
        }

        protected virtual CultureTypes CultureTypes
        {
            get
            {
                return CultureTypes.AllCultures;
            }
        }

        /// <summary>
        /// Column widths are measured once per process, on the first EditValue, and shared by all
        /// instances; cultures added to the list later are not measured.
        /// </summary>
        private static bool _widthComputed;
        private static int _nameWidth;
        private static int _englishNameWidth;
        private static int _nativeNameNameWidth;

        /// <summary>
        /// Set by the Escape handler, then read and cleared by EditValue once the drop-down closes.
        /// </summary>
        private bool _cancelled;
        private IWindowsFormsEditorService _editorService;

        /// <summary>
        /// Returns value unchanged when there is no provider, context or editor service, on cancel,
        /// when a header or nothing is selected, or when an exception is reported.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null || context == null)
                return value;

            try
            {
                _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (_editorService == null)
                    return value;

                // The type the result is converted back to: the property's type, else the incoming
                // value's type, else CultureInfo.
                Type targetType;

                if (context != null && context.PropertyDescriptor != null)
                    targetType = context.PropertyDescriptor.PropertyType;
                else if (value != null)
                    targetType = value.GetType();
                else
                    targetType = typeof(CultureInfo);

                CultureInfo ci = null;
                // ci stays null when the value cannot be turned into a culture; then nothing is
                // preselected.
                ConvertUtilities.TryChangeType(value, out ci);

                // Remembering before the list is built puts the current value in the recent
                // section, where AddCulture selects it first.
                if (ci != null && RememberChosenCultures)
                    AddChosenCulture(ci);

                ListBox lb = new ListBox();
                lb.DrawMode = DrawMode.OwnerDrawFixed;
                lb.DrawItem += OnListBoxDrawItem;

                lb.IntegralHeight = true;
                lb.SelectionMode = SelectionMode.One;
                // One extra row of height: with ItemsCount 20 the list is 21 item heights tall.
                int itemsCount = (Math.Max(ItemsCount, 1));
                lb.Height = ((itemsCount + 1) * lb.ItemHeight);
                lb.MouseClick += OnListBoxMouseClick;
                lb.KeyDown += OnListBoxKeyDown;
                lb.PreviewKeyDown += OnListBoxPreviewKeyDown;

                List<CultureInfo> all = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes));
                all.Sort(new CultureComparer());

                Graphics g = null;

                // Graphics is only needed for measuring, so on later calls g stays null and
                // AddCulture skips measuring.
                if (!_widthComputed)
                    g = lb.CreateGraphics();
                
                // Sorted on every call because AddChosenCulture appends at the end.
                _chosenCultures.Sort(new CultureComparer());

                if (RememberChosenCultures && _chosenCultures.Count > 0)
                {
                    // Plain strings act as section headers; OnListBoxDrawItem shades them, and the
                    // click handler and result check ignore them.
                    lb.Items.Add("Recently Used Cultures");

                    foreach (CultureInfo culture in _chosenCultures)
                        AddCulture(lb, g, culture, ci);

                    lb.Items.Add("All Cultures");
                }

                foreach (CultureInfo culture in all)
                    AddCulture(lb, g, culture, ci);
                
                // Widths are marked computed only after both loops have measured every item.
                if (g != null)
                {
                    g.Dispose();
                    _widthComputed = true;
                }

                CultureEditorOptions options = Options;

                // If no column flag is set, the Default flags are added to this local copy, which
                // only the width calculation uses.
                if ((options & CultureEditorOptions.ShowName) != CultureEditorOptions.ShowName &&
                    (options & CultureEditorOptions.ShowEnglishName) != CultureEditorOptions.ShowEnglishName &&
                    (options & CultureEditorOptions.ShowNativeName) != CultureEditorOptions.ShowNativeName)
                    options |= CultureEditorOptions.Default;

               // Width is the sum of the shown column widths, one separator between each pair,
               // plus the scrollbar. For example name 40 and English name 150 give 40 + 150 + 5 ×
               // 1 + scrollbar width.
               lb.Width = 0;

                int i = 0;

                if ((options & CultureEditorOptions.ShowName) == CultureEditorOptions.ShowName)
                {
                    lb.Width += _nameWidth;
                    i++;
                }

                if ((options & CultureEditorOptions.ShowEnglishName) == CultureEditorOptions.ShowEnglishName)
                {
                    lb.Width += _englishNameWidth;
                    i++;
                }

                if ((options & CultureEditorOptions.ShowNativeName) == CultureEditorOptions.ShowNativeName)
                {
                    lb.Width += _nativeNameNameWidth;
                    i++;
                }

                lb.Width += (SeparatorWidth * (i - 1)) + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                
                // Blocks until a handler calls CloseDropDown or the drop-down is dismissed.
                _editorService.DropDownControl(lb);

                if (_cancelled)
                {
                    // Cleared so the next edit on this instance does not start out cancelled.
                    _cancelled = false;
                    return value;
                }

                if (lb.SelectedItem == null || (!(lb.SelectedItem is CultureInfo)))
                    return value;

                if (RememberChosenCultures)
                {
                    CultureInfo c = lb.SelectedItem as CultureInfo;
                    if (c != null)
                        AddChosenCulture(c);
                }
 
                // Converts the chosen CultureInfo to targetType, so properties of other types get
                // their own representation.
                return ConvertUtilities.ChangeType(lb.SelectedItem, targetType);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return value;
            }
        }

        /// <summary>
        /// Adds one culture and selects it if it equals ci and nothing is selected yet, so a
        /// culture in both sections is selected in the recent one. When g is given, widens each
        /// column maximum to fit this culture's text in the list font, truncated to whole pixels.
        /// </summary>
        private void AddCulture(ListBox lb, Graphics g, CultureInfo culture, CultureInfo ci)
        {
            int i = lb.Items.Add(culture);

            if (lb.SelectedIndex < 0)
            {
                if (culture.Equals(ci))
                    lb.SelectedIndex = i;
            }

            if (g != null)
            {
                SizeF sz = g.MeasureString(culture.Name, lb.Font);
                if (sz.Width > _nameWidth)
                    _nameWidth = (int)sz.Width;

                sz = g.MeasureString(culture.EnglishName, lb.Font);
                if (sz.Width > _englishNameWidth)
                    _englishNameWidth = (int)sz.Width;

                sz = g.MeasureString(culture.NativeName, lb.Font);
                if (sz.Width > _nativeNameNameWidth)
                    _nativeNameNameWidth = (int)sz.Width;
            }
        }

        /// <summary>
        /// Culture rows draw the shown columns left to right, each one starting after the previous
        /// column's measured width plus SeparatorWidth; other rows are headers filled with
        /// ControlLight with their text on top.
        /// </summary>
        private void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            CultureInfo ci = lb.Items[e.Index] as CultureInfo;

            using (Brush fg = new SolidBrush(e.ForeColor))
            {
                Rectangle r = e.Bounds;
                
                // Stays true until a column has been drawn, so the first column shown gets no
                // leading separator.
                bool sepRequired = true;

                if (ci != null)
                {
                    e.DrawBackground();

                    if ((Options & CultureEditorOptions.ShowName) == CultureEditorOptions.ShowName)
                    {
                        e.Graphics.DrawString(ci.Name, e.Font, fg, r);
                        r.X += _nameWidth;
                        sepRequired = false;
                    }

                    if ((Options & CultureEditorOptions.ShowEnglishName) == CultureEditorOptions.ShowEnglishName)
                    {
                        if (!sepRequired)
                            r.X += SeparatorWidth;

                        e.Graphics.DrawString(ci.EnglishName, e.Font, fg, r);
                        r.X += _englishNameWidth;
                        sepRequired = false;
                    }

                    if ((Options & CultureEditorOptions.ShowNativeName) == CultureEditorOptions.ShowNativeName)
                    {
                        if (!sepRequired)
                            r.X += SeparatorWidth;

                        e.Graphics.DrawString(ci.NativeName, e.Font, fg, r);
                    }
                }
                else
                {
                    e.Graphics.FillRectangle(SystemBrushes.ControlLight, r);

                    string s = lb.Items[e.Index] as string;
                    if (!string.IsNullOrEmpty(s))
                        e.Graphics.DrawString(s, e.Font, fg, r);
                }
            }

            // Copies the event with NoFocusRect cleared so the focus rectangle is drawn even when
            // the state asks for none.
            DrawItemEventArgs e2 = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State & ~DrawItemState.NoFocusRect, e.ForeColor, e.BackColor);
            e2.DrawFocusRectangle();
        }

        /// <summary>
        /// Enter closes without setting _cancelled, so the selected item is taken.
        /// </summary>
        private void OnListBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                _editorService.CloseDropDown();
            }
        }

        /// <summary>
        /// Escape marks the edit cancelled so EditValue returns the original value.
        /// </summary>
        private void OnListBoxPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                _cancelled = true;
                _editorService.CloseDropDown();
            }
        }

        /// <summary>
        /// A click closes only on a culture row; clicking a header keeps the drop-down open.
        /// </summary>
        private void OnListBoxMouseClick(object sender, MouseEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.SelectedItem is CultureInfo)
            {
                _editorService.CloseDropDown();
            }
        }
    }
}
