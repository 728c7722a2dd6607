/*
 * Reads and writes the forum tables through DBHelper. The menu methods run one two-statement batch
 * and filter its first or second result set in memory, and SetPath builds a breadcrumb from those
 * menus. GetPostList returns four result sets split by posttype. The post and reply methods change
 * rows and the matching counters on users_users in single batches. NewsHelper turns a topic's
 * title-style controls into a CSS string and back again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// The forums: big categories (portal_forums_big), boards (portal_forums_small, listed through v_forums_menu), topics
/// (portal_forums_post) and replies (portal_forums_reply).
/// </summary>
public class ForumsHelper
{
    /// <summary>
    /// This column list is shared by the four topic queries. Its leading and trailing spaces let it
    /// sit between "select" and "where", and it leaves out contents, so the lists carry no topic
    /// body.
    /// </summary>
    private const string PostColumns = " id,smallid,title,senderid,sendername,posttype,hearttype,style,click,replycount,islock,createdate,lastreplytime,lastreplyname from portal_forums_post ";

    /// <summary>
    /// Each call runs both queries and keeps one table: 0 for the big categories, 1 for the boards
    /// of v_forums_menu. The filter is a DataView RowFilter expression, and an empty filter keeps
    /// every row.
    /// </summary>
    private static DataView Menu(int table, string filter)
    {
        DataSet menu = DBHelper.Instance.ExeDataSet(" select * from portal_forums_big order by orderid, bigid; select * from v_forums_menu order by orderid, smallid");
        return new DataView(menu.Tables[table], filter, "", DataViewRowState.CurrentRows);
    }

    /// <summary>The big category, or all of them for 0.</summary>
    public static DataView GetBigMenuById(int bigid)
    {
        // A bigid of 0 or less gives an empty filter and so every big category. A bigid of 5 gives
        // the filter "bigid=5".
        return Menu(0, bigid > 0 ? "bigid=" + bigid : "");
    }

    /// <summary>The boards of a big category; hidden boards (ishidden=1) only for power users.</summary>
    public static DataView GetSmallMenuByBigId(int bigid, bool isPowerUser)
    {
        // For bigid 3, a normal user gets the filter "bigid=3 and ishidden=0" and a power user
        // gets just "bigid=3".
        return Menu(1, "bigid=" + bigid + (isPowerUser ? "" : " and ishidden=0"));
    }

    public static DataView GetSmallMenuById(int smallid)
    {
        return Menu(1, "smallid=" + smallid);
    }

    /// <summary>The nav path: forums home &gt; big category &gt; board.</summary>
    public static void SetPath(int smallid, int bigid, Label nav)
    {
        DataView small = GetSmallMenuById(smallid);
        // When the board exists, its own bigid replaces the one passed in, so the breadcrumb's
        // category matches the board. For an unknown smallid, the bigid passed in is kept.
        if (small.Count > 0)
        {
            bigid = Convert.ToInt32(small[0]["bigid"]);
        }
        DataView big = GetBigMenuById(bigid);
        nav.Text = "<a href=forums.aspx>论坛首页</a>";
        if (bigid > 0 && big.Count > 0)
        {
            nav.Text += " &gt; <a href=forums.aspx?bigid=" + bigid + ">" + HttpUtility.HtmlEncode(big[0]["bigname"]) + "</a>";
        }
        if (small.Count > 0)
        {
            nav.Text += " &gt; <a href=Forums_List.aspx?smallid=" + smallid + ">" + HttpUtility.HtmlEncode(small[0]["smallname"]) + "</a>";
        }
    }

    public static DataSet GetPostList(int smallid, int bigid)
    {
        return GetPostList(smallid, bigid, "lastreplytime", false);
    }

    /// <summary>
    /// Tables[0]: topics on top everywhere (posttype 3); [1]: on top in the board's big category (2); [2]: on top in the board (1);
    /// [3]: the board's other topics, ordered by the field (title, createdate, click, replycount or lastreplytime).
    /// </summary>
    public static DataSet GetPostList(int smallid, int bigid, string field, bool asc)
    {
        // field is pasted into the ORDER BY clause, so any value outside these five column names
        // falls back to lastreplytime.
        if (!new[] { "title", "createdate", "click", "replycount", "lastreplytime" }.Contains(field))
        {
            field = "lastreplytime";
        }
        // The four statements run as one batch, so Tables[0] to [3] come back in this order. The
        // three pinned lists sort by newest last reply, and only the last one uses field and asc.
        return DBHelper.Instance.ExeDataSet(" select" + PostColumns + "where posttype=3 order by lastreplytime desc;" +
            " select" + PostColumns + "where posttype=2 and smallid in (select smallid from portal_forums_small where bigid=" + bigid + ") order by lastreplytime desc;" +
            " select" + PostColumns + "where posttype=1 and smallid=" + smallid + " order by lastreplytime desc;" +
            " select" + PostColumns + "where posttype=0 and smallid=" + smallid + " order by " + field + (asc ? " asc" : " desc"));
    }

    public static void Forums_NewPost(int posttype, string hearttype, string title, string contents, int smallid, int uid, string uname, string style)
    {
        // One batch inserts the topic with zero clicks, zero replies and unlocked, stamps both
        // dates with the server time and names the sender as last replier. It then adds one to the
        // sender's forumpostcount; a null hearttype is stored as an empty string.
        DBHelper.Instance.ExeNonquery(" insert into portal_forums_post(smallid,title,contents,senderid,sendername,posttype,hearttype,style,click,replycount,islock,createdate,lastreplytime,lastreplyname)" +
            " values(@smallid,@title,@contents,@uid,@uname,@posttype,@hearttype,@style,0,0,0,getdate(),getdate(),@uname); update users_users set forumpostcount=forumpostcount+1 where uid=@uid",
            new SqlParameter[] { new SqlParameter("@smallid", smallid), new SqlParameter("@title", title), new SqlParameter("@contents", contents), new SqlParameter("@uid", uid),
                new SqlParameter("@uname", uname), new SqlParameter("@posttype", posttype), new SqlParameter("@hearttype", hearttype ?? ""), new SqlParameter("@style", style) });
    }

    public static void Forums_UpdatePost(int posttype, string hearttype, string title, string contents, int id, string style)
    {
        // Sender, counters and dates stay as they were; only the type, mood, title, body and style
        // change.
        DBHelper.Instance.ExeNonquery(" update portal_forums_post set posttype=@posttype, hearttype=@hearttype, title=@title, contents=@contents, style=@style where id=@id",
            new SqlParameter[] { new SqlParameter("@posttype", posttype), new SqlParameter("@hearttype", hearttype ?? ""), new SqlParameter("@title", title),
                new SqlParameter("@contents", contents), new SqlParameter("@style", style), new SqlParameter("@id", id) });
    }

    /// <summary>A reply to the topic; without a title it is "回复：" and the topic's title.</summary>
    public static void Forums_ReplyPost(string title, string contents, int postid, int smallid, int uid, string uname, DateTime when, string postTitle)
    {
        // The batch inserts the reply, adds one to the topic's replycount, sets the topic's last
        // reply time and name to this reply's, and adds one to the replier's forumreplycount. An
        // empty title with postTitle "Hello" is stored as "回复：Hello".
        DBHelper.Instance.ExeNonquery(" insert into portal_forums_reply(postid,smallid,title,contents,replyuid,replyname,createdate) values(@postid,@smallid,@title,@contents,@uid,@uname,@when);" +
            " update portal_forums_post set replycount=replycount+1, lastreplytime=@when, lastreplyname=@uname where id=@postid; update users_users set forumreplycount=forumreplycount+1 where uid=@uid",
            new SqlParameter[] { new SqlParameter("@postid", postid), new SqlParameter("@smallid", smallid), new SqlParameter("@title", title == "" ? "回复：" + postTitle : title),
                new SqlParameter("@contents", contents), new SqlParameter("@uid", uid), new SqlParameter("@uname", uname), new SqlParameter("@when", when) });
    }

    public static void Forums_ReplyPostUpdate(string title, string contents, int replyid)
    {
        DBHelper.Instance.ExeNonquery(" update portal_forums_reply set title=@title, contents=@contents where replyid=" + replyid,
            new SqlParameter[] { new SqlParameter("@title", title), new SqlParameter("@contents", contents) });
    }

    /// <summary>Deletes the topic and its replies; its sender's post count goes down.</summary>
    public static void Forums_DelPost(int id, int smallid, int senderid)
    {
        // The sender is found by the subquery before the deletes run, so the right user's count
        // drops. Replies are deleted before the topic itself.
        DBHelper.Instance.ExeNonquery(" update users_users set forumpostcount=forumpostcount-1 where uid in (select senderid from portal_forums_post where id=" + id + ");" +
            " delete from portal_forums_reply where postid=" + id + "; delete from portal_forums_post where id=" + id);
    }

    public static void Forums_LockPost(int id)
    {
        DBHelper.Instance.ExeNonquery(" update portal_forums_post set islock=1 where id=" + id);
    }
}

/// <summary>A forum topic's title style, kept as CSS: font-weight:bold;font-style:italic;text-decoration:underline;color:X;font-size:Npx;</summary>
public class NewsHelper
{
    public static string FontStyle(CheckBox bold, CheckBox italic, CheckBox underline, DropDownList color, TextBox size)
    {
        int px;
        // Bold checked, colour "red" and size "14" give
        // "font-weight:bold;color:red;font-size:14px;". An empty colour value adds nothing, and a
        // size that is not an integer is left out.
        return (bold.Checked ? "font-weight:bold;" : "") + (italic.Checked ? "font-style:italic;" : "") + (underline.Checked ? "text-decoration:underline;" : "") +
            (color.SelectedValue != "" ? "color:" + color.SelectedValue + ";" : "") + (int.TryParse(size.Text, out px) ? "font-size:" + px + "px;" : "");
    }

    public static void RestoreFontStyle(CheckBox bold, CheckBox italic, CheckBox underline, DropDownList color, TextBox size, string style)
    {
        // Each "name:value" piece between semicolons is checked. Pieces without exactly one colon
        // are skipped, such as the empty piece after the last semicolon.
        foreach (string[] item in style.Split(';').Select(s => s.Split(':')).Where(s => s.Length == 2))
        {
            // |= only ever turns boxes on, so a box that is already checked stays checked whatever
            // the style says.
            bold.Checked |= item[0] == "font-weight";
            italic.Checked |= item[0] == "font-style";
            underline.Checked |= item[0] == "text-decoration";
            // A colour that is not in the list is ignored, so the list keeps its current
            // selection.
            if (item[0] == "color" && color.Items.FindByValue(item[1]) != null)
            {
                color.SelectedValue = item[1];
            }
            if (item[0] == "font-size")
            {
                // "14px" goes back into the box as "14".
                size.Text = item[1].Replace("px", "");
            }
        }
    }
}
