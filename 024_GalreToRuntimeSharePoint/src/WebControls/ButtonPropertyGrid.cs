/*
 * Property-grid dialog that edits the properties of one toolbar button on an entity part. The
 * storage id comes from the query value 's' and the button name from 'bn'. OnInit loads the part
 * lazily through EntityPart, finds the button by case-insensitive name, and binds the button's
 * Properties as the grid's selected object. Rendering and the OK/Cancel buttons call the client
 * functions cfpgInit and cfpgOk, which exchange values with the opener through
 * window.dialogArguments and window.returnValue. The page is therefore driven as a modal dialog.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class ButtonPropertyGrid : GalreTo.Runtime.Web.UI.WebControls.PropertyGridControl
    {
        private EntityPart _entityPart;

        public ButtonPropertyGrid()
        {
            ShowResetButton = false;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            GalreToButton[] buttons = EntityPart.Buttons;

            if (buttons == null)
                return;

            GalreToButton button = null;
            foreach (GalreToButton b in buttons)
            {
                if (String.Compare(b.Name, ButtonName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    button = b;
                    // Toolbar-specific properties are added to the matched button before its
                    // property set is bound to the grid below.
                    button.AddToolbarButtonProperties();
                    break;
                }
            }

            // If no button matches the name, the grid is left with no selected object.
            if (button == null)
                return;

            SelectedObject = button.Properties;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            // The init script is written after the grid markup so that getElementById can find the
            // grid element. It seeds the grid with the arguments the opener passed to the dialog.
            writer.Write("<script language=\"javascript\" type=\"text/javascript\">" +
                "cfpgInit(" + GetDescriptorClientName() + ",window.dialogArguments,document.getElementById('" + GetGridClientId() + "'));" +
                "</script>");
        }

        public string StorageId
        {
            get { return HttpContext.Current.Request["s"]; }
        }

        public string ButtonName
        {
            get { return HttpContext.Current.Request["bn"]; }
        }

        public EntityPart EntityPart
        {
            get
            {
                // The part is cached after the first lookup. It stays null while the request
                // carries no 's' value.
                if (_entityPart == null && !string.IsNullOrEmpty(StorageId))
                {
                    _entityPart = EntityPart.GetEntityPart(StorageId);
                }
                return _entityPart;
            }
        }

        protected override TableRow CreateHelp()
        {
            TableRow row = base.CreateHelp();
            if (CancelButton != null)
            {
                // Cancel closes the window on the client and returns false, so no postback
                // happens.
                CancelButton.OnClientClick = "window.close();return false;";
            }
            if (OkButton != null)
            {
                // OK asks cfpgOk to collect the edited values into x.value. It hands them back as
                // the dialog's return value, closes the window and returns false to stop the
                // postback.
                OkButton.OnClientClick = "var x={'value':null};" +
                    "cfpgOk(" + GetDescriptorClientName() + ",x,document.getElementById('" + GetGridClientId() + "'));" +
                    "window.returnValue=x.value;window.close();return false;";
            }
            return row;
        }
    }
}
