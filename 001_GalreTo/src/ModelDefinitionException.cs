using GalreTo.Model.Common;

/// <summary>
/// Represents an exception that might be thrown when a model file is loaded.
/// </summary>
internal class ModelDefinitionException : CodeFluentException {
    /// <summary>
    /// Initializes a new instance of the ModelDefinitionException class with a specified error message.
    /// </summary>
    /// <param name="message">The exception message.</param>
    public ModelDefinitionException(string message) : 
            base(message) {
    }
    
    /// <summary>
    /// Initializes a new instance of the ModelDefinitionException class with a specified node and error message.
    /// </summary>
    /// <param name="node">The node in which the exception occured.</param>
    /// <param name="message">The exception message.</param>
    public ModelDefinitionException(INodeInfo node, string message) : 
            base(node, message) {
    }
}
