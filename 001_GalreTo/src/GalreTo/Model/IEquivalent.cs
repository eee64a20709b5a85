namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Defines an object that can tell whether another one stands for the same thing, which may
    /// be true of two distinct instances (for example two nodes read from the same model element).
    /// </summary>
    /// <typeparam name="T">The type of the other object.</typeparam>
    public interface IEquivalent<T>
    {
        /// <summary>
        /// Determines whether the other object stands for the same thing as this one.
        /// </summary>
        bool IsEquivalent(T other);
    }
}
