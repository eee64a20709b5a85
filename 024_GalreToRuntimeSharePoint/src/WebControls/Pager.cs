using System;
using System.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using Microsoft.SharePoint;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Pager for a paged list: First/Previous/Next/Last image buttons around a label showing the
    /// item range, with the page index carried in a hidden field.
    /// </summary>
    public class Pager : WebControl, INamingContainer
    {
        private EntityPart _entityPart;

        public Pager()
            : base(HtmlTextWriterTag.Center)
        {
            _pageIndexField = new HiddenField();
            _pages = new Label();
            _pages.EnableViewState = false;
            // Slot order matches the PageButton enum values 0 to 3, because CreateChildControls
            // casts each slot index to PageButton.
            _buttons = new ImageButton[4];
            for (int i = 0; i < _buttons.Length; i++)
            {
                _buttons[i] = new ImageButton();
            }
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            // Children are built right after view state loads so the buttons exist and their Click
            // handlers are wired before postback events are raised.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            // The hidden field starts at "0" only on the first request; on postback it keeps the
            // value posted back.
            if (!Page.IsPostBack)
            {
                _pageIndexField.Value = "0";
            }
            _pageIndexField.ID = "pageIndex";
            Controls.Add(_pageIndexField);

            base.CreateChildControls();
            Table t = new Table();
            Controls.Add(t);

            TableRow r = new TableRow();
            t.Rows.Add(r);
            for (int i = 0; i < _buttons.Length; i++)
            {
                PageButton d = (PageButton)i;
                _buttons[i].Click += new ImageClickEventHandler(OnButtonClick);
                _buttons[i].ID = d.ToString();
                _buttons[i].CommandName = d.ToString();

                _buttons[i].ImageUrl = EntityPart.GetWebResourceUrl(d.ToString() + ".gif");
                _buttons[i].Visible = false;
                
                TableCell c = new TableCell();
                r.Cells.Add(c);
                c.Controls.Add(_buttons[i]);

                // The page label sits between Previous (slot 1) and Next (slot 2).
                if (i == 1)
                {
                    _pages.ID = "pages";
                    _pages.Visible = false;

                    c = new TableCell();
                    c.CssClass = "ms-paging";
                    c.Wrap = false;
                    r.Cells.Add(c);
                    c.Controls.Add(_pages);
                }
            }
        }

        #region Visibility

        /// <summary>
        /// Computes buttons visibility according to <see cref="PageSize"/>, <see cref="PageIndex"/> and <see cref="Count"/>.
        /// If <see cref="PageSize"/> is non positive (default) a value of 20 items per page is applyed.
        /// If <see cref="Count"/> is non negative, text is specified and an additional string is added at the left to specify
        /// the exact count of items.
        /// </summary>
        protected virtual void ComputeButtonsVisibility()
        {
            _pages.Visible = false;
            _buttons[0].Visible = false;
            _buttons[1].Visible = false;
            _buttons[2].Visible = false;
            _buttons[3].Visible = false;

            // A non-positive size is written back as 20, so later divisions by PageSize never
            // divide by zero.
            if (PageSize <= 0)
            {
                PageSize = 20;
            }

            // int.MaxValue as page size means everything fits on one page, so every control stays
            // hidden.
            if (PageSize == int.MaxValue)
            {
                return;
            }

            if (Count == 0 && !ShowWhenZeroPage)
            {
                return;
            }

            int pages;

            // A negative count or int.MaxValue means the total is unknown, so the page count is
            // treated as unbounded.
            if (Count < 0 || Count == int.MaxValue)
            {
                pages = int.MaxValue;
                // With an unbounded page count there is no last page to resolve, so a pending Last
                // request cannot be honoured.
                if (PageIndex == int.MaxValue)
                {
                    throw new InvalidOperationException();
                }
            }
            else if (Count == 0)
            {
                pages = 1;
            }
            else
            {
                // Ceiling division, for example Count 45 with PageSize 20 gives (44 + 20) / 20 = 3
                // pages.
                pages = ((Count - 1) + PageSize) / PageSize;
            }

            // int.MaxValue is the marker set by the Last button and is resolved here to the final
            // page, for example 3 pages gives index 2.
            if (PageIndex == int.MaxValue)
            {
                PageIndex = pages - 1;
            }

            if (pages == 1 && !ShowWhenOnePage)
            {
                return;
            }

            _buttons[0].Visible = PageIndex > 0;
            _buttons[1].Visible = PageIndex > 0;

            // End of the shown range, capped at a known count, for example index 2, size 20, count
            // 45 gives 60 capped to 45.
            int to = (PageIndex + 1) * PageSize;
            if (Count >= 0 && Count != int.MaxValue && Count < to)
            {
                to = Count;
            }

            if (pages != int.MaxValue)
            {
                int current = PageIndex * PageSize + 1;
                if (Count == 0)
                {
                    _pages.Text = SR.GetString("zeroCount", current, to, Count);
                }
                else
                {
                    // c is the last valid page index; when PageIndex is past the end, the start of
                    // the range is pulled back to that page's first item, for example count 45
                    // gives c = 2 and a start of 41.
                    int c = (Count - 1) / PageSize;
                    if (PageIndex > c)
                    {
                        current = c * PageSize + 1;
                    }
                    _pages.Text = SR.GetString("knownCount", current, to, Count);
                }
            }
            else
            {
                _pages.Text = SR.GetString("unknownCount", PageIndex * PageSize + 1, to);
            }
            _pages.Visible = true;

            // Next and Last are shown only while a later page exists; with an unknown count this
            // holds for any index below int.MaxValue - 1.
            _buttons[2].Visible = pages > (PageIndex + 1);
            _buttons[3].Visible = pages > (PageIndex + 1);
        }

        protected override void OnPreRender(EventArgs e)
        {
            ComputeButtonsVisibility();
            // Visibility is computed before the index is written out, because it can turn the
            // int.MaxValue marker into a real index.
            _pageIndexField.Value = PageIndex.ToString();
            base.OnPreRender(e);
        }

        private static string PagerTableStart = "<table width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" class=\"ms-bottompaging\"><tr>" +
            "<td class=\"ms-bottompagingline1\"><img height=\"1\" width=\"1\" src=\"/_layouts/images/blank.gif\"/></td></tr><tr>" +
            "<td class=\"ms-bottompagingline2\"><img height=\"1\" width=\"1\" src=\"/_layouts/images/blank.gif\"/></td></tr><tr>" +
            "<td align=\"center\" class=\"ms-vb\">";

        private static string PagerTableEnd =
            "</td><tr><td class=\"ms-bottompagingline3\"><img height=\"1\" width=\"1\" src=\"/_layouts/images/blank.gif\"/></td></tr></table>";

        protected override void Render(HtmlTextWriter writer)
        {
            // The surrounding table is written only when the range label is shown, so a pager with
            // no visible buttons renders no frame.
            bool visible = _pages.Visible && Visible;
            if (visible)
            {
                writer.Write(PagerTableStart);
            }
            base.Render(writer);
            if (visible)
            {
                writer.Write(PagerTableEnd);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value which indicates whether buttons will be visible if there is only one page.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowWhenOnePage
        {
            get
            {
                object o = ViewState["ShowWhenOnePage"];
                return o != null && (bool)o;
            }
            set
            {
                if (!object.Equals(value, ViewState["ShowWhenOnePage"]))
                {
                    ViewState["ShowWhenOnePage"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value which indicates whether buttons will be visible if there is zero pages.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowWhenZeroPage
        {
            get
            {
                object o = ViewState["ShowWhenZeroPage"];
                return o != null && (bool)o;
            }
            set
            {
                if (!object.Equals(value, ViewState["ShowWhenZeroPage"]))
                {
                    ViewState["ShowWhenZeroPage"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of items in each page. Default is 20.
        /// If the value is changed, page index will be changed too.
        /// </summary>
        [DefaultValue(20)]
        public int PageSize
        {
            get
            {
                object o = ViewState["PageSize"];
                if (o != null)
                {
                    return (int)o;
                }
                return 20;
            }
            set
            {
                if (!object.Equals(value, ViewState["PageSize"]))
                {
                    ViewState["PageSize"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the page index. The item on this page with the lowest index will be the first item to be displayed.
        /// </summary>
        [DefaultValue(0)]
        public int PageIndex
        {
            get
            {
                object o = ViewState["PageIndex"];
                if (o != null)
                {
                    return (int)o;
                }
                return 0;
            }
            set
            {
                if (!object.Equals(value, ViewState["PageIndex"]))
                {
                    ViewState["PageIndex"] = value;
                }
            }
        }

        /// <summary>
        /// Set by a button click and read by Click subscribers; Previous on page 0 leaves the
        /// earlier value in place.
        /// </summary>
        private int _newPageIndex;

        /// <summary>
        /// Returns new page index given by button that was clicked. This event occurs after the button is clicked and before page's buttons are hidden/shown
        /// updated or any event is raised. This allows you to choose new new page index.
        /// </summary>
        public int NewPageIndex
        {
            get
            {
                return _newPageIndex;
            }
        }

        private EventHandler _click;

        /// <summary>
        /// Occurs after the user clicks on a link.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                _click += value;
            }
            remove
            {
                _click -= value;
            }
        }

        /// <summary>
        /// Rises <see cref="Click"/> event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnClick(object sender, EventArgs e)
        {
            if (_click != null)
            {
                _click(this, e);
            }
        }

        public enum PageButton
        {
            First,
            Previous,
            Next,
            Last
        }

        protected virtual void OnButtonClick(object sender, ImageClickEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            // A command name that does not convert falls back to Next.
            PageButton pb = ConvertUtilities.ChangeType(button.CommandName, PageButton.Next);
            switch (pb)
            {
                case PageButton.Next:
                    _newPageIndex = PageIndex + 1;
                    break;
                case PageButton.Last:
                    // int.MaxValue asks for the last page; ComputeButtonsVisibility resolves it
                    // once PageIndex is set to it.
                    _newPageIndex = int.MaxValue;
                    break;
                case PageButton.First:
                    _newPageIndex = 0;
                    break;
                case PageButton.Previous:
                    if (PageIndex > 0)
                    {
                        _newPageIndex = PageIndex - 1;
                    }
                    break;
            }
            // The private field is invoked directly, unlike OnClick, so this throws if nothing has
            // subscribed to Click.
            _click(this, e);
        }

        /// <summary>
        /// Gets or sets numbers of items to paginate. Negative value (default is 0) will show the last button.
        /// If there is no item ('Count' is 0), a specific string will be returned.
        /// </summary>
        [DefaultValue(0)]
        public int Count
        {
            get
            {
                object o = ViewState["Count"];
                if (o != null)
                {
                    return (int)o;
                }
                return 0;
            }
            set
            {
                if (!object.Equals(value, ViewState["Count"]))
                {
                    ViewState["Count"] = value;
                }
            }
        }

        public EntityPart EntityPart
        {
            get
            {
                return _entityPart;
            }
            set
            {
                if (value != _entityPart)
                {
                    _entityPart = value;
                }
            }
        }

        // Controls
        private ImageButton[] _buttons;
        private HiddenField _pageIndexField;
        private Label _pages;
    }
}
