namespace GalreTo.Modeler.Package.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.ComponentModel;
	using System.Text;
	using System.IO;
	using System.Xml;
	using System.Reflection;
	using System.Web;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Web;
	using GalreTo.Model;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Modeler;
	using GalreTo.Modeler.Package;
	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.TextManager.Interop;

	using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
	using IServiceProvider = System.IServiceProvider;
	using VsConstants = Microsoft.VisualStudio.VSConstants;
	using GalreTo.Modeler.Diagnostics;
	using EnvDTE;

	/// <summary>
	/// Provides helper utilities for the Visual Studio environment.
	/// </summary>
	internal sealed class VsUtilities
	{
		#region Constants

		public const string SccProjectName = "SccProjectName";
		public const string SccLocalPath = "SccLocalPath";
		public const string SccAuxPath = "SccAuxPath";
		public const string SccProvider = "SccProvider";

		public const int Ok = VSConstants.S_OK;
		public const int E_CF_FAIL = unchecked((int)0x80664005);

		public const int IDOK = 1;
		public const int IDCANCEL = 2;
		public const int IDABORT = 3;
		public const int IDRETRY = 4;
		public const int IDIGNORE = 5;
		public const int IDYES = 6;
		public const int IDNO = 7;
		public const int IDCLOSE = 8;
		public const int IDHELP = 9;
		public const int IDTRYAGAIN = 10;
		public const int IDCONTINUE = 11;

		private const int ILD_NORMAL = 0x00000000;

		#endregion

		#region Private fields

		private static char[] curlyBraces = new char[] { '{', '}' };

		#endregion

		#region Windows API function

		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		static extern int ImageList_GetImageCount(HandleRef himl);

		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		static extern bool ImageList_Draw(HandleRef himl, int i, HandleRef hdcDst, int x, int y, int fStyle);

		#endregion
		
		#region Public delegates

		public delegate void OnOpenEditorHandler(System.Guid editorType, System.Guid logicalViewType, IVsWindowFrame frame);

		#endregion

		#region General utilities

		public static int ReturnFail()
		{
			return ReturnFail(TraceLevel.Utilities);
		}

		public static int ReturnNonImplemented()
		{
			return ReturnNonImplemented(TraceLevel.Utilities);
		}

		public static int ReturnFail(TraceLevel level)
		{
			Tracer.TraceRanges.Trace(level, (int)TraceRanges.Core, "ReturnFail E_CF_FAIL");
			return VsUtilities.E_CF_FAIL;
		}

		public static int ReturnFail(TraceLevel level, string text)
		{
			Tracer.TraceRanges.Trace(level, (int)TraceRanges.Core, "ReturnFail E_CF_FAIL " + text);
			return VsUtilities.E_CF_FAIL;
		}

		public static int ReturnNonImplemented(TraceLevel level)
		{
			Tracer.TraceRanges.Trace(level, (int)TraceRanges.Core, "ReturnNonImplemented E_NOTIMPL");
			return VsConstants.E_NOTIMPL;
		}

		public static int ReturnNonImplemented(TraceLevel level, string text)
		{
			Tracer.TraceRanges.Trace(level, (int)TraceRanges.Core, "ReturnNonImplemented E_NOTIMPL " + text);
			return VsConstants.E_NOTIMPL;
		}

		#endregion

		#region Microsoft.VisualStudio.Shell.Interop.SVsSolutionBuildManager helper methods

		/// <summary>
		/// Start the build operation. It is irrelevant that the solution configuration may only contain one project (our project).
		/// This is built "just like" a project node.
		/// </summary>
		public static void StartBuild(IServiceProvider serviceProvider, IVsHierarchy hierarchy, bool rebuild)
		{
			if(serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			IVsSolutionBuildManager2 service = serviceProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager2;

			// Without the build manager service the build is skipped and no error is raised.
			if(service == null)
				return;

			VSSOLNBUILDUPDATEFLAGS flags = VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_BUILD;

			if(rebuild)
			{
				// The force-update flag makes the build run as a rebuild even on up-to-date items.
				flags |= VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_FORCE_UPDATE;
			}

			service.StartSimpleUpdateProjectConfiguration(hierarchy, null, null, (uint)flags, 0, 0);
		}

		public static IVsProjectCfg FindProjectCfg(IServiceProvider serviceProvider, IVsHierarchy hierarchy)
		{
			if(serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			if(hierarchy == null)
				throw new ArgumentNullException("hierarchy");

			IVsSolutionBuildManager2 service = serviceProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager2;

			if(service == null)
				return null;

			IVsProjectCfg[] results = new IVsProjectCfg[1];

			// A failed lookup returns null instead of throwing.
			if(VsUtilities.Failed(service.FindActiveProjectCfg(IntPtr.Zero, IntPtr.Zero, hierarchy, results)))
				return null;

			return results[0];
		}

		#endregion

		#region XML utilities

		public static T GetXmlValue<T>(IXmlElementOwner owner, string localName, string namespaceUri, T defaultValue)
		{
			return (T)GetXmlValue(owner, localName, namespaceUri, defaultValue, typeof(T));
		}

		public static object GetXmlValue(IXmlElementOwner owner, string localName, string namespaceUri, object defaultValue, Type conversionType)
		{
			// Only the first element that has the attribute is used; conversion falls back to the
			// default value.
			if(owner == null || owner.Elements == null || owner.Elements.Length == 0)
				return defaultValue;
			foreach(XmlElement element in owner.Elements)
			{
				if(element.HasAttribute(localName, namespaceUri))
				{
					return ConvertUtilities.ChangeType(element.GetAttribute(localName, namespaceUri), conversionType, defaultValue);
				}
			}
			return defaultValue;
		}

		#endregion

		#region Command helper methods

		public static void AddCommand(System.ComponentModel.Design.IMenuCommandService mcs, Guid menuGroup, int cmdId, EventHandler commandEvent, EventHandler queryEvent)
		{
			if(mcs == null)
				throw new ArgumentNullException("mcs");

			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "menuGroup:" + menuGroup + " cmdID:" + cmdId);

			System.ComponentModel.Design.CommandID menuCommandID = new System.ComponentModel.Design.CommandID(menuGroup, cmdId);

			OleMenuCommand command = new OleMenuCommand(commandEvent, menuCommandID);

			// The status handler is optional; without it the command keeps its default state.
			if(queryEvent != null)
			{
				command.BeforeQueryStatus += queryEvent;
			}

			mcs.AddCommand(command);
		}

		#endregion

		#region Window helper methods

		public static bool IsVisible(IVsWindowFrame frame)
		{
			if(frame == null)
				throw new ArgumentNullException("frame");

			int hr = frame.IsVisible();
			
			// S_FALSE and any failure both count as not visible.
			return (VsConstants.S_OK == hr);
		}

		#endregion

		#region COM helper methods

		public static IntPtr QueryInterface(object objToQuery, Type iface)
		{
			if(iface == null)
				throw new ArgumentNullException("iface");
			return QueryInterface(objToQuery, iface.GUID);
		}

		public static IntPtr QueryInterface(object objToQuery, System.Guid iid)
		{
			if(objToQuery == null)
				return IntPtr.Zero;

			bool release = false;
			IntPtr pUnk = IntPtr.Zero;
			IntPtr result;
			try
			{
				// A raw IntPtr is taken as an IUnknown pointer already held by the caller, so it
				// is not released here; only a pointer obtained from a managed object is released.
				if(objToQuery is IntPtr)
				{
					pUnk = (IntPtr)objToQuery;
				}
				else
				{
					pUnk = Marshal.GetIUnknownForObject(objToQuery);
					release = true;
				}
				// The interface pointer returned here carries its own reference, which the caller
				// must release; zero is returned when the object does not support the interface.
				Marshal.QueryInterface(pUnk, ref iid, out result);
			}
			finally
			{
				if(release && pUnk != IntPtr.Zero)
					Marshal.Release(pUnk);
			}
			return result;
		}

		public static IntPtr QueryInterfaceIUnknown(object objToQuery)
		{
			return QueryInterface(objToQuery, VsConstants.IID_IUnknown);
		}

		public static bool IsSameComObject(object obj1, object obj2)
		{
			bool result = false;
			IntPtr unknown1 = IntPtr.Zero;
			IntPtr unknown2 = IntPtr.Zero;
			try
			{
				if(obj1 != null && obj2 != null)
				{
					unknown1 = VsUtilities.QueryInterfaceIUnknown(obj1);
					unknown2 = VsUtilities.QueryInterfaceIUnknown(obj2);

					// Two wrappers are the same COM object only when their IUnknown pointers
					// match, which is why both are queried for IUnknown rather than compared
					// directly.
					result = (unknown1.Equals(unknown2));
				}
			}
			finally
			{
				// Both IUnknown references taken above are released even if the second query
				// throws.
				if(unknown1 != IntPtr.Zero)
					Marshal.Release(unknown1);

				if(unknown2 != IntPtr.Zero)
					Marshal.Release(unknown2);
			}

			return result;
		}
		#endregion

		#region Image helper methods

		/// <summary>
		/// Gets an image list from the Visual Studio environment.
		/// </summary>
		/// <param name="imageListAsPointer">A pointer to the Visual Studio image list.</param>
		/// <returns>
		/// The .NET Framework <see cref="T:ImageList"/>.
		/// </returns>
		public static ImageList GetImageList(object imageListAsPointer)
		{
			ImageList imageList = null;

			// The handle arrives as a boxed int, so this cast throws if the caller boxes an IntPtr
			// or a long; the value is read as a 32-bit handle.
			IntPtr pImageList = new IntPtr((int)imageListAsPointer);

			HandleRef hImageList = new HandleRef(null, pImageList);

			int iCount = ImageList_GetImageCount(hImageList);

			if(iCount > 0)
			{
				// The strip is one 16x16 cell per image laid side by side, so 5 images give an
				// 80x16 bitmap that AddStrip later cuts back into 5 images.
				Bitmap bmpStrip = new Bitmap((16 * iCount), 16);

				Graphics gStrip = Graphics.FromImage(bmpStrip);

				IntPtr hdc = IntPtr.Zero;

				try
				{
					// The device context must be released before AddStrip reads the bitmap, so the
					// draw loop sits inside this try and the strip is only used after the finally.
					hdc = gStrip.GetHdc();

					HandleRef hStrip = new HandleRef(null, hdc);

					for(int i = 0; i < iCount; ++i)
					{
						// Image i is drawn at x = i * 16, which matches the cell AddStrip will
						// slice it from; changing the cell size here without changing ImageSize
						// would misalign every icon.
						ImageList_Draw(hImageList, i, hStrip, (i * 16), 0, ILD_NORMAL);
					}
				}
				finally
				{
					if(hdc != IntPtr.Zero)
					{
						gStrip.ReleaseHdc(hdc);
					}
				}

				imageList = new ImageList();

				imageList.ColorDepth = ColorDepth.Depth24Bit;
				// ImageSize must be set before AddStrip, because AddStrip divides the strip width
				// by this size to find the image count.
				imageList.ImageSize = new Size(16, 16);
				imageList.Images.AddStrip(bmpStrip);
			}

			return imageList;
		}

		/// <summary>
		/// Gets an image list from the Visual Studio environment.
		/// </summary>
		/// <param name="imageStream">A <see cref="Stream"/> object.</param>
		/// <returns>
		/// The .NET Framework <see cref="T:ImageList"/>.
		/// </returns>
		public static ImageList GetImageList(Stream imageStream)
		{
			ImageList imageList = new ImageList();

			if(imageStream == null)
				return imageList;

			imageList.ColorDepth = ColorDepth.Depth24Bit;
			imageList.ImageSize = new Size(16, 16);

			Bitmap bmpStrip = new Bitmap(imageStream);

			imageList.Images.AddStrip(bmpStrip);

			// Magenta pixels in the strip are treated as transparent when the images are drawn.
			imageList.TransparentColor = Color.Magenta;

			return imageList;
		}

		#endregion

		#region CALPOLESTR helper methods

		/// <summary>
		/// Allocs a <see cref="CALPOLESTR"/> instance to pass to the native COM code.
		/// </summary>
		public static CALPOLESTR CreateCALPOLESTR(IList<string> strings)
		{
			CALPOLESTR pathStrings = new CALPOLESTR();
			// A null or empty list leaves cElems at 0 and pElems at zero, so nothing is allocated
			// and nothing needs freeing.
			if(strings != null && strings.Count > 0)
			{
				pathStrings.cElems = (uint)strings.Count;
				int nativeStringSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr));
				// One pointer-sized slot per string: with 3 strings on a 64-bit process this
				// allocates 24 bytes. The caller owns this block and each string written into it,
				// and must free them with the task allocator.
				pathStrings.pElems = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(strings.Count * nativeStringSize);
				IntPtr pIter = pathStrings.pElems;
				IntPtr nativeString;
				foreach(string str in strings)
				{
					// Each string gets its own task-memory copy; the array only stores the pointer
					// to it.
					nativeString = Marshal.StringToCoTaskMemUni(str);
					Marshal.WriteIntPtr(pIter, nativeString);
					// The cursor is advanced through a 64-bit value so the address arithmetic does
					// not overflow on a 64-bit process.
					pIter = new IntPtr(pIter.ToInt64() + nativeStringSize);
				}
			}
			return pathStrings;
		}

		#endregion

		#region CADWORD helper methods
		/// <summary>
		/// Allocs a <see cref="CADWORD"/> instance to pass to the native COM code.
		/// </summary>
		public static CADWORD CreateCADWORD(IList<tagVsSccFilesFlags> flags)
		{
			CADWORD cadWord = new CADWORD();
			// A null or empty list yields an empty CADWORD with no allocation.
			if(flags != null && flags.Count > 0)
			{
				cadWord.cElems = (uint)flags.Count;
				// Each flag is written as a 4-byte DWORD; 3 flags take 12 bytes. The caller owns
				// and must free the block.
				int nativeWordSize = Marshal.SizeOf(typeof(uint));
				cadWord.pElems = Marshal.AllocCoTaskMem(flags.Count * nativeWordSize);
				IntPtr pIter = cadWord.pElems;
				foreach(tagVsSccFilesFlags flag in flags)
				{
					Marshal.WriteInt32(pIter, (int)flag);
					pIter = new IntPtr(pIter.ToInt64() + nativeWordSize);
				}
			}
			return cadWord;
		}

		#endregion

		#region Scope helper methods

		public static uint RegisterFindScope(IServiceProvider site, IVsFindScope scope)
		{
			IVsRegisterFindScope piLocal = (IVsRegisterFindScope)site.GetService(typeof(IVsRegisterFindScope));

			uint result;

			piLocal.RegisterFindScope(scope, out result);

			return result;
		}

		public static void UnregisterFindScope(IServiceProvider site, uint cookie)
		{
			IVsRegisterFindScope piLocal = (IVsRegisterFindScope)site.GetService(typeof(IVsRegisterFindScope));

			piLocal.UnRegisterFindScope(cookie);
		}

		#endregion

		#region Ui util functions

		public static bool IsVisualStudioInDesignMode(IServiceProvider site)
		{
			IVsMonitorSelection monitorSelection = (IVsMonitorSelection)site.GetService(typeof(IVsMonitorSelection));

			uint pdwCmdUICookie;
			// Get the ui context cookie for the DesignMode context
			Guid designMode = VsConstants.UICONTEXT_DesignMode;
			VsUtilities.ThrowOnFailure(monitorSelection.GetCmdUIContextCookie(ref designMode, out pdwCmdUICookie));

			int pfActive;
			// Now see if that context is active.
			VsUtilities.ThrowOnFailure(monitorSelection.IsCmdUIContextActive(pdwCmdUICookie, out pfActive));
			// Any non-zero value means the context is active.
			return (pfActive != 0);
		}

		#endregion

		#region Error handling functions

		public static string TracePropertyId(__VSHPROPID id)
		{
			return TracePropertyId((int)id);
		}

		/// <summary>
		/// Utility method to trace a property id constant name.
		/// </summary>
		/// <param name="id">The property id.</param>
		/// <returns>The property id name.</returns>
		public static string TracePropertyId(int id)
		{
			// First try the project context
			__VSHPROPID prjid = (__VSHPROPID)id;
			// This value is checked by hand before the general lookup, so it is always reported
			// under this exact name.
			if(prjid == __VSHPROPID.VSHPROPID_Parent)
				return "VSHPROPID_Parent";
			if(Enum.IsDefined(typeof(__VSHPROPID), prjid))
				return prjid.ToString();
			// Now fallback to other contexts
			__VSHPROPID2 id2 = (__VSHPROPID2)id;
			if(Enum.IsDefined(typeof(__VSHPROPID2), id2))
				return id2.ToString();
			// Ids defined in neither earlier enum are formatted as this third enum, which prints
			// the bare number when it has no name.
			__VSHPROPID3 id3 = (__VSHPROPID3)id;
			return id3.ToString();
		}

		/// <summary>
		/// Determines if the specified result is a failure.
		/// </summary>
		/// <param name="hr">The result to test.</param>
		/// <returns>true if result is a failure; otherwise, false.</returns>
		public static bool Failed(int hr)
		{
			// An HRESULT is a failure only when its severity bit is set, which makes it negative
			// as an int; S_FALSE (1) counts as success.
			return (hr < 0);
		}

		/// <summary>
		/// Determines if the specified result is a success.
		/// </summary>
		/// <param name="hr">The result to test.</param>
		/// <returns>true if result is a success; otherwise, false.</returns>
		public static bool Succeeded(int hr)
		{
			return (hr >= 0);
		}

		/// <summary>
		/// Checks if result is a failure then get the corresponding exception.
		/// </summary>
		/// <param name="hr">The HRESULT to test.</param>
		/// <param name="expectedHrFailures">A <see cref="System.Int32"/> array used to specified expected HRESULT failures.</param>
		/// <returns>The specified HRESULT.</returns>
		public static int ThrowOnFailure(int hr, params int[] expectedHrFailures)
		{
			if(Failed(hr))
			{
				// Failures listed in expectedHrFailures are returned to the caller instead of
				// thrown; success codes never throw.
				if(expectedHrFailures == null || System.Array.IndexOf(expectedHrFailures, hr) < 0)
				{
					// The failure is reported to the exception handler before it is thrown, so it
					// is logged whichever throw path runs next.
					GalreTo.Runtime.Diagnostics.ExceptionHandler.HandleException(Marshal.GetExceptionForHR(hr));

					// With a debugger attached the exception is built straight from the HRESULT;
					// otherwise the shell error handler does the throwing.
					if(System.Diagnostics.Debugger.IsAttached)
					{
						Marshal.ThrowExceptionForHR(hr);
					}
					else
					{
						Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(hr, expectedHrFailures);
					}
				}
			}
			return hr;
		}

		#endregion

		#region Message box functions

		/// <summary>
		/// Displays a message box that is an error and include a standard message associated with the specified file name.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="fileName">The file name.</param>
		public static void ShowFileErrorMessageBox(IServiceProvider site, string fileName)
		{
			ShowErrorMessageBox(site, "The item '" + fileName + "' does not exist in the project directory. It may have been moved, renamed or deleted.");
		}

		/// <summary>
		/// Displays a message box that has an OK button with default message that is an error.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="message">The message.</param>
		public static void ShowErrorMessageBox(IServiceProvider site, string message)
		{
			ShowErrorMessageBox(site, "Error", message); 
		}

		/// <summary>
		/// Displays a message box that has an OK button with a specify message and title and that is an error.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="title">The title.</param>
		/// <param name="exception">The exception.</param>
		public static void ShowErrorMessageBox(IServiceProvider site, string title, Exception exception)
		{
			ShowErrorMessageBox(site, title, GalreToRuntimeException.GetAllMessages(exception));
		}

		/// <summary>
		/// Displays a message box that has an OK button with a specify message and title and that is an error.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <returns>A value indicating the button that the user has choosen.</returns>
		public static int ShowErrorMessageBox(IServiceProvider site, string title, string message)
		{
			return VsShellUtilities.ShowMessageBox(site, message, title, OLEMSGICON.OLEMSGICON_CRITICAL, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
		}

		/// <summary>
		/// Displays a message box that has a Yes and No button with a specify message in the active window as the owner and that is a question.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="message">The message.</param>
		/// <returns>A value indicating the button that the user has choosen.</returns>
		public static int ShowQuestionMessageBox(IServiceProvider site, string message)
		{
			return ShowQuestionMessageBox(site, null, message);
		}

		/// <summary>
		/// Displays a message box that has a Yes and No button with a specify message and that is a question.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <returns>A value indicating the button that the user has choosen.</returns>
		public static int ShowQuestionMessageBox(IServiceProvider site, string title, string message)
		{
			return VsShellUtilities.ShowMessageBox(site, message, title, OLEMSGICON.OLEMSGICON_NOICON, OLEMSGBUTTON.OLEMSGBUTTON_YESNO, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
		}

		/// <summary>
		/// Displays a message box in the active window as the owner informational message.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="message">The message.</param>
		/// <returns>A value indicating the button that the user has choosen.</returns>
		public static int ShowInfoMessageBox(IServiceProvider site, string message)
		{
			return ShowInfoMessageBox(site, null, message);
		}

		/// <summary>
		/// Displays a message box with a specify message and title and that is a information.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <returns>A value indicating the button that the user has choosen.</returns>
		public static int ShowInfoMessageBox(IServiceProvider site, string title, string message)
		{
			return VsShellUtilities.ShowMessageBox(site, message, title, OLEMSGICON.OLEMSGICON_INFO, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
		}

		/// <summary>
		/// Displays a message box that has an OK and Cancel button with a specify message and title and that is a warning.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <returns>
		/// True if the user choosed OK.
		/// </returns>
		public static bool ShowWarningMessageBox(IServiceProvider site, string title, string message)
		{
			// Only OK returns true; Cancel or closing the box returns false.
			return VsShellUtilities.ShowMessageBox(site, message, title, OLEMSGICON.OLEMSGICON_WARNING, OLEMSGBUTTON.OLEMSGBUTTON_OKCANCEL, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST) == IDOK;
		}

		#endregion

		#region Automation model helper functions

		public static void SuppressUI(IServiceProvider site, System.Threading.ThreadStart action)
		{
			IVsExtensibility3 extensibility = (IVsExtensibility3)site.GetService(typeof(IVsExtensibility));

			// Set the global property to disable any UIs.
			extensibility.SetSuppressUI(true);

			try
			{
				action.Invoke();
			}
			finally
			{
				// Re enable UIs.
				extensibility.SetSuppressUI(false);
			}
		}

		/// <summary>
		/// Determines whether the shell is currently running within an automation function.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <returns>
		/// true if the shell is currently within an automation function; otherwise, false.
		/// </returns>
		public static bool IsInAutomationFunction(IServiceProvider site)
		{
			IVsExtensibility3 extensibility = (IVsExtensibility3)site.GetService(typeof(IVsExtensibility));

			int isInAutomationFunction;

			VsUtilities.ThrowOnFailure(extensibility.IsInAutomationFunction(out isInAutomationFunction));

			return (isInAutomationFunction != 0);
		}

		#endregion

		#region Shell function helper methods

		/// <summary>
		/// Refreshes the property browser in the Visual Studio IDE.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		public static void RefreshPropertyBrowser(IServiceProvider site)
		{
			IVsUIShell shell = (IVsUIShell)site.GetService(typeof(SVsUIShell));

			ThrowOnFailure(shell.RefreshPropertyBrowser(0));
		}

		#endregion

		#region File and directory helper methods

		/// <summary>
		/// Determine if two paths are equals by doing a simple comparison or by using the uri if the path is fully qualified.
		/// </summary>
		/// <param name="file1">The first path.</param>
		/// <param name="file2">The second path.</param>
		/// <returns>True if the two paths are equals.</returns>
		public static bool IsSamePath(string file1, string file2)
		{
			// Two null or empty paths are equal; an empty path never equals a non-empty one.
			if(String.IsNullOrEmpty(file1))
				return String.IsNullOrEmpty(file2);

			try
			{
				Uri uri1;
				Uri uri2;
				// Only absolute paths are compared as URIs; a relative path falls through and the
				// method returns false even when the strings match.
				if(Uri.TryCreate(file1, UriKind.Absolute, out uri1) && Uri.TryCreate(file2, UriKind.Absolute, out uri2))
				{
					// File URIs are compared by local path ignoring case, so "C:\A\b.txt" and
					// "c:\a\B.TXT" are equal; other URIs must match exactly as strings.
					if(uri1 != null && uri1.IsFile && uri2 != null && uri2.IsFile)
						return (0 == String.Compare(uri1.LocalPath, uri2.LocalPath, StringComparison.OrdinalIgnoreCase));
					else
						return (file1 == file2);
				}
			}
			catch(UriFormatException ex)
			{
				Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Exception " + ex.Message);
			}
			return false;
		}

		#endregion

		#region Handle selection functions

		public static void ShowProperties(Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider, object obj)
		{
			ShowProperties(new ServiceProvider(provider), null, obj);
		}

		public static void ShowProperties(GalreTo.Model.Project project, IVsWindowFrame frame, object obj)
		{
			object opaques;
			frame.GetProperty((int)__VSFPROPID.VSFPROPID_SPFrame, out opaques);
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)opaques;
			ShowProperties(new ServiceProvider(provider), project, obj);
		}

		public static void RemoveSelection(IServiceProvider provider)
		{
			if(provider == null)
				throw new ArgumentNullException("provider");

			IVsMonitorSelection selection = provider.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;

			if(selection == null)
				return;

			uint ppHier;

			IntPtr ppSC;

			IVsMultiItemSelect ppMIS;

			IntPtr ppCtx;

			selection.GetCurrentSelection(out ppSC, out ppHier, out ppMIS, out ppCtx);

			if(ppCtx == IntPtr.Zero)
				return;

			ISelectionContainer container = Marshal.GetObjectForIUnknown(ppCtx) as ISelectionContainer;

			if(container == null)
				return;

			// Selecting zero objects clears the current selection in the active container.
			object[] objs = new object[0];

			container.SelectObjects(0, objs, 0);
		}

		public static object GetSelection(IServiceProvider provider)
		{
			if(provider == null)
				throw new ArgumentNullException("provider");

			IVsMonitorSelection selection = provider.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;

			if(selection == null)
				return null;

			uint ppHier;

			IntPtr ppSC;

			IVsMultiItemSelect ppMIS;

			IntPtr ppCtx;

			selection.GetCurrentSelection(out ppSC, out ppHier, out ppMIS, out ppCtx);

			if(ppCtx == IntPtr.Zero)
				return null;

			ISelectionContainer container = Marshal.GetObjectForIUnknown(ppCtx) as ISelectionContainer;

			if(container == null)
				return null;

			uint count;

			// The flag 2 asks the container for the selected objects only, and only the first of
			// them is returned.
			container.CountObjects(2, out count);

			if(count == 0)
				return null;

			object[] objs = new object[1];

			container.GetObjects(2, 1, objs);

			return objs[0];
		}

		public static void ShowProperties(IServiceProvider provider, IMultiNodeSelector selector, object obj)
		{
			if(provider == null)
				throw new ArgumentNullException("provider");

			ITrackSelection trackSelection = provider.GetService(typeof(ITrackSelection)) as ITrackSelection;

			if(trackSelection == null)
				return;

			Microsoft.VisualStudio.Shell.SelectionContainer selectionContainer = new Microsoft.VisualStudio.Shell.SelectionContainer();

			List<object> objs = new List<object>();

			IEnumerable enumerable = obj as IEnumerable;

			// A string is itself enumerable, so it is excluded here to keep it one selected object
			// rather than a list of characters.
			if(enumerable != null && !(obj is string))
			{
				foreach(object o in enumerable)
				{
					if(o != null)
						objs.Add(o);
				}
			}
			else if(obj != null)
			{
				objs.Add(obj);
			}

			selectionContainer.SelectedObjects = objs;

			List<object> selectableObjects = new List<object>();

			ICollection collection = (selector != null ? selector.GetSelectableNodes(obj) : null);

			if(collection != null)
			{
				foreach(object o in collection)
				{
					// Nodes already selected are not added again to the selectable list.
					if(o != null && !objs.Contains(o))
						selectableObjects.Add(o);
				}
			}

			// The original argument is always appended as selectable, even when it is a collection
			// or null.
			selectableObjects.Add(obj);

			selectionContainer.SelectableObjects = selectableObjects;

			trackSelection.OnSelectChange(selectionContainer);
		}

		#endregion

		#region Document functions

		/// <summary>
		/// Renames a document.
		/// </summary>
		/// <param name="site">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="oldName">The old name.</param>
		/// <param name="newName">The new name.</param>
		/// <param name="newItemId">The ID of the new item.</param>
		public static void RenameDocument(IServiceProvider site, string oldName, string newName, uint newItemId)
		{
			// Renaming to the same name does nothing and does not touch the document table.
			if(oldName == newName)
				return;

			IVsRunningDocumentTable table = (IVsRunningDocumentTable)site.GetService(typeof(SVsRunningDocumentTable));

			IVsHierarchy hier;

			uint itemID;

			IntPtr docData;

			uint cookie;

			// RDT_NoLock finds the document without adding a lock, but the returned doc data
			// pointer still holds a reference that the finally below releases.
			ThrowOnFailure(table.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, oldName, out hier, out itemID, out docData, out cookie));

			// A document that is not open has no doc data, so there is nothing to rename in the
			// table.
			if(docData != IntPtr.Zero)
			{
				try
				{
					IntPtr unkHier = Marshal.GetIUnknownForObject(hier);

					Guid guidHier = typeof(IVsHierarchy).GUID;

					IntPtr ppHier;

					// The table expects an IVsHierarchy pointer, so the hierarchy is queried for
					// that interface; both this pointer and the IUnknown are released after the
					// call.
					Marshal.QueryInterface(unkHier, ref guidHier, out ppHier);

					try
					{
						ThrowOnFailure(table.RenameDocument(oldName, newName, ppHier, newItemId));
					}
					finally
					{
						if(ppHier != IntPtr.Zero)
							Marshal.Release(ppHier);

						if(unkHier != IntPtr.Zero)
							Marshal.Release(unkHier);
					}
				}
				finally
				{
					Marshal.Release(docData);
				}
			}
		}

		#endregion

		#region Registry helper methods

		/// <summary>
		/// Instantiates a Visual Studio class using the ILocalRegistry service.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> object.</param>
		/// <param name="clsid">The object class identifier (CLSID) of the object to create.</param>
		/// <returns>A generic object.</returns>
		public static T CreateInstance<T>(IServiceProvider serviceProvider, Guid clsid) where T : class
		{
			T native;
			ILocalRegistry local = VsUtilities.GetService<ILocalRegistry>(serviceProvider);

			if(local == null)
				return default(T);

			IntPtr unkNative;
			Guid iid = NativeMethods.IID_IUnknown;

			// The object is created as IUnknown and then wrapped; the raw reference is released
			// once the managed wrapper holds its own.
			local.CreateInstance(clsid, null, ref iid, 1, out unkNative);

			try
			{
				native = Marshal.GetObjectForIUnknown(unkNative) as T;
			}
			finally
			{
				if(unkNative != IntPtr.Zero)
					Marshal.Release(unkNative);
			}

			return native;
		}

		/// <summary>
		/// Instantiates a Visual Studio class using the ILocalRegistry service and prepare the new instance with it's site.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> object.</param>
		/// <param name="clsid">The object class identifier (CLSID) of the object to create.</param>
		/// <returns>A generic object.</returns>
		public static T CreateSitedInstance<T>(IServiceProvider serviceProvider, Guid clsid) where T : class
		{
			T native = VsUtilities.CreateInstance<T>(serviceProvider, clsid);

			// Initialize it with it's site.
			if(native != null)
			{
				IObjectWithSite siteObject = native as IObjectWithSite;
				Microsoft.VisualStudio.OLE.Interop.IServiceProvider innerServiceProvider = VsUtilities.GetService<Microsoft.VisualStudio.OLE.Interop.IServiceProvider>(serviceProvider);

				// An instance that cannot be sited, or a provider with no OLE service provider,
				// yields null rather than an unsited object.
				if(siteObject != null && innerServiceProvider != null)
				{
					siteObject.SetSite(innerServiceProvider);
				}
				else
				{
					native = null;
				}
			}

			return native;
		}

		/// <summary>
		/// Instantiates a Visual Studio class using the ILocalRegistry service and prepare the new instance with it's site.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="serviceProvider">An <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="clsid">The object class identifier (CLSID) of the object to create.</param>
		/// <returns>A generic object.</returns>
		public static T CreateSitedInstance<T>(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, Guid clsid) where T : class
		{
			return VsUtilities.CreateSitedInstance<T>(new ServiceProvider(serviceProvider), clsid);
		}

		/// <summary>
		/// Gets a service of a generic type from a service provider.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> object.</param>
		/// <returns>The service if available; otherwise null.</returns>
		public static T GetService<T>(IServiceProvider serviceProvider) where T : class
		{
			return serviceProvider.GetService(typeof(T)) as T;
		}

		#endregion

		#region Properties helper methods

		/// <summary>
		/// Gets a property of a generic type from a hierarchy.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="hierarchy">The project hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		/// <param name="propId">The property id.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>A generic object.</returns>
		public static Guid GetProperty(IVsHierarchy hierarchy, uint itemId, __VSHPROPID propId, Guid defaultValue)
		{
			if(hierarchy == null)
				throw new ArgumentNullException("hierarchy");

			Guid propCommon;

			int hr = hierarchy.GetGuidProperty(itemId, (int)propId, out propCommon);

			// Any failing HRESULT returns the default; a success such as S_FALSE still returns the
			// value read.
			if(hr < 0)
				return defaultValue;

			return propCommon;
		}

		/// <summary>
		/// Gets a property of a generic type from the window frame.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="window">The window frame.</param>
		/// <param name="propId">The frame property id.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>A generic object.</returns>
		public static T GetProperty<T>(IVsWindowFrame window, __VSFPROPID propId, T defaultValue)
		{
			if(window == null)
				throw new ArgumentNullException("window");

			object propCommon;

			int hr = window.GetProperty((int)propId, out propCommon);

			if(hr < 0)
				return defaultValue;

			return ConvertUtilities.ChangeType<T>(propCommon, defaultValue);
		}

		/// <summary>
		/// Gets a property of a generic type from the hierarchy item.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="hierarchy">The project hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		/// <param name="propId">The project item property id.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>A generic object.</returns>
		public static T GetProperty<T>(IVsHierarchy hierarchy, uint itemId, __VSHPROPID propId, T defaultValue)
		{
			if(hierarchy == null)
				throw new ArgumentNullException("hierarchy");

			object propCommon;

			int hr = hierarchy.GetProperty(itemId, (int)propId, out propCommon);

			if(hr < 0)
				return defaultValue;

			return ConvertUtilities.ChangeType<T>(propCommon, defaultValue);
		}

		/// <summary>
		/// Gets a property of a generic type from the set of item properties.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="properties">The set of item properties.</param>
		/// <param name="name">The property name.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>A generic object.</returns>
		public static T GetProperty<T>(EnvDTE.Properties properties, string name, T defaultValue)
		{
			if(properties == null)
				return defaultValue;

			try
			{
				return ConvertUtilities.ChangeType<T>(properties.Item(name), defaultValue);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Converts a semicolon delimited list of guids to an array of System.Guid
		/// </summary>
		/// <param name="guidList">The list of guids.</param>
		/// <returns>An array of System.Guid</returns>
		public static Guid[] GuidsArrayFromSemicolonDelimitedStringOfGuids(string guidList)
		{
			if(guidList == null)
				return null;

			List<Guid> guids = new List<Guid>();

			// Split the string on semicolon.
			string[] stringGuids = guidList.Split(';');

			foreach(string stringGuid in stringGuids)
			{
				// Empty parts are skipped, so "a;;b;" gives two guids; a part that is not a valid
				// guid throws.
				if(!String.IsNullOrEmpty(stringGuid))
				{
					// Add to the list of guids.
					guids.Add(new Guid(stringGuid.Trim(VsUtilities.curlyBraces)));
				}
			}

			return guids.ToArray();
		}

		/// <summary>
		/// Gets the icon from the hierarchy item.
		/// </summary>
		/// <param name="hierarchy">The project hierarchy.</param>
		/// <param name="itemid">The item id.</param>
		public static Icon GetIcon(IVsHierarchy hierarchy, uint itemid)
		{
			object value;

			// The direct icon handle is tried first; only when that property call does not return
			// S_OK is the root image list plus the item's icon index used instead.
			int hr = hierarchy.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_IconHandle, out value);

			if(hr == VsConstants.S_OK)
			{
				// The handle can come back boxed as IntPtr, int or long depending on the
				// hierarchy, so each shape is unwrapped; any other shape returns null.
				if(value is IntPtr)
				{
					return Icon.FromHandle((IntPtr)value);
				}
				else if(value is int)
				{
					return Icon.FromHandle(new System.IntPtr((int)value));
				}
				else if(value is long)
				{
					return Icon.FromHandle(new System.IntPtr((long)value));
				}
			}
			else
			{
				/* If the IconHandle property was not supported, we may have an icon index. */

				// First, get the imagelist handle from the root item.
				hr = hierarchy.GetProperty(VsConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out value);

				if(hr == VsConstants.S_OK && value != null)
				{
					// Convert the handle to a .NET Image List.
					using(ImageList imageList = GetImageList(value))
					{
						// Next get the icon index.
						hr = hierarchy.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_IconIndex, out value);

						if(hr == VsConstants.S_OK && value is int)
						{
							// Only an index inside the converted list is used; any other value, or
							// a list that is null because the native list was empty, falls through
							// to return null.
							int iconIndex = (int)value;
							if(iconIndex >= 0 && iconIndex < imageList.Images.Count)
							{
								using(Image image = imageList.Images[iconIndex] as Bitmap)
								{
									if(image != null)
									{
										// The icon is built from a new HICON taken from the
										// bitmap, so it stays valid after the using blocks dispose
										// the image list and the bitmap.
										return Icon.FromHandle(((Bitmap)image).GetHicon());
									}
								}
							}
						}
					}
				}
			}

			return null;
		}

		#endregion

		#region IVsUIShellOpenDocument helper methods

		public static void OpenStandardEditorAndNavigateToLineAndColumn(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, IVsUIHierarchy hierarchy, string mkDocument, int lineNumber, int colNumber)
		{
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "mkDocument:" + mkDocument + " lineNumber:" + lineNumber + " colNumber:" + colNumber);
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));
			IVsRunningDocumentTable docTable = (IVsRunningDocumentTable)provider.GetService(typeof(SVsRunningDocumentTable));
			IVsTextManager txtMgr = (IVsTextManager)provider.GetService(typeof(VsTextManagerClass));

			Guid logicalView = Guid.Empty;
			IVsHierarchy itemHierarchy;
			uint itemID;
			IntPtr docDataExisting;
			uint cookie;
			// The existing doc data, if any, is passed to the editor so the open copy is reused
			// instead of loaded again.
			int hr = docTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, mkDocument, out itemHierarchy, out itemID, out docDataExisting, out cookie);
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument hr:" + hr.ToString("x8") + " mkDocument:" + mkDocument + " hier ->" + itemHierarchy + " id -> " + itemID + " -> docData:" + docDataExisting + " cookie:" + cookie);

			ThrowOnFailure(hr);

			// The caption is read using the document table's item id but the caller's hierarchy.
			string caption = VsUtilities.GetProperty<string>(hierarchy, itemID, __VSHPROPID.VSHPROPID_Caption, null);
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Caption:" + caption);

			try
			{
				IVsWindowFrame frame;
				__VSOSEFLAGS flags = __VSOSEFLAGS.OSE_ChooseBestStdEditor;
				hr = docShell.OpenStandardEditor((uint)flags, mkDocument, ref logicalView, caption, hierarchy, itemID, docDataExisting, serviceProvider, out frame);
				// S_FALSE and a cancelled save prompt are accepted, so a cancelled open goes on
				// with a null frame.
				ThrowOnFailure(hr, VsConstants.S_OK, VsConstants.S_FALSE, VsConstants.OLE_E_PROMPTSAVECANCELLED);
				
				// A null frame means the document may already be open elsewhere, so the open frame
				// is looked up and shown instead.
				if(frame == null)
				{
					// This item is already open
					frame = VsUtilities.IsDocumentOpen(serviceProvider, mkDocument);
				}

				if(frame != null)
				{
					hr = frame.Show();

					Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Show hr:" + hr.ToString("X8"));

					object data;

					frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out data);

					VsTextBuffer buffer = data as VsTextBuffer;

					// Some doc data only exposes the text buffer through a provider, so that path
					// is tried when the data is not a buffer itself.
					if(buffer == null)
					{
						Microsoft.VisualStudio.Shell.Interop.IVsTextBufferProvider bufferProvider = data as Microsoft.VisualStudio.Shell.Interop.IVsTextBufferProvider;

						if(bufferProvider != null)
						{
							IVsTextLines lines;

							ThrowOnFailure(bufferProvider.GetTextBuffer(out lines));
							
							buffer = lines as VsTextBuffer;

							if(buffer == null)
							{
								// Could not get the text buffer from the document data.
								return;
							}
						}
					}
					// Callers pass 1-based line and column numbers; the text manager is 0-based,
					// so line 10, column 1 goes to 9, 0.
					hr = txtMgr.NavigateToLineAndColumn(buffer, ref logicalView, lineNumber - 1, colNumber - 1, lineNumber - 1, colNumber - 1);

					Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "NavigateToLineAndColumn hr:" + hr.ToString("X8"));
				}
			}
			finally
			{
				// The reference on the existing doc data is released whatever happens while
				// opening.
				if(docDataExisting != IntPtr.Zero)
					Marshal.Release(docDataExisting);
			}
		}

		/// <summary>
		/// Opens an editor programmatically.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="mkDocument">Moniker to the absolute path of the file to open, or of the virtual file.</param>
		/// <param name="id">The ID of the item.</param>
		/// <param name="openWith">A flag indicating if we need to open the document with the Open With dialog.</param>
		/// <param name="logicalView">A unique identifier of the logical view to use to open the file.</param>
		public static void OpenStandardEditor(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, IVsUIHierarchy hierarchy, string mkDocument, uint id, bool openWith, Guid logicalView)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));
			IVsRunningDocumentTable docTable = (IVsRunningDocumentTable)provider.GetService(typeof(SVsRunningDocumentTable));

			IVsHierarchy itemHierarchy;
			uint itemID;
			IntPtr docDataExisting;
			uint cookie;

			// Lock the document so no one can Reload it from underneath us.
			int hr = docTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, mkDocument, out itemHierarchy, out itemID, out docDataExisting, out cookie);
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument hr:" + hr.ToString("x8") + " mkDocument:" + mkDocument + " hier ->" + itemHierarchy + " id -> " + itemID + " -> docData:" + docDataExisting + " cookie:" + cookie);

			ThrowOnFailure(hr);

			string caption = VsUtilities.GetProperty<string>(hierarchy, id, __VSHPROPID.VSHPROPID_Caption, null);
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Caption:" + caption);

			try
			{
				IVsWindowFrame frame;

				// Decide to open the document using openWith or not
				__VSOSEFLAGS flags;
				if(openWith)
					flags = __VSOSEFLAGS.OSE_UseOpenWithDialog;
				else
					flags = __VSOSEFLAGS.OSE_ChooseBestStdEditor;

				hr = docShell.OpenStandardEditor((uint)flags, mkDocument, ref logicalView, caption, hierarchy, id, docDataExisting, serviceProvider, out frame);
				ThrowOnFailure(hr, VsConstants.S_OK, VsConstants.S_FALSE, VsConstants.OLE_E_PROMPTSAVECANCELLED);
				Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "OpenStandardEditor flags=" + flags + " hr:" + hr.ToString("X8"));

				if(frame != null)
				{
					hr = frame.Show();
					Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Show frame:" + frame + " hr:" + hr.ToString("X8"));
				}
			}
			finally
			{
				if(docDataExisting != IntPtr.Zero)
					Marshal.Release(docDataExisting);
			}
		}

		/// <summary>
		/// Determine if a document is already opened.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		/// <param name="url">The url of the document.</param>
		/// <returns>The corresponding frame if the document is already opened; otherwise null</returns>
		public static IVsWindowFrame IsDocumentOpen(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string url)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));

			Guid logicalView = Guid.Empty;
			IVsUIHierarchy hierarchy;
			uint[] itemId = new uint[1];
			IVsWindowFrame frame;

			// First see if it is open
			try
			{
				int isOpen;
				VsUtilities.ThrowOnFailure(docShell.IsDocumentOpen(null, 0, url, ref logicalView, 0, out hierarchy, itemId, out frame, out isOpen));
			}
			catch(ObjectDisposedException)
			{
				return null;
			}

			return frame;
		}

		/// <summary>
		/// Opens an editor programmatically.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The ID of the item.</param>
		/// <param name="url">Moniker to the absolute path of the file to open, or of the virtual file.</param>
		/// <param name="editorType">A reference to the CLSID of the editor factory for this operation.</param>
		/// <param name="logicalViewType">A reference to a GUID representing the logical view to be used when opening the editor window</param>
		/// <param name="openEditorHandler">A delegate used when the frame has been created for the document.</param>
		public static void OpenEditor(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, IVsUIHierarchy hierarchy, uint itemId, string url, Guid editorType, Guid logicalViewType, OnOpenEditorHandler openEditorHandler)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));
			IVsRunningDocumentTable docTable = (IVsRunningDocumentTable)provider.GetService(typeof(SVsRunningDocumentTable));

			// Map the logical view to a physical view
			string physicalView;
			// The physical view must be known before the document is opened, because
			// OpenSpecificEditor takes it instead of the logical view.
			VsUtilities.ThrowOnFailure(docShell.MapLogicalView(ref editorType, ref logicalViewType, out physicalView));

			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument Url:'" + url + "' physicalView:'" + physicalView + "'");

			IVsHierarchy itemHierarchy;
			uint itemID;
			IntPtr docDataExisting;
			uint cookie;

			// Lock the document so no one can Reload it from underneath us.
			VsUtilities.ThrowOnFailure(docTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, url, out itemHierarchy, out itemID, out docDataExisting, out cookie));

			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument url:" + url + " -> data:" + docDataExisting + " cookie:" + cookie);

			string caption = VsUtilities.GetProperty<string>(hierarchy, itemId, __VSHPROPID.VSHPROPID_Caption, null);

			try
			{
				Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "OpenSpecificEditor itemId:" + itemId + " editorType:" + editorType + " view:" + physicalView + " caption:" + caption + " hierarchy:" + hierarchy);

				IVsWindowFrame frame;

				VsUtilities.ThrowOnFailure(docShell.OpenSpecificEditor(0, url, ref editorType, physicalView, ref logicalViewType, caption, hierarchy, itemId, docDataExisting, serviceProvider, out frame));

				if(frame != null)
				{
					// The handler runs before the frame is shown, so it can prepare the frame
					// first.
					if(openEditorHandler != null)
						openEditorHandler.Invoke(editorType, logicalViewType, frame);

					int hr = frame.Show();

					Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Show hr:" + hr);
					VsUtilities.ThrowOnFailure(hr);
				}
			}
			finally
			{
				if(docDataExisting != IntPtr.Zero)
					Marshal.Release(docDataExisting);
			}
		}

		/// <summary>
		/// Closes an editor programmatically.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="url">The url of the document.</param>
		/// <param name="flags">The frame close flags.</param>
		/// <returns>true if the document was opened; otherwise, false.</returns>
		public static bool CloseEditor(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string url, __FRAMECLOSE flags)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));
			IVsRunningDocumentTable docTable = (IVsRunningDocumentTable)provider.GetService(typeof(SVsRunningDocumentTable));

			IVsHierarchy itemHierarchy;
			uint itemID;
			IntPtr docDataExisting;
			uint cookie;

			// Flags 0 asks for no lock, like RDT_NoLock elsewhere; only the doc data reference is
			// taken and it is released at once.
			int hr = docTable.FindAndLockDocument(0, url, out itemHierarchy, out itemID, out docDataExisting, out cookie);

			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument hr:0x" + hr.ToString("X8") + " data:" + docDataExisting + " cookie:" + cookie + " Url:'" + url + "'");

			// No doc data means the document is not open, so false is returned and nothing is
			// closed.
			if(docDataExisting == IntPtr.Zero)
			{
				Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Not opened");
				return false;
			}
			Marshal.Release(docDataExisting);

			IVsRunningDocumentTable2 docTable2 = (IVsRunningDocumentTable2)docTable;

			// The document is closed by its table cookie; the result is only traced, and true is
			// returned even when the close fails.
			hr = docTable2.CloseDocuments((uint)flags, null, cookie);

			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "CloseDocuments hr:0x" + hr.ToString("X8") + " Url:'" + url + "'");
			
			return true;
		}

		#endregion

		#region IVsUIShellOpenDocument Frame methods

		/// <summary>
		/// Opens an editor for a project item programmatically using the default physical view from the logical view.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="mkDocument">An absolute path to a file or a virtual moniker.</param>
		/// <param name="editorType">A reference to the CLSID of the editor factory for this operation.</param>
		/// <returns>A reference to the frame.</returns>
		public static IVsWindowFrame OpenEditorViaProject(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string mkDocument, Guid editorType)
		{
			return OpenEditorViaProject(serviceProvider, mkDocument, editorType, VsConstants.LOGVIEWID_Primary);
		}

		/// <summary>
		/// Opens an editor programmatically using the XML edtior.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="mkDocument">An absolute path to a file or a virtual moniker.</param>
		/// <returns>A reference to the frame.</returns>
		public static IVsWindowFrame OpenXmlEditor(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string mkDocument)
		{
			Guid GUID_Editor_XML = new Guid("{fa3cd31e-987b-443a-9b81-186104e8dac1}");

			return OpenEditor(serviceProvider, mkDocument, GUID_Editor_XML, VsConstants.LOGVIEWID_Primary);
		}

		/// <summary>
		/// Opens an editor programmatically using editors GUIDs.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="mkDocument">An absolute path to a file or a virtual moniker.</param>
		/// <param name="editorType">A reference to the CLSID of the editor factory for this operation.</param>
		/// <param name="logicalViewType">A reference to a GUID representing the logical view to be used when opening the editor window</param>
		/// <returns>A reference to the frame.</returns>
		public static IVsWindowFrame OpenEditor(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string mkDocument, Guid editorType, Guid logicalViewType)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));

			string physicalViewType;

			docShell.MapLogicalView(ref editorType, ref logicalViewType, out physicalViewType);

			uint itemId;
			IVsWindowFrame frame;
			IVsUIHierarchy uiHierarchy;
			// The flag 1 is the open flag used with the named constant in OpenEditorViaProject;
			// the HRESULTs here are not checked.
			docShell.OpenDocumentViaProjectWithSpecific(mkDocument, 0x00000001, ref editorType, physicalViewType, ref logicalViewType, out serviceProvider, out uiHierarchy, out itemId, out frame);

			if(frame != null)
			{
				frame.Show();
			}

			return frame;
		}

		/// <summary>
		/// Opens an editor for a project item programmatically.
		/// </summary>
		/// <param name="serviceProvider">A <see cref="Microsoft.VisualStudio.OLE.Interop.IServiceProvider"/> object.</param>
		/// <param name="mkDocument">An absolute path to a file or a virtual moniker.</param>
		/// <param name="editorType">A reference to the CLSID of the editor factory for this operation.</param>
		/// <param name="logicalViewType">The type of a logical view to use when opening the editor.</param>
		/// <returns>A reference to the frame.</returns>
		public static IVsWindowFrame OpenEditorViaProject(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, string mkDocument, Guid editorType, Guid logicalViewType)
		{
			IServiceProvider provider = new ServiceProvider(serviceProvider);
			IVsUIShellOpenDocument docShell = (IVsUIShellOpenDocument)provider.GetService(typeof(SVsUIShellOpenDocument));
			IVsRunningDocumentTable docTable = (IVsRunningDocumentTable)provider.GetService(typeof(SVsRunningDocumentTable));

			string physicalView;
			VsUtilities.ThrowOnFailure(docShell.MapLogicalView(ref editorType, ref logicalViewType, out physicalView));
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument mkDocument:'" + mkDocument + "'");
			IVsHierarchy itemHierarchy;
			uint itemID;
			IntPtr docDataExisting;
			uint cookie;
			VsUtilities.ThrowOnFailure(docTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, mkDocument, out itemHierarchy, out itemID, out docDataExisting, out cookie));
			Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "FindAndLockDocument mkDocument:" + mkDocument + " hier ->" + itemHierarchy + " id -> " + itemID + " -> data:" + docDataExisting + " cookie:" + cookie);

			try
			{
				IVsUIHierarchy hier;
				IVsWindowFrame frame;

				VsUtilities.ThrowOnFailure(docShell.OpenDocumentViaProjectWithSpecific(mkDocument, (uint)__VSSPECIFICEDITORFLAGS.VSSPECIFICEDITOR_DoOpen, ref editorType, physicalView, ref logicalViewType, out serviceProvider, out hier, out itemID, out frame));

				if(frame != null)
				{
					int hr = frame.Show();
					Tracer.TraceRanges.Trace((TraceLevel)TraceRanges.CommandExecution, "Show hr:" + hr);
				}

				return frame;
			}
			finally
			{
				if(docDataExisting != IntPtr.Zero)
					Marshal.Release(docDataExisting);
			}
		}

		/// <summary>
		/// Do some action within the frame context. First get the original ReadOnly state and
		/// then set the document to not ReadOnly.
		/// </summary>
		/// <param name="frame">The window frame.</param>
		/// <param name="action">The action to do.</param>
		public static void DoEvenIfReadOnly(IVsWindowFrame frame, Action<IVsWindowFrame> action)
		{
			if(action == null)
				throw new ArgumentNullException("action");

			// A writable document runs the action directly, so it is never switched to read-only
			// afterwards.
			if(!IsReadOnly(frame))
			{
				action(frame);
			}
			else
			{
				// Make the document writable.
				SetReadOnly(frame, false);

				try
				{
					action(frame);
				}
				finally
				{
					// Set the document back to the original ReadOnly status.
					SetReadOnly(frame, true);
				}
			}
		}

		#region IVsPersistDocData2 helper methods

		/// <summary>
		/// Determines whether the data document in the specified frame can be changed by the user.
		/// </summary>
		/// <param name="frame">The window frame.</param>
		/// <returns>
		/// true if the data document cannot be changed by the user; otherwise, false.
		/// </returns>
		public static bool IsReadOnly(IVsWindowFrame frame)
		{
			// A null frame or one without persistable doc data counts as read-only.
			if(frame == null)
				return true;
			object docData = VsUtilities.GetProperty<object>(frame, __VSFPROPID.VSFPROPID_DocData, null);

			IVsPersistDocData2 doc = docData as IVsPersistDocData2;

			if(doc == null)
				return true;

			int readOnly;

			doc.IsDocDataReadOnly(out readOnly);

			return (readOnly != 0);
		}

		/// <summary>
		/// Sets the data document to read-only.
		/// </summary>
		/// <param name="frame">The window frame.</param>
		public static void SetReadOnly(IVsWindowFrame frame)
		{
			SetReadOnly(frame, true);
		}

		/// <summary>
		/// Sets the data document to read-only or not.
		/// </summary>
		/// <param name="frame">The window frame.</param>
		/// <param name="ro">A flag.</param>
		public static void SetReadOnly(IVsWindowFrame frame, bool ro)
		{
			if(frame == null)
				return;

			object docData = VsUtilities.GetProperty<object>(frame, __VSFPROPID.VSFPROPID_DocData, null);

			IVsPersistDocData2 doc = docData as IVsPersistDocData2;

			if(doc != null)
				doc.SetDocDataReadOnly(ro ? 1 : 0);
		}

		#endregion

		#endregion

		#region IVsUIShellOpenDocument GetItemState helper methods

		/// <summary>
		/// Gets the state of a hierarchy item.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		public static __VSHIERARCHYITEMSTATE GetItemState(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId)
		{
			// Passing all bits set asks for every state flag.
			return GetItemState(service, hierarchy, itemId, unchecked((__VSHIERARCHYITEMSTATE)(-1)));
		}

		/// <summary>
		/// Gets the state of a hierarchy item.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		/// <param name="stateFlags">A value that says which state flags are set.</param>
		/// <returns></returns>
		public static __VSHIERARCHYITEMSTATE GetItemState(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId, __VSHIERARCHYITEMSTATE stateFlags)
		{
			IVsUIHierarchyWindow hierarchyWindow = GetSolutionExplorerUIHierarchyWindow(service);
			// A missing Solution Explorer or a failed call gives no state flags instead of
			// throwing.
			if(hierarchyWindow == null)
				return 0;
			uint pdwState;
			if(Failed(hierarchyWindow.GetItemState(hierarchy, itemId, (uint)stateFlags, out pdwState)))
				return 0;
			return (__VSHIERARCHYITEMSTATE)pdwState;
		}

		/// <summary>
		/// Expand and select an hierarchy item.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		public static void SelectItem(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId)
		{
			IVsUIHierarchyWindow hierarchyWindow = GetSolutionExplorerUIHierarchyWindow(service);

			if(hierarchyWindow != null)
			{
				// Parents are expanded first so the item is visible before it is selected.
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_ExpandParentsToShowItem);
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_SelectItem);
			}
		}

		/// <summary>
		/// Expand a hierarchy item.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		public static void ExpandItem(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId)
		{
			IVsUIHierarchyWindow hierarchyWindow = VsUtilities.GetSolutionExplorerUIHierarchyWindow(service);

			if(hierarchyWindow != null)
			{
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_ExpandFolder);
			}
		}

		/// <summary>
		/// Collapse a hierarchy item.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		public static void CollapseItem(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId)
		{
			IVsUIHierarchyWindow hierarchyWindow = VsUtilities.GetSolutionExplorerUIHierarchyWindow(service);

			if(hierarchyWindow != null)
			{
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_CollapseFolder);
			}
		}

		/// <summary>
		/// Select a hierarchy item and edit its label.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <param name="itemId">The item id.</param>
		public static void EditItemLabel(IServiceProvider service, IVsUIHierarchy hierarchy, uint itemId)
		{
			IVsUIHierarchyWindow hierarchyWindow = VsUtilities.GetSolutionExplorerUIHierarchyWindow(service);

			if(hierarchyWindow != null)
			{
				// The item is selected before label editing starts on it.
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_SelectItem);
				hierarchyWindow.ExpandItem(hierarchy, itemId, EXPANDFLAGS.EXPF_EditItemLabel);
			}
		}

		#endregion

		#region Window helper methods

		/// <summary>
		/// Gets the last active view of a window frame.
		/// </summary>
		/// <param name="frame">The frame.</param>
		/// <returns></returns>
		public static IVsTextView GetLastActiveView(IVsWindowFrame frame)
		{
			if(frame == null)
				return null;

			object view;

			VsUtilities.ThrowOnFailure(frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out view));

			IVsTextView textView = view as IVsTextView;

			if(textView != null)
				return textView;

			IVsCodeWindow codeWindow = view as IVsCodeWindow;

			if(codeWindow == null)
				return null;

			codeWindow.GetLastActiveView(out textView);

			return textView;
		}

		#endregion

		#region IVsUIShell and IVsWindowFrame helper methods

		public static readonly Guid SolutionExplorer = new Guid("{3AE79031-E1BC-11D0-8F78-00A0C9110057}");

		/// <summary>
		/// Gets the IVsWindowFrame for the Solution Explorer.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <returns>An <see cref="IVsWindowFrame"/> object.</returns>
		public static IVsWindowFrame GetSolutionExplorerWindowFrame(IServiceProvider service)
		{
			IVsUIShell uiShell = (IVsUIShell)service.GetService(typeof(SVsUIShell));

			IVsWindowFrame frame;

			Guid solutionExplorer = SolutionExplorer;

			uiShell.FindToolWindow(0, ref solutionExplorer, out frame);

			return frame;
		}

		/// <summary>
		/// Gets the IVsUIHierarchyWindow for the Solution Explorer.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <returns>An <see cref="IVsUIHierarchyWindow"/> object.</returns>
		public static IVsUIHierarchyWindow GetSolutionExplorerUIHierarchyWindow(IServiceProvider service)
		{
			return GetUIHierarchyWindow(service, VsUtilities.SolutionExplorer);
		}

		/// <summary>
		/// Gets the IVsUIHierarchyWindow for a persistence slot Solution Explorer.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="persistenceSlot">The persistence slot.</param>
		/// <returns>An <see cref="IVsUIHierarchyWindow"/> object.</returns>
		public static IVsUIHierarchyWindow GetUIHierarchyWindow(IServiceProvider service, Guid persistenceSlot)
		{
			IVsUIShell uiShell = (IVsUIShell)service.GetService(typeof(SVsUIShell));

			IVsWindowFrame frame;

			uiShell.FindToolWindow(0, ref persistenceSlot, out frame);

			if(frame == null)
				return null;

			object view;

			frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out view);

			return view as IVsUIHierarchyWindow;
		}

		#endregion

		#region Command Window helper methods

		/// <summary>
		/// Executes the specified command.
		/// </summary>
		/// <param name="service">A <see cref="IServiceProvider"/> object.</param>
		/// <param name="text">The command to be executed and any arguments to the command.</param>
		public static void ExecuteCommand(IServiceProvider service, string text)
		{
			IVsCommandWindow commandWindow = (IVsCommandWindow)service.GetService(typeof(SVsCommandWindow));

			commandWindow.ExecuteCommand(text);
		}

		#endregion

		#region Solution related helper methods

		/// <summary>
		/// Gets all loaded hierarchies within a solution.
		/// </summary>
		/// <param name="solution">The solution object.</param>
		/// <returns>An enumerable of <see cref="IVsHierarchy"/> object.</returns>
		public static IEnumerable<IVsHierarchy> GetProjectsInSolution(IVsSolution solution)
		{
			return GetProjectsInSolution(solution, __VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION);
		}

		/// <summary>
		/// Gets the specific projects in solution.
		/// </summary>
		/// <param name="solution">The solution object.</param>
		/// <param name="flags">A combination of the following enumeration to specify which projects to enumerate.</param>
		/// <returns>An enumerable of <see cref="IVsHierarchy"/> object.</returns>
		public static IEnumerable<IVsHierarchy> GetProjectsInSolution(IVsSolution solution, __VSENUMPROJFLAGS flags)
		{
			if(solution != null)
			{
				Guid guid = Guid.Empty;

				IEnumHierarchies enumHierarchies;

				VsUtilities.ThrowOnFailure(solution.GetProjectEnum((uint)flags, ref guid, out enumHierarchies));

				if(enumHierarchies != null)
				{
					IVsHierarchy[] hierarchy = new IVsHierarchy[1];

					uint fetched;

					// The enumeration stops at the first result other than S_OK or when nothing
					// was fetched.
					while(enumHierarchies.Next(1, hierarchy, out fetched) == VsConstants.S_OK && fetched == 1)
					{
						if(hierarchy.Length > 0 && hierarchy[0] != null)
						{
							yield return hierarchy[0];
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the DTE project reference corresponding to a hierarchy.
		/// </summary>
		/// <param name="hierarchy">The hierarchy.</param>
		/// <returns>A <see cref="EnvDTE.Project"/> object; otherwise null.</returns>
		public static EnvDTE.Project GetDTEProject(IVsHierarchy hierarchy)
		{
			if(hierarchy == null)
				throw new ArgumentNullException("hierarchy");

			object opaqueProject;

			int hr = hierarchy.GetProperty(VsConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out opaqueProject);

			// Only S_OK yields a project; the cast throws if the extension object is not a DTE
			// project.
			if(hr == VsConstants.S_OK)
				return (EnvDTE.Project)opaqueProject;

			return null;
		}

		#endregion

		#region Guild management

		/// <summary>
		/// Creates a semicolon delimited list of guids from a list.
		/// </summary>
		/// <param name="guids">The guid list.</param>
		/// <returns>A semicolon delimited list of guids as string.</returns>
		public static string CreateSemicolonDelimitedListOfStringFromGuids(Guid[] guids)
		{
			// A null or empty array gives null, not an empty string.
			if(guids == null || guids.Length == 0)
				return null;

			StringBuilder sb = new StringBuilder();

			foreach(Guid guid in guids)
			{
				if(sb.Length > 0)
					sb.Append(";");

				// The "B" format wraps each guid in braces, which the parser above accepts.
				sb.Append(guid.ToString("B"));
			}

			return sb.ToString();
		}

		#endregion

		#region IVsWebBrowsingService helper methods

		public static IVsWindowFrame Navigate(IServiceProvider service, string caption, string url)
		{
			IVsWebBrowsingService webBrowsingService = (IVsWebBrowsingService)service.GetService(typeof(SVsWebBrowsingService));

			Guid rguidOwnerKey = Guid.Empty;

			IVsWebBrowser webBrowser;

			IVsWindowFrame windowFrame;

			// The flag value is passed as given to the browsing service; a failure throws before
			// the frame is used.
			ThrowOnFailure(webBrowsingService.CreateWebBrowser(0x0C060400, ref rguidOwnerKey, caption, url, null, out webBrowser, out windowFrame));

			windowFrame.Show();

			return windowFrame;
		}

		#endregion
	}
}
#pragma warning restore 1057
