/*
 * Describes enum members as starter wizard items and reads them back by reflection. Callers list
 * an enum's visible members with GetAttributes, or look up a single value with GetAttribute. Each
 * result carries the member's name, boxed value, display name, description and image index. Blank
 * fields are filled from a DescriptionAttribute or from the decamelized member name. Members whose
 * Show is false are left out, IsPossibleArchitecture filters items by a comma-separated
 * architecture list, and GetGroupName gives a readable label for a group value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StarterWizardItemAttribute : Attribute
    {
        public StarterWizardItemAttribute()
            : this(null)
        {
        }

        public StarterWizardItemAttribute(string displayName)
            : this(displayName, 0)
        {
        }

        /// <summary>
        /// Show starts true, so a member that has this attribute is listed unless it opts out; the
        /// shorter constructors pass a null display name and image index 0.
        /// </summary>
        public StarterWizardItemAttribute(string displayName, int imageIndex)
        {
            DisplayName = displayName;
            ImageIndex = imageIndex;
            Show = true;
        }

        public bool Show { get; set; }

        public StarterWizardArchitectureGroup Group { get; set; }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; set; }

        public int ImageIndex { get; set; }

        private List<StarterWizardArchitectureType> _possibleArchitectures;
        /// <summary>
        /// Comma-separated architecture names, parsed into _possibleArchitectures on the first
        /// IsPossibleArchitecture call only, so later changes to this string are not seen by that
        /// method.
        /// </summary>
        public string PossibleArchitectures { get; set; }
        public static string GetGroupName(StarterWizardArchitectureGroup group)
        {
            FieldInfo fieldInfo = typeof(StarterWizardArchitectureGroup).GetField(group.ToString());
            // Uses the description on the group's enum field when there is one, else the
            // decamelized member name.
            return AssemblyUtilities.GetDescription(fieldInfo, ConvertUtilities.Decamelize(group.ToString()));
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "No.")]
        public static StarterWizardItemAttribute GetAttribute(object enumValue)
        {
            if (enumValue == null)
            {
                throw new ArgumentNullException("enumValue");
            }
            // A value with no named member, such as an undefined number or a flags combination,
            // prints as digits or as a comma list, so no field matches and the check below throws.
            FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (fieldInfo == null)
            {
                throw new ArgumentException(null, "enumValue");
            }
            return GetAttribute(enumValue.GetType(), fieldInfo);
        }

        public bool IsPossibleArchitecture(StarterWizardArchitectureType architecture)
        {
            if (_possibleArchitectures == null)
            {
                _possibleArchitectures = new List<StarterWizardArchitectureType>(ConvertUtilities.SplitToList<StarterWizardArchitectureType>(PossibleArchitectures,','));
            }

            // An empty list means no restriction, so every architecture is accepted.
            if (_possibleArchitectures.Count == 0)
            {
                return true;
            }
            return _possibleArchitectures.Contains(architecture);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static StarterWizardItemAttribute GetAttribute(Type enumType, FieldInfo field)
        {
            object value = field.GetValue(null);
            string name = Enum.GetName(enumType, value);
            // A member without the attribute still gets a default item, which is visible and has
            // no display name or description.
            StarterWizardItemAttribute a = AssemblyUtilities.GetAttribute<StarterWizardItemAttribute>(field);
            if (a == null)
            {
                a = new StarterWizardItemAttribute();
            }
            if (!a.Show)
            {
                return null;
            }
            // An explicit Description on the attribute wins over a DescriptionAttribute on the
            // same field.
            if (a.Description == null)
            {
                DescriptionAttribute da = AssemblyUtilities.GetAttribute<DescriptionAttribute>(field);
                if (da != null)
                {
                        a.Description = da.Description;
                }
            }
            a.Name = field.Name;
            a.Value = value;
            if (a.DisplayName == null)
            {
                a.DisplayName = ConvertUtilities.Decamelize(a.Name);
            }
            return a;
        }

        public static IEnumerable<StarterWizardItemAttribute> GetAttributes(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentException(null, "enumType");
            }
            if (!enumType.IsEnum)
            {
                throw new ArgumentException(null, "enumType");
            }
            // Because this is an iterator, the argument checks above run on the first enumeration,
            // not at the call. The public static fields of an enum are its members.
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                StarterWizardItemAttribute a = GetAttribute(enumType, field);
                if (a != null)
                {
                    yield return a;
                }
            }
        }
    }
}
