/*
 * Serializable handler signature for receiving AssemblyLoadEventArgs from a sender.
 */
using System;

namespace GalreTo.Model.Common.Templating
{
	[Serializable]
	public delegate void AssemblyLoadHandler(object sender, AssemblyLoadEventArgs e);
}
