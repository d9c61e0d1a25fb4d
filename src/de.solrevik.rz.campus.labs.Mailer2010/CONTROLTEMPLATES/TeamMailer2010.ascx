<%@ Control Language="C#" AutoEventWireup="true" Inherits="de.solrevik.rz.campus.labs.Mailer2010.CONTROLTEMPLATES.TeamMailer2010" %>
<%@ Assembly Name="de.solrevik.rz.campus.labs.Mailer2010" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:RenderingTemplate ID="FromFieldTemplate" runat="server">
    <Template>
        <SharePoint:InputFormTextBox ID="FromBox" runat="server" CssClass="ms-long" />
    </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="GroupFieldTemplate" runat="server">
    <Template>
        <SharePoint:InputFormCheckBoxList ID="GroupSelector" runat="server" RepeatLayout="Table" />
    </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="CarbonCopyFieldControl" runat="server">
    <Template>
        <SharePoint:InputFormTextBox ID="CarbonCopy" runat="server" CssClass="ms-long" /><br />
        <span class="ms-formdescription"><asp:Literal ID="carbon_description" runat="server" /></span>
    </Template>
</SharePoint:RenderingTemplate>
