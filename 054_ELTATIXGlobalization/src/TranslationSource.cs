/*
 * Looks up localized strings from the Strings resource manager through an indexer, using one
 * shared culture; setting a different culture raises PropertyChanged with an empty name, which
 * tells bindings every property, indexed values included, may have changed.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace ELTATIX.Globalization;

/// <summary>
/// A translation fetcher singleton. It is for use in Xaml:
/// <code>{Binding Path=[translationKey],Source={x:Static local:TranslationSource.INSTANCE}}</code>
/// 
/// Requires {Xml Namespace="clr-namespace:ELTATIX.Globalization" }. Replace "local".
/// </summary>
/// <see href="https://stackoverflow.com/a/3867599/7132053"/>
public class TranslationSource : INotifyPropertyChanged
{
    public static readonly TranslationSource INSTANCE = new();
    private readonly ResourceManager m_resManager = Strings.ResourceManager;
    private CultureInfo m_currentCulture = null;
    /// <summary>
    /// A null culture makes ResourceManager use the thread's current UI culture.
    /// </summary>
    public string this[string key] => m_resManager.GetString(key, m_currentCulture);

    public CultureInfo CurrentCulture
    {
        get => m_currentCulture;
        set
        {
            // Reassigning an equal culture raises no event, so bindings don't refresh needlessly.
            if (m_currentCulture == null || !m_currentCulture.Equals(value))
            {
                m_currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }

    public TranslationSource()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
