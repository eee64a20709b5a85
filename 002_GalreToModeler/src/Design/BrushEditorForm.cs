/*
 * Lets a user pick and edit a WPF brush in a Windows Forms dialog, and turns brushes into a
 * compact text form and back. The constructor maps an incoming brush onto one of the nested
 * options objects. A PropertyGrid edits that object and a hosted WPF canvas previews it, and each
 * property change rebuilds the preview brush and re-checks validation to decide whether OK is
 * enabled. On an OK close the options produce the final Brush and its text form, such as
 * SolidColor(OP=0.5|CO=Red), which the static Deserialize turns back into a brush. Custom brushes
 * are recognised again through two attached properties, and hatch brushes through a WpfUtilities
 * helper.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Media;

using WF = System.Windows.Forms;

using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;
using KnownColor = System.Drawing.KnownColor;

#endregion

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Form used to edit a brush.
    /// </summary>
    public class BrushEditorForm : WF.Form
    {
        /// <summary>
        /// The options object bound to the grid and the preview; null while "(Undefined)" is
        /// selected. It is replaced, never edited in place, whenever the brush type changes, so the
        /// PropertyChanged subscription has to move with it.
        /// </summary>
        private BrushOptions _options;
        /// <summary>
        /// Must exist before SetOptions runs, because selecting a combo item raises the type
        /// handler, which calls UpdateBrush on it.
        /// </summary>
        private readonly Preview _preview;
        private System.ComponentModel.IContainer components;
        private WF.Label label1;
        private WF.Button buttonOK;
        private WF.Button buttonCancel;
        private WF.ComboBox comboBoxType;
        private WF.PropertyGrid propertyGridOptions;
        private WF.Label label2;
        private WF.Label label3;
        private WF.Panel panelPreview;

        /// <summary>
        /// Attached property registered on DependencyObject itself, so any brush can carry the XAML
        /// file path it was loaded from. CustomBrushOptions.ToBrush writes it, and SetOptions reads
        /// it back when a DrawingBrush is reopened.
        /// </summary>
        public static System.Windows.DependencyProperty FilePathProperty = System.Windows.DependencyProperty.Register("FilePath", typeof(string), typeof(System.Windows.DependencyObject));
        /// <summary>
        /// Companion attached property holding the resource key chosen inside that XAML file; a
        /// cleared value means the first brush found in the file was used.
        /// </summary>
        public static System.Windows.DependencyProperty XamlKeyProperty = System.Windows.DependencyProperty.Register("XamlKey", typeof(string), typeof(System.Windows.DependencyObject));

        /// <summary>
        /// Builds the dialog for an existing brush of any kind; kinds that SetOptions does not
        /// recognise open as "(Undefined)".
        /// </summary>
        public BrushEditorForm(Brush brush)
        {
            // Brush starts as the incoming value, so cancelling or closing without OK leaves the
            // caller's brush as the result.
            this.Brush = brush;
            this.InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;

            // The preview is created and placed before SetOptions, because setting
            // comboBoxType.SelectedItem raises comboBoxType_SelectedIndexChanged, and that handler
            // calls _preview.UpdateBrush.
            this._preview = new Preview();
            this._preview.Dock = WF.DockStyle.Fill;
            this.panelPreview.Controls.Add(this._preview);

            // SetOptions first selects the combo item, so the handler creates and subscribes a
            // default options object. It then replaces _options with one filled from the brush,
            // which that handler never saw; that is why the replacement is subscribed explicitly
            // here.
            this.SetOptions(brush);
            if (this._options != null)
            {
                this._options.PropertyChanged += new PropertyChangedEventHandler(this.OnOptionsPropertyChanged);
            }

            // Binds the grid, sets OK's state and paints the first preview. For "(Undefined)" both
            // run with null options, giving a disabled grid and a transparent preview.
            this.UpdateControls();
            this._preview.UpdateBrush(this._options);
        }

        /// <summary>
        /// The result brush: the constructor argument until the form closes with OK, then a brush
        /// newly built from the edited options.
        /// </summary>
        public Brush Brush { get; private set; }

        /// <summary>
        /// Text form of the edited brush, in the format Deserialize reads; stays null unless the
        /// form closes with OK.
        /// </summary>
        public string SerializedBrush { get; private set; }

        /// <summary>
        /// Copies a WPF color channel by channel into a System.Drawing color and normalizes it, so
        /// a value equal to a named color becomes that named color and later serializes by name.
        /// For example, WPF #FFFF0000 becomes Color.Red.
        /// </summary>
        private static Color ToDrawingColor(System.Windows.Media.Color color)
        {
            return NormalizeColor(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Maps a brush to a combo selection and a filled options object, testing the types in a
        /// fixed order and returning at the first match. Each options object is created from null,
        /// so it starts at its own defaults before the brush's values overwrite them. Because the
        /// solid color test comes before the DrawingBrush test, a SolidColorBrush loaded from a
        /// XAML file reopens as "Solid Color", not "Custom".
        /// </summary>
        private void SetOptions(Brush brush)
        {
            System.Windows.Media.ImageBrush imageBrush = brush as System.Windows.Media.ImageBrush;
            if (imageBrush != null)
            {
                // Setting SelectedItem fires the type handler, which briefly builds a default
                // options object that the code below then replaces.
                this.comboBoxType.SelectedItem = "Image";
                ImageBrushOptions imageOptions = new ImageBrushOptions(null);
                imageOptions.AlignmentX = imageBrush.AlignmentX;
                imageOptions.AlignmentY = imageBrush.AlignmentY;
                imageOptions.Opacity = imageBrush.Opacity;
                imageOptions.Stretch = imageBrush.Stretch;
                imageOptions.TileMode = imageBrush.TileMode;

                // Only a BitmapImage loaded from a file URI yields a path. Any other image source
                // leaves FilePath null, so Validate reports an error and OK stays disabled until a
                // file is chosen.
                System.Windows.Media.Imaging.BitmapImage bitmap = imageBrush.ImageSource as System.Windows.Media.Imaging.BitmapImage;
                if (bitmap != null && bitmap.UriSource != null && bitmap.UriSource.Scheme == Uri.UriSchemeFile)
                {
                    imageOptions.FilePath = bitmap.UriSource.LocalPath;
                }

                this._options = imageOptions;
                return;
            }

            System.Windows.Media.LinearGradientBrush linearBrush = brush as System.Windows.Media.LinearGradientBrush;
            if (linearBrush != null)
            {
                this.comboBoxType.SelectedItem = "Linear Gradient";
                LinearGradientBrushOptions linearOptions = new LinearGradientBrushOptions(null);
                linearOptions.ColorInterpolationMode = linearBrush.ColorInterpolationMode;
                linearOptions.EndPoint = linearBrush.EndPoint;
                linearOptions.MappingMode = linearBrush.MappingMode;
                linearOptions.Opacity = linearBrush.Opacity;
                linearOptions.SpreadMethod = linearBrush.SpreadMethod;
                linearOptions.StartPoint = linearBrush.StartPoint;
                // Only the first two gradient stops are read, as start and end colors. Extra stops
                // are dropped, and missing stops leave the transparent defaults. The two-stop
                // constructors used by the gradient ToBrush methods create exactly this pair.
                if (linearBrush.GradientStops.Count > 0)
                {
                    linearOptions.StartColor = ToDrawingColor(linearBrush.GradientStops[0].Color);
                }

                if (linearBrush.GradientStops.Count > 1)
                {
                    linearOptions.EndColor = ToDrawingColor(linearBrush.GradientStops[1].Color);
                }

                this._options = linearOptions;
                return;
            }

            System.Windows.Media.RadialGradientBrush radialBrush = brush as System.Windows.Media.RadialGradientBrush;
            if (radialBrush != null)
            {
                this.comboBoxType.SelectedItem = "Radial Gradient";
                RadialGradientBrushOptions radialOptions = new RadialGradientBrushOptions(null);
                radialOptions.Center = radialBrush.Center;
                radialOptions.ColorInterpolationMode = radialBrush.ColorInterpolationMode;
                radialOptions.GradientOrigin = radialBrush.GradientOrigin;
                radialOptions.MappingMode = radialBrush.MappingMode;
                radialOptions.Opacity = radialBrush.Opacity;
                radialOptions.RadiusX = radialBrush.RadiusX;
                radialOptions.RadiusY = radialBrush.RadiusY;
                radialOptions.SpreadMethod = radialBrush.SpreadMethod;
                if (radialBrush.GradientStops.Count > 0)
                {
                    radialOptions.StartColor = ToDrawingColor(radialBrush.GradientStops[0].Color);
                }

                if (radialBrush.GradientStops.Count > 1)
                {
                    radialOptions.EndColor = ToDrawingColor(radialBrush.GradientStops[1].Color);
                }

                this._options = radialOptions;
                return;
            }

            System.Windows.Media.SolidColorBrush solidBrush = brush as System.Windows.Media.SolidColorBrush;
            if (solidBrush != null)
            {
                this.comboBoxType.SelectedItem = "Solid Color";
                SolidColorBrushOptions solidOptions = new SolidColorBrushOptions(null);
                solidOptions.Color = ToDrawingColor(solidBrush.Color);
                solidOptions.Opacity = solidBrush.Opacity;
                this._options = solidOptions;
                return;
            }

            // Hatch brushes are not a distinct WPF type, so recognition goes through the helper; a
            // non-null definition is what selects the hatch case.
            WpfUtilities.HatchBrushDefinition definition = WpfUtilities.GetHatchBrushDefinition(brush);
            if (definition != null)
            {
                this.comboBoxType.SelectedItem = "Hatch";
                HatchBrushOptions hatchOptions = new HatchBrushOptions(null);
                hatchOptions.Thickness = definition.Thickness;

                // Hatch colors are taken only when the helper's parts are solid color brushes;
                // other kinds leave the transparent defaults.
                System.Windows.Media.SolidColorBrush emptyBrush = definition.EmptyBrush as System.Windows.Media.SolidColorBrush;
                if (emptyBrush != null)
                {
                    hatchOptions.EmptyColor = ToDrawingColor(emptyBrush.Color);
                }

                System.Windows.Media.SolidColorBrush fillBrush = definition.FillBrush as System.Windows.Media.SolidColorBrush;
                if (fillBrush != null)
                {
                    hatchOptions.FillColor = ToDrawingColor(fillBrush.Color);
                }

                // Opacity comes from the outer brush, which is where HatchBrushOptions.ToBrush
                // sets it.
                hatchOptions.Opacity = brush.Opacity;
                this._options = hatchOptions;
                return;
            }

            // A DrawingBrush is treated as a custom brush. The attached properties set by
            // CustomBrushOptions.ToBrush give back its file and key; a drawing brush built
            // elsewhere yields null for both.
            System.Windows.Media.DrawingBrush drawingBrush = brush as System.Windows.Media.DrawingBrush;
            if (drawingBrush != null)
            {
                this.comboBoxType.SelectedItem = "Custom";
                CustomBrushOptions customOptions = new CustomBrushOptions(null);
                customOptions.AlignmentX = drawingBrush.AlignmentX;
                customOptions.AlignmentY = drawingBrush.AlignmentY;
                customOptions.Opacity = drawingBrush.Opacity;
                customOptions.Stretch = drawingBrush.Stretch;
                customOptions.TileMode = drawingBrush.TileMode;
                // FilePath must be set before XamlKey, because the FilePath setter clears XamlKey.
                customOptions.FilePath = GetFilePath(drawingBrush);
                customOptions.XamlKey = GetXamlKey(drawingBrush);
                this._options = customOptions;
                return;
            }

            // No known kind matched. Index 0 is "(Undefined)", whose handler case sets _options to
            // null.
            this.comboBoxType.SelectedIndex = 0;
        }

        /// <summary>
        /// Brings the controls in line with _options. The grid edits the object directly and turns
        /// grey and inert when there is nothing to edit. OK is enabled only when the options report
        /// an empty error, for example once an image brush points at an existing file.
        /// </summary>
        private void UpdateControls()
        {
            this.propertyGridOptions.SelectedObject = this._options;
            this.propertyGridOptions.Enabled = this._options != null;
            this.propertyGridOptions.ViewBackColor = this.propertyGridOptions.Enabled ? SystemColors.Window : SystemColors.Control;

            bool valid = false;
            // The cast is needed because BrushOptions implements IDataErrorInfo.Error explicitly.
            if (this._options != null && string.IsNullOrEmpty(((IDataErrorInfo)this._options).Error))
            {
                valid = true;
            }

            this.buttonOK.Enabled = valid;
        }

        /// <summary>
        /// Returns the first public static Color property, then SystemColors property, whose A, R,
        /// G and B all equal the input; otherwise returns the input unchanged. Alpha takes part in
        /// the match, so a half-transparent red matches no name and comes back as it is. Among
        /// named colors with equal values, such as Aqua and Cyan, whichever reflection lists first
        /// wins. The result matters to Serialize, which writes a name only when ToKnownColor is
        /// nonzero.
        /// </summary>
        public static Color NormalizeColor(Color color)
        {
            foreach (PropertyInfo property in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                Color known = (Color)property.GetValue(null, null);
                if (known.A == color.A && known.B == color.B && known.G == color.G && known.R == color.R)
                {
                    return known;
                }
            }

            // System colors follow the current Windows settings, so whether a value matches here
            // depends on the machine.
            foreach (PropertyInfo property in typeof(SystemColors).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                Color known = (Color)property.GetValue(null, null);
                if (known.A == color.A && known.B == color.B && known.G == color.G && known.R == color.R)
                {
                    return known;
                }
            }

            return color;
        }

        /// <summary>
        /// Reads a color from serialized text. Null gives defaultValue and "#RRGGBB" is decoded as
        /// hex. Anything else is matched by property name against Color, then SystemColors, before
        /// falling back to Color.FromName.
        /// </summary>
        public static Color ParseColor(string text, Color defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }

            if (text.StartsWith("#"))
            {
                // Each two-digit pair is converted separately and its first byte used, so
                // "#FF8000" gives red 255, green 128 and blue 0. The text must be at least seven
                // characters long or Substring throws, and the three-argument FromArgb makes the
                // result fully opaque.
                int red = ConvertUtilities.ToBytesFromHexa(text.Substring(1, 2))[0];
                int green = ConvertUtilities.ToBytesFromHexa(text.Substring(3, 2))[0];
                int blue = ConvertUtilities.ToBytesFromHexa(text.Substring(5, 2))[0];
                return Color.FromArgb(red, green, blue);
            }

            // Names are compared case-insensitively, so "red" and "Red" both give Color.Red.
            foreach (PropertyInfo property in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (string.Compare(property.Name, text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return (Color)property.GetValue(null, null);
                }
            }

            foreach (PropertyInfo property in typeof(SystemColors).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (string.Compare(property.Name, text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return (Color)property.GetValue(null, null);
                }
            }

            // Reached only when neither Color nor SystemColors has a property with that name.
            return Color.FromName(text);
        }

        /// <summary>
        /// Succeeds when text starts with prefix and ends with ")", returning what lies between
        /// them, trimmed. For "Hatch( TH=2 )" with prefix "Hatch(" the arguments are "TH=2"; text
        /// without the closing parenthesis fails.
        /// </summary>
        private static bool TryGetArguments(string text, string prefix, out string arguments)
        {
            if (text.StartsWith(prefix) && text.EndsWith(")"))
            {
                arguments = text.Substring(prefix.Length, text.Length - prefix.Length - 1).Trim();
                return true;
            }

            arguments = null;
            return false;
        }

        /// <summary>
        /// Turns text written by BrushOptions.Serialize back into a brush. The part before "("
        /// picks the options class, that class parses the part inside the parentheses, and ToBrush
        /// builds the result. Unknown prefixes give null.
        /// </summary>
        public static Brush Deserialize(string text)
        {
            // Both thread cultures are switched to invariant for the whole parse, so numbers,
            // enums and points written with the invariant culture by Serialize read back the same.
            // For example, "0.5" is not misread where a comma is the decimal separator. The
            // finally block restores both cultures even when parsing throws.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                text = ConvertUtilities.Nullify(text, true);
                if (text == null)
                {
                    return null;
                }

                BrushOptions options;
                string arguments;
                // Each prefix is an options class name without its "BrushOptions" suffix, which is
                // exactly what Serialize writes, so renaming an options class changes the text
                // format.
                if (TryGetArguments(text, "SolidColor(", out arguments))
                {
                    options = new SolidColorBrushOptions(null);
                }
                else if (TryGetArguments(text, "Hatch(", out arguments))
                {
                    options = new HatchBrushOptions(null);
                }
                else if (TryGetArguments(text, "Image(", out arguments))
                {
                    options = new ImageBrushOptions(null);
                }
                else if (TryGetArguments(text, "Custom(", out arguments))
                {
                    options = new CustomBrushOptions(null);
                }
                else if (TryGetArguments(text, "LinearGradient(", out arguments))
                {
                    options = new LinearGradientBrushOptions(null);
                }
                else if (TryGetArguments(text, "RadialGradient(", out arguments))
                {
                    options = new RadialGradientBrushOptions(null);
                }
                else
                {
                    return null;
                }

                options.Deserialize(arguments);
                return options.ToBrush();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Reads the XamlKeyProperty attached value; a value that is absent or not a string gives
        /// null. A null object throws.
        /// </summary>
        internal static string GetXamlKey(System.Windows.DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            object value = obj.GetValue(XamlKeyProperty);
            if (value != null)
            {
                return value as string;
            }

            return null;
        }

        /// <summary>
        /// Stores the key on obj, or clears the property when the key is null, so a later
        /// GetXamlKey returns null.
        /// </summary>
        internal static void SetXamlKey(System.Windows.DependencyObject obj, string xamlKey)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (xamlKey == null)
            {
                obj.ClearValue(XamlKeyProperty);
                return;
            }

            obj.SetValue(XamlKeyProperty, xamlKey);
        }

        /// <summary>
        /// Same pattern as GetXamlKey, for FilePathProperty.
        /// </summary>
        internal static string GetFilePath(System.Windows.DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            object value = obj.GetValue(FilePathProperty);
            if (value != null)
            {
                return value as string;
            }

            return null;
        }

        /// <summary>
        /// Stores the file path on obj, or clears it for null.
        /// </summary>
        internal static void SetFilePath(System.Windows.DependencyObject obj, string filePath)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (filePath == null)
            {
                obj.ClearValue(FilePathProperty);
                return;
            }

            obj.SetValue(FilePathProperty, filePath);
        }

        /// <summary>
        /// Splits serialized arguments into name and value pairs, using '|' between pairs and '='
        /// within a pair: the same separators Serialize writes. Every Deserialize override calls it
        /// and then reads each key with a default.
        /// </summary>
        internal static NameValueCollectionCollection Parse(string text)
        {
            return new NameValueCollectionCollection(text, '|', '\'', '=', true, false);
        }

        /// <summary>
        /// Replaces the options when the user or SetOptions changes the brush type. The old object
        /// is unsubscribed first and handed to the new one's constructor, so Opacity always carries
        /// over, and between the two gradient kinds the colors and modes carry over too. For
        /// example, Linear to Radial keeps StartColor, while Solid Color to Image keeps only
        /// Opacity. The case strings must match the combo items in InitializeComponent.
        /// </summary>
        private void comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._options != null)
            {
                this._options.PropertyChanged -= new PropertyChangedEventHandler(this.OnOptionsPropertyChanged);
            }

            switch (this.comboBoxType.SelectedItem as string)
            {
                case "Solid Color":
                    this._options = new SolidColorBrushOptions(this._options);
                    break;

                case "Radial Gradient":
                    this._options = new RadialGradientBrushOptions(this._options);
                    break;

                case "Linear Gradient":
                    this._options = new LinearGradientBrushOptions(this._options);
                    break;

                case "Image":
                    this._options = new ImageBrushOptions(this._options);
                    break;

                case "Hatch":
                    this._options = new HatchBrushOptions(this._options);
                    break;

                case "Custom":
                    this._options = new CustomBrushOptions(this._options);
                    break;

                // "(Undefined)" and an empty selection both land here and leave no options, so the
                // preview turns transparent and OK is disabled.
                default:
                    this._options = null;
                    break;
            }

            // Subscribing the new object is what makes grid edits refresh the preview and the OK
            // button.
            if (this._options != null)
            {
                this._options.PropertyChanged += new PropertyChangedEventHandler(this.OnOptionsPropertyChanged);
            }

            this._preview.UpdateBrush(this._options);
            this.UpdateControls();
        }

        /// <summary>
        /// Runs for every property the grid changes. It rebuilds the preview brush from scratch, so
        /// image and custom brushes reload their file on each edit. It then recomputes OK from
        /// Validate, as UpdateControls does, and is only subscribed while _options is non-null.
        /// </summary>
        private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this._preview.UpdateBrush(this._options);
            this.buttonOK.Enabled = string.IsNullOrEmpty(((IDataErrorInfo)this._options).Error);
        }

        /// <summary>
        /// Produces the results only when the form closes with OK and options exist. Cancel, or any
        /// other close reason, leaves Brush as passed in and SerializedBrush null. Both results are
        /// built from the same options object at the same moment.
        /// </summary>
        private void BrushEditorForm_FormClosing(object sender, WF.FormClosingEventArgs e)
        {
            if (e.CloseReason == WF.CloseReason.UserClosing || e.CloseReason == WF.CloseReason.None)
            {
                if (this.DialogResult == WF.DialogResult.OK && this._options != null)
                {
                    this.Brush = this._options.ToBrush();
                    this.SerializedBrush = this._options.Serialize();
                }
            }
        }

        /// <summary>
        /// Disposes the designer container; the preview is a child of panelPreview and goes with
        /// the form's controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The combo items must keep the exact strings used by SetOptions and the
        /// type handler, with "(Undefined)" at index 0 for the fallback in SetOptions. OK and
        /// Cancel carry the DialogResult values that FormClosing checks, and they are the form's
        /// accept and cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new WF.Label();
            this.buttonOK = new WF.Button();
            this.buttonCancel = new WF.Button();
            this.comboBoxType = new WF.ComboBox();
            this.propertyGridOptions = new WF.PropertyGrid();
            this.label2 = new WF.Label();
            this.label3 = new WF.Label();
            this.panelPreview = new WF.Panel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Brush type:";
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = WF.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(140, 234);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = WF.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(221, 234);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // comboBoxType
            // 
            this.comboBoxType.AccessibleName = "Existing Namespace";
            this.comboBoxType.DropDownStyle = WF.ComboBoxStyle.DropDownList;
            this.comboBoxType.FormattingEnabled = true;
            this.comboBoxType.Items.AddRange(new object[] {
            "(Undefined)",
            "Image",
            "Linear Gradient",
            "Radial Gradient",
            "Solid Color",
            "Hatch",
            "Custom"});
            this.comboBoxType.Location = new System.Drawing.Point(12, 25);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(214, 21);
            this.comboBoxType.TabIndex = 1;
            this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxType_SelectedIndexChanged);
            // 
            // propertyGridOptions
            // 
            this.propertyGridOptions.HelpVisible = false;
            this.propertyGridOptions.Location = new System.Drawing.Point(12, 74);
            this.propertyGridOptions.Name = "propertyGridOptions";
            this.propertyGridOptions.PropertySort = WF.PropertySort.Alphabetical;
            this.propertyGridOptions.Size = new System.Drawing.Size(214, 149);
            this.propertyGridOptions.TabIndex = 3;
            this.propertyGridOptions.ToolbarVisible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Brush properties:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(241, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "&Brush preview:";
            // 
            // panelPreview
            // 
            this.panelPreview.Location = new System.Drawing.Point(244, 25);
            this.panelPreview.Name = "panelPreview";
            this.panelPreview.Size = new System.Drawing.Size(180, 198);
            this.panelPreview.TabIndex = 7;
            // 
            // BrushEditorForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = WF.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(436, 269);
            this.Controls.Add(this.panelPreview);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.propertyGridOptions);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = WF.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrushEditorForm";
            this.StartPosition = WF.FormStartPosition.CenterParent;
            this.Text = "Brush Editor";
            this.FormClosing += new WF.FormClosingEventHandler(this.BrushEditorForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// WPF canvas hosted inside Windows Forms; its background shows the brush being edited.
        /// </summary>
        private sealed class Preview : System.Windows.Forms.Integration.ElementHost
        {
            private System.Windows.Controls.Canvas _canvas;

            public Preview()
            {
                // The canvas size is copied from the host once, here; the host is docked to fill
                // panelPreview only after construction.
                this._canvas = new System.Windows.Controls.Canvas();
                this._canvas.Width = this.Width;
                this._canvas.Height = this.Height;

                this.Child = this._canvas;
            }

            /// <summary>
            /// Paints the options' brush, or transparent when there are none, calling ToBrush
            /// afresh every time.
            /// </summary>
            public void UpdateBrush(BrushOptions options)
            {
                if (options != null)
                {
                    this._canvas.Background = options.ToBrush();
                }
                else
                {
                    this._canvas.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Base of the editable brush settings shown in the grid. Subclasses add properties that
        /// raise PropertyChanged only on a real change, add their non-default values in Serialize,
        /// read them back in Deserialize, validate through Validate and build a WPF brush in
        /// ToBrush. The public Serialize requires every concrete class name to end in
        /// "BrushOptions".
        /// </summary>
        private abstract class BrushOptions : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
        {
            private double _opacity;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Copies Opacity from the options being replaced, or starts at 1, fully opaque, when
            /// there are none.
            /// </summary>
            protected BrushOptions(BrushOptions from)
            {
                if (from != null)
                {
                    this._opacity = from.Opacity;
                }
                else
                {
                    this._opacity = 1;
                }
            }

            /// <summary>
            /// The handler is copied to a local first, so a listener removed between the check and
            /// the call cannot cause a null invocation.
            /// </summary>
            protected virtual void OnPropertyChanged(string name)
            {
                System.ComponentModel.PropertyChangedEventHandler e = this.PropertyChanged;
                if (e != null)
                {
                    e(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Writes the type prefix, the pairs joined by "|" as Key=Value, then ")". Colors are
            /// written by KnownColor name when they have one, otherwise as #RRGGBB, which carries
            /// no alpha; other values use the invariant culture. A red brush at half opacity gives
            /// "SolidColor(OP=0.5|CO=Red)", and a brush with all defaults gives "SolidColor()".
            /// </summary>
            public string Serialize()
            {
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();
                this.Serialize(list);

                // Cuts the length of "BrushOptions" off the runtime class name, so
                // "RadialGradientBrushOptions" becomes "RadialGradient", one of the prefixes
                // Deserialize accepts.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(this.GetType().Name.Substring(0, this.GetType().Name.Length - typeof(BrushOptions).Name.Length) + "(");
                for (int i = 0; i < list.Count; i++)
                {
                    System.Collections.Generic.KeyValuePair<string, object> pair = list[i];
                    if (i > 0)
                    {
                        sb.Append("|");
                    }

                    sb.Append(pair.Key);
                    sb.Append((char)'=');
                    if (pair.Value is System.Drawing.Color)
                    {
                        System.Drawing.Color color = (Color)pair.Value;
                        System.Drawing.KnownColor known = color.ToKnownColor();
                        // Known colors include system colors, so a color normalized to
                        // SystemColors.Window is written as "Window", which ParseColor finds again
                        // among the SystemColors properties.
                        if (known != 0)
                        {
                            sb.Append(known);
                        }
                        else
                        {
                            sb.AppendFormat("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                        }
                    }
                    else
                    {
                        // Enums are written by name and numbers with a "." decimal point, matching
                        // the invariant culture that Deserialize switches to.
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", pair.Value);
                    }
                }

                return sb + ")";
            }

            /// <summary>
            /// Overrides call this first, so OP is the first pair whenever it is present. Only
            /// non-default values are added, and Deserialize falls back to the same defaults for
            /// missing keys, so omitted values round-trip.
            /// </summary>
            protected virtual void Serialize(System.Collections.Generic.IList<KeyValuePair<string, object>> list)
            {
                if (this.Opacity != 1)
                {
                    list.Add(new KeyValuePair<string, object>("OP", this.Opacity));
                }
            }

            public abstract Brush ToBrush();
            /// <summary>
            /// Reads the text between the parentheses of a serialized brush; any key that is absent
            /// resets its property to the default.
            /// </summary>
            public abstract void Deserialize(string text);

            /// <summary>
            /// Opacity must lie in (0, 1]. Zero, negatives and values above one throw, including
            /// when Deserialize meets text such as "OP=0".
            /// </summary>
            [DefaultValue(1d)]
            public double Opacity
            {
                get
                {
                    return this._opacity;
                }
                set
                {
                    if (value <= 0 || value > 1)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }

                    if (this._opacity != value)
                    {
                        this._opacity = value;
                        this.OnPropertyChanged("Opacity");
                    }
                }
            }

            /// <summary>
            /// Both the whole-object error and each per-property error come from Validate. The
            /// subclasses ignore the column name, so any error shows against every property. A null
            /// or empty string means valid, and that is what enables OK.
            /// </summary>
            string System.ComponentModel.IDataErrorInfo.Error
            {
                get
                {
                    return this.Validate(null);
                }
            }

            string System.ComponentModel.IDataErrorInfo.this[string columnName]
            {
                get
                {
                    return this.Validate(columnName);
                }
            }

            /// <summary>
            /// Base options have nothing to check and are always valid.
            /// </summary>
            protected virtual string Validate(string columnName)
            {
                return null;
            }
        }

        /// <summary>
        /// Options for a brush taken from a XAML resource file: a file path, an optional resource
        /// key within it, and tiling settings that apply when the loaded brush is a DrawingBrush.
        /// </summary>
        private sealed class CustomBrushOptions : BrushOptions
        {
            private string _filePath;
            private System.Windows.Media.AlignmentX _alignmentX;
            private System.Windows.Media.AlignmentY _alignmentY;
            private System.Windows.Media.Stretch _stretch;
            private System.Windows.Media.TileMode _tileMode;
            private string _xamlKey;

            /// <summary>
            /// Only Opacity comes from the replaced options. Alignment starts centered, Stretch at
            /// Fill and TileMode at None, while FilePath and XamlKey stay null.
            /// </summary>
            public CustomBrushOptions(BrushOptions options)
                : base(options)
            {
                this._alignmentX = AlignmentX.Center;
                this._alignmentY = AlignmentY.Center;
                this._stretch = Stretch.Fill;
                this._tileMode = TileMode.None;
            }

            [DefaultValue(TileMode.None)]
            [DisplayName("Tile Mode")]
            public TileMode TileMode
            {
                get
                {
                    return this._tileMode;
                }
                set
                {
                    if (this._tileMode != value)
                    {
                        this._tileMode = value;
                        this.OnPropertyChanged("TileMode");
                    }
                }
            }

            [DisplayName("Stretch")]
            [DefaultValue(Stretch.Fill)]
            public Stretch Stretch
            {
                get
                {
                    return this._stretch;
                }
                set
                {
                    if (this._stretch != value)
                    {
                        this._stretch = value;
                        this.OnPropertyChanged("Stretch");
                    }
                }
            }

            [DefaultValue(AlignmentX.Center)]
            [DisplayName("Alignment X")]
            public AlignmentX AlignmentX
            {
                get
                {
                    return this._alignmentX;
                }
                set
                {
                    if (this._alignmentX != value)
                    {
                        this._alignmentX = value;
                        this.OnPropertyChanged("AlignmentX");
                    }
                }
            }

            [DefaultValue(AlignmentY.Center)]
            [DisplayName("Alignment Y")]
            public AlignmentY AlignmentY
            {
                get
                {
                    return this._alignmentY;
                }
                set
                {
                    if (this._alignmentY != value)
                    {
                        this._alignmentY = value;
                        this.OnPropertyChanged("AlignmentY");
                    }
                }
            }

            /// <summary>
            /// The key is chosen from a drop-down that lists the keys found in the current file.
            /// </summary>
            [Editor(typeof(XamlKeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [DisplayName("Xaml Key")]
            public string XamlKey
            {
                get
                {
                    return this._xamlKey;
                }
                set
                {
                    if (this._xamlKey != value)
                    {
                        this._xamlKey = value;
                        this.OnPropertyChanged("XamlKey");
                    }
                }
            }

            [DisplayName("Xaml File Path")]
            [Editor(typeof(XamlEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string FilePath
            {
                get
                {
                    return this._filePath;
                }
                // Changing the file resets XamlKey to null, since a key names an entry of the
                // previous file; this raises a second notification, for XamlKey. Callers that set
                // both must set FilePath first.
                set
                {
                    if (this._filePath != value)
                    {
                        this._filePath = value;
                        this.OnPropertyChanged("FilePath");

                        this.XamlKey = null;
                    }
                }
            }

            /// <summary>
            /// Valid only when a path is set and IOUtilities reports that the file exists. The key
            /// is not checked, so a key absent from the file still validates, and ToBrush then
            /// yields transparent.
            /// </summary>
            protected override string Validate(string columnName)
            {
                if (this.FilePath == null)
                {
                    return "File Path must be specified.";
                }

                if (!IOUtilities.FileExists(this.FilePath))
                {
                    return "File '" + this.FilePath + "' does not exists.";
                }

                return null;
            }

            /// <summary>
            /// AX, AY, TM, ST, FP and XK are each written only when the value differs from its
            /// default or is non-null.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);
 
                if (this.AlignmentX != AlignmentX.Center)
                {
                    list.Add(new KeyValuePair<string, object>("AX", this.AlignmentX));
                }

                if (this.AlignmentY != AlignmentY.Center)
                {
                    list.Add(new KeyValuePair<string, object>("AY", this.AlignmentY));
                }

                if (this.TileMode != TileMode.None)
                {
                    list.Add(new KeyValuePair<string, object>("TM", this.TileMode));
                }

                if (this.Stretch != Stretch.Fill)
                {
                    list.Add(new KeyValuePair<string, object>("ST", this.Stretch));
                }

                if (this.FilePath != null)
                {
                    list.Add(new KeyValuePair<string, object>("FP", this.FilePath));
                }

                if (this.XamlKey != null)
                {
                    list.Add(new KeyValuePair<string, object>("XK", this.XamlKey));
                }
            }

            /// <summary>
            /// XK is read after FP because assigning FilePath clears XamlKey; in the reverse order
            /// the key would always be lost.
            /// </summary>
            public override void Deserialize(string text)
            {
                NameValueCollectionCollection pairs = Parse(text);

                this.AlignmentX = pairs.GetValue<AlignmentX>("AX", AlignmentX.Center);
                this.AlignmentY = pairs.GetValue<AlignmentY>("AY", AlignmentY.Center);
                this.TileMode = pairs.GetValue<TileMode>("TM", TileMode.None);
                this.Stretch = pairs.GetValue<Stretch>("ST", Stretch.Fill);
                this.FilePath = pairs.GetValue<string>("FP", null);
                this.Opacity = pairs.GetValue<double>("OP", 1);
                this.XamlKey = pairs.GetValue<string>("XK", null);
            }

            /// <summary>
            /// Loads the file into a ResourceDictionary through a file URI. With no key it returns
            /// the first Brush among the values; with a key it returns the matching entry if that
            /// is a Brush, and otherwise null.
            /// </summary>
            private System.Windows.Media.Brush GetBrush()
            {
                System.Windows.ResourceDictionary resourceDictionary = new System.Windows.ResourceDictionary();
                resourceDictionary.Source = new System.Uri(this.FilePath);
                if (string.IsNullOrEmpty(this.XamlKey))
                {
                    // Values come in the dictionary's own enumeration order, so with several
                    // brushes and no key, that order decides which brush is used.
                    return resourceDictionary.Values.OfType<System.Windows.Media.Brush>().FirstOrDefault();
                }
                else
                {
                    if (resourceDictionary.Contains(this.XamlKey))
                    {
                        return resourceDictionary[this.XamlKey] as System.Windows.Media.Brush;
                    }
                    return null;
                }
            }

            /// <summary>
            /// A null path or a missing file gives a transparent brush. Otherwise the loaded brush
            /// is tagged with the key and path attached properties, so SetOptions can rebuild these
            /// options later, and Opacity is applied. The tiling settings apply only when the
            /// resource is a DrawingBrush, and a key that finds no brush falls through to
            /// transparent.
            /// </summary>
            public override System.Windows.Media.Brush ToBrush()
            {
                if (this.FilePath == null)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                if (!IOUtilities.FileExists(this.FilePath))
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                try
                {
                    System.Windows.Media.Brush brush = this.GetBrush();
                    if (brush != null)
                    {
                        SetXamlKey(brush, this.XamlKey);
                        SetFilePath(brush, this.FilePath);

                        brush.Opacity = this.Opacity;
                        System.Windows.Media.DrawingBrush b = brush as System.Windows.Media.DrawingBrush;
                        if (b != null)
                        {
                            b.Stretch = this.Stretch;
                            b.AlignmentX = this.AlignmentX;
                            b.AlignmentY = this.AlignmentY;
                            b.TileMode = this.TileMode;
                        }

                        return brush;
                    }
                }
                catch(System.Exception ex)
                {
                    // The exception is reported through ExceptionHandler.Current and goes no
                    // further; the transparent brush below is returned instead.
                    ExceptionHandler.Current.Report(ex);
                }

                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
        }

        /// <summary>
        /// Drop-down editor for CustomBrushOptions.XamlKey that lists the keys of the selected XAML
        /// file. It falls back to the base EnumEditor behaviour when there is no service provider,
        /// the value is not a string, no editor service is available, or the path is null or names
        /// no existing file.
        /// </summary>
        private sealed class XamlKeyEditor : EnumEditor
        {
            /// <summary>
            /// Kept in a field so the list box's selection handler can close the drop-down.
            /// </summary>
            private System.Windows.Forms.Design.IWindowsFormsEditorService _editorService;

            public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
            }

            public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
            {
                if (provider == null)
                {
                    return base.EditValue(context, provider, value);
                }

                if (value != null && !(value is string))
                {
                    return base.EditValue(context, provider, value);
                }

                this._editorService = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
                if (this._editorService == null)
                {
                    return base.EditValue(context, provider, value);
                }

                // The context instance is cast directly, so this editor works only on
                // CustomBrushOptions.
                CustomBrushOptions o = (CustomBrushOptions)context.Instance;
                if (o.FilePath == null || !System.IO.File.Exists(o.FilePath))
                {
                    return base.EditValue(context, provider, value);
                }

                // Loads the file the same way GetBrush does, so the keys listed are the ones
                // GetBrush can look up.
                System.Windows.ResourceDictionary resourceDictionary = new System.Windows.ResourceDictionary();
                resourceDictionary.Source = new System.Uri(o.FilePath);

                System.Windows.Forms.ListBox listBox = new System.Windows.Forms.ListBox();
                listBox.DisplayMember = "Key";
                listBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
                listBox.SelectedValueChanged += new System.EventHandler(this.OnListBoxSelectedValueChanged);

                foreach (string key in resourceDictionary.Keys)
                {
                    listBox.Items.Add(key);
                }

                // DropDownControl returns once the drop-down closes. The selected key then becomes
                // the new value, or null if nothing was picked.
                this._editorService.DropDownControl(listBox);
                return listBox.SelectedItem;
            }

            /// <summary>
            /// Closing on the first selection change lets one click pick a key.
            /// </summary>
            private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
            {
                this._editorService.CloseDropDown();
            }
        }

        /// <summary>
        /// File picker for the custom brush path, filtered to .xaml files with an all-files choice.
        /// </summary>
        private sealed class XamlEditor : FilePathEditor
        {
            public XamlEditor()
            {
                this.Filter = "Xaml Files (*.xaml)|*.xaml|All Files (*.*)|*.*";
            }
        }

        /// <summary>
        /// Options for a hatch pattern that WpfUtilities builds from a fill color, an empty color
        /// and a line thickness.
        /// </summary>
        private sealed class HatchBrushOptions : BrushOptions
        {
            private Color _fillColor;
            private Color _emptyColor;
            private double _thickness;

            /// <summary>
            /// Assigns through the setters rather than the fields; nothing is subscribed yet, so
            /// the notifications have no listener. The thickness of 4 matches the DefaultValue,
            /// Serialize and Deserialize.
            /// </summary>
            public HatchBrushOptions(BrushOptions options)
                : base(options)
            {
                this.FillColor = Color.Transparent;
                this.EmptyColor = Color.Transparent;

                this.Thickness = 4;
            }

            [DefaultValue(typeof(Color), "Transparent")]
            public Color FillColor
            {
                get
                {
                    return this._fillColor;
                }
                set
                {
                    if (this._fillColor != value)
                    {
                        this._fillColor = value;
                        this.OnPropertyChanged("FillColor");
                    }
                }
            }

            [DefaultValue(typeof(Color), "Transparent")]
            public Color EmptyColor
            {
                get
                {
                    return this._emptyColor;
                }
                set
                {
                    if (this._emptyColor != value)
                    {
                        this._emptyColor = value;
                        this.OnPropertyChanged("EmptyColor");
                    }
                }
            }

            [DefaultValue(4d)]
            public double Thickness
            {
                get
                {
                    return this._thickness;
                }
                // Thickness accepts zero and above; negatives throw.
                set
                {
                    if (value < 0)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }
                    if (this._thickness != value)
                    {
                        this._thickness = value;
                        this.OnPropertyChanged("Thickness");
                    }
                }
            }

            /// <summary>
            /// Converts to a WPF color with alpha preserved, for the live brush.
            /// </summary>
            private System.Windows.Media.Color WpfFillColor
            {
                get
                {
                    return System.Windows.Media.Color.FromArgb(this.FillColor.A, this.FillColor.R, this.FillColor.G, this.FillColor.B);
                }
            }

            private System.Windows.Media.Color WpfEmptyColor
            {
                get
                {
                    return System.Windows.Media.Color.FromArgb(this.EmptyColor.A, this.EmptyColor.R, this.EmptyColor.G, this.EmptyColor.B);
                }
            }

            /// <summary>
            /// FC, EC and TH are written only when they differ from transparent, transparent and 4.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);
 
                if (this.FillColor != Color.Transparent)
                {
                    list.Add(new KeyValuePair<string, object>("FC", this.FillColor));
                }

                if (this.EmptyColor != Color.Transparent)
                {
                    list.Add(new KeyValuePair<string, object>("EC", this.EmptyColor));
                }

                if (this.Thickness != 4)
                {
                    list.Add(new KeyValuePair<string, object>("TH", this.Thickness));
                }
            }

            /// <summary>
            /// ParseColor returns the transparent default when a color key is missing.
            /// </summary>
            public override void Deserialize(string text)
            {
                NameValueCollectionCollection pairs = Parse(text);

                this.Opacity = pairs.GetValue<double>("OP", 1);
                this.FillColor = ParseColor(pairs.GetValue<string>("FC", null), Color.Transparent);
                this.EmptyColor = ParseColor(pairs.GetValue<string>("EC", null), Color.Transparent);
                this.Thickness = pairs.GetValue<double>("TH", 4);
            }

            /// <summary>
            /// The brush comes from WpfUtilities.GetHatchBrush, the counterpart of the
            /// GetHatchBrushDefinition call that SetOptions uses to recognise it. Opacity is
            /// applied to the returned brush.
            /// </summary>
            public override System.Windows.Media.Brush ToBrush()
            {
                var definition = new WpfUtilities.HatchBrushDefinition();
                definition.FillBrush = new System.Windows.Media.SolidColorBrush(this.WpfFillColor);
                definition.EmptyBrush = new System.Windows.Media.SolidColorBrush(this.WpfEmptyColor);
                definition.Thickness = this.Thickness;

                var brush = WpfUtilities.GetHatchBrush(definition);
                brush.Opacity = this.Opacity;
                return brush;
            }
        }

        /// <summary>
        /// Options for a single-color brush; Color and Opacity are its only settings.
        /// </summary>
        private sealed class SolidColorBrushOptions : BrushOptions
        {
            private Color _color;

            public SolidColorBrushOptions(BrushOptions options)
                : base(options)
            {
                this._color = Color.Transparent;
            }

            [DefaultValue(typeof(Color), "Transparent")]
            public Color Color
            {
                get
                {
                    return this._color;
                }
                set
                {
                    if (this._color != value)
                    {
                        this._color = value;
                        this.OnPropertyChanged("Color");
                    }
                }
            }

            /// <summary>
            /// Copies all four channels, alpha included, into a WPF color.
            /// </summary>
            private System.Windows.Media.Color WpfColor
            {
                get
                {
                    return System.Windows.Media.Color.FromArgb(this.Color.A, this.Color.R, this.Color.G, this.Color.B);
                }
            }

            /// <summary>
            /// CO is written only for a non-transparent color, giving for example
            /// "SolidColor(CO=Red)".
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);

                if (this.Color != Color.Transparent)
                {
                    list.Add(new KeyValuePair<string, object>("CO", this.Color));
                }
            }

            /// <summary>
            /// A missing OP gives 1 and a missing CO gives transparent.
            /// </summary>
            public override void Deserialize(string text)
            {
                NameValueCollectionCollection pairs = Parse(text);

                this.Opacity = pairs.GetValue<double>("OP", 1);
                this.Color = ParseColor(pairs.GetValue<string>("CO", null), Color.Transparent);
            }

            public override System.Windows.Media.Brush ToBrush()
            {
                return new System.Windows.Media.SolidColorBrush(this.WpfColor) { Opacity = this.Opacity };
            }
        }

        /// <summary>
        /// File picker for image paths, limited to common bitmap extensions, with an all-files
        /// choice.
        /// </summary>
        private sealed class ImageEditor : FilePathEditor
        {
            public ImageEditor()
            {
                this.Filter = "Image Files (*.bmp;*.png;*.gif;*.jpeg;*.jpg)|*.bmp;*.png;*.gif;*.jpeg;*.jpg|All Files (*.*)|*.*";
            }
        }

        /// <summary>
        /// Options for a brush that stretches or tiles an image file, using the same alignment,
        /// stretch and tile defaults as the custom options.
        /// </summary>
        private sealed class ImageBrushOptions : BrushOptions
        {
            private string _filePath;
            private System.Windows.Media.AlignmentX _alignmentX;
            private System.Windows.Media.AlignmentY _alignmentY;
            private System.Windows.Media.Stretch _stretch;
            private System.Windows.Media.TileMode _tileMode;

            public ImageBrushOptions(BrushOptions options)
                : base(options)
            {
                this._alignmentX = AlignmentX.Center;
                this._alignmentY = AlignmentY.Center;
                this._stretch = Stretch.Fill;
                this._tileMode = TileMode.None;
            }

            [DisplayName("Tile Mode")]
            [DefaultValue(TileMode.None)]
            public TileMode TileMode
            {
                get
                {
                    return this._tileMode;
                }
                set
                {
                    if (this._tileMode != value)
                    {
                        this._tileMode = value;
                        this.OnPropertyChanged("TileMode");
                    }
                }
            }

            [DisplayName("Stretch")]
            [DefaultValue(Stretch.Fill)]
            public Stretch Stretch
            {
                get
                {
                    return this._stretch;
                }
                set
                {
                    if (this._stretch != value)
                    {
                        this._stretch = value;
                        this.OnPropertyChanged("Stretch");
                    }
                }
            }

            [DefaultValue(AlignmentX.Center)]
            [DisplayName("Alignment X")]
            public AlignmentX AlignmentX
            {
                get
                {
                    return this._alignmentX;
                }
                set
                {
                    if (this._alignmentX != value)
                    {
                        this._alignmentX = value;
                        this.OnPropertyChanged("AlignmentX");
                    }
                }
            }

            [DefaultValue(AlignmentY.Center)]
            [DisplayName("Alignment Y")]
            public AlignmentY AlignmentY
            {
                get
                {
                    return this._alignmentY;
                }
                set
                {
                    if (this._alignmentY != value)
                    {
                        this._alignmentY = value;
                        this.OnPropertyChanged("AlignmentY");
                    }
                }
            }

            [DisplayName("Image File Path")]
            [Editor(typeof(ImageEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string FilePath
            {
                get
                {
                    return this._filePath;
                }
                set
                {
                    if (this._filePath != value)
                    {
                        this._filePath = value;
                        this.OnPropertyChanged("FilePath");
                    }
                }
            }

            /// <summary>
            /// Same rule as the custom options: a path must be set and the file must exist before
            /// OK is enabled.
            /// </summary>
            protected override string Validate(string columnName)
            {
                if (this.FilePath == null)
                {
                    return "File Path must be specified.";
                }

                if (!IOUtilities.FileExists(this.FilePath))
                {
                    return "File '" + this.FilePath + "' does not exists.";
                }

                return null;
            }

            /// <summary>
            /// AX, AY, TM, ST and FP are each written only when they differ from the default or are
            /// non-null.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);
 
                if (this.AlignmentX != AlignmentX.Center)
                {
                    list.Add(new KeyValuePair<string, object>("AX", this.AlignmentX));
                }

                if (this.AlignmentY != AlignmentY.Center)
                {
                    list.Add(new KeyValuePair<string, object>("AY", this.AlignmentY));
                }

                if (this.TileMode != TileMode.None)
                {
                    list.Add(new KeyValuePair<string, object>("TM", this.TileMode));
                }

                if (this.Stretch != Stretch.Fill)
                {
                    list.Add(new KeyValuePair<string, object>("ST", this.Stretch));
                }

                if (this.FilePath != null)
                {
                    list.Add(new KeyValuePair<string, object>("FP", this.FilePath));
                }
            }

            /// <summary>
            /// Unlike the custom options, the FilePath setter has no side effects here, so these
            /// assignments do not depend on their order.
            /// </summary>
            public override void Deserialize(string text)
            {
                NameValueCollectionCollection pairs = Parse(text);

                this.AlignmentX = pairs.GetValue<AlignmentX>("AX", AlignmentX.Center);
                this.AlignmentY = pairs.GetValue<AlignmentY>("AY", AlignmentY.Center);
                this.TileMode = pairs.GetValue<TileMode>("TM", TileMode.None);
                this.Stretch = pairs.GetValue<Stretch>("ST", Stretch.Fill);
                this.FilePath = pairs.GetValue<string>("FP", null);
                this.Opacity = pairs.GetValue<double>("OP", 1);
            }

            /// <summary>
            /// A null path or a missing file gives transparent. Otherwise a BitmapImage loads the
            /// file through a URI, and any exception thrown while building the brush also falls
            /// back to transparent, with nothing reported.
            /// </summary>
            public override System.Windows.Media.Brush ToBrush()
            {
                if (this.FilePath == null)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                if (!IOUtilities.FileExists(this.FilePath))
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(this.FilePath));
                    return new System.Windows.Media.ImageBrush(bitmap) { AlignmentX = this.AlignmentX, AlignmentY = this.AlignmentY, Stretch = this.Stretch, Opacity = this.Opacity, TileMode = this.TileMode };
                }
                catch
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Settings shared by both gradient kinds: start and end colors plus interpolation, mapping
        /// and spread modes. Subclasses add the geometry and build the brush.
        /// </summary>
        private abstract class GradientBrushOptions : BrushOptions
        {
            private System.Windows.Media.ColorInterpolationMode _colorInterpolationMode;
            private System.Windows.Media.BrushMappingMode _mappingMode;
            private System.Windows.Media.GradientSpreadMethod _spreadMethod;
            private Color _startColor;
            private Color _endColor;

            /// <summary>
            /// When switching from the other gradient kind, all gradient settings are copied, so
            /// only the geometry resets. From any other kind they start at sRGB linear
            /// interpolation, bounding-box mapping, pad spread and transparent colors.
            /// </summary>
            protected GradientBrushOptions(BrushOptions options)
                : base(options)
            {
                GradientBrushOptions other = options as GradientBrushOptions;
                if (other != null)
                {
                    this._colorInterpolationMode = other.ColorInterpolationMode;
                    this._mappingMode = other.MappingMode;
                    this._spreadMethod = other.SpreadMethod;
                    this._startColor = other.StartColor;
                    this._endColor = other.EndColor;
                }
                else
                {
                    this._colorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation;
                    this._mappingMode = BrushMappingMode.RelativeToBoundingBox;
                    this._spreadMethod = GradientSpreadMethod.Pad;
                    this._startColor = Color.Transparent;
                    this._endColor = Color.Transparent;
                }
            }

            [DisplayName("Color Interpolation Mode")]
            [DefaultValue(ColorInterpolationMode.SRgbLinearInterpolation)]
            public ColorInterpolationMode ColorInterpolationMode
            {
                get
                {
                    return this._colorInterpolationMode;
                }
                set
                {
                    if (this._colorInterpolationMode != value)
                    {
                        this._colorInterpolationMode = value;
                        this.OnPropertyChanged("ColorInterpolationMode");
                    }
                }
            }

            [DisplayName("Mapping Mode")]
            [DefaultValue(BrushMappingMode.RelativeToBoundingBox)]
            public BrushMappingMode MappingMode
            {
                get
                {
                    return this._mappingMode;
                }
                set
                {
                    if (this._mappingMode != value)
                    {
                        this._mappingMode = value;
                        this.OnPropertyChanged("MappingMode");
                    }
                }
            }

            [DefaultValue(GradientSpreadMethod.Pad)]
            [DisplayName("Spread Method")]
            public GradientSpreadMethod SpreadMethod
            {
                get
                {
                    return this._spreadMethod;
                }
                set
                {
                    if (this._spreadMethod != value)
                    {
                        this._spreadMethod = value;
                        this.OnPropertyChanged("SpreadMethod");
                    }
                }
            }

            [DefaultValue(typeof(Color), "Transparent")]
            [DisplayName("Start Color")]
            public Color StartColor
            {
                get
                {
                    return this._startColor;
                }
                set
                {
                    if (this._startColor != value)
                    {
                        this._startColor = value;
                        this.OnPropertyChanged("StartColor");
                    }
                }
            }

            [DefaultValue(typeof(Color), "Transparent")]
            [DisplayName("End Color")]
            public Color EndColor
            {
                get
                {
                    return this._endColor;
                }
                set
                {
                    if (this._endColor != value)
                    {
                        this._endColor = value;
                        this.OnPropertyChanged("EndColor");
                    }
                }
            }

            /// <summary>
            /// CI, MM, SM, SC and EC follow OP, and each is omitted at its default.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);

                if (this.ColorInterpolationMode != ColorInterpolationMode.SRgbLinearInterpolation)
                {
                    list.Add(new KeyValuePair<string, object>("CI", this.ColorInterpolationMode));
                }

                if (this.MappingMode != BrushMappingMode.RelativeToBoundingBox)
                {
                    list.Add(new KeyValuePair<string, object>("MM", this.MappingMode));
                }

                if (this.SpreadMethod != GradientSpreadMethod.Pad)
                {
                    list.Add(new KeyValuePair<string, object>("SM", this.SpreadMethod));
                }

                if (this.StartColor != Color.Transparent)
                {
                    list.Add(new KeyValuePair<string, object>("SC", this.StartColor));
                }

                if (this.EndColor != Color.Transparent)
                {
                    list.Add(new KeyValuePair<string, object>("EC", this.EndColor));
                }
            }

            /// <summary>
            /// Reads the shared keys; both subclasses call this first and then parse the same text
            /// again for their own keys.
            /// </summary>
            public override void Deserialize(string text)
            {
                NameValueCollectionCollection pairs = Parse(text);

                this.Opacity = pairs.GetValue<double>("OP", 1);
                this.ColorInterpolationMode = pairs.GetValue<ColorInterpolationMode>("CI", ColorInterpolationMode.SRgbLinearInterpolation);
                this.MappingMode = pairs.GetValue<BrushMappingMode>("MM", BrushMappingMode.RelativeToBoundingBox);
                this.SpreadMethod = pairs.GetValue<GradientSpreadMethod>("SM", GradientSpreadMethod.Pad);
                this.StartColor = ParseColor(pairs.GetValue<string>("SC", null), Color.Transparent);
                this.EndColor = ParseColor(pairs.GetValue<string>("EC", null), Color.Transparent);
            }

            /// <summary>
            /// WPF versions of the two colors, alpha included, used as the two gradient stop
            /// colors.
            /// </summary>
            internal System.Windows.Media.Color WpfStartColor
            {
                get
                {
                    return System.Windows.Media.Color.FromArgb(this.StartColor.A, this.StartColor.R, this.StartColor.G, this.StartColor.B);
                }
            }

            internal System.Windows.Media.Color WpfEndColor
            {
                get
                {
                    return System.Windows.Media.Color.FromArgb(this.EndColor.A, this.EndColor.R, this.EndColor.G, this.EndColor.B);
                }
            }
        }

        /// <summary>
        /// Linear gradient running from StartPoint to EndPoint.
        /// </summary>
        private sealed class LinearGradientBrushOptions : GradientBrushOptions
        {
            private System.Windows.Point _endPoint;
            private System.Windows.Point _startPoint;

            /// <summary>
            /// A new linear gradient runs from (0,0) to (1,1). The points are never copied from a
            /// radial gradient.
            /// </summary>
            public LinearGradientBrushOptions(BrushOptions options)
                : base(options)
            {
                this._startPoint = new System.Windows.Point(0, 0);
                this._endPoint = new System.Windows.Point(1, 1);
            }

            [DefaultValue(typeof(System.Windows.Point), "0;0")]
            [DisplayName("End Point")]
            public System.Windows.Point EndPoint
            {
                get
                {
                    return this._endPoint;
                }
                set
                {
                    if (this._endPoint != value)
                    {
                        this._endPoint = value;
                        this.OnPropertyChanged("EndPoint");
                    }
                }
            }

            [DisplayName("Start Point")]
            [DefaultValue(typeof(System.Windows.Point), "1;1")]
            public System.Windows.Point StartPoint
            {
                get
                {
                    return this._startPoint;
                }
                set
                {
                    if (this._startPoint != value)
                    {
                        this._startPoint = value;
                        this.OnPropertyChanged("StartPoint");
                    }
                }
            }

            /// <summary>
            /// EndPoint is left out only when it is (0,0), and StartPoint only when it is (1,1):
            /// the same values Deserialize substitutes for missing keys, so both points round-trip.
            /// A fresh brush, running from (0,0) to (1,1), therefore writes both EP and SP.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);

                if (this.EndPoint.X != 0 || this.EndPoint.Y != 0)
                {
                    list.Add(new KeyValuePair<string, object>("EP", this.EndPoint));
                }

                if (this.StartPoint.X != 1 || this.StartPoint.Y != 1)
                {
                    list.Add(new KeyValuePair<string, object>("SP", this.StartPoint));
                }
            }

            public override void Deserialize(string text)
            {
                base.Deserialize(text);

                NameValueCollectionCollection pairs = Parse(text);
                this.EndPoint = pairs.GetValue<System.Windows.Point>("EP", new System.Windows.Point(0, 0));
                this.StartPoint = pairs.GetValue<System.Windows.Point>("SP", new System.Windows.Point(1, 1));
            }

            /// <summary>
            /// The four-argument constructor creates exactly two stops, the start color at offset 0
            /// and the end color at offset 1, which are the two stops SetOptions reads back. The
            /// initializer then applies the remaining settings.
            /// </summary>
            public override System.Windows.Media.Brush ToBrush()
            {
                return new System.Windows.Media.LinearGradientBrush(this.WpfStartColor, this.WpfEndColor, this.StartPoint, this.EndPoint)
                {
                    Opacity = this.Opacity,
                    MappingMode = this.MappingMode,
                    SpreadMethod = this.SpreadMethod,
                    ColorInterpolationMode = this.ColorInterpolationMode,
                    EndPoint = this.EndPoint,
                    StartPoint = this.StartPoint
                };
            }
        }

        /// <summary>
        /// Radial gradient described by its center, gradient origin and two radii, all defaulting
        /// to 0.5.
        /// </summary>
        private sealed class RadialGradientBrushOptions : GradientBrushOptions
        {
            private double _radiusX;
            private double _radiusY;
            private System.Windows.Point _center;
            private System.Windows.Point _gradientOrigin;

            public RadialGradientBrushOptions(BrushOptions options)
                : base(options)
            {
                this._center = new System.Windows.Point(0.5, 0.5);
                this._gradientOrigin = new System.Windows.Point(0.5, 0.5);
                this._radiusX = 0.5;
                this._radiusY = 0.5;
            }

            [DisplayName("Radius X")]
            [DefaultValue(0.5)]
            public double RadiusX
            {
                get
                {
                    return this._radiusX;
                }
                // Radii accept zero and above; negatives throw, including when Deserialize reads
                // them.
                set
                {
                    if (value < 0)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }

                    if (this._radiusX != value)
                    {
                        this._radiusX = value;
                        this.OnPropertyChanged("RadiusX");
                    }
                }
            }

            [DisplayName("Radius Y")]
            [DefaultValue(0.5)]
            public double RadiusY
            {
                get
                {
                    return this._radiusY;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }

                    if (this._radiusY != value)
                    {
                        this._radiusY = value;
                        this.OnPropertyChanged("RadiusY");
                    }
                }
            }

            [DefaultValue(typeof(System.Windows.Point), "0.5;0.5")]
            public System.Windows.Point Center
            {
                get
                {
                    return this._center;
                }
                set
                {
                    if (this._center != value)
                    {
                        this._center = value;
                        this.OnPropertyChanged("Center");
                    }
                }
            }

            [DefaultValue(typeof(System.Windows.Point), "0.5;0.5")]
            [DisplayName("Gradient Origin")]
            public System.Windows.Point GradientOrigin
            {
                get
                {
                    return this._gradientOrigin;
                }
                set
                {
                    if (this._gradientOrigin != value)
                    {
                        this._gradientOrigin = value;
                        this.OnPropertyChanged("GradientOrigin");
                    }
                }
            }

            /// <summary>
            /// CE and GO are written when either coordinate differs from 0.5, and RX and RY when
            /// they differ from 0.5.
            /// </summary>
            protected override void Serialize(IList<KeyValuePair<string, object>> list)
            {
                base.Serialize(list);

                if (this.Center.X != 0.5 || this.Center.Y != 0.5)
                {
                    list.Add(new KeyValuePair<string, object>("CE", this.Center));
                }

                if (this.GradientOrigin.X != 0.5 || this.GradientOrigin.Y != 0.5)
                {
                    list.Add(new KeyValuePair<string, object>("GO", this.GradientOrigin));
                }

                if (this.RadiusX != 0.5)
                {
                    list.Add(new KeyValuePair<string, object>("RX", this.RadiusX));
                }

                if (this.RadiusY != 0.5)
                {
                    list.Add(new KeyValuePair<string, object>("RY", this.RadiusY));
                }
            }

            /// <summary>
            /// Missing keys fall back to 0.5 values, the same defaults that Serialize omits.
            /// </summary>
            public override void Deserialize(string text)
            {
                base.Deserialize(text);

                NameValueCollectionCollection pairs = Parse(text);
                this.Center = pairs.GetValue<System.Windows.Point>("CE", new System.Windows.Point(0.5, 0.5));
                this.GradientOrigin = pairs.GetValue<System.Windows.Point>("GO", new System.Windows.Point(0.5, 0.5));
                this.RadiusX = pairs.GetValue<double>("RX", 0.5);
                this.RadiusY = pairs.GetValue<double>("RY", 0.5);
            }

            /// <summary>
            /// The two-color constructor creates start and end stops at offsets 0 and 1, matching
            /// what SetOptions reads. The initializer sets the center, origin and radii.
            /// </summary>
            public override System.Windows.Media.Brush ToBrush()
            {
                return new System.Windows.Media.RadialGradientBrush(this.WpfStartColor, this.WpfEndColor)
                {
                    Opacity = this.Opacity,
                    MappingMode = this.MappingMode,
                    SpreadMethod = this.SpreadMethod,
                    ColorInterpolationMode = this.ColorInterpolationMode,
                    Center = this.Center,
                    GradientOrigin = this.GradientOrigin,
                    RadiusX = this.RadiusX,
                    RadiusY = this.RadiusY
                };
            }
        }
    }
}
