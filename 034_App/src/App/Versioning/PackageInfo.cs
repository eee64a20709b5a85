/*
 * Describes a package with version text, page entries, record keys and a 128-bit mask.
 * SplitEntries partitions Items into SelectedItems and RejectedItems by comparing each entry's
 * Path with one StringTable string. MatchesMask tests whether a record key's bit is set in Mask.
 * The Version property parses VersionText lazily for the comparers, which sort packages by
 * descending version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using App.Pages;
using App.Records;
using SytaRa;
using w;

namespace App.Versioning
{
    internal class PackageInfo : IComparable, IComparable<PackageInfo>
    {
        internal object VersionText;
        internal object Name;
        internal object Context;
        /// <summary>
        /// Holds the parsed Version once parsing succeeds; it stays null while VersionText is empty
        /// or unparsable.
        /// </summary>
        private object _versionCache;
        internal List<PageEntry> Items;
        internal List<RecordKey> Records;
        /// <summary>
        /// SelectedItems and RejectedItems stay null until SplitEntries runs.
        /// </summary>
        internal List<PageEntry> SelectedItems;
        internal List<PageEntry> RejectedItems;
        /// <summary>
        /// Bit set tested by MatchesMask; bit n corresponds to a RecordKey whose Shift is n.
        /// </summary>
        internal Int128 Mask;
        internal bool IsReady;
        internal bool IsInitialized;

        /// <summary>
        /// Replaces both output lists on each call, so repeated calls do not duplicate entries.
        /// Entries whose Path differs from the StringTable string go to SelectedItems and equal
        /// ones go to RejectedItems, each keeping the order of Items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SplitEntries()
        {
            SelectedItems = new List<PageEntry>();
            RejectedItems = new List<PageEntry>();

            foreach (PageEntry item in Items)
            {
                if (!AreStringsEqual(item.Path, StringTable.GetString(9780)))
                {
                    SelectedItems.Add(item);
                    continue;
                }

                RejectedItems.Add(item);
            }
        }

        /// <summary>
        /// True when the key's bit is set in Mask. With Mask = 10 (binary 1010), Shift = 1 gives 2
        /// and 10 &amp; 2 = 2, a match; Shift = 2 gives 4 and 10 &amp; 4 = 0, no match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool MatchesMask(RecordKey key)
        {
            return MaskEquals(BitwiseAnd(Mask, GetRecordMask(key)), GetRecordMask(key));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal bool IsAvailable()
        {
            return true;
        }

        internal Version Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A failed parse is swallowed and retried on the next access. Once a value is
                // cached, later changes to VersionText are not seen.
                if (_versionCache == null && !string.IsNullOrEmpty((string)VersionText))
                {
                    try
                    {
                        _versionCache = new Version((string)VersionText);
                    }
                    catch {}
                }

                return (Version)_versionCache;
            }
        }

        /// <summary>
        /// Puts newer versions first by negating Version.CompareTo, and places packages without a
        /// version before all others. For example, 2.0 against 1.5 compares as 1, which is negated
        /// to -1, so 2.0 sorts ahead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(PackageInfo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (AreVersionsEqual(Version, null))
            {
                if (AreVersionsEqual(GetVersion(other), null))
                {
                    return 0;
                }

                return -1;
            }

            if (AreVersionsEqual(GetVersion(other), null))
            {
                return 1;
            }

            return -CompareVersions(Version, GetVersion(other));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IComparable.CompareTo(object other)
        {
            return CompareTo(other as PackageInfo);
        }

        /// <summary>
        /// Items starts empty, so SplitEntries on a new instance produces two empty lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PackageInfo()
        {
            Items = new List<PageEntry>();
            Records = new List<RecordKey>();
            IsInitialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Boolean AreStringsEqual(Object a, Object b)
        {
            return (string)a == (string)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int128 GetRecordMask(Object o)
        {
            return ((RecordKey)o).ComputeMask();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int128 BitwiseAnd(Int128 left, Int128 right)
        {
            return left & right;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Boolean MaskEquals(Int128 left, Int128 right)
        {
            return left == right;
        }

        /// <summary>
        /// Version's == operator handles null on either side, which the null checks in CompareTo
        /// depend on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Boolean AreVersionsEqual(object a, object b)
        {
            return (Version)a == (Version)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Object GetVersion(Object o)
        {
            return ((PackageInfo)o).Version;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int32 CompareVersions(Object o, Object o2)
        {
            return ((Version)o).CompareTo((Version)o2);
        }
    }
}
