/*
 * Tests for the rules behind the mail list. They cover the helpers that split semicolon and
 * multi-column text, the checks and defaults of the From and Cc fields, and where Cancel on the
 * settings page leads. Tests that need HttpContext.Current create one by hand and store a web
 * under the "HttpHandlerSPWeb" item key. They reset the context to null in a finally block, so a
 * failing assertion cannot leave it set for later tests.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.UI.HtmlControls;
using de.solrevik.rz.campus.labs.Mailer2010.Layouts.Mailer2010;
using de.solrevik.rz.campus.labs.Mailer2010.SPHelper;
using Microsoft.SharePoint;
using Xunit;

namespace de.solrevik.rz.campus.labs.Mailer2010.Tests
{
    /// <summary>The rules that the mail list's values and fields follow.</summary>
    public class RulesTests
    {
        [Fact]
        public void ValuesAreParsedFromMultiColumnAndSemicolonText()
        {
            // Entries are trimmed, and empty ones, such as the blank between two semicolons or
            // after the last one, are dropped; null gives an empty result.
            Assert.Equal(new[] { "a@b.de", "c@d.org" }, " a@b.de ; ;c@d.org;".GetSemicolaSeparatedEntries());
            Assert.Empty(((object)null).GetSemicolaSeparatedEntries());
            // Multi-column text separates its values with ";#" and also starts and ends with it.
            Assert.Equal(new[] { "Team", "Board" }, ";#Team;#Board;#".GetValuesFrom());
            // Text without ";#" is rejected by SPFieldMultiColumnValue, yet both helpers below
            // return an empty sequence for it instead of throwing.
            Assert.Throws<ArgumentException>(() => new SPFieldMultiColumnValue("Team;Board"));
            Assert.Empty("Team;Board".GetValuesFrom());
            Assert.Empty(SPListHelper.GetValues("Team;Board"));
        }

        [Fact]
        public void FromAndCcFieldsCheckTheirAddresses()
        {
            SPSite site = Host.CreateSite(null);
            SPList list = Host.MailList(site, "alice");
            SPField from = list.Fields.GetFieldByInternalName("MailFrom");
            SPField cc = list.Fields.GetFieldByInternalName("MailCc");

            // From holds one address and rejects text with no local part, as well as null.
            Assert.Equal("a@b", from.GetValidatedString("a@b"));
            Assert.Throws<SPFieldValidationException>(() => from.GetValidatedString("@b"));
            Assert.Throws<SPFieldValidationException>(() => from.GetValidatedString(null));
            // Cc accepts a semicolon list of addresses and treats empty and null as an empty
            // string, but one bad entry fails the whole value.
            Assert.Equal("a@b.de; c@d.org", cc.GetValidatedString("a@b.de; c@d.org"));
            Assert.Equal("", cc.GetValidatedString(""));
            Assert.Equal("", cc.GetValidatedString(null));
            Assert.Throws<SPFieldValidationException>(() => cc.GetValidatedString("a@b.de; nope"));

            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                HttpContext.Current.Items["HttpHandlerSPWeb"] = list.ParentWeb;
                // With alice's web current, the From default is her address. With the web of
                // nomail, who has none, it falls back to noreply at this machine's host name.
                Assert.Equal("alice@example.org", from.DefaultValue);
                HttpContext.Current.Items["HttpHandlerSPWeb"] = Host.MailList(site, "nomail").ParentWeb;
                Assert.Equal("noreply@" + Dns.GetHostName(), from.DefaultValue);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void CancelOnTheSettingsPageGoesBackToTheListsOwnSite()
        {
            SPList list = Host.MailList(Host.CreateSite(null, "http://localhost/sites/team/"), "alice");
            // Settings sets the hidden list ID directly, so the page can be tested without running
            // its page events.
            Settings settings = new Settings(list.ID.ToString());
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/sites/team/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                HttpContext.Current.Items["HttpHandlerSPWeb"] = list.ParentWeb;
                // The cancel target keeps the list's own site path /sites/team/ in front of
                // _layouts.
                Assert.Equal("/sites/team/_layouts/listedit.aspx?List={" + list.ID + "}", settings.PageToRedirectOnCancel);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The settings page after OnPreRender has kept the list's ID.</summary>
        private class Settings : MailerSettings
        {
            /// <summary>
            /// listid is assigned here as a field of MailerSettings.
            /// </summary>
            public Settings(string listId) { listid = new HtmlInputHidden { Value = listId }; }
        }
    }
}
