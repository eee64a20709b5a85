using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Model.Persistence;
using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Model.Common;
using GalreTo.Model.Security;
using System.Web.Security;

namespace GalreTo.Model.Security
{
    /// <summary>
    /// Represents a directory user.
    /// </summary>
    public class DirectoryUser : DirectoryEntity
    {
        /// <summary>
        /// Only the profile flag is stored here; every property and method slot stays null until
        /// Check and AddMethods fill it. The flag decides in Check whether the anonymous flag and
        /// the profile data properties are mandatory, and in AddMethods whether any profile method
        /// is built at all.
        /// </summary>
        internal DirectoryUser(Entity entity, bool hasProfile)
            : base(entity)
        {
            this.HasProfile = hasProfile;
        }

        #region Helpers

        /// <summary>
        /// Validates a property that already matched the requested type. A null property is
        /// ignored. A non-persistent property gets one message. A persistent one gets another when
        /// it has no getter, when it has neither a setter nor IsSet, or when IsModel is false. Both
        /// cases hand a CodeFluentException to Project.Throw and nothing is returned, so
        /// CheckPropertyType returns true after this call whatever it reports.
        /// </summary>
        private static void CheckPersistentAndAccessible(Property property)
        {
            if (property == null)
            {
                return;
            }

            // persistent?
            if (!property.IsPersistent)
            {
                Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2357, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name)));
            }
            else if (!property.HasGet || ((!property.HasSet && !property.IsSet) || !property.IsModel))
            {
                Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2763, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name)));
            }
        }

        /// <summary>
        /// Decides whether a property matches a requested CLR type name and UI type, where a null
        /// type name or UIType.None means that criterion is not asked for. With both criteria
        /// absent it returns true at once and skips the accessibility check. With a match it runs
        /// CheckPersistentAndAccessible and returns true. On a mismatch it returns false and, if
        /// throwIfNotFound is set, reports a message chosen by which criteria were given.
        /// </summary>
        internal static bool CheckPropertyType(Property property, string typeName, UIType uiType, bool throwIfNotFound)
        {
            // typed accessor?
            if (typeName != null)
            {
                // The resolved type name is compared, not the declared one. Example: typeName
                // System.String with a property resolving to System.Int32 skips this block and
                // falls through to the not-found part.
                if (Property.GetResolvedClrFullTypeName(property.Project, property) == typeName)
                {
                    // check UI type
                    if (uiType != UIType.None)
                    {
                        if (property.UIType == uiType)
                        {
                            CheckPersistentAndAccessible(property);
                            return true;
                        }
                    }
                    else
                    {
                        CheckPersistentAndAccessible(property);
                        return true;
                    }
                }
            }
            // check UI type
            else if (uiType != UIType.None)
            {
                if (property.UIType == uiType)
                {
                    CheckPersistentAndAccessible(property);
                    return true;
                }
            }
            else
            {
                // Nothing was requested, so any property passes here, without the persistence and
                // accessor checks.
                return true;
            }

            // not found
            if (throwIfNotFound)
            {
                if (typeName != null)
                {
                    // check UI type
                    if (uiType != UIType.None)
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(296, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name, typeName, uiType.ToString())));
                    }
                    else
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2730, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name, typeName)));
                    }
                }
                else
                {
                    if (uiType != UIType.None)
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2835, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name, uiType.ToString())));
                    }
                    else
                    {
                        Project.Throw(property.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3102, System.Reflection.Assembly.GetExecutingAssembly()), property.Entity.Name, property.Name)));
                    }
                }
            }

            // False tells a caller that searches several candidates to keep looking, as the typed
            // name-match loop in GetProperty does.
            return false;
        }

        /// <summary>
        /// Gets the email property of this entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="requiresUniqueEmail"></param>
        /// <param name="throwIfNotFound"></param>
        /// <returns></returns>
        public static Property GetEmailProperty(Entity entity, bool requiresUniqueEmail, bool throwIfNotFound)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // The email is looked up as a string property with a fixed UI type taken from a
            // looked-up number, so in the typed name-match step a string property with another UI
            // type is skipped.
            Property property = GetProperty(entity, SytaRa.License.Handler.GetValue<string>(1278, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, (UIType)SytaRa.License.Handler.GetValue<int>(2907, System.Reflection.Assembly.GetExecutingAssembly()), throwIfNotFound);

            // Uniqueness is verified only when requested and when the property's entity has a
            // table; without a table the property is returned unchecked.
            if (requiresUniqueEmail && property != null && property.Entity != null && property.Entity.Table != null)
            {
                bool ok = false;

                foreach (Constraint constraint in property.Entity.Table.Constraints)
                {
                    // Only a unique constraint over exactly this one column counts; a composite
                    // unique constraint that includes the email column does not satisfy the rule.
                    if (constraint.ConstraintType == ConstraintType.Unique && constraint.Columns.Count == 1 && constraint.Columns[0].Property != null && constraint.Columns[0].Property.IsEquivalent(property))
                    {
                        ok = true;
                        break;
                    }
                }

                // Without a matching constraint the property is dropped, so EmailProperty stays
                // null in Check and AddMethods builds no email methods, even when Project.Throw
                // returns.
                if (!ok)
                {
                    if (throwIfNotFound)
                    {
                        Project.Throw(entity.Project, new CodeFluentException(property, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2521, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, property.Name)));
                    }
                    return null;
                }
            }

            return property;
        }

        /// <summary>
        /// Gets the user name property of this entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="throwIfNotFound"></param>
        public static Property GetUserNameProperty(Entity entity, bool throwIfNotFound)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // get user name property
            Property userName = entity.GetDeclaredCollectionKey();

            // The user name is the entity's declared collection key, the same key
            // LoadByUserNameMethod loads by. A missing key or one whose ClrFullTypeName is not
            // System.String yields null. This test reads ClrFullTypeName, while CheckPropertyType
            // uses the resolved type name.
            if (userName == null || userName.ClrFullTypeName != typeof(string).FullName)
            {
                if (throwIfNotFound)
                {
                    Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2784, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name)));
                }
                return null;
            }

            return userName;
        }

        /// <summary>
        /// Gets the user key property of this entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="throwIfNotFound"></param>
        public static Property GetUserKeyProperty(Entity entity, bool throwIfNotFound)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // Key properties are gathered recursively and copied into a list so they can be
            // counted and indexed.
            List<Property> userKeyProperties = new List<Property>(entity.GetAllDeclaredKeyPropertiesRecursively(false));

            // Only a single key that can be a simple key is accepted. Example: a composite key of
            // two properties gives a count of 2 and yields null, and so does an entity with no
            // declared key.
            if (userKeyProperties.Count > 1 || userKeyProperties.Count == 0 || (userKeyProperties.Count == 1 && !userKeyProperties[0].CanBeSimpleKey))
            {
                if (throwIfNotFound)
                {
                    Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(1646, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name)));
                }
                return null;
            }

            return userKeyProperties[0];
        }

        /// <summary>
        /// Gets a property of this entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="name"></param>
        /// <param name="typeName"></param>
        /// <param name="uiType"></param>
        /// <param name="throwIfNotFound"></param>
        /// <returns></returns>
        public static Property GetProperty(Entity entity, string name, string typeName, UIType uiType, bool throwIfNotFound)
        {
            // Passes a null extra text; in C#, appending null to the message string leaves the
            // message unchanged.
            return GetProperty(entity, name, typeName, uiType, throwIfNotFound, null);
        }

        /// <summary>
        /// Gets a property of this entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="name"></param>
        /// <param name="typeName"></param>
        /// <param name="uiType"></param>
        /// <param name="throwIfNotFound"></param>
        /// <param name="extraThrowText"></param>
        /// <returns></returns>
        public static Property GetProperty(Entity entity, string name, string typeName, UIType uiType, bool throwIfNotFound, string extraThrowText)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // The role name is required because it builds the mapping attribute name and is
            // compared against property attributes and property names below.
            if (name == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2802, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // First source: an attribute on the entity element whose name is the role name between
            // a looked-up prefix and suffix. When present, its value names the property to use.
            string propertyName = XmlUtilities.GetAttribute(entity.Element, SytaRa.License.Handler.GetValue<string>(2352, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1729, System.Reflection.Assembly.GetExecutingAssembly()), null as string);

            // by name? (priority over other methods, as the user explicitly said so; may not be "good", but we do what we're told)
            if (propertyName != null)
            {
                var property = entity.Properties[propertyName];

                // An explicit mapping to an unknown property is reported whatever throwIfNotFound
                // says, with extraThrowText appended.
                if (property == null)
                {
                    Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2544, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, propertyName) + extraThrowText));
                    return null;
                }

                // The type check reports a mismatch, but its result is ignored, so the mapped
                // property is returned even if its type or UI type differs.
                CheckPropertyType(property, typeName, uiType, true);
                return property;
            }

            // by name?
            foreach (Property property in entity.Properties)
            {
                // Second source: the first property whose element carries an attribute equal to
                // the role name, ignoring case. A property without the attribute gives null, which
                // never equals the non-null name.
                string s = XmlUtilities.GetAttribute(property.Element, SytaRa.License.Handler.GetValue<string>(1175, System.Reflection.Assembly.GetExecutingAssembly()), null as string);

                if (String.Compare(s, name, true) == 0)
                {
                    // As with the explicit mapping, a type mismatch is reported but the property
                    // is still returned and the search ends here.
                    CheckPropertyType(property, typeName, uiType, true);
                    return property;
                }
            }

            // by name and special purpose behavior?
            foreach (Property property in entity.Properties)
            {
                // Third source: the same attribute read as a DirectoryPropertyType, with a cast of
                // -1 as the default value; only properties whose value differs from None are
                // candidates.
                if (XmlUtilities.GetAttribute<DirectoryPropertyType>(property.Element, SytaRa.License.Handler.GetValue<string>(1175, System.Reflection.Assembly.GetExecutingAssembly()), ((DirectoryPropertyType)(-1))) != DirectoryPropertyType.None)
                {
                    // The property's own name must match the role name, ignoring case under the
                    // current culture.
                    if (String.Compare(name, property.Name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        // Here the type check runs without reporting, so a candidate of the wrong
                        // type is skipped and the loop tries the next one.
                        if (CheckPropertyType(property, typeName, uiType, false))
                        {
                            return property;
                        }
                    }
                }
            }

            // not found
            if (throwIfNotFound)
            {
                // Nothing matched in any source. The messages mirror CheckPropertyType's but name
                // the entity and the requested role, and each has extraThrowText appended so Check
                // can say why the role was required.
                if (typeName != null)
                {
                    if (uiType != UIType.None)
                    {
                        Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(296, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, name, typeName, uiType.ToString()) + extraThrowText));
                    }
                    else
                    {
                        Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2730, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, name, typeName) + extraThrowText));
                    }
                }
                else
                {
                    if (uiType != UIType.None)
                    {
                        Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2835, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, name, uiType.ToString()) + extraThrowText));
                    }
                    else
                    {
                        Project.Throw(entity.Project, new CodeFluentException(entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3102, System.Reflection.Assembly.GetExecutingAssembly()), entity.Name, name) + extraThrowText));
                    }
                }
            }

            // Null is returned when nothing matched, and also after a report if Project.Throw
            // returns.
            return null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the load method to get a user by his user name.
        /// </summary>
        [DefaultValue(" ")]
        [Browsable(true)]
        [DesignDefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [PersistenceModel(AlsoString = false)]
        public Method LoadByUserNameMethod
        {
            get
            {
                // User names are the collection key (see GetUserNameProperty), so loading by user
                // name reuses the entity's load-by-collection-key method and AddMethods generates
                // none for it.
                return Entity.LoadByCollectionKeyMethod;
            }
        }

        /// <summary>
        /// Set by AddMethods only when Check resolved EmailProperty; otherwise it stays null.
        /// </summary>
        private Method _loadByEmailMethod;

        /// <summary>
        /// Gets the load method to get a user by his email.
        /// </summary>
        public Method LoadByEmailMethod
        {
            get
            {
                return _loadByEmailMethod;
            }
            private set
            {
                _loadByEmailMethod = value;
            }
        }

        /// <summary>
        /// Built together with the load-by-email method from the same email property, and null
        /// under the same condition.
        /// </summary>
        private Method _findByEmailMethod;

        /// <summary>
        /// Gets the find method to get a user by his email.
        /// </summary>
        public Method FindByEmailMethod
        {
            get
            {
                return _findByEmailMethod;
            }
            private set
            {
                _findByEmailMethod = value;
            }
        }

        /// <summary>
        /// Set only when both the last activity date and the user key were resolved. It may end up
        /// holding a method the entity already had with the same signature, not the one AddMethods
        /// created.
        /// </summary>
        private Method _countOnlineMethod;

        /// <summary>
        /// Gets a method to count how many users are online.
        /// </summary>
        public Method CountOnlineMethod
        {
            get
            {
                return _countOnlineMethod;
            }
            private set
            {
                _countOnlineMethod = value;
            }
        }

        /// <summary>
        /// Needs only UserNameProperty. No load variant is built beside it because
        /// LoadByUserNameMethod already covers that lookup.
        /// </summary>
        private Method _findByUserNameMethod;

        /// <summary>
        /// Gets a method to find users by providing a user name.
        /// </summary>
        public Method FindByUserNameMethod
        {
            get
            {
                return _findByUserNameMethod;
            }
            private set
            {
                _findByUserNameMethod = value;
            }
        }

        /// <summary>
        /// Shares the guard of CountOnlineMethod and, like it, may end up pointing to an existing
        /// method with the same signature.
        /// </summary>
        private Method _updateActivityMethod;

        /// <summary>
        /// Gets the method to update the last activity date.
        /// </summary>
        public Method UpdateActivityMethod
        {
            get
            {
                return _updateActivityMethod;
            }
            private set
            {
                _updateActivityMethod = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Filled by Check from GetUserKeyProperty. Its column is the one the activity update
        /// filters on, and it is also part of that update's parameter text.
        /// </summary>
        private Property _providerUserKeyProperty;

        /// <summary>
        /// Gets the property that contains the user key.
        /// </summary>
        public Property ProviderUserKeyProperty
        {
            get
            {
                return _providerUserKeyProperty;
            }
            private set
            {
                _providerUserKeyProperty = value;
            }
        }

        /// <summary>
        /// Null when no email property exists, or when RequiresUniqueEmail is on and no
        /// single-column unique constraint covers it.
        /// </summary>
        private Property _emailProperty;

        /// <summary>
        /// Gets the property that contains the user email address.
        /// </summary>
        public Property EmailProperty
        {
            get
            {
                return _emailProperty;
            }
            private set
            {
                _emailProperty = value;
            }
        }

        /// <summary>
        /// The collection key when its type is string; Check requires it.
        /// </summary>
        private Property _userNameProperty;

        /// <summary>
        /// Gets the property that contains the user name.
        /// </summary>
        public Property UserNameProperty
        {
            get
            {
                return _userNameProperty;
            }
            private set
            {
                _userNameProperty = value;
            }
        }

        /// <summary>
        /// Required by Check, as a string with a fixed UI type.
        /// </summary>
        private Property _passwordProperty;

        /// <summary>
        /// Gets the property that contains the user password.
        /// </summary>
        public Property PasswordProperty
        {
            get
            {
                return _passwordProperty;
            }
            private set
            {
                _passwordProperty = value;
            }
        }

        /// <summary>
        /// Required only when RequiresPasswordSalt is true, and that setting by default follows
        /// PasswordFormat.
        /// </summary>
        private Property _passwordSaltProperty;

        /// <summary>
        /// Gets the property that contains the salt to encrypt the user password.
        /// </summary>
        public Property PasswordSaltProperty
        {
            get
            {
                return _passwordSaltProperty;
            }
            private set
            {
                _passwordSaltProperty = value;
            }
        }

        /// <summary>
        /// Required only when RequiresQuestionAndAnswer is true; Check rejects a model where
        /// exactly one of the question and answer properties is found.
        /// </summary>
        private Property _passwordQuestionProperty;

        /// <summary>
        /// Gets the property that contains the user password question.
        /// </summary>
        public Property PasswordQuestionProperty
        {
            get
            {
                return _passwordQuestionProperty;
            }
            private set
            {
                _passwordQuestionProperty = value;
            }
        }

        /// <summary>
        /// Paired with the question property: both or neither must resolve, or Check stops.
        /// </summary>
        private Property _passwordAnswerProperty;

        /// <summary>
        /// Gets the property that contains the user password answer to the password question.
        /// </summary>
        public Property PasswordAnswerProperty
        {
            get
            {
                return _passwordAnswerProperty;
            }
            private set
            {
                _passwordAnswerProperty = value;
            }
        }

        /// <summary>
        /// Optional string; Check never reports its absence.
        /// </summary>
        private Property _commentProperty;

        /// <summary>
        /// Gets the property that contains the user comment.
        /// </summary>
        public Property CommentProperty
        {
            get
            {
                return _commentProperty;
            }
            private set
            {
                _commentProperty = value;
            }
        }

        /// <summary>
        /// Optional boolean; never reported when missing.
        /// </summary>
        private Property _isApprovedProperty;

        /// <summary>
        /// Gets the property that contains whether the user is approved.
        /// </summary>
        public Property IsApprovedProperty
        {
            get
            {
                return _isApprovedProperty;
            }
            private set
            {
                _isApprovedProperty = value;
            }
        }

        /// <summary>
        /// Optional. When present it adds a parameter to the update method's text and a column to
        /// its statements.
        /// </summary>
        private Property _lastIPProperty;

        /// <summary>
        /// Gets the property that contains the last IP of the user either when connecting to an account, updating informations of creating an account.
        /// </summary>
        public Property LastIPProperty
        {
            get
            {
                return _lastIPProperty;
            }
            private set
            {
                _lastIPProperty = value;
            }
        }

        /// <summary>
        /// Optional. Like the IP property, it extends the activity update when present, placed
        /// after the IP column.
        /// </summary>
        private Property _lastUserAgentProperty;

        /// <summary>
        /// Gets the property that contains the last user agent (browser, crawler, custom, unknown) of the user either when connecting to an account, updating informations of creating an account.
        /// </summary>
        public Property LastUserAgentProperty
        {
            get
            {
                return _lastUserAgentProperty;
            }
            private set
            {
                _lastUserAgentProperty = value;
            }
        }

        /// <summary>
        /// When present, the activity update sets it right after the activity date column.
        /// </summary>
        private Property _lastLoginDateProperty;

        /// <summary>
        /// Gets the property that contains the user last login date.
        /// </summary>
        public Property LastLoginDateProperty
        {
            get
            {
                return _lastLoginDateProperty;
            }
            private set
            {
                _lastLoginDateProperty = value;
            }
        }

        /// <summary>
        /// The guard for the online-count and activity-update methods, and for the inactive-profile
        /// methods.
        /// </summary>
        private Property _lastActivityDateProperty;

        /// <summary>
        /// Gets the property that contains the user last activity date.
        /// </summary>
        public Property LastActivityDateProperty
        {
            get
            {
                return _lastActivityDateProperty;
            }
            private set
            {
                _lastActivityDateProperty = value;
            }
        }

        /// <summary>
        /// A DateTime required when EnableLockout is true.
        /// </summary>
        private Property _lastLockoutDateProperty;

        /// <summary>
        /// Gets the property that contains the user last lockout date.
        /// </summary>
        public Property LastLockoutDateProperty
        {
            get
            {
                return _lastLockoutDateProperty;
            }
            private set
            {
                _lastLockoutDateProperty = value;
            }
        }

        /// <summary>
        /// A DateTime required when EnablePasswordReset is true.
        /// </summary>
        private Property _lastPasswordChangeDateProperty;

        /// <summary>
        /// Gets the property that contains the user last password change date.
        /// </summary>
        public Property LastPasswordChangeDateProperty
        {
            get
            {
                return _lastPasswordChangeDateProperty;
            }
            private set
            {
                _lastPasswordChangeDateProperty = value;
            }
        }

        /// <summary>
        /// Optional DateTime; never reported when missing.
        /// </summary>
        private Property _creationDateProperty;

        /// <summary>
        /// Gets the property that contains the user creation date.
        /// </summary>
        public Property CreationDateProperty
        {
            get
            {
                return _creationDateProperty;
            }
            private set
            {
                _creationDateProperty = value;
            }
        }

        /// <summary>
        /// A boolean required when EnableLockout is true.
        /// </summary>
        private Property _isLockedOutProperty;

        /// <summary>
        /// Gets the property that contains whether the user is locked out.
        /// </summary>
        public Property IsLockedOutProperty
        {
            get
            {
                return _isLockedOutProperty;
            }
            private set
            {
                _isLockedOutProperty = value;
            }
        }

        /// <summary>
        /// An int required when EnableLockout is true.
        /// </summary>
        private Property _failedPasswordAttemptCountProperty;

        /// <summary>
        /// Gets the property that contains the number of failed password attempts for the current user.
        /// </summary>
        public Property FailedPasswordAttemptCountProperty
        {
            get
            {
                return _failedPasswordAttemptCountProperty;
            }
            private set
            {
                _failedPasswordAttemptCountProperty = value;
            }
        }

        /// <summary>
        /// A DateTime required when EnableLockout is true.
        /// </summary>
        private Property _failedPasswordAttemptWindowStartProperty;

        /// <summary>
        /// Gets the property that contains the time window where the failed password attempts will not be tracked.
        /// </summary>
        public Property FailedPasswordAttemptWindowStartProperty
        {
            get
            {
                return _failedPasswordAttemptWindowStartProperty;
            }
            private set
            {
                _failedPasswordAttemptWindowStartProperty = value;
            }
        }

        /// <summary>
        /// An int required only when both EnableLockout and RequiresQuestionAndAnswer are true.
        /// </summary>
        private Property _failedPasswordAnswerAttemptCountProperty;

        /// <summary>
        /// Gets the property that contains the number of failed password answer attempts for the current user.
        /// </summary>
        public Property FailedPasswordAnswerAttemptCountProperty
        {
            get
            {
                return _failedPasswordAnswerAttemptCountProperty;
            }
            private set
            {
                _failedPasswordAnswerAttemptCountProperty = value;
            }
        }

        /// <summary>
        /// A DateTime required only when both EnableLockout and RequiresQuestionAndAnswer are true.
        /// </summary>
        private Property _failedPasswordAnswerAttemptWindowStartProperty;

        /// <summary>
        /// Gets the property that contains the time window where the failed password answer attempts will not be tracked.
        /// </summary>
        public Property FailedPasswordAnswerAttemptWindowStartProperty
        {
            get
            {
                return _failedPasswordAnswerAttemptWindowStartProperty;
            }
            private set
            {
                _failedPasswordAnswerAttemptWindowStartProperty = value;
            }
        }

        /// <summary>
        /// Looked up only when the project has a DirectoryRole. Its type decides whether a separate
        /// user-role entity is needed.
        /// </summary>
        private Property _rolesProperty;

        /// <summary>
        /// Gets the property that contains the roles identifiers of this user.
        /// </summary>
        public Property RolesProperty
        {
            get
            {
                return _rolesProperty;
            }
            private set
            {
                _rolesProperty = value;
            }
        }

        /// <summary>
        /// Required with a profile and must be a non-nullable bool; every profile method's text
        /// uses it.
        /// </summary>
        private Property _isAnonymousProperty;

        /// <summary>
        /// Gets the property that contains whether the user is anonymous.
        /// </summary>
        public Property IsAnonymousProperty
        {
            get
            {
                return _isAnonymousProperty;
            }
            private set
            {
                _isAnonymousProperty = value;
            }
        }

        /// <summary>
        /// Required with a profile and must resolve to OrderedDictionary.
        /// </summary>
        private Property _propertiesProperty;

        /// <summary>
        /// Gets the property that contains the user profile properties.
        /// </summary>
        public Property PropertiesProperty
        {
            get
            {
                return _propertiesProperty;
            }
            private set
            {
                _propertiesProperty = value;
            }
        }

        /// <summary>
        /// Optional DateTime; never reported when missing.
        /// </summary>
        private Property _lastProfileUpdateDateProperty;

        /// <summary>
        /// Gets the property that contains the date of the last profile update.
        /// </summary>
        public Property LastProfileUpdateDateProperty
        {
            get
            {
                return _lastProfileUpdateDateProperty;
            }
            private set
            {
                _lastProfileUpdateDateProperty = value;
            }
        }

        /// <summary>
        /// Set from the constructor argument. The internal setter lets code in the same assembly
        /// change it before Check and AddMethods read it.
        /// </summary>
        private bool _hasProfile;

        /// <summary>
        /// Gets whether the profile feature is implemented.
        /// </summary>
        public bool HasProfile
        {
            get
            {
                return _hasProfile;
            }
            internal set
            {
                _hasProfile = value;
            }
        }

        /// <summary>
        /// Built only with a profile and when the activity date, the anonymous flag and the user
        /// name were all resolved.
        /// </summary>
        private Method _countInactiveProfilesMethod;

        /// <summary>
        /// Gets the method to count inactive user profiles.
        /// </summary>
        public Method CountInactiveProfilesMethod
        {
            get
            {
                return _countInactiveProfilesMethod;
            }
            private set
            {
                _countInactiveProfilesMethod = value;
            }
        }

        /// <summary>
        /// Needs only a profile and the anonymous flag.
        /// </summary>
        private Method _loadAllProfilesMethod;

        /// <summary>
        /// Gets the method to retrieve all user profiles.
        /// </summary>
        public Method LoadAllProfilesMethod
        {
            get
            {
                return _loadAllProfilesMethod;
            }
            private set
            {
                _loadAllProfilesMethod = value;
            }
        }

        /// <summary>
        /// Its text is derived from the inactive-count text, so it exists exactly when
        /// CountInactiveProfilesMethod does.
        /// </summary>
        private Method _loadAllInactiveProfilesMethod;

        /// <summary>
        /// Gets the method to retrieve all inactive user profiles.
        /// </summary>
        public Method LoadAllInactiveProfilesMethod
        {
            get
            {
                return _loadAllInactiveProfilesMethod;
            }
            private set
            {
                _loadAllInactiveProfilesMethod = value;
            }
        }

        /// <summary>
        /// Needs a profile, the user name and the anonymous flag, but not the activity date.
        /// </summary>
        private Method _findProfilesByUserNameMethod;

        /// <summary>
        /// Gets the method to find profiles by specifying a user name.
        /// </summary>
        public Method FindProfilesByUserNameMethod
        {
            get
            {
                return _findProfilesByUserNameMethod;
            }
            private set
            {
                _findProfilesByUserNameMethod = value;
            }
        }

        /// <summary>
        /// Built in the same block as the inactive count, so it shares that guard.
        /// </summary>
        private Method _findInactiveProfilesByUserNameMethod;

        /// <summary>
        /// Gets the method to find inactive profiles by specifying a user name.
        /// </summary>
        public Method FindInactiveProfilesByUserNameMethod
        {
            get
            {
                return _findInactiveProfilesByUserNameMethod;
            }
            private set
            {
                _findInactiveProfilesByUserNameMethod = value;
            }
        }

        /// <summary>
        /// Its text is derived from the load-all-inactive text, and it has the same guard as the
        /// inactive count.
        /// </summary>
        private Method _deleteInactiveProfilesMethod;

        /// <summary>
        /// Gets the method to delete inactive profiles.
        /// </summary>
        public Method DeleteInactiveProfilesMethod
        {
            get
            {
                return _deleteInactiveProfilesMethod;
            }
            private set
            {
                _deleteInactiveProfilesMethod = value;
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Gets or sets the name of the string comparer used for the provider properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string PropertiesStringComparer
        {
            // Read from the entity element, with the comparer name CurrentCultureIgnoreCase as the
            // default; the value is kept as a name and is not checked against any comparer here.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "propertiesStringComparer", "CurrentCultureIgnoreCase");
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, "propertiesStringComparer", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="LastActivityDateProperty"/> and <see cref="LastLoginDateProperty"/> columns are updated automatically when a user is validated.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool UpdateLastActivity
        {
            // Defaults to true when the attribute is absent. While true, Check requires both the
            // last login and last activity dates.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "updateLastActivity", true);
            }
            set
            {
                // Booleans are stored lowercased, so the text true is written rather than True.
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(737, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the password is reset when the user is locked out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool EnableResetOnLockout
        {
            get
            {
                // Defaults to false when the attribute is absent.
                return XmlUtilities.GetAttribute(Entity.Element, "enableResetOnLockout", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(1990, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an account is automatically locked out after a specifing maximum number of invalid password attempts.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool EnableLockout
        {
            // Defaults to true. It makes the lockout date, the locked-out flag and the
            // failed-attempt properties mandatory in Check.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "enableLockout", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(145, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the provider can change the user password.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool EnablePasswordReset
        {
            // Defaults to true. It makes the last password change date mandatory in Check.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "enablePasswordReset", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(771, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the provider can retrieve the user password.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool EnablePasswordRetrieval
        {
            // Defaults to false, and WriteAttributes writes it only when true.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "enablePasswordRetrieval", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(1041, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the number of invalid password attempts allowed before an account is locked out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int MaxInvalidPasswordAttempts
        {
            // Parsed with the current culture, defaulting to 5; WriteAttributes omits it at 5.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "maxInvalidPasswordAttempts", 5, CultureInfo.CurrentCulture);
            }
            set
            {
                // Written with int.ToString, which also uses the current culture, like the parse
                // in the getter.
                XmlUtilities.SetAttribute(Entity.Element, "maxInvalidPasswordAttempts", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a the minimum of non alphanumeric characters required to validate the password.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int MinRequiredNonAlphanumericCharacters
        {
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                int value = XmlUtilities.GetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(2442, System.Reflection.Assembly.GetExecutingAssembly()), -1, CultureInfo.CurrentCulture);

                if (value != -1)
                {
                    return value;
                }
                return XmlUtilities.GetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(2668, System.Reflection.Assembly.GetExecutingAssembly()), 0, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, "minRequiredNonAlphanumericCharacters", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a the minimum length required for a password.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int MinRequiredPasswordLength
        {
            // Defaults to 4 when the attribute is absent.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "minRequiredPasswordLength", 4, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, "minRequiredPasswordLength", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a period of time, in minutes, during which any specified number of failed password or password answer attempts are tracked.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int PasswordAttemptWindow
        {
            // In minutes, defaulting to 10.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "passwordAttemptWindow", 10, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, "passwordAttemptWindow", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is required to use a question and answer to validate his account.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RequiresQuestionAndAnswer
        {
            // Defaults to false. When true, Check requires the question and answer properties, and
            // together with EnableLockout also the answer-attempt properties.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "requiresQuestionAndAnswer", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(1329, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the password uses a salt to be encrypted.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RequiresPasswordSalt
        {
            // When the attribute is absent, the default is derived: false for Clear passwords,
            // true for Hashed or Encrypted. Example: with no attributes PasswordFormat is Hashed,
            // so this returns true and Check requires the salt property.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(1141, System.Reflection.Assembly.GetExecutingAssembly()), (PasswordFormat != MembershipPasswordFormat.Clear));
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(1141, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the format for storing passwords in the data store.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MembershipPasswordFormat PasswordFormat
        {
            // Parsed as a MembershipPasswordFormat, defaulting to Hashed; RequiresPasswordSalt's
            // default depends on it.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "passwordFormat", MembershipPasswordFormat.Hashed);
            }
            set
            {
                // Written as the enum name, e.g. Clear.
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(2516, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the regular expression used to evaluate the strength of a password.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string PasswordStrengthRegularExpression
        {
            get
            {
                // Defaults to an empty string; WriteAttributes writes it only when it is not null
                // or empty.
                return XmlUtilities.GetAttribute(Entity.Element, "passwordStrengthRegularExpression", string.Empty);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, "passwordStrengthRegularExpression", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="EmailProperty"/> of a user must be unique.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RequiresUniqueEmail
        {
            // Defaults to true. It makes GetEmailProperty demand a unique constraint over the
            // email column alone.
            get
            {
                // IMPORTANT: if changed, don't forget to change WriteAttributes
                return XmlUtilities.GetAttribute(Entity.Element, "requiresUniqueEmail", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Entity.Element, SytaRa.License.Handler.GetValue<string>(703, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Writes each setting only when it differs from the getter's default, so an absent
        /// attribute reads back as the same default. Booleans are lowercased as in the setters, so
        /// written and default forms agree.
        /// </summary>
        internal void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The comparer name is compared with a looked-up default text and written only when it
            // differs.
            if (PropertiesStringComparer != SytaRa.License.Handler.GetValue<string>(24, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(2243, System.Reflection.Assembly.GetExecutingAssembly()), PropertiesStringComparer);
            }
            if (UpdateLastActivity != true)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(737, System.Reflection.Assembly.GetExecutingAssembly()), UpdateLastActivity.ToString().ToLowerInvariant());
            }
            if (EnableLockout != true)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(145, System.Reflection.Assembly.GetExecutingAssembly()), EnableLockout.ToString().ToLowerInvariant());
            }
            if (EnablePasswordReset != true)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(771, System.Reflection.Assembly.GetExecutingAssembly()), EnablePasswordReset.ToString().ToLowerInvariant());
            }
            if (EnablePasswordRetrieval != false)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(1041, System.Reflection.Assembly.GetExecutingAssembly()), EnablePasswordRetrieval.ToString().ToLowerInvariant());
            }
            // Integer settings are written with ToString and compared with the same literal
            // defaults the getters use: 5, 0, 4 and 10.
            if (MaxInvalidPasswordAttempts != 5)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(173, System.Reflection.Assembly.GetExecutingAssembly()), MaxInvalidPasswordAttempts.ToString());
            }
            // Compares the effective value, so a value that came from the getter's first attribute
            // is written under the attribute the getter reads second.
            if (MinRequiredNonAlphanumericCharacters != 0)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(2668, System.Reflection.Assembly.GetExecutingAssembly()), MinRequiredNonAlphanumericCharacters.ToString());
            }
            if (MinRequiredPasswordLength != 4)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(3177, System.Reflection.Assembly.GetExecutingAssembly()), MinRequiredPasswordLength.ToString());
            }
            if (PasswordAttemptWindow != 10)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(1553, System.Reflection.Assembly.GetExecutingAssembly()), PasswordAttemptWindow.ToString());
            }
            if (RequiresQuestionAndAnswer != false)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(1329, System.Reflection.Assembly.GetExecutingAssembly()), RequiresQuestionAndAnswer.ToString().ToLowerInvariant());
            }
            // The salt flag is written only when it differs from what PasswordFormat implies, so
            // an unwritten flag keeps following the format. Example: Clear format with salt true
            // is written; Hashed format with salt true is not.
            if (RequiresPasswordSalt != (PasswordFormat != MembershipPasswordFormat.Clear))
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(1141, System.Reflection.Assembly.GetExecutingAssembly()), RequiresPasswordSalt.ToString().ToLowerInvariant());
            }
            // Hashed is the default and is omitted.
            if (PasswordFormat != MembershipPasswordFormat.Hashed)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(2516, System.Reflection.Assembly.GetExecutingAssembly()), PasswordFormat.ToString());
            }
            if (!String.IsNullOrEmpty(PasswordStrengthRegularExpression))
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(2920, System.Reflection.Assembly.GetExecutingAssembly()), PasswordStrengthRegularExpression);
            }
            if (RequiresUniqueEmail != true)
            {
                writer.WriteAttributeString(SytaRa.License.Handler.GetValue<string>(703, System.Reflection.Assembly.GetExecutingAssembly()), RequiresUniqueEmail.ToString().ToLowerInvariant());
            }
        }

        #endregion

        /// <summary>
        /// Adds the generated lookup, count and update methods to the entity. It must run after
        /// Check, because every block here is guarded by the properties Check resolved. A block
        /// whose property was not found produces no method, and the matching method property stays
        /// null.
        /// </summary>
        internal void AddMethods()
        {
            // Both email methods put the email property's name into their method names and texts.
            // Each text is built from looked-up pieces around that name and handed to AddMethod,
            // whose result is stored in the matching slot.
            if (EmailProperty != null)
            {
                string methodName = SytaRa.License.Handler.GetValue<string>(3440, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name;

                string text = SytaRa.License.Handler.GetValue<string>(815, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name + SytaRa.License.Handler.GetValue<string>(2193, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name + SytaRa.License.Handler.GetValue<string>(1402, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name;
                this.LoadByEmailMethod = this.AddMethod(methodName, text);

                methodName = SytaRa.License.Handler.GetValue<string>(2829, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name;
                text = SytaRa.License.Handler.GetValue<string>(3058, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name + SytaRa.License.Handler.GetValue<string>(2193, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name + SytaRa.License.Handler.GetValue<string>(3426, System.Reflection.Assembly.GetExecutingAssembly()) + EmailProperty.Name;
                this.FindByEmailMethod = this.AddMethod(methodName, text);
            }

            // Only a find method is generated for the user name; loading by user name goes through
            // LoadByUserNameMethod.
            if (UserNameProperty != null)
            {
                string methodName = SytaRa.License.Handler.GetValue<string>(2829, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                string text = SytaRa.License.Handler.GetValue<string>(3058, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(2193, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(3426, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                this.FindByUserNameMethod = this.AddMethod(methodName, text);
            }

            // The online count and the activity update both need the activity date column and the
            // key. The optional login date, IP and user agent only add parameters and columns to
            // the update.
            if (LastActivityDateProperty != null && ProviderUserKeyProperty != null)
            {
                string methodName = SytaRa.License.Handler.GetValue<string>(1507, System.Reflection.Assembly.GetExecutingAssembly());

                string text = SytaRa.License.Handler.GetValue<string>(2574, System.Reflection.Assembly.GetExecutingAssembly());

                // The statement uses the activity column's table name, not the property name, and
                // refers to a parameter by its @-prefixed name from GetFinalObjectName.
                string stmnt = SytaRa.License.Handler.GetValue<string>(779, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Entity.Table.Columns.GetColumn(LastActivityDateProperty).Name + SytaRa.License.Handler.GetValue<string>(2741, System.Reflection.Assembly.GetExecutingAssembly()) + GetFinalObjectName(SytaRa.License.Handler.GetValue<string>(2823, System.Reflection.Assembly.GetExecutingAssembly())) + SytaRa.License.Handler.GetValue<string>(626, System.Reflection.Assembly.GetExecutingAssembly());

                // methodIndex is post-incremented, so each generated method takes the next index.
                // LanguageCode.Unknown is passed as text for the method's language.
                this.CountOnlineMethod = Method.Create(this.Entity, this.Entity.methodIndex++, methodName, text, LanguageCode.Unknown.ToString());
                this.CountOnlineMethod.IsAutoGenerated = true;
                this.CountOnlineMethod.AllowDynamicSort = false;

                // The statement becomes a body element with a looked-up language; an extra
                // attribute is set on it before HandleBodyElement processes it into the method.
                XmlElement body = Body.CreateElement(this.CountOnlineMethod, stmnt, null, SytaRa.License.Handler.GetValue<string>(1217, System.Reflection.Assembly.GetExecutingAssembly()), null);
                XmlUtilities.SetAttribute(body, SytaRa.License.Handler.GetValue<string>(1747, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3194, System.Reflection.Assembly.GetExecutingAssembly()));
                this.CountOnlineMethod.HandleBodyElement(body);

                // If the entity already has a method with the same signature, that one is kept and
                // the new one is dropped; the extra bodies below then go onto the kept method.
                Method method = this.Entity.Methods[this.CountOnlineMethod.SignatureKey];
                if (method == null)
                {
                    this.Entity.Methods.Add(this.CountOnlineMethod);
                }
                else
                {
                    this.CountOnlineMethod = method;
                }

                // Three more bodies follow, one per language, each with its own statement text
                // around the column name and the parameter name, and with CheckLevel.None. These
                // are the same three languages that QuoteTableName tells apart.
                text = SytaRa.License.Handler.GetValue<string>(2231, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Entity.Table.Columns.GetColumn(LastActivityDateProperty).Name + SytaRa.License.Handler.GetValue<string>(2188, System.Reflection.Assembly.GetExecutingAssembly()) + GetFinalObjectName(SytaRa.License.Handler.GetValue<string>(2823, System.Reflection.Assembly.GetExecutingAssembly())) + SytaRa.License.Handler.GetValue<string>(1777, System.Reflection.Assembly.GetExecutingAssembly());

                Body b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(192, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.CheckLevel = CheckLevel.None;
                this.CountOnlineMethod.Bodies.Add(b);

                text = SytaRa.License.Handler.GetValue<string>(405, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Entity.Table.Columns.GetColumn(LastActivityDateProperty).Name + SytaRa.License.Handler.GetValue<string>(3115, System.Reflection.Assembly.GetExecutingAssembly()) + GetFinalObjectName(SytaRa.License.Handler.GetValue<string>(2823, System.Reflection.Assembly.GetExecutingAssembly()));

                b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(3087, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.CheckLevel = CheckLevel.None;
                this.CountOnlineMethod.Bodies.Add(b);

                text = SytaRa.License.Handler.GetValue<string>(908, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Entity.Table.Columns.GetColumn(LastActivityDateProperty).Name + SytaRa.License.Handler.GetValue<string>(2978, System.Reflection.Assembly.GetExecutingAssembly()) + GetFinalObjectName(SytaRa.License.Handler.GetValue<string>(2823, System.Reflection.Assembly.GetExecutingAssembly()));

                b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(1086, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.CheckLevel = CheckLevel.None;
                this.CountOnlineMethod.Bodies.Add(b);

                // The update method's text lists the key and the activity date, then each resolved
                // optional property in the order login date, IP, user agent, all joined by the
                // same separator. Example: with only the IP present the list is key, activity
                // date, IP.
                methodName = SytaRa.License.Handler.GetValue<string>(2692, System.Reflection.Assembly.GetExecutingAssembly());
                text = SytaRa.License.Handler.GetValue<string>(3306, System.Reflection.Assembly.GetExecutingAssembly()) + ProviderUserKeyProperty.Name + SytaRa.License.Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Name;

                if (LastLoginDateProperty != null)
                {
                    text += SytaRa.License.Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly()) + LastLoginDateProperty.Name;
                }

                if (LastIPProperty != null)
                {
                    text += SytaRa.License.Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly()) + LastIPProperty.Name;
                }

                if (LastUserAgentProperty != null)
                {
                    text += SytaRa.License.Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly()) + LastUserAgentProperty.Name;
                }

                text += SytaRa.License.Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly());

                // Here Method.Create gets no language argument, and the next lines set Bodies[0],
                // so the created method is relied on to have a first body.
                this.UpdateActivityMethod = Method.Create(this.Entity, this.Entity.methodIndex++, methodName, text);
                this.UpdateActivityMethod.IsAutoGenerated = true;
                this.UpdateActivityMethod.AllowDynamicSort = false;
                this.UpdateActivityMethod.Bodies[0].Language = SytaRa.License.Handler.GetValue<string>(1217, System.Reflection.Assembly.GetExecutingAssembly());
                // RawText is built for that body's language, so the quoting matches the language
                // just set.
                this.UpdateActivityMethod.Bodies[0].RawText = this.BuildUpdateActivityStatement(this.UpdateActivityMethod.Bodies[0].Language);

                // Same signature deduplication as for the count method; the later bodies go to
                // whichever method is kept.
                method = this.Entity.Methods[this.UpdateActivityMethod.SignatureKey];
                if (method == null)
                {
                    this.Entity.Methods.Add(this.UpdateActivityMethod);
                }
                else
                {
                    this.UpdateActivityMethod = method;
                }

                // Each of the three language bodies keeps the method text, and its raw statement
                // is the built update followed by a looked-up suffix.
                b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(192, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.RawText = this.BuildUpdateActivityStatement(b.Language) + SytaRa.License.Handler.GetValue<string>(589, System.Reflection.Assembly.GetExecutingAssembly());
                this.UpdateActivityMethod.Bodies.Add(b);

                b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(3087, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.RawText = this.BuildUpdateActivityStatement(b.Language) + SytaRa.License.Handler.GetValue<string>(589, System.Reflection.Assembly.GetExecutingAssembly());
                this.UpdateActivityMethod.Bodies.Add(b);

                b = new Body();
                b.Language = SytaRa.License.Handler.GetValue<string>(1086, System.Reflection.Assembly.GetExecutingAssembly());
                b.Text = text;
                b.RawText = this.BuildUpdateActivityStatement(b.Language) + SytaRa.License.Handler.GetValue<string>(589, System.Reflection.Assembly.GetExecutingAssembly());
                this.UpdateActivityMethod.Bodies.Add(b);

            }

            // Without a profile every profile method is skipped, even if the properties they need
            // exist.
            if (HasProfile)
            {
                string methodName;
                string text;

                // The inactive-profile methods also need the activity date; without it only the
                // load-all and find-by-name profile methods can be built.
                if (LastActivityDateProperty != null && IsAnonymousProperty != null && UserNameProperty != null)
                {
                    #region Count inactive profiles

                    methodName = SytaRa.License.Handler.GetValue<string>(3358, System.Reflection.Assembly.GetExecutingAssembly());
                    // Each AddMethod result is used at once: Parameters[0] is read, so the
                    // generated method is relied on to have at least one parameter, and its use of
                    // the persistence default value is turned off.
                    text = SytaRa.License.Handler.GetValue<string>(1052, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Name + SytaRa.License.Handler.GetValue<string>(334, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(553, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(1332, System.Reflection.Assembly.GetExecutingAssembly());
                    CountInactiveProfilesMethod = AddMethod(methodName, text);
                    CountInactiveProfilesMethod.Parameters[0].MustUsePersistenceDefaultValue = false;

                    #endregion

                    #region GetAll method

                    methodName = SytaRa.License.Handler.GetValue<string>(1288, System.Reflection.Assembly.GetExecutingAssembly());
                    // The load-all-inactive text reuses the count text after its first five
                    // characters, behind a new prefix, and the delete text below reuses this text
                    // after its first four characters. The three texts must stay in this order and
                    // keep those prefix lengths, or the derived texts are cut in the wrong place.
                    text = SytaRa.License.Handler.GetValue<string>(3230, System.Reflection.Assembly.GetExecutingAssembly()) + text.Substring(5);
                    LoadAllInactiveProfilesMethod = AddMethod(methodName, text);
                    LoadAllInactiveProfilesMethod.Parameters[0].MustUsePersistenceDefaultValue = false;

                    #endregion

                    #region DeleteAll method

                    methodName = SytaRa.License.Handler.GetValue<string>(3355, System.Reflection.Assembly.GetExecutingAssembly());
                    // At this point text still holds the load-all-inactive text, not the count
                    // text.
                    text = SytaRa.License.Handler.GetValue<string>(832, System.Reflection.Assembly.GetExecutingAssembly()) + text.Substring(4);
                    DeleteInactiveProfilesMethod = AddMethod(methodName, text);
                    DeleteInactiveProfilesMethod.Parameters[0].MustUsePersistenceDefaultValue = false;

                    #endregion

                    #region FindByUserName method

                    // The inactive find combines the user name, the activity date and the
                    // anonymous flag, and closes with the user name like the other find methods.
                    methodName = SytaRa.License.Handler.GetValue<string>(2018, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                    text = SytaRa.License.Handler.GetValue<string>(2230, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(607, System.Reflection.Assembly.GetExecutingAssembly()) + LastActivityDateProperty.Name + SytaRa.License.Handler.GetValue<string>(334, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(553, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(2271, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(3426, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                    FindInactiveProfilesByUserNameMethod = AddMethod(methodName, text);
                    FindInactiveProfilesByUserNameMethod.Parameters[0].MustUsePersistenceDefaultValue = false;

                    #endregion
                }

                #region GetAll method

                if (IsAnonymousProperty != null)
                {
                    // Needs only the anonymous flag, so it can exist without the activity date.
                    methodName = SytaRa.License.Handler.GetValue<string>(738, System.Reflection.Assembly.GetExecutingAssembly());
                    text = SytaRa.License.Handler.GetValue<string>(3403, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(553, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(1332, System.Reflection.Assembly.GetExecutingAssembly());
                    LoadAllProfilesMethod = AddMethod(methodName, text);
                    LoadAllProfilesMethod.Parameters[0].MustUsePersistenceDefaultValue = false;
                }

                #endregion

                #region FindByUserName method

                if (UserNameProperty != null && IsAnonymousProperty != null)
                {
                    // Same shape as the inactive find, without the activity date part.
                    methodName = SytaRa.License.Handler.GetValue<string>(2396, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                    text = SytaRa.License.Handler.GetValue<string>(2230, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(2080, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(553, System.Reflection.Assembly.GetExecutingAssembly()) + IsAnonymousProperty.Name + SytaRa.License.Handler.GetValue<string>(2271, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name + SytaRa.License.Handler.GetValue<string>(3426, System.Reflection.Assembly.GetExecutingAssembly()) + UserNameProperty.Name;
                    FindProfilesByUserNameMethod = AddMethod(methodName, text);
                    FindProfilesByUserNameMethod.Parameters[0].MustUsePersistenceDefaultValue = false;
                }

                #endregion
            }

            // The user-role entity's methods are generated last, after this user's own methods. It
            // exists only when Check found a roles association that needs it.
            if (Entity.Project.DirectoryUserRole != null)
            {
                Entity.Project.DirectoryUserRole.AddMethods();
            }
        }

        /// <summary>
        /// Three language families are told apart by comparing the language string. Two of them
        /// share one quoting style, one has its own, and every other language falls through to the
        /// last form. QuoteColumnName repeats the same rules.
        /// </summary>
        /// <summary>
        /// Gets the name a statement uses for a parameter of the generated methods.
        /// </summary>
        private static string GetFinalObjectName(string name)
        {
            // Example: a property named Stamp becomes @Stamp; FormatParameterName then wraps that
            // result for a language.
            return "@" + name;
        }

        private static string QuoteTableName(string name, string language)
        {
            // The language is compared with ==, so only an exact string match selects the first
            // two branches. These are the same languages given to the extra bodies in AddMethods.
            if (language == SytaRa.License.Handler.GetValue<string>(192, System.Reflection.Assembly.GetExecutingAssembly()) || language == SytaRa.License.Handler.GetValue<string>(1086, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(1543, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1543, System.Reflection.Assembly.GetExecutingAssembly());
            }
            if (language == SytaRa.License.Handler.GetValue<string>(3087, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(1736, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1736, System.Reflection.Assembly.GetExecutingAssembly());
            }
            return SytaRa.License.Handler.GetValue<string>(2347, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(626, System.Reflection.Assembly.GetExecutingAssembly());
        }

        private static string QuoteColumnName(string name, string language)
        {
            // Gives the same result as QuoteTableName for every language.
            if (language == SytaRa.License.Handler.GetValue<string>(192, System.Reflection.Assembly.GetExecutingAssembly()) || language == SytaRa.License.Handler.GetValue<string>(1086, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(1543, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1543, System.Reflection.Assembly.GetExecutingAssembly());
            }
            if (language == SytaRa.License.Handler.GetValue<string>(3087, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(1736, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1736, System.Reflection.Assembly.GetExecutingAssembly());
            }
            return SytaRa.License.Handler.GetValue<string>(2347, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(626, System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Receives a name already prefixed with @ by GetFinalObjectName, so the result wraps that
        /// prefixed name. The first two languages and the third each put their own opening text
        /// before it and close with the delimiter their quoting uses; any other language only gets
        /// an opening text.
        /// </summary>
        private static string FormatParameterName(string name, string language)
        {
            if (language == SytaRa.License.Handler.GetValue<string>(192, System.Reflection.Assembly.GetExecutingAssembly()) || language == SytaRa.License.Handler.GetValue<string>(1086, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(2082, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1543, System.Reflection.Assembly.GetExecutingAssembly());
            }
            if (language == SytaRa.License.Handler.GetValue<string>(3087, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                return SytaRa.License.Handler.GetValue<string>(718, System.Reflection.Assembly.GetExecutingAssembly()) + name + SytaRa.License.Handler.GetValue<string>(1736, System.Reflection.Assembly.GetExecutingAssembly());
            }
            return SytaRa.License.Handler.GetValue<string>(2092, System.Reflection.Assembly.GetExecutingAssembly()) + name;
        }

        /// <summary>
        /// Builds the raw update statement for one language. It returns null when the activity date
        /// or the key is missing. The columns it sets are those Check found, in the same order as
        /// the method's parameter list.
        /// </summary>
        private string BuildUpdateActivityStatement(string language)
        {
            if (LastActivityDateProperty == null || ProviderUserKeyProperty == null)
            {
                return null;
            }

            // The table name and each column name are quoted for the language, and each value is a
            // parameter named after the property, not the column. Example: for a property Stamp in
            // an unlisted language the parameter text is the last opening text followed by @Stamp.
            string text = SytaRa.License.Handler.GetValue<string>(1511, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteTableName(this.Entity.Table.Name, language) + SytaRa.License.Handler.GetValue<string>(1426, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteColumnName(LastActivityDateProperty.Entity.Table.Columns.GetColumn(LastActivityDateProperty).Name, language) + SytaRa.License.Handler.GetValue<string>(2975, System.Reflection.Assembly.GetExecutingAssembly()) + FormatParameterName(GetFinalObjectName(LastActivityDateProperty.Name), language);

            if (LastLoginDateProperty != null)
            {
                text = text + SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteColumnName(LastLoginDateProperty.Entity.Table.Columns.GetColumn(LastLoginDateProperty).Name, language) + SytaRa.License.Handler.GetValue<string>(2975, System.Reflection.Assembly.GetExecutingAssembly()) + FormatParameterName(GetFinalObjectName(LastLoginDateProperty.Name), language);
            }

            if (LastIPProperty != null)
            {
                text = text + SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteColumnName(LastIPProperty.Entity.Table.Columns.GetColumn(LastIPProperty).Name, language) + SytaRa.License.Handler.GetValue<string>(2975, System.Reflection.Assembly.GetExecutingAssembly()) + FormatParameterName(GetFinalObjectName(LastIPProperty.Name), language);
            }

            if (LastUserAgentProperty != null)
            {
                text = text + SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteColumnName(LastUserAgentProperty.Entity.Table.Columns.GetColumn(LastUserAgentProperty).Name, language) + SytaRa.License.Handler.GetValue<string>(2975, System.Reflection.Assembly.GetExecutingAssembly()) + FormatParameterName(GetFinalObjectName(LastUserAgentProperty.Name), language);
            }

            // The key condition comes last, after every set column.
            text = text + SytaRa.License.Handler.GetValue<string>(132, System.Reflection.Assembly.GetExecutingAssembly()) + QuoteColumnName(ProviderUserKeyProperty.Entity.Table.Columns.GetColumn(ProviderUserKeyProperty).Name, language) + SytaRa.License.Handler.GetValue<string>(2975, System.Reflection.Assembly.GetExecutingAssembly()) + FormatParameterName(GetFinalObjectName(ProviderUserKeyProperty.Name), language);

            return text;
        }

        /// <summary>
        /// Fills the property slots in a fixed order. An unpaired question and answer, a nullable
        /// anonymous flag, a missing roles association or a conflicting user-role entity ends the
        /// method early if Project.Throw returns, leaving every later slot null, and AddMethods
        /// then skips the blocks that need them.
        /// </summary>
        internal void Check()
        {
            // The key, password, user name and email are required in every configuration.
            ProviderUserKeyProperty = GetUserKeyProperty(Entity, true);
            PasswordProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1307, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, (UIType)SytaRa.License.Handler.GetValue<int>(2568, System.Reflection.Assembly.GetExecutingAssembly()), true);
            UserNameProperty = GetUserNameProperty(Entity, true);
            // With RequiresUniqueEmail, a unique constraint over the email column alone is also
            // required.
            EmailProperty = GetEmailProperty(Entity, RequiresUniqueEmail, true);
            // Salt, question and answer are required only under their settings, and the extra text
            // explains the requirement in the message.
            PasswordSaltProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2030, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, RequiresPasswordSalt, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(931, System.Reflection.Assembly.GetExecutingAssembly())));
            PasswordQuestionProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1355, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, RequiresQuestionAndAnswer, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2376, System.Reflection.Assembly.GetExecutingAssembly())));
            PasswordAnswerProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(3031, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, RequiresQuestionAndAnswer, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2376, System.Reflection.Assembly.GetExecutingAssembly())));

            // A model with only one of the pair is rejected even when neither is required.
            if ((PasswordQuestionProperty == null && PasswordAnswerProperty != null) ||
                 PasswordQuestionProperty != null && PasswordAnswerProperty == null)
            {
                Project.Throw(Entity.Project, new CodeFluentException(Entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(1782, System.Reflection.Assembly.GetExecutingAssembly()), Entity.Name)));
                return;
            }

            IsAnonymousProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(3166, System.Reflection.Assembly.GetExecutingAssembly()), typeof(bool).FullName, UIType.None, HasProfile, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2453, System.Reflection.Assembly.GetExecutingAssembly())));
            // The anonymous flag must be non-nullable; this is tested even without a profile when
            // the property happens to exist.
            if (IsAnonymousProperty != null && IsAnonymousProperty.IsNullable)
            {
                Project.Throw(Entity.Project, new CodeFluentException(Entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3404, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3166, System.Reflection.Assembly.GetExecutingAssembly()), Entity.Name)));
                return;
            }

            // Profile data must resolve to OrderedDictionary when a profile is on.
            PropertiesProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1444, System.Reflection.Assembly.GetExecutingAssembly()), typeof(System.Collections.Specialized.OrderedDictionary).FullName, UIType.None, HasProfile, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2453, System.Reflection.Assembly.GetExecutingAssembly())));
            // The next six roles are optional and never reported when missing.
            LastProfileUpdateDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(3171, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, false);
            LastIPProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(355, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, false);
            LastUserAgentProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(480, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, false);
            CreationDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1115, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, false);
            IsApprovedProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(3179, System.Reflection.Assembly.GetExecutingAssembly()), typeof(bool).FullName, UIType.None, false);
            CommentProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1544, System.Reflection.Assembly.GetExecutingAssembly()), typeof(string).FullName, UIType.None, false);
            // The last login date and last activity date are both mandatory while
            // UpdateLastActivity is true. AddMethods builds the online-count and activity-update
            // methods only when LastActivityDateProperty is not null.
            LastLoginDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2218, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, UpdateLastActivity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(315, System.Reflection.Assembly.GetExecutingAssembly())));
            LastActivityDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(3255, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, UpdateLastActivity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(315, System.Reflection.Assembly.GetExecutingAssembly())));
            // The password change date follows EnablePasswordReset; the lockout group below
            // follows EnableLockout, and the answer-attempt pair needs RequiresQuestionAndAnswer
            // as well.
            LastPasswordChangeDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2423, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, EnablePasswordReset, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2058, System.Reflection.Assembly.GetExecutingAssembly())));
            LastLockoutDateProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(876, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, EnableLockout, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));
            IsLockedOutProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2039, System.Reflection.Assembly.GetExecutingAssembly()), typeof(bool).FullName, UIType.None, EnableLockout, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));
            FailedPasswordAttemptCountProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(78, System.Reflection.Assembly.GetExecutingAssembly()), typeof(int).FullName, UIType.None, EnableLockout, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));
            FailedPasswordAttemptWindowStartProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(1732, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, EnableLockout, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));
            FailedPasswordAnswerAttemptCountProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2788, System.Reflection.Assembly.GetExecutingAssembly()), typeof(int).FullName, UIType.None, EnableLockout && RequiresQuestionAndAnswer, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));
            FailedPasswordAnswerAttemptWindowStartProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2015, System.Reflection.Assembly.GetExecutingAssembly()), typeof(DateTime).FullName, UIType.None, EnableLockout && RequiresQuestionAndAnswer, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(161, System.Reflection.Assembly.GetExecutingAssembly())));

            // role
            if (Entity.Project.DirectoryRole != null)
            {
                // With no type and UIType.None every candidate passes the type check, so the first
                // property found by any source is taken; the message names the role entity.
                RolesProperty = GetProperty(Entity, SytaRa.License.Handler.GetValue<string>(2443, System.Reflection.Assembly.GetExecutingAssembly()), null, UIType.None, true, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2690, System.Reflection.Assembly.GetExecutingAssembly()), Entity.Project.DirectoryRole.Entity.Name));
                if (RolesProperty != null)
                {
                    // same type?
                    if (Property.GetResolvedClrFullTypeName(Entity.Project, RolesProperty) != Entity.Project.DirectoryRole.Entity.Set.ClrFullTypeName)
                    {
                        // no association ?
                        if (RolesProperty.ProjectSet == null)
                        {
                            Project.Throw(Entity.Project, new CodeFluentException(Entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2226, System.Reflection.Assembly.GetExecutingAssembly()), Entity.Name, SytaRa.License.Handler.GetValue<string>(2443, System.Reflection.Assembly.GetExecutingAssembly()))));
                            return;
                        }

                        // The item entity must have a property typed as this user entity; it
                        // becomes the user-role entity's UserProperty.
                        Property p = GetProperty(RolesProperty.ProjectSet.ItemEntity, SytaRa.License.Handler.GetValue<string>(2636, System.Reflection.Assembly.GetExecutingAssembly()), Entity.ClrFullTypeName, UIType.None, true, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(20, System.Reflection.Assembly.GetExecutingAssembly()), Entity.Name));

                        // The user-role entity is shared on the project: the first user creates
                        // it, and a later user whose roles go through a different item entity is
                        // rejected.
                        if (Entity.Project.DirectoryUserRole == null)
                        {
                            Entity.Project.DirectoryUserRole = new DirectoryUserRole(RolesProperty.ProjectSet.ItemEntity);
                        }
                        else if (Entity.Project.DirectoryUserRole.Entity != RolesProperty.ProjectSet.ItemEntity)
                        {
                            Project.Throw(Entity.Project, new CodeFluentException(Entity, MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(146, System.Reflection.Assembly.GetExecutingAssembly()))));
                            return;
                        }

                        // p is null when no such property exists and Project.Throw returns.
                        Entity.Project.DirectoryUserRole.UserProperty = p;
                    }
                }
            }
        }
    }
}
