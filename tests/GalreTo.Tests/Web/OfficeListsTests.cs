/*
 * Tests the SharePoint-style list services against TaskList, a list with two declared fields and
 * two fixed rows, whose only loadable item has ID 3. Tests register the list in the static
 * ListService.Lists under its Name. The service then finds it by that Name or by its Title
 * "Tasks". Results come back as XML in the SharePoint, rowset and rowset schema namespaces, which
 * Namespaces maps to the prefixes sp, rs and z for XPath queries.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using GalreTo.Runtime.Office.SharePoint.Lists;
using GalreTo.Runtime.Office.SharePoint.Webs;
using Xunit;
using OfficeList = GalreTo.Runtime.Office.SharePoint.Lists.List;

namespace GalreTo.Tests.Web
{
    using View = GalreTo.Runtime.Office.SharePoint.Lists.View;

    /// <summary>A list of two tasks, as generated lists are: fields set in the constructor, rows from GetData.</summary>
    public class TaskList : OfficeList
    {
        public TaskList()
        {
            // Name and ID share the same GUID-form string; lookups in the tests use either this
            // Name or the Title.
            Name = "{7A1C0E5E-0000-4000-8000-000000000001}";
            ID = Name;
            Title = "Tasks";
            // Field types are stored as the enum member's name.
            AddField(new Field { Name = "Title", ColName = "Title", Type = FieldType.Text.ToString() });
            AddField(new Field { Name = "Done", ColName = "Done", Type = FieldType.Boolean.ToString() });
        }

        public static Row Task(string title, bool done)
        {
            Row row = new Row();
            row.Values["Title"] = title;
            row.Values["Done"] = done;
            // NotAField matches no declared field, and the serializer is expected to leave it out
            // of the row.
            row.Values["NotAField"] = "dropped";
            return row;
        }

        /// <summary>Only task 3 exists.</summary>
        public override GalreTo.Runtime.IGalreToEntity Create(System.Collections.IDictionary fields)
        {
            // LoadFields copies the incoming field values onto the new task.
            Task task = new Task();
            LoadFields(task, fields);
            return task;
        }

        public override GalreTo.Runtime.IGalreToEntity Load(System.Collections.IDictionary fields)
        {
            // Every ID except "3" yields null, which the service reports as a missing item; an
            // update of ID 9 below relies on this.
            if ((string)fields["ID"] != "3")
                return null;

            return Create(fields);
        }

        public override Data GetData(View view)
        {
            // The base data comes first and the two fixed rows are appended in order, so a row
            // limit of 1 keeps "Write tests".
            Data data = base.GetData(view);
            data.Rows.Add(Task("Write tests", true));
            data.Rows.Add(Task("Ship", false));
            return data;
        }
    }

    /// <summary>
    /// Title is kept in the inherited Name, so setting either one changes both.
    /// </summary>
    public class Task : Customer
    {
        public string Title { get { return Name; } set { Name = value; } }
        public bool Done { get; set; }
    }

    public class OfficeListsTests
    {
        private static XmlNamespaceManager Namespaces(XmlNode node)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            nsmgr.AddNamespace("sp", XmlNodeSerializer.SharePointNamespace);
            nsmgr.AddNamespace("rs", XmlNodeSerializer.RowsetNamespace);
            nsmgr.AddNamespace("z", XmlNodeSerializer.RowsetSchemaNamespace);
            return nsmgr;
        }

        [Fact]
        public void WebUrlFromPageUrlDropsTheDefaultPageAndAddsTheLanguage()
        {
            // The UI culture decides which language segment is added, so it is fixed to en-US here
            // and restored in finally.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                // default.aspx is dropped and the language is appended, giving /sites/team/en-US.
                string url = new WebsServices().WebUrlFromPageUrl("http://server/sites/team/default.aspx");
                Assert.Equal("/sites/team/en-US", new Uri(url).AbsolutePath);
                // A culture segment is the web already: the URL stays as it is.
                Assert.Equal("/sites/team/fr-FR/", new Uri(new WebsServices().WebUrlFromPageUrl("http://server/sites/team/fr-FR/")).AbsolutePath);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void SerializerWritesBatchResultsAndRows()
        {
            TaskList list = new TaskList();
            XmlDocument updates = new XmlDocument();
            // One Update method with ID 3; the parsed batch must keep both its command and its
            // field value.
            updates.LoadXml("<Batch OnError='Continue'><Method ID='1' Cmd='Update'><Field Name='ID'>3</Field></Method></Batch>");
            UpdateBatch batch = new UpdateBatch(list, updates.DocumentElement);
            Assert.Equal(MethodCommand.Update, batch.Methods[0].Command);
            Assert.Equal("3", batch.Methods[0].Fields["ID"]);

            // The result is added by hand, so this checks only how the serializer writes it.
            batch.Results.Add(new UpdateResult { Index = "1", Command = MethodCommand.Update, List = list, ErrorCode = UpdateResult.Success, Row = TaskList.Task("Ship", true) });
            XmlNode results = XmlNodeSerializer.Serialize(batch);
            XmlNamespaceManager nsmgr = Namespaces(results);
            XmlElement result = (XmlElement)results.SelectSingleNode("sp:Result", nsmgr);
            // The result ID joins the method's index and command with a comma, which gives
            // "1,Update".
            Assert.Equal("1,Update", result.GetAttribute("ID"));
            Assert.Equal(UpdateResult.Success, result.SelectSingleNode("sp:ErrorCode", nsmgr).InnerText);
            XmlElement row = (XmlElement)result.SelectSingleNode("z:row", nsmgr);
            Assert.Equal("Ship", row.GetAttribute("ows_Title"));
            // A true Boolean is written as -1.
            Assert.Equal("-1", row.GetAttribute("ows_Done"));
            Assert.False(row.HasAttribute("ows_NotAField"));
        }

        [Fact]
        public void UpdateListItemsRunsEachMethodAndReportsMissingItemsAndErrors()
        {
            TaskList list = new TaskList();
            // Registered under Name, while UpdateListItems below looks the list up by its Title.
            ListService.Lists[list.Name] = list;
            XmlDocument updates = new XmlDocument();
            updates.LoadXml("<Batch OnError='Continue'>"
                + "<Method ID='1' Cmd='New'><Field Name='Title'>Plan</Field><Field Name='Done'>1</Field></Method>"
                + "<Method ID='2' Cmd='Update'><Field Name='ID'>9</Field></Method>"
                + "<Method ID='3' Cmd='Delete'><Field Name='ID'>3</Field></Method>"
                + "<Method ID='4' Cmd='Bogus' /></Batch>");

            // Method 1 creates a task and succeeds. Method 2's ID 9 does not load and gets
            // 0x81020016. Method 3 deletes the loadable ID 3. Method 4's unknown command fails.
            // OnError Continue lets all four run, giving four codes.
            XmlNode results = new ListService().UpdateListItems("Tasks", updates.DocumentElement);
            XmlNodeList codes = results.SelectNodes("sp:Result/sp:ErrorCode", Namespaces(results));
            Assert.Equal(4, codes.Count);
            Assert.Equal(UpdateResult.Success, codes[0].InnerText);
            Assert.Equal("0x81020016", codes[1].InnerText);
            Assert.Equal(UpdateResult.Success, codes[2].InnerText);
            Assert.NotEqual(UpdateResult.Success, codes[3].InnerText);

            // With OnError="Return" the batch stops at the first error.
            updates.LoadXml("<Batch OnError='Return'><Method ID='1' Cmd='Bogus' /><Method ID='2' Cmd='New' /></Batch>");
            // With Return, the failing first method ends the batch, so the New method never runs
            // and only one result is recorded.
            UpdateBatch batch = new UpdateBatch(list, updates.DocumentElement);
            list.Update(batch, null);
            Assert.Single(batch.Results);
        }

        [Fact]
        public void GetListItemsReturnsTheRowsOfTheList()
        {
            TaskList list = new TaskList();
            ListService.Lists[list.Name] = list;

            // The fifth argument is the row limit, so a limit of "1" returns only the first row
            // and an ItemCount of 1.
            XmlNode items = new ListService().GetListItems("Tasks", null, null, null, "1", null);
            XmlNamespaceManager nsmgr = Namespaces(items);
            XmlElement data = (XmlElement)items.SelectSingleNode("rs:data", nsmgr);
            Assert.Equal("1", data.GetAttribute("ItemCount"));
            Assert.Equal("Write tests", ((XmlElement)data.SelectSingleNode("z:row", nsmgr)).GetAttribute("ows_Title"));

            // Looked up by Name with no row limit, the list returns both rows.
            Assert.Equal(2, new ListService().GetListItems(list.Name, null, null, null, null, null).SelectNodes("rs:data/z:row", nsmgr).Count);
            // A list name that is not registered makes the service throw.
            Assert.ThrowsAny<Exception>(() => new ListService().GetListItems("Nope", null, null, null, null, null));
        }
    }
}
