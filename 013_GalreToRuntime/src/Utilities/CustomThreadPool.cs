/*
 * Runs queued callbacks on dedicated worker threads that all wait on one Windows I/O completion
 * port, which serves as the work queue. QueueUserWorkItem wraps each callback and its state in a
 * GCHandle and posts the handle's pointer as the completion key. It adds a thread only when no
 * worker is idle and the live count is under the maximum. Workers dequeue keys, run the callback,
 * and retire after an idle timeout or on a stop key. Three interlocked counters track live
 * threads, idle threads and pending items. Dispose posts one stop key per live thread, waits until
 * none remain, then closes the port.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalreTo.Runtime.Utilities
{
	public sealed class CustomThreadPool : IDisposable
	{
		#region kernel32.dll

		/// <summary>
		/// Passing this as the file handle creates a standalone completion port that is linked to
		/// no file, so it carries only posted work items.
		/// </summary>
		private const int INVALID_HANDLE_VALUE = -1;
		private const int WAIT_TIMEOUT = 258;
		/// <summary>
		/// Completion key that tells a worker to exit; real work items carry a GCHandle pointer as
		/// the key instead, and the worker checks for this value first.
		/// </summary>
		private const int STOP_THREAD_KEY = 1;
		private const int DEFAULT_THREADS_PER_PROC = 20;
		/// <summary>
		/// Used as milliseconds: the default wait in GetQueuedCompletionStatus before an idle
		/// worker retires, and the sleep between polls in Dispose.
		/// </summary>
		private const int DEFAULT_IDLE_THREAD_TIMEOUT = 10;

		/// <summary>
		/// Pairs a callback with its argument; it is boxed into a GCHandle so that a single
		/// pointer-sized completion key can carry both.
		/// </summary>
		private struct ThreadPoolState
		{
			public WaitCallback Callback;
			public object State;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr CreateIoCompletionPort(IntPtr fileHandle, IntPtr existingCompletionPort, IntPtr completionKey, int numberOfConcurrentThreads);

		[DllImport("Kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", MessageId = "2")]
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetQueuedCompletionStatus(IntPtr completionPort, out int lpNumberOfBytes, out IntPtr lpCompletionKey, out IntPtr lppOverlapped, int dwMilliseconds);

		[SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", MessageId = "2")]
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool PostQueuedCompletionStatus(IntPtr completionPort, int dwNumberOfBytesTransferred, IntPtr dwCompletionKey, IntPtr lpOverlapped);

		#endregion

		private bool _disposed;
		/// <summary>
		/// Non-zero once Dispose has started, which stops QueueUserWorkItem from starting new
		/// threads.
		/// </summary>
		private long _disposing;
		private IntPtr _handle;
		/// <summary>
		/// Workers blocked in GetQueuedCompletionStatus, waiting for an item.
		/// </summary>
		private long _availableWorkerThreads;
		/// <summary>
		/// Live worker threads, counting both idle and busy ones.
		/// </summary>
		private long _currentWorkerThreads;
		private readonly string _nameFormat;
		/// <summary>
		/// Items posted to the port that no worker has dequeued yet.
		/// </summary>
		private long _queueLength;
		private readonly ParameterizedThreadStart _threadInit;
		private readonly ParameterizedThreadStart _threadEnd;

		/// <summary>
		/// With 4 processors this gives a minimum of 4 and a maximum of 80 threads.
		/// </summary>
		public CustomThreadPool() : this(Environment.ProcessorCount, DEFAULT_THREADS_PER_PROC * Environment.ProcessorCount)
		{
		}

		public CustomThreadPool(int minimumWorkerThreads, int maximumWorkerThreads) : this(minimumWorkerThreads, maximumWorkerThreads, DEFAULT_IDLE_THREAD_TIMEOUT, null)
		{
		}

		public CustomThreadPool(int minimumWorkerThreads, int maximumWorkerThreads, int workerThreadIdleTimeout, string nameFormat) : this(minimumWorkerThreads, maximumWorkerThreads, workerThreadIdleTimeout, nameFormat, ThreadPriority.Normal)
		{
		}

		public CustomThreadPool(int minimumWorkerThreads, int maximumWorkerThreads, int workerThreadIdleTimeout, string nameFormat, ThreadPriority threadPriority) : this(minimumWorkerThreads, maximumWorkerThreads, workerThreadIdleTimeout, nameFormat, threadPriority, ApartmentState.Unknown, null, null)
		{
		}

		public CustomThreadPool(int minimumWorkerThreads, int maximumWorkerThreads, int workerThreadIdleTimeout, string nameFormat, ThreadPriority threadPriority, ApartmentState threadApartmentState, CultureInfo threadCulture, CultureInfo threadUiCulture) : this(minimumWorkerThreads, maximumWorkerThreads, workerThreadIdleTimeout, nameFormat, threadPriority, threadApartmentState, threadCulture, threadUiCulture, null, null)
		{
		}

		public CustomThreadPool(int minimumWorkerThreads, int maximumWorkerThreads, int workerThreadIdleTimeout, string nameFormat, ThreadPriority threadPriority, ApartmentState threadApartmentState, CultureInfo threadCulture, CultureInfo threadUiCulture, ParameterizedThreadStart threadInit, ParameterizedThreadStart threadEnd)
		{
			if (minimumWorkerThreads < 0)
				throw new ArgumentOutOfRangeException("minimumWorkerThreads");
			if (maximumWorkerThreads < minimumWorkerThreads)
				throw new ArgumentOutOfRangeException("maximumWorkerThreads");
			if (maximumWorkerThreads <= 0)
				throw new ArgumentOutOfRangeException("maximumWorkerThreads");
			// Timeout.Infinite (-1) is the only negative value allowed; it makes idle workers wait
			// forever.
			if (workerThreadIdleTimeout != Timeout.Infinite && workerThreadIdleTimeout < 0)
				throw new ArgumentOutOfRangeException("workerThreadIdleTimeout");

			if (nameFormat == null)
				nameFormat = "CTP{1}";

			ThreadPriority = threadPriority;
			ThreadCulture = threadCulture;
			ThreadUiCulture = threadUiCulture;
			ThreadApartmentState = threadApartmentState;
			WorkerThreadIdleTimeout = workerThreadIdleTimeout;

			// A concurrency value of 0 lets the system allow as many threads to run at once as
			// there are processors.
			_handle = CreateIoCompletionPort(new IntPtr(INVALID_HANDLE_VALUE), IntPtr.Zero, IntPtr.Zero, 0);
			if (_handle == IntPtr.Zero)
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());

			MaximumWorkerThreads = maximumWorkerThreads;
			MinimumWorkerThreads = minimumWorkerThreads;

			_nameFormat = nameFormat;
			_threadInit = threadInit;
			_threadEnd = threadEnd;

			for (int i = 0; i < MinimumWorkerThreads; i++)
			{
				var thread = new Thread(ThreadWork);
				if (ThreadApartmentState != ApartmentState.Unknown)
					thread.SetApartmentState(ThreadApartmentState);
				if (ThreadCulture != null)
					thread.CurrentCulture = ThreadCulture;
				if (ThreadUiCulture != null)
					thread.CurrentUICulture = ThreadUiCulture;
				thread.Priority = ThreadPriority;
				if (!string.IsNullOrEmpty(_nameFormat))
					thread.Name = string.Format(_nameFormat, GetHashCode(), i);

				// Both counters rise before Start, so a worker that times out at once never drives
				// them below zero.
				Interlocked.Increment(ref _currentWorkerThreads);
				Interlocked.Increment(ref _availableWorkerThreads);
				thread.Start();
			}
		}

		public CultureInfo ThreadCulture { get; private set; }

		public CultureInfo ThreadUiCulture { get; private set; }

		public ApartmentState ThreadApartmentState { get; private set; }

		public ThreadPriority ThreadPriority { get; private set; }

		public int WorkerThreadIdleTimeout { get; private set; }

		public int QueueLength
		{
			get { return (int)Interlocked.Read(ref _queueLength); }
		}

		public int MinimumWorkerThreads { get; private set; }

		public int MaximumWorkerThreads { get; private set; }

		public int AvailableWorkerThreads
		{
			get { return (int)Interlocked.Read(ref _availableWorkerThreads); }
		}

		public int CurrentWorkerThreads
		{
			get { return (int)Interlocked.Read(ref _currentWorkerThreads); }
		}

		public bool QueueUserWorkItem(WaitCallback callBack)
		{
			if (callBack == null)
				throw new ArgumentNullException("callBack");

			return QueueUserWorkItem(callBack, null);
		}

		public bool QueueUserWorkItem(WaitCallback callBack, object state)
		{
			if (callBack == null)
				throw new ArgumentNullException("callBack");

			if (_disposed)
				throw new ObjectDisposedException(null);

			ThreadPoolState item;
			item.Callback = callBack;
			item.State = state;

			// Keeps the boxed item reachable until a worker frees the handle after dequeuing it;
			// the catch below frees it on any failure here instead.
			var handle = GCHandle.Alloc(item);
			try
			{
				var available = Interlocked.Read(ref _availableWorkerThreads);
				var current = Interlocked.Read(ref _currentWorkerThreads);
				// Grows by one thread only when no worker is idle, the pool is under
				// MaximumWorkerThreads and disposal has not begun. The new thread is named from
				// the current count, so current=4 gives "CTP4".
				if (available == 0 && current < MaximumWorkerThreads && Interlocked.Read(ref _disposing) == 0)
				{
					var thread = new Thread(ThreadWork);
					if (ThreadApartmentState != ApartmentState.Unknown)
						thread.SetApartmentState(ThreadApartmentState);
					if (ThreadCulture != null)
						thread.CurrentCulture = ThreadCulture;
					if (ThreadUiCulture != null)
						thread.CurrentUICulture = ThreadUiCulture;
					thread.Priority = ThreadPriority;
					if (!string.IsNullOrEmpty(_nameFormat))
						thread.Name = string.Format(_nameFormat, GetHashCode(), current);

					Interlocked.Increment(ref _currentWorkerThreads);
					Interlocked.Increment(ref _availableWorkerThreads);
					thread.Start();
				}

				// Counted before posting so that a worker which dequeues at once decrements a
				// value that already includes the item; undone if the post fails.
				Interlocked.Increment(ref _queueLength);
				if (!PostQueuedCompletionStatus(_handle, IntPtr.Size, GCHandle.ToIntPtr(handle), IntPtr.Zero))
				{
					Interlocked.Decrement(ref _queueLength);
					throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
				}
			}
			catch
			{
				handle.Free();
				throw;
			}

			return true;
		}

		private void ThreadWork(object initialState)
		{
			if (_threadInit != null)
				_threadInit(initialState);

			while (true)
			{
				int numberOfBytes;
				IntPtr key, overlapped;
				// Any idle worker retires when this times out, so the live count can drop below
				// MinimumWorkerThreads.
				var ok = GetQueuedCompletionStatus(_handle, out numberOfBytes, out key, out overlapped, WorkerThreadIdleTimeout);
				if (!ok)
				{
					Interlocked.Decrement(ref _availableWorkerThreads);
					Interlocked.Decrement(ref _currentWorkerThreads);
					var lastError = Marshal.GetLastWin32Error();
					if (lastError == WAIT_TIMEOUT)
						break;
					throw new System.ComponentModel.Win32Exception(lastError);
				}

				Interlocked.Decrement(ref _queueLength);
				Interlocked.Decrement(ref _availableWorkerThreads);
				if (key == new IntPtr(STOP_THREAD_KEY))
				{
					Interlocked.Decrement(ref _currentWorkerThreads);
					break;
				}

				try
				{
					// The handle is freed before the callback runs, so it is released even if the
					// callback throws.
					var state = GCHandle.FromIntPtr(key);
					var pho = (ThreadPoolState)state.Target;
					state.Free();

					if (pho.Callback != null)
						pho.Callback(pho.State);
				}
				finally
				{
					// Restores the idle count even when the callback throws; the exception still
					// leaves the loop and ends the thread.
					Interlocked.Increment(ref _availableWorkerThreads);
				}
			}

			// Reached only through a break, so a thread ended by an exception skips this hook.
			if (_threadEnd != null)
				_threadEnd(initialState);
		}

		/// <summary>
		/// Calls are kept only when DEBUG is defined; with the null category, a named thread writes
		/// under "/" followed by its name.
		/// </summary>
		[Conditional("DEBUG")]
		private void Trace(string text)
		{
			const string category = null;

			if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
				System.Diagnostics.Trace.WriteLine(text, category + "/" + Thread.CurrentThread.Name);
			else
				System.Diagnostics.Trace.WriteLine(text, category);
			System.Diagnostics.Trace.WriteLine(" cur=" + Interlocked.Read(ref _currentWorkerThreads), category);
			System.Diagnostics.Trace.WriteLine(" ava=" + Interlocked.Read(ref _availableWorkerThreads), category);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if ((!_disposed) && (_handle != IntPtr.Zero))
			{
				// Set first so that no new threads start while stop keys are being posted.
				Interlocked.Increment(ref _disposing);

				var count = (int)Interlocked.Read(ref _currentWorkerThreads);
				// One stop key per live thread; each worker consumes at most one and exits.
				for (var i = 0; i < count; i++)
				{
					var callBack = new IntPtr(STOP_THREAD_KEY);
					PostQueuedCompletionStatus(_handle, IntPtr.Size, callBack, IntPtr.Zero);
				}

				// Polls every 10 ms until every worker has decremented the live count, so the port
				// is not closed while threads still wait on it.
				while (Interlocked.Read(ref _currentWorkerThreads) != 0)
				{
					Thread.Sleep(DEFAULT_IDLE_THREAD_TIMEOUT);
				}

				CloseHandle(_handle);
				_handle = IntPtr.Zero;
			}

			_disposed = true;
		}

		~CustomThreadPool()
		{
			// Runs the same shutdown if Dispose was never called.
			Dispose(false);
		}
	}
}
