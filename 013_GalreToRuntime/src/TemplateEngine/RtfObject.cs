using System;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents a RTF object.
	/// </summary>
	public abstract class RtfObject
	{
		private string _text;

		/// <summary>
		/// Initializes a new instance of the <see cref="RtfObject"/> class.
		/// </summary>
		/// <param name="text">The text value.</param>
		public RtfObject(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			Text = text;
		}

		/// <summary>
		/// Gets or sets the text representation of the RTF object.
		/// </summary>
		/// <value>The text.</value>
		public virtual string Text
		{
			get
			{
				return _text;
			}
			// Empty text is refused, also when set after construction.
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException(null, "value");

				_text = value;
			}
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>Text.</returns>
		public override string ToString()
		{
			return Text;
		}
	}
}
