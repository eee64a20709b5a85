/*
 * Drives the connection string editor form in-process. Each form test sets Value, shows the form
 * and pumps messages with Application.DoEvents, then finds the first TextBox by a depth-first
 * search and reads or edits it. The assertions check that the grid shows the very object held in
 * Value, that the text box hides the password while Value keeps it, and that typed text reaches
 * Value and the Test button at once. The last test needs no form: it checks that parsing and
 * writing back a SQL Server string keeps the user and password.
 */
using System.Linq;
using System.Windows.Forms;
using GalreTo.Runtime.Database.Design;
using Xunit;

namespace GalreTo.Tests.Database
{
    // The connection string editor dialog, shown under Xvfb, gives back the edited string.
    public class ConnectionStringFormTests
    {
        /// <summary>
        /// Searches depth-first in Controls order, going through each child's subtree before its
        /// next sibling, and returns the first TextBox found, or null if the tree has none.
        /// </summary>
        private static TextBox FindTextBox(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                TextBox textBox = control as TextBox ?? FindTextBox(control);
                if (textBox != null)
                    return textBox;
            }
            return null;
        }

        [Theory]
        [InlineData(DatabaseSystem.MySQL, "Server=127.0.0.1;Database=shop;User Id=sales;Password=secret")]
        [InlineData(DatabaseSystem.PostgreSQL, "Server=127.0.0.1;Database=shop;User Id=sales;Password=secret")]
        public void EditsTheConnectionString(DatabaseSystem system, string connectionString)
        {
            using (var form = new ConnectionStringObjectForm())
            {
                form.Value = ConnectionStringObject.CreateObject(system, connectionString);
                form.Show();
                // Lets the shown form handle its pending messages before its controls are read.
                Application.DoEvents();
                Assert.Same(form.Value, form.Grid.SelectedObject);
                TextBox text = FindTextBox(form);
                // The text box shows the string without the password, yet ToString(true) below
                // still returns it, so Value keeps what the text hides.
                Assert.DoesNotContain("secret", text.Text);

                // Setting Text updates Value at once; no DoEvents is needed before reading it
                // back.
                text.Text = text.Text.Replace("shop", "stock");
                string edited = form.Value.ToString(true);
                Assert.Contains("stock", edited);
                Assert.Contains("secret", edited);
                form.Close();
            }
        }

        // Typing a string into an empty editor enables Test Connection at once, not on the next keystroke.
        [Fact]
        public void TypedStringEnablesTheTestButton()
        {
            using (var form = new ConnectionStringObjectForm())
            {
                form.Value = ConnectionStringObject.CreateObject(DatabaseSystem.MySQL, null);
                form.Show();
                Application.DoEvents();
                // With a null string the editor is empty and the Test button starts disabled.
                Assert.False(form.buttonTest.Enabled);

                FindTextBox(form).Text = "Server=127.0.0.1";
                Assert.True(form.buttonTest.Enabled);
                form.Close();
            }
        }

        // A loaded string that signs in with a user and password keeps doing so.
        [Fact]
        public void SqlServerStringKeepsItsSqlSignIn()
        {
            ConnectionStringObject value = ConnectionStringObject.CreateObject(DatabaseSystem.SqlServer, "Server=db;Database=shop;User ID=sales;Password=secret");
            Assert.Equal("Server=db;Database=shop;User ID=sales;Password=secret", value.ToString(true));
        }
    }
}
