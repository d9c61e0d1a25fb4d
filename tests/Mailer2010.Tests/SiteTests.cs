/*
 * End-to-end tests against the example WebForms site. The Site fixture runs the start script with
 * its own data folder and fixed ports, then waits until the home page answers. It sends raw GET
 * and POST requests without following redirects, so the tests can check 302 responses and their
 * Location header. It also copies a page's inputs into a form to post back. The tests fill in the
 * new-item form, check its validation messages, count the stored mails and exercise the settings
 * page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace de.solrevik.rz.campus.labs.Mailer2010.Tests
{
    /// <summary>The example site, started and stopped with the README's start script.</summary>
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// script is found in the constructor; folder is a fresh temp directory passed to the
        /// script as SITE_DIR.
        /// </summary>
        private readonly string script, folder = Path.Combine(Path.GetTempPath(), "mailer-site-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Redirects are not followed, so a 302 Found and its Location reach the test. The port
        /// must match the PORT given to the script in Run.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8091"), Timeout = TimeSpan.FromSeconds(120)
        };

        public Site()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until some parent contains
            // examples/Site/start.sh. The trailing slash is trimmed so that GetDirectoryName moves
            // up one level each time.
            while (!File.Exists(Path.Combine(root, "examples", "Site", "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            script = Path.Combine(root, "examples", "Site", "start.sh");
            // An empty argument starts the site; Dispose passes " stop".
            Run("");
            // Polls once a second, up to 60 times; a refused connection counts as status 0 and
            // keeps the loop going.
            for (int i = 0; Request("/", null).Item1 != HttpStatusCode.OK; i++)
            {
                Assert.True(i < 60, "the site did not start");
                Thread.Sleep(1000);
            }
        }

        public Tuple<HttpStatusCode, string, Uri> Request(string path, Dictionary<string, string> form)
        {
            try
            {
                // The calls block on .Result, so a failed connection arrives wrapped in an
                // AggregateException.
                HttpResponseMessage response = form == null ? client.GetAsync(path).Result : client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
                return Tuple.Create(response.StatusCode, response.Content.ReadAsStringAsync().Result, response.Headers.Location);
            }
            catch (AggregateException)
            {
                // Status 0 with an empty body and no Location stands for no response at all.
                return Tuple.Create((HttpStatusCode)0, "", (Uri)null);
            }
        }

        /// <summary>The page's hidden and text inputs, with the button to press.</summary>
        public static Dictionary<string, string> Form(string page, string button, string value)
        {
            // Keeps only hidden and text inputs, keyed by name, with values HTML-decoded so state
            // fields post back as the page sent them. Check boxes are not collected, so tests set
            // them by name. An input without a value gets "", and a repeated name makes
            // ToDictionary throw.
            Dictionary<string, string> form = Regex.Matches(page, "<input[^>]*type=\"(?:hidden|text)\"[^>]*>").Cast<Match>().ToDictionary(
                input => Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value,
                input => WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value));
            // Adds the pressed button's name and value, which is how WebForms tells which button
            // raised the postback.
            form[button] = value;
            return form;
        }

        /// <summary>
        /// Counts the mails stored in the maildir's "new" folder; Directory.GetFiles throws if that
        /// folder does not exist yet.
        /// </summary>
        public int Mails() { return Directory.GetFiles(Path.Combine(folder, "mails", "new")).Length; }

        private void Run(string arguments)
        {
            // The arguments are appended to the script path unquoted, so they must begin with a
            // space.
            ProcessStartInfo start = new ProcessStartInfo("bash", script + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["SITE_DIR"] = folder;
            start.EnvironmentVariables["PORT"] = "8091";
            start.EnvironmentVariables["FASTCGI_PORT"] = "9091";
            // Waits only until the script itself exits.
            Process.Start(start).WaitForExit();
        }

        public void Dispose()
        {
            Run(" stop");
            Directory.Delete(folder, true);
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site site;

        public SiteTests(Site site) { this.site = site; }

        [Fact]
        public void TheNewItemFormChecksItsFieldsAndSendsTheMail()
        {
            string page = site.Request("/", null).Item2;
            // The new-item form opens with From filled in with alice's address.
            Assert.Contains("value=\"alice@example.org\" name=\"MailFrom$ctl00$FromBox\"", page);
            Assert.Contains(">Students</td><td>(2)</label>", page);
            Assert.Contains("z.B. max.mustermann@example.org", page);

            Dictionary<string, string> form = Site.Form(page, "Save", "Save");
            form["Title"] = "Hallo";
            // Posting only a title trips the required-field check, with the message given by the
            // stub's SPResource.
            page = site.Request("/Default.aspx", form).Item2;
            Assert.Contains("You must specify a value for this required field.", page);

            form = Site.Form(page, "Save", "Save");
            // The check box is set by name, since Site.Form does not collect check boxes.
            form["MailTo$ctl00$GroupSelector$2"] = "Tutors";
            form["MailCc$ctl00$CarbonCopy"] = "extern@example.org; nope";
            page = site.Request("/Default.aspx", form).Item2;
            Assert.Contains("Dieses Feld enth&#228;lt mindestens eine ung&#252;ltige E-Mailadresse.", page);
            // An invalid Cc address stops the save, so no mail is stored.
            Assert.Equal(0, site.Mails());

            form["MailCc$ctl00$CarbonCopy"] = "extern@example.org";
            // A valid post answers 302, and the listing then shows three sent mails, matching the
            // number of files in the mailbox.
            Assert.Equal(HttpStatusCode.Found, site.Request("/Default.aspx", form).Item1);
            page = site.Request("/", null).Item2;
            Assert.Contains("<td class=\"sent\">3</td><td class=\"errors\">0</td>", page);
            Assert.Equal(3, site.Mails());

            // Pressing Edit on the first listed item shows the message refusing changes.
            page = site.Request("/Default.aspx", Site.Form(page, "Edit1", "Edit")).Item2;
            Assert.Contains("Das &#196;ndern von Listeneintr&#228;gen wurde deaktiviert", page);
        }

        [Fact]
        public void TheSettingsPageKeepsTheListAndCancelGoesBack()
        {
            // The list ID is taken from the List={...} link on the home page.
            string id = Regex.Match(site.Request("/", null).Item2, @"List=\{([^}]*)\}").Groups[1].Value;
            string url = "/_layouts/Mailer2010/MailerSettings.aspx?List={" + id + "}";
            Tuple<HttpStatusCode, string, Uri> page = site.Request(url, null);
            Assert.Equal(HttpStatusCode.OK, page.Item1);
            Assert.Contains("id=\"listid\" type=\"hidden\" value=\"" + id + "\"", page.Item2);

            // Cancel redirects to listedit.aspx at the root, because the example site is at the
            // root.
            page = site.Request(url, Site.Form(page.Item2, "CancelBtn", "Abbrechen"));
            Assert.Equal(HttpStatusCode.Found, page.Item1);
            Assert.Equal("/_layouts/listedit.aspx?List={" + id + "}", page.Item3.OriginalString);

            // Without a List query value the settings page fails with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, site.Request("/_layouts/Mailer2010/MailerSettings.aspx", null).Item1);
        }
    }
}
