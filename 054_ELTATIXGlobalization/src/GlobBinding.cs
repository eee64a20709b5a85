/*
 * One-way WPF binding to the shared translation source's indexer, keyed by name.
 */
using System.Windows.Data;

namespace ELTATIX.Globalization;

public class GlobBinding : Binding
{
    public GlobBinding(string name) : base("[" + name + "]")
    {
        Mode = BindingMode.OneWay;
        Source = TranslationSource.INSTANCE;
    }
}
