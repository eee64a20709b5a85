// Members the producers read from GalreTo.Model (001) that 001 does not declare (yet). Written here as
// extension members over 001's public API so the producers build; they belong in 001 (producers-needs.md).
using System;
using System.Collections.Generic;
using GalreTo.Model.Code;
using GalreTo.Model.Design.Rules;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Model members the producers read, computed from the model's public members.
    /// </summary>
    public static class ProducerModelExtensions
    {
        extension(MethodParameter parameter)
        {
            /// <summary>Gets the parameter name in generated code (camel-cased, as BaseType.ParameterName).</summary>
            public string ParameterName => parameter.Name.Camel();
        }

        extension(Enumeration enumeration)
        {
            /// <summary>Gets the member whose numeric value equals a typed value (or that a value text names), or null.</summary>
            public EnumerationValue GetValue(object typedValue)
            {
                if (typedValue == null)
                    return null;

                object number = typedValue is string text ? enumeration.GetTypedValue(text) : typedValue;
                if (number == null)
                    return null;

                long value = Convert.ToInt64(number, System.Globalization.CultureInfo.InvariantCulture);
                foreach (EnumerationValue member in enumeration.Values)
                {
                    if ((long)member.TypedValue == value)
                        return member;
                }
                return null;
            }

            /// <summary>Gets a value as the enumeration's underlying integer type; null gives 0.</summary>
            public object GetUnderlyingTypedValue(object value)
            {
                return Convert.ChangeType(value ?? 0, enumeration.UnderlyingType, System.Globalization.CultureInfo.InvariantCulture);
            }

            /// <summary>Gets whether the model default is the CLR default (0).</summary>
            public bool IsSameClrDefaultValue
            {
                get
                {
                    object value = enumeration.GetTypedValue(enumeration.DefaultValue);
                    return value == null || Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture) == 0;
                }
            }
        }

        extension(BaseRule rule)
        {
            /// <summary>Gets the runtime type name resolved to a loaded type, or null.</summary>
            public Type RuntimeType => rule.RuntimeTypeName == null ? null : ConvertUtilities.GetType(rule.RuntimeTypeName);

            /// <summary>Gets the runtime type name as generated code writes it.</summary>
            public string ResolvedRuntimeType => rule.RuntimeType != null ? rule.RuntimeType.FullName : rule.RuntimeTypeName;
        }

        extension(RuleDescriptor)
        {
            /// <summary>Gets the errors of a rule instance: a rule without its element or runtime type name.</summary>
            public static IEnumerable<string> ValidateRule(BaseRule rule)
            {
                if (rule == null)
                    throw new ArgumentNullException("rule");

                if (rule.Rule == null)
                    yield return "the rule has no model element";
                else if (rule.RuntimeTypeName == null)
                    yield return "the rule has no runtime type name";
            }
        }

        extension(Project project)
        {
            /// <summary>Gets the project's "expandObjectPropertiesForSerialization" setting (default false).</summary>
            public bool MustExpandObjectPropertiesForSerialization =>
                XmlUtilities.GetAttribute(project.Element, "expandObjectPropertiesForSerialization", false);
        }
    }
}
