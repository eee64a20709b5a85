/*
 * Generates, with CodeDom, a static Cast method on an entity's produced class. The private
 * instance method hands the producer and model entity kept in the class's fields to the public
 * static builder, then appends what it returns to the type under construction. The builder always
 * returns an array, empty when no method applies, so callers can pass it straight to AddRange.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using GalreTo.Model;
    using GalreTo.Runtime;

    public sealed partial class CodeDomEntity
    {
        private void CreateCastMethods()
        {
            _codeType.Members.AddRange(CreateCastMethods(_codeDomProducer, _entity));
        }

        /// <summary>
        /// Builds "public static T Cast(IGalreToEntity entity)": null gives null, an entity of
        /// another type throws GalreToCastException. Structs and light entities get none.
        /// </summary>
        public static CodeTypeMember[] CreateCastMethods(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            List<CodeTypeMember> members = new List<CodeTypeMember>();
            if (IsStruct(entity) || entity.IsLightWeight)
                return members.ToArray();

            CodeMemberMethod cast = new CodeMemberMethod();
            members.Add(cast);
            cast.Name = "Cast";
            cast.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            if (entity.BaseEntity != null)
            {
                // hides the base entity's Cast
                cast.Attributes |= MemberAttributes.New;
            }
            // The return type and the typeof check below both use the entity's full CLR name, so
            // the generated method is bound to that exact produced class.
            cast.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);
            cast.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IGalreToEntity), "entity"));

            CodeExpression argument = new CodeArgumentReferenceExpression("entity");
            CodeExpression nullValue = new CodePrimitiveExpression(null);
            cast.Statements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(argument, CodeBinaryOperatorType.IdentityEquality, nullValue),
                new CodeMethodReturnStatement(nullValue)));
            // The generated test is typeof(T).IsInstanceOfType(entity) == false, so an instance of
            // a class derived from T passes and is returned cast as T.
            cast.Statements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(
                    new CodeMethodInvokeExpression(new CodeTypeOfExpression(entity.ClrFullTypeName), "IsInstanceOfType", argument),
                    CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)),
                new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(GalreToCastException), argument, new CodePrimitiveExpression(entity.ClrFullTypeName)))));
            // Reached only when the instance test succeeded, so the generated cast does not fail
            // for a non-null argument.
            cast.Statements.Add(new CodeMethodReturnStatement(new CodeCastExpression(entity.ClrFullTypeName, argument)));
            return members.ToArray();
        }
    }
}
