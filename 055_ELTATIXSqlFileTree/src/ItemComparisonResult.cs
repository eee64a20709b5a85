/*
 * Compares two Item records field by field and reports a separate changed flag for each field.
 * Compare does the comparison and treats a null string as equal to an empty one. CompareItems
 * fetches the local and server copies of one path and passes both to Compare, so the result shows
 * which fields differ between the two sides.
 */
using System;

namespace ELTATIX.SqlFileTree
{
    /// <summary>
    /// Each flag starts false and is set only by Compare, so a flag that is true means that field
    /// differs between the two items.
    /// </summary>
    public class ItemComparisonResult
    {
        public bool IsPrefixChanged { get; set; } = false;
        public bool IsKeyChanged { get; set; } = false;
        public bool IsOrigNameChanged { get; set; } = false;
        public bool IsDirChanged { get; set; } = false;
        public bool IsLockedChanged { get; set; } = false;
        public bool IsBytesChanged { get; set; } = false;
        public bool IsGuidChanged { get; set; } = false;
        public bool IsVersionChanged { get; set; } = false;
        public bool IsLastModifiedUtcChanged { get; set; } = false;
        public bool IsAuthorIdChanged { get; set; } = false;
        public bool IsAuthorNameChanged { get; set; } = false;
        public bool IsAuthorTelChanged { get; set; } = false;
        public bool IsLockUserIdChanged { get; set; } = false;
        public bool IsLockUserNameChanged { get; set; } = false;
        public bool IsLockUserTelChanged { get; set; } = false;
        public bool IsLockModifiedUtcChanged { get; set; } = false;
        public bool IsMD5Changed { get; set; } = false;

        /// <summary>
        /// Throws ArgumentNullException if either item is null, so callers must supply two existing
        /// records.
        /// </summary>
        public static ItemComparisonResult Compare(Item item1, Item item2)
        {
            if (item1 == null) { throw new ArgumentNullException("item1"); }
            if (item2 == null) { throw new ArgumentNullException("item2"); }

            // String fields are compared with null treated as empty, so prefix null against ""
            // counts as unchanged. For the nullable timestamps, both null counts as unchanged, one
            // null and one set counts as changed, and two set values are compared directly. For
            // example, last_modified_utc null against any value gives true. is_dir, is_locked and
            // bytes are compared with plain inequality.
            var result = new ItemComparisonResult()
            {
                IsPrefixChanged = (item1.prefix ?? "") != (item2.prefix ?? ""),
                IsKeyChanged = (item1.key ?? "") != (item2.key ?? ""),
                IsOrigNameChanged = (item1.orig_name ?? "") != (item2.orig_name ?? ""),
                IsDirChanged = item1.is_dir != item2.is_dir,
                IsLockedChanged = item1.is_locked != item2.is_locked,
                IsBytesChanged = item1.bytes != item2.bytes,
                IsGuidChanged = (item1.guid ?? "") != (item2.guid ?? ""),
                IsVersionChanged = (item1.version ?? "") != (item2.version ?? ""),
                IsLastModifiedUtcChanged = ((item1.last_modified_utc.HasValue == true &&
                        item2.last_modified_utc.HasValue == true &&
                        item1.last_modified_utc.Value != item2.last_modified_utc.Value) ||
                    (item1.last_modified_utc.HasValue != item2.last_modified_utc.HasValue)),
                IsAuthorIdChanged = (item1.author_id ?? "") != (item2.author_id ?? ""),
                IsAuthorNameChanged = (item1.author_name ?? "") != (item2.author_name ?? ""),
                IsAuthorTelChanged = (item1.author_tel ?? "") != (item2.author_tel ?? ""),
                IsLockUserIdChanged = (item1.lock_user_id ?? "") != (item2.lock_user_id ?? ""),
                IsLockUserNameChanged = (item1.lock_user_name ?? "") != (item2.lock_user_name ?? ""),
                IsLockUserTelChanged = (item1.lock_user_tel ?? "") != (item2.lock_user_tel ?? ""),
                IsLockModifiedUtcChanged = ((item1.lock_modified_utc.HasValue == true &&
                        item2.lock_modified_utc.HasValue == true &&
                        item1.lock_modified_utc.Value != item2.lock_modified_utc.Value) ||
                    (item1.lock_modified_utc.HasValue != item2.lock_modified_utc.HasValue)),
                IsMD5Changed = (item1.md5 ?? "") != (item2.md5 ?? ""),
            };

            return result;
        }

        /// <summary>
        /// Looks up the item for fullPath once through the local helper and once through the server
        /// helper, then compares the two. If either lookup returns null, Compare throws
        /// ArgumentNullException instead of returning a result.
        /// </summary>
        public static ItemComparisonResult CompareItems(string fullPath)
        {
            var localItem = SqlFileTreeHelpers.GetLocalItem(fullPath);
            var serverItem = SqlFileTreeHelpers.GetServerItem(fullPath);
            return Compare(localItem, serverItem);
        }
    }
}
