using System;
using System.Runtime.Serialization;
using GalreTo.Model.Code;
using GalreTo.Model.Common;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Builds the statements of a procedure from a parsed method body (LOAD, SEARCH, COUNT, DELETE).
    /// </summary>
    internal static class ProcedureStatementBuilder
    {
        /// <summary>
        /// Adds the statements of <paramref name="methodBody"/> to <paramref name="block"/>. The nullable
        /// parameters are expanded into IS NULL branches; non-null parameters always filter; fixed
        /// parameters are matched without being searched on. When <paramref name="table"/> is not the
        /// entity's own table (a view or a table built from persistence columns), every parameter bound
        /// to a column must find that column there, else <see cref="EntityColumnMappingException"/> is
        /// thrown so the caller can try the next view (or, with <paramref name="managedByPersistence"/>,
        /// report it).
        /// </summary>
        internal static void CreateSqlDatabaseProcedureStatements(ProcedureBlockStatement block, Procedure procedure, ProcedureType procedureType, ParameterCollection nullableParameters, ParameterCollection nonNullParameters, ParameterCollection fixedParameters, MethodNamedBody methodBody, Table table, Table returnTable, bool managedByPersistence)
        {
            if (block == null)
                throw new ArgumentNullException("block");
            if (procedure == null)
                throw new ArgumentNullException("procedure");
            if (methodBody == null)
                throw new ArgumentNullException("methodBody");
            if (table == null || returnTable == null)
                throw new EntityMappingException(procedure, Localization.GetString("ProcedureNoTableExceptionMessage", procedure.Name));

            QueryConfiguration config = methodBody.Configuration;
            if (config == null)
                throw new CodeFluentSnippetException(procedure, Localization.GetString("ProcedureNoStatementExceptionMessage", procedure.Name));

            if (table.Entity == null || table != table.Entity.Table || managedByPersistence)
            {
                foreach (Parameter parameter in procedure.Parameters)
                {
                    if (parameter.Column != null && table.Columns[parameter.Column.Name] == null)
                        throw new EntityColumnMappingException(procedure, Localization.GetString("ProcedureColumnMappingExceptionMessage", parameter.Column.Name, table.Name, procedure.Name));
                }
            }

            ProcedureWithJoinsStatementExtensions.AddBodyStatements(block, procedure, procedureType, nullableParameters, nonNullParameters.Clone(), fixedParameters, config, table, returnTable, false);
        }
    }

    /// <summary>
    /// A table or view can't hold the result of a method (it has no table to map to).
    /// </summary>
    [Serializable]
    public class EntityMappingException : CodeFluentException
    {
        public EntityMappingException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected EntityMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A column a method needs is missing from the table or view the method is mapped to.
    /// </summary>
    [Serializable]
    public class EntityColumnMappingException : EntityMappingException
    {
        public EntityColumnMappingException(object location, string message)
            : base(location, message)
        {
        }

        protected EntityColumnMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A table a statement needs is neither listed in it nor reachable through its joins.
    /// </summary>
    [Serializable]
    public class CSTargetUnreachable : CodeFluentException
    {
        public CSTargetUnreachable(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected CSTargetUnreachable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An expression of a view column can't be bound (its operands don't match).
    /// </summary>
    [Serializable]
    public class ViewColumnException : CodeFluentException
    {
        public ViewColumnException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected ViewColumnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
