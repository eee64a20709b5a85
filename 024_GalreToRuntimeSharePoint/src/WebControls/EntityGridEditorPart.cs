/*
 * Builds the editor panel for a grid web part, with an entity chooser, a button that opens a
 * column-editing dialog, a page size box and three option check boxes. The child controls and
 * option boxes are created first, and sync and apply rely on those fields existing.
 * SafeSyncChanges copies the part's settings back into the controls. SafeApplyChanges writes the
 * controls' values to the part, but only after the base editor accepts its own changes.
 */
using System;
using System.Web.UI;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Permissions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

using SR = GalreTo.Runtime.SharePoint.Resources.SR;

using GalreTo.Runtime.Web;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Utilities;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
        public class EntityGridEditorPart : EntityEditorPart
        {
                private Button _columnsButton;
                private CheckBox _useQueryStringCheckBox;
                private CheckBox _showMethodsCheckBox;
                private CheckBox _showViewsCheckBox;
                private TextBox _pageSize;

				protected override void SafeCreateChildControls()
				{
					base.SafeCreateChildControls();

					AddEntityChoiceButton(this, EntityPart.ViewStateMethodName, EntityPart.ViewStateViewName);

					_columnsButton = new Button();
					_columnsButton.CssClass = "UserButton";
					VirtualPagePath path = new VirtualPagePath();
					path.PageType = VirtualPageType.GridColumnsEdit;
					// The query carries the part's storage id, so the dialog page can locate this
					// part's column settings.
					path.Uri.Query = "s=" + EntityPart.StorageId;

					_columnsButton.Width = Unit.Pixel(120);
					_columnsButton.UseSubmitBehavior = true;
					// The script opens the column page in a modal dialog. If the dialog returns a
					// truthy value, it posts the form back to the current raw URL. Otherwise it
					// returns false to cancel the submit. Both URLs are ECMAScript-encoded, so
					// quotes or backslashes cannot break the string literals.
					_columnsButton.OnClientClick = "var ret=window.showModalDialog('" + SPHttpUtility.EcmaScriptStringLiteralEncode(path.BuildVirtualPath(EntityPart.Project)) + "','','center:yes;resizable:yes;dialogwidth:800px;dialogheight:600px;');if(ret) SubmitFormPost('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Page.Request.RawUrl) + "'); else return false;";
					_columnsButton.Text = SR.GetString("editorPartChangeColumns");
					// The button is disabled while the part has no entity, so columns cannot be
					// edited before one is chosen.
					_columnsButton.Enabled = EntityPart.Entity != null;

					AddChildControl(_columnsButton, SR.GetString("editorPartColumns"));
					
					_pageSize = new TextBox();
					_pageSize.CssClass = "UserInput";
					_pageSize.Style["text-align"] = "right";
					_pageSize.Columns = 10;
					// The box is prefilled from the part's current page size.
					_pageSize.Text = EntityPart.PageSize.ToString();

					AddChildControl(_pageSize, SR.GetString("editorPartPageSize"));
				}

                /// <summary>
                /// Runs the base options first, then appends three check boxes initialized from the
                /// part. Each box is kept in a field so sync and apply can read or reset it.
                /// </summary>
                protected override void AddOptions(IList<Control> optionControls)
                {
                        base.AddOptions(optionControls);

                        _useQueryStringCheckBox = new CheckBox();
                        _useQueryStringCheckBox.Text = SR.GetString("editorPartUseQueryString");
                        _useQueryStringCheckBox.Checked = EntityPart.UseQueryString;
                        optionControls.Add(_useQueryStringCheckBox);

                        _showMethodsCheckBox = new CheckBox();
                        _showMethodsCheckBox.Text = SR.GetString("editorPartShowMethods");
                        _showMethodsCheckBox.Checked = EntityPart.ShowMethods;
                        optionControls.Add(_showMethodsCheckBox);
                        
                        _showViewsCheckBox = new CheckBox();
                        _showViewsCheckBox.Text = SR.GetString("editorPartShowViews");
                        _showViewsCheckBox.Checked = EntityPart.ShowViews;
                        optionControls.Add(_showViewsCheckBox);
                }

                protected EntityGridPart EntityPart
                {
                        // The cast throws InvalidCastException if the edited part is not an
                        // EntityGridPart.
                        get { return (EntityGridPart) WebPartToEdit; }
                }

                public override void SafeSyncChanges()
                {
                        base.SafeSyncChanges();
                                                
                        // The page size is copied into this editor's view-state property, not into
                        // the _pageSize text box.
                        PageSize = EntityPart.PageSize;

                        _useQueryStringCheckBox.Checked = EntityPart.UseQueryString;
						_showMethodsCheckBox.Checked = EntityPart.ShowMethods;
						_showViewsCheckBox.Checked = EntityPart.ShowViews;
                }

				public override bool SafeApplyChanges()
				{
					// If the base apply fails, the method returns at once and none of the grid
					// settings are written.
					if (!base.SafeApplyChanges())
						return false;

					// The text is converted with 20 given as the default. A result of zero or less
					// is replaced by 20: "0" or "-5" becomes 20, while "50" stays 50.
					int iPageSize = ConvertUtilities.ChangeType<int>(_pageSize.Text, 20);
					if (iPageSize <= 0)
						iPageSize = 20;
					EntityPart.PageSize = iPageSize;

					EntityPart.UseQueryString = _useQueryStringCheckBox.Checked;
					EntityPart.ShowMethods = _showMethodsCheckBox.Checked;
					EntityPart.ShowViews = _showViewsCheckBox.Checked;

					return true;
				}

                public int PageSize
                {
                        get
                        {
                                // The value is held in view state so it survives postbacks, and
                                // reads 20 when nothing has been stored.
                                object obj = ViewState["PageSize"];
                                return obj != null ? (int) obj : 20;
                        }
                        set
                        {
                                ViewState["PageSize"] = value;
                        }
                }

                public bool ClientSidePaging
                {
                        get
                        {
                                // The value lives in view state and reads false when unset.
                                object obj = ViewState["ClientSidePaging"];
                                return obj != null ? (bool) obj : false;
                        }
                        set
                        {
                                ViewState["ClientSidePaging"] = value;
                        }
                }
        }
}
