/*
 * Holds per-call projection settings: option flags, a fallback blob format, and a hex dump length
 * set to 32.
 */
namespace GalreTo.Runtime.Model {
	public class ViewProjection {
		public ViewProjection() {
			MaximumByteDumpSize = 32;
		}
		
		public ViewProjectionOptions Options {
			get;
			set;
		}
		
		public string BlobDefaultFormat {
			get;
			set;
		}

		public int MaximumByteDumpSize {
			get;
			private set;
		}
	}
}
