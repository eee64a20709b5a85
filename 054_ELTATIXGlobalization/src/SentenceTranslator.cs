/*
 * Builds user messages by filling resource templates with caller values, formatted under the
 * culture read from a newly created translation source.
 */
using System;
using System.Globalization;

namespace ELTATIX.Globalization;

public static class SentenceTranslator
{
    public static String ProvideMessageAboutLockedFile(String fileName, String userName, String userContacts)
    {
        CultureInfo currentCulture = new TranslationSource().CurrentCulture;
        // Values go to the template in this order: file name, user name, contacts.
        return String.Format(currentCulture, Strings.MessageTemplate_LockedFile, fileName, userName, userContacts);
    }

    public static String ProvideMessageAboutRenamedFile(String nameFrom, String nameTo)
    {
        CultureInfo currentCulture = new TranslationSource().CurrentCulture;
        return String.Format(currentCulture, Strings.MessageTemplate_RenamedFile, nameFrom, nameTo);
    }
}
