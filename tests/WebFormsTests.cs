/*
 * Exercises the WebForms portal both over HTTP, through a cookie-keeping Site, and in-process, by
 * calling Helper, DBHelper and PageSecurity directly against the same database. Each test inserts
 * the rows it needs with Db.Insert, which gives back the new row's id. It then drives a page or
 * calls a method and reads the affected columns back. PortalUser seeds portal users with hashed
 * passwords and role memberships for the sign-in and page security tests, and Unique supplies
 * names that do not collide between runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Portal.Tests
{
    public class WebFormsTests
    {
        /// <summary>Puts a portal user (users_users, password as Helper.Encrypt keeps it) in, in the roles, and gives back their uid.</summary>
        public static int PortalUser(string userName, string password, params string[] roles)
        {
            // The stored password is the MD5 hash of the UTF-8 password, written as uppercase hex
            // without dashes, so every password becomes 32 characters. The sign-in test relies on
            // this form.
            int uid = Db.Insert("insert into users_users (username, password, displayname) values (@p0, @p1, @p2)",
                userName, BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", ""), "Name " + userName);
            foreach (var role in roles)
                Db.Scalar("insert into users_usersinroles (uid, rolename) values (@p0, @p1)", uid, role);
            return uid;
        }

        private static string Unique()
        {
            // Takes the first ten hex digits of a GUID after a w, so each call gives an
            // 11-character name.
            return "w" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void PortalSignInReturnsToThePageAskedForAndAWrongPasswordShowsTheFormAgain()
        {
            var name = Unique();
            PortalUser(name, "pw");
            using (var site = new Site())
            {
                // A wrong password gets the login form back with status 200 and the expected error
                // text, not a redirect.
                var wrong = site.PortalSignIn(name, "nope");
                Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
                Assert.Contains("用户名或密码错误", wrong.Content.ReadAsStringAsync().Result);

                // The right password redirects with 302 to the ReturnUrl. PortalSignIn URL-encodes
                // that ReturnUrl into the query, and it comes back decoded in Location.
                var right = site.PortalSignIn(name, "pw", "/portal/click.aspx?t=none");
                Assert.Equal(HttpStatusCode.Found, right.StatusCode);
                Assert.Equal("/portal/click.aspx?t=none", right.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ClickCountsOfATopicANewsItemAndADocumentGoUpByOne()
        {
            // The inserts leave click to its column default; one visit to each item must bring it
            // to 1.
            int post = Db.Insert("insert into portal_forums_post (smallid, title, senderid) values (0, 'topic', 0)");
            int news = Db.Insert("insert into portal_news (moduleid, title) values (0, 'news')");
            int doc = Db.Insert("insert into Portal_Documents (moduleid, title) values (0, 'doc')");
            using (var site = new Site())
            {
                site.Page("portal/click.aspx?id=" + post);
                site.Page("portal/click.aspx?t=news&id=" + news);
                // Documents are addressed by their item id with a docid_ prefix, unlike topics and
                // news.
                site.Page("portal/click.aspx?t=doc&id=docid_" + doc);
            }
            Assert.Equal(1, Db.Scalar("select click from portal_forums_post where id = @p0", post));
            Assert.Equal(1, Db.Scalar("select click from portal_news where itemid = @p0", news));
            Assert.Equal(1, Db.Scalar("select click from Portal_Documents where itemid = @p0", doc));
        }

        [Fact]
        public void SetReadMarksTheAuditMessageRead()
        {
            int log = Db.Insert("insert into portal_page_audit_log (itemid, treeid) values (1, 1)");
            using (var site = new Site())
                site.Page("portal/appform_setread.aspx?id=" + log);
            Assert.Equal(1, Db.Scalar("select isread from portal_page_audit_log where id = @p0", log));
        }

        [Fact]
        public void BinnServesADocumentAndAPhotosThumbnailAndOriginal()
        {
            var guid = Guid.NewGuid().ToString();
            // The docs bytes read back as the text PLAN that the later assertion expects. The guid
            // must be sent together with the id to get the document.
            int doc = Db.Insert("insert into portal_pagedoc (treeid, mid, guid, filename, contenttype, length, docs) values (1, 1, @p0, 'plan.txt', 'text/plain', 4, @p1)",
                guid, new byte[] { 80, 76, 65, 78 });
            int photo = Db.Insert("insert into portal_pageimage (treeid, mid, filename, contenttype, length, imagedata, imagethumdata) values (1, 1, 'a.png', 'image/png', 3, @p0, @p1)",
                new byte[] { 1, 2, 3 }, new byte[] { 9 });
            using (var site = new Site())
            {
                var document = site.Get("portal/binn.ashx?id=" + doc + "&guid=" + guid);
                Assert.Equal("text/plain", document.Content.Headers.ContentType.MediaType);
                Assert.Contains("plan.txt", document.Content.Headers.ContentDisposition.ToString());
                Assert.Equal("PLAN", document.Content.ReadAsStringAsync().Result);
                // types=s serves the thumbnail column and types=o serves the original image
                // column.
                Assert.Equal(new byte[] { 9 }, site.Get("portal/binn.ashx?types=s&id=" + photo).Content.ReadAsByteArrayAsync().Result);
                Assert.Equal(new byte[] { 1, 2, 3 }, site.Get("portal/binn.ashx?types=o&id=" + photo).Content.ReadAsByteArrayAsync().Result);
            }
        }

        [Fact]
        public void PrepareSqlAndPaginationGiveOnePageOfTheNumberedRows()
        {
            int tree = Db.Insert("insert into portal_pages (tabid, pagename) values (0, 'paging')");
            for (int i = 0; i < 5; i++)
                Db.Insert("insert into portal_pageform (treeid, mid, title) values (@p0, 0, @p1)", tree, "form" + i);
            int count = 5;
            // Rows are numbered newest first, so form4 through form0 get rowindex 1 to 5. Asking
            // for page 2 of two rows (both arguments are 2) keeps rowindex 3 and 4, which are
            // form2 and form1.
            var sql = Zalvatro.Web.Helper.PrepareSql("select *, row_number() over (order by id desc) as rowindex from portal_pageform where treeid=" + tree, 2, 2, ref count);
            var rows = DBHelper.Instance.ExeDataSet(sql).Tables[0].Rows.Cast<DataRow>().Select(r => r["title"].ToString()).ToArray();
            Assert.Equal(new[] { "form2", "form1" }, rows);

            // Five rows at two per page make three pages. Current page 2 gets no link and there is
            // no page 4. Page 3 is linked by appending currentpage to the given query prefix.
            var links = Zalvatro.Web.Helper.Pagination(count, 2, 2, "?treeid=1&");
            Assert.Contains("href=\"?treeid=1&currentpage=3\"", links);
            Assert.DoesNotContain("currentpage=2\"", links);
            Assert.DoesNotContain("currentpage=4", links);
        }

        [Fact]
        public void PageSecurityGivesATabsRightsToTheUsersOfItsRolesOnly()
        {
            var role = Unique();
            // Read roles are the role and the role with r appended, separated by a semicolon;
            // write roles are the role alone, and design roles are empty.
            int tab = Db.Insert("insert into portal_tabs (tabname, readroles, writeroles, designroles) values ('secured', @p0, @p1, '')", role + ";" + role + "r", role);
            int writer = PortalUser(Unique(), "pw", role);
            int reader = PortalUser(Unique(), "pw", role + "r");
            int other = PortalUser(Unique(), "pw");
            int admin = PortalUser(Unique(), "pw", PageSecurity.AdminRole);

            // The writer's role is in both lists, so it may read and write. The reader's role is
            // only in read roles. The user without roles is in neither list, and here only the
            // admin role grants design rights.
            var w = new PageSecurity(tab, 0, 0, 0, 0, writer);
            Assert.True(w.MayReadTree && w.MayWriteTree && !w.MayDesignTree && !w.IsAdministrator);
            var r = new PageSecurity(tab, 0, 0, 0, 0, reader);
            Assert.True(r.MayReadTree && !r.MayWriteTree);
            var o = new PageSecurity(tab, 0, 0, 0, 0, other);
            Assert.False(o.MayReadTree || o.MayWriteTree);
            var a = new PageSecurity(tab, 0, 0, 0, 0, admin);
            Assert.True(a.IsAdministrator && a.MayDesignTree);
        }
    }
}
