/*
 * Backs a fixed-size dialog where a key is typed into a text box: key presses outside the allowed
 * characters are dropped, every text change is regrouped into dash-separated blocks, and OK is
 * enabled only when LargeInteger.HasGuidValue accepts the result. The typed text is then exposed
 * through f.IFormText.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Numerics;
using w;
using x;

partial class InputRouter : Form, f.IFormText
{
    /// <summary>
    /// Set of allowed characters, loaded once by the static constructor and used by both the key
    /// filter and the regrouping.
    /// </summary>
    private static string AlphabetFilter;

    static InputRouter()
    {
        EnsureInitialized();
        AlphabetFilter = StringTable.GetString(9648);
    }

    public InputRouter()
    {
        EnsureInitialized();
        Bootstrapper.RegisterInstance(this);
        InitializeComponent();
    }

    internal static void FilterKeyPress(KeyPressEventArgs e)
    {
        if (e.KeyChar == (char)22)
        {
            return;
        }

        char c = Char.ToUpper(e.KeyChar);
        if (AlphabetFilter.IndexOf(c) >= 0)
        {
            return;
        }

        if (e.KeyChar == '\b')
        {
            return;
        }

        // Marking the press handled drops any other character; character 22, allowed characters
        // (matched in upper case) and backspace pass through.
        e.Handled = true;
    }

    private void textBoxLicenseString_KeyPress(object sender, KeyPressEventArgs e)
    {
        FilterKeyPress(e);
    }

    internal static void FormatLicenseText(TextBox textBox, Control button)
    {
        if (StringTable.GetFlag(224))
        {
            return;
        }

        StringBuilder builder = new StringBuilder();
        for (int index = 0; index < textBox.Text.Length; index++)
        {
            char c = textBox.Text[index];
            if (AlphabetFilter.IndexOf(c) >= 0 || c == '-')
            {
                builder.Append(c);
            }
        }

        string text = builder.ToString();
        // Counts dashes left of the caret so the caret can be mapped to a position among the kept
        // characters only.
        int dashes = 0;
        for (int index = 0; index < text.Length; index++)
        {
            if (text[index] == '-' && index < textBox.SelectionStart)
            {
                dashes++;
            }
        }

        int caret = textBox.SelectionStart - dashes;
        text = text.Replace(StringTable.GetString(8682), "");
        dashes = 0;
        builder = new StringBuilder();
        // At most 30 characters are kept, with a dash after every sixth one except the last: 12
        // characters give "AAAAAA-BBBBBB".
        int length = Math.Min(text.Length, 30);
        for (int index = 0; index < length; index++)
        {
            builder.Append(text[index]);
            if (index != 0 && index != length - 1 && (index + 1) % 6 == 0)
            {
                builder.Append('-');
                if (index < caret)
                {
                    dashes++;
                }
            }
        }

        textBox.Text = builder.ToString();
        // Adds back the dashes inserted before the old caret so it stays beside the same
        // character.
        textBox.Select(caret + dashes, 0);
        button.Enabled = LargeInteger.HasGuidValue(textBox.Text);
    }

    private void textBoxLicenseString_TextChanged(object sender, EventArgs e)
    {
        FormatLicenseText(textBoxLicenseString, buttonOk);
    }

    string f.IFormText.Text
    {
        get
        {
            return textBoxLicenseString.Text;
        }
    }

    internal static void EnsureInitialized()
    {
        Bootstrapper.Execute();
    }
}
