/*
 * Turns a raw literal token into a BinaryExpression with no operands, keeping the literal as Text
 * along with flags for quoting and trimming.
 */
using System;

using GalreTo.Model.Code;

internal class StringLiteralExpression : BinaryExpression
{
    private bool isQuoted;
    private bool isProcessed;
    private bool isTruncated;
    private string text;

    /// <summary>
    /// value must not be null; the expression type passed to the base comes from a configured
    /// lookup.
    /// </summary>
    internal StringLiteralExpression(string value)
        : base(null, (ExpressionType)SytaRa.License.Handler.GetValue<int>(800, System.Reflection.Assembly.GetExecutingAssembly()), null)
    {
        // A value of at least two characters that begins and ends with the configured markers
        // loses its first and last characters, and two configured escape sequences become carriage
        // return and line feed.
        if (value.Length > 1 && value.StartsWith(SytaRa.License.Handler.GetValue<string>(757, System.Reflection.Assembly.GetExecutingAssembly())) && value.EndsWith(SytaRa.License.Handler.GetValue<string>(275, System.Reflection.Assembly.GetExecutingAssembly())))
        {
            this.Text = value.Substring(1, value.Length - 2);
            this.Text = this.Text.Replace(SytaRa.License.Handler.GetValue<string>(1341, System.Reflection.Assembly.GetExecutingAssembly()), "\r").Replace(SytaRa.License.Handler.GetValue<string>(1841, System.Reflection.Assembly.GetExecutingAssembly()), "\n");
            this.IsQuoted = true;
        }
        else
        {
            this.Text = value;
        }
        // These trims work on the raw value, not on the Text set above, and replace Text with it
        // minus one character; a trailing marker is checked first and ends the constructor, so a
        // leading one is trimmed only without a trailing one.
        if (this.Text.Length > 1)
        {
            if (value.EndsWith(SytaRa.License.Handler.GetValue<string>(1745, System.Reflection.Assembly.GetExecutingAssembly())))
            {
                this.Text = value.Substring(0, value.Length - 1);
                this.isTruncated = true;
                return;
            }
            if (value.StartsWith(SytaRa.License.Handler.GetValue<string>(1745, System.Reflection.Assembly.GetExecutingAssembly())))
            {
                this.Text = value.Substring(1);
                this.isTruncated = true;
            }
        }
    }

    public bool IsQuoted
    {
        get { return isQuoted; }
        private set { isQuoted = value; }
    }

    /// <summary>
    /// Gets a value indicating whether the literal designates a type (written quoted).
    /// </summary>
    public bool IsTypeName
    {
        // Reads the same flag as IsQuoted.
        get { return isQuoted; }
    }

    public bool IsProcessed
    {
        get { return isProcessed; }
        internal set { isProcessed = value; }
    }

    public bool IsTruncated
    {
        get { return isTruncated; }
        private set { isTruncated = value; }
    }

    public string Text
    {
        get { return this.text; }
        private set { this.text = value; }
    }

    public override string DisplayName
    {
        get { return this.Text; }
    }
}
