/*
 * Test helpers that each test builds on. Host creates a fresh site collection with four mail
 * users, a user without an address and three groups, activates the feature, and adds mails as
 * alice the way a form would. SmtpServer runs aiosmtpd as an xUnit class fixture and hands back
 * the mails it stored. The assembly attribute turns off parallel test runs, because CreateSite
 * rewrites the mail settings of the one shared web application and SmtpServer binds a fixed port
 * from App.config.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace de.solrevik.rz.campus.labs.Mailer2010.Tests
{
    /// <summary>
    /// The host's part: a site collection with the feature activated, and the SMTP server.
    /// Groups: "Team" = bob, carol; "Board" = carol, dave, alice; "Owners" = owner. alice sends.
    /// </summary>
    internal static class Host
    {
        internal static SPSite CreateSite(string smtpServer, string url = "http://localhost/")
        {
            // Mail settings belong to the web application, not the site, so each call also changes
            // the SMTP server seen by sites created earlier. 65001 is the UTF-8 code page.
            SPWebApplication webApplication = SPWebService.ContentService.WebApplications[0];
            webApplication.UpdateMailSettings(smtpServer, "noreply@example.org", "noreply@example.org", 65001);
            // 1031 is the German locale and STS#0 the team site template; "owner" becomes the site
            // collection owner.
            SPSite site = webApplication.Sites.Add(url, "Campus", null, 1031, "STS#0", "owner", "Owner", "owner@example.org");
            SPWeb web = site.RootWeb;
            foreach (string name in new[] { "alice", "bob", "carol", "dave" })
                web.SiteUsers.Add(name, name + "@example.org", name, null);
            // A user with no e-mail address, used to test the fallback default of the From field.
            web.SiteUsers.Add("nomail", null, "nomail", null);
            AddGroup(web, "Team", "bob", "carol");
            AddGroup(web, "Board", "carol", "dave", "alice");
            // The receiver test expects this associated owner group to receive Administrator on
            // each sent item.
            web.AssociatedOwnerGroup = AddGroup(web, "Owners", "owner");
            web.Features.Add(new Guid("89c884ec-27f5-4cd9-9a02-d2ec0629d7b6"));
            return site;
        }

        private static SPGroup AddGroup(SPWeb web, string name, params string[] members)
        {
            // SiteGroups.Add returns nothing, so the new group, owned by "owner", is fetched back
            // by name before members are added.
            web.SiteGroups.Add(name, web.SiteUsers["owner"], null, null);
            SPGroup group = web.SiteGroups[name];
            foreach (string member in members)
                group.AddUser(web.SiteUsers[member]);
            web.RoleAssignments.Add(new SPRoleAssignment(group));
            return group;
        }

        /// <summary>The mail list, as the user sees it.</summary>
        internal static SPList MailList(SPSite site, string user)
        {
            // Opening the site with the user's token makes the list, and any item added through
            // it, act as that user.
            SPSite userSite = new SPSite(site.ID, site.RootWeb.SiteUsers[user].UserToken);
            return userSite.OpenWeb().Lists["SPN_EMailGroup"];
        }

        /// <summary>Adds a mail as alice, as a form would.</summary>
        internal static SPListItem Send(SPSite site, string contentType, string groups, string cc, string body)
        {
            SPList list = MailList(site, "alice");
            SPListItem item = list.Items.Add();
            item["ContentTypeId"] = list.ContentTypes[contentType].Id.ToString();
            item["Title"] = "Hello";
            item["MailTo"] = groups;
            item["MailCc"] = cc;
            // Only the HTML content type takes its body in MailBodyHTML; any other type name
            // writes MailBodyText.
            item[contentType == "E-Mail HTML" ? "MailBodyHTML" : "MailBodyText"] = body;
            item["MailPriority"] = "Hoch";
            item.Update();
            // The item is read again so the caller sees the values and permissions set while
            // Update ran, such as MailsSent and MailLog.
            return list.GetItemById(item.ID);
        }
    }

    /// <summary>aiosmtpd on the port of App.config, storing each mail as a file.</summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// A fresh temp folder for each fixture instance; aiosmtpd's Mailbox handler writes a
        /// maildir there.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mailer-tests-" + Guid.NewGuid().ToString("N"));

        public SmtpServer()
        {
            // The port comes from the smtp network section of App.config, so the server listens on
            // the port configured there.
            int port = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port;
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + folder) { UseShellExecute = false });
            // Tries a TCP connection up to 100 times, 100 ms apart (about 10 seconds), and returns
            // as soon as one succeeds; otherwise the constructor throws.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("aiosmtpd did not start");
        }

        /// <summary>The mails received since the last call: headers, a blank line, the decoded body.</summary>
        public string[] TakeMails()
        {
            // The maildir puts delivered mails in its "new" subfolder, which does not exist until
            // the first mail arrives, so no folder means no mails.
            string box = Path.Combine(folder, "new");
            if (!Directory.Exists(box))
                return new string[0];
            string[] files = Directory.GetFiles(box);
            string[] mails = files.Select(File.ReadAllText).Select(mail =>
            {
                // The body starts after the first blank line; with "\n\n" at index 120 the body
                // starts at 122.
                int body = mail.IndexOf("\n\n") + 2;
                // Only base64 bodies are decoded, as UTF-8, so tests can search their text; other
                // mails are returned as stored.
                return !mail.Substring(0, body).Contains("Content-Transfer-Encoding: base64") ? mail
                    : mail.Substring(0, body) + Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(body)));
            }).ToArray();
            // Only the files listed earlier are deleted, so a mail that arrives while reading is
            // kept for the next call.
            foreach (string file in files)
                File.Delete(file);
            return mails;
        }

        public void Dispose()
        {
            // The process is stopped before its folder is deleted recursively.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
