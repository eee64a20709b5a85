/*
 * Keeps the tag prefixes registered for one generated page, identified by its target path. Asp and
 * html namespaces get fixed prefixes and never use the table, while user controls and other
 * namespaces get numbered prefixes that are created once and looked up after that.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Globalization;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Runtime;
	using GalreTo.Model;
	using GalreTo.Model.Design;
	using GalreTo.Model.Common;

	/// <summary>
	/// Represents the prefix used for a spefic target path
	/// </summary>
    internal class PrefixInformation
    {
		public const string AspNamespaceUri = "asp";
		public const string HtmlNamespaceUri = "html";

		/// <summary>
		/// One counter is shared by both kinds of prefix, so numbers never repeat within a page: a
		/// first user control gets uc0, and a namespace added next gets ns1.
		/// </summary>
		private int _currentIndex;
		private string _targetPath;
		private Hashtable _prefixes;

		public PrefixInformation(string targetPath)
		{
			_currentIndex = 0;
			_targetPath = targetPath;
			_prefixes = new Hashtable();
		}

		public static bool IsHtml(string @namespace)
		{
			// The match ignores case, so "ASP" also counts as asp, and a null namespace never
			// matches.
			return String.Compare(@namespace, HtmlNamespaceUri, true, CultureInfo.CurrentCulture) == 0;
		}

		public static bool IsAsp(string @namespace)
		{
			return String.Compare(@namespace, AspNamespaceUri, true, CultureInfo.CurrentCulture) == 0;
		}

		public string TargetPath
		{
			get
			{
				return _targetPath;
			}
		}

		public string GetUserControlPrefix(string name, string fileName, string @namespace)
		{
			// Html controls do not have any prefixes
			if (PrefixInformation.IsAsp(@namespace))
				return PrefixInformation.AspNamespaceUri;

			// The empty string means "no prefix" and is not null, so callers do not treat html
			// controls as unregistered.
			if (PrefixInformation.IsHtml(@namespace))
				return String.Empty;

			// The '\0' separators keep the fields apart, so name "a" with file "bc" cannot collide
			// with name "ab" and file "c".
			string key = "uc" + '\0' + name + '\0' + fileName;

			return (string)_prefixes[key];
		}

		public string GetNamespacePrefix(string @namespace, string assemblyName)
		{
			// Html controls do not have any prefixes
			if (PrefixInformation.IsAsp(@namespace))
				return PrefixInformation.AspNamespaceUri;

			if (PrefixInformation.IsHtml(@namespace))
				return String.Empty;

			string key = "ns" + '\0' + @namespace + '\0' + assemblyName;

			return (string)_prefixes[key];
		}

		/// <summary>
		/// Hashtable.Add throws if the key already exists, so callers must call
		/// GetUserControlPrefix first and add only on null.
		/// </summary>
		public string AddUserControlPrefix(string name, string fileName)
		{
			string key = "uc" + '\0' + name + '\0' + fileName;
			string prefix = "uc" + _currentIndex;
			_currentIndex ++;

			_prefixes.Add(key, prefix);

			return prefix;
		}

		public string AddNamespacePrefix(string @namespace, string assemblyName)
		{
			string key = "ns" + '\0' + @namespace + '\0' + assemblyName;
			string prefix = "ns" + _currentIndex;
			_currentIndex ++;

			_prefixes.Add(key, prefix);

			return prefix;
		}
    }
}
