/*
 * Provides property grid editors for fonts. ListDropDownEditor shows the items a subclass returns
 * from GetItems in a drop-down list and returns the clicked item, passed through ToValue; the font
 * family, size and fonts-and-colors-set pickers only supply items. FontEditor instead converts a
 * font text to a System.Drawing font for the common font dialog and writes the chosen font back as
 * text.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Shows a list in the property grid's drop-down and returns the item clicked.
    /// </summary>
    public abstract class ListDropDownEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        protected abstract object[] GetItems();

        protected virtual object ToValue(object item)
        {
            return item;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // Without an editor service no drop-down can be shown, so the value is returned
            // unchanged.
            if (service == null)
                return value;

            ListBox list = new ListBox();
            list.BorderStyle = BorderStyle.None;
            list.Items.AddRange(GetItems());
            // Tall enough for all items up to 200 pixels; longer lists scroll.
            list.Height = Math.Min(list.PreferredHeight, 200);
            // Preselects the current value when it equals one of the items; otherwise nothing is
            // selected.
            list.SelectedItem = value;
            list.Click += delegate { service.CloseDropDown(); };
            // Blocks until the drop-down closes, either from the click handler above or when the
            // user dismisses it; a dismissal with nothing selected keeps the old value.
            service.DropDownControl(list);
            return list.SelectedItem == null ? value : ToValue(list.SelectedItem);
        }
    }

    /// <summary>
    /// Picks one of the installed font families.
    /// </summary>
    public class FontFamilyEditor : ListDropDownEditor
    {
        protected override object[] GetItems()
        {
            return System.Drawing.FontFamily.Families.Select(f => (object)f.Name).ToArray();
        }
    }

    /// <summary>
    /// Picks one of the usual font sizes.
    /// </summary>
    public class FontSizeEditor : ListDropDownEditor
    {
        /// <summary>
        /// Boxed as doubles, so the current value is preselected only when it is a double equal to
        /// one of these.
        /// </summary>
        private static readonly double[] Sizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36, 48, 72 };

        protected override object[] GetItems()
        {
            return Sizes.Cast<object>().ToArray();
        }
    }

    /// <summary>
    /// Picks the name of one of the fonts and colors sets (built-in and user ones).
    /// </summary>
    public class FontsAndColorsSetEditor : ListDropDownEditor
    {
        protected override object[] GetItems()
        {
            return FontsAndColorsOptions.Current.AllSets.Select(s => (object)s.Name).ToArray();
        }
    }

    /// <summary>
    /// Edits a font text (the FontOptions format: "FF=family|WE=weight|ST=style|SI=size") in the
    /// font dialog.
    /// </summary>
    public class FontEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            FontOptions options = FontOptions.Deserialize(value as string);
            using (FontDialog dialog = new FontDialog())
            {
                if (options != null)
                {
                    System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
                    // Any weight other than Normal maps to bold, and any style other than Normal
                    // maps to italic.
                    if (options.Weight != FontWeightEnum.Normal)
                    {
                        style |= System.Drawing.FontStyle.Bold;
                    }
                    if (options.Style != FontStyleEnum.Normal)
                    {
                        style |= System.Drawing.FontStyle.Italic;
                    }
                    // The stored size is scaled by 72/96 into the dialog's point size: SI=12 opens
                    // the dialog at 9 points.
                    dialog.Font = new System.Drawing.Font(options.FamilyName, (float)(options.Size * 72 / 96), style);
                }

                if (dialog.ShowDialog() != DialogResult.OK)
                    return value;

                System.Drawing.Font font = dialog.Font;
                string text = "FF=" + font.FontFamily.Name + "|";
                if (font.Bold)
                {
                    text += "WE=" + FontWeightEnum.Bold + "|";
                }
                if (font.Italic)
                {
                    text += "ST=" + FontStyleEnum.Italic + "|";
                }
                // Only the family, bold, italic and size survive the round trip; the size is
                // scaled back by 96/72, so 9 points is written as SI=12.
                return text + "SI=" + (font.SizeInPoints * 96 / 72).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
