/*
 * Exercises the runtime library directly: zip archives, the text template engine, value
 * validators, file-system blob storage and its configuration, data set loading, conversions and
 * small utilities, paged and sortable lists, diagnostics, command-line reading, contexts and SQL
 * Server persistence, and rich-text extraction. Tests that touch disk work in a fresh folder from
 * NewTempDir. Each test that needs a context takes it under its own key from GalreToContext.Get,
 * so configuration one test changes is not read by another under a different key. The error-dialog
 * test closes its modal dialog from a timer tick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Compression;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.TemplateEngine;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using Xunit;

namespace GalreTo.Tests.Runtime
{
    public class RuntimeJobsTests
    {
        /// <summary>
        /// Each call creates a new, empty folder under the temp path with a GUID in its name, so
        /// tests never see each other's files.
        /// </summary>
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gt-rt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A folder is packed, then listed and extracted with the same bytes.
        [Fact]
        public void Zip_CreateListExtract_RoundTrips()
        {
            string dir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
            // The data is 70000 bytes, i * 7 cut to its low 8 bits (i = 37 gives 259, stored as
            // 3). The file is therefore larger than 65536 bytes and not a single repeated value.
            byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "src", "a.bin"), data);
            File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "hello");
            string zip = Path.Combine(dir, "x.zip");

            // Create packs the contents of src rather than the folder itself, so entries are named
            // relative to it, as a.bin and sub/b.txt.
            ZipFile.Create(zip, Path.Combine(dir, "src"));
            using (ZipFile file = new ZipFile(zip, ZipFile.Mode.Read))
            {
                // Entry paths may use backslashes, so they are turned into slashes and sorted
                // before the comparison.
                Assert.Equal(new[] { "a.bin", "sub/b.txt" }, file.Entries.Select(e => e.Path.Replace('\\', '/')).OrderBy(p => p).ToArray());
                // GetFiles extracts every entry under out and recreates sub as a folder there.
                file.GetFiles(Path.Combine(dir, "out"));
            }

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out", "a.bin")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
            // Opening a missing archive in Read mode throws IOException rather than creating the
            // file.
            Assert.Throws<IOException>(() => new ZipFile(Path.Combine(dir, "missing.zip"), ZipFile.Mode.Read));
        }

        // A folder packed at the archive root with a password gives encrypted entries.
        [Fact]
        public void Zip_FolderAddedWithPasswordIsEncrypted()
        {
            string dir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "secret");
            string zip = Path.Combine(dir, "x.zip");
            using (ZipFile file = new ZipFile(zip, ZipFile.Mode.Overwrite))
            {
                // The fifth argument, "pw", is the password. The single file in src gives the
                // single entry checked below.
                file.AddDirectory(Path.Combine(dir, "src"), null, false, false, "pw", ZipFile.DefaultBufferSize);
            }
            using (ZipFile file = new ZipFile(zip, ZipFile.Mode.Read))
            {
                // In the zip format, bit 0 of an entry's general-purpose flags marks it as
                // encrypted, so Flags & 1 must be 1 for the one entry.
                Assert.Equal(1, Assert.Single(file.Entries).Flags & 1);
            }
        }

        // A template with code and expression parts renders with its arguments.
        [Fact]
        public void Template_RunsCodeAndExpressions()
        {
            Template template = new Template();
            // The names after the text declare the template's arguments. <%= %> writes an
            // expression's value and <% %> runs code, so the loop body "*" is emitted once per
            // iteration.
            template.LoadText("Hello <%= name %>!<% for (var i = 0; i < count; i++) { %>*<% } %>", "name", "count");
            // With count 3 the loop runs for i = 0, 1 and 2, giving three stars after "Hello
            // World!".
            string text = template.Run(new Dictionary<string, object> { { "name", "World" }, { "count", 3 } });
            Assert.Equal("Hello World!***", text);
        }

        // Validators return null for valid values and the failure message otherwise.
        [Fact]
        public void Validators_ReturnMessageOnlyForInvalidValues()
        {
            // Lengths are limited to 2 to 5 and empty values are refused. "a#" has an allowed
            // length, so its message comes from the "#" argument.
            StringValidator sv = new StringValidator(null, 2, 5, "#", StringValidatorOptions.EmptyDisallowed);
            Assert.Null(sv.Validate("Name", "abc", CultureInfo.InvariantCulture));
            Assert.Contains("at most 5", sv.Validate("Name", "abcdef", CultureInfo.InvariantCulture));
            Assert.Contains("cannot be empty", sv.Validate("Name", "", CultureInfo.InvariantCulture));
            Assert.NotNull(sv.Validate("Name", "a#", CultureInfo.InvariantCulture));

            // Only absolute URIs with the https scheme pass; an ftp URI fails with a message that
            // names the scheme.
            UrlValidator uv = new UrlValidator(null, UriKind.Absolute, "https", null, null, null, StringValidatorOptions.None);
            Assert.Null(uv.Validate("Site", "https://example.org/", CultureInfo.InvariantCulture));
            Assert.Contains("scheme", uv.Validate("Site", "ftp://example.org/", CultureInfo.InvariantCulture));

            // With bounds 1 and 10 and these options, 5 passes but 10 gives a message, so the
            // upper bound is not included.
            CompareValidator cv = new CompareValidator(null, CompareValidatorOperator.Between, null, 1, 10, CompareValidatorOptions.None);
            Assert.Null(cv.Validate("Age", 5, CultureInfo.InvariantCulture));
            Assert.NotNull(cv.Validate("Age", 10, CultureInfo.InvariantCulture));

            // The allowed values Red and Green are split on '|' and compared ignoring case, so
            // "green" passes. The message for "Blue" lists the allowed values joined with ", ".
            LookupValidator lv = new LookupValidator(null, "Red|Green", '|', false, StringComparison.OrdinalIgnoreCase, null, StringValidatorOptions.None);
            Assert.Null(lv.Validate("Color", "green", CultureInfo.InvariantCulture));
            Assert.Contains("Red, Green", lv.Validate("Color", "Blue", CultureInfo.InvariantCulture));
        }

        // A blob is saved to the file-system binary services and loaded back with its meta datas.
        [Fact]
        public void BinaryLargeObject_FileSystem_SavesAndLoadsWithMetaData()
        {
            GalreToContext context = GalreToContext.Get("BlobTest");
            XmlElement element = context.Configuration.BinaryServices.Element;
            // The context's binary services element is set to file-system storage, rooted in a
            // fresh folder, with caching off.
            element.SetAttribute("binaryServicesTypeName", "filesystem");
            element.SetAttribute("fileSystemRootPath", NewTempDir());
            element.SetAttribute("isCacheEnabled", "false");

            BinaryLargeObject blob = context.Configuration.BinaryServices.CreateObject(null);
            Assert.IsType<FileSystemBinaryLargeObject>(blob);
            blob.EntityClrFullTypeName = "Sample.Customer";
            blob.PropertyName = "Photo";
            // The entity type, property name and identifier together name the stored blob; the
            // second object below sets the same three to find it again.
            blob.AddIdentifierValue(42);
            blob.FileName = "notes.txt";
            blob.Save(context, new MemoryStream(Encoding.UTF8.GetBytes("some text")));

            BinaryLargeObject loaded = context.Configuration.BinaryServices.CreateObject(null);
            loaded.EntityClrFullTypeName = "Sample.Customer";
            loaded.PropertyName = "Photo";
            loaded.AddIdentifierValue(42);
            MemoryStream output = new MemoryStream();
            // The nine UTF-8 bytes of "some text" give Size 9 on reload. The file name and the
            // content type text/plain come back with the content for notes.txt.
            loaded.Load(context, output);
            Assert.Equal("some text", Encoding.UTF8.GetString(output.ToArray()));
            Assert.Equal("notes.txt", loaded.FileName);
            Assert.Equal("text/plain", loaded.ContentType);
            Assert.Equal(9, loaded.Size);

            // The handler URL carries both the entity type name and the property name.
            string url = loaded.BuildHttpHandlerUrl(BinaryLargeObjectUrlType.Image);
            Assert.Contains("Sample.Customer", url);
            Assert.Contains("Photo", url);
        }

        // The root typeName attribute, or an entity element, chooses where an entity's blobs are kept.
        [Fact]
        public void BinaryServices_TypeNameAndEntityElementChooseTheStorage()
        {
            GalreToContext context = GalreToContext.Get("BlobStorageTest");
            XmlElement element = context.Configuration.BinaryServices.Element;
            // A root typeName of filesystem resolves to the assembly-qualified name of
            // FileSystemBinaryLargeObject, and an entity with no element of its own, here
            // Sample.Invoice, gets a file-system configuration.
            element.SetAttribute("typeName", "filesystem");
            Assert.Equal(typeof(FileSystemBinaryLargeObject).AssemblyQualifiedName, context.Configuration.BinaryServices.TypeName);
            Assert.IsType<FileSystemBinaryServicesEntityConfiguration>(context.Configuration.BinaryServices.GetEntityConfiguration("Sample.Invoice"));

            // With the root attribute removed, an entity child element that names Sample.Order
            // gives that entity file-system storage and its own root path.
            element.RemoveAttribute("typeName");
            string root = NewTempDir();
            XmlElement entity = element.OwnerDocument.CreateElement("entity");
            entity.SetAttribute("entityFullTypeName", "Sample.Order");
            entity.SetAttribute("binaryServicesTypeName", "filesystem");
            entity.SetAttribute("fileSystemRootPath", root);
            element.AppendChild(entity);
            FileSystemBinaryServicesEntityConfiguration config = Assert.IsType<FileSystemBinaryServicesEntityConfiguration>(context.Configuration.BinaryServices.GetEntityConfiguration("Sample.Order"));
            Assert.Equal(root, config.RootPath);
        }

        // A blob given another entity's identifiers uses that entity's cache file.
        [Fact]
        public void BinaryLargeObject_NewIdentifiersUseTheirOwnCacheFile()
        {
            FileSystemBinaryLargeObject blob = new FileSystemBinaryLargeObject(GalreToContext.Get("BlobCacheTest"), null);
            blob.EntityClrFullTypeName = "Sample.Customer";
            blob.PropertyName = "Photo";
            // IdentifiersValues is replaced rather than added to, so the second assignment swaps 1
            // for 2. CacheFilePath read afterwards must follow the new value.
            blob.IdentifiersValues = new object[] { 1 };
            string first = blob.CacheFilePath;
            blob.IdentifiersValues = new object[] { 2 };
            Assert.NotNull(first);
            Assert.NotEqual(first, blob.CacheFilePath);
        }

        // A data set is loaded, as generated code does, from a reader already on its first row,
        // and loading goes on past an empty result set.
        [Fact]
        public void LoadDataSet_KeepsTheFirstRowAndGoesPastAnEmptyResultSet()
        {
            DataSet source = new DataSet();
            // The three result sets have 2, 0 and 1 rows.
            foreach (int rows in new[] { 2, 0, 1 })
            {
                DataTable table = source.Tables.Add();
                table.Columns.Add("n", typeof(int));
                for (int i = 0; i < rows; i++)
                {
                    table.Rows.Add(i);
                }
            }

            using (IDataReader reader = source.CreateDataReader())
            {
                // The reader is moved onto the first row before loading, as generated code leaves
                // it. LoadDataSet must keep that row, so the first table still has 2 rows. The
                // empty middle set gives no table, which leaves the counts 2 and 1.
                Assert.True(reader.Read());
                DataSet loaded = GalreToPersistence.LoadDataSet(reader);
                Assert.Equal(new[] { 2, 1 }, loaded.Tables.Cast<DataTable>().Select(t => t.Rows.Count).ToArray());
            }
        }

        // Conversions between strings, numbers, enums, GUIDs and dates; slugs and CRC-16.
        [Fact]
        public void Conversions_SlugAndCrc()
        {
            Assert.Equal(42, ConvertUtilities.ChangeType("42", 0));
            // The target type comes from the default: "4.5" cannot become an int, so the default 0
            // is returned. With a double default and the invariant culture, the same text reads as
            // 4.5.
            Assert.Equal(0, ConvertUtilities.ChangeType("4.5", 0));
            Assert.Equal(4.5, ConvertUtilities.ChangeType("4.5", 0d, CultureInfo.InvariantCulture));
            // Enum names are matched ignoring case and combined for a flags enum. On the next line
            // the integer 1 becomes DayOfWeek.Monday.
            Assert.Equal(FileAttributes.Hidden | FileAttributes.ReadOnly, ConvertUtilities.ChangeType("Hidden, readonly", FileAttributes.Normal));
            Assert.Equal(DayOfWeek.Monday, ConvertUtilities.ChangeType(1, DayOfWeek.Sunday));
            Guid g = Guid.NewGuid();
            // A GUID written in braces form parses back to the same value.
            Assert.Equal(g, ConvertUtilities.ChangeType(g.ToString("B"), Guid.Empty));
            Assert.Equal(new DateTime(2020, 1, 2), ConvertUtilities.ChangeType("2020-01-02", DateTime.MinValue));
            // "YES" reads as true for a bool target, and an empty string gives null for int?.
            Assert.True(ConvertUtilities.ChangeType("YES", false));
            Assert.Null(ConvertUtilities.ChangeType<int?>(""));
            // Slug.Create lowercases the text, drops accents and turns apostrophes, spaces and
            // punctuation into hyphens or nothing. The two Replace calls join "c-est" and "l-ete"
            // so the expected text reads as words.
            Assert.Equal("cest-lete-a-paris", Slug.Create("C'est l'été à Paris!").Replace("c-est", "cest").Replace("l-ete", "lete"));
            Assert.Equal(0xBB3D, Crc16.Compute(Encoding.ASCII.GetBytes("123456789")));
        }

        // XML attributes, query string edits and relative paths.
        [Fact]
        public void XmlUriAndPaths()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<a size='12' />");
            // A present attribute is converted to the default's type, giving 12 as an int; a
            // missing attribute gives the default 7.
            Assert.Equal(12, XmlUtilities.GetAttribute(doc.DocumentElement, "size", 0));
            Assert.Equal(7, XmlUtilities.GetAttribute(doc.DocumentElement, "missing", 7));
            XmlUtilities.SetAttribute(doc.DocumentElement, "name", "x");
            Assert.Equal("x", doc.DocumentElement.GetAttribute("name"));

            // Setting an existing parameter replaces its value in place, and a new parameter is
            // appended at the end. The space in "x y" is written as +.
            EditableUri uri = new EditableUri("http://host/page.aspx?a=1&b=2");
            uri.Parameters["b"] = "3";
            uri.Parameters["c"] = "x y";
            Assert.Equal("http://host/page.aspx?a=1&b=3&c=x+y", uri.ToString());

            // The result uses a backslash separator even though both inputs use forward slashes.
            Assert.Equal("sub\\file.txt", IOUtilities.PathMakeRelative("/root/dir/", "/root/dir/sub/file.txt"));
        }

        private class Item
        {
            public string Name { get; set; }
            public int Rank { get; set; }
        }

        // A client channel with a page method, as a generated paged list is given.
        private class ItemChannel : IChannel
        {
            /// <summary>
            /// PageItems is the method the paged list is told to call by name, and it returns an
            /// empty page. Every IChannel member below is a stub: the channel always reports
            /// Opened, and the Begin methods throw.
            /// </summary>
            public List<Item> PageItems(int pageIndex, int pageSize, PageOptions pageOptions) { return new List<Item>(); }
            public CommunicationState State { get { return CommunicationState.Opened; } }
            public T GetProperty<T>() where T : class { return null; }
            public void Abort() { }
            public void Close() { }
            public void Close(TimeSpan timeout) { }
            public IAsyncResult BeginClose(AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public void EndClose(IAsyncResult result) { }
            public void Open() { }
            public void Open(TimeSpan timeout) { }
            public IAsyncResult BeginOpen(AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public void EndOpen(IAsyncResult result) { }
            public event EventHandler Closed { add { } remove { } }
            public event EventHandler Closing { add { } remove { } }
            public event EventHandler Faulted { add { } remove { } }
            public event EventHandler Opened { add { } remove { } }
            public event EventHandler Opening { add { } remove { } }
        }

        // A paged list keeps the one-shot page count it is built with, and before any page is read its count is
        // one page.
        [Fact]
        public void PagedList_KeepsOneShotPageCountAndCountsOnePageAhead()
        {
            // NextPageCount is set on the context the list is built for, and the list reads it at
            // construction as its PageCount of 3.
            GalreToContext.Get("PagedListTest").Configuration.NextPageCount = 3;
            GalreToObservableList<Item> list = new GalreToObservableList<Item>("PagedListTest", new ItemChannel(), "PageItems", null);
            Assert.Equal(3, list.PageCount);
            // No page has been read yet, but Count already equals PageSize, so one page is counted
            // ahead.
            Assert.Equal(list.PageSize, list.Count);
        }

        // A bindable list sorts by a property; a list is read as a data reader.
        [Fact]
        public void SortableListAndEnumerableReader()
        {
            SortableBindingList<Item> list = new SortableBindingList<Item>(new List<Item> { new Item { Name = "b", Rank = 2 }, new Item { Name = "a", Rank = 3 }, new Item { Name = "c", Rank = 1 } });
            // Sorting by Rank ascending orders the ranks 1, 2, 3, which belong to c, b and a.
            list.Sort("Rank", ListSortDirection.Ascending);
            Assert.Equal("cba", string.Concat(list.Select(i => i.Name)));

            // Only the named properties become fields, in the order given, so Name is ordinal 0
            // and Rank is ordinal 1.
            using (EnumerableDbDataReader<Item> reader = new EnumerableDbDataReader<Item>(list, "Name", "Rank"))
            {
                Assert.Equal(2, reader.FieldCount);
                Assert.True(reader.Read());
                Assert.Equal("c", reader.GetString(reader.GetOrdinal("Name")));
                Assert.Equal(1, reader.GetInt32(1));
                Assert.True(reader.Read());
                Assert.True(reader.Read());
                // Three items give three rows; the fourth Read returns false.
                Assert.False(reader.Read());
            }
        }

        // The error dialog shows (closed by a timer) and trace ranges decide what is traced.
        [Fact]
        public void Diagnostics_ErrorDialogAndTraceRanges()
        {
            // A Windows Forms timer ticks on this thread's message loop, which a modal dialog
            // keeps running. The tick can therefore fire while HandleException waits, and it sets
            // Abort on every open form.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                // ToArray copies the open forms first, because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    form.DialogResult = DialogResult.Abort;
                }
            };
            timer.Start();
            DialogResult result = ExceptionHandler.HandleException(new InvalidOperationException("boom"));
            timer.Dispose();
            Assert.Equal(DialogResult.Abort, result);

            // enabled=true turns tracing on, 15-20 admits that range and !17 excludes one value.
            // So 15 is traced, 17 is not, and 21 lies outside the range.
            TraceRangeCollection ranges = TraceRangeCollection.ParseTraceRanges("enabled=true;15-20;!17");
            Assert.True(ranges.MustTrace(15));
            Assert.False(ranges.MustTrace(17));
            Assert.False(ranges.MustTrace(21));
        }

        // Positional and named arguments of the running process.
        [Fact]
        public void CommandLine_ReadsProcessArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Positional argument 0 is the first one after the program path, args[1], or null when
            // there is none. A missing named argument gives the default -1.
            Assert.Equal(args.Length > 1 ? args[1] : null, CommandLineUtilities.GetArgument<string>(0, null));
            Assert.Equal(-1, CommandLineUtilities.GetArgument("no-such-argument", -1));
        }

        // A slot gives one context with its configuration and persistence.
        [Fact]
        public void Context_GivesConfigurationAndPersistence()
        {
            GalreToContext context = GalreToContext.Get("ContextTest");
            // Get with the same key returns the same instance.
            Assert.Same(context, GalreToContext.Get("ContextTest"));
            Assert.Equal("ContextTest", context.Configuration.ContextKey);
            // The connection string contains the key, and the persistence uses the SQL Server
            // connection type.
            Assert.Contains("ContextTest", context.Configuration.ConnectionString);
            Assert.Equal(typeof(System.Data.SqlClient.SqlConnection).AssemblyQualifiedName, context.Persistence.TypeName);
            Assert.Same(context, context.Persistence.Context);
        }

        // An unsigned 16-bit value above 32767 goes into a SQL Server parameter with its value.
        [Fact]
        public void Persistence_SqlServerParameterKeepsLargeUInt16()
        {
            GalreToPersistence persistence = GalreToContext.Get("UInt16Test").Persistence;
            // The command must exist before a parameter is added to it.
            persistence.CreateTextCommand("SELECT @p");
            // 40000 is above Int16's maximum of 32767, and a cast to short would give -25536. The
            // parameter must hold 40000.
            Assert.Equal(40000, persistence.AddRawParameter("@p", (ushort)40000).Value);
        }

        // Rich text keeps the text after a unicode character's fallback and honours an outer uc count.
        [Fact]
        public void Rtf_ExtractTextSkipsOnlyTheUnicodeFallback()
        {
            Assert.Equal("caf\u00e9 au lait", RtfReader.ExtractText(@"{\rtf1 caf\u233\'e9 au lait}"));
            Assert.Equal("x\u2014 end", RtfReader.ExtractText(@"{\rtf1{\fonttbl{\f0 Arial;}}\uc2 {\b x}\u8212ab end}"));
        }
    }
}
