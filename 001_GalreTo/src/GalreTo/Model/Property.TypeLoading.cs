/*
 * Maps a property's declared type, read from its XML element, onto a CLR type name, full name and
 * assembly, a DbType column type, a UIType editor kind, byte sizes and flags such as length
 * independence, unboundedness and the nullable boundary. LoadType drives the work. It resolves an
 * assembly, then either fills fixed values for an unspecified property or calls LoadClrName and
 * CheckIntegrity, runs a long chain of case-insensitive name tests, and falls back to project or
 * reflected enumerations. Later stages reread "size", "dbtype" and "uitype" attributes so explicit
 * values override derived ones. The helpers share instance fields, so LoadClrName must run before
 * any test reads _clrName.
 */
using System;
using System.ComponentModel;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using System.Data;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Runtime.UI;
using System.Reflection;
using System.Globalization;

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
        /// earlier ones: type-name mapping, enum or native reflection correction, user-login override,
        /// explicit "dbtype" attribute, native or fixed editor kind, explicit "uitype" attribute,
        /// then boundary.
        /// </summary>
        /// <summary>
        /// Reads the declared CLR type name of the property (its type attribute).
        /// </summary>
        private void LoadClrName(XmlElement element)
        {
            // The typeName attribute is tried first; when it is missing or Nullify yields null for
            // it, the TypeName member supplies the name instead, so _clrName always prefers the
            // element over the member.
            this._clrName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "typeName", (string)null), true) ?? this.TypeName;
        }

        /// <summary>
        /// Reports a property whose declared type name is empty.
        /// </summary>
        private void CheckIntegrity(string clrName)
        {
            // Both null and empty names fail here, with the property name formatted into the
            // PropertyTypeNameMissing resource text; passing this check keeps the later ToLower
            // call from running on a null name.
            if (string.IsNullOrEmpty(clrName))
                throw new CodeFluentException(this, MessageFormatter.Format(Strings.GetString("PropertyTypeNameMissing"), this.Name));
        }

        /// <summary>
        /// Applies an explicit "size" attribute to the estimated size computed from the type.
        /// </summary>
        private void GetValueSize()
        {
            // The default -1 stands for an absent attribute, and only positive values are kept, so
            // size="0" or a negative size leaves the type-based estimate alone; mBaseSize is not
            // touched, so size="200" on an Int32 property gives an estimate of 200 while the base
            // size stays 4.
            int size = XmlUtilities.GetAttribute(Element, "size", -1);
            if (size > 0)
                this.mEstimatedSize = size;
        }

        /// <summary>
        /// Needs Element, TypeName, mPropertyCategory, mNativeMemberInfo and Entity to be set
        /// before it runs, since its stages read them; it writes the CLR name fields, _dbType,
        /// _uiType, the size and length flags and mBoundary, and can throw through CheckIntegrity
        /// or report errors through Project.Throw.
        /// </summary>
        private void LoadType()
        {
            // The first assembly guess combines TypeName with an assembly attribute from the
            // element; built-in branches below replace it with the framework type's assembly, so
            // it survives only for enumeration and unresolved types.
            this._clrAssemblyName = ResolveAssemblyName(TypeName, GetAttribute(global::SytaRa.License.Handler.GetValue<string>(3110, Assembly.GetExecutingAssembly()), (string)null));

            // An unspecified property skips all name parsing: it gets a looked-up CLR name that
            // also serves as its full name, an Object column, the default editor, and only an
            // explicit size.
            if (IsUnspecified)
            {
                this._clrName = global::SytaRa.License.Handler.GetValue<string>(2590, Assembly.GetExecutingAssembly());
                this._clrFullTypeName = this._clrName;
                this._dbType = DbType.Object;
                this._uiType = UIType.Default;
                this.mIsLengthIndependentOfType = false;

                GetValueSize();
            }
            else
            {
                // Every comparison below reads _clrName, so it must be loaded before the integrity
                // check and the lowering step.
                LoadClrName(Element);
                // The integrity check runs on the declared name before it is lowered, and the
                // type-name tests compare against lower-invariant text, so matching ignores case and
                // culture.
                CheckIntegrity(this._clrName);

                string lowerType = this._clrName.ToLower(CultureInfo.InvariantCulture);

                // Only the reflected-enumeration fallback assigns this variable.
                Type declaringType;

                // Each branch compares lowerType against names looked up through the license
                // handler, and the first match wins, so a name listed in two branches only ever
                // reaches the earlier one. This branch maps to TimeSpan stored as an Int64 column
                // with the Duration editor.
                if (lowerType == global::SytaRa.License.Handler.GetValue<string>(498, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2317, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2772, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1759, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(TimeSpan).Name;
                    this._clrFullTypeName = typeof(TimeSpan).FullName;
                    this._dbType = DbType.Int64;
                    this._uiType = UIType.Duration;
                    this._clrAssemblyName = typeof(TimeSpan).Assembly.FullName;

                    // The chained assignment sets base and estimated size to 8 bytes; GetValueSize
                    // later may replace only the estimate.
                    this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(3027, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1769, Assembly.GetExecutingAssembly()))
                {
                    // A DateTimeOffset keeps its offset in a DateTimeOffset column with the
                    // DateTime editor and a fixed 10-byte estimate.
                    this._clrName = typeof(DateTimeOffset).Name;
                    this._clrFullTypeName = typeof(DateTimeOffset).FullName;
                    this._uiType = UIType.DateTime;
                    this._dbType = DbType.DateTimeOffset;
                    this._clrAssemblyName = typeof(DateTimeOffset).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = 10;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2409, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1998, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2272, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(663, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(691, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(DateTime).Name;
                    this._clrFullTypeName = typeof(DateTime).FullName;
                    // All five names share the DateTime CLR type; these inner tests only choose
                    // the editor and column: one name gives Date/Date, one Time/Time, one
                    // DateTime/DateTime2, and the remaining two fall to DateTime/DateTime.
                    if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2409, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Date;
                        this._dbType = DbType.Date;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1998, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Time;
                        this._dbType = DbType.Time;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(691, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.DateTime;
                        this._dbType = DbType.DateTime2;
                    }
                    else
                    {
                        this._uiType = UIType.DateTime;
                        this._dbType = DbType.DateTime;
                    }
                    this._clrAssemblyName = typeof(DateTime).Assembly.FullName;
                    // Every DateTime variant counts as length-independent and is sized as 8 bytes,
                    // whatever column it received.
                    this.mIsLengthIndependentOfType = true;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1913, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3380, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1191, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(616, Assembly.GetExecutingAssembly()))
                {
                    // Integer branches set the CLR type, its matching DbType, the Integer editor
                    // and length independence, and size from sizeof, here 4 bytes.
                    this._clrName = typeof(Int32).Name;
                    this._clrFullTypeName = typeof(Int32).FullName;
                    this._dbType = DbType.Int32;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(Int32).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Int32);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1341, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1900, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1887, Assembly.GetExecutingAssembly()))
                {
                    // Maps to a UInt32 column with a 4-byte size.
                    this._clrName = typeof(UInt32).Name;
                    this._clrFullTypeName = typeof(UInt32).FullName;
                    this._dbType = DbType.UInt32;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(UInt32).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(UInt32);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(3294, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2103, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(419, Assembly.GetExecutingAssembly()))
                {
                    // Maps to an Int64 column with an 8-byte size.
                    this._clrName = typeof(Int64).Name;
                    this._clrFullTypeName = typeof(Int64).FullName;
                    this._dbType = DbType.Int64;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(Int64).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2825, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2816, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(995, Assembly.GetExecutingAssembly()))
                {
                    // Maps to a UInt64 column; sizeof(Int64) gives the same 8 bytes as a UInt64.
                    this._clrName = typeof(UInt64).Name;
                    this._clrFullTypeName = typeof(UInt64).FullName;
                    this._dbType = DbType.UInt64;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(UInt64).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Int64);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2682, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(290, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(598, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2354, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(950, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2436, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(699, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3377, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1930, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(784, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly()))
                {
                    // Eleven names map to String. The column depends only on IsPersistenceUnicode,
                    // String when true and AnsiString otherwise, and this branch sets no base or
                    // estimated size.
                    this._clrName = typeof(String).Name;
                    this._clrFullTypeName = typeof(String).FullName;

                    if (IsPersistenceUnicode)
                    {
                        this._dbType = DbType.String;
                    }
                    else
                    {
                        this._dbType = DbType.AnsiString;
                    }

                    // Of the eleven names, two get MultiLines, one Multimedia, two OneLine, one
                    // Xml, and the other five Text.
                    if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1930, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(950, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.MultiLines;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2354, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Multimedia;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(598, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(290, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.OneLine;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2682, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Xml;
                    }
                    else
                    {
                        this._uiType = UIType.Text;
                    }

                    // This prefix test runs after the editor chain, so a matching name ends as
                    // Password whatever editor the chain picked.
                    if (lowerType.StartsWith(global::SytaRa.License.Handler.GetValue<string>(2265, Assembly.GetExecutingAssembly())))
                    {
                        this._uiType = UIType.Password;
                    }

                    // Only four of the eleven names count as length-independent, and mIsUnsigned
                    // is then set to that same value.
                    this.mIsLengthIndependentOfType = lowerType == global::SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(784, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(290, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(598, Assembly.GetExecutingAssembly());
                    this.mIsUnsigned = this.mIsLengthIndependentOfType;
                    this._clrAssemblyName = typeof(String).Assembly.FullName;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2213, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1276, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2467, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2399, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(Boolean).Name;
                    this._clrFullTypeName = typeof(Boolean).FullName;
                    this._clrAssemblyName = typeof(Boolean).Assembly.FullName;

                    this._dbType = DbType.Boolean;
                    this._uiType = UIType.Boolean;

                    // A boolean is estimated at one byte, sizeof(byte).
                    this.mBaseSize = this.mEstimatedSize = sizeof(byte);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2762, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2983, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1773, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2663, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1311, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3314, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1576, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3312, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1484, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2403, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3364, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(19, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(572, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2655, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3067, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1352, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2597, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1060, Assembly.GetExecutingAssembly()))
                {
                    // Eighteen names map to a byte array in a Binary column; the inner tests pick
                    // the editor and, for the media kinds, mark the value unbounded.
                    this._clrName = typeof(Byte[]).Name;
                    this._clrFullTypeName = typeof(Byte[]).FullName;
                    this._clrAssemblyName = typeof(Byte[]).Assembly.FullName;

                    this._dbType = DbType.Binary;

                    if (lowerType == global::SytaRa.License.Handler.GetValue<string>(3364, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1484, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2403, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.RTF;
                        // A _maxLength of -1 together with mIsUnbounded means no length limit; the
                        // final check in this method reports such a property on a lightweight
                        // entity.
                        this._maxLength = -1;
                        this.mIsUnbounded = true;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2663, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1311, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2762, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Image;
                        this._maxLength = -1;
                        this.mIsUnbounded = true;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2983, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1773, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Sound;
                        this._maxLength = -1;
                        this.mIsUnbounded = true;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1576, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3314, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3312, Assembly.GetExecutingAssembly()))
                    {
                        this._uiType = UIType.Video;
                        this._maxLength = -1;
                        this.mIsUnbounded = true;
                    }
                    else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(19, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2655, Assembly.GetExecutingAssembly()))
                    {
                        this._maxLength = -1;
                        this.mIsUnbounded = true;
                        this._uiType = UIType.Document;
                    }
                    else
                    {
                        // The five names not caught above get the File editor and keep whatever
                        // _maxLength and mIsUnbounded held before.
                        this._uiType = UIType.File;
                    }
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2026, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2025, Assembly.GetExecutingAssembly()))
                {
                    // A byte is one length-independent byte with the Integer editor.
                    this._clrName = typeof(Byte).Name;
                    this._clrFullTypeName = typeof(Byte).FullName;
                    this.mIsLengthIndependentOfType = true;
                    this._dbType = DbType.Byte;
                    this._uiType = UIType.Integer;
                    this._clrAssemblyName = typeof(Byte).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Byte);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(889, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(584, Assembly.GetExecutingAssembly()))
                {
                    // A signed byte mirrors the byte branch with an SByte column.
                    this._clrName = typeof(SByte).Name;
                    this._clrFullTypeName = typeof(SByte).FullName;
                    this.mIsLengthIndependentOfType = true;
                    this._dbType = DbType.SByte;
                    this._uiType = UIType.Integer;
                    this._clrAssemblyName = typeof(SByte).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(SByte);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(195, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2414, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(Char).Name;
                    this._clrFullTypeName = typeof(Char).FullName;
                    // Storage follows the unicode setting: an Int16 column and a 2-byte size when
                    // unicode, otherwise a Byte column and a 1-byte size.
                    if (IsPersistenceUnicode)
                    {
                        this._dbType = DbType.Int16;
                        this.mBaseSize = this.mEstimatedSize = sizeof(Char);
                    }
                    else
                    {
                        this._dbType = DbType.Byte;
                        this.mBaseSize = this.mEstimatedSize = sizeof(Byte);
                    }
                    this._uiType = UIType.Character;
                    this._clrAssemblyName = typeof(Char).Assembly.FullName;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(327, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2849, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1297, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3428, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1760, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(824, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(Decimal).Name;
                    this._clrFullTypeName = typeof(Decimal).FullName;
                    this._dbType = DbType.Decimal;

                    // Four of the six names become a Currency column with the Numeric editor; the
                    // other two keep the Decimal column with the Number editor.
                    if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2849, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3428, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1297, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(327, Assembly.GetExecutingAssembly()))
                    {
                        this._dbType = DbType.Currency;
                        this._uiType = UIType.Numeric;
                    }
                    else
                    {
                        this._uiType = UIType.Number;
                    }
                    this._clrAssemblyName = typeof(Decimal).Assembly.FullName;

                    // sizeof(int) * 4 is 16 bytes, the storage of a decimal value.
                    this.mBaseSize = this.mEstimatedSize = sizeof(int) * 4;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2225, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(147, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2464, Assembly.GetExecutingAssembly()))
                {
                    // Double and single both use the Number editor, sized by sizeof as 8 and 4
                    // bytes.
                    this._clrName = typeof(Double).Name;
                    this._clrFullTypeName = typeof(Double).FullName;
                    this._dbType = DbType.Double;
                    this._uiType = UIType.Number;
                    this._clrAssemblyName = typeof(Double).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Double);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(3065, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2861, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2263, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(Single).Name;
                    this._clrFullTypeName = typeof(Single).FullName;
                    this._dbType = DbType.Single;
                    this._uiType = UIType.Number;
                    this._clrAssemblyName = typeof(Single).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Single);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2594, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1489, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(253, Assembly.GetExecutingAssembly()))
                {
                    // Int16 and UInt16 are 2-byte integers with the Integer editor.
                    this._clrName = typeof(Int16).Name;
                    this._clrFullTypeName = typeof(Int16).FullName;
                    this._dbType = DbType.Int16;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(Int16).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(Int16);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(730, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2375, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2589, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(UInt16).Name;
                    this._clrFullTypeName = typeof(UInt16).FullName;
                    this._dbType = DbType.UInt16;
                    this._uiType = UIType.Integer;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(UInt16).Assembly.FullName;

                    this.mBaseSize = this.mEstimatedSize = sizeof(UInt16);
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(3239, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(1261, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2485, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2615, Assembly.GetExecutingAssembly()))
                {
                    // No size is set for Object, so the size fields keep any earlier values and
                    // only an explicit size changes the estimate.
                    this._clrName = typeof(Object).Name;
                    this._clrFullTypeName = typeof(Object).FullName;
                    this._dbType = DbType.Object;
                    this._uiType = UIType.Object;
                    this._clrAssemblyName = typeof(Object).Assembly.FullName;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(2215, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3445, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(2447, Assembly.GetExecutingAssembly()) || lowerType == global::SytaRa.License.Handler.GetValue<string>(3005, Assembly.GetExecutingAssembly()))
                {
                    this._clrName = typeof(Guid).Name;
                    this._clrFullTypeName = typeof(Guid).FullName;
                    this._dbType = DbType.Guid;
                    this._uiType = UIType.Identifier;
                    this.mIsLengthIndependentOfType = true;
                    this.mIsUnsigned = false;
                    this._clrAssemblyName = typeof(Guid).Assembly.FullName;

                    // 16 bytes is the size of a Guid.
                    this.mBaseSize = this.mEstimatedSize = 16;
                }
                else if (lowerType == global::SytaRa.License.Handler.GetValue<string>(1168, Assembly.GetExecutingAssembly()))
                {
                    // This single name gives a byte array with the Signature editor; unlike the
                    // binary branch it sets no length limit or unbounded flag.
                    this._clrName = typeof(Byte[]).Name;
                    this._clrFullTypeName = typeof(Byte[]).FullName;
                    this._dbType = DbType.Binary;
                    this._uiType = UIType.Signature;
                    this._clrAssemblyName = typeof(Byte[]).Assembly.FullName;
                }
                else
                {
                    {
                        // A name matching no listed type is tried as an enumeration; a
                        // project-declared one supplies column, flags-based editor and size, while
                        // the CLR name fields keep the values read from the element.
                        if (ProjectEnumeration != null)
                        {
                            this._dbType = ProjectEnumeration.EnumDbType;

                            if (ProjectEnumeration.IsFlags)
                            {
                                this._uiType = UIType.FlagsEnumeration;
                            }
                            else
                            {
                                this._uiType = UIType.Enumeration;
                            }

                            this.mIsLengthIndependentOfType = true;
                            this.mIsUnsigned = false;
                            this.mBaseSize = this.mEstimatedSize = ProjectEnumeration.EstimatedSize;
                        }
                        else
                        {
                            // Without a project enumeration, reflection looks for a real enum by
                            // full name and assembly; when found, its underlying integer type
                            // decides the column and estimate, e.g. an enum over Int16 is sized by
                            // GetEstimatedSize("System.Int16"), and the enum's own names replace
                            // the CLR fields.
                            declaringType = Enumeration.GetEnumDeclaringType(this._clrFullTypeName, this._clrAssemblyName);

                            if (declaringType != null)
                            {
                                this._dbType = Enumeration.GetEnumDbType(Enum.GetUnderlyingType(declaringType));

                                if (ConvertUtilities.IsFlagsEnum(declaringType))
                                {
                                    this._uiType = UIType.FlagsEnumeration;
                                }
                                else
                                {
                                    this._uiType = UIType.Enumeration;
                                }

                                this.mIsLengthIndependentOfType = true;
                                this.mIsUnsigned = false;
                                this.mBaseSize = this.mEstimatedSize = Enumeration.GetEstimatedSize(Enum.GetUnderlyingType(declaringType).FullName);

                                this._clrName = declaringType.Name;
                                this._clrFullTypeName = declaringType.FullName;
                                this._clrAssemblyName = declaringType.Assembly.FullName;
                            }
                            else
                            {
                                // Unresolved types get an Object column; the lower-cased full-name
                                // tests give XmlDocument the Xml editor and CultureInfo the
                                // Integer editor, so these must be written as full names such as
                                // System.Xml.XmlDocument to match.
                                this._dbType = DbType.Object;

                                if (lowerType == typeof(XmlDocument).FullName.ToLowerInvariant())
                                {
                                    this._uiType = UIType.Xml;
                                }
                                else if (lowerType == typeof(CultureInfo).FullName.ToLowerInvariant())
                                {
                                    this._uiType = UIType.Integer;
                                }
                                else
                                {
                                    this._uiType = UIType.Object;
                                }
                            }
                        }
                    }
                }

                // Every built-in branch and the reflected-enum branch set an assembly, so only the
                // project-enumeration and unresolved paths can reach here with null; a native
                // member then supplies one, otherwise resolution is retried from the full type
                // name.
                if (this._clrAssemblyName == null)
                {
                    if (this.mNativeMemberInfo != null)
                    {
                        this._clrAssemblyName = this.mNativeMemberInfo.GetType().Assembly.FullName;
                    }
                    else
                    {
                        this._clrAssemblyName = ResolveAssemblyName(this._clrFullTypeName, this._clrAssemblyName);
                    }
                }

                // The lookup key is the full type name, followed by a colon and the assembly name
                // when one is known.
                string key = this._clrFullTypeName;

                if (this._clrAssemblyName != null)
                {
                    key += ":" + this._clrAssemblyName;
                }

                // This second pass runs for every branch of the type-name tests, so a type registered as an
                // enumeration gets its column type from the enum even when those tests already
                // assigned one; only an UnknownBoolean.True answer counts, so False and Unknown
                // fall through to the native or other-type checks.
                if (key != null && Enumeration.IsEnumType(key) == UnknownBoolean.True)
                {
                    this._dbType = Enumeration.GetEnumDbType(AssemblyUtilities.GetType(key));
                }
                else if (this.mNativeMemberInfo != null)
                {
                    // A native member's real property type decides the column through
                    // GalreToPersistence.GetDbType, replacing the branch result.
                    this._dbType = GalreToPersistence.GetDbType(this.mNativeMemberInfo.PropertyType);
                }
                else if (IsOtherType)
                {
                    // When IsOtherType holds, a CultureInfo is stored as Int32 and any other type
                    // as Binary.
                    if (lowerType == typeof(CultureInfo).FullName.ToLowerInvariant())
                    {
                        this._dbType = DbType.Int32;
                    }
                    else
                    {
                        this._dbType = DbType.Binary;
                    }
                }

                // Reading the explicit size here, after every branch, lets it replace any estimate
                // they set.
                GetValueSize();
                
                // A user-login property is always stored as a string column, whatever type the
                // type-name tests or enum detection chose, and the column follows the unicode persistence
                // setting; the explicit "dbtype" attribute below can still replace it.
                if ((this.mPropertyCategory & PropertyCategory.UserLogin) == PropertyCategory.UserLogin)
                {
                    if (this.IsPersistenceUnicode)
                    {
                        this._dbType = DbType.String;
                    }
                    else
                    {
                        this._dbType = DbType.AnsiString;
                    }
                }

                // An explicit "dbtype" attribute is applied after every derived rule, so it takes
                // precedence over the type-name tests, enum detection, native reflection and the user-login
                // override; moving any of those below this line would silently ignore the
                // attribute.
                this._dbType = XmlUtilities.GetAttribute<DbType>(Element, "dbtype", _dbType);

                // With a native member the editor kind is recomputed from its real property type,
                // replacing the type-name result; an empty type full name is reported as an error
                // rather than used.
                if (this.mNativeMemberInfo != null)
                {
                    if (string.IsNullOrEmpty(this.mNativeMemberInfo.PropertyType.FullName))
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(global::SytaRa.License.Handler.GetValue<string>(14, Assembly.GetExecutingAssembly()), Name, this.Entity.ClrFullTypeName)));
                    }
                    else
                    {
                        this._uiType = GetPropertyUIType(this.mNativeMemberInfo.PropertyType.FullName);
                    }
                }
                else if ((this.mPropertyCategory & PropertyCategory.Fixed) == PropertyCategory.Fixed)
                {
                    // A fixed-category property with a string column switches to the Xml editor;
                    // other columns keep the editor chosen above.
                    if (this._dbType == DbType.AnsiString || this._dbType == DbType.String)
                    {
                        this._uiType = UIType.Xml;
                    }
                }

                // Likewise an explicit "uitype" attribute wins over both the type-name result and the
                // editor kind recomputed from native reflection or the fixed category, because it
                // is read last.
                this._uiType = XmlUtilities.GetAttribute<UIType>(Element, "uitype", this._uiType); 

                // boundary is the default for the attribute read below, derived from the first
                // rule that applies.
                bool boundary;
                // This rule needs IsValueType to be exactly True, an entity with
                // AutoModelNullableProperties and a nullable property; for example a nullable
                // Int32 there gets true even without a native member.
                if (IsValueType == UnknownBoolean.True && this.Entity != null && this.Entity.AutoModelNullableProperties && this.IsNullable)
                {
                    boundary = true;
                }
                else if (this.mNativeMemberInfo != null)
                {
                    // For a native member only a Nullable<T> property type gives true: int? yields
                    // true, while int or string yield false.
                    boundary = this.mNativeMemberInfo.PropertyType.IsGenericType && this.mNativeMemberInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>);
                }
                else
                {
                    // Otherwise the current mBoundary value is kept as the default.
                    boundary = this.mBoundary;
                }

                // The attribute, named by a looked-up key, replaces the derived default whenever
                // the element carries it.
                this.mBoundary = XmlUtilities.GetAttribute(Element, global::SytaRa.License.Handler.GetValue<string>(2656, Assembly.GetExecutingAssembly()), boundary);

                // An unbounded property, such as the RTF, image, sound, video or document kinds of
                // the binary branch, is passed to Project.Throw when its entity is lightweight,
                // with the entity's CLR full type name in the message.
                if (this.mIsUnbounded && this.Entity != null && this.Entity.IsLightWeight)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(global::SytaRa.License.Handler.GetValue<string>(1093, Assembly.GetExecutingAssembly()), this.Entity.ClrFullTypeName)));
                }
            }
        }
    }
}
