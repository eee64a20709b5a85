/*
 * Wraps shell document data, supplied either as a raw COM IUnknown pointer or as a managed object,
 * and exposes it as persist data and as a text buffer. The pointer is turned into a managed object
 * lazily on first use. The text buffer is looked up and cached, taken either from the object
 * itself or through IVsTextBufferProvider. SetText replaces the whole buffer while keeping an
 * optional view's caret, and GetText copies the whole buffer out through the stream interface.
 * Dispose releases the pointer only when the wrapper owns it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using GalreTo.Runtime.Diagnostics;
using CodeFluentModeler = GalreTo.Modeler;

namespace GalreTo.Modeler.Package.Utilities
{
	internal class TextDocDataWrapper : IDisposable
	{
		private IntPtr _data;
		private object _clrObject;
		private IVsTextLines _textLines;
		/// <summary>
		/// When true, Dispose releases one reference on _data; the object-based constructor leaves
		/// it false and _data at zero.
		/// </summary>
		private readonly bool _owned;

		/// <summary>
		/// Defaults to owned, so the caller hands one reference over to the wrapper.
		/// </summary>
		public TextDocDataWrapper(IntPtr data) :
			this(data, true)
		{
		}

		public TextDocDataWrapper(IntPtr data, bool owned)
		{
			_data = data;
			_owned = owned;
		}

		public TextDocDataWrapper(object clrObject)
		{
			_clrObject = clrObject;
		}

		public IntPtr Data
		{
			get
			{
				return _data;
			}
		}

		public object ClrObject
		{
			get
			{
				// The conversion runs once and later reads return the cached object; with neither
				// a pointer nor an object the result is null.
				if (_clrObject == null && _data != IntPtr.Zero)
				{
					_clrObject = Marshal.GetObjectForIUnknown(_data);
				}

				return _clrObject;
			}
		}

		public IVsPersistDocData PersistDocData
		{
			get
			{
				return this.ClrObject as IVsPersistDocData;
			}
		}

		/// <summary>
		/// If the object lacks IVsPersistDocData, isDirty stays 0 and the result is false. The
		/// HRESULT of IsDocDataDirty is not examined.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				int isDirty = 0;

				IVsPersistDocData persistDocData = this.PersistDocData;
				if (persistDocData != null)
				{
					persistDocData.IsDocDataDirty(out isDirty);
				}

				return isDirty != 0;
			}
		}
		
		/// <summary>
		/// Requires IVsPersistDocData2; otherwise readOnly stays 0 and the result is false.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				int readOnly = 0;

				IVsPersistDocData2 persistDocData = this.PersistDocData as IVsPersistDocData2;
				if (persistDocData != null)
				{
					persistDocData.IsDocDataReadOnly(out readOnly);
				}

				return readOnly != 0;
			}
		}

		public IVsTextLines TextLines
		{
			get
			{
				// A null result is not cached as a miss, so the lookup is tried again on every
				// access until a buffer is found.
				if (_textLines == null)
				{
					IVsPersistDocData persistDocData = this.PersistDocData;
					if (persistDocData != null)
					{
						_textLines = persistDocData as IVsTextLines;
						if (_textLines == null)
						{
							IVsTextBufferProvider provider = persistDocData as IVsTextBufferProvider;
							if (provider != null)
							{
								provider.GetTextBuffer(out _textLines);
							}
						}
					}
				}

				return _textLines;
			}
		}

		public IVsTextStream TextStream
		{
			get
			{
				return this.TextLines as Microsoft.VisualStudio.TextManager.Interop.IVsTextStream;
			}
		}

		public static IVsPersistDocData CreateTextDocumentData(string fullPath)
		{
			if (fullPath == null)
			{
				throw new ArgumentNullException("fullPath");
			}

			Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));

			// Creates a text buffer sited on the global service provider and loads the file into
			// it. Failure to create or to load returns null instead of throwing.
			IVsPersistDocData newDoc = VsUtilities.CreateSitedInstance<IVsPersistDocData>(serviceProvider, typeof(VsTextBufferClass).GUID);
			if (newDoc != null)
			{
				int hr = newDoc.LoadDocData(fullPath);

				if (VsUtilities.Succeeded(hr))
				{
					return newDoc;
				}
			}

			return null;
		}

		public void SetText(string text, IVsTextView view)
		{
			// Passes 0 as the replace flags.
			this.SetText(text, 0, view);
		}

		public void SetText(string text, REPLACE_TEXT_FLAGS flags, IVsTextView view)
		{
			CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.Verbose, "flags:" + flags);

			IVsTextLines lines = this.TextLines;
			if (lines == null)
			{
				throw new CodeFluentModeler.GalreToModelerException("'" + CodeFluentModeler.Diagnostics.Tracer.GetTypeName(this.ClrObject) + "' is not a IVsTextLines");
			}

			int endLine, endCol;
			// The span from (0,0) to the last line index and column covers the whole buffer, so
			// the replace overwrites all existing text.
			VsUtilities.ThrowOnFailure(lines.GetLastLineIndex(out endLine, out endCol));

			int wlen = text.Length;
			// This unmanaged copy is freed on every exit path: both the early return and the
			// finally block below release it.
			IntPtr coText = Marshal.StringToCoTaskMemUni(text);
			TextSpan[] tsNew = new TextSpan[1];

			uint stateFlags;
			lines.GetStateFlags(out stateFlags);
			CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.Verbose, "endLine:" + endLine + " endCol:" + endCol + " len:" + wlen + " dirty:" + this.IsDirty + " readonly:" + this.IsReadOnly + " stateflags:" + stateFlags);

			// Any result other than S_OK, including a positive success code, makes SetText return
			// without changing the text.
			int rep = lines.CanReplaceLines(0, 0, endLine, endCol, wlen);
			CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.Verbose, "CanReplaceLines:0x" + rep.ToString("X8"));

			if (rep != VSConstants.S_OK)
			{
				Marshal.FreeCoTaskMem(coText);
				return;
			}

			int line = 0;
			int col = 0;
			// The caret is saved only when a view is given and GetCaretPos succeeds. It is
			// restored in the finally block even if the replace failed.
			bool caretSaved = (view != null) &&
			  VsUtilities.Succeeded(view.GetCaretPos(out line, out col));
			try
			{
				VsUtilities.ThrowOnFailure(lines.ReplaceLinesEx((uint)flags, 0, 0, endLine, endCol, coText, wlen, tsNew));
			}
			catch (Exception ex)
			{
                // A failed replace is reported rather than rethrown, so callers get no exception
                // from it.
                ExceptionHandler.Current.Report(ex, new KeyValuePair<string, object>("flags", flags), new KeyValuePair<string, object>("stateFlags", stateFlags), new KeyValuePair<string, object>("length", wlen), new KeyValuePair<string, object>("endLine", endLine), new KeyValuePair<string, object>("endCol", endCol));
			}
			finally
			{
				Marshal.FreeCoTaskMem(coText);
				if (caretSaved)
				{
					view.SetCaretPos(line, col);
				}
			}
		}

		public string GetText()
		{
			IVsTextLines lines = this.TextLines;
			if (lines == null)
			{
				return null;
			}

			IVsTextStream stream = lines as IVsTextStream;
			if (stream == null)
			{
				return null;
			}

			int size;
			int hr = stream.GetSize(out size);
			if (VsUtilities.Failed(hr))
			{
				return null;
			}

			// GetSize counts UTF-16 characters of two bytes each, and one extra character of room
			// is added; for example, a size of 10 allocates 22 bytes.
			IntPtr text = Marshal.AllocCoTaskMem((size + 1) * 2);
			if (text == IntPtr.Zero)
			{
				return null;
			}

			try
			{
				hr = stream.GetStream(0, size, text);
				if (VsUtilities.Failed(hr))
				{
					return null;
				}

				return Marshal.PtrToStringUni(text);
			}
			finally
			{
				Marshal.FreeCoTaskMem(text);
			}
		}

		public void Dispose()
		{
			// Releases only an owned pointer and then zeroes it, so a second Dispose does nothing;
			// a cached ClrObject is left untouched.
			if (_owned && _data != IntPtr.Zero)
			{
				Marshal.Release(_data);
				_data = IntPtr.Zero;
			}
		}
	}
}
