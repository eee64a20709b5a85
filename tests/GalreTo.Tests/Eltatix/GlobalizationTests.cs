using System.Globalization;
using ELTATIX.Globalization;
using Xunit;

namespace GalreTo.Tests.Eltatix
{
    public class GlobalizationTests
    {
        [Fact]
        public void TranslationSourceReadsTheKeyInTheCurrentCulture()
        {
            TranslationSource.INSTANCE.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("Cancel", TranslationSource.INSTANCE["Label_Cancel"]);
            Assert.Null(TranslationSource.INSTANCE["NoSuchKey"]);
        }

        [Fact]
        public void SentenceTranslatorFillsTheLockedAndRenamedMessages()
        {
            string locked = SentenceTranslator.ProvideMessageAboutLockedFile("a.txt", "bob", "bob@example.org");
            Assert.StartsWith("File \"a.txt\" locked by bob bob@example.org.", locked);
            string renamed = SentenceTranslator.ProvideMessageAboutRenamedFile("a.txt", "b.txt");
            Assert.StartsWith("File \"a.txt\" has renamed to \"b.txt\".", renamed);
        }
    }
}
