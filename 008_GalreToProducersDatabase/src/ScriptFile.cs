namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Represents a script file.
	/// </summary>
	public class ScriptFile
	{
		/// <summary>
		/// Gets the script descriptor.
		/// </summary>
		public ScriptDescriptor Descriptor { get; private set; }

		/// <summary>
		/// Gets the script file.
		/// </summary>
		public string FilePath { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptFile"/> class.
		/// </summary>
		/// <param name="type">The script type.</param>
		/// <param name="subType">The script sub-type.</param>
		/// <param name="filePath">The script file.</param>
		public ScriptFile(ScriptType type, ScriptSubType subType, string filePath)
			: this(new ScriptDescriptor(type, subType), filePath)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptFile"/> class.
		/// </summary>
		/// <param name="descriptor">The script descriptor.</param>
		/// <param name="filePath">The script file.</param>
		public ScriptFile(ScriptDescriptor descriptor, string filePath)
		{
			// Neither argument is checked; a null descriptor or path is stored as given.
			this.Descriptor = descriptor;
			this.FilePath = filePath;
		}
	}
}
