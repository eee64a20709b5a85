namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents a set of caracters in a RTF file.
	/// </summary>
	public class RtfCharacters : RtfObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RtfCharacters"/> class.
		/// </summary>
		/// <param name="chars">Characters of the RTF set.</param>
		public RtfCharacters(string chars) : base(chars)
		{
		}
	}
}
