/*
 * Holds at most one PrefixInformation per target path. Add replaces any entry that has the same
 * path, the indexer returns null for an unknown path, and enumeration yields the stored entries in
 * no set order.
 */
using System.Collections;
using System.ComponentModel.Design;

namespace GalreTo.Producers.WebSite
{
	using Resources;
	using GalreTo.Runtime;
	using GalreTo.Model;
	using GalreTo.Model.Design;
	using GalreTo.Model.Common;

    internal class PrefixInformationCollection : IEnumerable
    {
		private Hashtable _table;

		public PrefixInformationCollection()
		{
			_table = new Hashtable();
		}

		public void Add(PrefixInformation information)
		{
			_table[information.TargetPath] = information;
		}

		public void Remove(string targetPath)
		{
			_table.Remove(targetPath);
		}

		public PrefixInformation this[string targetPath]
		{
			get
			{
				return (PrefixInformation)_table[targetPath];
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _table.Values.GetEnumerator();
		}
    }
}
