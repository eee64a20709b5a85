/*
 * Represents a plain-text expression whose raw text is normalized once, in the constructor. Text
 * wrapped in the strings from lookups 2347 and 626 is unwrapped, two looked-up sequences inside it
 * become carriage return and line feed, and IsQuoted is set. Next, if the raw argument ends with
 * (or else starts with) the string from lookup 1657, Text becomes the raw argument minus its last
 * (or first) character, and HasMarker is set. Afterwards only IsHandled changes. DisplayName shows
 * the normalized Text.
 */
using System;
using System.Reflection;
using GalreTo.Model.Code;

namespace GalreTo.Model
{
    internal class TextExpression : ExpressionBase
    {
        private bool _isQuoted;
        private bool _isHandled;
        private bool _hasMarker;
        private string _text;

        /// <summary>
        /// A null text throws NullReferenceException at the first Length check.
        /// </summary>
        internal TextExpression(string text)
            : base(null, ExpressionType.Text, null)
        {
            if (text.Length > 1
                && text.StartsWith(SytaRa.License.Handler.GetValue<string>(2347, Assembly.GetExecutingAssembly()))
                && text.EndsWith(SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly())))
            {
                // Drops exactly one character at each end. For example, a five-character input
                // keeps Substring(1, 3), its middle three characters.
                Text = text.Substring(1, text.Length - 2);
                // Runs after unwrapping, so only sequences between the delimiters are converted.
                Text = Text.Replace(SytaRa.License.Handler.GetValue<string>(1718, Assembly.GetExecutingAssembly()), "\r")
                    .Replace(SytaRa.License.Handler.GetValue<string>(3127, Assembly.GetExecutingAssembly()), "\n");
                IsQuoted = true;
            }
            else
            {
                Text = text;
            }

            // Skipped when Text has zero or one character, for example when unwrapping left
            // nothing between the delimiters.
            if (Text.Length > 1)
            {
                // The end is tested first, and the return means that a marker at both ends only
                // has the trailing one removed.
                if (text.EndsWith(SytaRa.License.Handler.GetValue<string>(1657, Assembly.GetExecutingAssembly())))
                {
                    Text = text.Substring(0, text.Length - 1);
                    HasMarker = true;
                    return;
                }

                if (text.StartsWith(SytaRa.License.Handler.GetValue<string>(1657, Assembly.GetExecutingAssembly())))
                {
                    Text = text.Substring(1);
                    HasMarker = true;
                }
            }
        }

        public bool IsQuoted
        {
            get { return _isQuoted; }
            private set { _isQuoted = value; }
        }

        public bool IsHandled
        {
            get { return _isHandled; }
            internal set { _isHandled = value; }
        }

        public bool HasMarker
        {
            get { return _hasMarker; }
            private set { _hasMarker = value; }
        }

        public string Text
        {
            get { return _text; }
            private set { _text = value; }
        }

        public override string DisplayName
        {
            get { return Text; }
        }
    }
}
