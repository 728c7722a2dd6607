/*
 * Drives the portal pages over HTTP against a live database. Each test seeds rows straight into
 * the portal tables, then checks rendered HTML, redirects and table contents. The constructor
 * gives every test its own tab and one Pages.ascx module in contentPanel, and all pages, images,
 * documents and items hang off that pair. Page derives each page's path from its parent's stored
 * path. As and Writer create users and return signed-in sessions. Tree fetches the tab's default
 * page for a given page id.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    /// <summary>The portal's home, page tree and content pages on a tab of its own (its tree is cached: pages come first).</summary>
    public class PortalTests
    {
        /// <summary>
        /// Prefix of the posted names of controls inside the page's content area, as WebForms names
        /// them. Only the WriteMessage.aspx posts use it: M + "title" gives "ctl00$main$title".
        /// </summary>
        private const string M = "ctl00$main$";
        /// <summary>
        /// "p" plus the first ten hex digits of a GUID, for example "p3f2a9c01b7". It is appended
        /// to every seeded name, user name and role so that assertions find this test's rows among
        /// others. xUnit builds a new instance for each test, so each test gets a fresh suffix, tab
        /// and module.
        /// </summary>
        private readonly string name = "p" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Keys of the seeded tab and of its Pages.ascx module. Later rows use tree as their
        /// moduleid or mid.
        /// </summary>
        private readonly int tab, tree;

        /// <summary>
        /// The tab must be inserted first, because Module reads tab for the module's tabid.
        /// </summary>
        public PortalTests()
        {
            // orderid 100 keeps the tab away from the top of the tab list. The home test moves it
            // first and then puts it back to this value.
            tab = Row("portal_tabs", "tabname, orderid", "标签" + name, 100);
            tree = Module("Pages.ascx", "contentPanel");
        }

        /// <summary>
        /// Adds a module on this test's tab and returns the key the insert gives back. The source
        /// file and panel decide what loads and where.
        /// </summary>
        private int Module(string source, string panel)
        {
            return Row("portal_modules", "tabid, modulename, sourcefile, panelname", tab, "模块" + name, source, panel);
        }

        /// <summary>
        /// The stored pagename is types + name, for example "pagedoc" + name, which the tree and
        /// breadcrumb assertions look for. needaudit defaults to 0 and ispublic to 1.
        /// </summary>
        private int Page(int parent, string types, int needaudit = 0, int ispublic = 1)
        {
            // The path is set in a second statement because it contains the page's own id, which
            // is only known after the insert.
            int id = Row("portal_pages", "tabid, parentid, pagename, types, needaudit, ispublic", tab, parent, types + name, types, needaudit, ispublic);
            // A root page with id 7 gets ".7.". A child with id 9 under it gets ".7." + 9 + "." =
            // ".7.9.". The parent's path is read here, so a parent must be created before its
            // children.
            Db.Scalar("update portal_pages set path = @p0 where id = @p1", (parent == 0 ? "." : (string)Db.Scalar("select path from portal_pages where id = @p0", parent)) + id + ".", id);
            return id;
        }

        /// <summary>
        /// Inserts one row and returns the insert's result, which callers use as the new row's key.
        /// </summary>
        private static int Row(string table, string columns, params object[] values)
        {
            // Builds one numbered placeholder per value. Columns "a, b" with two values give
            // "values (@p0, @p1)", so the number of columns and values must match. Table and
            // column names are spliced into the SQL text as given.
            return Db.Insert("insert into " + table + " (" + columns + ") values (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")", values);
        }

        /// <summary>
        /// Adds a picture row for a page under this test's module, with content type "i" and length
        /// 1. The visibility test passes uid and ispass; other callers leave both at 0.
        /// </summary>
        private int Image(int page, string filename, int uid = 0, int ispass = 0)
        {
            return Row("portal_pageimage", "treeid, mid, uid, filename, contenttype, length, ispass", page, tree, uid, filename, "i", 1, ispass);
        }

        /// <summary>
        /// The file name is name + "doc", which the tree and home-page assertions search for.
        /// </summary>
        private void Doc(int page)
        {
            Row("portal_pagedoc", "treeid, mid, guid, filename, contenttype, length", page, tree, "g", name + "doc", "t", 1);
        }

        /// <summary>
        /// Looks up the user that As created with the same suffix, so As must run first.
        /// Convert.ToInt32 accepts whatever numeric type the scalar comes back as.
        /// </summary>
        private int Uid(string suffix)
        {
            return Convert.ToInt32(Db.Scalar("select uid from users_users where username = @p0", name + suffix));
        }

        /// <summary>
        /// Creates a portal user named name + suffix with password "pw" and the given roles, then
        /// signs in. A 302 Found answer is taken as a successful sign-in. The returned session
        /// keeps the login, and callers dispose it with using.
        /// </summary>
        private Site As(string suffix, params string[] roles)
        {
            var site = new Site();
            WebFormsTests.PortalUser(name + suffix, "pw", roles);
            Assert.Equal(HttpStatusCode.Found, site.PortalSignIn(name + suffix, "pw").StatusCode);
            return site;
        }

        /// <summary>
        /// more is appended as is, so it must start with "&amp;", as in "&amp;editmode=1".
        /// </summary>
        private string Tree(Site site, int page, string more = "")
        {
            return site.Page("portal/default.aspx?tabid=" + tab + "&treeid=" + page + more);
        }

        /// <summary>
        /// Blocks on the async body read through .Result.
        /// </summary>
        private static string Text(System.Net.Http.HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void HomeLoadsTheModulesIntoTheirPanelsAndAFailingOneSaysSo()
        {
            // Its source file name is made up, and it is the failing module the test title refers
            // to. Its error text is expected at the very start of the response. PageHtml.ascx goes
            // to the right panel to show that other panels still render.
            Module("Nope" + name + ".ascx", "leftPanel");
            Module("PageHtml.ascx", "rightPanel");
            int page = Page(0, "pages");
            Row("portal_pagescontents", "moduleid, treeid, title, contents", tree, page, "T", "<p>html" + name + "</p>");
            using (var site = new Site())
            {
                string first = "/portal/default.aspx?tabid=" + tab + "&treeid=" + page;
                // Without a treeid, the tab redirects to its first page, which here is the only
                // page.
                Assert.Equal(first, site.Get("portal/default.aspx?tabid=" + tab).Headers.Location.ToString());
                var html = Tree(site, page);
                Assert.StartsWith("模块发生错误", html);
                // The content panel must hold this page's HTML block, and the right panel must
                // start with PageHtml's holder div.
                Assert.Matches("id=\"ctl00_main_contentPanel\"><div class=\"block\">[\\s\\S]*html" + name + "[\\s\\S]*id=\"ctl00_main_rightPanel\"><div class=\"block\">\\s*<div id=\"[^\"]*pnl_holder\">", html);

                // Gives this tab an orderid one below the smallest, so the bare default.aspx
                // redirects to it as the first tab.
                Db.Scalar("update portal_tabs set orderid = (select min(orderid) from portal_tabs) - 1 where tabid = @p0", tab);
                var home = site.Get("portal/default.aspx").Headers.Location.ToString();
                // The order is restored before the assertion, so a failed assertion does not leave
                // this tab first for other tests.
                Db.Scalar("update portal_tabs set orderid = 100 where tabid = @p0", tab);
                Assert.Equal(first, home);
            }
        }

        [Fact]
        public void TreeOpensThePathWithItsBreadcrumbAndShowsContentByType()
        {
            // Parents are created before children because of the path: root, then doc under root,
            // then form under doc. photo and vote are top-level siblings.
            int root = Page(0, "pages"), doc = Page(root, "pagedoc"), form = Page(doc, "pageform"), photo = Page(0, "pagephoto"), vote = Page(0, "pagevote");
            Row("portal_pagescontents", "moduleid, treeid, title, contents", tree, root, "T", name + "html");
            Doc(doc);
            Row("portal_pageform", "treeid, mid, title, titleimg", form, tree, name + "form", "");
            Image(photo, name + "photo");
            Row("survery_lists", "treeid, title", vote, name + "vote");
            using (var site = new Site())
            {
                var html = Tree(site, form);
                // Every ancestor of the current page renders as an 'active open' item, in path
                // order. The current page also gets current_left_nav.
                Assert.Matches("'active open' >\\s*<a cnode=" + root + " .*'active open' >\\s*<a cnode=" + doc + " .*'active open current_left_nav' >\\s*<a cnode=" + form + " ", html);
                // A page off the current path renders as a plain closed item.
                Assert.Matches("<li>\\s*<a cnode=" + photo + " ", html);
                // The breadcrumb runs from the home link through the tab to each page on the path,
                // in order.
                Assert.Matches("breadcrumb\">.*首页.*标签" + name + ".*pages" + name + ".*pagedoc" + name + ".*pageform" + name, html);
                Assert.Contains(name + "form", html);
                // Each page type shows its own kind of content: an HTML block, a document, a form,
                // a picture or a vote.
                Assert.Contains(name + "html", Tree(site, root));
                Assert.Contains(name + "doc", Tree(site, doc));
                Assert.Contains(name + "photo", Tree(site, photo));
                Assert.Contains(name + "vote", Tree(site, vote));
            }
        }

        [Fact]
        public void EditLinksShowByModeAndRight()
        {
            int page = Page(0, "pages");
            // Creates a role named name and makes it the tab's only write role. Both statements
            // share @p0.
            Db.Scalar("insert into users_roles (rolename) values (@p0); update portal_tabs set writeroles = @p0 where tabid = @p1", name, tab);
            using (var admin = As("a", "Administrators"))
            using (var writer = As("w", name))
            using (var reader = As("r"))
            {
                // In edit mode an administrator gets the add-HTML link, the module settings link
                // and the page's read-inheritance link.
                var design = Tree(admin, page, "&editmode=1");
                Assert.Contains("增加HTML控件", design);
                Assert.Contains("moduleblocksetting.aspx?mid=" + tree + "&amp;tabid=" + tab, design);
                Assert.Contains("InheritSet.aspx?roletype=read&amp;tabid=" + page, design);
                // A member of the write role may add content but gets no module settings link. A
                // signed-in user without the role gets no edit links, and nobody gets them outside
                // edit mode.
                var write = Tree(writer, page, "&editmode=1");
                Assert.Contains("增加HTML控件", write);
                Assert.DoesNotContain("moduleblocksetting", write);
                Assert.DoesNotContain("增加HTML控件", Tree(reader, page, "&editmode=1"));
                Assert.DoesNotContain("增加HTML控件", Tree(admin, page));
            }
        }

        [Fact]
        public void ModuleSettingsAndPageInheritanceAreSaved()
        {
            int page = Page(0, "pages");
            using (var admin = As("a", "Administrators"))
            {
                // The sibling is added before the first tree request, so it is in the tree when
                // the tree is first built.
                int sibling = Page(0, "pagedoc");
                Assert.Contains("pagedoc" + name, Tree(admin, page));
                Db.Scalar("update portal_pages set pagename = @p0 where id = @p1", "renamed" + name, sibling);
                Assert.DoesNotContain("renamed" + name, Tree(admin, page)); // the tab's tree is cached (Helper.GetCache)
                var saved = admin.PostBack("portal/moduleblocksetting.aspx?mid=" + tree + "&tabid=" + tab,
                    Site.Fields("modulename", "新" + name, "width", "300", "height", "200", "cssclass", "c", "showhand", "on", "css", "a{}", "Button1", "保存"));
                Assert.EndsWith("default.aspx", saved.Headers.Location.ToString());
                Assert.Equal(1, Db.Scalar("select count(*) from portal_modules where moduleid = @p0 and modulename = @p1 and width = 300 and showhand = 1 and css = 'a{}'", tree, "新" + name));
                Assert.Contains("renamed" + name, Tree(admin, page)); // saving refreshed the cache

                string url = "portal/InheritSet.aspx?tabid=" + page + "&roletype=read";
                // The inheritance box starts out checked.
                Assert.Contains("checked", admin.Page(url));
                // The post leaves out the checkbox field, since unchecked boxes are not posted, so
                // saving turns inheritance off.
                admin.PostBack(url, Site.Fields("btn_ok", "确定"));
                Assert.Equal(0, Db.Scalar("select inherit from portal_pages where id = @p0", page));
            }
            using (var reader = As("r"))
                Assert.Equal("/accessdeny.aspx", reader.Get("portal/moduleblocksetting.aspx?mid=" + tree + "&tabid=" + tab).Headers.Location.ToString());
        }

        [Fact]
        public void HomePagesListTheLatestItemsPicturesAndWeather()
        {
            int page = Page(0, "pagedoc");
            Doc(page);
            int announce = Row("portal_announcements", "moduleid, title", tree, "announce" + name);
            int job = Row("portal_job", "moduleid, jobtitle", tree, "job" + name);
            // Two pictures on the same page, "old" inserted before "new".
            Row("portal_pageform", "treeid, mid, title, titleimg", page, tree, "old", "old.png");
            Row("portal_pageform", "treeid, mid, title, titleimg", page, tree, "new", "new.png");
            using (var site = new Site())
            {
                var html = site.Page("portal/homepage_default.aspx");
                Assert.Contains(">" + name + "doc</a>", html);
                // Announcement and job links carry their item id, the tab and category 0, then the
                // item title.
                Assert.Contains("Announce.aspx?itemid=" + announce + "&tabid=" + tab + "&announcecat=0'>announce" + name, html);
                Assert.Contains("jobdetail.aspx?itemid=" + job + "&tabid=" + tab + "&jobcat=0'>job" + name, html);
                // The two home pages are concatenated, so the assertion passes if either one
                // embeds the picture frame.
                Assert.Contains("home_pic.aspx", site.Page("portal/Homepage.aspx") + site.Page("portal/homepage_red.aspx"));
                // With count=1 only the later-inserted picture is listed. Without count both are.
                var pictures = site.Page("portal/home_pic.aspx?treeid=" + page + "&count=1");
                Assert.Contains("new.png", pictures);
                Assert.DoesNotContain("old.png", pictures);
                Assert.Contains("old.png", site.Page("portal/home_pic.aspx?treeid=" + page));
                // The weather page is expected to emit its data as a JavaScript object literal for
                // the city shown.
                Assert.Contains("var jsData={\"weatherinfo\":{\"city\":\"北京\"", site.Page("portal/Weather.aspx"));
            }
        }

        private Site Writer()
        {
            // Each call inserts a role with this same name again and makes it the tab's write
            // role.
            Db.Scalar("insert into users_roles (rolename) values (@p0); update portal_tabs set writeroles = @p0 where tabid = @p1", name, tab);
            return As("w", name);
        }

        [Fact]
        public void HtmlBlocksAreAddedEditedAndDeletedFromTheTreePage()
        {
            int page = Page(0, "pages");
            using (var writer = Writer())
            {
                string add = "portal/PageContents.aspx?mid=" + tree + "&treeid=" + page + "&op=add&tabid=" + tab;
                // The add page's URL appears in the edit-mode tree, quoted and rooted with a
                // leading slash.
                Assert.Contains("'/" + add + "'", Tree(writer, page, "&editmode=1"));
                // A block with an empty title must not be saved. The count of empty-title rows
                // checked below stays 0.
                writer.PostBack(add, Site.Fields("title", "", "contents", "<p>empty</p>", "orderid", "0", "Button1", "保存"));
                var saved = writer.PostBack(add, Site.Fields("title", "块" + name, "isshowtitle", "on", "contents", "<p>html" + name + "</p>", "orderid", "2", "Button1", "保存"));
                Assert.EndsWith("default.aspx", saved.Headers.Location.ToString());
                Assert.Equal(0, Db.Scalar("select count(*) from portal_pagescontents where treeid = @p0 and title = ''", page));
                // Only the second post saved a block, so orderid 2 finds it.
                int id = Convert.ToInt32(Db.Scalar("select id from portal_pagescontents where moduleid = @p0 and treeid = @p1 and orderid = 2", tree, page));
                // The title is rendered as a span ahead of the contents because isshowtitle was
                // on.
                Assert.Matches("块" + name + "</span>[\\s\\S]*<p>html" + name + "</p>", Tree(writer, page));

                string edit = "portal/pagecontents.aspx?id=" + id + "&tabid=" + tab + "&treeid=" + page;
                Assert.Contains("'/" + edit + "'", Tree(writer, page, "&editmode=1"));
                Assert.Contains("html" + name, writer.Page(edit));
                // This post leaves out isshowtitle, so after saving, the title span disappears
                // while the new contents show.
                writer.PostBack(edit, Site.Fields("title", "块" + name, "contents", "<p>changed" + name + "</p>", "orderid", "2", "Button1", "保存"));
                var changed = Tree(writer, page);
                Assert.Contains("changed" + name, changed);
                Assert.DoesNotContain("块" + name + "</span>", changed);
                // Button3 deletes the block, and its contents vanish from the tree.
                writer.PostBack(edit, Site.Fields("Button3", "删除"));
                Assert.DoesNotContain("changed" + name, Tree(writer, page));
            }
        }

        [Fact]
        public void DocumentsAreUploadedAndServedBackByteForByte()
        {
            int page = Page(0, "pagedoc");
            // Six arbitrary bytes. The listing expects the size "6 字节", and the download must
            // return exactly these bytes.
            var bytes = new byte[] { 0, 1, 2, 255, 39, 10 };
            using (var writer = Writer())
            {
                string add = "portal/Pagedoc.aspx?mid=" + tree + "&treeid=" + page + "&op=add&tabid=" + tab;
                Assert.Contains("'/" + add + "'", Tree(writer, page, "&editmode=1"));
                // A post with no file saves nothing.
                writer.PostBack(add, Site.Fields("Button1", "上传"));
                Assert.Equal(0, Db.Scalar("select count(*) from portal_pagedoc where treeid = @p0", page));
                Assert.EndsWith("default.aspx", writer.PostFile(add, Site.Fields("Button1", "上传"), "docfile", name + ".bin", bytes).Headers.Location.ToString());
                // Captures the download link: the handler's id and guid query. The link is
                // followed by the file name, the size and the uploader's user name (name + "w",
                // the Writer user).
                var link = Regex.Match(Tree(writer, page), "href='/(portal/binn.ashx\\?id=\\d+&guid=[^']+)' target=\"_blank\">" + name + ".bin</a>\\s*6 字节 Name " + name + "w ").Groups[1].Value;
                Assert.Equal(bytes, Site.Client().GetByteArrayAsync(link).Result);
            }
        }

        [Fact]
        public void FormItemsShowOnTheTreePageAndTheHomePictures()
        {
            int page = Page(0, "pageform");
            using (var writer = Writer())
            {
                // The page has no form pictures yet, so the picture frame cannot show this one.
                Assert.DoesNotContain(name + ".png", writer.Page("portal/home_pic.aspx?treeid=" + page));
                string add = "portal/Pageform.aspx?mid=" + tree + "&treeid=" + page + "&op=add&tabid=" + tab;
                Assert.Contains("'/" + add + "'", Tree(writer, page, "&editmode=1"));
                // A form with an empty title is not saved. The empty.png count below stays 0.
                writer.PostBack(add, Site.Fields("title", "", "titleimg", "empty.png", "Button1", "保存"));
                writer.PostBack(add, Site.Fields("title", "表单" + name, "titleimg", name + ".png", "contents", "<b>form" + name + "</b>", "Button1", "保存"));
                // Title, picture and contents render in that order.
                Assert.Matches("表单" + name + "</div>\\s*<img src=\"" + name + ".png\" />\\s*<div class=\"m_contents\"><b>form" + name, Tree(writer, page));
                Assert.Contains(name + ".png", writer.Page("portal/home_pic.aspx?treeid=" + page));
                Assert.Equal(0, Db.Scalar("select count(*) from portal_pageform where treeid = @p0 and titleimg = 'empty.png'", page));
            }
        }

        [Fact]
        public void ModulePositionMovesTheModuleToItsPanel()
        {
            int page = Page(0, "pages");
            using (var writer = Writer())
            {
                string url = "portal/pagemoduleposition.aspx?mid=" + tree + "&treeid=" + page + "&tabid=" + tab;
                // Substring(7) drops "portal/" (seven characters), and the ampersands are
                // HTML-escaped, so the link text matches the href exactly as it appears in the
                // tree.
                Assert.Contains("href=\"" + url.Substring(7).Replace("&", "&amp;") + "\">设置编辑模块位置", Tree(writer, page, "&editmode=1"));
                // Part 1 of the split is the text after the first selected attribute. It must
                // begin with the contentPanel option, meaning the module's current panel is
                // preselected.
                Assert.Contains("value=\"contentPanel\">", writer.Page(url).Split(new[] { "selected=\"selected\"" }, StringSplitOptions.None)[1]);
                // After the move, contentPanel renders as an empty cell, the block sits in
                // rightPanel, and orderid becomes 3.
                writer.PostBack(url, Site.Fields("panelname", "rightPanel", "orderid", "3", "Button1", "保存"));
                Assert.Matches("id=\"ctl00_main_contentPanel\"></td>\\s*<td id=\"ctl00_main_rightPanel\"><div class=\"block\">", Tree(writer, page));
                Assert.Equal(3, Db.Scalar("select orderid from portal_modules where moduleid = @p0", tree));
            }
        }

        [Fact]
        public void TreeEditPagesRefuseWhoMayNotWriteThePage()
        {
            int page = Page(0, "pages");
            int block = Row("portal_pagescontents", "moduleid, treeid, title, contents", tree, page, "T", "x");
            // Each URL below ends in "&" or "?", so q can be appended directly.
            string q = "mid=" + tree + "&treeid=" + page + "&tabid=" + tab;
            using (var reader = As("r"))
            using (var guest = new Site())
                foreach (var url in new[] { "PageContents.aspx?op=add&", "pagecontents.aspx?id=" + block + "&", "Pagedoc.aspx?op=add&", "Pageform.aspx?op=add&", "pagemoduleposition.aspx?" })
                {
                    // A signed-in user without write rights is sent to the access-denied page. A
                    // guest is sent to a login page.
                    Assert.Equal("/accessdeny.aspx", reader.Get("portal/" + url + q).Headers.Location.ToString());
                    Assert.Contains("login.aspx", guest.Get("portal/" + url + q).Headers.Location.ToString());
                }
        }

        [Fact]
        public void PhotoViewerAndGroupsGoToThePreviousAndNext()
        {
            int page = Page(0, "pagephoto");
            // Three pictures inserted in order, img0 to img2.
            int[] images = Enumerable.Range(0, 3).Select(i => Image(page, "img" + i)).ToArray();
            int cat = Row("portal_photocategory", "moduleid, catname", tree, "相册" + name);
            int[] groups = Enumerable.Range(0, 3).Select(i => Row("portal_photoes", "moduleid, catid, title, istop", tree, cat, "group" + i, 1)).ToArray();
            // Each group's groupid becomes its own itemid, making three one-picture groups. Only
            // the third gets a url, so opening it redirects there.
            Db.Scalar("update portal_photoes set groupid = itemid where catid = @p0; update portal_photoes set url = 'http://example.org/' where itemid = @p1", cat, groups[2]);
            using (var site = new Site())
            {
                var middle = site.Page("portal/imgholder.aspx?id=" + images[1] + "&treeid=" + page);
                // The viewer on the middle picture links the previous picture and the next picture
                // by id and name.
                Assert.Contains("lb_prev\"><a href=imgholder.aspx?id=" + images[0] + "&treeid=" + page + ">img0", middle);
                Assert.Contains("lb_next\"><a href=imgholder.aspx?id=" + images[2] + "&treeid=" + page + ">img2", middle);
                // The first picture has no previous picture, so a text takes the link's place.
                Assert.Contains("lb_prev\">没有了", site.Page("portal/imgholder.aspx?id=" + images[0] + "&treeid=" + page));

                string q = "&mid=" + tree + "&tabid=" + tab + "&photocat=" + cat;
                var group = site.Page("portal/photodetail.aspx?itemid=" + groups[1] + q);
                // The middle group links its neighbouring groups. The breadcrumb shows the tab and
                // the photo category.
                Assert.Contains("itemid=" + groups[0] + "&photocat=" + cat + ">group0", group);
                Assert.Contains("itemid=" + groups[2] + "&photocat=" + cat + ">group2", group);
                Assert.Matches("首页.*标签" + name + ".*相册" + name, group);
                Assert.Equal("http://example.org/", site.Get("portal/photodetail.aspx?itemid=" + groups[2] + q).Headers.Location.ToString());
            }
        }

        [Fact]
        public void NewsAnnouncementAndJobPagesShowTheItem()
        {
            int cat = Row("portal_newscat", "moduleid, catname", tree, "新闻类" + name);
            int news = Row("portal_news", "moduleid, catid, title, contents", tree, cat, "news" + name, "page1");
            // Extra pages are inserted out of order. page=3 shows pageindex 2 ("page3"), so page N
            // maps to pageindex N − 1. Without page, only the news row's own contents ("page1")
            // show.
            Db.Scalar("insert into portal_newspages (newsid, pageindex, pagecontents) values (@p0, 2, 'page3'), (@p0, 1, 'page2')", news);
            int link = Row("portal_news", "moduleid, title, url", tree, "l", "http://example.org/n");
            int jobcat = Row("portal_jobcat", "moduleid, catname", tree, "职位类" + name);
            int job = Row("portal_job", "moduleid, catid, jobtitle, contents", tree, jobcat, "job" + name, "needs");
            int announce = Row("portal_announcements", "moduleid, title, detail", tree, "announce" + name, "detail" + name);
            using (var site = new Site())
            {
                string url = "portal/Newsdetail.aspx?id=" + news + "&moduleid=" + tree + "&tabid=" + tab + "&newscat=" + cat;
                var first = site.Page(url);
                Assert.Matches("<title>\\s*news" + name + "\\s*</title>", first);
                Assert.Matches("首页.*标签" + name + ".*新闻类" + name, first);
                Assert.DoesNotContain("page2", first);
                Assert.Contains("page3", site.Page(url + "&page=3"));
                // A news item with a url redirects there even with moduleid and tabid set to 0.
                Assert.Equal("http://example.org/n", site.Get("portal/Newsdetail.aspx?id=" + link + "&moduleid=0&tabid=0").Headers.Location.ToString());
                // Fetched with no assertion on its content.
                site.Page("portal/Lists.aspx");

                Assert.Contains("detail" + name, site.Page("portal/Announce.aspx?itemid=" + announce + "&tabid=" + tab));
                var job1 = site.Page("portal/jobdetail.aspx?itemid=" + job + "&tabid=" + tab + "&jobcat=" + jobcat);
                Assert.Matches("标签" + name + ".*职位类" + name + "[\\s\\S]*job" + name + "[\\s\\S]*needs", job1);
                var job2 = site.Page("portal/Job_Detail.aspx?itemid=" + job + "&mid=" + tree + "&tabid=" + tab + "&jobcatid=" + jobcat);
                // Job_Detail's breadcrumb ends with the category link and then the job title.
                Assert.Matches("职位类" + name + "</a> &gt; job" + name + "[\\s\\S]*needs", job2);
                Db.Scalar("delete from portal_job where itemid = @p0", job);
                // Once the job row is gone, its contents are no longer shown.
                Assert.DoesNotContain("needs", site.Page("portal/Job_Detail.aspx?itemid=" + job + "&mid=" + tree + "&tabid=" + tab + "&jobcatid=" + jobcat));
            }
        }

        [Fact]
        public void GuestMessageIsSavedMailedAuditedAndDeletedWithItsReplies()
        {
            var to = name + "@example.com";
            // The category's sendto address receives a mail for each message in it.
            int cat = Row("portal_messagecat", "catname, sendto", "类" + name, to);
            using (var admin = As("a", "Administrators"))
            using (var guest = new Site())
            {
                // Turns on auditing of messages.
                admin.PostBack("portal/MessageConfig.aspx", Site.Fields("PItemsControl2$needaudit", "on", "PItemsControl2$btn_save", "保存"));
                // lytype picks the category. content_2 carries the text.
                var saved = guest.PostBack("portal/WriteMessage.aspx?mid=1", Site.Fields(M + "lytype", cat.ToString(), M + "title", "title" + name,
                    M + "content_2", "text" + name, M + "Button1", "提交留言"));
                Assert.Contains("需要审核", Text(saved));
                // The message is stored but not yet passed (ispass 0).
                int message = Convert.ToInt32(Db.Scalar("select itemid from portal_messages where title = @p0 and contents = @p1 and ispass = 0", "title" + name, "text" + name));
                // Mails are written as files under .run/mail, relative to the test binary's
                // folder. One of them must be addressed to the category's sendto.
                Assert.Contains(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "/../../.run/mail"), f => File.ReadAllText(f).Contains("To: " + to));

                // With usehtmlcode on, the write page offers the plain content field instead.
                admin.PostBack("portal/MessageConfig.aspx", Site.Fields("PItemsControl2$usehtmlcode", "on", "PItemsControl2$btn_save", "保存"));
                Assert.Contains(M + "content\"", guest.Page("portal/WriteMessage.aspx"));

                // A reply is a message whose pid is the parent's itemid.
                Row("portal_messages", "pid, title", message, "reply");
                Assert.Contains("删除成功", Text(admin.PostBack("portal/deletemessage.aspx?itemid=" + message, Site.Fields("Button1", "删除"))));
                // Deleting a message also deletes its replies.
                Assert.Equal(0, Db.Scalar("select count(*) from portal_messages where itemid = @p0 or pid = @p0", message));
            }
        }

        /// <summary>Reads the code off the security-code image, as a guest does: the one code that draws the same picture.</summary>
        private static string CodeOf(byte[] png)
        {
            // Tries every four-digit code, up to 9000 renders. Each candidate is redrawn with a
            // fixed size, font, colour and offset and encoded as PNG, and the bytes are compared
            // with the served image. A match depends on the encoder giving identical bytes for
            // identical drawings.
            for (int code = 1000; code < 10000; code++)
                using (var image = new Bitmap(60, 22))
                using (var g = Graphics.FromImage(image))
                using (var font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold))
                using (var ms = new MemoryStream())
                {
                    // A new Bitmap starts transparent, so the white background has to be painted
                    // for the bytes to match.
                    g.Clear(Color.White);
                    g.DrawString(code.ToString(), font, Brushes.DarkBlue, 6, 2);
                    image.Save(ms, ImageFormat.Png);
                    if (ms.ToArray().SequenceEqual(png))
                        return code.ToString();
                }
            // No four-digit code draws the same picture.
            return null;
        }

        [Fact]
        public void WithTheSecurityCodeOnOnlyTheCodeOfTheImageLetsAMessageIn()
        {
            int cat = Row("portal_messagecat", "catname", "类" + name);
            using (var admin = As("a", "Administrators"))
            using (var guest = new Site())
            {
                admin.PostBack("portal/MessageConfig.aspx", Site.Fields("PItemsControl2$usesecuritycode", "on", "PItemsControl2$btn_save", "保存"));
                var page = guest.Page("portal/WriteMessage.aspx");
                // With the security code on, the form shows the code image.
                Assert.Contains("<img src=\"yzm.ashx\"", page);
                var image = guest.Get("portal/yzm.ashx");
                Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
                // No response header named yzmcode is sent with the image.
                Assert.DoesNotContain("yzmcode", image.Headers.ToString());
                var code = CodeOf(image.Content.ReadAsByteArrayAsync().Result);
                // A five-digit wrong code is tried first, then the real one. Both posts use the
                // form page fetched before the image.
                foreach (var typed in new[] { code + "0", code })
                {
                    var posted = guest.PostBack("portal/WriteMessage.aspx", Site.Fields(M + "lytype", cat.ToString(), M + "title", typed + name,
                        M + "content_2", "text", M + "VerifyCode", typed, M + "Button1", "提交留言"), page);
                    Assert.Contains(typed == code ? "留言发布成功" : "验证码错误", Text(posted));
                    // A rejected code saves no message. The correct code saves exactly one.
                    Assert.Equal(typed == code ? 1 : 0, Db.Scalar("select count(*) from portal_messages where title = @p0", typed + name));
                }
            }
        }

        [Fact]
        public void PhotoAdminOrdersSetsTheDefaultAndDeletes()
        {
            // Group "a" is the default picture (istop 1). "b" joins the group with orderid 1. Then
            // "a" becomes its own group's head.
            int group = Row("portal_photoes", "moduleid, title, istop", tree, "a", 1);
            int second = Row("portal_photoes", "moduleid, title, groupid, orderid", tree, "b", group, 1);
            Db.Scalar("update portal_photoes set groupid = itemid where itemid = @p0", group);
            string url = "portal/photo_delete.aspx?groupid=" + group + "&tabid=" + tab;
            using (var admin = As("a", "Administrators"))
            {
                // ctl02 and ctl03 are the first and second data rows of the grid. Giving the first
                // row 5 shows that it was "a".
                admin.PostBack(url, Site.Fields("GridView1$ctl02$projOrderId", "5", "GridView1$ctl03$projOrderId", "2", "Button1", "保存排序"));
                Assert.Equal(5, Db.Scalar("select orderid from portal_photoes where itemid = @p0", group));
                // After the reorder, "a" has 5 and "b" has 2. The assertions expect "b" to be
                // listed first, so checking the first row makes "b" the default.
                admin.PostBack(url, Site.Fields("GridView1$ctl02$CheckBox1", "on", "Button3", "设为默认"));
                Assert.Equal(1, Db.Scalar("select istop from portal_photoes where itemid = @p0", second));
                // The second row is now "a". Deleting it leaves "b" as the group's only row.
                admin.PostBack(url.Replace("photo_delete", "DeletePhoto"), Site.Fields("GridView1$ctl03$CheckBox1", "on", "Button2", "删除选中"));
                Assert.Equal(second, Db.Scalar("select itemid from portal_photoes where groupid = @p0", group));
            }
            using (var reader = As("r"))
                Assert.Equal("/accessdeny.aspx", reader.Get(url).Headers.Location.ToString());
        }

        [Fact]
        public void MyLinksAreSixRowsAndAnAddressGetsHttp()
        {
            using (var site = As("u"))
            {
                // Edit$0 opens the first of the user's link rows for editing. That page's HTML
                // feeds the next post.
                var edit = site.PostBack("portal/editMyCustom.aspx", Site.Fields("__EVENTTARGET", "GridView1", "__EVENTARGUMENT", "Edit$0"));
                var saved = site.PostBack("portal/editMyCustom.aspx", Site.Fields("__EVENTTARGET", "GridView1$ctl02$ctl00",
                    "GridView1$ctl02$ctl03", "百度", "GridView1$ctl02$ctl04", "www.baidu.com"), Text(edit));
                Assert.Contains("<td>http://www.baidu.com</td>", Text(saved));
                Assert.Equal(6, Db.Scalar("select count(*) from portal_mycustom where myid = @p0", Uid("u")));
            }
        }

        [Fact]
        public void VotesAndPhotosAreShownByAuditPublicAndOwnerRules()
        {
            int vote = Page(0, "pagevote"), photo = Page(0, "pagephoto", 1, 1);
            using (var owner = As("o"))
            using (var auditor = As("u"))
            using (var admin = As("a", "Administrators"))
            {
                int o = Uid("o");
                foreach (var row in new[] { "mine", "passed", "sent", "other" })
                {
                    // mine: owned by the owner, not passed. passed: ispass 1. sent: ispass -2.
                    // other: nobody's, not passed.
                    int uid = row == "mine" ? o : 0, ispass = row == "passed" ? 1 : row == "sent" ? -2 : 0;
                    int id = Row("survery_lists", "treeid, uid, title, ispass", vote, uid, row + name, ispass);
                    Image(photo, row + name, uid, ispass);
                    if (row == "sent")
                        Row("portal_page_audit_log", "itemid, treeid, toid", id, vote, Uid("u"));
                }
                // Lists, in fixed order, the items a session can see on a page. It fetches the
                // tree once per item name.
                Func<Site, int, string> seen = (site, page) => string.Join(",", new[] { "mine", "passed", "sent", "other" }.Where(t => Tree(site, page).Contains(t + name)));
                // Each rule is "needaudit ispublic owner-sees auditor-sees". Rule "1 1 mine,passed
                // passed,sent" means that with auditing on a public page, the owner sees own and
                // passed items and the auditor sees passed items plus the one sent to them. In "0
                // 0 mine ", the trailing space splits off an empty last field, so the auditor sees
                // nothing.
                foreach (var rule in new[] { "0 1 mine,passed,sent,other mine,passed,sent,other", "0 0 mine ", "1 1 mine,passed passed,sent", "1 0 mine sent" }.Select(r => r.Split(' ')))
                {
                    Db.Scalar("update portal_pages set needaudit = @p0, ispublic = @p1 where id = @p2", int.Parse(rule[0]), int.Parse(rule[1]), vote);
                    Assert.Equal(rule[2], seen(owner, vote));
                    Assert.Equal(rule[3], seen(auditor, vote));
                    Assert.Equal("mine,passed,sent,other", seen(admin, vote));
                }
                // The picture page has auditing on and is public. The owner sees own and passed
                // pictures and gets a send-for-audit link, while the administrator sees only the
                // passed one.
                Assert.Equal("mine,passed", seen(owner, photo));
                Assert.Contains("送审", Tree(owner, photo));
                Assert.Equal("passed", seen(admin, photo));
            }
        }

        [Fact]
        public void VotePagesAreShownTenAtATime()
        {
            int vote = Page(0, "pagevote");
            for (int i = 0; i < 12; i++)
                Row("survery_lists", "treeid, title", vote, "vote" + name + "_" + i);
            // A deleted vote is not listed or counted.
            Row("survery_lists", "treeid, title, isdelete", vote, "gone" + name, 1);
            using (var site = new Site())
            {
                var first = Tree(site, vote);
                Assert.Equal(10, Regex.Matches(first, "vote" + name + "_").Count);
                // 12 votes at ten per page give 2 pages. Page 1 shows 10, and currentpage=2 shows
                // the remaining 2.
                Assert.Contains("共12条 第1/2页", first);
                Assert.Equal(2, Regex.Matches(Tree(site, vote, "&currentpage=2"), "vote" + name + "_").Count);
            }
        }

        [Fact]
        public void PageAndImageNamesAreShownAsText()
        {
            int root = Page(0, "pages"), child = Page(root, "pages"), lone = Page(0, "pages");
            foreach (var id in new[] { root, child, lone })
                Db.Scalar("update portal_pages set pagename = @p0 where id = @p1", "<i>" + id + "</i>", id);
            int[] images = Enumerable.Range(0, 3).Select(i => Image(child, "<i>img" + i)).ToArray();
            using (var site = new Site())
            {
                var html = Tree(site, child);
                Assert.DoesNotContain("<i>", html);
                foreach (var id in new[] { root, child, lone })
                    Assert.Contains("&lt;i&gt;" + id + "&lt;/i&gt;", html);
                // The picture viewer also must not emit a picture name's markup raw.
                Assert.DoesNotContain("<i>img", site.Page("portal/imgholder.aspx?id=" + images[1] + "&treeid=" + child));
            }
        }

        [Fact]
        public void APageThatIsGoneShowsAnEmptyTree()
        {
            int page = Page(0, "pages");
            // The page row is deleted, but its id is still requested below.
            Db.Scalar("delete from portal_pages where id = @p0", page);
            using (var site = new Site())
                Assert.DoesNotContain("模块发生错误", Tree(site, page));
        }
    }
}
