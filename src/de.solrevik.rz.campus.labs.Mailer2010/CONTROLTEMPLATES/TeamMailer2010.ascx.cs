/*
 * Code-behind of a user control that exposes three rendering templates as protected fields; its
 * empty page load handler adds no logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using de.solrevik.rz.campus.labs.Mailer2010;

namespace de.solrevik.rz.campus.labs.Mailer2010.CONTROLTEMPLATES
{
    public class TeamMailer2010 : UserControl
    {
        /// <summary>
        /// Two of these field names match the template names that FromFieldControl and
        /// CarbonCopyFieldControl request.
        /// </summary>
        protected RenderingTemplate FromFieldTemplate;
        protected RenderingTemplate GroupFieldTemplate;
        protected RenderingTemplate CarbonCopyFieldControl;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
