/*
 * Renders a red link showing a "validation failed" caption, with a hover tooltip listing the
 * validation messages. AddMessage splits incoming text on line breaks and <br tags into trimmed
 * messages. The Visible override hides the control whenever no messages were added. RenderContents
 * writes a span holding a table, and the mouseover and mouseout handlers set in OnPreRender swap
 * that span's CSS class by its id.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using PlatformCollections = System.Collections;
using System.Web;
using System.Drawing;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
	public class ValidationButton : SPLinkButton
	{
		private List<string> _messages = new List<string>();

		public ValidationButton()
		{
			// View state is off, so messages must be added again on each request.
			this.EnableViewState = false;
			// Returning false in the client handler cancels the link's postback, leaving the link
			// as a hover target only.
			this.OnClientClick = "return false;";
			this.ForeColor = Color.Red;
			this.Font.Underline = false;
		}

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Text = SR.GetString("validationFailed");
        }

        protected string GetSpanId()
		{
			// PreRender and RenderContents both build the span id with this method, so the mouse
			// handlers find the span that is rendered.
			return this.ClientID + "span";
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Attributes["onmouseover"] = "document.getElementById('" + GetSpanId() + "').className='cf-ttso';";
			Attributes["onmouseout"] = "document.getElementById('" + GetSpanId() + "').className='cf-tts';";
		}

		protected override void RenderContents(System.Web.UI.HtmlTextWriter output)
		{
			base.RenderContents(output);
			output.Write("<span class=\"cf-tts\" id=\"" + GetSpanId() + "\">");
			output.Write("<table class=\"cf-vTable\" width=\"200\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"visibility: visible; position: absolute; left: 30px; top: 5px;\">");
			output.Write("<tr><td class=\"cf-vIco\">&nbsp;</td><td class=\"cf-vTitle\">");
            output.Write(Text);
			output.Write("</td></tr>");
			output.Write("<tr><td colspan=\"2\" class=\"cf-vError\">");
			// One message is written as encoded plain text and several as an encoded list; with
			// none, the cell is left empty.
			if (_messages.Count == 1)
			{
				output.WriteEncodedText(_messages[0]);
			}
			else if (_messages.Count > 1)
			{
				output.Write("<ul class=\"cf-tt\">");
				foreach (string m in _messages)
				{
					output.Write("<li class=\"cf-tt\">");
					output.WriteEncodedText(m);
					output.Write("</li>");
				}
				output.Write("</ul>");
			}

			output.Write("</td></tr>");
			output.Write("</table>");
			output.Write("</span>");
		}

		public bool HasMessages
		{
			get 
			{
				return _messages.Count > 0;
			}
		}

		public virtual IEnumerable<string> Messages
		{
			get 
			{
				return _messages;
			}
		}

		public virtual void AddMessage(string message)
		{
			if (message == null)
				return;

			// Splitting on "<br" leaves the tag's tail on each following piece, which is removed
			// below. For example, "A<br>B" plus a newline plus "C" gives A, B and C.
			string[] ss = message.Split(new string[] { Environment.NewLine, "<br" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string s in ss)
			{
				string v;
				if (s.StartsWith(">"))
				{
					v = s.Substring(1).Trim();
				}
				else if (s.StartsWith("/>"))
				{
					v = s.Substring(2).Trim();
				}
				else
				{
					v = s.Trim();
				}
				// Blank pieces are dropped, so duplicate separators add no empty messages.
				if (v.Length > 0)
				{
					_messages.Add(v);
				}
			}
		}

		/// <summary>
		/// Visible is true only when the base is visible and at least one message exists.
		/// </summary>
		public override bool Visible
		{
			get
			{
				if (!base.Visible)
					return false;
				return _messages.Count > 0;
			}
			set
			{
				base.Visible = value;
			}
		}
	}
}
