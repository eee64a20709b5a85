using System;

namespace GalreTo.Runtime.Diagnostics
{
    ///<remarks>
    /// Valid formats are:
    ///		*
    ///		!*				(exclure tout)
    /// 	15
    /// 	15-18
    /// 	15-20;5
    /// </remarks>
    public class TraceRange
    {
        /// <summary>
        /// All and None share the same bounds and differ only in mode. DisplayName recognises them
        /// by reference.
        /// </summary>
        public static readonly TraceRange All = new TraceRange(0, int.MaxValue, TraceRangeMode.Include);
        public static readonly TraceRange None = new TraceRange(0, int.MaxValue, TraceRangeMode.Exclude);

        private readonly int _minimum;
        private readonly int _maximum;
        private readonly TraceRangeMode _mode;

        ///<remarks>
        ///Gets the minimum value of the range.
        ///</remarks>
        public int Mininum
        {
            get { return _minimum; }
        }

        ///<remarks>
        /// Gets the maximum value of the range.
        ///</remarks>
        public int Maximum
        {
            get { return _maximum; }
        }

        ///<remarks>
        /// Gets the mode of the range (include or exclude)
        ///</remarks>
        public TraceRangeMode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// Both bounds must be zero or more. Reversed bounds are swapped, so (18, 15) becomes
        /// 15..18.
        /// </summary>
        public TraceRange(int minimum, int maximum, TraceRangeMode mode)
        {
            if (minimum < 0)
            {
                throw new ArgumentException("min must be a positive value", "minimum");
            }

            if (maximum < 0)
            {
                throw new ArgumentException("max must be a positive value", "maximum");
            }

            if (minimum > maximum)
            {
                _minimum = maximum;
                _maximum = minimum;
            }
            else
            {
                _minimum = minimum;
                _maximum = maximum;
            }
            _mode = mode;
        }
    }
}
