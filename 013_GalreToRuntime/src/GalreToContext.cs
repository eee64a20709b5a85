using System;
using System.Collections.Generic;

namespace GalreTo.Runtime
{
	/// <summary>
	/// Provides a context for GalreTo runtime entities.
	/// </summary>
	public partial class GalreToContext : IDisposable
	{
        /// <summary>
        /// Guards access to the slot dictionary below.
        /// </summary>
        private static object _sync = new object();

		private GalreToPersistence _persistence;
		private GalreToConfiguration _configuration;

		private readonly string _slotName;
        private readonly bool _threadOwned;

        /// <summary>
        /// Creates a context derived from <see cref="GalreToContext" />.
        /// </summary>
        /// <remarks>
        /// <b>CreatePersistence</b> and <see cref="CreateConfiguration" /> is then called by the constructor to set
        /// context persistence and configuration.
        /// </remarks>
        protected GalreToContext(string slotName, bool threadOwned)
        {
            if (slotName == null)
            {
                throw new ArgumentNullException("slotName");
            }

            _threadOwned = threadOwned;
            _slotName = slotName;

            _persistence = CreatePersistence();
            _configuration = CreateConfiguration();
        }

		/// <summary>
		/// Creates a <see cref="GalreToPersistence" /> object.
		/// </summary>
		/// <remarks>
		/// It allows the use of a derived <see cref="GalreToPersistence" /> object.
		/// </remarks>
		protected virtual GalreToPersistence CreatePersistence()
		{
			return new GalreToPersistence(this);
		}

		/// <summary>
		/// Creates a configuration object.
		/// </summary>
		/// <remarks>
		/// It allows the use of a derived configuration object.
		/// </remarks>
		protected virtual GalreToConfiguration CreateConfiguration()
		{
			return new GalreToConfiguration(this);
		}

        /// <summary>
        /// Process-wide map from slot name to context; an entry is never removed, even after
        /// Dispose.
        /// </summary>
        private static Dictionary<string, GalreToContext> _slots = new Dictionary<string, GalreToContext>();

        /// <summary>
        /// Returns the context for the specified slot
        /// </summary>
        public static GalreToContext Get(string slotName)
        {
            if (slotName == null)
            {
                throw new ArgumentNullException("slotName");
            }

            GalreToContext saved = null;

            lock (_sync)
            {
                _slots.TryGetValue(slotName, out saved);
                if (saved == null)
                {
                    saved = new GalreToContext(slotName, false);
                    _slots.Add(slotName, saved);
                }
            }

            return saved;
        }

        /// <summary>
        /// Indicate if context tight to thread.
        /// </summary>
        public bool ThreadOwned
        {
            get { return _threadOwned; }
        }

		/// <summary>
		/// Returns the slot name.
		/// </summary>
        public string SlotName
		{
			get { return _slotName; }
		}

		/// <summary>
		/// Returns the configuration object.
		/// </summary>
		public virtual GalreToConfiguration Configuration
		{
			get { return _configuration; }
		}

		/// <summary>
		/// Returns the persistence object.
		/// </summary>
		public virtual GalreToPersistence Persistence
		{
			get { return _persistence; }
		}

		/// <summary>
		/// Releases Persistence objects.
		/// </summary>
		public virtual void Dispose()
		{
			if (_persistence != null)
			{
				_persistence.Dispose();
			}
		}
	}
}
