/*
 * Drives the settings pages of the running site over HTTP as a signed-in back-office user and
 * checks the Settings, Logs and Meeting tables directly through Db. Each test signs in a fresh
 * user, seeds its own uniquely named row, fetches or posts a page, then reads the stored value
 * back with Value. Posts rely on Site.Post fetching the form page first for its anti-forgery
 * token.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// The user is active with password pw and no permissions; the later page fetches need this
        /// sign-in to work, because Page asserts a success status and Site does not follow
        /// redirects.
        /// </summary>
        private static Site SignedIn()
        {
            var site = new Site();
            site.SignIn(Site.NewUser("pw", true), "pw");
            return site;
        }

        private static string NewSetting(string value)
        {
            // A GUID suffix keeps each seeded name distinct, so the insert cannot clash and
            // lookups by name find only this test's row.
            var name = "S" + Guid.NewGuid().ToString("N");
            Db.Insert("insert into Settings (Name, Value) values (@p0, @p1)", name, value);
            return name;
        }

        private static string Value(string name)
        {
            return (string)Db.Scalar("select Value from Settings where Name = @p0", name);
        }

        [Fact]
        public void SavingTheSettingsStoresEachPostedValue()
        {
            using (var site = SignedIn())
            {
                var name = NewSetting("old");
                var page = site.Page("Setting");
                Assert.DoesNotContain("name=\"EMAIL_PASSWORD\"", page);
                // Builds a flat name, value, name, value array for Site.Fields from every text
                // input. Only the seeded setting gets the value new. The other values are
                // HTML-decoded, so form encoding posts them back as stored: a value rendered as
                // &amp;amp; is sent back as &amp;.
                var fields = Regex.Matches(page, "<input type=\"text\" name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                    .SelectMany(m => new[] { m.Groups[1].Value, m.Groups[1].Value == name ? "new" : WebUtility.HtmlDecode(m.Groups[2].Value) }).ToArray();
                Assert.Contains(name, fields);
                var response = site.Post("Setting", Site.Fields(fields));
                // A successful save answers with a redirect to the site root, which is checked
                // rather than followed.
                Assert.Equal("/", response.Headers.Location.ToString());
                Assert.Equal("new", Value(name));
            }
        }

        [Fact]
        public void SavingATemplateStoresItAndLogsIt()
        {
            using (var site = SignedIn())
            {
                var name = NewSetting("<p>old</p>");
                Assert.Contains("&lt;p&gt;old&lt;/p&gt;</textarea>", site.Page("Setting/EditTemplate/" + name));
                var response = site.Post("Setting/EditTemplate/" + name, Site.Fields("Name", name, "Value", "<p>new</p>"));
                Assert.Equal("/", response.Headers.Location.ToString());
                Assert.Equal("<p>new</p>", Value(name));
                // The log text must match exactly, including two spaces after the colon and a
                // trailing space.
                Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from Logs where Text = @p0", "Setting Saved : Name [" + name + "] value :  <p>new</p> ")));
            }
        }

        [Fact]
        public void TheSettingsAreForSignedInUsersAndTheMailPasswordIsNotLogged()
        {
            // Without a sign-in, each settings URL answers with a redirect, including those naming
            // the mail password.
            using (var anonymous = new Site())
                foreach (var url in new[] { "Setting", "Setting/View/EMAIL_PASSWORD", "Setting/EditTemplate/EMAIL_PASSWORD" })
                    Assert.Equal(HttpStatusCode.Redirect, anonymous.Get(url).StatusCode);
            using (var site = SignedIn())
            {
                var password = Value("EMAIL_PASSWORD");
                site.Post("Setting/EditTemplate/EMAIL_PASSWORD", Site.Fields("Name", "EMAIL_PASSWORD", "Value", password));
                // Counts log lines that mention EMAIL_PASSWORD followed by the stored password;
                // saving it unchanged must leave none.
                Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from Logs where Text like @p0", "%EMAIL_PASSWORD%" + password + "%")));
            }
        }

        [Fact]
        public void ViewShowsTheTemplateAsItsHtml()
        {
            using (var site = SignedIn())
            {
                var name = NewSetting("<b>bold</b>");
                var page = site.Page("Setting/View/" + name);
                Assert.Contains(name, page);
                Assert.Contains("<b>bold</b>", page);
            }
        }

        [Fact]
        public void ResetClearsTheFinalReportOfTheMeeting()
        {
            using (var site = SignedIn())
            {
                int id = Db.Meeting("Subject, finalcamaginId", "reset", 1000);
                // Reset answers with an empty body and sets the finalcamaginId seeded as 1000 to
                // NULL.
                Assert.Equal("", site.Page("Setting/Reset/" + id));
                Assert.Equal(DBNull.Value, Db.Scalar("select finalcamaginId from Meeting where Id = @p0", id));
            }
        }

        [Fact]
        public void ViewPatternShowsTheMeeting()
        {
            using (var site = SignedIn())
            {
                var subject = "M" + Guid.NewGuid().ToString("N");
                int id = Db.Meeting("Subject, Status, RecurringMeeting, RecurringFrequancy, SurvayLink", subject, "Sent", true, "WEEKLY", "http://127.0.0.1/s/1");
                var page = site.Page("Setting/ViewPattern/" + id);
                foreach (var text in new[] { subject, "Sent", DateTime.Now.Year.ToString(), "WEEKLY", "http://127.0.0.1/s/1" })
                    Assert.Contains(text, page);
            }
        }
    }
}
