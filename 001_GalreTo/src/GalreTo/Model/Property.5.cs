using System;
using System.ComponentModel;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Reporting;
using GalreTo.Model.Common.Logic;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Caching;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Design.Serialization;
using System.Data;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Conditional;
using GalreTo.Runtime.BatchProcessing;
using GalreTo.Model.UI;
using GalreTo.Runtime.UI;
using System.Reflection;
using GalreTo.Runtime.Options;
using System.Globalization;
using GalreTo.Model.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a property.
    /// </summary>
    public partial class Property : KeyNode<string>, IPartTypedObject, IProjectNode, IRendererCollectionNode, IDynamicDefaultValueProvider, IMessageValue, IRuleCollectionNode, IClrAssemblyName, IDisplayNamedObject
    {
        /// <summary>
        /// Derives the CLR type, database type, editor kind, sizes, nullability boundary and
        /// assembly name from the declared type, in a fixed order where later steps may override
        /// earlier ones: switch mapping, enum or native reflection correction, user-login override,
        /// explicit "dbtype" attribute, native or fixed editor kind, explicit "uitype" attribute,
        /// then boundary.
        /// </summary>
        private void LoadType()
        {
            this.mClrAssemblyName = ResolveClrShortAssemblyName(TypeName, GetAttribute(global::SytaRa.License.Handler.STR3110, (string)null));

            // An unspecified type becomes an Object column with the default editor, and only the
            // value size is computed; none of the integrity, enum or override steps below run.
            if (IsUnspecified)
            {
                this.mClrName = global::SytaRa.License.Handler.STR2590;
                this.mClrFullTypeName = this.mClrName;
                this.mDbType = DbType.Object;
                this.mUIType = UIType.Default;
                this.mIsLengthIndependentOfType = false;

                GetValueSize();
            }
            else
            {
                LoadClrName(Element);
                // The integrity check runs on the declared name before it is lowered, and the
                // switch compares against lower-invariant text, so matching ignores case and
                // culture.
                CheckIntegrity(this.mClrName);

                string lowerType = this.mClrName.ToLower(CultureInfo.InvariantCulture);

                Type declaringType;

                switch (lowerType)
                {
                    case global::SytaRa.License.Handler.STR498:
                    case global::SytaRa.License.Handler.STR2317:
                    case global::SytaRa.License.Handler.STR2772:
                    case global::SytaRa.License.Handler.STR1759:
                        // Durations map to TimeSpan but are stored as an Int64 column, so the size
                        // is eight bytes rather than the size of a TimeSpan.
                        this.mClrName = typeof(TimeSpan).Name;
                        this.mClrFullTypeName = typeof(TimeSpan).FullName;
                        this.mDbType = DbType.Int64;
                        this.mUIType = UIType.Duration;
                        this.mClrAssemblyName = typeof(TimeSpan).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                        break;
                    case global::SytaRa.License.Handler.STR3027:
                    case global::SytaRa.License.Handler.STR1769:
                        this.mClrName = typeof(DateTimeOffset).Name;
                        this.mClrFullTypeName = typeof(DateTimeOffset).FullName;
                        this.mUIType = UIType.DateTime;
                        this.mDbType = DbType.DateTimeOffset;
                        this.mClrAssemblyName = typeof(DateTimeOffset).Assembly.FullName;

                        // Ten bytes is the estimated size kept for a DateTimeOffset column.
                        this.mBaseSize = this.mEstimatedSize = 10;
                        break;
                    case global::SytaRa.License.Handler.STR2409:
                    case global::SytaRa.License.Handler.STR1998:
                    case global::SytaRa.License.Handler.STR2272:
                    case global::SytaRa.License.Handler.STR663:
                    case global::SytaRa.License.Handler.STR691:
                        this.mClrName = typeof(DateTime).Name;
                        this.mClrFullTypeName = typeof(DateTime).FullName;
                        // The date/time aliases share one CLR type, DateTime; only the column type
                        // and editor differ, with the last else covering every alias not named in
                        // the tests.
                        if (lowerType == global::SytaRa.License.Handler.STR2409)
                        {
                            this.mUIType = UIType.Date;
                            this.mDbType = DbType.Date;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR1998)
                        {
                            this.mUIType = UIType.Time;
                            this.mDbType = DbType.Time;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR691)
                        {
                            this.mUIType = UIType.DateTime;
                            this.mDbType = DbType.DateTime2;
                        }
                        else
                        {
                            this.mUIType = UIType.DateTime;
                            this.mDbType = DbType.DateTime;
                        }
                        this.mClrAssemblyName = typeof(DateTime).Assembly.FullName;
                        this.mIsLengthIndependentOfType = true;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                        break;
                    case global::SytaRa.License.Handler.STR1913:
                    case global::SytaRa.License.Handler.STR3380:
                    case global::SytaRa.License.Handler.STR1191:
                    case global::SytaRa.License.Handler.STR616:
                        this.mClrName = typeof(Int32).Name;
                        this.mClrFullTypeName = typeof(Int32).FullName;
                        this.mDbType = DbType.Int32;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(Int32).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int32);
                        break;
                    case global::SytaRa.License.Handler.STR1341:
                    case global::SytaRa.License.Handler.STR1900:
                    case global::SytaRa.License.Handler.STR1887:
                        // The unsigned integer branches still leave the unsigned flag false.
                        this.mClrName = typeof(UInt32).Name;
                        this.mClrFullTypeName = typeof(UInt32).FullName;
                        this.mDbType = DbType.UInt32;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(UInt32).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(UInt32);
                        break;
                    case global::SytaRa.License.Handler.STR3294:
                    case global::SytaRa.License.Handler.STR2103:
                    case global::SytaRa.License.Handler.STR419:
                        this.mClrName = typeof(Int64).Name;
                        this.mClrFullTypeName = typeof(Int64).FullName;
                        this.mDbType = DbType.Int64;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(Int64).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                        break;
                    case global::SytaRa.License.Handler.STR2825:
                    case global::SytaRa.License.Handler.STR2816:
                    case global::SytaRa.License.Handler.STR995:
                        this.mClrName = typeof(UInt64).Name;
                        this.mClrFullTypeName = typeof(UInt64).FullName;
                        this.mDbType = DbType.UInt64;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(UInt64).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                        break;
                    case global::SytaRa.License.Handler.STR2682:
                    case global::SytaRa.License.Handler.STR290:
                    case global::SytaRa.License.Handler.STR598:
                    case global::SytaRa.License.Handler.STR2354:
                    case global::SytaRa.License.Handler.STR950:
                    case global::SytaRa.License.Handler.STR2436:
                    case global::SytaRa.License.Handler.STR699:
                    case global::SytaRa.License.Handler.STR3377:
                    case global::SytaRa.License.Handler.STR1930:
                    case global::SytaRa.License.Handler.STR784:
                    case global::SytaRa.License.Handler.STR1480:
                        this.mClrName = typeof(String).Name;
                        this.mClrFullTypeName = typeof(String).FullName;

                        // Every string alias follows the unicode persistence setting, choosing a
                        // String or an AnsiString column.
                        if (IsPersistenceUnicode)
                        {
                            this.mDbType = DbType.String;
                        }
                        else
                        {
                            this.mDbType = DbType.AnsiString;
                        }

                        if (lowerType == global::SytaRa.License.Handler.STR1930 || lowerType == global::SytaRa.License.Handler.STR950)
                        {
                            this.mUIType = UIType.MultiLines;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR2354)
                        {
                            this.mUIType = UIType.Multimedia;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR598 || lowerType == global::SytaRa.License.Handler.STR290)
                        {
                            this.mUIType = UIType.OneLine;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR2682)
                        {
                            this.mUIType = UIType.Xml;
                        }
                        else
                        {
                            this.mUIType = UIType.Text;
                        }

                        // The prefix test runs after the editor choice above and overrides it for
                        // every alias that starts with that prefix.
                        if (lowerType.StartsWith(global::SytaRa.License.Handler.STR2265))
                        {
                            this.mUIType = UIType.Password;
                        }

                        // Only four aliases are length-independent, and the unsigned flag simply
                        // copies that result for strings.
                        this.mIsLengthIndependentOfType = lowerType == global::SytaRa.License.Handler.STR1480 || lowerType == global::SytaRa.License.Handler.STR784 || lowerType == global::SytaRa.License.Handler.STR290 || lowerType == global::SytaRa.License.Handler.STR598;
                        this.mIsUnsigned = this.mIsLengthIndependentOfType;
                        this.mClrAssemblyName = typeof(String).Assembly.FullName;
                        break;
                    case global::SytaRa.License.Handler.STR2213:
                    case global::SytaRa.License.Handler.STR1276:
                    case global::SytaRa.License.Handler.STR2467:
                    case global::SytaRa.License.Handler.STR2399:
                        this.mClrName = typeof(Boolean).Name;
                        this.mClrFullTypeName = typeof(Boolean).FullName;
                        this.mClrAssemblyName = typeof(Boolean).Assembly.FullName;

                        this.mDbType = DbType.Boolean;
                        this.mUIType = UIType.Boolean;

                        // A boolean is counted as one byte.
                        this.mBaseSize = this.mEstimatedSize = sizeof(byte);
                        break;
                    case global::SytaRa.License.Handler.STR2762:
                    case global::SytaRa.License.Handler.STR2983:
                    case global::SytaRa.License.Handler.STR1773:
                    case global::SytaRa.License.Handler.STR2663:
                    case global::SytaRa.License.Handler.STR1311:
                    case global::SytaRa.License.Handler.STR3314:
                    case global::SytaRa.License.Handler.STR1576:
                    case global::SytaRa.License.Handler.STR3312:
                    case global::SytaRa.License.Handler.STR1484:
                    case global::SytaRa.License.Handler.STR2403:
                    case global::SytaRa.License.Handler.STR3364:
                    case global::SytaRa.License.Handler.STR19:
                    case global::SytaRa.License.Handler.STR572:
                    case global::SytaRa.License.Handler.STR2655:
                    case global::SytaRa.License.Handler.STR3067:
                    case global::SytaRa.License.Handler.STR1352:
                    case global::SytaRa.License.Handler.STR2597:
                    case global::SytaRa.License.Handler.STR1060:
                        this.mClrName = typeof(Byte[]).Name;
                        this.mClrFullTypeName = typeof(Byte[]).FullName;
                        this.mClrAssemblyName = typeof(Byte[]).Assembly.FullName;

                        this.mDbType = DbType.Binary;

                        // Media and document kinds get a max length of -1 and are marked
                        // unbounded; the remaining binary aliases fall to the plain file editor
                        // with their length left unchanged.
                        if (lowerType == global::SytaRa.License.Handler.STR3364 || lowerType == global::SytaRa.License.Handler.STR1484 || lowerType == global::SytaRa.License.Handler.STR2403)
                        {
                            this.mUIType = UIType.RTF;
                            this.mMaxLength = -1;
                            this.mIsUnbounded = true;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR2663 || lowerType == global::SytaRa.License.Handler.STR1311 || lowerType == global::SytaRa.License.Handler.STR2762)
                        {
                            this.mUIType = UIType.Image;
                            this.mMaxLength = -1;
                            this.mIsUnbounded = true;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR2983 || lowerType == global::SytaRa.License.Handler.STR1773)
                        {
                            this.mUIType = UIType.Sound;
                            this.mMaxLength = -1;
                            this.mIsUnbounded = true;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR1576 || lowerType == global::SytaRa.License.Handler.STR3314 || lowerType == global::SytaRa.License.Handler.STR3312)
                        {
                            this.mUIType = UIType.Video;
                            this.mMaxLength = -1;
                            this.mIsUnbounded = true;
                        }
                        else if (lowerType == global::SytaRa.License.Handler.STR19 || lowerType == global::SytaRa.License.Handler.STR2655)
                        {
                            this.mMaxLength = -1;
                            this.mIsUnbounded = true;
                            this.mUIType = UIType.Document;
                        }
                        else
                        {
                            this.mUIType = UIType.File;
                        }
                        break;
                    case global::SytaRa.License.Handler.STR2026:
                    case global::SytaRa.License.Handler.STR2025:
                        this.mClrName = typeof(Byte).Name;
                        this.mClrFullTypeName = typeof(Byte).FullName;
                        this.mIsLengthIndependentOfType = true;
                        this.mDbType = DbType.Byte;
                        this.mUIType = UIType.Integer;
                        this.mClrAssemblyName = typeof(Byte).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Byte);
                        break;
                    case global::SytaRa.License.Handler.STR889:
                    case global::SytaRa.License.Handler.STR584:
                        this.mClrName = typeof(SByte).Name;
                        this.mClrFullTypeName = typeof(SByte).FullName;
                        this.mIsLengthIndependentOfType = true;
                        this.mDbType = DbType.SByte;
                        this.mUIType = UIType.Integer;
                        this.mClrAssemblyName = typeof(SByte).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(SByte);
                        break;
                    case global::SytaRa.License.Handler.STR195:
                    case global::SytaRa.License.Handler.STR2414:
                        this.mClrName = typeof(Char).Name;
                        this.mClrFullTypeName = typeof(Char).FullName;
                        // A char is stored as a two-byte Int16 when persistence is unicode,
                        // otherwise as a one-byte Byte, and its size follows that column choice.
                        if (IsPersistenceUnicode)
                        {
                            this.mDbType = DbType.Int16;
                            this.mBaseSize = this.mEstimatedSize = sizeof(Char);
                        }
                        else
                        {
                            this.mDbType = DbType.Byte;
                            this.mBaseSize = this.mEstimatedSize = sizeof(Byte);
                        }
                        this.mUIType = UIType.Character;
                        this.mClrAssemblyName = typeof(Char).Assembly.FullName;
                        break;
                    case global::SytaRa.License.Handler.STR327:
                    case global::SytaRa.License.Handler.STR2849:
                    case global::SytaRa.License.Handler.STR1297:
                    case global::SytaRa.License.Handler.STR3428:
                    case global::SytaRa.License.Handler.STR1760:
                    case global::SytaRa.License.Handler.STR824:
                        this.mClrName = typeof(Decimal).Name;
                        this.mClrFullTypeName = typeof(Decimal).FullName;
                        this.mDbType = DbType.Decimal;

                        // Currency-like aliases keep Decimal in the CLR but use a Currency column
                        // and the Numeric editor; the others use a Decimal column and the Number
                        // editor.
                        if (lowerType == global::SytaRa.License.Handler.STR2849 || lowerType == global::SytaRa.License.Handler.STR3428 || lowerType == global::SytaRa.License.Handler.STR1297 || lowerType == global::SytaRa.License.Handler.STR327)
                        {
                            this.mDbType = DbType.Currency;
                            this.mUIType = UIType.Numeric;
                        }
                        else
                        {
                            this.mUIType = UIType.Number;
                        }
                        this.mClrAssemblyName = typeof(Decimal).Assembly.FullName;

                        // The Decimal size is four ints, so 4 × 4 = 16 bytes.
                        this.mBaseSize = this.mEstimatedSize = sizeof(int) * 4;
                        break;
                    case global::SytaRa.License.Handler.STR2225:
                    case global::SytaRa.License.Handler.STR147:
                    case global::SytaRa.License.Handler.STR2464:
                        this.mClrName = typeof(Double).Name;
                        this.mClrFullTypeName = typeof(Double).FullName;
                        this.mDbType = DbType.Double;
                        this.mUIType = UIType.Number;
                        this.mClrAssemblyName = typeof(Double).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Double);
                        break;
                    case global::SytaRa.License.Handler.STR3065:
                    case global::SytaRa.License.Handler.STR2861:
                    case global::SytaRa.License.Handler.STR2263:
                        this.mClrName = typeof(Single).Name;
                        this.mClrFullTypeName = typeof(Single).FullName;
                        this.mDbType = DbType.Single;
                        this.mUIType = UIType.Number;
                        this.mClrAssemblyName = typeof(Single).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Single);
                        break;
                    case global::SytaRa.License.Handler.STR2594:
                    case global::SytaRa.License.Handler.STR1489:
                    case global::SytaRa.License.Handler.STR253:
                        this.mClrName = typeof(Int16).Name;
                        this.mClrFullTypeName = typeof(Int16).FullName;
                        this.mDbType = DbType.Int16;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(Int16).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(Int16);
                        break;
                    case global::SytaRa.License.Handler.STR730:
                    case global::SytaRa.License.Handler.STR2375:
                    case global::SytaRa.License.Handler.STR2589:
                        this.mClrName = typeof(UInt16).Name;
                        this.mClrFullTypeName = typeof(UInt16).FullName;
                        this.mDbType = DbType.UInt16;
                        this.mUIType = UIType.Integer;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(UInt16).Assembly.FullName;

                        this.mBaseSize = this.mEstimatedSize = sizeof(UInt16);
                        break;
                    case global::SytaRa.License.Handler.STR3239:
                    case global::SytaRa.License.Handler.STR1261:
                    case global::SytaRa.License.Handler.STR2485:
                    case global::SytaRa.License.Handler.STR2615:
                        this.mClrName = typeof(Object).Name;
                        this.mClrFullTypeName = typeof(Object).FullName;
                        this.mDbType = DbType.Object;
                        this.mUIType = UIType.Object;
                        this.mClrAssemblyName = typeof(Object).Assembly.FullName;
                        break;
                    case global::SytaRa.License.Handler.STR2215:
                    case global::SytaRa.License.Handler.STR3445:
                    case global::SytaRa.License.Handler.STR2447:
                    case global::SytaRa.License.Handler.STR3005:
                        this.mClrName = typeof(Guid).Name;
                        this.mClrFullTypeName = typeof(Guid).FullName;
                        this.mDbType = DbType.Guid;
                        this.mUIType = UIType.Identifier;
                        this.mIsLengthIndependentOfType = true;
                        this.mIsUnsigned = false;
                        this.mClrAssemblyName = typeof(Guid).Assembly.FullName;

                        // A Guid is sixteen bytes.
                        this.mBaseSize = this.mEstimatedSize = 16;
                        break;
                    // This alias shares the byte array type and Binary column with the blob branch
                    // but uses the signature editor and sets no length or unbounded flag.
                    case global::SytaRa.License.Handler.STR1168:
                        this.mClrName = typeof(Byte[]).Name;
                        this.mClrFullTypeName = typeof(Byte[]).FullName;
                        this.mDbType = DbType.Binary;
                        this.mUIType = UIType.Signature;
                        this.mClrAssemblyName = typeof(Byte[]).Assembly.FullName;
                        break;
                    default:
                        {
                            // Unrecognised names are first checked against enumerations declared
                            // in the project, whose column type, flags editor and estimated size
                            // come from that declaration; the CLR names are left as loaded.
                            if (ProjectEnumeration != null)
                            {
                                this.mDbType = ProjectEnumeration.EnumDbType;

                                if (ProjectEnumeration.IsFlags)
                                {
                                    this.mUIType = UIType.FlagsEnumeration;
                                }
                                else
                                {
                                    this.mUIType = UIType.Enumeration;
                                }

                                this.mIsLengthIndependentOfType = true;
                                this.mIsUnsigned = false;
                                this.mBaseSize = this.mEstimatedSize = ProjectEnumeration.EstimatedSize;
                            }
                            else
                            {
                                // Otherwise the name is resolved as a runtime enum type; when
                                // found, the column type and size follow its underlying integer
                                // type and the CLR names and assembly are replaced by the resolved
                                // type's own.
                                declaringType = Enumeration.GetEnumDeclaringType(this.mClrFullTypeName, this.mClrAssemblyName);

                                if (declaringType != null)
                                {
                                    this.mDbType = Enumeration.GetEnumDbType(Enum.GetUnderlyingType(declaringType));

                                    if (ConvertUtilities.IsFlagsEnum(declaringType))
                                    {
                                        this.mUIType = UIType.FlagsEnumeration;
                                    }
                                    else
                                    {
                                        this.mUIType = UIType.Enumeration;
                                    }

                                    this.mIsLengthIndependentOfType = true;
                                    this.mIsUnsigned = false;
                                    this.mBaseSize = this.mEstimatedSize = Enumeration.GetEstimatedSize(Enum.GetUnderlyingType(declaringType).FullName);

                                    this.mClrName = declaringType.Name;
                                    this.mClrFullTypeName = declaringType.FullName;
                                    this.mClrAssemblyName = declaringType.Assembly.FullName;
                                }
                                else
                                {
                                    // A type that is neither a project nor a runtime enum is
                                    // stored as Object; an XmlDocument gets the XML editor and a
                                    // CultureInfo the integer editor, compared by lower-cased full
                                    // name.
                                    this.mDbType = DbType.Object;

                                    if (lowerType == typeof(XmlDocument).FullName.ToLowerInvariant())
                                    {
                                        this.mUIType = UIType.Xml;
                                    }
                                    else if (lowerType == typeof(CultureInfo).FullName.ToLowerInvariant())
                                    {
                                        this.mUIType = UIType.Integer;
                                    }
                                    else
                                    {
                                        this.mUIType = UIType.Object;
                                    }
                                }
                            }
                        }
                        break;
                }

                // When no branch fixed an assembly, a native member's assembly is preferred,
                // otherwise the name is resolved from the full type name; the resolution gets the
                // still-null field as its second argument.
                if (this.mClrAssemblyName == null)
                {
                    if (this.mNativeMemberInfo != null)
                    {
                        this.mClrAssemblyName = this.mNativeMemberInfo.GetType().Assembly.FullName;
                    }
                    else
                    {
                        this.mClrAssemblyName = ResolveClrShortAssemblyName(this.mClrFullTypeName, this.mClrAssemblyName);
                    }
                }

                // The lookup key is the full type name, with ":" and the assembly name appended
                // only when an assembly is known; for example a full name "A.B" in assembly "X"
                // gives "A.B:X".
                string key = this.mClrFullTypeName;

                if (this.mClrAssemblyName != null)
                {
                    key += ":" + this.mClrAssemblyName;
                }

                // This second pass runs for every branch of the switch, so a type registered as an
                // enumeration gets its column type from the enum even when the switch already
                // assigned one; only an UnknownBoolean.True answer counts, so False and Unknown
                // fall through to the native or other-type checks.
                if (key != null && Enumeration.IsEnumType(key) == UnknownBoolean.True)
                {
                    this.mDbType = Enumeration.GetEnumDbType(AssemblyUtilities.GetType(key));
                }
                else if (this.mNativeMemberInfo != null)
                {
                    this.mDbType = CodeFluentPersistence.GetDbType(this.mNativeMemberInfo.PropertyType);
                }
                else if (IsOtherType)
                {
                    if (lowerType == typeof(CultureInfo).FullName.ToLowerInvariant())
                    {
                        this.mDbType = DbType.Int32;
                    }
                    else
                    {
                        this.mDbType = DbType.Binary;
                    }
                }

                GetValueSize();
                
                // A user-login property is always stored as a string column, whatever type the
                // switch or enum detection chose, and the column follows the unicode persistence
                // setting; the explicit "dbtype" attribute below can still replace it.
                if ((this.mPropertyCategory & PropertyCategory.UserLogin) == PropertyCategory.UserLogin)
                {
                    if (this.IsPersistenceUnicode)
                    {
                        this.mDbType = DbType.String;
                    }
                    else
                    {
                        this.mDbType = DbType.AnsiString;
                    }
                }

                // An explicit "dbtype" attribute is applied after every derived rule, so it takes
                // precedence over the switch, enum detection, native reflection and the user-login
                // override; moving any of those below this line would silently ignore the
                // attribute.
                this.mDbType = LoadEnum<DbType>("dbtype", mDbType);

                // With a native member the editor kind is recomputed from its real property type,
                // replacing the switch result; an empty type full name is reported as an error
                // rather than used.
                if (this.mNativeMemberInfo != null)
                {
                    if (string.IsNullOrEmpty(this.mNativeMemberInfo.PropertyType.FullName))
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, Project.LanguageProvider.CreateText(global::SytaRa.License.Handler.STR14, Name, this.Entity.ClrFullTypeName)));
                    }
                    else
                    {
                        this.mUIType = GetUIType(this.mNativeMemberInfo.PropertyType.FullName);
                    }
                }
                else if ((this.mPropertyCategory & PropertyCategory.Fixed) == PropertyCategory.Fixed)
                {
                    if (this.mDbType == DbType.AnsiString || this.mDbType == DbType.String)
                    {
                        this.mUIType = UIType.Xml;
                    }
                }

                // Likewise an explicit "uitype" attribute wins over both the switch result and the
                // editor kind recomputed from native reflection or the fixed category, because it
                // is read last.
                this.mUIType = LoadEnum<UIType>("uitype", this.mUIType); 

                // A value type is forced nullable when its entity turns on automatic nullable
                // properties and the property is nullable; otherwise a native member is nullable
                // only when its type is constructed from Nullable<>, and the stored value is kept
                // if neither applies. The element attribute read next can still override any of
                // these.
                bool boundary;
                if (IsValueType == UnknownBoolean.True && this.Entity != null && this.Entity.AutoModelNullableProperties && this.IsNullable)
                {
                    boundary = true;
                }
                else if (this.mNativeMemberInfo != null)
                {
                    boundary = this.mNativeMemberInfo.PropertyType.IsGenericType && this.mNativeMemberInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>);
                }
                else
                {
                    boundary = this.mBoundary;
                }

                this.mBoundary = XmlUtilities.GetAttribute(Element, global::SytaRa.License.Handler.STR2656, boundary);

                // Unbounded values such as RTF, image, sound, video and document blobs are
                // rejected on a lightweight entity, and the error is raised only after every other
                // setting has been loaded.
                if (this.mIsUnbounded && this.Entity != null && this.Entity.IsLightWeight)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, Project.LanguageProvider.CreateText(global::SytaRa.License.Handler.STR1093, this.Entity.ClrFullTypeName)));
                }
            }
        }
    }
}
