/*
 * Declares a TraceLevel enum here with a single Packaging value of 4000.
 */
using System.Diagnostics;

namespace GalreTo.Model.Common.Diagnostics
{
	public enum TraceLevel
	{
		Packaging = 4000,
	}
}
