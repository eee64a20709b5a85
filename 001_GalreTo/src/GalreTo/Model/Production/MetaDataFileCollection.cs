namespace GalreTo.Model.Production
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a collection of meta data files.
    /// </summary>
    public sealed class MetaDataFileCollection : IEnumerable<MetaDataFile>
    {
        private Dictionary<string, MetaDataFile> _files;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataFileCollection"/> class.
        /// </summary>
        public MetaDataFileCollection()
        {
            // Keys are meta data file paths; case-insensitive comparison maps differently cased
            // paths to the same MetaDataFile.
            this._files = new Dictionary<string, MetaDataFile>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Gets the number of meta data files.
        /// </summary>
        public int Count
        {
            get
            {
                return _files.Count;
            }
        }

        /// <summary>
        /// Gets the <see cref="MetaDataFile"/> instance for the meta data file with the given full path.
        /// </summary>
        /// <param name="fullPath">The full path of the meta data file.</param>
        public MetaDataFile this[string fullPath]
        {
            get
            {
                if (fullPath == null)
                {
                    throw new ArgumentNullException("fullPath");
                }

                MetaDataFile file;
                if (this._files.TryGetValue(fullPath, out file))
                {
                    return file;
                }
                // Creating the MetaDataFile loads it from disk, so the first access to a path can
                // throw on unreadable or malformed content.
                file = new MetaDataFile(fullPath);
                _files.Add(file.FullPath, file);
                return file;
            }
        }

        /// <summary>
        /// Gets the file properties for a given file.
        /// </summary>
        /// <param name="fileFullPath">The full path of the file.</param>
        public MetaDataFilePropertyCollection GetFileProperties(string fileFullPath)
        {
            if (fileFullPath == null)
            {
                throw new ArgumentNullException("fileFullPath");
            }

            // The meta data file path is derived from the file path, so all files in one directory
            // resolve to the same MetaDataFile instance.
            string fullPath = MetaDataFile.GetMetaDataFilePath(fileFullPath);
            MetaDataFile file = this[fullPath];
            return file[fileFullPath];
        }

        /// <summary>
        /// Saves all files.
        /// </summary>
        public void Save(bool throwOnError)
        {
            // Files are saved in dictionary order; with throwOnError true the first failure stops
            // the loop and later files stay unsaved.
            foreach (MetaDataFile file in this)
            {
                try
                {
                    file.Save();
                }
                catch
                {
                    // With throwOnError false every failure is swallowed and the remaining files
                    // are still saved.
                    if (throwOnError)
                    {
                        throw;
                    }
                }
            }
        }

        #region -- IEnumerable Members --

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see>, which can be used to iterate through the collection.</returns>        
        public IEnumerator<MetaDataFile> GetEnumerator()
        {
            return this._files.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<MetaDataFile>)this).GetEnumerator();
        }

        #endregion
    }
}
