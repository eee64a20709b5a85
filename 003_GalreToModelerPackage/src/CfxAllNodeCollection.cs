/*
 * Indexes every node of one project by numeric id and by URL, compared case-insensitively,
 * starting with the project node itself, and hands out increasing ids for new nodes. Add, Remove
 * and Rename keep the two dictionaries holding the same nodes and throw an internal exception
 * whenever their counts differ.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model.Common;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package
{
    internal class CfxAllNodeCollection : IEnumerable<CfxNode>
    {
        private readonly CfxProjectNode _project;
        private readonly Dictionary<uint, CfxNode> _byId = new Dictionary<uint, CfxNode>();
        private readonly Dictionary<string, CfxNode> _byUrl = new Dictionary<string, CfxNode>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// GetNextId returns the current value and then increments it, so the first call yields 1
        /// and the next yields 2.
        /// </summary>
        private uint _currentId = 1;

        internal CfxAllNodeCollection(CfxProjectNode project)
        {
            _project = project;
            this.Add(_project);
        }

        public uint GetNextId()
        {
            return _currentId++;
        }

        public bool Remove(CfxNode item)
        {
            // The result of the id removal is returned; whether the URL entry existed is not
            // checked, and only the count comparison afterwards detects a mismatch.
            bool r = _byId.Remove(item.Id);
            _byUrl.Remove(item.Url);
            if (_byId.Count != _byUrl.Count)
                throw new CodeFluentInternalException();
            return r;
        }

        public void Rename(string oldUrl, CfxNode item)
        {
            // An unchanged URL needs no re-keying.
            if (oldUrl == item.Url)
                return;

            // The URL entry is re-keyed only if the old URL was present; otherwise nothing is
            // added and the count check that follows can throw.
            if (_byUrl.Remove(oldUrl))
                _byUrl.Add(item.Url, item);

            Tracer.TraceRanges.Trace(TraceLevel.Rename3, "Rename item id=" + item.Id + " url=" + item.Url + " oldUrl=" + oldUrl);
            if (_byId.Count != _byUrl.Count)
                throw new CodeFluentInternalException();
        }

        public void Add(CfxNode item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Both duplicate checks run before either dictionary is written, so a rejected item
            // leaves both maps untouched; a null Url passes its check, but the URL add then throws
            // ArgumentNullException before the id map changes.
            if (this[item.Id] != null)
                throw new CodeFluentInternalException("Item with Id '" + item.Id + "' has already been added.");
            if (this[item.Url] != null)
                throw new CodeFluentInternalException("Item with Url '" + item.Url + "' has already been added.");

            _byUrl.Add(item.Url, item);
            _byId.Add(item.Id, item);

            if (_byId.Count != _byUrl.Count)
                throw new CodeFluentInternalException();
        }

        public CfxNode this[uint id]
        {
            get
            {
                CfxNode r;
                if (_byId.TryGetValue(id, out r))
                    return r;

                return null;
            }
        }

        public CfxNode this[string url]
        {
            get
            {
                if (url == null)
                    return null;

                CfxNode r;
                if (_byUrl.TryGetValue(url, out r))
                    return r;

                return null;
            }
        }

        #region IEnumerable<Node> Members

        public IEnumerator<CfxNode> GetEnumerator()
        {
            // Enumerates the id map's values; Dictionary does not guarantee any particular order.
            return _byId.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
