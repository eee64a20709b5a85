using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GalreTo.Model;
using GalreTo.Model.Production;
using Xunit;

namespace GalreTo.Tests.Model
{
    // Model-side data that needs no licence: production events relayed between processes, meta data
    // files and the integer map.
    public class ModelDataTests
    {
        /// <summary>
        /// Round-trips a production event through a stream and reads it back under a different
        /// culture than the one it was written in.
        /// </summary>
        [Fact]
        public void ProductionEventReadsBackItsDatesUnderAnotherCulture()
        {
            DateTime when = new DateTime(2024, 1, 13, 10, 30, 0);
            ProductionEventArgs sent = ProductionEventArgs.CreateParameterValue("when", when);
            MemoryStream stream = new MemoryStream();
            sent.Serialize(stream);

            // Kept so the finally block puts it back, since later tests may run on this same
            // thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // fr-FR formats dates day first and with its own separators, so a date read back
            // through the current culture would be misread or rejected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                stream.Position = 0;
                ProductionEventArgs received = ProductionEventArgs.Deserialize(stream);
                Assert.Equal(sent.CreationDate.ToString(CultureInfo.InvariantCulture), received.CreationDate.ToString(CultureInfo.InvariantCulture));
                // The parameter value comes back under the key "value", not under the name "when"
                // passed in.
                Assert.Equal(when, received.Dictionary["value"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MetaDataFileOfADirectoryWithoutOneStartsEmpty()
        {
            // A fresh, unique folder holds no meta data file, and parallel runs cannot collide in
            // it.
            string dir = Path.Combine(Path.GetTempPath(), "md-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                MetaDataFile file = new MetaDataFile(Path.Combine(dir, MetaDataFile.FileName));
                // A file with no recorded meta data gets an empty collection, not null.
                Assert.Equal(0, file[Path.Combine(dir, "a.cs")].Count);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IntegerMapReadsItsKeysOnceReadOnly()
        {
            // A negative key among small ones.
            IntegerMap map = new IntegerMap();
            map.Add(-1, "a");
            map.Add(7, "b");
            map.ReadOnly = true;
            Assert.Equal("a", map[-1]);
            Assert.Equal("b", map[7]);

            // Small keys only: a key never added reads as null.
            map = new IntegerMap();
            map.Add(7, "b");
            map.ReadOnly = true;
            // 8 sits right next to the only key, 7, yet still reads as null.
            Assert.Null(map[8]);
        }
    }
}
