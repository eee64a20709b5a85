using System;
using System.Collections.Generic;

namespace GalreTo.Model
{
    /// <summary>
    /// The project's search index: the words of each node's search text, by the node's
    /// permanent id. Tokens shorter than <see cref="MinTokenSize"/> are skipped and longer ones
    /// are cut to <see cref="MaxTokenSize"/>; unless <see cref="FullWords"/> is set, every start
    /// of a token of at least the minimum size is indexed too, so a search can match a word's start.
    /// </summary>
    internal sealed class ModelSearchIndex
    {
        internal const int DefaultMaxTokenSize = 64;
        internal const int DefaultMinTokenSize = 2;
        internal const bool DefaultFullWords = false;

        private readonly Dictionary<string, HashSet<string>> _tokensById = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        private readonly Dictionary<string, HashSet<string>> _idsByToken = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public ModelSearchIndex()
        {
            MaxTokenSize = DefaultMaxTokenSize;
            MinTokenSize = DefaultMinTokenSize;
            FullWords = DefaultFullWords;
        }

        public bool FullWords { get; set; }

        public int MaxTokenSize { get; set; }

        public int MinTokenSize { get; set; }

        /// <summary>
        /// Drops what is indexed for the id, then, when a text is given, indexes its words.
        /// </summary>
        /// <summary>
        /// Returns the ids of the entries holding the words of <paramref name="text"/>: entries
        /// holding every word when <paramref name="all"/> is true, else entries holding any of them.
        /// Words shorter than <paramref name="minTokenSize"/> are ignored.
        /// </summary>
        public ICollection<string> Find(string text, bool all, int minTokenSize)
        {
            HashSet<string> result = null;
            if (string.IsNullOrEmpty(text))
                return new string[0];

            foreach (string word in text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Length < minTokenSize)
                    continue;

                string token = MaxTokenSize > 0 && word.Length > MaxTokenSize ? word.Substring(0, MaxTokenSize) : word;
                HashSet<string> ids;
                if (!_idsByToken.TryGetValue(token, out ids))
                    ids = new HashSet<string>();

                if (result == null)
                    result = new HashSet<string>(ids, StringComparer.Ordinal);
                else if (all)
                    result.IntersectWith(ids);
                else
                    result.UnionWith(ids);
            }
            return (ICollection<string>)result ?? new string[0];
        }

        public void RemoveData(string id, string text)
        {
            if (id == null)
                throw new ArgumentNullException("id");

            HashSet<string> tokens;
            if (_tokensById.TryGetValue(id, out tokens))
            {
                foreach (string token in tokens)
                {
                    HashSet<string> ids;
                    if (_idsByToken.TryGetValue(token, out ids))
                    {
                        ids.Remove(id);
                        if (ids.Count == 0)
                            _idsByToken.Remove(token);
                    }
                }
                _tokensById.Remove(id);
            }

            if (string.IsNullOrEmpty(text))
                return;

            tokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string word in text.Split(new char[] { ' ', '\t', '\r', '\n', '.', ',', ';', ':', '(', ')', '"', '\'', '<', '>', '=', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Length < MinTokenSize)
                    continue;

                string token = MaxTokenSize > 0 && word.Length > MaxTokenSize ? word.Substring(0, MaxTokenSize) : word;
                tokens.Add(token);
                if (!FullWords)
                {
                    for (int length = Math.Max(1, MinTokenSize); length < token.Length; length++)
                        tokens.Add(token.Substring(0, length));
                }
            }

            _tokensById[id] = tokens;
            foreach (string token in tokens)
            {
                HashSet<string> ids;
                if (!_idsByToken.TryGetValue(token, out ids))
                {
                    ids = new HashSet<string>(StringComparer.Ordinal);
                    _idsByToken.Add(token, ids);
                }
                ids.Add(id);
            }
        }
    }
}
