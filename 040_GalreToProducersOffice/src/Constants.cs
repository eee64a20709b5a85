namespace GalreTo.Producers.Office
{
        
	/// <summary>
	/// This class holds constants.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// Private so the class is never instantiated; it only groups constants, which callers read
		/// through the type name.
		/// </summary>
		private Constants()
		{
		}

		/// <summary>
		/// CodeFluent Producer Office Uri Namespace.
		/// </summary>
        public const string OfficeProducerNamespaceUri = @"http://www.vendor.example/codefluent/producers.office/2005/1";

		/// <summary>
		/// CodeFluent Producer Office Uri Prefix.
		/// </summary>
        public const string OfficeProducerNamespacePrefix = "cfpo";
	}
}
