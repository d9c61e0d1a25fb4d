using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace de.solrevik.rz.campus.labs.Mailer2010.Layouts.Mailer2010
{
    /// <summary>
    /// Settings page opened from a list's settings. It needs the list ID in the "List" query
    /// parameter.
    /// </summary>
    public class MailerSettings : LayoutsPageBase
    {
        internal static Guid featureId = new Guid("89c884ec-27f5-4cd9-9a02-d2ec0629d7b6");

        protected EncodedLiteral EncodedLiteral1;
        protected InputFormRadioButton InputFormRadioButton1;
        protected InputFormRadioButton InputFormRadioButton2;
        protected Button SubmitBtn;
        protected Button CancelBtn;
        protected HtmlInputHidden listid;

        #region "Protected Properties"

        /// <summary>
        /// Gets the page to redirect on cancel
        /// </summary>
        public override string PageToRedirectOnCancel
        {
            get
            {
                // listid holds a Guid in "D" format without braces, so the braces are added here,
                // e.g. List={89c884ec-...}. The page lies below the list's own web.
                return SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/listedit.aspx?List={" + this.listid.Value + "}";
            }
        }

        #endregion

        #region "Event Handling Methods"

        /// <summary>
        /// Page PreRender Event handler
        /// </summary>
        /// <param name="e">The EventArgs object containing the method parameters</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // A missing or malformed "List" parameter makes the Guid constructor throw, so the
            // page fails before rendering.
            this.listid.Value = new Guid(Request.QueryString["List"]).ToString();
        }

        #endregion
    }
}
