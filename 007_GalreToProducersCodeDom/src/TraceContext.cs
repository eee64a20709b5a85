/*
 * Holds the CodeDom state for one generated type while a trace producer walks its members: the
 * compile unit, the namespace, the type declaration and the model base type found from that
 * declaration. Callers point the context at the current member through the internal Method or
 * Property setters, which refresh Member, MemberType, MemberName and the model object behind the
 * member. Mode records which enter or exit point is being traced. MustTraceMember combines the
 * model type, Mode, the current member and the producer's GlobalOptions flags to decide whether a
 * trace is wanted. ToString with a format hands the instance to ConvertUtilities.Format.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a trace context.
    /// </summary>
    public class TraceContext : IFormattable
    {
		#region Private fields

		/// <summary>
		/// Backing field for Property. When it is non-null, MustTraceMember applies only the
		/// property rules and never looks at _method.
		/// </summary>
		private CodeMemberProperty _property;
		/// <summary>
		/// Backing field for Method. Its rules in MustTraceMember run only while _property is null,
		/// so Property must be cleared before a method is judged.
		/// </summary>
		private CodeMemberMethod _method;

		#endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceContext"/> class.
        /// </summary>
        public TraceContext(TraceProducer producer, CodeCompileUnit unit, CodeNamespace @namespace, CodeTypeDeclaration type)
        {
            // All four arguments are required; each check throws with the matching parameter name
            // before any property is assigned.
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            if (@namespace == null)
            {
                throw new ArgumentNullException("namespace");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Producer = producer;
            Unit = unit;
            Namespace = @namespace;
            TypeDeclaration = type;
            // The model base type comes from the data UserData attaches to the type declaration,
            // not from the Producer.Project lookup that MustTraceMember does.
            BaseType = UserData.GetBaseType(type);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets trace producer.
        /// </summary>
        /// <value>The producer.</value>
        public TraceProducer Producer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets compiler unit.
        /// </summary>
        /// <value>The unit.</value>
        public CodeCompileUnit Unit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public CodeNamespace Namespace
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets type declaration.
        /// </summary>
        /// <value>The type declaration.</value>
        public CodeTypeDeclaration TypeDeclaration
        {
            get;
			private set;
        }

        /// <summary>
        /// Gets or sets format provider expression.
        /// </summary>
        /// <value>the format provider expression.</value>
        public CodeExpression FormatProviderExpression
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the current trace mode.
        /// </summary>
        /// <value>The mode.</value>
        public TraceContextMode Mode
        {
            // Only the constructor, type constructor and property get/set modes are filtered by
            // option flags in MustTraceMember; any other mode skips that switch and goes straight
            // to the member checks.
            get;
            internal set;
        }

        /// <summary>
        /// Gets a value indicating whether the member must be traced.
        /// </summary>
        /// <value><c>true</c> if the member must be traced; otherwise, <c>false</c>.</value>
        public virtual bool MustTraceMember
        {
            get
            {
                // skip set
                BaseType bt = ((SortableBindingCollection<BaseType, string>)Producer.Project.Types)[this.Namespace.Name + "." + this.TypeDeclaration.Name];
                // The model type is looked up by namespace name, a dot and the type declaration
                // name, e.g. "Shop.Order". Members of a type that is a model Set are never traced,
                // whatever the mode or options.
                if (bt is GalreTo.Model.Set)
                {
                    return false;
                }
                
                // skip some traces
                switch (this.Mode)
                {
                    // Instance and type constructors share one flag, so clearing
                    // TraceConstructorEnter suppresses the enter trace of both.
                    case TraceContextMode.ConstructorEnter:
                    case TraceContextMode.TypeConstructorEnter:
                        // Each test masks GlobalOptions with the flag and compares against the
                        // flag, so every bit of the flag must be set for the trace to stay on.
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TraceConstructorEnter) != TraceGlobalOptions.TraceConstructorEnter)
                        {
                            return false;
                        }
                        // Passing the mode check does not decide the result; the member checks
                        // below can still return false.
                        break;

                    case TraceContextMode.ConstructorExit:
                    case TraceContextMode.TypeConstructorExit:
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TraceConstructorExit) != TraceGlobalOptions.TraceConstructorExit)
                        {
                            return false;
                        }
                        break;

                    case TraceContextMode.PropertyGetEnter:
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TracePropertyGetEnter) != TraceGlobalOptions.TracePropertyGetEnter)
                        {
                            return false;
                        }
                        break;
                        
                    case TraceContextMode.PropertyGetExit:
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TracePropertyGetExit) != TraceGlobalOptions.TracePropertyGetExit)
                        {
                            return false;
                        }
                        break;
                        
                    case TraceContextMode.PropertySetEnter:
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TracePropertySetEnter) != TraceGlobalOptions.TracePropertySetEnter)
                        {
                            return false;
                        }
                        break;
                        
                    case TraceContextMode.PropertySetExit:
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TracePropertySetExit) != TraceGlobalOptions.TracePropertySetExit)
                        {
                            return false;
                        }
                        break;
                }

				// Property and method rules are exclusive: if both fields are set, only the
				// property branch runs.
				if (this._property != null)
				{
					// A member with PrivateImplementationType set is an explicit interface
					// implementation in CodeDom; such members are never traced.
					if (this._property.PrivateImplementationType != null)
					{
						return false;
					}

                    // skip entity properties
                    if (_property.Name == "EntityState" && (Producer.GlobalOptions & TraceGlobalOptions.TraceEntityState) != TraceGlobalOptions.TraceEntityState)
                    {
                        return false;
                    }
                    
                    // Names are compared exactly and case-sensitively. Each listed name is tied to
                    // its own flag, and a property with any other name passes.
                    if (_property.Name == "EntityKey" && (Producer.GlobalOptions & TraceGlobalOptions.TraceEntityKey) != TraceGlobalOptions.TraceEntityKey)
                    {
                        return false;
                    }
                    
                    if (_property.Name == "EntityDisplayName" && (Producer.GlobalOptions & TraceGlobalOptions.TraceEntityDisplayName) != TraceGlobalOptions.TraceEntityDisplayName)
                    {
                        return false;
                    }

                    if (_property.Name == "RowVersion" && (Producer.GlobalOptions & TraceGlobalOptions.TraceRowVersion) != TraceGlobalOptions.TraceRowVersion)
                    {
                        return false;
                    }

                    if (_property.Name == "RaisePropertyChangedEvents" && (Producer.GlobalOptions & TraceGlobalOptions.TraceRaisePropertyChangedEvents) != TraceGlobalOptions.TraceRaisePropertyChangedEvents)
                    {
                        return false;
                    }
                }
                else if (this._method != null)
				{
					if (this._method.PrivateImplementationType != null)
					{
						return false;
					}

                    // Static methods carrying DataObjectMethodAttribute are always skipped, with
                    // no option to turn them back on.
                    if ((_method.Attributes & MemberAttributes.Static) == MemberAttributes.Static && CodeDomUtilities.GetAttribute((CodeTypeMember)_method, typeof(DataObjectMethodAttribute)) != null)
					{
						return false;
					}

                    // As with properties, each well-known method name is gated by its own flag;
                    // methods with other names are not filtered here.
                    if (_method.Name == "BaseSave" && (Producer.GlobalOptions & TraceGlobalOptions.TraceBaseSave) != TraceGlobalOptions.TraceBaseSave)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "CompareTo" && (Producer.GlobalOptions & TraceGlobalOptions.TraceCompareTo) != TraceGlobalOptions.TraceCompareTo)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "Clone" && (Producer.GlobalOptions & TraceGlobalOptions.TraceClone) != TraceGlobalOptions.TraceClone)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "CopyFrom" && (Producer.GlobalOptions & TraceGlobalOptions.TraceCopyFrom) != TraceGlobalOptions.TraceCopyFrom)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "CopyTo" && (Producer.GlobalOptions & TraceGlobalOptions.TraceCopyTo) != TraceGlobalOptions.TraceCopyTo)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "Delete" && (Producer.GlobalOptions & TraceGlobalOptions.TraceDelete) != TraceGlobalOptions.TraceDelete)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "Equals" && (Producer.GlobalOptions & TraceGlobalOptions.TraceEquals) != TraceGlobalOptions.TraceEquals)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "GetHashCode" && (Producer.GlobalOptions & TraceGlobalOptions.TraceGetHashCode) != TraceGlobalOptions.TraceGetHashCode)
                    {
                        return false;
                    }
                    
                    if (_method.Name == "LoadByEntityKey" && (Producer.GlobalOptions & TraceGlobalOptions.TraceLoadByEntityKey) != TraceGlobalOptions.TraceLoadByEntityKey)
                    {
                        return false;
                    }

                    if (_method.Name == "OnPropertyChanged" && (Producer.GlobalOptions & TraceGlobalOptions.TraceOnPropertyChanged) != TraceGlobalOptions.TraceOnPropertyChanged)
                    {
                        return false;
                    }

                    if (_method.Name == "OnEntityAction" && (Producer.GlobalOptions & TraceGlobalOptions.TraceOnEntityAction) != TraceGlobalOptions.TraceOnEntityAction)
                    {
                        return false;
                    }

                    // ReadRecord and ReadRecordOnSave are both gated by the single TraceReadRecord
                    // flag.
                    if (_method.Name == "ReadRecord" || _method.Name == "ReadRecordOnSave")
                    {
                        if ((Producer.GlobalOptions & TraceGlobalOptions.TraceReadRecord) != TraceGlobalOptions.TraceReadRecord)
                        {
                            return false;
                        }
                    }
                    
                    if (_method.Name == "Reload" && (Producer.GlobalOptions & TraceGlobalOptions.TraceReload) != TraceGlobalOptions.TraceReload)
                    {
                        return false;
                    }
                    if (_method.Name == "Save" && (Producer.GlobalOptions & TraceGlobalOptions.TraceSave) != TraceGlobalOptions.TraceSave)
                    {
                        return false;
                    }

                    if (_method.Name == "Validate" && (Producer.GlobalOptions & TraceGlobalOptions.TraceValidate) != TraceGlobalOptions.TraceValidate)
                    {
                        return false;
                    }

                    // Even with TraceValidate on, only a Validate with exactly two parameters
                    // named culture and results, in that order, is traced. Validate(culture,
                    // results) passes; Validate(results) or a three-parameter overload returns
                    // false. Only names are compared, not types.
                    if (_method.Name == "Validate")
                    {
                        if (_method.Parameters.Count != 2)
                        {
                            return false;
                        }

                        if (_method.Parameters[0].Name != "culture" || _method.Parameters[1].Name != "results")
                        {
                            return false;
                        }
                    }
				}

                // Reached when no rule excluded the member, including when neither Property nor
                // Method is set.
                return true;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Reads the "name" attribute in the trace producer XML namespace from a model element. The
        /// Method and Property setters pass null as the default so they can fall back to the
        /// CodeDom member name. A null element throws.
        /// </summary>
        protected virtual string GetName(XmlElement element, string defaultValue)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return XmlUtilities.GetAttribute<string>(element, "name", "http://www.sytara.com/codefluent/producers.trace/2011/1", defaultValue, null);
        }

		#endregion

		/// <summary>
		/// Gets or sets the context method.
		/// </summary>
		/// <value>The method.</value>
		public CodeMemberMethod Method
		{
            get
            {
                return this._method;
            }
            internal set
            {
                // Assigning a method does not clear _property, and the setter overwrites the
                // shared Member, MemberType and MemberName, so whichever of Method or Property was
                // set last decides those values.
                _method = value;
                
                // Null clears the member state and ModelMethod but leaves PropertyDefinition
                // untouched.
                if (_method == null)
                {
                    this.ModelMethod = null;
                    this.MemberName = null;
                    this.MemberType = null;
                    this.Member = null;
                    return;
                }
                
				this.MemberType = _method.ReturnType;
                this.Member = _method;
                // ModelMethod comes from the data UserData attaches to the CodeDom method and may
                // be null, in which case only the CodeDom name can be used.
                this.ModelMethod = UserData.GetMethod(_method);
                this.MemberName = null;
                
                // MemberName is reset before this point, so a value left from an earlier member
                // does not survive when the model method is missing or has no trace name. The
                // fallback below only applies when MemberName is null.
                if (this.ModelMethod != null)
                {
                    this.MemberName = GetName(this.ModelMethod.Element, null);
                }
                
                if (this.MemberName == null)
                {
                    // Example: a generated Save method whose model element has no trace name gets
                    // MemberName "Save"; with a name attribute of "Persist" it gets "Persist".
                    this.MemberName = _method.Name;
                }
            }
		}

		/// <summary>
		/// Gets or sets the current property.
		/// </summary>
		/// <value>The property.</value>
		public CodeMemberProperty Property
		{
			get
			{
				return this._property;
			}
            internal set
            {
                // Mirrors the Method setter but touches PropertyDefinition instead of ModelMethod;
                // _method is left as it was.
                _property = value;

				if (_property == null)
				{
                    // Null clears PropertyDefinition and the shared member fields but leaves
                    // ModelMethod untouched.
                    this.PropertyDefinition = null;
                    this.MemberName = null;
                    this.MemberType = null;
                    this.Member = null;
					return;
				}

                this.MemberType = _property.Type;
				this.Member = _property;
				// PropertyDefinition comes from the data UserData attaches to the CodeDom
				// property.
				this.PropertyDefinition = UserData.GetPropertyDefinition(_property);
                // Reset so a name from an earlier member cannot survive when this property has no
                // model definition.
                this.MemberName = null;

                // Both the definition and its model Property must exist before the trace name
                // attribute can be read from the element.
                if (this.PropertyDefinition != null && this.PropertyDefinition.Property != null)
                {
                    this.MemberName = GetName(this.PropertyDefinition.Property.Element, null);
                }
                
                if (this.MemberName == null)
                {
                    // Falls back to the CodeDom property name when no trace name attribute was
                    // found.
                    this.MemberName = _property.Name;
                }
            }
		}

        /// <summary>
        /// Gets the model base type.
        /// </summary>
        /// <value>The base type.</value>
        public BaseType BaseType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets property definition.
        /// </summary>
        /// <value>The property definition.</value>
        public PropertyDefinition PropertyDefinition
        {
            get;
			private set;
        }

        /// <summary>
        /// Gets the model method.
        /// </summary>
        /// <value>The model method.</value>
        public GalreTo.Model.Code.Method ModelMethod
        {
            get;
            private set;
        }

        /// <summary>
        /// The CodeDom member most recently given to Method or Property; null after that setter was
        /// given null.
        /// </summary>
        public CodeTypeMember Member
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets member name.
        /// </summary>
        /// <value>The member name.</value>
        public string MemberName
        {
            get;
			private set;
        }

		/// <summary>
		/// Gets member type.
		/// </summary>
		/// <value>The member type.</value>
		public CodeTypeReference MemberType
		{
            get;
            private set;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format returns object's default text, the full type name, because
            // this class does not override the parameterless ToString.
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            // Any other format is passed, with this instance and the provider, to
            // ConvertUtilities.Format.
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
