using System;
using System.CodeDom;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Sub-producer that adds trace calls to the members of the generated types: one on entering
    /// and one on leaving each constructor, method and property accessor that the
    /// <see cref="TraceGlobalOptions"/> and <see cref="TraceContext.MustTraceMember"/> select.
    /// The trace text is the configured format expanded against the <see cref="TraceContext"/>.
    /// </summary>
    public class TraceProducer : ICodeDomSubProducer
    {
        private CodeDomBaseProducer _baseProducer;
        private XmlElement _element;

        /// <summary>
        /// Gets the producer this sub-producer runs under.
        /// </summary>
        public CodeDomBaseProducer BaseProducer
        {
            get
            {
                return _baseProducer;
            }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        public Project Project
        {
            get
            {
                return _baseProducer != null ? _baseProducer.Project : null;
            }
        }

        /// <summary>
        /// Gets the configuration element of the sub-producer.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return _element;
            }
        }

        /// <summary>
        /// Gets which members are traced.
        /// </summary>
        [Browsable(false)]
        public virtual TraceGlobalOptions GlobalOptions
        {
            get
            {
                return XmlUtilities.GetAttribute<TraceGlobalOptions>(_element, "globalOptions", TraceGlobalOptions.Default);
            }
        }

        /// <summary>
        /// Gets the format of the text traced on entering a member; the tokens are properties of
        /// <see cref="TraceContext"/>.
        /// </summary>
        [Browsable(false)]
        public virtual string EnterFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(_element, "enterFormat", "{Namespace.Name}.{TypeDeclaration.Name}.{MemberName} {Mode}");
            }
        }

        /// <summary>
        /// Gets the format of the text traced on leaving a member.
        /// </summary>
        [Browsable(false)]
        public virtual string ExitFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(_element, "exitFormat", "{Namespace.Name}.{TypeDeclaration.Name}.{MemberName} {Mode}");
            }
        }

        /// <summary>
        /// Gets the full name of the type whose static WriteLine(string, string) method the trace
        /// calls invoke.
        /// </summary>
        [Browsable(false)]
        public virtual string TraceTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute(_element, "traceTypeName", typeof(System.Diagnostics.Trace).FullName);
            }
        }

        /// <summary>
        /// Initializes the sub-producer.
        /// </summary>
        /// <param name="baseProducer">The producer it runs under.</param>
        /// <param name="subProducer">The sub-producer declaration.</param>
        /// <param name="context">The production context.</param>
        public virtual void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context)
        {
            if (baseProducer == null)
            {
                throw new ArgumentNullException("baseProducer");
            }
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            _baseProducer = baseProducer;
            _element = subProducer.Element;
        }

        /// <summary>
        /// Adds the trace calls to the types of a unit. Types that stand for no model type are
        /// traced only with <see cref="TraceGlobalOptions.TraceNonBaseTypeUnit"/>.
        /// </summary>
        /// <param name="context">The production context.</param>
        /// <param name="unit">The unit.</param>
        public virtual void Produce(IDictionary context, CodeCompileUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
            if (_baseProducer == null)
            {
                throw new CodeFluentTraceProducerException();
            }

            bool traceNonBaseType = (GlobalOptions & TraceGlobalOptions.TraceNonBaseTypeUnit) == TraceGlobalOptions.TraceNonBaseTypeUnit;
            foreach (CodeNamespace ns in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration type in ns.Types)
                {
                    if (type.IsInterface || type.IsEnum)
                    {
                        continue;
                    }

                    TraceContext traceContext = new TraceContext(this, unit, ns, type);
                    if (traceContext.BaseType == null && !traceNonBaseType)
                    {
                        continue;
                    }
                    Trace(traceContext, type);
                }
            }
        }

        /// <summary>
        /// Terminates the sub-producer.
        /// </summary>
        /// <param name="context">The production context.</param>
        public virtual void Terminate(IDictionary context)
        {
        }

        private void Trace(TraceContext context, CodeTypeDeclaration type)
        {
            foreach (CodeTypeMember member in type.Members)
            {
                CodeMemberProperty property = member as CodeMemberProperty;
                if (property != null)
                {
                    context.Method = null;
                    context.Property = property;
                    if (property.HasGet)
                    {
                        AddTrace(context, property.GetStatements, TraceContextMode.PropertyGetEnter, TraceContextMode.PropertyGetExit);
                    }
                    if (property.HasSet)
                    {
                        AddTrace(context, property.SetStatements, TraceContextMode.PropertySetEnter, TraceContextMode.PropertySetExit);
                    }
                    continue;
                }

                CodeMemberMethod method = member as CodeMemberMethod;
                if (method == null || (method.Attributes & MemberAttributes.Abstract) == MemberAttributes.Abstract)
                {
                    continue;
                }

                context.Property = null;
                context.Method = method;
                if (method is CodeTypeConstructor)
                {
                    AddTrace(context, method.Statements, TraceContextMode.TypeConstructorEnter, TraceContextMode.TypeConstructorExit);
                }
                else if (method is CodeConstructor)
                {
                    AddTrace(context, method.Statements, TraceContextMode.ConstructorEnter, TraceContextMode.ConstructorExit);
                }
                else
                {
                    AddTrace(context, method.Statements, TraceContextMode.MethodEnter, TraceContextMode.MethodExit);
                }
            }
            context.Method = null;
            context.Property = null;
        }

        /// <summary>
        /// Adds the enter trace as the first statement and the exit trace in a finally block
        /// around the body, so every return path is traced.
        /// </summary>
        private void AddTrace(TraceContext context, CodeStatementCollection statements, TraceContextMode enterMode, TraceContextMode exitMode)
        {
            context.Mode = exitMode;
            if (context.MustTraceMember)
            {
                CodeTryCatchFinallyStatement tryFinally = new CodeTryCatchFinallyStatement();
                foreach (CodeStatement statement in statements)
                {
                    tryFinally.TryStatements.Add(statement);
                }
                tryFinally.FinallyStatements.Add(CreateTraceStatement(context, ExitFormat));
                statements.Clear();
                statements.Add(tryFinally);
            }

            context.Mode = enterMode;
            if (context.MustTraceMember)
            {
                statements.Insert(0, CreateTraceStatement(context, EnterFormat));
            }
            context.Mode = TraceContextMode.None;
        }

        /// <summary>
        /// Creates the trace call of a member; the category is the full name of the type.
        /// </summary>
        /// <param name="context">The trace context.</param>
        /// <param name="format">The text format.</param>
        /// <returns>The statement.</returns>
        protected virtual CodeStatement CreateTraceStatement(TraceContext context, string format)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            string text = context.ToString(format, CultureInfo.InvariantCulture);
            string category = context.Namespace.Name + "." + context.TypeDeclaration.Name;
            return new CodeExpressionStatement(new CodeMethodInvokeExpression(
                new CodeTypeReferenceExpression(TraceTypeName), "WriteLine",
                new CodePrimitiveExpression(text), new CodePrimitiveExpression(category)));
        }
    }
}
