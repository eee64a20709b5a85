namespace GalreTo.Model.Security
{
    using System.Drawing.Design;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// CodeFluent Property Type
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum DirectoryPropertyType
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// User - Key
        /// </summary>
        [Description("User - <Key>")]
        UserKey,
        /// <summary>
        /// User - Name
        /// </summary>
        [Description("User - <Name>")]
        UserName,
        /// <summary>
        /// User - Comment
        /// </summary>
        [Description("User - Comment")]
        Comment,
        /// <summary>
        /// User - CreationDate
        /// </summary>
        [Description("User - CreationDate")]
        CreationDate,
        /// <summary>
        /// User - Email
        /// </summary>
        [Description("User - Email")]
        Email,
        /// <summary>
        /// User - FailedPasswordAttemptCount
        /// </summary>
        [Description("User - FailedPasswordAttemptCount")]
        FailedPasswordAttemptCount,
        /// <summary>
        /// User - FailedPasswordAttemptWindowStart
        /// </summary>
        [Description("User - FailedPasswordAttemptWindowStart")]
        FailedPasswordAttemptWindowStart,
        /// <summary>
        /// User - FailedPasswordAnswerAttemptCount
        /// </summary>
        [Description("User - FailedPasswordAnswerAttemptCount")]
        FailedPasswordAnswerAttemptCount,
        /// <summary>
        /// User - FailedPasswordAnswerAttemptWindowStart
        /// </summary>
        [Description("User - FailedPasswordAnswerAttemptWindowStart")]
        FailedPasswordAnswerAttemptWindowStart,
        /// <summary>
        /// User - IsAnonymous
        /// </summary>
        [Description("User - IsAnonymous")]
        IsAnonymous,
        /// <summary>
        /// User - IsApproved
        /// </summary>
        [Description("User - IsApproved")]
        IsApproved,
        /// <summary>
        /// User - IsLockedOut
        /// </summary>
        [Description("User - IsLockedOut")]
        IsLockedOut,
        /// <summary>
        /// User - LastIP
        /// </summary>
        [Description("User - LastIP")]
        LastIP,
        /// <summary>
        /// User - LastLoginDate
        /// </summary>
        [Description("User - LastLoginDate")]
        LastLoginDate,
        /// <summary>
        /// User - LastActivityDate
        /// </summary>
        [Description("User - LastActivityDate")]
        LastActivityDate,
        /// <summary>
        /// User - LastLockoutDate
        /// </summary>
        [Description("User - LastLockoutDate")]
        LastLockoutDate,
        /// <summary>
        /// User - LastPasswordChangeDate
        /// </summary>
        [Description("User - LastPasswordChangeDate")]
        LastPasswordChangeDate,
        /// <summary>
        /// User - LastProfileUpdateDate
        /// </summary>
        [Description("User - LastProfileUpdateDate")]
        LastProfileUpdateDate,
        /// <summary>
        /// User - LastUserAgent
        /// </summary>
        [Description("User - LastUserAgent")]
        LastUserAgent,
        /// <summary>
        /// User - Password
        /// </summary>
        [Description("User - Password")]
        Password,
        /// <summary>
        /// User - PasswordAnswer
        /// </summary>
        [Description("User - PasswordAnswer")]
        PasswordAnswer,
        /// <summary>
        /// User - PasswordQuestion
        /// </summary>
        [Description("User - PasswordQuestion")]
        PasswordQuestion,
        /// <summary>
        /// User - PasswordSalt
        /// </summary>
        [Description("User - PasswordSalt")]
        PasswordSalt,
        /// <summary>
        /// User - Roles
        /// </summary>
        [Description("User - Roles")]
        Roles,
        /// <summary>
        /// User - Profile Properties
        /// </summary>
        [Description("User - Profile Properties")]
        Properties,

        /// <summary>
        /// Role - Name
        /// </summary>
        [Description("Role - <Name>")]
        RoleName,
        /// <summary>
        /// Role - Users
        /// </summary>
        [Description("Role - Users")]
        Users,

        /// <summary>
        /// UserRole - Role
        /// </summary>
        [Description("UserRole - Role")]
        Role,
        /// <summary>
        /// UserRole - User
        /// </summary>
        [Description("UserRole - User")]
        User,
        // Other names the tree uses for these members, and members only the tree names.
        GroupName = RoleName,
        GroupKey = 30,
    }
}
