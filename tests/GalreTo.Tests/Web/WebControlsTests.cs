/*
 * Tests the web controls against a stub entity by compiling and serving real .aspx pages in an
 * in-process ASP.NET host and checking the rendered HTML. Customer and CustomerCollection provide
 * the entity members and the paged load method that the entity controls reach through the type
 * names given in the markup. Each test builds its own host with a single page and sends one
 * request.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using GalreTo.Runtime;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>An entity as generated code has it: key, display name, and its collection's paged load method.</summary>
    public class Customer : IGalreToEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The key is Id as text; setting it parses the text, so a non-numeric key throws
        /// FormatException.
        /// </summary>
        public string EntityKey { get { return Id.ToString(); } set { Id = int.Parse(value); } }
        public string EntityDisplayName { get { return Name; } }
        public GalreToEntityState EntityState { get; set; }
        /// <summary>
        /// Persistence members are stubs: saving and deleting always report success and touch no
        /// store.
        /// </summary>
        public bool Save() { return true; }
        public bool Delete() { return true; }
        public void Validate() { }
        public void ReadRecord(System.Data.IDataReader reader) { }
        public void Trace(IndentedTextWriter writer) { }
    }

    public class CustomerCollection : List<Customer>
    {
        /// <summary>
        /// Paging arguments are ignored: every call returns Ann (1) and Bob (2), in that order.
        /// </summary>
        public static CustomerCollection PageLoadAll(int pageIndex, int pageSize, PageOptions pageOptions)
        {
            CustomerCollection all = new CustomerCollection();
            all.Add(new Customer { Id = 1, Name = "Ann" });
            all.Add(new Customer { Id = 2, Name = "Bob" });
            return all;
        }
    }

    public class WebControlsTests
    {
        /// <summary>
        /// Page_Load binds the form to item [1], Bob, while the list, data source and grid load the
        /// customers themselves from the type name.
        /// </summary>
        private const string Page = "<%@ Page Language=\"C#\" %>"
            + "<%@ Register Assembly=\"GalreTo.Runtime.Web\" Namespace=\"GalreTo.Runtime.Web.UI.WebControls\" TagPrefix=\"cf\" %>"
            + "<script runat=\"server\">protected void Page_Load(object s, EventArgs e) { form.DataSource = GalreTo.Tests.Web.CustomerCollection.PageLoadAll(0, 10, null)[1]; form.DataBind(); }</script>"
            + "<html><body><form runat=\"server\">"
            + "<cf:EntityDropDownList ID=\"list\" runat=\"server\" AutoBind=\"true\" AllowDetach=\"false\" EntityTypeName=\"GalreTo.Tests.Web.Customer\" />"
            + "<cf:EntityDataSource ID=\"ds\" runat=\"server\" TypeName=\"GalreTo.Tests.Web.Customer\" />"
            + "<asp:GridView ID=\"grid\" runat=\"server\" DataSourceID=\"ds\" AutoGenerateColumns=\"false\"><Columns><asp:BoundField DataField=\"Name\" /></Columns></asp:GridView>"
            + "<cf:FormControl ID=\"form\" runat=\"server\" AutoBind=\"false\"><default><asp:Label ID=\"_cfLabel_Name\" runat=\"server\" /></default></cf:FormControl>"
            + "</form></body></html>";

        [Fact]
        public void EntityListAndFormControlsRenderTheEntities()
        {
            AspNetHost host = AspNetHost.Create("<system.web><compilation debug=\"false\" /></system.web>", "customers.aspx", Page);
            AspNetHost.Reply reply = host.Send("GET", "customers.aspx", "", null);

            // The reply text is the failure message, so a compile or runtime error page is shown.
            Assert.True(reply.Status == 200, reply.Text);
            // Options use EntityKey as the value and EntityDisplayName as the text.
            Assert.Contains("<option value=\"1\">Ann</option>", reply.Text);
            Assert.Contains("<option value=\"2\">Bob</option>", reply.Text);
            Assert.Contains(">Bob</span>", reply.Text);
            // The grid row comes from the data source, which lists Ann first.
            Assert.Contains("<td>Ann</td>", reply.Text);
        }

        // A value set before DataBind stays: binding does not start the control over at its initial value.
        [Fact]
        public void BoolControlKeepsTheValueSetBeforeDataBind()
        {
            // InitiallyTrue would check the box; Page_Load sets it to false before binding.
            AspNetHost host = AspNetHost.Create("<system.web><compilation debug=\"false\" /></system.web>", "bool.aspx",
                "<%@ Page Language=\"C#\" %><%@ Register Assembly=\"GalreTo.Runtime.Web\" Namespace=\"GalreTo.Runtime.Web.UI.WebControls\" TagPrefix=\"cf\" %>"
                + "<script runat=\"server\">protected void Page_Load(object s, EventArgs e) { flag.Value = false; flag.DataBind(); }</script>"
                + "<html><body><form runat=\"server\"><cf:BoolControl ID=\"flag\" runat=\"server\" InitiallyTrue=\"true\" /></form></body></html>");
            AspNetHost.Reply reply = host.Send("GET", "bool.aspx", "", null);

            Assert.True(reply.Status == 200, reply.Text);
            Assert.Contains("type=\"checkbox\"", reply.Text);
            // No "checked" attribute anywhere means binding did not put the initial true back.
            Assert.DoesNotContain("checked", reply.Text);
        }

        // On postback the enum radio and drop-down lists' Value and TypedValue already hold the new choice when SelectedIndexChanged runs.
        [Fact]
        public void EnumListsHoldTheNewChoiceWhenSelectedIndexChangedRuns()
        {
            // Turning off event validation and the view-state MAC lets a hand-made request with
            // empty view state be taken as a postback.
            AspNetHost host = AspNetHost.Create("<system.web><compilation debug=\"false\" /></system.web>", "enum.aspx",
                "<%@ Page Language=\"C#\" EnableEventValidation=\"false\" EnableViewStateMac=\"false\" %><%@ Register Assembly=\"GalreTo.Runtime.Web\" Namespace=\"GalreTo.Runtime.Web.UI.WebControls\" TagPrefix=\"cf\" %>"
                + "<script runat=\"server\">protected void Changed(object s, EventArgs e) { Response.Write(((Control)s).ID + \"=\" + DataBinder.Eval(s, \"Value\") + \"/\" + DataBinder.Eval(s, \"TypedValue\") + \";\"); }</script>"
                + "<html><body><form runat=\"server\">"
                + "<cf:EnumRadioButtonList ID=\"radio\" runat=\"server\" EnumTypeName=\"System.DayOfWeek\" OnSelectedIndexChanged=\"Changed\" />"
                + "<cf:EnumDropDownList ID=\"drop\" runat=\"server\" EnumTypeName=\"System.DayOfWeek\" OnSelectedIndexChanged=\"Changed\" />"
                + "</form></body></html>");
            // For a GET, ASP.NET looks for postback data in the query string, so __VIEWSTATE there
            // makes this a postback carrying the list values 2 and 5.
            AspNetHost.Reply reply = host.Send("GET", "enum.aspx", "__VIEWSTATE=&__EVENTTARGET=&radio=2&drop=5", null);

            Assert.True(reply.Status == 200, reply.Text);
            // The value 2 is DayOfWeek.Tuesday and 5 is Friday, and both Value and TypedValue must
            // already give them when the handler writes its line.
            Assert.Contains("radio=Tuesday/Tuesday;", reply.Text);
            Assert.Contains("drop=Friday/Friday;", reply.Text);
        }
    }
}
