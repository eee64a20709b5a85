using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents a structure that contains three values.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DebuggerDisplay("First={First}, Second={Second}, Third={Third}")]
    public struct Triplet<TFirst, TSecond, TThird>
    {
        /// <summary>
        /// This is a mutable struct: setting First, Second or Third on a copy, such as one read
        /// from a list or a property, changes only that copy.
        /// </summary>
        private TFirst _first;
        private TSecond _second;
        private TThird _third;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreTo.Runtime.Utilities.Triplet&lt;TFirst, TSecond, TThird&gt;"/> class with the specified values.
        /// </summary>
        /// <param name="first">First value.</param>
        /// <param name="second">Second value.</param>
        /// <param name="third">Third value.</param>
        public Triplet(TFirst first, TSecond second, TThird third)
        {
            _first = first;
            _second = second;
            _third = third;
        }

        /// <summary>
        /// Gets or sets the first value.
        /// </summary>
        /// <value>The first value.</value>
        public TFirst First
        {
            get { return _first; }
            set { _first = value; }
        }

        /// <summary>
        /// Gets or sets the second value.
        /// </summary>
        /// <value>The second value.</value>
        public TSecond Second
        {
            get { return _second; }
            set { _second = value; }
        }

        /// <summary>
        /// Gets or sets the third value.
        /// </summary>
        /// <value>The third value.</value>
        public TThird Third
        {
            get { return _third; }
            set { _third = value; }
        }
    }
}
