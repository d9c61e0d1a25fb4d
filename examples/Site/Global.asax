<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<script runat="server">
    // The host's part: one site collection with users, groups and its owner group, the outbound
    // SMTP server, and the activated feature. Each request acts as the configured user.
    static Guid siteId;

    void Application_Start(object sender, EventArgs e)
    {
        SPWebApplication webApplication = SPWebService.ContentService.WebApplications[0];
        webApplication.UpdateMailSettings(ConfigurationManager.AppSettings["SmtpServer"], "noreply@example.org", "noreply@example.org", 65001);
        SPSite site = webApplication.Sites.Add("http://localhost/", "Campus Labs", null, 1031, "STS#0", "admin", "Admin", "admin@example.org");
        SPWeb web = site.RootWeb;
        foreach (string name in new[] { "alice", "bob", "carol", "dave" })
            web.SiteUsers.Add(name, name + "@example.org", name, null);
        string[][] groups = { new[] { "Owners", "admin" }, new[] { "Students", "alice", "bob", "carol" }, new[] { "Tutors", "carol", "dave" } };
        foreach (string[] group in groups)
        {
            web.SiteGroups.Add(group[0], web.SiteUsers["admin"], null, null);
            for (int i = 1; i < group.Length; i++)
                web.SiteGroups[group[0]].AddUser(web.SiteUsers[group[i]]);
            web.RoleAssignments.Add(new SPRoleAssignment(web.SiteGroups[group[0]]));
        }
        web.AssociatedOwnerGroup = web.SiteGroups["Owners"];
        web.Features.Add(new Guid("89c884ec-27f5-4cd9-9a02-d2ec0629d7b6"));
        siteId = site.ID;
    }

    void Application_BeginRequest(object sender, EventArgs e)
    {
        SPUser user = new SPSite(siteId).RootWeb.SiteUsers[ConfigurationManager.AppSettings["CurrentUser"]];
        Context.Items["HttpHandlerSPWeb"] = new SPSite(siteId, user.UserToken).OpenWeb();
    }
</script>
