/*
 * Base control for SharePoint dialog pages that edit an entity web part. The request value 's' is
 * a storage id. EntityPart resolves the part lazily and StoragePage parses the page from the id.
 * Entity finds the descriptor from both, and the part and descriptor are cached for the request.
 * OnInit hooks the DialogMaster OK button and adds a stylesheet link, and OnPreRender lets
 * subclasses rewrite the dialog description text. An OK click runs HandleButtons, which saves the
 * part through the SaveWebPart callback once per request. When CloseOnOk holds, it swaps the
 * content for a window-closing script and redirects with c=1, so the reloaded page only closes
 * itself.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Resources;
using GalreTo.Runtime.SharePoint.Utilities;

using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public abstract class EntityDialogControl : Control, INamingContainer
    {
        /// <summary>
        /// Fixed ids for the dialog's standard buttons, available to code in the same assembly.
        /// </summary>
        internal const string ResetButtonId = "ResetButton";
        internal const string ApplyButtonId = "ApplyButton";
        internal const string UnsetButtonId = "UnsetButton";
        internal const string SelectAllButtonId = "SelectAllButton";
        internal const string UnselectAllButtonId = "UnselectAllButton";
        internal const string AddNewButtonId = "AddNewButton";
        /// <summary>
        /// Set only by the OK click handler and read by HandleButtons.
        /// </summary>
        private bool _okClicked;
        /// <summary>
        /// Guards HandleButtons so the save and redirect run at most once per request.
        /// </summary>
        private bool _buttonsHandled;
        private EntityPart _entityPart;
        private GalreToEntityDescriptor _entity;

        public EntityDialogControl()
        {
        }

        public EntityPart EntityPart
        {
            get
            {
                if (_entityPart == null && !string.IsNullOrEmpty(StorageId))
                {
                    _entityPart = EntityPart.GetEntityPart(StorageId);
                    // The part is told which page it was stored on, taken from the same storage
                    // id.
                    _entityPart._storagePage = StoragePage;
                }
                return _entityPart;
            }
        }

        public GalreToEntityDescriptor Entity
        {
            get
            {
                if (EntityPart == null)
                    return null;
                // The descriptor is looked up once. A null result is looked up again on the next
                // access, because null also means 'not loaded'.
                if (_entity == null)
                    _entity = WebControls.EntityPart.FindEntity(StoragePage, EntityPart);
                return _entity;
            }
        }

        public string StoragePage
        {
            get {
                string storagePage;
                Guid storagePartId;
                // Returns null when the storage id cannot be parsed into a part id and page.
                if (EntityPart.ParseStorageId(StorageId, out storagePartId, out storagePage))
                    return storagePage;

                return null;
            }
        }

        public bool OkClicked
        {
            get { return _okClicked; }
        }

		public bool ButtonsHandled
		{
			get { return _buttonsHandled; }
		}

        public string StorageId
        {
            get { return Page.Request["s"]; }
        }

        /// <summary>
        /// Subclass hook: return true and set newTitle to replace the dialog description text
        /// during OnPreRender. The default leaves the text unchanged.
        /// </summary>
        protected virtual bool OnChangeTitle(string title, out string newTitle)
        {
            newTitle = null;
            return false;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // OK is wired only when the page uses SharePoint's DialogMaster. On any other master
            // page OkClicked stays false.
            DialogMaster m = Page.Master as Microsoft.SharePoint.WebControls.DialogMaster;
            if (m != null)
            {
                OnInitDialog(m);
            }

            if (Page.Header != null)
            {
				HtmlLink cssLink = new HtmlLink();
                // The part's project configuration supplies the stylesheet path. Without a part,
                // the cf-wp.css web resource is linked instead.
                if (this.EntityPart != null)
                {
				    cssLink.Href = this.EntityPart.Project.Configuration.CssPath;
                }
                else
                {
                    cssLink.Href =  EntityPart.GetWebResourceUrl(Page, "cf-wp.css");
                }
				cssLink.Attributes.Add("type", "text/css");
				cssLink.Attributes.Add("rel", "stylesheet");
				Page.Header.Controls.Add(cssLink);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Because CF controls are early intialized in OnInit, we can't modify title before that
            // thus we had to change it in OnPreRender
            Microsoft.SharePoint.WebControls.DialogMaster m = Page.Master as Microsoft.SharePoint.WebControls.DialogMaster;
            if (m != null)
            {
                // Walks from PlaceHolderDialogHeaderSection to PlaceHolderDialogDescription and
                // treats its first child as the title text. If any step is missing or is not a
                // text control, the title is left as it is.
                Control placeHolderDialogHeaderSection = m.DialogForm.FindControl("PlaceHolderDialogHeaderSection");
                if (placeHolderDialogHeaderSection != null)
                {
                    placeHolderDialogHeaderSection = placeHolderDialogHeaderSection.FindControl("PlaceHolderDialogDescription");
                    if (placeHolderDialogHeaderSection != null && placeHolderDialogHeaderSection.Controls.Count > 0)
                    {
                        ITextControl textControl = placeHolderDialogHeaderSection.Controls[0] as ITextControl;
                        if (textControl != null)
                        {
                            string newTitle;
                            if (OnChangeTitle(textControl.Text, out newTitle))
                            {
                                textControl.Text = newTitle;
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnInitDialog(DialogMaster master)
        {
            // Overrides must keep this subscription, through the base call or their own, or OK
            // clicks never reach HandleButtons.
            master.OkButton.Click += new EventHandler(OnOkButtonClick);
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            _okClicked = true;
            HandleButtons();
        }

        protected virtual void SaveWebPart(WebPart wp)
        {
        }

        protected virtual bool CloseOnOk
        {
            get { return true; }
        }

        protected virtual void HandleOkButton()
        {
            // The children are replaced by the close script before saving, so the response carries
            // only that script.
            if (CloseOnOk)
            {
                // so we don't want to re-recaluate anything, cancel code and re-create Controls again
                Controls.Clear();
                Controls.Add(CreateClientCancelControl());
            }

            // The SaveWebPart callback lets subclasses write their settings into the web part
            // while it is being saved.
            EntityPart.SaveWebPart(StorageId, new EntityPart.WebPartHandler(SaveWebPart));

            if (CloseOnOk)
            {
                // some other controls will redirect to another page, we want that other page
                // so we forbid any content and let sharepoint take care of the redirection
                // we pass storageId so client script inside CreateClientCancelControl will close
                Page.Response.Redirect(Page.Request.Path + "?c=1&s=" + StorageId, false);
            }
        }

        protected virtual bool HandleButtons()
        {
            // Calls after the first handled click return true without saving again. False means no
            // button has been handled yet.
            if (_buttonsHandled)
                return true;

            if (_okClicked)
            {
                HandleOkButton();
                _buttonsHandled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sealed so every subclass goes through the 'c' check. Subclasses build their UI in
        /// CreateControlHierarchy instead.
        /// </summary>
        sealed protected override void CreateChildControls()
        {
            Controls.Clear();

            // Any 'c' value, such as the c=1 from the post-OK redirect, skips the normal controls
            // and renders only the window-closing script.
            if (Page.Request["c"] != null)
            {
                Controls.Add(CreateClientCancelControl());
                return;
            }

            CreateControlHierarchy(true);
            ChildControlsCreated = true;
        }

        public static string CreateClientCancelScript()
        {
            return "<script language='javascript'>window.close();</script>";
        }

        public static LiteralControl CreateClientCancelControl()
        {
            return new LiteralControl(CreateClientCancelScript());
        }

        protected virtual void CreateControlHierarchy(bool useDataSource)
        {
        }
    }
}
