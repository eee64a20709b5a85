/*
 * Carries one line of builder output and its kind to handlers of the matching delegate. Both
 * values are fixed at construction, because their setters are private.
 */
using System;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// One line of builder output.
    /// </summary>
    public class BuilderOutputEventArgs : EventArgs
    {
        public BuilderOutputEventArgs(string text, BuilderOutputType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }

        public BuilderOutputType Type { get; private set; }
    }

    public delegate void BuilderOutputEventHandler(object sender, BuilderOutputEventArgs e);
}
