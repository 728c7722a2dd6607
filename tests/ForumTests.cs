/*
 * Exercises the forum pages over HTTP against a board made for each test. xUnit builds a new
 * ForumTests per test, and the constructor inserts a role, three portal users, a category and a
 * board whose read and write roles are that role and whose master list holds only the master user.
 * Each test seeds topics and replies straight into the tables through Db, then signs a Site in
 * through As. It then checks the HTML, the redirect targets or the rows left behind. Every name
 * carries the random suffix, so text searched in a page belongs to this test's board.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    /// <summary>The forums (portal/forums.aspx, Forums_*.aspx) on a board of their own: its master, a member of its role, a reader without rights.</summary>
    public class ForumTests
    {
        /// <summary>
        /// Name prefix of the controls in the pages' main content, matching rendered ids such as
        /// ctl00_main_btnSend; posted fields need it for Web Forms to bind them to those controls.
        /// Forums_op.aspx fields are posted without it.
        /// </summary>
        private const string M = "ctl00$main$";
        /// <summary>
        /// Ten hex digits from a new Guid, shared by this instance's role, user names, category and
        /// board, so rows from other tests or earlier runs on the same database do not match the
        /// page checks.
        /// </summary>
        private readonly string name = "f" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Identity values returned by the constructor's inserts; tests build query strings and
        /// expected links from them.
        /// </summary>
        private readonly int big, board, master, member, reader;

        /// <summary>
        /// The order matters: the role exists before the member is made with it, and the board
        /// comes last because it needs the category and the master's id.
        /// </summary>
        public ForumTests()
        {
            Db.Insert("insert into users_roles (rolename) values (@p0)", name);
            // The suffix letters m, e and r are the ones As appends to sign in, all with the
            // password pw; only the member gets the role, as the third argument.
            master = WebFormsTests.PortalUser(name + "m", "pw");
            member = WebFormsTests.PortalUser(name + "e", "pw", name);
            reader = WebFormsTests.PortalUser(name + "r", "pw");
            big = Db.Insert("insert into portal_forums_big (bigname) values (@p0)", "大类" + name);
            // Both readroles and writeroles take @p4, the role name, so the member may read and
            // write while the reader may not; borderids holds the master's id and bordernames the
            // text the list page must show for the master.
            board = Db.Insert("insert into portal_forums_small (bigid, smallname, borderids, bordernames, readroles, writeroles) values (@p0, @p1, @p2, @p3, @p4, @p4)",
                big, "版块" + name, master.ToString(), "Name " + name + "m", name);
        }

        /// <summary>
        /// Returns a new Site signed in as the user named by the suffix plus the given letter,
        /// asserting that sign-in answers with a redirect (302 Found); null gives a signed-out
        /// Site. Callers dispose it through using.
        /// </summary>
        private Site As(string suffix)
        {
            var site = new Site();
            if (suffix != null)
                Assert.Equal(HttpStatusCode.Found, site.PortalSignIn(name + suffix, "pw").StatusCode);
            return site;
        }

        /// <summary>
        /// Inserts a topic on this board with the title also as its contents and returns its
        /// identity. Posttype 1 shows as a top post in the board test. Lastreply goes through
        /// DateTime.Parse, so it must be a form the current culture reads, such as the sortable s
        /// format.
        /// </summary>
        private int Topic(string title, int sender, int posttype = 0, string lastreply = "2026-01-01")
        {
            return Db.Insert("insert into portal_forums_post (smallid, title, contents, senderid, sendername, posttype, lastreplytime) values (@p0, @p1, @p1, @p2, 'x', @p3, @p4)",
                board, title, sender, posttype, DateTime.Parse(lastreply));
        }

        /// <summary>
        /// Inserts a reply to the topic on this board with a fixed title and author name and
        /// returns its replyid; it leaves the topic's replycount alone.
        /// </summary>
        private int Reply(int topic, int uid, string contents)
        {
            return Db.Insert("insert into portal_forums_reply (postid, smallid, title, contents, replyuid, replyname) values (@p0, @p1, 're', @p2, @p3, 'x')", topic, board, contents, uid);
        }

        /// <summary>
        /// Reads the response body by blocking on the task, since the tests run synchronously.
        /// </summary>
        private static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static int Count(string table, string where, params object[] args)
        {
            return Convert.ToInt32(Db.Scalar("select count(*) from " + table + " where " + where, args));
        }

        [Fact]
        public void IndexListsTheCategoryWithItsBoardsAndThePath()
        {
            // The member opens the category page by its bigid; it must show the home link, the
            // category name and a link to the board list followed directly by the board name.
            using (var site = As("e"))
            {
                var page = site.Page("portal/forums.aspx?bigid=" + big);
                Assert.Contains("<a href=forums.aspx>论坛首页</a>", page);
                Assert.Contains("大类" + name, page);
                Assert.Contains("Forums_List.aspx?smallid=" + board + "\">版块" + name, page);
            }
        }

        [Fact]
        public void BoardListsTopPostsMastersFolderIconsInOrderAndCountsTheClick()
        {
            // Three topics: a top post (posttype 1) by the master, and two member topics whose
            // last reply times, one long past and one now, decide the folder icon.
            Topic("top" + name, master, 1);
            int older = Topic("a" + name, member, 0, "2020-01-01");
            Topic("b" + name, member, 0, DateTime.Now.ToString("s"));
            using (var site = As("e"))
            {
                var url = "portal/Forums_List.aspx?smallid=" + board;
                var page = site.Page(url);
                // The top marker must sit in the cell right before the top topic's link, and the
                // master's display name from bordernames must also appear.
                Assert.Matches("\\[置顶\\]</td><td><a [^>]*>top" + name, page);
                Assert.Contains("Name " + name + "m", page);
                // Regex dot does not match a newline, so the icons and titles must share one line
                // of HTML, with the recent topic and its new-folder icon listed before the old
                // one.
                Assert.Matches("folder_new.gif.*b" + name + ".*folder_old.gif.*a" + name, page);

                // Posting the sort form must redirect to the list with the chosen field and
                // direction in the query; the Location's leading slash is trimmed so Site.Page
                // gets a path in the same form as the other calls.
                var order = site.PostBack(url, Site.Fields(M + "ddl_field", "title", M + "ddl_isdesc", "1", M + "btn_order", "排序"));
                Assert.EndsWith("Forums_List.aspx?smallid=" + board + "&field=title&ascdesc=1", order.Headers.Location.ToString());
                page = site.Page(order.Headers.Location.ToString().TrimStart('/'));
                // With field=title and ascdesc=1, the a-titled topic must come before the b-titled
                // one.
                Assert.True(page.IndexOf("a" + name) < page.IndexOf("b" + name));

                // Each title links through click.aspx, and one visit must leave click at 1. The
                // comparison is against a boxed int, so the column must come back as int for
                // Assert.Equal to pass.
                Assert.Contains("click.aspx?id=" + older + "'", page);
                site.Page("portal/click.aspx?id=" + older);
                Assert.Equal(1, Db.Scalar("select click from portal_forums_post where id = @p0", older));
            }
            // A board inserted with no masters or roles: even a signed-out Site may read its list,
            // which shows the expected marker where a master's name would be.
            int open = Db.Insert("insert into portal_forums_small (bigid, smallname) values (@p0, 'open')", big);
            using (var site = As(null))
                Assert.Contains("*空缺中*", site.Page("portal/Forums_List.aspx?smallid=" + open));
        }

        [Fact]
        public void TopicShowsThePostItsAuthorAndRepliesWithLinksByRight()
        {
            // Sets the master's office so the topic's author block can show it.
            Db.Scalar("update users_users set office = 'room 7' where uid = @p0", master);
            int topic = Topic("t" + name, master);
            int mine = Reply(topic, member, "mine" + name), theirs = Reply(topic, master, "theirs" + name);
            var url = "portal/Forums_details.aspx?id=" + topic + "&smallid=" + board;
            using (var site = As("e"))
            {
                var page = site.Page(url);
                Assert.Contains("办公室：room 7", page);
                Assert.Contains("mine" + name, page);
                // The member sees an edit link only for their own reply; the trailing & keeps an
                // id from matching a longer one, and it also keeps op=del& from matching the
                // op=delreply links.
                Assert.Contains("replyid=" + mine + "&", page);
                Assert.DoesNotContain("replyid=" + theirs + "&", page);
                Assert.DoesNotContain("op=del&", page);
                // showuid limits the replies to one author, so the master's reply disappears.
                Assert.DoesNotContain("theirs" + name, site.Page(url + "&showuid=" + member));
            }
            using (var site = As("m"))
            {
                var page = site.Page(url);
                // The master gets a delete link for the member's reply, an edit link for the topic
                // and the top operation.
                Assert.Contains("op=delreply&smallid=" + board + "&id=" + mine, page);
                Assert.Contains("Forums_newspost.aspx?smallid=" + board + "&id=" + topic, page);
                Assert.Contains("op=top&", page);
            }
        }

        [Fact]
        public void QuickReplyPostsAReplyAndASignedOutUserIsAskedToSignIn()
        {
            int topic = Topic("t" + name, master);
            var url = "portal/Forums_details.aspx?id=" + topic + "&smallid=" + board;
            // Signed out, the quick reply answers with the sign-in prompt in the page instead of
            // saving.
            using (var site = As(null))
                Assert.Contains("请先登录", Text(site.PostBack(url, Site.Fields(M + "txt_quickreply", "anon", M + "btn_reply", "快速回复"))));
            // The member's quick reply must redirect with 302 Found.
            using (var site = As("e"))
                Assert.Equal(HttpStatusCode.Found, site.PostBack(url, Site.Fields(M + "txt_quickreply", "quick", M + "btn_reply", "快速回复")).StatusCode);
            // That reply must raise replycount to 1 and be stored with a fixed prefix before the
            // topic's title.
            Assert.Equal(1, Db.Scalar("select replycount from portal_forums_post where id = @p0", topic));
            Assert.Equal("回复：t" + name, Db.Scalar("select title from portal_forums_reply where postid = @p0 and contents = 'quick' and replyuid = @p1", topic, member));
        }

        [Fact]
        public void NewTopicIsSavedWithItsStyleAndEditingRestoresIt()
        {
            using (var site = As("m"))
            {
                var url = "portal/Forums_newspost.aspx?smallid=" + board;
                // The master posts a new topic with type 1, bold, red, size 14 and heart image 3;
                // the posted button name tells Web Forms which button was clicked.
                var sent = site.PostBack(url, Site.Fields(M + "ddl_topictype", "1", M + "txt_title", "n" + name, M + "bold", "on", M + "color", "red", M + "size", "14",
                    M + "HeartImgControl1", "3", M + "he_contents", "<b>body</b>", M + "btnSend", "发布话题"));
                Assert.EndsWith("Forums_List.aspx?smallid=" + board, sent.Headers.Location.ToString());
                var id = Db.Scalar("select id from portal_forums_post where title = @p0 and posttype = 1 and hearttype = '3' and contents = '<b>body</b>' and senderid = @p1", "n" + name, master);
                // The style column is built from the three options in the order bold, color, size,
                // each ending in a semicolon, with the size in pixels.
                Assert.Equal("font-weight:bold;color:red;font-size:14px;", Db.Scalar("select style from portal_forums_post where id = @p0", id));

                // Opening the page with the id must restore the title, the checked bold box, the
                // selected color and the contents HTML-encoded inside the textarea. Posting again
                // with a new title updates that same row.
                var page = site.Page(url + "&id=" + id);
                Assert.Contains("value=\"n" + name + "\"", page);
                Assert.Matches("id=\"ctl00_main_bold\" type=\"checkbox\" name=\"[^\"]*\" checked", page);
                Assert.Contains("<option selected=\"selected\" value=\"red\">", page);
                Assert.Contains("&lt;b&gt;body&lt;/b&gt;</textarea>", page);
                site.PostBack(url + "&id=" + id, Site.Fields(M + "ddl_topictype", "1", M + "txt_title", "e" + name, M + "he_contents", "new", M + "btnSend", "更新话题"));
                Assert.Equal("e" + name, Db.Scalar("select title from portal_forums_post where id = @p0", id));
            }
        }

        [Fact]
        public void ReplyIsSavedAndItsAuthorEditsIt()
        {
            int topic = Topic("t" + name, master);
            var url = "portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board;
            using (var site = As("e"))
            {
                // The member replies; the reply page with that replyid then shows the stored
                // contents encoded in the editor, and a second postback replaces the contents of
                // the same replyid instead of adding a row.
                site.PostBack(url, Site.Fields(M + "txt_title", "r" + name, M + "HtmlEdit1", "<i>first</i>", M + "btn_reply", "回复"));
                var reply = Db.Scalar("select replyid from portal_forums_reply where postid = @p0 and title = @p1 and contents = '<i>first</i>'", topic, "r" + name);
                Assert.Contains("&lt;i&gt;first&lt;/i&gt;</textarea>", site.Page(url + "&replyid=" + reply));
                site.PostBack(url + "&replyid=" + reply, Site.Fields(M + "txt_title", "r" + name, M + "HtmlEdit1", "second", M + "btn_reply", "回复"));
                Assert.Equal("second", Db.Scalar("select contents from portal_forums_reply where replyid = @p0", reply));
            }
        }

        [Fact]
        public void BoardMasterLocksTopsAndDeletesATopic()
        {
            // A member topic with one reply; the master locks it, tops it with type 2 and deletes
            // it through Forums_op.aspx.
            int topic = Topic("t" + name, member);
            Reply(topic, member, "r");
            var op = "portal/Forums_op.aspx?id=" + topic + "&smallid=" + board + "&senderid=" + member + "&op=";
            using (var site = As("m"))
            {
                site.PostBack(op + "lock", Site.Fields("btn_lock", "锁定"));
                site.PostBack(op + "top", Site.Fields("ddl_posttype", "2", "btn_top", "确定"));
                // Lock and top must both be saved before the delete.
                Assert.Equal(1, Count("portal_forums_post", "id = @p0 and islock = 1 and posttype = 2", topic));
                site.PostBack(op + "del", Site.Fields("btn_del", "删除"));
            }
            // Deleting the topic also removes its replies.
            Assert.Equal(0, Count("portal_forums_post", "id = @p0", topic));
            Assert.Equal(0, Count("portal_forums_reply", "postid = @p0", topic));
        }

        [Fact]
        public void ReadWriteAndBoardRightsComeFromTheBoardsRolesAndMasters()
        {
            // The reader lacks the board's role. The list page answers with an alert and a
            // redirect script instead of the topics. The new-topic page shows an alert and a
            // disabled send button, and the reply page a refusal message.
            int topic = Topic("secret" + name, master);
            using (var site = As("r"))
            {
                var list = site.Page("portal/Forums_List.aspx?smallid=" + board);
                Assert.Contains("alert(\"无权访问\");location.href=\"forums.aspx\"", list);
                Assert.DoesNotContain("secret" + name, list);
                var post = site.Page("portal/Forums_newspost.aspx?smallid=" + board);
                Assert.Contains("alert(\"您无权发帖\")", post);
                Assert.Contains("disabled=\"disabled\" id=\"ctl00_main_btnSend\"", post);
                Assert.Contains("无法回复帖子", site.Page("portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board));
            }
            // Signed out, the new-topic page asks for sign-in.
            using (var site = As(null))
                Assert.Contains("请先登录", site.Page("portal/Forums_newspost.aspx?smallid=" + board));
            // Only the master may pick the topic type: the select is disabled for the member and
            // enabled for the master.
            using (var site = As("e"))
                Assert.Matches("<select name=\"ctl00\\$main\\$ddl_topictype\"[^>]*disabled", site.Page("portal/Forums_newspost.aspx?smallid=" + board));
            using (var site = As("m"))
                Assert.DoesNotMatch("<select name=\"ctl00\\$main\\$ddl_topictype\"[^>]*disabled", site.Page("portal/Forums_newspost.aspx?smallid=" + board));
        }

        [Fact]
        public void ALockedTopicTakesRepliesFromTheBoardMasterOnly()
        {
            int topic = Topic("t" + name, member);
            // The lock is set directly in the table. The member then sees both the quick-reply and
            // the reply buttons disabled, while the master still gets an enabled reply button.
            Db.Scalar("update portal_forums_post set islock = 1 where id = @p0", topic);
            var reply = "portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board;
            using (var site = As("e"))
            {
                Assert.Contains("value=\"主题已经锁定\" disabled", site.Page("portal/Forums_details.aspx?id=" + topic + "&smallid=" + board));
                Assert.Contains("请联系管理员修改或者先解锁\" disabled", site.Page(reply));
            }
            using (var site = As("m"))
                Assert.Contains("value=\"回复\" id=", site.Page(reply));
        }

        [Fact]
        public void OnlyOwnRepliesAreEditedOrDeletedButTheBoardMasterDeletesAny()
        {
            int topic = Topic("t" + name, master);
            // Two replies by the member and one by the master.
            int mine = Reply(topic, member, "mine"), theirs = Reply(topic, master, "theirs"), other = Reply(topic, member, "other");
            using (var site = As("e"))
            {
                // The member may not open the master's reply for editing, then tries to delete
                // both their own reply and the master's; the master deletes the member's other
                // reply. Only the master's reply must remain.
                Assert.Contains("无权编辑", site.Page("portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board + "&replyid=" + theirs));
                foreach (var id in new[] { mine, theirs })
                    site.PostBack("portal/Forums_op.aspx?op=delreply&smallid=" + board + "&id=" + id, Site.Fields("btn_delreply", "删除"));
            }
            using (var site = As("m"))
                site.PostBack("portal/Forums_op.aspx?op=delreply&smallid=" + board + "&id=" + other, Site.Fields("btn_delreply", "删除"));
            Assert.Equal(1, Count("portal_forums_reply", "postid = @p0", topic));
            Assert.Equal(1, Count("portal_forums_reply", "replyid = @p0", theirs));
        }

        [Fact]
        public void APostBackOfAnothersReplyLeavesItAsItWas()
        {
            // A member posting an edit to the master's reply by its replyid must leave the stored
            // contents unchanged.
            int topic = Topic("t" + name, master), reply = Reply(topic, master, "theirs");
            using (var site = As("e"))
                site.PostBack("portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board + "&replyid=" + reply, Site.Fields(M + "txt_title", "x", M + "HtmlEdit1", "changed", M + "btn_reply", "回复"));
            Assert.Equal("theirs", Db.Scalar("select contents from portal_forums_reply where replyid = @p0", reply));
        }

        [Fact]
        public void APostBackOfAnothersTopicLeavesItAsItWas()
        {
            int topic = Topic("t" + name, master);
            // Likewise, the member posting the update form of the master's topic must leave its
            // title unchanged.
            using (var site = As("e"))
                site.PostBack("portal/Forums_newspost.aspx?smallid=" + board + "&id=" + topic, Site.Fields(M + "ddl_topictype", "0", M + "txt_title", "changed", M + "he_contents", "c", M + "btnSend", "更新话题"));
            Assert.Equal("t" + name, Db.Scalar("select title from portal_forums_post where id = @p0", topic));
        }

        [Fact]
        public void OnlyTheBoardMasterTopsATopicAndOnlyItOrTheSenderLocksOrDeletesIt()
        {
            // The member owns a locked topic, and the master owns a second, open one.
            int topic = Topic("t" + name, member);
            int others = Topic("o" + name, master);
            Db.Scalar("update portal_forums_post set islock = 1 where id = @p0", topic);
            using (var site = As("e"))
            {
                var op = "portal/Forums_op.aspx?id=" + others + "&smallid=" + board + "&senderid=" + master + "&op=";
                // Lock and delete of the master's topic by the member must do nothing: the row
                // stays and islock stays 0.
                site.PostBack(op + "lock", Site.Fields("btn_lock", "锁定"));
                site.PostBack(op + "del", Site.Fields("btn_del", "删除"));
                Assert.Equal(1, Count("portal_forums_post", "id = @p0 and islock = 0", others));
                // Posting the quick reply with the locked button's text still adds no reply to the
                // locked topic.
                site.PostBack("portal/Forums_details.aspx?id=" + topic + "&smallid=" + board, Site.Fields(M + "txt_quickreply", "quick", M + "btn_reply", "主题已经锁定"));
                Assert.Equal(0, Count("portal_forums_reply", "postid = @p0", topic));
                // A member can neither top a topic through Forums_op.aspx nor choose type 3 for a
                // new topic: both rows keep posttype 0.
                site.PostBack("portal/Forums_op.aspx?op=top&id=" + topic + "&smallid=" + board, Site.Fields("ddl_posttype", "3", "btn_top", "确定"));
                site.PostBack("portal/Forums_newspost.aspx?smallid=" + board, Site.Fields(M + "ddl_topictype", "3", M + "txt_title", "n" + name, M + "he_contents", "c", M + "btnSend", "发布话题"));
            }
            Assert.Equal(0, Db.Scalar("select posttype from portal_forums_post where id = @p0", topic));
            Assert.Equal(0, Db.Scalar("select posttype from portal_forums_post where title = @p0", "n" + name));
        }

        [Fact]
        public void ATopicsTitleIsShownAsTextAndQuotedAsIsInAReply()
        {
            int topic = Topic("<i>t" + name + "</i>", master);
            // Topic copies the title into contents, so contents is replaced, leaving the page
            // check below to concern the title alone.
            Db.Scalar("update portal_forums_post set contents = 'c' where id = @p0", topic);
            var url = "portal/Forums_details.aspx?id=" + topic + "&smallid=" + board;
            using (var site = As("e"))
            {
                // The details page must not emit the title's markup raw, and the reply page shows
                // it encoded. The quick reply still stores it unencoded after the prefix.
                Assert.DoesNotContain("<i>t" + name, site.Page(url));
                Assert.Contains("&lt;i&gt;t" + name, site.Page("portal/Forums_Reply.aspx?id=" + topic + "&smallid=" + board));
                site.PostBack(url, Site.Fields(M + "txt_quickreply", "quick", M + "btn_reply", "快速回复"));
            }
            Assert.Equal("回复：<i>t" + name + "</i>", Db.Scalar("select title from portal_forums_reply where postid = @p0", topic));
        }
    }
}
