/*
 * Extends XML line information with a Guid identity and a file path.
 */
using System;
using System.Xml;

namespace GalreTo.Model.Common
{
	public interface INodeInfo : IXmlLineInfo
	{
		Guid Id
		{
			get;
		}

		string FilePath
		{
			get;
		}
	}
}
