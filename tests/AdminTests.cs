/*
 * Drives the legacy admin and application-form pages through signed-in sessions and checks the
 * results in the portal tables. The constructor runs again for each test and builds fresh users, a
 * page that needs audit and an activity row, all named with a random tag so that tests sharing the
 * database do not see each other's rows. Helpers sign users in, insert form items and audit-log
 * rows, post form fields and read back captured mail. Each test posts the way the page's buttons
 * would, by button name or by `__EVENTTARGET` with ids in `hf_ids`, and then asserts on the
 * returned markup, the redirect or the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using OfficeOpenXml;
using Xunit;

namespace Portal.Tests
{
    /// <summary>The application forms with their audit workflow, the form / vote deletes, and the user / role / department admin.</summary>
    public class AdminTests
    {
        /// <summary>
        /// Naming-container prefix of the content controls; prepended to a control id it gives the
        /// field name the page expects on postback.
        /// </summary>
        private const string M = "ctl00$main$";
        /// <summary>
        /// "a" plus 9 hex digits; prefixes every user, department, role and title the test creates,
        /// so filters and counts only see this test's rows.
        /// </summary>
        private readonly string tag = "a" + Guid.NewGuid().ToString("N").Substring(0, 9);
        /// <summary>
        /// Uids of the four users and the id of the page ("tree") that the form items and audit
        /// logs belong to.
        /// </summary>
        private readonly int app, one, two, admin, tree;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own users, page and
        /// activity row.
        /// </summary>
        public AdminTests()
        {
            // app and adm share department 甲, while one and two share 乙; the department filter,
            // query and export tests rely on this split.
            app = User("app", "甲");
            one = User("one", "乙");
            two = User("two", "乙");
            admin = User("adm", "甲", "Administrators");
            // needaudit = 1 is what keeps the item's owner from deleting a vote on this page.
            tree = Db.Insert("insert into portal_pages (tabid, pagename, types, needaudit, ispublic) values (0, @p0, 'pagevote', 1, 0)", tag);
            Db.Insert("insert into survery_defineactive (treeid, uid, title) values (@p0, @p1, @p2)", tree, admin, "请假" + tag);
        }

        private int User(string who, string dept, params string[] roles)
        {
            int uid = WebFormsTests.PortalUser(tag + who, "pw", roles);
            Db.Scalar("update users_users set email = @p0, department = @p1 where uid = @p2", tag + who + "@example.com", tag + dept, uid);
            return uid;
        }

        /// <summary>
        /// The returned session is signed in; the caller disposes it.
        /// </summary>
        private Site As(string who)
        {
            var site = new Site();
            site.PortalSignIn(tag + who, "pw");
            return site;
        }

        /// <summary>
        /// Each item is owned by app and titled "标题" + tag + orderno, so a title search for the tag
        /// finds only this test's items; treeid 0 means the test page.
        /// </summary>
        private int Item(string orderno, int treeid = 0)
        {
            return Db.Insert("insert into survery_lists (treeid, uid, username, orderno, title) values (@p0, @p1, 'Name app', @p2, @p3)", treeid == 0 ? tree : treeid, app, orderno, "标题" + tag + orderno);
        }

        /// <summary>
        /// Writes a pending submit-for-audit log from one uid to another with notes "请批" + tag, as
        /// the send-for-audit page would.
        /// </summary>
        private int Log(int item, int from, int to)
        {
            return Db.Insert("insert into portal_page_audit_log (itemid, treeid, username, notes, action, fromid, toid) values (@p0, @p1, 'x', @p2, '提交审批', @p3, @p4)", item, tree, "请批" + tag, from, to);
        }

        /// <summary>
        /// Fields come as name/value pairs; the response body is read synchronously.
        /// </summary>
        private static string Post(Site site, string url, params string[] fields)
        {
            return site.PostBack(url, Site.Fields(fields)).Content.ReadAsStringAsync().Result;
        }

        /// <summary>The body of the last mail the SMTP stand-in kept for the address (null when none).</summary>
        private static string Mail(string to)
        {
            // Files are taken in name order, and the last one whose first header names the address
            // wins.
            var mail = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".run", "mail")).OrderBy(f => f)
                .Select(File.ReadAllText).LastOrDefault(m => m.StartsWith("X-Envelope-To: " + to + "\r\n"));
            // Everything after the first blank line is base64 of UTF-8 text; the leading CR/LF
            // pairs are whitespace, which base64 decoding skips.
            return mail == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n"))));
        }

        [Fact]
        public void AdminPagesLetAdministratorsInAndSendOthersToAccessDeny()
        {
            // The batch-add button's text only shows on the user list an Administrators member can
            // open.
            using (var site = As("adm"))
                Assert.Contains("批量添加", site.Page("admin/Users_Lists.aspx"));
            // Neither a plain user nor an anonymous visitor gets a page; both are redirected to
            // accessdeny.aspx.
            using (var site = As("app"))
                Assert.EndsWith("/accessdeny.aspx", site.Get("admin/Users_Dept.aspx").Headers.Location.ToString());
            using (var site = new Site())
                Assert.EndsWith("/accessdeny.aspx", site.Get("admin/Users_Lists.aspx").Headers.Location.ToString());
        }

        [Fact]
        public void UsersListFiltersExportsToExcelAndDeletesTheTicked()
        {
            // The department row lets the department drop-down offer tag+甲 as a choice.
            Db.Insert("insert into users_dept (catname) values (@p0)", tag + "甲");
            using (var site = As("adm"))
            {
                // Name contains the tag and department is 甲: app and adm match, one is in 乙 and is
                // left out.
                var page = Post(site, "admin/Users_Lists.aspx", M + "txtsearchname", tag, M + "ddl_dept", tag + "甲", M + "btn_search", "搜索");
                Assert.Contains(">" + tag + "app<", page);
                Assert.DoesNotContain(">" + tag + "one<", page);

                // The export runs as an `__EVENTTARGET` postback with the same filters and answers
                // with a workbook rather than HTML.
                var export = site.PostBack("admin/Users_Lists.aspx", Site.Fields(M + "txtsearchname", tag, M + "ddl_dept", tag + "甲", "__EVENTTARGET", M + "btn_export"));
                using (var excel = new ExcelPackage(new MemoryStream(export.Content.ReadAsByteArrayAsync().Result)))
                {
                    // Non-string cells become null, so only text values are compared.
                    var names = excel.Workbook.Worksheets[1].Cells.Select(c => c.Value as string).ToList();
                    Assert.Contains(tag + "adm", names);
                    Assert.DoesNotContain(tag + "two", names);
                }

                // The ticked ids go in the `hf_ids` hidden field; here only two is deleted.
                Assert.Contains("alert(\"操作成功\")", Post(site, "admin/Users_Lists.aspx", "hf_ids", two.ToString(), "__EVENTTARGET", M + "btn_del"));
                Assert.Null(Db.Scalar("select uid from users_users where uid = @p0", two));
            }
        }

        [Fact]
        public void BatchAddPutsInTheFilledRowsSkipsTakenNamesAndRefusesARowWithoutPassword()
        {
            using (var site = As("adm"))
            {
                // The batch-add grid's text boxes in page order; per row 110 they are name,
                // password, display name, department, email, phone and staff code, and boxes[7]
                // and boxes[8] start the next row.
                var boxes = Regex.Matches(site.Page("admin/Users_Lists.aspx"), "name=\"([^\"]+)\" class=\"txt\\d\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                // A row with a name but no password stops the batch with an error and adds
                // nothing.
                Assert.Contains("登录名或者密码无法为空", Post(site, "admin/Users_Lists.aspx", boxes[0], tag + "new", M + "btn_addbatch", "批量添加"));
                Assert.Null(Db.Scalar("select uid from users_users where username = @p0", tag + "new"));

                var row = new[] { tag + "new", "pw2", "新人", tag + "丙", "n@example.com", "123", "S9" };
                // The second row reuses app's name, so it must be skipped rather than duplicated
                // (checked at 114).
                var fields = row.SelectMany((v, i) => new[] { boxes[i], v }).Concat(new[] { boxes[7], tag + "app", boxes[8], "other", M + "btn_addbatch", "批量添加" });
                Assert.Contains("操作成功", Post(site, "admin/Users_Lists.aspx", fields.ToArray()));
                Assert.Equal(tag + "丙|n@example.com|123|S9", Db.Scalar("select department + '|' + email + '|' + tel + '|' + staffcode from users_users where username = @p0", tag + "new"));
                Assert.Equal(1, Db.Scalar("select count(*) from users_users where username = @p0", tag + "app"));
                // The added user can sign in with the new password; a 302 is the successful
                // sign-in.
                using (var added = new Site())
                    Assert.Equal(HttpStatusCode.Found, added.PortalSignIn(tag + "new", "pw2").StatusCode);
            }
        }

        [Fact]
        public void EditUserAddsRefusesATakenNameUpdatesAndDeletes()
        {
            using (var site = As("adm"))
            {
                var add = new[] { M + "username", tag + "ed", M + "password", "pw3", M + "txt_displayname", "编辑", M + "ddl_sex", "女", M + "add", "添加" };
                Assert.Contains("添加成功", Post(site, "admin/Users_EditUser.aspx", add));
                // Posting the same add again is refused because the name is taken.
                Assert.Contains("用户名存在", Post(site, "admin/Users_EditUser.aspx", add));
                int uid = Convert.ToInt32(Db.Scalar("select uid from users_users where username = @p0", tag + "ed"));
                // Kept so the update with an empty password can be shown to leave the stored hash
                // as it was.
                var hash = Db.Scalar("select password from users_users where uid = @p0", uid);

                var url = "admin/Users_EditUser.aspx?id=" + uid;
                Assert.Contains("value=\"编辑\"", site.Page(url));
                Db.Scalar("update users_users set avtor = 'images/o''neil.png' where uid = @p0", uid);
                Assert.Contains("ResetImg('images/o\\u0027neil.png'", site.Page(url));
                Assert.Contains("更新成功", Post(site, url, M + "username", tag + "ed", M + "password", "", M + "txt_displayname", "改名", M + "ddl_sex", "男", M + "update", "更新"));
                Assert.Equal("改名|男", Db.Scalar("select displayname + '|' + sex from users_users where uid = @p0", uid));
                Assert.Equal(hash, Db.Scalar("select password from users_users where uid = @p0", uid));

                // Deleting redirects back to the user list.
                Assert.Equal("/admin/Users_Lists.aspx", site.PostBack(url, Site.Fields(M + "del", "删除")).Headers.Location.ToString());
                Assert.Null(Db.Scalar("select uid from users_users where uid = @p0", uid));
            }
        }

        [Fact]
        public void DepartmentsAddSaveTheirOrderAndDeleteTheTicked()
        {
            using (var site = As("adm"))
            {
                // A negative order puts the row first, where other tests' departments do not move it.
                Post(site, "admin/Users_Dept.aspx", M + "txt_catname", tag, M + "txt_orderid", "-1002", M + "btn_add", "添加");
                // Looked up by both name and order, so the row added just now is the one found.
                int x = Convert.ToInt32(Db.Scalar("select id from users_dept where catname = @p0 and orderid = -1002", tag));

                // Each grid row's controls share a naming prefix; the row is found through its
                // hidden id field holding x, and its order box is that prefix plus $txt_orderid.
                var row = Regex.Match(site.Page("admin/Users_Dept.aspx"), "name=\"([^\"]+)\\$hf_id\" value=\"" + x + "\"").Groups[1].Value;
                Assert.Contains("更新成功", Post(site, "admin/Users_Dept.aspx", row + "$txt_orderid", "-1000", "__EVENTTARGET", M + "lb_update_order"));
                Assert.Equal(-1000, Db.Scalar("select orderid from users_dept where id = @p0", x));

                // Deletion of departments, like roles, reads the ticked ids from `hf_ids`.
                Post(site, "admin/Users_Dept.aspx", "hf_ids", x.ToString(), "__EVENTTARGET", M + "lb_delete");
                Assert.Null(Db.Scalar("select id from users_dept where id = @p0", x));
            }
        }

        [Fact]
        public void RolesAddAndDeleteTheTicked()
        {
            using (var site = As("adm"))
            {
                Post(site, "admin/Users_Role.aspx", M + "txt_catname", tag + "R", M + "btn_add", "添加");
                var id = Db.Scalar("select id from users_roles where rolename = @p0", tag + "R");
                Assert.Contains(">" + tag + "R<", site.Page("admin/Users_Role.aspx"));
                Post(site, "admin/Users_Role.aspx", "hf_ids", id.ToString(), "__EVENTTARGET", M + "lb_delete");
                Assert.Null(Db.Scalar("select id from users_roles where id = @p0", id));
            }
        }

        [Fact]
        public void QueryListsWhoIsInADepartmentOrARoleWithTheCount()
        {
            // Department 乙 has one and two (count 2); role R holds only app (count 1).
            Db.Insert("insert into users_dept (catname) values (@p0)", tag + "乙");
            Db.Insert("insert into users_roles (rolename) values (@p0)", tag + "R");
            Db.Scalar("insert into users_usersinroles (uid, rolename) values (@p0, @p1)", app, tag + "R");
            using (var site = As("adm"))
            {
                var dept = site.Page("admin/Users_Query.aspx?t=dept&name=" + WebUtility.UrlEncode(tag + "乙"));
                Assert.Contains("共 2 人", dept);
                Assert.Contains(tag + "one", dept);
                // The role query runs as a postback whose field and event target are both the role
                // list link.
                var role = Post(site, "admin/Users_Query.aspx?t=role", M + "lb_lists", tag + "R", "__EVENTTARGET", M + "lb_lists");
                Assert.Contains("共 1 人", role);
                Assert.Contains(tag + "app", role);
            }
        }

        [Fact]
        public void SetRightSetsAUsersRolesAndSeveralUsersKeepingOrResettingTheirs()
        {
            // Names that sort first keep their place in the list.
            string a = "0" + tag + "a", b = "0" + tag + "b";
            Db.Insert("insert into users_roles (rolename) values (@p0)", a);
            Db.Insert("insert into users_roles (rolename) values (@p0)", b);
            // Returns "count in a,count in b" for a uid, e.g. "1,0" when only role a is held.
            Func<int, string> roles = uid => string.Join(",", Enumerable.Range(0, 2).Select(i => Db.Scalar("select count(*) from users_usersinroles where uid = @p0 and rolename = @p1", uid, i == 0 ? a : b)));
            using (var site = As("adm"))
            {
                var page = site.Page("admin/Users_SetRight.aspx?id=" + one);
                Assert.Contains("Name " + tag + "one", page);
                // Finds the role checkbox whose value is the role name and returns its field name,
                // e.g. ctlRoles$0.
                Func<string, string> box = role => Regex.Match(page, "name=\"(ctlRoles\\$\\d+)\" value=\"" + role + "\"").Groups[1].Value;
                // With ?id= a single user's roles are set to the ticked ones.
                Assert.Contains("操作成功", Post(site, "admin/Users_SetRight.aspx?id=" + one, box(a), a, "Button1", "更新角色"));
                Assert.Equal("1,0", roles(one));

                var several = "admin/Users_SetRight.aspx?uids=" + one + "," + two;
                // With ?uids= update adds b and keeps what each user had: one goes from 1,0 to 1,1
                // and two from 0,0 to 0,1.
                Post(site, several, box(b), b, "Button1", "更新角色");
                Assert.Equal("1,1", roles(one));
                Assert.Equal("0,1", roles(two));
                // Reset replaces every listed user's roles with the ticked ones: both end at 1,0.
                Post(site, several, box(a), a, "reset", "重置角色");
                Assert.Equal("1,0", roles(one));
                Assert.Equal("1,0", roles(two));
            }
        }

        [Fact]
        public void AllFormsSearchMarkFullOrNotFullDeleteTheTickedAndShowTheAuditStatus()
        {
            int first = Item("001"), second = Item("002");
            // process = 1 with auditstatus = 1 is shown in the list as green 同意.
            Db.Scalar("update survery_lists set process = 1, auditstatus = 1 where id = @p0", second);
            using (var site = As("app"))
            {
                var search = Post(site, "portal/appform_all_list.aspx", M + "txt_title", tag, M + "btn_search", "搜索");
                Assert.Contains("标题" + tag + "001", search);
                Assert.Contains("<font color=green>同意</font>", search);
                // Searching for tag+"002" must leave item 001 out.
                Assert.DoesNotContain("标题" + tag + "001", Post(site, "portal/appform_all_list.aspx", M + "txt_title", tag + "002", M + "btn_search", "搜索"));

                // Both ticked items are marked full, then 231 marks only first not full again.
                Assert.Contains("操作成功", Post(site, "portal/appform_all_list.aspx", "hf_ids", first + "," + second, M + "btn_isfull", "设为已满"));
                Post(site, "portal/appform_all_list.aspx", "hf_ids", first.ToString(), M + "btn_isnotfull", "设为未满");
                // An id list with SQL text appended must not touch any row: first stays 0 after
                // this post.
                site.PostBack("portal/appform_all_list.aspx", Site.Fields("hf_ids", first + ") or (1=1", M + "btn_isfull", "设为已满"));
                Assert.Equal(0, Db.Scalar("select isfull from survery_lists where id = @p0", first));
                Assert.Equal(1, Db.Scalar("select isfull from survery_lists where id = @p0", second));

                // Deleting only sets isdelete, and the list hides such rows.
                Post(site, "portal/appform_all_list.aspx", "hf_ids", first.ToString(), M + "btn_del", "删除");
                Assert.Equal(1, Db.Scalar("select isdelete from survery_lists where id = @p0", first));
                Assert.DoesNotContain("标题" + tag + "001", site.Page("portal/appform_all_list.aspx"));
            }
        }

        [Fact]
        public void SendForAuditLogsEachApproverMailsThemAndMarksTheItem()
        {
            int item = Item("001");
            using (var site = As("app"))
            {
                var url = "portal/appform_auditpeople.aspx?id=" + item + "&treeid=" + tree;
                // Approver names are split on both the full-width semicolon and the comma; the
                // unknown name is reported while the two known ones still get the request.
                var page = Post(site, url, "txt_auditpeople", tag + "one；" + tag + "two,nobody" + tag, "txt_comm", "请批", "cb_sendmail", "on", "btnsubmit", "提交");
                Assert.Contains("没用nobody" + tag + "用户", page);
                Assert.Contains("操作成功", page);
            }
            // One log row per known approver, both from app, so the count is 2.
            Assert.Equal(2, Db.Scalar("select count(*) from portal_page_audit_log where itemid = @p0 and fromid = @p1 and toid in (@p2, @p3) and action = '提交审批'", item, app, one, two));
            Assert.Equal(1, Db.Scalar("select process from survery_lists where id = @p0", item));
            // Sending marks the item as in process (process = 1) with ispass = -2.
            Assert.Equal(-2, Db.Scalar("select ispass from survery_lists where id = @p0", item));
            foreach (var who in new[] { "one", "two" })
                Assert.Contains("portal/appform_Auditing.aspx?id=" + item + "&treeid=" + tree, Mail(tag + who + "@example.com"));
        }

        [Fact]
        public void WaitingForMyAuditAndMyMessagesShowTheSignedInApproversItemsWithCountAndPaging()
        {
            int item = Item("001");
            int log = Log(item, app, one);
            using (var site = As("one"))
            {
                var waiting = site.Page("portal/appform_waitingaudit.aspx");
                // Only one item waits for one, so the total label shows 1.
                Assert.Contains("共 <span id=\"ctl00_main_lbl_total\">1</span> 条", waiting);
                Assert.Contains("appform_Auditing.aspx?id=" + item + "&treeid=" + tree, waiting);
                Assert.Contains("请批" + tag, site.Page("portal/appform_mymsg_lists.aspx"));

                // Once the log row is processed, the item leaves the default list and shows only
                // with s=isprocess.
                Db.Scalar("update portal_page_audit_log set isprocess = 1 where id = @p0", log);
                Assert.DoesNotContain("标题" + tag, site.Page("portal/appform_waitingaudit.aspx"));
                Assert.Contains("标题" + tag + "001", site.Page("portal/appform_waitingaudit.aspx?s=isprocess"));
            }
            // 21 items waiting for two: if page 1 holds 20, page 2 holds exactly 1, which is what
            // the next line checks.
            for (int i = 0; i < 21; i++)
                Log(Item("p" + i), app, two);
            using (var site = As("two"))
                Assert.Equal(1, Regex.Matches(site.Page("portal/appform_waitingaudit.aspx?page=2"), "标题" + tag).Count);
        }

        [Fact]
        public void AuditIsForTheUserItWasSentToAndGoesOnToTheNextApproverOrFinishes()
        {
            int item = Item("001");
            Log(item, app, one);
            var url = "portal/appform_Auditing.aspx?id=" + item + "&treeid=" + tree;
            using (var site = As("two"))
            {
                // two was not sent this item, so the page refuses and disables the controls.
                var denied = site.Page(url);
                Assert.Contains("您无权审批本假单", denied);
                Assert.Contains("disabled=\"disabled\"", denied);
            }
            using (var site = As("one"))
            {
                Assert.DoesNotContain("alert(", site.Page(url));
                // Approving with btn_submit_2 sends the approver on to pick the next approver for
                // the same item instead of finishing.
                var next = site.PostBack(url, Site.Fields("rbl_audit", "1", "txt_notes", "同意" + tag, "cb_sendmail", "on", "btn_submit_2", "提交下一审批人"));
                Assert.Equal("/portal/appform_auditpeople.aspx?id=" + item + "&treeid=" + tree, next.Headers.Location.ToString());
                // A second visit by the same approver is told it has already been audited.
                Assert.Contains("您已经审批过此申请", site.Page(url));
            }
            // Passing to a next approver leaves auditstatus at 0 and logs 审批同意 from one back to
            // app, who is mailed.
            Assert.Equal(0, Db.Scalar("select auditstatus from survery_lists where id = @p0", item));
            Assert.Equal("审批同意", Db.Scalar("select action from portal_page_audit_log where itemid = @p0 and fromid = @p1 and toid = @p2", item, one, app));
            Assert.Equal("具体请访问门户网站", Mail(tag + "app@example.com"));

            // Hands the item on to two, as the next-approver page would.
            Log(item, one, two);
            using (var site = As("two"))
                Assert.Contains("操作成功", Post(site, url, "rbl_audit", "-1", "txt_notes", "拒绝" + tag, "btn_submit", "审批完成"));
            Assert.Equal(-1, Db.Scalar("select auditstatus from survery_lists where id = @p0", item));
            Assert.Equal(0, Db.Scalar("select count(*) from portal_page_audit_log where itemid = @p0 and toid in (@p1, @p2) and isprocess = 0 and action = '提交审批'", item, one, two));

            using (var site = new Site())
                Assert.Matches("同意" + tag + "[\\s\\S]*拒绝" + tag, site.Page("portal/audit/auditlogs.aspx?id=" + item));
        }

        [Fact]
        public void DeleteAFormMarksItDeleted()
        {
            int item = Item("001");
            var url = "portal/deletepagevote.aspx?id=" + item + "&treeid=" + tree;
            using (var site = As("adm"))
            using (var guest = new Site())
            {
                // An anonymous session posts the delete with the markup the admin's session
                // received; the item must stay undeleted.
                guest.PostBack(url, Site.Fields("btn_del", "删除"), site.Page(url));
                Assert.Equal(0, Db.Scalar("select isdelete from survery_lists where id = @p0", item));
                Assert.Contains("操作成功", Post(site, url, "btn_del", "删除"));
            }
            Assert.Equal(1, Db.Scalar("select isdelete from survery_lists where id = @p0", item));
        }

        [Fact]
        public void DeleteAVoteOnAPageThatNeedsAuditIsForPowerUsersElseForItsOwner()
        {
            // A page without audit: votes on it may be deleted by their owner.
            int open = Db.Insert("insert into portal_pages (tabid, pagename, types, needaudit) values (0, @p0, 'pagevote', 0)", tag);
            int audited = Db.Insert("insert into survery_defineactive (treeid, uid, title) values (@p0, @p1, 't')", tree, app);
            int own = Db.Insert("insert into survery_defineactive (treeid, uid, title) values (@p0, @p1, 't')", open, app);
            Func<string, int, int, string> delete = (who, treeid, id) =>
            {
                using (var site = As(who))
                    return Post(site, "portal/deletevote.aspx?treeid=" + treeid + "&id=" + id, "del", "删除");
            };
            Func<int, object> row = id => Db.Scalar("select id from survery_defineactive where id = @p0", id);

            // On a page that needs audit, the owner app is refused and the row stays.
            Assert.Contains("无权删除", delete("app", tree, audited));
            Assert.NotNull(row(audited));
            // A member of Administrators can delete it.
            delete("adm", tree, audited);
            Assert.Null(row(audited));

            // On the open page a user who is not the owner deletes nothing, while the owner app
            // can.
            delete("one", open, own);
            Assert.NotNull(row(own));
            delete("app", open, own);
            Assert.Null(row(own));
        }
    }
}
