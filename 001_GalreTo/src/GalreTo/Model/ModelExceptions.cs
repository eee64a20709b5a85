using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalreTo.Model.Common;

namespace GalreTo.Model
{
    /// <summary>
    /// The errors collected while a project is loaded or produced.
    /// </summary>
    [Serializable]
    public class ErrorCollection : List<Exception>
    {
        public ErrorCollection()
        {
        }

        public ErrorCollection(IEnumerable<Exception> errors)
            : base(errors ?? new Exception[0])
        {
        }
    }

    /// <summary>
    /// A snippet (raw code in a method body) that cannot be used where it stands.
    /// </summary>
    [Serializable]
    public class CodeFluentSnippetException : CodeFluentException
    {
        public CodeFluentSnippetException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected CodeFluentSnippetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The syntax of a snippet could not be read.
    /// </summary>
    [Serializable]
    public class CodeFluentSnippetSyntaxException : CodeFluentSnippetException
    {
        public CodeFluentSnippetSyntaxException(object location, string message)
            : base(location, message)
        {
        }

        protected CodeFluentSnippetSyntaxException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A persistence element (column, table, view) that a method or procedure refers to is not
    /// mapped.
    /// </summary>
    [Serializable]
    public class CodeFluentMappingException : CodeFluentException
    {
        public CodeFluentMappingException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected CodeFluentMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An error the persistence builder recognises and reports as it is.
    /// </summary>
    [Serializable]
    public class CodeFluentKnownException : CodeFluentException
    {
        public CodeFluentKnownException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected CodeFluentKnownException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A method body names an element (property, view, parameter) that does not exist or cannot be
    /// used where it stands.
    /// </summary>
    [Serializable]
    public class UnknownElementScriptException : CodeFluentException
    {
        public UnknownElementScriptException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected UnknownElementScriptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A CFQL identifier that resolves to no entity, property, view or enumeration value.
    /// </summary>
    [Serializable]
    public class CanNotResolveCFQLIdentifierException : CodeFluentException
    {
        public CanNotResolveCFQLIdentifierException(object location, string message)
            : base(location as INodeInfo, message)
        {
        }

        protected CanNotResolveCFQLIdentifierException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
