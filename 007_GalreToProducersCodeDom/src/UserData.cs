/*
 * Attaches producer-side annotations to CodeDom objects by writing and reading typed entries in
 * each CodeObject's UserData dictionary under fixed string keys, so that later generation steps
 * can find the model element, generated member or flag that an earlier step recorded. Most members
 * come in pairs: a setter that checks its arguments and writes one key, and a getter that casts
 * the entry back and yields null, or a fixed default for flags, when nothing was stored. Some
 * entries are collections (per-type method tables, attribute maps, property-definition lists,
 * local-variable caches) that are created on first write and then updated in place. The
 * serialization-callback helpers build a backing field, a property and callback methods once per
 * type and cache them, so repeated requests return the same members. TransferMethod chains several
 * of the method registrations to move every role of one generated method onto its replacement.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
	using ModelAttribute = GalreTo.Model.Attribute;
	using System.Data;

    /// <summary>
    /// UserData class (see link below).
    /// </summary>
    /// <remarks>
    /// <para>People working with System.CodeDom invariably want to attach annotations to CodeCompileUnits and related objects so
    /// that they can get information about where the object came from, what its history is, or what operations are expected to be performed
    /// on it. For this purpose the common base class of all System.CodeDom objects (CodeObject) provides a UserData property.</para>
    /// 
    /// <para>UserData is an instance of IDictionary such as a ListDictionary where the developer can store arbitrary object arguments under
    /// a user-defined key. Since you can store anything you want both the key and the value will be typed as object. This means that the 
    /// user is responsible for avoiding name collisions and casting the value being returned to the real type. In addition, since working 
    /// with SCIG instantiated e.g. CodeCompileUnit's adds private data to them, it´s considered good practice to choose unusual names 
    /// dependent on the application   domain in order not to overlap  with internal system-internal data. Usually, a simple  constant string 
    /// would not do, although using the class name as namespace  in order to realize  a qualified access would be appropriate;  otherwise you 
    /// make assumptions about your data  types internal naming, i.e. the class owning your key-value pair would be hard to retrospectively alter.</para>
    /// 
    /// <para>Since providing defined keys for such items would seem overkill, the programmer would be well served by providing single plublic 
    /// methods  in a seperate class. Using defined keys would allow for easy resolving universal access to these items, i.e. dynamically check 
    /// for item existence during run-tiem.</para>
    /// </remarks>
    /// <see cref="http://www.faqts.com/knowledge_base/view.phtml/aid/16874"/>
    public sealed class UserData
    {
        /// <summary>
        /// The private constructor blocks instantiation; every member is static and works only on
        /// the CodeObject passed in, so all state lives in those objects' UserData and none in this
        /// class.
        /// </summary>
        private UserData()
        {
        }

        /// <summary>
        /// Builds a one-line text of every UserData entry on obj. It returns null for a null obj
        /// and an empty string when the dictionary has no entries.
        /// </summary>
        public static string Dump(CodeObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();
            foreach (DictionaryEntry pair in obj.UserData)
            {
                // Separators are added only between entries, because the builder is empty before
                // the first one is appended.
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }
                // Each entry prints as key(key type)='value' (value). For example, key "trace"
                // holding true prints trace(System.String)='True' (True). A null value prints
                // key(System.String)='' (null), because concatenating null adds no text while the
                // ternary substitutes the word null.
                builder.Append(pair.Key + "(" + (pair.Key != null ? pair.Key.GetType().FullName : "null") + ")='" + pair.Value + "' (" + (pair.Value != null ? pair.Value : "null") + ")");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Moves every registration of oldMethod onto newMethod for the given model method. All
        /// four arguments must be non-null, and each check throws ArgumentNullException before any
        /// UserData is changed.
        /// </summary>
        public static void TransferMethod(CodeTypeDeclaration type, CodeMemberMethod oldMethod, CodeMemberMethod newMethod, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if(oldMethod == null)
            {
                throw new ArgumentNullException("oldMethod");
            }
            if(newMethod == null)
            {
                throw new ArgumentNullException("newMethod");
            }
            if(modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            // RemoveMethod clears oldMethod's model link and drops the modelMethod key from the
            // type's "methods" table. SetMethod then stores newMethod under that same key and
            // marks it as part of the service interface. After these two calls, GetMethod(type,
            // modelMethod) returns newMethod.
            RemoveMethod(type, oldMethod, modelMethod);
            SetMethod(type, newMethod, modelMethod);

            // The load-by-key slot is switched only when it currently holds oldMethod itself (a
            // reference comparison). A type whose slot holds some other method keeps it unchanged.
            if (GetLoadByKey(type) == oldMethod)
            {
                SetLoadByKey(type, newMethod);
            }
            // newMethod is added to the type's load-by set unconditionally, even when oldMethod
            // was never in it. RemoveLoadBy then drops oldMethod from the set and clears
            // oldMethod's service-interface flag.
            SetLoadBy(type, newMethod);
            RemoveLoadBy(type, oldMethod);
        }

        /// <summary>
        /// Shorthand for the four-argument overload with isPublic false, so a newly built callback
        /// gets FamilyOrAssembly access.
        /// </summary>
        public static CodeMemberMethod GetOnDeserializing(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type)
        {
            return GetOnDeserializing(producer, entity, type, false);
        }

        /// <summary>
        /// Returns the type's deserializing callback, building it on the first call. Besides the
        /// method, the first call adds a private bool field and a property that wraps it, and every
        /// call also makes sure the paired deserialized callback exists. isPublic affects only the
        /// call that builds the method. Later calls return the cached method whatever isPublic
        /// says.
        /// </summary>
        public static CodeMemberMethod GetOnDeserializing(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type, bool isPublic)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // An absent key makes the UserData indexer return null, and casting null gives null,
            // which selects the build branch. Because the finished method is stored under this key
            // at the end of the branch, the field, property and method are each added to the type
            // only once.
            CodeMemberMethod onDeserializingMethod = (CodeMemberMethod)type.UserData["onDeserializing"];
            if (onDeserializingMethod == null)
            {
                // field.

                CodeMemberField deserializingField = new CodeMemberField(typeof(System.Boolean), GalreTo.Runtime.Utilities.ConvertUtilities.PrivateMemberCamel(producer.IsDeserializingPropertyName));
                // The flag field gets a non-serialized attribute in the producer's target
                // language, so the transient flag is left out of serialized data.
                CodeDomUtilities.AddNonSerializedAttribute(producer.LanguageCode, deserializingField);
                type.Members.Add(deserializingField);

                // property.

                CodeMemberProperty deserializingProperty = new CodeMemberProperty();
                // Struct entities get a public, non-virtual property because a struct cannot
                // declare protected or overridable members. When the entity derives from another
                // project entity, New hides the inherited member of the same name.
                if (CodeDomEntity.IsStruct(entity))
                {
                    deserializingProperty.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                    if (entity.IsProjectDerived)
                    {
                        deserializingProperty.Attributes |= MemberAttributes.New;
                    }
                }
                else
                {
                    // Class entities get a protected property. Without Final, CodeDom treats it as
                    // overridable. A derived project entity marks its property Override so that it
                    // replaces the one its base declares, rather than adding a second member with
                    // the same name.
                    deserializingProperty.Attributes = MemberAttributes.Family;
                    if (entity.IsProjectDerived)
                    {
                        deserializingProperty.Attributes |= MemberAttributes.Overloaded | MemberAttributes.Override;
                    }
                }
                deserializingProperty.Type = new CodeTypeReference(typeof(bool));
                deserializingProperty.Name = producer.IsDeserializingPropertyName;
                // The getter returns the private field and the setter assigns it from the
                // property's set value, so the property is a plain wrapper over the field.
                deserializingProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), deserializingField.Name)));
                deserializingProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), deserializingField.Name), new CodePropertySetValueReferenceExpression()));
                // An XmlIgnore attribute keeps the flag property out of XML serialization as well.
                CodeDomUtilities.AddXmlIgnoreAttribute(deserializingProperty);
                type.Members.Add(deserializingProperty);

                // method.

                onDeserializingMethod = new CodeMemberMethod();
                // The callback's name comes from the producer for the "Deserializing" stage, so
                // every entity of one producer follows the same naming scheme.
                onDeserializingMethod.Name = producer.GetOnEntitySerializationMethodName("Deserializing");
                // isPublic gives a public, non-virtual method. Otherwise the method is
                // FamilyOrAssembly (protected internal). In both cases a derived project entity
                // adds New to hide the base entity's method of the same name.
                if (isPublic)
                {
                    onDeserializingMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                }
                else
                {
                    onDeserializingMethod.Attributes = MemberAttributes.FamilyOrAssembly;
                }
                if (entity.IsProjectDerived)
                {
                    onDeserializingMethod.Attributes |= MemberAttributes.New;
                }
                // The single StreamingContext parameter matches the signature that the
                // serialization framework requires for methods marked with
                // OnDeserializingAttribute.
                onDeserializingMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Runtime.Serialization.StreamingContext), "context"));
                type.Members.Add(onDeserializingMethod);
                onDeserializingMethod.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.OnDeserializingAttribute))));
                // The generated body sets the flag property to true when deserialization starts.
                // The companion OnDeserialized method sets it back to false, so the flag is true
                // only while the object is being filled.
                onDeserializingMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), producer.IsDeserializingPropertyName), new CodePrimitiveExpression(true)));

                type.UserData["onDeserializing"] = onDeserializingMethod;
            }
            // Called on every request, not only on the build path, so that the false-resetting
            // callback exists whenever the true-setting one does. It receives the same isPublic,
            // so the pair gets matching access when both are built together.
            GetOnDeserialized(producer, entity, type, isPublic);
            return onDeserializingMethod;
        }

        public static CodeMemberMethod GetOnDeserialized(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type)
        {
            return GetOnDeserialized(producer, entity, type, false);
        }

        /// <summary>
        /// Returns the type's deserialized callback, building it on the first call. It adds no
        /// field or property of its own. The property its body assigns is the one
        /// GetOnDeserializing adds, so that method needs to run for the type as well.
        /// </summary>
        public static CodeMemberMethod GetOnDeserialized(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type, bool isPublic)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // The method is cached under its own key, separate from the deserializing one, so the
            // two callbacks are created and looked up independently.
            CodeMemberMethod onDeserializedMethod = (CodeMemberMethod)type.UserData["onDeserialized"];
            if (onDeserializedMethod == null)
            {
                // method.

                onDeserializedMethod = new CodeMemberMethod();
                onDeserializedMethod.Name = producer.GetOnEntitySerializationMethodName("Deserialized");
                if (isPublic)
                {
                    onDeserializedMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                }
                else
                {
                    onDeserializedMethod.Attributes = MemberAttributes.FamilyOrAssembly;
                }
                if (entity.IsProjectDerived)
                {
                    onDeserializedMethod.Attributes |= MemberAttributes.New;
                }
                onDeserializedMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Runtime.Serialization.StreamingContext), "context"));
                type.Members.Add(onDeserializedMethod);
                onDeserializedMethod.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.OnDeserializedAttribute))));
                // The generated body sets the deserializing flag property back to false once the
                // framework calls the method after deserialization.
                onDeserializedMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), producer.IsDeserializingPropertyName), new CodePrimitiveExpression(false)));

                type.UserData["onDeserialized"] = onDeserializedMethod;
            }
            return onDeserializedMethod;
        }

        public static CodeMemberMethod GetOnSerializing(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type)
        {
            return GetOnSerializing(producer, entity, type, false);
        }

        /// <summary>
        /// Mirrors GetOnDeserializing for serialization. On the first call it adds the serializing
        /// flag field, its wrapper property and the OnSerializing callback, then makes sure the
        /// OnSerialized companion exists. Later calls return the cached method and ignore isPublic.
        /// </summary>
        public static CodeMemberMethod GetOnSerializing(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type, bool isPublic)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            // A missing "onSerializing" entry triggers the one-time build. The finished method is
            // stored under the same key at the end of the branch.
            CodeMemberMethod onSerializingMethod = (CodeMemberMethod)type.UserData["onSerializing"];
            if (onSerializingMethod == null)
            {
                // field.

                CodeMemberField serializingField = new CodeMemberField(typeof(System.Boolean), GalreTo.Runtime.Utilities.ConvertUtilities.PrivateMemberCamel(producer.IsSerializingPropertyName));
                CodeDomUtilities.AddNonSerializedAttribute(producer.LanguageCode, serializingField);
                type.Members.Add(serializingField);

                // property.

                CodeMemberProperty serializingProperty = new CodeMemberProperty();
                // The same access rules as the deserializing property apply: public and
                // non-virtual for structs, hiding with New when derived; protected and overridable
                // for classes, with Override when derived.
                if (CodeDomEntity.IsStruct(entity))
                {
                    serializingProperty.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                    if (entity.IsProjectDerived)
                    {
                        serializingProperty.Attributes |= MemberAttributes.New;
                    }
                }
                else
                {
                    serializingProperty.Attributes = MemberAttributes.Family;
                    if (entity.IsProjectDerived)
                    {
                        serializingProperty.Attributes |= MemberAttributes.Overloaded | MemberAttributes.Override;
                    }
                }
                serializingProperty.Type = new CodeTypeReference(typeof(bool));
                serializingProperty.Name = producer.IsSerializingPropertyName;
                serializingProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), serializingField.Name)));
                serializingProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), serializingField.Name), new CodePropertySetValueReferenceExpression()));
                CodeDomUtilities.AddXmlIgnoreAttribute(serializingProperty);
                type.Members.Add(serializingProperty);

                // method.

                onSerializingMethod = new CodeMemberMethod();
                // The "Serializing" stage name goes through the same producer naming method as the
                // other three callbacks.
                onSerializingMethod.Name = producer.GetOnEntitySerializationMethodName("Serializing");
                if (isPublic)
                {
                    onSerializingMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                }
                else
                {
                    onSerializingMethod.Attributes = MemberAttributes.FamilyOrAssembly;
                }
                if (entity.IsProjectDerived)
                {
                    onSerializingMethod.Attributes |= MemberAttributes.New;
                }
                // The StreamingContext parameter is required by the framework for methods that
                // carry OnSerializingAttribute.
                onSerializingMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Runtime.Serialization.StreamingContext), "context"));
                type.Members.Add(onSerializingMethod);
                onSerializingMethod.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.OnSerializingAttribute))));
                // The generated body sets the serializing flag property to true when serialization
                // begins. The OnSerialized companion sets it back to false when serialization
                // ends.
                onSerializingMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), producer.IsSerializingPropertyName), new CodePrimitiveExpression(true)));

                type.UserData["onSerializing"] = onSerializingMethod;
            }
            // As in the deserializing helper, every call ensures the companion callback exists and
            // passes isPublic through.
            GetOnSerialized(producer, entity, type, isPublic);
            return onSerializingMethod;
        }

        public static CodeMemberMethod GetOnSerialized(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type)
        {
            return GetOnSerialized(producer, entity, type, false);
        }

        /// <summary>
        /// Returns the type's serialized callback, building it on the first call. Like
        /// GetOnDeserialized, it relies on GetOnSerializing to add the flag field and property that
        /// its body assigns.
        /// </summary>
        public static CodeMemberMethod GetOnSerialized(CodeDomBaseProducer producer, GalreTo.Model.Entity entity, CodeTypeDeclaration type, bool isPublic)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            CodeMemberMethod onSerializedMethod = (CodeMemberMethod)type.UserData["onSerialized"];
            if (onSerializedMethod == null)
            {
                // method.

                onSerializedMethod = new CodeMemberMethod();
                onSerializedMethod.Name = producer.GetOnEntitySerializationMethodName("Serialized");
                if (isPublic)
                {
                    onSerializedMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                }
                else
                {
                    onSerializedMethod.Attributes = MemberAttributes.FamilyOrAssembly;
                }
                if (entity.IsProjectDerived)
                {
                    onSerializedMethod.Attributes |= MemberAttributes.New;
                }
                onSerializedMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Runtime.Serialization.StreamingContext), "context"));
                type.Members.Add(onSerializedMethod);
                onSerializedMethod.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.OnSerializedAttribute))));
                // The generated body sets the serializing flag property to false after
                // serialization completes, closing the window that OnSerializing opened.
                onSerializedMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), producer.IsSerializingPropertyName), new CodePrimitiveExpression(false)));

                type.UserData["onSerialized"] = onSerializedMethod;
            }
            return onSerializedMethod;
        }

        /// <summary>
        /// Links a generated attribute declaration to the model attribute it was made from. All
        /// three arguments are required. The links live in one dictionary per member, created on
        /// first use.
        /// </summary>
        public static void SetAttribute(CodeTypeMember obj, CodeAttributeDeclaration declaration, ModelAttribute att)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (declaration == null)
            {
                throw new ArgumentNullException("declaration");
            }
            if (att == null)
            {
                throw new ArgumentNullException("att");
            }

            Dictionary<CodeAttributeDeclaration, ModelAttribute> atts = (Dictionary<CodeAttributeDeclaration, ModelAttribute>)obj.UserData["attributes"];
            if (atts == null)
            {
                atts = new Dictionary<CodeAttributeDeclaration, ModelAttribute>();
                obj.UserData["attributes"] = atts;
            }
            // The indexer assignment replaces any earlier link for the same declaration instead of
            // throwing the way Add would, so re-registering a declaration keeps only the newest
            // model attribute.
            atts[declaration] = att;
        }

        /// <summary>
        /// Returns the model attribute linked to declaration on obj, or null when the member has no
        /// link table or no entry for that declaration. Only obj is checked for null.
        /// </summary>
        public static ModelAttribute GetAttribute(CodeTypeMember obj, CodeAttributeDeclaration declaration)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            Dictionary<CodeAttributeDeclaration, ModelAttribute> atts = (Dictionary<CodeAttributeDeclaration, ModelAttribute>)obj.UserData["attributes"];
            if (atts == null)
            {
                return null;
            }

            ModelAttribute att;
            if (atts.TryGetValue(declaration, out att))
            {
                return att;
            }

            return null;
        }

        /// <summary>
        /// Marks a generated condition statement with a flag that IsCheckChanged later detects.
        /// </summary>
        public static void SetCheckChanged(CodeConditionStatement obj)
        {
            if(obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            obj.UserData["checkChanged"] = true;
        }

        public static bool IsCheckChanged(CodeConditionStatement obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Detection relies only on the presence of the key, not on its value. The stored true
            // is therefore never read, and a null obj simply reports false.
            return obj.UserData.Contains("checkChanged");
        }

        /// <summary>
        /// Gives a method one pair of local variables per model property: a variable initialized
        /// from the property path and, optionally, a bool initialized to false. The pair is cached
        /// in the method's "slwvar" dictionary. Only the property is part of the cache key, so a
        /// later call for the same property returns the first pair and ignores its own propertyPath
        /// and hasSet.
        /// </summary>
        internal static Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement> GetStructLightWeightVariable(CodeMemberMethod method, GalreTo.Model.Property property, string propertyPath, bool hasSet)
        {
            Dictionary<GalreTo.Model.Property, Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement>> variables = method.UserData["slwvar"] as Dictionary<GalreTo.Model.Property, Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement>>;
            if (variables == null)
            {
                variables = new Dictionary<GalreTo.Model.Property, Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement>>();
                method.UserData["slwvar"] = variables;
            }

            Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement> result;
            if (variables.TryGetValue(property, out result))
            {
                return result;
            }

            // The variable's type is the property's full CLR type name and its name comes from the
            // property's parameter name. GetUniqueVariable returns a declaration whose name is
            // kept distinct from other variables in the method.
            result.First = CodeDomUtilities.GetUniqueVariable(method, property.ClrFullTypeName, property.ParameterName);
            // The value variable starts as this.<propertyPath>. For example, a propertyPath of
            // "Address" initializes it from this.Address.
            result.First.InitExpression = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), propertyPath);

            if (hasSet)
            {
                // The companion bool's name is the parameter name plus "Set". For example, a
                // property with parameter name "address" gets a companion named from "addressSet".
                result.Second = CodeDomUtilities.GetUniqueVariable(method, typeof(bool), property.ParameterName + "Set");
                result.Second.InitExpression = new CodePrimitiveExpression(false);
            }

            // The pair is recorded before the statements are inserted. Add, unlike the indexer,
            // throws on a duplicate property, but the TryGetValue check above rules that out.
            variables.Add(property, result);
            // Both declarations go to index 0. The bool is inserted after the value variable, so
            // it ends up first. For example, statements [A, B] with hasSet true become
            // [addressSet, address, A, B], and both variables are declared before any existing
            // statement uses them.
            method.Statements.Insert(0, result.First);
            if (hasSet)
            {
                method.Statements.Insert(0, result.Second);
            }

            return result;
        }




        /// <summary>
        /// Records the model rule that a code object was generated from. A later call replaces the
        /// earlier rule.
        /// </summary>
        public static void SetRule(CodeObject obj, GalreTo.Model.Rule rule)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            obj.UserData["rule"] = rule;
        }

        public static GalreTo.Model.Rule GetRule(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Returns null when no rule was stored, because the missing entry is null and casting
            // null succeeds.
            return (GalreTo.Model.Rule)obj.UserData["rule"];
        }

        /// <summary>
        /// Each member occupies its own bit from 1 to 32, so modes can be combined with the |
        /// operator. No member has the value 0.
        /// </summary>
        [Flags]
        [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
        public enum ClonableMode
        {
            NotCloneable = 1,
            Cloneable = 1 << 1,
            CloneTrueStatements = 1 << 2,
            CloneFalseStatements = 1 << 3,
            NoTypeTranslation = 1 << 4,
            ServiceModel = 1 << 5,
        }

        /// <summary>
        /// Stores the mode as a boxed enum under "cloneableMode". A combined value such as
        /// Cloneable | CloneTrueStatements is stored as one value.
        /// </summary>
        public static void SetCloneableMode(CodeObject obj, ClonableMode mode)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            obj.UserData["cloneableMode"] = mode;
        }

        /// <summary>
        /// Resolves a mode with fallbacks. A null obj gives NotCloneable. A stored mode is returned
        /// as is. With nothing stored, an expression statement defers to the expression it wraps,
        /// and any other object gives Cloneable.
        /// </summary>
        public static ClonableMode GetCloneableMode(CodeObject obj)
        {
            if (obj == null)
            {
                return ClonableMode.NotCloneable;
            }
            object temp = obj.UserData["cloneableMode"];
            if (temp == null)
            {
                // Recursing into the wrapped expression lets a mode set on an expression also
                // apply to the statement around it. If that expression is null, the recursive call
                // returns NotCloneable.
                CodeExpressionStatement s = obj as CodeExpressionStatement;
                if (s != null)
                {
                    return GetCloneableMode(s.Expression);
                }
                return ClonableMode.Cloneable;
            }
            return (ClonableMode)temp;
        }

        /// <summary>
        /// Records which property definition on the type holds the entity state. A later call
        /// replaces it.
        /// </summary>
        public static void SetEntityStateProperty(CodeTypeDeclaration type, PropertyDefinition propertyDefinition)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            type.UserData["entityStateProperty"] = propertyDefinition;
        }

        /// <summary>
        /// Returns the stored entity-state property definition, or null when none was set.
        /// </summary>
        public static PropertyDefinition GetEntityStateProperty(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (PropertyDefinition)type.UserData["entityStateProperty"];
        }

        /// <summary>
        /// Records the type's row-version property definition under its own key, independent of the
        /// entity-state entry.
        /// </summary>
        public static void SetRowVersionProperty(CodeTypeDeclaration type, PropertyDefinition propertyDefinition)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            type.UserData["rowVersionProperty"] = propertyDefinition;
        }

        /// <summary>
        /// Returns the stored row-version property definition, or null when none was set.
        /// </summary>
        public static PropertyDefinition GetRowVersionProperty(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (PropertyDefinition)type.UserData["rowVersionProperty"];
        }

        /// <summary>
        /// Attaches a transaction store name to a code object. A null name is rejected, while an
        /// empty string is stored like any other value.
        /// </summary>
        public static void SetTransactionStore(CodeObject obj, string transactionStore)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (transactionStore == null)
            {
                throw new ArgumentNullException("transactionStore");
            }

            obj.UserData["transactionStore"] = transactionStore;
        }

        /// <summary>
        /// Returns the stored transaction store name, or null when none was attached.
        /// </summary>
        public static string GetTransactionStore(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (string)obj.UserData["transactionStore"];
        }

        /// <summary>
        /// Holds the parts handed to SetAsSnippet: two expressions and a target type. Its public
        /// fields are read back through GetAsSnippet.
        /// </summary>
        public class AsSnippet
        {
            public CodeExpression Left;
            public CodeExpression Right;
            public CodeTypeReference TargetType;
        }

        /// <summary>
        /// Requires all four arguments and stores a new AsSnippet on each call, so a second call
        /// replaces the first record instead of changing it.
        /// </summary>
        public static void SetAsSnippet(CodeObject obj, CodeExpression left, CodeExpression right, CodeTypeReference targetType)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }
            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            AsSnippet snippet = new AsSnippet();
            snippet.Left = left;
            snippet.Right = right;
            snippet.TargetType = targetType;

            obj.UserData["asSnippet"] = snippet;
        }

        public static AsSnippet GetAsSnippet(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (AsSnippet)obj.UserData["asSnippet"];
        }

        /// <summary>
        /// Records the statement inside a property definition's setter that assigns the private
        /// field. It throws InvalidOperationException when the definition's SetStatements is null.
        /// The statement is stored on the definition's PropertySet object, not on the definition
        /// itself.
        /// </summary>
        public static void SetPrivateFieldAssign(PropertyDefinition property, CodeStatement assignStatement)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (property.SetStatements == null)
            {
                throw new InvalidOperationException();
            }
            if (assignStatement == null)
            {
                throw new ArgumentNullException("assignStatement");
            }
            property.PropertySet.UserData["privateFieldAssign"] = assignStatement;
        }

        /// <summary>
        /// Applies the same SetStatements check as the setter, then returns the stored assignment,
        /// or null when none was recorded.
        /// </summary>
        public static CodeStatement GetPrivateFieldAssign(PropertyDefinition property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (property.SetStatements == null)
            {
                throw new InvalidOperationException();
            }
            return (CodeStatement)property.PropertySet.UserData["privateFieldAssign"];
        }

        /// <summary>
        /// Records the type's full constructor so later steps can find it without searching the
        /// type's members.
        /// </summary>
        public static void SetFullConstructor(CodeTypeDeclaration type, CodeConstructor ctor)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (ctor == null)
            {
                throw new ArgumentNullException("ctor");
            }
            type.UserData["fullConstructor"] = ctor;
        }

        /// <summary>
        /// Returns the recorded constructor, or null when none was set.
        /// </summary>
        public static CodeConstructor GetFullConstructor(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return (CodeConstructor)type.UserData["fullConstructor"];
        }

        /// <summary>
        /// Links a code object to a page type declaration. Both arguments are required.
        /// </summary>
        public static void SetPage(CodeObject obj, CodeTypeDeclaration page)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            obj.UserData["page"] = page;
        }

        public static CodeTypeDeclaration GetPage(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            return (CodeTypeDeclaration)obj.UserData["page"];
        }

        /// <summary>
        /// Stores an explicit trace setting for a member. Storing false is what turns tracing off,
        /// because the getter defaults to true.
        /// </summary>
        public static void SetTrace(CodeTypeMember member, bool trace)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            member.UserData["trace"] = trace;
        }

        /// <summary>
        /// A member with no stored value reports true. The null check must come before the cast,
        /// because unboxing a null entry to bool throws.
        /// </summary>
        public static bool GetTrace(CodeTypeMember member)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            object t = member.UserData["trace"];
            if (t == null)
            {
                return true;
            }

            return (bool)t;
        }

        /// <summary>
        /// Sets or clears a member's service-interface flag. Several registration helpers below
        /// call this with true, and RemoveLoadBy calls it with false.
        /// </summary>
        public static void SetPartOfServiceInterface(CodeTypeMember member, bool partOf)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            member.UserData["partOfServiceInterface"] = partOf;
        }

        /// <summary>
        /// A member that was never flagged reports false. As in GetTrace, the null check avoids
        /// unboxing a missing entry.
        /// </summary>
        public static bool IsPartOfServiceInterface(CodeTypeMember member)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            object p = member.UserData["partOfServiceInterface"];
            if (p == null)
            {
                return false;
            }
            return (bool)p;
        }

        /// <summary>
        /// Stores the should-trace setting on any code object under a key separate from the
        /// member-level "trace" entry.
        /// </summary>
        public static void SetShouldTrace(CodeObject obj, bool trace)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.UserData["shouldTrace"] = trace;
        }

        /// <summary>
        /// With nothing stored this reports true, the same default as GetTrace.
        /// </summary>
        public static bool GetShouldTrace(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            object t = obj.UserData["shouldTrace"];
            if (t == null)
            {
                return true;
            }

            return (bool)t;
        }

        /// <summary>
        /// Records the type's save method and marks that method as part of the service interface.
        /// </summary>
        public static void SetSave(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, true);

            type.UserData["save"] = method;
        }

        public static CodeMemberMethod GetSave(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["save"];
        }

        /// <summary>
        /// Records the base save method. Unlike SetSave, it does not mark the method as part of the
        /// service interface.
        /// </summary>
        public static void SetBaseSave(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            type.UserData["baseSave"] = method;
        }

        public static CodeMemberMethod GetBaseSave(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["baseSave"];
        }

        /// <summary>
        /// Records the type's delete method and marks that method as part of the service interface.
        /// </summary>
        public static void SetDelete(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, true);

            type.UserData["delete"] = method;
        }

        public static CodeMemberMethod GetDelete(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["delete"];
        }

        /// <summary>
        /// Flags a compile unit with a boolean entry that IsRuntimeUnit checks.
        /// </summary>
        public static void SetRuntimeUnit(CodeCompileUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            unit.UserData["runtime"] = true;
        }

        public static bool IsRuntimeUnit(CodeCompileUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            object t = unit.UserData["runtime"];
            // The type test makes an absent entry, or a value that is not a bool, count as false
            // without unboxing null.
            return t is bool && (bool)t;
        }

        /// <summary>
        /// Records the reload method without touching its service-interface flag.
        /// </summary>
        public static void SetReload(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            type.UserData["reload"] = method;
        }

        public static CodeMemberMethod GetReload(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["reload"];
        }

        /// <summary>
        /// Records the validate method and marks it as part of the service interface.
        /// </summary>
        public static void SetValidate(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, true);

            type.UserData["validate"] = method;
        }

        public static CodeMemberMethod GetValidate(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["validate"];
        }

        /// <summary>
        /// Records the method that loads by entity key and marks it as part of the service
        /// interface.
        /// </summary>
        public static void SetLoadByEntityKey(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, true);

            type.UserData["loadByEntityKey"] = method;
        }

        public static CodeMemberMethod GetLoadByEntityKey(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["loadByEntityKey"];
        }

        /// <summary>
        /// Records the commit-shadow method under its own key. No service-interface flag is set.
        /// </summary>
        public static void SetCommitShadow(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            type.UserData["commitShadow"] = method;
        }

        public static CodeMemberMethod GetCommitShadow(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["commitShadow"];
        }

        /// <summary>
        /// Records the rollback-shadow method. It is read back through GetSetRollbackShadow.
        /// </summary>
        public static void SetRollbackShadow(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            type.UserData["rollbackShadow"] = method;
        }

        /// <summary>
        /// Returns the method stored by SetRollbackShadow, or null when none was set.
        /// </summary>
        public static CodeMemberMethod GetSetRollbackShadow(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["rollbackShadow"];
        }

        /// <summary>
        /// Records the load-by-key method and marks it as part of the service interface.
        /// TransferMethod replaces this entry when the method it points to is transferred.
        /// </summary>
        public static void SetLoadByKey(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, true);

            type.UserData["loadByKey"] = method;
        }

        public static CodeMemberMethod GetLoadByKey(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (CodeMemberMethod)type.UserData["loadByKey"];
        }

        /// <summary>
        /// Returns the model method linked to a generated method, or null when it was never linked
        /// or the link was cleared by RemoveMethod.
        /// </summary>
        public static GalreTo.Model.Code.Method GetMethod(CodeMemberMethod method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            return (GalreTo.Model.Code.Method)method.UserData["method"];
        }

        /// <summary>
        /// Undoes the two links made by the three-argument SetMethod. It sets the method's own
        /// entry to null and removes the model key from the type's table. The table entry is
        /// removed by model method, whichever generated method it currently maps to. A type without
        /// a table is left as it is.
        /// </summary>
        public static void RemoveMethod(CodeTypeDeclaration type, CodeMemberMethod method, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            method.UserData["method"] = null;

            Hashtable temp = type.UserData["methods"] as Hashtable;
            if (temp == null)
            {
                return;
            }
            temp.Remove(modelMethod);
        }

        /// <summary>
        /// Links a generated method to its model method and marks it as part of the service
        /// interface. It does not register the method in any type table.
        /// </summary>
        public static void SetMethod(CodeMemberMethod method, GalreTo.Model.Code.Method modelMethod)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            SetPartOfServiceInterface(method, true);

            method.UserData["method"] = modelMethod;
        }

        /// <summary>
        /// Performs the single-method link, then maps modelMethod to method in the type's "methods"
        /// Hashtable, creating the table on first use. A second call for the same model method
        /// replaces the earlier generated method.
        /// </summary>
        public static void SetMethod(CodeTypeDeclaration type, CodeMemberMethod method, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            SetMethod(method, modelMethod);

            Hashtable temp = type.UserData["methods"] as Hashtable;
            if (temp == null)
            {
                temp = new Hashtable();
                type.UserData["methods"] = temp;
            }
            temp[modelMethod] = method;
        }

        /// <summary>
        /// Looks a generated method up by its model method. It returns null when the type has no
        /// table or no entry for that key, since the Hashtable indexer yields null for a missing
        /// key.
        /// </summary>
        public static CodeMemberMethod GetMethod(CodeTypeDeclaration type, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            Hashtable temp = type.UserData["methods"] as Hashtable;
            if (temp == null)
            {
                return null;
            }

            return (CodeMemberMethod)temp[modelMethod];
        }

        /// <summary>
        /// Records the model base type on a compile unit. This overload rejects a null base type.
        /// </summary>
        public static void SetBaseType(CodeCompileUnit unit, GalreTo.Model.BaseType baseType)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            unit.UserData["baseType"] = baseType;
        }

        /// <summary>
        /// Returns the unit's base type, or null when none was set.
        /// </summary>
        public static GalreTo.Model.BaseType GetBaseType(CodeCompileUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            return (GalreTo.Model.BaseType)unit.UserData["baseType"];
        }

        /// <summary>
        /// Registers a generated page method under its model method in a table separate from
        /// "methods". It also marks the method as part of the service interface.
        /// </summary>
        public static void SetPageMethod(CodeTypeDeclaration type, CodeMemberMethod method, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            SetPartOfServiceInterface(method, true);

            Hashtable temp = type.UserData["pageMethods"] as Hashtable;
            if (temp == null)
            {
                temp = new Hashtable();
                type.UserData["pageMethods"] = temp;
            }
            temp[modelMethod] = method;
        }

        /// <summary>
        /// Checks whether method is registered as a page method. ContainsValue scans every entry of
        /// the table, so the time grows with the number of page methods on the type.
        /// </summary>
        public static bool IsPageMethod(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            Hashtable temp = type.UserData["pageMethods"] as Hashtable;
            if (temp == null)
            {
                return false;
            }

            return temp.ContainsValue(method);
        }

        /// <summary>
        /// Looks a page method up by its model method. It returns null when the type has no table
        /// or no matching entry.
        /// </summary>
        public static CodeMemberMethod GetPageMethod(CodeTypeDeclaration type, GalreTo.Model.Code.Method modelMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (modelMethod == null)
            {
                throw new ArgumentNullException("modelMethod");
            }

            Hashtable temp = type.UserData["pageMethods"] as Hashtable;
            if (temp == null)
            {
                return null;
            }

            return (CodeMemberMethod)temp[modelMethod];
        }

        /// <summary>
        /// Adds a method to the type's load-by set, a Hashtable that maps each method to itself.
        /// Adding the same method twice leaves a single entry. The method is also marked as part of
        /// the service interface.
        /// </summary>
        public static void SetLoadBy(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            Hashtable temp = type.UserData["loadBy"] as Hashtable;
            if (temp == null)
            {
                temp = new Hashtable();
                type.UserData["loadBy"] = temp;
            }

            SetPartOfServiceInterface(method, true);

            temp[method] = method;
        }

        /// <summary>
        /// Removes a method from the load-by set and clears its service-interface flag. The flag is
        /// cleared before the table lookup, so it happens even when the object has no load-by
        /// table.
        /// </summary>
        public static void RemoveLoadBy(CodeObject obj, CodeMemberMethod method)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            SetPartOfServiceInterface(method, false);

            Hashtable temp = obj.UserData["loadBy"] as Hashtable;
            if (temp == null)
            {
                return;
            }

            temp.Remove(method);
        }

        /// <summary>
        /// Returns the stored load-by table. When there is none, it returns a new empty Hashtable
        /// that is not stored, so entries added to that empty table are lost. Use SetLoadBy to
        /// register methods instead.
        /// </summary>
        public static Hashtable GetLoadBy(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return obj.UserData["loadBy"] as Hashtable ?? new Hashtable();
        }

        /// <summary>
        /// This overload stores baseType without a null check, so a null argument writes a null
        /// entry, and GetBaseType then returns null.
        /// </summary>
        public static void SetBaseType(CodeTypeDeclaration type, GalreTo.Model.BaseType baseType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            type.UserData["baseType"] = baseType;
        }

        public static GalreTo.Model.BaseType GetBaseType(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (GalreTo.Model.BaseType)type.UserData["baseType"];
        }

        /// <summary>
        /// Stores a collection of thrown exception type references on a code object. Both arguments
        /// are required.
        /// </summary>
        public static void SetThrowsCollection(CodeObject obj, CodeTypeReferenceCollection throws)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (throws == null)
            {
                throw new ArgumentNullException("throws");
            }
            obj.UserData["throwsCollection"] = throws;
        }

        /// <summary>
        /// Returns the stored collection itself, or null when none was set.
        /// </summary>
        public static CodeTypeReferenceCollection GetThrowsCollection(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (CodeTypeReferenceCollection)obj.UserData["throwsCollection"];
        }

        /// <summary>
        /// Links a code object to the model relation it represents. A later call replaces the link.
        /// </summary>
        public static void SetRelation(CodeObject obj, GalreTo.Model.Relation relation)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }
            obj.UserData["relation"] = relation;
        }

        public static GalreTo.Model.Relation GetRelation(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (GalreTo.Model.Relation)obj.UserData["relation"];
        }

        /// <summary>
        /// Links a code object to a model property under the "field" key, which is separate from
        /// the keys used by SetPropertyGet and SetModelProperty.
        /// </summary>
        public static void SetField(CodeObject obj, GalreTo.Model.Property property)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if(property == null)
            {
                throw new ArgumentNullException("property");
            }
            obj.UserData["field"] = property;
        }

        public static GalreTo.Model.Property GetField(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (GalreTo.Model.Property)obj.UserData["field"];
        }

        /// <summary>
        /// Records the key property for a code object. Both arguments are required.
        /// </summary>
        public static void SetKeyProperty(CodeObject obj, CodeMemberProperty property)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            obj.UserData["keyProperty"] = property;
        }

        public static CodeMemberProperty GetKeyProperty(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (CodeMemberProperty)obj.UserData["keyProperty"];
        }

        /// <summary>
        /// Records the display property under its own key, independent of the key property.
        /// </summary>
        public static void SetDisplayProperty(CodeObject obj, CodeMemberProperty property)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            obj.UserData["displayProperty"] = property;
        }

        public static CodeMemberProperty GetDisplayProperty(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (CodeMemberProperty)obj.UserData["displayProperty"];
        }

        /// <summary>
        /// Links a generated property to a model property under the "propertyGet" key.
        /// </summary>
        public static void SetPropertyGet(CodeMemberProperty codeProperty, GalreTo.Model.Property property)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            codeProperty.UserData["propertyGet"] = property;
        }

        public static GalreTo.Model.Property GetPropertyGet(CodeMemberProperty codeProperty)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }

            return (GalreTo.Model.Property)codeProperty.UserData["propertyGet"];
        }

        /// <summary>
        /// Links a generated property to its model property under the "modelProperty" key. This
        /// entry is distinct from the "propertyGet" link.
        /// </summary>
        public static void SetModelProperty(CodeMemberProperty codeProperty, GalreTo.Model.Property property)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            codeProperty.UserData["modelProperty"] = property;
        }

        public static GalreTo.Model.Property GetModelProperty(CodeMemberProperty codeProperty)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }

            return (GalreTo.Model.Property)codeProperty.UserData["modelProperty"];
        }

        /// <summary>
        /// Appends a property definition to the list kept for a model property on the type. The
        /// dictionary and the list are each created on first use. Duplicates are kept, and the
        /// order of addition is preserved.
        /// </summary>
        public static void AddPropertyDefinition(CodeTypeDeclaration type, GalreTo.Model.Property property, PropertyDefinition def)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (def == null)
            {
                throw new ArgumentNullException("def");
            }
            
            Dictionary<GalreTo.Model.Property, List<PropertyDefinition>> temp = (Dictionary<GalreTo.Model.Property, List<PropertyDefinition>>)type.UserData["propDefs"];
            if (temp == null)
            {
                temp = new Dictionary<GalreTo.Model.Property, List<PropertyDefinition>>();
                type.UserData["propDefs"] = temp;
            }
            List<PropertyDefinition> defs;
            if (!temp.TryGetValue(property, out defs))
            {
                defs = new List<PropertyDefinition>();
                temp.Add(property, defs);
            }
            defs.Add(def);
        }

        /// <summary>
        /// Returns the first definition added for the property, or null in both empty cases: the
        /// type has no dictionary, or the property has no entries.
        /// </summary>
        public static PropertyDefinition GetPropertyDefinition(CodeTypeDeclaration type, GalreTo.Model.Property property)
        {
            PropertyDefinition[] list = GetPropertyDefinitions(type, property);
            if (list == null || list.Length == 0)
            {
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Returns null when the type has no dictionary at all, and an empty array when the
        /// dictionary exists but has no entry for the property. Callers therefore need to handle
        /// both null and an empty array.
        /// </summary>
        public static PropertyDefinition[] GetPropertyDefinitions(CodeTypeDeclaration type, GalreTo.Model.Property property)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            Dictionary<GalreTo.Model.Property, List<PropertyDefinition>> temp = (Dictionary<GalreTo.Model.Property, List<PropertyDefinition>>)type.UserData["propDefs"];
            if (temp == null)
            {
                return null;
            }

            List<PropertyDefinition> defs;
            if (temp.TryGetValue(property, out defs))
            {
                // ToArray copies the list, so changes to the returned array do not affect the
                // stored definitions.
                return defs.ToArray();
            }

            return new PropertyDefinition[0];
        }

        /// <summary>
        /// Links a generated property to its property definition. This overload and the field
        /// overload below both use the "propertyDefinition" key, each on its own object.
        /// </summary>
        public static void SetPropertyDefinition(CodeMemberProperty codeProperty, PropertyDefinition def)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }
            if (def == null)
            {
                throw new ArgumentNullException("def");
            }
            codeProperty.UserData["propertyDefinition"] = def;
        }

        public static PropertyDefinition GetPropertyDefinition(CodeMemberProperty codeProperty)
        {
            if (codeProperty == null)
            {
                throw new ArgumentNullException("codeProperty");
            }

            return (PropertyDefinition)codeProperty.UserData["propertyDefinition"];
        }

        /// <summary>
        /// Links a generated field to its property definition, so a field and its property can
        /// point to the same definition.
        /// </summary>
        public static void SetPropertyDefinition(CodeMemberField codeField, PropertyDefinition def)
        {
            if (codeField == null)
            {
                throw new ArgumentNullException("codeField");
            }
            if (def == null)
            {
                throw new ArgumentNullException("def");
            }
            codeField.UserData["propertyDefinition"] = def;
        }

        public static PropertyDefinition GetPropertyDefinition(CodeMemberField codeField)
        {
            if (codeField == null)
            {
                throw new ArgumentNullException("codeField");
            }

            return (PropertyDefinition)codeField.UserData["propertyDefinition"];
        }

        /// <summary>
        /// Returns the namespace recorded for a type, or null when SetNamespace was never called
        /// for it.
        /// </summary>
        public static CodeNamespace GetNamespace(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return (CodeNamespace)type.UserData["namespace"];
        }

        public static void SetNamespace(CodeTypeDeclaration type, CodeNamespace @namespace)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (@namespace == null)
            {
                throw new ArgumentNullException("namespace");
            }

            type.UserData["namespace"] = @namespace;
        }

        /// <summary>
        /// Links a method parameter declaration to the model key property it carries.
        /// </summary>
        public static void SetParameterKeyProperty(CodeParameterDeclarationExpression obj, GalreTo.Model.Property keyProperty)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (keyProperty == null)
            {
                throw new ArgumentNullException("keyProperty");
            }
            obj.UserData["parameterKeyProperty"] = keyProperty;
        }

        public static GalreTo.Model.Property GetParameterKeyProperty(CodeParameterDeclarationExpression obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (GalreTo.Model.Property)obj.UserData["parameterKeyProperty"];
        }

        /// <summary>
        /// Links a parameter declaration to its model method parameter under the "parameter" key,
        /// separate from the key-property link.
        /// </summary>
        public static void SetParameter(CodeParameterDeclarationExpression obj, GalreTo.Model.Code.MethodParameter parameter)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            obj.UserData["parameter"] = parameter;
        }

        public static GalreTo.Model.Code.MethodParameter GetParameter(CodeParameterDeclarationExpression obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (GalreTo.Model.Code.MethodParameter)obj.UserData["parameter"];
        }

        /// <summary>
        /// Tests for a per-interface marker whose key is "implemented-" followed by the type's full
        /// name. For example, typeof(System.IDisposable) is looked up under
        /// "implemented-System.IDisposable".
        /// </summary>
        public static bool IsImplemented(CodeTypeDeclaration typeDeclaration, Type type)
        {
            if (typeDeclaration == null)
            {
                throw new ArgumentNullException("typeDeclaration");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return typeDeclaration.UserData["implemented-" + type.FullName] != null;
        }

        public static void SetImplemented(CodeTypeDeclaration typeDeclaration, Type type)
        {
            if (typeDeclaration == null)
            {
                throw new ArgumentNullException("typeDeclaration");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Stores the Type itself as the marker value. Because that value is never null,
            // IsImplemented's non-null test finds it afterwards.
            typeDeclaration.UserData["implemented-" + type.FullName] = type;
        }

        /// <summary>
        /// Links a code object to the model node it was generated from. A later call replaces the
        /// link.
        /// </summary>
        public static void SetNode(CodeObject obj, GalreTo.Model.Node node)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            obj.UserData["node"] = node;
        }

        public static GalreTo.Model.Node GetNode(CodeObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (GalreTo.Model.Node)obj.UserData["node"];
        }

        /// <summary>
        /// Records the type's generated GetHashCode method so later steps can find or extend it.
        /// </summary>
        public static void SetGetHashCode(CodeTypeDeclaration obj, CodeMemberMethod method)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            obj.UserData["getHashCode"] = method;
        }

        public static CodeMemberMethod GetGetHashCode(CodeTypeDeclaration obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (CodeMemberMethod)obj.UserData["getHashCode"];
        }

        /// <summary>
        /// Records the type's generated Equals method under a key separate from the GetHashCode
        /// entry.
        /// </summary>
        public static void SetEquals(CodeTypeDeclaration obj, CodeMemberMethod method)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            obj.UserData["equals"] = method;
        }

        public static CodeMemberMethod GetEquals(CodeTypeDeclaration obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (CodeMemberMethod)obj.UserData["equals"];
        }
    }
}
