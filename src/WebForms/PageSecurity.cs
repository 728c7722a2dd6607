using System;
using System.Data;
using System.Linq;
using System.Web;

/// <summary>
/// A user's rights on a tab / tree page / forum board, from their roles (users_usersinroles) and the role lists the
/// portal tables keep (see the portal part of App_Data/Schema.sql): readroles, writeroles, designroles of portal_tabs and
/// portal_pages (a page with inherit=1 takes its tab's), readroles, writeroles and borderids of portal_forums_small.
/// Administrators (role "Administrators") may do everything.
/// </summary>
public class PageSecurity
{
    public const string AdminRole = "Administrators", PowerRole = "PowerUsers";

    public bool IsAdministrator, IsPowerUsers, MayReadTree, MayWriteTree, MayDesignTree, IsBoard, MayReadForum, MayWriteForum;

    /// <summary>bigid and moduleid are places a request may also name; the rights do not depend on them.</summary>
    public PageSecurity(int tabid, int treeid, int smallid, int bigid, int moduleid, int uid)
    {
        string tab = treeid > 0 ? "(select tabid from portal_pages where id=" + treeid + ")" : tabid.ToString();
        DataSet ds = DBHelper.Instance.ExeDataSet(" select rolename from users_usersinroles where uid=" + uid +
            "; select inherit, readroles, writeroles, designroles from portal_pages where id=" + treeid +
            "; select readroles, writeroles, designroles from portal_tabs where tabid=" + tab +
            "; select readroles, writeroles, borderids from portal_forums_small where smallid=" + smallid);
        string[] roles = ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        Func<DataTable, string, bool> inRoles = (t, column) => t.Rows.Count > 0 && t.Rows[0][column].ToString().Split(';').Select(r => r.Trim()).Intersect(roles).Any();
        Func<DataTable, string, bool> isEmpty = (t, column) => t.Rows.Count == 0 || t.Rows[0][column].ToString() == "";

        IsAdministrator = uid > 0 && roles.Contains(AdminRole);
        IsPowerUsers = IsAdministrator || (uid > 0 && roles.Contains(PowerRole));

        DataTable tree = ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Rows[0]["inherit"].ToString() != "1" ? ds.Tables[1] : ds.Tables[2];
        MayDesignTree = IsAdministrator || inRoles(tree, "designroles");
        MayWriteTree = MayDesignTree || inRoles(tree, "writeroles");
        MayReadTree = MayWriteTree || isEmpty(tree, "readroles") || inRoles(tree, "readroles");

        DataTable board = ds.Tables[3];
        IsBoard = IsAdministrator || (uid > 0 && board.Rows.Count > 0 && board.Rows[0]["borderids"].ToString().Split(',').Contains(uid.ToString()));
        MayWriteForum = IsBoard || (uid > 0 && (isEmpty(board, "writeroles") || inRoles(board, "writeroles")));
        MayReadForum = MayWriteForum || isEmpty(board, "readroles") || inRoles(board, "readroles");
    }
}

/// <summary>The portal's request-wide facts: the signed-in user's rights, edit mode, links and breadcrumbs.</summary>
public class PortalHelper
{
    private static HttpRequest Request
    {
        get { return HttpContext.Current.Request; }
    }

    private static int Query(string key)
    {
        int value;
        int.TryParse(Request.QueryString[key], out value);
        return value;
    }

    /// <summary>
    /// The signed-in user's rights on the tab, tree page, board, big category and module the query string names
    /// (tabid, treeid, smallid, bigid, mid). null when nobody is signed in and the tree page / tab is not open to everyone.
    /// </summary>
    public static PageSecurity GetPageSecurity()
    {
        PageSecurity ps = new PageSecurity(Query("tabid"), Query("treeid"), Query("smallid"), Query("bigid"), Query("mid"), UserHelper.GetUserId);
        return ps.MayReadTree || UserHelper.GetUserId > 0 ? ps : null;
    }

    public static bool isadmin
    {
        get { return new PageSecurity(0, 0, 0, 0, 0, UserHelper.GetUserId).IsAdministrator; }
    }

    public static bool ispoweruser
    {
        get { return new PageSecurity(0, 0, 0, 0, 0, UserHelper.GetUserId).IsPowerUsers; }
    }

    /// <summary>Edit mode: a signed-in user with editmode=1 in the query string or in a cookie.</summary>
    public static bool iseditmode
    {
        get { return UserHelper.GetUserId > 0 && Request["editmode"] == "1"; }
    }

    /// <summary>The breadcrumb home &gt; tab &gt; category of a job / announce / news category.</summary>
    public static string BuildLevel3Nav(string tabid, string catid, string type)
    {
        int tab, cat;
        int.TryParse(tabid, out tab);
        int.TryParse(catid, out cat);
        string table = type == "job" ? "portal_jobcat" : type == "announce" ? "Portal_Announcementscat" : "portal_newscat";
        DataSet ds = DBHelper.Instance.ExeDataSet(" select tabname from portal_tabs where tabid=" + tab + "; select catname from " + table + " where catid=" + cat);
        return "<a href=../>首页</a> &gt; <a href=default.aspx?tabid=" + tab + ">" + (ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0] : "") + "</a> &gt; " +
            "<a href=default.aspx?tabid=" + tab + "&" + type + "cat=" + cat + ">" + (ds.Tables[1].Rows.Count > 0 ? ds.Tables[1].Rows[0][0] : "") + "</a>";
    }

    /// <summary>The absolute URL of a path relative to the site root, e.g. for a link in a mail.</summary>
    public static string GetFullUrl(string path)
    {
        return Request.Url.GetLeftPart(UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/") + path;
    }

    /// <summary>The request's URL with the query string item set to the value.</summary>
    public static string UpdateQueryStringItem(HttpRequest request, string key, string value)
    {
        var query = HttpUtility.ParseQueryString(request.Url.Query);
        query[key] = value;
        return request.Path + "?" + query;
    }
}
