using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace GalreTo.Runtime.Diagnostics
{
    /// <summary>
    /// Allows direct access to the Dx Diagnostics Container
    /// </summary>
    /// <remarks>
    /// See http://blogs.msdn.com/b/chuckw/archive/2010/09/16/revisiting-dxdiag-api.aspx for possible values
    /// </remarks>
    public sealed partial class DxDiagContainer
    {
        /// <summary>
        /// A well-known constant for DirectX 9 SDK.
        /// </summary>
        private const int DXDIAG_DX9_SDK_VERSION = 111;

        /// <summary>
        /// The COM interface that implements the functionality.
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/bb173567(VS.85).aspx
        /// </remarks>
        [ComImport]
        [Guid("7D0F462F-4064-4862-BC7F-933E5058C10F")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDxDiagContainer
        {
            /// <summary>
            /// With PreserveSig, each method returns its HRESULT instead of throwing, and callers
            /// treat 0 as success.
            /// </summary>
            [PreserveSig()]
            int GetNumberOfChildContainers(out int pdwCount);

            [PreserveSig()]
            int EnumChildContainerNames(int dwIndex, [In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszContainer, int cchContainer);

            [PreserveSig()]
            int GetChildContainer([MarshalAs(UnmanagedType.LPWStr)] string pwszContainer, out IDxDiagContainer ppInstance);

            [PreserveSig()]
            int GetNumberOfProps(out int pdwCount);

            [PreserveSig()]
            int EnumPropNames(int dwIndex, [In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszPropName, int cchPropName);

            [PreserveSig()]
            int GetProp([MarshalAs(UnmanagedType.LPWStr)] string pwszPropName, out object pvarProp);
        }

        /// <summary>
        /// Dx diag init parameters struct.
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/bb173569(VS.85).aspx
        /// </remarks>
        private struct DXDIAG_INIT_PARAMS
        {
            public int dwSize;
            public int dwDxDiagHeaderVersion;

            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL, which keeps the struct layout at the native size.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bAllowWHQLChecks;

            public IntPtr pReserved;
        };

        /// <summary>
        /// The COM interface that implements the functionality. 
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/bb173563(VS.85).aspx
        /// </remarks>
        [ComImport]
        [Guid("9C6B4CB0-23F8-49CC-A3ED-45A55000A6D2")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDxDiagProvider
        {
            [PreserveSig()]
            int Initialize(ref DXDIAG_INIT_PARAMS pParams);

            [PreserveSig()]
            int GetRootContainer(out IDxDiagContainer ppInstance);
        }

        private IDxDiagContainer _container;

        private DxDiagContainer(IDxDiagContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Every call builds and initializes a new provider, so each read of Root or SystemInfo
        /// walks DxDiag from scratch. Returns null when initialization fails or no root container
        /// comes back.
        /// </summary>
        private static DxDiagContainer GetRoot()
        {
            IDxDiagContainer container = null;
            IDxDiagProvider provider = (IDxDiagProvider)new DxDiagProvider();
            // The fields left at their defaults are bAllowWHQLChecks = false and pReserved = zero.
            DXDIAG_INIT_PARAMS diagParams = new DXDIAG_INIT_PARAMS();
            // The provider needs dwSize to hold the unmanaged size of the struct: 16 bytes in a
            // 32-bit process, and 24 in a 64-bit one (three 4-byte fields, 4 bytes of padding,
            // then an 8-byte pointer).
            diagParams.dwSize = Marshal.SizeOf(diagParams);
            diagParams.dwDxDiagHeaderVersion = DXDIAG_DX9_SDK_VERSION;
            int hr = provider.Initialize(ref diagParams);
            if (hr == 0)
            {
                // The HRESULT here is not read. A failed call leaves container null, and the check
                // below handles that.
                provider.GetRootContainer(out container);
            }
            if (container == null)
            {
                return null;
            }

            return new DxDiagContainer(container);
        }

        /// <summary>
        /// Gets the root container.
        /// </summary>
        /// <value>
        /// The root container.
        /// </value>
        public static DxDiagContainer Root
        {
            get
            {
                return GetRoot();
            }
        }

        /// <summary>
        /// Gets the system information container.
        /// </summary>
        /// <value>
        /// The system information container.
        /// </value>
        public static DxDiagContainer SystemInfo
        {
            get
            {
                if (Root == null)
                {
                    return null;
                }

                // Returns null if the root cannot be obtained or the child is not found.
                return Root.GetChildContainer("DxDiag_SystemInfo");
            }
        }

        /// <summary>
        /// Gets the children containers count.
        /// </summary>
        /// <value>
        /// The children containers count.
        /// </value>
        public int ChildContainersCount
        {
            get
            {
                int count;
                _container.GetNumberOfChildContainers(out count);
                return count;
            }
        }
        /// <summary>
        /// Gets the child container.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public DxDiagContainer GetChildContainer(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            IDxDiagContainer child;
            // The HRESULT is not read. An unknown name leaves child null, and that is returned as
            // null.
            _container.GetChildContainer(name, out child);
            if (child == null)
            {
                return null;
            }

            return new DxDiagContainer(child);
        }

        /// <summary>
        /// Gets the children containers names.
        /// </summary>
        /// <value>
        /// The children containers names.
        /// </value>
        public IEnumerable<string> ChildContainersNames
        {
            get
            {
                int childCount = ChildContainersCount;
                for (int index = 0; index < childCount; index++)
                {
                    // The capacity of 256 characters is passed as the buffer length, and that
                    // length includes the terminator.
                    StringBuilder sb = new StringBuilder(256);
                    _container.EnumChildContainerNames(index, sb, sb.Capacity);

                    string name = sb.ToString();
                    // Empty names are skipped, so fewer names than ChildContainersCount can be
                    // yielded.
                    if (!string.IsNullOrEmpty(name))
                    {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the properties count.
        /// </summary>
        /// <value>
        /// The properties count.
        /// </value>
        public int PropertiesCount
        {
            get
            {
                int count;
                _container.GetNumberOfProps(out count);
                return count;
            }
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public object GetPropertyValue(string name)
        {
            object value;
            _container.GetProp(name, out value);
            return value;
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public T GetPropertyValue<T>(string name, T defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            object value;
            int error = _container.GetProp(name, out value);
            if (error != 0)
            {
                return defaultValue;
            }

            // defaultValue covers only a failed lookup. A value that cannot be converted to T
            // still throws. The conversion uses the current culture, so ChangeType("4",
            // typeof(int)) gives 4.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Tries the get property value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool TryGetPropertyValue(string name, out object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // value is meaningful only when this returns true.
            int error = _container.GetProp(name, out value);
            return error == 0;
        }

        /// <summary>
        /// Gets the properties names.
        /// </summary>
        /// <value>
        /// The properties names.
        /// </value>
        public IEnumerable<string> PropertiesNames
        {
            get
            {
                int propCount = PropertiesCount;
                for (int index = 0; index < propCount; index++)
                {
                    StringBuilder sb = new StringBuilder(256);
                    _container.EnumPropNames(index, sb, sb.Capacity);

                    string name = sb.ToString();
                    // Empty names are skipped, so fewer names than PropertiesCount can be yielded.
                    if (!string.IsNullOrEmpty(name))
                    {
                        yield return name;
                    }
                }
            }
        }
    }
}

namespace GalreTo.Runtime.Diagnostics
{
    /// <summary>
    /// The DirectX diagnostic provider COM class (Windows only).
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("A65B8071-3BFE-4213-9A5B-491DA4461CA7")]
    internal class DxDiagProvider
    {
    }
}
