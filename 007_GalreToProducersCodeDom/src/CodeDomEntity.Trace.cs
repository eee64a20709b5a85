/*
 * Builds CodeDom statements and methods for a generated entity class: the body of a method that
 * loads one record through a data reader, and a set of trace methods that write the entity's
 * property values as text. AddExecuteReader fills the record into a given entity variable and runs
 * the enabled "after" method-event rules. CreateTraceMethods is the entry for tracing and returns
 * an empty array when the entity does not trace. For an entity not derived from a project base it
 * first adds, through AddCommonTraceMethods, a public string-returning method and an explicit
 * interface Trace(writer). Both forward to one protected base-prefixed method that writes
 * name/value pairs between open and close tokens. A derived entity overrides only that protected
 * method and chains to its base.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// CodeDom Entity Driver.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
		/// <summary>
		/// The generated shape is: declare reader as null, open a try/finally, execute the reader,
		/// and if Read() is true fill the entity, run the rules and return it. When no row is read,
		/// control leaves the try block, runs the rules a second time and returns
		/// GetEntityReturnExpression. Only the first row of the result is consumed.
		/// </summary>
		private void AddExecuteReader(CodeVariableDeclarationStatement persistence, Method modelMethod, CodeMemberMethod method, CodeVariableDeclarationStatement entityVar)
		{
			// IDataReader reader = null; using(reader)...
			CodeVariableDeclarationStatement dataReader = CodeDomUtilities.GetUniqueVariable(method, typeof(IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));
			method.Statements.Add(dataReader);

			// The try and finally collections of this statement are filled in below: the try gets
			// the execute call and the row test, and the finally gets the command completion.
			CodeTryCatchFinallyStatement usingTryFinally = CodeDomUtilities.CreateUsing(dataReader.Name);
			// IDataReader reader = null; try {res = persistence.ExecuteReader();
			Helpers.AddExecuteReader(persistence, usingTryFinally.TryStatements, dataReader.Name);

			// if (reader.Read() == true) { ... }
			CodeConditionStatement ifData = new CodeConditionStatement();
			usingTryFinally.TryStatements.Add(ifData);
			// The test is emitted as an explicit comparison with true, so the generated code reads
			// "reader.Read() == true". A result with no rows skips every statement in
			// TrueStatements.
			ifData.Condition = new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(dataReader.Name), "Read"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));

			// The entity is looked up by the base type name of the entity variable's type. A null
			// result is handled the same way as a lightweight entity.
			Entity entity = (Entity)modelMethod.Project.Entities[entityVar.Type.BaseType];

			// Lightweight entities are read through the IGalreToLightEntity cast and get no
			// EntityState. Full entities read with default reload options and are then marked
			// Unchanged, so a fresh load does not appear modified.
			if (entity == null || entity.IsLightWeight)
			{
				// Out and ref parameter values are copied only inside the row branch, so a call
				// that returns no row does not copy them on this path.
				AddGetOutAndRefParametersValues(_codeDomProducer, method, ifData.TrueStatements, persistence.Name);

				ifData.TrueStatements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
					new CodeCastExpression(typeof(IGalreToLightEntity), new CodeVariableReferenceExpression(entityVar.Name)),
					"ReadRecord",
					new CodeVariableReferenceExpression(dataReader.Name))));
			}
			else
			{
				AddGetOutAndRefParametersValues(_codeDomProducer, method, ifData.TrueStatements, persistence.Name);

				ifData.TrueStatements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
					new CodeVariableReferenceExpression(entityVar.Name),
					"ReadRecord",
					new CodeVariableReferenceExpression(dataReader.Name),
					CodeDomUtilities.GetEnumValueExpression(typeof(GalreToReloadOptions), "Default"))));
				ifData.TrueStatements.Add(new CodeAssignStatement(
					new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityVar.Name), "EntityState"),
					CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged")));
			}

			// Each enabled "after" rule becomes a static call on the entity's CLR type. The rule's
			// MethodName is used as a format pattern with the model method name as {0}. For
			// example, a pattern "On{0}" with a method "LoadByName" yields OnLoadByName(entity,
			// name).
			if (_codeDomProducer.MustAllowExternalCode)
			{
				foreach (GalreTo.Model.Rule rule in modelMethod.Rules.GetMethodEvents(MethodEventType.After))
				{
					if (_codeDomProducer.IsEnabled(rule.Element))
					{
						// The arguments are the entity variable followed by each generated method
						// parameter in order, so two model parameters give an array of three. The
						// loop assumes method.Parameters holds at least as many entries as
						// modelMethod.Parameters, in the same order.
						CodeExpression[] parameters = new CodeExpression[modelMethod.Parameters.Count + 1];
						parameters[0] = new CodeVariableReferenceExpression(entityVar.Name);
						for (int i = 0; i < modelMethod.Parameters.Count; i++)
						{
							parameters[i + 1] = new CodeArgumentReferenceExpression(method.Parameters[i].Name);
						}

						CodeMethodInvokeExpression rm = new CodeMethodInvokeExpression(
							new CodeTypeReferenceExpression(((BaseType)_entity).ClrFullTypeName),
							string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, modelMethod.Name),
							parameters);

						UserData.SetCloneableMode(rm, UserData.ClonableMode.NotCloneable);
						UserData.SetRule(rm, rule);

						ifData.TrueStatements.Add(rm);
					}
				}
			}
			
			// This return is reached only after a row was read and the rules ran. The finally
			// block still completes the command before control leaves.
			ifData.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(entityVar.Name)));

			// add using
			method.Statements.Add(usingTryFinally);

			// catch/finally
			Helpers.AddCompleteCommand(_codeDomProducer, usingTryFinally.FinallyStatements, persistence);

			// This emits the same rule calls a second time, after the using block. They are
			// reached only on the no-row path, so each generated call runs the rules once either
			// way. On this path the entity variable has not been filled from a record.
			if (_codeDomProducer.MustAllowExternalCode)
			{
				foreach (GalreTo.Model.Rule rule in modelMethod.Rules.GetMethodEvents(MethodEventType.After))
				{
					if (_codeDomProducer.IsEnabled(rule.Element))
					{
						// set "after" event
						CodeExpression[] parameters = new CodeExpression[modelMethod.Parameters.Count + 1];
						parameters[0] = new CodeVariableReferenceExpression(entityVar.Name);

						for (int i = 0; i < modelMethod.Parameters.Count; i++)
						{
							parameters[i + 1] = new CodeArgumentReferenceExpression(method.Parameters[i].Name);
						}

						CodeMethodInvokeExpression rm = new CodeMethodInvokeExpression(
							new CodeTypeReferenceExpression(((BaseType)_entity).ClrFullTypeName),
							string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, modelMethod.Name),
							parameters);

						UserData.SetCloneableMode(rm, UserData.ClonableMode.NotCloneable);
						UserData.SetRule(rm, rule);

						method.Statements.Add(rm);
					}
				}
			}

			// return
			method.Statements.Add(new CodeMethodReturnStatement(GetEntityReturnExpression(_codeDomProducer, _entity)));
		}

        /// <summary>
        /// Builds two methods and returns them in this order. The first is a public string method
        /// named TraceMethodName; it chains a StringBuilder, a StringWriter using the current
        /// culture and an IndentedTextWriter, calls the base-prefixed trace method, flushes,
        /// disposes, and returns the built text. The second is an explicit interface Trace(writer)
        /// that forwards the caller's writer to the same base-prefixed method.
        /// </summary>
        internal static CodeMemberMethod[] AddCommonTraceMethods(CodeDomProducer codeDomProducer, GalreTo.Model.Entity entity, bool implementsObject)
        {
            List<CodeMemberMethod> methods = new List<CodeMemberMethod>();
            // This must equal the name given to the protected method in CreateTraceMethods. For
            // example, a prefix "Base" with a trace name "Trace" gives "BaseTrace".
            string myBaseTrace = codeDomProducer.BaseMethodPrefix + codeDomProducer.TraceMethodName;
            CodeMemberMethod sourceTrace;

            // TraceMethodName
            sourceTrace = new CodeMemberMethod();
            methods.Add(sourceTrace);
            sourceTrace.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            sourceTrace.Name = codeDomProducer.TraceMethodName;
            UserData.SetTrace(sourceTrace, false);
            sourceTrace.ReturnType = new CodeTypeReference(typeof(string));

            CodeVariableDeclarationStatement sb = CodeDomUtilities.GetUniqueVariable(sourceTrace,
                typeof(StringBuilder), SR.GetString("tokenStringBuilder"),
                new CodeObjectCreateExpression(typeof(StringBuilder)));

            sourceTrace.Statements.Add(sb);

            // StringWriter sw = new StringWriter(sb, CultureInfo.CurrentCulture)
            CodeVariableDeclarationStatement sw = CodeDomUtilities.GetUniqueVariable(sourceTrace,
                typeof(StringWriter), SR.GetString("tokenStringWriter"),
                new CodeObjectCreateExpression(typeof(StringWriter),
                    new CodeVariableReferenceExpression(sb.Name),
                    new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(CultureInfo)), "CurrentCulture")));

            sourceTrace.Statements.Add(sw);

            // IndentedTextWriter writer = new IndentedTextWriter(sw)
            CodeVariableDeclarationStatement jw = CodeDomUtilities.GetUniqueVariable(sourceTrace,
                typeof(IndentedTextWriter), SR.GetString("tokenWriter"),
                new CodeObjectCreateExpression(typeof(IndentedTextWriter),
                    new CodeVariableReferenceExpression(sw.Name)));

            sourceTrace.Statements.Add(jw);

            // this.Trace(writer)
            sourceTrace.Statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                myBaseTrace,
                new CodeVariableReferenceExpression(jw.Name)));

            // writer.Flush()
            sourceTrace.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(jw.Name), "Flush"));

            // using (writer) using (sw)
            CodeDomUtilities.AddDispose(sourceTrace.Statements, new CodeVariableReferenceExpression(jw.Name));
            // The writer is flushed before disposal so buffered text reaches the StringBuilder.
            // The writer is disposed before the StringWriter it wraps. The builder is read only
            // after both, and a StringBuilder stays readable after its StringWriter is disposed.
            CodeDomUtilities.AddDispose(sourceTrace.Statements, new CodeVariableReferenceExpression(sw.Name));

            // string sr = sb.ToString()
            CodeVariableDeclarationStatement sr = CodeDomUtilities.GetUniqueVariable(sourceTrace,
                sourceTrace.ReturnType, "sr",
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(sb.Name), "ToString"));

            sourceTrace.Statements.Add(sr);

            // return sr
            sourceTrace.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(sr.Name)));

            // TraceWriter
            CodeMemberMethod traceMethod = new CodeMemberMethod();
            methods.Add(traceMethod);
            UserData.SetTrace(traceMethod, false);

            // Only Visual Basic output hides the interface method from editor browsing.
            if (codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
			{
                CodeDomUtilities.AddBrowsableAttribute(traceMethod, false, EditorBrowsableState.Never);
            }

			traceMethod.Name = "Trace";

			traceMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IndentedTextWriter), SR.GetString("tokenWriter")));

			// With implementsObject the method implements the entity-specific trace interface from
			// Helpers; otherwise it implements ITraceable.
			if (implementsObject)
			{
				traceMethod.PrivateImplementationType = Helpers.GetTraceInterfaceType(entity);
			}
			else
			{
				traceMethod.PrivateImplementationType = new CodeTypeReference(typeof(ITraceable));
			}

			traceMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), myBaseTrace,
				new CodeArgumentReferenceExpression(SR.GetString("tokenWriter"))));
			return methods.ToArray();
		}

		/// <summary>
		/// Emits writer.Write("text"), where the writer argument is referenced by the name in the
		/// tokenWriter resource. The statement only compiles inside a generated method whose writer
		/// parameter carries that name.
		/// </summary>
		internal static void AddTraceWriterWrite(CodeStatementCollection statements, string text)
		{
			// writer.Write(text);
			statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write", CodeDomUtilities.CreateCodePrimitiveExpression(text)));
		}

        private void CreateTraceMethods()
        {
            // For the driver's own class, both implementsObject and allowPrivateAccess are true,
            // so protected properties are traced, and Enable filters each property.
            _codeType.Members.AddRange(CreateTraceMethods(_codeDomProducer, _entity, _codeType, new EnableNodeCallback(Enable), true, true));
        }

        /// <summary>
        /// Returns the methods for the caller to add to the type. codeType is only searched for key
        /// fields and is not modified here.
        /// </summary>
        public static CodeMemberMethod[] CreateTraceMethods(CodeDomProducer codeDomProducer, GalreTo.Model.Entity entity, CodeTypeDeclaration codeType, EnableNodeCallback enable, bool implementsObject, bool allowPrivateAccess)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (enable == null)
                throw new ArgumentNullException("enable");

            List<CodeMemberMethod> methods = new List<CodeMemberMethod>();

            // A non-tracing entity yields an empty array, not null, so callers can pass the result
            // straight to AddRange.
            if (!entity.MustTrace)
            {
                return methods.ToArray();
            }

            // A project-derived entity inherits the public and interface methods from its base, so
            // only the override below is emitted.
            if (!entity.IsProjectDerived)
            {
                methods.AddRange(AddCommonTraceMethods(codeDomProducer, entity, implementsObject));
            }

            CodeMemberMethod memberMethod = new CodeMemberMethod();
            UserData.SetTrace(memberMethod, false);
            methods.Add(memberMethod);
            memberMethod.Name = codeDomProducer.BaseMethodPrefix + codeDomProducer.TraceMethodName;

            // The derived case overrides the base's protected method; otherwise the method is a
            // new protected member.
            if (entity.IsProjectDerived)
            {
                // we are derived from project
                memberMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
            }
            else
            {
                memberMethod.Attributes = MemberAttributes.Family;
            }

            // IndentedTextWriter writer
            memberMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IndentedTextWriter),
                SR.GetString("tokenWriter")));

            AddTraceWriterWrite(memberMethod.Statements, SR.GetString("tokenOpen"));

            // The counter places a separator only between traced properties. For A and B the
            // output is: open, "A=", value, separator, "B=", value, then the trailer and close.
            int count = 0;

            foreach (Property property in entity.Properties)
            {
                // A property is traced only if it belongs to the model, is marked for tracing and
                // passes the enable callback.
                if (property.IsModel && property.MustTrace && enable(property))
                {
                    // Protected properties are traced only when allowPrivateAccess is set.
                    if (!property.IsProtected || allowPrivateAccess)
                    {
                        if (count != 0)
                        {
                            AddTraceWriterWrite(memberMethod.Statements, SR.GetString("tokenSeparator"));
                        }

                        count++;

                        // writer.Write(text);
                        memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
                            CodeDomUtilities.CreateCodePrimitiveExpression(property.Name + SR.GetString("tokenEquals"))));

                        // Binary large objects trace themselves through ITraceable via the
                        // property, with no null check in the generated code.
                        if (property.IsBinaryLargeObject)
                        {
                            // ((ITraceable)this.property).Trace(writer);
                            memberMethod.Statements.Add(new CodeMethodInvokeExpression(
                                new CodeCastExpression(
                                    new CodeTypeReference(typeof(ITraceable)),
                                    new CodePropertyReferenceExpression(
                                        new CodeThisReferenceExpression(),
                                        property.Name)),
                                    "Trace", new CodeArgumentReferenceExpression(SR.GetString("tokenWriter"))));
                        }
                        else
                        {
                            bool traced = false;

                            if (property.IsEntity || property.IsSet)
                            {
                                // References to non-lightweight entities, and sets whose item
                                // entity is not an existing type, are traced through the backing
                                // field. When the field is null, "<null>" is written instead. The
                                // cast type follows implementsObject.
                                if ((property.ProjectEntity != null && (!property.ProjectEntity.IsLightWeight)) || (property.ProjectSet != null && !((BaseType)property.ProjectSet.ItemEntity).IsExisting))
                                {
                                    CodeFieldReferenceExpression cfre = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName);
                                    CodeConditionStatement cond = new CodeConditionStatement();

                                    cond.Condition = new CodeBinaryOperatorExpression(cfre, CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

                                    if (implementsObject)
                                    {
                                        cond.TrueStatements.Add(new CodeMethodInvokeExpression(
                                            new CodeCastExpression(new CodeTypeReference(typeof(IGalreToObject)), cfre),
                                                "Trace", new CodeArgumentReferenceExpression(SR.GetString("tokenWriter"))));
                                    }
                                    else
                                    {
                                        cond.TrueStatements.Add(new CodeMethodInvokeExpression(
                                            new CodeCastExpression(new CodeTypeReference(typeof(ITraceable)), cfre),
                                            "Trace", new CodeArgumentReferenceExpression(SR.GetString("tokenWriter"))));
                                    }

                                    cond.FalseStatements.Add(new CodeMethodInvokeExpression(
                                        new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
                                        CodeDomUtilities.CreateCodePrimitiveExpression("<null>")));

                                    memberMethod.Statements.Add(cond);

                                    traced = true;
                                }
                            }

                            // All other properties, including those that failed the test above,
                            // are written through the property value.
                            if (!traced)
                            {
                                // writer.Write(this.property);
                                memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
                                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name)));
                            }

                            // For entity references, each key of the referenced entity is also
                            // written if the class has a field named by
                            // PrivateMemberCamel(property name + key name). Keys with no such
                            // field are skipped silently. ProjectEntity is dereferenced without a
                            // check, so every entity property must have one.
                            if (property.IsEntity)
                            {
                                foreach (Property keyProperty in property.ProjectEntity.KeyProperties)
                                {
                                    // writer.Write(",propertyName=");
                                    string privKeyFieldName = ConvertUtilities.PrivateMemberCamel(property.Name + keyProperty.Name);
                                    CodeMemberField keyField = null;

                                    // A linear search of the type's members. keyField is reset to
                                    // null on each non-matching field, so it ends null when
                                    // nothing matches.
                                    foreach (CodeTypeMember member in codeType.Members)
                                    {
                                        keyField = member as CodeMemberField;

                                        if (keyField != null) 
                                        {
                                            if (keyField.Name == privKeyFieldName)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                keyField = null;
                                            }
                                        }
                                    }

                                    // The separator is written unconditionally here; this is safe
                                    // because count is already at least one at this point.
                                    if (keyField != null)
                                    {
                                        AddTraceWriterWrite(memberMethod.Statements, SR.GetString("tokenSeparator"));
                                        memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
                                            CodeDomUtilities.CreateCodePrimitiveExpression(privKeyFieldName + SR.GetString("tokenEquals"))));
                                        memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
                                           new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), privKeyFieldName)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

			// A derived entity writes ", <base>=" and then calls the same-named base method. A
			// full non-derived entity writes its EntityState instead. A lightweight entity writes
			// neither.
			if (entity.IsProjectDerived)
			{
				memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
					CodeDomUtilities.CreateCodePrimitiveExpression(", <base>=")));

				memberMethod.Statements.Add(new CodeMethodInvokeExpression(
					new CodeBaseReferenceExpression(),
					memberMethod.Name,
					new CodeArgumentReferenceExpression(SR.GetString("tokenWriter"))));
			}
			else if (!entity.IsLightWeight)
			{
				memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
					CodeDomUtilities.CreateCodePrimitiveExpression(", EntityState=")));

				memberMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(SR.GetString("tokenWriter")), "Write",
					new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState")));
			}
			// The close token is written last on every path, matching the open token written
			// before the first property.
			AddTraceWriterWrite(memberMethod.Statements, SR.GetString("tokenClose"));

            return methods.ToArray();
        }
    }
}
