/*
 * Edit control for the carbon-copy field. It renders the CarbonCopyFieldControl template, finds
 * the CarbonCopy text box inside it and maps the field value to that box's text. On the first
 * request it also fills a description literal with a localized example from the Mailer resources.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Configuration;

namespace de.solrevik.rz.campus.labs.Mailer2010
{
    public class CarbonCopyFieldControl : BaseFieldControl
    {        
        protected InputFormTextBox CarbonCopyField;
        protected Literal literal;
  
        protected override string DefaultTemplateName
        {
            get {return "CarbonCopyFieldControl";} 
        }

        public override object Value
        {
            get 
            { 
                // EnsureChildControls builds the template controls first, but with no field or in
                // display mode CreateChildControls returns before the box is looked up.
                EnsureChildControls(); 
                return CarbonCopyField.Text;
            }
            set 
            { 
                EnsureChildControls(); 
                CarbonCopyField.Text = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Display)
                return;

            base.CreateChildControls();

            CarbonCopyField = (InputFormTextBox)TemplateContainer.FindControl("CarbonCopy");
            literal = (Literal)TemplateContainer.FindControl("carbon_description");

            if (CarbonCopyField == null)
                throw new ConfigurationErrorsException("Corrupted CarbonCopyField.ascx file.");

            // The description is set only on the first request, in the current web's language.
            if (Page.IsPostBack == false)
            {
                literal.Text = 
                    SPUtility.GetLocalizedString("$Resources:Mailer,CcExample", "Mailer", SPContext.Current.Web.Language);
            }
        }
    }
}
