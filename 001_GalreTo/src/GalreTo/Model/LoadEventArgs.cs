using System;
using System.Reflection;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Event arguments for the <see cref="Project.Load"/> event.
    /// </summary>
    public class LoadEventArgs : EventArgs
    {
        private string message;
        private int percentage;

        /// <summary>
        /// Inits this instance of the <see cref="LoadEventArgs"/> class.
        /// </summary>
        /// <param name="percentage">Load percentage (0 to 100%).</param>
        /// <param name="message">Loading message.</param>
        public LoadEventArgs(int percentage, string message)
        {
            // The message is required, but the percentage is stored as given with no check of its
            // range.
            if (message == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(624, Assembly.GetExecutingAssembly()));
            }
            this.message = message;
            // Nothing here keeps the value within 0 to 100; callers are expected to pass a
            // percentage in that range.
            this.percentage = percentage;
        }

        /// <summary>
        /// Gets the load percentage (0 to 100%).
        /// </summary>
        public int Percentage
        {
            get
            {
                return this.percentage;
            }
        }

        /// <summary>
        /// Gets the loading message.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }
        }
    }
}
