using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Utilities
{
	/// <summary>
	/// Provides a wrapper around an object visible from COM.
	/// </summary>
	public class ComVisibleWrapper : IReflect
	{
		/// <summary>
		/// Indicates various options regarding the way .NET values are marshaled to COM values.
		/// </summary>
        [Flags]
		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		public enum Options
		{
			/// <summary>
			/// No option.
			/// </summary>
			None = 0,

			/// <summary>
			/// Marshals a <see cref="Guid"/> as a byte array.
			/// </summary>
			MarshalGuidAsByteArray = 1,
			
			/// <summary>
			/// Marshals a <see cref="Guid"/> as a string.
			/// </summary>
			MarshalGuidAsString = 2,

			/// <summary>
			/// Only if <see cref="MarshalGuidAsString"/> is set. <see cref="Guid"/> format is B.
			/// </summary>
			GuidFormatB = 4,
			/// <summary>
			/// Only if <see cref="MarshalGuidAsString"/> is set. <see cref="Guid"/> format is P.
			/// </summary>
			GuidFormatP = 8,
			/// <summary>
			/// Only if <see cref="MarshalGuidAsString"/> is set. <see cref="Guid"/> format is N.
			/// </summary>
			GuidFormatN = 16,

			/// <summary>
			/// Marshal chars in System.Char (which are two-byte, Unicode characters) visible to
			/// COM environments as the wrapper class System.Runtime.InteropServices.BStrWrapper.
			/// </summary>
			MarshalCharAsString = 32,
			
			/// <summary>
			/// Default options.
			/// </summary>
			Default = MarshalGuidAsString,
		}

		/// <summary>
		/// Set once in the constructor and handed on to every wrapper this instance creates for
		/// returned objects.
		/// </summary>
		Options _options;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ComVisibleWrapper"/> class.
		/// </summary>
		/// <param name="obj">An <see cref="object"/> to wrap.</param>
		/// <param name="options"><see cref="Options"/> to use when marshaling the value.</param>
		public ComVisibleWrapper(object obj, Options options)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("o");
			}

			// Rejecting a wrapper here keeps UnderlyingObject from ever being a ComVisibleWrapper,
			// so the reflection below always describes a real type.
			if (obj is ComVisibleWrapper)
			{
				throw new ArgumentException(null, "o");
			}

			_options = options;
			UnderlyingObject = obj;
		}

		/// <summary>
		/// Gets the wrapped object.
		/// </summary>
		public object UnderlyingObject { get; private set; }

		/// <summary>
		/// Every IReflect member reports the runtime type of the wrapped object, not this class, so
		/// COM late binding sees the wrapped object's members.
		/// </summary>
		FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetField(name, bindingAttr);
		}

		FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetFields(bindingAttr);
		}

		MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetMember(name, bindingAttr);
		}

		MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetMembers(bindingAttr);
		}

		MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetMethod(name, bindingAttr);
		}

		MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetMethod(name, bindingAttr, binder, types, modifiers);
		}

		MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetMethods(bindingAttr);
		}

		PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetProperties(bindingAttr);
		}

		PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
		}

		PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
		{
			Type t = UnderlyingObject.GetType();
			return t.GetProperty(name, bindingAttr);
		}

		object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
		{
			// Members are looked up on the wrapped type, so a wrapper passed as target is swapped
			// for the object it holds.
			ComVisibleWrapper w = target as ComVisibleWrapper;
			if (w != null) 
			{
				target = w.UnderlyingObject;
			}
			
			Type t = UnderlyingObject.GetType();
			object o = t.InvokeMember(name, invokeAttr, binder, target, args, modifiers, culture, namedParameters);

			if (o == null)
			{
				return null;
			}

			// Nulls, primitives, decimals, dates, strings, DBNull and arrays pass through as they
			// are. Any other object is wrapped with the same options, so its members are also
			// reached through a wrapper.
			switch (Type.GetTypeCode(o.GetType()))
			{
				case TypeCode.DBNull:
				case TypeCode.Boolean:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.DateTime:
				case TypeCode.String:
					return o;

				case TypeCode.Char:
					if ((_options & Options.MarshalCharAsString) == Options.MarshalCharAsString)
					{
						char c = (char)o;
						return c.ToString();
					}
					return o;

				case TypeCode.Empty:
					return null;

				default:
					// Arrays are returned as they are; their elements are neither wrapped nor
					// converted.
					if (o is Array)
					{
						return o;
					}

					if (o is Guid)
					{
						// String marshaling wins when both Guid flags are set. The format flags
						// are read only here, in the order B, N, P. With none of them set, the
						// default format is used: 32 hex digits in hyphenated groups.
						if ((_options & Options.MarshalGuidAsString) == Options.MarshalGuidAsString)
						{
							if ((_options & Options.GuidFormatB) != 0)
							{
								Guid g = (Guid)o;
								return g.ToString("B");
							}
							if ((_options & Options.GuidFormatN) != 0)
							{
								Guid g = (Guid)o;
								return g.ToString("N");
							}
							if ((_options & Options.GuidFormatP) != 0)
							{
								Guid g = (Guid)o;
								return g.ToString("P");
							}
							
							Guid gg = (Guid)o;
							return gg.ToString();
						}
						if ((_options & Options.MarshalGuidAsByteArray) == Options.MarshalGuidAsByteArray)
						{
							// Returns a 16-byte array.
							return ((Guid)o).ToByteArray();
						}
						// With neither Guid flag set, the boxed Guid goes back as it is.
						return o;
					}

					// An object that is already a wrapper is returned unchanged, because the
					// constructor would reject wrapping it again.
					w = o as ComVisibleWrapper;
					
					if (w == null)
						return new ComVisibleWrapper(o, _options);
					return o;
			}
		}

		Type IReflect.UnderlyingSystemType
		{
			get 
			{
				return UnderlyingObject.GetType().UnderlyingSystemType; 
			}
		}
	}
}
