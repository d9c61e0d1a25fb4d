/*
 * Edit control for the sender field. It renders the FromFieldTemplate template, looks up the
 * FromBox text box and exposes that box's text as the field value. It throws a configuration error
 * when the template lacks the box.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Configuration;

namespace de.solrevik.rz.campus.labs.Mailer2010
{
    public class FromFieldControl : BaseFieldControl
    {
        protected InputFormTextBox FromBox;

        protected override string DefaultTemplateName
        {
            get { return "FromFieldTemplate"; }
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return FromBox.Text;
            }
            set
            {
                EnsureChildControls();
                FromBox.Text = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            // With no field or in display mode, the text box is never looked up.
            if (Field == null || ControlMode == SPControlMode.Display)
                return;

            base.CreateChildControls();

            FromBox = (InputFormTextBox)TemplateContainer.FindControl("FromBox");
            if (FromBox == null)
                throw new ConfigurationErrorsException("Corrupted ControlTemplate.");
        }
    }
}
