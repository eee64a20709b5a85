/*
 * Serializable handler signature taking TypeCreateEventArgs, which matches
 * TemplateRun.OnTemplateTypeCreate.
 */
using System;

namespace GalreTo.Model.Common.Templating
{
	[Serializable]
	public delegate void TypeCreateHandler(object sender, TypeCreateEventArgs e);
}
