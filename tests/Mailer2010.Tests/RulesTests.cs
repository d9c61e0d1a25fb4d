using System;
using System.IO;
using System.Net;
using System.Web;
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
            Assert.Equal(new[] { "a@b.de", "c@d.org" }, " a@b.de ; ;c@d.org;".GetSemicolaSeparatedEntries());
            Assert.Empty(((object)null).GetSemicolaSeparatedEntries());
            Assert.Equal(new[] { "Team", "Board" }, ";#Team;#Board;#".GetValuesFrom());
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

            Assert.Equal("a@b", from.GetValidatedString("a@b"));
            Assert.Throws<SPFieldValidationException>(() => from.GetValidatedString("@b"));
            Assert.Equal("a@b.de; c@d.org", cc.GetValidatedString("a@b.de; c@d.org"));
            Assert.Equal("", cc.GetValidatedString(""));
            Assert.Throws<SPFieldValidationException>(() => cc.GetValidatedString("a@b.de; nope"));

            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                HttpContext.Current.Items["HttpHandlerSPWeb"] = list.ParentWeb;
                Assert.Equal("alice@example.org", from.DefaultValue);
                HttpContext.Current.Items["HttpHandlerSPWeb"] = Host.MailList(site, "nomail").ParentWeb;
                Assert.Equal("noreply@" + Dns.GetHostName(), from.DefaultValue);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
