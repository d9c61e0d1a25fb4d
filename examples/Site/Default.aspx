<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
    // The host's list pages for SPN_EMailGroup: the new-item form and the list of items.
    SPList list;

    void Page_Init(object sender, EventArgs e)
    {
        list = SPContext.Current.Web.Lists["SPN_EMailGroup"];
        foreach (SPContentType contentType in list.ContentTypes)
            ContentType.Items.Add(contentType.Name);
        foreach (SPField field in list.Fields.Where(f => f.ShowInNewForm))
        {
            Control input = field.FieldRenderingControl;
            if (input != null)
            {
                ((BaseFieldControl)input).ListId = list.ID;
                ((BaseFieldControl)input).ControlMode = SPControlMode.New;
            }
            else if (field is SPFieldChoice)
            {
                DropDownList choice = new DropDownList();
                foreach (string value in ((SPFieldChoice)field).Choices)
                    choice.Items.Add(value);
                choice.SelectedValue = field.DefaultValue;
                input = choice;
            }
            else
                input = new TextBox { TextMode = field.TypeAsString == "Note" ? TextBoxMode.MultiLine : TextBoxMode.SingleLine };
            input.ID = field.InternalName;
            Fields.Controls.Add(new LiteralControl("<tr><td>" + HttpUtility.HtmlEncode(field.Title) + (field.Required ? " *" : "") + "</td><td>"));
            Fields.Controls.Add(input);
            Fields.Controls.Add(new LiteralControl("</td></tr>"));
        }
        foreach (SPListItem item in list.Items)
        {
            Button edit = new Button { ID = "Edit" + item.ID, Text = "Edit", CommandArgument = item.ID.ToString() };
            edit.Click += Edit_Click;
            string permissions = string.Join("<br/>", item.RoleAssignments.Cast<SPRoleAssignment>().Select(a =>
                HttpUtility.HtmlEncode(a.Member.Name + ": " + string.Join(", ", a.RoleDefinitionBindings.Select(d => d.Name)))));
            Items.Controls.Add(new LiteralControl("<tr><td>" + string.Join("</td><td>", new[] { item["Title"], item["MailTo"], item["MailCc"] }
                .Select(v => HttpUtility.HtmlEncode(v))) + "</td><td><pre>" + HttpUtility.HtmlEncode(item["MailLog"]) + "</pre></td><td class=\"sent\">"
                + item["MailsSent"] + "</td><td class=\"errors\">" + item["MailsWithError"] + "</td><td>" + permissions + "</td><td>"));
            Items.Controls.Add(edit);
            Items.Controls.Add(new LiteralControl("</td></tr>"));
        }
        Settings.NavigateUrl = "/_layouts/Mailer2010/MailerSettings.aspx?List={" + list.ID + "}";
    }

    void Save_Click(object sender, EventArgs e)
    {
        BaseFieldControl[] fieldControls = Fields.Controls.OfType<BaseFieldControl>().ToArray();
        foreach (BaseFieldControl fieldControl in fieldControls)
            fieldControl.Validate();
        if (fieldControls.Any(c => !c.IsValid))
            return;
        SPListItem item = list.Items.Add();
        item["ContentTypeId"] = list.ContentTypes[ContentType.SelectedValue].Id.ToString();
        foreach (Control input in Fields.Controls)
        {
            if (input is BaseFieldControl)
                item[input.ID] = ((BaseFieldControl)input).Value;
            else if (input is ITextControl && !(input is LiteralControl))
                item[input.ID] = ((ITextControl)input).Text;
        }
        item.Update();
        Response.Redirect("Default.aspx");
    }

    void Edit_Click(object sender, EventArgs e)
    {
        try
        {
            list.GetItemById(int.Parse(((Button)sender).CommandArgument)).Update();
        }
        catch (SPException ex)
        {
            Message.Text = ex.Message;
        }
    }
</script>
<html>
<head><title>SPN_EMailGroup</title></head>
<body>
    <form runat="server">
        <h2>SPN_EMailGroup</h2>
        <table>
            <tr><td>Content Type</td><td><asp:DropDownList ID="ContentType" runat="server" /></td></tr>
            <asp:PlaceHolder ID="Fields" runat="server" />
        </table>
        <asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" />
        <p class="message"><asp:Literal ID="Message" runat="server" Mode="Encode" /></p>
        <table border="1">
            <tr><th>Title</th><th>To</th><th>Cc</th><th>Log</th><th>Sent</th><th>Errors</th><th>Permissions</th><th></th></tr>
            <asp:PlaceHolder ID="Items" runat="server" />
        </table>
        <asp:HyperLink ID="Settings" runat="server" Text="Mailer settings" />
    </form>
</body>
</html>
