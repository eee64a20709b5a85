namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents an RTF control symbol, which consists of a backslash, a character representing a symbol.
	/// </summary>
	public class RtfControlSymbol : RtfObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RtfControlSymbol"/> class.
		/// </summary>
		/// <param name="symbol">A symbol character.</param>
		public RtfControlSymbol(char symbol) : base("\\" + symbol)
		{
		}

		/// <summary>
		/// Gets the control symbol.
		/// </summary>
		/// <value>The symbol.</value>
		public virtual string Symbol
		{
			get
			{
				// Drops the leading backslash.
				return Text.Substring(1);
			}
		}
	}
}
