#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml.Serialization;

using GalreTo.Runtime.Model;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Runtime.ServiceModel
{
    using Resources = GalreTo.Runtime.Resources.SR;

    /// <summary>
    /// Provides an observable list that supports paging.
    /// </summary>
    /// <typeparam name="Te">Type of the items.</typeparam>
    public class GalreToObservableList<Te> : IList<Te>, IList, ICloneable, INotifyPropertyChanged, IRaiseItemChangedEvents, ISortableList<Te>, INotifyCollectionChanged where Te : new()
    {
        #region Events

        public event AddingNewEventHandler AddingNew;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event ListChangedEventHandler ListChanged;

        #endregion

        #region Private Members

        /// <summary>
        /// int.MaxValue means the real count is not yet known. IsCountExact tests for this value.
        /// </summary>
        private int _realCount = int.MaxValue;
        private int _knownCount;
        private BindingListManager<Te> _bindingListManager;
        private readonly Dictionary<int, Page> _pages = new Dictionary<int, Page>();
        private readonly Dictionary<int, bool> _requestedPages = new Dictionary<int, bool>();
        private readonly Queue<NotifyCollectionChangedEventArgs> _collectionChangeNotifications = new Queue<NotifyCollectionChangedEventArgs>();
        /// <summary>
        /// This is the thread that created the list. Change notifications raised on other threads
        /// are queued and only replayed on this thread.
        /// </summary>
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
        private readonly ReentrancyMonitor _reentrancyMonitor = new ReentrancyMonitor();
        /// <summary>
        /// Percentages for first/before/after/last pages used by preloading. Each set must contain
        /// four values that sum to 100; the enumeration set preloads only the pages ahead.
        /// </summary>
        public static readonly int[] EnumerationPagesRatios = new int[] { 0, 0, 100, 0 };
        public static readonly int[] NavigationPagesRatios = new int[] { 25, 35, 30, 10 };
        private int[] _pagesRatios;

        /// <summary>
        /// Maximum number of items. When positive and the count is not exact, it is returned by Count.
        /// </summary>
        private int _maxCount = -1;

        private bool _checkPagedBindingList = true;
        private bool _raiseListChangedEvents = true;
        private bool _raiseCollectionChangedEvents = true;

        private object[] _arguments;
        private PageOptions _pageOptions;
        private IChannel _channel;
        private MethodInfo _method;
        private GalreToContext _context;

        /// <summary>
        /// int.MaxValue marks the list as non-paged, with all items held in page 0.
        /// </summary>
        private int _pageSize;
        private int _pageCount;
        /// <summary>
        /// Zero or a negative value falls back to 30 000 ms when read.
        /// </summary>
        private int _pageWaitTimeout = -1;
        private int _lastPageSearchIncrement;

        /// <summary>
        /// Set by the enumerator in paged mode to suppress change notifications while it loads its
        /// first page.
        /// </summary>
        private bool _collectionChangesBlocked;

        protected Dictionary<int, Page> Pages
        {
            get
            {
                return _pages;
            }
        }

        protected IChannel Channel
        {
            get
            {
                return _channel;
            }
        }

        protected object[] Arguments
        {
            get
            {
                return _arguments;
            }
        }

        protected GalreToContext Context
        {
            get
            {
                return _context;
            }
        }

        protected MethodInfo PageMethod
        {
            get
            {
                return _method;
            }
        }

        /// <summary>
        /// Prevents reentrant calls while a CollectionChanged event is being handled.
        /// </summary>
        /// <returns>A disposable object used to prevent reentrant calls to CollectionChanged event handler. </returns>
        protected IDisposable BlockReentrancy()
        {
            _reentrancyMonitor.Enter();
            return _reentrancyMonitor;
        }

        /// <summary>Checks for reentrant attempts to change this collection.</summary>
        /// <exception cref="T:System.InvalidOperationException">Raised when changing a collection while another collection change is still being notified to other listeners</exception>
        protected void CheckReentrancy()
        {
            // Reentrant changes are refused only when more than one handler is attached, because
            // with a single handler the change cannot surprise another listener.
            if (_reentrancyMonitor.IsBlocked && CollectionChanged != null && CollectionChanged.GetInvocationList().Length > 1)
                throw new GalreToRuntimeException(Resources.GetString("reentrancyNotAllowed"));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<Te> GetEnumerator()
        {
            return new PageEnumerator(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a Boolean that indicates if the real count of items is known.
        /// </summary>
        public bool IsCountExact
        {
            get
            {
                if (!IsPaged)
                    return true;

                return _realCount != int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the real number of items if known, if unknown, returns the number of items known.
        /// </summary>
        public int RealCount
        {
            get
            {
                if (!IsPaged)
                    return Count;

                return _realCount;
            }
        }

        public int KnownCount
        {
            get
            {
                if (!IsPaged)
                    return Count;

                return _knownCount;
            }
        }

               public int MaxCount
        {
            get
            {
                return _maxCount;
            }

            set
            {
                _maxCount = value;
            }
        }
        
        public bool CheckPagedBindingList
        {
            get
            {
                return _checkPagedBindingList;
            }
            
            set
            {
                _checkPagedBindingList = value;
            }
        }
  
        /// <summary>
        /// Gets the number of items contained in the collection.
        /// </summary>
        /// <returns>The number of items contained in the collection.</returns>
        public int Count
        {
            // In paged mode this is an estimate until the count is exact. It uses MaxCount when
            // that is positive, otherwise the known count plus one page (150 known with page size
            // 50 gives 200), so binders keep requesting further rows.
            get
            {
                if (!IsPaged)
                    return WaitForPage(0, false)._list.Count;

                // A paged list that also implements IBindingList is refused, because binding lists
                // rely on an exact Count. Set CheckPagedBindingList to false to allow it.
                if (CheckPagedBindingList && this is IBindingList)
                    throw new GalreToRuntimeException(Resources.GetString("pagedBindingList"));

                if (IsCountExact)
                    return _realCount;

                if (_maxCount > 0)
                    return _maxCount;

                return _knownCount + _pageSize;
            }
        }


        /// <summary>
        /// Gets a Boolean that indicates whether the list is paged or not.
        /// </summary>
        public bool IsPaged
        {
            get
            {
                return _pageSize != int.MaxValue;
            }
        }

        /// <summary>
        /// Gets or sets the maximum time (in milliseconds) to wait for a page to be loaded. The default value is 30 seconds (30 000 ms).
        /// </summary>
        public int PageWaitTimeout
        {
            get
            {
                if (_pageWaitTimeout <= 0)
                    _pageWaitTimeout = 30 * 1000;

                return _pageWaitTimeout;
            }
            set
            {
                _pageWaitTimeout = value;
            }
        }

        /// <summary>
        /// Gets the number of preloaded pages.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
        }

        /// <summary>
        /// Gets the number of items contained on each page.
        /// </summary>
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
        }

        public int[] PagesRatios
        {
            get
            {
                if (_pagesRatios == null)
                    _pagesRatios = NavigationPagesRatios;

                return _pagesRatios;
            }
            set
            {
                if (value != null)
                {
                    if (value.Length != 4)
                        throw new ArgumentException(null, "value");

                    int total = value[0] + value[1] + value[2] + value[3];

                    if (total != 100)
                        throw new ArgumentException(null, "value");

                    _pagesRatios = value;
                }
            }
        }

        public int FirstPagesRatio
        {
            get
            {
                return PagesRatios[0];
            }
        }

        public int BeforePagesRatio
        {
            get
            {
                return PagesRatios[1];
            }
        }

        public int AfterPagesRatio
        {
            get
            {
                return PagesRatios[2];
            }
        }

        public int LastPagesRatio
        {
            get
            {
                return PagesRatios[3];
            }
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Gets a Boolean that indicates whether the IList is read-only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return !IsPaged && ((IList)WaitForPage(0, false)._list).IsReadOnly;
            }
        }

        /// <summary>
        /// Gets a Boolean that indicates whether the IList has fixed size or not.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return !IsPaged && ((IList)WaitForPage(0, false)._list).IsFixedSize;
            }
        }

        /// <summary>
        /// Gets a Boolean indicating if the IList is synchronized.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get
            {
                return IsPaged || ((ICollection)WaitForPage(0, false)._list).IsSynchronized;
            }
        }

        /// <summary>
        /// Gets the objects needed to synchronize access to the collection.
        /// </summary>
        object ICollection.SyncRoot
        {
            get
            {
                if (!IsPaged)
                    return ((ICollection)WaitForPage(0, false)._list).SyncRoot;

                return this;
            }
        }

        /// <summary>
        /// Copies the elements of the IList to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional array to copy to.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <remarks>
        /// Since the internal data structure is based on a dictionary (IDictionary(Of Integer, Page)), the array won't be an exact copy of the list.
        /// Some items can be ignore since the page has not been requested
        /// </remarks>
        void ICollection.CopyTo(Array array, int arrayIndex)
        {
            if (array != null && array.Rank != 1)
            {
                throw new ArgumentException(null, "array");
            }

            int i = 0;

            foreach (KeyValuePair<int, Page> item in _pages)
            {
                ((ICollection)item.Value._list).CopyTo(array, arrayIndex + i);
                i += item.Value._list.Count;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// GalreToObservableList events raiser.
        /// </summary>
        /// <param name="e">Event's arguments.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (!RaiseCollectionChangedEvents)
            {
                return;
            }

            if (CollectionChanged != null)
            {
                using (BlockReentrancy())
                {
                    CollectionChanged(this, e);
                }
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// IBindingList events raiser
        /// </summary>
        /// <param name="e">Event's arguments</param>
        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (!RaiseListChangedEvents)
            {
                return;
            }

            if (ListChanged != null)
            {
                ListChanged(this, e);
            }
        }

        /// <summary>
        /// Flushes notifications queued by background loads, but only on the creating thread. With
        /// clear set to true they are dropped instead of raised, as the indexer does after it has
        /// fetched fresh data.
        /// </summary>
        private void DequeueCollectionChangedNotifications(bool clear)
        {
            if (!IsPaged)
                return;

            if (_threadId != Thread.CurrentThread.ManagedThreadId)
                return;

            NotifyCollectionChangedEventArgs[] notifies;

            lock (_sync)
            {
                notifies = _collectionChangeNotifications.ToArray();
                _collectionChangeNotifications.Clear();
            }

            if (!clear)
            {
                foreach (NotifyCollectionChangedEventArgs args in notifies)
                {
                    OnCollectionChanged(args);
                }
            }
        }

        /// <summary>
        /// Raises the event directly when the list is not paged or when called on the creating
        /// thread. On that thread any queued notifications are flushed first, in order. A Reset
        /// discards queued notifications as outdated. Calls from other threads are queued until the
        /// creating thread reads or enumerates.
        /// </summary>
        private void InvokeCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!IsPaged)
            {
                OnCollectionChanged(e);
            }
            else
            {
                // When lazy paging, an immediate event is needed
                if (_threadId == Thread.CurrentThread.ManagedThreadId)
                {
                    NotifyCollectionChangedEventArgs[] args = null;

                    lock (_sync)
                    {
                        if (e.Action != NotifyCollectionChangedAction.Reset)
                        {
                            args = _collectionChangeNotifications.ToArray();
                        }

                        _collectionChangeNotifications.Clear();
                    }

                    if (args != null)
                    {
                        foreach (NotifyCollectionChangedEventArgs args2 in args)
                        {
                            OnCollectionChanged(args2);
                        }
                    }

                    OnCollectionChanged(e);
                }
                else
                {
                    lock (_sync)
                    {
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            _collectionChangeNotifications.Clear();
                        }

                        _collectionChangeNotifications.Enqueue(e);
                    }
                }
            }
        }

        protected void NotifyCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (_collectionChangesBlocked)
            {
                return;
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(action));

            switch (action)
            {
                case NotifyCollectionChangedAction.Reset:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                    break;
            }
        }

        /// <summary>
        /// The PropertyChanged events for Count and the indexer come first, then the collection
        /// notification, then the matching ListChanged event.
        /// </summary>
        protected void NotifyCollectionChanged(NotifyCollectionChangedAction action, Te item, int index)
        {
            if (_collectionChangesBlocked)
            {
                return;
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));

            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
                    break;
                case NotifyCollectionChangedAction.Move:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                    break;
            }
        }

        #endregion

        #region Methods

        public void AddRange(IEnumerable<Te> collection)
        {
            if (collection == null)
            {
                return;
            }

            foreach (Te item in collection)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Adds an item to the IList.
        /// </summary>
        /// <param name="item">The item to be added</param>
        /// <remarks>If Lazy-Loading is enabled, Add method forces the Item Source to load in order to add the item, which totally breaks Lazy-Loading.</remarks>
        public virtual void Add(Te item)
        {
            // Null items are rejected because IndexOf, Contains and the indexer use null as "not
            // found".
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            CheckReentrancy();

            // When Count is reliable, adding an item to the last page
            Page page;

            // With an exact count the item goes onto the page that holds the end. With a real
            // count of 120 and a page size of 50, that is page 2.
            if (IsCountExact && IsPaged)
            {
                page = WaitForPage(_realCount / _pageSize, false);
            }
            else
            {
                // When Count is unreliable, only the last page is loaded (or the last loaded page)
                page = WaitForPage(GetLastLoadedPageIndex(), false);
            }

            int oldCount = page._list.Count;

            page._list.Add(item);

            // Recalculation of position in the global list
            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, oldCount + page._index * _pageSize);

            _bindingListManager.EnsureSort();
        }

        /// <summary>
        /// Gets the last page index loaded on the memory. If no page is loaded, it will return 0.
        /// </summary>
        /// <returns></returns>
        protected int GetLastLoadedPageIndex()
        {
            if (!IsPaged)
                return 0;

            int result = -1;

            lock (_sync)
            {
                foreach (KeyValuePair<int, Page> p in _pages)
                {
                    if (p.Key > result)
                    {
                        result = p.Key;
                    }
                }
            }

            if (result < 0)
            {
                result = 0;
            }

            return result;
        }

        [Conditional("DEBUG")]
        private void Trace(string text)
        {
            string name;
            GetCurrentMethodName(2, out name);

            name = name + this.GetHashCode();

            string d = IsPaged ? "/P" : "/NP";

            if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
            {
                System.Diagnostics.Trace.WriteLine(text, name + "/" + Thread.CurrentThread.Name + d);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(text, name + "/" + Thread.CurrentThread.ManagedThreadId + d);
            }
        }

        private static void GetCurrentMethodName(int skipFrames, out string name)
        {
            name = null;
            StackFrame sf = new StackFrame(skipFrames, true);

            if (name != null)
                name = name + ".";

            name = name + (sf.GetMethod().Name);
        }

        /// <summary>
        /// Preloading runs on the context's collection thread pool, so the caller thread does not
        /// block on remote calls.
        /// </summary>
        private void QueueInterestingPages(int index)
        {
            if (!IsPaged)
                return;

            _context.Configuration.CollectionsThreadPool.QueueUserWorkItem(AsyncQueueInterestingPages, index);
        }

        /// <summary>
        /// Chooses which pages to preload around index, using PagesRatios as percentages of
        /// PageCount - 1. With PageCount 11 and the navigation ratios 25/35/30/10, n is 10, which
        /// gives pages 0..2, 4 pages before, 4 after and the last 2 pages (each loop runs ii + 1
        /// times). Pages already loaded or in flight are skipped later.
        /// </summary>
        private void AsyncQueueInterestingPages(object state)
        {
            int index = (int)state;

            int i;

            // If the exact count fits in the cache budget, every page is queued and the ratios are
            // not used.
            if (IsCountExact && _realCount <= _pageCount * _pageSize)
            {
                for (i = 0; i < ((_realCount / _pageSize) + 1); i++)
                {
                    QueueInvokePageMethod(i);
                }

                return;
            }

            int n = _pageCount - 1;

            if (n > 0)
            {
                Dictionary<int, int> pagesToLoad = new Dictionary<int, int>();

                // Adding a few first pages
                int ii = FirstPagesRatio * n / 100;

                for (i = 0; i <= ii; i++)
                {
                    if (i < _pageCount)
                    {
                        pagesToLoad[i] = i;
                    }
                }

                // Adding a some pages before
                ii = BeforePagesRatio * n / 100;

                for (i = 0; i <= ii; i++)
                {
                    if (index - i - 1 >= 0)
                    {
                        pagesToLoad[index - i - 1] = index - i - 1;
                    }
                }

                // Adding a some pages after
                ii = AfterPagesRatio * n / 100;

                for (i = 0; i <= ii; i++)
                {
                    if (index + i + 1 < _pageCount)
                    {
                        pagesToLoad[index + i + 1] = index + i + 1;
                    }
                }

                // Adding a few last pages if the real count exact
                if (IsCountExact)
                {
                    ii = LastPagesRatio * n / 100;

                    for (i = 0; i <= ii; i++)
                    {
                        // The last page index is derived from Count, so this block runs only when
                        // Count is exact.
                        int j = Count / _pageSize;

                        if (j - i >= 0)
                        {
                            pagesToLoad[j - i] = j - i;
                        }
                    }
                }

                // Eventually load needed pages
                foreach (int i2 in pagesToLoad.Keys)
                {
                    QueueInvokePageMethod(i2);
                }
            }
        }

        /// <summary>
        /// Finds the last non-empty page with a probe that moves by _lastPageSearchIncrement pages
        /// from the highest loaded page. The first miss reverses the direction. After that the step
        /// is halved on each miss, and on each hit after a miss it is flipped and halved, until a
        /// partial page is found. A step of 1 that misses first returns the page just before it.
        /// </summary>
        private Page SearchForLastPage()
        {
            if (!IsPaged)
            {
                return WaitForPage(0, true);
            }

            int index = GetLastLoadedPageIndex();

            Page p;

            int step = _lastPageSearchIncrement;

            bool firstTime = true;

            bool wasVoidPage = false;

            for (int i = index; ;)
            {
                i += step;

                p = InvokePageMethod(i, true);

                // A page that is neither empty nor full is the one and only last page.
                if (p != null && p._list.Count != 0 & p._list.Count != _pageSize)
                {
                    // Last page found
                    return p;
                }

                // Wrong bet, void page found
                if ((p == null) || p._list.Count == 0)
                {
                    wasVoidPage = true;

                    if (firstTime)
                    {
                        // With a step of 1, the first empty probe means the page before it is the
                        // last one, so no further search is needed.
                        if (step == 1)
                        {
                            return InvokePageMethod(i - 1, true);
                        }

                        step = -step;
                        firstTime = false;
                    }

                    if (step > 1)
                    {
                        step = step / 2;
                    }
                }
                else if (wasVoidPage)
                {
                    if (!firstTime)
                    {
                        step = -step;
                        firstTime = true;
                    }

                    if (step > 1)
                    {
                        step = step / 2;
                    }
                }
            }
        }

        /// <summary>
        /// In non-paged mode only index 0 exists, and other indexes return null. In paged mode a
        /// missing page is an internal error. Each access also schedules background preloading
        /// around the requested index.
        /// </summary>
        private Page WaitForPage(int index, bool searchingForLastPage)
        {
            if (!IsPaged)
            {
                if (index == 0)
                {
                    if (_pages.Count > 0)
                        return _pages[0];

                    return InvokePageMethod(index, searchingForLastPage);
                }
                return null;
            }
            else
            {
                Page result = InvokePageMethod(index, searchingForLastPage);

                if (result == null)
                {
                    throw new GalreToRuntimeInternalException();
                }

                QueueInterestingPages(index);

                return result;
            }
        }

        /// <summary>
        /// Queues a background load unless the page is out of range, already cached or already in
        /// flight. The check and the queueing are not atomic, but InvokePageMethod registers
        /// requests again under the lock, so duplicate calls are harmless.
        /// </summary>
        private void QueueInvokePageMethod(int index)
        {
            if (!IsPaged && index != 0)
                return;

            if (IsCountExact && index * _pageSize > _realCount)
                return;

            Page p;

            lock (_sync)
            {
                // Page already preloaded
                if (_pages.TryGetValue(index, out p))
                {
                    return;
                }

                bool value;

                // Page already preloading
                if (_requestedPages.TryGetValue(index, out value))
                    return;
            }

            _context.Configuration.CollectionsThreadPool.QueueUserWorkItem(AsyncInvokePageMethod, index);
        }

        private void AsyncInvokePageMethod(object state)
        {
            InvokePageMethod((int)state, false);
        }

        protected virtual Page ImportPage(int index, GalreToObservableList<Te> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            return new Page(index, list._pages[0]._list);
        }

        /// <summary>
        /// Returns the page at pageIndex, loading it synchronously if needed. Only one thread
        /// issues the remote call for a given index; other callers poll until the page appears or
        /// PageWaitTimeout elapses. A negative index is clamped to 0. Returns null only when the
        /// count is exact and the index lies beyond it.
        /// </summary>
        private Page InvokePageMethod(int pageIndex, bool searchingForLastPage)
        {
            // When the count is exact, page indexes past the end are rejected before any remote
            // call. With a page size of 50 and a real count of 120, page 3 (start 150) returns
            // null.
            if (IsCountExact && pageIndex * _pageSize > _realCount)
                return null;

            if (pageIndex < 0)
            {
                pageIndex = 0;
            }

            bool b;

            lock (_sync)
            {
                Page p;

                // Is page already loaded?
                if (_pages.TryGetValue(pageIndex, out p))
                {
                    return p;
                }

                // Is page already on the fly?
                if (!_requestedPages.TryGetValue(pageIndex, out b))
                {
                    _requestedPages.Add(pageIndex, true);
                }
            }

            // Another thread is loading this page, so this one polls under the lock every 10 ms
            // rather than issuing a duplicate remote call.
            if (b)
            {
                Stopwatch sw = new Stopwatch();

                sw.Start();

                while (sw.ElapsedMilliseconds < PageWaitTimeout)
                {
                    lock (_sync)
                    {
                        Page p;

                        // Is page already loaded?
                        if (_pages.TryGetValue(pageIndex, out p))
                            return p;
                    }

                    Thread.Sleep(10);
                }

                sw.Stop();

                throw new TimeoutException(Resources.GetString("waitTimeout", PageWaitTimeout, _method.Name));
            }

            // Three fixed leading slots come before the caller arguments, which matches the
            // argLength + 3 rule checked in IsPageMethod.
            int argLength = _arguments != null ? _arguments.Length : 0;

            object[] args = new object[argLength + 3];

            args[0] = pageIndex;
            args[1] = _pageSize;
            args[2] = _pageOptions;

            for (int i = 0; i < argLength; i++)
            {
                args[3 + i] = _arguments[i];
            }

            GalreToObservableList<Te> sourceList;

            try
            {
                // Invokes the service page method with arguments laid out as (pageIndex, pageSize,
                // pageOptions, caller arguments...). The result is cast to this list type, so the
                // service must return a list of the same element type.
                sourceList = (GalreToObservableList<Te>)(_method.Invoke(_channel, args));
            }
            catch (ObjectDisposedException ex)
            {
                throw new GalreToRuntimeException(Resources.GetString("closedOrDisposedChannelError"), ex);
            }
            catch (CommunicationObjectAbortedException ex)
            {
                throw new GalreToRuntimeException(Resources.GetString("closedOrDisposedChannelError"), ex);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(Resources.GetString("channelError"), ex);
            }

            // List is populated out of the lock for performance
            Page p2 = this.ImportPage(pageIndex, sourceList);

            lock (_sync)
            {
                // An empty page is stored only while searching for the last page, so that the
                // search can learn where the data ends. Otherwise empty results are not cached.
                if (p2._list.Count > 0 || searchingForLastPage)
                {
                    // A short page means the end of the data has been reached. With a page size of
                    // 50, a 20-item page at index 2 gives a real count of 2 * 50 + 20 = 120.
                    if (sourceList.Count < _pageSize)
                    {
                        if (IsCountExact)
                        {
                            if (sourceList.Count != 0)
                            {
                                _realCount = (pageIndex * _pageSize) + sourceList.Count;
                            }
                        }
                        else
                        {
                            // During the last-page search, an empty probe must not set the real
                            // count, because an empty page only says the end lies at or before it.
                            if (!searchingForLastPage || p2._list.Count > 0)
                            {
                                _realCount = (pageIndex * _pageSize) + sourceList.Count;
                            }
                        }
                    }

                    // KnownCount only grows. It becomes the highest item position seen so far, for
                    // example 3 * 50 + 50 = 200 after a full page 3.
                    if (_knownCount < (pageIndex * _pageSize + p2._list.Count))
                    {
                        if (!searchingForLastPage || p2._list.Count > 0)
                        {
                            _knownCount = (pageIndex * _pageSize + p2._list.Count);
                        }
                    }

                    _pages[pageIndex] = p2;

                    // Storing a page can push the cache past PageCount, so eviction runs here
                    // while the lock is still held.
                    DiscardPages();
                }

                // The index is always removed from the in-flight set, even for empty pages that
                // were not stored, so a later request can retry the load.
                _requestedPages.Remove(pageIndex);
            }

            // An empty page outside a search means the requested index lies past the end. The
            // result is replaced by the actual last page, so callers always get data when any
            // exists.
            if (p2._list.Count == 0 && !searchingForLastPage)
            {
                p2 = SearchForLastPage();
            }

            return p2;
        }

        /// <summary>
        /// Evicts the oldest pages by creation time until PageCount remain. Page 0 and, when the
        /// count is exact, the last page are never evicted, so the cache can stay above PageCount.
        /// </summary>
        private void DiscardPages()
        {
            if (!IsPaged)
                return;

            if (_pages.Count <= _pageCount)
            {
                return;
            }

            List<Page> sorted = new List<Page>(_pages.Values);

            // Page.CompareTo orders pages by creation time, so the oldest come first.
            sorted.Sort();

            int toRemove = _pages.Count - _pageCount;

            for (int i = 0; i < toRemove; i++)
            {
                // Removing the first page is never a good idea
                if (sorted[i]._index != 0)
                {
                    if (!IsCountExact || sorted[i]._index != Count / _pageSize)
                        _pages.Remove(sorted[i]._index);
                }
            }
        }

        #endregion

        public int IndexOf(Te item)
        {
            if (item == null)
            {
                return -1;
            }

            // Only pages already loaded are searched, so an item on an unloaded page gives -1.
            // Dictionary order sets which duplicate is found first.
            lock (_sync)
            {
                foreach (KeyValuePair<int, Page> p in _pages)
                {
                    int index = p.Value._list.IndexOf(item);

                    if (index >= 0)
                    {
                        return p.Key * _pageSize + index;
                    }
                }
            }

            return -1;
        }

        public virtual void Insert(int index, Te item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            CheckReentrancy();

            // The index is split into page and offset: index 130 with a page size of 50 goes to
            // page 2, offset 30.
            Page page = WaitForPage(index / _pageSize, false);

            page._list.Insert(index % _pageSize, item);

            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, index);

            _bindingListManager.EnsureSort();
        }

        /// <summary>
        /// Removes an item at a particular index in the GalreToObservableList.
        /// </summary>
        /// <param name="index">The index of the item to be removed.</param>
        public virtual void RemoveAt(int index)
        {
            if (RaiseListChangedEvents)
            {
                // ListChangedType 8 is raised before the item is removed, so listeners still see
                // the item.
                OnListChanged(new ListChangedEventArgs((ListChangedType)8, index));
            }

            Te item = this[index];

            if (item != null)
            {
                CheckReentrancy();

                Page page = WaitForPage(index / _pageSize, false);

                page._list.RemoveAt(index % _pageSize);

                NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);

                _bindingListManager.EnsureSort();
            }
        }

        public virtual Te this[int index]
        {
            get
            {
                // When the count is unknown, reading the final estimated index triggers the
                // last-page search and returns its last item.
                if (!IsCountExact)
                {
                    if (index == Count - 1)
                    {
                        Page p = SearchForLastPage();

                        return p._list[p._list.Count - 1];
                    }
                }
                else
                {
                    if (index > Count - 1)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                Page page = WaitForPage(index / _pageSize, false);

                // The collection may have changed during the call to WaitForPage
                if (index > Count - 1)
                {
                    return default(Te);
                }

                DequeueCollectionChangedNotifications(true);

                return page._list[index % _pageSize];
            }
            set
            {
                CheckReentrancy();

                Page page = WaitForPage(index / _pageSize, false);
                Te originalItem = page._list[index % _pageSize];

                page._list[index % _pageSize] = value;

                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

                InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, originalItem, index));

                _bindingListManager.EnsureSort();
            }
        }

        /// <summary>
        /// Determines whether the IList contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the IList</param>
        /// <returns>true if the Object is found in the IList; otherwise, false.</returns>
        public bool Contains(Te item)
        {
            if (item == null)
            {
                return false;
            }

            lock (_sync)
            {
                foreach (KeyValuePair<int, Page> p in _pages)
                {
                    if (p.Value._list.Contains(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only loaded pages are copied, one after another in dictionary order, so array positions
        /// need not match list indexes.
        /// </summary>
        public void CopyTo(Te[] array, int arrayIndex)
        {
            int i = 0;

            foreach (KeyValuePair<int, Page> p in _pages)
            {
                p.Value._list.CopyTo(array, arrayIndex + i);
                i += p.Value._list.Count;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the GalreToObservableList.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>true if item was removed from the list, false if item was not fin the list.</returns>
        public virtual bool Remove(Te item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            int index = IndexOf(item);

            if (index < 0)
            {
                return false;
            }

            if (RaiseListChangedEvents)
            {
                OnListChanged(new ListChangedEventArgs((ListChangedType)8, index));
            }

            CheckReentrancy();

            bool result = false;

            foreach (KeyValuePair<int, Page> p in _pages)
            {
                if (p.Value._list.Remove(item))
                {
                    result = true;
                    break;
                }
            }

            NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);

            _bindingListManager.EnsureSort();

            return result;
        }

        public int LoadKnownItems()
        {
            int count = KnownCount;

            return count;
        }

        /// <summary>
        /// Gets the items of the loaded pages.
        /// </summary>
        /// <returns></returns>
        public Te[] ToArray()
        {
            LoadKnownItems();

            int total = 0;

            foreach (KeyValuePair<int, Page> p in _pages)
            {
                total += p.Value._list.Count;
            }

            Te[] result = new Te[total];

            int i = 0;

            foreach (KeyValuePair<int, Page> p in _pages)
            {
                for (int j = 0; j < p.Value._list.Count; j++)
                {
                    result[i++] = p.Value._list[j];
                }
            }

            return result;
        }

        /// <summary>
        /// Removes all items from the GalreToObservableList.
        /// </summary>
        public virtual void Clear()
        {
            CheckReentrancy();

            // Clearing all pages
            foreach (KeyValuePair<int, Page> p in _pages)
            {
                p.Value._list.Clear();
            }

            NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        int IList.Add(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Add((Te)item);
            // Assumes the item went to the end. In paged mode with an estimated count this returns
            // the estimate minus one.
            return Count - 1;
        }

        bool IList.Contains(object item)
        {
            if (item == null)
            {
                return false;
            }

            if (!(item is Te))
            {
                return false;
            }

            return Contains((Te)item);
        }

        int IList.IndexOf(object item)
        {
            if (!(item is Te))
            {
                return -1;
            }

            return IndexOf((Te)item);
        }

        void IList.Insert(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Insert(index, (Te)item);
        }

        void IList.Remove(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Remove((Te)item);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (Te)value;
            }
        }

        #region Sort and Search Methods & Overloads

        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List&lt;T&gt;
        /// using the default comparer.
        /// </summary>
        public void Sort()
        {
            Sort(0, Count, null);
        }
        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List&lt;T&gt;
        /// using the specified System.Collections.Generic.IComparer&lt;T&gt;.
        /// </summary>
        /// <param name="comparer">The System.Collections.Generic.IComparer&lt;T&gt; implementation to use when comparing elements, or
        /// null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
        /// <exception cref="T:System.InvalidOperationException">The default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default cannot
        /// find an implementation of the System.IComparable&lt;T&gt; generic interface
        /// or the System.IComparable interface for type T.</exception>
        /// <exception cref="T:System.ArgumentException">The implementation of comparer caused an error during the sort. For example,
        /// comparer might not return 0 when comparing an item with itself.</exception>
        public void Sort(IComparer<Te> comparer)
        {
            Sort(0, Count, comparer);
        }
        /// <summary>
        /// Sorts the elements in a range of elements in System.Collections.Generic.List&lt;T&gt;
        /// using the specified comparer.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to sort.</param>
        /// <param name="count">The length of the range to sort.</param>
        /// <param name="comparer">The System.Collections.Generic.IComparer&lt;T&gt; implementation to use when comparing elements,
        /// or null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
        public virtual void Sort(int index, int count, IComparer<Te> comparer)
        {
            // Sorting and binary search work only on the single in-memory page of a non-paged
            // list.
            if (IsPaged)
                throw new GalreToRuntimeException(Resources.GetString("notSupportedIfPaged"));

            WaitForPage(0, false)._list.Sort(index, count, comparer);
        }
        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List&lt;T&gt;
        /// using the specified System.Comparison&lt;T&gt;.
        /// </summary>
        /// <param name="comparison">The System.Comparison&lt;T&gt; to use when comparing elements.</param>
        /// <exception cref="T:System.ArgumentNullException">comparison is null.</exception>
        /// <exception cref="T:System.ArgumentException">The implementation of comparison caused an error during the sort.
        /// For example, comparison might not return 0 when comparing an item with
        /// itself.</exception>
        public virtual void Sort(Comparison<Te> comparison)
        {
            if (IsPaged)
                throw new GalreToRuntimeException(Resources.GetString("notSupportedIfPaged"));

            WaitForPage(0, false)._list.Sort(comparison);
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the
        /// first occurrence within the entire System.Collections.Generic.List&lt;T&gt;.
        /// </summary>
        /// <param name="item">The object to locate. The value can be null for reference types.</param>
        /// <returns>The zero-based index of item, if found; otherwise, a negative number.</returns>
        public int BinarySearch(Te item)
        {
            if (item == null)
                return -1;

            return BinarySearch(0, Count, item, null);
        }
        /// <summary>
        /// Searches for the specified object using the specified comparer and returns
        /// the zero-based index of the first occurrence within the entire System.Collections.Generic.List&lt;T&gt;.
        /// </summary>
        /// <param name="item">The object to locate. The value can be null for reference types.</param>
        /// <param name="comparer">The System.Collections.Generic.IComparer implementation to use when comparing elements.</param>
        /// <returns>The zero-based index of item, if found; otherwise, a negative number.</returns>
        public int BinarySearch(Te item, IComparer<Te> comparer)
        {
            if (item == null)
                return -1;

            return BinarySearch(0, Count, item, comparer);
        }
        /// <summary>
        /// Searches a range of elements in the sorted System.Collections.Generic.List&lt;T&gt;
        /// for an element using the specified comparer and returns the zero-based index
        /// of the element.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to search.</param>
        /// <param name="count">The length of the range to search.</param>
        /// <param name="item">The object to locate. The value can be null for reference types.</param>
        /// <param name="comparer">The System.Collections.Generic.IComparer implementation to use when comparing elements, or
        /// null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
        /// <returns>The zero-based index of item in the sorted System.Collections.Generic.List&lt;T&gt;,
        /// if item is found; otherwise, a negative number that is the bitwise complement
        /// of the index of the next element that is larger than item or, if there is
        /// no larger element, the bitwise complement of System.Collections.Generic.List&lt;T&gt;.Count.</returns>
        public virtual int BinarySearch(int index, int count, Te item, IComparer<Te> comparer)
        {
            if (item == null)
                return -1;

            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            if (Count - index < count)
                throw new ArgumentOutOfRangeException("count");

            if (IsPaged)
                throw new GalreToRuntimeException(Resources.GetString("notSupportedIfPaged"));

            return WaitForPage(0, false)._list.BinarySearch(index, count, item, comparer);
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the
        /// first occurrence within the entire System.Collections.Generic.List&lt;T&gt;.
        /// </summary>
        /// <param name="match">The object to locate. The value can be null for reference types.</param>
        /// <param name="list">Destination GalreToObservableList&lt;Te&gt; (can be a nested list)</param>
        /// <exception cref="T:ArgumentNullException">list is Nothing.</exception>
        /// <exception cref="T:ArgumentNullException">match is Nothing.</exception>
        public virtual void FindAll(GalreToObservableList<Te> list, Predicate<Te> match)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            foreach (Te current in this)
            {
                if (match(current))
                {
                    list.Add(current);
                }
            }
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the
        /// first occurrence within the entire System.Collections.Generic.List&lt;T&gt;.
        /// </summary>
        /// <param name="match">The object to locate. The value can be null for reference types.</param>
        /// <returns>Destination GalreToObservableList&lt;Te&gt; (can be a nested list)</returns>
        /// <exception cref="T:ArgumentNullException">match is Nothing.</exception>
        public virtual GalreToObservableList<Te> FindAll(Predicate<Te> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            GalreToObservableList<Te> list = new GalreToObservableList<Te>();

            foreach (Te item in this)
            {
                if (match(item))
                {
                    list.Add(item);
                }
            }

            return list;
        }

        public int FindIndex(Predicate<Te> match)
        {
            return FindIndex(0, Count, match);
        }

        public int FindIndex(int startIndex, Predicate<Te> match)
        {
            if (startIndex <= 0)
                return FindIndex(0, Count, match);

            if (startIndex >= Count)
                return -1;

            return FindIndex(startIndex, Count - startIndex, match);
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the
        /// first occurrence within the entire System.Collections.Generic.List&lt;T&gt;.
        /// </summary>
        /// <param name="startIndex">The zero-based starting index of the search.</param>
        /// <param name="count">The number of elements in the section to search.</param>
        /// <param name="match">The delegate that defines the conditions of the element to search for.</param>
        /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined by match, if found;
        /// otherwise, –1.</returns>
        /// <exception cref="T:ArgumentOutOfRangeException">startIndex is out of range.</exception>
        /// <exception cref="T:ArgumentOutOfRangeException">count is out of range.</exception>
        /// <exception cref="T:ArgumentNullException">match is Nothing.</exception>
        /// <exception cref="T:ArgumentOutOfRangeException">startIndex is outside the range of valid indexes for the System.Collections.Generic.List&lt;T&gt;.</exception>
        public virtual int FindIndex(int startIndex, int count, Predicate<Te> match)
        {
            if (startIndex > Count)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            if (count < 0 || startIndex > (Count - count))
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            int endIndex = startIndex + count;

            for (int i = startIndex; i < endIndex; i++)
            {
                if (match(this[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        /// predicate and returns the zero-based index of the first occurrence within
        /// the entire System.Collections.Generic.List&lt;T&gt; .
        /// </summary>
        /// <param name="match">The delegate that defines the conditions of the element to search for.</param>
        /// <returns>The first element that matches the conditions defined by the specified predicate,
        /// if found; otherwise, the default value for type T.</returns>
        /// <exception cref="T:ArgumentNullException">match is Nothing.</exception>
        public virtual Te Find(Predicate<Te> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            foreach (Te item in this)
            {
                if (match(item))
                {
                    return item;
                }
            }

            return default(Te);
        }

        #endregion

        #region ForEach & Particular

        public virtual void ReverseForEach(Action<Te> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (!IsCountExact)
                throw new GalreToRuntimeException(Resources.GetString("notSupportedIfCountNotExact"));

            for (int i = Count - 1; i >= 0; i--)
            {
                action(this[i]);
            }
        }

        public virtual void ForEach(Action<Te> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            foreach (Te item in this)
            {
                action(item);
            }
        }

        public bool TrueForAll(Predicate<Te> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            foreach (Te item in this)
            {
                if (!match(item))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Convertors

        public static implicit operator Te[](GalreToObservableList<Te> list)
        {
            if (list == null)
            {
                return null;
            }

            return list.ToArray();
        }

        public static implicit operator GalreToObservableList<Te>(Te[] array)
        {
            if (array == null)
            {
                return null;
            }

            return new GalreToObservableList<Te>(array);
        }

        #endregion

        #region Clone

        public virtual GalreToObservableList<Te> Clone(bool deep)
        {
            GalreToObservableList<Te> list = new GalreToObservableList<Te>();

            CopyTo(list, deep);

            return list;
        }

        protected virtual void CopyTo(GalreToObservableList<Te> list, bool deep)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // A deep copy falls back to a shallow copy when Te does not implement ICloneable.
            if (!typeof(ICloneable).IsAssignableFrom(typeof(Te)))
            {
                deep = false;
            }

            foreach (Te item in this)
            {
                if (deep)
                {
                    Te cloned = (Te)((ICloneable)item).Clone();
                    list.Add(cloned);
                }
                else
                {
                    list.Add(item);
                }
            }
        }

        object ICloneable.Clone()
        {
            return Clone(true);
        }

        #endregion

        #region Constructors

        public GalreToObservableList()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a non-paged list: one page 0 holding everything, with no channel or context.
        /// </summary>
        public GalreToObservableList(IEnumerable<Te> collection)
        {
            _bindingListManager = new BindingListManager<Te>(this);

            _pageSize = int.MaxValue;
            _pageCount = 1;

            Page p = new Page(0);

            p._list = new List<Te>();

            _pages.Add(0, p);

            if (collection != null)
            {
                foreach (Te i in collection)
                {
                    Add(i);
                }
            }
        }

        public GalreToObservableList(string contextName, IChannel channel, string pageMethodName, PageOptions pageOptions, params object[] arguments)
        {
            Construct(contextName, channel, pageMethodName, pageOptions, arguments);
        }

        /// <summary>
        /// Reads the page size, page count, timeout and search step from the context. Any "Next"
        /// value is used once and then reset to -1, so it applies only to the next list
        /// constructed.
        /// </summary>
        protected void Construct(string contextName, IChannel channel, string pageMethodName, PageOptions pageOptions, params object[] arguments)
        {            
            if (contextName == null)
            {
                throw new ArgumentNullException("contextName");
            }

            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            #region ServiceModel

            if (contextName == null)
            {
                throw new ArgumentNullException("contextName");
            }

            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            _bindingListManager = new BindingListManager<Te>(this);

            _context = GalreToContext.Get(contextName);

            if (_context.Configuration.NextPageSize > 0)
            {
                _pageSize = _context.Configuration.NextPageSize;
                _context.Configuration.NextPageSize = -1;
            }
            else
            {
                _pageSize = _context.Configuration.CurrentPageSize;
            }

            if (_context.Configuration.NextPageCount > 0)
            {
                _pageCount = _context.Configuration.NextPageCount;
                _context.Configuration.NextPageCount = -1;
            }
            else
            {
                _pageCount = _context.Configuration.CurrentPageCount;
            }

            if (_context.Configuration.NextPageWaitTimeout > 0)
            {
                _pageWaitTimeout = _context.Configuration.NextPageWaitTimeout;
                _context.Configuration.NextPageWaitTimeout = -1;
            }
            else
            {
                _pageWaitTimeout = -1;
            }

            if (_context.Configuration.NextLastPageSearchIncrementStep > 0)
            {
                _lastPageSearchIncrement = _context.Configuration.NextLastPageSearchIncrementStep;
                _context.Configuration.NextLastPageSearchIncrementStep = -1;
            }
            else
            {
                _lastPageSearchIncrement = _context.Configuration.CurrentLastPageSearchIncrementStep;
            }

            // Without an explicit name, the page method name is "Page" plus the name of the first
            // calling method that returns this list type.
            if (pageMethodName == null)
            {
                StackTrace st = new StackTrace(1);

                for (int i = 0; i < st.FrameCount; i++)
                {
                    MethodInfo tst = st.GetFrame(i).GetMethod() as MethodInfo;

                    if (tst != null && tst.ReturnType == this.GetType())
                    {
                        pageMethodName = "Page" + tst.Name;
                        break;
                    }
                }
            }

            if (pageMethodName == null)
            {
                throw new ArgumentNullException("pageMethodName");
            }

            _channel = channel;
            _pageOptions = pageOptions;
            _arguments = arguments;

            int argLength = _arguments != null ? _arguments.Length : 0;

            Type t = channel.GetType();

            foreach (MethodInfo mi in t.GetMethods())
            {
                if (mi.Name != pageMethodName)
                {
                    continue;
                }

                if (!IsPageMethod(mi, argLength))
                {
                    continue;
                }

                _method = mi;
                break;
            }

            // A second search looks for explicit interface implementations, whose method names are
            // prefixed with the full interface name.
            if (_method == null)
            {
                bool found = false;

                foreach (Type interfaceType in t.GetInterfaces())
                {
                    foreach (MethodInfo mi in t.GetMethods())
                    {
                        if (mi.Name != interfaceType.FullName + "." + pageMethodName)
                        {
                            continue;
                        }

                        if (!IsPageMethod(mi, argLength))
                        {
                            continue;
                        }

                        _method = mi;
                        found = true;
                        break;
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }

            if (_method == null)
            {
                throw new GalreToRuntimeException(Resources.GetString("memberNotFound", pageMethodName, t.FullName));
            }

            #endregion
        }

        /// <summary>
        /// A page method takes the three paging parameters followed by exactly as many parameters
        /// as there are caller arguments.
        /// </summary>
        private static bool IsPageMethod(MethodInfo mi, int argLength)
        {
            ParameterInfo[] ps = mi.GetParameters();

            if (ps.Length != argLength + 3)
            {
                return false;
            }

            if (!MethodDescriptor.IsPagedMethod(ps))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Performance Enhanced (directly using pages)

        public IEnumerator<Te> Enumerate(Predicate<Te> match)
        {
            foreach (Te item in this)
            {
                if (match(item))
                {
                    yield return item;
                }
            }
        }

        public IEnumerator<Te> ReverseEnumerate(Predicate<Te> match)
        {
            if (!IsCountExact)
                throw new GalreToRuntimeException(Resources.GetString("notSupportedIfCountNotExact"));

            for (int i = Count - 1; i >= 0; i--)
            {
                if (match(this[i]))
                {
                    yield return this[i];
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Gets or sets a value indicating whether ListChanged events are raised.
        /// </summary>
        public bool RaiseListChangedEvents
        {
            get
            {
                return _raiseListChangedEvents;
            }

            set
            {
                if (_raiseListChangedEvents != value)
                {
                    _raiseListChangedEvents = value;
                }
            }
        }

        public bool RaiseCollectionChangedEvents
        {
            get
            {
                return _raiseCollectionChangedEvents;
            }

            set
            {
                if (_raiseCollectionChangedEvents != value)
                {
                    _raiseCollectionChangedEvents = value;
                }
            }
        }

        #endregion

        #region AddNew

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        /// <returns>The item added to the list.</returns>
        protected virtual Te AddNew()
        {
            // Transactions not supported (no undo)
            if (!_bindingListManager.AllowNew)
            {
                throw new NotSupportedException();
            }

            Te newObject = new Te();

            AddingNewEventArgs e = new AddingNewEventArgs(newObject);

            OnAddingNew(e);

            // An AddingNew handler may replace the new object. A null result falls back to a fresh
            // instance.
            newObject = (Te)e.NewObject;

            if (newObject == null)
            {
                newObject = new Te();
            }

            bool wasRaiseListChangedEvents = RaiseListChangedEvents;

            // ListChanged events are off during the add, so binders that called AddNew do not get
            // a duplicate ItemAdded.
            RaiseListChangedEvents = false;

            Add(newObject);

            RaiseListChangedEvents = wasRaiseListChangedEvents;

            return newObject;
        }

        protected virtual void OnAddingNew(AddingNewEventArgs e)
        {
            if (AddingNew != null)
            {
                AddingNew(this, e);
            }
        }

        #endregion

        #region ISortableList<Te> Members

        protected BindingListManager<Te> BindingListManager
        {
            get
            {
                return _bindingListManager;
            }
        }

        protected virtual void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            _bindingListManager.ApplySort(property, direction);

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected virtual int Find(PropertyDescriptor property, object key)
        {
            return _bindingListManager.Find(property, key);
        }

        protected virtual string GetUserMessage(CultureInfo culture, UserExceptionType type, string name, object[] args)
        {
            return GalreToRuntimeException.GetUserMessage(culture, type, args);
        }

        protected virtual void RemoveSort()
        {
            _bindingListManager.RemoveSort();

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected virtual bool SupportsChangeNotification
        {
            get
            {
                return true;
            }
        }

        protected virtual bool SupportsSearching
        {
            get
            {
                return _bindingListManager.SupportsSearching;
            }
        }

        protected virtual bool SupportsSorting
        {
            get
            {
                return _bindingListManager.SupportsSorting;
            }
        }

        #endregion

        #region IRaiseItemChangedEvents

        bool IRaiseItemChangedEvents.RaisesItemChangedEvents
        {
            get
            {
                return RaiseListChangedEvents;
            }
        }

        #endregion

        #region Internal Classes

        protected class Page : IComparable<Page>
        {
            public Page(int index) : this(index, new List<Te>())
            { }

            public Page(int index, List<Te> list)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");

                if (list == null)
                    throw new ArgumentNullException("list");

                _creationTime = DateTime.Now;

                _index = index;

                _list = list;
            }

            internal int _index;
            internal List<Te> _list;
            private DateTime _creationTime;

            public int Index
            {
                get
                {
                    return _index;
                }
            }

            public List<Te> List
            {
                get
                {
                    return _list;
                }
            }

            public DateTime CreationTime
            {
                get
                {
                    return _creationTime;
                }
            }

            /// <summary>
            /// Compares by creation time rather than by index, because this ordering drives the
            /// oldest-first eviction in DiscardPages.
            /// </summary>
            public int CompareTo(Page other)
            {
                if (other == null)
                    throw new ArgumentNullException("other");

                return _creationTime.CompareTo(other._creationTime);
            }
        }

        /// <summary>
        /// A counter rather than a flag, so nested BlockReentrancy scopes release only when all of
        /// them are disposed.
        /// </summary>
        [Serializable]
        private class ReentrancyMonitor : IDisposable
        {
            private int _count;

            public void Dispose()
            {
                _count--;
            }

            public void Enter()
            {
                _count++;
            }

            public bool IsBlocked
            {
                get
                {
                    return _count > 0;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// This lock is static, so it is shared by every list of the same Te. Loads for different
        /// lists of one element type therefore serialize on it.
        /// </summary>
        private static readonly object _sync = new object();

        #region PageEnumerator Class

        /// <summary>
        /// Walks pages one after another, loading each on demand. It stops at the last page when
        /// the count is exact, or at the first empty or missing page otherwise.
        /// </summary>
        private class PageEnumerator : IEnumerator<Te>, IDisposable, IEnumerator
        {
            private GalreToObservableList<Te> _list;
            private Page _page;
            private int _index;
            private int _position;
            private int _maxPosition;

            public PageEnumerator(GalreToObservableList<Te> list) : this(list, int.MaxValue)
            {
            }

            public PageEnumerator(GalreToObservableList<Te> list, int maxPosition)
            {
                _maxPosition = maxPosition;
                _list = list;
                Reset();
            }

            public Te Current
            {
                get
                {
                    if (_index < 0)
                    {
                        throw new IndexOutOfRangeException();
                    }

                    return _page._list[_index];
                }
            }

            void IDisposable.Dispose()
            {
                _list._collectionChangesBlocked = false;
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (_position >= _maxPosition)
                    return false;

                if (_index + 1 >= _page._list.Count)
                {
                    _index = -1;

                    if (_list.IsCountExact)
                    {
                        // With an exact count, reaching the page that holds the final position
                        // ends enumeration without another load.
                        if (_page._index == (_list._realCount - 1) / _list._pageSize)
                        {
                            return false;
                        }
                    }

                    _page = _list.WaitForPage(_page._index + 1, false);

                    // Count number changed since GetEnumerator was called
                    if (_page == null)
                    {
                        return false;
                    }

                    if (_page._list.Count == 0)
                    {
                        return false;
                    }
                }

                _index++;
                _position++;

                // Not checking if (_position == 0) this saves one boolean comparison if =0 or =-1
                if (_position >= 0)
                {
                    _list._collectionChangesBlocked = false;
                }

                // Each step triggers preloading around the current page and replays the queued
                // change notifications on the owning thread.
                _list.QueueInterestingPages(_page._index);

                _list.DequeueCollectionChangedNotifications(false);

                return true;
            }

            public void Reset()
            {
                // Notifications stay blocked until the first MoveNext, so loading page 0 does not
                // notify listeners while enumeration starts.
                if (_list.IsPaged)
                    _list._collectionChangesBlocked = true;

                _index = -1;
                _position = -1;

                _page = _list.WaitForPage(0, false);
            }
        }

        #endregion
    }
}
