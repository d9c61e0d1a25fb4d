/*
 * xUnit tests that add items to the mail list through Host.Send and check what happens when each
 * item is saved. The checks cover the mails that reach the SmtpServer fixture, the counts and log
 * written back to the item, the item's permissions, and the refusal of later edits. One SmtpServer
 * instance is shared by every test in the class, so its mailbox has to be emptied before each
 * test.
 */
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace de.solrevik.rz.campus.labs.Mailer2010.Tests
{
    public class GroupMailerEventReceiverTests : IClassFixture<SmtpServer>
    {
        private readonly SmtpServer smtp;

        public GroupMailerEventReceiverTests(SmtpServer smtp)
        {
            this.smtp = smtp;
            // Empties the shared mailbox of mails left by earlier tests, so TakeMails in a test
            // returns only the mails that test caused.
            smtp.TakeMails();
        }

        [Fact]
        public void AddingAMailSendsOneMailToEachMemberAndCcAddress()
        {
            SPSite site = Host.CreateSite("127.0.0.1");
            // NoGroup matches none of the groups Host creates (Team, Board, Owners), so only Team
            // and Board can add recipients.
            SPListItem item = Host.Send(site, "E-Mail HTML", ";#Team;#Board;#NoGroup;#", "extern@example.org", "<p>Hi</p>");

            string[] mails = smtp.TakeMails();
            // alice sends and is in Board: she gets no copy.
            string[] to = { "bob@example.org", "carol@example.org", "dave@example.org", "extern@example.org" };
            // Reads each mail's first "To: " header and sorts the addresses. Team (bob, carol)
            // plus Board (carol, dave, alice), without the sender alice and with carol counted
            // once, gives bob, carol and dave. Adding the Cc address makes the four recipients
            // that MailsSent reports.
            Assert.Equal(to, mails.Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Substring(4).Trim()).OrderBy(a => a));
            Assert.All(mails, m =>
            {
                Assert.Contains("From: alice@example.org", m);
                Assert.Contains("Subject: Hello", m);
                Assert.Contains("text/html", m);
                // Host.Send always sets the priority to "Hoch", which must come out as this
                // header.
                Assert.Contains("X-Priority: 1", m);
                // The link uses the site URL and the title "Campus" that Host.CreateSite gives the
                // site collection.
                Assert.Contains("<a href=\"http://localhost/\">Campus</a>", m);
                Assert.Contains("\"Team\", \"Board\" . Die E-Mailadressen", m);
            });
            Assert.Equal("4", item["MailsSent"]);
            Assert.Equal("0", item["MailsWithError"]);
            Assert.All(to, address => Assert.Contains(address, (string)item["MailLog"]));

            Host.Send(site, "E-Mail Text", ";#Team;#", null, "Hi");
            mails = smtp.TakeMails();
            // Team alone with no Cc means bob and carol, so two mails.
            Assert.Equal(2, mails.Length);
            Assert.All(mails, m => Assert.Contains("text/plain", m));
        }

        [Fact]
        public void WithoutAWorkingSmtpServerTheLogTellsWhy()
        {
            // CreateSite(null) sets no SMTP server on the web application.
            SPListItem item = Host.Send(Host.CreateSite(null), "E-Mail Text", ";#Team;#", null, "Hi");
            Assert.StartsWith("No SMTP server found", (string)item["MailLog"]);
            Assert.Equal("0", item["MailsSent"]);

            // Nothing listens on this loopback address.
            item = Host.Send(Host.CreateSite("127.0.0.2"), "E-Mail Text", ";#Team;#", "extern@example.org", "Hi");
            // Team's bob and carol plus the Cc address make the three failed sends counted in
            // MailsWithError.
            Assert.StartsWith("Von 3 E-Mail(s) konnten nicht versendet werden. bob@example.org, carol@example.org, extern@example.org", (string)item["MailLog"]);
            Assert.Equal("0", item["MailsSent"]);
            Assert.Equal("3", item["MailsWithError"]);
            Assert.Empty(smtp.TakeMails());
        }

        [Fact]
        public void TheSentItemCanBeReadByTheGroupsAndIsOwnedByTheSenderAndTheOwners()
        {
            SPListItem item = Host.Send(Host.CreateSite("127.0.0.1"), "E-Mail Text", ";#Team;#Board;#", null, "Hi");

            Assert.True(item.HasUniqueRoleAssignments);
            // The expected order is the two selected groups as readers, then the sender and the
            // Owners group (the web's associated owner group) as administrators.
            Assert.Equal(new[] { "Team:Reader", "Board:Reader", "alice:Administrator", "Owners:Administrator" },
                item.RoleAssignments.Select(a => a.Member.Name + ":" + string.Join(",", a.RoleDefinitionBindings.Select(d => d.Name))));
        }

        [Fact]
        public void ASentItemCannotBeChanged()
        {
            SPSite site = Host.CreateSite("127.0.0.1");
            SPListItem item = Host.Send(site, "E-Mail Text", ";#Team;#", null, "Hi");

            item["Title"] = "Changed";
            SPException refused = Assert.Throws<SPException>(() => item.Update());
            Assert.Equal("Das Ändern von Listeneinträgen wurde deaktiviert", refused.Message);
            // Reading the item again through alice's view of the list shows the stored title is
            // still the one Host.Send set.
            Assert.Equal("Hello", Host.MailList(site, "alice").GetItemById(item.ID)["Title"]);
        }
    }
}
