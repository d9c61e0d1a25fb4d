// Stand-in for SharePoint 2010 (Microsoft.SharePoint.WebControls), which cannot run here: field
// controls built from the RenderingTemplates found in ~/_controltemplates/*.ascx, the form
// controls and the application page base, on ASP.NET WebForms.
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint
{
    public static class SPResource
    {
        public static string GetString(string name, params object[] values)
        {
            // Only MissingRequiredField is translated, and any other name comes back unchanged,
            // where SharePoint returns its localized resource text.
            return name == "MissingRequiredField" ? "You must specify a value for this required field." : name;
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    public class TemplateContainer : Control, INamingContainer { }

    public class InputFormTextBox : TextBox { }

    public class InputFormCheckBoxList : CheckBoxList { }

    public class InputFormRadioButton : RadioButton { }

    public class EncodedLiteral : Literal
    {
        public EncodedLiteral() { Mode = LiteralMode.Encode; }
    }

    public class LayoutsPageBase : Page
    {
        public virtual string PageToRedirectOnCancel { get { return null; } }
    }

    /// <summary>Edits one field of the list ListId in the web of SPContext.Current.</summary>
    public class BaseFieldControl : Control, INamingContainer
    {
        public BaseFieldControl() { IsValid = true; }

        public string FieldName { get; set; }
        public Guid ListId { get; set; }
        public SPControlMode ControlMode { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public virtual object Value { get; set; }
        public SPField Field { get { return SPContext.Current.Web.Lists[ListId].Fields.GetFieldByInternalName(FieldName); } }
        /// <summary>A new item's value is the field's default.</summary>
        public object ItemFieldValue { get { return Field.DefaultValue; } }
        protected TemplateContainer TemplateContainer { get; private set; }
        protected virtual string DefaultTemplateName { get { return null; } }

        public virtual void Validate()
        {
            if (ControlMode == SPControlMode.Display)
                return;
            object value = Value;
            if (Field.Required && (value == null || value.ToString().Length == 0))
            {
                IsValid = false;
                ErrorMessage = SPResource.GetString("MissingRequiredField");
                return;
            }
            try
            {
                Field.GetValidatedString(value);
            }
            catch (SPFieldValidationException ex)
            {
                IsValid = false;
                ErrorMessage = ex.Message;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            if (!Page.IsPostBack && ControlMode != SPControlMode.Display && ItemFieldValue != null)
                Value = ItemFieldValue;
        }

        protected override void CreateChildControls()
        {
            foreach (string file in Directory.GetFiles(Context.Server.MapPath("~/_controltemplates"), "*.ascx"))
            {
                Control templates = Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
                RenderingTemplate template = templates.FindControl(DefaultTemplateName) as RenderingTemplate;
                if (template != null)
                {
                    TemplateContainer = new TemplateContainer();
                    template.Template.InstantiateIn(TemplateContainer);
                    Controls.Add(TemplateContainer);
                    return;
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid)
                writer.Write("<span class=\"ms-formvalidation\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
        }
    }
}
