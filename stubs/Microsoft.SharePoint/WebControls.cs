// Stand-in for Microsoft.SharePoint.dll (namespace Microsoft.SharePoint.WebControls): the SharePoint controls GalreTo.Runtime.SharePoint uses,
// built on the ASP.NET controls they extend.
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPRichTextMode
    {
        Compatible,
        FullHtml,
        HtmlAsXml,
    }

    public class SPLinkButton : LinkButton
    {
        public string ImageUrl { get; set; }
    }

    public class SPGridView : GridView
    {
    }

    /// <summary>A grid column whose text opens the menu template named by <see cref="MenuTemplateId"/>.</summary>
    public class SPMenuField : BoundField
    {
        public string MenuTemplateId { get; set; }
        public string TextFields { get; set; }
    }

    /// <summary>A menu: its items are the <see cref="MenuItemTemplate"/> child controls.</summary>
    [ParseChildren(false)]
    public class MenuTemplate : Control
    {
    }

    public class MenuItemTemplate : Control
    {
        public MenuItemTemplate()
        {
        }

        public MenuItemTemplate(string text)
        {
            Text = text;
        }

        public MenuItemTemplate(string text, string imageUrl)
        {
            Text = text;
            ImageUrl = imageUrl;
        }

        public MenuItemTemplate(string text, string imageUrl, string clientOnClickScript)
        {
            Text = text;
            ImageUrl = imageUrl;
            ClientOnClickScript = clientOnClickScript;
        }

        /// <summary>Gets or sets a script expression that hides the item when true.</summary>
        public string HiddenScript { get; set; }

        public string Text { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string ClientOnClickScript { get; set; }
        public string ClientOnClickUsingPostBackEvent { get; set; }
    }

    public class MenuSeparatorTemplate : Control
    {
    }

    /// <summary>A tool bar: the controls in <see cref="Buttons"/>.</summary>
    public class ToolBar : Control, INamingContainer
    {
        private readonly PlaceHolder _buttons = new PlaceHolder();

        public ToolBar()
        {
            Controls.Add(_buttons);
        }

        public Control Buttons
        {
            get { return _buttons; }
        }
    }

    /// <summary>A tool bar button that opens a menu; derived buttons fill <see cref="MenuTemplateControl"/> in <see cref="AddMenuItems"/>.</summary>
    public class ToolBarMenuButton : Control, INamingContainer
    {
        private readonly MenuTemplate _menuTemplate = new MenuTemplate();
        private bool _itemsAdded;

        public virtual string Text { get; set; }
        public string ImageUrl { get; set; }

        public MenuTemplate MenuTemplateControl
        {
            get { return _menuTemplate; }
        }

        protected virtual void AddMenuItems()
        {
        }

        protected override void CreateChildControls()
        {
            Controls.Add(_menuTemplate);
            if (!_itemsAdded)
            {
                _itemsAdded = true;
                AddMenuItems();
            }
        }
    }

    public class InputFormTextBox : TextBox
    {
        public bool RichText { get; set; }
        public SPRichTextMode RichTextMode { get; set; }
        public bool AllowHyperlink { get; set; }
    }

    public class DateTimeControl : WebControl
    {
        public DateTime SelectedDate { get; set; }
        public bool DateOnly { get; set; }
        public bool TimeOnly { get; set; }
        public bool IsDateEmpty
        {
            get { return SelectedDate == DateTime.MinValue; }
        }
    }

    /// <summary>The master page of SharePoint dialogs: an OK button the dialog content wires up.</summary>
    public class DialogMaster : MasterPage
    {
        private readonly Button _okButton = new Button();

        public DialogMaster()
        {
            _okButton.ID = "OkButton";
            _okButton.Text = "OK";
        }

        public Button OkButton
        {
            get { return _okButton; }
        }

        /// <summary>Gets the form of the dialog page (the page's form, once the page has one).</summary>
        public Control DialogForm
        {
            get { return Page != null && Page.Form != null ? (Control)Page.Form : this; }
        }
    }
}
