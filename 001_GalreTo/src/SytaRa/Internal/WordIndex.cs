/*
 * Builds an in-memory index that maps word fragments to named documents, so a text query can
 * return the names of documents that contain its words. Add splits a document's text into words
 * and then into prefixes (or every substring when AllPositions is set) between MinLength and
 * MaxLength, and links each fragment both ways: the fragment lists the document ids, and the
 * document lists its fragments. Remove undoes those links, and both Add and Remove clear the cache
 * of spelling variants. Search looks up whole query words, can widen each word to one-edit
 * variants, and can require every word or drop repeated documents. Save and Load write and read
 * the index in a binary format.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SytaRa.Internal {
    #region WordIndex
    internal sealed class WordIndex {
        #region Types
        /// <summary>
        /// One index key plus the set of ids of the documents that contain it; Documents is used as
        /// a set, so its values are always null.
        /// </summary>
        internal class Entry {
            public string Key;
            public Dictionary<uint, string> Documents;

            public Entry() {
            }

            /// <summary>
            /// Only the ids are written, not the dictionary's null values, and the key is written
            /// again here after Save has already written it.
            /// </summary>
            public void Write(BinaryWriter writer) {
                writer.Write(this.Key);
                writer.Write(this.Documents.Count);

                foreach (KeyValuePair<uint, string> pair in this.Documents) {
                    writer.Write(pair.Key);
                }
            }

            /// <summary>
            /// Rebuilds the id set with null values; Load later clears these ids and refills them
            /// from the per-document key lists.
            /// </summary>
            public static Entry Read(BinaryReader reader) {
                Entry entry = new Entry();
                entry.Key = reader.ReadString();

                int count = reader.ReadInt32();
                entry.Documents = new Dictionary<uint, string>(count);

                for (int i = 0; i < count; i++) {
                    uint documentId = reader.ReadUInt32();

                    entry.Documents.Add(documentId, null);
                }

                return entry;
            }
        }
        #endregion

        #region Constants
        private const uint Marker = 0xDEADBEEF;
        /// <summary>
        /// These defaults are read only by the constructor, so changing them affects only instances
        /// created afterwards.
        /// </summary>
        internal static int DefaultMaxLength = 16;
        internal static int DefaultMinLength = 2;
        internal static bool DefaultAllPositions = false;
        #endregion

        #region Fields
        /// <summary>
        /// Next id handed out by NewId; it starts at zero and only goes up, so removing a document
        /// never frees its id.
        /// </summary>
        private uint nextId;
        private int minLength;
        private int maxLength;
        private bool allPositions;

        /// <summary>
        /// Fragment to entry, compared without regard to case; an entry is removed as soon as its
        /// last document is unlinked.
        /// </summary>
        private Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reverse side of entries: document id to the set of fragments linked to it, kept in step
        /// by Link and Remove.
        /// </summary>
        private Dictionary<uint, Dictionary<string, string>> documentKeys = new Dictionary<uint, Dictionary<string, string>>();

        // reverse
        private readonly Dictionary<string, List<Entry>> similarCache = new Dictionary<string, List<Entry>>();
        /// <summary>
        /// Name to id; Remove leaves this mapping and documentNames in place, so re-adding a name
        /// reuses its old id.
        /// </summary>
        private readonly Dictionary<string, uint> documentIds = new Dictionary<string, uint>();
        private readonly Dictionary<uint, string> documentNames = new Dictionary<uint, string>();
        #endregion

        public WordIndex() {
            this.MinLength = DefaultMinLength;
            this.MaxLength = DefaultMaxLength;
            this.AllPositions = DefaultAllPositions;
        }

        #region Properties
        /// <summary>
        /// These settings affect only later Add calls; keys already in the index are not
        /// recomputed.
        /// </summary>
        public int MinLength {
            get { return this.minLength; }
            set { this.minLength = value; }
        }

        public int MaxLength {
            get { return this.maxLength; }
            set { this.maxLength = value; }
        }

        public bool AllPositions {
            get { return this.allPositions; }
            set { this.allPositions = value; }
        }
        #endregion

        /// <summary>
        /// Yields nothing for an unknown name or a document with no linked keys; otherwise the
        /// fragments linked by Add.
        /// </summary>
        public IEnumerable<string> GetKeys(string name) {
            if (name == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(751, System.Reflection.Assembly.GetExecutingAssembly()));

            uint documentId;
            Dictionary<string, string> keys;
            if (!this.documentIds.TryGetValue(name, out documentId) || !this.documentKeys.TryGetValue(documentId, out keys)) {
                yield break;
            }

            foreach (string key in keys.Keys) {
                yield return key;
            }
        }

        /// <summary>
        /// Yields the keys of index entries one edit away from key, taken from the cached list.
        /// </summary>
        public IEnumerable<string> GetSimilarKeys(string key) {
            // Find keys which match
            foreach (Entry entry in this.GetSimilarEntries(key)) {
                yield return entry.Key;
            }
        }

        /// <summary>
        /// Results are stored per query key on first use, so later calls reuse the same list until
        /// a document is added or removed.
        /// </summary>
        private IEnumerable<Entry> GetSimilarEntries(string key) {
            // This dictionary should speed up lookup process.
            List<Entry> query;
            if (!this.similarCache.TryGetValue(key, out query)) {
                // The lazy sequence is turned into a list so that a cached result can be
                // enumerated again without rerunning the edit search.
                query = new List<Entry>(this.FindSimilarEntries(key));
                this.similarCache.Add(key, query);
            }
            return query;
        }

        /// <summary>
        /// Walks every edit of key and yields the index entries whose key matches, each edit string
        /// checked only once.
        /// </summary>
        private IEnumerable<Entry> FindSimilarEntries(string key) {
            Dictionary<string, string> seen = new Dictionary<string, string>();
            // Seeding seen with the key itself keeps the exact key out of the results, because a
            // replacement with the same letter reproduces it.
            seen.Add(key, null);

            foreach (string edit in GetEdits(key, SytaRa.License.Handler.GetValue<string>(139, System.Reflection.Assembly.GetExecutingAssembly()).ToCharArray())) {
                if (seen.ContainsKey(edit)) continue;

                seen.Add(edit, null);

                Entry entry;
                if (this.entries.TryGetValue(edit, out entry)) {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Generates every string one edit away from word. For "AB" with an alphabet of n
        /// characters this gives "BA" twice, "B" and "A", then 3n insertions and 2n replacements; a
        /// one-letter word skips swaps and removals.
        /// </summary>
        private static IEnumerable<string> GetEdits(string word, IEnumerable<char> alphabet) {
            StringBuilder builder;

            if (word.Length > 1) {
                // swapped letters
                for (int i = 0; i < word.Length; i++) {
                    // Both orders of each pair are produced, so every swap appears twice;
                    // FindSimilarEntries drops the repeats.
                    for (int j = 0; j < word.Length; j++) {
                        if (j == i) continue;

                        builder = new StringBuilder(word);
                        char c = builder[i];
                        builder[i] = builder[j];
                        builder[j] = c;
                        yield return builder.ToString();
                    }
                }

                // removed letters
                for (int i = 0; i < word.Length; i++) {
                    builder = new StringBuilder(word);
                    builder.Remove(i, 1);
                    yield return builder.ToString();
                }
            }

            // inserted letters
            for (int i = 0; i <= word.Length; i++) {
                foreach (char c in alphabet) {
                    builder = new StringBuilder(word);
                    builder.Insert(i, c);
                    yield return builder.ToString();
                }
            }

            // replaced letters
            for (int i = 0; i < word.Length; i++) {
                foreach (char c in alphabet) {
                    builder = new StringBuilder(word);
                    builder[i] = c;
                    yield return builder.ToString();
                }
            }
        }

        /// <summary>
        /// True when the document holds every query word except key, which the caller has already
        /// matched; the lookup expects documentId to have a key set.
        /// </summary>
        private bool ContainsAll(uint documentId, string key, IEnumerable<string> keys) {
            Dictionary<string, string> documentKeys = this.documentKeys[documentId];

            foreach (string other in keys) {
                if (other != key && !documentKeys.ContainsKey(other)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Yields document names that match the words of text. A maxCount of zero or less never
        /// equals the running count, so nothing limits the result then; without distinct, the same
        /// name can be yielded once per matching word or variant.
        /// </summary>
        public IEnumerable<string> Search(string text, int minLength, int maxCount, bool fuzzy, bool matchAll, bool distinct) {
            // Query words are whole uppercased words; they match stored fragments only where a
            // word's full form was stored, as in a word no longer than MaxLength.
            List<string> keys = new List<string>(WordIndex.ComputeWords(text, minLength));
            if (keys.Count == 0) {
                yield break;
            }

            Dictionary<uint, string> covered = null;
            if (distinct) {
                covered = new Dictionary<uint, string>();
            }

            int count = 0;

            // With a single word every hit holds all words, so the simpler branch is used.
            if (matchAll && keys.Count > 1) { // Only keep documents holding all the words.
                foreach (string key in keys) {
                    Entry entry;
                    if (this.entries.TryGetValue(key, out entry)) {
                        // The ids are copied first because the caller may call Add or Remove
                        // between yields, and changing a dictionary while it is enumerated throws.
                        foreach (uint documentId in new List<uint>(entry.Documents.Keys)) {
                            if (covered != null && covered.ContainsKey(documentId)) continue;

                            if (!this.ContainsAll(documentId, key, keys)) continue;

                            yield return this.documentNames[documentId];

                            // Optim: stop as soon as possible
                            count++;
                            if (count == maxCount) {
                                yield break; // Save compute time, we have enough.
                            }

                            // The id is recorded only after the count check, so the final yielded
                            // document is never added; the iterator has stopped by then anyway.
                            if (covered != null) {
                                covered.Add(documentId, null);
                            }
                        }
                    }

                    if (!fuzzy) continue;

                    // ContainsAll still demands the other query words exactly, so only the word
                    // being widened may differ by one edit.
                    foreach (Entry similar in this.GetSimilarEntries(key)) {
                        foreach (uint documentId in new List<uint>(similar.Documents.Keys)) {
                            if (covered != null && covered.ContainsKey(documentId)) continue;

                            if (!this.ContainsAll(documentId, key, keys)) continue;

                            yield return this.documentNames[documentId];

                            // Optim: stop as soon as possible
                            count++;
                            if (count == maxCount) {
                                yield break; // Save compute time, we have enough.
                            }

                            if (covered != null) {
                                covered.Add(documentId, null);
                            }
                        }
                    }
                }
            }
            else {
                // Any word is enough here: documents are yielded in query-word order, exact
                // matches before the variants of that word.
                foreach (string key in keys) {
                    Entry entry;
                    if (this.entries.TryGetValue(key, out entry)) {
                        foreach (uint documentId in new List<uint>(entry.Documents.Keys)) {
                            if (covered != null && covered.ContainsKey(documentId)) continue;

                            yield return this.documentNames[documentId];

                            // Optim: stop as soon as possible
                            count++;
                            if (count == maxCount) {
                                yield break; // Save compute time, we have enough.
                            }

                            if (covered != null) {
                                covered.Add(documentId, null);
                            }
                        }
                    }

                    if (!fuzzy) continue;

                    foreach (Entry similar in this.GetSimilarEntries(key)) {
                        foreach (uint documentId in new List<uint>(similar.Documents.Keys)) {
                            if (covered != null && covered.ContainsKey(documentId)) continue;

                            yield return this.documentNames[documentId];

                            // Optim: stop as soon as possible
                            count++;
                            if (count == maxCount) {
                                yield break; // Save compute time, we have enough.
                            }

                            if (covered != null) {
                                covered.Add(documentId, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the indexed text of name; null or whitespace-only text just removes the
        /// document.
        /// </summary>
        public void Add(string name, string text) {
            if (name == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(751, System.Reflection.Assembly.GetExecutingAssembly()));

            if (text != null) {
                text = text.Trim();
                if (text.Length == 0) {
                    text = null;
                }
            }

            // We always remove the possible old document with the same name, even if the text is null.
            this.Remove(name);

            if (text == null) {
                return;
            }

            // Any change to entries can make cached variant lists stale.
            this.similarCache.Clear();

            uint documentId;
            // A name seen before keeps its id, because Remove leaves the name mapping.
            if (!this.documentIds.TryGetValue(name, out documentId)) {
                documentId = this.NewId();

                this.documentNames[documentId] = name;
                this.documentIds[name] = documentId;
            }

            // ComputeKeys returns each fragment once, ignoring case, so Link is not called twice
            // for the same pair.
            foreach (string key in WordIndex.ComputeKeys(text, this.MinLength, this.MaxLength, this.AllPositions)) {
                Entry entry;
                if (!this.entries.TryGetValue(key, out entry)) {
                    entry = new Entry();
                    entry.Key = key;
                    entry.Documents = new Dictionary<uint, string>();
                    this.Link(documentId, entry);
                    this.entries.Add(key, entry);
                }
                else {
                    string documentName;

                    // Link is skipped when the document is already listed, since adding the same
                    // id to Documents again would throw.
                    if (!entry.Documents.TryGetValue(documentId, out documentName)) {
                        this.Link(documentId, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Records the link on both sides, adding the id to the entry and the key to the document's
        /// key set, which is created on first use.
        /// </summary>
        private void Link(uint documentId, Entry entry) {
            entry.Documents.Add(documentId, null);

            Dictionary<string, string> keys;
            if (!this.documentKeys.TryGetValue(documentId, out keys)) {
                keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                this.documentKeys.Add(documentId, keys);
            }

            keys[entry.Key] = null;
        }

        // Removes a document from the index
        public void Remove(string name) {
            if (name == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(751, System.Reflection.Assembly.GetExecutingAssembly()));

            // Unknown names and documents with no keys leave the index and the cache untouched.
            uint documentId;
            if (!this.documentIds.TryGetValue(name, out documentId)) {
                return;
            }

            Dictionary<string, string> keys;
            if (!this.documentKeys.TryGetValue(documentId, out keys)) {
                return;
            }

            this.similarCache.Clear();

            // Unlinks the document from each of its keys and drops entries that no longer hold any
            // document.
            foreach (string key in keys.Keys) {
                Entry entry;

                if (this.entries.TryGetValue(key, out entry)) {
                    entry.Documents.Remove(documentId);
                    if (entry.Documents.Count == 0) {
                        this.entries.Remove(key);
                    }
                }
            }

            // The name and id mappings are kept, so documentNames can still resolve this id.
            this.documentKeys.Remove(documentId);
        }

        /// <summary>
        /// Collects the fragments of every word in text, dropping repeats that differ only in case.
        /// </summary>
        public static IEnumerable<string> ComputeKeys(string text, int minLength, int maxLength, bool allPositions) {
            if (text == null) yield break;

            Dictionary<string, string> seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (string word in WordIndex.ComputeWords(text, minLength)) {
                foreach (string key in WordIndex.ComputeGrams(word, minLength, maxLength, allPositions)) {
                    if (seen.ContainsKey(key)) continue;

                    yield return key;
                    seen.Add(key, null);
                }
            }
        }

        /// <summary>
        /// Yields fragments of word from minLength up to maxLength characters. For "HELLO" with 2
        /// and 16, prefixes give HE, HEL, HELL, HELLO; allPositions also gives EL, LL, LO, ELL and
        /// so on. A minLength larger than the word yields nothing.
        /// </summary>
        public static IEnumerable<string> ComputeGrams(string word, int minLength, int maxLength, bool allPositions) {
            if (word == null) yield break;

            // Capping at the word length keeps Substring within bounds.
            maxLength = Math.Min(maxLength, word.Length);

            if (allPositions) {
                for (int length = minLength; length <= maxLength; length++) {
                    for (int start = 0; start <= word.Length - length; start++) {
                        yield return word.Substring(start, length);
                    }
                }
            }
            else {
                for (int length = minLength; length <= maxLength; length++) {
                    yield return word.Substring(0, length);
                }
            }
        }

        /// <summary>
        /// Splits text into unique uppercased words made of letters only; every other character
        /// except a non-spacing mark ends a word.
        /// </summary>
        public static IEnumerable<string> ComputeWords(string text, int minLength) {
            if (text == null) yield break;

            // Decomposing splits accented letters into a base letter plus a non-spacing mark; the
            // marks are then skipped, so "é" becomes "E".
            text = text.Normalize(NormalizationForm.FormD); // decompose symbols

            Dictionary<string, string> words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];

                UnicodeCategory uc = Char.GetUnicodeCategory(c);
                if (uc == UnicodeCategory.LowercaseLetter ||
                    uc == UnicodeCategory.ModifierLetter ||
                    uc == UnicodeCategory.OtherLetter ||
                    uc == UnicodeCategory.TitlecaseLetter ||
                    uc == UnicodeCategory.UppercaseLetter) { // add to word
                    builder.Append(Char.ToUpperInvariant(c));
                }
                else if (uc != UnicodeCategory.NonSpacingMark) { // not a word
                    if (builder.Length > 0) {
                        string word = builder.ToString().Normalize(NormalizationForm.FormC); // recompose previous symbols
                        if (word.Length >= minLength && !words.ContainsKey(word)) {
                            yield return word;
                            words.Add(word, null);
                        }
                        builder.Length = 0;
                    }
                }
            }

            // Handles the word still open at the end of the text, which no separator closed.
            if (builder.Length > 0) {
                string word = builder.ToString().Normalize(NormalizationForm.FormC); // recompose previous symbols
                if (word.Length >= minLength && !words.ContainsKey(word)) {
                    yield return word;
                }
            }
        }

        /// <summary>
        /// Opens the file for reading only, while still letting others read it.
        /// </summary>
        public static WordIndex Load(string path) {
            if (path == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(1552, System.Reflection.Assembly.GetExecutingAssembly()));

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                return Load(stream);
            }
        }

        /// <summary>
        /// Returns 0 instead of a new id once nextId reaches the limit read from the handler, so
        /// later documents share id 0.
        /// </summary>
        private uint NewId() {
            if ((int)this.nextId == SytaRa.License.Handler.GetValue<int>(1756, System.Reflection.Assembly.GetExecutingAssembly())) {
                // max count reached
                return 0;
            }
            return this.nextId++;
        }

        /// <summary>
        /// Disposing the BinaryReader also closes the stream that was passed in.
        /// </summary>
        public static WordIndex Load(System.IO.Stream stream) {
            if (stream == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3134, System.Reflection.Assembly.GetExecutingAssembly()));

            WordIndex index = new WordIndex();

            using (BinaryReader reader = new BinaryReader(stream)) {
                // Any other first value is rejected as an unsupported format.
                if ((int)reader.ReadUInt32() != SytaRa.License.Handler.GetValue<int>(1637, System.Reflection.Assembly.GetExecutingAssembly())) throw new NotSupportedException();

                int count = reader.ReadInt32();
                index.entries = new Dictionary<string, Entry>(count);

                for (int i = 0; i < count; i++) {
                    // The key is stored twice per entry, once by Save and once by Entry.Write, and
                    // both copies are read.
                    string key = reader.ReadString();
                    Entry entry = Entry.Read(reader);

                    index.entries.Add(key, entry);
                }

                count = reader.ReadInt32();
                index.documentKeys = new Dictionary<uint, Dictionary<string, string>>(count);

                for (int i = 0; i < count; i++) {
                    string name = reader.ReadString();

                    // Ids are handed out again from zero in file order, so the stored entry ids
                    // cannot be trusted and are rebuilt below.
                    uint documentId = index.NewId();
                    index.documentNames[documentId] = name;
                    index.documentIds[name] = documentId;

                    int count2 = reader.ReadInt32();
                    Dictionary<string, string> keys = new Dictionary<string, string>(count2);

                    for (int j = 0; j < count2; j++) {
                        string key = reader.ReadString();

                        keys.Add(key, null);
                    }

                    index.documentKeys.Add(documentId, keys);
                }

                // Entry ids are rebuilt from the document keys so they match the ids handed out above.
                foreach (Entry entry in index.entries.Values) {
                    entry.Documents.Clear();
                }
                foreach (KeyValuePair<uint, Dictionary<string, string>> pair in index.documentKeys) {
                    foreach (string key in pair.Value.Keys) {
                        Entry entry;
                        if (index.entries.TryGetValue(key, out entry)) {
                            entry.Documents[pair.Key] = null;
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at path.
        /// </summary>
        public void Save(string path) {
            if (path == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(1552, System.Reflection.Assembly.GetExecutingAssembly()));

            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) {
                this.Save(stream);
            }
        }

        /// <summary>
        /// Writes the header, every entry with its key and ids, then every document name with its
        /// keys. Disposing the writer also closes the stream.
        /// </summary>
        public void Save(System.IO.Stream stream) {
            if (stream == null) throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(770, System.Reflection.Assembly.GetExecutingAssembly()));

            using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write((uint)SytaRa.License.Handler.GetValue<int>(1637, System.Reflection.Assembly.GetExecutingAssembly()));

                writer.Write(this.entries.Count); // key count
                foreach (KeyValuePair<string, Entry> pair in this.entries) {
                    writer.Write(pair.Key);
                    pair.Value.Write(writer);
                }

                // Only documents that have keys are written; names whose documents were removed
                // are not saved.
                writer.Write(this.documentKeys.Count); // document count
                foreach (KeyValuePair<uint, Dictionary<string, string>> pair in this.documentKeys) {
                    writer.Write(this.documentNames[pair.Key]);

                    writer.Write(pair.Value.Count); // document key count
                    foreach (KeyValuePair<string, string> pair2 in pair.Value) {
                        writer.Write(pair2.Key);
                    }
                }
            }
        }
    }
    #endregion
}
