/*
 * Exposes project-wide persistence, naming-limit, model and production defaults as Project
 * properties. Each one is kept as an attribute on the project's XML element through XmlUtilities,
 * and the getter returns a fallback when the attribute is absent. Setters write the attribute
 * back, so this state lives in that element and not in fields; ModelVersion is the exception. Some
 * getters and setters take their attribute name, fallback or limit at run time from
 * SytaRa.License.Handler.GetValue, keyed by an integer, instead of a literal. Dynamic defaults
 * such as the target framework, connection string, category path and procedure-name formats are
 * recomputed from other project values on every read.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Resources;

namespace GalreTo.Model
{
    public sealed partial class Project : Node, IMultiNodeSelector, IDynamicDefaultValueProvider, IRuleCollectionNode, IServiceContainer, IDisplayNamedObject, IDescribable
    {

        #region Persistence

        #region DefaultPersistenceTrackCreationUserColumnName
        /// <summary>
        /// Column name used for the creation-user tracking column when nothing overrides it. An
        /// absent attribute yields "_trackCreationUser", and the setter stores the string
        /// unchanged.
        /// </summary>
        [Category("Persistence")]
        [Description("Defines the name of the TrackCreationUser column by default.")]
        [DisplayName("Default Persistence TrackCreationUser Column Name")]
        [ModelValue("_trackCreationUser")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string DefaultPersistenceTrackCreationUserColumnName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTrackCreationUserColumnName", "_trackCreationUser");
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTrackCreationUserColumnName", value);
            }
        }

        #endregion

        #region DefaultPersistenceTrackUserColumnLength
        /// <summary>
        /// Shared length for the Track...User columns. The getter parses the attribute as an int
        /// with the current culture and falls back to 64 when it is absent. The setter writes
        /// value.ToString(), which also uses the current culture, so the text round-trips on the
        /// same machine.
        /// </summary>
        [Category("Persistence")]
        [Description("Defines the length of the Track...User columns by default.")]
        [DisplayName("Default Persistence Track...User Columns Length")]
        [ModelValue(64)]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public int DefaultPersistenceTrackUserColumnLength
        {
            get
            {
                // The int overload of GetAttribute takes a culture here, unlike the Max*Length
                // getters below, which parse without one.
                return XmlUtilities.GetAttribute<int>(this.Element, "defaultPersistenceTrackUserColumnLength", 64, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTrackUserColumnLength", value.ToString());
            }
        }

        #endregion

        #region DefaultPersistenceTrackCreationTimeColumnName
        /// <summary>
        /// Default creation-time tracking column name; an unset attribute reads back as
        /// "_trackCreationTime".
        /// </summary>
        [DisplayName("Default Persistence TrackCreationTime Column Name")]
        [ModelValue("_trackCreationTime")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Description("Defines the name of the TrackCreationTime column by default.")]
        [Category("Persistence")]
        public string DefaultPersistenceTrackCreationTimeColumnName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTrackCreationTimeColumnName", "_trackCreationTime");
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTrackCreationTimeColumnName", value);
            }
        }

        #endregion

        #region DefaultPersistenceTrackLastWriteTimeColumnName
        /// <summary>
        /// Default last-write-time tracking column name; an unset attribute reads back as
        /// "_trackLastWriteTime".
        /// </summary>
        [DisplayName("Default Persistence TrackLastWriteTime Column Name")]
        [Description("Defines the name of the TrackLastWriteTime column by default.")]
        [Category("Persistence")]
        [ModelValue("_trackLastWriteTime")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string DefaultPersistenceTrackLastWriteTimeColumnName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTrackLastWriteTimeColumnName", "_trackLastWriteTime");
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTrackLastWriteTimeColumnName", value);
            }
        }

        #endregion

        #region PersistenceTrackingColumnsAreUtc
        /// <summary>
        /// Whether the DateTime tracking columns hold UTC values. The getter consults two
        /// attributes, whose names both come from the handler lookup, and the setter writes the
        /// literal "persistenceTrackingColumnsAreUtc".
        /// </summary>
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(false)]
        [Category("Persistence")]
        [DisplayName("Persistence Tracking Columns Are UTC")]
        [Description("Determines if the DateTime tracking columns values are UTC.")]
        public bool PersistenceTrackingColumnsAreUtc
        {
            get
            {
                // The first attribute is read with false as its fallback, and that result becomes
                // the fallback of the second read. So the second attribute wins when it is
                // present, the first is used when only it is present, and false is returned when
                // neither is present.
                bool fallback = XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(757, Assembly.GetExecutingAssembly()), false);

                return XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(2747, Assembly.GetExecutingAssembly()), fallback);
            }
            set
            {
                // The setter lower-cases the bool text, so the stored value is "true" or "false"
                // instead of "True" or "False".
                XmlUtilities.SetAttribute(this.Element, "persistenceTrackingColumnsAreUtc", value.ToString().ToLowerInvariant());
            }
        }

        #endregion

        #endregion

        #region Model

        #region MaxColumnNameLength
        /// <summary>
        /// Upper bound for generated column names. An unset attribute reads as Int32.MaxValue, so
        /// any real name length compares below it until a project sets a smaller value.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Column Name Length")]
        [Description("Defines the maximum length of columns names.")]
        public int MaxColumnNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxColumnNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxColumnNameLength", value.ToString());
            }
        }
        #endregion

        #region MaxParameterNameLength
        /// <summary>
        /// Upper bound for generated parameter names; when unset it falls back to Int32.MaxValue,
        /// like the other Max*Length properties.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Parameter Name Length")]
        [Description("Defines the maximum length of parameters names.")]
        public int MaxParameterNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxParameterNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxParameterNameLength", value.ToString());
            }
        }
        #endregion

        #region MaxTableNameLength
        /// <summary>
        /// Upper bound for generated table names; the attribute is stored as the int's ToString()
        /// text.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Table Name Length")]
        [Description("Defines the maximum length of tables names.")]
        public int MaxTableNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxTableNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxTableNameLength", value.ToString());
            }
        }
        #endregion

        #region MaxProcedureNameLength
        /// <summary>
        /// Upper bound for generated procedure names, stored in "maxProcedureNameLength".
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Procedure Name Length")]
        [Description("Defines the maximum length of procedures names.")]
        public int MaxProcedureNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxProcedureNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxProcedureNameLength", value.ToString());
            }
        }
        #endregion

        #region MaxProcedurePackageNameLength
        /// <summary>
        /// Upper bound for procedure package names. It uses its own attribute,
        /// "maxProcedurePackageNameLength", which is separate from MaxProcedureNameLength.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Procedure Name Length")]
        [Description("Defines the maximum length of procedure package names.")]
        public int MaxProcedurePackageNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxProcedurePackageNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxProcedurePackageNameLength", value.ToString());
            }
        }
        #endregion

        #region MaxConstraintNameLength
        /// <summary>
        /// Upper bound for generated constraint names; it falls back to Int32.MaxValue when unset.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(Int32.MaxValue)]
        [DisplayName("Max Constraint Name Length")]
        [Description("Defines the maximum length of constraints names.")]
        public int MaxConstraintNameLength
        {
            get
            {
                return XmlUtilities.GetAttribute<int>(this.Element, "maxConstraintNameLength", Int32.MaxValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "maxConstraintNameLength", value.ToString());
            }
        }
        #endregion

        #region DefaultMaxLength

        /// <summary>
        /// Default maximum length for length-bearing properties. Both the getter and the setter
        /// keep the value positive and away from one rejected value, and both take the attribute
        /// name, the fallback and the rejected value from the handler lookup.
        /// </summary>
        [ModelLevel(ModelLevel.ExternalModel)]
        [Category("Model")]
        [ModelValue(256)]
        [Description("Defines the default maximim length for properties that support length, such as strings, etc.")]
        [DisplayName("Default Max Length")]
        public int DefaultMaxLength
        {
            get
            {
                // The attribute is parsed with the current culture. The handler's fallback is used
                // when the attribute is absent, so an unset project gets the fallback directly.
                int v = XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(175, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(970, Assembly.GetExecutingAssembly()), CultureInfo.CurrentCulture);

                // A stored value equal to the rejected value is reported through Throw with a
                // CodeFluentException carrying a localized SR message. If Throw returns control,
                // the getter hands back the fallback instead of the rejected value.
                if (v == SytaRa.License.Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly()))
                {
                    Throw(this, new CodeFluentException(this, SR.GetString(SytaRa.License.Handler.GetValue<string>(2789, Assembly.GetExecutingAssembly()))));
                    return SytaRa.License.Handler.GetValue<int>(970, Assembly.GetExecutingAssembly());
                }

                // Zero and negative stored values are replaced by the fallback. For example, a
                // stored "-5" reads back as the fallback, while a stored "300" reads back as 300.
                if (v <= 0)
                    v = SytaRa.License.Handler.GetValue<int>(970, Assembly.GetExecutingAssembly());

                return v;
            }
            set
            {
                // The setter applies the same two checks before writing, so a value it rejects is
                // persisted as the fallback, not as what the caller passed.
                if (value <= 0 || value == SytaRa.License.Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly()))
                    value = SytaRa.License.Handler.GetValue<int>(970, Assembly.GetExecutingAssembly());

                XmlUtilities.SetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(175, Assembly.GetExecutingAssembly()), value.ToString());
            }
        }

        #endregion

        #region DefaultTypeNamespace

        /// <summary>
        /// Default namespace pattern for generated types; when unset it is the bare format item
        /// "{0}".
        /// </summary>
        [ModelValue("{0}")]
        public string DefaultTypeNamespace
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultTypeNamespace", "{0}");
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultTypeNamespace", value);
            }
        }

        #endregion

        #region DefaultSchema
        /// <summary>
        /// Default schema name. The stored text passes through Nullify(true) on read, and an absent
        /// attribute falls back to null.
        /// </summary>
        [Description("Defines the default schema name. Index 0 is project default namespace, Index 1 is node origin, Index 2 is node relative origin, Index 3 is node namespace.")]
        [Category("Model")]
        [DisplayName("Default Schema Name")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [ModelValue(null)]
        public string DefaultSchema
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultSchema", null).Nullify(true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultSchema", value);
            }
        }
        #endregion

        #endregion

        #region Production

        #region ModelVersion

        /// <summary>
        /// Model version held in the version field rather than in the XML element. The setter is
        /// private, so only Project code can change it.
        /// </summary>
        [Category("Production")]
        public Version ModelVersion
        {
            get
            {
                return this.version;
            }
            private set
            {
                this.version = value;
            }
        }

        #endregion

        #region LatestFrameworkVersion

        /// <summary>
        /// Read-only pass-through to ConvertUtilities.LatestFrameworkVersion; it is not stored in
        /// the project element.
        /// </summary>
        [Category("Production")]
        public Version LatestFrameworkVersion
        {
            get
            {
                return ConvertUtilities.LatestFrameworkVersion;
            }
        }

        #endregion

        #region DefaultTargetFrameworkMajor

        /// <summary>
        /// Major part of DefaultTargetFramework. If that string cannot be converted to a Version,
        /// 3.0 is used, so the result is 3. A value of "4.5" yields 4.
        /// </summary>
        public int DefaultTargetFrameworkMajor
        {
            get
            {
                return ConvertUtilities.ChangeType<Version>(this.DefaultTargetFramework, new Version(3, 0)).Major;
            }
        }

        #endregion

        #region DefaultTargetFrameworkMinor

        /// <summary>
        /// Minor part of DefaultTargetFramework with the same 3.0 fallback. A value of "4.5" yields
        /// 5, and an unconvertible value yields 0.
        /// </summary>
        public int DefaultTargetFrameworkMinor
        {
            get
            {
                return ConvertUtilities.ChangeType<Version>(this.DefaultTargetFramework, new Version(3, 0)).Minor;
            }
        }

        #endregion

        #region EditorDefaultTargetFramework

        /// <summary>
        /// Property-grid face of the target framework. The getter returns only the raw stored text,
        /// after Nullify(true), or null when unset, so the editor can tell an explicit setting from
        /// the computed one.
        /// </summary>
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DisplayName("Default Target Framework")]
        [Category("Production")]
        [ModelLevel(ModelLevel.ExternalModel)]
        [Description("Defines the default .NET target framework. The value can be overriden by producers.")]
        public string EditorDefaultTargetFramework
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultTargetFramework", null).Nullify(true);
            }
            set
            {
                string v = value;

                // The write is skipped when the new text equals what DefaultTargetFramework
                // currently returns, so choosing the value already in effect does not add an
                // attribute. The attribute name used here comes from the same handler lookup that
                // DefaultTargetFramework reads.
                if (v != this.DefaultTargetFramework)
                    XmlUtilities.SetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(2328, Assembly.GetExecutingAssembly()), v.Nullify(true));
            }
        }

        #endregion

        #region DefaultTargetFramework

        /// <summary>
        /// Effective target framework as a version string. The getter first computes a fallback
        /// from the installed frameworks and the running CLR, then lets a stored attribute override
        /// it. Setting it goes through EditorDefaultTargetFramework, so the same write-skipping
        /// rule applies.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Browsable(false)]
        public string DefaultTargetFramework
        {
            get
            {
                string fv;

                // When the latest known framework is below major 3, the fallback is a fixed string
                // from the handler lookup, and the scan below is not run.
                if (LatestFrameworkVersion.Major < 3)
                {
                    fv = SytaRa.License.Handler.GetValue<string>(1556, Assembly.GetExecutingAssembly());
                }
                else
                {
                    Version v;
                    // Environment.Version is the version of the running CLR, so a process on a CLR
                    // below 4 picks a 3.x framework and any other process picks a 4.x one.
                    if (Environment.Version.Major < 4)
                    {
                        // new Version() is 0.0, so a Major of 0 after the loop means no matching
                        // 3.x entry was seen.
                        v = new Version();

                        // The loop skips entries below major 3, stops at the first entry above
                        // major 3, and keeps the last 3.x entry it passed. With entries 2.0, 3.0,
                        // 3.5 and 4.0 in that order, v ends as 3.5.
                        foreach (Version version in ConvertUtilities.FrameworkVersions)
                        {
                            if (version.Major < 3)
                                continue;

                            if (version.Major > 3)
                                break;

                            v = version;
                        }

                        // If no 3.x entry matched, the fallback is built from the latest
                        // framework's Major and Minor joined by the separator string from the
                        // handler lookup.
                        if (v.Major == 0)
                        {
                            fv = this.LatestFrameworkVersion.Major + SytaRa.License.Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + this.LatestFrameworkVersion.Minor;
                        }
                        else
                        {
                            fv = v.Major.ToString() + SytaRa.License.Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + v.Minor.ToString();
                        }
                    }
                    else
                    {
                        // Same scan for the major-4 case. With entries 3.5, 4.0, 4.5 and 5.0, the
                        // entries below 4 are skipped, 4.0 and 4.5 are kept in turn, and the loop
                        // breaks at 5.0, leaving 4.5.
                        v = new Version();

                        foreach (Version version in ConvertUtilities.FrameworkVersions)
                        {
                            if (version.Major < 4)
                                continue;

                            if (version.Major > 4)
                                break;

                            v = version;
                        }

                        // No 4.x entry was found, so the fallback falls back again to the latest
                        // framework version, joined the same way.
                        if (v.Major == 0)
                        {
                            fv = this.LatestFrameworkVersion.Major + SytaRa.License.Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + this.LatestFrameworkVersion.Minor;
                        }
                        else
                        {
                            fv = v.Major.ToString() + SytaRa.License.Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + v.Minor.ToString();
                        }
                    }
                }

                // A stored attribute wins over fv when present. Its text goes through
                // Nullify(true) and is converted to a Version, with new Version(fv) as the
                // fallback for an unconvertible value. The result is re-rendered through
                // Version.ToString(), so a stored "4.5" comes back as "4.5".
                return ConvertUtilities.ChangeType<Version>(XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(2328, Assembly.GetExecutingAssembly()), fv).Nullify(true), new Version(fv)).ToString();
            }
            set
            {
                this.EditorDefaultTargetFramework = value;
            }
        }

        #endregion

        #region DefaultStoreName

        /// <summary>
        /// Default store name pattern; when unset it is the bare format item "{0}".
        /// </summary>
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Description("Defines default store name.")]
        [DisplayName("Default Store Name")]
        [Category("Model")]
        [ModelValue("{0}")]
        public string DefaultStoreName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultStoreName", "{0}");
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultStoreName", value);
            }
        }

        #endregion

        #region EditorDefaultConnectionString

        /// <summary>
        /// Property-grid face of the connection string. The getter shows the raw stored pattern,
        /// after Nullify(true), without the formatting that DefaultConnectionString applies, and
        /// null when unset. The setter routes through DefaultConnectionString so that its
        /// write-skipping rule holds here too.
        /// </summary>
        [DefaultValue(null)]
        [Editor(typeof(WarningConnectionStringEditor), typeof(UITypeEditor))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DisplayName("Default Connection String")]
        [ModelLevel(ModelLevel.ExternalModel)]
        [Description("Defines the default connection string to use in the project. If left to an empty string, the product will build a default connection string using the CF_DEFAULT_PERSISTENCE_SERVER variable. Consult the documentation for more information on this environment variable.")]
        [Category("Persistence")]
        public string EditorDefaultConnectionString
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultConnectionString", null).Nullify(true);
            }
            set
            {
                this.DefaultConnectionString = value;
            }
        }

        #endregion

        #region DefaultConnectionString

        /// <summary>
        /// Effective connection string. A stored value is treated as a format pattern over the
        /// project namespace; otherwise GalreToConfiguration builds one from DefaultNamespace.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Browsable(false)]
        public string DefaultConnectionString
        {
            get
            {
                string v = XmlUtilities.GetAttribute<string>(this.Element, SytaRa.License.Handler.GetValue<string>(63, Assembly.GetExecutingAssembly()), null).Nullify(true);
                if (v != null)
                {
                    // {0} in the stored pattern is replaced by DefaultNamespace and {1} by the
                    // result of GalreToConfiguration.EscapeDatabaseName. For example,
                    // "Database={1}" with namespace Sales becomes "Database=" followed by the
                    // escaped form of Sales. Any literal brace in the pattern must be doubled, or
                    // String.Format throws a FormatException.
                    v = String.Format(CultureInfo.CurrentCulture, v, this.DefaultNamespace, GalreToConfiguration.EscapeDatabaseName(this.DefaultNamespace));
                }
                else
                {
                    v = GalreToConfiguration.GetDefaultConnectionString(this.DefaultNamespace);
                }

                return v;
            }
            set
            {
                // The attribute is written only when the value differs from the current formatted
                // result, so assigning what the getter already returns leaves the stored pattern
                // untouched.
                if (value != this.DefaultConnectionString)
                    XmlUtilities.SetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(63, Assembly.GetExecutingAssembly()), value.Nullify(true));
            }
        }

        #endregion

        #region DefaultCategoryPath

        /// <summary>
        /// Effective category path. When the attribute is unset it follows the project's
        /// DefaultNamespace, so renaming the namespace also changes the default path.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Browsable(false)]
        public string DefaultCategoryPath
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultCategoryPath", this.Project.DefaultNamespace);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultCategoryPath", value);
            }
        }

        /// <summary>
        /// Editor view of the same "defaultCategoryPath" attribute. It returns null when unset,
        /// whereas DefaultCategoryPath substitutes the namespace, which lets the grid distinguish
        /// an explicit path from the computed one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Category("Model")]
        [DisplayName("Default Category Path")]
        [DefaultValue(null)]
        [Description("Defines default category path.")]
        public string EditorDefaultCategoryPath
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultCategoryPath", null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultCategoryPath", value);
            }
        }

        #endregion

        #region DefaultCodeDomProviderOptions

        /// <summary>
        /// Free-form option string for CodeDom-based producers. It is stored and returned as-is,
        /// with null when unset.
        /// </summary>
        [ModelValue(null)]
        [DisplayName("Default CodeDom Provider Options")]
        [Category("Production")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Description("Defines the default CodeDom provider options. Used by CodeDom producers such as the BOM producer.")]
        public string DefaultCodeDomProviderOptions
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultCodeDomProviderOptions", null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultCodeDomProviderOptions", value);
            }
        }

        #endregion

        #region DefaultConcurrencyMode

        /// <summary>
        /// Default concurrency mode for entities. It is parsed from the stored enum name, falls
        /// back to Optimistic, and is written back as the enum's ToString() text.
        /// </summary>
        [ModelLevel(ModelLevel.ExternalModel)]
        [ModelValue(ConcurrencyMode.Optimistic)]
        [DisplayName("Default Concurrency Mode")]
        [Category("Persistence")]
        [Description("Defines the default concurrency mode to apply on entities.")]
        public ConcurrencyMode DefaultConcurrencyMode
        {
            get
            {
                return XmlUtilities.GetAttribute<ConcurrencyMode>(this.Element, "defaultConcurrencyMode", ConcurrencyMode.Optimistic);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "defaultConcurrencyMode", value.ToString());
            }
        }

        #endregion

        #region PersistenceSaveProcedureFormat
        /// <summary>
        /// Save procedure name pattern. The fallback is composed on each read from a prefix lookup,
        /// PersistenceProcedureIdentifierSeparatorChar and a suffix lookup, so changing the
        /// separator changes every unset procedure format.
        /// </summary>
        [DefaultValue("{0}_Save")]
        [ModelValue(DynamicDefaultValue = true)]
        [Description("Defines the Save procedure name format.")]
        [DisplayName("Save Procedure Format")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Category("Persistence")]
        public string PersistenceSaveProcedureFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(1797, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()) + this.PersistenceProcedureIdentifierSeparatorChar + SytaRa.License.Handler.GetValue<string>(3276, Assembly.GetExecutingAssembly()));
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceSaveProcedureFormat", value);
            }
        }

        #endregion

        #region PersistenceSaveByProcedureFormat
        /// <summary>
        /// SaveBy procedure name pattern. It follows the same prefix, separator and suffix
        /// composition as the Save format, with its own attribute key and suffix lookup.
        /// </summary>
        [DefaultValue("{0}_SaveBy{1}")]
        [Category("Persistence")]
        [ModelValue(DynamicDefaultValue = true)]
        public string PersistenceSaveByProcedureFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(3151, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()) + this.PersistenceProcedureIdentifierSeparatorChar + SytaRa.License.Handler.GetValue<string>(3249, Assembly.GetExecutingAssembly()));
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceSaveByProcedureFormat", value);
            }
        }

        #endregion

        #region PersistenceSaveBlobProcedureFormat

        /// <summary>
        /// SaveBlob procedure name pattern, built the same way. The setter writes the literal
        /// attribute name, while the getter's name comes from the handler lookup.
        /// </summary>
        [DefaultValue("{0}_SaveBlob{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        public string PersistenceSaveBlobProcedureFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(1908, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()) + this.PersistenceProcedureIdentifierSeparatorChar + SytaRa.License.Handler.GetValue<string>(1832, Assembly.GetExecutingAssembly()));
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceSaveBlobProcedureFormat", value);
            }
        }

        #endregion

        #region PersistenceLoadProcedureFormat

        /// <summary>
        /// Load procedure name pattern. Its fallback uses the same suffix lookup as
        /// PersistenceSearchProcedureFormat, so the two defaults are identical until one is set.
        /// </summary>
        [DefaultValue("{0}_{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [DisplayName("Load Procedure Format")]
        [Description("Defines the Load procedure name format.")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistenceLoadProcedureFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(1150, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()) + this.PersistenceProcedureIdentifierSeparatorChar + SytaRa.License.Handler.GetValue<string>(1149, Assembly.GetExecutingAssembly()));
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceLoadProcedureFormat", value);
            }
        }

        #endregion

        #region PersistenceSearchProcedureFormat

        /// <summary>
        /// Search procedure name pattern. It reads a separate attribute but builds the same
        /// composed fallback as the Load format.
        /// </summary>
        [DefaultValue("{0}_{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Description("Defines the Search procedure name format.")]
        [DisplayName("Search Procedure Format")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        [Category("Persistence")]
        public string PersistenceSearchProcedureFormat
        {
            get
            {
                // The local is the attribute value or the composed default, and it is returned
                // unchanged.
                string fallback = XmlUtilities.GetAttribute(this.Element, SytaRa.License.Handler.GetValue<string>(1474, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()) + this.PersistenceProcedureIdentifierSeparatorChar + SytaRa.License.Handler.GetValue<string>(1149, Assembly.GetExecutingAssembly()));

                return fallback;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceSearchProcedureFormat", value);
            }
        }

        #endregion

        #endregion

    }
}
