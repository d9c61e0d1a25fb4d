/*
 * Shows the current web's groups as a checkbox list and maps the ticked groups to and from a
 * multi-column field value. CreateChildControls finds the list in the control template and fills
 * it only on the first request, reading the groups with elevated rights. Value reads and sets the
 * ticked items through their group names, and Validate enforces a required field. Both the getter
 * and the setter of Value call EnsureChildControls first, so the list exists before it is used.
 */
namespace de.solrevik.rz.campus.labs.Mailer2010
{
    using System.Configuration;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using SPHelper;

    public class GroupFieldControl : BaseFieldControl
    {
        /// <summary>
        /// Found by the ID "GroupSelector" in the template and assigned only outside display mode
        /// when a field is bound.
        /// </summary>
        protected InputFormCheckBoxList GroupSelector;

        protected override string DefaultTemplateName
        {
            get
            {
                return "GroupFieldTemplate";
            }
        }

        public override void Validate()
        {
            // Checks are skipped in display mode and when the base has already flagged the control
            // invalid.
            if ((base.ControlMode != SPControlMode.Display) && base.IsValid)
            {
                base.Validate();
                // SelectedIndex is -1 when no box is ticked, so a required field with no group
                // chosen fails.
                if (base.Field.Required && (this.GroupSelector.SelectedIndex == -1))
                {
                    base.IsValid = false;
                    base.ErrorMessage = SPResource.GetString("MissingRequiredField");
                }
            }
        }

        public override object Value
        {
            get
            {
                this.EnsureChildControls();
                SPFieldMultiColumnValue groupNames = new SPFieldMultiColumnValue();
                for (int i = 0; i < this.GroupSelector.Items.Count; i++)
                {
                    if (this.GroupSelector.Items[i].Selected)
                    {
                        // Each item's value is the plain group name, so the stored value holds
                        // names without the counts shown.
                        groupNames.Add(this.GroupSelector.Items[i].Value);
                    }
                }
                return groupNames;
            }
            set
            {
                this.EnsureChildControls();
                this.GroupSelector.ClearSelection();
                SPFieldMultiColumnValue groupNames = (SPFieldMultiColumnValue)value;
                for (int i = 0; i < groupNames.Count; i++)
                {
                    // Names with no matching checkbox, such as a group that no longer exists, are
                    // skipped without error.
                    if (this.GroupSelector.Items.FindByValue(groupNames[i]) != null)
                    {
                        this.GroupSelector.Items.FindByValue(groupNames[i]).Selected = true;
                    }
                }
            }
        }

        protected override void CreateChildControls()
        {
            if (base.Field != null && base.ControlMode != SPControlMode.Display)
            {
                base.CreateChildControls();

                this.GroupSelector = (InputFormCheckBoxList)TemplateContainer.FindControl("GroupSelector");
                if (this.GroupSelector == null)
                    throw new ConfigurationErrorsException("Corrupted Controltemplate file.");
                // Items are added only on the first request, and on postback the list depends on
                // view state to keep them.
                if (!this.Page.IsPostBack)
                {
                    using (SPSite site = SPSecurityHelper.GetElevatedSite(SPContext.Current.Site))
                    using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
                    {
                        foreach (SPGroup group in web.Groups)
                        {
                            int count = group.Users.Count;
                            // The shown count leaves out the current user. A group with 5 users
                            // that includes the user is listed as (4). The elevated group's current
                            // user is the system account, so the caller's own web is asked.
                            if (SPContext.Current.Web.SiteGroups.GetByID(group.ID).ContainsCurrentUser)
                                count--;
                            // The text holds table-cell markup so the name and the count sit in
                            // separate cells, while the value stays the bare name.
                            ListItem item = new ListItem(group.Name + "</td><td>(" + count + ")", group.Name);
                            item.Attributes["class"] = "ms-RadioText";
                            this.GroupSelector.Items.Add(item);
                        }
                    }
                }
            }
        }
    }
}
