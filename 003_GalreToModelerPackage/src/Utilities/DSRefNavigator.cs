/*
 * Loads a serialized data source reference from a .NET stream into a COM IDSRefConsumer object,
 * then reads connection and table details from that object's node tree. The constructor copies the
 * stream into unmanaged memory and builds an OLE stream over it. It then asks OLE to recreate the
 * object and keeps only the runtime wrapper in _consumer. Each query property walks the tree
 * through ChildNodes, breadth first from the root handle, and tests each node's type flags.
 * Callers construct the object, read its properties, and then call Dispose, which releases the COM
 * object.
 */
#define DEBUGTRACE

using System;

using System.Collections.Generic;
using System.IO;

using System.Diagnostics.CodeAnalysis;

using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.Interop;

using GalreTo.Modeler.Diagnostics;

using GalreTo.Model;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Utilities
{
    class DSRefNavigator : IDisposable
    {
        /// <summary>
        /// Fixed provider ids, in the same form as the value ProviderId returns, so callers can
        /// compare the two.
        /// </summary>
        public static readonly Guid SqlServerDataProvider = new Guid("91510608-8809-4020-8897-FBA057E22D54");
        public static readonly Guid OracleDataProvider = new Guid("8F5C5018-AE09-42cf-B2CC-2CCCC7CFC2BB");
        public static readonly Guid OleDBDataProvider = new Guid("7F041D59-D76A-44ed-9AA2-FBF6B0548B80");
        public static readonly Guid OdbcDataProvider = new Guid("C3D4F4CE-2C48-4381-B4D6-34FA50C51C86");
        public static readonly Guid SqlCEDataProvider = new Guid("7C602B5B-ACCB-4acd-9DC0-CA66388C1533");

        public const string DataSourceReferenceFormat = "CF_DSREF";
        /// <summary>
        /// Handle zero stands for the root when passed to the consumer, and a zero handle returned
        /// by the consumer ends a sibling chain.
        /// </summary>
        static readonly IntPtr RootNode = IntPtr.Zero;

        IDSRefConsumer _consumer;

        [DllImport("ole32.dll", SetLastError = false)]
        static extern int CreateStreamOnHGlobal(IntPtr ptr, bool delete, ref IntPtr stream);

        [DllImport("ole32.dll", SetLastError = false)]
        static extern int OleLoadFromStream(IntPtr stream, byte[] iid, ref IntPtr obj);

        /// <summary>
        /// The whole stream is read from position zero, whatever its current position. A failing
        /// HRESULT throws out of the constructor after the finally block has freed what was
        /// allocated.
        /// </summary>
        public DSRefNavigator(Stream data)
        {
            _consumer = null;

            IntPtr pDSRef = IntPtr.Zero;
            IntPtr pStream = IntPtr.Zero;
            IntPtr pData = IntPtr.Zero;

            try
            {
                byte[] tData = new byte[data.Length];
                data.Seek(0, SeekOrigin.Begin);
                data.Read(tData, 0, tData.Length);
                
                pData = Marshal.AllocHGlobal(tData.Length);
                Marshal.Copy(tData, 0, pData, tData.Length);
                // With delete set to false the OLE stream does not own pData, so the finally block
                // frees it itself.
                int hr = CreateStreamOnHGlobal(pData, false, ref pStream);
                Marshal.ThrowExceptionForHR(hr);
                
                hr = OleLoadFromStream(pStream, typeof(IDSRefConsumer).GUID.ToByteArray(), ref pDSRef);
                Marshal.ThrowExceptionForHR(hr);
                
                // The runtime wrapper holds its own reference, so the raw pointer can be released
                // below. If the object lacks the interface, the cast leaves _consumer null.
                _consumer = Marshal.GetObjectForIUnknown(pDSRef) as IDSRefConsumer;
            }
            finally
            {
                if (pDSRef != IntPtr.Zero)
                    Marshal.Release(pDSRef);
           
                // The stream is released before the HGlobal block it reads from is freed.
                if (pStream != IntPtr.Zero)
                    Marshal.Release(pStream);
            
                if (pData != IntPtr.Zero)
                    Marshal.FreeHGlobal(pData);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_consumer != null)
            {
                Marshal.ReleaseComObject(_consumer);
                _consumer = null;
            }
        }

        #endregion

        public bool ContainsOnlyTables
        {
            get
            {
                if (_consumer != null)
                {
                    try
                    {
                        // Only the root node's type is checked. The result is true when its flags
                        // include the table bit, and false when there is no consumer or the call
                        // throws.
                        __DSREFTYPE type = _consumer.GetType(DSRefNavigator.RootNode);
                        return ((type & __DSREFTYPE.DSREFTYPE_TABLE) == __DSREFTYPE.DSREFTYPE_TABLE);
                    }
                    catch
                    { }
                }

                return false;
            }
        }

        public Guid ProviderId
        {
            get
            {
                // The first connection node in breadth-first order wins. Its provider property
                // comes back as a string and is parsed into a Guid; Guid.Empty means no connection
                // node was found.
                foreach (IntPtr child in ChildNodes)
                {
                    __DSREFTYPE type = _consumer.GetType(child);
                    if ((type & __DSREFTYPE.DSREFTYPE_CONNECTION) == __DSREFTYPE.DSREFTYPE_CONNECTION)
                    {
                        Guid id = new Guid("B30985D6-6BBB-45f2-9AB8-371664F03270"); 
                        return new Guid((string)_consumer.GetProperty(child, ref id));
                    }
                }

                return Guid.Empty;
            }
        }

        public string DataSource
        {
            get
            {
                foreach (IntPtr child in ChildNodes)
                {
                    __DSREFTYPE type = _consumer.GetType(child);
                    // A node must carry both the connection and the reference bits. The first
                    // match's name is returned, or null if the walk finds none.
                    if ((type & __DSREFTYPE.DSREFTYPE_CONNECTION) == __DSREFTYPE.DSREFTYPE_CONNECTION 
                        && (type & __DSREFTYPE.DSREFTYPE_REFERENCE) == __DSREFTYPE.DSREFTYPE_REFERENCE)
                    {
                        return _consumer.GetName(child);
                    }
                }

                return null;
            }
        }

        public IEnumerable<string> Tables
        {
            get
            {
                foreach (IntPtr child in ChildNodes)
                {
                    __DSREFTYPE type = _consumer.GetType(child);
                    if ((type & __DSREFTYPE.DSREFTYPE_TABLE) == __DSREFTYPE.DSREFTYPE_TABLE
                        && (type & __DSREFTYPE.DSREFTYPE_REFERENCE) == __DSREFTYPE.DSREFTYPE_REFERENCE)
                    {
                        // A non-null owner gives a bracketed two-part name: owner dbo and table
                        // Orders yield [dbo].[Orders]. Otherwise the bare table name is yielded.
                        // Evaluation is lazy, so each enumeration walks the tree again.
                        string owner = ConvertUtilities.Nullify(_consumer.GetOwner(child), true);

                        if (owner != null)
                        {
                            yield return String.Concat("[", owner, "].[", _consumer.GetName(child), "]");
                            continue;
                        }
                        
                        yield return _consumer.GetName(child);
                    }
                }
            }
        }

        IEnumerable<IntPtr> ChildNodes
        {
            get
            {
                // Breadth-first walk: each dequeued node's children are yielded in sibling order
                // and queued, so their own children are visited later. The root itself is never
                // yielded.
                Queue<IntPtr> parents = new Queue<IntPtr>();
                parents.Enqueue(RootNode);

                while (parents.Count > 0)
                {
                    IntPtr parent = parents.Dequeue();
                    IntPtr child = _consumer.GetFirstChildNode(parent);
                    while (child != IntPtr.Zero)
                    {
                        yield return child;

                        parents.Enqueue(child);
                        child = _consumer.GetNextSiblingNode(child);
                    }
                }
            }
        }

    }
}
