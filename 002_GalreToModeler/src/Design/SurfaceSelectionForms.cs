/*
 * Builds the modal dialogs that pick a surface's namespaces and categories and edit its named
 * selector queries, with every control laid out in code. The two picker dialogs share a base class
 * that removes duplicate names and sorts them case-insensitively, checks the names listed in a
 * pipe-separated string, and exposes the checked names. The query dialog holds free text. Its
 * nested Query type parses that text into name and expression pairs, and formats pairs or
 * SurfaceSelector objects back into the same one-per-line form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// A checked list of names; the names given as "a|b|c" start checked.
    /// </summary>
    public abstract class SurfaceCheckedListForm : Form
    {
        private readonly CheckedListBox _list;
        private readonly Button _buttonOk;
        private readonly Button _buttonCancel;

        protected SurfaceCheckedListForm(string title, IEnumerable<string> names, string selected)
        {
            // The set ignores case, so a selected "Sales" checks a listed "sales"; for example,
            // "A| b ||c" yields A, b and c.
            HashSet<string> checkedNames = new HashSet<string>(SplitNames(selected), StringComparer.OrdinalIgnoreCase);

            _list = new CheckedListBox();
            _list.CheckOnClick = true;
            _list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _list.Location = new Point(12, 12);
            _list.Size = new Size(360, 260);
            // Distinct keeps the first spelling among case variants, and the sort ignores case;
            // for example, {"b", "A", "a"} becomes A, b.
            foreach (string name in names.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                _list.Items.Add(name, checkedNames.Contains(name));
            }

            _buttonOk = new Button();
            _buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _buttonOk.DialogResult = DialogResult.OK;
            _buttonOk.Location = new Point(216, 282);
            _buttonOk.Size = new Size(75, 23);
            _buttonOk.Text = "OK";

            _buttonCancel = new Button();
            _buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _buttonCancel.DialogResult = DialogResult.Cancel;
            _buttonCancel.Location = new Point(297, 282);
            _buttonCancel.Size = new Size(75, 23);
            _buttonCancel.Text = "Cancel";

            // Enter and Escape close the dialog through the buttons, whose DialogResult values
            // become the form's result.
            AcceptButton = _buttonOk;
            CancelButton = _buttonCancel;
            ClientSize = new Size(384, 317);
            Controls.Add(_list);
            Controls.Add(_buttonOk);
            Controls.Add(_buttonCancel);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
        }

        internal static IEnumerable<string> SplitNames(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Enumerable.Empty<string>();

            // Each piece is trimmed and empty pieces are dropped, so a trailing or doubled pipe
            // adds no blank name; the sequence is evaluated lazily when enumerated.
            return text.Split('|').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        protected string[] CheckedNames
        {
            // Returns the item strings as listed, so their casing comes from the offered names,
            // not from the selected string.
            get { return _list.CheckedItems.Cast<string>().ToArray(); }
        }
    }

    /// <summary>
    /// Picks the namespaces a surface shows (or leaves out).
    /// </summary>
    public class SurfaceNamespaces : SurfaceCheckedListForm
    {
        /// <summary>
        /// include only chooses the title; the names offered and returned are the same either way.
        /// </summary>
        public SurfaceNamespaces(Project project, bool include, string selected)
            : base(include ? "Namespaces to show" : "Namespaces to leave out", GetNames(project), selected)
        {
        }

        /// <summary>
        /// Static because it runs as an argument to the base constructor, before this object
        /// exists, which is also where a null project throws.
        /// </summary>
        private static IEnumerable<string> GetNames(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            return project.AllNamespaces.Select(ns => ns.FullName);
        }

        public string[] SelectedNamespaces
        {
            get { return CheckedNames; }
        }
    }

    /// <summary>
    /// Picks the categories whose types a surface shows.
    /// </summary>
    public class SurfaceCategories : SurfaceCheckedListForm
    {
        public SurfaceCategories(Project project, string selected)
            : base("Categories to show", GetNames(project), selected)
        {
        }

        private static IEnumerable<string> GetNames(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            return project.Categories.Select(c => c.Name);
        }

        public string[] SelectedCategories
        {
            get { return CheckedNames; }
        }
    }

    /// <summary>
    /// Edits a surface's custom selectors: one "name=expression" per line.
    /// </summary>
    public class SurfaceQueries : Form
    {
        private readonly TextBox _textBox;

        public SurfaceQueries(Project project, string queries)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _textBox = new TextBox();
            _textBox.Multiline = true;
            _textBox.ScrollBars = ScrollBars.Both;
            _textBox.WordWrap = false;
            _textBox.AcceptsReturn = true;
            _textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _textBox.Location = new Point(12, 12);
            _textBox.Size = new Size(460, 260);
            _textBox.Text = queries;

            Button buttonOk = new Button();
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(316, 282);
            buttonOk.Size = new Size(75, 23);
            buttonOk.Text = "OK";

            Button buttonCancel = new Button();
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(397, 282);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";

            // No AcceptButton is set, so Enter adds a new line in the multiline box instead of
            // closing the dialog; OK closes it through its DialogResult.
            CancelButton = buttonCancel;
            ClientSize = new Size(484, 317);
            Controls.Add(_textBox);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Surface queries (name=expression, one per line)";
        }

        public IEnumerable<Query> Queries
        {
            // The text is parsed again on every read, so the result follows the current text; text
            // with no valid lines gives an empty list.
            get { return Query.ParseList(_textBox.Text); }
        }

        /// <summary>
        /// A named selector expression.
        /// </summary>
        public class Query
        {
            public Query(string name, string expression)
            {
                Name = name;
                Expression = expression;
            }

            public string Name { get; private set; }

            public string Expression { get; private set; }

            /// <summary>
            /// Reads "name=expression" lines; the name ends at the first '='; lines without one or
            /// with an empty side are skipped.
            /// </summary>
            public static IEnumerable<Query> ParseList(string text)
            {
                List<Query> list = new List<Query>();
                if (string.IsNullOrEmpty(text))
                    return list;

                // Splitting on both '\r' and '\n' and removing empty entries handles "\r\n", "\n"
                // and blank lines alike.
                foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = line.IndexOf('=');
                    // A result of -1 (no '=') and a result of 0 (line starts with '=') are both
                    // skipped.
                    if (equals <= 0)
                        continue;

                    string name = line.Substring(0, equals).Trim();
                    // Only the first '=' splits, so "a=b=c" gives the name "a" and the expression
                    // "b=c"; " =x" trims to an empty name and is dropped by the check below.
                    string expression = line.Substring(equals + 1).Trim();
                    if (name.Length > 0 && expression.Length > 0)
                    {
                        list.Add(new Query(name, expression));
                    }
                }
                return list;
            }

            public static string ToString(IEnumerable<Query> queries)
            {
                StringBuilder sb = new StringBuilder();
                if (queries != null)
                {
                    foreach (Query query in queries)
                    {
                        // Writes one line per query in the form ParseList reads; for example, the
                        // pair (a, x>1) becomes "a=x>1" followed by a newline.
                        sb.Append(query.Name).Append('=').Append(query.Expression).AppendLine();
                    }
                }
                return sb.ToString();
            }

            public static string ToString(IEnumerable<SurfaceSelector> selectors)
            {
                // Null selectors give an empty string; otherwise each selector is copied into a
                // Query and formatted by the overload above.
                return selectors == null ? string.Empty : ToString(selectors.Select(s => new Query(s.Name, s.Expression)));
            }
        }
    }
}
