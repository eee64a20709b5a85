/*
 * Renders a link to an entity's page as a span with the display text, plus two hidden inputs that
 * carry the entity key and display text; all three are named from ClientID with the suffixes "t",
 * "h" and "x". ComputeUrls builds the target once per instance from the entity descriptor and a
 * query string of et, ek and optional mn, vn and rv, the names EntityChoiceControl reads by
 * default. With ShowModalPopup the link instead runs a showModalDialog script whose return value
 * setEntityChoice writes into the span and hidden inputs. NewEntityKey and NewEntityDisplayName
 * read those inputs back from the posted form.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
namespace GalreTo.Runtime.SharePoint.WebControls
{
  public abstract class EntityHyperLinkControl : HyperLink, IProjectObject
  {
    public const string ShowModalPopupArgumentsDefault = "center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;";
    private GalreToEntityDescriptor _entity;

    public abstract GalreToProjectDescriptor Project
    {
      get;
    }

    public EntityHyperLinkControl() : base()
    {
      // Default icon, rendered after the text only for write renderer types.
      ImageUrl = "/_layouts/images/gortl.gif";
    }

    protected override void AddAttributesToRender(HtmlTextWriter writer)
    {
      // Runs before the base writes its attributes, so NavigateUrl and the onclick attribute are
      // already set when href and attributes are emitted.
      ComputeUrls();

      base.AddAttributesToRender(writer);
    }

    protected string GetHiddenFieldName()
    {
      // These three ids must match those passed to setEntityChoice in ComputeUrls and those read
      // back by NewEntityKey and NewEntityDisplayName.
      return ClientID + "h";
    }

    protected string GetHiddenTextName()
    {
      return ClientID + "x";
    }

    protected string GetSpanFieldName()
    {
      return ClientID + "t";
    }

    protected override void RenderContents(HtmlTextWriter writer)
    {
      ComputeUrls();

      writer.Write("<span id=\"");
      writer.Write(GetSpanFieldName());
      writer.Write("\">");
      // A posted display name replaces Text only while EntityPart.IsOwnerPartValid returns false
      // for this control, so in that case a popup choice survives a postback. An empty key shows
      // DetachedName through the project's prefixed resource lookup.
      if (!string.IsNullOrEmpty(NewEntityDisplayName) && !EntityPart.IsOwnerPartValid(this))
      {
        writer.Write(HttpUtility.HtmlEncode(NewEntityDisplayName));
      }
      else if (string.IsNullOrEmpty(EntityKey))
      {
        writer.Write(this.Project.GetPrefixedResourceString(DetachedName));
      }
      else
      {
        writer.Write(HttpUtility.HtmlEncode(Text));
      }
      writer.Write("</span>");

      writer.Write("<input type=\"hidden\" id=\"");
      writer.Write(GetHiddenFieldName());
      writer.Write("\" value=\"");
      // Same rule for the key: the posted key when IsOwnerPartValid is false, else EntityKey,
      // HTML-encoded because it lands in an attribute value.
      if (!string.IsNullOrEmpty(NewEntityKey) && !EntityPart.IsOwnerPartValid(this))
      {
        writer.Write(HttpUtility.HtmlEncode(NewEntityKey));
      }
      else
      {
        writer.Write(HttpUtility.HtmlEncode(EntityKey));
      }
      writer.Write("\" name=\"" + GetHiddenFieldName() + "\"></input>");

      writer.Write("<input type=\"hidden\" id=\"");
      writer.Write(GetHiddenTextName());
      writer.Write("\" value=\"");
      writer.Write(HttpUtility.HtmlEncode(!string.IsNullOrEmpty(NewEntityDisplayName) && !EntityPart.IsOwnerPartValid(this) ? NewEntityDisplayName : Text));
      writer.Write("\" name=\"" + GetHiddenTextName() + "\"></input>");

      // An empty ImageUrl skips the icon; ToolTip and Text become its tooltip and alternate text
      // only when non-empty.
      if (GalreToRendererDescriptor.IsWrite(RendererType))
      {
        string value = ImageUrl;
        if (value.Length > 0)
        {
          var image = new Image();
          image.ImageAlign = ImageAlign.AbsBottom;
          image.ImageUrl = ResolveClientUrl(value);
          value = ToolTip;
          if (value.Length != 0)
          {
            image.ToolTip = value;
          }

          value = Text;
          if (value.Length != 0)
          {
            image.AlternateText = value;
          }

          writer.Write("&nbsp;");
          image.RenderControl(writer);
        }
      }
    }

    protected virtual void ComputeUrls()
    {
      // The resolved entity doubles as a done flag, so the second call from RenderContents changes
      // nothing.
      if (_entity != null)
        return;

      if (string.IsNullOrEmpty(EntityTypeName))
      {
        throw new GalreToRuntimeSharePointException(SR.GetString("attributeNotSet", "EntityTypeName", GetType().Name));
      }

      _entity = Project.GetEntity(EntityTypeName);
      if (_entity == null)
      {
        throw new GalreToRuntimeSharePointException(SR.GetString("cannotFindEntity", EntityTypeName));
      }

      // Without a key, a read renderer gets no NavigateUrl; write mode builds one even with an
      // empty key, giving "ek=".
      if (!string.IsNullOrEmpty(EntityKey) || GalreToRendererDescriptor.IsWrite(RendererType))
      {
        string url = this._entity.GetEntityUrl(this.PagePostfix, RendererType, this.ShowModalPopup) + "?";

        // With EntityTypeName "Customer" and EntityKey "42" the query is "?et=Customer&ek=42";
        // &mn, &vn and &rv follow only for non-empty values.
        url += "et=" + HttpUtility.UrlEncode(EntityTypeName);
        url += "&ek=" + HttpUtility.UrlEncode(EntityKey);
        if (!string.IsNullOrEmpty(ChoiceMethodName))
        {
          url += "&mn=" + HttpUtility.UrlEncode(ChoiceMethodName);
        }
        if (!string.IsNullOrEmpty(ChoiceViewName))
        {
          url += "&vn=" + HttpUtility.UrlEncode(ChoiceViewName);
        }
        if (!string.IsNullOrEmpty(RowVersion))
        {
          url += "&rv=" + HttpUtility.UrlEncode(RowVersion);
        }

        if (ShowModalPopup)
        {
          // Single quotes are escaped because the URL, the dialog arguments and the raw page URL
          // are embedded in single-quoted JavaScript strings. "this.href='#'" runs first, and the
          // trailing "return false" cancels the link's navigation.
          url = "this.href='#';var returnValue = window.showModalDialog('" + SharePointUtilities.EscapeSingleQuotes(url) + "','','" + SharePointUtilities.EscapeSingleQuotes(ShowModalPopupArguments) + "');";
          if (RefreshOnPopupClose)
          {
            // SubmitFormPost to the current raw URL is called after the dialog closes and before
            // setEntityChoice.
            url += "SubmitFormPost('" + SharePointUtilities.EscapeSingleQuotes(Page.Request.RawUrl) + "');";
          }

          // setEntityChoice runs only for a non-null dialog result and also receives the
          // "nullName" resource string.
          url += "if (returnValue != null) setEntityChoice(returnValue, '" + GetSpanFieldName() + "', '" + GetHiddenFieldName() + "', '" + GetHiddenTextName() + "', '" + SharePointUtilities.EscapeSingleQuotes(SR.GetString("nullName")) + "');return false;";
          Attributes.Add("onclick", url);
          // The href stays "#" so the onclick script does all the work.
          NavigateUrl = "#";
        }
        else
        {
          NavigateUrl = url;
        }
      }
    }

    [DefaultValue("")]
    public string RowVersion
    {
      // Sent as the rv query parameter when non-empty.
      get
      {
        object o = ViewState["RowVersion"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["RowVersion"] = value;
      }
    }

    [DefaultValue("")]
    public string EntityKey
    {
      get
      {
        object o = ViewState["EntityKey"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["EntityKey"] = value;
      }
    }

    [Bindable(true, BindingDirection.TwoWay)]
    public string NewEntityDisplayName
    {
      get
      {
        // Reads the hidden text input from the posted form; null when the request did not post it,
        // as on a first request.
        return HttpContext.Current.Request[GetHiddenTextName()];
      }
    }

    [Bindable(true, BindingDirection.TwoWay)]
    public string NewEntityKey
    {
      get
      {
        // Same for the key input, which uses the "h" suffix.
        return HttpContext.Current.Request[GetHiddenFieldName()];
      }
    }

    /// <summary>
    /// Determines whether a modal popup window for editing the current sub-entity is shown or a page is requested.
    /// </summary>
    /// <value><c>true</c> if the modal popup is enabled; otherwise, <c>false</c>.</value>
    [DefaultValue(false)]
    public bool ShowModalPopup
    {
      get
      {
        object o = ViewState["ShowModalPopup"];
        // Like the other ViewState-backed flags here, this defaults to false when unset.
        return o != null && (bool)o;
      }

      set
      {
        ViewState["ShowModalPopup"] = value;
      }
    }

    /// <summary>
    /// Determines how the entity is browsed.
    /// </summary>
    /// <value>The type of the renderer.</value>
    [DefaultValue(RendererType.Read)]
    public RendererType RendererType
    {
      get
      {
        object o = ViewState["RendererType"];
        if (o != null)
        {
          return (RendererType)o;
        }
        return RendererType.Read;
      }

      set
      {
        ViewState["RendererType"] = value;
      }
    }

    /// <summary>
    /// Changes the style of the modal window popup.
    /// </summary>
    /// <value>The show modal popup arguments.</value>
    [DefaultValue(ShowModalPopupArgumentsDefault)]
    public string ShowModalPopupArguments
    {
      get
      {
        object o = ViewState["ShowModalPopupArguments"];
        if (o != null)
        {
          return (string)o;
        }
        // A centered, resizable 600 by 500 pixel dialog unless overridden.
        return ShowModalPopupArgumentsDefault;
      }

      set
      {
        ViewState["ShowModalPopupArguments"] = value;
      }
    }

    /// <summary>
    /// Determines whether the parent page must be reloaded when the modal popup page is closed.
    /// </summary>
    /// <value><c>true</c> if the parent page is to be reloaded; otherwise, <c>false</c>.</value>
    [DefaultValue(false)]
    public bool RefreshOnPopupClose
    {
      get
      {
        object o = ViewState["RefreshOnPopupClose"];
        return o != null && (bool)o;
      }

      set
      {
        ViewState["RefreshOnPopupClose"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the displayed name when the referenced entity is not linked to another entity.
    /// </summary>
    /// <value>The name of the detached display.</value>
    [DefaultValue("")]
    public string DetachedName
    {
      get
      {
        // Used as a resource name through GetPrefixedResourceString when rendering, not as literal
        // text.
        object o = ViewState["DetachedName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["DetachedName"] = value;
      }
    }

    [DefaultValue(false)]
    public bool Detachable
    {
      get
      {
        object o = ViewState["Detachable"];
        return o != null && (bool)o;
      }

      set
      {
        ViewState["Detachable"] = value;
      }
    }

    [DefaultValue("")]
    public string PagePostfix
    {
      get
      {
        // Passed to GetEntityUrl together with the renderer type and the popup flag.
        object o = ViewState["PagePostfix"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["PagePostfix"] = value;
      }
    }

    [DefaultValue("")]
    public string ChoiceMethodName
    {
      get
      {
        object o = ViewState["ChoiceMethodName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["ChoiceMethodName"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the view.
    /// </summary>
    /// <value>The name of the view.</value>
    [DefaultValue("")]
    public string ChoiceViewName
    {
      get
      {
        object o = ViewState["ChoiceViewName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["ChoiceViewName"] = value;
      }
    }

    [DefaultValue("")]
    public string EntityTypeName
    {
      get
      {
        object o = ViewState["EntityTypeName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["EntityTypeName"] = value;
      }
    }
  }
}
