<%@ Page Language="C#" AutoEventWireup="true" Inherits="de.solrevik.rz.campus.labs.Mailer2010.Layouts.Mailer2010.MailerSettings" %>
<%@ Assembly Name="de.solrevik.rz.campus.labs.Mailer2010" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<script runat="server">
    protected void CancelBtn_Click(object sender, EventArgs e)
    {
        Response.Redirect(PageToRedirectOnCancel);
    }
</script>
<html>
<head><title><asp:Literal runat="server" Text="<%$Resources:Mailer,BCSettings%>" /></title></head>
<body>
    <form runat="server">
        <h2><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="<%$Resources:Mailer,BCSettings%>" /></h2>
        <fieldset>
            <legend><asp:Literal runat="server" Text="<%$Resources:Mailer,FormatFieldDN%>" /></legend>
            <SharePoint:InputFormRadioButton ID="InputFormRadioButton1" runat="server" GroupName="Format" Checked="true" Text="<%$Resources:Mailer,CTName_HTML%>" />
            <SharePoint:InputFormRadioButton ID="InputFormRadioButton2" runat="server" GroupName="Format" Text="<%$Resources:Mailer,CTName_Text%>" />
        </fieldset>
        <input type="hidden" id="listid" runat="server" />
        <asp:Button ID="SubmitBtn" runat="server" Text="<%$Resources:Mailer,MailBtn_Send%>" />
        <asp:Button ID="CancelBtn" runat="server" Text="<%$Resources:Mailer,MailBtn_Cancel%>" OnClick="CancelBtn_Click" CausesValidation="false" />
    </form>
</body>
</html>
